/*
 * Confirms a cancel-and-replace by sending the new order's terms together with the number of the
 * order being cancelled, then copies the first order node of the reply into a TradeResponse. The
 * two Order objects play different parts. _order supplies the account, the CUSIP and the cancelled
 * order number, while _newOrder supplies the order number and every trading term.
 * ProcessCompletedRequest throws on any server error message and writes the returned CUSIP back
 * onto the new order.
 */
using RalvaLia.PaperTrading;
using System;
using System.Globalization;
using System.Xml;
using RalvaLia;

namespace RalvaLia.DataProviders
{
	/// <summary>
	/// Handles OLTX Replace Confirm Requests
	/// </summary>
	public class OLTXReplaceConfirmRequest : OLTXRequest
	{
		#region Private Vars
		/// <summary>
		/// Supplies the account, the CUSIP and the CANCELLED_ORDER_NUMBER.
		/// </summary>
		private Order _order;
		/// <summary>
		/// Supplies ORDER_NUM and all trading terms, and receives the CUSIP from the reply.
		/// </summary>
		private Order _newOrder;
		/// <summary>
		/// Created once with the request, so TradeResponse is never null and keeps any fields set
		/// before a throw.
		/// </summary>
		private TradeResponse _tradeResponse = new TradeResponse();
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes an instance of the OLTXReplaceConfirmRequest class.
		/// </summary>
        /// <param name="order">Order</param>
        /// <param name="newOrder">Order being replaced</param>
		public OLTXReplaceConfirmRequest(Order order, Order newOrder)
		{
			_order = order;
			_newOrder = newOrder;
		}
		#endregion

	  	#region Public

		/// <summary>
		/// Order that is submitted
		/// </summary>
		public Order Order 
		{ 
			get{ return _order; } 
		}

		/// <summary>
		/// Order being replaced
		/// </summary>
		public Order NewOrder 
		{ 
			get{ return _newOrder; } 
		}

		/// <summary>
		/// Trade Response
		/// </summary>
		public TradeResponse TradeResponse 
		{ 
			get{ return _tradeResponse; } 
		}

		#endregion

		#region Protected
		/// <summary>
		/// OLTXReplaceConfirmRequest.BaseUrl
		/// </summary>
		/// <returns>String containing specified URL.</returns>
		public override string BaseUrl 
		{ 
			get{ return "https://oltx.dratefen.com/ftgw/fbc/oftrade/rest/cancelReplaceConfirm"; } 
		}

		/// <summary>
		/// OLTXReplaceConfirmRequest.Template
		/// </summary>
		/// <returns>String containing specified template.</returns>
		public override string BaseTemplate
		{
			get
			{
				// Every @NAME@ placeholder here is filled in ReplaceTemplateTags, most of them
				// with empty strings; PRODUCT and VERSION_NBR are fixed.
				return "ACCOUNT=@ACCOUNT@&amp;" +
					"ACCT_TYPE=@ACCT_TYPE@&amp;" +
					"ORDER_ACTION=@ORDER_ACTION@&amp;" +
					"QTY=@QTY@&amp;" +
					"QTY_TYPE=@QTY_TYPE@&amp;" +
					"SEC_ID_TYPE=@SEC_ID_TYPE@&amp;" +
					"TIME_IN_FORCE=@TIME_IN_FORCE@&amp;" +
					"GTC_EXP_DATE=@GTC_EXP_DATE@&amp;" +
					"GTC_EXP_TIME=@GTC_EXP_TIME@&amp;" +
					"GTC_EXP_ALERT_DATE=@GTC_EXP_ALERT_DATE@&amp;" +
					"ROUTING_CODE=@ROUTING_CODE@&amp;" +
					"PRICE_TYPE=@PRICE_TYPE@&amp;" +
					"LIMIT_STOP_PRICE_A=@LIMIT_STOP_PRICE_A@&amp;" +
					"STOP_PRICE_A=@STOP_PRICE_A@&amp;" +
					"TRAILING_VALUE_TYPE=@TRAILING_VALUE_TYPE@&amp;" +
					"TRAILING_VALUE_IND=@TRAILING_VALUE_IND@&amp;" +
					"TRAILING_VALUE=@TRAILING_VALUE@&amp;" +
					"CANCELLED_ORDER_NUMBER=@CANCELLED_ORDER_NUMBER@&amp;" +
					"ORDER_NUM=@ORDER_NUM@&amp;" +
					"FBSI_CUSIP_ID=@FBSI_CUSIP_ID@&amp;" +
					"OPTION_TYPE=@OPTION_TYPE@&amp;" +
					"MARKET_CODE=@MARKET_CODE@&amp;" +
					"ROUTED_TRADE_IND=@ROUTED_TRADE_IND@&amp;" +
					"CONDITIONS=@CONDITIONS@&amp;" +
					"PRODUCT=ATP&amp;" +
					"VERSION_NBR=0006";
			}
		}

