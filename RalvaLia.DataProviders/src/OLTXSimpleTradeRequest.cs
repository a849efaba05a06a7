/*
 * Builds and posts one equity trade order to the trading service, then turns the confirmation
 * reply into a TradeResponse. The base run methods call ReplaceTemplateTags while creating the
 * request, where each enum choice on the TradeRequest becomes its form code. After a successful
 * post, ProcessCompletedRequest reads the namespace-stripped reply into a fresh TradeResponse. It
 * also writes the returned order number onto the TradeRequest's Order, so the caller's order
 * object changes as a side effect.
 */
using System;
using System.Globalization;
using System.Xml;

namespace RalvaLia.DataProviders
{
	public class OLTXSimpleTradeRequest : OLTXRequest
	{
		private TradeRequest _tradeRequest;
		/// <summary>
		/// Stays null until ProcessCompletedRequest runs, so it is still null when the request
		/// fails before or during the post; each completed run replaces it with a new object.
		/// </summary>
		private TradeResponse _tradeResponse;

		public OLTXSimpleTradeRequest( TradeRequest tradeReq )
		{
			_tradeRequest = tradeReq;
		}

		public TradeRequest TradeRequest
		{
			get
			{
				return _tradeRequest;
			}
		}

		/// <summary>
		/// Gives null when the request was built with a null TradeRequest; otherwise it is the same
		/// Order object whose OrderID ProcessCompletedRequest overwrites.
		/// </summary>
		public Order Order
		{
			get
			{
				if( this.TradeRequest is null )
				{
					return null;
				}

				return this.TradeRequest.Order;
			}
		}

		public TradeResponse TradeResponse
		{
			get
			{
				return _tradeResponse;
			}
		}

		public override string BaseUrl
		{
			get { return "https://oltx.dratefen.com/ftgw/fbc/oftrade/rest/stockSOP"; }
		}

		public override string BaseTemplate
		{
			get
			{
				return
					"ACCOUNT=@ACCOUNT@" +
					"&amp;ORDER_ACTION=@ORDER_ACTION@" +
					"&amp;ACCT_TYPE=@ACCT_TYPE@" +
					"&amp;SYMBOL=@SYMBOL@" +
					"&amp;TIME_IN_FORCE=@TIME_IN_FORCE@" +
					"&amp;GTC_EXP_DATE=@GTC_EXP_DATE@" +
					"&amp;GTC_EXP_TIME=@GTC_EXP_TIME@" +
					"&amp;GTC_EXP_ALERT_DATE=@GTC_EXP_ALERT_DATE@" +
					"&amp;PRICE_TYPE=@PRICE_TYPE@" +
					"&amp;LIMIT_STOP_PRICE=@LIMIT_STOP_PRICE@" +
					"&amp;STOP_PRICE=@STOP_PRICE@" +
					"&amp;QTY=@QTY@" +
					"&amp;QTY_TYPE=@QTY_TYPE@" +
					"&amp;CONDITIONS=@CONDITIONS@" +
					"&amp;SPECIFIC_SHARES=@SPECIFIC_SHARES@" +
					"&amp;SKIP_ORDER_PREVIEW=@SKIP_ORDER_PREVIEW@" +
					"&amp;SOP=@SOP@" +
					"&amp;ORDER_TYPE=@ORDER_TYPE@" +
					"&amp;AMOUNT=@AMOUNT@" +
					"&amp;TRAILING_VALUE_TYPE=@TRAILING_VALUE_TYPE@" +
					"&amp;TRAILING_VALUE_IND=@TRAILING_VALUE_IND@" +
					"&amp;TRAILING_VALUE=@TRAILING_VALUE@" +
					"&amp;OPTION_TYPE=@OPTION_TYPE@" +
					"&amp;PRODUCT=ATP" +
					"&amp;VERSION_NBR=0006";
			}
		}

