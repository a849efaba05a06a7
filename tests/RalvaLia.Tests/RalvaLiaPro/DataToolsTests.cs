using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ControlLibrary;
using RalvaLia.ChartControl;
using RalvaLia.DataProviders;
using RalvaLiaPro;
using Veldevik.Common.RichScriptEdit;
using Xunit;
using static RalvaLia.Tests.TestAccess;

namespace RalvaLia.Tests
{
	/// <summary>
	/// The data tools driven as a user drives them, in the program's domain (made there through
	/// ProgramRun.Ui): each step runs on the main window's thread.
	/// </summary>
	public class DataToolsRun : MarshalByRefObject
	{
		static T Find<T>(Control c, string name = null) where T : Control { return All(c).OfType<T>().First(x => name == null || x.Name == name); }

		static ToolStripMenuItem Menu(params string[] path)
		{
			ToolStripItemCollection items = Main.MainMenuStrip.Items;
			ToolStripMenuItem item = null;
			foreach (string text in path)
				items = (item = items.OfType<ToolStripMenuItem>().Single(m => m.Text == text)).DropDownItems;
			return item;
		}

		// the rows of the list window a Tools menu item opens, cells joined by '|'
		public string[] Rows(string tool)
		{
			return (string[])Ui(() =>
			{
				Menu("&Tools", tool).PerformClick();
				Form window = Main.ActiveMdiChild;
				string[] rows = Find<ListView>(window).Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
				window.Close();
				return rows;
			});
		}

		// the tab of the Symbol Info Manager and the symbols its page lists as quarantined
		public string[] SymbolInfoManager(string quarantined)
		{
			return (string[])Ui(() =>
			{
				SymbolManagement.QuarantineList.Set(quarantined, "");
				Menu("&Tools", "&Symbol Info Manager").PerformClick();
				Form window = Main.ActiveMdiChild;
				SymbolManagement page = Find<SymbolManagement>(window);
				string[] r = { page.Parent.Text, string.Join(",", Find<ListView>(page, "SymQuarListView").Items.Cast<ListViewItem>().Select(i => i.Text)) };
				window.Close();
				return r;
			});
		}

