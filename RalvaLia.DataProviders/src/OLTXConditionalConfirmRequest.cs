/*
 * Confirms two existing orders as a one-cancels-other pair and reads the service's confirmation of
 * both legs. ReplaceTemplateTags fills leg A from the first order and leg B from the second, then
 * blanks every other placeholder. After a reply is in ResponseXml, ProcessCompletedRequest copies
 * each leg's confirmed values into its own TradeResponse and writes the confirmed CUSIP back onto
 * each Order. The two orders and the two responses pair up by position throughout.
 */
using System;
using System.Globalization;
using System.Net.Http;

namespace RalvaLia.DataProviders

{
	/// <summary>
	/// Confirms two orders as a one-cancels-other pair; the B2 and contingent slots are sent empty.
	/// </summary>
	public class OLTXConditionalConfirmRequest : OLTXRequest
	{
		Order _order1;
		Order _order2;
		/// <summary>
		/// Created up front, so TradeResponse1 and TradeResponse2 are never null, even before any
		/// reply has been processed.
		/// </summary>
		TradeResponse _tradeResponse1 = new TradeResponse();
		TradeResponse _tradeResponse2 = new TradeResponse();

		/// <summary>
		/// Neither order is checked here; a null order only fails when ReplaceTemplateTags or
		/// ProcessCompletedRequest reads from it.
		/// </summary>
		public OLTXConditionalConfirmRequest(Order order1, Order order2)
		{
			_order1 = order1;
			_order2 = order2;
		}

		public Order Order1 { get { return _order1; } }
		public Order Order2 { get { return _order2; } }
		/// <summary>
		/// Each property returns the same instance that ProcessCompletedRequest later fills in
		/// place, so a reference taken earlier sees the confirmed values.
		/// </summary>
		public TradeResponse TradeResponse1 { get { return _tradeResponse1; } }
		public TradeResponse TradeResponse2 { get { return _tradeResponse2; } }

		override public string BaseUrl
		{
			get => "https://oltx.dratefen.com/ftgw/fbc/oftrade/rest/conditionalConfirm";
		}

