using System;
using System.Collections.Generic;
using RalvaLia;
using RalvaLia.PaperProvider;
using Dratefen.Components;
using System.Windows.Forms;

namespace RalvaLia.DataProviders
{
    [ProductionBrokerProvider]
    public class DratefenBrokerProvider : RalvaLia.BrokerProvider, ICustomSettings
    {

        private object _orderLock = new object();
        private DratefenPaperProvider _paperProvider;
        private System.Windows.Forms.Timer _orderStatusTimer;

        public DratefenBrokerProvider()
        {
            Instance = this;
        }

        #region singleton
        public static DratefenBrokerProvider Instance { get; set; }
        #endregion

        #region IBrokerProvider
        public override void Initialize(IBrokerHost brokerHost, AuthenticationProvider authProvider)
        {
            base.Initialize(brokerHost, authProvider);

            //Instantiate the paper provider
            _paperProvider = new DratefenPaperProvider();
            _paperProvider.ParentProvider = this;
            _paperProvider.Initialize(brokerHost, authProvider);
            _paperProvider.RequestUpdates();

            //Set up the order status update timer
            _orderStatusTimer = new System.Windows.Forms.Timer();
            _orderStatusTimer.Interval = 30000;
            _orderStatusTimer.Tick += new EventHandler(orderStatusTimerTick);
            _orderStatusTimer.Start();
        }


        public const String TrailingStopDollar = "Trailing Stop $";
        public const String TrailingStopPercent = "Trailing Stop %";

        /// <summary>
        /// Returns the ECNs supported by this provider.
        /// </summary>
        public override IList<string> Routes
        {
            get
            {
                //Return just one.
                return new List<string> { RouteOptions.Auto.ToString() };
            }
        }

        /// <summary>
        /// Recieve a modified paper account.
        /// </summary>
        /// <param name="account"></param>
        public override void AccountPositionsMofidied(Account account)
        {
            //Pass along paper accounts to the paper provider
            if (account.IsPaperAccount)
                _paperProvider.AccountPositionsMofidied(account);
        }

        /// <summary>
        /// Return the trade types enabled per account.
        /// </summary>
        /// <param name="acctNumber">Account number, if any. </param>
        /// <param name="action">Buy, Sell, Short, or Cover. Can be blank or NULL to specify all possible order options for this account. </param>
        /// <returns>A collection of strings indicating which trade options to show for this acount.</returns>
        public override List<string> AccountTradeTypesAllowed(string acctNumber, string action)
        {
            if (acctNumber.StartsWith("Paper"))
                return _paperProvider.AccountTradeTypesAllowed(acctNumber, action);

            List<String> rtVal = new List<string>() { };
            // Look up the account to get account type.
            try
            {
                Account account = DratefenAuthenticationProvider.Instance.FindAccount(acctNumber);
                if (account != null)
                {
                    if (account.HasMarginAgreement)
                    {
                        TradeType tradeType;
                        // A blank, null or unknown action fails to parse and counts as Buy, so
                        // margin accounts then offer both Margin and Cash.
                        try { tradeType = (TradeType)Enum.Parse(typeof(TradeType), action); }
                        catch { tradeType = TradeType.Buy; }
                        if ((tradeType == TradeType.Short) || (tradeType == TradeType.Cover))
                            rtVal.Add("Short");
                        else
                        {
                            rtVal.Add("Margin");
                            rtVal.Add("Cash");
                        }
                    }
                    else
                        rtVal.Add("Cash");
                }
                else
                    rtVal.Add("");
            }
            catch
            {
                // Any lookup failure returns no trade types instead of passing the exception to
                // the caller.
                rtVal.Clear();
            }

            return rtVal;
        }

        /// <summary>
        /// Cancel a single order.
        /// </summary>
        /// <param name="order">Order to cancel.</param>
        public override void CancelOrder(Order order)
        {
            if (order.Account.StartsWith("Paper"))
            {
                _paperProvider.CancelOrder(order);
                return;
            }
            new OLTXCancelRequest(order).RunAsynchronously(receiveCancelResponse);          
        }