		// a chart of Dow 30 AA from the tree, the Data Window opened, the mouse moved over the 5th
		// bar from the end, the window closed: its checks, the values shown, the bar's values
		public string[] DataWindow()
		{
			return (string[])Ui(() =>
			{
				Main.SelectTreeNode(MainModule.Instance.DataSources.FindDataSource("Dow 30"), "AA");
				ChartForm cf = (ChartForm)Main.ActiveMdiChild;
				ToolStripMenuItem item = Menu("&View", "Data &Window");
				item.PerformClick();
				string checks = item.Checked.ToString();
				Chart chart = Find<Chart>(cf);
				chart.Refresh();
				Bars b = cf.Bars;
				int bar = b.Count - 5;
				typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(chart,
					new object[] { new MouseEventArgs(MouseButtons.None, 0, (int)chart.Renderer.X(bar), chart.Renderer.PricePane.Top + 5, 0) });
				string shown = string.Join(" ", Find<ListView>(DataWindowForm.Instance).Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
				item.PerformClick();
				checks += " " + item.Checked + " " + (DataWindowForm.Instance == null);
				cf.Close();
				return new[] { checks, shown, string.Format("AA {0:d} {1:N2} {2:N2} {3:N2} {4:N2} {5:N0}", b.Date[bar], b.Open[bar], b.High[bar], b.Low[bar], b.Close[bar], b.Volume[bar]) };
			});
		}

		// the Debug Window opened from the menu, then a line printed by a code strategy's script
		public string Debug(string line)
		{
			return (string)Ui(() =>
			{
				Menu("&Tools", "De&bug Window").PerformClick();
				DebugForm window = DebugForm.Instance;
				ChartForm cf = Main.CreateNewStrategyWindow(true);
				Find<RichScriptEdit>(cf).Text = "using RalvaLia; public class D : WealthScript { protected override void Execute() { PrintDebug(\"" + line + "\"); } }";
				Get<Button>(Main, "btnGo").PerformClick();
				cf.NeedSave = false;	// closed without the question
				cf.Close();
				string r = window.Visible + " " + (DebugForm.Instance == window) + " " + Find<TextBox>(window).Text.Trim();
				window.Close();
				return r;
			});
		}

		// the on-demand flag as the menu, the settings and the providers (IDataHost) see it after a click
		public string ToggleOnDemand()
		{
			return (string)Ui(() =>
			{
				ToolStripMenuItem item = Menu("&Tools", "On-Demand Data &Updates");
				item.PerformClick();
				return item.Checked + " " + MainModule.Instance.Settings.Get("OnDemandDataEnabled", true) + " " + ((IDataHost)MainModule.Instance.DataSources).OnDemandUpdateEnabled;
			});
		}

		// Signs in with the provider's own Authenticate (it ends at the entitlement check with the
		// account list read) and makes a watch list of the symbols.
		public bool SignInAndMakeWatchList(string name, params string[] symbols)
		{
			Main.BeginInvoke(new Action(() => { int days = 0; string msg = ""; MainModule.Instance.AuthProvider.Authenticate(ref days, ref msg); }));
			LoginForm login = null;
			WaitFor(() => (login = (LoginForm)Ui(() => Application.OpenForms.OfType<LoginForm>().FirstOrDefault())) != null);
			Ui(() => { login.Controls.OfType<TextBox>().ToList().ForEach(box => box.Text = "demo"); ((Button)login.AcceptButton).PerformClick(); return null; });
			WaitFor(() => (bool)Ui(() => DratefenAuthenticationProvider.Instance.AccountList != null));
			return new OLTXWatchListEditRequest(name, symbols.ToList()).RunSynchronously();
		}

		// File > New > Data Set: once the import page has its answer, the watch list (if any) is
		// double-clicked, the name and symbols entered and OK pressed; the page's status and the
		// dialog's message ("" when saved) are returned, and a refused dialog is cancelled
		public string[] NewDataSet(string name, string symbols, string watchList)
		{
			Main.BeginInvoke(new Action(() => Menu("&File", "&New", "&Data Set...").PerformClick()));
			Form dialog = null;
			WaitFor(() => (dialog = (Form)Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Text == "New Data Set"))) != null);
			string status = null;
			WaitFor(() => (status = (string)Ui(() => Find<StatusStrip>(dialog).Items[0].Text)) != "Downloading Watchlists from Dratefen...");
			DratefenWizardImport page = (DratefenWizardImport)Ui(() => Find<DratefenWizardImport>(dialog));
			if (watchList != null)
			{
				Ui(() =>
				{
					Find<ListView>(page, "lwFidoWatch").Items.Cast<ListViewItem>().Single(i => i.Text == watchList).Selected = true;
					return typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Find<ListView>(page, "lwFidoWatch"), new object[] { EventArgs.Empty });
				});
				WaitFor(() => (int)Ui(() => page.Symbols.Count) > 0);
			}
			return (string[])Ui(() =>
			{
				Find<TextBox>(dialog, "txtName").Text = name;
				Find<TextBox>(dialog, "txtSymbols").Text = symbols;
				dialog.AcceptButton.PerformClick();
				string message = Find<Label>(dialog, "lblMessage").Text;
				if (message != "")
					dialog.CancelButton.PerformClick();
				return new[] { status, message };
			});
		}

		// Data Manager > Update Data Set on the data set: the status texts shown meanwhile; then,
		// with on-demand updates off (only stored items are read), a chart of each symbol with the
		// items put on it: the kinds of items it draws
		public string[] UpdateDataSet(string name, params string[] items)
		{
			return (string[])Ui(() =>
			{
				Menu("&Tools", "&Data Manager").PerformClick();
				Form window = Main.ActiveMdiChild;
				List<string> shown = new List<string>();
				Find<StatusStrip>(window).Items[0].TextChanged += (s, e) => shown.Add(((ToolStripItem)s).Text);
				Find<ListView>(window).Items.Cast<ListViewItem>().Single(i => i.Text == name).Selected = true;
				// another window, then this one again: its list is filled anew, with nothing to update
				Main.MdiChildren.OfType<HomeForm>().Single().Activate();
				window.Activate();
				shown.Add("Update Data Set " + Find<ToolStrip>(window).Items[0].Enabled);
				Find<ListView>(window).Items.Cast<ListViewItem>().Single(i => i.Text == name).Selected = true;
				Find<ToolStrip>(window).Items[0].PerformClick();
				window.Close();
				DataSource ds = MainModule.Instance.DataSources.FindDataSource(name);
				Main.SelectTreeNode(ds, ds.Symbols[0]);
				ChartForm cf = (ChartForm)Main.ActiveMdiChild;
				cf.GoButtonPressed(ds.Symbols[1], true);
				MainModule.Instance.SetOnDemand(false);
				foreach (string item in items)
					cf.PlotFundamentalItem(new DraggedFundamentalItem(item));
				for (int i = 1; i >= 0; i--)
				{
					cf.GoButtonPressed(ds.Symbols[i], true);
					shown.Add(ds.Symbols[i] + " " + string.Join(",", Find<Chart>(cf).FundamentalItems.Select(x => x.GetType().Name).Distinct().OrderBy(x => x)));
				}
				MainModule.Instance.SetOnDemand(true);
				cf.Close();
				return shown.ToArray();
			});
		}

		// the data set's symbols, whether the tree shows it, and its saved symbols; null if none
		public string DataSet(string name)
		{
			return (string)Ui(() =>
			{
				DataSource ds = MainModule.Instance.DataSources.FindDataSource(name);
				string file = Path.Combine(MainModule.Instance.DataPath, "DataSets", name + ".txt");
				return ds == null ? null : string.Join(",", ds.Symbols) + " " + Find<DataSourceTreeView>(Main).Nodes.Cast<TreeNode>().Any(n => n.Text == name) + " " +
					File.ReadAllLines(file).Single(l => l.StartsWith("Symbols="));
			});
		}
	}

	public class DataToolsTests : IClassFixture<ProgramFixture>
	{
		readonly DataToolsRun steps;

		public DataToolsTests(ProgramFixture program)
		{
			steps = (DataToolsRun)program.Run.Ui(f => new DataToolsRun());
		}

		[Fact]
		public void DataManagerListsTheDataSetsWithTheirSymbols()
		{
			string[] rows = steps.Rows("&Data Manager");
			Assert.Contains("Market Indexes|DratefenStaticProvider|Daily|3|.DJI, .IXIC, .SPX", rows);
			Assert.Contains(rows, r => r.StartsWith("Dow 30|DratefenStaticProvider|Daily|30|AA, AXP, "));
		}

		[Fact]
		public void IndexManagerListsTheIndexSymbolsOfTheDataSets()
		{
			Assert.Equal(new[] { ".DJI|Market Indexes", ".IXIC|Market Indexes", ".SPX|Market Indexes" }, steps.Rows("&Index Manager"));
		}

		[Fact]
		public void SymbolInfoManagerShowsTheProvidersSymbolManagementPage()
		{
			string[] r = steps.SymbolInfoManager("ZZQUAR");
			Assert.Equal("Dratefen Data", r[0]);
			Assert.Contains("ZZQUAR", r[1].Split(','));
		}

		[Fact]
		public void DataWindowShowsTheBarUnderTheMouseOfTheActiveChart()
		{
			string[] r = steps.DataWindow();
			Assert.Equal("True False True", r[0]);
			Assert.Equal(r[2], r[1]);
		}

		[Fact]
		public void DebugWindowFromTheMenuShowsTheLinesAdded()
		{
			Assert.Matches(@"^True True \S.*  hello$", steps.Debug("hello"));
		}

		[Fact]
		public void OnDemandToggleIsTheFlagTheProvidersReadAndTheNextStartKeepsIt()
		{
			Func<ProgramRun, string> toggle = run => ((DataToolsRun)run.Ui(f => new DataToolsRun())).ToggleOnDemand();
			Assert.Equal(new[] { "False False False", "True True True" }, ProgramFixture.NextStart(toggle, toggle));
		}

		[Fact]
		public void NewDataSetIsSavedFromTypedSymbolsOrAWatchListAndShownInTheTree()
		{
			// the import page answers (without a session, as in this class alone, with nothing to
			// offer; the wininet stand-in keeps a session of earlier tests); typed symbols make the set
			string[] r = steps.NewDataSet("Mine", "msft, ibm", null);
			Assert.Contains(r[0], new[] { "No Dratefen Watchlists are available to import.", "Please double-click to select a Watchlist to import." });
			Assert.Equal("", r[1]);
			Assert.Equal("IBM,MSFT True Symbols=IBM,MSFT", steps.DataSet("Mine"));
			// behind the entitlement check: the session a sign-in leaves, as in the provider tests
			string list = "WL " + Guid.NewGuid().ToString("N").Substring(0, 6);
			Assert.True(steps.SignInAndMakeWatchList(list, "KO", "PEP"));
			Assert.Equal("", steps.NewDataSet("Drinks", "", list)[1]);
			Assert.Equal("KO,PEP True Symbols=KO,PEP", steps.DataSet("Drinks"));
		}

		[Fact]
		public void UpdateDataSetFromTheDataManagerStoresTheResearchItemsOfItsSymbols()
		{
			Assert.Equal("", steps.NewDataSet("Research", "GE KO ZZTOP", null)[1]);
			string[] r = steps.UpdateDataSet("Research", "all analyst ratings", "estimated earnings", "insider transactions", "equity summary score");
			Assert.Contains("Update Data Set False", r);
			Assert.Contains(r, s => s.EndsWith("ZZTOP\tProvider does not recognize symbol"));
			string kinds = " FundamentalItemAnalystRating,FundamentalItemESS,FundamentalItemEstimatedEarnings,FundamentalItemInsiderTransaction";
			Assert.Equal(new[] { "KO" + kinds, "GE" + kinds }, r.Skip(r.Length - 2));
		}

		[Theory]
		[InlineData("Dow 30", "AA", "A Data Set named \"Dow 30\" exists already.")]
		[InlineData("Empty", " ,\n", "Enter the symbols of the new Data Set, or import a Watchlist.")]
		[InlineData(" ", "AA", "Enter the name of the new Data Set.")]
		public void NewDataSetNeedsANewNameAndSymbols(string name, string symbols, string message)
		{
			Assert.Equal(message, steps.NewDataSet(name, symbols, null)[1]);
			string ds = steps.DataSet(name);
			Assert.True(ds == null || ds.StartsWith("AA,AXP,"));
		}
	}
}
