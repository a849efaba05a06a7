using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using RalvaLia;
using Veldevik.Common.RichScriptEdit;
using Veldevik.Common.RichScriptEdit.Roslyn;

namespace RalvaLiaPro
{
	public partial class ChartForm
	{
		private string compiledCode;
		private ListBox lstErrors;

		// What a strategy's code is compiled against besides the framework: the core and the
		// strategy's own references (assembly names separated by ';').
		private string[] StrategyReferences
		{
			get { return new[] { "RalvaLia" }.Concat(strategy.References.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(r => r.Trim())).ToArray(); }
		}

		/// <summary>
		/// The editor of a code strategy colours its C# through the library's workspace, in which
		/// the code is a document named by the strategy's ID while the window is the active one;
		/// the strategy's positions are drawn on the chart.
		/// </summary>
		private void InitEditor(Strategy value)
		{
			IScriptEditExtensions.InitSyntax();
			IScriptEditExtensions.RegisterAssemblies(".cs", StrategyReferences, TechnologyEnvironment.WinForms);
			RichScriptEdit edit = editor;
			edit.FileName = value.ID + ".cs";
			FormClosed += (s, e) => edit.UnregisterCode(edit.FileName);
			lstErrors = null;
			chart.Positions = PrimaryExecutor.MasterPositions;
			ActivateCode();
		}

		/// <summary>
		/// Only the active window's strategy code is in the workspace, which is one for all C#
		/// editors: strategies from the same template declare the same class, and each editor
		/// would underline the others' members as duplicates, though a strategy is compiled from
		/// its own code alone. The other windows' code leaves the workspace, and this window's
		/// comes in again and is coloured anew, when the editor is made and when the window
		/// becomes the active one.
		/// </summary>
		internal void ActivateCode()
		{
			if (editor == null || MdiParent == null)
				return;
			foreach (ChartForm cf in MdiParent.MdiChildren.OfType<ChartForm>())
				if (cf != this && cf.editor != null)
					cf.editor.UnregisterCode(cf.editor.FileName);
			editor.FileName = editor.FileName;
		}

		/// <summary>
		/// Compiles a code strategy's editor code, when it changed since its script was made, with
		/// the workspace's references and options, and makes the script, which takes the
		/// strategy's saved parameter values. Errors are listed under the editor, which comes to
		/// the front, and leave no script: then false.
		/// </summary>
		private bool CompileStrategy()
		{
			if (editor == null || (wealthScript != null && editor.Text == compiledCode))
				return true;
			string code = editor.Text;
			wealthScript = null;
			PrimaryExecutor.Clear(true);
			performance = null;
			List<string> errors = new List<string>();
			IScriptEditExtensions.RegisterAssemblies(".cs", StrategyReferences, TechnologyEnvironment.WinForms);
			Project project = editor.GetSolution().Project;
			SyntaxTree tree = CSharpSyntaxTree.ParseText(code, (CSharpParseOptions)project.ParseOptions, editor.FileName);
			CSharpCompilation compilation = CSharpCompilation.Create("Strategy" + Guid.NewGuid().ToString("N"), new[] { tree },
				project.MetadataReferences, (CSharpCompilationOptions)project.CompilationOptions);
			using (MemoryStream ms = new MemoryStream())
			{
				EmitResult result = compilation.Emit(ms);
				foreach (Diagnostic d in result.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error))
					errors.Add("Line " + (d.Location.GetLineSpan().StartLinePosition.Line + 1) + ": " + d.Id + " " + d.GetMessage());
				if (result.Success)
				{
					Type type = Assembly.Load(ms.ToArray()).GetTypes().FirstOrDefault(t => t.IsSubclassOf(typeof(WealthScript)) && !t.IsAbstract);
					if (type == null)
						errors.Add("The code has no class derived from WealthScript.");
					else
						try
						{
							wealthScript = (WealthScript)Activator.CreateInstance(type);
						}
						catch (TargetInvocationException ex)
						{
							errors.Add(type.Name + ": " + ex.InnerException.Message);
						}
				}
			}
			ShowCompileErrors(errors);
			if (wealthScript == null)
			{
				UpdateTitle();
				RefreshChart();
				MyMainForm?.BuildParameterSliders();
				return false;
			}
			compiledCode = code;
			lastSymbol = "";
			MainModule.Instance.Strategies.LoadStrategyParameters(strategy, wealthScript);
			return true;
		}

		private void ShowCompileErrors(List<string> errors)
		{
			if (lstErrors == null)
			{
				lstErrors = new ListBox { Dock = DockStyle.Bottom, Height = 90, ForeColor = Color.Red };
				editor.Parent.Controls.Add(lstErrors);
				editor.BringToFront();
			}
			lstErrors.Items.Clear();
			lstErrors.Items.AddRange(errors.ToArray());
			lstErrors.Visible = errors.Count > 0;
			if (errors.Count > 0)
			{
				lblStatus.Text = "The strategy did not compile: " + errors.Count + " error(s)";
				SelectTab("Editor");
			}
		}
	}
}
