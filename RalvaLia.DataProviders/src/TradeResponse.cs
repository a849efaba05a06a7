using System;

namespace RalvaLia.DataProviders
{
  /// <summary>
  /// This class corresponds to the parameters Dratefen responds with after
  /// a trade returns (orderNumber is required to obtain status about what Dratefen is doing with the equity order)
  /// </summary>
  public class TradeResponse
  {
    /// <summary>
    /// The account number for which the equities order is placed in.
    /// </summary>
    public string AccountNumber { get; set; }

    /// <summary>
    /// The action of the order (Buy, Sell, SellShort).
    /// </summary>
    public string Action { get; set; }

    /// <summary>
    /// The associated 9-character uniuqe identifier of the security.
    /// </summary>
    public string CUSIP { get; set; }

    /// <summary>
    /// Not available for Zero Rate site or Broker API site.
    /// 
    /// Values:
    ///  'ADLMKT' = Market at last.
    ///  'ADLLMT' = Limit at last.
    ///  'ADLSTPM' = Stop market.
    ///  'ADLOCOM' = Market One-Cancels-Other (Market/Market).
    ///  'ADLSTPLMT' = Stop limit.
    ///  'ADLTRLSTPM' = Trailing stop market.
    ///  'ADLOLOL' = Market if touched (Limit/Limit).
    ///  'ADLOLOSTP' = Market if touched (Limit/Stop).
    ///  'ADLOSTPL' = Market if touched (Stop/Limit).
    ///  'ADLOSTPST' = Market if touched (Stop/Stop).
    /// </summary>
    public string ConditionalOrderType { get; set; }

    /// <summary>
    /// Description of the order
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Code that describes WebBroker P10 errors. Only returned when P10 error encountered.
    /// </summary>
    public string ErrorCode { get; set; }

    /// <summary>
    /// The reason for the error.
    /// </summary>
    public string ErrorText { get; set; }

    /// <summary>
    /// Either limit or stop price depending on type of order entered. There is no validation between OrderType and LimitStopPrice.
    /// </summary>
    public double LimitStopPrice { get; set; }

    /// <summary>
    /// Not available for Zero Rate site or Broker API site.
    /// 
    /// Indicates whether the order was new or a replacement.
    /// </summary>
    public string NewReplaceInd { get; set; }

    /// <summary>
    /// Broker-assigned unique identifier for the order.
    /// </summary>
    public string OrderNumber { get; set; }

    /// <summary>
    /// The original order number.
    /// </summary>
    public string OrderNumOrig { get; set; }

    /// <summary>
    /// Yield when RetailDA calculates it.
    /// </summary>
    public double Price { get; set; }

    /// <summary>
    /// The price type of the order.
    /// </summary>
    public string PriceType { get; set; }

    /// <summary>
    /// The requested quantity of the order.
    /// </summary>
    public double Quantity { get; set; }

    /// <summary>
    /// The shares the order has executed. Trailing order response will show 0 till activated.
    /// </summary>
    public double QuantityExecuted { get; set; }

    /// <summary>
    /// The shares remaining in the order. Trailing order response will show 0 till activated.
    /// </summary>
    public double QuantityRemain { get; set; }

    /// <summary>
    /// The exacted order destination (room-route-destination).
    /// </summary>
    public string RoutingCode { get; set; }

    /// <summary>
    /// When Success, records match and have been processed. When Error and ErrorCode = 1400; saved to blotter but Dratefen cannot parse account.
    /// When Error; Route-destination not populated on blotter requiring Core Update;
    /// no match. When Warning, legacy pass through.
    /// </summary>
    public string Severity { get; set; }

