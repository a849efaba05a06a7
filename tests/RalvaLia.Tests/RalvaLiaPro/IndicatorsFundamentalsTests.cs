/*
 * Drives the started program's main window to check that indicators and fundamental items chosen
 * in their list windows end up on a chart. Each test runs its body through program.Run.Ui and
 * returns one string, and the assertion compares that string outside the window thread. The
 * helpers open a chart on the Dow 30 source, find the Chart nested in a form, invoke private click
 * handlers by reflection, simulate a double-click on a list row, and test the SMA values and the
 * drawn pixels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RalvaLia.ChartControl;
using RalvaLia.DataProviders;
using RalvaLiaPro;
using Xunit;

namespace RalvaLia.Tests
{
	public class IndicatorsFundamentalsTests : IClassFixture<ProgramFixture>
	{
		readonly ProgramFixture program;

		public IndicatorsFundamentalsTests(ProgramFixture program)
		{
			this.program = program;
		}

		// the lambdas given to Ui run in the program's domain, on its window thread
		static ChartForm OpenChart(MainForm f, params string[] symbols)
		{
			ChartForm cf = f.CreateChartWindow(false);
			cf.DataSourceSelected(MainModule.Instance.DataSources.FindDataSource("Dow 30"));
			// Symbols are loaded in turn, so the chart ends on the last one.
			foreach (string symbol in symbols)
				cf.GoButtonPressed(symbol, true);
			return cf;
		}

		static Chart ChartOf(Control c)
		{
			// Searches the control tree depth-first and returns null when no Chart is nested
			// anywhere.
			return c as Chart ?? c.Controls.Cast<Control>().Select(ChartOf).FirstOrDefault(x => x != null);
		}

		static void Click(MainForm f, string handler)
		{
			// GetMethod returns null for an unknown name, so a wrong handler name ends in a
			// NullReferenceException; the handler gets a null sender.
			typeof(MainForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { null, EventArgs.Empty });
		}

		static void DoubleClick(Form window, string row)
		{
			// Single requires exactly one ListView directly on the window; the row is selected
			// before OnDoubleClick is raised, so the handler finds it as the chosen item.
			ListView list = window.Controls.OfType<ListView>().Single();
			list.Items.Cast<ListViewItem>().First(i => i.Text == row).Selected = true;
			typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
		}

		// whether the series is the 20-bar average of the closes at the last bar
		static bool IsSmaOf(DataSeries sma, Bars bars)
		{
			// Only the last value is compared, against the mean of the 20 closes from last-19 to
			// last; with 100 bars that is bars 80 to 99, so at least 20 bars are needed.
			int last = bars.Count - 1;
			return sma.Count == bars.Count && Math.Abs(sma[last] - Enumerable.Range(last - 19, 20).Average(b => bars.Close[b])) < 1e-9;
		}

		// whether the frame of a fundamental item's glyph is drawn at the bar
		static bool GlyphAt(Chart chart, int bar)
		{
			using (Bitmap bmp = new Bitmap(chart.Width, chart.Height))
			{
				chart.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
				// Samples the pixel at the bar's x, 20 pixels above the bottom of the price pane,
				// and compares ARGB values because Color equality also compares names and GetPixel
				// returns an unnamed color.
				return bmp.GetPixel((int)chart.Renderer.X(bar), chart.Renderer.PricePane.Bottom - 20).ToArgb() == Color.DarkGreen.ToArgb();
			}
		}

		[Fact]
		public void IndicatorChosenInTheIndicatorsWindowIsPlottedFromTheChartsBars()
		{
			string r = (string)program.Run.Ui(f =>
			{
				ChartForm cf = OpenChart(f, "AA");
				Click(f, "btnIndicatorsTB2_Click");
				DoubleClick(IndicatorsForm.Instance, "SMA (Simple Moving Average)");
				IndicatorsForm.Instance.Close();
				DataSeries sma = ChartOf(cf).Indicators.Single();
				cf.Close();
				return sma.Description + " " + IsSmaOf(sma, cf.Bars);
			});
			Assert.Equal("SMA(Close,20) True", r);
		}

		[Fact]
		public void IndicatorsFollowTheSymbolUntilCleared()
		{
			string r = (string)program.Run.Ui(f =>
			{
				foreach (Form child in f.MdiChildren)
					child.Close();
				f.PlotIndicator(new SMAHelper());   // no active chart: nothing to plot on
				ChartForm cf = OpenChart(f, "AA");
				Chart chart = ChartOf(cf);
				// counts collects four digits: indicators before plotting, after switching to AXP,
				// after clearing and after going back to AA; "0100" means the SMA followed the
				// symbol and was recomputed on AXP's bars (otherwise "?" is added), then stayed
				// cleared.
				string counts = chart.Indicators.Count.ToString();
				f.PlotIndicator(new SMAHelper());
				cf.GoButtonPressed("AXP", true);
				counts += chart.Indicators.Count + (IsSmaOf(chart.Indicators[0], cf.Bars) ? "" : "?");
				Click(f, "btnClearIndicators_Click");
				counts += chart.Indicators.Count;
				cf.GoButtonPressed("AA", true);
				counts += chart.Indicators.Count;
				cf.Close();
				return counts;
			});
			Assert.Equal("0100", r);
		}

		[Fact]
		public void FundamentalItemChosenInTheFundamentalsWindowIsDrawnAtItsDate()
		{
			string r = (string)program.Run.Ui(f =>
			{
				ChartForm cf = OpenChart(f, "AXP", "AA");
				// the provider then gives only what it has stored: one score for AA
				MainModule.Instance.SetOnDemand(false);
				// The item is dated at bar Count-10, and bar-5 is checked as a spot where no glyph
				// should appear.
				int bar = cf.Bars.Count - 10;
				// The score is stored and saved before the item is chosen in the Fundamentals
				// window.
				FundamentalDataStore store = new FundamentalDataStore(MainModule.Instance.DataSources, new EquitySummaryScoreProvider());
				store.UpdateSymbolItems("AA", "equity summary score", new List<FundamentalItem> { new FundamentalItem("equity summary score") { Date = cf.Bars.Date[bar], Value = 7.5 } });
				store.SaveSymbolItems();
				Click(f, "btnFundamentalsTB2_Click");
				DoubleClick(FundamentalsForm.Instance, "equity summary score");
				FundamentalsForm.Instance.Close();
				Chart chart = ChartOf(cf);
				// One item on the chart, a glyph at its bar and none five bars earlier, no glyph
				// once visibility is toggled off, and no items once the chart shows AXP.
				string result = chart.FundamentalItems.Count + " " + GlyphAt(chart, bar) + " " + GlyphAt(chart, bar - 5);
				Click(f, "btnFundamentalsVisible_Click");
				result += " " + GlyphAt(chart, bar);
				Click(f, "btnFundamentalsVisible_Click");
				// a symbol the provider has no data for
				cf.GoButtonPressed("AXP", true);
				result += " " + chart.FundamentalItems.Count;
				cf.Close();
				// On-demand mode is restored because the fixture's program is shared by all tests
				// in the class.
				MainModule.Instance.SetOnDemand(true);
				return result;
			});
			Assert.Equal("1 True False False 0", r);
		}
	}
}
