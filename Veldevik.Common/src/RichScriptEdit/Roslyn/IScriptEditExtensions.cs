namespace Veldevik.Common.RichScriptEdit.Roslyn
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Security.Policy;
    using System.Windows.Forms;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp;
    using Microsoft.CodeAnalysis.CSharp.Syntax;

#pragma warning disable CA1724 // Type names should not match namespaces

    /// <summary>
    /// Provides extensions for <see cref="IScriptEdit"/> interface.
    /// </summary>
    public static class IScriptEditExtensions
    {
        /// <summary>
        /// The static constructor maps file extensions to tokenizer types, so the mapping exists
        /// before any extension member runs; the keys match the extensions that GetSolution
        /// recognizes.
        /// </summary>
        static IScriptEditExtensions()
        {
            RichScriptEdit.Tokenizers[".cs"] = typeof(CsTokenizer);
            RichScriptEdit.Tokenizers[".csx"] = typeof(CsTokenizer);
            RichScriptEdit.Tokenizers[".vb"] = typeof(VbTokenizer);
            RichScriptEdit.Tokenizers[".vbx"] = typeof(VbTokenizer);
        }

        /// <summary>
        /// Resolves references if they are not found in the solution.
        /// </summary>
        public static event EventHandler<ResolveReferenceEventArgs> ReferenceResolve;

        /// <summary>
        /// Registers or replaces code documents for build.
        /// </summary>
        /// <param name="extension">Code extension.</param>
        /// <param name="files">List of full documents names.</param>
        public static void RegisterCode(string extension, string[] files)
        {
            // An unknown extension yields no solution, and the call then does nothing.
            var solution = GetSolution(extension);
            if (solution == null)
                return;

            solution.RegisterCodeFiles(files);
        }

        /// <summary>
        /// Registers assemblies for environment.
        /// </summary>
        public static void RegisterAssemblies(
            string extension,
            string[] references,
            TechnologyEnvironment technology = TechnologyEnvironment.None,
            bool keepExisting = false)
        {
            // A null list is ignored rather than treated as an error.
            if (references == null)
                return;

            var solution = GetSolution(extension);
            if (solution == null)
                return;

            // Default assemblies are applied first, so the given references are added on top of
            // them; without keepExisting, earlier registrations are dropped.
            solution.WithDefaultAssemblies(technology, keepExisting)
                .RegisterAssemblies(references);
        }

        /// <summary>
        /// Unregisters assemblies for environment.
        /// </summary>
        public static void UnregisterAssemblies(string extension, TechnologyEnvironment technology = TechnologyEnvironment.None)
        {
            var solution = GetSolution(extension);
            if (solution == null)
                return;

            // Passing keepExisting as false resets the solution to the defaults only, which
            // removes every assembly added later.
            solution.WithDefaultAssemblies(technology, false);
        }

        /// <summary>
        /// Unregisters code files.
        /// </summary>
        /// <param name="extension">Code extension.</param>
        /// <param name="files">List of full documents names.</param>
        public static void UnregisterCode(string extension, string[] files)
        {
            var solution = GetSolution(extension);
            if (solution == null)
                return;

            solution.UnregisterCodeFiles(files);
        }

        /// <summary>
        /// Initializes syntax highliter.
        /// </summary>
        public static void InitSyntax()
        {
        }

        /// <summary>
        /// Gets document for edit instance.
        /// </summary>
        /// <param name="edit">Script edit instance.</param>
        /// <returns><see cref="TextDocument"/> for edit instance or null if there is no associated document.</returns>
        public static object Document(this IScriptEdit edit)
        {
            // Only a RichScriptEdit has a document; any other implementation yields null.
            return (edit as RichScriptEdit)?.TextDocument;
        }

        /// <summary>
        /// Initializes syntax highliter.
        /// </summary>
        /// <param name="edit">Script edit instance.</param>
        public static void InitSyntax(this IScriptEdit edit)
        {
        }

        /// <summary>
        /// Registers an assembly for Roslyn solution.
        /// </summary>
        /// <param name="edit"><see cref="RichScriptEdit"/> instance to register assemblies for.</param>
        /// <param name="reference">Assembly to load.</param>
        public static void RegisterAssembly(this IScriptEdit edit, string reference)
        {
            // Registers an assembly in a RoslynSolution
            var solution = GetSolution(edit);
            // An edit whose extension maps to no solution skips registration silently.
            if (solution != null)
            {
                // Tries to register an assembly if default search paths are used
                if (!solution.RegisterAssembly(reference))
                {
                    // Resolve assembly if it is not found in default solution locations
                    if (OnResolveReference(edit, reference, out var location, out var image))
                    {
                        // A supplied image wins over a location; if the handler set neither,
                        // nothing is added even though it reported Handled.
                        if (image != null)
                            solution.AddReference(MetadataReference.CreateFromImage(image));
                        else
                        if (!string.IsNullOrEmpty(location))
                            solution.AddReference(MetadataReference.CreateFromFile(location));
                    }
                }
            }
        }

        /// <summary>
        /// Unregisters an assembly.
        /// </summary>
        /// <param name="edit"><see cref="RichScriptEdit"/> instance to unregister assemblies for.</param>
        /// <param name="reference">Assembly to unload.</param>
        public static void UnregisterAssembly(this IScriptEdit edit, string reference)
        {
            var solution = GetSolution(edit);
            if (solution != null)
                solution.UnregisterAssembly(reference);
        }

        /// <summary>
        /// Registers a list of assemblies for a <see cref="RichScriptEdit"/> instance.
        /// </summary>
        public static void RegisterAssemblies(this IScriptEdit edit, string[] references)
        {
            if (references == null)
                return;

            var solution = GetSolution(edit);
            if (solution == null)
                return;

            // Batching inside BeginUpdate and EndUpdate lets the editor defer refreshing until all
            // references are processed; finally keeps the update count balanced if a registration
            // throws.
            edit.BeginUpdate();
            try
            {
                foreach (var item in references)
                    RegisterAssembly(edit, item);
            }
            finally
            {
                edit.EndUpdate();
            }
        }

        /// <summary>
        /// Unregisters a list of assemblies for a <see cref="RichScriptEdit"/> instance.
        /// </summary>
        public static void UnregisterAssemblies(this IScriptEdit edit, string[] references)
        {
            if (references == null)
                return;

            var solution = GetSolution(edit);
            if (solution == null)
                return;

            // The same batching as in registration, so a throwing unregister still ends the
            // update.
            edit.BeginUpdate();
            try
            {
                foreach (var item in references)
                    UnregisterAssembly(edit, item);
            }
            finally
            {
                edit.EndUpdate();
            }
        }

        /// <summary>
        /// Registers namespaces for <see cref="RichScriptEdit"/> instance.
        /// </summary>
        public static void RegisterNamespaces(this IScriptEdit edit, string[] namespaces)
        {
            // A null list is ignored rather than treated as an error.
            if (namespaces == null)
                return;

            var solution = GetSolution(edit);
            if (solution != null)
                solution.RegisterNamespaces(namespaces);
        }

        /// <summary>
        /// Registers all default assemblies.
        /// </summary>
        public static void RegisterDefaultAssemblies(this IScriptEdit edit, TechnologyEnvironment technology = TechnologyEnvironment.None, bool keepExisting = false)
        {
            var solution = GetSolution(edit);
            if (solution != null)
                solution.WithDefaultAssemblies(technology, keepExisting);
        }

        /// <summary>
        /// Registers or replaces single code document for build.
        /// </summary>
        /// <param name="edit"><see cref="RichScriptEdit"/> instance to register code for.</param>
        /// <param name="fileName">Document file name.</param>
        /// <param name="text">Document text.</param>
        public static void RegisterCode(this IScriptEdit edit, string fileName, string text)
        {
            var solution = GetSolution(edit);
            if (solution != null)
                solution.ReplaceDocument(null, fileName, text);
        }

        /// <summary>
        /// Unregisters single code document.
        /// </summary>
        /// <param name="edit"><see cref="RichScriptEdit"/> instance to unregister code for.</param>
        /// <param name="fileName">Document file name.</param>
        public static void UnregisterCode(this IScriptEdit edit, string fileName)
        {
            var solution = GetSolution(edit);
            if (solution != null)
                solution.RemoveDocument(fileName);
        }

        /// <summary>
        /// Gets Roslyn solution.
        /// </summary>
        /// <param name="edit">Edit instance.</param>
        public static RoslynSolution GetSolution(this IScriptEdit edit)
            => GetSolution(string.IsNullOrEmpty(edit.FileName) ? string.Empty : Path.GetExtension(edit.FileName));

        /// <summary>
        /// Reports true only when a subscriber sets Handled; both out values start as null, so the
        /// caller can tell which one the handler supplied.
        /// </summary>
        private static bool OnResolveReference(IScriptEdit edit, string reference, out string assemblyLocation, out byte[] assemblyImage)
        {
            assemblyLocation = null;
            assemblyImage = null;
            // With no subscribers the reference stays unresolved and false is returned.
            if (ReferenceResolve != null)
            {
                var e = new ResolveReferenceEventArgs(reference);
                ReferenceResolve(edit, e);
                if (e.Handled)
                {
                    assemblyLocation = e.AssemblyLocation;
                    assemblyImage = e.AssemblyImage;
                    return true;
                }
            }

            return false;
        }

        private static RoslynSolution GetSolution(string extension)
        {
            // The comparison ignores case, so ".CS" maps like ".cs"; an empty extension falls to
            // the default case and gives null. A null extension would throw here.
            switch (extension.ToLower())
            {
                case ".cs": return CsSolution.DefaultSolution;
                case ".vb": return VbSolution.DefaultSolution;
                case ".csx": return CsSolution.DefaultScriptSolution;
                case ".vbx": return VbSolution.DefaultScriptSolution;
                default: return null;
            }
        }
    }
}
