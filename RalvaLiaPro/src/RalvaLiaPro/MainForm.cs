/*
 * The main window, an MDI parent that hosts chart/strategy windows, the order manager, the
 * strategy center and strategy rankings. The data-source tree, scale, position-size and range
 * selectors, and the toolbar toggles hold the current settings, and CreateChartWindow copies them
 * into each new ChartForm. Strategy opening runs OpenStrategyExplorer, then OpenStrategyWindow,
 * then CreateChartWindow, and then drives tree selection by calling onAfterSelect directly. Two
 * flags, suppressNodeExecution and SelectingNodeForFormCreation, are raised around programmatic
 * selections so that selection handling can tell them apart from user clicks. Entry points that
 * background threads may call marshal onto the UI thread with Invoke.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System;
using RalvaLia;
using RalvaLia.WebServices;
using System.IO;
using Dratefen.Components;
using RalvaLia.ChartStyles;
using System.Web;
using RalvaLia.ChartControl;
using System.Drawing;
using System.Drawing.Printing;
using ControlLibrary;

namespace RalvaLiaPro
{
	public partial class MainForm : Form, IItemTracker<ChartForm>, IItemTracker<QuotesForm>, IConnectionStatus, INotifier
	{
		/// <summary>
		/// Raised only while SelectTreeNode changes the selection, and always reset in its finally
		/// block.
		/// </summary>
		private bool suppressNodeExecution = false;
		private bool isClosing;
		/// <summary>
		/// Static, so it is shared by every MainForm instance; it is read through LastActivated.
		/// </summary>
		private static MainForm lastActivated = null;
		private int barSpacing;
		private int selectedIndex;
		private int orderCount = 0;
		private int alertCount = 0;
		private string statusText;
		private bool isFirstMainForm;
		private bool workspaceLoading = false;
		private ChartForm lastChartForm = null;
		private bool tradeTicketDocked = false;
		private bool loggedIn = false;
		private bool streamingActive = false;
		private Color borderColor = Color.FromArgb(184, 191, 211);
		private Color backgroundColor = Color.FromArgb(248, 248, 248);
		private bool downloadInProgress = false;
		/// <summary>
		/// Starts empty and is created with the form, so it is never null.
		/// </summary>
		private List<string> pendingMessages = new List<string>();
		private System.ComponentModel.IContainer components;
		private MenuStrip menuMain;
		private ToolStripMenuItem mniFile;
		private ToolStripMenuItem mniExit;
		private ToolStripMenuItem mniView;
		private StatusStrip status;
		private DrawingObjectManager drawingObjectManager;
		private ToolStripMenuItem mniWorkspaces;
		private ToolStripMenuItem mniSaveWorkSpace;
		private ToolStripMenuItem mniLoadWorkSpace;
		private ToolStripMenuItem mniWindow;
		private ToolStrip toolbar;
		private ToolStripButton btnDecreaseSpacing;
		private ToolStripButton btnRestoreSpacing;
		private ToolStripButton btnIncreaseSpacing;
		private ToolStripSeparator sepBarSpacing;
		private ToolStripButton btnCandleStyle;
		private ToolStripButton btnBarChart;
		private ToolStripButton btnLineChart;
		private ToolStripDropDownButton tsmMoreChartStyles;
		private ToolStripButton btnLabelsVisible;
		private ToolStripButton btnClearIndicators;
		private AssemblyLoader assemblyLoader;
		private ToolStripLabel tslblChartStyles;
		private ToolStripLabel tslblOptions;
		private ToolStripMenuItem mniEdit;
		private ToolStripStatusLabel stlblHolder;
		private ToolStripSeparator sepChartStyles;
		private ToolStripButton btnStatusBarVisible;
		private ToolStripButton btnFundamentalsVisible;
		private ToolStripMenuItem mniCascade;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripMenuItem mniTileHorizontally;
		private ToolStripMenuItem mniTileVertically;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripMenuItem mniCloseWorkspace;
		private ToolStrip toolbarNav;
		private Panel pnlTree;
		private PositionSizeSelecter posSize;
		private BarDataRangeSelecter dataRange;
		private DataSourceTreeView treeDataSources;
		private ToolStrip toolbarDrawing;
		private ToolStripButton btnClearDrawingObjects;
		private ToolStripSeparator sepDeleteDrawing;
		private ToolStripButton btnTrendline;
		private ToolStripButton btnAcctsPositions;
		private ToolStripButton btnOrdersAlerts;
		private ToolStripButton btnStrategyCenter;
		private ToolStripSeparator sepDataManager;
		private ToolStripButton btnIndicators;
		private ToolStripButton btnFundamental;
		private ToolStripSeparator sepChart;
		private ToolStripMenuItem mniOpenStrategy;
		private Splitter splitter;
		private ToolStripButton btnOpenStrategy;
		private ToolStripSeparator sepChartFile;
		private ToolStripButton btnHelp;
		private Label lblPositions;
		private Label lblRange;
		private ToolStripMenuItem mniTools;
		private ToolStripMenuItem mniPreferences;
		private ToolStripButton btnPreferences;
		private ToolStripMenuItem mniAccounts;
		private ToolStripMenuItem mniOrderManager;
		private ToolStripMenuItem mniStrategyCenter;
		private ToolStripMenuItem mniHelp;
		private ToolStripMenuItem mniUserGuide;
		private ToolStripSeparator sepTools;
		private ToolStripButton btnSave;
		private ToolStripButton btnSaveAs;
		private ComboBox cmbSymbol;
		private Button btnGo;
		private Label lblSymbol;
		private Panel pnlParamBase;
		private ToolStripStatusLabel statusOrders;
		private ToolStripMenuItem mniViewTradeTicket;
		private ToolStripMenuItem mniViewNavBar;
		private ToolStripMenuItem mniViewToolbar;
		private ToolStripMenuItem mniViewDataPanel;
		private ToolStripMenuItem mniViewStatusBar;
		private ToolStripMenuItem mniViewDrawingBar;
		private ToolStripMenuItem mniNavIcons;
		private ToolStripButton btnHome;
		private ToolStripDropDownButton toolStripDropDownButton1;
		private ToolStripMenuItem mniNewChartDD;
		private ToolStripMenuItem mniNewQuoteDD;
		private ToolStripSeparator sepSave;
		private ToolStripSeparator sepNew;
		private ToolStripMenuItem mniNewStrategyRulesDD;
		private ToolStripMenuItem newStrategyFromCodeToolStripMenuItem;
		private ToolStripMenuItem mniOnDemand;
		private ToolStripMenuItem mniHomePage;
		private ToolStripMenuItem mniDataManager;
		private ToolStripButton btnPreferencesTB;
		private ToolStripButton btnLogin;
		private ToolStripMenuItem mniNew;
		private ToolStripMenuItem mniNewChart;
		private ToolStripMenuItem mniNewBuilder;
		private ToolStripMenuItem mniNewEditor;
		private ToolStripSeparator sepNewStrategy;
		private ToolStripMenuItem mniNewWorkspace2;
		private ToolStripMenuItem mniNewQuote;
		private ToolStripSeparator sepNewQuote;
		private ToolStripMenuItem mniNewDataSet;
		private ToolStripMenuItem mniOpenWorkspace;
		private ToolStripMenuItem mniPreferences2;
		private ToolStripSeparator sepPreferences;
		private ToolStripMenuItem mniLogin;
		private ToolStripSeparator sepExit;
		private ToolStripMenuItem mniClose;
		private ToolStripMenuItem mniUndoDelete;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem mniCut;
		private ToolStripMenuItem mniCopy;
		private ToolStripMenuItem mniPaste;
		private ToolStripSeparator toolStripSeparator4;
		private ToolStripMenuItem mniSelectAll;
		private ToolStripSeparator sepSelectAll;
		private ToolStripMenuItem mniDelete;
		private ToolStripSeparator sepView;
		private ToolStripMenuItem mniIndicators;
		private ToolStripMenuItem mniFundamentals;
		private ToolStripSeparator sepIndicators;
		private ToolStripMenuItem mniDebug;
		private ToolStripMenuItem mniQuickRef;
		private ToolStripSeparator sepQuickRef;
		private ToolStripMenuItem mniQuickRef2;
		private ToolStripSeparator sepHelp;
		private ToolStripMenuItem mniDratefenCom;
		private ToolStripMenuItem mniRalvaLiaCom;
		private ToolStripSeparator sepHelp2;
		private ToolStripMenuItem mniAbout;
		private ToolStripMenuItem mniNewWorkspaceTB;
		private ToolStripSeparator sepNew2;
		private ToolStripMenuItem mniNewDataSetTB;
		private ToolStripDropDownButton dropdownQuotes;
		private ToolStripDropDownButton dropdownCharts;
		private ToolStripMenuItem mniChartFront;
		private ToolStripSeparator sepChartFront;
		private ToolStripMenuItem mniQuoteAll;
		private ToolStripSeparator sepQuoteFront;
		private ToolStripButton btnTrade;
		private ToolStrip toolbarDataSets;
		private ToolStripLabel lblDataSets;
		private ToolStripLabel linkNewDataSet;
		private ToolStripButton btnTradeTicket;
		private ToolStrip toolbarParameters;
		private ToolStripLabel lblParameters;
		private LinkLabel linkResetParams;
		private LinkLabel linkSaveParams;
		private ToolStripStatusLabel statusStreamingProvider;
		private ToolStripStatusLabel statusStreamingStatus;
		private ToolStripMenuItem mniNewWorkspace3;
		private ToolStripSeparator sepSaveWorkspace;
		private ToolStripMenuItem mniSetDefaultWorkspace;
		private SaveFileDialog saveFileDialog;
		private OpenFileDialog openFileDialog;
		private ToolStripButton btnIndicatorsTB2;
		private ToolStripButton btnFundamentalsTB2;
		private ToolStripMenuItem mniNewChart2;
		private ToolStripMenuItem mniNewRules2;
		private ToolStripMenuItem mniNewCode2;
		private ToolStripMenuItem mniOpenStrategy2;
		private ToolStripSeparator sepChart2;
		private ToolStripMenuItem mniNewQuote2;
		private ToolStripSeparator sepQuote2;
		private Label lblScale;
		private ScaleSelecter scale;
		private ToolStripLabel lblSpacing;
		private ToolStripMenuItem mniSetTemplate;
		private ToolStripSeparator sepSpacing;
		private ToolStripButton btnLinear;
		private ToolStripButton btnLog;
		private RalvaLia.StreamingQuoteManager streamingQuoteManager;
		private Timer timerMain;
		private ToolStripMenuItem symbolInfoManagerToolStripMenuItem;
		private ToolStripButton btnDataManager;
		private ToolStripStatusLabel statusActive;
		private LinkLabel linkRerun;
		private ToolStripSeparator toolStripSeparator5;
		private ToolStripMenuItem mniFind;
		private ToolStripMenuItem mniFindReplace;
		private ToolStripMenuItem executeStrategyHiddenMenuItem;
		private ToolStripMenuItem mniSaveStrategyAs;
		private ToolStripMenuItem mniSaveStrategy;
		private ToolStripStatusLabel statusMessage;
		private Timer timerMessage;
		private ToolStripStatusLabel statusStreamingSymbolsOff;
		private ToolStripStatusLabel statusStreamingSymbolsOn;
		private ToolStripMenuItem mniLanguageGuide;
		private ToolStripMenuItem mniSoftwareUpgrade;
		private ToolStripSeparator sepUpgrade;
		private ToolStripProgressBar statusDownloadProgressBar;
		private ToolStripStatusLabel statusSofwareDownload;
		private ToolStripMenuItem mniPrint;
		private Panel pnlTrade;
		private Button btnCloseTradeTicket;
		private CtrlLib.NumEdit numTradePrice;
		private CtrlLib.NumEdit numTradeQty;
		private TextBox txtTradeSymbol;
		private ComboBox cmbTradeAction;
		private ComboBox cmbTradeRoute;
		private Label lblTradeQty;
		private ComboBox cmbTradeOrder;
		private Label lblTradeOrder;
		private ComboBox cmbTradeTIF;
		private Label lblTradePrice;
		private Button btnStageOrder;
		private Button btnPlaceOrder;
		private Label lbTradeDirected;
		private Label lblTradeTIF;
		private Label lblTradeAction;
		private Label lblTradeSymbol;
		private Label lblTradeAcct;
		private ComboBox cmbAccount;
		private PrintPreviewDialog printPreviewDialog;
		private PageSetupDialog pageSetupDialog;
		/// <summary>
		/// The constructor hands this same instance to pageSetupDialog, so edits made in the page
		/// setup dialog land in this object.
		/// </summary>
		private PageSettings pageSettings = new PageSettings();
		private Button btnLoginTradeTicket;
		private Button btnDockDown;
		private Button btnDockUp;
		private Label lblBid;
		private Label lblLast;
		private Label lblAsOf;
		private Label lblAsk;
		private ToolStripSeparator toolStripSeparator7;
		private ToolStripMenuItem mniStrategyRanking;
		private ToolStripButton btnCrossHair;
		/// <summary>
		/// Internal rather than private, so other types in this assembly can reach the parameter
		/// sliders directly.
		/// </summary>
		internal ParameterSlidersContainer paramSliders;
		private ContextMenuStrip popupPreferredValues;
		private ToolStripMenuItem mniStorePreferredValues;
		private ToolStripButton btnPushCode;
		private Timer timerRefresh;
		private ToolStripMenuItem mniIndexManager;
		private Label lblAcctType;
		private AccountTypeSelector accountTypeSelector1;
		private ToolStripButton btnDataWindow;
		private ToolStripMenuItem mniDataWindow;
		private SplitContainer splitContainerDataPane;
		private Panel pnlParamBaseLinkParams;
		private ToolStripMenuItem mniNewMultiStrategyBuilder;
		private ToolStripMenuItem mniNewMultiStrategyBuilder2;
		private ToolStripMenuItem mniNewCombinationStrategy;
        /// <summary>
        /// Raised just before a selection is handled on behalf of a chart window that was just
        /// created, so the selection handling does not create a second window.
        /// </summary>
        private bool selectingNodeForFormCreation;
        private ToolStripMenuItem mniWealthSignals;

		public MainForm()
		{
            // This must run first, because it creates pnlTree and pageSetupDialog, which the next
            // lines use.
            InitializeComponent();
			// Registers F1 help for the data panel through the shared HelpProvider, opening the
			// topic named in the next call.
			MainModule.Instance.HelpProvider.SetHelpNavigator(this.pnlTree, HelpNavigator.Topic);
			MainModule.Instance.HelpProvider.SetHelpKeyword(this.pnlTree, "datapanelorientation.htm");

            this.pageSetupDialog.PageSettings = this.pageSettings;
		}

		#region Properties
		/// <summary>
		/// The form is neither serialized by the designer nor shown in the property grid; the value
		/// can only be read.
		/// </summary>
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public bool IsFirstMainForm
		{
			get	{ return isFirstMainForm; }
		}

		/// <summary>
		/// Affects only the Go button and the main toolbar; the tree and the other toolbars stay as
		/// they are.
		/// </summary>
		public void EnableControls(bool enable)
		{
			btnGo.Enabled = enable;
			toolbar.Enabled = enable;
		}

		// Selected symbol
		public string Symbol
		{
			get	{ return cmbSymbol.Text; }
			// Assigning a symbol also simulates a Go click, so code that sets it runs the same
			// path as a user typing the symbol and pressing Go.
			internal set
			{
				cmbSymbol.Text = value;
				btnGo_Click(this, EventArgs.Empty);
			}
		}

		// The currently selected data source (e.g. Dow 30, Samples)
		public DataSource DataSource
		{
			get
			{
                // Returns null when no node is selected; the explicit cast throws if a selected
                // node's Tag holds something other than a DataSource.
                TreeNode selNode = treeDataSources.SelectedNode;
                return selNode == null ? null : (DataSource)selNode.Tag;
			}
		}

		public BarDataScale BarDataScale
		{
			// Passes through to the scale selector control; new chart windows copy their scale
			// from that control.
			get	{ return scale.DataScale;}
			set	{ scale.DataScale = value; }
		}

		public PositionSize PositionSize
		{
			// Passes through to the position-size selector, which CreateChartWindow reads for each
			// new chart.
			get	{ return posSize.PositionSize;}
			set	{ posSize.PositionSize = value; }
		}

		public PageSettings DefaultPageSettings
		{
			get
			{
				return pageSettings;
			}
			set
			{
                pageSettings = value;
			}
		}
		#endregion

		// Clears the selected drawing tool
		public void ClearDrawingObjectSelectedTool()
		{
			// Unchecks every checked button on the drawing toolbar; labels, separators and other
			// non-button items are skipped.
			foreach (ToolStripItem tsi in toolbarDrawing.Items)
			{
				if (tsi is ToolStripButton)
				{
					ToolStripButton btn = tsi as ToolStripButton;
					if (btn.Checked)
					{
						btn.Checked = false;
					}
				}
			}

			// Unchecking the buttons alone leaves the chart cursors unchanged, so they are reset
			// to the default here.
			SetChartCursors(Cursors.Default);
		}

		public void SelectTreeNode(DataSource dataSource, string symbol, bool suppressExecution = false)
		{
			// When the tree has no node for this data source and symbol, nothing happens and the
			// flag is never raised.
			TreeNode tn = treeDataSources.FindNode(dataSource, symbol);
			if (tn != null)
			{
				// The flag stays set for the whole selection change, so selection handlers fired
				// by the assignments below can see it.
				suppressNodeExecution = suppressExecution;

				try
				{
                    // Clearing the selection first means that choosing the node that is already
                    // selected is still seen as a new selection.
                    treeDataSources.SelectedNode = null;
					treeDataSources.ClearLastSelection();
					treeDataSources.SelectedNode = tn;
					// When execution is suppressed, the symbol box is filled and the node is
					// scrolled into view here.
					if (suppressExecution)
					{
						this.cmbSymbol.Text = symbol;
						tn.EnsureVisible();
					}
				}
				finally
				{
					suppressNodeExecution = false;
				}
			}
		}

		public void SetOnDemand(bool onDemandOn)
		{
			mniOnDemand.Checked = onDemandOn;
		}

		public void UpdateChartColorsAndStyle()
		{
			// Only ChartForm children are restyled; other MDI children, such as the order manager,
			// are skipped.
			foreach (System.Windows.Forms.Form f in this.MdiChildren)
			{
				if (f is ChartForm)
				{
					ChartForm childForm = f as ChartForm;

					childForm.UpdateChartColorsAndStyle(true);
				}
			}
		}

		#region Creation
		public ChartForm CreateChartWindow(bool selectNode)
		{
			// All settings are copied before Show, so the chart first appears with the main form's
			// current scale, range, position size and toggles.
			ChartForm ChildForm = new ChartForm();

			ChildForm.MdiParent = this;
			// Debug output from the chart's primary executor goes to this form's AddDebugLine.
			ChildForm.PrimaryExecutor.DebugLine += AddDebugLine;
			// A saved "ChartStyleSelected" setting wins; an empty value falls back to the style
			// currently selected on the toolbar.
			string style = MainModule.Instance.Settings.Get("ChartStyleSelected", "");
			if (style != "")
				ChildForm.ChartStyle = GetStyle(style);
			else
				ChildForm.ChartStyle = GetSelectedStyle();

			ChildForm.Renderer.LogScale = MainModule.Instance.Renderer.LogScale;
			ChildForm.DataSourceSelected(this.DataSource);
			ChildForm.PositionSize = posSize.PositionSize;
			ChildForm.DataRange = dataRange.DataRange;
			ChildForm.BarDataScale = scale.DataScale;
			// The scale is also recorded against the current data source, as well as being set on
			// the chart itself.
			ChildForm.SetBarDataScaleForDataSource(this.DataSource, scale.DataScale);
			ChildForm.Renderer.IndicatorLabelsVisible = btnLabelsVisible.Checked;
			ChildForm.StatusPanelsVisible = btnStatusBarVisible.Checked;
			ChildForm.Renderer.FundamentalsVisible = btnFundamentalsVisible.Checked;
			ChildForm.Show();

			if (selectNode)
			{
                // The flag is raised before SelectNode, because SelectNode calls onAfterSelect,
                // which would otherwise create another chart for the symbol.
                SelectingNodeForFormCreation = true;   //prevent double creation of symbols
                SelectNode();
                this.treeDataSources.SelectSymbol(ChildForm.DataSource, ChildForm.Symbol);
			}

			return ChildForm;
		}

		public bool SelectingNodeForFormCreation
		{
			get { return selectingNodeForFormCreation; }
			set { selectingNodeForFormCreation = value; }
		}

		public ChartForm CreateNewStrategyWindow(bool editor)
		{
			// When editor is true, the result is a code strategy preloaded with the template code
			// and the "TemplateReferences" setting; otherwise it is a rules strategy with no code.
			Strategy s = new Strategy();

			if (editor)
			{
				s.StrategyType = StrategyType.CodeBuilder;
				s.Code = MainModule.Instance.StrategyTemplateCode;
				s.References = MainModule.Instance.Settings.Get("TemplateReferences", String.Empty);
			}
			else
				s.StrategyType = StrategyType.RulesBuilder;

			// Passing true makes the new chart go through tree selection and run on the current
			// symbol.
			ChartForm chart = CreateChartWindow(true);
			chart.Strategy = s;
			// Runs the MDI-activation handler directly for the new chart before switching to its
			// tab.
			MainForm_MdiChildActivate(this, EventArgs.Empty);
			if (editor)
				chart.SelectTab("Editor");
			else
				chart.SelectTab("Rules");

			return chart;
		}


		public ChartForm OpenStrategyWindow(Strategy strategy)
		{
			// Defaults: execute on the selected symbol and apply the remembered-strategy settings.
			return OpenStrategyWindow(strategy, true);
		}

		public ChartForm OpenStrategyWindow(Strategy strategy, bool executeOnSelectedSymbol)
		{
			// Defaults to applying the remembered-strategy settings.
			return OpenStrategyWindow(strategy, executeOnSelectedSymbol, true);
		}

		public ChartForm OpenStrategyWindow(Strategy strategy, bool executeOnSelectedSymbol, bool useAdvancedSettings)
		{
			// Passing false skips node selection here, because this method decides later which
			// data set and symbol to select.
			ChartForm chart = CreateChartWindow(false);
			chart.Strategy = strategy;
			SetToolbarMode("S");
			if (strategy.StrategyType == StrategyType.CombinationBuilder)
				chart.SelectTab("Combination Strategy");
			else
				chart.SelectTab("Chart");

            // Set only when the strategy's saved data set was found and selected; it then stops
            // the current tree selection from also running.
            bool bSelectedSymbol = false;
			if (useAdvancedSettings)
			{
				// Each "Remember…" setting defaults to false; when it is on, the strategy's saved
				// value overwrites both the main form's selector and the chart.
				if (MainModule.Instance.Settings.Get("RememberStrategyScale", false))
				{
					this.BarDataScale = strategy.DataScale;
					chart.SetBarDataScaleForDataSource(this.DataSource, strategy.DataScale);
				}
				if (MainModule.Instance.Settings.Get("RememberStrategyPositionSize", false))
				{
					posSize.PositionSize = strategy.PositionSize;
					chart.PositionSize = strategy.PositionSize;
				}
				if (MainModule.Instance.Settings.Get("RememberStrategyRange", false))
				{
					dataRange.DataRange = strategy.DataRange;
					chart.DataRange = strategy.DataRange;
				}

				// An empty DataSetName, or a name that FindDataSource does not resolve, falls
				// through to the current tree selection below.
				if (MainModule.Instance.Settings.Get("RememberStrategyData", false) && strategy.DataSetName != "")
				{
					DataSource ds = MainModule.Instance.DataSources.FindDataSource(strategy.DataSetName);
					if (ds != null)
					{
						// The scale is applied again for the strategy's own data source, because
						// the earlier call used the data source that was selected at the time.
						if (MainModule.Instance.Settings.Get("RememberStrategyScale", false))
							chart.SetBarDataScaleForDataSource(ds, strategy.DataScale);
						bSelectedSymbol = true;
						// For example, with RememberStrategyData on, DataSetName found and Symbol
						// empty, the whole data source is selected, bSelectedSymbol becomes true,
						// and the block below is skipped even when executeOnSelectedSymbol is
						// true.
						if (strategy.Symbol != "")
						{
							treeDataSources.SelectSymbol(ds, strategy.Symbol);
							// onAfterSelect is called directly with whatever the tree now reports
							// as its data source and symbol.
							onAfterSelect(treeDataSources, new DataSourceSymbolEventArgs(treeDataSources.DataSource, treeDataSources.Symbol));
						}
						else
						{
							treeDataSources.SelectDataSource(ds);
							onAfterSelect(treeDataSources, new DataSourceEventArgs(treeDataSources.DataSource));
						}
					}
				}
			}

			// With executeOnSelectedSymbol false, nothing runs here and the chart opens without
			// executing.
			if (!bSelectedSymbol && this.treeDataSources.SelectedNode != null)
			{
				if (executeOnSelectedSymbol)
				{
					// A null or empty tree symbol means a whole data source is selected, so data
					// source-level arguments are passed instead.
					if (treeDataSources.Symbol != null && treeDataSources.Symbol != "")
					{
						this.SelectingNodeForFormCreation = true;   //prevent double creation
						onAfterSelect(treeDataSources, new DataSourceSymbolEventArgs(treeDataSources.DataSource, treeDataSources.Symbol));                           
					}
					else
					{
						onAfterSelect(treeDataSources, new DataSourceEventArgs(treeDataSources.DataSource));
					}
				}
			}
			// The last argument is true only for combination strategies.
			SetDataPanelState(true, true, true, true, strategy.StrategyType == StrategyType.CombinationBuilder);
			MainModule.Instance.AddStrategyToMRU(strategy);
			return chart;
		}

		// Thread-safe from a background thread
		public void PrintStatus(string message)
		{
			// Invoke blocks the calling thread until SetStatusMessage has run on the UI thread.
			this.Invoke(new StringCallback(SetStatusMessage), new object[] { message });
		}

		public ChartForm ActiveChartWindow
		{
			get
			{
				// Returns null both when no child is active and when the active child is not a
				// ChartForm.
				if (ActiveMdiChild == null)
					return null;
				return ActiveMdiChild as ChartForm;
			}
		}
		#endregion

		#region Select Nodes
		/// <summary>
		/// Selects the current DataSource and symbol, or a default node of the tree
		/// </summary>
		public void SelectNode()
		{
			// The symbol typed in the box takes priority, then the tree's own symbol, and finally
			// a default node; an empty tree leaves everything unchanged.
			if (treeDataSources.DataSource != null && cmbSymbol.Text != string.Empty)
				onAfterSelect(this, new DataSourceSymbolEventArgs(treeDataSources.DataSource, cmbSymbol.Text));
			else if (treeDataSources.Nodes.Count > 0)
			{
                if (treeDataSources.Symbol != "")
                    onAfterSelect(this, new DataSourceSymbolEventArgs(treeDataSources.DataSource, treeDataSources.Symbol));
                else
                {
                    // If the first root has no children, nothing is selected.
                    treeDataSources.Nodes[0].Expand();
                    if (treeDataSources.Nodes[0].Nodes.Count > 0)
                    {
                        // Dow 30 : AA
                        treeDataSources.SelectedNode = treeDataSources.FindNode(MainModule.Instance.DataSources.FindDataSource("Dow 30"), "AA");
                        // When "Dow 30" or "AA" is not found, the first child of the first root is
                        // used instead.
                        if (treeDataSources.SelectedNode == null)	//not there
                            treeDataSources.SelectedNode = treeDataSources.Nodes[0].Nodes[0];
                    }
                }
			}
		}
		#endregion

		public void OpenStrategyExplorer()
		{
			StrategyExplorerForm explorer = new StrategyExplorerForm();
			explorer.Text = "Select one or more Strategies to Open";
			// Yes opens a new code strategy, No opens a new rules strategy, and OK opens the
			// selected strategies; any other result does nothing.
			DialogResult dialogResult = explorer.ShowDialog();
			if (dialogResult == DialogResult.Yes)
			{
				ChartForm form = CreateNewStrategyWindow(true);
				form.Show();
			}
			else if (dialogResult == DialogResult.No)
			{
				ChartForm form = CreateNewStrategyWindow(false);
				form.Show();
			}
			else if (dialogResult == DialogResult.OK)
			{
				foreach (Strategy strategy in explorer.StrategiesSelected)
				{
					// The listed entry is removed and the freshly loaded copy is added once its
					// window is open, so the collection holds the instance bound to the window.
					MainModule.Instance.Strategies.Strategies.Remove(strategy);
					Strategy toOpen;
					// Combination strategies are opened as they are; all other types are reloaded
					// from their files.
					if (strategy.StrategyType != StrategyType.Combination)
					{
						try
						{
							// On a missing file, the method shows a message and returns at once,
							// so later selected strategies are not opened and the slider rebuild
							// below is skipped.
							toOpen = Strategy.FromFile(strategy.FileName);
						}
						catch (System.IO.FileNotFoundException)
						{
							MessageBox.Show("Could not open the Strategy: \"" + strategy.Name
							+ "\".  It was possibly moved out of this folder outside RalvaLia.  Please restart RalvaLia.", "Open Strategy");
							return;
						}
						// A file load yields a new object, so folder, file name, ID and
						// description are copied over from the listed entry.
						toOpen.Folder = strategy.Folder;
						toOpen.FileName = strategy.FileName;
						toOpen.ID = strategy.ID;
						toOpen.Description = strategy.Description;
					}
					else
					{
						toOpen = strategy;
					}
					ChartForm form = OpenStrategyWindow(toOpen);
					MainModule.Instance.Strategies.Strategies.Add(toOpen);
					form.Show();
					// Parameters are loaded after Show, using the form's WealthScript.
					MainModule.Instance.Strategies.LoadStrategyParameters(form.Strategy, form.WealthScript);
				}				
				// The sliders are rebuilt once after the loop rather than once for each strategy.
				BuildParameterSliders();	//always rebuild once
			}
		}

		public void OpenStrategyCenter()
		{
			// Only one strategy center exists at a time; an existing one, and the main form that
			// owns it, are brought forward and restored from minimized or maximized.
			if (StrategyCenterForm.Instance != null)
			{
				StrategyCenterForm.Instance.MyMainForm.BringToFront();
				StrategyCenterForm.Instance.BringToFront();
				StrategyCenterForm.Instance.WindowState = FormWindowState.Normal;
			}
			else
			{
				// A new strategy center becomes a child of this main form.
				StrategyCenterForm t = new StrategyCenterForm();
				t.MdiParent = this;
				t.Show();
			}
		}

		public void OpenOrderManager()
		{
			// Calls from a background thread are marshalled onto the UI thread and block until the
			// window is shown.
			if ( InvokeRequired )
			{
				this.Invoke( new UpdateViewCallback( this.OpenOrderManagerDelegate ), null );
				return;
			}
			OpenOrderManagerDelegate();
		}

		void OpenOrderManagerDelegate()
		{
			// Single-instance, like the strategy center: an existing order manager is raised and
			// restored instead of a new one being created.
			if (OrdersAlertsForm.Instance != null)
			{
				OrdersAlertsForm.Instance.MyMainForm.BringToFront();
				OrdersAlertsForm.Instance.BringToFront();
				OrdersAlertsForm.Instance.WindowState = FormWindowState.Normal;
			}
			else
			{
				OrdersAlertsForm t = new OrdersAlertsForm();
				t.MdiParent = this;
				t.Show();
			}
		}
		
		public void OpenStrategyRanking()
		{
			// Same marshalling as OpenOrderManager.
			if (InvokeRequired)
			{ Invoke(new RefreshCallback(OpenStrategyRankingDelegate), null); }
			else { OpenStrategyRankingDelegate(); }
		}

		void OpenStrategyRankingDelegate()
		{
			// There is no single-instance check, so each call opens another ranking window.
			StrategyRanking t = new StrategyRanking();
			t.MdiParent = this;
			t.Show();
		}

		public static MainForm LastActivated
		{
			// Static, so every MainForm reads the same value.
			get { return lastActivated; }
		}
	}	
}
