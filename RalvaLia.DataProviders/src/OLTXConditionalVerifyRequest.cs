/*
 * Sends a verify call for a pair of linked orders and, when it succeeds, chains straight into a
 * confirm request for the same pair. ReplaceTemplateTags fills the A slot of the form template
 * from the first order and the B slot from the second, and blanks every other placeholder.
 * ProcessCompletedRequest reads the server's order numbers back onto both Order objects.
 * RunAsynchronously keeps the caller's callback in a field and substitutes its own. The caller is
 * therefore not called until the verify has failed or the confirm request has been started with
 * that callback. The two Order objects are shared by reference with the confirm request.
 */
using RalvaLia.PaperTrading;
using System;
using System.Globalization;
using RalvaLia;

namespace RalvaLia.DataProviders
{
	/// <summary>
	/// Handles OLTX Conditional Verify Request
	/// </summary>
	public class OLTXConditionalVerifyRequest : OLTXRequest
	{
		#region Private Vars
		/// <summary>
		/// Supplies the account number and every A field; its OrderID is overwritten from the
		/// reply's orderA node.
		/// </summary>
		private Order _order1;
		/// <summary>
		/// Supplies every B field; its OrderID is overwritten from the reply's orderB node.
		/// </summary>
		private Order _order2;
		/// <summary>
		/// Caller's callback, held between RunAsynchronously and VerifyRequestCallback; it is
		/// either handed on to the confirm request or called directly with false, not both.
		/// </summary>
		private OLTXRequest.OLTXRequestCallback _callback;
		/// <summary>
		/// Used only to find today's market close for the expiry times of both legs.
		/// </summary>
		private MarketHours _hrs = new MarketHours();
		#endregion

		#region Constructor
		/// <summary>
        /// Initializes an instance of the OLTXConditionalVerifyRequest class. 
        /// </summary>
        /// <param name="order1">Order 1</param>
        /// <param name="order2">Order/Contingent 2</param>
		public OLTXConditionalVerifyRequest(Order order1, Order order2)
		{
			_order1 = order1;
			_order2 = order2;
		}
		#endregion

		#region Public

		/// <summary>
		/// Order 1
		/// </summary>
		public Order Order1
		{
			get{ return _order1; }
		}

		/// <summary>
		/// Order/Contingent 2
		/// </summary>
		public Order Order2
		{
			get{ return _order2; }
		}
		#endregion

		#region Protected

		/// <summary>
		/// OLTXConditionalVerifyRequest.BaseUrl
		/// </summary>
		/// <returns>String containing specified URL.</returns>
		public override string BaseUrl
		{
			get{ return "https://oltx.dratefen.com/ftgw/fbc/oftrade/rest/conditionalVerify"; }
		}

