using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace Veldevik.Common.UI
{
	/// <summary>
	/// Represents a project and its properties and metadata.
	/// </summary>
	public class Project
	{
		/// <summary>
		/// Represents external project settings.
		/// </summary>
		public class ProjectUserSettings
		{
			/// <summary>
			/// XML template for the project settings XML file.
			/// </summary>
			private const string XmlTemplate = @"<?xml version=""1.0"" encoding=""utf-8""?> 
 <Project ToolsVersion=""14.0"" xmlns=""{0}""> 
 <PropertyGroup Condition=""'$(Configuration)|$(Platform)' == 'Debug|AnyCPU'""> 
 </PropertyGroup> 
 </Project>";

			/// <summary>
			/// XML namespace for the project settings XML file.
			/// </summary>
			private const string XmlNamespace = "http://schemas.microsoft.com/developer/msbuild/2003";

			private string settingsFileName = string.Empty;
			private string[] commandLineArgs;
			private string startProgram = string.Empty;
			private bool startExternalProgram;

			/// <summary>
			/// Gets the path and filename that was used to load the project from.
			/// </summary>
			public string SettingsFileName
			{
				get { return this.settingsFileName; }
			}

			/// <summary>
			/// Gets or sets project's command line arguments.
			/// </summary>
			public string[] CommandLineArgs
			{
				get { return this.commandLineArgs; }
				set { this.commandLineArgs = value; }
			}

			/// <summary>
			/// Gets or sets the starting program for Project execution.
			/// </summary>
			public string StartProgram
			{
				get { return this.startProgram; }
				set { this.startProgram = value; }
			}

			/// <summary>
			/// Gets or sets a value indicating whether Project should be launched via an external program.
			/// </summary>
			public bool StartExternalProgram
			{
				get { return this.startExternalProgram; }
				set { this.startExternalProgram = value; }
			}

			/// <summary>
			/// The file name is stored even if the file is missing, so a later Save creates it from
			/// the template.
			/// </summary>
			public virtual void Load(string settingsFileName)
			{
				this.settingsFileName = settingsFileName;
				if (!string.IsNullOrEmpty(settingsFileName) && new FileInfo(settingsFileName).Exists)
				{
					var doc = new XmlDocument();
					doc.Load(settingsFileName);

					if (doc != null)
					{
						// The first PropertyGroup whose Condition contains "Debug" wins. If there
						// is none, the whole document is scanned, so matching elements in any
						// configuration are read and the last one found wins.
						var node = this.FindConfigNode(doc, "Debug");
						if(node != null)
							this.ProcessSettingsNode(node);
						else
							this.ProcessSettingsNode(doc);
					}
				}
			}

			public virtual void Save()
			{
				if (!string.IsNullOrEmpty(this.settingsFileName))
				{
					// These flags record which of the three elements already exist, so each one
					// missing is appended once after the scan.
					bool hasStartAction = false, hasStartProgram = false, hasStartArgs = false;

					var doc = new XmlDocument();
					if (new FileInfo(this.settingsFileName).Exists)
						doc.Load(this.settingsFileName);

					// The Debug group that Load reads wins; without one, the first PropertyGroup
					// under any Project element is used, whatever its Condition.
					var node = this.FindConfigNode(doc, "Debug") ?? this.FindConfigNode(doc, string.Empty);
					// With no PropertyGroup, or a file that is missing or not yet created, the
					// document is replaced by the template. Anything else the loaded file held is
					// dropped.
					if (node == null)
					{
						doc.LoadXml(string.Format(XmlTemplate, XmlNamespace));
						node = this.FindConfigNode(doc, string.Empty);
					}

					if (node != null)
					{
						// Only direct children of the group are updated. Each matching element is
						// overwritten in place, so repeated elements all get the same value.
						for (int i = 0; i < node.ChildNodes.Count; i++)
						{
							string elementName = node.ChildNodes[i].Name;
							if (elementName == "StartAction")
							{
								// When external start is off, an existing StartAction is emptied
								// rather than removed.
								node.ChildNodes[i].InnerText = this.startExternalProgram ? "Program" : string.Empty;
								hasStartAction = true;
							}
							else if (elementName == "StartProgram")
							{
								node.ChildNodes[i].InnerText = this.startProgram;
								hasStartProgram = true;
							}
							else if (elementName == "StartArguments")
							{
								// The arguments are joined with single spaces, and Load splits
								// them back on spaces. An argument that itself holds a space comes
								// back as several arguments.
								node.ChildNodes[i].InnerText = this.commandLineArgs == null ? string.Empty : string.Join(" ", this.commandLineArgs);
								hasStartArgs = true;
							}
						}

						// A missing StartAction is added only when external start is on.
						// StartProgram is always added, even if empty. StartArguments is added
						// only when arguments are set.
						if (!hasStartAction && this.startExternalProgram)
							node.AppendChild(doc.CreateElement("StartAction", XmlNamespace)).InnerText = "Program";

						if (!hasStartProgram)
							node.AppendChild(doc.CreateElement("StartProgram", XmlNamespace)).InnerText = this.startProgram;

						if (!hasStartArgs && this.commandLineArgs != null)
							node.AppendChild(doc.CreateElement("StartArguments", XmlNamespace)).InnerText = string.Join(" ", this.commandLineArgs);
					}

					// UTF8Encoding(false) writes no byte order mark, matching the template's utf-8
					// declaration. The file is truncated and rewritten in full.
					var writer = new StreamWriter(this.settingsFileName, false, new System.Text.UTF8Encoding(false));
					doc.Save(writer);
					writer.Close();
				}
			}

			public virtual void Reset()
			{
				this.settingsFileName = string.Empty;
				this.commandLineArgs = null;
				this.startProgram = string.Empty;
				this.startExternalProgram = false;
			}

			private XmlNode FindConfigNode(XmlDocument document, string configName)
			{
				XmlNodeList nodeList = document.GetElementsByTagName("Project");
				if (nodeList.Count > 0)
				{
					foreach (XmlNode projNode in nodeList)
					{
						foreach (XmlNode propertyGroup in projNode.ChildNodes)
						{
							if (propertyGroup.Name == "PropertyGroup")
							{
								// configName is compared against string.Empty and matched with
								// Contains, which is case-sensitive.
								if (configName == string.Empty)
									return propertyGroup;

								// Whitespace and comment children have a null Attributes
								// collection; this line only sees nodes already named
								// "PropertyGroup".
								var condition = propertyGroup.Attributes.GetNamedItem("Condition");
								if (condition != null && condition.Value.Contains(configName))
									return propertyGroup;
							}
						}
					}
				}

				return null;
			}

			private void ProcessSettingsNode(XmlNode node)
			{
				if (node == null)
					return;

				var name = node.Name;
				if (name == "StartProgram")
					this.startProgram = node.FirstChild == null ? node.InnerText : node.FirstChild.InnerText;
				else if (name == "StartArguments")
					this.commandLineArgs = node.FirstChild == null ? node.InnerText.Split(' ') : node.FirstChild.InnerText.Split(' ');
				else if (name == "StartAction")
				{
					// Only the exact, case-sensitive text "Program" enables external start; any
					// other value turns it off.
					this.startExternalProgram = (node.FirstChild == null ? node.InnerText : node.FirstChild.InnerText) == "Program";
				}

				if (node.HasChildNodes)
				{
					foreach (XmlNode subNode in node.ChildNodes)
						this.ProcessSettingsNode(subNode);
				}
			}
		}

		/// <summary>
		/// Represents a reference to an assembly that this project uses.
		/// </summary>
		public class AssemblyReference
		{
			/// <summary>
			/// The name of the assembly.
			/// </summary>
			public string Name { get; set; }

			/// <summary>
			/// The absolute path to the assemblies to reference.
			/// </summary>
			public string HintPath { get; set; }

			/// <summary>
			/// The fully qualified name of the assembly.
			/// </summary>
			public string FullName { get; set; }
		}

		/// <summary>
		/// Represents a reference to another project that this project uses.
		/// </summary>
		public class ProjectReference
		{
			/// <summary>
			/// Creates a new instance of <see cref="ProjectReference"/>.
			/// </summary>
			/// <param name="name">The name of the associated project.</param>
			public ProjectReference(string name)
			{
				this.ProjectName = name;
				this.ProjectPath = string.Empty;
				this.ProjectGUID = string.Empty;
			}

			/// <summary>
			/// Creates a new instance of <see cref="ProjectReference"/>.
			/// </summary>
			/// <param name="name">The name of the associated project.</param>
			/// <param name="path">The path of the associated project.</param>
			/// <param name="guid">The GUID of the associated project.</param>
			public ProjectReference(string name, string path, string guid)
			{
				this.ProjectName = name;
				this.ProjectPath = path;
				this.ProjectGUID = guid;
			}

			/// <summary>
			/// The name of the referenced project.
			/// </summary>
			public string ProjectName { get; set; }

			/// <summary>
			/// The path to the referenced project.
			/// </summary>
			public string ProjectPath { get; set; }

			/// <summary>
			/// The GUID of the referenced project.
			/// </summary>
			public string ProjectGUID { get; set; }
		}

		/// <summary>
		/// Gets or sets whether this object represents a folder.
		/// This property is used by VSIntegration only.
		/// </summary>
		public bool IsFolder { get; set; }

		/// <summary>
		/// Gets or sets a parent object which contains subprojects.
		/// </summary>
		public Project Parent { get; set; }

		public List<Project> Nodes
		{
			get
			{
				return this.nodes;
			}
		}

		/// <summary>
		/// Gets or sets project's dependencies (guids separated by a semicolon). Format : "{guid}[;{guid}]*"
		/// </summary>
		public List<string> ProjectDependencies { get; set; }

		/// <summary>
		/// Gets or sets project's host GUID
		/// </summary>
		public string ProjectHostGuid { get; set; }

		/// <summary>
		/// Gets or sets the GUID of the project that this instance wraps.
		/// </summary>
		public string ProjectGuid { get; set; }

		/// <summary>
		/// Gets the path and filename that was used to load the project from.
		/// </summary>
		public string ProjectFileName
		{
			get { return this.projectFileName; }
		}

		/// <summary>
		/// Gets the root namespace of the project.
		/// </summary>
		public string RootNamespace
		{
			get { return this.rootNamespace; }
		}

		/// <summary>
		/// Gets the name of the project.
		/// </summary>
		public string ProjectName
		{
			get { return this.projectName; }
			set { this.projectName = value; }
		}
		
		/// <summary>
		/// Used internally by VSIntegration.
		/// </summary>
		public string RelativePath { get; set; }

		/// <summary>
		/// Gets the list of file containing code that is compiled into the project assembly. This list is read-only.
		/// </summary>
		public IList<string> Files
		{
			get { return this.files; }
		}

		/// <summary>
		/// Gets the list of the assemblies that this project references. This list is read-only.
		/// </summary>
		public IList<AssemblyReference> References
		{
			get { return this.references; }
		}

		/// <summary>
		/// Gets the list of the subprojects that this project references. This list is read-only.
		/// </summary>
		public IList<ProjectReference> ProjectReferences
		{
			get { return this.projectReferences; }
		}

		/// <summary>
		/// Gets the list of the namespace that are explicitly imported into the project. This list is read-only.
		/// </summary>
		public IList<string> ImportedNamespaces
		{
			get { return this.importedNamespaces; }
		}

		/// <summary>
		/// Gets the list of other resource files that are compiled into the project assembly. This list is read-only.
		/// </summary>
		public IList<string> Resources
		{
			get { return this.resources; }
		}

		/// <summary>
		/// Gets the list of auto-generated resource files that are compiled into the project assembly. This list is read-only.
		/// </summary>
		public IList<string> AssemblyResources
		{
			get { return this.assemblyResources; }
		}

		/// <summary>
		/// Gets whether this instance has a valid project file loaded.
		/// </summary>
		public bool HasProject
		{
			get { return !string.IsNullOrEmpty(this.projectFileName); }
		}

		/// <summary>
		/// Gets or sets whether the project is modified since it was last saved or since it was created if the project file does not exist.
		/// </summary>
		public bool IsModified
		{
			get { return this.isModified; }
			set
			{
				// The event fires only when the value actually changes, so setting true again for
				// each edit raises it once until it is cleared.
				if (this.isModified != value)
				{
					this.isModified = value;
					this.OnProjectModified();
				}
			}
		}

		/// <summary>
		/// Gets the default project code file extension. The extension does not include the dot.
		/// </summary>
		public string DefaultExtension
		{
			get
			{
				// An extension compared case-insensitively to ".vbproj" selects Visual Basic;
				// every other project, and no project at all, gives "cs".
				if (this.HasProject && string.Compare(Path.GetExtension(this.projectFileName), ".vbproj", true) == 0)
					return "vb";
				else
					return "cs";
			}
		}

		/// <summary>
		/// Gets the default project code file extension. This extension does include the dot.
		/// </summary>
		public string ProjectExtension
		{
			get
			{
				// Without a loaded project this is empty rather than ".cs", even though
				// DefaultExtension still reports "cs".
				if (!this.HasProject)
					return string.Empty;
				else
					return string.Format(".{0}", this.DefaultExtension);
			}
		}

		/// <summary>
		/// Gets the project external settings.
		/// </summary>
		public ProjectUserSettings UserSettings
		{
			get { return this.userSettings; }
		}

		/// <summary>
		/// Gets whether the project is a WPF project.
		/// </summary>
		public bool IsWpf
		{
			get { return this.isWpf; }
		}

		/// <summary>
		/// Gets the list of all the files that the project compiles into an assembly. This includes both code and resources files.
		/// </summary>
		/// <param name="includeProject">If True the list will also include the path to the project file.</param>
		/// <returns>A list of absolute paths as a list of strings.</returns>
		public IList<string> AllFiles(bool includeProject)
		{
			IList<string> fileList = new List<string>();

			foreach (string codeFile in this.Files)
				fileList.Add(codeFile);

			foreach (string resourceFile in this.Resources)
				fileList.Add(resourceFile);

			if (includeProject && !string.IsNullOrEmpty(this.projectFileName))
				fileList.Add(this.projectFileName);

			return fileList;
		}

		/// <summary>
		/// Resets the project to its initial state. Any unsaved data is discarde, all the project file lists are cleared and the project name and path are reset.
		/// </summary>
		public virtual void Reset()
		{
			this.files.Clear();
			this.resources.Clear();
			this.assemblyResources.Clear();
			this.references.Clear();
			this.projectReferences.Clear();
			this.importedNamespaces.Clear();
			this.isWpf = false;
			this.projectName = string.Empty;
			this.projectFileName = string.Empty;
			this.rootNamespace = string.Empty;
			// The user settings file name is cleared too, so Save does nothing until Load runs
			// again.
			this.userSettings.Reset();
			// This goes through the property, so clearing a modified project raises
			// ProjectModified.
			this.IsModified = false;
		}

		/// <summary>
		/// Loads a project from the specified project file name.
		/// </summary>
		/// <param name="projectFileName">The path and filename of the project file to load.</param>
		public virtual void Load(string projectFileName)
		{
			this.Load(projectFileName, Path.GetFileNameWithoutExtension(projectFileName));
		}

		/// <summary>
		/// Loads a project from the specified project file name and sets the project to the specified name.
		/// </summary>
		/// <param name="projectFileName">The path and filename of the project file to load.</param>
		/// <param name="projectName">The name of the project if it is not to be the same as on disk.</param>
		public virtual void Load(string projectFileName, string projectName)
		{
			// Folder nodes have no project file; they are left untouched, without a Reset, and
			// their user settings are not loaded.
			if (this.IsFolder)
				return;

			// Reset runs first so the lists are refilled from this file only. It also fires
			// ProjectModified if the project was modified.
			this.Reset();
			this.projectFileName = projectFileName;
			this.projectName = projectName;

			// A missing or empty file name still sets the name and path and leaves the lists
			// empty. HasProject then reports true for any non-empty name.
			if (!string.IsNullOrEmpty(projectFileName) && new FileInfo(projectFileName).Exists)
			{
				var doc = new XmlDocument();
				doc.Load(projectFileName);

				if (doc != null)
				{
					this.rootNamespace = this.GetRootNamespace(doc);
					this.ProcessProjectNode(doc);
				}
			}

			// The user settings live next to the project as "<projectFile>.user". For an empty
			// project name this becomes ".user", which names no existing file, so nothing is
			// loaded.
			this.userSettings.Load(string.Format("{0}.{1}", projectFileName, "user"));
		}

		/// <summary>
		/// Adds the specified file to the project if it is not already added. If the project has a resource file extension ("resx") it will be added to the resources list otherwise it will be added to the main files list.
		/// </summary>
		/// <param name="fileName">The filename or the path to the file to be added. If only the file name is passed as the parameter the path is resolved using the project path.</param>
		public void AddFile(string fileName)
		{
			// Files that don't exist on disk, rooted or relative to the project directory, are
			// silently ignored and the project is not marked modified.
			if (this.ResolveFile(fileName, out var absoluteFilePath))
			{
				// is the file a resource file?
				if (absoluteFilePath.EndsWith(".resx"))
				{
					// is it already in the project?
					if (!this.ResourceInProject(absoluteFilePath))
					{
						this.resources.Add(absoluteFilePath);
						this.IsModified = true;
					}
				}
				else
				{
					// is it already in the project?
					if (!this.FileInProject(absoluteFilePath))
					{
						this.files.Add(absoluteFilePath);
						this.IsModified = true;
					}
				}
			}
		}

		/// <summary>
		/// Removes the specified file to the project if it is pressent in the file list.
		/// </summary>
		/// <param name="fileName">The filename or the path to the file to be removed. If only the file name is passed as the parameter the path is resolved using the project path.</param>
		public void RemoveFile(string fileName)
		{
			if (this.ResolveFile(fileName, out var absoluteFilePath))
			{
				// is the file in the file list?
				if (this.FileInProject(absoluteFilePath, out var index))
				{
					this.files.RemoveAt(index);
					this.IsModified = true;
				}
				else if (this.ResourceInProject(absoluteFilePath, out index)) // is the file in the resource file list?
				{
					this.resources.RemoveAt(index);
					this.IsModified = true;
				}
			}
		}

		/// <summary>
		/// Adds the specified file to the project if it is not already added.
		/// </summary>
		/// <param name="reference">The filename or the full display name of the assembly to be added. If only the file name is passed as the parameter the path is resolved using the project path.</param>
		/// <returns>If an assembly with the given name is already referenced it return false otherwise true.</returns>
		public bool AddReference(string reference, string hintPath = null)
		{
			// is the assemly already referenced?
			if (!this.ReferenceInProject(reference))
			{
				// The new reference keeps the given text as both Name and FullName. A relative
				// path is not resolved here; resolving happens only when references are compared.
				this.references.Add(new AssemblyReference() { Name = reference, FullName = reference, HintPath = hintPath });
				this.IsModified = true;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Removes the specified file to the project if it is pressent in the file list.
		/// </summary>
		/// <param name="reference">The filename or the full display name of the assembly to be removed.. If only the file name is passed as the parameter the path is resolved using the project path.</param>
		/// <returns>If an assembly with the given name is found it return true otherwise false.</returns>
		public bool RemoveReference(string reference)
		{
			// is the assemly already referenced?
			if (this.ReferenceInProject(reference, out var index))
			{
				this.references.RemoveAt(index);
				this.IsModified = true;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Takes a list of references and tries to resolves them to their absolute path if they are relative paths.
		/// </summary>
		/// <param name="references">The list of references as a list of strings.</param>
		/// <returns>A list of references that are either resolved absolute paths or the orginal reference path.</returns>
		public IList<string> TryResolveAbsolutePaths(IList<string> references)
		{
			IList<string> resolvedReferences = new List<string>();

			foreach (string reference in references)
				resolvedReferences.Add(this.TryResolveAbsolutePath(reference));

			return resolvedReferences;
		}

		/// <summary>
		/// Tries to resolves a referenece absolute path if it is a relative paths.
		/// </summary>
		/// <param name="reference">The file path.</param>
		/// <returns>The resolved absolute path if file is found otherwise the original reference path.</returns>
		public string TryResolveAbsolutePath(string reference)
		{
			if (!Path.IsPathRooted(reference))
			{
				// Path.GetDirectoryName throws on an empty projectFileName and returns null for a
				// root path, so this needs a loaded project in a directory.
				string tmpReference = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(this.projectFileName), reference));
				if (new FileInfo(tmpReference).Exists)
					return tmpReference;
			}

			return reference;
		}

		/// <summary>
		/// Invokes the event handler for the ProjectModified event.
		/// </summary>
		protected virtual void OnProjectModified()
		{
			this.ProjectModified?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// Handles the ProjectModified event.
		/// </summary>
		public event EventHandler ProjectModified;

		/// <summary>
		/// Gets the root namespace as it is specified in the Project file.
		/// </summary>
		/// <param name="document">The Project XML document.</param>
		/// <returns>If succeeded it returns the root namespace otherwise null.</returns>
		private string GetRootNamespace(XmlDocument document)
		{
			var node = document.GetElementsByTagName("RootNamespace").Cast<XmlNode>().FirstOrDefault();
			if (node == null)
				return null;

			return node.InnerText;
		}

		private XmlNode FindNode(XmlNode node, string name)
		{
			if (node.HasChildNodes)
			{
				foreach (XmlNode subNode in node.ChildNodes)
				{
					if (string.Compare(subNode.Name, name) == 0)
						return subNode;
				}
			}

			return null;
		}

		private string GetProjectName(XmlNode node)
		{
			var subNode = this.FindNode(node, "Name");
			if (subNode != null)
				return subNode.InnerText;

			return string.Empty;
		}

		private string GetProjectPath(XmlNode node)
		{
			var subNode = node.Attributes.GetNamedItem("Include");
			if (subNode != null)
				return subNode.Value;

			return string.Empty;
		}

		private string GetProjectGUID(XmlNode node)
		{
			var subNode = this.FindNode(node, "Project");
			if (subNode != null)
				return subNode.InnerText;

			return string.Empty;
		}

		/// <summary>
		/// Processes a node from the Project XML document.
		/// </summary>
		/// <param name="node">The current node.</param>
		private void ProcessProjectNode(XmlNode node)
		{
			if (node == null)
				return;

			XmlNode include = null;
			switch (node.Name)
			{
				case "Compile":
				case "ApplicationDefinition":
				case "Page":
					include = node.Attributes.GetNamedItem("Include");
					if (include != null)
					{
						// Paths are joined with the project directory but not normalised, so ".."
						// parts stay in the stored entry. FileInProject normalises both sides when
						// comparing.
						string tmpPath = Path.Combine(Path.GetDirectoryName(this.projectFileName), include.Value);
						// Any compiled, page or application item ending in ".xaml", in any case,
						// marks the project as WPF; the flag is only ever set during loading.
						if (tmpPath.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
							this.isWpf = true;
						this.files.Add(tmpPath);
					}
					break;
				case "Reference":
					include = node.Attributes.GetNamedItem("Include");
					if (include != null)
					{
						string name = include.Value;
						string fullName = name;

						var hintPathNode = this.FindNode(node, "HintPath");
						string hintPath = hintPathNode != null ? hintPathNode.InnerText : string.Empty;
						
						// FullName becomes the resolved absolute HintPath only when that file
						// exists. Otherwise it keeps the Include text, the name used later for
						// duplicate checks.
						if (!string.IsNullOrEmpty(hintPath) && this.ResolvePath(hintPath, out var absoluteReferencePath))
							fullName = absoluteReferencePath;

						this.references.Add(new AssemblyReference() { Name = name, HintPath = hintPath, FullName = fullName });
					}
					break;
				case "ProjectReference":
					var subProjectName = GetProjectName(node);
					var subProjectPath = GetProjectPath(node);
					var subProjectGUID = GetProjectGUID(node);
					var subProject = new ProjectReference(subProjectName, subProjectPath, subProjectGUID);

					this.projectReferences.Add(subProject);
					break;
				case "Import":
					include = node.Attributes.GetNamedItem("Include");
					if (include != null)
						this.importedNamespaces.Add(include.Value);
					break;
				case "EmbeddedResource":
					include = node.Attributes.GetNamedItem("Include");
					if(include != null)
					{
						string resourceFileName = Path.Combine(Path.GetDirectoryName(this.projectFileName), include.Value);
						// Only direct children are searched for Generator. The two named
						// generators route the file to AssemblyResources; any other generator, or
						// none, puts it in Resources.
						var generatorNode = node.ChildNodes.Cast<XmlNode>().FirstOrDefault(x => x.Name == "Generator");

						if (generatorNode != null)
						{
							// The generator names are compared exactly, with case.
							if (generatorNode.InnerText == "ResXFileCodeGenerator" || generatorNode.InnerText == "VbMyResourcesResXFileCodeGenerator")
								this.assemblyResources.Add(resourceFileName);
							else
								this.resources.Add(resourceFileName);
						}
						else
							this.resources.Add(resourceFileName);
					}
					break;
					default:
						break;
			}

			// Recursion visits every descendant, so matching items are collected whatever
			// ItemGroup or Choose nests them. Nothing checks for duplicates while loading.
			if (node.HasChildNodes)
			{
				foreach (XmlNode subNode in node.ChildNodes)
					this.ProcessProjectNode(subNode);
			}
		}

		/// <summary>
		/// Resolves a path if it is relative to the project path.
		/// </summary>
		/// <param name="reference">The path referenced.</param>
		/// <param name="path">The resolved path if the function succeeds otherwise the original path.</param>
		/// <returns>True if the path exists otherwise false.</returns>
		private bool ResolvePath(string reference, out string path)
		{
			path = reference;

			// A rooted reference is never rewritten; the result only reports whether it exists.
			if (Path.IsPathRooted(reference))
				return new FileInfo(path).Exists;

			// try to resolve the rest of it
			string relativeReferencePath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(this.projectFileName), reference));
			// GetFullPath always returns a rooted path, so in practice only the existence test
			// decides here.
			if (Path.IsPathRooted(relativeReferencePath) && new FileInfo(relativeReferencePath).Exists)
			{
				path = relativeReferencePath;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Resolves a file content of a path if it is relative to the project path.
		/// </summary>
		/// <param name="fileName">The path of the file.</param>
		/// <param name="path">The resolved path if the function succeeds otherwise the original path.</param>
		/// <returns>True if the path exists otherwise false.</returns>
		private bool ResolveFile(string fileName, out string path)
		{
			// A rooted name that doesn't exist still falls through. Combining a rooted name keeps
			// it unchanged, so the second test fails the same way.
			if (Path.IsPathRooted(fileName) && new FileInfo(fileName).Exists)
			{
				path = fileName;
				return true;
			}

			// try to resolve the rest of it
			path = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(this.projectFileName), fileName));
			if (Path.IsPathRooted(path) && new FileInfo(path).Exists)
				return true;

			return false;
		}

		/// <summary>
		/// Checks whether a given file is in the project or not.
		/// </summary>
		/// <param name="fileName">The absolute path of the file.</param>
		/// <returns>True if the file is in the project otherwise false.</returns>
		private bool FileInProject(string fileName)
		{
			return this.FileInProject(fileName, out var index);
		}

		private bool FileInProject(string fileName, out int index)
		{
			index = -1;

			for (int i = 0; i < this.Files.Count; i++)
			{
				// Both sides pass through Path.GetFullPath and compare ignoring case, so
				// "a\..\B.cs" and "b.cs" in the same directory count as the same file.
				if (string.Compare(Path.GetFullPath(this.Files[i]), Path.GetFullPath(fileName), true) == 0)
				{
					index = i;
					return true;
				}
			}

			return false;
		}

		private bool ResourceInProject(string fileName)
		{
			return this.ResourceInProject(fileName, out var index);
		}

		private bool ResourceInProject(string fileName, out int index)
		{
			index = -1;

			for (int i = 0; i < this.Resources.Count; i++)
			{
				// Only the stored entry goes through GetFullPath here, so fileName must already be
				// absolute and normalised; ResolveFile supplies such a path for a relative name.
				if (string.Compare(Path.GetFullPath(this.Resources[i]), fileName, true) == 0)
				{
					index = i;
					return true;
				}
			}

			return false;
		}

		private bool ReferenceInProject(string reference)
		{
			return this.ReferenceInProject(reference, out var index);
		}

		private string GetReferenceName(string reference)
		{
			if (Path.IsPathRooted(reference))
				return reference;

			// try to resolve the rest of it
			string path = this.TryResolveAbsolutePath(reference);
			// TryResolveAbsolutePath hands back the unrooted input when no file is found, so a
			// rooted result means a file exists beside the project.
			if (Path.IsPathRooted(path))
				return path;

			// at last return the assembly name by parsing the assemly display name
			try
			{
				// parse AssemblyName
				var assemblyName = new AssemblyName(reference);
				// version will be null if it is only a path
				if (assemblyName.Version != null)
					return assemblyName.Name;
			}
			catch
			{

			}

			return reference;
		}

		private bool ReferenceInProject(string reference, out int index)
		{
			index = -1;

			for (int i = 0; i < this.References.Count; i++)
			{
				if (string.Compare(this.GetReferenceName(this.References[i].FullName), this.GetReferenceName(reference), true) == 0)
				{
					index = i;
					return true;
				}
			}

			return false;
		}

		private IList<string> files = new List<string>();
		private IList<AssemblyReference> references = new List<AssemblyReference>();
		private IList<ProjectReference> projectReferences = new List<ProjectReference>();
		private IList<string> importedNamespaces = new List<string>();
		private IList<string> resources = new List<string>();
		private IList<string> assemblyResources = new List<string>();

		private string projectName = string.Empty;
		private string projectFileName = string.Empty;
		private string rootNamespace = string.Empty;
		private bool isWpf;
		private bool isModified;

		private ProjectUserSettings userSettings = new ProjectUserSettings();

		private List<Project> nodes = new List<Project>();
	}
}
