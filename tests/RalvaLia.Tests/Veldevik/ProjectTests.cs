/*
 * Exercises the Project model and ProjectExplorer against a real temporary project directory. Each
 * test instance builds its own folder with empty source files and a hand-written MSBuild project,
 * then loads, edits, saves and reloads it through Project. Load is the shared entry point, so
 * every reload reads the file as last saved. Dispose removes the whole folder afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Veldevik.Common.UI;
using Xunit;

namespace RalvaLia.Tests
{
	public class ProjectModelTests : IDisposable
	{
		/// <summary>
		/// The Guid suffix gives each test instance its own directory, so repeated or parallel runs
		/// never share files.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "veldevik-tests-" + Guid.NewGuid().ToString("N"));
		readonly string file;

		public ProjectModelTests()
		{
			file = Path.Combine(dir, "App.csproj");
			Directory.CreateDirectory(Path.Combine(dir, "Forms"));
			Directory.CreateDirectory(Path.Combine(dir, "lib"));
			// Util.cs is created on disk but left out of the project, so AddFile has an existing
			// file to add later.
			foreach (string f in new[] { "Forms/Main.cs", "Forms/Main.Designer.cs", "Forms/Main.resx", "Util.cs", "lib/Lib.dll" })
				File.WriteAllText(Path.Combine(dir, f), "");
			// Item paths use backslashes, and the save test later checks that untouched items keep
			// them.
			File.WriteAllText(file, "<Project ToolsVersion=\"14.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">" +
				"<PropertyGroup><RootNamespace>App</RootNamespace></PropertyGroup><ItemGroup>" +
				"<Reference Include=\"System\" /><Reference Include=\"Lib\"><HintPath>lib\\Lib.dll</HintPath></Reference>" +
				"<Compile Include=\"Forms\\Main.cs\" /><Compile Include=\"Forms\\Main.Designer.cs\" />" +
				"<EmbeddedResource Include=\"Forms\\Main.resx\" /><Import Include=\"System.Text\" />" +
				"<EmbeddedResource Include=\"Properties\\Resources.resx\"><Generator>ResXFileCodeGenerator</Generator></EmbeddedResource>" +
				"</ItemGroup></Project>");
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		Project Load()
		{
			var project = new Project();
			project.Load(file);
			return project;
		}

		[Fact]
		public void LoadsEditsAndSavesThroughMSBuild()
		{
			Project project = Load();
			Assert.Equal("App", project.RootNamespace);
			Assert.Equal(new[] { "Main.cs", "Main.Designer.cs" }, project.Files.Select(Path.GetFileName));
			Assert.Equal(new[] { "Main.resx", "Resources.resx" }, project.Resources.Concat(project.AssemblyResources).Select(Path.GetFileName));
			// References[1] is Lib, and its relative HintPath is expected back as a full path
			// under the project directory.
			Assert.Equal(Path.Combine(dir, "lib", "Lib.dll"), project.References[1].FullName);
			Assert.Equal("System.Text", project.ImportedNamespaces.Single());

			int modified = 0;
			project.ProjectModified += (s, e) => modified++;
			project.AddFile("Util.cs");
			project.RemoveFile(Path.Combine(dir, "Forms", "Main.Designer.cs"));
			Assert.True(project.AddReference("System.Xml"));
			Assert.False(project.AddReference("System"));
			Assert.True(project.RemoveReference("System"));
			// Five edits are made above, but the handler is expected to run only once in total.
			Assert.Equal(1, modified);

			project.Save();
			Assert.False(project.IsModified);
			Project saved = Load();
			Assert.Equal(new[] { "Main.cs", "Util.cs" }, saved.Files.Select(Path.GetFileName).OrderBy(f => f));
			// System was removed and System.Xml appended after Lib, and the new reference is read
			// back with an empty hint path.
			Assert.Equal(new[] { "lib\\Lib.dll", "" }, saved.References.Select(r => r.HintPath));
			Assert.Equal("System.Xml", saved.References[1].Name);
			// untouched items keep their Windows separators
			Assert.Contains("Include=\"Forms\\Main.cs\"", File.ReadAllText(file));
		}

		[Theory]
		[InlineData("")]
		[InlineData("<PropertyGroup Condition=\"'$(Configuration)' == 'Release'\" /><PropertyGroup Condition=\"'$(Configuration)' == 'Debug'\"><StartProgram>old.exe</StartProgram></PropertyGroup>")]
		public void UserSettingsAreReadBackFromTheDebugGroup(string groups)
		{
			// The empty case has no .user file at all, so Save has to create one. The other case
			// puts a Release group before a Debug group whose old StartProgram must be replaced.
			if (groups != "")
				File.WriteAllText(file + ".user", "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">" + groups + "</Project>");
			Project.ProjectUserSettings settings = Load().UserSettings;
			settings.StartProgram = "run.exe";
			settings.StartExternalProgram = true;
			settings.CommandLineArgs = new[] { "-a", "b" };
			settings.Save();

			settings = Load().UserSettings;
			Assert.Equal("run.exe", settings.StartProgram);
			Assert.True(settings.StartExternalProgram);
			Assert.Equal(new[] { "-a", "b" }, settings.CommandLineArgs);

			// the next project loaded, whose user file has no start action, starts itself
			File.Copy(file, Path.Combine(dir, "Other.csproj"));
			// Loading a second file into the same Project instance shows that the first project's
			// user settings are not carried over.
			Project project = Load();
			project.Load(Path.Combine(dir, "Other.csproj"));
			Assert.False(project.UserSettings.StartExternalProgram);
		}

		[Fact]
		public void ExplorerNestsFormFilesInFolders()
		{
			Project project = Load();
			project.AddFile("Util.cs");
			var tree = new TreeView();
			var explorer = new ProjectExplorer { ExplorerTree = tree };
			explorer.UpdateExplorer(project);

			// Main.Designer.cs and Main.resx are nested under Main.cs, and references are listed
			// as Lib before System, not in project-file order.
			Assert.Equal("App*(Forms(Main.cs(Main,Main.Designer.cs,Main.resx)),References(Lib,System),Util.cs)", EditorTests.Dump(tree.Nodes));
			Assert.Same(project, tree.Nodes[0].Tag);
			TreeNode form = tree.Nodes[0].Nodes[0].Nodes[0];
			// The form node itself opens in the designer, while its first child opens the code.
			Assert.Equal(FormOpenMode.Design, ((FormNodeData)form.Tag).OpenMode);
			Assert.Equal(FormOpenMode.Code, ((FormNodeData)form.Nodes[0].Tag).OpenMode);

			// a refresh keeps the nodes the user expanded, and the others collapsed
			tree.Nodes[0].Expand();
			// A second update on a tree the user has partly expanded must rebuild it without
			// resetting those expansion states.
			explorer.UpdateExplorer(project);
			Assert.True(tree.Nodes[0].IsExpanded);
			Assert.False(tree.Nodes[0].Nodes[0].IsExpanded);
		}
	}
}