		/// <summary>
		/// OLTXConditionalVerifyRequest.BaseTemplate
		/// </summary>
		/// <returns>String containing specified template.</returns>
		public override string BaseTemplate
		{
			get
			{
				// Every @NAME@ placeholder here is either filled or cleared in
				// ReplaceTemplateTags, so a placeholder added here must also be added to one of
				// those two places. PRODUCT is fixed text, not a placeholder.
				return "CONDITIONAL_ORDER_TYPE=@CONDITIONAL_ORDER_TYPE@&amp;" +
					"ACCOUNT=@ACCOUNT@&amp;" +
					"ACCT_TYPE_A=@ACCT_TYPE_A@&amp;" +
					"AMOUNT_A=@AMOUNT_A@&amp;" +
					"CONDITIONS_A=@CONDITIONS_A@&amp;" +
					"GTC_EXP_ALERT_DATE_A=@GTC_EXP_ALERT_DATE_A@&amp;" +
					"GTC_EXP_DATE_A=@GTC_EXP_DATE_A@&amp;" +
					"GTC_EXP_TIME_A=@GTC_EXP_TIME_A@&amp;" +
					"ORDER_ACTION_A=@ORDER_ACTION_A@&amp;" +
					"ORDER_NUM_A=@ORDER_NUM_A@&amp;" +
					"PRICE_TYPE_A=@PRICE_TYPE_A@&amp;" +
					"QTY_A=@QTY_A@&amp;" +
					"QUANTITY_TYPE_A=@QUANTITY_TYPE_A@&amp;" +
					"STOP_PRICE_A=@STOP_PRICE_A@&amp;" +
					"SYMBOL_A=@SYMBOL_A@&amp;" +
					"TIME_IN_FORCE_A=@TIME_IN_FORCE_A@&amp;" +
					"TRADE_TYPE_A=@TRADE_TYPE_A@&amp;" +
					"TRAILING_VALUE_IND_A=@TRAILING_VALUE_IND_A@&amp;" +
					"ACCT_TYPE_B=@ACCT_TYPE_B@&amp;" +
					"AMOUNT_B=@AMOUNT_B@&amp;" +
					"CONDITIONS_B=@CONDITIONS_B@&amp;" +
					"GTC_EXP_ALERT_DATE_B=@GTC_EXP_ALERT_DATE_B@&amp;" +
					"GTC_EXP_DATE_B=@GTC_EXP_DATE_B@&amp;" +
					"GTC_EXP_TIME_B=@GTC_EXP_TIME_B@&amp;" +
					"ORDER_ACTION_B=@ORDER_ACTION_B@&amp;" +
					"ORDER_NUM_B=@ORDER_NUM_B@&amp;" +
					"PRICE_TYPE_B=@PRICE_TYPE_B@&amp;" +
					"QTY_B=@QTY_B@&amp;" +
					"QUANTITY_TYPE_B=@QUANTITY_TYPE_B@&amp;" +
					"STOP_PRICE_B=@STOP_PRICE_B@&amp;" +
					"SYMBOL_B=@SYMBOL_B@&amp;" +
					"TIME_IN_FORCE_B=@TIME_IN_FORCE_B@&amp;" +
					"TRAILING_VALUE_IND_B=@TRAILING_VALUE_IND_B@&amp;" +
					"ACCT_TYPE_B2=@ACCT_TYPE_B2@&amp;" +
					"AMOUNT_B2=@AMOUNT_B2@&amp;" +
					"CONDITIONS_B2=@CONDITIONS_B2@&amp;" +
					"GTC_EXP_ALERT_DATE_B2=@GTC_EXP_ALERT_DATE_B2@&amp;" +
					"GTC_EXP_DATE_B2=@GTC_EXP_DATE_B2@&amp;" +
					"GTC_EXP_TIME_B2=@GTC_EXP_TIME_B2@&amp;" +
					"ORDER_ACTION_B2=@ORDER_ACTION_B2@&amp;" +
					"ORDER_NUM_B2=@ORDER_NUM_B2@&amp;" +
					"PRICE_TYPE_B2=@PRICE_TYPE_B2@&amp;" +
					"QTY_B2=@QTY_B2@&amp;" +
					"QUANTITY_TYPE_B2=@QUANTITY_TYPE_B2@&amp;" +
					"STOP_PRICE_B2=@STOP_PRICE_B2@&amp;" +
					"SYMBOL_B2=@SYMBOL_B2@&amp;" +
					"TIME_IN_FORCE_B2=@TIME_IN_FORCE_B2@&amp;" +
					"TRAILING_VALUE_IND_B2=@TRAILING_VALUE_IND_B2@&amp;" +
					"CONTINGENT_DIRECTION=@CONTINGENT_DIRECTION@&amp;" +
					"CONTINGENT_PRICE_LIMIT=@CONTINGENT_PRICE_LIMIT@&amp;" +
					"CONTINGENT_SYMBOL=@CONTINGENT_SYMBOL@&amp;" +
					"CONTINGENT_SYMBOL_STOCK=@CONTINGENT_SYMBOL_STOCK@&amp;" +
					"CONTINGENT_SYMBOL_TYPE=@CONTINGENT_SYMBOL_TYPE@&amp;" +
					"CONTINGENT_TIF=@CONTINGENT_TIF@&amp;" +
					"CONTINGENT_TYPE=@CONTINGENT_TYPE@&amp;" +
					"GTC_EXP_DATE=@GTC_EXP_DATE@&amp;" +
					"GTC_EXP_TIME=@GTC_EXP_TIME@&amp;" +
					"CONTINGENT_CONJUNCTION=@CONTINGENT_CONJUNCTION@&amp;" +
					"CONTINGENT_DIRECTION_2=@CONTINGENT_DIRECTION_2@&amp;" +
					"CONTINGENT_PRICE_LIMIT_2=@CONTINGENT_PRICE_LIMIT_2@&amp;" +
					"CONTINGENT_SYMBOL_2=@CONTINGENT_SYMBOL_2@&amp;" +
					"CONTINGENT_SYMBOL_STOCK_2=@CONTINGENT_SYMBOL_STOCK_2@&amp;" +
					"CONTINGENT_SYMBOL_TYPE_2=@CONTINGENT_SYMBOL_TYPE_2@&amp;" +
					"CONTINGENT_TIF_2=@CONTINGENT_TIF_2@&amp;" +
					"CONTINGENT_TYPE_2=@CONTINGENT_TYPE_2@&amp;" +
					"GTC_EXP_DATE_2=@GTC_EXP_DATE_2@&amp;" +
                    "TRAILING_VALUE_TYPE_A=@TRAILING_VALUE_TYPE_A@&amp;" +
                    "TRAILING_VALUE_TYPE_B=@TRAILING_VALUE_TYPE_B@&amp;" +
                    "TRAILING_VALUE_TYPE_B2=@TRAILING_VALUE_TYPE_B2@&amp;" +
					"PRODUCT=ATP";
			}
		}

