using System;
using System.Windows.Forms;
using RalvaLia;

namespace RalvaLiaPro
{
	/// <summary>
	/// The broker's accounts with their balances, and the positions of each.
	/// </summary>
	public partial class AccountsPositionsForm : ListWindow
	{
		private bool streaming;

		public AccountsPositionsForm()
			: base("Accounts & Positions", "Symbol", "Type", "Quantity", "Entry Price", "Last Price", "Gain")
		{
			toolbar.Items.Add(new ToolStripButton("Refresh", null, delegate { RefreshAccounts(); }));
			toolbar.Visible = true;
			Load += delegate { Connect(false); };
			// fills change positions and cash
			EventHandler ordersChanged = delegate { if (IsHandleCreated) BeginInvoke(new MethodInvoker(FillList)); };
			MainModule.Instance.TradeManager.OrdersChanged += ordersChanged;
			FormClosed += delegate { MainModule.Instance.TradeManager.OrdersChanged -= ordersChanged; };
		}

		/// <summary>
		/// Reads the positions and balances of the brokerage accounts again (signed in only; paper
		/// accounts are kept by the program).
		/// </summary>
		private void RefreshAccounts()
		{
			if (MainModule.Instance.IsAuthenticated)
				foreach (Account a in MainModule.Instance.BrokerProvider.Accounts)
					if (!a.IsPaperAccount)
						MainModule.Instance.BrokerProvider.UpdateAccount(a.AccountNumber);
			FillList();
		}

		/// <summary>
		/// Follows the streaming connection: the list is read again.
		/// </summary>
		public void Connect(bool reconnect)
		{
			StreamingDataProvider provider = MainModule.Instance.StreamingProvider;
			streaming = provider != null && provider.IsConnected;
			RefreshAccounts();
		}

		public void Disconnect()
		{
			streaming = false;
			FillList();
		}

		private void FillList()
		{
			list.BeginUpdate();
			list.Items.Clear();
			list.Groups.Clear();
			int accounts = 0;
			foreach (Account a in MainModule.Instance.BrokerProvider.Accounts)
			{
				accounts++;
				ListViewGroup group = new ListViewGroup(a.AccountNumber + "  " + (a.Description ?? "") + "   Value " + a.AccountValue.ToString("C") +
					"   Cash " + a.AvailableCash.ToString("C") + "   Buying Power " + a.BuyingPower.ToString("C"));
				list.Groups.Add(group);
				foreach (AccountPosition p in a.Positions)
				{
					ListViewItem item = AddRow(p, p.Symbol, p.PositionType.ToString(), p.Quantity.ToString("N0"), p.EntryPrice.ToString("N2"), p.LastPrice.ToString("N2"),
						((p.LastPrice - p.EntryPrice) * p.Quantity * (p.PositionType == PositionType.Long ? 1 : -1)).ToString("C"));
					item.Group = group;
				}
			}
			list.EndUpdate();
			statusText.Text = accounts + " Accounts" + (streaming ? ", streaming connected" : "");
		}
	}
}
