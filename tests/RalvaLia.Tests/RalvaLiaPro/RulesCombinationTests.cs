using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RalvaLia.ChartControl;
using RalvaLiaPro;
using Xunit;
using static RalvaLia.Tests.TestAccess;

namespace RalvaLia.Tests
{
	/// <summary>
	/// Rules and combination strategies (P7) in the started program, through MainForm's own
	/// commands and the strategy tabs' controls, on the window's thread, on the tree's AA.
	/// </summary>
	public class RulesCombinationTests : IClassFixture<ProgramFixture>
	{
		readonly ProgramRun run;

		public RulesCombinationTests(ProgramFixture program)
		{
			run = program.Run;
			run.Ui(f =>
			{
				CloseWindows(f);
				return null;
			});
		}

		// the tab, and whether the data panel greys the position size (as for combinations only)
		static string Opened(MainForm f, ChartForm cf)
		{
			return cf.CurrentTabName + " " + (Get<Label>(f, "lblPositions").ForeColor == Color.FromKnownColor(KnownColor.GrayText));
		}

		static string Go(MainForm f, ChartForm cf)
		{
			Get<Button>(f, "btnGo").PerformClick();
			return cf.Performance == null ? "none " + Get<ToolStripStatusLabel>(cf, "lblStatus").Text
				: cf.Performance.Results.Positions.Count + " " + cf.Performance.Results.NetProfit.ToString("F4");
		}

		[Fact]
		public void P7_RulesStrategyOpensOnItsTabAndRunsItsRulesToTradesNoneWithoutRules()
		{
			string[] r = (string[])run.Ui(f =>
			{
				ChartForm cf = f.CreateNewStrategyWindow(false);
				string opened = Opened(f, cf), empty = cf.Symbol + Go(f, cf);
				Button[] b = All(cf).OfType<Button>().ToArray();
				b.Single(x => x.Text == "Add Entry").PerformClick();	// buy when the close is above its 20-bar average
				All(cf).OfType<ComboBox>().Single(c => c.Name == "cmbCondition").SelectedItem = RuleCondition.BarsHeld;
				All(cf).OfType<NumericUpDown>().Single(c => c.Name == "numPeriod").Value = 5;
				b.Single(x => x.Text == "Add Exit").PerformClick();	// sell after 5 bars
				Go(f, cf);
				int held5 = cf.Performance.Results.Positions.Count(p => p.Active || p.ExitBar - p.EntryBar == 5);
				return new[] { opened, empty, cf.Symbol + " " + cf.Performance.Results.Positions.Count + " " + held5 + " " + Get<Chart>(cf, "chart").Positions.Count };
			});
			Assert.Equal("Rules False", r[0]);
			Assert.Equal("AA0 0.0000", r[1]);
			Assert.Matches("^AA ([1-9][0-9]*) \\1 \\1$", r[2]);
		}

		// The combined strategies are rules strategies: a code strategy compiled in this test's program
		// makes a later test class's program crash in the Roslyn workspace under Mono (reported).
		[Fact]
		public void P7_CombinationOpensOnItsTabAndSumsTheStrategiesItRunsStoppedByOneMissing()
		{
			string[] r = (string[])run.Ui(f =>
			{
				Strategy[] kids = new[] { 10, 30 }.Select(n => new Strategy { Name = "Child" + n, StrategyType = StrategyType.RulesBuilder, Rules = {
					new StrategyRule { Period = n }, new StrategyRule { Exit = true, Condition = RuleCondition.CloseBelowAverage, Period = n } } }).ToArray();
				MainModule.Instance.Strategies.Strategies.AddRange(kids);
				SystemResults[] alone = kids.Select(k => f.OpenStrategyWindow(k).Performance.Results).ToArray();
				ChartForm cf = f.CreateNewMultiStrategyWindow();
				string opened = Opened(f, cf);
				CheckedListBox list = All(cf).OfType<CheckedListBox>().Single();
				foreach (Strategy k in kids)
					list.SetItemChecked(list.Items.IndexOf(k), true);
				string sum = Go(f, cf);
				MainModule.Instance.Strategies.Strategies.RemoveAll(kids.Contains);
				string failed = Go(f, cf);
				return new[] { opened, alone.Sum(a => a.Positions.Count) + " " + alone.Sum(a => a.NetProfit).ToString("F4"), sum, failed, alone[0].Positions.Count + " " + alone[1].Positions.Count };
			});
			Assert.Equal("Combination Strategy True", r[0]);
			Assert.Equal(r[1], r[2]);
			Assert.DoesNotMatch("^0 |^none", r[2]);
			Assert.NotEqual(r[4].Split(' ')[0], r[4].Split(' ')[1]);
			Assert.StartsWith("none The combined strategy ", r[3]);
		}
	}
}
