using System;
using System.Windows.Forms;
using System.Collections;
using QuoteCollections;
using System.Runtime.CompilerServices;

namespace RalvaLiaPro
{
	public partial class MainForm : System.Windows.Forms.Form, RalvaLia.IItemTracker<ChartForm>, RalvaLia.IItemTracker<QuotesForm>, 
		RalvaLia.IConnectionStatus, RalvaLia.INotifier
	{
		// fired when the visibility of mniFundamentals changes, need to restore its visibility to the custom value set by the user
		private void mniFundamentals_VisibleChanged(object sender, EventArgs e)
		{
			if (mniFundamentals.Visible && !enableSampleFundamentalData)
				mniFundamentals.Visible = enableSampleFundamentalData;
		}

		private void UpdateTradeTicket()
		{
			bool tradingEnabled = false;

			if (cmbAccount.SelectedIndex >= 0)
			{
				string text = cmbAccount.Text;
				var account = MainModule.Instance.TradeManager.FindAccount(text);
				if (account != null)
				{
					if (account.IsPaperAccount)
						tradingEnabled = true;
					else
						tradingEnabled = MainModule.Instance.AuthProvider.LoggedIn;
				}

				if (MainModule.Instance.BrokerProvider != null)
				{
					System.Collections.Generic.IList<string> routes = MainModule.Instance.BrokerProvider.RoutesForAccountNumber(text);
					string lastRoute = cmbTradeRoute.Text;
					cmbTradeRoute.Items.Clear();
					foreach (string rt in routes)
						cmbTradeRoute.Items.Add(rt);
					if (cmbTradeRoute.Items.Contains(lastRoute))
						cmbTradeRoute.SelectedIndex = cmbTradeRoute.Items.IndexOf(lastRoute);
					else
						cmbTradeRoute.SelectedIndex = 0;

					var orderTypes = MainModule.Instance.BrokerProvider.ExtendedOrderTypesAllowed(cmbAccount.Text, cmbTradeRoute.Text, cmbTradeAction.Text);
					string lastOrderType = cmbTradeOrder.Text;
					cmbTradeOrder.Items.Clear();
					if (MainModule.Instance.BrokerProvider.AllowOrderTypeForRoute(cmbTradeRoute.Text, RalvaLia.OrderType.Market))
						cmbTradeOrder.Items.Add("Market");
					if (MainModule.Instance.BrokerProvider.AllowOrderTypeForRoute(cmbTradeRoute.Text, RalvaLia.OrderType.Limit))
						cmbTradeOrder.Items.Add("Limit");
					if (MainModule.Instance.BrokerProvider.AllowOrderTypeForRoute(cmbTradeRoute.Text, RalvaLia.OrderType.Stop))
						cmbTradeOrder.Items.Add("Stop");
					foreach (string ot in orderTypes)
						cmbTradeOrder.Items.Add(ot);
					if (cmbTradeOrder.Items.Contains(lastOrderType))
						cmbTradeOrder.SelectedIndex = cmbTradeOrder.Items.IndexOf(lastOrderType);
					else
						cmbTradeOrder.SelectedIndex = 0;

					MainModule.Instance.BrokerProvider.TifsAllowed(cmbAccount.Text, cmbTradeRoute.Text, cmbTradeOrder.Text);

					accountTypeSelector1.InitAccountTradeType(cmbAccount.Text, cmbTradeAction.Text);
				}
			}

			if (MainModule.Instance.BrokerProvider != null)
				btnLoginTradeTicket.Text = MainModule.Instance.AuthProvider.LoginPhrase;
			btnLoginTradeTicket.Visible = !tradingEnabled;

			btnPlaceOrder.Visible = tradingEnabled;
			btnStageOrder.Visible = tradingEnabled;
			lblLast.Visible = tradingEnabled;
			lblBid.Visible = tradingEnabled;
			lblAsk.Visible = tradingEnabled;
			lblAsOf.Visible = tradingEnabled;

			txtTradeSymbol_Leave(null, null);
		}

		private void cmbAccount_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateTradeTicket();
			cmbTradeTIF_SelectedIndexChanged(this, EventArgs.Empty);
		}

		// copy the strategy values to this symbol's default values in the Strategy's ParamLookup
		private void mniStorePreferredValues_Click(object sender, EventArgs e)
		{
			if (ActiveChartWindow != null)
			{
				if (!ActiveChartWindow.MultiSymbolMode)
				{
					ActiveChartWindow.Strategy.StorePreferredValues(ActiveChartWindow.Symbol, ActiveChartWindow.WealthScript);
					ActiveChartWindow.NeedSave = true;
				}
				else
				{
					foreach (string symbol in ActiveChartWindow.DataSource.Symbols)
						ActiveChartWindow.Strategy.StorePreferredValues(symbol, ActiveChartWindow.WealthScript);
					ActiveChartWindow.NeedSave = true;
				}
			}
		}

		// triggers a build of fundamental items on the active chart pane
		internal void BuildFundamentalItem(RalvaLia.ChartControl.DraggedFundamentalItem draggedItem)
		{
			ActiveChartWindow?.PlotFundamentalItem(draggedItem);
		}

		private void ShowOptimizeHint(object sender, EventArgs e)
		{
			if (!MainModule.Instance.Settings.Get("DontShowOptMessage", false))
			{
				string msg = "You can use the \"Optimize\" link on the bottom of the Strategy Window to Optimize the Strategy Parameter values.  " +
					"You can also right click here to assign Preferred Parameter Values for this Symbol.";

				Dratefen.Components.DontShowAgainForm oms = new Dratefen.Components.DontShowAgainForm("Strategy Parameters", msg);
				oms.ShowDialog(this);
				MainModule.Instance.Settings.Set("DontShowOptMessage", oms.DontShowAgain);
				this.paramSliders.StopMouseDrag();
			}
		}

		internal static int TemperFi => tamperState;
		public double TNP
		{
			get
			{
				if (tamperState > 0)
					return _tamperCode;
				return _secureCode;
			}
			set
			{
				if ((value < _secureCodeMin) && (tamperState == 0))
					FlagTamper(true);
			}
		}

		private static int tamperState, tamperCountdown;

