/*
 * Drives the started program's trade ticket on the paper account and checks the orders, positions
 * and status bar it produces. Ticket fills the ticket the way a user would. Rows turns a window's
 * single list into "|"-joined strings, and Press selects a row and clicks a toolbar button. Each
 * test sends its UI steps through _run.Ui, which hands one object back to the test thread, and the
 * asserts run there. The program is shared by every test in the class, so counts such as the
 * orders total are read before and compared after.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RalvaLiaPro;
using Xunit;
using static RalvaLia.Tests.TestAccess;

namespace RalvaLia.Tests
{
	/// <summary>
	/// Trading from the program as a new user: the paper account, without login.
	/// </summary>
	public class TradeTicketTests : IClassFixture<ProgramFixture>
	{
		readonly ProgramRun _run;

		public TradeTicketTests(ProgramFixture program)
		{
			_run = program.Run;
		}

		static string Items(MainForm f, string combo)
		{
			// Joins the combo's items with commas, e.g. "Market,Limit,Stop" for the order types.
			return string.Join(",", Get<ComboBox>(f, combo).Items.Cast<object>());
		}

		// fills in the ticket and leaves the symbol box, as a user does
		static void Ticket(MainForm f, string shares, string symbol, string orderType, string price)
		{
			Get<Control>(f, "numTradeQty").Text = shares;
			Get<Control>(f, "txtTradeSymbol").Text = symbol;
			// Setting Text raises no Leave event, so the leave handler is invoked by reflection,
			// with a null sender, to take the symbol up as tabbing out would.
			typeof(MainForm).GetMethod("txtTradeSymbol_Leave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f, new object[] { null, EventArgs.Empty });
			Get<ComboBox>(f, "cmbTradeOrder").SelectedItem = orderType;
			Get<Control>(f, "numTradePrice").Text = price;
		}

		// the rows of the window's list, cells separated by "|"
		static string[] Rows(Form window)
		{
			// Single throws unless the window holds exactly one ListView directly in its Controls.
			return window.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>()
				.Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
		}

		static void Press(Form window, string button, int row)
		{
			ListView list = window.Controls.OfType<ListView>().Single();
			// Clearing first leaves only the wanted row selected, so the button acts on that row
			// alone.
			list.SelectedIndices.Clear();
			list.Items[row].Selected = true;
			// StatusStrip derives from ToolStrip, so it is skipped to reach the toolbar; Single
			// requires exactly one item with that text.
			window.Controls.OfType<ToolStrip>().First(t => !(t is StatusStrip)).Items.Cast<ToolStripItem>().Single(i => i.Text == button).PerformClick();
		}

		[Fact]
		public void AMarketOrderFromTheTicketFillsOnThePaperAccountAtTheQuote()
		{
			string[] seen = null;
			Service.InOneMinute(() => seen = (string[])_run.Ui(f =>
			{
				// Read before placing, so the test expects one more than whatever earlier tests
				// left.
				string before = Get<ToolStripItem>(f, "statusOrders").Text;
				Ticket(f, "10", "AA", "Market", "");
				Get<Button>(f, "btnPlaceOrder").PerformClick();
				Get<ToolStripButton>(f, "btnAcctsPositions").PerformClick();
				// The order of these entries fixes the indexes seen[0] to seen[6] that the asserts
				// read.
				string[] shown = { Get<ComboBox>(f, "cmbAccount").Text, Items(f, "cmbTradeOrder") + " " + Items(f, "cmbTradeRoute") + " " + Items(f, "cmbTradeTIF"),
					Get<Label>(f, "lblLast").Text, before, Get<ToolStripItem>(f, "statusOrders").Text, Get<ToolStripItem>(f, "statusActive").Text,
					string.Join("\n", Rows(f.MdiChildren.OfType<AccountsPositionsForm>().Single())) };
				// selling more shares than held is refused; the account's value is its cash and positions
				Get<ComboBox>(f, "cmbTradeAction").SelectedItem = "Sell";
				Ticket(f, "20", "AA", "Market", "");
				Get<Button>(f, "btnPlaceOrder").PerformClick();
				Get<ComboBox>(f, "cmbTradeAction").SelectedItem = "Buy";
				// The last order is the refused sell, and the one before it is the filled buy of
				// 10.
				List<Order> orders = MainModule.Instance.TradeManager.Orders;
				Account paper = MainModule.Instance.BrokerProvider.Accounts.Single(a => a.IsPaperAccount);
				// Adding the bought shares back at their fill price should give the value and net
				// worth, e.g. cash 99,000 + 10 × 100.00 = 100,000 when nothing has moved.
				return shown.Concat(new[] { orders.Last().Status + " " + orders.Last().StatusMessage,
					paper.AccountValue + " " + paper.NetWorth + " " + (paper.AvailableCash + 10 * orders[orders.Count - 2].FillPrice) }).ToArray();
			}));
			Assert.Equal("Paper Account", seen[0]);
			Assert.Equal("Market,Limit,Stop Auto Day", seen[1]);
			// "N2" uses the current culture, e.g. 1234.5 becomes "1,234.50", which matches the
			// list's price text.
			string price = double.Parse(seen[2].Substring("Last: $".Length)).ToString("N2");
			// seen[3] is "Orders: N", so word 1 is N, and one placed order makes it N + 1.
			Assert.Equal("Orders: " + (int.Parse(seen[3].Split(' ')[1]) + 1), seen[4]);
			Assert.Equal("Active Orders: 0", seen[5]);
			// Only the leading cells are fixed: symbol, side, quantity and the price twice. The
			// rest of the row varies.
			Assert.StartsWith("AA|Long|10|" + price + "|" + price + "|", seen[6]);
			Assert.Equal("Rejected Not enough shares of AA to sell: 10 held", seen[7]);
			// All three figures must print the same text, so splitting leaves one distinct word.
			Assert.Single(seen[8].Split(' ').Distinct());
		}

		[Fact]
		public void TheOrdersWindowShowsAStagedOrderUntilPlacedThenItsStatus()
		{
			_run.Ui(f =>
			{
				// Half the quote, with two decimals, keeps the buy limit below the market, e.g. a
				// 30.50 quote gives "15.25".
				Ticket(f, "5", "GE", "Limit", (MainModule.Instance.BrokerProvider.GetQuote("GE").Price / 2).ToString("F2"));
				Get<Button>(f, "btnStageOrder").PerformClick();
				Get<ToolStripButton>(f, "btnOrdersAlerts").PerformClick();
				return null;
			});
			// The newest order row joined with the active count, so one string shows the order's
			// status and the status bar together.
			Func<MainForm, object> last = f => Rows(OrdersAlertsForm.Instance).Last() + "|" + Get<ToolStripItem>(f, "statusActive").Text;
			string staged = (string)_run.Ui(last);
			// A staged order has not been sent, so the status bar still counts no active orders.
			Assert.Matches(@"^\d+\|Staged\|Paper Account\|Buy\|5\|GE\|Limit\|[\d.]+\|Day\|0\|\|.*\|\|\|Active Orders: 0$", staged);
			// Places the last row, which is the order staged above.
			_run.Ui(f => { Press(OrdersAlertsForm.Instance, "Place", OrdersAlertsForm.Instance.Controls.OfType<ListView>().Single().Items.Count - 1); return null; });
			// a buy limit below the market stays open
			Assert.Matches(@"\|Active\|.*\|Order Active\|\|Active Orders: 1$", (string)_run.Ui(last));
			// Cancelling the same row takes the active count back to 0.
			_run.Ui(f => { Press(OrdersAlertsForm.Instance, "Cancel", OrdersAlertsForm.Instance.Controls.OfType<ListView>().Single().Items.Count - 1); return null; });
			Assert.Matches(@"\|Cancelled\|.*\|Cancelled\|\|Active Orders: 0$", (string)_run.Ui(last));
		}
	}
}
