/*
 * Sets up a C# Roslyn project whose parse and compile options depend on whether the source kind is
 * Regular or Script. One shared instance of each kind is created statically. In script mode the
 * compilation gets resolvers for #load and #r. A nested syntax walker collects the resolved paths
 * of #load directives, so the base class can ask whether a given script file is referenced by a
 * syntax tree.
 */
namespace Veldevik.Common.RichScriptEdit.Roslyn
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp;
    using Microsoft.CodeAnalysis.CSharp.Syntax;
    using Microsoft.CodeAnalysis.CSharp.Formatting;
    using Microsoft.CodeAnalysis.Formatting;
    using Microsoft.CodeAnalysis.FindSymbols;
    using Microsoft.CodeAnalysis.Text;
    using Microsoft.CodeAnalysis.Classification;
    using System.IO;

    class CsSolution : RoslynSolution
    {
        private class LoadDirectiveVisitor : Microsoft.CodeAnalysis.CSharp.CSharpSyntaxWalker
        {
            RoslynSolution solution;
            ScriptSourceFileResolver sourceResolver;
            IList<string> files = new List<string>();

            public LoadDirectiveVisitor(RoslynSolution solution)
                : base(SyntaxWalkerDepth.StructuredTrivia)
            {
                // StructuredTrivia depth is required: with a shallower depth the walker never
                // enters directive trivia, and VisitLoadDirectiveTrivia is never called.
                this.solution = solution;
                sourceResolver = new ScriptSourceFileResolver(solution, solution.ScriptSearchPaths, null);
            }

            public bool IsFileReferenced(SyntaxNode node, string fileName)
            {
                // Cleared on every call so that paths found in an earlier tree do not leak into
                // this result.
                files.Clear();
                Visit(node);
                // fileName must already be in resolved form, because the list holds resolved
                // paths; case is ignored.
                return files.Contains(fileName, CaseInsensitiveComparison.Comparer);
            }

            public override void VisitLoadDirectiveTrivia(LoadDirectiveTriviaSyntax node)
            {
                string fileName = node.File.ValueText;
                // Directives whose path cannot be resolved are skipped.
                if (ResolveFile(ref fileName))
                    files.Add(fileName);

                base.VisitLoadDirectiveTrivia(node);
            }

            private bool ResolveFile(ref string fileName)
            {
                string resolvedPath = sourceResolver.ResolveReference(fileName, baseFilePath: null);
                // A null or empty result counts as unresolved, and fileName is then left as
                // written.
                if (!String.IsNullOrEmpty(resolvedPath))
                {
                    fileName = resolvedPath;
                    return true;
                }

                return false;
            }
        }

        public static CsSolution DefaultSolution { get { return defaultSolution; } }
        public static CsSolution DefaultScriptSolution { get { return defaultScriptSolution; } }

        static CsSolution defaultSolution = new CsSolution();
        static CsSolution defaultScriptSolution = new CsSolution(SourceCodeKind.Script);

        public CsSolution(SourceCodeKind sourceKind = SourceCodeKind.Regular)
            : base(sourceKind)
        {
            // The value is discarded; the read only causes the CSharpFormattingOptions type to be
            // loaded and initialized.
            _ = CSharpFormattingOptions.IndentBlock;
        }

        public override Project CreateDefaultProject(ProjectId projectId)
        {
            // Without an underlying solution there is nothing to add the project to, so null is
            // returned.
            if (Solution == null)
                return null;

            var projectInfo = ProjectInfo.Create(
                projectId,
                VersionStamp.Default,
                "MyProject",
                "MyProject",
                LanguageNames.CSharp,
                compilationOptions: GetCompilationOptions(),
                parseOptions: GetParserOptions());

            ApplySolutionChanges(s => s.AddProject(projectInfo));
            // The project is read back from Solution after the change is applied, so the caller
            // gets it as it exists in the updated solution.
            return Solution.GetProject(projectId);
        }

        protected override bool IsScriptFileReferenced(SyntaxNode root, string fileName)
        {
            // A new walker is made per call because it keeps a file list.
            var visitor = new LoadDirectiveVisitor(this);
            return visitor.IsFileReferenced(root, fileName);
        }

        protected override CompilationOptions GetCompilationOptions()
        {
            if (SourceKind == SourceCodeKind.Regular)
            {
                return new CSharpCompilationOptions(
                        OutputKind.DynamicallyLinkedLibrary,
                        optimizationLevel: OptimizationLevel.Debug);
            }
            else
            {
                // Script compilations need resolvers so that #load sources and #r assemblies are
                // found through the configured search paths, framework path and base directory.
                var sourceResolver = new ScriptSourceFileResolver(this, ScriptSearchPaths, null);
                var referenceResolver = new ScriptReferenceResolver(
                        AssemblySearchPaths,
                        FrameworkPath,
                        BaseDirectory);

                return new CSharpCompilationOptions(
                        OutputKind.DynamicallyLinkedLibrary,
                        optimizationLevel: OptimizationLevel.Debug,
                        sourceReferenceResolver: sourceResolver,
                        metadataReferenceResolver: referenceResolver);
            }
        }

        protected override ParseOptions GetParserOptions()
        {
            // SourceKind decides whether script-only syntax such as #load is accepted; the symbols
            // come from the overridable GetPreprocessorSymbols.
            return CSharpParseOptions.Default
                .WithKind(SourceKind)
                .WithPreprocessorSymbols(GetPreprocessorSymbols());
        }

        protected virtual IList<string> GetPreprocessorSymbols() => Conditionals;
    }
}
