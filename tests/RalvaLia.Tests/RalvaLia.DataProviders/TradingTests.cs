/*
 * Checks how an Order becomes the body of a broker request and how the broker's XML replies are
 * read back. OrderMappingTests builds orders with MakeOrder and passes them through TradeRequest
 * and OLTXSimpleTradeRequest or one of the replace, conditional and cancel requests. It fills the
 * template and searches the body for expected NAME=VALUE& fields, and it also checks the Order
 * extension methods that give codes and rounding. BrokerResponseTests loads reply XML into a
 * request's ResponseXml, calls ProcessCompletedRequest, and reads the resulting
 * OrderStatusResponse or TradeResponse, including error replies and a reply for the wrong account.
 */
using System;
using System.Xml;
using RalvaLia;
using RalvaLia.DataProviders;
using Xunit;
using static RalvaLia.Tests.TestAccess;

namespace RalvaLia.Tests
{
	public class OrderMappingTests
	{
		/// <summary>
		/// Every order is the same 100-share MSFT order on account X1 with TIF gtc, route Auto and
		/// id W1, so only the action, order type, account trade type, price and extended type vary
		/// between tests; extended defaults to empty, and one test passes null explicitly.
		/// </summary>
		static Order MakeOrder(TradeType action, OrderType type, string tradeType, double price, string extended = "")
		{
			return new Order { Symbol = "MSFT", Account = "X1", AccountTradeType = tradeType, AlertType = action, OrderType = type,
				ExtendedOrderType = extended, Shares = 100, Price = price, TIF = "gtc", Route = "Auto", OrderID = "W1" };
		}

		static string PostedTemplate(Order order)
		{
			// The Order goes through TradeRequest first, where unsupported orders throw, and only
			// then into the simple trade request whose template is filled.
			return Filled(new OLTXSimpleTradeRequest(new TradeRequest(order)));
		}

		static string Filled(OLTXRequest request)
		{
			// Template is read only after ReplaceTemplateTags has run, so the assertions see the
			// filled values.
			request.ReplaceTemplateTags();
			// Ampersands are turned back from their XML form and one more is appended, so the last
			// field also ends in & and every expected field can be searched as NAME=VALUE& with
			// its value bounded.
			return request.Template.Replace("&amp;", "&") + "&";
		}

		[Fact]
		public void CoverStopOnMarginBecomesStockOrderFields()
		{
			// A Cover on a Margin account is expected as action BH with account type S, gtc as G
			// and Stop as price type S; 12.5 is written with two decimals in both price fields and
			// the trailing value stays empty.
			string body = PostedTemplate(MakeOrder(TradeType.Cover, OrderType.Stop, "Margin", 12.5));
			foreach (string field in new[] { "ACCOUNT=X1&", "ORDER_ACTION=BH&", "ACCT_TYPE=S&", "SYMBOL=MSFT&", "TIME_IN_FORCE=G&", "PRICE_TYPE=S&",
				"LIMIT_STOP_PRICE=12.50&", "STOP_PRICE=12.50&", "QTY=100&", "TRAILING_VALUE=&", "PRODUCT=LW&" })
				Assert.Contains(field, body);
		}

		[Fact]
		public void TrailingStopSendsThePriceAsTrailingValue()
		{
			// A Market order with extended type "Trailing Stop $" is expected to go out as price
			// type TS and trailing indicator D, with its price as TRAILING_VALUE and
			// LIMIT_STOP_PRICE left empty.
			string body = PostedTemplate(MakeOrder(TradeType.Sell, OrderType.Market, "Cash", 1.5, "Trailing Stop $"));
			foreach (string field in new[] { "ORDER_ACTION=S&", "ACCT_TYPE=C&", "PRICE_TYPE=TS&", "TRAILING_VALUE_IND=D&", "TRAILING_VALUE=1.50&", "LIMIT_STOP_PRICE=&" })
				Assert.Contains(field, body);
		}

		[Fact]
		public void UnsupportedOrdersAreRefusedBeforeSending()
		{
			// Assert.Throws matches the exact type, so AtClose must be refused with a plain
			// Exception and not with a subclass of it.
			Assert.Throws<Exception>(() => new TradeRequest(MakeOrder(TradeType.Buy, OrderType.AtClose, "Cash", 0)));
			Order order = MakeOrder(TradeType.Buy, OrderType.Limit, "Cash", 10);
			order.Route = "NYSE";
			// A route other than Auto is refused with ArgumentException in the constructor, before
			// any request is built.
			Assert.Throws<ArgumentException>(() => new TradeRequest(order));
		}

		[Fact]
		public void AnExtendedTypeOtherThanTrailingKeepsTheBaseOrderType()
		{
			// A null extended type must not throw and must leave the Limit order type unchanged.
			Order order = MakeOrder(TradeType.Buy, OrderType.Limit, "Cash", 10, null);
			Assert.Equal(OrderTypeOptions.Limit, order.GetOrderType());
			foreach (string field in new[] { "PRICE_TYPE=L&", "LIMIT_STOP_PRICE=10.00&" })
				Assert.Contains(field, PostedTemplate(order));
		}