		/// <summary>
		/// Any action, account type, time in force or order type outside the listed values throws
		/// before anything is sent.
		/// </summary>
		public override void ReplaceTemplateTags()
		{
			base.ReplaceTemplateTags();

			// The same account number is compared later against the account echoed in the reply.
			ReplaceTag( "ACCOUNT", _tradeRequest.AcctNum );
			switch( _tradeRequest.Action )
			{
				case ActionOptions.Buy:
					ReplaceTag( "ORDER_ACTION", "B" );
					break;
				case ActionOptions.Short:
					ReplaceTag( "ORDER_ACTION", "SH" );
					break;
				case ActionOptions.Sell:
					ReplaceTag( "ORDER_ACTION", "S" );
					break;
				case ActionOptions.Cover:
					ReplaceTag( "ORDER_ACTION", "BH" );
					break;
				default:
					throw new ArgumentException( "Unknown value for Order Action: " + _tradeRequest.Action );
			}

			switch( _tradeRequest.AcctType )
			{
				case AcctTypeOptions.Cash:
					ReplaceTag( "ACCT_TYPE", "C" );
					break;
				case AcctTypeOptions.Margin:
					{
						// On a margin account, short and cover orders use account type "S" instead
						// of "M".
						if( _tradeRequest.Action == ActionOptions.Short || _tradeRequest.Action == ActionOptions.Cover )
							ReplaceTag( "ACCT_TYPE", "S" );
						else
							ReplaceTag( "ACCT_TYPE", "M" );
					}
					break;
				default:
					throw new ArgumentException( "Unknown value for Acct Type: " + _tradeRequest.AcctType );
			}
			ReplaceTag( "SYMBOL", _tradeRequest.Symbol );
			// Both time-in-force choices leave the three GTC expiry fields empty.
			switch( _tradeRequest.TIF )
			{
				case TIFOptions.Day:
					ReplaceTag( "TIME_IN_FORCE", "D" );
					break;
				case TIFOptions.GTC:
					ReplaceTag( "TIME_IN_FORCE", "G" );
					break;
				default:
					throw new ArgumentException( "Unknown value for Time in Force: " + _tradeRequest.TIF );
			}

			ReplaceTag( "GTC_EXP_DATE", "" );
			ReplaceTag( "GTC_EXP_TIME", "" );
			ReplaceTag( "GTC_EXP_ALERT_DATE", "" );

			switch( _tradeRequest.OrderType )
			{
				case OrderTypeOptions.Market:
					ReplaceTag( "PRICE_TYPE", "M" );
					break;
				case OrderTypeOptions.Limit:
					ReplaceTag( "PRICE_TYPE", "L" );
					break;
				case OrderTypeOptions.Stop:
					ReplaceTag( "PRICE_TYPE", "S" );
					break;
				case OrderTypeOptions.TrailStopLossDollar:
					ReplaceTag( "PRICE_TYPE", "TS" );
					ReplaceTag( "TRAILING_VALUE_IND", "D" );
					// Dollar and percent trails use the same two-decimal format and differ only in
					// the indicator, so 1.5 dollars and 1.5 percent both go out as "1.50".
					ReplaceTag( "TRAILING_VALUE", _tradeRequest.TrailingValue.ToString( "F2", CultureInfo.InvariantCulture ) );
					ReplaceTag( "TRAILING_VALUE_TYPE", "T" );
					break;
				case OrderTypeOptions.TrailStopLossPercent:
					ReplaceTag( "PRICE_TYPE", "TS" );
					ReplaceTag( "TRAILING_VALUE_IND", "P" );
					ReplaceTag( "TRAILING_VALUE", _tradeRequest.TrailingValue.ToString( "F2", CultureInfo.InvariantCulture ) );
					ReplaceTag( "TRAILING_VALUE_TYPE", "T" );
					break;
				default:
					throw new ArgumentException( "Invalid value for Price Type: " + _tradeRequest.OrderType );
			}

			// Prices go out with two decimals, e.g. 12.5 becomes "12.50"; a stop order puts its
			// price in both LIMIT_STOP_PRICE and STOP_PRICE.
			string limit = "";
			// Market and trailing orders fall through and send an empty LIMIT_STOP_PRICE.
			if( _tradeRequest.OrderType == OrderTypeOptions.Limit ||
				_tradeRequest.OrderType == OrderTypeOptions.Stop )
				limit = _tradeRequest.Price.ToString( "F2", CultureInfo.InvariantCulture );

			ReplaceTag( "LIMIT_STOP_PRICE", limit );

			string stop = "";
			if( _tradeRequest.OrderType == OrderTypeOptions.Stop )
				stop = _tradeRequest.Price.ToString( "F2", CultureInfo.InvariantCulture );

			ReplaceTag( "STOP_PRICE", stop );
			ReplaceTag( "QTY", _tradeRequest.Quantity.ToString() );
			ReplaceTag( "QTY_TYPE", "S" );
			ReplaceTag( "CONDITIONS", "" );
			ReplaceTag( "OPTION_TYPE", "" );

			ReplaceTag( "SPECIFIC_SHARES", "N" );
			ReplaceTag( "SKIP_ORDER_PREVIEW", "Y" );
			ReplaceTag( "SOP", "on" );
			ReplaceTag( "ORDER_TYPE", "E" );
			ReplaceTag( "AMOUNT", "" );

			// Non-trailing orders still hold the trailing tags, which are cleared here so no
			// "@...@" text is posted.
			if( _tradeRequest.OrderType != OrderTypeOptions.TrailStopLossPercent &&
				_tradeRequest.OrderType != OrderTypeOptions.TrailStopLossDollar )
			{
				ReplaceTag( "TRAILING_VALUE_TYPE", "" );
				ReplaceTag( "TRAILING_VALUE_IND", "" );
				ReplaceTag( "TRAILING_VALUE", "" );
			}
		}