        /// <summary>
        /// Response from Cancel request.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="success"></param>
        private void receiveCancelResponse(OLTXRequest request, bool success)
        {
            OLTXCancelRequest req = (OLTXCancelRequest)request;
            CancelResponse cancelResponse = req.CancelResponse;
            String originalID = req.Order.OrderID;
            // With no cancel response the host gets no update at all, and the order keeps whatever
            // status it had.
            if (cancelResponse != null)
            {
                // An error here means the cancel was refused, so the order goes back to Submitted
                // (still live) instead of Cancelled.
                if (cancelResponse.Severity == "E")
                {
                    BrokerHost.OrderStatusUpdate(originalID, OrderStatus.Submitted, DateTime.Now, 0, 0, 0, "Error(s): " + cancelResponse.ErrorText);
                }
                else if (cancelResponse.Severity == "W")
                {
                    // Order is pending cancel with warning.
                    BrokerHost.OrderStatusUpdate(originalID, OrderStatus.CancelPending, DateTime.Now, 0, 0, 0, "Cancel Pending with Warning(s): " + cancelResponse.ErrorText);
                }
                else
                {
                    // Order is pending cancel
                    BrokerHost.OrderStatusUpdate(originalID, OrderStatus.CancelPending, DateTime.Now, 0, 0, 0, "Cancel Pending");
                }
            }

        }

        /// <summary>
        /// Cancel a list of orders.  Assumed that accounts have been matched.
        /// </summary>
        /// <param name="orders">Orders to cancel.</param>
        public override void CancelOrder(IList<Order> orders)
        {
            foreach (Order order in orders)
                CancelOrder(order);
        }

        /// <summary>
        /// Cancel and replace one order.
        /// </summary>
        /// <param name="order">Order to replace.</param>
        /// <param name="newOrder">New order that replaces it.</param>
        public override void CancelReplace(Order order, Order newOrder)
        {
            if (order.Account.StartsWith("Paper"))
            {
                _paperProvider.CancelReplace(order, newOrder);
                return;
            }

            new OLTXReplaceVerifyRequest(order, newOrder). RunAsynchronously(receiveCancelReplaceResponse);            
        }

        /// <summary>
        /// Response from CancelReplace request.
        /// </summary>
        /// <param name="request">OLTX request object</param>
        private void receiveCancelReplaceResponse(OLTXRequest request, bool success)
        {
            // A failed verify marks the replacement order (Order2) cancelled here; a failed confirm
            // does so below. The original order keeps its current status.
            if (!success && !(request is OLTXReplaceConfirmRequest))
            {
                if (request is OLTXReplaceVerifyRequest)
                {
                    OLTXReplaceVerifyRequest verifyRequest = (OLTXReplaceVerifyRequest)request;
                    BrokerHost.OrderStatusUpdate(verifyRequest.Order2.OrderID, OrderStatus.Cancelled, DateTime.Now, 0, 0, 0, request.Exception.Message);
                }
                return;
            }

            // From here the callback carries the confirm request, not the verify request that was
            // started: the verify step hands off to a confirm before this handler runs.
            OLTXReplaceConfirmRequest confirmRequest = (OLTXReplaceConfirmRequest)request;
            String originalID = confirmRequest.Order.OrderID;
            String replaceID = confirmRequest.NewOrder.OrderID;
            if (request.Exception != null)
            {
                BrokerHost.OrderStatusUpdate(replaceID, OrderStatus.Cancelled, DateTime.Now, 0, 0, 0, request.Exception.Message);
                return;
            }

            // The original goes to CancelPending before the replacement shows Submitted, so the
            // host sees the old order leaving before the new one arrives.
            BrokerHost.OrderStatusUpdate(originalID, OrderStatus.CancelPending, DateTime.Now, 0, 0, 0, "");
            BrokerHost.OrderStatusUpdate(replaceID, OrderStatus.Submitted, DateTime.Now, 0, 0, 0, "Order Number: " + replaceID);
        }

