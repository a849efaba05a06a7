using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ControlLibrary;
using RalvaLia;
using RalvaLia.ChartControl;
using RalvaLia.ChartStyles;
using Veldevik.Common.RichScriptEdit;

namespace RalvaLiaPro
{
	/// <summary>
	/// A chart window (an MDI child of MainForm): the bars of one symbol of a data source on its
	/// Chart tab, loaded through its BarsLoader at its scale, range and position size. A window
	/// that holds a strategy also has the strategy's tab ("Editor", "Rules" or "Combination
	/// Strategy") and runs the strategy's script on the bars with its PrimaryExecutor.
	/// </summary>
	public partial class ChartForm : Form, IWealthScriptProvider
	{
		private IContainer components = new Container();
		private TabControl tabs;
		private Chart chart;
		private StatusStrip statusBar;
		private ToolStripStatusLabel lblStatus;
		private ToolStripStatusLabel lblState;
		private RichScriptEdit editor;
		private IItemTracker<ChartForm> tracker;
		private Strategy strategy;
		private WealthScript wealthScript;
		private Bars bars;
		private string symbol = "";
		private string lastSymbol = "";
		private bool sliderValueChanging;
		private SystemPerformance performance;
		private bool needSave;
		private string savedCode;	// the editor's code as opened or last saved

		internal BarsLoader barsLoader = new BarsLoader();
		internal FundamentalsLoader fundamentalsLoader = new FundamentalsLoader();
		internal PositionSizeSelecter posSize = new PositionSizeSelecter();
		internal BarDataRangeSelecter barRange = new BarDataRangeSelecter();

		public ChartForm()
		{
			InitializeComponent();
			posSize.PositionSize = new PositionSize();
			barRange.DataRange = new BarDataRange();
			BarDataScale = new BarDataScale(BarScale.Daily, 0);
			PrimaryExecutor = new TradingSystemExecutor(components);
			PrimaryExecutor.BarsLoader = barsLoader;
			PrimaryExecutor.FundamentalsLoader = fundamentalsLoader;
			PrimaryExecutor.Renderer = Renderer;
			PrimaryExecutor.ExternalSymbolRequested += LoadExternalSymbol;
			PrimaryExecutor.ExternalSymbolFromDataSetRequested += LoadExternalSymbolFromDataSet;
			PrimaryExecutor.TrendlineGetValue += GetTrendlineValue;
			PrimaryExecutor.LookupStrategy += LookupStrategy;
			PrimaryExecutor.WealthScriptException += (s, e) => lblStatus.Text = e.Symbol + ": " + e.Exception.Message;
		}

		private void InitializeComponent()
		{
			SuspendLayout();
			tabs = new TabControl { Dock = DockStyle.Fill };
			chart = new Chart { Dock = DockStyle.Fill, AllowDrop = true };
			chart.DragEnter += chart_DragEnter;
			chart.DragDrop += chart_DragDrop;
			TabPage pageChart = new TabPage("Chart");
			pageChart.Controls.Add(chart);
			tabs.TabPages.Add(pageChart);
			tabs.SelectedIndexChanged += (s, e) => MyMainForm?.EnableEditAndPrintMenu();
			statusBar = new StatusStrip();
			lblStatus = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
			lblState = new ToolStripStatusLabel();
			statusBar.Items.AddRange(new ToolStripItem[] { lblStatus, lblState });
			InitializeChartTools();
			InitializeStreaming();
			Controls.Add(tabs);
			Controls.Add(statusBar);
			ClientSize = new Size(720, 460);
			Text = "Chart";
			ResumeLayout(false);
			PerformLayout();
		}

		#region Properties
		public MainForm MyMainForm
		{
			get { return MdiParent as MainForm; }
		}

		public ChartRenderer Renderer
		{
			get { return chart.Renderer; }
		}

		public ChartStyle ChartStyle
		{
			get { return Renderer.ChartStyle; }
			set
			{
				Renderer.ChartStyle = value;
				RefreshChart();
			}
		}

		public DataSource DataSource { get; set; }

		public string Symbol
		{
			get { return symbol; }
		}

		public Bars Bars
		{
			get { return bars; }
		}

