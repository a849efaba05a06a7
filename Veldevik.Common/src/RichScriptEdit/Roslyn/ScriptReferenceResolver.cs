using System.Collections.Generic;
using System.Collections.Immutable;

using Microsoft.CodeAnalysis;

namespace Veldevik.Common.RichScriptEdit.Roslyn
{
    /// <summary>
    /// Provides referenced assemblies path resolving taking in account script
    /// references definitions, like '#r "Foo.dll"'.
    /// </summary>
    internal class ScriptReferenceResolver : MetadataReferenceResolver
    {
        private string baseDirectory;
        private IList<string> searchPaths;
        private AssemblyReferenceResolver resolver;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptReferenceResolver"/> class.
        /// </summary>
        /// <param name="searchPaths">The search paths.</param>
        /// <param name="frameworkPath">The framework reference assemblies path.</param>
        /// <param name="baseDirectory">The base directory.</param>
        public ScriptReferenceResolver(IList<string> searchPaths, string frameworkPath, string baseDirectory)
        {
            this.baseDirectory = baseDirectory;
            this.searchPaths = searchPaths;
            resolver = new AssemblyReferenceResolver(searchPaths, frameworkPath, baseDirectory);
        }

        public string BaseDirectory
        {
            get { return baseDirectory; }
        }

        public IList<string> SearchPaths
        {
            get { return searchPaths; }
        }

        /// <summary>
        /// Hashes the same fields Equals compares, so Roslyn can tell when resolvers with equal
        /// settings can be reused. Base directory equality ignores case, and so does its hash.
        /// </summary>
        public override int GetHashCode()
        {
            return ListExtension.CombineHash(System.StringComparer.OrdinalIgnoreCase.GetHashCode(baseDirectory), SearchPaths.GetHashValues());
        }

        public override bool Equals(object other)
        {
            var s = other as ScriptReferenceResolver;
            return s != null &&
                   string.Compare(s.BaseDirectory, BaseDirectory, true) == 0 &&
                   s.SearchPaths.EqualsTo(SearchPaths, false);
        }

        /// <summary>
        /// Resolves the reference.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <param name="baseFilePath">The base file path.</param>
        /// <param name="properties">The properties.</param>
        /// <returns></returns>
        public override ImmutableArray<PortableExecutableReference> ResolveReference(
            string reference, string baseFilePath, MetadataReferenceProperties properties)
        {
            // The third argument is passed as true to the shared resolver.
            string path = resolver.ResolveReference(reference, baseFilePath, true);
            if (!string.IsNullOrEmpty(path))
            {
                var metaRef = MetadataReference.CreateFromFile(path);
                return ImmutableArray.Create(metaRef);
            }

            // An empty array signals that the reference could not be resolved, and the compiler
            // reports that as a diagnostic on the #r directive.
            return ImmutableArray.Create<PortableExecutableReference>();
        }
    }
}