        /// <summary>
        /// Returns true if the order can be cancelled and replaced (i.e. modified).
        /// </summary> 
        public override bool AllowCancelReplace(Order order, string bracketConditional)
        {
            if (order.Account.StartsWith("Paper"))
                return false;

            // Only Auto-route orders can be modified, and paper orders never can.
            Boolean rtVal = (order.Route == RouteOptions.Auto.ToString());

            // Conditional orders may only be modified when the TIF matches
            if ((bracketConditional != null) && (order.BrokerTag != null) && ((string)(order.BrokerTag)).Contains("ConditionalOrderType"))
                rtVal = (bracketConditional == order.TIF);

            return rtVal;
        }

        public override IList<String> CancelReplaceOrderTypesAllowed(Order order)
        {
            String orderType = order.OrderTypeString;
            List<String> rl = new List<String>();

            // Trailing stops can switch between dollar and percent only, never to plain order
            // types.
            if ((orderType == DratefenBrokerProvider.TrailingStopDollar) || (orderType == DratefenBrokerProvider.TrailingStopPercent))
            {
                rl.Add(DratefenBrokerProvider.TrailingStopPercent);
                rl.Add(DratefenBrokerProvider.TrailingStopDollar);
            }
            else
            {
                Boolean ODOOrder = false;
                if ((order.BrokerTag != null) && ((string)(order.BrokerTag)).Contains("ConditionalOrderType"))
                    ODOOrder = true;
                // Conditional orders cannot be changed to Market.
                if (ODOOrder == false)
                    rl.Add(OrderType.Market.ToString());
                rl.Add(OrderType.Limit.ToString());
                rl.Add(OrderType.Stop.ToString());
            }
            return rl;
        }

        /// <summary>
        /// The extended order types allowed based on Order criteria.
        /// </summary>
        /// <param name="acctNum">Account number we want to query for.</param>
        /// <param name="route">Route</param>
        /// <param name="action">The trade action (Buy, Sell, Short, Cover).</param>
        public override List<string> ExtendedOrderTypesAllowed(string acctNum, string route, string action)
        {
            List<String> rtVal = new List<String>();

            // Trailing stops are offered only for real accounts on the Auto route and for actions
            // other than Short.
            if ((route == RouteOptions.Auto.ToString()) && (action != "Short") && (!acctNum.StartsWith("Paper")))
            {
                rtVal.Add(DratefenBrokerProvider.TrailingStopDollar);
                rtVal.Add(DratefenBrokerProvider.TrailingStopPercent);
            }
            return rtVal;
        }

        /// <summary>
        /// Place a single order. Assumption is that the target account is active for trading.
        /// </summary>
        /// <param name="order">Order to place.</param>
        public override void PlaceOrder(Order order)
        {
            List<Order> orders = new List<Order>();
            orders.Add(order);
            PlaceOrder(orders);
        }


