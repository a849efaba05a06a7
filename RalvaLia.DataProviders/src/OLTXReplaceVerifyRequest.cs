/*
 * Checks a cancel-and-replace of an existing order with the trading service and, on success, hands
 * off to a confirm request. ReplaceTemplateTags fills the form body from two orders. The account,
 * order number and security identifier come from the order being replaced. Action, quantity, time
 * in force and prices come from the replacement. RunAsynchronously swaps in its own completion
 * handler, so the caller's callback is not run after this verify step but is passed on to the
 * confirm request. ProcessCompletedRequest turns an error message in the response into an
 * exception and copies the returned order number onto the replacement order.
 */
using System;
using System.Dynamic;
using System.Globalization;

namespace RalvaLia.DataProviders
{
	public class OLTXReplaceVerifyRequest : OLTXRequest
	{
		private Order _order;
		private Order _newOrder;
		/// <summary>
		/// Caller's callback, held between RunAsynchronously and VerifyRequestCallback; it is
		/// invoked here only when verification fails, otherwise it is handed to the confirm
		/// request.
		/// </summary>
		private OLTXRequestCallback _callback;

		public OLTXReplaceVerifyRequest( Order order, Order newOrder )
		{
			_order = order;
			_newOrder = newOrder;
		}

		public Order Order1
		{
			get
			{
				return _order;
			}
		}

		public Order Order2
		{
			get
			{
				return _newOrder;
			}
		}

		public override string BaseUrl
		{
			get { return "https://oltx.dratefen.com/ftgw/fbc/oftrade/rest/cancelReplaceVerify"; }
		}

		public override string BaseTemplate
		{
			get
			{
				return
					"ACCOUNT=@ACCOUNT@" +
					"&amp;ACCT_TYPE=@ACCT_TYPE@" +
					"&amp;ORDER_ACTION=@ORDER_ACTION@" +
					"&amp;QTY=@QTY@" +
					"&amp;QTY_TYPE=@QTY_TYPE@" +
					"&amp;SEC_ID_TYPE=@SEC_ID_TYPE@" +
					"&amp;TIME_IN_FORCE=@TIME_IN_FORCE@" +
					"&amp;GTC_EXP_DATE=@GTC_EXP_DATE@" +
					"&amp;GTC_EXP_TIME=@GTC_EXP_TIME@" +
					"&amp;GTC_EXP_ALERT_DATE=@GTC_EXP_ALERT_DATE@" +
					"&amp;ROUTING_CODE=@ROUTING_CODE@" +
					"&amp;PRICE_TYPE=@PRICE_TYPE@" +
					"&amp;LIMIT_STOP_PRICE_A=@LIMIT_STOP_PRICE_A@" +
					"&amp;STOP_PRICE_A=@STOP_PRICE_A@" +
					"&amp;TRAILING_VALUE_TYPE=@TRAILING_VALUE_TYPE@" +
					"&amp;TRAILING_VALUE_IND=@TRAILING_VALUE_IND@" +
					"&amp;TRAILING_VALUE=@TRAILING_VALUE@" +
					"&amp;CANCELLED_ORDER_NUMBER=@CANCELLED_ORDER_NUMBER@" +
					"&amp;FBSI_CUSIP_ID=@FBSI_CUSIP_ID@" +
					"&amp;OPTION_TYPE=@OPTION_TYPE@" +
					"&amp;MARKET_CODE=@MARKET_CODE@" +
					"&amp;ROUTED_TRADE_IND=@ROUTED_TRADE_IND@" +
					"&amp;CONDITIONS=@CONDITIONS@" +
					"&amp;PRODUCT=ATP" +
					"&amp;VERSION_NBR=0006";
			}
		}

