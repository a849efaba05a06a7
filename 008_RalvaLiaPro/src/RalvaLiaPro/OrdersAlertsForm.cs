using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RalvaLia;

namespace RalvaLiaPro
{
	/// <summary>
	/// The orders and alerts of the session for one account or all, kept current as the trade
	/// manager reports changes.
	/// </summary>
	public partial class OrdersAlertsForm : ListWindow
	{
		private const string AllAccounts = "(All Accounts)";
		private readonly ToolStripComboBox cmbAccount;

		public OrdersAlertsForm()
			: base("Orders & Alerts", "Order", "Status", "Account", "Action", "Shares", "Symbol", "Type", "Price", "TIF", "Time", "Strategy")
		{
			Instance = this;
			cmbAccount = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
			cmbAccount.Items.Add(AllAccounts);
			foreach (string account in MainModule.Instance.AccountNumbers)
				cmbAccount.Items.Add(account);
			cmbAccount.SelectedIndex = 0;
			cmbAccount.SelectedIndexChanged += delegate { FillList(); };
			toolbar.Items.AddRange(new ToolStripItem[] { new ToolStripLabel("Account:"), cmbAccount });
			toolbar.Visible = true;
			EventHandler ordersChanged = delegate { if (IsHandleCreated) BeginInvoke(new MethodInvoker(FillList)); };
			MainModule.Instance.TradeManager.OrdersChanged += ordersChanged;
			FormClosed += delegate
			{
				MainModule.Instance.TradeManager.OrdersChanged -= ordersChanged;
				Instance = null;
			};
			FillList();
		}

		public static OrdersAlertsForm Instance { get; private set; }

		/// <summary>
		/// Shows the orders of the account.
		/// </summary>
		public void SwitchToAccount(string account)
		{
			if (!cmbAccount.Items.Contains(account))
				cmbAccount.Items.Add(account);
			cmbAccount.SelectedItem = account;
		}

		private void FillList()
		{
			List<string> accounts = new List<string>();
			foreach (object item in cmbAccount.Items)
				if ((string)item != AllAccounts && (cmbAccount.SelectedIndex <= 0 || Equals(item, cmbAccount.SelectedItem)))
					accounts.Add((string)item);
			list.BeginUpdate();
			list.Items.Clear();
			foreach (string account in accounts)
				foreach (Order o in MainModule.Instance.TradeManager.GetOrders(new Account { AccountNumber = account }))
					AddRow(o, o.OrderID, o.Status.ToString(), o.Account, o.AlertType.ToString(), o.Shares.ToString("N0"), o.Symbol, o.OrderTypeString,
						o.OrderType == OrderType.Market ? "" : o.Price.ToString("N2"), o.TIF ?? "", o.TimeStamp.ToString("g"), o.WealthSignalsStrategyName ?? "");
			list.EndUpdate();
			statusText.Text = list.Items.Count + " Orders";
		}
	}
}