        /// <summary>
        /// This is the redirect call from WL to order the trades.
        /// </summary>
        /// <param name="orders">WL orders list.</param>
        public override void PlaceOrder(IList<Order> orders)
        {

            List<Order> paperOrders = new List<Order>();
            List<Order> realOrders = new List<Order>();

            foreach (Order order in orders)
            {
                // Split off paper orders
                if (order.Account.StartsWith("Paper"))
                    paperOrders.Add(order);
                else
                    realOrders.Add(order);
            }

            if (paperOrders.Count > 0)
            {
                _paperProvider.PlaceOrder(paperOrders);
            }

            // The lock covers rounding, bracket detection and submission, so two calls cannot
            // interleave their real orders; paper orders are handed off before the lock is taken.
            lock (_orderLock)
            {
                // Prices are rounded before bracket detection and before any request is built, so
                // both legs of a bracket go out already rounded.
                BulletProofOrders(realOrders);

                // Check for bracket order
                if ((realOrders.Count == 2) && IsBracketOrder(realOrders) && IsAccountNumberValid(realOrders[0].Account))
                {
                    BracketOrder(realOrders[0], realOrders[1]);
                    // Returning here skips the tag clearing below, which would otherwise wipe the
                    // "ConditionalOrderType:O" tags BracketOrder just set.
                    return;
                }

                // Null out any parent bracket tags if left over (typically from failed order selected two or more times for entry).
                for (int i = 0; i < realOrders.Count; i++)
                {
                    // A stale conditional tag would make a plain order look conditional to the
                    // cancel/replace checks.
                    if (realOrders[i].BrokerTag != null)
                        realOrders[i].BrokerTag = null;
                }

                // Loop through all orders and send them on to the broker API one at a time.
                foreach (Order order in realOrders)
                {
                    if (IsAccountNumberValid(order.Account))
                    {
                        PlaceOrderWithDratefen(order);
                        continue;
                    }
                    else
                        BrokerHost.OrderStatusUpdate(order.OrderID, OrderStatus.Cancelled, DateTime.Now, 0, 0, 0, "Error: Invalid Account.");
                }
            }
        }

        /// <summary>
        /// Send order on to Dratefen
        /// </summary>
        /// <param name="order"></param>
        private void PlaceOrderWithDratefen(Order order)
        {
            try
            {
                // This only throws into the catch below, which turns a logged-out state into a
                // Cancelled status instead of a silent drop.
                if (!AuthProvider.LoggedIn)
                    throw new Exception("Not Logged in");

                new OLTXSimpleTradeRequest(new TradeRequest(order)).RunAsynchronously(receiveTradeResponse);

            }
            catch (Exception e)
            {
                Logger.Log(this, "Error placing trade", e);
                BrokerHost.OrderStatusUpdate(order.OrderID, OrderStatus.Cancelled, DateTime.Now, 0, 0, 0, "Error(s): " + e.Message);
            }
        }

        /// <summary>
        /// This function receives the trade response.
        /// </summary>
        /// <param name="request">Request object</param>
        private void receiveTradeResponse(OLTXRequest request, bool success)    
        {
            OLTXSimpleTradeRequest tradeRequest = (OLTXSimpleTradeRequest)request;
            Order order = tradeRequest.Order;
            TradeResponse tr = success ? tradeRequest.TradeResponse : null;
            ProcessTradeResponse(tradeRequest, order, tr);
        }
   
        private void ProcessTradeResponse(OLTXRequest request, Order order, TradeResponse rsp)
        {
            // A missing response is reported as a cancellation, using the request exception text
            // when there is one and "No Response" otherwise.
            if (rsp == null)
            {
                string ErrOutput = "No Response";
                if (request.Exception != null)
                    ErrOutput = request.Exception.Message;
                BrokerHost.OrderStatusUpdate(order.OrderID, OrderStatus.Cancelled, DateTime.Now, 0, 0, 0, "Error(s): " + ErrOutput);
                return;
            }

            // Save CUSIP num in order for later status requests for this order
            order.CUSIP = rsp.CUSIP;

            // Check order for Warnings or Errors
            if ((rsp.Severity == "W") || (rsp.Severity == "E"))
            {
                // Only "E" cancels the order; "W" still goes through as Submitted, with the
                // warning text sent as its own update first.
                if (rsp.Severity == "E")
                {
                    BrokerHost.OrderStatusUpdate(order.OrderID, OrderStatus.Cancelled, DateTime.Now, 0, 0, 0, "Error(s): " + rsp.ErrorText);
                    return;
                }
                // AHF stays -1 unless the broker reports a conditional type, in which case it
                // becomes 0 and is passed with the "Order Active" update only.
                int AHF = -1;
                if ((rsp.ConditionalOrderType != null) && (rsp.ConditionalOrderType != ""))
                {
                    // This tag is what AllowCancelReplace and CancelReplaceOrderTypesAllowed look
                    // for, so a conditional order is later limited to matching TIF and to Limit or
                    // Stop types.
                    order.BrokerTag = "ConditionalOrderType:" + rsp.ConditionalOrderType;
                    AHF = 0;
                }
                BrokerHost.OrderStatusUpdate(order.OrderID, OrderStatus.Submitted, DateTime.Now, 0, 0, 0, "Warning(s): " + rsp.ErrorText);
                BrokerHost.OrderStatusUpdate(order.OrderID, OrderStatus.Submitted, DateTime.Now, 0, 0, 0, "Order Active - Order Number: " + rsp.OrderNumber, AHF);
            }
            else
            {
                int AHF = -1;
                if ((rsp.ConditionalOrderType != null) && (rsp.ConditionalOrderType != ""))
                {
                    order.BrokerTag = "ConditionalOrderType:" + rsp.ConditionalOrderType;
                    AHF = 0;
                }
                BrokerHost.OrderStatusUpdate(order.OrderID, OrderStatus.Submitted, DateTime.Now, 0, 0, 0, "Order Active - Order Number: " + rsp.OrderNumber, AHF);
            }
        }