		public BarDataScale BarDataScale { get; set; }

		public PositionSize PositionSize
		{
			get { return posSize.PositionSize; }
			set { posSize.PositionSize = value; }
		}

		public BarDataRange DataRange
		{
			get { return barRange.DataRange; }
			set { barRange.DataRange = value; }
		}

		public bool StatusPanelsVisible
		{
			get { return statusBar.Visible; }
			set { statusBar.Visible = value; }
		}

		/// <summary>
		/// Setting a strategy gives the window the strategy's tab; its script is made from the
		/// strategy when it runs.
		/// </summary>
		public Strategy Strategy
		{
			get { return strategy; }
			set
			{
				strategy = value;
				wealthScript = null;
				editor = null;
				while (tabs.TabPages.Count > 1)
					tabs.TabPages.RemoveAt(1);
				if (value != null)
				{
					string tab = value.StrategyType == StrategyType.RulesBuilder ? "Rules" : value.StrategyType == StrategyType.Combination ? "Combination Strategy" : "Editor";
					TabPage page = new TabPage(tab);
					if (tab == "Editor")
					{
						editor = new RichScriptEdit { Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9), AcceptsTab = true, WordWrap = false };
						editor.Text = value.Code;
						savedCode = editor.Text;
						InitEditor(value);
						page.Controls.Add(editor);
					}
					else
						InitRulesPage(page, value);
					tabs.TabPages.Add(page);
					AddWfoTab();
				}
				UpdateTitle();
			}
		}

		private string StrategyName
		{
			get { return strategy.Name == "" ? "New Strategy" : strategy.Name; }
		}

		public WealthScript WealthScript
		{
			get { return wealthScript; }
		}

		public TradingSystemExecutor PrimaryExecutor { get; private set; }

		/// <summary>
		/// The results of the last run on the chart, or of a walk-forward run put on it.
		/// </summary>
		public SystemPerformance Performance
		{
			get { return performance; }
		}

		// the code strategy's editor (the Edit menu acts on it), null in other windows
		internal RichTextBox Editor
		{
			get { return editor; }
		}

		public string EditorCode
		{
			get { return editor != null ? editor.Text : strategy != null ? strategy.Code : ""; }
		}

		public string CurrentTabName
		{
			get { return tabs.SelectedTab == null ? "" : tabs.SelectedTab.Text; }
		}

		public IPerformanceVisualizer SelectedVisualizer
		{
			get { return tabs.SelectedTab == null ? null : tabs.SelectedTab.Tag as IPerformanceVisualizer; }
		}

		public bool IsBusy { get; private set; }
		public bool IsOptimizing { get; set; }
		public bool MultiSymbolMode { get; set; }
		public bool LinkedToSymbol { get; set; }
		public bool ResultsFromWFO { get; set; }
		public bool ParametersNeedSave { get; set; }

		/// <summary>
		/// The strategy has changes to save: marked so, or its code edited since it was opened or
		/// saved (or its changes dropped: set false).
		/// </summary>
		public bool NeedSave
		{
			get { return needSave || (editor != null && editor.Text != savedCode); }
			set
			{
				needSave = value;
				if (!value && editor != null)
					savedCode = editor.Text;
			}
		}

		/// <summary>
		/// Set when a parameter slider causes the next run, which then keeps the sliders.
		/// </summary>
		public bool SliderValueChanging
		{
			set { sliderValueChanging = value; }
		}
		#endregion

		#region Loading and running
		public void DataSourceSelected(DataSource ds)
		{
			DataSource = ds;
		}

		/// <summary>
		/// Takes the scale unless the data source's bars can't be converted to it; then the data
		/// source's own scale.
		/// </summary>
		public void SetBarDataScaleForDataSource(DataSource ds, BarDataScale scale)
		{
			BarDataScale native = ds == null ? scale : ds.BarDataScale;
			BarDataScale = native.CanConvertTo(scale) ? scale : native;
		}