		/// <summary>
		/// OLTXReplaceConfirmRequest.ReplaceTemplateTags()
		/// </summary>
		public override void ReplaceTemplateTags()
		{
			base.ReplaceTemplateTags();
		
			ReplaceTag("ACCOUNT", _order.Account);
			// ORDER_NUM is taken from the new order's OrderID, not from the order being cancelled.
			ReplaceTag("ORDER_NUM", _newOrder.OrderID);
			ReplaceTag("ACCT_TYPE", _newOrder.GetAccountType());
			ReplaceTag("ORDER_ACTION", _newOrder.GetAction());
			ReplaceTag("QTY", _newOrder.Shares.ToString());
			ReplaceTag("QTY_TYPE", "S");
			ReplaceTag("SEC_ID_TYPE", "");
			ReplaceTag("TIME_IN_FORCE", _newOrder.GetTIF());
			ReplaceTag("GTC_EXP_DATE", "");
			ReplaceTag("GTC_EXP_TIME", "");
			ReplaceTag("GTC_EXP_ALERT_DATE", "");
			ReplaceTag("ROUTING_CODE", "");
			ReplaceTag("PRICE_TYPE", _newOrder.GetPriceType());


			// Only the Limit and Stop order types send a price, after the order's own rounding.
			// Any other type, or a rounded price of 0, sends LIMIT_STOP_PRICE_A empty.
			double limitPrice = 0;
			if (_newOrder.OrderType == OrderType.Limit)
			{
				limitPrice = _newOrder.RoundPriceOrPercent(OrderTypeOptions.Limit);
			}
			else if (_newOrder.OrderType == OrderType.Stop)
			{
				limitPrice = _newOrder.RoundPriceOrPercent(OrderTypeOptions.Stop);
			}

			// The double is formatted with a dot as decimal separator, whatever the machine's locale.
			ReplaceTag("LIMIT_STOP_PRICE_A", (limitPrice == 0) ? "" : limitPrice.ToString(CultureInfo.InvariantCulture));
			ReplaceTag("STOP_PRICE_A", "");

			// The trailing fields depend on GetOrderType, which is separate from the OrderType
			// property checked above.
			OrderTypeOptions orderType = _newOrder.GetOrderType();

			string limitType = "";
			string trailInd = "";
			double trailVal = 0.0;

			// Dollar trails send type "T" with indicator "D", and percent trails send "T" with
			// "P". Any other order type sends all three trailing fields empty.
			if (orderType == OrderTypeOptions.TrailStopLossDollar)
			{
				limitType = "T";
				trailInd = "D";
				trailVal = _newOrder.RoundPriceOrPercent(OrderTypeOptions.TrailStopLossDollar);
			}
			else if (orderType == OrderTypeOptions.TrailStopLossPercent)
			{
				limitType = "T";
				trailInd = "P";
				trailVal = _newOrder.RoundPriceOrPercent(OrderTypeOptions.TrailStopLossPercent);
			}

			ReplaceTag("TRAILING_VALUE_TYPE", limitType);
			ReplaceTag("TRAILING_VALUE_IND", trailInd);
			// A trailing value of 0 is sent as an empty field. Otherwise it uses a dot separator
			// and no fixed decimals, e.g. 0.5 becomes "0.5".
			ReplaceTag("TRAILING_VALUE", (trailVal == 0) ? "" : trailVal.ToString(CultureInfo.InvariantCulture));
			ReplaceTag("CANCELLED_ORDER_NUMBER", _order.OrderID);
			ReplaceTag("FBSI_CUSIP_ID", _order.CUSIP);
			ReplaceTag("OPTION_TYPE", "");
			ReplaceTag("MARKET_CODE", "");
			ReplaceTag("ROUTED_TRADE_IND", "");
			ReplaceTag("CONDITIONS", "");
		}

		/// <summary>
		/// OLTXReplaceConfirmRequest.ProcessCompletedRequest()
		/// </summary>
		public override void ProcessCompletedRequest()
		{
			// The account number is read before the error check, so it is filled in even when the
			// method then throws.
			_tradeResponse.AccountNumber = GetNodeValue(ResponseXml, "tradeequityverify/order/account");

			// Any error throws, also from a reply with no order node.
			string status = GetNodeValue("tradeequityverify/txnStatus/errorMsgs/message");

			if (status != "")
				throw new InvalidOperationException(status);
						
			// Only the first order node is copied. With no order node, the TradeResponse holds
			// only the account number.
			foreach (XmlNode n in ResponseXml.SelectNodes("tradeequityverify/order"))
			{
				_tradeResponse.OrderNumber = GetNodeValue(n,"orderNum");
				_tradeResponse.Action = GetNodeValue(n,"orderAction");
				_tradeResponse.Quantity = GetNodeValueDouble(n,"qty");
				_tradeResponse.Symbol = GetNodeValue(n,"security/symbol");
				_tradeResponse.CUSIP = GetNodeValue(n,"security/CUSIP");			
				// The new order takes the CUSIP the server returned, overwriting whatever it held.
				_newOrder.CUSIP = _tradeResponse.CUSIP;
				_tradeResponse.Description = GetNodeValue(n,"security/name");
				_tradeResponse.Price = GetNodeValueDouble(n,"priceData/price");
				_tradeResponse.TIF = GetNodeValue(n,"timeInForce");
				_tradeResponse.PriceType = GetNodeValue(n,"priceType");
				_tradeResponse.TrailingValueInd = GetNodeValue(n,"trailingValueInd");
				_tradeResponse.TrailingValue = GetNodeValueDouble(n,"trailingValue");
				_tradeResponse.LimitStopPrice = GetNodeValueDouble(n,"limitStopPrice");
				break;
			}
		}		
		#endregion
	}
}
