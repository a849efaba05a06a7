using System;
using System.Collections.Generic;
using System.IO;

namespace Veldevik.Common.RichScriptEdit
{
    /// <summary>
    /// The UI technology whose default assemblies a solution references.
    /// </summary>
    public enum TechnologyEnvironment
    {
        None,
        WinForms,
        WPF,
    }

    public enum TargetNETFrameworkVersion
    {
        /// <summary>
        /// The .NET Framework 4.8 reference assemblies, or the running framework's folder.
        /// </summary>
        Default,
    }

    /// <summary>
    /// Finds assembly files for references such as '#r "Foo.dll"' or '#r "System.Xml"'.
    /// </summary>
    public class AssemblyReferenceResolver
    {
        private IList<string> searchPaths;
        private string frameworkPath;
        private string baseDirectory;

        public AssemblyReferenceResolver(IList<string> searchPaths, string frameworkPath, string baseDirectory)
        {
            this.searchPaths = searchPaths ?? new string[0];
            this.frameworkPath = frameworkPath;
            this.baseDirectory = baseDirectory;
        }

        /// <summary>
        /// Looks for the reference beside the referencing file, in the base directory, the search
        /// paths and, when searchFramework is set, the framework folder; ".dll" is appended to a
        /// name without it. Returns null when no file is found.
        /// </summary>
        public string ResolveReference(string reference, string baseFilePath, bool searchFramework)
        {
            if (string.IsNullOrEmpty(reference))
                return null;
            string name = reference.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ||
                reference.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? reference : reference + ".dll";
            if (Path.IsPathRooted(name))
                return File.Exists(name) ? name : null;

            var folders = new List<string>();
            if (!string.IsNullOrEmpty(baseFilePath))
                folders.Add(Path.GetDirectoryName(baseFilePath));
            folders.Add(baseDirectory);
            folders.AddRange(searchPaths);
            if (searchFramework)
                folders.Add(frameworkPath);
            foreach (string folder in folders)
            {
                if (string.IsNullOrEmpty(folder))
                    continue;
                string path = Path.GetFullPath(Path.Combine(folder, name));
                if (File.Exists(path))
                    return path;
            }
            return null;
        }

        /// <summary>
        /// The folder holding mscorlib.dll and the other reference assemblies: the installed
        /// reference assemblies (Windows, or Mono's 4.8-api) or else the running framework's own.
        /// </summary>
        public static string GetPathToDotNetFrameworkReferenceAssemblies(TargetNETFrameworkVersion version)
        {
            string runtime = Path.GetDirectoryName(typeof(object).Assembly.Location);
            string[] folders =
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86),
                    "Reference Assemblies", "Microsoft", "Framework", ".NETFramework", "v4.8"),
                Path.Combine(Path.GetDirectoryName(runtime), "4.8-api"),
            };
            foreach (string folder in folders)
            {
                if (File.Exists(Path.Combine(folder, "mscorlib.dll")))
                    return folder;
            }
            return runtime;
        }
    }
}