		/// <summary>
		/// Pairs here are separated by &amp;amp; entities, and the closing PRODUCT=ATP pair is
		/// fixed text with no placeholder.
		/// </summary>
		override public string BaseTemplate
		{
			get
			{

				// Every @TAG@ here must be set either by ReplaceTag or ClearTags below, otherwise
				// the placeholder text is sent literally.
				return "CONDITIONAL_ORDER_TYPE=@CONDITIONAL_ORDER_TYPE@&amp;ACCOUNT=@ACCOUNT@&amp;ACCT_TYPE_A=@ACCT_TYPE_A@&amp;AMOUNT_A=@AMOUNT_A@&amp;CONDITIONS_A=@CONDITIONS_A@&amp;GTC_EXP_ALERT_DATE_A=@GTC_EXP_ALERT_DATE_A@&amp;GTC_EXP_DATE_A=@GTC_EXP_DATE_A@&amp;GTC_EXP_TIME_A=@GTC_EXP_TIME_A@&amp;ORDER_ACTION_A=@ORDER_ACTION_A@&amp;ORDER_NUM_A=@ORDER_NUM_A@&amp;PRICE_TYPE_A=@PRICE_TYPE_A@&amp;QTY_A=@QTY_A@&amp;QUANTITY_TYPE_A=@QUANTITY_TYPE_A@&amp;STOP_PRICE_A=@STOP_PRICE_A@&amp;SYMBOL_A=@SYMBOL_A@&amp;TIME_IN_FORCE_A=@TIME_IN_FORCE_A@&amp;TRADE_TYPE_A=@TRADE_TYPE_A@&amp;TRAILING_VALUE_IND_A=@TRAILING_VALUE_IND_A@&amp;ACCT_TYPE_B=@ACCT_TYPE_B@&amp;AMOUNT_B=@AMOUNT_B@&amp;CONDITIONS_B=@CONDITIONS_B@&amp;GTC_EXP_ALERT_DATE_B=@GTC_EXP_ALERT_DATE_B@&amp;GTC_EXP_DATE_B=@GTC_EXP_DATE_B@&amp;GTC_EXP_TIME_B=@GTC_EXP_TIME_B@&amp;ORDER_ACTION_B=@ORDER_ACTION_B@&amp;ORDER_NUM_B=@ORDER_NUM_B@&amp;PRICE_TYPE_B=@PRICE_TYPE_B@&amp;QTY_B=@QTY_B@&amp;QUANTITY_TYPE_B=@QUANTITY_TYPE_B@&amp;STOP_PRICE_B=@STOP_PRICE_B@&amp;SYMBOL_B=@SYMBOL_B@&amp;TIME_IN_FORCE_B=@TIME_IN_FORCE_B@&amp;TRAILING_VALUE_IND_B=@TRAILING_VALUE_IND_B@&amp;ACCT_TYPE_B2=@ACCT_TYPE_B2@&amp;AMOUNT_B2=@AMOUNT_B2@&amp;CONDITIONS_B2=@CONDITIONS_B2@&amp;GTC_EXP_ALERT_DATE_B2=@GTC_EXP_ALERT_DATE_B2@&amp;GTC_EXP_DATE_B2=@GTC_EXP_DATE_B2@&amp;GTC_EXP_TIME_B2=@GTC_EXP_TIME_B2@&amp;ORDER_ACTION_B2=@ORDER_ACTION_B2@&amp;ORDER_NUM_B2=@ORDER_NUM_B2@&amp;PRICE_TYPE_B2=@PRICE_TYPE_B2@&amp;QTY_B2=@QTY_B2@&amp;QUANTITY_TYPE_B2=@QUANTITY_TYPE_B2@&amp;STOP_PRICE_B2=@STOP_PRICE_B2@&amp;SYMBOL_B2=@SYMBOL_B2@&amp;TIME_IN_FORCE_B2=@TIME_IN_FORCE_B2@&amp;TRAILING_VALUE_IND_B2=@TRAILING_VALUE_IND_B2@&amp;CONTINGENT_DIRECTION=@CONTINGENT_DIRECTION@&amp;CONTINGENT_PRICE_LIMIT=@CONTINGENT_PRICE_LIMIT@&amp;CONTINGENT_SYMBOL=@CONTINGENT_SYMBOL@&amp;CONTINGENT_SYMBOL_STOCK=@CONTINGENT_SYMBOL_STOCK@&amp;CONTINGENT_SYMBOL_TYPE=@CONTINGENT_SYMBOL_TYPE@&amp;CONTINGENT_TIF=@CONTINGENT_TIF@&amp;CONTINGENT_TYPE=@CONTINGENT_TYPE@&amp;GTC_EXP_DATE=@GTC_EXP_DATE@&amp;GTC_EXP_TIME=@GTC_EXP_TIME@&amp;CONTINGENT_CONJUNCTION=@CONTINGENT_CONJUNCTION@&amp;CONTINGENT_DIRECTION_2=@CONTINGENT_DIRECTION_2@&amp;CONTINGENT_PRICE_LIMIT_2=@CONTINGENT_PRICE_LIMIT_2@&amp;CONTINGENT_SYMBOL_2=@CONTINGENT_SYMBOL_2@&amp;CONTINGENT_SYMBOL_STOCK_2=@CONTINGENT_SYMBOL_STOCK_2@&amp;CONTINGENT_SYMBOL_TYPE_2=@CONTINGENT_SYMBOL_TYPE_2@&amp;CONTINGENT_TIF_2=@CONTINGENT_TIF_2@&amp;CONTINGENT_TYPE_2=@CONTINGENT_TYPE_2@&amp;GTC_EXP_DATE_2=@GTC_EXP_DATE_2@&amp;TRAILING_VALUE_TYPE_A=@TRAILING_VALUE_TYPE_A@&amp;TRAILING_VALUE_TYPE_B=@TRAILING_VALUE_TYPE_B@&amp;TRAILING_VALUE_TYPE_B2=@TRAILING_VALUE_TYPE_B2@&amp;PRODUCT=ATP";
			}
		}

