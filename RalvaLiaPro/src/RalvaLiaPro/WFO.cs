/*
 * Runs a walk-forward optimization of the hosting chart's strategy and shows the results, a
 * parameter graph and the errors raised during runs. Initialize fills the method and scorecard
 * lists from saved settings. Begin snapshots the GUI values, the symbol and the DataSet, then a
 * background thread loads bars, splits the date axis into in-sample and out-of-sample windows,
 * optimizes each in-sample slice and runs its best parameters out of sample. The worker hands each
 * run to AfterRun on the window's thread through Invoke and the shared fields runException,
 * systemPerformance and waitingForUI. After the windows and a final "Current" window,
 * ExecuteOutOfSample replays every window through the chart's primary executor, and
 * OptimizationCompleted averages the efficiency, draws the graph and restores the parameters.
 * Saved result files can be reloaded, which rebuilds the rows and the out-of-sample positions the
 * same way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Drawing.Printing;

using RalvaLia;
using Dratefen.Components;

using Steema.TeeChart.Styles;

namespace RalvaLiaPro
{
	/// <summary>
	/// Walk-Forward Optimization control: settings, results, parameter graph and errors.
	/// </summary>
	public class WFO : System.Windows.Forms.UserControl, Dratefen.Components.ISettingsHost, RalvaLia.IOptimizationHost, RalvaLia.IPrintHost
	{
		/// <summary>
		/// Host chart that supplies the WealthScript, strategy, bars loader, position sizing and
		/// data range; it is set in Initialize, and nearly every member dereferences it, so
		/// Initialize must run before anything else.
		/// </summary>
		private ChartForm chartForm;
		private MainForm mainForm;

		/// <summary>
		/// Full history for each symbol, filled by LoadBars: one entry when a single symbol is
		/// selected, otherwise one per DataSet symbol. It is the source that every in-sample and
		/// out-of-sample slice is cut from.
		/// </summary>
		private List<Bars> barsList = new List<Bars>();
		/// <summary>
		/// The slices currently being optimized or tested; replaced for each window by
		/// CreateInSampleBars or RunOutOfSample.
		/// </summary>
		private List<Bars> slicedBars = new List<Bars>();
		/// <summary>
		/// An empty string means the whole DataSet is used. Copied from the main form at Estimate
		/// and Begin, and temporarily set to each symbol during raw-profit runs so that results and
		/// error rows carry that symbol's name.
		/// </summary>
		private string symbol = "";
		private StrategyScorecard scorecard;
		/// <summary>
		/// Per-run results of the window currently being optimized; cleared and given fresh metric
		/// names at the start of each OptimizeInSample call.
		/// </summary>
		private OptimizationResultList optimizationResults = new OptimizationResultList();
		/// <summary>
		/// The date windows with their in-sample and out-of-sample results; replaced by
		/// WFODateRangeCreator on each run or by a loaded file.
		/// </summary>
		private WFOResultList wfoResults = new WFOResultList();
		private Optimizer optimizer;
		/// <summary>
		/// Shared settings store, used with "WFO." keys by Initialize and SaveSettings and with
		/// optimizer-prefixed keys by the ISettingsHost members.
		/// </summary>
		private Dratefen.Components.SettingsManager settings = MainModule.Instance.Settings;
		/// <summary>
		/// True when the window type index is 0 ("Expanding"); every in-sample slice then starts at
		/// the first window's in-sample start date.
		/// </summary>
		private bool expandingWindow = true;
		/// <summary>
		/// Parameter values captured at Begin, written back in OptimizationCompleted.
		/// </summary>
		private List<double> savedParameterValues = new List<double>();
		private DataSource dataSource;
		private PositionSize posSize;
		/// <summary>
		/// Start and end of the single timed run that Estimate scales up.
		/// </summary>
		private DateTime estimateStart;
		private DateTime estimateEnd;
		/// <summary>
		/// Set by the Cancel button on the window's thread and polled by the worker loops between
		/// runs; also set when the date windows cannot be built.
		/// </summary>
		private bool cancelled;
		/// <summary>
		/// True when no single symbol was chosen; decides how reports, preferred values and
		/// double-click runs address the symbols.
		/// </summary>
		private bool multiSymbolMode;
		/// <summary>
		/// Values copied from the controls at Begin so the worker thread never reads the controls.
		/// highLow is 1 for "Highest" and -1 for "Lowest".
		/// </summary>
		private int intervals;
		private double outOfSample;
		private string metricName;
		private int highLow;
		/// <summary>
		/// Scorecard column headers filled by VerifyMetrics. AddResultRow assumes index i here
		/// names the value at index i of OptimizationResult.Results.
		/// </summary>
		private List<string> metricNames = new List<string>();
		private DateTime optimizeStart;
		/// <summary>
		/// Handshake flag: the worker sets it before invoking AfterRun and polls it every 10 ms;
		/// AfterRun clears it after storing the run's result.
		/// </summary>
		private bool waitingForUI;
		/// <summary>
		/// Exception from the last Execute call, or null; read by AfterRun to add an error row.
		/// </summary>
		private System.Exception runException;
		private SystemPerformance systemPerformance;
		/// <summary>
		/// Best parameter set of the current window; RunOutOfSample copies it into the strategy
		/// parameters and into the window.
		/// </summary>
		private List<double> bestParameterValues;
		/// <summary>
		/// Label under which FindBestMetric and FindResult look up the window's results, built by
		/// GetResultSymbol.
		/// </summary>
		private string resultSymbol;
		/// <summary>
		/// Average window efficiency in percent; NaN until a run or load completes without
		/// cancellation, and appended to printed titles.
		/// </summary>
		private double overallEfficiency;
		/// <summary>
		/// Chooses the completion message in OptimizationCompleted and is reset once that message
		/// is shown.
		/// </summary>
		private bool loadedFromFile = false;
		//Called from the WFOWindow
		public WFO()
		{
			// The control is not usable until Initialize has been called with the host chart.
			InitializeComponent();
		}

		#region IOptimizationHost Members
		/// <summary>
		/// Passes through the chart's WealthScript; btnBegin refuses to start when it is null.
		/// </summary>
		internal WealthScript WealthScript
		{
			get { return chartForm.WealthScript; }
		}

		/// <summary>
		/// Can be used by Optimization methods to access the ChartForm reference
		/// </summary>
		internal ChartForm ChartForm
		{
			get { return chartForm; }
		}

		internal MainForm MainForm
		{
			get { return mainForm; }
		}

		/// <summary>
		/// Initializes the control for the ChartForm that hosts it.
		/// </summary>
		/// <param name="hostChartForm"></param>
		internal void Initialize(ChartForm hostChartForm)
		{
			// Stored first because everything below reads the chart and main form.
			chartForm = hostChartForm;
			mainForm = hostChartForm.MyMainForm;

			// Defaults chosen before the saved settings are read: "Sliding" window and "Highest"
			// metric direction.
			cmbWindowType.SelectedIndex = 1;
			cmbHiLow.SelectedIndex = 0;

			SettingsManager sm = MainModule.Instance.Settings;

			// Friendly name of the last used method; "Exhaustive" when nothing is saved.
			string methodName = sm.Get("WFO.Method", "Exhaustive");

			//load all the optimization methods into one dropdown
			foreach (Optimizer opt in MainModule.Instance.Optimizers)
			{
				// A new instance is created from each registered optimizer's type and wired to
				// this control as host and print host. If no friendly name matches, nothing is
				// selected and optimizer stays null until the user picks a method.
				Optimizer instance = (Optimizer)MainModule.Instance.optimizerLoader.CreateInstance(opt.GetType());
				instance.Host = this;
				instance.PrintHost = this;

				cmbMethod.Items.Add(instance);

				// Selecting an item raises cmbMethod_SelectedIndexChanged, which makes it the
				// active optimizer.
				if (opt.FriendlyName == methodName)
					cmbMethod.SelectedItem = instance;
			}

			// The control's own executor borrows the chart's loaders and strategy name for every
			// run it performs.
			executor.BarsLoader = chartForm.barsLoader;
			executor.FundamentalsLoader = chartForm.fundamentalsLoader;
			executor.StrategyName = chartForm.Strategy.Name;

			scorecardLoader.Path = MainModule.Instance.AppPath;

			// Stays 0 when the saved scorecard name is not found, so the first scorecard is used.
			int indexInit = 0;
			string scorecardName = sm.Get("WFO.Scorecard", "Basic Scorecard");

			foreach (Type scType in this.scorecardLoader.Types)
			{
				StrategyScorecard sc = (StrategyScorecard)scorecardLoader.CreateInstance(scType);
				cmbScorecard.Items.Add(sc);

				if (sc.FriendlyName == scorecardName)
					indexInit = cmbScorecard.Items.Count - 1;
			}

			// Changing the index raises cmbScorecard_SelectedIndexChanged, which fills the metric
			// list before the saved metric index is applied below.
			cmbScorecard.SelectedIndex = indexInit;

			// Restores the saved values; the up-down controls allow 2 or more intervals and an
			// out-of-sample size of 10 to 50 in steps of 5.
			numIntervals.Value = sm.Get("WFO.Intervals", 5);

			numOOS.Value = sm.Get("WFO.OutOfSampleSize", 40);

			cmbWindowType.SelectedIndex = sm.Get("WFO.WindowType", 1);

			cmbHiLow.SelectedIndex = sm.Get("WFO.HighLow", 0);

			cmbMetric.SelectedIndex = sm.Get("WFO.Metric", 0);
		}

		private void cmbScorecard_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ReloadMetrics();
		}

		/// <summary>
		/// Rebuilds the metric list for the selected scorecard, taking the raw-profit or
		/// portfolio-simulation headers according to the chart's current sizing mode, and keeps the
		/// previous selection when its text still exists.
		/// </summary>
		public void ReloadMetrics()
		{
			if (cmbScorecard.SelectedItem != null)
			{
				scorecard = (StrategyScorecard)cmbScorecard.SelectedItem;

				//update the Metric ComboBox, save selection
				string selStr = cmbMetric.SelectedItem as string;
				// The previous selection text is read first because clearing the items drops it.
				cmbMetric.Items.Clear();

				IList<string> list;

				if (chartForm.posSize.PositionSize.RawProfitMode)
					list = scorecard.ColumnHeadersRawProfit;
				else
					list = scorecard.ColumnHeadersPortfolioSim;

				foreach (string s in list)
					cmbMetric.Items.Add(s);

				if (selStr != null)
				{
					if (cmbMetric.Items.IndexOf(selStr) >= 0)
						cmbMetric.SelectedIndex = cmbMetric.Items.IndexOf(selStr);
					else
					if (cmbMetric.Items.Count > 0)
						cmbMetric.SelectedIndex = 0;
				}

				// Covers the first fill, when there was no previous selection, so a metric is
				// always selected while the list is not empty.
				if (cmbMetric.SelectedIndex == -1)
					cmbMetric.SelectedIndex = 0;
			}
		}

		public void CreateTab(string text, UserControl userControl)
		{
		}

		/// <summary>
		/// Refreshes metricNames from the selected scorecard with the same header choice as
		/// ReloadMetrics, without touching the combo box.
		/// </summary>
		void VerifyMetrics()
		{
			metricNames.Clear();

			StrategyScorecard sc = cmbScorecard.SelectedItem as StrategyScorecard;

			IList<string> list;

			if (chartForm.posSize.PositionSize.RawProfitMode)
				list = sc.ColumnHeadersRawProfit;
			else
				list = sc.ColumnHeadersPortfolioSim;

			metricNames.Clear();

			foreach (string s in list)
				metricNames.Add(s);
		}

		public IList<string> MetricNames
		{
			get
			{
				// The static cross-thread check is switched off around the combo box read so the
				// list can be built from a thread other than the window's; the switch applies to
				// all controls while it is off.
				Control.CheckForIllegalCrossThreadCalls = false;
				VerifyMetrics();
				Control.CheckForIllegalCrossThreadCalls = true;
				return metricNames;
			}
		}

		public void Print(string title, ListView listView, bool bUseDefaultDisclosure)
		{
			Print(title, listView, null, bUseDefaultDisclosure);
		}

		public void Print(string title, Bitmap graphic, bool bUseDefaultDisclosure)
		{
			Print(title, null, graphic, bUseDefaultDisclosure);
		}

		//generic private dispatcher
		private void Print(string title, ListView listView, Bitmap bitmap, bool useDefaultDisclosure)
		{
			// Every printed title ends with the overall efficiency; before a completed run this
			// shows the text of NaN.
			title += Environment.NewLine + "Overall WFO Efficiency: " + overallEfficiency.ToString("N2") + "%";

			DataObject data = GetReportTemplate(title);

			// The list view and bitmap are stored under PrintReport's format names; only one of
			// them is passed by each public overload.
			if (listView != null)
				data.SetData(PrintReport.fmtListView.Name, listView);

			if (bitmap != null)
				data.SetData(PrintReport.fmtGraphic.Name, bitmap);

			PrintReport report = new PrintReport(data, useDefaultDisclosure);
			report.ShowPrintPreview = ShowPrintPreview();
			report.ShowPrintDialog = ShowPrintDialog();
			// Page settings come from the main form's defaults.
			report.PrintGraphicReport(_pageSettings);
		}

		private PageSettings _pageSettings
		{
			get { return mainForm.DefaultPageSettings; }
		}

		public PageSettings GetPageSettings()
		{
			return _pageSettings;
		}

		public bool ShowPrintDialog()
		{
			// Both flags are inverted from "Hide" settings, so the dialog and preview show unless
			// a setting hides them.
			return !MainModule.Instance.Settings.Get("HidePrintDialog", false);
		}

		public bool ShowPrintPreview()
		{
			return !MainModule.Instance.Settings.Get("HidePrintPreview", false);
		}

		/// <summary>
		/// Builds the report header data: application name, title, symbol or DataSet name, strategy
		/// and a details line with fields joined by " | ".
		/// </summary>
		public DataObject GetReportTemplate(string title)
		{
			DataObject dataObject = new DataObject();
			string sep = " | ";

			dataObject.SetData(RalvaLia.PrintReport.fmtBaseTitle.Name, MainModule.Instance.AuthProvider.ApplicationName);
			dataObject.SetData(RalvaLia.PrintReport.fmtTitle.Name, title);
			// In multi-symbol mode there is no single symbol, so the DataSet name is used instead.
			// Before any run or load barsList is empty and the chart's symbol is used.
			if (multiSymbolMode)
				dataObject.SetData(RalvaLia.PrintReport.fmtSymbol.Name, dataSource.Name);
			else
				dataObject.SetData(RalvaLia.PrintReport.fmtSymbol.Name, barsList.Count > 0 ? barsList[0].Symbol : ChartForm.Symbol);

			if (chartForm.Strategy != null)
				dataObject.SetData(RalvaLia.PrintReport.fmtStrategy.Name, chartForm.Strategy.Name);

			StringBuilder details = new StringBuilder();

			details.Append("Optimizer: ");
			// Requires an optimizer to be selected, and scorecard below requires ReloadMetrics to
			// have run.
			details.Append(optimizer.FriendlyName);
			details.Append(sep);

			details.Append("Parameters: ");
			if (WealthScript != null)
			{
				bool first = true;
				foreach (StrategyParameter sp in WealthScript.Parameters)
				{
					if (!first)
						details.Append(", ");

					details.Append(sp.Name);
					first = false;
				}
			}
			details.Append(sep);

			details.Append("Scorecard: ");
			details.Append(scorecard.FriendlyName);
			details.Append(sep);

			// Splits the details into a method line and a sizing and data line.
			details.AppendLine();

			// posSize and dataSource are captured when Estimate or Begin is clicked. If neither has
			// run yet, the chart's current sizing and DataSet are used so the report can still be built.
			if (posSize == null)
				posSize = ChartForm.PositionSize;
			if (dataSource == null)
				dataSource = ChartForm.DataSource;

			if (posSize.RawProfitMode)
				details.Append("Raw Profit Mode");
			else
			{
				details.Append("Portfolio Simulation");
				details.Append(sep);
				details.Append("Starting Capital: ");
				details.Append(posSize.StartingCapital.ToString("C"));
			}
			details.Append(sep);

			details.Append("Scale: ");
			details.Append(dataSource.BarDataScale.ToString());
			details.Append(sep);

			details.Append("Data Range: ");
			// Taken from the chart's current range control, which can differ from the range used
			// by the run.
			details.Append(chartForm.barRange.DataRange.Text);
			details.Append(sep);

			details.Append("Position Sizing: ");
			details.Append(posSize.Text);

			// Bar count and last bar date appear only for a single symbol after bars are loaded;
			// intraday bars add the time, so a daily last bar prints only the date.
			if (!multiSymbolMode && barsList.Count > 0)
			{
				Bars bars = barsList[0];

				details.Append(sep);
				details.Append("Bars: ");
				details.Append(bars.Count.ToString());

				int lastIndex = bars.Count - 1;
				string lastDate = bars.Date[lastIndex].ToShortDateString();
				if (bars.IsIntraday)
					lastDate = lastDate + " " + bars.Date[lastIndex].ToShortTimeString();

				details.Append(sep);
				details.Append("Last Bar date: ");
				details.Append(lastDate);
			}

			dataObject.SetData(RalvaLia.PrintReport.fmtDetails.Name, details.ToString());

			return dataObject;
		}

		private void cmbMethod_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Makes the selected item the active optimizer, gives it the chart's WealthScript and
			// strategy, loads its own settings through this control's prefixed keys and then
			// initializes it.
			optimizer = cmbMethod.SelectedItem as Optimizer;

			if (optimizer != null)
			{
				lblDescription.Text = optimizer.Description;
				optimizer.WealthScript = WealthScript;
				optimizer.Strategy = chartForm.Strategy;

				ICustomSettings cs = optimizer as ICustomSettings;

				// The Settings button is usable only for optimizers implementing ICustomSettings,
				// which btnSettings_Click depends on.
				if (cs != null)
				{
					btnSettings.Enabled = true;
					cs.ReadSettings(this);
				}
				else
					btnSettings.Enabled = false;

				optimizer.Initialize();
				UpdateRunsRequired();
			}
		}

		/// <summary>
		/// Shows NumberOfRuns × symbol count × (intervals + 1), the extra interval being the
		/// Current window. Example: 100 runs on a DataSet of 10 symbols with 5 intervals needs 100
		/// × 10 × 6 = 6000 runs.
		/// </summary>
		internal void UpdateRunsRequired()
		{
			int symbolCount = 1;

			// The symbol count is used only when the main form has no symbol selected and the
			// chart has a DataSet.
			if (chartForm.MyMainForm.Symbol == "" && chartForm.DataSource != null)
				symbolCount = chartForm.DataSource.Symbols.Count;

			lblRunsRequired.Text = "Runs Required: " + (optimizer.NumberOfRuns * symbolCount * ((int)numIntervals.Value + 1));
		}

		private void LoadBars()
		{
			// Applies the chart's data range to the loader and its sizing to the executor before
			// reloading every symbol into barsList.
			BarDataRange bdr = chartForm.barRange.DataRange;
			bdr.ConfigureBarsLoader(executor.BarsLoader);
			executor.PosSize = chartForm.posSize.PositionSize;

			barsList.Clear();

			if (symbol == "")
			{
				foreach (string s in dataSource.Symbols)
				{
					LoadSymbol(s);
				}
			}
			else
			{
				LoadSymbol(symbol);
			}
		}

		private void LoadSymbol(string symbolName)
		{
			// The bars come from the chart's DataSource, while the symbol names come from the
			// captured dataSource.
			barsList.Add(chartForm.barsLoader.GetData(chartForm.DataSource, symbolName));
		}

		/// <summary>
		/// Times one full strategy execution on a background thread and scales it up in
		/// EstimateCompleted.
		/// </summary>
		private void btnEstimate_Click(object sender, System.EventArgs e)
		{
			if (chartForm.DataSource == null)
			{
				MessageBox.Show("Please click a DataSet or Symbol in the Tree to Estimate.");
				return;
			}

			//take care to copy these variables here, before the estimate begins, so
			//any Symbol changes by the user will not be propogated until all estimates are complete
			symbol = mainForm.Symbol;
			dataSource = mainForm.DataSource;
			posSize = chartForm.posSize.PositionSize;

			//carry on with the calculation
			btnEstimate.Enabled = false;
			btnBegin.Enabled = false;
			// A background thread keeps the window responsive and does not keep the process alive
			// on exit.
			System.Threading.Thread thr = new System.Threading.Thread(new ThreadStart(CalcOptSpeed));
			thr.IsBackground = true;
			thr.Start();
		}

		/// <summary>
		/// Runs on the worker thread. The timer starts after the first load, so the measured span
		/// covers the second load, one execution and the hand-back to the window's thread.
		/// </summary>
		private void CalcOptSpeed()
		{
			LoadBars();
			estimateStart = DateTime.Now;
			LoadBars();

			executor.ApplySettings(MainModule.Instance.Executor);
			executor.PosSize = chartForm.posSize.PositionSize;

			// A failing execution is ignored so an estimate is still shown.
			try
			{
				executor.DataSet = dataSource;
				executor.Execute(optimizer.Strategy, WealthScript, null, barsList, false);
			}
			catch
			{
				//ignore
			}

			// Cached data is dropped after the timed run, as after every run elsewhere in this
			// control.
			foreach (Bars bars in barsList)
				bars.Cache.Clear();

			//return control to the Main Form
			this.Invoke(new UIUpdateDelegate(EstimateCompleted));
		}

		/// <summary>
		/// Scales the timed run by NumberOfRuns and by the interval count. Example: a 2 second run
		/// with 500 runs and 5 intervals gives 5000 seconds, shown as "1 hours 23 min 20 sec".
		/// </summary>
		private void EstimateCompleted()
		{
			btnEstimate.Enabled = true;
			btnBegin.Enabled = true;
			estimateEnd = System.DateTime.Now;
			System.TimeSpan timeSpan = estimateEnd - estimateStart;
			double runs = optimizer.NumberOfRuns;
			long ticks = timeSpan.Ticks;
			ticks *= (long)runs;
			ticks *= (int)numIntervals.Value;
			timeSpan = new TimeSpan(ticks);

			// Estimates are shown only when there are fewer than 1,000,000 runs.
			if (runs < 1000000)
				lblEstimate.Text = FormatTimeSpan(timeSpan);
			else
				lblEstimate.Text = "Too many Runs";
		}

		/// <summary>
		/// Days appear only from one whole day, hours when there are days or hours, minutes for any
		/// span above zero, and seconds always. Example: 45 seconds gives "0 min 45 sec", a zero
		/// span gives "0 sec".
		/// </summary>
		private string FormatTimeSpan(TimeSpan timeSpan)
		{
			string text = "";

			if (timeSpan.TotalDays >= 1)
			{
				text = timeSpan.Days + " days ";
			}
			if (timeSpan.TotalDays >= 1 || timeSpan.Hours > 0)
			{
				text = text + timeSpan.Hours + " hours ";
			}
			if (timeSpan.TotalHours > 0 || timeSpan.Minutes > 0)
			{
				text = text + timeSpan.Minutes + " min ";
			}
			text = text + timeSpan.Seconds + " sec";
			return text;
		}

		#endregion

		/// <summary>
		/// Prefixes every key with the active optimizer's friendly name, so optimizers keep
		/// separate settings; for an optimizer named X, key "Runs" is stored as "X.Runs". Requires
		/// an optimizer to be selected.
		/// </summary>
		private string SettingsKey(string key)
		{
			return optimizer.FriendlyName + "." + key;
		}

		#region ISettingsHost Members

		/// <summary>
		/// Each ISettingsHost member forwards to the shared settings store with the prefixed key.
		/// </summary>
		public bool ContainsKey(string key)
		{
			return settings.ContainsKey(SettingsKey(key));
		}

		public String Get(string key, String defaultValue)
		{
			return settings.Get(SettingsKey(key), defaultValue);
		}

		public void Set(string key, String value)
		{
			settings.Set(SettingsKey(key), value);
		}

		public bool Get(string key, bool defaultValue)
		{
			return settings.Get(SettingsKey(key), defaultValue);
		}

		public void Set(string key, bool value)
		{
			settings.Set(SettingsKey(key), value);
		}

		public Color Get(string key, Color defaultValue)
		{
			return settings.Get(SettingsKey(key), defaultValue);
		}

		public void Set(string key, Color color)
		{
			settings.Set(SettingsKey(key), color);
		}

		public int Get(string key, int defaultValue)
		{
			return settings.Get(SettingsKey(key), defaultValue);
		}

		public void Set(string key, int value)
		{
			settings.Set(SettingsKey(key), value);
		}

		public double Get(string key, double defaultValue)
		{
			return settings.Get(SettingsKey(key), defaultValue);
		}

		public void Set(string key, double value)
		{
			settings.Set(SettingsKey(key), value);
		}

		public DateTime Get(string key, DateTime defaultValue)
		{
			return settings.Get(SettingsKey(key), defaultValue);
		}

		public void Set(string key, DateTime value)
		{
			settings.Set(SettingsKey(key), value);
		}

		public bool Get(Form form, string key)
		{
			return settings.Get(form, SettingsKey(key));
		}

		public void Set(Form form, string key)
		{
			settings.Set(form, SettingsKey(key));
		}

		public Font Get(string key, Font defaultFont)
		{
			return settings.Get(SettingsKey(key), defaultFont);
		}

		public void Set(string key, Font value)
		{
			settings.Set(SettingsKey(key), value);
		}

		#endregion
		 
		/// <summary>
		/// Does nothing when no optimizer is selected.
		/// </summary>
		internal void RefreshViews()
		{
			if (optimizer != null)
			{
				optimizer.RefreshViews();
			}
		}

		/// <summary>
		/// Shows the optimizer's own settings control in a dialog; on OK the changes are applied,
		/// saved under the optimizer's prefix and the run count is refreshed.
		/// </summary>
		private void btnSettings_Click(object sender, EventArgs e)
		{
			OptimizerSettings frm = new OptimizerSettings();
			ICustomSettings cs = optimizer as ICustomSettings;
			UserControl ui = cs.GetSettingsUI();
			frm.AddUserControl(ui);

			if (frm.ShowDialog(this.chartForm) == DialogResult.OK)
			{
				cs.ChangeSettings(ui);
				cs.WriteSettings(this);
				UpdateRunsRequired();
			}
		}

		/// <summary>
		/// Prepares and starts a walk-forward run; every GUI value the worker needs is copied here,
		/// because the worker thread does not read the controls.
		/// </summary>
		private void btnBegin_Click(object sender, System.EventArgs e)
		{
			// Refreshes metricNames first so it matches the scorecard whose columns are built
			// below.
			VerifyMetrics();

			//verify the WealthScript property of the Optimizer
			if (WealthScript == null)
			{
				MessageBox.Show("Could not optimize this Strategy, please check for errors in the Strategy.");
				return;
			}

			optimizer.WealthScript = WealthScript;

			//save the parameter values
			savedParameterValues.Clear();

			foreach (StrategyParameter sp in WealthScript.Parameters)
			{
				savedParameterValues.Add(sp.Value);
			}

			//take care to capture the GUI settings here, before the optimization begins
			intervals = (int)numIntervals.Value;
			outOfSample = (double)numOOS.Value;
			metricName = (string)cmbMetric.SelectedItem;
			highLow = (cmbHiLow.SelectedIndex == 0 ? 1 : -1);
			expandingWindow = (cmbWindowType.SelectedIndex == 0);

			//carry on with the calculation
			optimizationResults.StrategyID = chartForm.Strategy.ID.ToString();
			optimizationResults.Scorecard = scorecard.FriendlyName;
			optimizationResults.OptimizationMethod = optimizer.FriendlyName;

			// The error list is cleared even if the DataSet check below stops the run.
			lvErrors.Items.Clear();

			if (chartForm.DataSource == null)
			{
				MessageBox.Show("Please click a DataSet or Symbol in the Tree to optimize on.");
				return;
			}

			optimizationResults.Clear();

			// Starts a list view update (BeginUpdate) that OptimizationCompleted ends, which is
			// why the "No" path below calls EndUpdate itself.
			SetupResultColumns();

			//verify the number of runs required
			if (optimizer.NumberOfRuns > 10000)
			{
				DialogResult dr = MessageBox.Show(
					"This Optimization requires a large number of runs and the potential for significant processing time.  Continue anyway?",
					"Optimization",
					MessageBoxButtons.YesNo
					);

				if (dr == DialogResult.No)
				{
					lvResults.EndUpdate();
					return;
				}
			}

			//reset the Cancel button state
			cancelled = false;
			this.Cursor = Cursors.WaitCursor;

			//verify the Symbol, DataSet and PosSize variables here, before the optimization begins
			symbol = mainForm.Symbol;
			dataSource = mainForm.DataSource;
			posSize = chartForm.posSize.PositionSize;

			// The same empty-symbol test drives the multi-symbol behavior of reports, preferred
			// values and double-click runs.
			multiSymbolMode = (symbol == "");

			//get the initial counts of the optimization and set button states
			progOpt.Value = 0;

			// Progress counts runs × (intervals + 1); multi-symbol raw-profit runs multiply by the
			// symbol count. Example: 200 runs, 5 intervals, 8 symbols gives 200 × 6 × 8 = 9600. If
			// computing or assigning the value throws, the previous maximum stays.
			try
			{
				//+1 for the Out of Sample run after each walk forward is complete
				progOpt.Maximum = (int)optimizer.NumberOfRuns * (intervals + 1);

				//if doing a Multi-Symbol Raw Profit walk-foward, multiply by the count of Symbols
				if ( (chartForm.posSize.PositionSize.RawProfitMode) && (symbol == ""))
					progOpt.Maximum = progOpt.Maximum * dataSource.Symbols.Count;
			}
			catch
			{
			}

			btnBegin.Enabled = false;
			btnCancel.Enabled = true;
			// While set, printing the parameter graph is refused.
			chartForm.IsOptimizing = true;
			btnEstimate.Enabled = false;
			lblWFEfficiency.Text = "";

			this.ChartForm.ClearResults();

			// AfterRun measures elapsed and remaining time from this moment.
			optimizeStart = System.DateTime.Now;
			System.Threading.Thread thr = new System.Threading.Thread(new ThreadStart(OptimizeThread));
			thr.IsBackground = true;
			thr.Start();
		}

		/// <summary>
		/// Worker thread body: builds the windows, optimizes and tests each one, optimizes the
		/// Current window, replays the out-of-sample ranges and finally hands control back through
		/// OptimizationCompleted.
		/// </summary>
		private void OptimizeThread()
		{
			//create the full range of historical data for this "file"
			LoadBars();

			//create a Sychronized Bar Iterator to recover full dates
			SynchronizedBarIterator sbi = new SynchronizedBarIterator(barsList);

			List<DateTime> dtList = new List<DateTime>();
			dtList.Add(sbi.Date);

			while (sbi.Next())
				dtList.Add(sbi.Date);

			try
			{
				//find the start & end dates and allocate the out-of-sample windows
				wfoResults = WFODateRangeCreator.CalculateDateRange(
					dtList,
					intervals,
					outOfSample
					);
			}
			catch (ArgumentException e)
			{
				MessageBox.Show(e.Message);
				cancelled = true;	//cancel flag will now execute
				this.Invoke(new UIUpdateDelegate(OptimizationCompleted));
				return;
			}

			//tell the executor to use the Main executor settings, since we can't set all the individual settings
			//ourselves (curiously, not the date range)
			executor.ApplySettings(MainModule.Instance.Executor);
			//and the Position Size from the current window
			executor.PosSize = chartForm.posSize.PositionSize;

			//create an In-Sample & Out-of-Sample result for each interval, resulting several "smaller" WFO configurations
			foreach (WFODateRange dr in wfoResults.Results)
			{
				//create the sliced set of historical data based on expanding or rolling window
				slicedBars = CreateInSampleBars(dr);
				//find the best parameter set for the In-Sample window
				OptimizeInSample(dr);

				if (!cancelled)
				{
					//create an appropriate "symbol" text for the optimization result
					resultSymbol = GetResultSymbol();

					//this is the best parameter metric
					bestParameterValues = optimizationResults.FindBestMetric(resultSymbol, metricName, highLow);
					//find the performance metrics associated with that parameter metric
					dr.InSampleResult = optimizationResults.FindResult(resultSymbol, bestParameterValues);

					//run the Out-of-Sample window with the best parameter values
					RunOutOfSample(dr);

					//Use the "outbox" method (invoke) to update the GUI safely from this thread
					this.Invoke(new RangeUpdateDelegate(AddResultRow), new object[] { dr });
				}
			}

			//implement the "Current" run
			if (!cancelled)
			{
				//create a dummy WFODateRange
				if (wfoResults.Results.Count > 0)
				{
					WFODateRange wfoCur = new WFODateRange();
					wfoResults.CurrentResult = wfoCur;
					wfoCur.IsCurrent = true;

					//determine a starting date for the window
					int startIndex = dtList.Count - 1;

					wfoCur.InSampleEndDate = dtList[startIndex];

					// Example: 1000 dates and a window size of 600 give a start index of 999 − 600
					// = 399, clamped to 0 when the history is shorter.
					startIndex = startIndex - (wfoResults.Results[0].InSampleWindowSize);

					if (startIndex < 0)
						startIndex = 0;

					wfoCur.InSampleStartDate = dtList[startIndex];

					// In expanding mode CreateInSampleBars still starts this slice at the first
					// window's start date.
					slicedBars = CreateInSampleBars(wfoCur);
					OptimizeInSample(wfoCur);

					if (!cancelled)
					{
						//create an appropriate "symbol" text for the optimization result
						resultSymbol = GetResultSymbol();

						//this is the best parameter metric
						bestParameterValues = optimizationResults.FindBestMetric(resultSymbol, metricName, highLow);
						//find the In-Sample performance metrics associated with that parameter metric
						wfoCur.InSampleResult = optimizationResults.FindResult(resultSymbol, bestParameterValues);

						// Set here because RunOutOfSample, which fills the best values for the
						// other windows, is not called for the Current window.
						wfoCur.BestParameterValues = bestParameterValues;

						//Use the "outbox" method (invoke) to update the GUI safely from this thread
						this.Invoke(new RangeUpdateDelegate(AddResultRow), new object[] { wfoCur });
					}
				}

				// Runs whenever the run was not canceled, even when no windows were created.
				ExecuteOutOfSample();
			}

			//Use the "outbox" method (invoke) to update the GUI safely from this thread
			this.Invoke(new UIUpdateDelegate(OptimizationCompleted));
		}

		/// <summary>
		/// Cuts each symbol's full history to the window's in-sample range; in expanding mode every
		/// slice starts at the first window's start, in sliding mode at the window's own start.
		/// </summary>
		private List<Bars> CreateInSampleBars(WFODateRange range)
		{
			List<Bars> list = new List<Bars>();

			//"slice" the historical data to the correct parameters
			foreach (Bars bars in barsList)
			{
				//select the start date - in "Expanding" mode, use the first range
				//remember, each slice of In-Sample data must use the same starting date
				DateTime startDate = range.InSampleStartDate;

				if (expandingWindow)
					startDate = wfoResults.Results[0].InSampleStartDate;

				//select an In-Sample set of historical data up to the In-Sample end date
				list.Add(bars.CreateBarsInDateRange(startDate, range.InSampleEndDate));
			}

			return list;
		}

		/// <summary>
		/// A selected symbol is its own label; in multi-symbol mode raw-profit results use
		/// "(Average)" and portfolio results use the DataSet name in parentheses, the same label
		/// CreateOptimizationResult gives portfolio runs.
		/// </summary>
		private string GetResultSymbol()
		{
			string label = symbol;

			//setup the appropriate "symbol" text for the OptimizationResult
			if (label == "")
			{
				if (posSize.RawProfitMode)
					label = "(Average)";
				else
					label = "(" + dataSource.Name + ")";
			}

			return label;
		}

		//for this routine we are back to using the ChartForm's PrimaryExecutor and re-creating the MasterPositions List
		//only the "best" parameters of each Out-of-Sample range are used
		private void ExecuteOutOfSample()
		{
			TradingSystemExecutor primary = this.ChartForm.PrimaryExecutor;
			primary.Clear(false);
			//we have to copy the settings here
			executor.ExceptionEvents = true;
			PositionSize savedPosSize = executor.PosSize;
			// Sizing is replaced by a SharesModel sizing for the replay; the finally block
			// restores the saved sizing and switches the date restriction and exception events off
			// even if a run throws.
			executor.PosSize = new PositionSize(PosSizeMode.SharesModel, 1);

			try
			{
				//iterate all the ranges
				foreach (WFODateRange range in wfoResults.Results)
				{
					//set the date range for the execution
					executor.ApplyWFODateRange = true;
					executor.WFOStartDate = range.OutOfSampleStartDate;
					executor.WFOEndDate = range.OutOfSampleEndDate;

					//clear the executor's (persistent) MasterPositions list
					executor.Clear(false);
					//add all the MasterPositions accumulated by the PrimaryExecutor
					executor.MasterPositions.AddRange(primary.MasterPositions);

					//remove the latest copy of the data from the cache(s)
					foreach (Bars bars in barsList)
						bars.Cache.Clear();

					//change the parameter values
					for (int index = 0; index < WealthScript.Parameters.Count; index++)
					{
						// Requires each window's BestParameterValues to hold one value per
						// strategy parameter, in parameter order.
						WealthScript.Parameters[index].Value = range.BestParameterValues[index];
					}

					//apply the overall strategy with the new "best" settings, to the original Chart
					//in this routine we are applying nested date range restrictions on the original data
					executor.Execute(optimizer.Strategy, WealthScript, this.ChartForm.Bars, barsList, true);

					//recover the MasterPositions List
					primary.MasterPositions.Clear();
					primary.MasterPositions.AddRange(executor.MasterPositions);
				}
			}
			finally
			{
				executor.ApplyWFODateRange = false;
				executor.ExceptionEvents = false;
				executor.PosSize = savedPosSize;
			}
		}

		/// <summary>
		/// Optimizes one window. Each run is executed here and passed to AfterRun, which stores the
		/// result; NextRun then receives that last stored result and returns false when the method
		/// has no more runs.
		/// </summary>
		private void OptimizeInSample(WFODateRange range)
		{
			optimizationResults.Clear();

			foreach (string name in metricNames)
				optimizationResults.Names.Add(name);

			//note that the Positions created aren't scaled here, which is also consistent with the normal Optimization
			if (executor.PosSize.RawProfitMode)
			{
				string savedSymbol = symbol;

				foreach(Bars bars in slicedBars)
				{
					if (!cancelled)
					{
						// symbol is set per symbol so AfterRun labels results and error rows with
						// it, and restored after the loop so GetResultSymbol sees the original
						// value.
						symbol = bars.Symbol;

						optimizer.FirstRun();

						while (!cancelled)
						{
							List<RalvaLia.Bars> onebar = new List<RalvaLia.Bars>();
							onebar.Add(bars);
							runException = null;

							try
							{
								executor.DataSet = dataSource;
								executor.Execute(optimizer.Strategy, WealthScript, null, onebar, false);
							}
							catch (Exception ex)
							{
								runException = ex;
							}

							systemPerformance = executor.Performance;

							// The flag must be set before Invoke; the worker then waits until
							// AfterRun has added the result that NextRun reads.
							waitingForUI = true;

							this.Invoke(new UIUpdateDelegate(AfterRun));

							//wait for message to return
							while (waitingForUI)
							{
								System.Threading.Thread.Sleep(10);
							}

							// Cached data is dropped after every run so the next parameter set
							// starts fresh.
							bars.Cache.Clear();

							//setup for next run
							if (!optimizer.NextRun(systemPerformance, optimizationResults.Results[optimizationResults.Results.Count - 1])) break;
						}
					}
				}

				symbol = savedSymbol;
			}
			else
			{
				//standard optimization
				optimizer.FirstRun();

				while (!cancelled)
				{
					runException = null;

					try
					{
						executor.DataSet = dataSource;
						executor.Execute(optimizer.Strategy, WealthScript, null, slicedBars, false);
					}
					catch (Exception ex)
					{
						runException = ex;
					}

					systemPerformance = executor.Performance;

					//save the results - standardized optimization use SystemPerformance.Name as the Symbol string
					//in OptimizationResult.ResultsString
					waitingForUI = true;

					// An exception during the hand-off clears the flag so the loop cannot wait
					// forever.
					try
					{
						this.Invoke(new UIUpdateDelegate(AfterRun));

						//wait for message to return
						while (waitingForUI)
						{
							System.Threading.Thread.Sleep(10);
						}
					}
					catch
					{
						//ThreadAbortException can occur when canceling an optimization - trap it here
						waitingForUI = false;
					}

					//setup for next run
					foreach (Bars bars in slicedBars)
					{
						bars.Cache.Clear();
					}

					if (!optimizer.NextRun(systemPerformance, optimizationResults.Results[optimizationResults.Results.Count - 1]))
						break;
				}
			}
		}

		/// <summary>
		/// Cuts the out-of-sample range from the full history, sets the window's best parameters on
		/// the strategy and records them in the window, then runs them.
		/// </summary>
		internal void RunOutOfSample(WFODateRange range)
		{
			slicedBars = new List<Bars>();

			//create the out-of-sample set of historical data: from dateOut to dateEnd
			foreach (Bars bars in barsList)
			{
				slicedBars.Add(bars.CreateBarsInDateRange(range.OutOfSampleStartDate, range.OutOfSampleEndDate));
			}

			range.BestParameterValues.Clear();

			//change the parameter values
			for (int index = 0; index < WealthScript.Parameters.Count; index++)
			{
				WealthScript.Parameters[index].Value = bestParameterValues[index];
				range.BestParameterValues.Add(bestParameterValues[index]);
			}

			// Raw-profit mode runs each symbol alone and stores the average result as the window's
			// out-of-sample result; symbols whose run throws are skipped.
			if(executor.PosSize.RawProfitMode)
			{
				//raw profit, do all Symbols to mimic the RP mode optimization, do not perform portfolio-level backtest on this range
				//create new results list
				OptimizationResultList symbolResults = new OptimizationResultList();
				string savedSymbol = symbol;

				foreach (Bars bars in slicedBars)
				{
					List<Bars> onebar = new List<Bars>();
					onebar.Add(bars);

					try
					{
						symbol = bars.Symbol;
						executor.DataSet = dataSource;
						executor.Execute(optimizer.Strategy, WealthScript, null, onebar, false);

						systemPerformance = executor.Performance;

						//create a new result
						symbolResults.Add(CreateOptimizationResult());
					}
					catch
					{
					}
				}

				symbol = savedSymbol;

				//Replicate the results of the Raw Profit Optimization - this way we can list the Scorecard results
				//by average into the WFOResults, just as we do in the optimization
				if (symbolResults.AverageResultList != null)
				{
					// The window keeps its previous out-of-sample result when no symbol produced
					// one.
					if (symbolResults.AverageResultList.Results.Count > 0)
						range.OutOfSampleResult = symbolResults.AverageResultList.Results[0];	//only the average has one item added
				}
			}
			else
			{
				//standard optimization
				runException = null;

				// In standard mode a failing run also leaves the previous out-of-sample result in
				// place.
				try
				{
					executor.DataSet = dataSource;
					executor.Execute(optimizer.Strategy, WealthScript, null, slicedBars, false);
					systemPerformance = executor.Performance;

					//create a new result
					range.OutOfSampleResult = CreateOptimizationResult();
				}
				catch
				{
				}
			}
		}

		//This delegate method is called with every single run in an optimization
		//this causes it to be multi-thread safe
		private void AfterRun()
		{
			System.Windows.Forms.ListViewItem errorItem = null;

			if (runException != null)
			{
				errorItem = AddErrorItem(runException, this.symbol);
			}

			System.TimeSpan elapsed = System.DateTime.Now - optimizeStart;
			lblTimeElapsed.Text = FormatTimeSpan(elapsed);
			long elapsedTicks = elapsed.Ticks;
			double done = (double)progOpt.Value / progOpt.Maximum;
			double left = 1 - done;
			double scale = done > 0 ? 1 / done : 0;
			long totalTicks = (long)(elapsedTicks * scale);
			long remainingTicks = (long)(totalTicks * left);
			lblTimeRemaining.Text = FormatTimeSpan(new TimeSpan(remainingTicks));

			if (!lblElaped.Visible)
			{
				lblElaped.Visible = true;
				lblTimeElapsed.Visible = true;
				lblRemaining.Visible = true;
				lblTimeRemaining.Visible = true;
			}

			// Stepping past the progress maximum throws and is ignored.
			try
			{
				progOpt.Value += 1;
				progOpt.Refresh();
			}
			catch
			{
			}

			//update the results list
			OptimizationResult or = CreateOptimizationResult();
			// The result is added before the flag is cleared, so the worker's NextRun call sees
			// it.
			optimizationResults.Add(or);

			if (errorItem != null)
				//finish the Optimization Error ListView here
				errorItem.Tag = or;

			//turn off the delegate synchronization lock
			waitingForUI = false;
		}

		//This routine builds an OptimizationResult from the subitems of a "dummy" ListViewItem
		//filled by the Scorecard. The column Tag tells whether a column holds a number or a currency value.
		private OptimizationResult CreateOptimizationResult()
		{
			OptimizationResult result;
			int j;
			ColumnHeader columnHeader;
			string label, kind, text;
			double d;
			ListViewItem row;

			// Multi-symbol portfolio runs are labelled with the DataSet name in parentheses;
			// raw-profit runs have symbol set to the current symbol.
			label = (symbol == "" ? "(" + dataSource.Name + ")" : symbol);

			row = lvDummy.Items.Add(label);

			//populate a "dummy" ListViewItem with the calculated results
			scorecard.PopulateScorecard(row, systemPerformance);

			result = new OptimizationResult(label);

			//add the parameter values
			foreach (StrategyParameter sp in WealthScript.Parameters)
				result.ParameterValues.Add(sp.Value);

			//the total profit is passed in here, calculated precisely because it's the sorting column
			result.AverageProfitAcrossTotalTimeSpan = systemPerformance.Results.AverageProfitAcrossTotalTimeSpan;

			//go through each "subitem" in the listviewitem (these are the scorecard columns) and
			//add its value to the OptimizationResult
			for (j = 1; j < lvDummy.Columns.Count; j++)
			{
				try
				{
					columnHeader = lvDummy.Columns[j];
					kind = columnHeader.Tag as string;	//N = number; C = currency
					d = 0;

					//subitems are in the same order as the columns, so the indexers
					//are the same
					text = row.SubItems[j].Text;

					// Unparsable text yields 0, a missing subitem yields 0 through the outer
					// catch, and columns whose Tag is neither "N" nor "C" add nothing.
					if (kind == "N")
					{
						//parse it
						try
						{
							d = double.Parse(text, NumberStyles.Number);
						}
						catch{}
						
						result.Results.Add(d);
					}
					else if (kind == "C")
					{
						//parse it
						try
						{
							d = double.Parse(text, NumberStyles.Currency);
						}
						catch{}

						result.Results.Add(d);
					}
				}
				catch
				{
					//gets caught here if there is no column
					result.Results.Add(0);
				}
			}

			return result;
		}

		/// <summary>
		/// Adds one results row; its Tag holds the window, which the context menu and double-click
		/// read back.
		/// </summary>
		private void AddResultRow(WFODateRange range)
		{
			int index;

			int count = lvResults.Items.Count;
			ListViewItem viewItem;
			viewItem = lvResults.Items.Add(count + 1 + "");

			viewItem.Tag = range;
			viewItem.UseItemStyleForSubItems = false;	//To use color coded efficient results

			//add the intervals
			DateTime dt;
			dt = range.InSampleStartDate;

			//in expanding mode, always start at the first date range when creating intervals
			if (expandingWindow)
				dt = wfoResults.Results[0].InSampleStartDate;

			string text;

			text = dt.ToShortDateString() + " to " + range.InSampleEndDate.ToShortDateString();
			viewItem.SubItems.Add(text);

			//for the Current window don't add an out-of-sample date range
			if (!range.IsCurrent)
			{
				dt = range.OutOfSampleStartDate;
				text = dt.ToShortDateString();
			  text += " to ";
				dt = range.OutOfSampleEndDate;
			  text += dt.ToShortDateString();
				viewItem.SubItems.Add(text);

				//add the efficiency
				double efficiency = range.WFOEfficiency * 100;
				ListViewItem.ListViewSubItem efficiencyItem = viewItem.SubItems.Add(efficiency.ToString("N2"));

				//color the text
				if (efficiency >= 50)
					efficiencyItem.ForeColor = Color.Green;
				else
					efficiencyItem.ForeColor = Color.Red;
			}
			else
			{
				// The Current row gets two empty cells so its parameter and metric values stay
				// under the same columns as the other rows.
				viewItem.Text = "Current";
				viewItem.SubItems.Add("");
				viewItem.SubItems.Add("");
			}

			//add the parameter values
			foreach (double d in range.BestParameterValues)
			{
				viewItem.SubItems.Add("" + d);
			}

			//loop thru the strategy results, they are already in the correct order
			OptimizationResult or;
			double value;
			string name, format;

			// Requires the window's in-sample result to be set and to have no more values than
			// metricNames.
			or = range.InSampleResult;

			format = "N2";

			for (index = 0; index < or.Results.Count; index++)
			{
				value = or.Results[index];

				//look up the name and custom format to add for it
				name = metricNames[index];
				format = scorecard.GetFormatCode(name);
				viewItem.SubItems.Add(value.ToString(format));
			}
		}

		private delegate void UIUpdateDelegate();

		private delegate void RangeUpdateDelegate(WFODateRange range);

		/// <summary>
		/// Runs on the window's thread after a run, a cancel or a load. It ends the list update
		/// begun in SetupResultColumns and resets the buttons before anything else.
		/// </summary>
		private void OptimizationCompleted()
		{
			lvResults.EndUpdate();
			btnBegin.Enabled = true;
			btnCancel.Enabled = false;
			btnEstimate.Enabled = true;
			this.Cursor = Cursors.Default;

			chartForm.IsOptimizing = false;

			// Stays NaN when canceled, so printed titles show no efficiency.
			overallEfficiency = double.NaN;

			if (!cancelled)	//no bad calcs if canceled
			{
				//show the WFO efficiency (people can decide for themselves what an acceptable ratio is)
				int efficiencyCount = 0;
				double efficiencyVal = 0;

				// Averages windows whose efficiency is a number. Example: 0.8, NaN and 0.5 give
				// (0.8 + 0.5) / 2 = 0.65, shown as "65.00%". With no valid window the label shows
				// "0.00%".
				foreach (var wfodr in wfoResults.Results)
				{
					//ignore failures
					if (!double.IsNaN(wfodr.WFOEfficiency))
					{
						efficiencyCount++;
						efficiencyVal += wfodr.WFOEfficiency;
					}						
				}

				if (efficiencyCount > 0)
				{
					efficiencyVal /= efficiencyCount;
					efficiencyVal = efficiencyVal * 100;
				}

				lblWFEfficiency.Text = efficiencyVal.ToString("N2") + "%";
				overallEfficiency = efficiencyVal;
			}

			//clear out existing graph series
			graph.Series.Clear();

			int n;

			//setup a graph series for each parameter
			for (n = 0; n < WealthScript.Parameters.Count; n++)
			{
				StrategyParameter sp = WealthScript.Parameters[n];

				Line ls = new Line(graph.Chart);
				ls.Title = sp.Name;
				ls.LinePen.Width = 2;

				for (int j = 0; j < wfoResults.Results.Count; j++)
				{
					WFODateRange wfr = wfoResults.Results[j];

					if (wfr.BestParameterValues.Count > 0)
					{
						ls.Add(j + 1, wfr.BestParameterValues[n]);	// x,y
					}
				}

				graph.Series.Add(ls);
			}

			if (cancelled)
				MessageBox.Show("Optimization canceled.");
			else
			{
				string text = loadedFromFile ? "Walk-Forward results file loaded" : "Walk-Forward Optimization completed";
				MessageBox.Show(text + ".  Use the standard Performance Visualizer tabs to inspect the out-of-sample results of the WFO.");
				loadedFromFile = false;
			}

			tabOptimize.SelectedTab = pageResults;

			progOpt.Value = 0;

			//reset the parameters back to their pre-Optimized state
			for (n = 0; n < savedParameterValues.Count; n++)
			{
				WealthScript.Parameters[n].Value = savedParameterValues[n];
			}

			//replicate the optimization's state, so position sizers using optimization vars will be in proper configuration
			if (!cancelled)
			{
				// The chart takes the multi-symbol mode and full bars so it can show the positions
				// built by ExecuteOutOfSample.
				this.ChartForm.MultiSymbolMode = multiSymbolMode;
				this.ChartForm.ShowWfoResults(barsList);
			}
		}


		//sets up the results ListView columns based on the selected ScoreCard
		private void SetupResultColumns()
		{
			lvResults.BeginUpdate();

			lvResults.Items.Clear();

			while (lvResults.Columns.Count > 4)
			{
				lvResults.Columns.RemoveAt(4);
			}

			while (this.lvDummy.Columns.Count > 1)
			{
				this.lvDummy.Columns.RemoveAt(1);
			}

			//each parameter will add a column
			foreach (StrategyParameter sp in WealthScript.Parameters)
			{
				ColumnHeader columnHeader = lvResults.Columns.Add(sp.Name);
				columnHeader.Tag = "N";
				columnHeader.Width = 70;
				columnHeader.TextAlign = HorizontalAlignment.Right;
			}

			scorecard.SetupListViewColumns(lvResults, chartForm.posSize.PositionSize, WealthScript.Parameters.Count + 4);
			scorecard.SetupListViewColumns(lvDummy, chartForm.posSize.PositionSize, 1);
		}

		//persists the current GUI control settings
		internal void SaveSettings()
		{
			settings.Set("WFO.Method", this.cmbMethod.SelectedItem.ToString());
			settings.Set("WFO.Scorecard", this.cmbScorecard.SelectedItem.ToString());
			settings.Set("WFO.Intervals", (int)numIntervals.Value);
			settings.Set("WFO.OutOfSampleSize", (int)numOOS.Value);
			settings.Set("WFO.WindowType", cmbWindowType.SelectedIndex);
			settings.Set("WFO.HighLow", cmbHiLow.SelectedIndex);
			settings.Set("WFO.Metric", cmbMetric.SelectedIndex);
		}

		/// <summary>
		/// Requests from the executor for extra symbols and trendline values are answered by the
		/// host chart.
		/// </summary>
		private void executor_ExternalSymbolRequested(object sender, RalvaLia.LoadSymbolEventArgs e)
		{
			chartForm.LoadExternalSymbol(sender, e);
		}

		private void executor_ExternalSymbolFromDataSetRequested(object sender, RalvaLia.LoadSymbolFromDataSetEventArgs e)
		{
			chartForm.LoadExternalSymbolFromDataSet(sender, e);	
		}

		private void executor_TrendlineGetValue(object sender, RalvaLia.TrendLineEventArgs e)
		{
			chartForm.GetTrendlineValue(sender, e);
		}

		/// <summary>
		/// Resolves a strategy ID requested during a run from the main module's strategy list.
		/// </summary>
		private void executor_LookupStrategy(object sender, StrategyEventArgs e)
		{
			e.Strategy = MainModule.Instance.Strategies.LookupID(e.StrategyID);
		}

		/// <summary>
		/// Only sets the flag; the worker stops at its next check, so the run in progress finishes
		/// first.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			cancelled = true;
		}

		private void numIntervals_ValueChanged(object sender, System.EventArgs e)
		{
			UpdateRunsRequired();
		}

		#region Results window
		
		/// <summary>
		/// Works on exactly one selected row, including the Current row.
		/// </summary>
		private void mniSetDefault_Click(object sender, EventArgs e)
		{
			if (lvResults.SelectedItems.Count != 1)
				return;

			WFODateRange wfr = lvResults.SelectedItems[0].Tag as WFODateRange;
			OptimizationResult or = wfr.InSampleResult;

			//apply the result's parameter values as defaults
			// The in-sample result's parameter values are written as defaults. The row's
			// ParameterValues must match the strategy's parameter count and order.
			for (int index = 0; index < WealthScript.Parameters.Count; index++)
			{
				StrategyParameter sp = WealthScript.Parameters[index];
				sp.DefaultValue = or.ParameterValues[index];
				sp.Value = sp.DefaultValue;
			}

			ApplyParameterChanges();
		}

		/// <summary>
		/// Writes the parameter defaults into the strategy code, marks the chart as needing a save
		/// and rebuilds the main form's sliders; failures are reported in a message box.
		/// </summary>
		private void ApplyParameterChanges()
		{
			try
			{
				chartForm.WriteParameterDefaultsToCode();
				chartForm.NeedSave = true;
				chartForm.MyMainForm.BuildParameterSliders();
				MessageBox.Show("Your changes have been applied to the Strategy Code.");
			}
			catch(Exception ex)
			{
				MessageBox.Show("There was a problem applying the changes to the Strategy Code: " + ex.Message);
			}
		}

		/// <summary>
		/// Stores the row's in-sample parameter values as preferred values for every DataSet symbol
		/// in multi-symbol mode, otherwise for the chart's symbol only.
		/// </summary>
		private void mniPVAllThisRow_Click(object sender, EventArgs e)
		{
			if (lvResults.SelectedItems.Count != 1)
				return;

			WFODateRange wfr = lvResults.SelectedItems[0].Tag as WFODateRange;
			OptimizationResult or = wfr.InSampleResult;

			if(multiSymbolMode)
			{
				//all symbols mode
				foreach(string s in dataSource.Symbols)
				{
					chartForm.Strategy.StorePreferredValues(s, WealthScript, or.ParameterValues);
				}
				MessageBox.Show("Preferred Values set for " + dataSource.Symbols.Count + " Symbol(s).");
			}
			else
			{
				chartForm.Strategy.StorePreferredValues(chartForm.Symbol, WealthScript, or.ParameterValues);
				MessageBox.Show("Preferred Values set for " + chartForm.Symbol + ".");
			}

			chartForm.NeedSave = true;
			chartForm.PreferredValuesChanged();
		}

		private void mniCopyResults_Click(object sender, EventArgs e)
		{
			MainModule.Instance.CopyListViewToClipboard(lvResults);
		}

		private void mniCopyToClipboard_Click(object sender, EventArgs e)
		{
			try
			{
				// Clipboard access can be refused while another process holds it.
				Clipboard.SetImage(graph.Bitmap);
			}
			catch(ExternalException)
			{
				System.Windows.Forms.MessageBox.Show("Copy to clipboard was blocked by another process.  Please try again", "ClipBoard Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}

		#endregion

		/// <summary>
		/// Opens a new strategy window and runs the selected row's in-sample range there; in
		/// multi-symbol mode an empty symbol is passed. Nothing is run before bars are loaded.
		/// </summary>
		private void lvResults_DoubleClick(object sender, System.EventArgs e)
		{
			if (lvResults.SelectedItems.Count != 1)
				return;

			string rowSymbol;
			ChartForm chart;
			WFODateRange wfr = lvResults.SelectedItems[0].Tag as WFODateRange;

			//create a new strategy window
			chart = chartForm.MyMainForm.OpenStrategyWindow(chartForm.Strategy, false, false);

			//load the date range for the Result
			if (barsList.Count > 0)
			{
				rowSymbol = "";
				
				if (!multiSymbolMode)
					rowSymbol = barsList[0].Symbol;

				chart.RunInSample(wfr, dataSource, rowSymbol);
			}

			return;
		}

		//Adds a row to the Errors list for an exception raised during a run
		private ListViewItem AddErrorItem(System.Exception exception, string symbolName)
		{
			ListViewItem lvi;

			lvi = lvErrors.Items.Add(symbolName);

			//build the parameter info
			string sParameters = "";

			foreach (StrategyParameter sp in WealthScript.Parameters)
			{
				if (sParameters != "")
					sParameters += ",";

				sParameters += sp.Value;
			}

			lvi.SubItems.Add(sParameters);

			lvi.SubItems.Add(exception.Message);

			return lvi;
		}

		private void mniPrintResults_Click(object sender, EventArgs e)
		{
			Print("Walk-Forward Optimization Results", this.lvResults, true);
		}

		/// <summary>
		/// The graph prints only when no optimization is running.
		/// </summary>
		private void mniPrint_Click(object sender, EventArgs e)
		{
			if (!chartForm.IsOptimizing)
			{
				Cursor savedCursor = this.Cursor;
				this.Cursor = Cursors.WaitCursor;
				Print("Walk-Forward Optimization Parameter Graph", this.graph.Bitmap, true);
				this.Cursor = savedCursor;
			}
			else
				MessageBox.Show("Cannot print until optimization has completed");
		}

		#region Load and Save Functions

		/// <summary>
		/// Saves only when there is at least one window; the strategy, method, scorecard and
		/// DataSet names are stored so a load can find them again.
		/// </summary>
		private void mniSaveResults_Click(object sender, EventArgs e)
		{
			//save if there are any results
			if (wfoResults == null)
				return;

			if (wfoResults.Results.Count == 0)
				return;

			//sets up the WFOResultList, which will be saved
			wfoResults.StrategyID = chartForm.Strategy.ID.ToString();
			wfoResults.OptimizationMethod = optimizer.FriendlyName;
			wfoResults.Scorecard = scorecard.FriendlyName;
			wfoResults.DatasetName = dataSource.Name;

			saveDialog.InitialDirectory = MainModule.Instance.DataPath;
			openDialog.InitialDirectory = saveDialog.InitialDirectory;

			if (saveDialog.ShowDialog(this) == DialogResult.OK)
			{
				//create the data range based on the current window, but copy in the proper date range
				BarDataRange bdr = BarDataRange.Parse(ChartForm.DataRange.ToString());
				bdr.Range = BarRange.Fixed;
				bdr.StartDate = wfoResults.Results[0].InSampleStartDate;
				bdr.EndDate = wfoResults.Results[wfoResults.Results.Count - 1].OutOfSampleEndDate;

				wfoResults.DataRange = bdr;

				//flag whether this is an expanding-window WFO
				wfoResults.UsedExpandingWindow = expandingWindow;

				wfoResults.SaveToFile(saveDialog.FileName);
				MessageBox.Show("WFO Result set saved to: " + saveDialog.FileName);
			}
		}

		/// <summary>
		/// Restores a saved run. The checks run in order: completeness, data range, method,
		/// scorecard, strategy and parameter count; any failure returns, leaving the chart's data
		/// range already switched.
		/// </summary>
		private void mniLoadResults_Click(object sender, EventArgs e)
		{
			WFOResultList loaded;

			if (openDialog.ShowDialog(this) == DialogResult.OK)
			{
				cancelled = false;
				
				//attempt to load the list
				loaded = WFOResultList.LoadFromFile(openDialog.FileName);

				// A canceled run saves no Current window and no in-sample results for the windows
				// it did not reach, so its set cannot be shown.
				if (loaded.CurrentResult == null || loaded.Results.Exists(r => r.InSampleResult == null))
				{
					MessageBox.Show("These Results come from a canceled Optimization.  Cannot load the Results.");
					return;
				}

				//flag whether this is an expanding-window WFO
				expandingWindow = loaded.UsedExpandingWindow;

				//switch the chartform DataRange to the WFO Resultlist's DataRange
				ChartForm.DataRange = loaded.DataRange;
				ChartForm.MyMainForm.SynchDataRangeControl(ChartForm);

				//check that we can assign the stored optimizer, if not, just error out
				if (optimizer.FriendlyName != loaded.OptimizationMethod)
				{
					Optimizer storedMethod = null;

					//do a naive search here, we're just checking FriendlyName anyway
					foreach(Optimizer opt in cmbMethod.Items)
					{
						if (opt.FriendlyName == loaded.OptimizationMethod)
						{
							storedMethod = opt;
							break;
						}
					}

					if (storedMethod == null)
					{
						MessageBox.Show("Could not locate the Optimization Method used to produce these Results.");
						return;
					}

					//assign it
					cmbMethod.SelectedItem = storedMethod;
				}

				//check that we can assign the stored scorecard, if not, just error out
				if (cmbScorecard.Text != loaded.Scorecard)
				{
					StrategyScorecard storedScorecard = null;

					//do a naive search here, we're just checking FriendlyName anyway
					foreach(StrategyScorecard sc in cmbScorecard.Items)
					{
						if (sc.FriendlyName == loaded.Scorecard)
						{
							storedScorecard = sc;
							break;
						}
					}

					if (storedScorecard != null)
					{
						cmbScorecard.SelectedItem = storedScorecard;
					}
					else
					{
						MessageBox.Show("Could not locate the ScoreCard used to represent the Results.");
						return;
					}
				}

				//verify that we can open the Strategy
				Strategy strat;

				Guid strategyId = new Guid(loaded.StrategyID);

				// A different strategy is looked up by ID and, when the chart has a symbol, re-run
				// on that symbol before the results are checked.
				if (strategyId != chartForm.Strategy.ID)
				{
					strat = MainModule.Instance.Strategies.LookupID(loaded.StrategyID);

					if (strat == null)
					{
						MessageBox.Show("Could not locate the Strategy that these Optimization Results were based on.");
						return;
					}

					chartForm.Strategy = strat;

					if (chartForm.Symbol != "")
						chartForm.GoButtonPressed(chartForm.Symbol, true);
				}

				//finally, if this is a previously run optimization, verify results
				//can be loaded properly.
				if (loaded.Results.Count > 0)
				{
					if (chartForm.WealthScript != null)
					{
						// Only the first window's parameter count is compared with the strategy's.
						OptimizationResult or = loaded.Results[0].InSampleResult;

						if (or.ParameterValues.Count != chartForm.WealthScript.Parameters.Count)
						{
							MessageBox.Show("The number of Parameters in the saved Results does not match the number of Parameters in the Strategy.  Cannot load the Results.");
							return;
						}
					}
				}

				wfoResults = loaded;

				//setup the columns accordingly, including the parameter count
				SetupResultColumns();

				//update the metrics
				VerifyMetrics();

				//setup the Results ListView

				lvResults.Items.Clear();

				foreach (WFODateRange wfr in wfoResults.Results)
				{
					AddResultRow(wfr);
				}

				//add the "Current" row too
				AddResultRow(wfoResults.CurrentResult);

				//can produce a valid symbol, so update that too
				DataSource ds = MainModule.Instance.DataSources.FindDataSource(wfoResults.DatasetName);

				if (ds == null)
				{
					MessageBox.Show("Could not locate the DataSet that this Walk-Forward Optimization was run on.");
					return;
				}

				dataSource = ds;

				//reconstitute the symbol string
				//if no symbol, set it to "", otherwise set it from
				//the first symbol name
				string firstSymbol = wfoResults.Results[0].InSampleResult.Symbol;

				//could be none if the results were produced in averaged mode
				if (firstSymbol[0] == '(')
					symbol = "";
				else
					symbol = firstSymbol;

				//push the new settings to the form
				this.ChartForm.DataSource = dataSource;
				this.ChartForm.LoadResultsSymbol(dataSource, symbol);

				LoadBars();	//refresh bars

				//multi-symbol mode is determined by the first character in the symbol string
				multiSymbolMode = (firstSymbol[0] == '(');

				//rebuild the out-of-sample positions
				ExecuteOutOfSample();

				//always continue with updating the output controls
				loadedFromFile = true;
				// cancelled was cleared at the start of the load, so the efficiency is recomputed
				// from the loaded windows and the results are pushed to the chart.
				OptimizationCompleted();
				optimizer.WealthScript = WealthScript;	//MUST RESYNC W. LOADED WS
			}
		}
		#endregion

		private void executor_WealthScriptException(object sender, RalvaLia.WSExceptionEventArgs e)
		{
			// Raised on the worker thread during a run: the row is added on the window's thread,
			// which the run waits for, so the parameter values listed are those of the failed run.
			this.Invoke((MethodInvoker)delegate { AddErrorItem(e.Exception, e.Symbol); });
		}

		#region Component Designer generated code

		/// <summary>
		/// Designer fields; lvDummy is hidden and only used by CreateOptimizationResult, and
		/// executor is the control's own executor used for every run.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TabControl tabOptimize;
		private System.Windows.Forms.TabPage pageControl;
		private System.Windows.Forms.GroupBox grpOptimize;
		private System.Windows.Forms.ComboBox cmbScorecard;
		private System.Windows.Forms.Label lblScorecard;
		private System.Windows.Forms.Label lblTimeRemaining;
		private System.Windows.Forms.Label lblRemaining;
		private System.Windows.Forms.Label lblTimeElapsed;
		private System.Windows.Forms.Label lblElaped;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.ProgressBar progOpt;
		private System.Windows.Forms.Button btnBegin;
		private System.Windows.Forms.Label lblEstimate;
		private System.Windows.Forms.Button btnEstimate;
		private System.Windows.Forms.GroupBox grpMethod;
		private System.Windows.Forms.Label lblRunsRequired;
		private System.Windows.Forms.Button btnSettings;
		private System.Windows.Forms.Label lblDescription;
		private System.Windows.Forms.ComboBox cmbMethod;
		private System.Windows.Forms.Label lblMethod;
		private System.Windows.Forms.GroupBox grpSettings;
		private System.Windows.Forms.TabPage pageResults;
		private System.Windows.Forms.TabPage pageOptErrors;
		private System.Windows.Forms.ListView lvErrors;
		private System.Windows.Forms.ColumnHeader colErrorSymbol;
		private System.Windows.Forms.ColumnHeader colErrorParameters;
		private System.Windows.Forms.ColumnHeader colErrorMessage;
		private System.Windows.Forms.ComboBox cmbWindowType;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.NumericUpDown numOOS;
		private System.Windows.Forms.NumericUpDown numIntervals;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox cmbHiLow;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox cmbMetric;
		private Dratefen.Components.AssemblyLoader scorecardLoader;
		private Dratefen.Components.SortableListView lvResults;
		private System.Windows.Forms.ColumnHeader colInterval;
		private System.Windows.Forms.ColumnHeader colInSampleRange;
		private System.Windows.Forms.ColumnHeader colOutOfSampleRange;
		private RalvaLia.TradingSystemExecutor executor;
		private System.Windows.Forms.ListView lvDummy;
		private System.Windows.Forms.ColumnHeader colDummySymbol;
		private System.Windows.Forms.ColumnHeader colEfficiency;
		private System.Windows.Forms.Label lblWFEfficiency;
		private System.Windows.Forms.Label lblEfficiencyLabel;
		private System.Windows.Forms.ContextMenuStrip popupResults;
		private System.Windows.Forms.ToolStripMenuItem mniCopyResults;
		private System.Windows.Forms.ToolStripMenuItem mniSaveResults;
		private System.Windows.Forms.ToolStripMenuItem mniLoadResults;
		private System.Windows.Forms.ToolStripMenuItem mniSetDefault;
		private System.Windows.Forms.ToolStripSeparator sepCopy;
		private System.Windows.Forms.ToolStripMenuItem mniPVAllThisRow;
		private System.Windows.Forms.ToolStripSeparator sep3;
		private System.Windows.Forms.ToolStripMenuItem mniPrintResults;
		private System.Windows.Forms.TabPage pageGraph;
		private Steema.TeeChart.TChart graph;
		private System.Windows.Forms.ContextMenuStrip popupGraph1D;
		private System.Windows.Forms.ToolStripMenuItem mniCopyToClipboard;
		private System.Windows.Forms.ToolStripMenuItem mniPrint;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.SaveFileDialog saveDialog;
		private System.Windows.Forms.OpenFileDialog openDialog;
		private System.Windows.Forms.Label lblInSample;

		/// <summary>
		/// Disposes the designer components, which include the scorecard loader and the executor.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout; the executor's position size set here is replaced by the chart's sizing
		/// in LoadBars and at Begin.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			RalvaLia.PositionSize positionSize1 = new RalvaLia.PositionSize();
			this.tabOptimize = new System.Windows.Forms.TabControl();
			this.pageControl = new System.Windows.Forms.TabPage();
			this.grpOptimize = new System.Windows.Forms.GroupBox();
			this.lblTimeRemaining = new System.Windows.Forms.Label();
			this.lblRemaining = new System.Windows.Forms.Label();
			this.lblTimeElapsed = new System.Windows.Forms.Label();
			this.lblElaped = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.progOpt = new System.Windows.Forms.ProgressBar();
			this.btnBegin = new System.Windows.Forms.Button();
			this.lblEstimate = new System.Windows.Forms.Label();
			this.btnEstimate = new System.Windows.Forms.Button();
			this.grpMethod = new System.Windows.Forms.GroupBox();
			this.lblRunsRequired = new System.Windows.Forms.Label();
			this.btnSettings = new System.Windows.Forms.Button();
			this.lblDescription = new System.Windows.Forms.Label();
			this.cmbMethod = new System.Windows.Forms.ComboBox();
			this.lblMethod = new System.Windows.Forms.Label();
			this.grpSettings = new System.Windows.Forms.GroupBox();
			this.cmbHiLow = new System.Windows.Forms.ComboBox();
			this.label4 = new System.Windows.Forms.Label();
			this.cmbMetric = new System.Windows.Forms.ComboBox();
			this.cmbScorecard = new System.Windows.Forms.ComboBox();
			this.lblScorecard = new System.Windows.Forms.Label();
			this.cmbWindowType = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.numOOS = new System.Windows.Forms.NumericUpDown();
			this.numIntervals = new System.Windows.Forms.NumericUpDown();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.pageResults = new System.Windows.Forms.TabPage();
			this.lblInSample = new System.Windows.Forms.Label();
			this.lblWFEfficiency = new System.Windows.Forms.Label();
			this.lblEfficiencyLabel = new System.Windows.Forms.Label();
			this.lvDummy = new System.Windows.Forms.ListView();
			this.colDummySymbol = new System.Windows.Forms.ColumnHeader();
			this.lvResults = new Dratefen.Components.SortableListView();
			this.colInterval = new System.Windows.Forms.ColumnHeader();
			this.colInSampleRange = new System.Windows.Forms.ColumnHeader();
			this.colOutOfSampleRange = new System.Windows.Forms.ColumnHeader();
			this.colEfficiency = new System.Windows.Forms.ColumnHeader();
			this.popupResults = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.mniCopyResults = new System.Windows.Forms.ToolStripMenuItem();
			this.mniSaveResults = new System.Windows.Forms.ToolStripMenuItem();
			this.mniLoadResults = new System.Windows.Forms.ToolStripMenuItem();
			this.mniSetDefault = new System.Windows.Forms.ToolStripMenuItem();
			this.sepCopy = new System.Windows.Forms.ToolStripSeparator();
			this.mniPVAllThisRow = new System.Windows.Forms.ToolStripMenuItem();
			this.sep3 = new System.Windows.Forms.ToolStripSeparator();
			this.mniPrintResults = new System.Windows.Forms.ToolStripMenuItem();
			this.pageGraph = new System.Windows.Forms.TabPage();
			this.graph = new Steema.TeeChart.TChart();
			this.popupGraph1D = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.mniCopyToClipboard = new System.Windows.Forms.ToolStripMenuItem();
			this.mniPrint = new System.Windows.Forms.ToolStripMenuItem();
			this.pageOptErrors = new System.Windows.Forms.TabPage();
			this.lvErrors = new System.Windows.Forms.ListView();
			this.colErrorSymbol = new System.Windows.Forms.ColumnHeader();
			this.colErrorParameters = new System.Windows.Forms.ColumnHeader();
			this.colErrorMessage = new System.Windows.Forms.ColumnHeader();
			this.scorecardLoader = new Dratefen.Components.AssemblyLoader(this.components);
			this.executor = new RalvaLia.TradingSystemExecutor(this.components);
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.saveDialog = new System.Windows.Forms.SaveFileDialog();
			this.openDialog = new System.Windows.Forms.OpenFileDialog();
			this.tabOptimize.SuspendLayout();
			this.pageControl.SuspendLayout();
			this.grpOptimize.SuspendLayout();
			this.grpMethod.SuspendLayout();
			this.grpSettings.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numOOS)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numIntervals)).BeginInit();
			this.pageResults.SuspendLayout();
			this.popupResults.SuspendLayout();
			this.pageGraph.SuspendLayout();
			this.popupGraph1D.SuspendLayout();
			this.pageOptErrors.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabOptimize
			// 
			this.tabOptimize.Controls.Add(this.pageControl);
			this.tabOptimize.Controls.Add(this.pageResults);
			this.tabOptimize.Controls.Add(this.pageGraph);
			this.tabOptimize.Controls.Add(this.pageOptErrors);
			this.tabOptimize.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabOptimize.Location = new System.Drawing.Point(0, 0);
			this.tabOptimize.Name = "tabOptimize";
			this.tabOptimize.SelectedIndex = 0;
			this.tabOptimize.Size = new System.Drawing.Size(675, 434);
			this.tabOptimize.TabIndex = 1;
			// 
			// pageControl
			// 
			this.pageControl.Controls.Add(this.grpOptimize);
			this.pageControl.Controls.Add(this.grpMethod);
			this.pageControl.Controls.Add(this.grpSettings);
			this.pageControl.Location = new System.Drawing.Point(4, 22);
			this.pageControl.Name = "pageControl";
			this.pageControl.Padding = new System.Windows.Forms.Padding(3);
			this.pageControl.Size = new System.Drawing.Size(667, 408);
			this.pageControl.TabIndex = 0;
			this.pageControl.Text = "Walk-Forward Optimization Control";
			this.pageControl.UseVisualStyleBackColor = true;
			// 
			// grpOptimize
			// 
			this.grpOptimize.Controls.Add(this.lblTimeRemaining);
			this.grpOptimize.Controls.Add(this.lblRemaining);
			this.grpOptimize.Controls.Add(this.lblTimeElapsed);
			this.grpOptimize.Controls.Add(this.lblElaped);
			this.grpOptimize.Controls.Add(this.btnCancel);
			this.grpOptimize.Controls.Add(this.progOpt);
			this.grpOptimize.Controls.Add(this.btnBegin);
			this.grpOptimize.Controls.Add(this.lblEstimate);
			this.grpOptimize.Controls.Add(this.btnEstimate);
			this.grpOptimize.Location = new System.Drawing.Point(281, 252);
			this.grpOptimize.Name = "grpOptimize";
			this.grpOptimize.Size = new System.Drawing.Size(381, 151);
			this.grpOptimize.TabIndex = 2;
			this.grpOptimize.TabStop = false;
			this.grpOptimize.Text = "Optimize";
			// 
			// lblTimeRemaining
			// 
			this.lblTimeRemaining.AutoSize = true;
			this.lblTimeRemaining.ForeColor = System.Drawing.Color.Navy;
			this.lblTimeRemaining.Location = new System.Drawing.Point(242, 130);
			this.lblTimeRemaining.Name = "lblTimeRemaining";
			this.lblTimeRemaining.Size = new System.Drawing.Size(83, 13);
			this.lblTimeRemaining.TabIndex = 8;
			this.lblTimeRemaining.Text = "Time Remaining";
			this.lblTimeRemaining.Visible = false;
			// 
			// lblRemaining
			// 
			this.lblRemaining.AutoSize = true;
			this.lblRemaining.Location = new System.Drawing.Point(176, 130);
			this.lblRemaining.Name = "lblRemaining";
			this.lblRemaining.Size = new System.Drawing.Size(60, 13);
			this.lblRemaining.TabIndex = 7;
			this.lblRemaining.Text = "Remaining:";
			this.lblRemaining.Visible = false;
			// 
			// lblTimeElapsed
			// 
			this.lblTimeElapsed.AutoSize = true;
			this.lblTimeElapsed.ForeColor = System.Drawing.Color.Navy;
			this.lblTimeElapsed.Location = new System.Drawing.Point(61, 130);
			this.lblTimeElapsed.Name = "lblTimeElapsed";
			this.lblTimeElapsed.Size = new System.Drawing.Size(71, 13);
			this.lblTimeElapsed.TabIndex = 6;
			this.lblTimeElapsed.Text = "Time Elapsed";
			this.lblTimeElapsed.Visible = false;
			// 
			// lblElaped
			// 
			this.lblElaped.AutoSize = true;
			this.lblElaped.Location = new System.Drawing.Point(7, 130);
			this.lblElaped.Name = "lblElaped";
			this.lblElaped.Size = new System.Drawing.Size(48, 13);
			this.lblElaped.TabIndex = 5;
			this.lblElaped.Text = "Elapsed:";
			this.lblElaped.Visible = false;
			// 
			// btnCancel
			// 
			this.btnCancel.Enabled = false;
			this.btnCancel.Location = new System.Drawing.Point(127, 69);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(124, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel Optimization";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// progOpt
			// 
			this.progOpt.Location = new System.Drawing.Point(6, 98);
			this.progOpt.Name = "progOpt";
			this.progOpt.Size = new System.Drawing.Size(369, 23);
			this.progOpt.TabIndex = 3;
			// 
			// btnBegin
			// 
			this.btnBegin.Location = new System.Drawing.Point(6, 69);
			this.btnBegin.Name = "btnBegin";
			this.btnBegin.Size = new System.Drawing.Size(115, 23);
			this.btnBegin.TabIndex = 2;
			this.btnBegin.Text = "Begin Optimization";
			this.btnBegin.UseVisualStyleBackColor = true;
			this.btnBegin.Click += new System.EventHandler(this.btnBegin_Click);
			// 
			// lblEstimate
			// 
			this.lblEstimate.AutoSize = true;
			this.lblEstimate.ForeColor = System.Drawing.Color.Navy;
			this.lblEstimate.Location = new System.Drawing.Point(92, 30);
			this.lblEstimate.Name = "lblEstimate";
			this.lblEstimate.Size = new System.Drawing.Size(0, 13);
			this.lblEstimate.TabIndex = 1;
			// 
			// btnEstimate
			// 
			this.btnEstimate.Location = new System.Drawing.Point(6, 25);
			this.btnEstimate.Name = "btnEstimate";
			this.btnEstimate.Size = new System.Drawing.Size(80, 23);
			this.btnEstimate.TabIndex = 0;
			this.btnEstimate.Text = "Estimate";
			this.btnEstimate.UseVisualStyleBackColor = true;
			this.btnEstimate.Click += new System.EventHandler(this.btnEstimate_Click);
			// 
			// grpMethod
			// 
			this.grpMethod.Controls.Add(this.lblRunsRequired);
			this.grpMethod.Controls.Add(this.btnSettings);
			this.grpMethod.Controls.Add(this.lblDescription);
			this.grpMethod.Controls.Add(this.cmbMethod);
			this.grpMethod.Controls.Add(this.lblMethod);
			this.grpMethod.Location = new System.Drawing.Point(6, 252);
			this.grpMethod.Name = "grpMethod";
			this.grpMethod.Size = new System.Drawing.Size(269, 151);
			this.grpMethod.TabIndex = 1;
			this.grpMethod.TabStop = false;
			this.grpMethod.Text = "Optimization Method";
			// 
			// lblRunsRequired
			// 
			this.lblRunsRequired.AutoSize = true;
			this.lblRunsRequired.Location = new System.Drawing.Point(6, 125);
			this.lblRunsRequired.Name = "lblRunsRequired";
			this.lblRunsRequired.Size = new System.Drawing.Size(90, 13);
			this.lblRunsRequired.TabIndex = 4;
			this.lblRunsRequired.Text = "Runs Required: 0";
			// 
			// btnSettings
			// 
			this.btnSettings.Enabled = false;
			this.btnSettings.Location = new System.Drawing.Point(154, 120);
			this.btnSettings.Name = "btnSettings";
			this.btnSettings.Size = new System.Drawing.Size(104, 23);
			this.btnSettings.TabIndex = 3;
			this.btnSettings.Text = "Settings ...";
			this.btnSettings.UseVisualStyleBackColor = true;
			this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
			// 
			// lblDescription
			// 
			this.lblDescription.Location = new System.Drawing.Point(6, 69);
			this.lblDescription.Name = "lblDescription";
			this.lblDescription.Size = new System.Drawing.Size(249, 48);
			this.lblDescription.TabIndex = 2;
			this.lblDescription.Text = "Description of Optimization Method.";
			// 
			// cmbMethod
			// 
			this.cmbMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbMethod.FormattingEnabled = true;
			this.cmbMethod.Location = new System.Drawing.Point(6, 41);
			this.cmbMethod.Name = "cmbMethod";
			this.cmbMethod.Size = new System.Drawing.Size(249, 21);
			this.cmbMethod.TabIndex = 1;
			this.cmbMethod.SelectedIndexChanged += new System.EventHandler(this.cmbMethod_SelectedIndexChanged);
			// 
			// lblMethod
			// 
			this.lblMethod.AutoSize = true;
			this.lblMethod.Location = new System.Drawing.Point(6, 25);
			this.lblMethod.Name = "lblMethod";
			this.lblMethod.Size = new System.Drawing.Size(154, 13);
			this.lblMethod.TabIndex = 0;
			this.lblMethod.Text = "Select an Optimization Method:";
			// 
			// grpSettings
			// 
			this.grpSettings.Controls.Add(this.cmbHiLow);
			this.grpSettings.Controls.Add(this.label4);
			this.grpSettings.Controls.Add(this.cmbMetric);
			this.grpSettings.Controls.Add(this.cmbScorecard);
			this.grpSettings.Controls.Add(this.lblScorecard);
			this.grpSettings.Controls.Add(this.cmbWindowType);
			this.grpSettings.Controls.Add(this.label5);
			this.grpSettings.Controls.Add(this.numOOS);
			this.grpSettings.Controls.Add(this.numIntervals);
			this.grpSettings.Controls.Add(this.label2);
			this.grpSettings.Controls.Add(this.label1);
			this.grpSettings.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.grpSettings.Location = new System.Drawing.Point(6, 6);
			this.grpSettings.Name = "grpSettings";
			this.grpSettings.Size = new System.Drawing.Size(656, 240);
			this.grpSettings.TabIndex = 0;
			this.grpSettings.TabStop = false;
			this.grpSettings.Text = "Walk-Forward Settings";
			// 
			// cmbHiLow
			// 
			this.cmbHiLow.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbHiLow.FormattingEnabled = true;
			this.cmbHiLow.Items.AddRange(new object[] {
			"Highest",
			"Lowest"});
			this.cmbHiLow.Location = new System.Drawing.Point(9, 194);
			this.cmbHiLow.Name = "cmbHiLow";
			this.cmbHiLow.Size = new System.Drawing.Size(82, 21);
			this.cmbHiLow.TabIndex = 13;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(6, 178);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(389, 13);
			this.label4.TabIndex = 12;
			this.label4.Text = "The WFO will select parameter values based on the Metric that you select below:";
			// 
			// cmbMetric
			// 
			this.cmbMetric.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbMetric.FormattingEnabled = true;
			this.cmbMetric.Location = new System.Drawing.Point(100, 194);
			this.cmbMetric.Name = "cmbMetric";
			this.cmbMetric.Size = new System.Drawing.Size(277, 21);
			this.cmbMetric.TabIndex = 11;
			// 
			// cmbScorecard
			// 
			this.cmbScorecard.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbScorecard.FormattingEnabled = true;
			this.cmbScorecard.Location = new System.Drawing.Point(9, 135);
			this.cmbScorecard.Name = "cmbScorecard";
			this.cmbScorecard.Size = new System.Drawing.Size(212, 21);
			this.cmbScorecard.TabIndex = 10;
			this.cmbScorecard.SelectedIndexChanged += new System.EventHandler(this.cmbScorecard_SelectedIndexChanged);
			// 
			// lblScorecard
			// 
			this.lblScorecard.AutoSize = true;
			this.lblScorecard.Location = new System.Drawing.Point(6, 119);
			this.lblScorecard.Name = "lbl";
			this.lblScorecard.Size = new System.Drawing.Size(405, 13);
			this.lblScorecard.TabIndex = 9;
			this.lblScorecard.Text = "Select a ScoreCard, which determines which Performance Metrics will be calculated:";
			// 
			// cmbWindowType
			// 
			this.cmbWindowType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbWindowType.FormattingEnabled = true;
			this.cmbWindowType.Items.AddRange(new object[] {
			"Expanding",
			"Sliding"});
			this.cmbWindowType.Location = new System.Drawing.Point(186, 84);
			this.cmbWindowType.Name = "cmbWindowType";
			this.cmbWindowType.Size = new System.Drawing.Size(121, 21);
			this.cmbWindowType.TabIndex = 7;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(6, 87);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(145, 13);
			this.label5.TabIndex = 6;
			this.label5.Text = "Walk-Forward Window Type:";
			// 
			// numOOS
			// 
			this.numOOS.Increment = new decimal(new int[] {
			5,
			0,
			0,
			0});
			this.numOOS.Location = new System.Drawing.Point(186, 56);
			this.numOOS.Maximum = new decimal(new int[] {
			50,
			0,
			0,
			0});
			this.numOOS.Minimum = new decimal(new int[] {
			10,
			0,
			0,
			0});
			this.numOOS.Name = "numOOS";
			this.numOOS.Size = new System.Drawing.Size(50, 20);
			this.numOOS.TabIndex = 3;
			this.numOOS.Value = new decimal(new int[] {
			40,
			0,
			0,
			0});
			// 
			// numIntervals
			// 
			this.numIntervals.Location = new System.Drawing.Point(186, 29);
			this.numIntervals.Minimum = new decimal(new int[] {
			2,
			0,
			0,
			0});
			this.numIntervals.Name = "numIntervals";
			this.numIntervals.Size = new System.Drawing.Size(50, 20);
			this.numIntervals.TabIndex = 2;
			this.numIntervals.Value = new decimal(new int[] {
			5,
			0,
			0,
			0});
			this.numIntervals.ValueChanged += new System.EventHandler(this.numIntervals_ValueChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(6, 58);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(114, 13);
			this.label2.TabIndex = 1;
			this.label2.Text = "Out-of-Sample Data %:";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 31);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(171, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Number of Walk-Forward Intervals:";
			// 
			// pageResults
			// 
			this.pageResults.Controls.Add(this.lblInSample);
			this.pageResults.Controls.Add(this.lblWFEfficiency);
			this.pageResults.Controls.Add(this.lblEfficiencyLabel);
			this.pageResults.Controls.Add(this.lvDummy);
			this.pageResults.Controls.Add(this.lvResults);
			this.pageResults.Location = new System.Drawing.Point(4, 22);
			this.pageResults.Name = "pageResults";
			this.pageResults.Padding = new System.Windows.Forms.Padding(3);
			this.pageResults.Size = new System.Drawing.Size(667, 408);
			this.pageResults.TabIndex = 1;
			this.pageResults.Text = "Results";
			this.pageResults.UseVisualStyleBackColor = true;
			// 
			// lblInSample
			// 
			this.lblInSample.AutoSize = true;
			this.lblInSample.Location = new System.Drawing.Point(507, 13);
			this.lblInSample.Name = "lblInSample";
			this.lblInSample.Size = new System.Drawing.Size(92, 13);
			this.lblInSample.TabIndex = 7;
			this.lblInSample.Text = "In-Sample Results";
			// 
			// lblWFEfficiency
			// 
			this.lblWFEfficiency.AutoSize = true;
			this.lblWFEfficiency.Location = new System.Drawing.Point(173, 13);
			this.lblWFEfficiency.Name = "lblWFEfficiency";
			this.lblWFEfficiency.Size = new System.Drawing.Size(36, 13);
			this.lblWFEfficiency.TabIndex = 6;
			this.lblWFEfficiency.Text = "0.00%";
			// 
			// lblEfficiencyLabel
			// 
			this.lblEfficiencyLabel.AutoSize = true;
			this.lblEfficiencyLabel.Location = new System.Drawing.Point(6, 13);
			this.lblEfficiencyLabel.Name = "lblEfficiencyLabel";
			this.lblEfficiencyLabel.Size = new System.Drawing.Size(161, 13);
			this.lblEfficiencyLabel.TabIndex = 5;
			this.lblEfficiencyLabel.Text = "Overall Walk-Forward Efficiency:";
			// 
			// lvDummy
			// 
			this.lvDummy.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.colDummySymbol});
			this.lvDummy.Location = new System.Drawing.Point(268, 150);
			this.lvDummy.Name = "lvDummy";
			this.lvDummy.Size = new System.Drawing.Size(121, 97);
			this.lvDummy.TabIndex = 4;
			this.lvDummy.UseCompatibleStateImageBehavior = false;
			this.lvDummy.View = System.Windows.Forms.View.Details;
			this.lvDummy.Visible = false;
			// 
			// colDummySymbol
			// 
			this.colDummySymbol.Text = "Symbol";
			// 
			// lvResults
			// 
			this.lvResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
			| System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lvResults.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.colInterval,
			this.colInSampleRange,
			this.colOutOfSampleRange,
			this.colEfficiency});
			this.lvResults.ContextMenuStrip = this.popupResults;
			this.lvResults.FullRowSelect = true;
			this.lvResults.HideSelection = false;
			this.lvResults.Location = new System.Drawing.Point(3, 38);
			this.lvResults.Name = "lvResults";
			this.lvResults.Size = new System.Drawing.Size(661, 367);
			this.lvResults.TabIndex = 3;
			this.toolTip.SetToolTip(this.lvResults, "Double click a row to open a new Standard Optimization \r\nwindow set to that row's In-Sample Date Range.");
			this.lvResults.UseCompatibleStateImageBehavior = false;
			this.lvResults.View = System.Windows.Forms.View.Details;
			this.lvResults.DoubleClick += new System.EventHandler(this.lvResults_DoubleClick);
			// 
			// colInterval
			// 
			this.colInterval.Tag = "N";
			this.colInterval.Text = "Interval";
			this.colInterval.Width = 50;
			// 
			// colInSampleRange
			// 
			this.colInSampleRange.Tag = "WFODateRange";
			this.colInSampleRange.Text = "In Sample Range";
			this.colInSampleRange.Width = 180;
			// 
			// colOutOfSampleRange
			// 
			this.colOutOfSampleRange.Tag = "WFODateRange";
			this.colOutOfSampleRange.Text = "Out of Sample Range";
			this.colOutOfSampleRange.Width = 180;
			// 
			// colEfficiency
			// 
			this.colEfficiency.Tag = "N";
			this.colEfficiency.Text = "WFO Efficiency";
			this.colEfficiency.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.colEfficiency.Width = 90;
			// 
			// popupResults
			// 
			this.popupResults.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mniCopyResults,
			this.mniSaveResults,
			this.mniLoadResults,
			this.mniSetDefault,
			this.sepCopy,
			this.mniPVAllThisRow,
			this.sep3,
			this.mniPrintResults});
			this.popupResults.Name = "popupResults";
			this.popupResults.Size = new System.Drawing.Size(355, 148);
			// 
			// mniCopyResults
			// 
			this.mniCopyResults.Name = "mniCopyResults";
			this.mniCopyResults.Size = new System.Drawing.Size(354, 22);
			this.mniCopyResults.Text = "Copy to Clipboard";
			this.mniCopyResults.Click += new System.EventHandler(this.mniCopyResults_Click);
			// 
			// mniSaveResults
			// 
			this.mniSaveResults.Name = "mniSaveResults";
			this.mniSaveResults.Size = new System.Drawing.Size(354, 22);
			this.mniSaveResults.Text = "Save to File ...";
			this.mniSaveResults.Click += new System.EventHandler(this.mniSaveResults_Click);
			// 
			// mniLoadResults
			// 
			this.mniLoadResults.Name = "mniLoadResults";
			this.mniLoadResults.Size = new System.Drawing.Size(354, 22);
			this.mniLoadResults.Text = "Load from File ...";
			this.mniLoadResults.Click += new System.EventHandler(this.mniLoadResults_Click);
			// 
			// mniSetDefault
			// 
			this.mniSetDefault.Name = "mniSetDefault";
			this.mniSetDefault.Size = new System.Drawing.Size(354, 22);
			this.mniSetDefault.Text = "Set these Parameter Values as Default for the Strategy";
			this.mniSetDefault.Click += new System.EventHandler(this.mniSetDefault_Click);
			// 
			// sepCopy
			// 
			this.sepCopy.Name = "sepCopy";
			this.sepCopy.Size = new System.Drawing.Size(351, 6);
			// 
			// mniPVAllThisRow
			// 
			this.mniPVAllThisRow.Name = "mniPVAllThisRow";
			this.mniPVAllThisRow.Size = new System.Drawing.Size(354, 22);
			this.mniPVAllThisRow.Text = "Assign Preferred Values to all Symbols from this Row";
			this.mniPVAllThisRow.Click += new System.EventHandler(this.mniPVAllThisRow_Click);
			// 
			// sep3
			// 
			this.sep3.Name = "sep3";
			this.sep3.Size = new System.Drawing.Size(351, 6);
			// 
			// mniPrintResults
			// 
			this.mniPrintResults.Name = "mniPrintResults";
			this.mniPrintResults.Size = new System.Drawing.Size(354, 22);
			this.mniPrintResults.Text = "Print";
			this.mniPrintResults.Click += new System.EventHandler(this.mniPrintResults_Click);
			// 
			// pageGraph
			// 
			this.pageGraph.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(234)))), ((int)(((byte)(234)))));
			this.pageGraph.Controls.Add(this.graph);
			this.pageGraph.Location = new System.Drawing.Point(4, 22);
			this.pageGraph.Name = "pageGraph";
			this.pageGraph.Size = new System.Drawing.Size(667, 408);
			this.pageGraph.TabIndex = 3;
			this.pageGraph.Text = "Graph";
			// 
			// graph
			// 
			this.graph.Aspect.ColorPaletteIndex = 0;
			this.graph.Aspect.View3D = false;
			this.graph.Aspect.ZOffset = 0D;
			this.graph.Axes.Bottom.Title.Caption = "Intervals";
			this.graph.Axes.Bottom.Title.Lines = new string[] {
			"Intervals"};
			this.graph.Axes.Left.AutomaticMinimum = false;
			this.graph.Axes.Left.Minimum = 0D;
			this.graph.BackColor = System.Drawing.Color.Transparent;
			this.graph.ContextMenuStrip = this.popupGraph1D;
			this.graph.Cursor = System.Windows.Forms.Cursors.Default;
			this.graph.Dock = System.Windows.Forms.DockStyle.Fill;
			this.graph.Header.Font.Bold = true;
			this.graph.Header.Font.Size = 12;
			this.graph.Header.Font.SizeFloat = 12F;
			this.graph.Header.Lines = new string[] {
			"Parameter Graph"};
			this.graph.Legend.CheckBoxes = true;
			this.graph.Location = new System.Drawing.Point(0, 0);
			this.graph.Name = "graph";
			this.graph.Panel.Brush.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
			this.graph.Size = new System.Drawing.Size(667, 408);
			this.graph.TabIndex = 0;
			// 
			// popupGraph1D
			// 
			this.popupGraph1D.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.mniCopyToClipboard,
			this.mniPrint});
			this.popupGraph1D.Name = "popupGraph1D";
			this.popupGraph1D.Size = new System.Drawing.Size(172, 48);
			// 
			// mniCopyToClipboard
			// 
			this.mniCopyToClipboard.Name = "mniCopyToClipboard";
			this.mniCopyToClipboard.Size = new System.Drawing.Size(171, 22);
			this.mniCopyToClipboard.Text = "Copy to Clipboard";
			this.mniCopyToClipboard.Click += new System.EventHandler(this.mniCopyToClipboard_Click);
			// 
			// mniPrint
			// 
			this.mniPrint.Name = "mniPrint";
			this.mniPrint.Size = new System.Drawing.Size(171, 22);
			this.mniPrint.Text = "Print";
			this.mniPrint.Click += new System.EventHandler(this.mniPrint_Click);
			// 
			// pageOptErrors
			// 
			this.pageOptErrors.Controls.Add(this.lvErrors);
			this.pageOptErrors.Location = new System.Drawing.Point(4, 22);
			this.pageOptErrors.Name = "pageOptErrors";
			this.pageOptErrors.Padding = new System.Windows.Forms.Padding(3);
			this.pageOptErrors.Size = new System.Drawing.Size(667, 408);
			this.pageOptErrors.TabIndex = 2;
			this.pageOptErrors.Text = "Errors";
			this.pageOptErrors.UseVisualStyleBackColor = true;
			// 
			// lvErrors
			// 
			this.lvErrors.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.colErrorSymbol,
			this.colErrorParameters,
			this.colErrorMessage});
			this.lvErrors.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lvErrors.FullRowSelect = true;
			this.lvErrors.Location = new System.Drawing.Point(3, 3);
			this.lvErrors.Name = "lvErrors";
			this.lvErrors.Size = new System.Drawing.Size(661, 402);
			this.lvErrors.TabIndex = 0;
			this.lvErrors.UseCompatibleStateImageBehavior = false;
			this.lvErrors.View = System.Windows.Forms.View.Details;
			// 
			// colErrorSymbol
			// 
			this.colErrorSymbol.Text = "Symbol";
			// 
			// colErrorParameters
			// 
			this.colErrorParameters.Text = "Parameters";
			this.colErrorParameters.Width = 80;
			// 
			// colErrorMessage
			// 
			this.colErrorMessage.Text = "Error";
			this.colErrorMessage.Width = 492;
			// 
			// scorecardLoader
			// 
			this.scorecardLoader.BaseClass = "StrategyScorecard";
			this.scorecardLoader.DLLNameFilter = "";
			this.scorecardLoader.Interface = null;
			this.scorecardLoader.Path = null;
			this.scorecardLoader.PathMask = "*.dll";
			// 
			// executor
			// 
			this.executor.ApplyCommission = false;
			this.executor.ApplyDividends = false;
			this.executor.ApplyInterest = false;
			this.executor.BarsLoader = null;
			this.executor.BenchmarkBuyAndHoldON = false;
			this.executor.BenchmarkSymbol = null;
			this.executor.BuildEquityCurves = true;
			this.executor.CashRate = 0D;
			this.executor.EnableSlippage = false;
			this.executor.ExceptionEvents = true;
			this.executor.FundamentalsLoader = null;
			this.executor.isChildStrategy = false;
			this.executor.IsStreaming = false;
			this.executor.LimitDaySimulation = false;
			this.executor.LimitOrderSlippage = false;
			this.executor.MarginRate = 0D;
			this.executor.NoDecimalRoundingForLimitStopPrice = false;
			this.executor.OverrideShareSize = 0D;
			this.executor.ParentSysPerf = null;
			positionSize1.DollarSize = 5000D;
			positionSize1.MarginFactor = 1D;
			positionSize1.Mode = RalvaLia.PosSizeMode.RawProfitDollar;
			positionSize1.OverrideShareSize = 0D;
			positionSize1.PctSize = 10D;
			positionSize1.PosSizerConfig = "";
			positionSize1.RawProfitDollarSize = 5000D;
			positionSize1.RawProfitShareSize = 100D;
			positionSize1.RiskSize = 3D;
			positionSize1.ShareSize = 100D;
			positionSize1.SimuScriptName = "";
			positionSize1.StartingCapital = 100000D;
			this.executor.PosSize = positionSize1;
			this.executor.PricingDecimalPlaces = 0;
			this.executor.RedcuceQtyPct = 10D;
			this.executor.ReduceQtyBasedOnVolume = false;
			this.executor.Renderer = null;
			this.executor.RoundLots = false;
			this.executor.RoundLots50 = false;
			this.executor.SlippageTicks = 1;
			this.executor.SlippageUnits = 1D;
			this.executor.Strategy = null;
			this.executor.StrategyName = "";
			this.executor.WorstTradeSimulation = false;
			this.executor.LookupStrategy += new System.EventHandler<StrategyEventArgs>(this.executor_LookupStrategy);
			this.executor.ExternalSymbolRequested += new System.EventHandler<RalvaLia.LoadSymbolEventArgs>(this.executor_ExternalSymbolRequested);
			this.executor.ExternalSymbolFromDataSetRequested += new System.EventHandler<RalvaLia.LoadSymbolFromDataSetEventArgs>(this.executor_ExternalSymbolFromDataSetRequested);
			this.executor.WealthScriptException += new System.EventHandler<RalvaLia.WSExceptionEventArgs>(this.executor_WealthScriptException);
			this.executor.TrendlineGetValue += new System.EventHandler<RalvaLia.TrendLineEventArgs>(this.executor_TrendlineGetValue);
			// 
			// saveDialog
			// 
			this.saveDialog.DefaultExt = "xml";
			this.saveDialog.Filter = "XML Files(*.xml)|*.xml";
			this.saveDialog.Title = "Save WFO Results";
			// 
			// openDialog
			// 
			this.openDialog.Filter = "XML Files(*.xml)|*.xml";
			this.openDialog.Title = "Open Saved WFO Results";
			// 
			// WFO
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tabOptimize);
			this.Name = "WFO";
			this.Size = new System.Drawing.Size(675, 434);
			this.tabOptimize.ResumeLayout(false);
			this.pageControl.ResumeLayout(false);
			this.grpOptimize.ResumeLayout(false);
			this.grpOptimize.PerformLayout();
			this.grpMethod.ResumeLayout(false);
			this.grpMethod.PerformLayout();
			this.grpSettings.ResumeLayout(false);
			this.grpSettings.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.numOOS)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numIntervals)).EndInit();
			this.pageResults.ResumeLayout(false);
			this.pageResults.PerformLayout();
			this.popupResults.ResumeLayout(false);
			this.pageGraph.ResumeLayout(false);
			this.popupGraph1D.ResumeLayout(false);
			this.pageOptErrors.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion
	}
}