    /// <summary>
    /// Not available for Zero Rate site or Broker API site.
    /// 
    /// Status:
    ///  '2033' = Order entered.
    ///  '8217' = Order deleted by system.
    ///  '8218' = Order processed out of district.
    ///  '8500' = Filled.
    ///  '8501' = Open(Confirmed)
    ///  '8502' = Confirm Sent.
    ///  '8503' = Confirmed By Contrib.
    ///  '8504' = Contrib Error.
    ///  '8505' = Partially Filled.
    ///  '8506' = Cancelled.
    ///  '8507' = Rejected.
    ///  '8509' = Rejected and contributed.
    ///  '8510' = Expired.
    ///  '8511' = Cancel and Replace.
    ///  '8512' = Cancel Request.
    ///  '8513' = Replace Request.
    ///  '8514' = Confirm Replace.
    ///  '8515' = Rejected(Cancel).
    ///  '8516' = Rejected(Replace).
    ///  '8517' = Message Error.
    ///  '8518' = Sent To Trade.
    ///  '8520' = Received by trader.
    ///  '8521' = Filled(shares).
    ///  '8522' = Partial fill(shares).
    ///  '8524' = Partial fill and cancel, remainder cancelled.
    ///  '8525' = Change order.
    ///  '8526' = Change rejected.
    ///  '8527' = Change request sent.
    ///  '8528' = Cancel order.
    ///  '8529' = Cancel rejected.
    ///  '8530' = Cancel complete.
    ///  '8531' = Order rejected - order not found.
    ///  '8532' = Order received by contributor.
    ///  '8533' = Partial fill and cancel requested, remainder held.
    ///  '8534' = Cancel request sent.
    ///  '8535' = Cancel expired, remainder still executable.
    ///  '8536' = Partially filled, remainder executable.
    ///  '8537' = Partial fill with cancel requested, remainder held.
    ///  '8539' = Rejected by SRO.
    ///  '8540' = Corp Action reinstatement.
    ///  '8541' = Journal created.
    ///  '8542' = Journal queued.
    ///  '8543' = Journal accepted.
    ///  '8544' = Journal rejected.
    ///  '8545' = Journal partial accept.
    ///  '8546' = Journal pending.
    ///  '8547' = Journal complete.
    ///  '9000' = At end of day, there was no match received from XE.
    ///  '9001' = Pending with zero filled shares.
    ///  '9004' = Exposed to broker.
    ///  '9005' = Pending.
    ///  '9006' = Monitored order created.
    ///  '9007' = Monitored order triggered.
    ///  '9009' = Monitored order cancelled.
    ///  '9010' = Monitored order completed.
    ///  '9011' = Received by Electronic PCX Desk.
    ///  '9013' = Order was delivered directly from the Pass3 Console, not the Mdffi task.
    ///  '9014' = Order delivered to Switch.
    ///  '9015' = Order delivered to contributor though an API.
    ///  '9016' = Order delivered to OCSS.
    ///  '9017' = Filled by OCSS.
    ///  '9020' = Order replicated to other GW (replicate host from host).
    ///  '9030' = Order not added. Duplicate order is already open.
    ///  '9040' = Simulated fill.
    ///  '9050' = Offline.
    ///  '9051' = Out of district.
    ///  '9052' = Replicate from host.
    ///  '9053' = Replicate to host.
    ///  '9054' = Journal corporate action.
    ///  '9055' = Rejected and contributed.
    ///  '9056' = Offline corporate action (post 8540).
    ///  '9057' = Offline contributed.
    ///  '9058' = Out of district corporate action (post 8540).
    ///  '9059' = Journal corp action offline.
    ///  '9062' = Mutual Funds cancellation request.
    ///  '9063' = Mutual Funds change/price correction request.
    /// </summary>
    public string Status { get; set; }

    /// <summary>
    /// The symbol of the securty in the order.
    /// </summary>
    public string Symbol { get; set; }

    /// <summary>
    /// Not available for Zero Rate site or Broker API site.
    /// 
    /// The time-in-force (TIF) of the order. Trailing Stop Market and Trailing Stop Limit orders are not listed.
    ///  'ADL_DAY' = TIF until the current 4 PM close.
    ///  'ADL_GTC' = TIF until broker-defined order expiration (Typically 30, 60 or 90 day period of time).
    ///  'ADL_GTD' = TIF until specified future date.
    ///  'ADL_OPG' = TIF at open of market.
    ///  'ADL_IOC' = TIF immediate execution all or cancel.
    ///  'ADL_FOK' = TIF immediate execution any available shares and cancel remainder.
    ///  'ADL_ATC' = TIF at close of exchange.
    /// </summary>
    public string TIF { get; set; }

    /// <summary>
    /// Not available for Zero Rate site or Broker API site.
    /// 
    /// Trailing = limit value above or beneath the high or low price of the security to place the order at the extended session prices.
    /// </summary>
    public double TrailingValue { get; set; }

    /// <summary>
    /// Not available for Zero Rate site or Broker API site.
    /// 
    /// Decimal value
    /// </summary>
    public string TrailingValueInd { get; set; }
  }
}
