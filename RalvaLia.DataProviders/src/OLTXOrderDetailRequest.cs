/*
 * Fetches the details of one existing order by its account and order number, and turns the first
 * order in the reply into an OrderStatusResponse attached to that Order. ReplaceTemplateTags fills
 * the query from the order. ProcessCompletedRequest replaces the order's BrokerResponse whether
 * the reply carries an error or order data.
 */
using RalvaLia.PaperTrading;
using System;
using System.Xml;
using RalvaLia;

namespace RalvaLia.DataProviders
{
	/// <summary>
	/// Handles OLTX Order Detail Requests
	/// </summary>
	public class OLTXOrderDetailRequest : OLTXRequest
	{
		#region Private Vars
		private Order _order;
		#endregion

		#region Constructor
		/// <summary>
        /// Initializes an instance of the OLTXOrderDetailRequest class.
        /// </summary>
        /// <param name="o">Order</param>
		public OLTXOrderDetailRequest(Order o)
		{
			_order = o;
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
		/// Order Status Response
		/// </summary>
		public OrderStatusResponse OrderStatusResponse
		{
			// Casts whatever BrokerResponse the order holds; it is an OrderStatusResponse once
			// ProcessCompletedRequest has run.
			get{ return (OrderStatusResponse)_order.BrokerResponse; }
		}

		#endregion

		#region Protected

		/// <summary>
		/// OLTXOrderDetailRequest.BaseUrl
		/// </summary>
		/// <returns>String containing specified URL.</returns>
		public override string BaseUrl
		{
			get{ return "https://oltx.dratefen.com/ftgw/fbc/oftrade/rest/ordersDetails"; }
		}

		/// <summary>
		/// OLTXOrderDetailRequest. BaseTemplate
		/// </summary>
		/// <returns>String containing specified template.</returns>
		public override string BaseTemplate
		{
			get
			{ 
				return "ACCOUNT=@ACCNUM@&amp;" +
					"ORDER_NUMBER=@ORDNUM@&amp;" +
					"FBSI_ORDER_NUM=@FBSINUM@&amp;" +
					"EXECUTION_DATA=@NEEDEXEC@&amp;" +
					"PRODUCT=ATP"; 
			}
		}
		
		/// <summary>
		/// OLTXOrderDetailRequest.ReplaceTemplateTags()
		/// </summary>
		public override void ReplaceTemplateTags()
		{
			base.ReplaceTemplateTags();

			ReplaceTag("ACCNUM", _order.Account);
			ReplaceTag("ORDNUM", _order.OrderID);
			// The secondary order number is sent empty, and execution data is requested on every
			// call.
			ReplaceTag("FBSINUM", "");
			ReplaceTag("NEEDEXEC", "Y");
		}

		/// <summary>
		/// OLTXOrderDetailRequest.ProcessCompletedRequest()
		/// </summary>
		public override void ProcessCompletedRequest()
		{
			OrderStatusResponse response = new OrderStatusResponse();
			// The response is attached before the error check, so even a rejected request leaves
			// the order with a response whose ErrorSeverity is "E" and whose ErrorText holds the
			// server message.
			_order.BrokerResponse = response;
			string status = GetNodeValue("OrderDetails/txnStatus/errorMsgs/message");

			if (status != "")
			{
				response.ErrorSeverity = "E";
				response.ErrorText = status;
				return;
			}

			// Only the first order node is read because of the break at the end of the body. A
			// reply with no order nodes leaves the response with its defaults.
			foreach (XmlNode n in ResponseXml.SelectNodes("OrderDetails/orders/order"))
			{
				response.AcctNum = GetNodeValue(n,"accountNumber");
				response.Status = GetNodeValue(n,"orderStatus");
				response.Action = GetNodeValue(n,"orderAction");
				response.OrderNum = GetNodeValue(n,"orderNumber");
				response.Symbol = GetNodeValue(n,"security/symbol");
				response.QuantityCurrent = GetNodeValueDouble(n,"qty");
				response.TrailingValue = GetNodeValueDouble(n,"trailingValue");
				response.TrailingValueInd = GetNodeValue(n,"trailingValueInd");
				response.FillPrice = GetNodeValueDouble(n,"averagePrice");

				// An averagePrice value of -1 is stored as 0.
				if (response.FillPrice == -1)
				{
					response.FillPrice = 0;
				}

				response.SharesFilled = GetNodeValueDouble(n,"executedQty");
				string displayOrderDesc = GetNodeValue(n,"displayOrderDescription");

				// A description of three space-separated words whose third starts with "$", e.g.
				// "Filled 100 $12.34", overrides FillPrice with 12.34. A zero, negative or
				// unparsable amount leaves the averagePrice value in place.
				if (displayOrderDesc.StartsWith("Filled"))
				{
					string[] strWords = displayOrderDesc.Split(new char[]{' '});

					if (strWords.Length == 3)
					{
						displayOrderDesc = strWords[2];

						if (displayOrderDesc.StartsWith("$"))
						{
							displayOrderDesc = displayOrderDesc.Substring(1);  
							double fillPrice = 0.0;

							Double.TryParse(displayOrderDesc, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fillPrice);

							if (fillPrice > 0.0)
							{
								response.FillPrice = fillPrice; 
							}
						}
					}
				}

				response.TimeStampString = GetNodeValue(n, "displayOrderEntryTime");

				break;
			}
		}
		#endregion
	}
}
