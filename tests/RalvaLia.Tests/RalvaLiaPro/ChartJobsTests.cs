using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ControlLibrary;
using RalvaLia.ChartControl;
using RalvaLiaPro;
using Xunit;
using static RalvaLia.Tests.TestAccess;

namespace RalvaLia.Tests
{
	/// <summary>
	/// The chart jobs (P2-P5) in the started program, through MainForm's own handlers: each step
	/// runs on the window's thread as a click there would, and the test reads what the windows show.
	/// </summary>
	public class ChartJobsTests : IClassFixture<ProgramFixture>
	{
		readonly ProgramRun run;

		public ChartJobsTests(ProgramFixture program)
		{
			run = program.Run;
			// each job starts from the data tree with no chart open, in the daily scale
			run.Ui(f =>
			{
				CloseWindows(f);
				f.BarDataScale = new BarDataScale(BarScale.Daily, 0);
				Get<BarDataRangeSelecter>(f, "dataRange").DataRange = new BarDataRange();
				return null;
			});
		}

		static void Click(MainForm f, string item)
		{
			Get<ToolStripItem>(f, item).PerformClick();
		}

		// a click on a data set node of the tree, then on one of its symbols
		static ChartForm Pick(MainForm f, int dataSet, string symbol)
		{
			DataSourceTreeView tree = Get<DataSourceTreeView>(f, "treeDataSources");
			tree.SelectedNode = tree.Nodes[dataSet];
			if (symbol != null)
				tree.SelectedNode = tree.Nodes[dataSet].Nodes.Cast<TreeNode>().First(n => n.Text == symbol);
			return f.ActiveChartWindow;
		}

		static void Go(MainForm f, string symbol)
		{
			Get<ComboBox>(f, "cmbSymbol").Text = symbol;
			Get<Button>(f, "btnGo").PerformClick();
		}

		static string Shows(ChartForm c)
		{
			return c.Text + " " + c.Bars.Scale + " " + (c.Bars.Count > 1000 ? "many" : c.Bars.Count.ToString());
		}

		[Fact]
		public void P2_SymbolFromTreeOrGoLoadsItsBarsIntoTheChartAndLinkedChartsFollow()
		{
			string shown = (string)run.Ui(f =>
			{
				ChartForm a = Pick(f, 0, "AA");	// no chart yet: the symbol opens one
				string picked = Shows(a);
				Click(f, "mniNewChartDD");	// a second chart, linked to the symbol
				ChartForm b = f.ActiveChartWindow;
				Get<StatusStrip>(b, "statusBar").Items.OfType<ToolStripButton>().Single(i => i.Text == "Link to Symbol").PerformClick();
				a.Activate();
				Go(f, "MSFT");
				string typed = Shows(a) + ", linked: " + Shows(b);
				Pick(f, 1, null);	// a data set node only hands the data set to a plain chart
				string dataSet = a.DataSource.Name + " " + a.Symbol;
				Go(f, "ZZTOP");	// unknown to the service: the chart says it has no data
				return string.Join(" | ", picked, typed, dataSet, Shows(a) + " " + b.Symbol);
			});
			Assert.Equal("AA - Dow 30 Daily many | MSFT - Dow 30 Daily many, linked: MSFT - Dow 30 Daily many | Market Indexes MSFT | ZZTOP - Market Indexes Daily 0 ZZTOP", shown);
		}

		// the one line drawn on the chart, by its name and its points' dates and prices
		static string Line(Chart chart)
		{
			TrendLine l = (TrendLine)chart.DrawingObjects.Single();
			return l.Name + " " + chart.Bars.Date[l.Bar1] + " " + l.Price1 + " " + chart.Bars.Date[l.Bar2] + " " + l.Price2;
		}