		#endregion

		#region Public

		/// <summary>
		/// OLTXConditionalVerifyRequest.ReplaceTemplateTags()
		/// </summary>
		public override void ReplaceTemplateTags()
		{
			base.ReplaceTemplateTags();

			// Only the first order's account number is sent; the second order contributes its
			// account type but not its account number.
			ReplaceTag("ACCOUNT", _order1.Account);
			// The conditional type is a fixed value, so every pair is sent as "OCO" whatever the
			// orders themselves hold.
			ReplaceTag("CONDITIONAL_ORDER_TYPE", "OCO");

			ReplaceTag("ACCT_TYPE_A", _order1.GetAccountType());
			ReplaceTag("ACCT_TYPE_B", _order2.GetAccountType());

			ReplaceTag("QUANTITY_TYPE_A", "S");
			ReplaceTag("QUANTITY_TYPE_B", "S");

			ReplaceTag("SYMBOL_A", _order1.Symbol);
			ReplaceTag("SYMBOL_B", _order2.Symbol);

			ReplaceTag("ORDER_ACTION_A", _order1.GetAction());
			ReplaceTag("ORDER_ACTION_B", _order2.GetAction());

			ReplaceTag("QTY_A", _order1.Shares.ToString());
			ReplaceTag("QTY_B", _order2.Shares.ToString());

			ReplaceTag("PRICE_TYPE_A", _order1.GetPriceType());
			ReplaceTag("PRICE_TYPE_B", _order2.GetPriceType());

			// Prices go out with exactly two decimals and a dot separator on any machine locale,
			// e.g. 12.5 becomes "12.50" and 7 becomes "7.00".
			ReplaceTag("AMOUNT_A", _order1.Price.ToString("F2", CultureInfo.InvariantCulture));
			ReplaceTag("AMOUNT_B", _order2.Price.ToString("F2", CultureInfo.InvariantCulture));

			ReplaceTag("TIME_IN_FORCE_A", "D");
			ReplaceTag("TIME_IN_FORCE_B", "D");

			// Both are seeded with the current time and passed by ref; if GetMarketHoursForDate
			// leaves closeDT unchanged, the expiry times fall back to the current time of day.
			DateTime startDT = DateTime.Now;
			DateTime closeDT = DateTime.Now;
			_hrs.GetMarketHoursForDate(DateTime.Now.Date, ref startDT, ref closeDT);

			// Only the time of day is sent, as a six-digit 24-hour value: a 4:00 PM close becomes
			// "160000". Both legs get the same expiry time.
			ReplaceTag("GTC_EXP_TIME_A", closeDT.ToString("HHmmss"));
			ReplaceTag("GTC_EXP_TIME_B", closeDT.ToString("HHmmss"));

			// Only leg A carries a trade type; the template has no TRADE_TYPE_B placeholder.
			ReplaceTag("TRADE_TYPE_A", "M");

			// Everything not filled above is blanked here, including the whole B2 leg and all
			// CONTINGENT fields, so the request carries exactly two legs and sends the contingent
			// fields empty.
			ClearTags(new string[]{"CONDITIONS_A","GTC_EXP_ALERT_DATE_A","GTC_EXP_DATE_A","ORDER_NUM_A","STOP_PRICE_A",
									  "TRAILING_VALUE_IND_A","CONDITIONS_B","GTC_EXP_ALERT_DATE_B","GTC_EXP_DATE_B","ORDER_NUM_B",
									  "STOP_PRICE_B","TRAILING_VALUE_IND_B","ACCT_TYPE_B2","AMOUNT_B2","CONDITIONS_B2",
									  "GTC_EXP_ALERT_DATE_B2","GTC_EXP_DATE_B2","GTC_EXP_TIME_B2","ORDER_ACTION_B2","ORDER_NUM_B2",
									  "PRICE_TYPE_B2","QTY_B2","QUANTITY_TYPE_B2","STOP_PRICE_B2","SYMBOL_B2","TIME_IN_FORCE_B2",
									  "TRAILING_VALUE_IND_B2","CONTINGENT_DIRECTION","CONTINGENT_PRICE_LIMIT",
									  "CONTINGENT_SYMBOL","CONTINGENT_SYMBOL_STOCK","CONTINGENT_SYMBOL_TYPE","CONTINGENT_TIF",
									  "CONTINGENT_TYPE","GTC_EXP_DATE","GTC_EXP_TIME","CONTINGENT_CONJUNCTION",
									  "CONTINGENT_DIRECTION_2","CONTINGENT_PRICE_LIMIT_2","CONTINGENT_SYMBOL_2","CONTINGENT_SYMBOL_STOCK_2",
									  "CONTINGENT_SYMBOL_TYPE_2","CONTINGENT_TIF_2","CONTINGENT_TYPE_2","GTC_EXP_DATE_2","TRAILING_VALUE_TYPE_A","TRAILING_VALUE_TYPE_B","TRAILING_VALUE_TYPE_B2"});
		}