		/// <summary>
		/// Loads the symbol's bars of the data source (every symbol's, for a strategy given no
		/// symbol) and runs the strategy's script on them when there is one. A failed load is shown
		/// in the status bar.
		/// </summary>
		public void GoButtonPressed(string symbol, bool userAction)
		{
			if (DataSource == null || IsBusy)
				return;
			this.symbol = symbol ?? "";
			MultiSymbolMode = this.symbol == "" && strategy != null;
			if (this.symbol == "" && !MultiSymbolMode)
				return;
			if (!CompileStrategy() || !MakeRulesScript())
				return;
			IsBusy = true;
			Cursor = Cursors.WaitCursor;
			lblStatus.Text = "";
			try
			{
				DataRange.ConfigureBarsLoader(barsLoader);
				barsLoader.BarDataScale = BarDataScale;
				List<Bars> barsList = new List<Bars>();
				foreach (string s in MultiSymbolMode ? DataSource.Symbols : new List<string> { this.symbol })
					barsList.Add(barsLoader.GetData(DataSource, s));
				ShowBars(barsList);
				if (wealthScript != null)
				{
					ApplyPreferredValues();
					PrimaryExecutor.PosSize = PositionSize;
					PrimaryExecutor.DataSet = DataSource;
					PrimaryExecutor.Execute(strategy, wealthScript, bars, barsList, false);
					performance = PrimaryExecutor.Performance;
					wealthScript.Bars = bars;	// the window's symbol (none for a data set), whose preferred values apply
				}
			}
			catch (Exception ex)
			{
				lblStatus.Text = ex.Message;
			}
			finally
			{
				IsBusy = false;
				Cursor = Cursors.Default;
			}
			ResultsFromWFO = false;
			UpdateTitle();
			RefreshChart();
			if (wealthScript != null && MyMainForm != null)
			{
				MyMainForm.ExecuteCompleted();
				if (!sliderValueChanging)
					MyMainForm.BuildParameterSliders();
			}
			sliderValueChanging = false;
		}

		// The chart shows the bars of the window's symbol (none for a data set), with its indicators
		// and fundamentals.
		private void ShowBars(List<Bars> barsList)
		{
			bars = MultiSymbolMode ? null : barsList[0];
			chart.Bars = bars;
			PlotIndicatorsAndFundamentals();
		}

		// A symbol's preferred parameter values apply when the window turns to that symbol.
		private void ApplyPreferredValues()
		{
			if (symbol == lastSymbol)
				return;
			lastSymbol = symbol;
			MainModule.Instance.Strategies.ApplyPreferredValues(strategy, wealthScript, symbol);
		}

		public void PositionSizeChanged(string symbol)
		{
			if (wealthScript != null)
				GoButtonPressed(symbol, false);
		}

		public void PreferredValuesChanged()
		{
			lastSymbol = "";
			if (symbol != "")
				GoButtonPressed(symbol, false);
		}

		private void UpdateTitle()
		{
			string data = MultiSymbolMode ? DataSource.Name : symbol;
			if (strategy != null)
				Text = StrategyName + (data == "" ? "" : " - " + data);
			else
				Text = data == "" ? "Chart" : data + (DataSource == null ? "" : " - " + DataSource.Name);
			if (bars != null)
				lblState.Text = bars.Count + " bars" + (bars.Count > 0 ? ", last " + bars.Close[bars.Count - 1].ToString("N2") : "");
			if (performance != null)
				lblState.Text += "  Net profit " + performance.Results.NetProfit.ToString("N2") + ", " + performance.Results.Positions.Count + " trades";
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			tracker = MdiParent as IItemTracker<ChartForm>;
			if (tracker != null)
				tracker.ItemAdded(this);
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			if (tracker != null)
				tracker.ItemChanged(this);
		}