		[Fact]
		public void P3_ChartToolbarChangesTheActiveChartAndDrawsATrendLineWithTheMouseKeptForTheNextStart()
		{
			string[] r = ProgramFixture.NextStart(run =>
			{
				string set = (string)run.Ui(f =>
				{
					ChartForm a = Pick(f, 0, "AA");
					foreach (string b in new[] { "btnLineChart", "btnLog", "btnIncreaseSpacing", "btnIncreaseSpacing", "btnLabelsVisible", "btnStatusBarVisible", "btnCrossHair" })
						Click(f, b);
					string toolbar = a.ChartStyle.GetType().Name + " log " + a.Renderer.LogScale + " spacing " + a.Renderer.BarSpacing + " labels " + a.Renderer.IndicatorLabelsVisible +
						" panels " + a.StatusPanelsVisible + " cross " + Chart.DisplayCrossHair;
					Click(f, "btnRestoreSpacing");
					Get<ToolStrip>(f, "toolbarDrawing").Items.OfType<ToolStripButton>().Single(b => b.Text == "Trend Line").PerformClick();
					return toolbar + " | tool " + Chart.TypeOfObjectToDraw.Name + " cross " + Chart.DisplayCrossHair + " spacing " + a.Renderer.BarSpacing;
				});
				Thread.Sleep(500);	// the chart is painted
				string drawn = (string)run.Ui(f =>
				{
					Chart chart = Get<Chart>(f.ActiveChartWindow, "chart");
					foreach (string m in new[] { "OnMouseDown", "OnMouseMove", "OnMouseUp" })
						typeof(Chart).GetMethod(m, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(chart, new object[] {
							new MouseEventArgs(MouseButtons.Left, 1, m == "OnMouseDown" ? 100 : 300, m == "OnMouseDown" ? 200 : 50, 0) });
					TrendLine line = (TrendLine)chart.DrawingObjects.Single();
					string s = "line up " + (line.Price2 > line.Price1 && line.Bar2 > line.Bar1) + " tool " + (Chart.TypeOfObjectToDraw != null || Get<ToolStrip>(f, "toolbarDrawing").Items.OfType<ToolStripButton>().Any(b => b.Checked));
					Go(f, "KO");	// the line belongs to AA's chart
					s += " KO " + chart.DrawingObjects.Count;
					Go(f, "AA");
					s += " AA " + chart.DrawingObjects.Count;
					return s + " | " + Line(chart);
				});
				return set + " || " + drawn;
			}, run => (string)run.Ui(f =>
			{
				// the line is drawn again on AA after the new start, until it is cleared
				Chart chart = Get<Chart>(Pick(f, 0, "AA"), "chart");
				string kept = Line(chart);
				Click(f, "btnClearDrawingObjects");
				Go(f, "KO");
				Go(f, "AA");
				return kept + " | " + chart.DrawingObjects.Count;
			}));
			string[] first = r[0].Split(new[] { " || " }, StringSplitOptions.None);
			Assert.Equal("LineChartStyle log True spacing 8 labels False panels False cross True | tool TrendLine cross False spacing 6", first[0]);
			Assert.StartsWith("line up True tool False KO 0 AA 1 | ", first[1]);
			Assert.Equal(first[1].Split('|')[1].Trim() + " | 0", r[1]);
		}

		[Fact]
		public void P4_DataPanelDrivesTheActiveChartAndFollowsIt()
		{
			string shown = (string)run.Ui(f =>
			{
				ChartForm a = Pick(f, 0, "AA");
				Get<ComboBox>(Get<ScaleSelecter>(f, "scale"), "cmbScale").SelectedIndex = 2;	// Weekly
				string weekly = a.BarDataScale.Scale + " " + a.Bars.Scale + " " + (a.Bars.Count > 250 && a.Bars.Count < 270);
				NumericUpDown years = Get<NumericUpDown>(Get<BarDataRangeSelecter>(f, "dataRange"), "numValue");
				years.Value = 8;	// a longer range than the 5 years loaded is fetched
				weekly += " " + (a.Bars.Count > 400);
				years.Value = 5;
				Get<ComboBox>(Get<BarDataRangeSelecter>(f, "dataRange"), "cmbRange").SelectedIndex = 1;	// the most recent 5 bars
				Get<NumericUpDown>(Get<PositionSizeSelecter>(f, "posSize"), "numSize").Value = 1234;
				string set = Shows(a) + " size " + a.PositionSize.RawProfitDollarSize + " " + MainModule.Instance.Executor.PosSize.RawProfitDollarSize;
				Click(f, "mniNewChartDD");
				Get<ComboBox>(Get<ScaleSelecter>(f, "scale"), "cmbScale").SelectedIndex = 1;	// the new chart in Daily
				Go(f, "MSFT");
				years.Controls.OfType<TextBox>().Single().Text = "7";	// typed and left unconfirmed
				Get<ToolStripDropDownButton>(f, "dropdownCharts").DropDownItems.Cast<ToolStripItem>().Single(i => i.Tag == a).PerformClick();
				return string.Join(" | ", weekly, set, Shows(f.ActiveChartWindow) + " panel " + Get<ComboBox>(f, "cmbSymbol").Text + " " + f.BarDataScale.Scale + " " +
					Get<BarDataRangeSelecter>(f, "dataRange").DataRange.Text + " " + years.Text);
			});
			Assert.Equal("Weekly Weekly True True | AA - Dow 30 Weekly 5 size 1234 1234 | AA - Dow 30 Weekly 5 panel AA Weekly Most Recent 5 Bars 5", shown);
			// the Window menu's entry brings the chart forward (Mono raises no MdiChildActivate there)
			run.Ui(f =>
			{
				Get<ToolStripMenuItem>(f, "mniWindow").DropDownItems.Cast<ToolStripItem>().Last(i => i.Text.EndsWith("MSFT - Dow 30")).PerformClick();
				return null;
			});
			Assert.Equal("MSFT Daily", run.Ui(f => Get<ComboBox>(f, "cmbSymbol").Text + " " + f.BarDataScale.Scale));
		}

		[Fact]
		public void P4_ScaleTheDataSetCannotGiveIsRefusedWithTheProvidersName()
		{
			run.Post(f =>
			{
				Pick(f, 0, "AA");
				Get<ComboBox>(Get<ScaleSelecter>(f, "scale"), "cmbScale").SelectedIndex = 0;	// Minute, from a daily data set
			});
			string message = null;
			for (int i = 0; i < 100 && message == null; i++, Thread.Sleep(200))
				message = (string)run.Ui(f =>
				{
					Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(o => o.GetType().Name == "MessageBoxForm");
					box?.Close();
					return box == null ? null : Get<string>(box, "msgbox_text");
				});
			Thread.Sleep(500);
			string after = (string)run.Ui(f => Shows(f.ActiveChartWindow) + " panel " + f.BarDataScale.Scale);
			Assert.EndsWith("data scales are not supported by the data provider: DratefenStaticProvider", message);
			Assert.Equal("AA - Dow 30 Daily many panel Daily", after);
		}

		[Fact]
		public void P5_WindowsAreCountedInTheDropdownsLaidOutAndJoinedByHomeAndWorkspaceWindows()
		{
			string shown = (string)run.Ui(f =>
			{
				Pick(f, 0, "AA");
				Click(f, "mniNewChartDD");
				ChartForm b = f.ActiveChartWindow;
				Click(f, "mniNewQuote2");
				ToolStripDropDownButton charts = Get<ToolStripDropDownButton>(f, "dropdownCharts");
				string counted = charts.Text + " " + string.Join(",", charts.DropDownItems.Cast<ToolStripItem>().Where(i => i.Tag is ChartForm).Select(i => i.Text)) +
					" " + Get<ToolStripDropDownButton>(f, "dropdownQuotes").Text;
				Click(f, "mniTileVertically");
				string tiled = "tiled " + (f.MdiChildren.All(c => c.Top == 0) && f.MdiChildren.Select(c => c.Left).Distinct().Count() == f.MdiChildren.Length);
				b.Close();
				Click(f, "btnHome");
				string home = charts.Text + " home " + (f.ActiveMdiChild is HomeForm && Get<ToolStripButton>(f, "btnHome").BackColor == f.NavBarActiveColor);
				Click(f, "mniNewWorkspaceTB");
				MainForm ws = Application.OpenForms.OfType<MainForm>().Single(m => m != f);
				string workspace = "workspace " + string.Join(",", ws.MdiChildren.Select(c => c.GetType().Name));
				ws.Close();
				return string.Join(" | ", counted, tiled, home, workspace);
			});
			Assert.Equal("Charts && Strategies (2) AA - Dow 30,AA - Dow 30 Quotes (1) | tiled True | Charts && Strategies (1) home True | workspace HomeForm", shown);
		}
	}
}
