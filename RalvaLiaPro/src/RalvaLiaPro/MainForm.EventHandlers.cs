/*
 * Event handlers for the main MDI window. They cover strategy parameter sliders, the streaming
 * connection status bar, the data source tree, chart scale and log/linear display, printing,
 * workspaces and the trade ticket. Streaming callbacks (Connect, Disconnect, StatusUpdate) can be
 * called from other threads, so they marshal through Invoke to the *ThreadSafe methods, which
 * update the status labels, stream symbols and open child windows. On the trade ticket, changing
 * the route, action or order type refills the dependent combo boxes. Each of those handlers ends
 * in cmbTradeTIF_SelectedIndexChanged, which decides whether the place and stage buttons are
 * enabled.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Resources;
using System.Net;
using System.Windows.Forms;

using RalvaLia;
using RalvaLia.ChartControl;


using Dratefen.Components;

namespace RalvaLiaPro
{
	public partial class MainForm : System.Windows.Forms.Form, IItemTracker<ChartForm>, IItemTracker<QuotesForm>, IConnectionStatus, INotifier
	{
        /// <summary>
        /// Brings a quotes window forward when its menu item is clicked. The sender must be a
        /// ToolStripMenuItem whose Tag holds that QuotesForm; the Tag is cast directly, with no
        /// check.
        /// </summary>
        private void QuoteMenuItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem s = sender as ToolStripMenuItem;
            QuotesForm qf = (QuotesForm)s.Tag;
            qf.Activate();
            qf.WindowState = FormWindowState.Normal;
        }

        /// <summary>
        /// Saves the strategy through the provider first. Parameter values are stored only if
        /// SaveStrategy returns true; after that the dirty flag is cleared, the label goes back to
        /// normal text colour and both parameter links are disabled.
        /// </summary>
        private void linkSaveParams_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            if (ActiveMdiChild is IWealthScriptProvider)
            {
                IWealthScriptProvider cf = ActiveMdiChild as IWealthScriptProvider;
                if ((cf.Strategy != null) && (cf.WealthScript != null))
                {
                    // When the strategy save fails, nothing is stored and ParametersNeedSave stays
                    // true, so the links remain enabled.
                    if (!cf.SaveStrategy())
                        return;
                    MainModule.Instance.Strategies.SaveParameterValues(cf.Strategy, cf.WealthScript);
                    cf.ParametersNeedSave = false;
                    lblParameters.ForeColor = Color.FromKnownColor(KnownColor.ControlText);
                    FlagUnsavedChangesForActive(cf.ParametersNeedSave);
                }
            }
        }

        /// <summary>
        /// Restores the stored parameter values, or the defaults when none are stored. It then
        /// rebuilds the sliders so they show those values and reruns the active chart.
        /// </summary>
        private void linkResetParams_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            if (ActiveMdiChild is IWealthScriptProvider)
            {
                IWealthScriptProvider cf = ActiveMdiChild as IWealthScriptProvider;

                // Restore saved parameter values
                if (!MainModule.Instance.Strategies.LoadStrategyParameters(cf.Strategy, cf.WealthScript))
                {
                    // None saved so just reset to default
                    foreach (StrategyParameter param in cf.WealthScript.Parameters)
                        param.Reset();
                }

                // The values now match what is stored, so the window is no longer dirty and the
                // sliders are rebuilt to match.
                cf.ParametersNeedSave = false;
                BuildParameterSliders();
            }
            // The rerun depends only on an active chart window, not on whether the active child is
            // a strategy provider.
            if (ActiveChartWindow != null)
                btnGo.PerformClick();
        }

        /// <summary>
        /// Fills the panel and draws a one-pixel border in a fixed grey. The border rectangle uses
        /// Width - 1 and Height - 1 because a GDI+ outline covers one pixel past the given width
        /// and height; full size would clip the right and bottom edges.
        /// </summary>
        private void pnlParamBase_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            Pen BPen = new Pen(Color.FromArgb(167, 166, 170));
            Brush BBrush = new SolidBrush(pnlParamBase.BackColor);
            using (BBrush)
                e.Graphics.FillRectangle(BBrush, 0, 0, pnlParamBase.Width, pnlParamBase.Height);
            using (BPen)
                e.Graphics.DrawRectangle(BPen, 0, 0, pnlParamBase.Width - 1, pnlParamBase.Height - 1);
        }

		#region Streaming Connection Management
		/// <summary>
		/// Invoke blocks the calling thread until ConnectCallbackThreadSafe has run on the UI
		/// thread. This overload passes reconnect = false, so child windows are not refetched, and
		/// it leaves FlagDisconnected unchanged.
		/// </summary>
		public void Connect()
		{
			this.Invoke(new ToggleCallback(ConnectCallbackThreadSafe), new object[] { false /* reconnect */ });
		}

		/// <summary>
		/// Same as Connect(), but passes the reconnect flag through and then clears
		/// FlagDisconnected after the UI has been updated.
		/// </summary>
		public void Connect(bool reconnect)
		{
			this.Invoke(new ToggleCallback(ConnectCallbackThreadSafe), new object[] { reconnect });
			FlagDisconnected = false;
		}

		public void Disconnect()
		{
			// The disconnect UI runs only when isClosing is false. FlagDisconnected is set in
			// either case.
			if (!isClosing)
				this.Invoke(new SimpleCallback(DisconnectCallbackThreadSafe));
			FlagDisconnected = true;
		}

		/// <summary>
		/// Marshals a provider status message onto the UI thread. The work is done in
		/// StatusUpdateCallbackThreadSafe.
		/// </summary>
		public void StatusUpdate(ConnStatus status, int StatusCode, string Message)
		{
			this.Invoke(new ConnectionStatusCallback(StatusUpdateCallbackThreadSafe), new object[] { status, StatusCode, Message });
		}

		/// <summary>
		/// Runs on the UI thread. It shows the provider name and a green "(Connected)" label, both
		/// non-link, and marks streaming as connected. Only the first main form starts the ticker
		/// timer and loads the ticker symbols from the "StreamingSymbols" setting.
		/// </summary>
		private void ConnectCallbackThreadSafe(bool reconnect)
		{
			statusStreamingProvider.Text = MainModule.Instance.StreamingProvider.FriendlyName;
            statusStreamingProvider.Image = RalvaLiaPro.Properties.Resources.Streaming;
			statusStreamingProvider.Visible = true;
			statusStreamingProvider.ForeColor = Color.Black;
			statusStreamingProvider.IsLink = false;
			statusStreamingProvider.LinkBehavior = LinkBehavior.NeverUnderline;
			statusStreamingStatus.Text = "(Connected)";
			statusStreamingStatus.ForeColor = Color.Green;
			statusStreamingStatus.Visible = true;
			statusStreamingStatus.IsLink = false;
			statusStreamingStatus.LinkBehavior = LinkBehavior.NeverUnderline;
			StreamingConnected = true;
			if (this.IsFirstMainForm)
			{
				timerStreamingTick.Enabled = true;
				string streamingSymbols = MainModule.Instance.Settings.Get("StreamingSymbols", ".DJI,.IXIC,.SPX");

				// Splitting an empty string yields one empty element. For example, "" becomes
				// [""], which the Trim check replaces with an empty array so no blank symbol is
				// handed on. A value such as ".DJI,.IXIC" gives two symbols.
				string[] smbarray = streamingSymbols.Split(','); 
							
				if (streamingSymbols.Trim()=="")
					smbarray = new string[0]; 
				UpdateStreamingSymbols(smbarray);
			}
			// After connecting, the "off" toggle is shown and the "on" toggle is hidden, matching
			// statusStreamingSymbolsOff_Click and statusStreamingSymbolsOn_Click.
			statusStreamingSymbolsOff.Visible = true;
			statusStreamingSymbolsOn.Visible = false;

			// Refetch all, if applicable
			if (reconnect)
			{
				// On reconnect, each chart that lost its stream is reconnected, and every quotes
				// and positions window is reconnected.
				foreach (Form f in MdiChildren)
				{
					// Charts
					if (f is ChartForm)
					{
						ChartForm cf = f as ChartForm;
						if (cf.DisconnectedWhileStreaming)
							cf.Connect(reconnect);

						// A chart that is still streaming has IsStreaming set false and then true,
						// so its setter runs for both states rather than seeing an unchanged
						// value.
						if (cf.IsStreaming)
						{
							cf.IsStreaming = false;
							cf.IsStreaming = true;
						}
					}
					// QuotesForm
					if (f is QuotesForm)
					{
						QuotesForm qf = f as QuotesForm;
						qf.Connect(reconnect);
					}
					// Streaming Positions
					if (f is AccountsPositionsForm)
					{
						AccountsPositionsForm af = f as AccountsPositionsForm;
						af.Connect(reconnect);
					}
				}
			}
		}

		/// <summary>
		/// Reverses ConnectCallbackThreadSafe. The provider and status labels turn red and become
		/// underlined links, whose click handlers call ConnectStreaming. The ticker symbols are
		/// unsubscribed, and every chart and positions window is told to disconnect.
		/// </summary>
		private void DisconnectCallbackThreadSafe()
		{
			StreamingConnected = false;

			if (this.IsFirstMainForm)
				timerStreamingTick.Enabled = false;

			statusStreamingStatus.Text = "(Disconnected)";
            statusStreamingProvider.Image = RalvaLiaPro.Properties.Resources.StreamingDisconnect;
			statusStreamingStatus.ForeColor = Color.Red;
			statusStreamingStatus.IsLink = true;
			statusStreamingStatus.LinkBehavior = LinkBehavior.AlwaysUnderline;
			statusStreamingProvider.ForeColor = Color.Red;
			statusStreamingProvider.IsLink = true;
			statusStreamingProvider.LinkBehavior = LinkBehavior.AlwaysUnderline;

			foreach (string symbol in liststreamsymbols)
				streamingQuoteManager.Unsubscribe(symbol);

			// Clearing the list after unsubscribing means statusStreamingSymbolsOn_Click has
			// nothing to resubscribe until the list is filled again.
			liststreamsymbols.Clear();

			foreach (Form f in MdiChildren)
			{
				if (f is ChartForm)
				{
					ChartForm cf = f as ChartForm;
					cf.Disconnect();
					// Charts also have their streaming flag cleared, so the reconnect path in
					// ConnectCallbackThreadSafe recovers them through DisconnectedWhileStreaming
					// rather than through IsStreaming.
					cf.IsStreaming = false;
				}
				if (f is AccountsPositionsForm)
				{
					AccountsPositionsForm af = f as AccountsPositionsForm;
					af.Disconnect();
				}

			}
		}

		/// <summary>
		/// Colours the status text by connection state. Disconnected and any unlisted value share
		/// the default branch (red), and Information is olive even though its case is written after
		/// default.
		/// </summary>
		private void StatusUpdateCallbackThreadSafe(ConnStatus status, int StatusCode, string Message)
		{
			switch (status)
			{
				case ConnStatus.Connected:
					statusStreamingStatus.ForeColor = Color.Green;
					break;
				case ConnStatus.Disconnected:
				default:
					statusStreamingStatus.ForeColor = Color.Red;
					break;
				case ConnStatus.Information:
					statusStreamingStatus.ForeColor = Color.Olive;
					break;
			}

			// A non-zero code is prefixed to the text. For example, code 503 with "Busy" shows
			// "503: Busy", while code 0 shows "Busy" unchanged.
			if (StatusCode != 0)
				Message = StatusCode + ": " + Message;
			statusStreamingStatus.Text = Message;
		}
		#endregion

		/// <summary>
		/// Takes the node under the point recorded in treeDataSources_MouseDown, not the dragged
		/// item from the event. A press on empty space gives null, and then no drag starts.
		/// </summary>
		private void treeDataSources_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			TreeNode tn = treeDataSources.GetNodeAt(mouseDownX, mouseDownY);
			if (tn != null)
				treeDataSources.DoDragDrop(tn, DragDropEffects.Copy);
		}

		/// <summary>
		/// Any drag over the tree is shown as a copy.
		/// </summary>
		private void treeDataSources_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			e.Effect = DragDropEffects.Copy;
		}

		/// <summary>
		/// Stores the press position for treeDataSources_ItemDrag, which later looks up the node
		/// under that point.
		/// </summary>
		private void treeDataSources_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			mouseDownX = e.X;
			mouseDownY = e.Y;
		}

        /// <summary>
        /// Creates DataPath\Workspaces if needed so the save has a target, then writes Default.ws
        /// there. The confirmation appears only when SaveWorkspaceTo returns true.
        /// </summary>
        private void mniSetDefaultWorkspace_Click(object sender, EventArgs e)
        {
            string path = MainModule.Instance.DataPath + "\\Workspaces";
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            if (SaveWorkspaceTo(path + "\\Default.ws"))
                MessageBox.Show("Default Workspace saved");
        }

        /// <summary>
        /// Rejects a scale only when the provider can neither update that scale dynamically nor
        /// convert the loaded bars to it. In that case the scale control goes back to
        /// PreviousDataScale. With no data source loaded, the change is applied without this check.
        /// </summary>
        private void txtScaleInterval_ValueChanged(object sender, EventArgs e)
        {
            if (DataSource != null)
            {
                if ((!DataSource.Provider.SupportsDynamicUpdate(scale.DataScale.Scale)) &&
                       (!DataSource.BarDataScale.CanConvertTo(scale.DataScale)))
                {
                    string s = "{0}{1} data scales are not supported by the data provider: {2}";
                    string interval;
                    // The interval is left out when it is 0. For example, interval 5 gives "5
                    // Minute data scales…", while interval 0 gives only the scale name followed by
                    // the rest of the message.
                    if (scale.DataScale.BarInterval == 0)
                        interval = "";
                    else
                        interval = scale.DataScale.BarInterval.ToString() + " ";
                    s = String.Format(s, interval, scale.DataScale.Scale.ToString(), DataSource.Provider.FriendlyName);
                    MessageBox.Show(s, Application.ProductName);
                    scale.DataScale = scale.PreviousDataScale;
                    return;
                }
            }
            ChangeScale(scale.DataScale.Scale, scale.DataScale.BarInterval);
        }

        /// <summary>
        /// Copies the active chart's editor code into MainModule as the template code. Only the
        /// strategy references go into settings, and SaveSettings runs only when the chart has a
        /// strategy.
        /// </summary>
        private void mniSetTemplate_Click(object sender, EventArgs e)
        {
            ChartForm active = ActiveChartWindow;
            if (active == null)
                return;

            if (MessageBox.Show("Do you want the code that is currently in the Editor window to be used whenever a new Strategy window is created?",
                                        "Set Default Template Code", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                MainModule.Instance.StrategyTemplateCode = active.EditorCode;
                if (active.Strategy != null)
                {
                    MainModule.Instance.Settings.Set("TemplateReferences", active.Strategy.References);
                    MainModule.Instance.SaveSettings();
                }
                MessageBox.Show("Template Code was set");
            }
        }

        /// <summary>
        /// Handles a slider move. Nothing happens while the active chart is busy. In single-symbol
        /// mode a move marks the chart dirty, may beep, and reruns the strategy through btnGo. In
        /// multi-symbol mode there is no automatic rerun; linkRerun is shown instead. Any exception
        /// ends up in a message box titled "Parameters".
        /// </summary>
        private void UiParam_ValueChanged(object sender, EventArgs e)
        {
            if ((ActiveChartWindow != null) && (ActiveChartWindow.IsBusy))
                return;

            ParameterSlider slider = (ParameterSlider)sender;

            try
            {
                if (ActiveChartWindow != null)
                {
                    if (!ActiveChartWindow.MultiSymbolMode)
                    {
                        // With no symbol loaded, only the optimizer views are refreshed. The
                        // window is not marked dirty and no rerun happens.
                        if (Symbol == "")
                        {
                            // How did we get in here w/o a symbol?
                            ActiveChartWindow.RefreshOptimizerViews();
                            return;
                        }

                        ActiveChartWindow.ParametersNeedSave = true;
                        if (MainModule.Instance.Settings.Get("SoundsParameters", true))
                            MainModule.Instance.PlaySound(RalvaLiaPro.Properties.Resources.ShortBeep, false);

                        // SliderValueChanging is set before the rerun is triggered, so that rerun
                        // happens while the flag is true.
                        ActiveChartWindow.SliderValueChanging = true;
                        btnGo.PerformClick();
                    }
                    if ((ActiveChartWindow != null) && ActiveChartWindow.MultiSymbolMode)
                        linkRerun.Visible = true;

                    // Whether or not a rerun happened, the chart is marked dirty, the label turns
                    // red and the save/reset links are enabled.
                    ActiveChartWindow.ParametersNeedSave = true;
                    lblParameters.ForeColor = Color.Red;
                    FlagUnsavedChangesForActive(true);
                    ActiveChartWindow.RefreshOptimizerViews();
                }
                else
                {
                    // There's no chart window open, and we are probably testing a strategy in an editor. Issue an alert sound.
                    IWealthScriptProvider cf = ActiveMdiChild as IWealthScriptProvider;
                    if (cf != null)
                    {
                        cf.ParametersNeedSave = true;
                        if (MainModule.Instance.Settings.Get("SoundsParameters", true))
                            MainModule.Instance.PlaySound(RalvaLiaPro.Properties.Resources.ShortBeep, false);
                        lblParameters.ForeColor = Color.Red;
                        FlagUnsavedChangesForActive(true);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Parameters");
            }
        }

        /// <summary>
        /// Enables or disables the save and reset links together. They are enabled only while
        /// parameter changes are unsaved.
        /// </summary>
        private void FlagUnsavedChangesForActive(bool saveable)
        {
            linkSaveParams.Enabled = saveable;
            linkResetParams.Enabled = saveable;
        }

        /// <summary>
        /// Sets the flag on the shared renderer in MainModule and on the active chart's own
        /// renderer, then redraws that chart. Other open charts keep their current setting.
        /// btnLog_Click mirrors this with true.
        /// </summary>
        private void btnLinear_Click(object sender, EventArgs e)
        {
            MainModule.Instance.Renderer.LogScale = false;
            btnLinear.Checked = true;
            btnLog.Checked = false;
            ChartForm active = ActiveChartWindow;
            if (active != null)
            {
                active.Renderer.LogScale = false;
                active.RefreshChart();
            }
        }

        private void btnLog_Click(object sender, EventArgs e)
        {
            MainModule.Instance.Renderer.LogScale = true;
            btnLinear.Checked = false;
            btnLog.Checked = true;
            ChartForm active = ActiveChartWindow;
            if (active != null)
            {
                active.Renderer.LogScale = true;
                active.RefreshChart();
            }
        }

        /// <summary>
        /// Updates the status-bar ticker, but only when the quote manager reports a fresh quote.
        /// Status items with a Tag are treated as ticker labels, and the Tag must be the symbol
        /// string.
        /// </summary>
        private void timerStreamingTick_Tick(object sender, System.EventArgs e)
        {
            if (streamingQuoteManager.FreshQuoteReady)
            {
                foreach (ToolStripItem tsi in status.Items)
                {
                    if (tsi.Tag != null)
                    {
                        if (tsi is ToolStripStatusLabel)
                        {
                            ToolStripStatusLabel tssl = tsi as ToolStripStatusLabel;
                            string sym = (string)tsi.Tag;
                            Quote q = streamingQuoteManager.GetLastQuote(sym);
                            if (q != null)
                            {
                                string chg = "";
                                double close = q.PreviousClose;

                                // The change is price minus previous close, in N2 format, with "+"
                                // added for zero or gains. For example, price 101.5 and previous
                                // close 100 show "SYM 101.50 (+1.50)" in green. An unchanged price
                                // shows "+0.00" and keeps the earlier colour. A previous close of
                                // 0 shows the price alone and does not recolour.
                                if (close != 0.0)
                                {
                                    double quoteChange = q.Price - close;
                                    chg = quoteChange.ToString("N2");
                                    if (quoteChange >= 0)
                                        chg = "+" + chg;
                                    if (q.Price > close)
                                        tssl.ForeColor = Color.Green;
                                    else if (q.Price < close)
                                        tssl.ForeColor = Color.Red;
                                    tssl.Text = sym + " " + q.Price.ToString("N2") + " (" + chg + ")";
                                }
                                else
                                    tssl.Text = sym + " " + q.Price.ToString("N2");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps a single symbol manager window. If one already exists, its MDI parent and the
        /// window are brought to the front and it is restored. Otherwise a new one opens as a child
        /// of this form.
        /// </summary>
        private void symbolInfoManagerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (SymbolManagerForm.Instance != null)
            {
                SymbolManagerForm.Instance.MdiParent.BringToFront();
                SymbolManagerForm.Instance.BringToFront();
                SymbolManagerForm.Instance.WindowState = FormWindowState.Normal;
                return;
            }
            SymbolManagerForm smf = new SymbolManagerForm();
            smf.MdiParent = this;
            smf.Show();
        }

        private void statusActive_Click(object sender, EventArgs e)
        {
            OpenOrderManager();
        }

        private void linkRerun_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            btnGo.PerformClick();
        }

        /// <summary>
        /// Clicking the status message clears it.
        /// </summary>
        private void statusMessage_Click(object sender, EventArgs e)
        {
            statusMessage.Text = "";
        }

        /// <summary>
        /// Reconnects when the provider exists and is disconnected. This form, which implements
        /// IConnectionStatus, is passed to ConnectStreaming. Clicking the status label in
        /// statusStreamingStatus_Click does the same.
        /// </summary>
        private void statusStreamingProvider_Click(object sender, EventArgs e)
        {
            StreamingDataProvider sdp = MainModule.Instance.StreamingProvider;
            if (sdp != null)
                if (!sdp.IsConnected)
                    sdp.ConnectStreaming(this);
        }

        private void statusStreamingStatus_Click(object sender, EventArgs e)
        {
            StreamingDataProvider sdp = MainModule.Instance.StreamingProvider;
            if (sdp != null)
                if (!sdp.IsConnected)
                    sdp.ConnectStreaming(this);
        }

        /// <summary>
        /// Runs once per enable, because it turns itself off first. It selects the tree node for
        /// the current chart's data source and symbol. QuickSwitch is true only during that
        /// selection, and the finally block resets it even if FindNode throws.
        /// </summary>
        private void timerTree_Tick(object sender, System.EventArgs e)
        {
            timerTree.Enabled = false;
            QuickSwitch = true;
            try
            {
                treeDataSources.SelectedNode = treeDataSources.FindNode(chartform.DataSource, chartform.Symbol);
            }
            finally
            {
                QuickSwitch = false;
            }
        }

        /// <summary>
        /// Stops the ticker quotes but keeps liststreamsymbols, so the "on" toggle can subscribe
        /// the same symbols again.
        /// </summary>
        private void statusStreamingSymbolsOff_Click(object sender, EventArgs e)
        {
            foreach (string symbol in liststreamsymbols)
                streamingQuoteManager.Unsubscribe(symbol);
            statusStreamingSymbolsOff.Visible = false;
            statusStreamingSymbolsOn.Visible = true;
        }

        /// <summary>
        /// Does nothing while an existing provider is disconnected. With no provider at all, the
        /// symbols are still subscribed.
        /// </summary>
        private void statusStreamingSymbolsOn_Click(object sender, EventArgs e)
        {
            if ((MainModule.Instance.StreamingProvider != null) && (!MainModule.Instance.StreamingProvider.IsConnected))
                return;

            foreach (string symbol in liststreamsymbols)
                streamingQuoteManager.Subscribe(symbol);
            statusStreamingSymbolsOn.Visible = false;
            statusStreamingSymbolsOff.Visible = true;
        }

        /// <summary>
        /// Looks for the help file next to the executable. If it is not there, an information
        /// message is shown instead.
        /// </summary>
        private void mniLanguageGuide_Click(object sender, EventArgs e)
        {
            string path = Path.GetDirectoryName(Application.ExecutablePath) + "\\WealthScriptGuide.chm";
            if (File.Exists(path))
                Help.ShowHelp(this, path);
            else
                MessageBox.Show("The WealthScript Language Guide is not currently available.  Please check back in a subsequent release.",
                      "WealthScript Language Guide", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// A visible download label means an upgrade download is in progress, so no new check
        /// starts. A false result from DoUpgradeCheck is reported as "already current".
        /// </summary>
        private void mniSoftwareUpgrade_Click(object sender, EventArgs e)
        {
            if (statusSofwareDownload.Visible)
            {
                MessageBox.Show(this, "A software upgrade download is in progress.", Application.ProductName);
                return;
            }

            if (!MainModule.Instance.AuthProvider.DoUpgradeCheck())
                MessageBox.Show(this, "The installed version of " + Application.ProductName + " is current.",
                      Application.ProductName);
        }

        /// <summary>
        /// Hides the download label and progress bar when the file download finishes, whether it
        /// succeeded, failed or was cancelled.
        /// </summary>
        private void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            statusSofwareDownload.Visible = false;
            statusDownloadProgressBar.Visible = false;
        }

        /// <summary>
        /// Shows the download indicators while progress arrives and copies ProgressPercentage
        /// (0–100) into the bar.
        /// </summary>
        private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            statusSofwareDownload.Visible = true;
            statusDownloadProgressBar.Visible = true;
            statusDownloadProgressBar.ProgressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Application.DoEvents lets pending window messages be processed before printing. The
        /// action then depends on the active child's type; child types not listed here are ignored.
        /// </summary>
        private void mniPrint_Click(object sender, EventArgs e)
        {
            Application.DoEvents();
            if (ActiveMdiChild != null)
            {
                if (ActiveMdiChild is ChartForm)
                {
                    ChartForm cf = ActiveChartWindow;
                    if (cf != null)
                        cf.Print();
                }
                else if (ActiveMdiChild is AccountsPositionsForm)
                {
                    AccountsPositionsForm af = ActiveMdiChild as AccountsPositionsForm;
                    if (af != null)
                        af.Print();
                }
                else if (ActiveMdiChild is OrdersAlertsForm)
                {
                    OrdersAlertsForm caf = ActiveMdiChild as OrdersAlertsForm;
                    if (caf != null)
                        caf.Print();
                }
                else if (ActiveMdiChild is StrategyCenterForm)
                {
                    StrategyCenterForm scf = ActiveMdiChild as StrategyCenterForm;
                    if (scf != null)
                        scf.Print();
                }
                else if (ActiveMdiChild is QuotesForm)
                {
                    QuotesForm qf = ActiveMdiChild as QuotesForm;
                    if (qf != null)
                        qf.Print();
                }
                else if (ActiveMdiChild is StrategyRanking)
                {
                    StrategyRanking ctf = ActiveMdiChild as StrategyRanking;
                    if (ctf != null)
                        ctf.Print();
                }
            }
        }

        /// <summary>
        /// Differs from btnStageOrder_Click only in the second argument to AddAlert: true here and
        /// false when staging.
        /// </summary>
        private void btnPlaceOrder_Click(object sender, EventArgs e)
        {
            Alert ald = GetTradeTicketOrder();
            MainModule.Instance.TradeManager.AddAlert(ald, true, false);
        }

        private void btnStageOrder_Click(object sender, EventArgs e)
        {
            Alert ald = GetTradeTicketOrder();
            MainModule.Instance.TradeManager.AddAlert(ald, false, false);
        }

        /// <summary>
        /// Handles a route change. The TIF list is refilled first, and TifsAllowed still sees the
        /// order type chosen before the order list is rebuilt. The previous TIF is kept if it is
        /// still allowed; otherwise the first entry is chosen. An empty TIF list is left with no
        /// selection.
        /// </summary>
        private void cmbTradeRoute_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (MainModule.Instance.BrokerProvider != null)
            {
                BrokerProvider bp = MainModule.Instance.BrokerProvider;

                string route = cmbTradeRoute.Text;
                string action = cmbTradeAction.Text;
                string tif = cmbTradeTIF.Text;
                cmbTradeTIF.Items.Clear();
                IList<string> tifs = bp.TifsAllowed(cmbAccount.Text, cmbTradeRoute.Text, cmbTradeOrder.Text);
                foreach (string s in tifs)
                    cmbTradeTIF.Items.Add(s);
                cmbTradeTIF.SelectedIndex = cmbTradeTIF.Items.IndexOf(tif);
                if ((cmbTradeTIF.SelectedIndex == -1) && (cmbTradeTIF.Items.Count > 0))
                    cmbTradeTIF.SelectedIndex = 0;

                string ordType = cmbTradeOrder.Text;
                // Rebuilds the order types as Market, Limit and Stop where the route allows them,
                // followed by extended types. The old choice is kept if present; otherwise the
                // list falls back to index 0 without checking the count, so at least one type must
                // be allowed.
                cmbTradeOrder.Items.Clear();
                if (bp.AllowOrderTypeForRoute(route, OrderType.Market))
                    cmbTradeOrder.Items.Add("Market");
                if (bp.AllowOrderTypeForRoute(route, OrderType.Limit))
                    cmbTradeOrder.Items.Add("Limit");
                if (bp.AllowOrderTypeForRoute(route, OrderType.Stop))
                    cmbTradeOrder.Items.Add("Stop");
                IList<string> extOrdTypes = bp.ExtendedOrderTypesAllowed(cmbAccount.Text, route, action);
                foreach (string ordtype in extOrdTypes)
                    cmbTradeOrder.Items.Add(ordtype);

                cmbTradeOrder.SelectedIndex = cmbTradeOrder.Items.IndexOf(ordType);
                if (cmbTradeOrder.SelectedIndex == -1)
                    cmbTradeOrder.SelectedIndex = 0;
            }
            // Re-evaluates the place and stage buttons after the lists change, even when there is
            // no broker provider.
            cmbTradeTIF_SelectedIndexChanged(this, e);
        }

        /// <summary>
        /// Docks the ticket at the bottom, swaps which dock button is visible, and stores the
        /// choice in settings. btnDockUp_Click is the mirror image.
        /// </summary>
        private void btnDockDown_Click(object sender, EventArgs e)
        {
            pnlTrade.Dock = DockStyle.Bottom;
            btnDockDown.Visible = false;
            btnDockUp.Visible = true;
            MainModule.Instance.Settings.Set("TradeTicketDockBottom", true);
        }

        private void btnDockUp_Click(object sender, EventArgs e)
        {
            pnlTrade.Dock = DockStyle.Top;
            btnDockUp.Visible = false;
            btnDockDown.Visible = true;
            MainModule.Instance.Settings.Set("TradeTicketDockBottom", false);
        }

        /// <summary>
        /// Applies a stored dock position without writing settings. The button that moves the
        /// ticket to the other edge stays visible.
        /// </summary>
        private void ConfigureTradeTicketPos(bool bottom)
        {
            if (bottom)
                pnlTrade.Dock = DockStyle.Bottom;
            else
                pnlTrade.Dock = DockStyle.Top;
            btnDockDown.Visible = !bottom;
            btnDockUp.Visible = bottom;
        }

        /// <summary>
        /// The menu check drives the panel's visibility, and both toolbar buttons then copy the
        /// panel's state.
        /// </summary>
        private void DisplayTradeTicket(bool show)
        {
            mniViewTradeTicket.Checked = show;
            pnlTrade.Visible = mniViewTradeTicket.Checked;
            btnTradeTicket.Checked = pnlTrade.Visible;
            btnTrade.Checked = pnlTrade.Visible;
        }

        /// <summary>
        /// Fetches a quote when focus leaves the symbol box. Any exception from GetQuote is
        /// swallowed and treated like no quote, which blanks the labels. With no broker provider,
        /// the labels and cursor are left unchanged.
        /// </summary>
        private void txtTradeSymbol_Leave(object sender, EventArgs e)
        {
            // We need to refresh the quote.
            Cursor saved = this.Cursor;
            this.Cursor = Cursors.WaitCursor;
            if (MainModule.Instance.BrokerProvider != null)
            {
                if (txtTradeSymbol.Text.Length > 0)
                {
                    Quote inQuote = null;
                    try
                    {
                        inQuote = MainModule.Instance.BrokerProvider.GetQuote(txtTradeSymbol.Text);
                    }
                    catch { }

                    if (inQuote != null)
                    {
                        // We got a response
                        lblLast.Text = "Last: $" + inQuote.Price;
                        lblBid.Text = "Bid: $" + inQuote.Bid;
                        lblAsk.Text = "Ask: $" + inQuote.Ask;
                        lblAsOf.Text = "As of " + inQuote.TimeStamp.ToShortDateString() + " " +
                            inQuote.TimeStamp.ToLongTimeString();
                    }
                    else
                    {
                        // No response or bad symbol
                        lblLast.Text = "Last: ";
                        lblBid.Text = "Bid: ";
                        lblAsk.Text = "Ask: ";
                        lblAsOf.Text = "As of ";
                    }
                }
                else
                {
                    // Blank it out
                    lblLast.Text = "Last: ";
                    lblBid.Text = "Bid: ";
                    lblAsk.Text = "Ask: ";
                    lblAsOf.Text = "As of ";
                }
            }
            this.Cursor = saved;
        }

        /// <summary>
        /// Can be called from any thread. Off the UI thread it marshals through Invoke; on the UI
        /// thread it updates directly.
        /// </summary>
        public void UpdateTradeTicketQuote(Quote quote)
        {
            if (this.InvokeRequired)
                this.Invoke(new QuoteCallback(UpdateTradeTicketQuoteCallbackThreadSafe), new object[] { quote });
            else
                UpdateTradeTicketQuoteCallbackThreadSafe(quote);
        }

        /// <summary>
        /// Ignores quotes whose symbol does not exactly match the text in the ticket's symbol box,
        /// so quotes for other symbols never overwrite the labels.
        /// </summary>
        public void UpdateTradeTicketQuoteCallbackThreadSafe(Quote quote)
        {
            if (txtTradeSymbol.Text == quote.Symbol)
            {
                lblLast.Text = "Last: $" + quote.Price;
                lblBid.Text = "Bid: $" + quote.Bid;
                lblAsk.Text = "Ask: $" + quote.Ask;
                lblAsOf.Text = "As of " + quote.TimeStamp.ToShortDateString() + " " + quote.TimeStamp.ToLongTimeString();
            }
        }

        /// <summary>
        /// Handles an action change. Order types are rebuilt as for a route change, with the same
        /// fallback to index 0, and the account-type selector is reset for the account and action.
        /// The TIF list is not rebuilt here.
        /// </summary>
        private void cmbTradeAction_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (MainModule.Instance.BrokerProvider != null)
            {
                BrokerProvider bp = MainModule.Instance.BrokerProvider;

                string route = cmbTradeRoute.Text;
                string action = cmbTradeAction.Text;
                string ordType = cmbTradeOrder.Text;
                cmbTradeOrder.Items.Clear();
                if (bp.AllowOrderTypeForRoute(route, OrderType.Market))
                    cmbTradeOrder.Items.Add("Market");
                if (bp.AllowOrderTypeForRoute(route, OrderType.Limit))
                    cmbTradeOrder.Items.Add("Limit");
                if (bp.AllowOrderTypeForRoute(route, OrderType.Stop))
                    cmbTradeOrder.Items.Add("Stop");
                IList<string> extOrdTypes = bp.ExtendedOrderTypesAllowed(cmbAccount.Text, route, action);
                foreach (string ordtype in extOrdTypes)
                    cmbTradeOrder.Items.Add(ordtype);

                cmbTradeOrder.SelectedIndex = cmbTradeOrder.Items.IndexOf(ordType);
                if (cmbTradeOrder.SelectedIndex == -1)
                    cmbTradeOrder.SelectedIndex = 0;

                accountTypeSelector1.InitAccountTradeType(cmbAccount.Text, cmbTradeAction.Text);
            }
            cmbTradeTIF_SelectedIndexChanged(this, e);
        }

        /// <summary>
        /// Both buttons are enabled only when all of these hold: account, action, order type, route
        /// and TIF are selected, the symbol is not empty, quantity is above 0, and price is above 0
        /// unless the order is Market. For example, a Limit order with price 0 stays disabled.
        /// </summary>
        private void cmbTradeTIF_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            bool enable = false;

            if (cmbAccount.SelectedIndex >= 0)
                if (txtTradeSymbol.Text != "")
                    if (cmbTradeAction.SelectedIndex >= 0)
                        if (numTradeQty.Value > 0)
                            if (cmbTradeOrder.SelectedIndex >= 0)
                                if ((cmbTradeOrder.Text == "Market") || (numTradePrice.Value > 0))
                                    if (cmbTradeRoute.SelectedIndex >= 0)
                                        if (cmbTradeTIF.SelectedIndex >= 0)
                                            enable = true;
            btnPlaceOrder.Enabled = enable;
            btnStageOrder.Enabled = enable;
            // Price input is disabled only for Market orders.
            numTradePrice.Enabled = (cmbTradeOrder.Text != "Market");
        }

        /// <summary>
        /// Refills TIFs for the newly chosen order type, keeping the old TIF when it is still
        /// allowed. When the type does not allow decimals, the price box switches to integer input
        /// and the price is truncated, for example 12.75 to "12".
        /// </summary>
        private void cmbTradeOrder_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (MainModule.Instance.BrokerProvider != null)
            {
                BrokerProvider bp = MainModule.Instance.BrokerProvider;
                string tif = cmbTradeTIF.Text;
                cmbTradeTIF.Items.Clear();
                IList<string> tifs = bp.TifsAllowed(cmbAccount.Text, cmbTradeRoute.Text, cmbTradeOrder.Text);
                foreach (string s in tifs)
                    cmbTradeTIF.Items.Add(s);
                cmbTradeTIF.SelectedIndex = cmbTradeTIF.Items.IndexOf(tif);
                if ((cmbTradeTIF.SelectedIndex == -1) && (cmbTradeTIF.Items.Count > 0))
                    cmbTradeTIF.SelectedIndex = 0;

                string extOrdType = cmbTradeOrder.Text;
                if (bp.AllowDecimalsForExtendedOrderType(extOrdType))
                    numTradePrice.InputType = CtrlLib.NumEdit.NumEditType.Double;
                else
                {
                    numTradePrice.InputType = CtrlLib.NumEdit.NumEditType.Integer;
                    if (numTradePrice.Value != (int)numTradePrice.Value)
                        numTradePrice.Text = ((int)numTradePrice.Value).ToString();
                }
            }
            cmbTradeTIF_SelectedIndexChanged(this, e);
        }

        /// <summary>
        /// Keeps the button caption in step with its checked state.
        /// </summary>
        private void btnTradeTicket_CheckStateChanged(object sender, System.EventArgs e)
        {
            if (btnTradeTicket.Checked)
                btnTradeTicket.Text = "Hide Trade Ticket";
            else
                btnTradeTicket.Text = "Show Trade Ticket";
        }

        /// <summary>
        /// Builds the workspace path from the menu text with "&amp;" mnemonic markers removed. For
        /// example, "&amp;Trading" loads WorkspacePath\Trading.ws.
        /// </summary>
        private void ClickWorkspace(object sender, System.EventArgs e)
        {
            ToolStripMenuItem tsm = sender as ToolStripMenuItem;
            string path = WorkspacePath + "\\" + tsm.Text.Replace("&", "") + ".ws";
            LoadWorkspaceFrom(path);
        }

        /// <summary>
        /// Forces the button back to hidden whenever it becomes visible while sample fundamental
        /// data is off. Hiding it raises this event again, but the condition is then false, so it
        /// does not loop. btnFundamental_VisibleChanged works the same way.
        /// </summary>
        private void btnFundamentalsTB2_VisibleChanged(object sender, EventArgs e)
        {
            if (btnFundamentalsTB2.Visible && (!enableSampleFundamentalData))
                btnFundamentalsTB2.Visible = enableSampleFundamentalData;
        }

        private void btnFundamental_VisibleChanged(object sender, EventArgs e)
        {
            if (btnFundamental.Visible && (!enableSampleFundamentalData))
                btnFundamental.Visible = enableSampleFundamentalData;
        }
	}
}
