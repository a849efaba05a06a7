/*
 * Resolves script source references through the base Roslyn file resolver. When embedded script
 * documents are processed and the owning solution already holds a document at the resolved path,
 * it returns empty content for that path.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.CodeAnalysis;

namespace Veldevik.Common.RichScriptEdit.Roslyn
{
    internal class ScriptSourceFileResolver : SourceFileResolver
    {
        RoslynSolution solution;

        public ScriptSourceFileResolver(RoslynSolution solution, IEnumerable<string> searchPaths, string baseDirectory)
            : base(searchPaths, baseDirectory)
        {
            this.solution = solution;
        }

        public override Stream OpenRead(string resolvedPath)
        {
            // The empty stream replaces the disk contents of any path for which FindDocument
            // returns a document.
            if (ParserConsts.ProcessEmbeddedScriptDocuments && solution.FindDocument(resolvedPath) != null)
                return new MemoryStream();    // return empty stream

            return base.OpenRead(resolvedPath);
        }
    }
}
