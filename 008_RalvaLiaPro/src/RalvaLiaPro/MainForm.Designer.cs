using System;
using System.Windows.Forms;
using System.Collections;
using QuoteCollections;
using QWhale.Editor;
using System.Runtime.CompilerServices;

namespace RalvaLiaPro
{
	public partial class MainForm : System.Windows.Forms.Form, RalvaLia.IItemTracker<ChartForm>, RalvaLia.IItemTracker<QuotesForm>, 
		RalvaLia.IConnectionStatus, RalvaLia.INotifier
	{
		// fired when the visibility of mniFundamentals changes, need to restore its visibility to the custom value set by the user
		private void mniFundamentals_VisibleChanged(object sender, EventArgs e)
		{
			if (mniFundamentals.Visible && !bool_7)
				mniFundamentals.Visible = bool_7;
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
			ChartForm activeChartWindow = ActiveChartWindow;
			activeChartWindow?.method_76(draggedItem);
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
				// Release the icontainer_0 component.
				if (icontainer_0 != null)
					icontainer_0.Dispose();
			}

			base.Dispose(disposing);
		}
		#endregion
	}
}
