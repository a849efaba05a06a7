using RalvaLia;
using System;

namespace RalvaLia.DataProviders
{
  /// <summary>
  /// A set of extension methods to support the transition from WL Order to TradeRequest (SPI required by Trading API).
  /// </summary>
  public static class OrderExtensions
  {
    /// <summary>
    /// Gets the "A" value to place on a Dratefen Order object
    /// </summary>
    /// <param name="order">The order</param>
    public static string GetAccountType( this Order order )
    {
      //Short and cover short orders use the short account type
      if( ( order.AlertType == TradeType.Short ) || ( order.AlertType == TradeType.CoverShort ) )
        return "S";

      //Given the 3 official valid values for accountType we need to perform the following algorithm to get our a value
      //The way algo traders set the type is through Order.AccountTradeType (determines which margin account is used if multiple are available)
      //if AccountTradeType is not set obtain the default values (By custom, these defaults are actually set by algo traders)
      //which are set by the customer/user in the Dratefen Trading platform.

      //1. obtain the series of account objects from GetAccounts
      //2. use the Order.Account (string property, the 8 digit account number that is being traded) to select one of these accounts
      //3. based on the Account.HasMarginAgreement decide which accountType to use

      string accountNumber = order.Account;
      // Short and cover-short orders have already returned "S", so from here on the result is only
      // ever "C" or "M".
      AcctTypeOptions accountType;

      // An empty AccountTradeType means the account's own margin agreement decides; any non-empty
      // value other than exactly "Cash" (case-sensitive) counts as margin.
      if( string.IsNullOrEmpty( order.AccountTradeType ) )
      {
        accountType = AcctTypeOptions.Cash;

        // If the account number is not found, the order stays on cash rather than failing.
        Account selectedAccount = DratefenAuthenticationProvider.Instance.FindAccount( accountNumber );
        if (selectedAccount != null)
        {
          if( selectedAccount.HasMarginAgreement )
            accountType = AcctTypeOptions.Margin;
        }
      }
      else
      {
        if( order.AccountTradeType.Equals( "Cash" ) )
          accountType = AcctTypeOptions.Cash;
        else
          accountType = AcctTypeOptions.Margin;
      }

      if( accountType == AcctTypeOptions.Cash )
        return "C";
      else
        return "M";
    }

    /// <summary>
    /// Gets the string value to place on a Dratefen Order object
    /// </summary>
    /// <param name="order">The order</param>
    public static string GetAction( this Order order )
    {
      // Cover-short maps to "B" like a plain buy, so the action code alone cannot tell the two
      // apart.
      switch( order.AlertType )
      {
        case TradeType.Buy:
          return "B";
        case TradeType.Sell:
          return "S";
        case TradeType.Short:
          return "SH";
        case TradeType.CoverShort:
          return "B"; //Dratefen does not take this value into account anything
      }

      // Any other alert type, such as a cover-long, is rejected here rather than sent with an
      // unknown code.
      throw new ArgumentException( $"Unknown action code: {order.AlertType}" );
    }

    /// <summary>
    /// Gets the "TIF" value to place on a Dratefen Order object
    /// </summary>
    /// <param name="order">The order</param>
    public static string GetTIF( this Order order )
    {
      //Cast it to our TIFOptions enum with the same name
      var optionSelected = ( TIFOptions )Enum.Parse( typeof( TIFOptions ), order.TIF, true );

      // Enum.Parse throws when TIF is null, empty or names no member; a member other than Day or
      // GTC throws the ArgumentException below.
      switch( optionSelected )
      {
        case TIFOptions.Day:
          return "D";
        case TIFOptions.GTC:
          return "G";
      }

      throw new ArgumentException( "Unknown TIF: " + order.TIF );
    }

    /// <summary>
    /// Gets the "PriceType" value to place on a Dratefen Order object
    /// </summary>
    /// <param name="order">The order</param>
    public static string GetPriceType( this Order order )
    {
      // StopMarket maps to "S"; AtClose and any other order type fall through to the exception.
      if( order.OrderType == OrderType.Limit )
        return "L";
      if( order.OrderType == OrderType.Market )
        return "M";
      if( order.OrderType == OrderType.StopMarket )
        return "S";

      throw new ArgumentException( $"Unknown Price Type: {order.OrderType}" );
    }

    /// <summary>
    /// The documentation says:
    /// "DecimalLmt -required for Limit, TrailStopLoss, LimitStopLoss type of order.
    //   In the case of TrailStopLoss, TrailingValueInd is percent = the limit percent value above or beneath the high or low price to place the trigger price 27
    //   or a currency value above or beneath high or low price to place the trigger price.
    //DecimalStop - required for Stop and LimitStopLoss type of order."
    /// This method will round the price properly
    /// </summary>
    /// <param name="order"></param>
    /// <param name="oto"></param>
    /// <returns></returns>
    public static double RoundPriceOrPercent( this Order order, OrderTypeOptions oto )
    {
      // Limit and stop prices keep four decimals only for symbols longer than three characters
      // priced under 1.0, e.g. 0.12345 becomes 0.1235; otherwise two, e.g. 12.345 becomes 12.35.
      if( oto == OrderTypeOptions.Limit ||
          oto == OrderTypeOptions.Stop)
      {
        // defaults
        if( order.Symbol.Length > 3 && order.Price < 1.0  )
          return Math.Round(order.Price, 4, MidpointRounding.AwayFromZero); //4 for LSE
        else
          return Math.Round(order.Price, 2, MidpointRounding.AwayFromZero);
      }
      else if( oto == OrderTypeOptions.TrailStopLossDollar )
      {
        return Math.Round(order.Price, 2, MidpointRounding.AwayFromZero);
      }
      else if( oto == OrderTypeOptions.TrailStopLossPercent )
      {
        // Trailing percent becomes a whole number with the default banker's rounding, so 2.5 gives
        // 2 and 3.5 gives 4.
        return Math.Round( order.Price );
      }

      // Market orders and any other type keep the price unrounded.
      return order.Price;
    }

    /// <summary>
    /// Gets the "PriceType" value to place on a Dratefen Order object
    /// </summary>
    /// <param name="order">The order</param>
    public static OrderTypeOptions GetOrderType( this Order order )
    {
      // ExtendedOrderType will override the OrderType for Dratefen specific orders
      if( order.ExtendedOrderType == DratefenBrokerProvider.TrailingStopDollar || order.ExtendedOrderType == DratefenBrokerProvider.TrailingStopPercent )
      {
        if( order.ExtendedOrderType == DratefenBrokerProvider.TrailingStopDollar )
        { 
          return OrderTypeOptions.TrailStopLossDollar;
        }
        else if( order.ExtendedOrderType == DratefenBrokerProvider.TrailingStopPercent )
        {
          return OrderTypeOptions.TrailStopLossPercent;
        }
      }
      else
      {
        switch( order.OrderType )
        {
          case OrderType.Market:
            return OrderTypeOptions.Market;
          case OrderType.Limit:
            return OrderTypeOptions.Limit;
          case OrderType.StopMarket:
            return OrderTypeOptions.Stop;
          case OrderType.AtClose:
            throw new Exception( $"'AtClose' order type is not implemented." );
        }

        // Also reached for order types not listed above, despite the message.
        throw new Exception( $"Order is missing OrderType: {order.OrderType}" );
      }

      return OrderTypeOptions.Market;
    }
  }
}