		[Fact]
		public void PricesAndDatesGoOutInTheServersFormatUnderACommaLocale()
		{
			// Every expected value uses a dot, so under the comma culture the bodies must not
			// follow the current culture's decimal separator.
			UnderCommaCulture(() =>
			{
				Order old = MakeOrder(TradeType.Buy, OrderType.Limit, "Cash", 10), limit = MakeOrder(TradeType.Buy, OrderType.Limit, "Cash", 12.5),
					trail = MakeOrder(TradeType.Sell, OrderType.Stop, "Cash", 1.25, "Trailing Stop $");
				Assert.Contains("LIMIT_STOP_PRICE=12.50&", PostedTemplate(limit));
				Assert.Contains("TRAILING_VALUE=1.25&", PostedTemplate(trail));
				// The replace requests are expected to send the new limit price as 12.5 without
				// padding, while the simple trade request pads it to 12.50.
				foreach (OLTXRequest request in new OLTXRequest[] { new OLTXReplaceVerifyRequest(old, limit), new OLTXReplaceConfirmRequest(old, limit) })
					Assert.Contains("LIMIT_STOP_PRICE_A=12.5&", Filled(request));
				foreach (OLTXRequest request in new OLTXRequest[] { new OLTXReplaceVerifyRequest(old, trail), new OLTXReplaceConfirmRequest(old, trail) })
					Assert.Contains("TRAILING_VALUE=1.25&", Filled(request));
				// The conditional confirm takes limit first and old second, and it is expected to
				// carry the limit price as AMOUNT_A with two decimals.
				Assert.Contains("AMOUNT_A=12.50&", Filled(new OLTXConditionalConfirmRequest(limit, old)));
				// The quoted slashes keep a literal '/' in the date, because an unquoted '/' would
				// be replaced by the current culture's date separator.
				Assert.Contains("FBSI_DATE=" + DateTime.Now.ToString("MM'/'dd'/'yyyy") + "&", Filled(new OLTXCancelRequest(old)));
			});
		}

		/// <summary>
		/// Columns are the action, the account trade type, and the expected action and account
		/// codes; Short and CoverShort both give account code S whatever the trade type, and
		/// CoverShort gives action B.
		/// </summary>
		[Theory]
		[InlineData(TradeType.Buy, "Margin", "B", "M")]
		[InlineData(TradeType.Sell, "Cash", "S", "C")]
		[InlineData(TradeType.Short, "Margin", "SH", "S")]
		[InlineData(TradeType.CoverShort, "Cash", "B", "S")]
		public void ExtensionsGiveActionAndAccountCodes(TradeType action, string tradeType, string actionCode, string accountCode)
		{
			Order order = MakeOrder(action, OrderType.Stop, tradeType, 10);
			Assert.Equal(actionCode, order.GetAction());
			Assert.Equal(accountCode, order.GetAccountType());
			Assert.Equal("S", order.GetPriceType());
			Assert.Equal("G", order.GetTIF());
			Assert.Equal(OrderTypeOptions.Stop, order.GetOrderType());
		}

		/// <summary>
		/// A Limit of 12.345 on MSFT rounds to 12.35 and a Stop of 0.12345 on ABCD to 0.1235; a 2.5
		/// trailing percent becomes 2, and Market keeps 12.345 unrounded.
		/// </summary>
		[Theory]
		[InlineData("MSFT", 12.345, OrderTypeOptions.Limit, 12.35)]
		[InlineData("ABCD", 0.12345, OrderTypeOptions.Stop, 0.1235)]
		[InlineData("ABCD", 2.5, OrderTypeOptions.TrailStopLossPercent, 2)]
		[InlineData("MSFT", 12.345, OrderTypeOptions.Market, 12.345)]
		public void PricesAreRoundedByOrderType(string symbol, double price, OrderTypeOptions type, double expected)
		{
			Order order = MakeOrder(TradeType.Buy, OrderType.Limit, "Cash", price);
			order.Symbol = symbol;
			Assert.Equal(expected, order.RoundPriceOrPercent(type));
		}
	}

	public class BrokerResponseTests
	{
		static XmlDocument Xml(string text)
		{
			XmlDocument xml = new XmlDocument();
			xml.LoadXml(text);
			return xml;
		}

