/*
 * Exercises code strategies in the started program through its own menu items, buttons and private
 * handlers, on the window thread. run.Ui returns the lambda's value to the test. run.Post is used
 * where the lambda opens a modal dialog; the test then polls for the dialog's title with Modal and
 * closes it with Answer or by setting DialogResult. The constructor closes every window first, so
 * each test starts with no chart open. The helpers start template runs, run a cross-over script on
 * another symbol's bars and move sliders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RalvaLia.ChartControl;
using RalvaLiaPro;
using Veldevik.Common.RichScriptEdit;
using Xunit;
using static RalvaLia.Tests.TestAccess;

namespace RalvaLia.Tests
{
	/// <summary>
	/// Code strategies (P6, P8, P9) in the started program, through MainForm's own commands and
	/// handlers, on the window's thread; the symbol is the tree's default, AA.
	/// </summary>
	public class StrategyTests : IClassFixture<ProgramFixture>
	{
		readonly ProgramRun run;

		public StrategyTests(ProgramFixture program)
		{
			run = program.Run;
			// xUnit creates a new instance for every test, so this runs before each test while the
			// program itself stays shared.
			run.Ui(f =>
			{
				CloseWindows(f);
				return null;
			});
		}

		static void Call(object o, string method, params object[] args)
		{
			// Only private instance methods are found, and args must match the handler's
			// parameters in number.
			o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
		}

		static ChartForm NewRun(MainForm f)
		{
			// A new strategy from the template, run at once with the Go button.
			ChartForm cf = f.CreateNewStrategyWindow(true);
			Get<Button>(f, "btnGo").PerformClick();
			return cf;
		}

		// a code strategy run that buys at the next open where the close crosses above the other
		// symbol's close (its bars got through the script's GetExternalSymbol, synchronized)
		static ChartForm CrossAbove(MainForm f, string other)
		{
			ChartForm cf = f.CreateNewStrategyWindow(true);
			// The loop starts at bar 1 so it can read bar-1, and it stops before the last bar so
			// BuyAtMarket(bar + 1) stays in range.
			All(cf).OfType<RichScriptEdit>().Single().Text = "using RalvaLia; public class Cross : WealthScript { protected override void Execute() { Bars x = GetExternalSymbol(\"" + other
				+ "\", true); for (int bar = 1; bar < Bars.Count - 1; bar++) if (Close[bar] > x.Close[bar] && Close[bar - 1] <= x.Close[bar - 1]) BuyAtMarket(bar + 1); } }";
			Get<Button>(f, "btnGo").PerformClick();
			return cf;
		}

		static int Trades(ChartForm cf)
		{
			return cf.Performance.Results.Positions.Count;
		}

		// a slider dragged to its end (or start), as the track bar reports a user's move
		static void Slide(MainForm f, string parameter, bool toEnd)
		{
			TrackBar t = All(All(f).OfType<ParameterSlider>().Single(s => s.Parameter.Name == parameter)).OfType<TrackBar>().Single();
			t.Value = toEnd ? t.Maximum : t.Minimum;
			// Setting Value does not raise Scroll, so OnScroll is invoked to take the same path as
			// a user's drag.
			typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(t, new object[] { EventArgs.Empty });
		}

		// the title of the modal window that shows up (null: none within the time)
		string Modal(int tries = 100)
		{
			// Polls every 100 ms, 100 tries by default or about ten seconds; the last open modal
			// form's title is taken, and an empty title still counts as found.
			for (int i = 0; i < tries; i++, Thread.Sleep(100))
			{
				string title = (string)run.Ui(f => Application.OpenForms.Cast<Form>().LastOrDefault(m => m.Modal)?.Text);
				if (title != null)
					return title;
			}
			return null;
		}

		// the modal window is left with its default answer (its accept button, else Yes)
		void Answer()
		{
			run.Ui(f =>
			{
				Form m = Application.OpenForms.Cast<Form>().Last(x => x.Modal);
				// Setting DialogResult on a modal form closes it.
				if (m.AcceptButton != null)
					m.AcceptButton.PerformClick();
				else
					m.DialogResult = DialogResult.Yes;
				return null;
			});
		}

		[Fact]
		public void P6_NewStrategyFromCodeRunsTheTemplateToTradesOnTheChart()
		{
			string[] r = (string[])run.Ui(f =>
			{
				ChartForm cf = f.CreateNewStrategyWindow(true);
				// The tab and whether the editor holds the template code are recorded before Go
				// runs.
				string opened = cf.CurrentTabName + " " + (cf.EditorCode == MainModule.Instance.StrategyTemplateCode);
				Get<Button>(f, "btnGo").PerformClick();
				Chart chart = Get<Chart>(cf, "chart");
				// r[1] is the symbol and trade count, r[2] the positions drawn on the chart's own
				// bars, which must equal that count, and r[3] the sorted slider names.
				return new[] { opened, cf.Symbol + " " + Trades(cf), chart.Positions.Count(p => p.Bars == chart.Bars).ToString(),
					string.Join(",", All(f).OfType<ParameterSlider>().Select(s => s.Parameter.Name).OrderBy(n => n)) };
			});
			Assert.Equal("Editor True", r[0]);
			Assert.Matches("^AA [1-9][0-9]*$", r[1]);
			Assert.Equal(r[1].Split(' ')[1], r[2]);
			Assert.Equal("Bars Held,Breakout Period", r[3]);
		}

		[Fact]
		public void P6_EditMenuCutsAndPastesInTheEditorAndFindsTheNextOccurrence()
		{
			string moved = (string)run.Ui(f =>
			{
				RichScriptEdit edit = All(f.CreateNewStrategyWindow(true)).OfType<RichScriptEdit>().Single();
				edit.Text = "alpha beta gamma beta";
				// Cutting "alpha " and pasting it at the end gives "beta gamma betaalpha ".
				edit.Select(0, 6);
				Get<ToolStripItem>(f, "mniCut").PerformClick();
				edit.Select(edit.TextLength, 0);
				Get<ToolStripItem>(f, "mniPaste").PerformClick();
				// With the caret at 1, Find skips the "beta" at 0 and is expected to select the
				// one at 11.
				edit.Select(1, 0);
				return edit.Text;
			});
			// Posted instead of run through Ui, because the Find dialog is modal and would block
			// the call.
			run.Post(f => Get<ToolStripItem>(f, "mniFind").PerformClick());
			Assert.Equal("Find", Modal());
			run.Ui(f => Application.OpenForms.Cast<Form>().Last(x => x.Modal).Controls.OfType<TextBox>().Single().Text = "beta");
			Answer();
			// the handler selects what it found once the dialog has closed
			string found = null;
			WaitFor(() => (found = (string)run.Ui(f => All(f.ActiveChartWindow).OfType<RichScriptEdit>().Select(e => e.SelectionLength == 0 ? null : e.SelectionStart + " " + e.SelectedText).Single())) != null);
			Assert.Equal("beta gamma betaalpha ", moved);
			Assert.Equal("11 beta", found);
		}

		[Fact]
		public void P6_ACompileErrorIsListedUnderTheEditorAndStopsTheRun()
		{
			string[] r = (string[])run.Ui(f =>
			{
				f.CreateNewStrategyWindow(true);	// another strategy from the template stays open
				ChartForm cf = NewRun(f);
				RichScriptEdit edit = All(cf).OfType<RichScriptEdit>().Single();
				// Valu is not a member, which the C# compiler reports as CS1061.
				edit.Text = edit.Text.Replace("int n = (int)period.Value;", "int n = (int)period.Valu;");
				// The Chart tab is selected first, so the test can see the failed run switch back
				// to the Editor.
				cf.SelectTab("Chart");
				Get<Button>(f, "btnGo").PerformClick();
				ListBox errors = Get<ListBox>(cf, "lstErrors");
				// After the failed compile nothing of a run remains: no script, no performance and
				// no positions.
				return new[] { cf.CurrentTabName, (cf.WealthScript == null && cf.Performance == null && cf.PrimaryExecutor.MasterPositions.Count == 0).ToString(),
					errors.Visible + " " + string.Join("|", errors.Items.Cast<string>()) };
			});
			Assert.Equal("Editor", r[0]);
			Assert.Equal("True", r[1]);
			Assert.StartsWith("True Line ", r[2]);
			Assert.Contains("CS1061", r[2]);
			// the editor underlines this strategy's error alone, not the other's class as declared twice
			string waves = null;
			// Polls until underlines appear; each one is a start and length pair into the editor
			// text.
			WaitFor(() => (waves = (string)run.Ui(f => All(f.ActiveChartWindow).OfType<RichScriptEdit>().Select(e => string.Join(",", e.Underlines.Select(u => e.Text.Substring(u.Item1, u.Item2)))).Single())) != "");
			Assert.Equal("Valu", waves);
		}

		[Fact]
		public void P6_AScriptTradesOnAnotherSymbolsBars()
		{
			string[] r = (string[])run.Ui(f =>
			{
				ChartForm cf = CrossAbove(f, "XOM");
				// XOM's bars are loaded separately through the chart's own loader, so the expected
				// entries are computed apart from the script.
				Bars aa = cf.Bars, xom = Get<BarsLoader>(cf, "barsLoader").GetData(cf.DataSource, "XOM");
				// XOM bars are matched by date, so each AA bar used needs an XOM bar on the same
				// date.
				Func<int, double> other = bar => xom.Close[xom.Date.IndexOf(aa.Date[bar])];
				// Both lists hold entry dates; the expected ones are the bar after each cross,
				// found the same way the script finds them.
				return new[] { string.Join(",", cf.Performance.Results.Positions.Select(p => p.EntryDate.ToShortDateString())),
					string.Join(",", Enumerable.Range(1, aa.Count - 2).Where(b => aa.Close[b] > other(b) && aa.Close[b - 1] <= other(b - 1)).Select(b => aa.Date[b + 1].ToShortDateString())) };
			});
			Assert.NotEqual("", r[1]);
			Assert.Equal(r[1], r[0]);
		}

		[Fact]
		public void P6_AnUnknownExternalSymbolEndsInTheScriptsError()
		{
			// The status label is expected to show the symbol being run, AA, ahead of the script's
			// error.
			Assert.Equal("AA: No bars were found for the symbol ZZNONE.", run.Ui(f => Get<ToolStripStatusLabel>(CrossAbove(f, "ZZNONE"), "lblStatus").Text));
		}

		[Fact]
		public void P8_SavedStrategyIsOpenedFromTheExplorerAndReopenedOnItsEditor()
		{
			string saved = (string)run.Ui(f =>
			{
				ChartForm cf = NewRun(f);
				cf.Strategy.Name = "Breakout";	// as the file dialog names it
				cf.Strategy.FileName = Path.Combine(MainModule.Instance.Strategies.Folder, "Breakout.xml");
				Call(f, "linkSaveParams_LinkClicked", null, null);	// the parameters' Save saves the strategy
				cf.Close();
				// Checks the file, the strategy list, and that the most-recent setting starts with
				// the file's path.
				return File.Exists(cf.Strategy.FileName) + " " + MainModule.Instance.Strategies.Strategies.Contains(cf.Strategy)
					+ " " + MainModule.Instance.Settings.Get("StrategyMRU", "").StartsWith(cf.Strategy.FileName);
			});
			run.Post(f => Get<ToolStripItem>(f, "btnOpenStrategy").PerformClick());
			Assert.Equal("Select one or more Strategies to Open", Modal());
			run.Ui(f =>
			{
				Form explorer = Application.OpenForms.OfType<StrategyExplorerForm>().Single();
				All(explorer).OfType<ListView>().Single().Items.Cast<ListViewItem>().Single(i => i.Text == "Breakout").Selected = true;
				// Setting DialogResult to OK closes the explorer with Breakout selected.
				explorer.DialogResult = DialogResult.OK;
				return null;
			});
			string opened = null;
			// Polls until the opened strategy's run has a Performance, then reopens it in the same
			// pass.
			for (int i = 0; i < 100 && opened == null; i++, Thread.Sleep(100))
				opened = (string)run.Ui(f =>
				{
					ChartForm cf = f.ActiveChartWindow;
					if (cf == null || cf.Strategy == null || cf.Performance == null)
						return null;
					string shown = cf.Strategy.Name + " " + cf.CurrentTabName + " " + (cf.EditorCode == MainModule.Instance.StrategyTemplateCode) + " " + Trades(cf);
					f.CloseAndReopenStrategy(cf, cf.Strategy);
					// The reopened strategy is expected in a new window on the Editor tab, with
					// the old window disposed.
					return shown + ", reopened " + cf.IsDisposed + " " + f.ActiveChartWindow.Strategy.Name + " " + f.ActiveChartWindow.CurrentTabName;
				});
			Assert.Equal("True True True", saved);
			Assert.Matches("^Breakout Chart True [1-9][0-9]*, reopened True Breakout Editor$", opened);
		}

		[Fact]
		public void P8_SetAsDefaultTemplateGivesNewStrategiesTheEditorsCode()
		{
			run.Post(f =>
			{
				RichScriptEdit edit = All(f.CreateNewStrategyWindow(true)).OfType<RichScriptEdit>().Single();
				// The class name is changed so the new default can be told apart from the old one.
				edit.Text = edit.Text.Replace("MyStrategy", "MyOwnStrategy");
				Get<ToolStripItem>(f, "mniSetTemplate").PerformClick();
			});
			// Two dialogs follow: a confirmation titled "Set Default Template Code", then a notice
			// with an empty title.
			Assert.Equal("Set Default Template Code", Modal());
			Answer();
			Assert.Equal("", Modal());	// "Template Code was set"
			Answer();
			string r = (string)run.Ui(f => f.CreateNewStrategyWindow(true).EditorCode == MainModule.Instance.StrategyTemplateCode
				&& MainModule.Instance.StrategyTemplateCode.Contains("MyOwnStrategy") ? "set" : "not set");
			Assert.Equal("set", r);
		}

		[Fact]
		public void P9_SlidersRerunTheStrategyResetSavedOrDefaultValuesAndStorePreferredOnes()
		{
			string[] r = (string[])run.Ui(f =>
			{
				ChartForm cf = NewRun(f);
				StrategyParameter period = cf.WealthScript.Parameters[0];
				// Each step records the period value and trade count, and from the second step on
				// whether the parameters need saving.
				List<string> steps = new List<string> { period.Value + " " + Trades(cf) };
				Slide(f, "Breakout Period", true);
				steps.Add(period.Value + " " + Trades(cf) + " " + cf.ParametersNeedSave);
				// Moving to the end gives 50 and another trade count with a save pending, and
				// Reset with nothing saved brings back the first value with no save pending.
				Call(f, "linkResetParams_LinkClicked", null, null);	// nothing saved: the defaults
				steps.Add(period.Value + " " + Trades(cf) + " " + cf.ParametersNeedSave);
				cf.Strategy.FileName = Path.Combine(MainModule.Instance.Strategies.Folder, "Params.xml");
				Slide(f, "Breakout Period", true);
				Call(f, "linkSaveParams_LinkClicked", null, null);
				Slide(f, "Breakout Period", false);
				Call(f, "linkResetParams_LinkClicked", null, null);	// the saved values
				// Reset brings back the saved 50, and the file holds 50 too.
				steps.Add(period.Value + " " + Strategy.FromFile(cf.Strategy.FileName).ParameterValues[0]);
				Get<ToolStripItem>(f, "mniStorePreferredValues").PerformClick();
				// Storing preferred values keeps one entry for the chart's symbol and marks the
				// strategy as needing save.
				PreferredValues pv = cf.Strategy.PreferredValues.Single();
				steps.Add(pv.Symbol + " " + pv.Values[0] + " " + cf.NeedSave);
				Slide(f, "Breakout Period", false);
				Call(f, "linkSaveParams_LinkClicked", null, null);
				// After the start value is saved, loading parameters as Open does shows the
				// preferred 50 for AA over the saved value.
				MainModule.Instance.Strategies.LoadStrategyParameters(cf.Strategy, cf.WealthScript);	// as File > Open Strategy does
				f.BuildParameterSliders();
				steps.Add(All(f).OfType<ParameterSlider>().SelectMany(s => All(s)).OfType<Label>().Single(l => l.Text.StartsWith("Breakout")).Text);
				return steps.ToArray();
			});
			string[] first = r[0].Split(' ');
			Assert.Equal("50", r[1].Split(' ')[0]);
			Assert.NotEqual(first[1], r[1].Split(' ')[1]);
			Assert.EndsWith("True", r[1]);
			Assert.Equal(r[0] + " False", r[2]);
			Assert.Equal("50 50", r[3]);
			Assert.Equal("AA 50 True", r[4]);
			Assert.Equal("Breakout Period: 50", r[5]);	// saved 5, preferred for AA 50
		}

		[Fact]
		public void P8_ClosingAStrategyWithUnsavedChangesAsksCancelKeepsItYesSavesItNoDropsIt()
		{
			run.Post(f =>
			{
				ChartForm cf = NewRun(f);
				cf.Strategy.FileName = Path.Combine(MainModule.Instance.Strategies.Folder, "Asked.xml");
				All(cf).OfType<RichScriptEdit>().Single().Text += "// edited";	// code edited, not pushed
				cf.Close();
			});
			// The Close Strategy question appears, and Cancel keeps the window open.
			Assert.Equal("Close Strategy", Modal());
			run.Ui(f => Application.OpenForms.Cast<Form>().Last(x => x.Modal).DialogResult = DialogResult.Cancel);
			// Loops while a modal is still open, at most 50 times, before going on.
			for (int i = 0; i < 50 && Modal(1) != null; i++) { }
			run.Post(f =>
			{
				// Storing preferred values adds a second unsaved change before the close.
				Get<ToolStripItem>(f, "mniStorePreferredValues").PerformClick();
				f.MdiChildren.OfType<ChartForm>().Single().Close();
			});
			Assert.Equal("Close Strategy", Modal());
			Answer();	// Yes
			for (int i = 0; i < 50 && Modal(1) != null; i++) { }
			// Yes saved both the edited code and the preferred values, and the window closed.
			Assert.Equal("0 True True", run.Ui(f =>
			{
				Strategy saved = Strategy.FromFile(Path.Combine(MainModule.Instance.Strategies.Folder, "Asked.xml"));
				return f.MdiChildren.OfType<ChartForm>().Count() + " " + saved.PreferredValues.Any() + " " + saved.Code.EndsWith("// edited");
			}));

			// answered No, it closes, and asks no more when Mono's Application.Exit raises closing again
			run.Post(f =>
			{
				ChartForm cf = NewRun(f);
				All(cf).OfType<RichScriptEdit>().Single().Text += "// edited";
				cf.Close();
				Call(cf, "OnFormClosing", new FormClosingEventArgs(CloseReason.ApplicationExitCall, false));
			});
			Assert.Equal("Close Strategy", Modal());
			run.Ui(f => Application.OpenForms.Cast<Form>().Last(x => x.Modal).DialogResult = DialogResult.No);
			// No second dialog may appear within about two seconds.
			Assert.Null(Modal(20));
			Assert.Equal("", run.AfterLoad()[0]);
		}

		[Fact]
		public void P9_TheOptimizeHintShowsUntilToldNotTo()
		{
			run.Post(f => Call(NewRun(f).MyMainForm, "ShowOptimizeHint", null, EventArgs.Empty));	// a slider pressed
			Assert.Equal("Strategy Parameters", Modal());
			run.Ui(f =>
			{
				// Ticking the dialog's only check box asks for the hint not to be shown again.
				All(Application.OpenForms.Cast<Form>().Last(x => x.Modal)).OfType<CheckBox>().Single().Checked = true;
				return null;
			});
			Answer();
			// the setting is stored when the first hint has closed
			for (int i = 0; i < 50 && Modal(1) != null; i++) { }
			// A second hint is expected not to show within about a second, and the setting reads
			// true.
			run.Post(f => Call(f, "ShowOptimizeHint", null, EventArgs.Empty));
			Assert.Null(Modal(10));
			Assert.Equal(true, run.Ui(f => MainModule.Instance.Settings.Get("DontShowOptMessage", false)));
		}
	}
}