		override public void ReplaceTemplateTags()
		{
			// The base class's replacements run before the request-specific tags below.
			base.ReplaceTemplateTags();
			// The account number is taken from the first order only, so both orders are expected
			// to share one account.
			ReplaceTag("ACCOUNT", _order1.Account);
			// The pair type is fixed to OCO whatever the two orders contain.
			ReplaceTag("CONDITIONAL_ORDER_TYPE", "OCO");
			ReplaceTag("ORDER_NUM_A", _order1.OrderID);
			ReplaceTag("ORDER_NUM_B", _order2.OrderID);
			// Account type and action codes come from Order helper methods rather than from a
			// switch like the one in the cancel request.
			ReplaceTag("ACCT_TYPE_A", _order1.GetAccountType());
			ReplaceTag("ACCT_TYPE_B", _order2.GetAccountType());
			ReplaceTag("QUANTITY_TYPE_A", "S");
			ReplaceTag("QUANTITY_TYPE_B", "S");
			ReplaceTag("SYMBOL_A", _order1.Symbol);
			ReplaceTag("SYMBOL_B", _order2.Symbol);
			ReplaceTag("ORDER_ACTION_A", _order1.GetAction());
			ReplaceTag("ORDER_ACTION_B", _order2.GetAction());
			// Share counts use the current culture's default formatting, while prices below are
			// fixed to two decimals, for example 12.5 becomes "12.50".
			ReplaceTag("QTY_A", _order1.Shares.ToString());
			ReplaceTag("QTY_B", _order2.Shares.ToString());
			// The price type also comes from an Order helper, so AMOUNT is sent for both legs
			// whatever price type that helper returns.
			ReplaceTag("PRICE_TYPE_A", _order1.GetPriceType());
			ReplaceTag("PRICE_TYPE_B", _order2.GetPriceType());
			ReplaceTag("AMOUNT_A", _order1.Price.ToString("F2", CultureInfo.InvariantCulture));
			ReplaceTag("AMOUNT_B", _order2.Price.ToString("F2", CultureInfo.InvariantCulture));
			// Both legs are day orders; the 160000 expiry time is sent even though no GTC date is
			// given.
			ReplaceTag("TIME_IN_FORCE_A", "D");
			ReplaceTag("TIME_IN_FORCE_B", "D");
			ReplaceTag("GTC_EXP_TIME_A", "160000");
			ReplaceTag("GTC_EXP_TIME_B", "160000");
			// The trade type is set for leg A only, with no matching tag for B in the template.
			ReplaceTag("TRADE_TYPE_A", "M");
			// This clears the leftover A and B fields, the whole B2 leg and both contingent
			// blocks, so only the values set above carry any content.
			ClearTags("CONDITIONS_A", "GTC_EXP_ALERT_DATE_A", "GTC_EXP_DATE_A", "STOP_PRICE_A", "TRAILING_VALUE_IND_A",
			"CONDITIONS_B", "GTC_EXP_ALERT_DATE_B", "GTC_EXP_DATE_B", "STOP_PRICE_B", "TRAILING_VALUE_IND_B",
			"ACCT_TYPE_B2", "AMOUNT_B2", "CONDITIONS_B2", "GTC_EXP_ALERT_DATE_B2",
			"GTC_EXP_DATE_B2", "GTC_EXP_TIME_B2", "ORDER_ACTION_B2", "ORDER_NUM_B2", "PRICE_TYPE_B2", "QTY_B2",
			"QUANTITY_TYPE_B2", "STOP_PRICE_B2", "SYMBOL_B2", "TIME_IN_FORCE_B2", "TRAILING_VALUE_IND_B2",
			"CONTINGENT_DIRECTION", "CONTINGENT_PRICE_LIMIT", "CONTINGENT_SYMBOL", "CONTINGENT_SYMBOL_STOCK",
			"CONTINGENT_SYMBOL_TYPE", "CONTINGENT_TIF", "CONTINGENT_TYPE", "GTC_EXP_DATE", "GTC_EXP_TIME",
			"CONTINGENT_CONJUNCTION", "CONTINGENT_DIRECTION_2", "CONTINGENT_PRICE_LIMIT_2", "CONTINGENT_SYMBOL_2",
			"CONTINGENT_SYMBOL_STOCK_2", "CONTINGENT_SYMBOL_TYPE_2", "CONTINGENT_TIF_2", "CONTINGENT_TYPE_2", "GTC_EXP_DATE_2",
			"TRAILING_VALUE_TYPE_A", "TRAILING_VALUE_TYPE_B", "TRAILING_VALUE_TYPE_B2");
		}

