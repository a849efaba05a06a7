using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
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
	/// Workspaces, print, upgrade check, exit and the watchdog (P13, P19, P20) in the program's
	/// domain (made there through ProgramRun.Ui): each step on the main window's thread as a click
	/// there would run, each dialog it opens answered as it shows up.
	/// </summary>
	public class CommandsRun : MarshalByRefObject
	{
		static void Go(string symbol)
		{
			Get<ComboBox>(Main, "cmbSymbol").Text = symbol;
			Get<Button>(Main, "btnGo").PerformClick();
		}

		// AA weekly and MSFT daily, both the 5 most recent bars, a saved strategy on KO, quotes
		public void OpenWindows()
		{
			Pick("AA");
			Ui(() =>
			{
				Get<ComboBox>(Get<ScaleSelecter>(Main, "scale"), "cmbScale").SelectedIndex = 2;
				Get<ComboBox>(Get<BarDataRangeSelecter>(Main, "dataRange"), "cmbRange").SelectedIndex = 1;
				Get<ToolStripItem>(Main, "mniNewChartDD").PerformClick();
				Get<ComboBox>(Get<ScaleSelecter>(Main, "scale"), "cmbScale").SelectedIndex = 1;
				Go("MSFT");
				ChartForm s = Main.CreateNewStrategyWindow(false);	// rules: no code editor
				s.Strategy.Name = "Kept";
				Go("KO");
				s.Strategy.SaveToFile(Path.Combine(MainModule.Instance.DataPath, "Kept.xml"));
				Get<ToolStripItem>(Main, "mniNewQuote2").PerformClick();
				return null;
			});
		}

		public void Pick(string symbol)
		{
			Ui(() =>
			{
				DataSourceTreeView tree = Get<DataSourceTreeView>(Main, "treeDataSources");
				tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == symbol);
				return null;
			});
		}

		// charts as "title scale range bars", other windows by kind
		public string Windows()
		{
			return (string)Ui(() => string.Join(" | ", Main.MdiChildren.Where(c => !(c is HomeForm)).Select(c => c is ChartForm cf ?
				cf.Text + " " + cf.BarDataScale.Scale + " " + cf.DataRange.Text + " " + (cf.Bars == null ? 0 : cf.Bars.Count) : c.GetType().Name)));
		}

		public void CloseWindows()
		{
			Ui(() =>
			{
				foreach (Form c in Main.MdiChildren.Where(c => !(c is HomeForm)))
					c.Close();
				return null;
			});
		}

		// clicks the item of the main window (or of its Workspaces menu, by text) and answers what
		// it opens, messages in order from answers (else closed), until the click is done and as
		// many dialogs were seen; a print preview is rendered into a page of its own, then closed.
		// Returns the messages, the preview's title and whether the page shows the picture.
		public string Press(string item, int dialogs, params DialogResult[] answers)
		{
			bool done = false;
			List<string> seen = new List<string>();
			Queue<DialogResult> queue = new Queue<DialogResult>(answers);
			Main.BeginInvoke(new Action(() =>
			{
				ToolStripMenuItem workspaces = Get<ToolStripMenuItem>(Main, "mniWorkspaces");
				(workspaces.DropDownItems.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == item) ?? Get<ToolStripItem>(Main, item)).PerformClick();
				done = true;
			}));
			for (int i = 0; !done || seen.Count < dialogs; i++, Thread.Sleep(100))
			{
				Assert.True(i < 300, string.Join("|", seen));
				Ui(() =>
				{
					Form m = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible && x.DialogResult == DialogResult.None);
					if (m is PrintPreviewDialog)
						seen.Add(Render(((PrintPreviewDialog)m).Document));
					else if (m != null)
						seen.Add(Get<string>(m, "msgbox_text"));
					if (m != null && queue.Count > 0 && !(m is PrintPreviewDialog))
						m.DialogResult = queue.Dequeue();
					else
						m?.Close();
					return null;
				});
			}
			return string.Join(" | ", seen);
		}

		// the first page as a printer would get it: the title, one page, dark pixels below the header
		static string Render(PrintDocument document)
		{
			using (Bitmap page = new Bitmap(850, 1100))
			using (Graphics g = Graphics.FromImage(page))
			{
				g.Clear(Color.White);
				PrintPageEventArgs e = new PrintPageEventArgs(g, new Rectangle(50, 50, 750, 1000), new Rectangle(0, 0, 850, 1100), null);
				typeof(PrintDocument).GetMethod("OnPrintPage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(document, new object[] { e });
				int dark = 0;
				for (int y = 300; y < 600; y += 2)
					for (int x = 50; x < 800; x += 2)
						dark += page.GetPixel(x, y).GetBrightness() < 0.3 ? 1 : 0;
				return "preview " + document.DocumentName + " more pages " + e.HasMorePages + " picture " + (dark > 200);
			}
		}

		public string Status()
		{
			return (string)Ui(() => Get<ToolStripProgressBar>(Main, "statusDownloadProgressBar").Value + " shown " +
				Get<ToolStripItem>(Main, "statusSofwareDownload").Visible);
		}

		// one tick of the watchdog, then its state and whether it still runs
		public string Tick()
		{
			return (string)Ui(() =>
			{
				typeof(MainForm).GetMethod("timer_2_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Main, new object[] { null, EventArgs.Empty });
				return Get<int>(null, "tamperState") + " " + Get<System.Windows.Forms.Timer>(Main, "timer_2").Enabled;
			});
		}

		// a value set on the main window's TNP, as a caller of its INotifier sets it
		public void SetTnp(double value)
		{
			Ui(() => Main.TNP = value);
		}
	}

	public class WorkspacesPrintUpgradeTests : IClassFixture<ProgramFixture>
	{
		readonly ProgramFixture program;
		readonly CommandsRun run;
		readonly string workspaces;

		public WorkspacesPrintUpgradeTests(ProgramFixture program)
		{
			this.program = program;
			run = (CommandsRun)program.Run.Ui(f => new CommandsRun());
			workspaces = (string)program.Run.Ui(f => MainModule.Instance.DataPath + "/Workspaces/");
			run.CloseWindows();
		}

		[Fact]
		public void P13_DefaultWorkspaceKeepsTheWindowsForTheNextStartAndExitEndsTheProgram()
		{
			string[] windows = ProgramFixture.NextStart(run =>
			{
				CommandsRun steps = (CommandsRun)run.Ui(f => new CommandsRun());
				steps.OpenWindows();
				Assert.Equal("Default Workspace saved", steps.Press("mniSetDefaultWorkspace", 1));
				return steps.Windows();
			}, run => ((CommandsRun)run.Ui(f => new CommandsRun())).Windows());
			Assert.Equal("AA - Dow 30 Weekly Most Recent 5 Bars 5 | MSFT - Dow 30 Daily Most Recent 5 Bars 5 | Kept - KO Daily Most Recent 5 Bars 5 | QuotesForm", windows[0]);
			Assert.Equal(windows[0], windows[1]);
		}

		[Fact]
		public void P13_WorkspaceMenuItemsLoadTheirFilesAndSkipADeletedDataSet()
		{
			string market = run.Press("&Market Data Workspace", 0);
			string loaded = run.Windows();
			// a year of daily bars: each weekday from the start of the chart's range to the date of the last bar
			int year = (int)program.Run.Ui(f =>
			{
				ChartForm cf = f.MdiChildren.OfType<ChartForm>().First();
				Bars b = cf.Bars;
				DateTime start = Get<BarsLoader>(cf, "barsLoader").StartDate;
				return Enumerable.Range(0, (b.Date[b.Count - 1] - start).Days + 1).Count(d => (int)start.AddDays(d).DayOfWeek % 6 != 0);
			});
			run.CloseWindows();
			File.WriteAllText(workspaces + "Trading Workspace.ws", "ChartForm\tDeleted Set\tAA\t\t0,0,400,300\tDaily,0\tAllData,0,2000-01-01T00:00:00,2000-01-01T00:00:00\n" +
				"OrdersAlertsForm\t\t\t\t0,300,400,300\t\t\n");
			string trading = run.Press("&Trading Workspace", 0) + run.Windows();
			File.Delete(workspaces + "Trading Workspace.ws");
			string missing = run.Press("&Trading Workspace", 1);
			Assert.Equal(string.Format("QuotesForm | .DJI - Market Indexes Daily Most Recent 1 Years {0} | .IXIC - Market Indexes Daily Most Recent 1 Years {0} | " +
				".SPX - Market Indexes Daily Most Recent 1 Years {0}", year), market + loaded);
			Assert.Equal("Chart Daily All Data 0 | OrdersAlertsForm", trading);
			Assert.Matches("^The workspace \".*Trading Workspace.ws\" was not found.$", missing);
		}

		[Fact]
		public void P19_PrintPreviewOfAChartRendersItsPageWithoutAPrinter()
		{
			program.Run.Ui(f => { MainModule.Instance.Settings.Set("HidePrintDialog", true); return null; });
			run.Pick("AA");
			// with no printer installed the preview itself shows Mono's "No printers are installed." first
			Assert.EndsWith("preview AA - Dow 30 more pages False picture True", run.Press("mniPrint", 1));
			Assert.Equal("", program.Run.AfterLoad()[0]);
		}

		[Fact]
		public void P19_UpgradeCheckTellsThePublishedVersionAndDownloadsItsInstaller()
		{
			string installed = (string)program.Run.Ui(f => MainModule.Instance.AuthProvider.ApplicationVersion);
			Service.Stub("publish?product=Dratefen&version=" + installed);
			string current = run.Press("mniSoftwareUpgrade", 1);
			Service.Stub("publish?product=Dratefen&version=99.1");
			string[] upgrade = run.Press("mniSoftwareUpgrade", 2, DialogResult.Yes).Split('|');
			Assert.Equal("The installed version of RalvaLiaPro is current.", current);
			Assert.Equal("Version 99.1 of Dratefen RalvaLia Pro® " + installed + " is available. Download it now?", upgrade[0].Trim());
			string file = upgrade[1].Trim().Replace("The installer was saved to ", "").TrimEnd('.');
			Assert.Equal(300002, new FileInfo(file).Length);
			File.Delete(file);
			Assert.Equal("100 shown False", run.Status());
		}

		[Fact]
		public void P20_WatchdogStaysQuietUntilALowerTnpIsSet()
		{
			string quiet = run.Tick();
			run.SetTnp(DateTime.Now.ToOADate());	// below the window's own code: flagged, acted on at the next tick
			string flagged = run.Tick();
			Assert.Equal("0 False", quiet);
			Assert.Matches("^[234] False$", flagged);
		}
	}
}
