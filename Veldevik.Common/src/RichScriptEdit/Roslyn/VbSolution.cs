/*
 * Supplies the Visual Basic form of the Roslyn solution. It builds compilation and parse options
 * for regular or script source, adds a default project, applies global imports, and turns
 * conditional strings into preprocessor symbols. Script options carry a source resolver tied to
 * this solution and a metadata resolver built from the assembly search paths, framework path and
 * base directory. A nested syntax walker collects #ExternalSource file names, resolves them
 * through the script search paths and reports whether a given file is among them. One shared
 * regular instance and one shared script instance are created per type.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;
using CODE = Microsoft.CodeAnalysis;

#pragma warning disable IDE1006 // Naming Styles

namespace Veldevik.Common.RichScriptEdit.Roslyn
{
    internal class VbSolution : RoslynSolution
    {
        static VbSolution defaultSolution = new VbSolution();
        /// <summary>
        /// The script instance differs only in its SourceCodeKind, which sends
        /// GetCompilationOptions into its resolver-bearing branch.
        /// </summary>
        static VbSolution defaultScriptSolution = new VbSolution(SourceCodeKind.Script);

        /// <summary>
        /// Walks structured trivia so that directive trivia such as #ExternalSource reaches the
        /// visit override. The files list is reused and cleared at the start of each
        /// IsFileReferenced call.
        /// </summary>
        private class LoadDirectiveVisitor : VisualBasicSyntaxWalker
        {
            RoslynSolution solution;
            ScriptSourceFileResolver sourceResolver;
            IList<string> files = new List<string>();

            public LoadDirectiveVisitor(RoslynSolution solution)
                : base(SyntaxWalkerDepth.StructuredTrivia)
            {
                this.solution = solution;
                this.sourceResolver =
                    new ScriptSourceFileResolver(solution, solution.ScriptSearchPaths, null);
            }

            public bool IsFileReferenced(SyntaxNode node, string fileName)
            {
                files.Clear();
                this.Visit(node);
                // The match ignores case, so "A.vb" and "a.vb" are equal. fileName must be in the
                // resolved form that ResolveFile stores, because only resolved paths are in the
                // list.
                return files.Contains(fileName, CaseInsensitiveComparison.Comparer);
            }

            public override void VisitExternalSourceDirectiveTrivia(
                ExternalSourceDirectiveTriviaSyntax node)
            {
                string value = node.ExternalSource.ValueText;
                // Only names the resolver can locate are recorded, and they are stored as their
                // resolved path. Names it cannot resolve are dropped.
                if (ResolveFile(ref value))
                {
                    files.Add(value);
                }

                // Calling the base keeps the walk going into the directive's own children.
                base.VisitExternalSourceDirectiveTrivia(node);
            }

            /// <summary>
            /// Passes no base file path to ResolveReference. On a non-empty result it overwrites
            /// fileName with the resolved path and returns true; a null or empty result leaves
            /// fileName untouched.
            /// </summary>
            bool ResolveFile(ref string fileName)
            {
                string resolved =
                    this.sourceResolver.ResolveReference(fileName, null);

                if (!string.IsNullOrEmpty(resolved))
                {
                    fileName = resolved;
                    return true;
                }

                return false;
            }
        }

        public VbSolution(
            SourceCodeKind sourceKind = SourceCodeKind.Regular)
            : base(sourceKind)
        {
        }

        /// <summary>
        /// The call new VbSolution() binds to this parameterless overload rather than the
        /// optional-parameter one, so it uses RoslynSolution's parameterless constructor.
        /// </summary>
        public VbSolution()
        {
        }

        public static VbSolution DefaultSolution { get => defaultSolution; }

        public static VbSolution DefaultScriptSolution { get => defaultScriptSolution; }

        /// <summary>
        /// Returns false while no project exists. A null or empty nameSpaces array makes
        /// GetGlobalImports return null, which is handed to WithGlobalImports unchanged.
        /// </summary>
        public override bool RegisterNamespaces(string[] nameSpaces)
        {
            if (ProjectId == null)
                return false;

            // The imports are added to the kind's own options, so script projects keep their
            // source and metadata resolvers.
            ApplySolutionChanges(s =>
                s.WithProjectCompilationOptions(
                    ProjectId,
                    ((CODE.VisualBasic.VisualBasicCompilationOptions)GetCompilationOptions())
                        .WithGlobalImports(GetGlobalImports(nameSpaces))));

            // Update runs only after ApplySolutionChanges has installed the options with the new
            // imports.
            Update();
            return true;
        }

        /// <summary>
        /// Adds a Visual Basic project named MyProject with this kind's options and parse options,
        /// then returns it from the updated Solution. Returns null while no Solution exists.
        /// </summary>
        public override CODE.Project CreateDefaultProject(
            ProjectId projectId)
        {
            if (Solution == null)
                return null;

            var projectInfo = ProjectInfo.Create(
                projectId,
                VersionStamp.Default,
                name: "MyProject",
                assemblyName: "MyProject",
                language: LanguageNames.VisualBasic,
                compilationOptions: GetCompilationOptions(),
                parseOptions: GetParserOptions());

            ApplySolutionChanges(s => s.AddProject(projectInfo));

            return Solution.GetProject(projectId);
        }

        protected override CODE.CompilationOptions GetCompilationOptions()
        {
            // Regular source gets plain library options without resolvers. Only the script kind
            // gets the source and metadata resolvers, and they are created fresh on each call.
            if (SourceKind == SourceCodeKind.Regular)
                return new CODE.VisualBasic.VisualBasicCompilationOptions(
                    OutputKind.DynamicallyLinkedLibrary,
                    scriptClassName: "Script");

            ScriptSourceFileResolver sourceResolver =
                new ScriptSourceFileResolver(this, ScriptSearchPaths, null);

            ScriptReferenceResolver metadataResolver =
                new ScriptReferenceResolver(AssemblySearchPaths, FrameworkPath, BaseDirectory);

            return new CODE.VisualBasic.VisualBasicCompilationOptions(
               OutputKind.DynamicallyLinkedLibrary,
               scriptClassName: "Script",
               sourceReferenceResolver: sourceResolver,
               metadataReferenceResolver: metadataResolver);
        }

        protected override bool IsScriptFileReferenced(SyntaxNode root, string fileName)
        {
            // A new walker is made per call, so its resolver uses the current ScriptSearchPaths.
            LoadDirectiveVisitor collector = new LoadDirectiveVisitor(this);
            return collector.IsFileReferenced(root, fileName);
        }

        protected override ParseOptions GetParserOptions()
        {
            return CODE.VisualBasic.VisualBasicParseOptions.Default
                .WithKind(SourceKind)
                .WithPreprocessorSymbols(GetPreprocessorSymbols());
        }

        /// <summary>
        /// Splits each conditional at its first '='. "DEBUG=1" gives key DEBUG with string value
        /// "1", "X=a=b" gives X with "a=b", and a bare "TRACE" gives TRACE mapped to -1.
        /// </summary>
        protected IList<KeyValuePair<string, object>> GetPreprocessorSymbols()
        {
            IList<KeyValuePair<string, object>> result =
                new List<KeyValuePair<string, object>>();

            foreach (var conditional in Conditionals)
            {
                int n = conditional.IndexOf('=');
                if (n >= 0)
                    result.Add(new KeyValuePair<string, object>(
                        conditional.Substring(0, n),
                        conditional.Substring(n + 1)));
                else
                    result.Add(new KeyValuePair<string, object>(
                        conditional, -1));
            }

            return result;
        }

        IList<GlobalImport> GetGlobalImports(string[] namespaces)
        {
            if (namespaces == null || namespaces.Length == 0)
                return null;

            IList<GlobalImport> result = new List<GlobalImport>();
            // Each entry is parsed on its own, and duplicate names are kept as separate imports.
            foreach (var nameSpace in namespaces)
                result.Add(GlobalImport.Parse(nameSpace));

            return result;
        }
    }
}