		override public void ProcessCompletedRequest()
		{
			// Reply values are matched by position: orderA fills the first response and orderB the
			// second.
			_tradeResponse1.Action = GetNodeValue("conditionalConfirm/order/orderA/orderAction");
			// Only the orderA and orderB branches of the reply are read; anything else under
			// conditionalConfirm/order is ignored.
			_tradeResponse2.Action = GetNodeValue("conditionalConfirm/order/orderB/orderAction");
			// Quantities and prices are parsed as doubles, while action, time in force and price
			// type stay as the raw text of the reply.
			_tradeResponse1.Quantity = GetNodeValueDouble(ResponseXml, "conditionalConfirm/order/orderA/qty");
			_tradeResponse2.Quantity = GetNodeValueDouble(ResponseXml, "conditionalConfirm/order/orderB/qty");
			// Symbols come from the submitted orders, not from the reply.
			_tradeResponse1.Symbol = _order1.Symbol;
			_tradeResponse2.Symbol = _order2.Symbol;
			// The CUSIP has to be read into the response before the next line copies it onto the
			// order.
			_tradeResponse1.CUSIP = GetNodeValue("conditionalConfirm/order/orderA/security/CUSIP");
			// The confirmed CUSIP is written back onto each order so later requests for that order
			// can use it.
			_order1.CUSIP = _tradeResponse1.CUSIP;
			_tradeResponse2.CUSIP = GetNodeValue("conditionalConfirm/order/orderB/security/CUSIP");
			// This overwrites any CUSIP the second order already held with the value from the
			// reply.
			_order2.CUSIP = _tradeResponse2.CUSIP;
			_tradeResponse1.Description = GetNodeValue("conditionalConfirm/order/orderA/security/name");
			_tradeResponse2.Description = GetNodeValue("conditionalConfirm/order/orderB/security/name");
			// This is the confirmed price from the reply, which may differ from the Price sent in
			// AMOUNT_B.
			_tradeResponse1.Price = GetNodeValueDouble(ResponseXml, "conditionalConfirm/order/orderA/priceData/price");
			_tradeResponse2.Price = GetNodeValueDouble(ResponseXml, "conditionalConfirm/order/orderB/priceData/price");
			// Time in force is stored as returned, without mapping it back to the "D" code sent
			// for both legs.
			_tradeResponse1.TIF = GetNodeValue("conditionalConfirm/order/orderA/timeInForce");
			_tradeResponse2.TIF = GetNodeValue("conditionalConfirm/order/orderB/timeInForce");
			_tradeResponse1.PriceType = GetNodeValue("conditionalConfirm/order/orderA/priceType");
			_tradeResponse2.PriceType = GetNodeValue("conditionalConfirm/order/orderB/priceType");
			// Both legs send an empty STOP_PRICE, so this field holds whatever limit or stop price
			// the service reports.
			_tradeResponse1.LimitStopPrice = GetNodeValueDouble(ResponseXml, "conditionalConfirm/order/orderA/limitStopPrice");
			_tradeResponse2.LimitStopPrice = GetNodeValueDouble(ResponseXml, "conditionalConfirm/order/orderB/limitStopPrice");
		}

	}
}
