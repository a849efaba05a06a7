/*
 * Keeps the main window's shared toolbar, menus, status strip and side panel in step with its MDI
 * child windows. Most methods read the active child (a chart, quotes, strategy-ranking or
 * script-providing window) to decide which parameter sliders, edit and print items and data-panel
 * colours are live. Login, auto-trading and streaming state is pushed out to each open child of
 * the matching type. Quote and chart windows report their lifecycle through the ItemAdded,
 * ItemChanged and ItemRemoved callbacks, which keep the two dropdown menus and their counts in
 * step. Login and order updates that may arrive on another thread are passed through Invoke to
 * their ThreadSafe counterparts.
 */
namespace RalvaLiaPro
{
	using Dratefen.Components;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Printing;
	using System.Windows.Forms;
	using System.Web.Services;
	using System.Xml.Serialization;
	using RalvaLia;

	public partial class MainForm : System.Windows.Forms.Form, IItemTracker<ChartForm>, IItemTracker<QuotesForm>, IConnectionStatus, INotifier
	{
		/// <summary>
		/// Set to true by mniExit_Click just before Application.Exit; being static, it is shared by
		/// every MainForm instance.
		/// </summary>
		private static bool exitRequested;

		/// <summary>
		/// Points the slider panel at the active child's WealthScript, or at null when the child
		/// provides none. Save and Reset are shown only for scripts that have parameters. Both
		/// start disabled here, but EnableSliders then sets their Enabled state from the slider
		/// panel.
		/// </summary>
		public void BuildParameterSliders()
		{
			WealthScript strategy = null;
			// Only BuildParameterSliders and ExecuteCompleted change the rerun link's visibility;
			// EnableSliders touches only its Enabled state.
			linkRerun.Visible = false;
			Form activeMdiChild = this.ActiveMdiChild;
			if (activeMdiChild is IWealthScriptProvider)
			{
				strategy = (activeMdiChild as IWealthScriptProvider).WealthScript;
			}
			this.paramSliders.WealthScript = strategy;
			if (strategy != null)
			{
				this.linkSaveParams.Visible = strategy.Parameters.Count > 0;
				this.linkResetParams.Visible = this.linkSaveParams.Visible;
				this.linkSaveParams.Enabled = false;
				this.linkResetParams.Enabled = false;
			}
			else
			{
				this.linkSaveParams.Visible = false;
				this.linkResetParams.Visible = false;
			}
			// Must run after the link setup above, because it overwrites the Enabled values set
			// there.
			this.EnableSliders();
			// The label colour and unsaved flag change only while the sliders are enabled; while
			// the active chart streams, the previous colour stays.
			if (this.paramSliders.Enabled)
			{
				if (activeMdiChild is IWealthScriptProvider)
				{
					if ((activeMdiChild as IWealthScriptProvider).ParametersNeedSave)
					{
						this.lblParameters.ForeColor = Color.Red;
						this.FlagUnsavedChangesForActive(true);
					}
					else
					{
						this.lblParameters.ForeColor = Color.FromKnownColor(KnownColor.ControlText);
						this.FlagUnsavedChangesForActive(false);
					}
				}
				else
				{
					this.lblParameters.ForeColor = Color.FromKnownColor(KnownColor.ControlText);
					this.FlagUnsavedChangesForActive(false);
				}
			}
		}

		/// <summary>
		/// Sliders are locked while the active chart streams. With no active chart they stay
		/// enabled. The three links always copy the slider panel's result.
		/// </summary>
		public void EnableSliders()
		{
			if (ActiveChartWindow != null)
			{
				this.paramSliders.Enabled = !this.ActiveChartWindow.IsStreaming;
			}
			else
			{
				this.paramSliders.Enabled = true;
			}
			this.linkRerun.Enabled = this.paramSliders.Enabled;
			this.linkResetParams.Enabled = this.paramSliders.Enabled;
			this.linkSaveParams.Enabled = this.paramSliders.Enabled;
		}
		/// <summary>
		/// Runs the MDI activation handler with empty event args, as if the current child had just
		/// been activated.
		/// </summary>
		public void ActivateMdiChild()
		{
			this.MainForm_MdiChildActivate(this, EventArgs.Empty);
		}