        /// <summary>
        /// Update account balances.
        /// </summary>
        /// <param name="account">The account we want balances for.</param>
        public override void RequestBalanceUpdate(Account account)
        {
            new OLTXBalancesRequest(account).RunSynchronously();
        }

        /// <summary>
        /// Request status updates for orders of an account.  Will be handled via timer.
        /// </summary>
        /// <param name="acct">Account to request updates for.</param>
        public override void RequestOrderStatusUpdates(Account acct)
        {

        }

        /// <summary>
        /// Update statuses for a selected list of orders.
        /// </summary>
        /// <param name="orders">Orders to request updates for.</param>
        public override void RequestOrderStatusUpdatesForOrders(IList<Order> orders)
        {
            foreach (Order order in orders)
            {
                if ((order.Account != null) && (!order.Account.StartsWith("Paper")) && (order.RequestStatus))
                    new OLTXOrderDetailRequest(order).RunAsynchronously(receiveOrderStatusResponse);
            }
        }

        /// <summary>
        /// Response from Order Detail Request
        /// </summary>
        /// <param name="request"></param>
        /// <param name="success"></param>
        private void receiveOrderStatusResponse(OLTXRequest request, bool success)
        {
            OLTXOrderDetailRequest req = (OLTXOrderDetailRequest)request;
            Order order = req.Order;
            OrderStatusResponse resp = req.OrderStatusResponse;
            // The response is read without a null check, unlike the cancel and trade handlers, so
            // this handler expects the detail request to always supply one.
            if (resp.HasError)
                BrokerHost.OrderStatusUpdate(order.OrderID, OrderStatus.Cancelled, resp.TimeStamp,
                        resp.FillPrice, resp.QuantityCurrent, 0, resp.ErrorText);
            else
                BrokerHost.OrderStatusUpdate(order.OrderID, resp.OrderStatus, resp.TimeStamp, 
                        resp.FillPrice, resp.SharesFilled, 0, "");
        }

        /// <summary>
        /// Return the default route per backtest.
        /// </summary>
        /// <returns>Default route.</returns>
        public override string RouteForStrategyOrders(BarDataScale scale)
        {
            // Will enforce Auto Trade
            return RouteOptions.Auto.ToString();
        }

        /// <summary>
        /// Return the default TIF per backtest.
        /// </summary>
        /// <returns>Default TIF.</returns>
        public override string TifForStrategyOrders(BarDataScale scale)
        {
            // Intraday and daily strategies use Day; longer scales use GTC so their orders remain
            // open across sessions.
            if (scale.IsIntraday || (scale.Scale == BarScale.Daily))
                return TIFOptions.Day.ToString();
            else
                return TIFOptions.GTC.ToString();
        }