		/// <summary>
		/// Codes 4 and 5 both mean Cancelled, and any code not listed, such as x, falls to Unknown.
		/// </summary>
		[Theory]
		[InlineData("0", OrderStatus.FullyExecuted)]
		[InlineData("1", OrderStatus.New)]
		[InlineData("4", OrderStatus.Cancelled)]
		[InlineData("5", OrderStatus.Cancelled)]
		[InlineData("9", OrderStatus.Active)]
		[InlineData("T", OrderStatus.Error)]
		[InlineData("x", OrderStatus.Unknown)]
		public void OrderDetailReplyGivesStatusAndFill(string code, OrderStatus expected)
		{
			Order order = new Order();
			OLTXOrderDetailRequest request = new OLTXOrderDetailRequest(order);
			// averagePrice is -1, so the expected fill of 12.5 appears only in the "Filled at
			// $12.50" description.
			request.ResponseXml = Xml("<OrderDetails><txnStatus><errorMsgs><message/></errorMsgs></txnStatus><orders><order><orderStatus>" + code +
				"</orderStatus><averagePrice>-1</averagePrice><executedQty>40</executedQty><displayOrderDescription>Filled at $12.50</displayOrderDescription>" +
				"<displayOrderEntryTime>2020-01-02 10:11:12</displayOrderEntryTime></order></orders></OrderDetails>");
			DateTime before = DateTime.Today;
			// The reply is processed under the comma culture, so reading the price must not depend
			// on the current culture.
			UnderCommaCulture(request.ProcessCompletedRequest);
			OrderStatusResponse response = request.OrderStatusResponse;
			Assert.Equal(expected, response.OrderStatus);
			Assert.Equal(12.5, response.FillPrice);
			Assert.Equal(40, response.SharesFilled);
			// the reply's time of day on the day it is read
			Assert.Equal(new TimeSpan(10, 11, 12), response.TimeStamp.TimeOfDay);
			// before is taken ahead of processing, so the range still holds if the day changes
			// while the reply is read.
			Assert.InRange(response.TimeStamp.Date, before, DateTime.Today);
			Assert.False(response.HasError);
		}

		[Fact]
		public void OrderDetailErrorMessageMarksTheResponse()
		{
			OLTXOrderDetailRequest request = new OLTXOrderDetailRequest(new Order());
			// A non-empty message with no orders element marks the response as an error and keeps
			// the message as ErrorText.
			request.ResponseXml = Xml("<OrderDetails><txnStatus><errorMsgs><message>Order not found</message></errorMsgs></txnStatus></OrderDetails>");
			request.ProcessCompletedRequest();
			Assert.True(request.OrderStatusResponse.HasError);
			Assert.Equal("Order not found", request.OrderStatusResponse.ErrorText);
		}

		[Fact]
		public void TradeConfirmFillsTheResponseAndTheOrderNumber()
		{
			Order order = new Order { Symbol = "MSFT", Account = "X1", AccountTradeType = "Cash", AlertType = TradeType.Buy, OrderType = OrderType.Limit,
				Shares = 100, Price = 10, TIF = "Day", Route = "Auto", OrderID = "W1" };
			OLTXSimpleTradeRequest request = new OLTXSimpleTradeRequest(new TradeRequest(order));
			// {0} is the error message and {1} the account in the reply; the request's order is on
			// account X1.
			string confirm = "<tradeequityconfirm><txnStatus><errorMsgs><message>{0}</message></errorMsgs></txnStatus><order><account>{1}</account>" +
				"<orderNum>N77</orderNum><orderAction>B</orderAction><qty>100</qty><security><symbol>MSFT</symbol><CUSIP>C1</CUSIP></security></order></tradeequityconfirm>";
			// A clean reply fills the response from the order element and writes the server's
			// number N77 back into the Order in place of W1.
			request.ResponseXml = Xml(string.Format(confirm, "", "X1"));
			request.ProcessCompletedRequest();
			Assert.Equal("N77", request.TradeResponse.OrderNumber);
			Assert.Equal("C1", request.TradeResponse.CUSIP);
			Assert.Equal(100, request.TradeResponse.Quantity);
			// An empty message leaves Severity null, while a message sets it to E.
			Assert.Null(request.TradeResponse.Severity);
			Assert.Equal("N77", order.OrderID);

			request.ResponseXml = Xml(string.Format(confirm, "Insufficient funds", "X1"));
			request.ProcessCompletedRequest();
			Assert.Equal("E", request.TradeResponse.Severity);
			Assert.Equal("Insufficient funds", request.TradeResponse.ErrorText);

			// Account X2 does not match the order's X1, and the reply is expected to throw
			// InvalidOperationException.
			request.ResponseXml = Xml(string.Format(confirm, "", "X2"));
			Assert.Throws<InvalidOperationException>(() => request.ProcessCompletedRequest());

			// an error reply with no order in it
			request.ResponseXml = Xml("<tradeequityconfirm><txnStatus><errorMsgs><message>Account locked</message></errorMsgs></txnStatus></tradeequityconfirm>");
			// Unlike the replace confirm below, a trade confirm with no order element does not
			// throw and only sets Severity.
			request.ProcessCompletedRequest();
			Assert.Equal("E", request.TradeResponse.Severity);
		}

		[Fact]
		public void AReplaceConfirmErrorWithNoOrderFails()
		{
			OLTXReplaceConfirmRequest request = new OLTXReplaceConfirmRequest(new Order(), new Order());
			request.ResponseXml = Xml("<tradeequityverify><txnStatus><errorMsgs><message>Order 5 cannot be replaced</message></errorMsgs></txnStatus></tradeequityverify>");
			// The replace confirm throws instead, and the exception text is the server's message.
			Assert.Equal("Order 5 cannot be replaced", Assert.Throws<InvalidOperationException>(() => request.ProcessCompletedRequest()).Message);
		}
	}
}