		private static void FlagTamper(Boolean flag)
		{
			if (flag)
				tamperState = 1;

			Random rnd = new Random();
			tamperCountdown = rnd.Next(5);
		}

		private static double _secureCode
		{
			get { return System.DateTime.Now.Add(new TimeSpan(System.DateTime.Now.Day, System.DateTime.Now.Hour, System.DateTime.Now.Minute, System.DateTime.Now.Second)).ToOADate(); }
		}
		private static double _secureCodeMin
		{
			get
			{
				System.DateTime sc = System.DateTime.FromOADate(_secureCode);
				return sc.Subtract(new TimeSpan(0, 0, 0, 1)).ToOADate();
			}
		}
		private static double _tamperCode { get { return System.DateTime.Now.ToOADate(); } }

		private void timer_2_Tick(object sender, EventArgs e)
		{
			Random rnd = new Random();
			if (tamperState > 0)
			{
				int action = tamperState;
				switch (action)
				{
					default:
						Disconnect();
						MainModule.Instance.AutoTradingEnabled = RalvaLia.AutoTradingMode.Off;
						tamperState = rnd.Next(2, 5);
						break;

					case 1:
						tamperState = rnd.Next(2, 5);
						MainModule.Instance.Executor.TNP = _tamperCode;
						if (MainModule.Instance.AuthProvider is RalvaLia.INotifier)
						{
							RalvaLia.INotifier notifier1 = (MainModule.Instance.AuthProvider as RalvaLia.INotifier);
							notifier1.TNP = _tamperCode;
						}
						break;

					case 2:
						ReopenActiveStrategy(rnd.Next(100, 1000));
						break;

					case 3:
						tamperCountdown = tamperCountdown - 1;
						if (tamperCountdown < 0)
							System.Windows.Forms.Application.Exit();
						break;
				}
			}
			else
			{
				int detect = 0;
				if (MainModule.Instance.Executor.TNP < _secureCodeMin)
					detect++;

				if (MainModule.Instance.AuthProvider is RalvaLia.INotifier)
				{
					RalvaLia.INotifier notifier = (MainModule.Instance.AuthProvider as RalvaLia.INotifier);
					if (notifier.TNP < _secureCodeMin)
						detect += 2;
				}
				if (detect > 0)
				{
					tamperState = rnd.Next(2, 5);
					if (detect == 2)
						MainModule.Instance.Executor.TNP = _tamperCode;
					else
						if (detect == 1)
					{
						if (MainModule.Instance.AuthProvider is RalvaLia.INotifier)
						{
							RalvaLia.INotifier notifier = (MainModule.Instance.AuthProvider as RalvaLia.INotifier);
							notifier.TNP = _tamperCode;
						}
					}
				}
				else
				{
					tamperCountdown = tamperCountdown - 1;
					if (tamperCountdown <= 0)
						timer_2.Stop();
				}
			}

			timer_2.Interval = rnd.Next(300000);
		}

		private void ReopenActiveStrategy(int count)
		{
			if (ActiveChartWindow != null)
			{
				ChartForm activeChartWindow2 = ActiveChartWindow;
				if (activeChartWindow2.Strategy != null)
				{
					RalvaLia.Strategy strategy = activeChartWindow2.Strategy;
					while (count-- > 0)
						CloseAndReopenStrategy(activeChartWindow2, strategy);
				}
			}
		}

		// menu option Data > Index Manager... 
		private void mniIndexManager_Click(object sender, EventArgs e)
		{
			CreateIndexManager();
		}

		private void lnkIndexManager_Click(object sender, EventArgs e)
		{
			CreateIndexManager();
		}

		private void ManageIndexes_Click(object sender, EventArgs e)
		{
		}

		private void btnDataWindow_Click(object sender, EventArgs e)
		{
			if (DataWindowForm.Instance == null)
			{
				DataWindowForm dataWindowForm = new DataWindowForm();
				dataWindowForm.Show(this);
			}
			else
				DataWindowForm.Instance.Close();
		}

		internal void UpdateDataWindowChecks()
		{
			btnDataWindow.Checked = (DataWindowForm.Instance != null);
			mniDataWindow.Checked = (DataWindowForm.Instance != null);
		}

		// New menu
		private void mniNewCombinationStrategy_Click(object sender, EventArgs e)
		{
			CreateNewMultiStrategyWindow();
		}
		public ChartForm CreateNewMultiStrategyWindow()
		{
			RalvaLia.Strategy strategy = new RalvaLia.Strategy();
			strategy.StrategyType = RalvaLia.StrategyType.Combination;

			ChartForm frm = CreateChartWindow(true);
			frm.Strategy = strategy;			
			MainForm_MdiChildActivate(this, EventArgs.Empty);
			frm.SelectTab("Combination Strategy");
			return frm;
		}

		private void mniWealthSignals_Click(object sender, EventArgs e)
		{
			if (WealthSignalsForm.Instance == null)
			{
				WealthSignalsForm ws = new WealthSignalsForm();
				ws.MdiParent = this;
				ws.Show();
			}
			else
			{
				WealthSignalsForm.Instance.MyMainForm.BringToFront();
				WealthSignalsForm.Instance.BringToFront();
				WealthSignalsForm.Instance.WindowState = FormWindowState.Normal;
			}
		}

		private void treeDataSources_AfterSelect(object sender, TreeViewEventArgs e)
		{
		}

		#region Windows Form Designer generated code
		/// <summary>
		///	<para>
		///	Clean up any resources being used.
		///	</para>
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Release the components container.
				if (components != null)
					components.Dispose();
			}

			base.Dispose(disposing);
		}
		#endregion
	}
}

namespace RalvaLiaPro
{
	using System.Collections.Generic;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using Dratefen.Components;
	using RalvaLia;
	using RalvaLia.ChartControl;
	using RalvaLia.ChartStyles;
	using RalvaLia.WebServices;
	using ControlLibrary;

	public partial class MainForm
	{
		private int openChartCount;	// open chart windows
		private int openQuoteCount;	// open quote windows
		private int mouseDownX, mouseDownY;	// last mouse-down point in the data tree
		private ChartForm chartform;	// chart whose node timerTree selects
		private bool enableSampleFundamentalData = true;
		private List<string> liststreamsymbols = new List<string>();
		private System.Windows.Forms.Timer timerStreamingTick;
		private System.Windows.Forms.Timer timerTree;
		private System.Windows.Forms.Timer timer_2;
		private Form activatedChild;	// the child the last MdiChildActivate was for

