using System;

namespace RalvaLia.DataProviders
{
  public class OrderStatusResponse
  {
    /// <summary>
    /// When Severity is 'E'. The reason provided for the error, or warning
    /// </summary>
    public string ErrorText { get; set; } = "";

    /// <summary>
    /// The severity of the blotter record. Values can be: - 'E' - Error -
    /// 'W' - Warning - 'I' - Information
    /// </summary>
    public string ErrorSeverity { get; set; } = "";

    /// <summary>
    /// <returns>
    /// Specifies the account number. This can be a personal retail account
    /// or an institutional account for brokers.
    /// </returns>
    /// </summary>
    public string AcctNum { get; set; } = "";

    /// <summary>
    /// <returns>
    /// The complete order number.
    /// </returns>
    /// </summary>
    public string OrderNum { get; set; } = "";

    /// <summary>
    ///  The current status of entry. Values can be: - '0' - Filled - '1' -
    ///  Outstanding - '2' - Rejected - '3' - Replaced - '4' - Expired - '5'
    ///  - Canceled - '6' - Executed - '7' - Changed - '8' - Unknown - '9' -
    ///  Monitored - 'E' - ErrorStatus (retals and brokers) - 'T' - Criteria
    ///  Error (brokers only)
    /// </summary>
    public string Status { get; set; } = "";

    /// <summary>
    /// The action of the order. Values can be: - 'B' - Buy - 'S' - Sell -
    /// 'SH' - Sell short
    /// </summary>
    public string Action { get; set; } = "";

    /// <summary>
    /// The symbol of the security of the order
    /// </summary>
    public string Symbol { get; set; } = "";

    /// <summary>
    /// Indicates whether the trailing value is a percentage or a dollar
    /// amount. Values can be: - 'D' - Dollar - 'P' - Percentage
    /// </summary>
    public string TrailingValueInd { get; set; } = "";

    /// <summary>
    /// Required for WebRT notifications and timeFrame based order status
    /// queries (AsOf)
    /// 
    /// date/time of the processed order update to the blotter format
    /// 'YYYY-MM-DD HH:MM:SS'
    /// </summary>
    public string TimeStampString { get; set; } = "";

    /// <summary>
    /// Filled quantity.  Only returned in the WebRT notification/realtime update (OPG)
    /// </summary>
    public double QuantityCurrent { get; set; }

    /// <summary>
    /// Available for trailing orders
    /// </summary>
    public double TrailingValue { get; set; }

    /// <summary>
    /// Average price for this record (partial fill or full)
    /// </summary>
    public double FillPrice { get; set; }

    /// <summary>
    /// Number of shares filled Format: X(10)
    /// </summary>
    public double SharesFilled { get; set; }

    // ---
    // Converter Methods
    // --- 

    /// <summary>
    /// Returns a value whether or not the order was in an error state.
    /// </summary>
    public bool HasError
    {
      // Only 'E' counts as an error; warnings ('W') and information ('I') do not.
      get { return ErrorSeverity == "E"; }
    }

    //Returns a date time value out of our timestamp string
    public DateTime TimeStamp
    {
      get
      {
        // An empty or null timestamp yields the local current time instead of throwing.
        if( TimeStampString == null || TimeStampString.Trim() == "" )
          return DateTime.Now;

        var dateAndTime = TimeStampString.Split( ' ' );
        var dateParts = dateAndTime[ 0 ].Split( '-' ); //YYYY-MM-DD

        // The year, month and day from the string are replaced with today's local date, so only
        // the time of day is taken from the reply; e.g. "2020-01-05 14:30:00" read today gives
        // today at 14:30:00.
        dateParts[ 0 ] = DateTime.Now.Year.ToString();
        dateParts[ 1 ] = DateTime.Now.Month.ToString();
        dateParts[ 2 ] = DateTime.Now.Day.ToString();

        // A string without a space, or a time without three colon-separated parts, throws here or
        // in the constructor below.
        var timeParts = dateAndTime[ 1 ].Split( ':' ); //HH:MM:SS

        return new DateTime(
            Convert.ToInt32(dateParts[0]),
            Convert.ToInt32(dateParts[1]),
            Convert.ToInt32(dateParts[2]),
            Convert.ToInt32(timeParts[0]),
            Convert.ToInt32(timeParts[1]),
            Convert.ToInt32(timeParts[2]) );
      }
    }

    //Gets the StatusId and transforms it to our status order
    public OrderStatus OrderStatus
    {
      get
      {
        // Several broker codes share one status: both '0' and '6' mean fully executed, '7' and '9'
        // mean active, and '3', '8', 'E' and 'T' all map to Error.
        switch( Status )
        {
          case "0":
            return OrderStatus.FullyExecuted; //Filled = The order has been filled by the broker.
          case "1":
            return OrderStatus.New;
          case "2":
            return OrderStatus.Rejected;
          case "3":
            return OrderStatus.Error; // The order has been replaced. There will be an outstanding - new order reflecting the replacement.
          case "4":
            return OrderStatus.Cancelled; // Expired
          case "5":
            return OrderStatus.Cancelled; // Cancelled
          case "6":
            return OrderStatus.FullyExecuted; // The order has been completed with full/all shares.
          case "7":
            return OrderStatus.Active; // Changed
          case "8":
            return OrderStatus.Error; // If the statusId code is unknown on the system.
          case "9":
            return OrderStatus.Active; // Order is monitored ( GetMonitoredOrderStatus() )
          case "E":
            return OrderStatus.Error; // Error
          case "T":
            return OrderStatus.Error; //Criteria Error
        }

        // Codes not listed, including lowercase letters and empty strings, map to Unknown.
        return OrderStatus.Unknown;
      }
    }
  }
}