		/// <summary>
		/// A strategy with unsaved changes is saved, or dropped, as the user answers; Cancel, or a
		/// save that does not happen, keeps the window open. A window already closed (Mono's
		/// Application.Exit raises closing again for it) asks no more.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (NeedSave && strategy != null && !e.Cancel && !IsDisposed)
			{
				DialogResult answer = MessageBox.Show(this, "Save the changes to the Strategy \"" + StrategyName + "\"?", "Close Strategy", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
				e.Cancel = answer == DialogResult.Cancel || (answer == DialogResult.Yes && !SaveStrategy());
			}
			base.OnFormClosing(e);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			if (tracker != null)
				tracker.ItemRemoved(this);
			tracker = null;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				components.Dispose();
				fundamentalsLoader.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Tabs, editor and strategy file
		public void SelectTab(string name)
		{
			foreach (TabPage page in tabs.TabPages)
				if (page.Text == name)
					tabs.SelectedTab = page;
		}

		/// <summary>
		/// Saves the strategy with the window's data settings to its file, asking for a file the
		/// first time; false when there is no strategy or the user cancels. A saved strategy is
		/// listed among the program's strategies and in the recently used ones.
		/// </summary>
		public bool SaveStrategy()
		{
			if (strategy == null)
				return false;
			string file = strategy.FileName;
			if (string.IsNullOrEmpty(file))
			{
				using (SaveFileDialog dlg = new SaveFileDialog { Filter = "Strategies (*.xml)|*.xml", DefaultExt = "xml", FileName = strategy.Name })
				{
					dlg.InitialDirectory = Directory.CreateDirectory(MainModule.Instance.Strategies.Folder).FullName;
					if (dlg.ShowDialog(this) != DialogResult.OK)
						return false;
					file = dlg.FileName;
				}
				strategy.Name = Path.GetFileNameWithoutExtension(file);
			}
			PushCode();
			strategy.DataSetName = DataSource == null ? "" : DataSource.Name;
			strategy.Symbol = symbol;
			strategy.DataScale = BarDataScale;
			strategy.PositionSize = PositionSize;
			strategy.DataRange = DataRange;
			strategy.SaveToFile(file);
			MainModule.Instance.Strategies.Register(strategy);
			MainModule.Instance.AddStrategyToMRU(strategy);
			NeedSave = false;
			UpdateTitle();
			return true;
		}

		/// <summary>
		/// Puts the editor's code into the strategy.
		/// </summary>
		public void PushCode()
		{
			if (strategy != null && editor != null && strategy.Code != editor.Text)
			{
				strategy.Code = editor.Text;
				NeedSave = true;
			}
		}

		/// <summary>
		/// Writes the parameters' default values into the code's CreateParameter calls.
		/// </summary>
		public void WriteParameterDefaultsToCode()
		{
			if (wealthScript == null || strategy == null)
				return;
			string code = EditorCode;
			foreach (StrategyParameter sp in wealthScript.Parameters)
				code = Regex.Replace(code, "(CreateParameter\\(\\s*\"" + Regex.Escape(sp.Name) + "\"\\s*,\\s*)[^,)]+",
					m => m.Groups[1].Value + sp.DefaultValue.ToString(CultureInfo.InvariantCulture));
			strategy.Code = code;
			if (editor != null)
				editor.Text = code;
		}

		public void RefreshOptimizerViews()
		{
			foreach (TabPage page in tabs.TabPages)
				foreach (Control c in page.Controls)
					if (c is WFO)
						((WFO)c).RefreshViews();
		}
		#endregion

		#region Chart
		public void RefreshChart()
		{
			chart.Invalidate();
		}

		public void UpdateChartColorsAndStyle(bool refresh)
		{
			if (refresh)
				RefreshChart();
		}

		public void DecreaseBarSpacing()
		{
			Renderer.BarSpacing = Math.Max(1, Renderer.BarSpacing - 1);
			RefreshChart();
		}

		public void RestoreBarSpacing()
		{
			Renderer.BarSpacing = ChartRenderer.DefaultBarSpacing;
			RefreshChart();
		}

		public void IncreaseBarSpacing()
		{
			Renderer.BarSpacing = Math.Min(40, Renderer.BarSpacing + 1);
			RefreshChart();
		}

		public void SetChartCursor(Cursor cursor)
		{
			chart.Cursor = cursor;
		}

		public void ClearDrawingObjects()
		{
			chart.ClearDrawingObjects();
			RefreshChart();
		}

		/// <summary>
		/// The chart as it is shown, printed and copied (Edit > Copy on the Chart tab).
		/// </summary>
		internal Bitmap ChartPicture()
		{
			Bitmap bmp = new Bitmap(Math.Max(1, chart.Width), Math.Max(1, chart.Height));
			chart.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
			return bmp;
		}

		/// <summary>
		/// Prints the chart's picture under the program's report header (the strategy's results are
		/// marked hypothetical), with the print dialog and preview unless the settings hide them.
		/// </summary>
		public void Print()
		{
			using (Bitmap bmp = ChartPicture())
			{
				MainModule.Instance.PrintReport(Text, strategy != null, MyMainForm, data =>
				{
					data.SetData(PrintReport.fmtSymbol.Name, Symbol);
					data.SetData(PrintReport.fmtStrategy.Name, strategy == null ? "" : strategy.Name ?? "");
					data.SetData(PrintReport.fmtGraphic.Name, bmp);
				});
			}
		}
		#endregion

		#region Login and auto-trading state
		public void ShowLoggedInState(bool loggedIn)
		{
			lblStatus.ToolTipText = loggedIn ? "Logged in" : "Not logged in";
		}

		public void ShowAutoTradingState(AutoTradingMode mode)
		{
			lblState.ToolTipText = "Auto-Trading: " + mode;
		}
		#endregion

		#region Walk-forward host
		// Loads a symbol (or the data set) after results were read from a file.
		public void LoadResultsSymbol(DataSource ds, string symbol)
		{
			DataSource = ds;
			if (MyMainForm != null)
				MyMainForm.SelectTreeNode(ds, symbol, true);
			GoButtonPressed(symbol, false);
		}

		// Before a walk-forward run: the chart's trades are cleared.
		public void ClearResults()
		{
			PrimaryExecutor.Clear(true);
			performance = null;
			RefreshChart();
		}

		// After a walk-forward run: the out-of-sample trades now in the PrimaryExecutor are the
		// chart's results, drawn on the bars they were taken on.
		public void ShowWfoResults(List<Bars> barsList)
		{
			ShowBars(barsList);
			performance = new SystemPerformance(PositionSize, barsList, PrimaryExecutor.MasterPositions);
			ResultsFromWFO = true;
			UpdateTitle();
			RefreshChart();
		}

		// Runs the strategy on a window's in-sample range.
		public void RunInSample(WFODateRange range, DataSource ds, string symbol)
		{
			BarDataRange bdr = new BarDataRange();
			bdr.Range = BarRange.Fixed;
			bdr.StartDate = range.InSampleStartDate;
			bdr.EndDate = range.InSampleEndDate;
			DataRange = bdr;
			DataSource = ds;
			if (MyMainForm != null)
				MyMainForm.SynchDataRangeControl(this);
			GoButtonPressed(symbol, false);
		}

		// The executor's requests for another symbol's bars.
		public void LoadExternalSymbol(object sender, LoadSymbolEventArgs e)
		{
			LoadSymbol(barsLoader, DataSource, e);
		}

		public void LoadExternalSymbolFromDataSet(object sender, LoadSymbolFromDataSetEventArgs e)
		{
			LoadSymbol(barsLoader, DataSource, e);
		}

		// Another symbol's bars for a script: from the data source, or from the data set named.
		internal static void LoadSymbol(BarsLoader loader, DataSource dataSource, LoadSymbolEventArgs e)
		{
			LoadSymbolFromDataSetEventArgs fromSet = e as LoadSymbolFromDataSetEventArgs;
			DataSource ds = fromSet == null ? dataSource : MainModule.Instance.DataSources.FindDataSource(fromSet.DataSetName);
			if (ds != null)
				e.Bars = loader.GetData(ds, e.Symbol);
		}

		// The executor's requests for a combined strategy, by its ID.
		internal static void LookupStrategy(object sender, StrategyEventArgs e)
		{
			e.Strategy = MainModule.Instance.Strategies.LookupID(e.StrategyID);
		}

		// The value of a line drawn on the chart, by its name.
		public void GetTrendlineValue(object sender, TrendLineEventArgs e)
		{
			DrawingObject line = chart.DrawingObjects.Find(d => d.Name == e.Name);
			if (line != null)
				e.Value = line.ValueAt(e.Bar);
		}
		#endregion
	}
}