		internal static MainForm SharedMainForm { get; set; }
		internal bool QuickSwitch { get; set; }
		internal bool FlagDisconnected { get; set; }
		internal bool StreamingConnected { get; set; }
		internal bool HasFundamentalData { get; set; }
		internal bool AutoLoadingWS { get; set; }
		internal string WorkspacePath { get; set; }
		public Color NavBarActiveColor { get; set; } = Color.FromArgb(193, 210, 238);
		public Color NavBarInactiveColor { get; set; } = Color.Empty;

		// Selection in the data tree (and the calls that stand for one). A symbol goes into the symbol
		// box and is loaded into the active chart, or into a new chart when none is active; a data set
		// alone runs the active strategy on all its symbols, or is only passed to a plain chart.
		private void onAfterSelect(object sender, DataSourceEventArgs e)
		{
			bool formCreation = SelectingNodeForFormCreation;
			SelectingNodeForFormCreation = false;
			if (suppressNodeExecution || QuickSwitch || e.DataSource == null)
				return;
			string symbol = (e as DataSourceSymbolEventArgs)?.Symbol ?? "";
			ChartForm chartWindow = ActiveChartWindow;
			if (!formCreation && chartWindow != null && chartWindow.DataSource == e.DataSource && chartWindow.Symbol == symbol)
				return;
			if (symbol == "" && (chartWindow == null || chartWindow.Strategy == null))
			{
				if (chartWindow != null)
					chartWindow.DataSourceSelected(e.DataSource);
				return;
			}
			cmbSymbol.Text = symbol;
			if (chartWindow == null)
			{
				if (formCreation || ActiveMdiChild is StrategyRanking)
					return;
				chartWindow = CreateChartWindow(false);
			}
			chartWindow.ResultsFromWFO = false;
			chartWindow.DataSource = e.DataSource;
			chartWindow.ResetStreaming();
			chartWindow.GoButtonPressed(symbol, true);
			linkRerun.Visible = false;
			UpdateLinkedForms();
		}

		// Mode of the active window: "G" general, "C" chart, "S" strategy. The home page window is
		// made when nothing else is open in this workspace.
		private void CreateHomePageWindow(string mode)
		{
			SetToolbarMode(mode);
			if (mode == "G" && MdiChildren.Length == 0 && !Disposing && !IsDisposed)
				btnHome_Click(this, EventArgs.Empty);
		}

		// The strategy commands are shown only while a strategy window is active ("S").
		private void SetToolbarMode(string mode)
		{
			bool strategy = mode == "S";
			btnSave.Visible = strategy;
			btnSaveAs.Visible = strategy;
			sepSave.Visible = strategy;
			mniSaveStrategy.Enabled = strategy;
			mniSaveStrategyAs.Enabled = strategy;
		}

		// Charts & Strategies dropdown entry
		private void ChartMenuItem_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem s = sender as ToolStripMenuItem;
			ChartForm cf = (ChartForm)s.Tag;
			cf.Activate();
			cf.WindowState = FormWindowState.Normal;
		}

		// Mono raises MdiChildActivate only from Form.Activate (and Show), after the focus has moved,
		// and a child's Activated only when the focus was outside that child: a child brought
		// forward otherwise (a click in it, its title bar, the Window menu, BringToFront, the next
		// child when one closes) may raise neither. Each of these makes another child the front one,
		// which Mono takes as the active child, and lays out the MDI client: MdiChildActivate is
		// raised there, before the focus moves, and a child brought forward without the focus is
		// activated, as on Windows.
		private void MdiClient_Layout(object sender, LayoutEventArgs e)
		{
			Form front = ActiveMdiChild;
			if (!IsHandleCreated || Disposing || front == activatedChild)
				return;
			if (front != null)
				OnMdiChildActivate(EventArgs.Empty);
			BeginInvoke(new Action(() =>
			{
				if (IsDisposed || Disposing || ActiveMdiChild != front)
					return;
				if (front != null && !front.ContainsFocus)
					front.Activate();
				else if (front == null && activatedChild != null)
					OnMdiChildActivate(EventArgs.Empty);
			}));
		}

		// raised once for each change of the active child
		protected override void OnMdiChildActivate(EventArgs e)
		{
			if (ActiveMdiChild != null && ActiveMdiChild == activatedChild)
				return;
			activatedChild = ActiveMdiChild;
			base.OnMdiChildActivate(e);
		}

		// After a scale change the range selector shows the active chart's range again.
		private void SynchActiveChartDataRange()
		{
			ChartForm cf = ActiveChartWindow;
			if (cf != null)
				SynchDataRangeControl(cf);
		}

