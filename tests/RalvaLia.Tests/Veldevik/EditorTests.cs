/*
 * Tests the script editor: colouring and error underlines, registering code, assemblies,
 * namespaces and scripts with the Roslyn solution behind it, and the code explorer outline. The
 * constructor gives each test a fresh temp folder and editor, and Dispose releases both. Open sets
 * a synchronization context, the text and the file name. Errors registers the text and waits for
 * the semantic model, pumping messages meanwhile. Registrations through IScriptEditExtensions are
 * static, so tests undo them before they end.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.CodeAnalysis;
using Veldevik.Common.RichScriptEdit;
using Veldevik.Common.RichScriptEdit.Roslyn;
using Xunit;

namespace RalvaLia.Tests
{
	public class EditorTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own folder.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "veldevik-tests-" + Guid.NewGuid().ToString("N"));
		readonly RichScriptEdit edit = new RichScriptEdit { WordWrap = false, Width = 2000 };

		public EditorTests()
		{
			Directory.CreateDirectory(dir);
			IScriptEditExtensions.InitSyntax();
			edit.CreateControl();	// the editor colours once its handle exists, as on screen
		}

		public void Dispose()
		{
			// Removes the code registered under this editor's file name, so it does not reach the
			// next test.
			edit.UnregisterCode(edit.FileName);
			edit.Dispose();
			Directory.Delete(dir, true);
		}

		internal static void Pump(Func<bool> done)
		{
			// At most 1200 rounds of 25 ms, about 30 seconds. DoEvents runs posted work on this
			// thread. On timeout it returns quietly, and the following assert reports the failure.
			for (int i = 0; i < 1200 && !done(); i++)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(25);
			}
		}

		internal static string Dump(TreeNodeCollection nodes)
		{
			// Nested nodes are put in brackets, e.g. "N(C(f,M))".
			return string.Join(",", nodes.Cast<TreeNode>().Select(n => n.Text + (n.Nodes.Count > 0 ? "(" + Dump(n.Nodes) + ")" : "")));
		}

		void Open(string name, string text)
		{
			// as in the program, the editor's async colouring goes on on the UI thread
			System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			edit.Text = text;
			edit.FileName = Path.Combine(dir, name);
		}

		string[] Errors()
		{
			// Registers the editor's current text, so the solution's document matches what is on
			// screen.
			edit.RegisterCode(edit.FileName, edit.Text);
			var model = edit.GetSolution().FindDocument(edit.FileName).GetSemanticModelAsync();
			// Result is read only after the task completes, so this thread never blocks while work
			// may still be posted back to it.
			Pump(() => model.IsCompleted);
			return model.Result.GetDiagnostics()
				.Where(d => d.Severity == DiagnosticSeverity.Error).Select(d => d.Id).OrderBy(d => d).ToArray();
		}

		Color ColorOf(string word)
		{
			// IndexOf finds the first occurrence, so each word must first appear at the place
			// whose colour is meant.
			edit.Select(edit.Text.IndexOf(word), word.Length);
			return edit.SelectionColor;
		}

		[Theory]
		[InlineData("Paint1.cs", "class Paint1 { string s = \"x\";\nint n = nope; int F() { return 1; } } // c", "class", "Paint1", "\"x\"", "// c", "return")]
		[InlineData("Paint2.vb", "Class Paint2\nDim s As String = \"x\"\nDim n As Integer = nope\nFunction F() As Integer\nReturn 1\nEnd Function\nEnd Class ' c", "Class", "Paint2", "\"x\"", "' c", "Return")]
		public void ColoursCodeAndUnderlinesErrorsUntilFixed(string name, string code, string keyword, string type, string str, string comment, string control)
		{
			Open(name, code);
			// The caret set here must survive colouring, as the next asserts check.
			edit.Select(2, 0);
			Pump(() => edit.Underlines.Count > 0);
			Assert.Equal(2, edit.SelectionStart);
			// The one underline covers the four characters of "nope", in red.
			Assert.Equal(Tuple.Create(code.IndexOf("nope"), 4, UnderlineColor.Red), edit.Underlines.Single());
			Assert.Equal(new[] { Color.Blue, Color.Teal, Color.Maroon, Color.Green, Color.Blue },
				new[] { ColorOf(keyword), ColorOf(type), ColorOf(str), ColorOf(comment), ColorOf(control) });

			// a typed fix is reparsed after the parse interval: the underline goes
			edit.Select(code.IndexOf("nope"), 4);
			edit.SelectedText = "1";
			Pump(() => edit.Underlines.Count == 0);
			Assert.Empty(edit.Underlines);
			Assert.Equal(Color.Blue, ColorOf(keyword));
			// recoloured, a point past the first line's end (a click there) is that line's end
			Assert.Equal(code.IndexOf('\n'), edit.GetCharIndexFromPosition(new Point(1900, edit.GetPositionFromCharIndex(0).Y + 2)));
		}

		[Fact]
		public void RegistersCodeAssembliesAndResolvedReferences()
		{
			string shape = Path.Combine(dir, "Shape.cs");
			File.WriteAllText(shape, "public class Shape { }");
			Open("Uses.cs", "class Uses { Shape s; System.Xml.XmlDocument d; Xunit.FactAttribute f; }");
			// Before registration, the System.Xml namespace is missing (CS0234), and Shape and
			// FactAttribute are unknown (CS0246 each).
			Assert.Equal(new[] { "CS0234", "CS0246", "CS0246" }, Errors());

			EventHandler<ResolveReferenceEventArgs> resolve = (s, e) =>
			{
				e.AssemblyLocation = typeof(FactAttribute).Assembly.Location;
				// The xunit assembly's location is offered for every reference, but the request is
				// marked handled only for "xunit-core".
				e.Handled = e.Reference == "xunit-core";
			};
			IScriptEditExtensions.ReferenceResolve += resolve;
			IScriptEditExtensions.RegisterCode(".cs", new[] { shape });
			edit.RegisterAssemblies(new[] { "System.Xml", "xunit-core" });
			// The event is static, so the handler is removed straight away to keep it out of other
			// tests.
			IScriptEditExtensions.ReferenceResolve -= resolve;
			Assert.Empty(Errors());

			IScriptEditExtensions.UnregisterCode(".cs", new[] { shape });
			edit.UnregisterAssembly("System.Xml");
			// xunit stays registered, so only System.Xml and Shape fail again.
			Assert.Equal(new[] { "CS0234", "CS0246" }, Errors());
			// Puts the default assemblies back for the tests that follow.
			edit.RegisterDefaultAssemblies(TechnologyEnvironment.WinForms);
		}

		[Fact]
		public void AssemblyFoldersSetBeforeFirstUseAreKept()
		{
			string lib = Directory.CreateDirectory(Path.Combine(dir, "lib")).FullName;
			File.Copy(typeof(FactAttribute).Assembly.Location, Path.Combine(dir, "Near.dll"));
			File.Copy(typeof(FactAttribute).Assembly.Location, Path.Combine(lib, "Far.dll"));
			// CsSolution is not public, so it is built by reflection for regular (non-script)
			// source.
			var solution = (RoslynSolution)Activator.CreateInstance(typeof(RoslynSolution).Assembly.GetType("Veldevik.Common.RichScriptEdit.Roslyn.CsSolution"), SourceCodeKind.Regular);
			solution.BaseDirectory = dir;
			solution.AssemblySearchPaths = new[] { lib, solution.FrameworkPath };
			// Near.dll sits in the base folder and Far.dll only in the search path, so both
			// locations must be searched.
			Assert.True(solution.RegisterAssembly("Near"));
			Assert.True(solution.RegisterAssembly("Far"));
		}

		[Fact]
		public void VbGlobalImportsKeepScriptResolvers()
		{
			Open("Imports.vbx", "#r \"System.Xml\"\nDim b As New StringBuilder()\nDim d As New System.Xml.XmlDocument()");
			// Only StringBuilder fails (BC30002); the #r directive still resolves System.Xml.
			Assert.Equal(new[] { "BC30002" }, Errors());
			edit.RegisterNamespaces(new[] { "System.Text" });
			Assert.Empty(Errors());
			// An empty list clears the imports again for later tests.
			edit.RegisterNamespaces(new string[0]);
		}

		[Fact]
		public void ScriptLoadsRegisteredScriptBeforeTheFileOnDisk()
		{
			string lib = Path.Combine(dir, "lib.csx");
			File.WriteAllText(lib, "public class Other { }");
			Open("main.csx", "#load \"lib.csx\"\n#r \"System.Xml\"\nvar a = Lib.Answer;\nvar d = new System.Xml.XmlDocument();");
			// The file on disk declares Other, while the registered text declares Lib, so no
			// errors means the registered text won.
			edit.RegisterCode(lib, "public class Lib { public static int Answer = 42; }");
			Assert.Empty(Errors());

			edit.UnregisterCode(lib);
			// Once unregistered, the file on disk is loaded and Lib is an unknown name (CS0103).
			Assert.Equal(new[] { "CS0103" }, Errors());
		}

		[Theory]
		[InlineData("Outline.cs", "namespace N { class C { int f; void M() { } } }",
			"NamespaceDeclaration : N(ClassDeclaration : C(FieldDeclaration : f,MethodDeclaration : M))")]
		[InlineData("Outline.vb", "Namespace N\nClass C\nDim f As Integer\nSub M()\nEnd Sub\nEnd Class\nEnd Namespace",
			"NamespaceBlock : N(ClassBlock : C(FieldDeclaration : f,SubBlock : M))")]
		public void CodeExplorerOutlinesTheEditorsDocument(string name, string code, string outline)
		{
			Open(name, code);
			var tree = new TreeView();
			// Each node reads "syntax kind : name", nested as the declarations are.
			new Veldevik.Common.UI.CodeExplorer { ExplorerTree = tree }.UpdateExplorer(edit.Document());
			Assert.Equal(outline, Dump(tree.Nodes));
		}
	}
}
