/*
 * Wraps a Roslyn AdhocWorkspace that tracks one project, and edits it through immutable Solution
 * snapshots: each change is built by a callback on the current solution and applied by
 * ApplySolutionChanges, which retries until the workspace accepts it. The workspace is created
 * lazily on the first read of Workspace, Project, ProjectId or Solution. InitWorkspace then fills
 * in the search folders and base directory, asks the overridable CreateDefaultProject for a
 * project, and loads the default references. Assembly names become file paths through
 * ResolveAssemblyName, and documents are found by path or name through FindDocument. Listeners
 * added with AddNotifier hear of changes through Update, which stays silent while any BeginUpdate
 * or DisableUpdate call is still unmatched.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Veldevik.Common.RichScriptEdit.Roslyn
{
    /// <summary>
    /// Represents solution and MSBuild based project via Roslyn compiler.
    /// </summary>
    public class RoslynSolution
    {
        /// <summary>
        /// Guards lazy creation in EnsureWorkspaceCreated; the Workspace and Project getters create
        /// the workspace without taking it.
        /// </summary>
        private readonly object workspaceLock = new object();
        private string frameworkPath;
        /// <summary>
        /// Nesting depth of BeginUpdate and DisableUpdate calls; Update notifies listeners only
        /// when this is zero.
        /// </summary>
        private int updateCount;
        private Workspace workspace;
        /// <summary>
        /// Null when CreateDefaultProject returns no project, as the base implementation does.
        /// </summary>
        private ProjectId projectId;
        /// <summary>
        /// Cached snapshot; the Project getter replaces it with the workspace's current version
        /// whenever projectId is set.
        /// </summary>
        private Project project;
        /// <summary>
        /// Decides whether the script-only steps run: rebuilding compilation options when search
        /// paths change, and re-annotating the documents that reference an added or removed file.
        /// </summary>
        private SourceCodeKind sourceKind;
        /// <summary>
        /// Empty arrays rather than null so the search loops can run before the workspace exists;
        /// InitWorkspace sets the assembly search paths, if still empty, to the framework folder and
        /// its WPF subfolder.
        /// </summary>
        private string[] assemblySearchPaths = new string[0];
        private string[] scriptSearchPaths = new string[0];
        private string[] conditionals = new string[0];
        private string baseDirectory = string.Empty;
        private TargetNETFrameworkVersion targetFrameworkVersion = TargetNETFrameworkVersion.Default;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoslynSolution"/> class.
        /// </summary>
        /// <param name="sourceKind">Kind of the source code: regular code or script.</param>
        public RoslynSolution(SourceCodeKind sourceKind = SourceCodeKind.Regular)
        {
            this.sourceKind = sourceKind;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RoslynSolution"/> class.
        /// </summary>
        public RoslynSolution()
        {
        }

        /// <summary>
        /// Raised by Notify; its handlers are INotifier.Notification methods added through
        /// AddNotifier.
        /// </summary>
        private event EventHandler NotifyHandler;

        public TargetNETFrameworkVersion TargetFrameworkVersion
        {
            get => targetFrameworkVersion;
            set => targetFrameworkVersion = value;
        }

        public SourceCodeKind SourceKind
        {
            get => sourceKind;
        }

        public string FrameworkPath
        {
            get
            {
                // An explicitly set path wins. Otherwise the path is recomputed from
                // targetFrameworkVersion on every read, so a later version change shows here but
                // not in search paths that InitWorkspace has already built.
                if (!string.IsNullOrEmpty(frameworkPath))
                    return frameworkPath;
                return AssemblyReferenceResolver.GetPathToDotNetFrameworkReferenceAssemblies(
                    targetFrameworkVersion);
            }

            set => frameworkPath = value;
        }

        public Workspace Workspace
        {
            get
            {
                // Creates the workspace on first read; unlike ProjectId and Solution, this getter
                // does not take workspaceLock.
                if (workspace == null)
                    InitWorkspace();
                return workspace;
            }
        }

        public ProjectId ProjectId
        {
            get
            {
                EnsureWorkspaceCreated();
                return projectId;
            }
        }

        public Project Project
        {
            get
            {
                if (workspace == null)
                    InitWorkspace();
                // Roslyn solutions are immutable, so a cached Project goes stale after every
                // applied change. With a project id it is re-read from CurrentSolution; without
                // one, the field set by the internal setter or by InitWorkspace is returned.
                return projectId == null ? project : (project = workspace.CurrentSolution.GetProject(projectId));
            }

            internal set => project = value;
        }

        public Solution Solution
        {
            get
            {
                EnsureWorkspaceCreated();
                // Still null if InitWorkspace failed before the workspace was assigned and the
                // exception went to HandleException.
                if (workspace == null)
                    return null;
                return workspace.CurrentSolution;
            }
        }

        public virtual string[] AssemblySearchPaths
        {
            get => assemblySearchPaths;

            set
            {
                assemblySearchPaths = value;
                // Reading Project here can itself create the workspace; InitWorkspace keeps the
                // value just set.
                if (SourceKind == SourceCodeKind.Script && Project != null && ProjectId != null)
                {
                    // GetCompilationOptions is called again after the field changed, so the
                    // project's options are rebuilt with the new folders.
                    ApplySolutionChanges((s) =>
                    {
                        return s.WithProjectCompilationOptions(ProjectId, GetCompilationOptions());
                    });
                }
            }
        }

        public virtual string[] ScriptSearchPaths
        {
            get => scriptSearchPaths;

            set
            {
                scriptSearchPaths = value;
                // Same rule as AssemblySearchPaths: only script projects get rebuilt compilation
                // options.
                if (SourceKind == SourceCodeKind.Script && Project != null && ProjectId != null)
                {
                    ApplySolutionChanges((s) =>
                    {
                        return s.WithProjectCompilationOptions(ProjectId, GetCompilationOptions());
                    });
                }
            }
        }

        public virtual string[] Conditionals
        {
            get => conditionals;
            set
            {
                conditionals = value;
                // Unlike the search-path setters, this applies to regular and script projects
                // alike, because conditionals go into the parse options. Reading ProjectId may
                // create the workspace first.
                if (ProjectId != null)
                {
                    ApplySolutionChanges((s) =>
                    {
                        return s.WithProjectParseOptions(ProjectId, GetParserOptions());
                    });
                }
            }
        }

        public string BaseDirectory
        {
            get => baseDirectory;
            set => baseDirectory = value;
        }

        /// <summary>
        /// Gets the update count.
        /// </summary>
        /// <value>
        /// The update count.
        /// </value>
        public int UpdateCount
        {
            get => updateCount;
        }

        public Document FindDocument(string fileName)
        {
            Document result = null;
            if (Project == null)
                return null;
            // An exact file-path match in any project of the solution wins; when several documents
            // match, the first id is used.
            var ids = Solution.GetDocumentIdsWithFilePath(fileName);
            if (ids.Any())
            {
                var id = ids.First();
                result = Solution.GetProject(id.ProjectId).GetDocument(id);
            }
            else
            {
                // Without a path match, each project is searched by document name, with or without
                // extension.
                foreach (var project in Solution.Projects.OrderBy(p => p == Project))
                {
                    // Two documents in one project can match, for example "a.cs" and "a.csx" both
                    // reducing to "a"; an exact name is taken first.
                    result = project.Documents.OrderBy(x => x.Name != fileName)
                        .FirstOrDefault(x => x.Name == fileName ||
                        RemoveExtension(x.Name) == RemoveExtension(fileName));
                    if (result != null)
                        break;
                }
            }

            return result;
        }

        public virtual Project CreateDefaultProject()
        {
            return null;
        }

        public virtual Project CreateDefaultProject(ProjectId projectId)
        {
            return null;
        }

        /// <summary>
        /// Probes name + ".dll" in baseDirectory first, then in each non-blank search path, and
        /// returns the first file that exists, or an empty string. With baseDirectory "C:\app" and
        /// name "System.Drawing", C:\app\System.Drawing.dll is tried before the framework folders.
        /// A blank base directory returns empty at once, without trying the search paths.
        /// </summary>
        public virtual string ResolveAssemblyName(string name)
        {
            if (string.IsNullOrEmpty(baseDirectory) ||
                string.IsNullOrWhiteSpace(baseDirectory))
            {
                return string.Empty;
            }

            string result;

            result = Path.Combine(baseDirectory, name + ".dll");
            if (new FileInfo(result).Exists)
                return result;

            foreach (string path in assemblySearchPaths)
            {
                if (string.IsNullOrEmpty(path) ||
                    string.IsNullOrWhiteSpace(path))
                {
                    continue;
                }

                result = Path.Combine(path, name + ".dll");
                if (new FileInfo(result).Exists)
                    return result;
            }

            return string.Empty;
        }

        /// <summary>
        /// Registers default namespaces for the current project source type.
        /// </summary>
        /// <returns><see langword="True"/> if the namespaces were registered.</returns>
        public virtual bool RegisterNamespaces(string[] nameSpaces)
        {
            return false;
        }

        /// <summary>
        /// Finds and registers the assembly by the specified name.
        /// </summary>
        /// <param name="name">File name of the assembly.</param>
        /// <returns></returns>
        public virtual bool RegisterAssembly(string name)
        {
            // Reading Project may create the workspace, so this check also triggers the lazy
            // setup.
            if (Project == null)
                return false;
            string path = ResolveAssemblyName(name);
            if (string.IsNullOrEmpty(path))
                return false;

            // AddReference skips a reference whose display text is already present, and it calls
            // Update either way.
            AddReference(CreateMetadataReference(path, name));
            return true;
        }

        /// <summary>
        /// Unregisters the assembly by the specified name.
        /// </summary>
        /// <param name="name">File name of the assembly.</param>
        /// <returns></returns>
        public bool UnregisterAssembly(string name)
        {
            // Resolution uses the same folders as registration, so the path found matches the
            // display text of the reference that RegisterAssembly created from it. If the folders
            // changed in between, a different path may be found, and then nothing is removed.
            string path = ResolveAssemblyName(name);
            if (string.IsNullOrEmpty(path))
                return false;
            if (Project == null)
                return false;
            // Both sides are lower-cased before comparing, so C:\Lib\A.dll and c:\lib\a.dll match.
            MetadataReference reference = Project.MetadataReferences.FirstOrDefault(
                (meta) => meta.Display.ToLower() == path.ToLower());

            if (reference == null)
                return false;

            ApplySolutionChanges((s) =>
            {
                return s.RemoveMetadataReference(ProjectId, reference);
            });

            return true;
        }

        public virtual void AddReference(MetadataReference reference)
        {
            var project = Project;
            if (project == null)
                return;
            // Matched by display text, ignoring case, through FindReference.
            MetadataReference old = FindReference(project, reference.Display);
            if (old == null)
            {
                ApplySolutionChanges((s) =>
                {
                    return s.AddMetadataReference(ProjectId, reference);
                });
            }

            // Runs even when nothing was added; inside a BeginUpdate block it stays silent.
            Update();
        }

        /// <summary>
        /// Registers the assemblies by the specified names.
        /// </summary>
        /// <param name="references">File names of the assemblies.</param>
        /// <returns></returns>
        public virtual bool RegisterAssemblies(string[] references)
        {
            var project = Project;
            if (project == null)
                return false;

            // Batching suppresses per-reference notifications; EndUpdate sends one notification
            // when the count returns to zero.
            BeginUpdate();
            try
            {
                List<MetadataReference> newReferences = new List<MetadataReference>();

                foreach (string name in references)
                {
                    string path = ResolveAssemblyName(name);
                    if (!string.IsNullOrEmpty(path))
                    {
                        // Existing references are checked against the project captured at the
                        // start, and all additions are applied together in one
                        // AddMetadataReferences change.
                        MetadataReference old = FindReference(project, path);
                        if (old == null)
                            newReferences.Add(CreateMetadataReference(path, name));
                    }
                }

                if (newReferences.Count > 0)
                {
                    ApplySolutionChanges((s) =>
                    {
                        return s.AddMetadataReferences(ProjectId, newReferences);
                    });
                }
            }

            finally
            {
                EndUpdate();
            }
            // True whenever a project exists, even if no name resolved or every reference was
            // already present.
            return true;
        }

        /// <summary>
        /// Registers the default assemblies taking in account project source type.
        /// </summary>
        /// <param name="keepExisting"><see langword="True"/> to keep existing assemblies in the
        /// project; otherwise, <see langword="false"/>.</param>
        /// <returns></returns>
        public virtual RoslynSolution WithDefaultAssemblies(
            TechnologyEnvironment technology = TechnologyEnvironment.WinForms, bool keepExisting = false)
        {
            if (Project == null)
                return this;

            BeginUpdate();
            try
            {
                List<MetadataReference> references = new List<MetadataReference>();
                string[] assemblies = null;
                // Any other technology leaves assemblies null, and the reference list is then left
                // unchanged.
                switch (technology)
                {
                    case TechnologyEnvironment.WinForms:
                        assemblies = new string[] { "mscorlib", "System", "System.Core",
                            "System.Drawing", "System.Windows.Forms",
                        };
                        break;

                    case TechnologyEnvironment.WPF:
                        assemblies = new string[] { "mscorlib", "System", "System.Core",
                            "System.Xaml", "System.Xml", "WindowsBase", "PresentationFramework", "PresentationCore",
                        };
                        break;
                }

                if (assemblies != null)
                {
                    foreach (string name in assemblies)
                    {
                        string path = ResolveAssemblyName(name);
                        // Names that do not resolve to a file are dropped without error.
                        if (!string.IsNullOrEmpty(path))
                            references.Add(CreateMetadataReference(path, name));
                    }
                    if (keepExisting)
                    {
                        // Existing references are appended after the defaults. Without
                        // keepExisting they are discarded, because WithProjectMetadataReferences
                        // replaces the whole list.
                        foreach (MetadataReference r in Project.MetadataReferences)
                        {
                            references.Add(r);
                        }
                    }

                    ApplySolutionChanges((s) =>
                    {
                        return s.WithProjectMetadataReferences(
                            ProjectId, references);
                    });
                }
            }
            finally
            {
                EndUpdate();
            }
            return this;
        }

        public void RegisterCodeFiles(string[] files)
        {
            BeginUpdate();
            try
            {
                // With a null document, ReplaceDocument looks the file up by name and either
                // updates its text or adds it. A read error leaves the loop, but finally still
                // ends the batch.
                foreach (string file in files)
                    ReplaceDocument(null, file, System.IO.File.ReadAllText(file));
            }
            finally
            {
                EndUpdate();
            }
        }

        public void UnregisterCodeFiles(string[] files)
        {
            BeginUpdate();
            try
            {
                foreach (string file in files)
                    RemoveDocument(file);
            }
            finally
            {
                EndUpdate();
            }
        }

        /// <summary>
        /// Removes the document.
        /// </summary>
        /// <param name="documentId">Id of the document.</param>
        /// <returns></returns>
        public virtual bool RemoveDocument(DocumentId documentId)
        {
            if (Solution == null)
                return false;
            bool removed = false;
            // For scripts, the documents that reference this one are re-annotated before it is
            // removed, while ResolveEmbeddedDocuments can still find it in the solution.
            if (sourceKind == SourceCodeKind.Script)
                ResolveEmbeddedDocuments(documentId);
            if (workspace.IsDocumentOpen(documentId))
                workspace.CloseDocument(documentId);

            ApplySolutionChanges((s) =>
            {
                // removed is reassigned on every retry, so it reflects the solution the change was
                // finally applied to.
                if (!(removed = s.ContainsDocument(documentId)))
                    return s;

                return s.RemoveDocument(documentId);
            });

            if (removed)
                Update();

            return removed;
        }

        /// <summary>
        /// Removes the document.
        /// </summary>
        /// <param name="fileName">Name of the document file.</param>
        /// <returns></returns>
        public virtual bool RemoveDocument(string fileName)
        {
            Document document = FindDocument(fileName);
            if (document == null)
                return false;
            return RemoveDocument(document.Id);
        }

        /// <summary>
        /// Adds the document.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public virtual Document AddDocument(string fileName, string text)
        {
            if (Solution == null)
                return null;

            if (ProjectId == null)
                return null;

            // The file name serves as both the debug name and the file path, so FindDocument's
            // path lookup finds this document later.
            DocumentId documentId = DocumentId.CreateNewId(ProjectId, fileName);

            ApplySolutionChanges((s) => s.AddDocument(documentId, fileName, text, null, fileName));

            // Embedded resolution runs after the add, because it needs the new document to be in
            // the solution.
            if (sourceKind == SourceCodeKind.Script)
                ResolveEmbeddedDocuments(documentId);

            workspace.OpenDocument(documentId, true);
            Update();

            // Re-read from the current solution, since the snapshot taken before the change does
            // not contain the document.
            return Solution.GetProject(documentId.ProjectId).GetDocument(documentId);
        }

        /// <summary>
        /// Replaces the document.
        /// </summary>
        /// <param name="document">Document to replace</param>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public virtual Document ReplaceDocument(Document document, string fileName, string text)
        {
            if (Solution == null)
                return null;

            // When no document is given, a lookup by file name decides between updating existing
            // text and adding a new document.
            if (document == null)
                document = FindDocument(fileName);

            if (document != null)
            {
                DocumentId documentId = document.Id;
                try
                {
                    ApplySolutionChanges(
                        (s) => s.WithDocumentText(documentId,
                            Microsoft.CodeAnalysis.Text.SourceText.From(text), PreservationMode.PreserveIdentity));
                }
                catch (Exception)
                {
                }
                // Returned from the current solution, so the caller holds the latest snapshot for
                // its next ReplaceDocument call.
                return Solution.GetProject(documentId.ProjectId).GetDocument(documentId);
            }

            return AddDocument(fileName, text);
        }

        public virtual void Notify(EventArgs e)
        {
            if (NotifyHandler != null)
                NotifyHandler(this, e);
        }

        public virtual void AddNotifier(INotifier sender)
        {
            // Adding the same notifier twice subscribes it twice, so it is then called twice per
            // notification.
            NotifyHandler += sender.Notification;
        }

        public virtual void RemoveNotifier(INotifier sender)
        {
            NotifyHandler -= sender.Notification;
        }

        /// <summary>
        /// Begins an update session that allow all changes to be aggregated without send each
        /// individual notification.
        /// </summary>
        /// <returns></returns>
        public int BeginUpdate()
        {
            // Two BeginUpdate calls give 2. The first EndUpdate gives 1 and stays silent; the
            // second gives 0 and calls Update, which notifies the listeners once.
            updateCount++;
            return updateCount;
        }

        /// <summary>
        /// Ends an update session.
        /// </summary>
        /// <returns></returns>
        public int EndUpdate()
        {
            updateCount--;
            if (updateCount == 0)
                Update();
            return updateCount;
        }

        /// <summary>
        /// Disables the update.
        /// </summary>
        /// <returns></returns>
        public int DisableUpdate()
        {
            // Counts like BeginUpdate, but the matching EnableUpdate never notifies, so changes
            // made in between go unreported until the next Update at count zero.
            updateCount++;
            return updateCount;
        }

        /// <summary>
        /// Enables the update.
        /// </summary>
        /// <returns></returns>
        public int EnableUpdate()
        {
            updateCount--;
            return updateCount;
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public void Update()
        {
            // Silent whenever any BeginUpdate or DisableUpdate call is still unmatched.
            if (updateCount == 0)
                Notify(EventArgs.Empty);
        }

        /// <summary>
        /// Finds a reference by the specified path.
        /// </summary>
        /// <param name="path">Path to the reference.</param>
        /// <returns></returns>
        protected virtual MetadataReference FindReference(Project project, string path)
        {
            if (project == null)
                return null;
            if (string.IsNullOrEmpty(path))
                return null;
            return project.MetadataReferences.FirstOrDefault(
                        (meta) => meta.Display.ToLower() == path.ToLower());
        }

        protected virtual bool IsScriptFileReferenced(SyntaxNode root, string fileName)
        {
            return false;
        }

        protected virtual void ResolveEmbeddedDocuments(DocumentId documentId)
        {
            // Global switch; when it is off, referencing script documents are never re-annotated.
            if (!ParserConsts.ProcessEmbeddedScriptDocuments)
                return;

            var document = Solution.GetDocument(documentId);
            if (document == null || string.IsNullOrEmpty(document.FilePath))
                return;
            var project = document.Project;

            if (project == null)
                return;
            foreach (var doc in project.Documents)
            {
                // The document itself is skipped; only other documents that reference its path are
                // touched.
                if (doc == document)
                    continue;
                SyntaxTree tree = doc.GetSyntaxTreeAsync().Result;
                if (tree != null)
                {
                    SyntaxNode root = tree.GetRoot();
                    if (IsScriptFileReferenced(root, document.FilePath))
                    {
                        // A fresh annotation carrying the time of day makes a new root object.
                        // WithDocumentSyntaxRoot then produces a changed document for each
                        // referencing script, although annotations leave its text as it was.
                        SyntaxNode newRoot = root.WithAdditionalAnnotations(
                            new SyntaxAnnotation(DateTime.Now.TimeOfDay.ToString()));
                        ApplySolutionChanges((s) =>
                        {
                            return s.WithDocumentSyntaxRoot(doc.Id, newRoot);
                        });
                    }
                }
            }
        }

        protected virtual CompilationOptions GetCompilationOptions()
        {                       
            return null;
        }

        protected virtual ParseOptions GetParserOptions()
        {
            return null;
        }

        protected MetadataReference CreateMetadataReference(string path, string name)
        {
            return MetadataReference.CreateFromFile(path);
        }

        protected virtual void HandleException(Exception exception)
        {
        }

        /// <summary>
        /// TryApplyChanges returns false when the workspace's solution changed after the callback
        /// read it, and the loop then rebuilds the change from the newer solution, so a callback
        /// may run more than once. When Solution is null, nothing is applied.
        /// </summary>
        protected virtual void ApplySolutionChanges(Func<Solution, Solution> action)
        {
            if (Solution != null)
            {
                Solution newSolution;

                do
                {
                    // Solution is read again on each pass, so a retry starts from the latest
                    // snapshot.
                    newSolution = action(Solution);
                }
                while (!workspace.TryApplyChanges(newSolution));
            }
        }

        /// <summary>
        /// The workspace is assigned first, so the Project and Solution reads made by
        /// WithDefaultAssemblies find it and do not re-enter this method. Search paths and the base
        /// directory are filled in before the default references are resolved, because
        /// ResolveAssemblyName reads both. Any exception is passed to HandleException.
        /// </summary>
        protected void InitWorkspace()
        {
            try
            {
                workspace = new AdhocWorkspace();
                // Folders a caller set before first use are kept.
                if (assemblySearchPaths == null || assemblySearchPaths.Length == 0)
                    assemblySearchPaths = new string[]
                    {
                        FrameworkPath,
                        Path.Combine(FrameworkPath, "WPF"),
                    };
                // Falls back to the application's own folder, which ResolveAssemblyName probes
                // before the search paths.
                if (string.IsNullOrEmpty(baseDirectory))
                    baseDirectory = AppDomain.CurrentDomain.BaseDirectory;

                // The base CreateDefaultProject returns null, which leaves projectId null and
                // makes WithDefaultAssemblies return at once.
                project = CreateDefaultProject(ProjectId.CreateNewId());
                projectId = project != null ? project.Id : null;
                // Uses the defaults: WinForms assemblies, replacing any references the project
                // already had.
                WithDefaultAssemblies();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
        }

        private void EnsureWorkspaceCreated()
        {
            lock (workspaceLock)
            {
                // Checked inside the lock, so two callers of this method cannot both create a
                // workspace.
                if (workspace == null)
                    InitWorkspace();
            }
        }

        private string RemoveExtension(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return fileName;
            // Keeps the folder: "src\a.cs" becomes "src\a", and "a.csx" becomes "a" because the
            // empty folder adds nothing to the result.
            return Path.Combine(Path.GetDirectoryName(fileName),
                Path.GetFileNameWithoutExtension(fileName));
        }
    }
}