        /// <summary>
        /// Return the TIFs allowed for the specified params.
        /// </summary>
        /// <param name="acctNumber">Account Number.</param>
        /// <param name="route">Route.</param>
        /// <param name="orderType">OrderType.</param>
        /// <returns></returns>
        public override List<string> TifsAllowed(string acctNumber, string route, string orderType)
        {
            List<string> tifs = new List<string>();

            tifs.Add(TIFOptions.Day.ToString());
            if (acctNumber.StartsWith("Paper"))
                return tifs;

            // Market orders get Day only; GTC is added only for non-market orders on the Auto
            // route.
            if (orderType == "Market")
            {
                return tifs;
            }
            else if (route == RouteOptions.Auto.ToString())
            {
                tifs.Add(TIFOptions.GTC.ToString());
            }

            return tifs;
        }

        /// <summary>
        /// Update the available accounts.
        /// </summary>
        public override void UpdateAccounts()
        {
            Accounts.Clear();
            foreach (Account act in GetAccounts())
                Accounts.Add(act);
        }

        /// <summary>
        /// Update account info for a single account.
        /// </summary>
        public override void UpdateAccount(string acctNumber)
        {
            // Positions are loaded before the account lookup, so they are requested even when no
            // balances can be fetched for the account.
            new OLTXPositionsRequest(acctNumber).RunSynchronously();

            Account acc = DratefenAuthenticationProvider.Instance.FindAccount(acctNumber);
            if (acc != null)
            new OLTXBalancesRequest(acc).RunSynchronously();
        }

        /// <summary>
        /// Obtain a lits of all WL accounts for all available broker accounts and paper accounts.
        /// </summary>
        /// <returns>The List of allowable accounts.</returns>
        protected override List<Account> GetAccounts()
        {
            List<Account> accts = new List<Account>();
            accts.AddRange(DratefenAuthenticationProvider.Instance.AccountList ?? new List<Account>());
            accts.AddRange(_paperProvider.Accounts);
            // Broker and paper accounts are merged into one list ordered by account number.
            accts.Sort((a, b) => a.AccountNumber.CompareTo(b.AccountNumber));

            return accts;
        }

        /// <summary>
        /// Get current quote inormation for a symbol.
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public override RalvaLia.Quote GetQuote(string symbol)
        {
            OLTXQuoteLiteRequest qr = new OLTXQuoteLiteRequest(symbol);
            qr.RunSynchronously();
            return qr.Quote;
        }

        /// <summary>
        /// Return the account trade types
        /// </summary>
        /// <param name="acctPos">Account Position object</param>
        public override string GetPositionAccountTradeType(AccountPosition acctPos)
        {
            // Both the numeric and the letter codes are mapped; any other code is returned
            // unchanged.
            if ((acctPos.AcctType == "1") || (acctPos.AcctType == "C"))
                return "Cash";
            else if ((acctPos.AcctType == "2") || (acctPos.AcctType == "M"))
                return "Margin";
            else if ((acctPos.AcctType == "3") || (acctPos.AcctType == "S"))
                return "Short";
            else
                return acctPos.AcctType;
            
        }
        #endregion

        #region BracketOrder
        private void BracketOrder(Order order1, Order order2)
        {
            order1.BrokerTag = "ConditionalOrderType:O";
            order2.BrokerTag = "ConditionalOrderType:O";
            new OLTXConditionalVerifyRequest(order1, order2).RunAsynchronously(receiveConditionalResponse);
        }

