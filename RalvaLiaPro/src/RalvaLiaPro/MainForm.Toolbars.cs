/*
 * Builds the main window's toolbars and menus from settings and the auth provider, and routes
 * toolbar clicks to the active MDI child. MainForm_Load runs once per window. It counts instances,
 * fills chart-style and drawing-tool buttons from plugin types found beside the executable, and,
 * for the first window only, restores a saved workspace. MainForm_MdiChildActivate syncs the
 * shared controls (symbol box, data range, position size, scale, chart-style buttons, nav-bar
 * colors) to whichever child gains focus. The click handlers then push changes back into that
 * child, or into every chart when Alt is held.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Dratefen.Components;
using RalvaLia;
using RalvaLia.ChartControl;
using RalvaLia.ChartStyles;
using RalvaLia.Commissions;
using RalvaLia.IndexDefinitions;
using RalvaLia.PosSizers;

namespace RalvaLiaPro
{
	public partial class MainForm : Form, IItemTracker<ChartForm>, IItemTracker<QuotesForm>, IConnectionStatus, INotifier
	{
		private void MainForm_Load(object sender, EventArgs e)
		{
			// The counter is raised atomically, and only the load that takes it to 1 marks itself
			// as the first main form. Several first-window-only steps below depend on that flag.
			Interlocked.Increment(ref instanceCount);
			isFirstMainForm = instanceCount == 1;
			// Plugin assemblies are loaded before any settings or UI are read, so the type scans
			// below can see the types they contain.
			LoadAssemblies();
			SharedMainForm = this;
			// Quote-related menu entries and the quotes dropdown appear only when the auth
			// provider allows streaming.
			mniNewQuote.Visible = MainModule.Instance.AuthProvider.AllowStreaming;
			mniNewQuoteDD.Visible = MainModule.Instance.AuthProvider.AllowStreaming;
			dropdownQuotes.Visible = MainModule.Instance.AuthProvider.AllowStreaming;
			// IntPtr.Size is 8 in a 64-bit process, which adds an edition suffix to the caption.
			if (IntPtr.Size == 8)
			{
				Text = MainModule.Instance.AuthProvider.ApplicationName + "    64-bit Edition";
			}
			else
			{
				Text = MainModule.Instance.AuthProvider.ApplicationName;
			}
			mniLogin.Text = MainModule.Instance.AuthProvider.LoginPhrase;
			mniLogin.Image = MainModule.Instance.AuthProvider.Glyph;
			mniAbout.Text = "&About " + MainModule.Instance.AuthProvider.ApplicationName + " ...";
			btnHelp.ToolTipText = MainModule.Instance.AuthProvider.ApplicationName + " Help";
			btnLabelsVisible.Checked = MainModule.Instance.Settings.Get("IndicatorLabelsVisible", true);
			btnStatusBarVisible.Checked = MainModule.Instance.Settings.Get("StatusBarVisible", true);
			btnFundamentalsVisible.Checked = MainModule.Instance.Settings.Get("FundamentalItemsVisible", true);
			mniOnDemand.Checked = MainModule.Instance.Settings.Get("OnDemandDataEnabled", true);
			// The stored on-demand flag is pushed into the data sources here, so the menu check
			// and the actual behavior start out in agreement.
			MainModule.Instance.DataSources.OnDemandUpdatesEnabled = mniOnDemand.Checked;
			pnlTree.Width = MainModule.Instance.Settings.Get("DataTreeWidth", 172);
			// Starts with all five data-panel flags off, the same state MainForm_MdiChildActivate
			// uses for non-chart windows.
			SetDataPanelState(false, false, false, false, false);
			if (isFirstMainForm)
			{
				mniViewTradeTicket.Checked = MainModule.Instance.Settings.Get("ShowTradeTicket", true);

				// The installer download events are subscribed only by the first window, so
				// opening more windows does not attach duplicate progress and completion handlers.
				var auth = MainModule.Instance.AuthProvider;
				auth.OnInstallerDownloadComplete += wc_DownloadFileCompleted;
				auth.OnInstallerDownloadProgressChanged += wc_DownloadProgressChanged;

				btnLogin.Text = auth.LoginPhrase;
				btnLogin.Visible = auth.LoginButtonVisible;

				mniSoftwareUpgrade.Visible = auth.SupportsSoftwareUpgrade;
				sepUpgrade.Visible = auth.SupportsSoftwareUpgrade;

			}
			btnLogin.Image = MainModule.Instance.AuthProvider.Glyph;
			ShowLoggedInState(MainModule.Instance.IsAuthenticated);


			var toShow = MainModule.Instance.AuthProvider.ShowTradeTicket;
			// The trade panel is visible only when both the saved user preference and the auth
			// provider's ShowTradeTicket are true. The two trade buttons then mirror the panel's
			// final visibility.
			pnlTrade.Visible = mniViewTradeTicket.Checked && toShow;
			mniViewTradeTicket.Visible = toShow;
			btnTrade.Visible = toShow;
			btnTradeTicket.Visible = toShow;
			ConfigureTradeTicketPos(MainModule.Instance.Settings.Get("TradeTicketDockBottom", false));
			btnTradeTicket.Checked = pnlTrade.Visible;
			btnTrade.Checked = pnlTrade.Visible;

			mniViewNavBar.Checked = MainModule.Instance.Settings.Get("ShowNavBar", true);
			toolbarNav.Visible = mniViewNavBar.Checked;

			mniNavIcons.Checked = MainModule.Instance.Settings.Get("ShowNavBarIcons", false);
			ShowNavBarIcons();

			mniViewToolbar.Checked = MainModule.Instance.Settings.Get("ShowToolbar", true);
			toolbar.Visible = mniViewToolbar.Checked;

			mniViewDataPanel.Checked = MainModule.Instance.Settings.Get("ShowDataPanel", true);
			pnlTree.Visible = mniViewDataPanel.Checked;

			mniViewDrawingBar.Checked = MainModule.Instance.Settings.Get("ShowDrawingBar", true);
			toolbarDrawing.Visible = mniViewDrawingBar.Checked;

			mniViewStatusBar.Checked = MainModule.Instance.Settings.Get("ShowStatusBar", true);
			status.Visible = mniViewStatusBar.Checked;

			BuildParameterSliders();
			posSize.PositionSize = MainModule.Instance.Executor.PosSize;
			dataRange.DataRange = MainModule.Instance.DataRange;
			MainModule.Instance.DataSources.RegisterObserver(treeDataSources);
			// Size comes from the primary screen's full bounds, not its working area. For example,
			// a 1920x1080 screen gives a 1880x1040 window.
			Rectangle workingArea = Screen.PrimaryScreen.Bounds;
			Width = workingArea.Width - 40;
			Height = workingArea.Height - 80;
			drawingObjectManager.RootPath = MainModule.Instance.DataPath;
			treeDataSources.Populate(MainModule.Instance.DataSources);
			// The first data-source node is auto-expanded only if the setting allows it and the
			// tree actually has nodes.
			if ((MainModule.Instance.Settings.Get("ExpandFirstDataSet", true)) && (treeDataSources.Nodes.Count > 0))
			{
				treeDataSources.Nodes[0].Expand();
			}
			assemblyLoader.Path = Path.GetDirectoryName(Application.ExecutablePath);
			var styleDefault = MainModule.Instance.Settings.Get("ChartStyleSelected", "CandleStick");
			// Every type from assemblyLoader is cast to ChartStyle, so the loader must return
			// only chart style types. Built-in styles go to fixed buttons; any other style becomes
			// an entry in the More Chart Styles dropdown and shares the line chart click handler,
			// which applies whatever button was clicked.
			foreach (Type type in assemblyLoader.Types)
			{
				// A style is matched to a fixed button by its runtime type with is-checks. Each
				// button's Tag keeps the prototype instance that GetSelectedStyle and GetStyle
				// later clone by type.
				ChartStyle style = (ChartStyle)assemblyLoader.CreateInstance(type);
				if (style is CandleChartStyle)
				{
					btnCandleStyle.Tag = style;
					btnCandleStyle.Checked = style.FriendlyName == styleDefault;
				}
				else if (style is BarChartStyle)
				{
					btnBarChart.Tag = style;
					btnBarChart.Checked = style.FriendlyName == styleDefault;
				}
				else if (style is LineChartStyle)
				{
					btnLineChart.Tag = style;
					btnLineChart.Checked = style.FriendlyName == styleDefault;
				}
				else
				{
					ToolStripButton nextMenu = new ToolStripButton(style.FriendlyName, style.Glyph);
					nextMenu.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
					tsmMoreChartStyles.DropDownItems.Add(nextMenu);
					nextMenu.ImageTransparentColor = Color.Fuchsia;
					nextMenu.Tag = style;
					nextMenu.Click += new EventHandler(btnLineChart_Click);
					nextMenu.Checked = style.FriendlyName == styleDefault;
				}
			}
			// The Workspaces folder is created on demand under the data path, so later workspace
			// saves and loads have a directory to use.
			WorkspacePath = MainModule.Instance.DataPath + @"\Workspaces";
			if (!Directory.Exists(WorkspacePath))
				Directory.CreateDirectory(WorkspacePath);

			// initialFlag gates restoring form placement and loading Default.ws, so this happens
			// for the first window only; later windows start empty.
			if (initialFlag)
			{
				MainModule.Instance.Settings.Get(this, "MainForm");
				initialFlag = false;
				AutoLoadingWS = true;
				string fn = MainModule.Instance.DataPath + @"\Workspaces\Default.ws";
				if (File.Exists(fn))
				{
					LoadWorkspace(fn);
					// If the default workspace opened no child windows, a home page window is
					// created so the MDI area is never left empty.
					if (MdiChildren.Length == 0)
						CreateHomePageWindow("G");
				}
				else
				{
					// With no Default.ws, the ShowHomePage setting decides between simulating a
					// Home click and creating the home page window directly.
					if (MainModule.Instance.Settings.Get("ShowHomePage", true))
						btnHome.PerformClick();
					else
						CreateHomePageWindow("G");
				}
			}

			//Drawing Tools
			AssemblyLoader drawingToolsLoader = new AssemblyLoader();
			// This loader is configured to scan for types derived from DrawingObjectHelper.
			drawingToolsLoader.BaseClass = "DrawingObjectHelper";
			drawingToolsLoader.Path = Path.GetDirectoryName(Application.ExecutablePath);

			DrawingObjectHelper.ToolBarGroup g;
			// Groups are walked in enum order from 0 through Selector. Each pass rescans and
			// reinstantiates every helper type and adds only those in the current group, so
			// buttons appear grouped in enum order. For example, 4 groups and 10 helper types give
			// 40 instantiations.
			for (g = (DrawingObjectHelper.ToolBarGroup)0; g <= DrawingObjectHelper.ToolBarGroup.Selector; g++)
			{
				int cntr = 0;
				DrawingObjectHelper doh = null;

				foreach (Type type in drawingToolsLoader.Types)
				{
					doh = (DrawingObjectHelper)drawingToolsLoader.CreateInstance(type);

					if (doh.Grouping == g)
					{
						ToolStripButton nextMenu = new ToolStripButton(doh.FriendlyName, doh.Glyph, new EventHandler(btnDrawingObject_Click));
						string description = string.Format("{0} \nGroup: {1}", doh.Description,doh.Grouping.ToString());
						nextMenu.ToolTipText = (description);
						nextMenu.Tag = doh.DrawingObjectType;
						nextMenu.DisplayStyle = ToolStripItemDisplayStyle.Image;
						nextMenu.ImageTransparentColor = Color.White;
						toolbarDrawing.Items.Add(nextMenu);
						cntr++;
					}
				}
				// A separator follows a group only if that group added at least one button.
				// GroupSeparator is asked on the last helper created in the inner loop, with the
				// current group passed in.
				if (cntr > 0 && doh.GroupSeparator(g))
				{
					toolbarDrawing.Items.Add(new ToolStripSeparator());
				}
			}

			// Only the first main form can show the status bar; in later windows both the bar and
			// its menu check end up off regardless of the saved setting.
			status.Visible = IsFirstMainForm && mniViewStatusBar.Checked;
			mniViewStatusBar.Checked = IsFirstMainForm && mniViewStatusBar.Checked;

			{
				// IgnoreCalls stays true while the account and route combos are refilled. It is
				// lowered only when a broker provider exists, just before InitAccountTradeType is
				// called with the selected account and trade action.
				accountTypeSelector1.IgnoreCalls = true;

				cmbAccount.Items.Clear();
				foreach (string s in MainModule.Instance.AccountNumbers)
				{
					cmbAccount.Items.Add(s);
				}
				// IndexOf returns -1 when the default account is not in the list. In that case the
				// first account is selected if any exist, otherwise the selection stays at -1.
				cmbAccount.SelectedIndex = cmbAccount.Items.IndexOf(MainModule.Instance.DefaultAccountNumber);
				if ((cmbAccount.SelectedIndex == -1) && (cmbAccount.Items.Count > 0))
					cmbAccount.SelectedIndex = 0;
				if (MainModule.Instance.BrokerProvider != null)
				{
					cmbTradeRoute.Items.Clear();
					foreach (string route in MainModule.Instance.BrokerProvider.Routes)
						cmbTradeRoute.Items.Add(route);
					if (cmbTradeRoute.Items.Count > 0)
						cmbTradeRoute.SelectedIndex = 0;
					accountTypeSelector1.IgnoreCalls = false;
					accountTypeSelector1.InitAccountTradeType(cmbAccount.Text, cmbTradeAction.Text);
				}
				OrdersUpdated();
				foreach (DynamicMenuItem item in MainModule.Instance.DynamicMenuItems)
				{
					AddDynamicMenuItem(item);
				}
				foreach (string s in MainModule.Instance.WorkspaceMenuItems)
				{
					AddWorkspaceMenuItem(s);
				}


				// The loader is created only to ask whether drag-and-drop fundamentals exist, then
				// disposed once the fundamentals button and menu visibility are set.
				FundamentalsLoader fData = new FundamentalsLoader();
				fData.DataHost = MainModule.Instance.DataSources;

				HasFundamentalData = fData.HasDragDropFundamentals;

				btnFundamental.Visible = HasFundamentalData;
				mniFundamentals.Visible = HasFundamentalData;
				fData.Dispose();
			}
		}

		/// <summary>
		/// Checks the bar, candle and line buttons in that order, then the More Chart Styles
		/// dropdown, and takes the first checked one. It returns a new instance of that style's
		/// type rather than the prototype in the Tag, so each chart owns its own style object.
		/// Returns null when nothing is checked.
		/// </summary>
		private ChartStyle GetSelectedStyle()
		{
			ChartStyle style = null;
			if (btnBarChart.Checked)
			{
				style = (ChartStyle)btnBarChart.Tag;
			}
			else if (btnCandleStyle.Checked)
			{
				style = (ChartStyle)btnCandleStyle.Tag;
			}
			else if (btnLineChart.Checked)
			{
				style = (ChartStyle)btnLineChart.Tag;
			}
			else
			{
				foreach (ToolStripItem item in tsmMoreChartStyles.DropDownItems)
				{
					ToolStripButton button = item as ToolStripButton;
					if (button != null && button.Checked)
					{
						style = (ChartStyle)button.Tag;
						break;
					}
				}
			}
			if (style == null)
			{
				return null;
			}
			Type type = style.GetType();
			style = (ChartStyle)assemblyLoader.CreateInstance(type);
			return style;
		}

		/// <summary>
		/// Finds a style by FriendlyName across the three fixed buttons and then the dropdown's
		/// button items, and returns a new instance of the matching type, or null if none matches.
		/// The three fixed buttons' Tags must already hold styles, as MainForm_Load sets them.
		/// </summary>
		private ChartStyle GetStyle(string styleName)
		{
			ChartStyle match = null;
			ChartStyle style = (ChartStyle)btnBarChart.Tag;
			if (style.FriendlyName == styleName)
			{
				match = style;
			}
			else
			{
				style = (ChartStyle)btnCandleStyle.Tag;
				if (style.FriendlyName == styleName)
				{
					match = style;
				}
				else
				{
					style = (ChartStyle)btnLineChart.Tag;
					if (style.FriendlyName == styleName)
					{
						match = style;
					}
					else
					{
						foreach (ToolStripItem item in tsmMoreChartStyles.DropDownItems)
						{
							if (item is ToolStripButton)
							{
								style = (ChartStyle)item.Tag;
								if (style.FriendlyName == styleName)
								{
									match = style;
									break;
								}
							}
						}
					}
				}
			}
			if (match == null)
			{
				return null;
			}
			Type type = match.GetType();
			match = (ChartStyle)assemblyLoader.CreateInstance(type);
			return match;
		}

		private void btnIndicatorsTB2_Click(object sender, EventArgs e)
		{
			// Only one indicators window is kept: if one exists it is brought to the front instead
			// of opening another.
			if (IndicatorsForm.Instance != null)
			{
				IndicatorsForm.Instance.BringToFront();
				return;
			}
			IndicatorsForm indicatorsForm = new IndicatorsForm();
			indicatorsForm.Show();
		}

		private void btnDataManager_Click(object sender, EventArgs e)
		{
			CreateDataManager();
		}

		private void mniOnDemand_Click(object sender, EventArgs e)
		{
			// The new on-demand state is the inverse of the menu's current check, and MainModule
			// applies it.
			MainModule.Instance.SetOnDemand(!mniOnDemand.Checked);
		}

		private void linkNewDataSet_Click(object sender, EventArgs e)
		{
			MainModule.Instance.CreateNewDataSource();
		}

		private void mniNewStrategyRulesDD_Click(object sender, EventArgs e)
		{
			CreateNewStrategyWindow(false);
		}

		private void btnFundamentalsTB2_Click(object sender, EventArgs e)
		{
			// Same single-instance rule as the indicators window: an existing fundamentals window
			// is brought forward instead of opening a new one.
			if (FundamentalsForm.Instance != null)
			{
				FundamentalsForm.Instance.BringToFront();
				return;
			}
			FundamentalsForm fundamentalsForm = new FundamentalsForm();
			fundamentalsForm.Show();
		}

		private void mniNewWorkspaceTB_Click(object sender, EventArgs e)
		{
			// A new workspace is a separate MainForm. Its load runs with isFirstMainForm false, so
			// no saved workspace is loaded, and it gets a home page window explicitly.
			MainForm mainForm = new MainForm();
			mainForm.Show();
			mainForm.CreateHomePageWindow("G");
		}

		/// <summary>
		/// Resets every nav-bar button to the inactive color, then re-highlights the one matching
		/// the new active child. CreateHomePageWindow is called with a one-letter code picked by
		/// child type. SetDataPanelState gets flags for which data-panel parts apply; for example,
		/// quotes windows get only the second flag.
		/// </summary>
		private void MainForm_MdiChildActivate(object sender, EventArgs e)
		{
			btnAcctsPositions.BackColor = NavBarInactiveColor;
			btnOrdersAlerts.BackColor = NavBarInactiveColor;
			btnStrategyCenter.BackColor = NavBarInactiveColor;
			btnHome.BackColor = NavBarInactiveColor;
			dropdownCharts.BackColor = NavBarInactiveColor;
			dropdownQuotes.BackColor = NavBarInactiveColor;
			btnDataManager.BackColor = NavBarInactiveColor;
			BuildParameterSliders();
			// A null ActiveMdiChild (the last child closed) is handled like the home page but
			// without highlighting any nav button.
			if (ActiveMdiChild == null)
			{
				CreateHomePageWindow("G");
				EnableControls(true);
				SetDataPanelState(false, false, false, false, false);
			}
			else if (ActiveMdiChild is HomeForm)
			{
				CreateHomePageWindow("G");
				EnableControls(true);
				btnHome.BackColor = NavBarActiveColor;
				SetDataPanelState(false, false, false, false, false);
			}
			else if (ActiveMdiChild is SymbolManagerForm)
			{
				CreateHomePageWindow("G");
				EnableControls(true);
				SetDataPanelState(false, false, false, false, false);
			}
			else if (ActiveMdiChild is AccountsPositionsForm)
			{
				CreateHomePageWindow("G");
				EnableControls(true);
				btnAcctsPositions.BackColor = NavBarActiveColor;
				SetDataPanelState(false, false, false, false, false);
			}
			else if (ActiveMdiChild is OrdersAlertsForm)
			{
				CreateHomePageWindow("G");
				EnableControls(true);
				btnOrdersAlerts.BackColor = NavBarActiveColor;
				SetDataPanelState(false, false, false, false, false);
			}
			else if (ActiveMdiChild is StrategyCenterForm)
			{
				CreateHomePageWindow("G");
				EnableControls(true);
				btnStrategyCenter.BackColor = NavBarActiveColor;
				SetDataPanelState(false, false, false, false, false);
			}
			else if (ActiveMdiChild is DataManagerForm)
			{
				CreateHomePageWindow("G");
				EnableControls(true);
				btnDataManager.BackColor = NavBarActiveColor;
				SetDataPanelState(false, false, false, false, false);
			}
			else if (ActiveMdiChild is WealthSignalsForm)
			{
				CreateHomePageWindow("G");
				EnableControls(true);
				SetDataPanelState(false, false, false, false, false);
			}
			else if (ActiveMdiChild is QuotesForm)
			{
				CreateHomePageWindow("G");
				EnableControls(true);
				dropdownQuotes.BackColor = NavBarActiveColor;
				foreach (ToolStripItem entry in dropdownQuotes.DropDownItems)
				{
					ToolStripMenuItem item = entry as ToolStripMenuItem;
					if (item != null)
					{
						// Checks only the dropdown entry whose Tag is the active quotes window
						// itself, by reference, so exactly that window's entry is marked.
						item.Checked = item.Tag == ActiveMdiChild;
					}
				}
				SetDataPanelState(false, true, false, false, false);
			}
			else if (ActiveMdiChild is StrategyRanking)
			{
				CreateHomePageWindow("G");
				EnableControls(true);
				// For strategy rankings, the tree, symbol box, data range, position size and scale
				// are synced from the report between Activate(true) and Activate(false). A
				// multi-symbol report clears the symbol box, since no single symbol applies.
				SetDataPanelState(true, true, true, true, false);
				StrategyRanking rpt = ActiveMdiChild as StrategyRanking;
				rpt.Activate(true);
				if ((rpt.DataSet != null) && (rpt.Symbol != ""))
				{
					treeDataSources.SelectSymbol(rpt.DataSet, rpt.Symbol);
					cmbSymbol.Text = rpt.Symbol;
				}
				else if (rpt.DataSet != null)
				{
					treeDataSources.SelectDataSource(rpt.DataSet);
				}
				UpdateDataScale();
				if (rpt.DataRange != null)
				{
					dataRange.DataRange = rpt.DataRange;
				}
				if (rpt.PositionSize != null)
				{
					posSize.PositionSize = rpt.PositionSize;
				}
				scale.DataScale = rpt.BarDataScale;
				if (rpt.MultiSymbolMode)
				{
					cmbSymbol.Text = "";
				}
				rpt.Activate(false);
			}
			// This chart block runs after the type checks above, so for chart windows it sets the
			// final state. The data panel's last flag is true only for multi-instrument
			// strategies.
			ChartForm chartWindow = ActiveChartWindow;
			if (chartWindow != null)
			{
				EnableControls(!chartWindow.IsBusy);
				chartWindow.ActivateCode();
				dropdownCharts.BackColor = NavBarActiveColor;
				foreach (ToolStripItem entry in dropdownCharts.DropDownItems)
				{
					ToolStripMenuItem item = entry as ToolStripMenuItem;
					if (item != null)
					{
						item.Checked = item.Tag == chartWindow;
					}
				}
				if (chartWindow.Strategy != null)
				{
					CreateHomePageWindow("S");
					SetDataPanelState(true, true, true, true, chartWindow.Strategy.StrategyType == StrategyType.MultipleInstrument);
				}
				else
				{
					CreateHomePageWindow("C");
					SetDataPanelState(true, true, false, false, false);
				}
				if ((chartWindow.DataSource != null) && (chartWindow.Symbol != ""))
				{
					treeDataSources.SelectSymbol(chartWindow.DataSource, chartWindow.Symbol);
					cmbSymbol.Text = chartWindow.Symbol;
				}
				UpdateDataScale();
				Type type = chartWindow.ChartStyle.GetType();
				// Chart-style buttons are re-checked by comparing the runtime type of each
				// button's prototype with the chart's current style type, not by FriendlyName.
				btnBarChart.Checked = ((ChartStyle)btnBarChart.Tag).GetType() == type;
				btnCandleStyle.Checked = ((ChartStyle)btnCandleStyle.Tag).GetType() == type;
				btnLineChart.Checked = ((ChartStyle)btnLineChart.Tag).GetType() == type;
				foreach (ToolStripItem nextItem in tsmMoreChartStyles.DropDownItems)
				{
					ToolStripButton nextButton = nextItem as ToolStripButton;
					nextButton.Checked = ((ChartStyle)nextButton.Tag).GetType() == type;
				}
				dataRange.DataRange = chartWindow.DataRange;
				dataRange.IsStreaming = chartWindow.IsStreaming;
				posSize.PositionSize = chartWindow.PositionSize;
				scale.DataScale = chartWindow.BarDataScale;
				btnLabelsVisible.Checked = chartWindow.Renderer.IndicatorLabelsVisible;
				btnStatusBarVisible.Checked = chartWindow.StatusPanelsVisible;
				btnFundamentalsVisible.Checked = chartWindow.Renderer.FundamentalsVisible;
				if (chartWindow.MultiSymbolMode)
				{
					cmbSymbol.Text = "";
				}
				// Linear and log are kept mutually exclusive, both derived from the renderer's
				// LogScale flag.
				btnLinear.Checked = !chartWindow.Renderer.LogScale;
				btnLog.Checked = !btnLinear.Checked;
				// Controls are disabled while the chart reports itself busy. The call is repeated
				// after all syncing, so it is the last word on enablement.
				EnableControls(!chartWindow.IsBusy);
			}
			EnableEditAndPrintMenu();
		}

		/// <summary>
		/// Shared handler for the line button and every extra style in the dropdown. It unchecks
		/// all style buttons, checks the sender so GetSelectedStyle can find it, and applies that
		/// style to the active chart. It returns early if the chart already uses a style with the
		/// same FriendlyName. Otherwise the choice is saved as ChartStyleSelected for new charts.
		/// </summary>
		private void btnLineChart_Click(object sender, EventArgs e)
		{
			btnBarChart.Checked = false;
			btnCandleStyle.Checked = false;
			btnLineChart.Checked = false;
			foreach (ToolStripItem entry in tsmMoreChartStyles.DropDownItems)
			{
				ToolStripButton item = entry as ToolStripButton;
				if (item != null)
				{
					item.Checked = false;
				}
			}
			(sender as ToolStripButton).Checked = true;
			ChartForm chartWindow = ActiveChartWindow;
			if (chartWindow != null)
			{
				ChartStyle style = GetSelectedStyle();
				if ((chartWindow.Renderer.ChartStyle != null) && (style.FriendlyName == chartWindow.Renderer.ChartStyle.FriendlyName))
				{
					return;
				}
				chartWindow.ChartStyle = style;
				MainModule.Instance.Settings.Set("ChartStyleSelected", chartWindow.ChartStyle.FriendlyName);
				chartWindow.UpdateChartColorsAndStyle(true);
			}
		}

		private void btnDecreaseSpacing_Click(object sender, EventArgs e)
		{
			ChartForm chartWindow = ActiveChartWindow;
			if (chartWindow != null)
			{
				chartWindow.DecreaseBarSpacing();
			}
		}

		private void btnRestoreSpacing_Click(object sender, EventArgs e)
		{
			ChartForm chartWindow = ActiveChartWindow;
			if (chartWindow != null)
			{
				chartWindow.RestoreBarSpacing();
			}
		}

		private void btnIncreaseSpacing_Click(object sender, EventArgs e)
		{
			ChartForm chartWindow = ActiveChartWindow;
			if (chartWindow != null)
			{
				chartWindow.IncreaseBarSpacing();
			}
		}

		internal void UpdateClick()
		{
			// Lets other code trigger the same run as pressing Go, with this form as sender.
			btnGo_Click(this, EventArgs.Empty);
		}

		private void btnGo_Click(object sender, EventArgs e)
		{
			if (ActiveMdiChild != null)
			{
				if (ActiveMdiChild is ChartForm)
				{
					ChartForm chartWindow = ActiveChartWindow;
					chartWindow.ResultsFromWFO = false;
					if (chartWindow != null)
					{
						// A chart with no data source takes the DataSource stored in the first
						// tree node's Tag before running.
						if (chartWindow.DataSource == null && treeDataSources.Nodes.Count > 0)
						{
							chartWindow.DataSource = (DataSource)treeDataSources.Nodes[0].Tag;
						}
						chartWindow.ResetStreaming();
						chartWindow.GoButtonPressed(cmbSymbol.Text, true);
						linkRerun.Visible = false;
						// After the run, the tree selection follows the chart's data source and
						// the symbol typed in the box.
						treeDataSources.SelectSymbol(chartWindow.DataSource, cmbSymbol.Text);
					}
				}
				else if (ActiveMdiChild is StrategyRanking)
				{
					StrategyRanking rpt = ActiveMdiChild as StrategyRanking;
					if (rpt != null)
					{
						rpt.ExecuteRankings();
					}
				}
				UpdateLinkedForms();
				// Each symbol run is added once to the combo's list, giving a history of entered
				// symbols.
				if (!cmbSymbol.Items.Contains(cmbSymbol.Text))
				{
					cmbSymbol.Items.Add(cmbSymbol.Text);
				}
			}
		}

		/// <summary>
		/// Reloads every other chart marked LinkedToSymbol with this form's DataSource and the
		/// current symbol. False is passed where the active chart's run passes true.
		/// </summary>
		private void UpdateLinkedForms()
		{
			foreach (Form iForm in MdiChildren)
			{
				if (iForm is ChartForm)
				{
					ChartForm nextChartForm = iForm as ChartForm;
					if ((nextChartForm != ActiveChartWindow) && (nextChartForm.LinkedToSymbol))
					{
						nextChartForm.ResetStreaming();
						nextChartForm.DataSource = DataSource;
						nextChartForm.GoButtonPressed(cmbSymbol.Text, false);
					}
				}
			}
		}

		private void UpdateDataScale()
		{
			// The bar scale is copied from the active chart only when a data source is set and a
			// chart is active.
			if (DataSource != null)
			{
				ChartForm chartWindow = ActiveChartWindow;
				if (chartWindow != null)
				{
					BarDataScale = chartWindow.BarDataScale;
				}
			}
		}

		private void mniNewChartDD_Click(object sender, EventArgs e)
		{
			CreateChartWindow(true);
		}

		private void newStrategyFromCodeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			CreateNewStrategyWindow(true);
		}

		private void dataRange_DataRangeChanged(object sender, EventArgs e)
		{
			// The range is first stored on MainModule as the global default. A chart without a
			// multi-instrument strategy gets the range and is rerun immediately. A
			// multi-instrument chart gets the range but no rerun, and a strategy ranking only
			// stores it.
			MainModule.Instance.DataRange = dataRange.DataRange;
			ChartForm chartWindow = ActiveChartWindow;
			if (chartWindow != null)
			{
				chartWindow.DataRange = dataRange.DataRange;
				chartWindow.ResetStreaming();
				if ((chartWindow.Strategy == null) || (chartWindow.Strategy.StrategyType != StrategyType.MultipleInstrument))
				{
					chartWindow.GoButtonPressed(cmbSymbol.Text, true);
					return;
				}
			}
			else if (ActiveMdiChild is StrategyRanking)
			{
				StrategyRanking rpt = ActiveMdiChild as StrategyRanking;
				rpt.DataRange = dataRange.DataRange;
			}
		}

		private void posSize_SizingChanged(object sender, EventArgs e)
		{
			// Like the data range handler, the global sizing is always updated. A multi-instrument
			// chart receives nothing here, while other charts get the size and recompute through
			// PositionSizeChanged.
			MainModule.Instance.Executor.PosSize = posSize.PositionSize;
			ChartForm chartWindow = ActiveChartWindow;
			if (chartWindow != null)
			{
				if ((chartWindow.Strategy == null) || (chartWindow.Strategy.StrategyType != StrategyType.MultipleInstrument))
				{
					chartWindow.PositionSize = posSize.PositionSize;
					chartWindow.PositionSizeChanged(cmbSymbol.Text);
					return;
				}
			}
			else if (ActiveMdiChild is StrategyRanking)
			{
				StrategyRanking rpt = ActiveMdiChild as StrategyRanking;
				rpt.PositionSize = posSize.PositionSize;
			}
		}

		private void btnLabelsVisible_Click(object sender, EventArgs e)
		{
			// The handler flips the check itself and persists it. Holding Alt applies the new
			// state to every open chart; otherwise only the active chart changes.
			btnLabelsVisible.Checked = !btnLabelsVisible.Checked;
			MainModule.Instance.Settings.Set("IndicatorLabelsVisible", btnLabelsVisible.Checked);
			bool AltPressed = (Control.ModifierKeys & Keys.Alt) > 0;
			if (AltPressed)
			{
				foreach (Form iForm in MdiChildren)
				{
					if (iForm is ChartForm)
					{
						ChartForm nextChartForm = iForm as ChartForm;
						nextChartForm.Renderer.IndicatorLabelsVisible = btnLabelsVisible.Checked;
						nextChartForm.RefreshChart();
					}
				}
			}
			else
			{
				ChartForm chartWindow = ActiveChartWindow;
				if (chartWindow != null)
				{
					chartWindow.Renderer.IndicatorLabelsVisible = btnLabelsVisible.Checked;
					chartWindow.RefreshChart();
				}
			}
		}

		private void btnDrawingObject_Click(object sender, EventArgs e)
		{
			// Selects a drawing tool: clears any previous tool, checks this button, and sets the
			// static Chart.TypeOfObjectToDraw from the Type stored in the Tag. All charts get a
			// cross cursor. If the crosshair is displayed, the crosshair handler runs with this
			// button as sender, which re-syncs and refreshes without toggling the crosshair
			// button.
			ClearDrawingObjectSelectedTool();
			ToolStripButton nextButton = sender as ToolStripButton;
			nextButton.Checked = true;
			Chart.TypeOfObjectToDraw = (Type)nextButton.Tag;
			SetChartCursors(Cursors.Cross);
			if (Chart.DisplayCrossHair)
			{
				btnCrossHair_Click(sender, e);
			}
		}

		private void SetChartCursors(Cursor cursor)
		{
			foreach (Form iForm in MdiChildren)
			{
				if (iForm is ChartForm)
				{
					ChartForm nextChartForm = iForm as ChartForm;
					nextChartForm.SetChartCursor(cursor);
				}
			}
		}

		private void btnStatusBarVisible_Click(object sender, EventArgs e)
		{
			// Same Alt rule as the labels toggle: Alt applies status-panel visibility to every
			// chart, otherwise only to the active one.
			btnStatusBarVisible.Checked = !btnStatusBarVisible.Checked;
			MainModule.Instance.Settings.Set("StatusBarVisible", btnStatusBarVisible.Checked);
			bool AltPressed = (Control.ModifierKeys & Keys.Alt) > 0;
			if (AltPressed)
			{
				foreach (Form iForm in MdiChildren)
				{
					if (iForm is ChartForm)
					{
						ChartForm nextChartForm = iForm as ChartForm;
						nextChartForm.StatusPanelsVisible = btnStatusBarVisible.Checked;
					}
				}
			}
			else
			{
				ChartForm chartWindow = ActiveChartWindow;
				if (chartWindow != null)
				{
					chartWindow.StatusPanelsVisible = btnStatusBarVisible.Checked;
				}
			}
		}

		private void btnClearDrawingObjects_Click(object sender, EventArgs e)
		{
			ChartForm chartWindow = ActiveChartWindow;
			if (chartWindow != null)
			{
				chartWindow.ClearDrawingObjects();
			}
		}

		private void btnCrossHair_Click(object sender, EventArgs e)
		{
			// Only a click from btnCrossHair itself toggles the button. Calls from other senders
			// just copy the button's state into the static Chart.DisplayCrossHair and repaint
			// every chart.
			if ((sender as ToolStripItem).Name == "btnCrossHair")
			{
				btnCrossHair.Checked = !btnCrossHair.Checked;
			}
			Chart.DisplayCrossHair = btnCrossHair.Checked;
			foreach (Form iForm in MdiChildren)
			{
				if (iForm is ChartForm)
				{
					ChartForm nextChartForm = iForm as ChartForm;
					nextChartForm.RefreshChart();
				}
			}
		}

		private void btnClearIndicators_Click(object sender, EventArgs e)
		{
			ChartForm chartWindow = ActiveChartWindow;
			if (chartWindow != null)
			{
				chartWindow.ClearIndicators();
			}
		}

		private void btnPushCode_Click(object sender, EventArgs e)
		{
			ChartForm chartWindow = ActiveChartWindow;
			if (chartWindow != null)
			{
				chartWindow.PushCode();
			}
		}

		private void btnFundamentalsVisible_Click(object sender, EventArgs e)
		{
			// Same pattern as the labels toggle: persist the new state, then apply it to every
			// chart when Alt is held, else to the active chart only.
			btnFundamentalsVisible.Checked = !btnFundamentalsVisible.Checked;
			MainModule.Instance.Settings.Set("FundamentalItemsVisible", btnFundamentalsVisible.Checked);
			bool AltPressed = (Control.ModifierKeys & Keys.Alt) > 0;
			if (AltPressed)
			{
				foreach (Form iForm in MdiChildren)
				{
					if (iForm is ChartForm)
					{
						ChartForm nextChartForm = iForm as ChartForm;
						nextChartForm.Renderer.FundamentalsVisible = btnFundamentalsVisible.Checked;
						nextChartForm.RefreshChart();
					}
				}
			}
			else
			{
				ChartForm chartWindow = ActiveChartWindow;
				if (chartWindow != null)
				{
					chartWindow.Renderer.FundamentalsVisible = btnFundamentalsVisible.Checked;
					chartWindow.RefreshChart();
				}
			}
		}

		private void mniCascade_Click(object sender, EventArgs e)
		{
			// The three layout handlers pass the matching MdiLayout value to LayoutMdi to arrange
			// the open child windows.
			LayoutMdi(MdiLayout.Cascade);
		}

		private void mniTileHorizontally_Click(object sender, EventArgs e)
		{
			LayoutMdi(MdiLayout.TileHorizontal);
		}

		private void mniTileVertically_Click(object sender, EventArgs e)
		{
			LayoutMdi(MdiLayout.TileVertical);
		}

    }
}