		/// <summary>
		/// A differing account number throws (a reply with none, such as an error reply, is read
		/// on); a server error message is only recorded as severity "E" and does not throw.
		/// </summary>
		public override void ProcessCompletedRequest()
		{
			_tradeResponse = new TradeResponse();

			// This unprefixed path matches because ProcessRequest removed the namespaces before
			// this method runs; an empty result means the reply carried no account.
			var acctNum = GetNodeValue( "tradeequityconfirm/order/account" );
			if( acctNum != "" && acctNum != _tradeRequest.AcctNum )
				throw new InvalidOperationException( "Account number mismatch: " + _tradeRequest.AcctNum + ", " + acctNum );

			// Only the first order node is read; the loop exits after one pass.
			var orders = ResponseXml.SelectNodes( "tradeequityconfirm/order" );
			foreach( XmlNode order in orders )
			{
				// Holds "" when the reply had no account node, since the mismatch check above lets
				// that case through.
				_tradeResponse.AccountNumber = acctNum;

				// The path is read from the document root rather than from the order node, so the
				// message is the same on every order node.
				string errMsg = GetNodeValue( "tradeequityconfirm/txnStatus/errorMsgs/message" );
				if( errMsg != "" )
				{
					_tradeResponse.Severity = "E";
					_tradeResponse.ErrorText = errMsg;
				}

				// A missing orderNum gives "", and that empty string is what gets copied to the
				// order below.
				_tradeResponse.OrderNumber = GetNodeValue( order, "orderNum" );
				// Writes the server's order number back onto the caller's order, even when an
				// error message came back.
				_tradeRequest.Order.OrderID = _tradeResponse.OrderNumber;
				_tradeResponse.Action = GetNodeValue( order, "orderAction" );
				// Through GetNodeValueDouble, the quantity and price fields read 0 when the reply
				// omits them or holds text that does not parse.
				_tradeResponse.Quantity = GetNodeValueDouble( order, "qty" );
				_tradeResponse.Symbol = GetNodeValue( order, "security/symbol" );
				_tradeResponse.CUSIP = GetNodeValue( order, "security/CUSIP" );
				_tradeResponse.Description = GetNodeValue( order, "security/name" );
				_tradeResponse.Price = GetNodeValueDouble( order, "priceData/price" );
				_tradeResponse.TIF = GetNodeValue( order, "timeInForce" );
				_tradeResponse.PriceType = GetNodeValue( order, "priceType" );
				_tradeResponse.TrailingValueInd = GetNodeValue( order, "trailingValueInd" );
				_tradeResponse.TrailingValue = GetNodeValueDouble( order, "trailingValue" );
				_tradeResponse.LimitStopPrice = GetNodeValueDouble( order, "limitStopPrice" );

				break;
			}

			// With no order node, the response keeps only this severity and fixed text. The
			// txnStatus message and every order field are left at their defaults, because they are
			// read only inside the loop.
			if( orders.Count == 0 )
			{
				_tradeResponse.Severity = "E";
				_tradeResponse.ErrorText = "No order informatiom found";
			}
		}
	}
}
