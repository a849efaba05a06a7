/*
 * Lists the trade manager's orders in a ListWindow. An account combo filters the rows, and its
 * first entry means all accounts. Placing, cancelling and modifying the selected rows go to the
 * trade manager. Each OrdersChanged event rebuilds the rows on the window's thread, keeps the
 * selected rows selected and recomputes which buttons are enabled. MainModule.Instance must
 * already exist when the form is built.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RalvaLia;

namespace RalvaLiaPro
{
	/// <summary>
	/// The orders and alerts of the session for one account or all, kept current as the trade
	/// manager reports changes. Staged orders can be placed; open ones cancelled or modified.
	/// </summary>
	public partial class OrdersAlertsForm : ListWindow
	{
		private const string AllAccounts = "(All Accounts)";
		private readonly ToolStripComboBox cmbAccount;
		private readonly ToolStripButton btnPlace, btnCancel, btnModify;

		public OrdersAlertsForm()
			: base("Orders & Alerts", "Order", "Status", "Account", "Action", "Shares", "Symbol", "Type", "Price", "TIF", "Filled", "Fill Price", "Time", "Message", "Strategy")
		{
			Instance = this;
			cmbAccount = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
			cmbAccount.Items.Add(AllAccounts);
			foreach (string account in MainModule.Instance.AccountNumbers)
				cmbAccount.Items.Add(account);
			cmbAccount.SelectedIndex = 0;
			cmbAccount.SelectedIndexChanged += delegate { FillList(); };
			// The buttons act on the rows selected at click time. EnableButtons keeps Modify
			// disabled unless exactly one row is selected, and Modify's handler relies on that
			// when it reads index 0.
			btnPlace = new ToolStripButton("Place", null, delegate { MainModule.Instance.TradeManager.PlaceOrders(SelectedOrders()); });
			btnCancel = new ToolStripButton("Cancel", null, delegate { MainModule.Instance.TradeManager.CancelOrders(SelectedOrders()); });
			btnModify = new ToolStripButton("Modify...", null, delegate { Modify(SelectedOrders()[0]); });
			toolbar.Items.AddRange(new ToolStripItem[] { new ToolStripLabel("Account:"), cmbAccount, new ToolStripSeparator(), btnPlace, btnCancel, btnModify });
			toolbar.Visible = true;
			list.SelectedIndexChanged += delegate { EnableButtons(); };
			// BeginInvoke queues FillList onto the window's thread, whatever thread raises the
			// event. Events that arrive before the handle exists are dropped, and the
			// constructor's own FillList call at the end covers them.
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
			// Setting SelectedItem to an item that is not in the combo selects nothing, so a new
			// account is added first. If the index then changes, SelectedIndexChanged refills the
			// list.
			if (!cmbAccount.Items.Contains(account))
				cmbAccount.Items.Add(account);
			cmbAccount.SelectedItem = account;
		}

		private List<Order> SelectedOrders()
		{
			return list.SelectedItems.Cast<ListViewItem>().Select(i => (Order)i.Tag).ToList();
		}

		private static bool IsOpen(Order o)
		{
			return o.IsActiveAtBackEnd || o.Status == OrderStatus.PartiallyFilled;
		}

		private void EnableButtons()
		{
			List<Order> orders = SelectedOrders();
			// For example, selecting two open orders enables Cancel but not Modify. Place stays
			// off unless one of the selected orders is staged and still New.
			btnPlace.Enabled = orders.Any(o => o.Staged && o.Status == OrderStatus.New);
			btnCancel.Enabled = orders.Any(IsOpen);
			btnModify.Enabled = orders.Count == 1 && IsOpen(orders[0])
				&& (orders[0].Staged || MainModule.Instance.BrokerProvider.AllowCancelReplace(orders[0], null));
		}

		/// <summary>
		/// Asks for the new order type, shares and price of the order.
		/// </summary>
		private void Modify(Order order)
		{
			IList<string> types = order.Staged ? new[] { "Market", "Limit", "Stop" } : MainModule.Instance.BrokerProvider.CancelReplaceOrderTypesAllowed(order);
			using (Form dialog = new Form { Text = "Modify Order " + order.OrderID, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false,
				StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(420, 40) })
			{
				ComboBox type = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 110 };
				type.Items.AddRange(types.ToArray());
				// IndexOf gives -1 for a type that is not offered, and Math.Max turns that into
				// the first entry. So a staged order of any other type opens showing Market.
				type.SelectedIndex = Math.Max(0, types.IndexOf(order.OrderTypeString));
				// NumericUpDown throws when Value lies outside 0 to its Maximum. The dialog
				// therefore opens only for shares up to 100,000,000 and prices up to 1,000,000.
				NumericUpDown shares = new NumericUpDown { Maximum = 100000000, Width = 70, Value = (decimal)order.Shares };
				NumericUpDown price = new NumericUpDown { Maximum = 1000000, DecimalPlaces = 2, Width = 70, Value = (decimal)order.Price };
				Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, AutoSize = true };
				FlowLayoutPanel flow = new FlowLayoutPanel { Dock = DockStyle.Fill };
				flow.Controls.AddRange(new Control[] { type, new Label { Text = "Shares:", AutoSize = true }, shares, new Label { Text = "Price:", AutoSize = true }, price, ok });
				dialog.Controls.Add(flow);
				dialog.AcceptButton = ok;
				if (dialog.ShowDialog(this) == DialogResult.OK)
					MainModule.Instance.TradeManager.ReplaceOrder(order, type.Text, (double)shares.Value, (double)price.Value);
			}
		}

		private void FillList()
		{
			// The selection is read before the rows are cleared, and selected.Contains restores it
			// on the rebuilt rows.
			List<Order> selected = SelectedOrders();
			list.BeginUpdate();
			list.Items.Clear();
			// SelectedIndex 0 (all accounts) or -1 (nothing chosen) shows every order. A staged
			// order still New shows as Staged. Market orders show no price, and the fill price
			// stays blank until FillQty is above zero.
			foreach (Order o in MainModule.Instance.TradeManager.Orders)
				if (cmbAccount.SelectedIndex <= 0 || o.Account == (string)cmbAccount.SelectedItem)
					AddRow(o, o.OrderID, o.Staged && o.Status == OrderStatus.New ? "Staged" : o.Status.ToString(), o.Account, o.AlertType.ToString(), o.Shares.ToString("N0"),
						o.Symbol, o.OrderTypeString, o.OrderType == OrderType.Market ? "" : o.Price.ToString("N2"), o.TIF ?? "", o.FillQty.ToString("N0"),
						o.FillQty > 0 ? o.FillPrice.ToString("N2") : "", o.TimeStamp.ToString("g"), o.StatusMessage ?? "", o.WealthSignalsStrategyName ?? "").Selected = selected.Contains(o);
			list.EndUpdate();
			statusText.Text = list.Items.Count + " Orders";
			EnableButtons();
		}
	}
}
