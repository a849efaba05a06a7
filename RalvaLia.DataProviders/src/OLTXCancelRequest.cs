/*
 * Sends a cancel confirmation for one Order and turns the reply into a CancelResponse.
 * ReplaceTemplateTags puts the order's account, order number, account type, symbol and today's
 * date into a long fixed query template. ProcessCompletedRequest throws on an INVALID_RESPONSE
 * root and otherwise reads the first CANCEL_DATA node.
 */
using System;
using System.Xml;

namespace RalvaLia.DataProviders

{
	public class OLTXCancelRequest : OLTXRequest
	{
		Order _order;
		CancelResponse _cancelResponse;

		public OLTXCancelRequest(Order o)
		{
			_order = o;
		}

		public Order Order { get => _order; }
		/// <summary>
		/// This stays null until ProcessCompletedRequest finishes without throwing.
		/// </summary>
		public CancelResponse CancelResponse { get => _cancelResponse; }

		override public string BaseUrl
		{
			get => "https://oltx.dratefen.com/ftgw/fbc/oftrade/rest/cancelOrderConfirm";
		}
		override public string BaseTemplate
		{
			get
			{
				return "PRODUCT=LW&ORDER_NUM=@ORDER_NUM@&TRAILING_VALUE_IND=&" +
					"CANCELLED_SHARE_QUANTITY=@CANCELLED_SHARE_QUANTITY@&QTY_TYPE=S&ACCT_TYPE=@ACCT_TYPE@&TIME_IN_FORCE=DAY&" +
					"PRICE_TYPE=&ORDER_ACTION=&SEC_DESC=&FBSI_CUSIP_ID=&" +
					"SECUTIRY_ID=&SECURITY_TYPE=C&SID_TYPE_ID=5&" +

					"TRADE_VIEW_STATUS=N&TRADE_VIEW_SEQUENCE=1&ORDER_TYPE=E&CONDITIONS=&" +
					"CANCELLED_TIME_IN_FORCE=D&CANCELLED_GTC_EXPIRATION_DATE=01/01/1970&CANCELLED_GTC_EXPIRATION_TIME=04:00&" +
					"CANCELLED_GTC_EXPIRATION_ALERT_DATE=&FBSI_DATE=@FBSI_DATE@&SYMBOL=@SYMBOL@&" +
					"EXCHANGE_FUND_DESC=&TRADE_EXECUTED_QUANTITY_STRING=0&ORDER_STATUS=3&IS_LEVEL1_ACCT=N&ACCOUNT=@ACCOUNT@";
			}
		}
		override public void ReplaceTemplateTags()
		{
			base.ReplaceTemplateTags();
			ReplaceTag("ACCOUNT", _order.Account);
			ReplaceTag("ORDER_NUM", _order.OrderID);
			// The trade type maps to a one-letter code, so "Margin" becomes M. Any other value,
			// including null, throws before the request is built.
			switch (_order.AccountTradeType)
			{
				case "Cash": ReplaceTag("ACCT_TYPE", "C"); break;
				case "Margin": ReplaceTag("ACCT_TYPE", "M"); break;
				case "Short": ReplaceTag("ACCT_TYPE", "S"); break;
				default: throw new ArgumentException("Unknown value for Acct Type: " + _order.AccountTradeType);
			}
			// This is today's local date in month/day/year form, formatted with the invariant
			// culture so the separators are always slashes whatever the machine's culture.
			ReplaceTag("FBSI_DATE", DateTime.Now.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture));
			// The tag is replaced with an empty string, so the parameter is sent with no value.
			ReplaceTag("CANCELLED_SHARE_QUANTITY", "");
			ReplaceTag("SYMBOL", _order.Symbol);
		}

		override public void ProcessCompletedRequest()
		{
			XmlNode errorNode = ResponseXml.SelectSingleNode("INVALID_RESPONSE");
			if (errorNode != null)
				throw new InvalidOperationException(errorNode.InnerXml);

			// If no CANCEL_DATA node exists, an empty CancelResponse is still stored. The loop
			// breaks after the first match, so any later nodes are ignored.
			CancelResponse response = new CancelResponse();
			XmlNodeList cancelNodes = ResponseXml.SelectNodes("PSLORDX_RESPONSE/CANCEL_ORDER_RESPONSE/CANCEL_DATA");
			foreach (XmlNode tradeNode in cancelNodes)
			{
				response.OrderNum = GetNodeValue(tradeNode, "ORDER_NUM");
				response.AcctNum = GetNodeValue(tradeNode, "ACCT_NUM");
				response.Action = GetNodeValue(tradeNode, "ORDER_ACTION");
				response.Severity = GetNodeValue(tradeNode, "TRANS_STATUS/TRANS_ERROR_SEVERITY");
				response.ErrorCode = GetNodeValue(tradeNode, "TRANS_STATUS/TRANS_ERROR_CODE");
				response.ErrorText = GetNodeValue(tradeNode, "TRANS_STATUS/TRANS_ERROR_TEXT");
				response.Quantity = GetNodeValueDouble(tradeNode, "ORIG_QTY");
				response.QuantityExecuted = GetNodeValueDouble(tradeNode, "EXECUTED_QTY");
				response.QuantityRemaining = GetNodeValueDouble(tradeNode, "REMAIN_QTY");
				response.Desctiption = GetNodeValue(tradeNode, "CONTINGENT_SEC_DESC_2");
				break;
			}
			_cancelResponse = response;
		}

	}
}