        private void receiveConditionalResponse(OLTXRequest request, bool success)
        {
            // A failed verify cancels both legs together, so the host is never left with half a
            // bracket.
            if (!success)
            {
                if (request is OLTXConditionalVerifyRequest)
                {
                    OLTXConditionalVerifyRequest verifyRequest = (OLTXConditionalVerifyRequest)request;
                    BrokerHost.OrderStatusUpdate(verifyRequest.Order1.OrderID, OrderStatus.Cancelled, DateTime.Now, 0, 0, 0, request.Exception.Message);
                    BrokerHost.OrderStatusUpdate(verifyRequest.Order2.OrderID, OrderStatus.Cancelled, DateTime.Now, 0, 0, 0, request.Exception.Message);
                }
                return;
            }

            OLTXConditionalConfirmRequest confirmRequest = (OLTXConditionalConfirmRequest)request;
            Order order1 = confirmRequest.Order1;
            Order order2 = confirmRequest.Order2;
            TradeResponse tr1 = confirmRequest.TradeResponse1;
            TradeResponse tr2 = confirmRequest.TradeResponse2;
            // Each leg is processed on its own, so one leg can end up Cancelled while the other is
            // Submitted.
            ProcessTradeResponse(request, order1, tr1);
            ProcessTradeResponse(request, order2, tr2);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Groups orders into batches of at most 20 that share account, route and a matching
        /// account trade type; a new batch starts when no open batch matches.
        /// </summary>
        private void AddToBatch(List<List<Order>> ListOfOrderLists, Order PassedOrder)
        {
            List<Order> orderList = null;
            bool AMatch = false;
            foreach (List<Order> ol in ListOfOrderLists)
            {
                if (ol.Count < 20)
                {
                    if (ol[0].Account == PassedOrder.Account &&
                       ol[0].Route == PassedOrder.Route &&
                       Alert.AccountTradeTypeMatch(ol[0].AccountTradeType, PassedOrder.AccountTradeType))
                    {
                        AMatch = true;
                    }
                    if (AMatch)
                    {
                        orderList = ol;
                        break;
                    }
                }
            }
            if (AMatch)
            {
                orderList.Add(PassedOrder);
                return;
            }
            orderList = new List<Order>();
            orderList.Add(PassedOrder);
            ListOfOrderLists.Add(orderList);
        }


        private bool IsBracketOrder(IList<Order> orders)
        {
            if (orders.Count == 2 && 
                orders[0].Symbol == orders[1].Symbol &&
                orders[0].Account == orders[1].Account &&
                Alert.AccountTradeTypeMatch(orders[0].AccountTradeType,orders[1].AccountTradeType) &&
                orders[0].Shares == orders[1].Shares)
            {
                // Both legs need the same action and the same share count, and one must be Stop
                // while the other is Limit; Short is not accepted as a bracket action.
                if (orders[0].AlertType == orders[1].AlertType)
                {
                    // A bracket is one Stop and one Limit order, in either sequence.
                    if ((orders[0].AlertType == TradeType.Buy) ||
                        (orders[0].AlertType == TradeType.Sell) ||
                        (orders[0].AlertType == TradeType.Cover))
                    {
                        if (((orders[0].OrderType == OrderType.Stop) &&
                            (orders[1].OrderType == OrderType.Limit)) ||
                            ((orders[0].OrderType == OrderType.Limit) &&
                            (orders[1].OrderType == OrderType.Stop)))
                            return true;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Validates an account number.
        /// </summary>
        /// <param name="acctNum">Account number to validate.</param>
        private bool IsAccountNumberValid(String acctNum)
        {
            if (DratefenAuthenticationProvider.Instance.FindAccount(acctNum) != null)
                return true;
            Logger.LogError(this, "Invalid Account for this SSN/UserID and Order.");
            return false;
        }

        private double RoundPriceOrPercent(String Symbol, double PriceVal, OrderTypeOptions Oto)
        {
            if ((Oto == OrderTypeOptions.Limit) || (Oto == OrderTypeOptions.Stop))
            {
                // Symbols longer than three characters priced under 1.0 keep four decimals, e.g.
                // 0.12345 becomes 0.1235; anything else rounds to cents, e.g. 12.345 becomes
                // 12.35.
                if (Symbol.Length > 3 && PriceVal < 1.0)
                    PriceVal = Math.Round(PriceVal, 4, MidpointRounding.AwayFromZero);
                else
                    PriceVal = Math.Round(PriceVal, 2, MidpointRounding.AwayFromZero);
            }
            if (Oto == OrderTypeOptions.TrailStopLossDollar)
                PriceVal = Math.Round(PriceVal, 2, MidpointRounding.AwayFromZero);
            // A percent trail rounds to a whole number using the default banker's rounding, e.g.
            // 2.5 becomes 2 and 3.5 becomes 4, unlike the away-from-zero rounding used for prices.
            if (Oto == OrderTypeOptions.TrailStopLossPercent)
                PriceVal = Math.Round(PriceVal);
            return PriceVal;
        }

        private void BulletProofOrders(IList<Order> orders)
        {
            for (int i = 0; i < orders.Count; i++)
            {
                try
                {
                    // Any extended type other than the trailing ones is rounded by its base order type.
                    if ((orders[i].ExtendedOrderType == TrailingStopDollar) || (orders[i].ExtendedOrderType == TrailingStopPercent))
                    {
                        if (orders[i].ExtendedOrderType == TrailingStopDollar)
                        {
                            orders[i].Price = RoundPriceOrPercent(orders[i].Symbol, orders[i].Price, OrderTypeOptions.TrailStopLossDollar);
                        }
                        else if (orders[i].ExtendedOrderType == TrailingStopPercent)
                        {
                            orders[i].Price = RoundPriceOrPercent(orders[i].Symbol, orders[i].Price, OrderTypeOptions.TrailStopLossPercent);
                        }
                    }
                    else
                    {
                        switch (orders[i].OrderType)
                        {

                            case OrderType.Market: orders[i].Price = RoundPriceOrPercent(orders[i].Symbol, orders[i].Price, OrderTypeOptions.Market);
                                break;

                            case OrderType.Limit: orders[i].Price = RoundPriceOrPercent(orders[i].Symbol, orders[i].Price, OrderTypeOptions.Limit);
                                break;

                            case OrderType.Stop: orders[i].Price = RoundPriceOrPercent(orders[i].Symbol, orders[i].Price, OrderTypeOptions.Stop);
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure on one order is logged and the loop moves on, so that order is
                    // sent with its price unchanged.
                    Logger.Log(this, "BulletProofOrders failure: ", e);
                }
            }

        }
        #endregion

        /// <summary>
        /// Runs on the UI thread every 30 seconds. It polls real orders that are active or still
        /// settling, and skips everything while logged out.
        /// </summary>
        private void orderStatusTimerTick(object sender, EventArgs e)
        {
            if (!DratefenAuthenticationProvider.Instance.LoggedIn)
                return;
            List<Order> orders = new List<Order>();
            foreach (Account account in DratefenAuthenticationProvider.Instance.AccountList)
            {
                if (account.AccountNumber.StartsWith("Paper"))
                    continue;
                foreach (Order o in BrokerHost.GetOrders(account))
                {
                    if (o.IsActiveAtBackEnd || (o.Status == OrderStatus.Cancelling) || (o.Status == OrderStatus.PartiallyFilled) || (o.Status == OrderStatus.CancelPending))
                    {
                        if (o.Status == OrderStatus.PartiallyFilled)
                        {
                            // Stop querying a rotten partial after a couple days
                            if ((DateTime.Now - o.TimeStamp).Days > 2)
                            {
                                continue;
                            }
                        }
                        orders.Add(o);
                    }
                }
            }
            if (orders.Count > 0)
                RequestOrderStatusUpdatesForOrders(orders);
        }

        #region ICustomSettings Members

        public System.Windows.Forms.UserControl GetSettingsUI()
        {
            return _paperProvider.GetSettingsUI();
        }

        public void ChangeSettings(System.Windows.Forms.UserControl ui)
        {
            _paperProvider.ChangeSettings(ui);
            // Settings belong to the paper provider alone, and updates are requested again after
            // they change.
            RequestUpdates();
        }

        public void ReadSettings(ISettingsHost host)
        {
            _paperProvider.ReadSettings(host);
        }

        public void WriteSettings(ISettingsHost host)
        {
            _paperProvider.WriteSettings(host);
        }
        #endregion
    }
}
