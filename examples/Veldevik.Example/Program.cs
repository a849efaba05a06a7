/*
 * Drives a shown RichScriptEdit through colouring, error underlines and a screenshot. It then
 * feeds the editor C#, Visual Basic and script text, whose error ids show the effect of registered
 * code, assemblies and namespaces. Next it loads, extends and saves a small MSBuild project and
 * prints the project and code explorer trees, both drawn into one TreeView. Every file lives in
 * the veldevik-example folder under the temp path.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.CodeAnalysis;
using Veldevik.Common.RichScriptEdit;
using Veldevik.Common.RichScriptEdit.Roslyn;
using Veldevik.Common.UI;

// Shows the editor library at work: colouring, the Roslyn workspace, the project model and its
// trees. Run under a display (xvfb-run) with MSBUILD_EXE_PATH set (env.sh).
static class Program
{
    [STAThread]
    static void Main()
    {
        string dir = Path.Combine(Path.GetTempPath(), "veldevik-example");
        Directory.CreateDirectory(dir);

        // Colouring and error underlines in the editor control.
        IScriptEditExtensions.InitSyntax();
        var form = new Form { Size = new Size(600, 200) };
        var edit = new RichScriptEdit { Dock = DockStyle.Fill };
        form.Controls.Add(edit);
        // Show without Application.Run starts no message loop, so Pump's DoEvents calls are what
        // let the editor paint and finish its work.
        form.Show();
        edit.Text = "class Hello\n{\n    string s = \"text\"; // note\n    int n = missing;\n}\n";
        edit.FileName = Path.Combine(dir, "Hello.cs");
        // Waits at most 300 steps of 50 ms, about 15 s. If no underline appears in that time, the
        // loop below prints None for every word.
        Pump(() => edit.Underlines.Count > 0);
        foreach (string word in new[] { "class", "Hello", "\"text\"", "// note", "missing" })
        {
            edit.Select(edit.Text.IndexOf(word), word.Length);
            // An underline matches only if it starts exactly at the word (Item1); Item3 is its
            // colour.
            var line = edit.Underlines.FirstOrDefault(u => u.Item1 == edit.SelectionStart);
            Console.WriteLine($"Editor {word,-8} colour {edit.SelectionColor.Name}, underline {line?.Item3 ?? UnderlineColor.None}");
        }
        edit.Select(0, 0);
        // Clearing the selection and pumping for about half a second lets the editor repaint
        // before CopyFromScreen. That call copies whatever is on screen, so the form must be
        // visible and uncovered.
        Pump(() => false, 10);
        using (var shot = new Bitmap(edit.Width, edit.Height))
        {
            using (var g = Graphics.FromImage(shot))
                g.CopyFromScreen(edit.PointToScreen(Point.Empty), Point.Empty, shot.Size);
            shot.Save(Path.Combine(dir, "editor.png"));
            Console.WriteLine("Editor screenshot: " + Path.Combine(dir, "editor.png"));
        }

        // Registered code, assemblies and namespaces; diagnostics; a script with #load and #r.
        File.WriteAllText(Path.Combine(dir, "Shape.cs"), "public class Shape { public double Area; }");
        IScriptEditExtensions.RegisterCode(".cs", new[] { Path.Combine(dir, "Shape.cs") });
        edit.RegisterAssembly("System.Xml");
        // int n = "x" assigns a string to an int, so CS0029 is expected among the ids even when
        // Shape and XmlDocument resolve.
        edit.Text = "class Hello { Shape s = new Shape(); System.Xml.XmlDocument d; int n = \"x\"; }";
        edit.FileName = edit.FileName;
        Console.WriteLine("Workspace C# diagnostics: " + Errors(edit));
        edit.Text = "Class M\n Dim b As New StringBuilder()\nEnd Class\n";
        edit.FileName = Path.Combine(dir, "M.vb");
        Console.WriteLine("Workspace VB before RegisterNamespaces: " + Errors(edit));
        // StringBuilder is in System.Text, so comparing the VB error ids before and after this
        // call shows whether registered namespaces are imported.
        edit.RegisterNamespaces(new[] { "System", "System.Text" });
        edit.FileName = edit.FileName;
        Console.WriteLine("Workspace VB after RegisterNamespaces: " + Errors(edit));
        File.WriteAllText(Path.Combine(dir, "lib.csx"), "public class Lib { public static int Answer = 42; }");
        edit.Text = "#load \"lib.csx\"\n#r \"System.Xml\"\nvar a = Lib.Answer;\nvar x = new System.Xml.XmlDocument();\n";
        edit.FileName = Path.Combine(dir, "main.csx");
        Console.WriteLine("Workspace script with #load/#r: " + Errors(edit));

        // Project model, .user settings, save through MSBuild, explorer trees.
        string proj = Path.Combine(dir, "App.csproj");
        File.WriteAllText(proj, "<Project ToolsVersion=\"14.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">" +
            "<PropertyGroup><RootNamespace>App</RootNamespace></PropertyGroup><ItemGroup><Reference Include=\"System\" />" +
            "<Compile Include=\"Main.cs\" /><Compile Include=\"Main.Designer.cs\" /><EmbeddedResource Include=\"Main.resx\" />" +
            "</ItemGroup></Project>");
        // Util.cs exists on disk but is not in App.csproj, so AddFile adds a new Compile item. The
        // other three files back items already listed.
        foreach (string f in new[] { "Main.cs", "Main.Designer.cs", "Main.resx", "Util.cs" })
            File.WriteAllText(Path.Combine(dir, f), "");
        var project = new Veldevik.Common.UI.Project();
        project.Load(proj);
        project.AddFile("Util.cs");
        project.AddReference("System.Xml");
        project.UserSettings.StartProgram = "app.exe";
        project.UserSettings.Save();
        project.Save();
        // Only lines containing Include are printed, so the items appear one per line only if the
        // saved file puts them on separate lines.
        Console.WriteLine("Saved project items: " + string.Join(", ", File.ReadAllLines(proj).Where(l => l.Contains("Include"))
            .Select(l => l.Trim())));
        var tree = new TreeView();
        new ProjectExplorer { ExplorerTree = tree }.UpdateExplorer(project);
        Print("Project tree", tree.Nodes, 0);
        edit.Text = "namespace N { class C { int f; void M() { } } }";
        edit.FileName = Path.Combine(dir, "C.cs");
        new CodeExplorer { ExplorerTree = tree }.UpdateExplorer(edit.Document());
        Print("Code tree", tree.Nodes, 0);
        form.Close();
    }

    static string Errors(RichScriptEdit edit)
    {
        // The cast needs edit.Document() to be a Roslyn Document. Result blocks until the semantic
        // model is built, and warnings are left out.
        var diagnostics = ((Document)edit.Document()).GetSemanticModelAsync().Result.GetDiagnostics()
            .Where(d => d.Severity == DiagnosticSeverity.Error).Select(d => d.Id).ToArray();
        return diagnostics.Length == 0 ? "none" : string.Join(" ", diagnostics);
    }

    static void Print(string title, TreeNodeCollection nodes, int depth)
    {
        if (depth == 0)
            Console.WriteLine(title + ":");
        foreach (TreeNode node in nodes)
        {
            Console.WriteLine(new string(' ', depth * 2 + 2) + node.Text);
            Print(title, node.Nodes, depth + 1);
        }
    }

    static void Pump(Func<bool> done, int steps = 300)
    {
        // done is checked before each step. Pump returns at once when done is already true, and
        // otherwise returns silently after steps times 50 ms.
        for (int i = 0; i < steps && !done(); i++)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(50);
        }
    }
}
