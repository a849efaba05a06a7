/*
 * Drives TradeManager against a live broker session to follow orders through staging, placement,
 * replacement, cancellation and paper fills. Manager builds one shared manager on the UI thread
 * after Service.Start. Add sends every order through AddAlert, picking Margin or Cash from the
 * account's margin agreement, and returns the newest order. The server answers asynchronously, so
 * the tests poll statuses with WaitFor.
 */
using System;
using System.Linq;
using RalvaLia.DataProviders;
using Xunit;
using static RalvaLia.Tests.TestAccess;

namespace RalvaLia.Tests
{
	/// <summary>
	/// The trade manager with the program's broker provider, as MainModule joins them, in the
	/// session the service tests open behind the entitlement check.
	/// </summary>
	public class TradeManagerTests
	{
		/// <summary>
		/// Created once and shared by every test in the class, so tests see each other's orders and
		/// counts are taken relative to ActiveOrderCount at the start.
		/// </summary>
		static TradeManager _manager;

		static TradeManager Manager()
		{
			// Start is called on every access, but the manager itself is built only once.
			Service.Start();
			if (_manager == null)
				_manager = Service.OnUi(() =>
				{
					TradeManager tm = new TradeManager();
					tm.BrokerProvider = new DratefenBrokerProvider();
					tm.BrokerProvider.Initialize(tm, Service.Auth);
					tm.BrokerProvider.RequestUpdates();
					return tm;
				});
			return _manager;
		}

		static Order Add(string account, TradeType action, OrderType type, double shares, double price, bool place, string symbol = "IBM")
		{
			Manager().AddAlert(new Alert { Account = account, AccountTradeType = Manager().FindAccount(account).HasMarginAgreement ? "Margin" : "Cash", Symbol = symbol,
				AlertType = action, OrderType = type, Shares = shares, Price = price, TIF = "Day", Route = "Auto" }, place, false);
			// Relies on AddAlert appending the new order to the end of Orders.
			return Manager().Orders.Last();
		}

		[Fact]
		public void BrokerageOrdersAreStagedOrPlacedThenReplacedAndCancelledByTheServer()
		{
			TradeManager tm = Manager();
			string margin = tm.BrokerProvider.Accounts.First(a => a.HasMarginAgreement).AccountNumber;
			double price = tm.BrokerProvider.GetQuote("IBM").Price;
			int active = tm.ActiveOrderCount;
			// At half the quote the limit buy is priced below the market.
			Order staged = Add(margin, TradeType.Buy, OrderType.Limit, 10, price / 2, false);
			string stagedId = staged.OrderID;
			Order placed = Add(margin, TradeType.Buy, OrderType.Limit, 10, price / 2, true);
			WaitFor(() => placed.Status == OrderStatus.Submitted);
			// the server's order number replaced the program's before the status came
			Assert.Equal("Order Active - Order Number: " + placed.OrderID, placed.StatusMessage);
			Assert.True(int.Parse(placed.OrderID) > 99999);
			// Of the two new orders, only one adds to ActiveOrderCount at this point.
			Assert.Equal(new object[] { stagedId, OrderStatus.New, null, active + 1 }, new object[] { staged.OrderID, staged.Status, staged.StatusMessage, tm.ActiveOrderCount });
			// Staged orders are not returned by GetOrders for the account.
			Assert.DoesNotContain(staged, tm.GetOrders(tm.FindAccount(margin)));

			// The staged order is placed later and gets a server number in place of the program's
			// id.
			tm.PlaceOrders(new[] { staged });
			WaitFor(() => staged.Status == OrderStatus.Submitted);
			Assert.NotEqual(stagedId, staged.OrderID);

			// The replacement raises the quantity to 20 and the price to 0.6 of the quote; it is
			// expected to be Submitted while the original turns CancelPending.
			Order replacement = tm.ReplaceOrder(placed, "Limit", 20, price * 0.6);
			WaitFor(() => replacement.Status == OrderStatus.Submitted && placed.Status == OrderStatus.CancelPending);
			Assert.Equal("Order Number: " + replacement.OrderID, replacement.StatusMessage);
			tm.CancelOrders(new[] { replacement, staged });
			WaitFor(() => replacement.Status == OrderStatus.CancelPending && staged.Status == OrderStatus.CancelPending);
			// Cancels stay CancelPending until a status refresh is requested for the account's
			// orders; after that both read Cancelled and the active count is back to where it
			// started.
			tm.BrokerProvider.RequestOrderStatusUpdatesForOrders(tm.GetOrders(tm.FindAccount(margin)).ToList());
			WaitFor(() => replacement.Status == OrderStatus.Cancelled && staged.Status == OrderStatus.Cancelled);
			Assert.Equal(active, tm.ActiveOrderCount);
		}

		[Fact]
		public void AnOrderTheServerRefusesIsCancelledWithItsReason()
		{
			// The server refuses a market sell of 50 HPQ on a cash account that is not paper, and
			// the order ends Cancelled with the reason after "Error(s): ".
			string cash = Manager().BrokerProvider.Accounts.First(a => !a.HasMarginAgreement && !a.IsPaperAccount).AccountNumber;
			Order sell = Add(cash, TradeType.Sell, OrderType.Market, 50, 0, true, "HPQ");
			WaitFor(() => sell.Status == OrderStatus.Cancelled);
			Assert.Equal("Error(s): Not enough shares of HPQ to sell: 0 held", sell.StatusMessage);
		}

		/// <summary>
		/// A limit buy at half the quote stays Active and one at 1.5 times fills; a stop buy at 1.5
		/// times stays Active, and a short stop at 1.5 times fills.
		/// </summary>
		[Theory]
		[InlineData(TradeType.Buy, OrderType.Limit, 0.5, OrderStatus.Active)]
		[InlineData(TradeType.Buy, OrderType.Limit, 1.5, OrderStatus.FullyExecuted)]
		[InlineData(TradeType.Buy, OrderType.Stop, 1.5, OrderStatus.Active)]
		[InlineData(TradeType.Short, OrderType.Stop, 1.5, OrderStatus.FullyExecuted)]
		public void PaperOrdersFillAtTheQuoteByTypeAndPriceAndOnlyOpenOnesCancel(TradeType action, OrderType type, double priceFactor, OrderStatus status)
		{
			Quote quote = null;
			Order order = null;
			Service.InOneMinute(() =>
			{
				quote = Manager().BrokerProvider.GetQuote("KO");
				order = Add("Paper Account", action, type, 10, quote.Price * priceFactor, true, "KO");
			});
			Assert.Equal(status, order.Status);
			// Filled orders are expected at the quote price, and open ones report 0.
			Assert.Equal(status == OrderStatus.FullyExecuted ? quote.Price : 0, order.FillPrice);
			Manager().CancelOrders(new[] { order });
			// Cancelling moves only Active orders to Cancelled; a filled order keeps its status
			// and gets a message refusing the cancel.
			Assert.Equal(status == OrderStatus.Active ? OrderStatus.Cancelled : status, order.Status);
			if (status != OrderStatus.Active)
				Assert.Equal("Order " + order.OrderID + " cannot be cancelled: it is FullyExecuted", order.StatusMessage);
		}
	}
}