		/// <summary>
		/// OLTXConditionalVerifyRequest.RunAsynchronously
		/// </summary>
		/// <param name="callback">New OLTXRequestCallback.</param>
		public override void RunAsynchronously(OLTXRequest.OLTXRequestCallback callback)
		{
			// Must be stored before the base run starts, because VerifyRequestCallback reads it
			// when the verify completes.
			_callback = callback;
            // The base request runs with this class's own handler, so completion of the verify
            // goes to VerifyRequestCallback instead of straight to the caller.
            base.RunAsynchronously(VerifyRequestCallback);
		}

		/// <summary>
		/// OLTXConditionalVerifyRequest.ProcessCompletedRequest()
		/// </summary>
		public override void ProcessCompletedRequest()
		{
			// An error message in the reply's txnStatus block means the verify was rejected.
			string status = GetNodeValue("conditionalVerify/txnStatus/errorMsgs/message");

			// Throws with the server's text instead of returning a flag; order numbers are only
			// read when no message is present.
			if (status != "")
				throw new ArgumentException(status);

			// The server's order numbers for the two legs replace whatever OrderID the orders
			// held. Because the confirm request is built from these same Order objects, it sees
			// the new values.
			_order1.OrderID = GetNodeValue("conditionalVerify/order/orderA/orderNum");
			_order2.OrderID = GetNodeValue("conditionalVerify/order/orderB/orderNum");
		}
		#endregion

		#region Private

		/// <summary>
		/// Handles the completed verify request and submits the confirm request.
		/// </summary>
		/// <param name="request">Issue request</param>
		private void VerifyRequestCallback(OLTXRequest request, bool success)
		{
			// Failure is judged by this request's Exception property. When it is set, the caller
			// gets this request and false, and no confirm request is made.
			if (Exception != null)
			{
				_callback(this, false);
				return;
			}
			// The confirm request gets the same two Order objects, which carry the OrderIDs
			// written by ProcessCompletedRequest, and it is handed the caller's original callback.
			OLTXConditionalConfirmRequest conditionalConfReq = new OLTXConditionalConfirmRequest(_order1, _order2);
			conditionalConfReq.RunAsynchronously(_callback);
		}
		#endregion
	}
}