		// Loads the assemblies beside the exe once per process, so the types that workspaces,
		// settings and plug-in loaders name can be resolved.
		private void LoadAssemblies()
		{
			if (!isFirstMainForm)
				return;
			foreach (string file in Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "*.dll"))
				AssemblyLoader.Load(file);
		}

		private Alert GetTradeTicketOrder()
		{
			Alert alert = new Alert();
			alert.Account = cmbAccount.Text;
			alert.AccountTradeType = accountTypeSelector1.AccountTradeType;
			alert.Symbol = txtTradeSymbol.Text;
			alert.AlertType = (TradeType)Enum.Parse(typeof(TradeType), cmbTradeAction.Text);
			alert.Shares = (double)numTradeQty.Value;
			alert.OrderTypeString = cmbTradeOrder.Text;
			if (alert.OrderType != OrderType.Market)
				alert.Price = (double)numTradePrice.Value;
			alert.Route = cmbTradeRoute.Text;
			alert.TIF = cmbTradeTIF.Text;
			alert.AlertDate = DateTime.Now;
			return alert;
		}

		#region Workspaces
		// A workspace file has one line per window: kind, data set (quotes: auto-trading mode),
		// symbol, strategy file, bounds "left,top,width,height" and, for charts, scale "scale,interval"
		// and data range, separated by tabs.
		private bool SaveWorkspaceTo(string fileName)
		{
			List<string> lines = new List<string>();
			foreach (Form f in MdiChildren)
			{
				string kind = f.GetType().Name, data = "", symbol = "", file = "", scale = "", range = "";
				if (f is ChartForm)
				{
					ChartForm cf = f as ChartForm;
					data = cf.DataSource == null ? "" : cf.DataSource.Name;
					symbol = cf.Symbol;
					file = cf.Strategy == null ? "" : cf.Strategy.FileName;
					scale = cf.BarDataScale.Scale + "," + cf.BarDataScale.BarInterval;
					range = cf.DataRange.ToString();
				}
				else if (f is QuotesForm)
					data = (f as QuotesForm).AutoTradingMode.ToString();
				else if (!(f is OrdersAlertsForm || f is AccountsPositionsForm || f is StrategyCenterForm || f is DataManagerForm))
					continue;
				Rectangle b = f.WindowState == FormWindowState.Normal ? f.Bounds : f.RestoreBounds;
				lines.Add(string.Join("\t", kind, data, symbol ?? "", file ?? "", b.Left + "," + b.Top + "," + b.Width + "," + b.Height, scale, range));
			}
			try
			{
				File.WriteAllLines(fileName, lines.ToArray());
				return true;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "Save Workspace");
				return false;
			}
		}

		private void LoadWorkspaceFrom(string fileName)
		{
			if (!File.Exists(fileName))
			{
				MessageBox.Show("The workspace \"" + fileName + "\" was not found.", "Load Workspace");
				return;
			}
			LoadWorkspace(fileName);
		}

		private void LoadWorkspace(string fileName)
		{
			try
			{
				foreach (string line in File.ReadAllLines(fileName))
				{
					string[] parts = line.Split('\t');
					if (parts.Length < 5)
						continue;
					Form f = null;
					switch (parts[0])
					{
						case "ChartForm":
							ChartForm cf;
							if (parts[3] != "" && File.Exists(parts[3]))
							{
								Strategy s = Strategy.FromFile(parts[3]);
								s.FileName = parts[3];
								cf = OpenStrategyWindow(s, false, false);
							}
							else
								cf = CreateChartWindow(false);
							if (parts.Length > 6 && parts[5] != "")
							{
								string[] sc = parts[5].Split(',');
								cf.BarDataScale = new BarDataScale((BarScale)Enum.Parse(typeof(BarScale), sc[0]), int.Parse(sc[1]));
								cf.DataRange = BarDataRange.Parse(parts[6]);
							}
							DataSource ds = MainModule.Instance.DataSources.FindDataSource(parts[1]);
							if (ds != null)
							{
								cmbSymbol.Text = parts[2];
								cf.DataSource = ds;
								cf.GoButtonPressed(parts[2], true);
							}
							f = cf;
							break;
						case "QuotesForm":
							f = GetQuoteForm((AutoTradingMode)Enum.Parse(typeof(AutoTradingMode), parts[1]));
							break;
						case "OrdersAlertsForm":
							OpenOrderManager();
							f = OrdersAlertsForm.Instance;
							break;
						case "StrategyCenterForm":
							f = CreateStrategyCenter();
							break;
						case "DataManagerForm":
							f = CreateDataManager();
							break;
						case "AccountsPositionsForm":
							f = new AccountsPositionsForm();
							f.MdiParent = this;
							f.Show();
							break;
					}
					string[] b = parts[4].Split(',');
					if (f != null && b.Length == 4)
						f.Bounds = new Rectangle(int.Parse(b[0]), int.Parse(b[1]), int.Parse(b[2]), int.Parse(b[3]));
				}
				// the data panel shows the scale and range the active chart was given
				if (ActiveMdiChild != null)
					MainForm_MdiChildActivate(this, EventArgs.Empty);
			}
			catch (Exception ex)
			{
				MessageBox.Show("The workspace \"" + fileName + "\" could not be loaded: " + ex.Message, "Load Workspace");
			}
			finally
			{
				AutoLoadingWS = false;
			}
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			ToolStripMenuItem Mi(string text, EventHandler click = null) { return new ToolStripMenuItem(text, null, click); }
			ToolStripButton Tb(string text, EventHandler click = null) { return new ToolStripButton(text, null, click); }
			ToolStripSeparator Sep() { return new ToolStripSeparator(); }
			Label Lbl(string text) { return new Label { Text = text, AutoSize = true, Margin = new Padding(3, 6, 0, 0) }; }

			components = new System.ComponentModel.Container();
			SuspendLayout();
			Chart.DrawingManager = drawingObjectManager = new DrawingObjectManager();
			assemblyLoader = new AssemblyLoader();
			assemblyLoader.BaseClass = "ChartStyle";
			streamingQuoteManager = new RalvaLia.StreamingQuoteManager();
			saveFileDialog = new SaveFileDialog { Filter = "Workspaces (*.ws)|*.ws", DefaultExt = "ws" };
			openFileDialog = new OpenFileDialog { Filter = "Workspaces (*.ws)|*.ws" };
			printPreviewDialog = new PrintPreviewDialog();
			pageSetupDialog = new PageSetupDialog();
			timerMain = new System.Windows.Forms.Timer(components);
			timerMessage = new System.Windows.Forms.Timer(components);
			timerRefresh = new System.Windows.Forms.Timer(components);
			timerStreamingTick = new System.Windows.Forms.Timer(components) { Interval = 1000 };
			timerStreamingTick.Tick += timerStreamingTick_Tick;
			timerTree = new System.Windows.Forms.Timer(components) { Interval = 100 };
			timerTree.Tick += timerTree_Tick;
			timer_2 = new System.Windows.Forms.Timer(components) { Interval = 60000, Enabled = true };
			timer_2.Tick += timer_2_Tick;

			// main menu
			menuMain = new MenuStrip();
			menuMain.Items.AddRange(new ToolStripItem[] { mniFile = Mi("&File"), mniEdit = Mi("&Edit"), mniView = Mi("&View"),
				mniWorkspaces = Mi("Wor&kspaces"), mniTools = Mi("&Tools"), mniWindow = Mi("&Window"), mniHelp = Mi("&Help") });
			menuMain.MdiWindowListItem = mniWindow;
			mniFile.DropDownItems.AddRange(new ToolStripItem[] { mniNew = Mi("&New"), mniOpenStrategy = Mi("&Open Strategy...", mniOpenStrategy_Click),
				mniOpenWorkspace = Mi("Open &Workspace...", mniLoadWorkSpace_Click), mniSaveStrategy = Mi("&Save Strategy", mniSaveStrategy_Click), mniSaveStrategyAs = Mi("Save Strategy &As...", mniSaveStrategyAs_Click),
				mniClose = Mi("&Close", mniClose_Click), sepPreferences = Sep(), mniPrint = Mi("&Print...", mniPrint_Click), mniPreferences2 = Mi("Pre&ferences..."),
				mniLogin = Mi("&Log In", btnLogin_Click), sepExit = Sep(), mniExit = Mi("E&xit", mniExit_Click) });
			mniNew.DropDownItems.AddRange(new ToolStripItem[] { mniNewChart = Mi("&Chart Window", mniNewChartDD_Click),
				mniNewBuilder = Mi("&Rules-Based Strategy", mniNewStrategyRulesDD_Click),
				mniNewEditor = Mi("Strategy from C&ode", newStrategyFromCodeToolStripMenuItem_Click),
				mniNewMultiStrategyBuilder = Mi("Co&mbination Strategy", mniNewCombinationStrategy_Click), sepNewStrategy = Sep(),
				mniNewQuote = Mi("&Quotes Window", mniNewQuote_Click), sepNewQuote = Sep(), mniNewDataSet = Mi("&Data Set...", linkNewDataSet_Click),
				mniNewWorkspace2 = Mi("&Workspace Window", mniNewWorkspaceTB_Click) });
			mniEdit.DropDownItems.AddRange(new ToolStripItem[] { mniUndoDelete = Mi("&Undo", EditMenu_Click), toolStripSeparator1 = Sep(), mniCut = Mi("Cu&t", EditMenu_Click),
				mniCopy = Mi("&Copy", EditMenu_Click), mniPaste = Mi("&Paste", EditMenu_Click), mniDelete = Mi("&Delete", EditMenu_Click), toolStripSeparator4 = Sep(), mniSelectAll = Mi("Select &All", EditMenu_Click),
				sepSelectAll = Sep(), mniFind = Mi("&Find...", EditMenu_Click), mniFindReplace = Mi("Find and &Replace...", EditMenu_Click), toolStripSeparator5 = Sep(),
				mniSetTemplate = Mi("Set as Default &Template Code", mniSetTemplate_Click), executeStrategyHiddenMenuItem = Mi("E&xecute Strategy") });
			executeStrategyHiddenMenuItem.Visible = false;
			mniView.DropDownItems.AddRange(new ToolStripItem[] { mniViewTradeTicket = Mi("&Trade Ticket", TradeTicketToggle_Click), mniViewNavBar = Mi("&Navigation Bar"),
				mniNavIcons = Mi("Navigation Bar &Icons"), mniViewToolbar = Mi("Tool&bar"), mniViewDataPanel = Mi("&Data Panel"),
				mniViewDrawingBar = Mi("Dra&wing Bar"), mniViewStatusBar = Mi("&Status Bar"), sepView = Sep(), mniHomePage = Mi("&Home Page", btnHome_Click),
				mniDataWindow = Mi("Data &Window", btnDataWindow_Click) });
			mniWorkspaces.DropDownItems.AddRange(new ToolStripItem[] { mniNewWorkspace3 = Mi("&New Workspace", mniNewWorkspaceTB_Click),
				mniLoadWorkSpace = Mi("&Load Workspace...", mniLoadWorkSpace_Click), mniSaveWorkSpace = Mi("&Save Workspace...", mniSaveWorkSpace_Click), mniCloseWorkspace = Mi("&Close Workspace", mniCloseWorkspace_Click),
				sepSaveWorkspace = Sep(), mniSetDefaultWorkspace = Mi("Set &Default Workspace", mniSetDefaultWorkspace_Click) });
			mniTools.DropDownItems.AddRange(new ToolStripItem[] { mniAccounts = Mi("&Accounts && Positions", btnAcctsPositions_Click),
				mniOrderManager = Mi("&Orders && Alerts", statusActive_Click), mniStrategyCenter = Mi("Strategy &Center", (s, e) => OpenStrategyCenter()),
				mniStrategyRanking = Mi("Strategy &Ranking", (s, e) => OpenStrategyRanking()), mniWealthSignals = Mi("&WealthSignals Trader", mniWealthSignals_Click),
				toolStripSeparator7 = Sep(), mniDataManager = Mi("&Data Manager", btnDataManager_Click),
				mniIndexManager = Mi("&Index Manager", mniIndexManager_Click),
				symbolInfoManagerToolStripMenuItem = Mi("&Symbol Info Manager", symbolInfoManagerToolStripMenuItem_Click),
				mniOnDemand = Mi("On-Demand Data &Updates", mniOnDemand_Click), sepIndicators = Sep(),
				mniIndicators = Mi("I&ndicators", btnIndicatorsTB2_Click), mniFundamentals = Mi("&Fundamentals", btnFundamentalsTB2_Click),
				sepTools = Sep(), mniDebug = Mi("De&bug Window", mniDebug_Click), mniPreferences = Mi("&Preferences") });
			mniFundamentals.VisibleChanged += mniFundamentals_VisibleChanged;
			mniWindow.DropDownItems.AddRange(new ToolStripItem[] { mniCascade = Mi("&Cascade", mniCascade_Click), toolStripSeparator2 = Sep(),
				mniTileHorizontally = Mi("Tile &Horizontally", mniTileHorizontally_Click),
				mniTileVertically = Mi("Tile &Vertically", mniTileVertically_Click), toolStripSeparator3 = Sep() });
			mniHelp.DropDownItems.AddRange(new ToolStripItem[] { mniUserGuide = Mi("&User Guide"),
				mniLanguageGuide = Mi("WealthScript Programming Guide", mniLanguageGuide_Click), mniQuickRef = Mi("&QuickRef"), sepQuickRef = Sep(),
				mniQuickRef2 = Mi("QuickRef &Index"), sepHelp = Sep(), mniSoftwareUpgrade = Mi("Software Upgrade", mniSoftwareUpgrade_Click),
				sepUpgrade = Sep(), mniDratefenCom = Mi("&Dratefen Web Site"), mniRalvaLiaCom = Mi("&RalvaLia Web Site"), sepHelp2 = Sep(),
				mniAbout = Mi("&About ...", mniAbout_Click) });
			popupPreferredValues = new ContextMenuStrip(components);
			popupPreferredValues.Items.Add(mniStorePreferredValues = Mi("&Assign Preferred Values for this Symbol", mniStorePreferredValues_Click));

			// navigation bar; its leading items carry the "P" tag that ShowNavBarIcons restyles
			toolbarNav = new ToolStrip();
			toolbarNav.Items.AddRange(new ToolStripItem[] { btnHome = Tb("Home", btnHome_Click), toolStripDropDownButton1 = new ToolStripDropDownButton("New"),
				btnOpenStrategy = Tb("Open", mniOpenStrategy_Click), btnSave = Tb("Save", mniSaveStrategy_Click), btnSaveAs = Tb("Save As", mniSaveStrategyAs_Click), sepSave = Sep(),
				dropdownCharts = new ToolStripDropDownButton("Charts && Strategies"), dropdownQuotes = new ToolStripDropDownButton("Quotes"),
				btnAcctsPositions = Tb("Accounts", btnAcctsPositions_Click), btnOrdersAlerts = Tb("Orders", statusActive_Click), btnStrategyCenter = Tb("Strategy Center", (s, e) => OpenStrategyCenter()),
				btnDataManager = Tb("Data Manager", btnDataManager_Click), btnTrade = Tb("Trade", TradeTicketToggle_Click), sepDataManager = Sep(),
				btnIndicators = Tb("Indicators", btnIndicatorsTB2_Click), btnFundamental = Tb("Fundamentals", btnFundamentalsTB2_Click),
				btnDataWindow = Tb("Data Window", btnDataWindow_Click), sepChartFile = Sep(), btnPreferences = Tb("Preferences"),
				btnHelp = Tb("Help"), btnLogin = Tb("Log In", btnLogin_Click) });
			for (int i = 0; toolbarNav.Items[i] != sepDataManager; i++)
				toolbarNav.Items[i].Tag = toolbarNav.Items[i] is ToolStripSeparator ? "" : "P";
			btnLogin.Alignment = ToolStripItemAlignment.Right;
			btnSave.Visible = btnSaveAs.Visible = sepSave.Visible = mniSaveStrategy.Enabled = mniSaveStrategyAs.Enabled = false;	// mode "G"
			btnFundamental.VisibleChanged += btnFundamental_VisibleChanged;
			toolStripDropDownButton1.DropDownItems.AddRange(new ToolStripItem[] { mniNewChartDD = Mi("&Chart", mniNewChartDD_Click),
				mniNewStrategyRulesDD = Mi("&Rules-Based Strategy", mniNewStrategyRulesDD_Click),
				newStrategyFromCodeToolStripMenuItem = Mi("Strategy from C&ode", newStrategyFromCodeToolStripMenuItem_Click),
				mniNewCombinationStrategy = Mi("Co&mbination Strategy", mniNewCombinationStrategy_Click), sepNew = Sep(),
				mniNewQuoteDD = Mi("&Quotes", mniNewQuote_Click), sepNew2 = Sep(), mniNewWorkspaceTB = Mi("&Workspace", mniNewWorkspaceTB_Click),
				mniNewDataSetTB = Mi("&Data Set...", linkNewDataSet_Click) });
			dropdownCharts.DropDownItems.AddRange(new ToolStripItem[] { mniChartFront = Mi("Bring All to &Front", mniChartFront_Click), sepChartFront = Sep(),
				mniNewChart2 = Mi("New &Chart", mniNewChartDD_Click), mniNewRules2 = Mi("New &Rules-Based Strategy", mniNewStrategyRulesDD_Click),
				mniNewCode2 = Mi("New Strategy from C&ode", newStrategyFromCodeToolStripMenuItem_Click),
				mniNewMultiStrategyBuilder2 = Mi("New Co&mbination Strategy", mniNewCombinationStrategy_Click),
				mniOpenStrategy2 = Mi("&Open Strategy...", mniOpenStrategy_Click), sepChart2 = Sep() });
			dropdownQuotes.DropDownItems.AddRange(new ToolStripItem[] { mniQuoteAll = Mi("Bring All to &Front", mniChartFront_Click), sepQuoteFront = Sep(),
				mniNewQuote2 = Mi("New &Quotes Window", mniNewQuote_Click), sepQuote2 = Sep() });

			// chart toolbar
			toolbar = new ToolStrip();
			toolbar.Items.AddRange(new ToolStripItem[] { tslblChartStyles = new ToolStripLabel("Style:"),
				btnCandleStyle = Tb("Candle", btnLineChart_Click), btnBarChart = Tb("Bar", btnLineChart_Click), btnLineChart = Tb("Line", btnLineChart_Click),
				tsmMoreChartStyles = new ToolStripDropDownButton("More Styles"), sepChartStyles = Sep(), lblSpacing = new ToolStripLabel("Spacing:"),
				btnDecreaseSpacing = Tb("-", btnDecreaseSpacing_Click), btnRestoreSpacing = Tb("=", btnRestoreSpacing_Click),
				btnIncreaseSpacing = Tb("+", btnIncreaseSpacing_Click), sepBarSpacing = Sep(), btnLinear = Tb("Linear", btnLinear_Click),
				btnLog = Tb("Log", btnLog_Click), sepSpacing = Sep(), tslblOptions = new ToolStripLabel("Show:"),
				btnLabelsVisible = Tb("Labels", btnLabelsVisible_Click), btnStatusBarVisible = Tb("Status", btnStatusBarVisible_Click),
				btnFundamentalsVisible = Tb("Fundamentals", btnFundamentalsVisible_Click), sepChart = Sep(),
				btnClearIndicators = Tb("Clear Indicators", btnClearIndicators_Click), btnPushCode = Tb("Push Code", btnPushCode_Click),
				btnIndicatorsTB2 = Tb("Indicators", btnIndicatorsTB2_Click), btnFundamentalsTB2 = Tb("Fundamentals", btnFundamentalsTB2_Click),
				btnPreferencesTB = Tb("Preferences"), btnTradeTicket = Tb("Hide Trade Ticket") });
			btnFundamentalsTB2.VisibleChanged += btnFundamentalsTB2_VisibleChanged;
			btnTradeTicket.CheckOnClick = true;
			btnTradeTicket.CheckStateChanged += btnTradeTicket_CheckStateChanged;
			btnTradeTicket.Click += TradeTicketToggle_Click;

			// drawing tools; the loaded tools are added after these
			toolbarDrawing = new ToolStrip();
			toolbarDrawing.Items.AddRange(new ToolStripItem[] { btnCrossHair = new ToolStripButton("Crosshair", null, btnCrossHair_Click, "btnCrossHair"),
				btnClearDrawingObjects = Tb("Clear Drawings", btnClearDrawingObjects_Click), sepDeleteDrawing = Sep(), btnTrendline = Tb("Trendline") });
			btnTrendline.Visible = false;	// the trend line tool is the one the drawing tools' loader finds (Load)

			// status bar
			status = new StatusStrip();
			status.Items.AddRange(new ToolStripItem[] { statusMessage = new ToolStripStatusLabel(), stlblHolder = new ToolStripStatusLabel { Spring = true },
				statusSofwareDownload = new ToolStripStatusLabel("Downloading upgrade...") { Visible = false },
				statusDownloadProgressBar = new ToolStripProgressBar { Visible = false },
				statusOrders = new ToolStripStatusLabel("Orders: 0"), statusActive = new ToolStripStatusLabel("Active Orders: 0") { IsLink = true },
				statusStreamingProvider = new ToolStripStatusLabel("Streaming") { ForeColor = Color.Red, IsLink = true },
				statusStreamingStatus = new ToolStripStatusLabel("(Disconnected)") { ForeColor = Color.Red, IsLink = true },
				statusStreamingSymbolsOff = new ToolStripStatusLabel("Stop Ticker") { IsLink = true, Visible = false },
				statusStreamingSymbolsOn = new ToolStripStatusLabel("Start Ticker") { IsLink = true, Visible = false } });
			statusMessage.Click += statusMessage_Click;
			statusActive.Click += statusActive_Click;
			statusStreamingProvider.Click += statusStreamingProvider_Click;
			statusStreamingStatus.Click += statusStreamingStatus_Click;
			statusStreamingSymbolsOff.Click += statusStreamingSymbolsOff_Click;
			statusStreamingSymbolsOn.Click += statusStreamingSymbolsOn_Click;

			// data panel: data sets tree above, symbol, scale, range, position size and strategy parameters below
			treeDataSources = new DataSourceTreeView { Dock = DockStyle.Fill, AllowDrop = true, HideSelection = false };
			treeDataSources.AfterSelect += treeDataSources_AfterSelect;
			treeDataSources.ItemDrag += treeDataSources_ItemDrag;
			treeDataSources.DragOver += treeDataSources_DragOver;
			treeDataSources.MouseDown += treeDataSources_MouseDown;
			treeDataSources.DataSourceSelected += onAfterSelect;
			toolbarDataSets = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
			toolbarDataSets.Items.AddRange(new ToolStripItem[] { lblDataSets = new ToolStripLabel("Data Sets"),
				linkNewDataSet = new ToolStripLabel("New...") { IsLink = true, Alignment = ToolStripItemAlignment.Right } });
			linkNewDataSet.Click += linkNewDataSet_Click;
			cmbSymbol = new ComboBox { Dock = DockStyle.Fill };
			btnGo = new Button { Text = "Go", Dock = DockStyle.Right, Width = 36 };
			btnGo.Click += btnGo_Click;
			Panel pnlSymbol = new Panel { Dock = DockStyle.Top, Height = 24 };
			pnlSymbol.Controls.AddRange(new Control[] { cmbSymbol, btnGo });
			scale = new ScaleSelecter { Dock = DockStyle.Top };
			scale.ValueChanged += txtScaleInterval_ValueChanged;
			dataRange = new BarDataRangeSelecter { Dock = DockStyle.Top };
			dataRange.DataRangeChanged += dataRange_DataRangeChanged;
			posSize = new PositionSizeSelecter { Dock = DockStyle.Top };
			posSize.SizingChanged += posSize_SizingChanged;
			toolbarParameters = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
			toolbarParameters.Items.Add(lblParameters = new ToolStripLabel("Strategy Parameters"));
			paramSliders = new ParameterSlidersContainer { Dock = DockStyle.Fill, ContextMenuStrip = popupPreferredValues };
			paramSliders.ValueChanged += UiParam_ValueChanged;
			paramSliders.SliderMouseDown += ShowOptimizeHint;
			linkRerun = new LinkLabel { Text = "Rerun", Dock = DockStyle.Left, AutoSize = true, Visible = false };
			linkRerun.LinkClicked += linkRerun_LinkClicked;
			linkResetParams = new LinkLabel { Text = "Reset", Dock = DockStyle.Right, AutoSize = true };
			linkResetParams.LinkClicked += linkResetParams_LinkClicked;
			linkSaveParams = new LinkLabel { Text = "Save", Dock = DockStyle.Right, AutoSize = true };
			linkSaveParams.LinkClicked += linkSaveParams_LinkClicked;
			pnlParamBaseLinkParams = new Panel { Dock = DockStyle.Bottom, Height = 18 };
			pnlParamBaseLinkParams.Controls.AddRange(new Control[] { linkRerun, linkResetParams, linkSaveParams });
			pnlParamBase = new Panel { Dock = DockStyle.Fill, ContextMenuStrip = popupPreferredValues };
			pnlParamBase.Paint += pnlParamBase_Paint;
			pnlParamBase.Controls.AddRange(new Control[] { paramSliders, pnlParamBaseLinkParams, toolbarParameters });
			splitContainerDataPane = new SplitContainer { Orientation = System.Windows.Forms.Orientation.Horizontal, Size = new Size(172, 700), FixedPanel = FixedPanel.Panel2 };
			splitContainerDataPane.SplitterDistance = 300;
			splitContainerDataPane.Dock = DockStyle.Fill;
			splitContainerDataPane.Panel1.Controls.AddRange(new Control[] { treeDataSources, toolbarDataSets });
			splitContainerDataPane.Panel2.Controls.AddRange(new Control[] { pnlParamBase, posSize, lblPositions = new Label { Text = "Position Size:" },
				dataRange, lblRange = new Label { Text = "Data Range:" }, scale, lblScale = new Label { Text = "Scale:" }, pnlSymbol,
				lblSymbol = new Label { Text = "Symbol:" } });
			foreach (Label label in new Label[] { lblPositions, lblRange, lblScale, lblSymbol })
			{
				label.Dock = DockStyle.Top;
				label.AutoSize = true;
			}
			pnlTree = new Panel { Dock = DockStyle.Left, Width = 172 };
			pnlTree.Controls.Add(splitContainerDataPane);
			splitter = new Splitter { Dock = DockStyle.Left };

			// trade ticket
			cmbAccount = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 110 };
			cmbAccount.SelectedIndexChanged += cmbAccount_SelectedIndexChanged;
			accountTypeSelector1 = new AccountTypeSelector();
			cmbTradeAction = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 70 };
			cmbTradeAction.Items.AddRange(new object[] { "Buy", "Sell", "Short", "Cover" });
			cmbTradeAction.SelectedIndex = 0;
			cmbTradeAction.SelectedIndexChanged += cmbTradeAction_SelectedIndexChanged;
			numTradeQty = new CtrlLib.NumEdit { Width = 60 };
			numTradeQty.TextChanged += cmbTradeTIF_SelectedIndexChanged;
			txtTradeSymbol = new TextBox { Width = 70 };
			txtTradeSymbol.Leave += txtTradeSymbol_Leave;
			txtTradeSymbol.TextChanged += cmbTradeTIF_SelectedIndexChanged;
			cmbTradeOrder = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 110 };
			cmbTradeOrder.SelectedIndexChanged += cmbTradeOrder_SelectedIndexChanged;
			numTradePrice = new CtrlLib.NumEdit { Width = 70 };
			numTradePrice.TextChanged += cmbTradeTIF_SelectedIndexChanged;
			cmbTradeRoute = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 70 };
			cmbTradeRoute.SelectedIndexChanged += cmbTradeRoute_SelectedIndexChanged;
			cmbTradeTIF = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 60 };
			cmbTradeTIF.SelectedIndexChanged += cmbTradeTIF_SelectedIndexChanged;
			btnPlaceOrder = new Button { Text = "Place Order", AutoSize = true, Enabled = false };
			btnPlaceOrder.Click += btnPlaceOrder_Click;
			btnStageOrder = new Button { Text = "Stage Order", AutoSize = true, Enabled = false };
			btnStageOrder.Click += btnStageOrder_Click;
			btnLoginTradeTicket = new Button { Text = "Log In", AutoSize = true };
			btnLoginTradeTicket.Click += btnLogin_Click;
			FlowLayoutPanel flowTrade = new FlowLayoutPanel { Dock = DockStyle.Fill };
			flowTrade.Controls.AddRange(new Control[] { lblTradeAcct = Lbl("Account:"), cmbAccount, lblAcctType = Lbl("Type:"), accountTypeSelector1,
				lblTradeAction = Lbl("Action:"), cmbTradeAction, lblTradeQty = Lbl("Shares:"), numTradeQty, lblTradeSymbol = Lbl("Symbol:"),
				txtTradeSymbol, lblTradeOrder = Lbl("Order:"), cmbTradeOrder, lblTradePrice = Lbl("Price:"), numTradePrice,
				lbTradeDirected = Lbl("Route:"), cmbTradeRoute, lblTradeTIF = Lbl("TIF:"), cmbTradeTIF, btnPlaceOrder, btnStageOrder,
				btnLoginTradeTicket, lblLast = Lbl("Last: "), lblBid = Lbl("Bid: "), lblAsk = Lbl("Ask: "), lblAsOf = Lbl("As of ") });
			btnCloseTradeTicket = new Button { Text = "x", Dock = DockStyle.Top, Height = 20 };
			btnCloseTradeTicket.Click += TradeTicketToggle_Click;
			btnDockDown = new Button { Text = "v", Dock = DockStyle.Top, Height = 20 };
			btnDockDown.Click += btnDockDown_Click;
			btnDockUp = new Button { Text = "^", Dock = DockStyle.Top, Height = 20 };
			btnDockUp.Click += btnDockUp_Click;
			Panel pnlTradeButtons = new Panel { Dock = DockStyle.Right, Width = 24 };
			pnlTradeButtons.Controls.AddRange(new Control[] { btnDockUp, btnDockDown, btnCloseTradeTicket });
			pnlTrade = new Panel { Dock = DockStyle.Top, Height = 62, BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle };
			pnlTrade.Controls.AddRange(new Control[] { flowTrade, pnlTradeButtons });

			// the form: an MDI container; docked bars and panels around the MDI client
			IsMdiContainer = true;
			Controls.AddRange(new Control[] { splitter, pnlTree, pnlTrade, status, toolbarDrawing, toolbar, toolbarNav, menuMain });
			MainMenuStrip = menuMain;
			ClientSize = new Size(1000, 700);
			Text = "RalvaLia Pro";
			ViewToggle(mniViewNavBar, "ShowNavBar", toolbarNav);
			ViewToggle(mniNavIcons, "ShowNavBarIcons", null);
			ViewToggle(mniViewToolbar, "ShowToolbar", toolbar);
			ViewToggle(mniViewDataPanel, "ShowDataPanel", pnlTree);
			ViewToggle(mniViewDrawingBar, "ShowDrawingBar", toolbarDrawing);
			ViewToggle(mniViewStatusBar, "ShowStatusBar", status);
			Load += MainForm_Load;
			FormClosing += (s, e) => MainModule.Instance.SaveSettings();	// the settings changed in the session are kept (Application.Exit raises no FormClosed under Mono)
			MdiChildActivate += MainForm_MdiChildActivate;
			MdiClient mdiClient = Controls.OfType<MdiClient>().Single();
			mdiClient.Layout += MdiClient_Layout;
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion
	}
}
