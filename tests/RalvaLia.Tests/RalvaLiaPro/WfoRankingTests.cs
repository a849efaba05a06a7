/*
 * Exercises walk-forward optimisation, strategy ranking and the strategy center in the started
 * program. Every UI step is sent through run.Ui, and results that arrive later are awaited by
 * polling. NewRun opens and runs a strategy window, narrowing its parameters to 3 × 2 = 6
 * combinations, and can plant an exception in its code. An optimisation ends in a message box:
 * MessageShown closes it, waits until no modal form is left and returns its text, and only then
 * are the results read. WfoRulesTests calls the date-range and best-metric logic directly, without
 * the program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ControlLibrary;
using RalvaLiaPro;
using Xunit;
using static RalvaLia.Tests.TestAccess;

namespace RalvaLia.Tests
{
	/// <summary>
	/// Walk-forward optimisation in a strategy window (P10), Strategy Ranking and Strategy Center
	/// (P11) in the started program, on the window's thread; the symbol is the tree's AA.
	/// </summary>
	public class WfoRankingTests : IClassFixture<ProgramFixture>
	{
		readonly ProgramRun run;

		public WfoRankingTests(ProgramFixture program)
		{
			run = program.Run;
		}

		// a code strategy run on AA with its two parameters narrowed to 3 x 2 values (failing: it
		// throws when its first parameter is 30)
		static ChartForm NewRun(MainForm f, bool failing = false)
		{
			ChartForm cf = f.CreateNewStrategyWindow(true);
			if (failing)
				Get<Control>(cf, "editor").Text = cf.EditorCode.Replace("int n = (int)period.Value;", "int n = (int)period.Value; if (n == 30) throw new Exception(\"thirty\");");
			Get<Button>(f, "btnGo").PerformClick();
			IList<StrategyParameter> ps = cf.WealthScript.Parameters;
			// Start, Stop and Step give 10, 20, 30 for the first parameter and 2, 4 for the
			// second: six combinations, the six in-sample runs checked later.
			ps[0].Start = 10; ps[0].Stop = 30; ps[0].Step = 10;
			ps[1].Start = 2; ps[1].Stop = 4; ps[1].Step = 2;
			return cf;
		}

		// waits for the message box and closes it; its text, once the code after the box has run
		string MessageShown()
		{
			// At most 1200 polls 100 ms apart, about two minutes. If no box appears, null comes
			// back and the caller's Assert fails.
			for (int i = 0; i < 1200; i++, Thread.Sleep(100))
			{
				string text = (string)run.Ui(f =>
				{
					// The modal form opened last is the box on top.
					Form m = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal);
					if (m == null)
						return null;
					// Mono's box keeps its text in the private field msgbox_text. Where that field
					// is absent, GetField gives null and the form's Text is used.
					string t = m.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(m) as string ?? m.Text;	// Mono's message box
					// Setting DialogResult on a modal form closes it.
					m.DialogResult = DialogResult.OK;
					return t;
				});
				if (text != null)
				{
					// the code after the box runs once the box has left the window's loop
					WaitFor(() => (bool)run.Ui(f => !Application.OpenForms.Cast<Form>().Any(x => x.Modal)));
					return text;
				}
			}
			return null;
		}

		[Fact]
		public void P10_WalkForwardOverThreeWindowsRunsEachWindowsBestInSampleParametersOutOfSample()
		{
			run.Ui(f =>
			{
				ChartForm cf = NewRun(f);
				cf.SelectTab("Walk-Forward Optimization");
				WFO w = All(cf).OfType<WFO>().Single();
				// Three windows give three results plus the Current one.
				Get<NumericUpDown>(w, "numIntervals").Value = 3;
				Get<ComboBox>(w, "cmbWindowType").SelectedIndex = 1;	// Sliding
				Get<Button>(w, "btnBegin").PerformClick();
				return null;
			});
			Assert.Contains("Walk-Forward Optimization completed", MessageShown());
			string[] r = (string[])run.Ui(f =>
			{
				ChartForm cf = f.ActiveChartWindow;
				RalvaLia.ChartControl.Chart chart = Get<RalvaLia.ChartControl.Chart>(cf, "chart");
				WFO w = All(cf).OfType<WFO>().Single();
				WFOResultList wr = Get<WFOResultList>(w, "wfoResults");
				OptimizationResultList last = Get<OptimizationResultList>(w, "optimizationResults");
				List<string> errs = new List<string>();
				for (int i = 0; i < wr.Results.Count; i++)
				{
					WFODateRange d = wr.Results[i];
					// Within a window, the in-sample span ends strictly before the out-of-sample
					// span starts.
					if (!(d.InSampleStartDate < d.InSampleEndDate && d.InSampleEndDate < d.OutOfSampleStartDate && d.OutOfSampleStartDate <= d.OutOfSampleEndDate))
						errs.Add("range " + i);
					// Each window starts its in-sample span later, and its out-of-sample span
					// after the previous window's ends.
					if (i > 0 && !(wr.Results[i - 1].OutOfSampleEndDate < d.OutOfSampleStartDate && wr.Results[i - 1].InSampleStartDate < d.InSampleStartDate))
						errs.Add("order " + i);
					// The best parameters must equal those of the in-sample result, and an
					// out-of-sample result must exist.
					if (!d.BestParameterValues.SequenceEqual(d.InSampleResult.ParameterValues) || d.OutOfSampleResult == null)
						errs.Add("best " + i);
				}
				// the Current window's six in-sample runs are still held: its best has the highest net profit
				double top = last.Results.Max(x => x.Results[0]);
				// A round trip through a temp file: the reloaded list's parameters, dates, profit
				// and DataRange are compared with the originals as text.
				string file = Path.GetTempFileName();
				wr.SaveToFile(file);
				WFOResultList back = WFOResultList.LoadFromFile(file);
				File.Delete(file);
				ListView lv = Get<ListView>(w, "lvResults");
				// r[1]: three results and four list rows, the fourth labelled Current. r[2]: six
				// held runs, with Current's best at the top profit.
				return new[] { string.Join(",", errs), wr.Results.Count + " " + lv.Items.Count + " " + lv.Items[3].Text,
					last.Results.Count + " " + (wr.CurrentResult.InSampleResult.Results[0] == top),
					string.Join(";", wr.Results.Concat(new[] { wr.CurrentResult }).Select(d => string.Join(",", d.BestParameterValues))),
					string.Join(";", back.Results.Concat(new[] { back.CurrentResult }).Select(d => string.Join(",", d.BestParameterValues))),
					back.Results[2].OutOfSampleEndDate + " " + back.Results[2].OutOfSampleResult.AverageProfitAcrossTotalTimeSpan + " " + back.DataRange,
					wr.Results[2].OutOfSampleEndDate + " " + wr.Results[2].OutOfSampleResult.AverageProfitAcrossTotalTimeSpan + " " + wr.DataRange,
					cf.ResultsFromWFO + " " + cf.PrimaryExecutor.MasterPositions.All(p => p.EntryDate >= wr.Results[0].OutOfSampleStartDate)
						+ " " + cf.WealthScript.Parameters[0].Value + " " + Get<Steema.TeeChart.TChart>(w, "graph").Series.Count,
					chart.Positions.Count(p => p.Bars == chart.Bars) + " " + cf.PrimaryExecutor.MasterPositions.Count };
			});
			Assert.Equal("", r[0]);
			Assert.Equal("3 4 Current", r[1]);
			Assert.Equal("6 True", r[2]);
			Assert.Matches("^([123]0,[24];){3}[123]0,[24]$", r[3]);
			Assert.Equal(r[3], r[4]);
			Assert.Equal(r[6], r[5]);
			Assert.Equal("True True 20 2", r[7]);
			Assert.Matches("^([1-9][0-9]*) \\1$", r[8]);	// the out-of-sample trades are drawn on the chart
		}

		[Fact]
		public void P10_ARawProfitRunOnADataSetTakesEachWindowsBestFromTheAverageOfItsSymbols()
		{
			run.Ui(f =>
			{
				ChartForm cf = NewRun(f);
				DataSourceTreeView tree = Get<DataSourceTreeView>(f, "treeDataSources");
				// Selecting a data set makes the optimisation run over its symbols rather than the
				// chart's symbol.
				tree.SelectedNode = tree.Nodes[1];	// Market Indexes
				cf.SelectTab("Walk-Forward Optimization");
				WFO w = All(cf).OfType<WFO>().Single();
				Get<NumericUpDown>(w, "numIntervals").Value = 2;
				Get<Button>(w, "btnBegin").PerformClick();
				return null;
			});
			Assert.Contains("Walk-Forward Optimization completed", MessageShown());
			// Two windows plus Current give three entries, each from the symbols' average.
			Assert.Equal("(Average) (Average) (Average)", run.Ui(f =>
			{
				WFOResultList wr = Get<WFOResultList>(All(f.ActiveChartWindow).OfType<WFO>().Single(), "wfoResults");
				return string.Join(" ", wr.Results.Concat(new[] { wr.CurrentResult }).Select(d => d.InSampleResult.Symbol));
			}));
		}

		[Fact]
		public void P10_AnErrorInARunIsListedOnTheWindowsThreadLeavingItsCrossThreadCheckAsItWas()
		{
			run.Ui(f =>
			{
				// Set to false first, so the final assert shows the run left it false rather than
				// resetting it.
				Control.CheckForIllegalCrossThreadCalls = false;
				ChartForm cf = NewRun(f, true);
				cf.SelectTab("Walk-Forward Optimization");
				Get<Button>(All(cf).OfType<WFO>().Single(), "btnBegin").PerformClick();
				return null;
			});
			Assert.Contains("Walk-Forward Optimization completed", MessageShown());
			// Every listed error carries the planted message, so the distinct third cells reduce
			// to "thirty".
			Assert.Equal("thirty False", run.Ui(f => string.Join(",", Get<ListView>(All(f.ActiveChartWindow).OfType<WFO>().Single(), "lvErrors").Items.Cast<ListViewItem>()
				.Select(i => i.SubItems[2].Text).Distinct()) + " " + Control.CheckForIllegalCrossThreadCalls));
		}

		[Fact]
		public void P10_ACancelledRunPutsNoTradesOnTheChartAndRestoresTheParametersAndItsSavedResultsAreRefused()
		{
			string printed = (string)run.Ui(f =>
			{
				WFO w = All(NewRun(f)).OfType<WFO>().Single();
				f.ActiveChartWindow.SelectTab("Walk-Forward Optimization");
				// the print header, before any run or load
				string symbol = (string)w.GetReportTemplate("before any run").GetData(PrintReport.fmtSymbol.Name);
				Get<Button>(w, "btnBegin").PerformClick();
				// Cancelled in the same UI step that began the run.
				Get<Button>(w, "btnCancel").PerformClick();
				return symbol;
			});
			Assert.Equal("AA", printed);
			Assert.Equal("Optimization canceled.", MessageShown());
			string r = (string)run.Ui(f =>
			{
				ChartForm cf = f.ActiveChartWindow;
				WFO w = All(cf).OfType<WFO>().Single();
				// Expected: no WFO results on the chart, no Current result, Begin enabled again,
				// and the first parameter back at 20.
				return cf.ResultsFromWFO + " " + (Get<WFOResultList>(w, "wfoResults").CurrentResult == null) + " " + Get<Button>(w, "btnBegin").Enabled + " " + cf.WealthScript.Parameters[0].Value;
			});
			Assert.Equal("False True True 20", r);
			// the canceled run's results saved, then loaded from the results' menu
			run.Post(f =>
			{
				WFO w = All(f.ActiveChartWindow).OfType<WFO>().Single();
				string file = Path.Combine(MainModule.Instance.DataPath, "Canceled.xml");
				Get<WFOResultList>(w, "wfoResults").SaveToFile(file);
				Get<OpenFileDialog>(w, "openDialog").FileName = file;
				Get<ToolStripMenuItem>(w, "mniLoadResults").PerformClick();
			});
			// Waits until the open dialog with that caption is the top modal form.
			WaitFor(() => (bool)run.Ui(f => Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal)?.Text == "Open Saved WFO Results"));
			// Accepts the dialog, which loads the file named above.
			run.Ui(f => { Application.OpenForms.Cast<Form>().Last(x => x.Modal).AcceptButton.PerformClick(); return null; });
			Assert.Equal("These Results come from a canceled Optimization.  Cannot load the Results.", MessageShown());
		}

		[Fact]
		public void P11_RankingFromItsMenuOrdersTwoStrategiesByNetProfit()
		{
			string[] r = (string[])run.Ui(f =>
			{
				ChartForm a = NewRun(f), b = NewRun(f);
				a.Strategy.Name = "A";
				b.Strategy.Name = "B";
				// A different first parameter makes B's net profit differ from A's.
				b.WealthScript.Parameters[0].Value = 50;
				// C: A's code saved, not opened; D: a combination of C; E: saved, asks for another symbol's bars
				Strategy c = new Strategy { Name = "C", StrategyType = StrategyType.CodeBuilder, Code = a.Strategy.Code };
				// D's only child is C, referenced by C's ID as a string.
				MainModule.Instance.Strategies.Strategies.AddRange(new[] { c, new Strategy { Name = "D", StrategyType = StrategyType.Combination, ChildStrategyIDs = { c.ID.ToString() } },
					new Strategy { Name = "E", StrategyType = StrategyType.CodeBuilder, Code = "using RalvaLia; public class E : WealthScript { protected override void Execute() { if (GetExternalSymbol(\"MSFT\", true).Count == Bars.Count) BuyAtMarket(1); } }" } });
				Get<ToolStripMenuItem>(f, "mniStrategyRanking").PerformClick();
				StrategyRanking sr = (StrategyRanking)f.ActiveMdiChild;
				ListView lv = All(sr).OfType<ListView>().Single();
				// Only the five strategies added here are checked, whatever else is listed.
				foreach (ListViewItem i in lv.Items)
					i.Checked = new[] { "A", "B", "C", "D", "E" }.Contains(i.Text);
				sr.ExecuteRankings();
				// Sorted by rank text, which orders correctly here because the ranks are the
				// single digits 1 to 5.
				ListViewItem[] ranked = lv.Items.Cast<ListViewItem>().Where(i => i.Checked).OrderBy(i => i.SubItems[1].Text).ToArray();
				// A strategy's net profit is held as the Tag of its rank cell.
				Func<string, object> profit = n => ranked.Single(i => i.Text == n).SubItems[1].Tag;
				return new[] { string.Join(" ", ranked.Select(i => i.SubItems[1].Text)),
					ranked.Zip(ranked.Skip(1), (x, y) => (double)x.SubItems[1].Tag >= (double)y.SubItems[1].Tag).All(t => t) + " " + !Equals(profit("A"), profit("B")),
					string.Join(" ", new[] { "C", "D" }.Select(n => Equals(profit(n), profit("A")) ? "=A" : ranked.Single(i => i.Text == n).SubItems[1].Text)) };
			});
			Assert.Equal(new[] { "1 2 3 4 5", "True True", "=A =A" }, r);	// C and D ranked with A's net profit
		}

		[Fact]
		public void P11_StrategyCenterFromItsButtonListsTheStrategiesOpensOneAndComesForwardAgain()
		{
			string r = (string)run.Ui(f =>
			{
				MainModule.Instance.Strategies.Strategies.Add(new Strategy { Name = "Centered", StrategyType = StrategyType.CodeBuilder, Code = MainModule.Instance.StrategyTemplateCode });
				Get<ToolStripButton>(f, "btnStrategyCenter").PerformClick();
				ListView lv = All(StrategyCenterForm.Instance).OfType<ListView>().Single();
				lv.Items.Cast<ListViewItem>().Single(i => i.Text == "Centered").Selected = true;
				// OpenSelected is non-public, so it is called by reflection on the row selected
				// above.
				StrategyCenterForm.Instance.GetType().GetMethod("OpenSelected", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(StrategyCenterForm.Instance, null);
				// The list's row count must equal the number of strategies, and the opened window
				// must be the selected one.
				return lv.Items.Count + " " + MainModule.Instance.Strategies.Strategies.Count + " " + f.ActiveChartWindow.Strategy.Name;
			});
			Assert.Matches("^([0-9]+) \\1 Centered$", r);
			// pressed again, the open Center comes forward as the active window and lists the strategies added since
			run.Ui(f =>
			{
				MainModule.Instance.Strategies.Strategies.Add(new Strategy { Name = "Later", StrategyType = StrategyType.CodeBuilder, Code = MainModule.Instance.StrategyTemplateCode });
				Get<ToolStripButton>(f, "btnStrategyCenter").PerformClick();
				return null;
			});
			// Polled, because the added strategy appears in the list only after the click has been
			// handled.
			WaitFor(() => (bool)run.Ui(f => All(StrategyCenterForm.Instance).OfType<ListView>().Single().Items.Cast<ListViewItem>().Any(i => i.Text == "Later")));
		}
	}

	public class WfoRulesTests
	{
		[Theory]
		[InlineData(1000, 5, 40, "5 235 153 999")]
		[InlineData(3, 5, 40, "ArgumentException")]	// fewer bars than windows
		public void WindowsFollowEachOtherUpToTheLastDate(int count, int k, double oos, string expected)
		{
			// count consecutive days, one per bar.
			List<DateTime> dates = Enumerable.Range(0, count).Select(i => new DateTime(2020, 1, 1).AddDays(i)).ToList();
			string got;
			try
			{
				List<WFODateRange> w = WFODateRangeCreator.CalculateDateRange(dates, k, oos).Results;
				// Expected "5 235 153 999": five windows, 235 in-sample bars, the second window
				// starting at index 153, and the last window ending on the last bar. Note that 235
				// + 5 × 153 = 1000.
				got = w.Count + " " + w[0].InSampleWindowSize + " " + dates.IndexOf(w[1].InSampleStartDate) + " " + dates.IndexOf(w[k - 1].OutOfSampleEndDate);
				// With one date per day, each out-of-sample span starts the day after its
				// in-sample span ends.
				Assert.True(w.All(d => d.InSampleEndDate.AddDays(1) == d.OutOfSampleStartDate));
			}
			catch (ArgumentException)
			{
				got = "ArgumentException";
			}
			Assert.Equal(expected, got);
		}

		[Theory]
		[InlineData("X", 1, "1")]
		[InlineData("X", -1, "2")]	// lowest is best
		[InlineData("(Average)", 1, "2")]
		public void BestMetricIsTheHighestOrLowestOfTheSymbolOrTheAverage(string symbol, int highLow, string best)
		{
			OptimizationResultList l = new OptimizationResultList();
			l.Names.Add("Net Profit");
			// Worked example: X gives 10 at parameter 1 and 5 at 2, so highest is 1 and lowest is
			// 2. The averages with Y are (10 − 20) / 2 = −5 at parameter 1 and (5 + 8) / 2 = 6.5
			// at parameter 2, so the highest average is 2.
			foreach (var r in new[] { Tuple.Create("X", 1.0, 10.0), Tuple.Create("X", 2.0, 5.0), Tuple.Create("Y", 1.0, -20.0), Tuple.Create("Y", 2.0, 8.0) })
			{
				OptimizationResult o = new OptimizationResult(r.Item1);
				o.ParameterValues.Add(r.Item2);
				o.Results.Add(r.Item3);
				l.Add(o);
			}
			Assert.Equal(best, string.Join(",", l.FindBestMetric(symbol, "Net Profit", highLow)));
		}
	}
}