		/// <summary>
		/// Scans MdiChildren from last to first and returns the first QuotesForm in the requested
		/// mode. Example: if two quote windows share that mode, the one later in the array wins. A
		/// new window is created, parented and shown only when none matches.
		/// </summary>
		public QuotesForm GetQuoteForm(AutoTradingMode mode)
		{
			for (int i = this.MdiChildren.Length - 1; i >= 0; i--)
			{
				if (this.MdiChildren[i] is QuotesForm)
				{
					QuotesForm quotesForm = this.MdiChildren[i] as QuotesForm;
					if (quotesForm.AutoTradingMode == mode)
					{
						return quotesForm;
					}
				}
			}
			QuotesForm newQuotesForm = new QuotesForm();
			newQuotesForm.MdiParent = this;
			newQuotesForm.AutoTradingMode = mode;
			newQuotesForm.Show();
			return newQuotesForm;
		}

		/// <summary>
		/// Both Tag and tag are typed object, so the tag test is a reference comparison; a null tag
		/// matches charts whose Tag is null. Returns the first match in MdiChildren order, or null.
		/// </summary>
		public ChartForm FindStrategyFormByTag(Strategy strategy, object tag)
		{
			foreach (Form form in MdiChildren)
			{
				if (form is ChartForm)
				{
					ChartForm result = form as ChartForm;
					if (form.Tag == tag && result.Strategy == strategy)
					{
						return result;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Does nothing when no chart window is active.
		/// </summary>
		public void PlotIndicator(IndicatorHelper helper)
		{
			ChartForm cf = ActiveChartWindow;
			if (cf != null)
			{
				cf.PlotIndicator(helper);
			}
		}

		/// <summary>
		/// Creates, parents and shows the strategy center only while Instance is null. Every call
		/// then brings it to the front and restores it to Normal, which also undoes minimizing or
		/// maximizing.
		/// </summary>
		public StrategyCenterForm CreateStrategyCenter()
		{
			if (StrategyCenterForm.Instance == null)
			{
				StrategyCenterForm.Instance = new StrategyCenterForm();
				StrategyCenterForm.Instance.MdiParent = this;
				StrategyCenterForm.Instance.Show();
			}
			StrategyCenterForm.Instance.BringToFront();
			StrategyCenterForm.Instance.WindowState = FormWindowState.Normal;
			return StrategyCenterForm.Instance;
		}

		public void ShowLoggedInState(bool loggedIn)
		{
			// Invoke blocks the caller until the UI thread has run ShowLoggedInStateThreadSafe.
			Invoke(new BoolCallback(ShowLoggedInStateThreadSafe), new object[1]
			{
				loggedIn
			});
		}

		/// <summary>
		/// Sets the login button and menu caption from the auth provider's phrases. Logout stops
		/// streaming; login reloads the account and route lists. Both paths then refresh the trade
		/// ticket and every chart window.
		/// </summary>
		public void ShowLoggedInStateThreadSafe(bool loggedIn)
		{
			btnLogin.Checked = loggedIn;
			if (loggedIn)
			{
				btnLogin.Text = MainModule.Instance.AuthProvider.LoggedInPhrase;
				mniLogin.Text = MainModule.Instance.AuthProvider.LoggedInPhrase;
			}
			else
			{
				btnLogin.Text = MainModule.Instance.AuthProvider.LoginPhrase;
				mniLogin.Text = MainModule.Instance.AuthProvider.LoginPhrase;
			}
			if (!loggedIn)
			{
				MainModule.Instance.StreamingProvider.DisconnectStreaming(this);
				// Only the active chart's streaming flag is cleared here; the other charts react
				// in their own ShowLoggedInState call at the end.
				ChartForm activeChartWindow = ActiveChartWindow;
				if (activeChartWindow != null && activeChartWindow.IsStreaming)
				{
					activeChartWindow.IsStreaming = false;
				}
			}
			if (loggedIn)
			{
				if (MainModule.Instance.BrokerProvider != null)
				{
					// The old selection is saved before Clear so it can be restored. Fallback
					// order: previous account, then DefaultAccountNumber, then the first item.
					// Example: if the previous and default accounts are both missing from three
					// accounts, index 0 is chosen. The index stays -1 only when the list is empty.
					string lastAccount = cmbAccount.Text;
					cmbAccount.Items.Clear();
					foreach (Account account in MainModule.Instance.BrokerProvider.Accounts)
					{
						cmbAccount.Items.Add(account.AccountNumber);
					}
					cmbAccount.SelectedIndex = cmbAccount.Items.IndexOf(lastAccount);
					if (cmbAccount.SelectedIndex == -1)
					{
						cmbAccount.SelectedIndex = cmbAccount.Items.IndexOf(MainModule.Instance.DefaultAccountNumber);
					}
					if (cmbAccount.SelectedIndex == -1 && cmbAccount.Items.Count > 0)
					{
						cmbAccount.SelectedIndex = 0;
					}
					// Routes fall back only to the previous route and then to the first item;
					// there is no default route.
					string lastRoute = cmbTradeRoute.Text;
					cmbTradeRoute.Items.Clear();
					IList<string> routes = MainModule.Instance.BrokerProvider.Routes;
					foreach (string item in routes)
					{
						cmbTradeRoute.Items.Add(item);
					}
					cmbTradeRoute.SelectedIndex = cmbTradeRoute.Items.IndexOf(lastRoute);
					if (cmbTradeRoute.SelectedIndex == -1 && cmbTradeRoute.Items.Count > 0)
					{
						cmbTradeRoute.SelectedIndex = 0;
					}
				}
				// The signals form is refreshed only when it belongs to this main form.
				if (WealthSignalsForm.Instance != null && WealthSignalsForm.Instance.MyMainForm == this)
				{
					WealthSignalsForm.Instance.PopulateAccountTradeTypes();
				}
			}
			// Runs after both login and logout.
			this.UpdateTradeTicket();
			foreach (Form form in MdiChildren)
			{
				if (form is ChartForm)
				{
					ChartForm chartForm = form as ChartForm;
					chartForm.ShowLoggedInState(loggedIn);
				}
			}
		}

		/// <summary>
		/// Chart, quote and strategy-center windows each receive the mode; other child types are
		/// skipped.
		/// </summary>
		public void ShowAutoTradingState(AutoTradingMode mode)
		{
			foreach (Form form in MdiChildren)
			{
				if (form is ChartForm)
				{
					ChartForm chartForm = form as ChartForm;
					chartForm.ShowAutoTradingState(mode);
				}
				else if (form is QuotesForm)
				{
					QuotesForm quotesForm = form as QuotesForm;
					quotesForm.ShowAutoTradingState(mode);
				}
				else if (form is StrategyCenterForm)
				{
					StrategyCenterForm strategyCenterForm = form as StrategyCenterForm;
					strategyCenterForm.ShowAutoTradingState(mode);
				}
			}
		}

		/// <summary>
		/// The new form is returned directly because this method does not set Instance. For an
		/// existing form, its MDI parent is raised first, then the form itself, which is restored
		/// to Normal.
		/// </summary>
		public DataManagerForm CreateDataManager()
		{
			if (DataManagerForm.Instance == null)
			{
				DataManagerForm dataManagerForm = new DataManagerForm();
				dataManagerForm.MdiParent = this;
				dataManagerForm.Show();
				return dataManagerForm;
			}
			DataManagerForm.Instance.MdiParent.BringToFront();
			DataManagerForm.Instance.BringToFront();
			DataManagerForm.Instance.WindowState = FormWindowState.Normal;
			return DataManagerForm.Instance;
		}

		/// <summary>
		/// Same create-or-raise pattern as CreateDataManager, applied to the index manager.
		/// </summary>
		public IndexManagerForm CreateIndexManager()
		{
			if (IndexManagerForm.Instance == null)
			{
				IndexManagerForm indexManagerForm = new IndexManagerForm();
				indexManagerForm.MdiParent = this;
				indexManagerForm.Show();
				return indexManagerForm;
			}
			IndexManagerForm.Instance.MdiParent.BringToFront();
			IndexManagerForm.Instance.BringToFront();
			IndexManagerForm.Instance.WindowState = FormWindowState.Normal;
			return IndexManagerForm.Instance;
		}

		public void ItemAdded(QuotesForm item)
		{
			// openQuoteCount counts open quote windows and drives the "Quotes (n)" caption. Each ItemAdded
			// must be paired with exactly one ItemRemoved, or the count drifts.
			this.openQuoteCount++;
			this.dropdownQuotes.Text = "Quotes (" + this.openQuoteCount + ")";
			// The caption passed to the constructor is overwritten with "Quote" and stays that way
			// until ItemChanged copies the form's text. The Tag holds the form itself, which is
			// how ItemChanged and ItemRemoved find this entry by reference.
			ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem(item.Text);
			toolStripMenuItem.Text = "Quote";
			toolStripMenuItem.Tag = item;
			toolStripMenuItem.Click += this.QuoteMenuItem_Click;
			toolStripMenuItem.Checked = true;
			this.dropdownQuotes.DropDownItems.Add(toolStripMenuItem);
		}

		/// <summary>
		/// Updates the first dropdown entry whose Tag is this form; does nothing when no entry
		/// matches.
		/// </summary>
		public void ItemChanged(QuotesForm item)
		{
			foreach (ToolStripItem toolStripItem in this.dropdownQuotes.DropDownItems)
			{
				if (toolStripItem.Tag == item)
				{
					toolStripItem.Text = item.Text;
					break;
				}
			}
		}

		public void ItemRemoved(QuotesForm item)
		{
			// The loop breaks right after Remove, so the collection is never enumerated again
			// after it changes.
			foreach (ToolStripItem toolStripItem in this.dropdownQuotes.DropDownItems)
			{
				if (toolStripItem.Tag == item)
				{
					this.dropdownQuotes.DropDownItems.Remove(toolStripItem);
					break;
				}
			}
			// The caption drops its count at zero, so a single closed window leaves plain
			// "Quotes".
			this.openQuoteCount--;
			if (this.openQuoteCount == 0)
			{
				this.dropdownQuotes.Text = "Quotes";
			}
			else
			{
				this.dropdownQuotes.Text = "Quotes (" + this.openQuoteCount + ")";
			}
		}

		public void ItemAdded(ChartForm item)
		{
			// In ToolStrip text "&&" shows as a single ampersand instead of marking a mnemonic.
			this.openChartCount++;
			this.dropdownCharts.Text = "Charts && Strategies (" + this.openChartCount + ")";
			ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem(item.Text);
			toolStripMenuItem.Text = "Chart";
			toolStripMenuItem.Tag = item;
			toolStripMenuItem.Click += this.ChartMenuItem_Click;
			toolStripMenuItem.Checked = true;
			this.dropdownCharts.DropDownItems.Add(toolStripMenuItem);
		}

		/// <summary>
		/// Chart version of the caption update: finds the entry by its form reference and copies
		/// the form's text.
		/// </summary>
		public void ItemChanged(ChartForm item)
		{
			foreach (ToolStripItem toolStripItem in this.dropdownCharts.DropDownItems)
			{
				if (toolStripItem.Tag == item)
				{
					toolStripItem.Text = item.Text;
					break;
				}
			}
		}

		public void ItemRemoved(ChartForm item)
		{
			// As with quotes, breaking right after Remove keeps the enumeration valid.
			foreach (ToolStripItem toolStripItem in this.dropdownCharts.DropDownItems)
			{
				if (toolStripItem.Tag == item)
				{
					this.dropdownCharts.DropDownItems.Remove(toolStripItem);
					break;
				}
			}
			// Same pairing rule as for quotes: openChartCount is decremented whether or not a menu entry
			// matched.
			this.openChartCount--;
			if (this.openChartCount == 0)
			{
				this.dropdownCharts.Text = "Charts && Strategies";
			}
			else
			{
				this.dropdownCharts.Text = "Charts && Strategies (" + this.openChartCount + ")";
			}
		}
		public void UpdateStreamingSymbols(IList<string> symbols)
		{
			// When StreamingConnected is false, no subscriptions or status labels change; only liststreamsymbols is
			// refreshed below. The next call then compares against this new list, not against what
			// is actually subscribed.
			if (this.StreamingConnected)
			{
				foreach (string current in this.liststreamsymbols)
				{
					if (!symbols.Contains(current))
					{
						this.streamingQuoteManager.Unsubscribe(current);
					}
				}
				// Status items with a non-null Tag are treated as symbol labels. Walking backwards
				// keeps removals from shifting indexes not yet visited.
				for (int i = this.status.Items.Count - 1; i >= 0; i--)
				{
					if (this.status.Items[i].Tag != null)
					{
						this.status.Items.Remove(this.status.Items[i]);
					}
				}
				foreach (string symbol in symbols)
				{
					ToolStripStatusLabel toolStripStatusLabel = new ToolStripStatusLabel(symbol);
					toolStripStatusLabel.BorderSides = ToolStripStatusLabelBorderSides.Right;
					this.status.Items.Add(toolStripStatusLabel);
					// Tagging the label with its symbol is what lets the loop above remove it on
					// the next call.
					toolStripStatusLabel.Tag = symbol;
				}
				// The connection status and provider are assigned again on every connected call,
				// before any new subscription.
				this.streamingQuoteManager.ConnectionStatus = this;
				this.streamingQuoteManager.Provider = MainModule.Instance.StreamingProvider;
				// Only symbols missing from the previous list are subscribed, so kept symbols are
				// not subscribed twice.
				foreach (string symbol in symbols)
				{
					if (!this.liststreamsymbols.Contains(symbol))
					{
						this.streamingQuoteManager.Subscribe(symbol);
					}
				}
			}
			// liststreamsymbols always ends up holding a copy of the latest symbols. Example: old {A,B}, new
			// {B,C} unsubscribes A, subscribes C and leaves B untouched.
			this.liststreamsymbols.Clear();
			foreach (string symbol in symbols)
			{
				this.liststreamsymbols.Add(symbol);
			}
		}
		/// <summary>
		/// Reads the order counts from the trade manager; must run on the UI thread, so other
		/// threads call OrdersUpdated.
		/// </summary>
		public void OrdersUpdatedThreadSafe()
		{
			this.statusOrders.Text = "Orders: " + MainModule.Instance.TradeManager.OrderCount;
			this.statusActive.Text = "Active Orders: " + MainModule.Instance.TradeManager.ActiveOrderCount;
		}

		public void OrdersUpdated()
		{
			// Invoke blocks until the status labels have been updated on the UI thread.
			this.Invoke(new OrdersUpdatedCallback(this.OrdersUpdatedThreadSafe));
		}

		/// <summary>
		/// Each flag chooses ControlText or GrayText for its group of controls. Of these controls,
		/// only cmbSymbol is actually disabled; the rest are only recoloured. combinationStrategy
		/// also greys scale and positions. Example: settings true with combinationStrategy true
		/// leaves range and symbol normal but greys scale.
		/// </summary>
		public void SetDataPanelState(bool settings, bool tree, bool positions, bool parameters, bool combinationStrategy)
		{
			Color foreColor = Color.FromKnownColor(KnownColor.ControlText);
			Color grayedColor = Color.FromKnownColor(KnownColor.GrayText);
			Color color = settings ? foreColor : grayedColor;
			this.lblRange.ForeColor = color;
			this.dataRange.ForeColor = color;
			this.lblSymbol.ForeColor = color;
			this.cmbSymbol.ForeColor = color;
			this.btnGo.ForeColor = color;
			this.lblScale.ForeColor = (combinationStrategy ? grayedColor : color);
			this.scale.ForeColor = this.lblScale.ForeColor;
			this.cmbSymbol.Enabled = settings;
			color = (tree ? foreColor : grayedColor);
			this.lblDataSets.ForeColor = color;
			this.treeDataSources.ForeColor = color;
			color = (positions ? foreColor : grayedColor);
			if (combinationStrategy)
			{
				color = grayedColor;
			}
			this.lblPositions.ForeColor = color;
			this.posSize.ForeColor = color;
			// Red marks parameters that need saving. FlagUnsavedChangesForActive receives true only when the
			// parameters flag is set and the color actually became Red.
			if (this.ActiveMdiChild is IWealthScriptProvider && (this.ActiveMdiChild as IWealthScriptProvider).ParametersNeedSave)
			{
				foreColor = Color.Red;
			}
			// When parameters is false the label turns grey and the flag is cleared, even if a
			// save is pending.
			color = (parameters ? foreColor : grayedColor);
			this.lblParameters.ForeColor = color;
			this.FlagUnsavedChangesForActive(color == Color.Red);
		}

		public void ChangeScale(BarScale scale, int barInterval)
		{
			ChartForm cf = this.ActiveChartWindow;
			if (cf != null)
			{
				// Combination strategies keep their scale. For any other chart the scale is set,
				// streaming is reset and the chart is rerun with the symbol box text.
				if (cf.Strategy == null || cf.Strategy.StrategyType != StrategyType.Combination)
				{
					cf.BarDataScale = new BarDataScale(scale, barInterval);
					cf.ResetStreaming();
					cf.GoButtonPressed(this.cmbSymbol.Text, false);
				}
			}
			else if (this.ActiveMdiChild is StrategyRanking)
			{
				// A strategy ranking gets the interval, the scale and a BarDataScale built from
				// both.
				StrategyRanking sr = this.ActiveMdiChild as StrategyRanking;
				sr.BarInterval = barInterval;
				sr.BarScale = scale;
				sr.BarDataScale = new BarDataScale(scale, barInterval);
			}
			// Runs in every case, including when neither kind of window is active.
			this.SynchActiveChartDataRange();
		}

		public void ShowNavBarIcons()
		{
			// Items are walked in order, and the loop stops at the first item whose Tag is not a
			// string. Items after it stay unchanged even if tagged. Only items tagged "P" switch
			// style; text-only mode adds 16 pixels of right padding.
			foreach (ToolStripItem toolStripItem in this.toolbarNav.Items)
			{
				if (!(toolStripItem.Tag is string))
				{
					break;
				}
				string tag = toolStripItem.Tag as string;
				if (tag == "P")
				{
					if (this.mniNavIcons.Checked)
					{
						toolStripItem.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
						toolStripItem.Padding = new Padding(0, 0, 0, 0);
					}
					else
					{
						toolStripItem.DisplayStyle = ToolStripItemDisplayStyle.Text;
						toolStripItem.Padding = new Padding(0, 0, 16, 0);
					}
				}
			}
		}

		/// <summary>
		/// Copies the chart's range and streaming flag into the shared control, then redraws its
		/// text.
		/// </summary>
		public void SynchDataRangeControl(ChartForm chartForm)
		{
			this.dataRange.DataRange = chartForm.DataRange;
			this.dataRange.IsStreaming = chartForm.IsStreaming;
			this.dataRange.UpdateText();
		}

		/// <summary>
		/// Sets every chart, then calls EnableSliders because the active chart's streaming flag
		/// decides whether the sliders are locked.
		/// </summary>
		public void SetStreamingGlobal(bool streaming)
		{
			foreach (Form form in MdiChildren)
			{
				if (form is ChartForm)
				{
					ChartForm chartForm = form as ChartForm;
					chartForm.IsStreaming = streaming;
				}
			}
			this.EnableSliders();
		}

		public void CloseAndReopenStrategy(ChartForm oldChartForm, Strategy strategy)
		{
			// Bounds are read before Close so the new window can take the same position and size.
			// It opens on its Editor tab.
			Rectangle bounds = oldChartForm.Bounds;
			oldChartForm.Close();
			ChartForm chartForm = this.OpenStrategyWindow(strategy);
			chartForm.SelectTab("Editor");
			chartForm.Bounds = bounds;
		}

		public void ExecuteCompleted()
		{
			// Hides the rerun link once execution ends.
			this.linkRerun.Visible = false;
		}
		/// <summary>
		/// Checks are made in order: no child turns edit and print off; list-style windows get
		/// print plus copy-only edit. For charts, the Editor tab gets everything; the Chart tab
		/// gets copy and print; tab names containing Alert or Strategy Summary get copy-only. Any
		/// other tab follows the selected visualizer.
		/// </summary>
		public void EnableEditAndPrintMenu()
		{
			if (this.ActiveMdiChild == null)
			{
				this.mniEdit.Enabled = false;
				this.mniPrint.Enabled = false;
				return;
			}
			if (this.ActiveMdiChild is AccountsPositionsForm)
			{
				this.mniPrint.Enabled = true;
				this.EnableCopyOnlyEditMenu();
				return;
			}
			if (this.ActiveMdiChild is OrdersAlertsForm)
			{
				this.mniPrint.Enabled = true;
				this.EnableCopyOnlyEditMenu();
				return;
			}
			if (this.ActiveMdiChild is StrategyCenterForm)
			{
				this.mniPrint.Enabled = true;
				this.EnableCopyOnlyEditMenu();
				return;
			}
			if (this.ActiveMdiChild is QuotesForm)
			{
				this.mniPrint.Enabled = true;
				this.EnableCopyOnlyEditMenu();
				return;
			}
			if (this.ActiveMdiChild is StrategyRanking)
			{
				this.mniPrint.Enabled = true;
				this.EnableCopyOnlyEditMenu();
				return;
			}
			ChartForm cf = this.ActiveChartWindow;
			// The early returns that disable mniEdit leave its sub-items as they were; they stay
			// unreachable behind the disabled parent.
			if (cf == null)
			{
				this.mniEdit.Enabled = false;
				this.mniPrint.Enabled = false;
				return;
			}
			// Editor and Chart must match exactly; Alert and Strategy Summary only need to appear
			// in the tab name.
			if (cf.CurrentTabName == "Editor")
			{
				this.mniEdit.Enabled = true;
				this.mniPrint.Enabled = true;
				this.mniUndoDelete.Enabled = true;
				this.mniCut.Enabled = true;
				this.mniCopy.Enabled = true;
				this.mniPaste.Enabled = true;
				this.mniDelete.Enabled = true;
				this.mniSelectAll.Enabled = true;
				this.mniFind.Enabled = true;
				this.mniFindReplace.Enabled = true;
				this.mniSetTemplate.Enabled = true;
				return;
			}
			if (cf.CurrentTabName == "Chart")
			{
				this.mniEdit.Enabled = true;
				this.mniUndoDelete.Enabled = false;
				this.mniCut.Enabled = false;
				this.mniCopy.Enabled = true;
				this.mniPaste.Enabled = false;
				this.mniDelete.Enabled = false;
				this.mniSelectAll.Enabled = false;
				this.mniFind.Enabled = false;
				this.mniFindReplace.Enabled = false;
				this.mniSetTemplate.Enabled = false;
				this.mniPrint.Enabled = true;
				return;
			}
			if (cf.CurrentTabName.Contains("Alert"))
			{
				this.mniPrint.Enabled = true;
				this.EnableCopyOnlyEditMenu();
				return;
			}
			if (cf.CurrentTabName.Contains("Strategy Summary"))
			{
				this.mniPrint.Enabled = true;
				this.EnableCopyOnlyEditMenu();
				return;
			}
			// With a visualizer, Edit is enabled only when clipboard copy is supported, and Print
			// follows SupportsPrint.
			IPerformanceVisualizer selectedVisualizer = cf.SelectedVisualizer;
			if (selectedVisualizer == null)
			{
				this.mniEdit.Enabled = false;
				this.mniPrint.Enabled = false;
				return;
			}
			this.mniUndoDelete.Enabled = false;
			this.mniCut.Enabled = false;
			this.mniCopy.Enabled = selectedVisualizer.SupportClipboardCopy;
			this.mniEdit.Enabled = this.mniCopy.Enabled;
			this.mniPrint.Enabled = selectedVisualizer.SupportsPrint;
			this.mniPaste.Enabled = false;
			this.mniDelete.Enabled = false;
			this.mniSelectAll.Enabled = false;
			this.mniFind.Enabled = false;
			this.mniFindReplace.Enabled = false;
			this.mniSetTemplate.Enabled = false;
		}

		/// <summary>
		/// Shared by every copy-only case; leaves mniPrint to the caller.
		/// </summary>
		private void EnableCopyOnlyEditMenu()
		{
			this.mniEdit.Enabled = true;
			this.mniCopy.Enabled = true;
			this.mniUndoDelete.Enabled = false;
			this.mniCut.Enabled = false;
			this.mniPaste.Enabled = false;
			this.mniDelete.Enabled = false;
			this.mniSelectAll.Enabled = false;
			this.mniFind.Enabled = false;
			this.mniFindReplace.Enabled = false;
			this.mniSetTemplate.Enabled = false;
		}

		/// <summary>
		/// Appends an entry on every call without checking for duplicates; clicks go to
		/// ClickWorkspace.
		/// </summary>
		public void AddWorkspaceMenuItem(string workspace)
		{
			ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem(workspace);
			toolStripMenuItem.Click += this.ClickWorkspace;
			this.mniWorkspaces.DropDownItems.Add(toolStripMenuItem);
		}

		/// <summary>
		/// Finds the top-level menu by text, then its first sub-item whose text equals
		/// SubMenuItemText, and inserts the new item just before that anchor. Example: [A, Anchor]
		/// plus X gives [A, X, Anchor]. Repeating the call finds X right before Anchor and skips
		/// the insert. Nothing is added when either text is not found.
		/// </summary>
		public void AddDynamicMenuItem(DynamicMenuItem dynamicMenuItem)
		{
			foreach (ToolStripItem toolStripItem in this.menuMain.Items)
			{
				if (toolStripItem is ToolStripMenuItem)
				{
					ToolStripMenuItem toolStripMenuItem = toolStripItem as ToolStripMenuItem;
					if (toolStripItem.Text == dynamicMenuItem.MainMenuItemText)
					{
						for (int i = 0; i < toolStripMenuItem.DropDownItems.Count; i++)
						{
							if (toolStripMenuItem.DropDownItems[i] is ToolStripMenuItem)
							{
								ToolStripMenuItem subMenuItem = toolStripMenuItem.DropDownItems[i] as ToolStripMenuItem;
								if (subMenuItem.Text == dynamicMenuItem.SubMenuItemText)
								{
									ToolStripMenuItem newMenuItem = new ToolStripMenuItem(dynamicMenuItem.Text);
									newMenuItem.Click += dynamicMenuItem.OnClick;
									if (dynamicMenuItem.ItemImage != null)
									{
										newMenuItem.Image = dynamicMenuItem.ItemImage;
									}
									if (i == 0 || toolStripMenuItem.DropDownItems[i - 1].Text != dynamicMenuItem.Text)
									{
										toolStripMenuItem.DropDownItems.Insert(i, newMenuItem);
									}
									break;
								}
							}
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Keeps the linear and log buttons mutually exclusive.
		/// </summary>
		public void SetLogScaleButtonState(bool logScale)
		{
			this.btnLinear.Checked = !logScale;
			this.btnLog.Checked = logScale;
		}

		/// <summary>
		/// Creates and shows the debug window on first use, then appends the line.
		/// </summary>
		private void AddDebugLine(string line)
		{
			if (DebugForm.Instance == null)
			{
				DebugForm.Instance = new DebugForm();
				DebugForm.Instance.Show();
			}
			DebugForm.Instance.AddLine(line);
		}

		private void SetStatusMessage(string message)
		{
			this.statusMessage.Text = message;
			// Refresh repaints the status strip at once, so the message is visible even if the UI
			// thread stays busy afterwards.
			this.status.Refresh();
		}

		private void mniExit_Click(object sender, EventArgs e)
		{
			// The flag is set before Application.Exit starts closing forms, so it is already true
			// while they close.
			MainForm.exitRequested = true;
			Application.Exit();
		}
	}
}