		public override void ReplaceTemplateTags()
		{
			// The base call resets Template from BaseTemplate, so it must run before any tag is
			// replaced here; it also rewrites the fixed PRODUCT=ATP field to PRODUCT=LW.
			base.ReplaceTemplateTags();

			ReplaceTag( "ACCOUNT", _order.Account );
			ReplaceTag( "ACCT_TYPE", _order.GetAccountType() );
			ReplaceTag( "ORDER_ACTION", _newOrder.GetAction() );
			ReplaceTag( "QTY", _newOrder.Shares.ToString() );
			ReplaceTag( "QTY_TYPE", "S" );
			ReplaceTag( "SEC_ID_TYPE", "" );
			ReplaceTag( "TIME_IN_FORCE", _newOrder.GetTIF() );
			ReplaceTag( "GTC_EXP_DATE", "" );
			ReplaceTag( "GTC_EXP_TIME", "" );
			ReplaceTag( "GTC_EXP_ALERT_DATE", "" );
			ReplaceTag( "ROUTING_CODE", "" );
			ReplaceTag( "PRICE_TYPE", _newOrder.GetPriceType() );

			// Only limit and stop orders carry a price; for any other type price stays 0 and the
			// field is sent empty. A limit order that rounds to 12.5 is sent as "12.5" whatever
			// the machine's culture.
			double price = 0;
			if( _newOrder.OrderType == OrderType.Limit )
				price = _newOrder.RoundPriceOrPercent( OrderTypeOptions.Limit );
			else if( _newOrder.OrderType == OrderType.Stop )
				price = _newOrder.RoundPriceOrPercent( OrderTypeOptions.Stop );
			ReplaceTag( "LIMIT_STOP_PRICE_A", price == 0 ? "" : price.ToString( CultureInfo.InvariantCulture ) );

			ReplaceTag( "STOP_PRICE_A", "" );

			OrderTypeOptions type = _newOrder.GetOrderType();
			string trailValueType = "";
			string trailValueInd = "";
			double trailValue = 0;
			// Trailing stops are told apart by the type/indicator pair: dollar trails send T and
			// D, percent trails send T and P, and every other order type sends all three trailing
			// fields empty.
			if( type == OrderTypeOptions.TrailStopLossDollar )
			{
				trailValueType = "T";
				trailValueInd = "D";
				trailValue = _newOrder.RoundPriceOrPercent( OrderTypeOptions.TrailStopLossDollar );
			}
			else if( type == OrderTypeOptions.TrailStopLossPercent )
			{
				trailValueType = "T";
				trailValueInd = "P";
				trailValue = _newOrder.RoundPriceOrPercent( OrderTypeOptions.TrailStopLossPercent );
			}
			ReplaceTag( "TRAILING_VALUE_TYPE", trailValueType );
			ReplaceTag( "TRAILING_VALUE_IND", trailValueInd );
			ReplaceTag( "TRAILING_VALUE", trailValue == 0 ? "" : trailValue.ToString( CultureInfo.InvariantCulture ) );

			// The number of the order being replaced tells the service which order to cancel.
			ReplaceTag( "CANCELLED_ORDER_NUMBER", _order.OrderID );
			ReplaceTag( "FBSI_CUSIP_ID", _order.CUSIP );
			ReplaceTag( "OPTION_TYPE", "" );
			ReplaceTag( "MARKET_CODE", "" );
			ReplaceTag( "ROUTED_TRADE_IND", "" );
			ReplaceTag( "CONDITIONS", "" );

		}

		public override void RunAsynchronously( OLTXRequestCallback callback )
		{
			this._callback = callback;
			base.RunAsynchronously( VerifyRequestCallback );
		}

		public override void ProcessCompletedRequest()
		{
			// GetNodeValue returns "" for a missing node, so an empty string means no error
			// message came back.
			string errMsg = GetNodeValue( "tradeequityverify/txnStatus/errorMsgs/message" );
			if( errMsg != "" )
				throw new InvalidOperationException( errMsg );

			var orderNum = GetNodeValue( "tradeequityverify/order/orderNum" );
			if( orderNum == null || orderNum == "" )
				throw new InvalidOperationException( "Replace did not give back an order number" );

			// The new order number is stored before the base class invokes VerifyRequestCallback,
			// so the confirm request is built from a replacement order that already carries it.
			_newOrder.OrderID = orderNum;
		}

		private void VerifyRequestCallback( OLTXRequest request, bool success )
		{
			// The success flag is not read; failure is judged from Exception, which the base run
			// sets when any step throws.
			if( this.Exception != null )
			{
				_callback( this, false );
				return;
			}

			// On success the caller's callback goes to the confirm request, so the caller later
			// hears from that request rather than from this one.
			var confirmReq = new OLTXReplaceConfirmRequest( _order, _newOrder );
			confirmReq.RunAsynchronously( _callback );
		}
	}
}
