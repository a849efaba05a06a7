using System;
using RalvaLia;

namespace RalvaLia.DataProviders
{
  /// <summary>
  /// This class corresponds to the parameters Dratefen requires to place an order
  /// </summary>
  public class TradeRequest
  {
    public TradeRequest() {

    }

    /// <summary>
    /// Initializes a new instance of the TradeRequest class based upin the supplied
    /// Order
    /// </summary>
    public TradeRequest(Order order)
    {
      // The source order is kept so later replies can be tied back to it.
      Order = order;

      //Account number
      AcctNum = order.Account;

      //Getting the account type is hard with dratefen but we can figure a way from the
      //previous order in how the provider worked
      AcctType = GetAccountTypeOption(order);

      //Symbol
      if (String.IsNullOrEmpty(order.Symbol))
      {
        throw new Exception("Order is missing symbol.");
      }

      Symbol = order.Symbol;

      //Action from the order
      if( order.AlertType.ToString() == "" )
        throw new Exception( "Order is missing AlertType." );

      // Parsed by name, ignoring case, so each AlertType name must also exist in ActionOptions or
      // Enum.Parse throws.
      Action = ( ActionOptions )Enum.Parse( typeof( ActionOptions ), order.AlertType.ToString(), true );

      //Shares
      Quantity = ( long )order.Shares;

      //Order type using extended order types first and then if not within them we should use the base.
      if( order.ExtendedOrderType == DratefenBrokerProvider.TrailingStopDollar || order.ExtendedOrderType == DratefenBrokerProvider.TrailingStopPercent )
      {
        if( order.ExtendedOrderType == DratefenBrokerProvider.TrailingStopDollar )
        {
          OrderType = OrderTypeOptions.TrailStopLossDollar;
        }
        else if( order.ExtendedOrderType == DratefenBrokerProvider.TrailingStopPercent )
        {
          OrderType = OrderTypeOptions.TrailStopLossPercent;
        }
      }
      else
      {
        switch( order.OrderType )
        {
          case RalvaLia.OrderType.Market:
            OrderType = OrderTypeOptions.Market;
            break;
          case RalvaLia.OrderType.Limit:
            OrderType = OrderTypeOptions.Limit;
            break;
          case RalvaLia.OrderType.StopMarket:
            OrderType = OrderTypeOptions.Stop;
            break;
          case RalvaLia.OrderType.AtClose:
            // This should not be a supported WL Order type since it does not apply to all security types; 
            // default is 'market' in Dratefen
            throw new Exception( $"'AtClose' order type is not implemented." );
          default:
            // Reached for any order type not listed above, not only a missing one.
            throw new Exception( $"Order is missing OrderType." );
        }
      }

      //TIF
      if( String.IsNullOrEmpty(order.TIF ) )
        throw new Exception( "Order Missing TIF" );

      // Throws if the TIF text names no TIFOptions member, ignoring case.
      TIF = ( TIFOptions )Enum.Parse( typeof( TIFOptions ), order.TIF, true );

      //Trailing = limit value above or beneath the high or low price of the security to place 
      //the order at the extended session prices

      TrailingValue = 0;

      //Price if needed and then check with trailing values
      Price = 0;

      //Route
      if (String.IsNullOrEmpty(order.Route))
        throw new Exception("Order Missing Route");

      // Enum.Parse throws when the route names no RouteOptions member.
      var chosenRoute = ( RouteOptions )Enum.Parse( typeof( RouteOptions ), order.Route, true );
      // Price, TrailingValue and Route are only filled in for the Auto route; any other route
      // leaves both values at 0 and Route at its default.
      if( chosenRoute == RouteOptions.Auto )
      {
        //By default lets be smart about this and just set and do the auto
        Route = RouteOptions.Auto;

        //Check to see about the trailing!
        if( OrderType == OrderTypeOptions.TrailStopLossDollar ||
            OrderType == OrderTypeOptions.TrailStopLossPercent )
        {
          // Trailing orders carry the order price as the trailing amount and leave Price at 0.
          TrailingValue = order.Price;
        }
        else
        {
          Price = order.Price;
        }
      }
    }

    /// <summary>
    /// The WL Order which created this model
    /// </summary>
    public Order Order { get; set; }

    /// <summary>
    /// Specifies the account number. This can be a personal retail account or an institutional account for brokers.
    /// </summary>
    public string AcctNum { get; set; }

    /// <summary>
    /// The symbol of the security to be ordered
    /// </summary>
    public string Symbol { get; set; }

    /// <summary>
    /// The action of the order
    /// </summary>
    public ActionOptions Action { get; set; }

    /// <summary>
    /// The requested quantity of the equities order
    /// </summary>
    public long Quantity { get; set; }

    /// <summary>
    /// Gets or sets the type of the order to be placed.
    /// </summary>
    /// <value>
    /// The type of the order.
    /// </value>
    public OrderTypeOptions OrderType { get; set; }

    /// <summary>
    /// Required for Limit and Stop order types.
    /// </summary>
    public double Price { get; set; }

    /// <summary>
    /// The time period the order will remain in force.
    /// </summary>
    public TIFOptions TIF { get; set; }

    /// <summary>
    /// The account type is required when placing equity orders. If the parameter
    /// is not present then all order types will default to "Cash" except the
    /// TrailStopLossDollar and TrailStopLossPercent OrderTypes will default to "Margin"
    /// </summary>
    public AcctTypeOptions AcctType { get; set; }

    /// <summary>
    /// The ultimate destination of the order
    /// </summary>
    public RouteOptions Route { get; set; }

    /// <summary>
    /// Trailing = limit value above or beneath the high or low price of the security to place the order at the extended session prices
    /// </summary>
    public double TrailingValue { get; set; }
    
    /// <summary>
    /// Gets the account type option for the WL order
    /// </summary>
    /// <param name="order"></param>
    /// <returns></returns>
    AcctTypeOptions GetAccountTypeOption( Order order )
    {
      string accountNumber = order.Account;
      AcctTypeOptions accountType;

      // This follows the same rules as the account-type extension method; cover-short and short
      // orders are not given a separate type here.
      if( string.IsNullOrEmpty( order.AccountTradeType ) )
      {
        accountType = AcctTypeOptions.Cash;

        Account selectedAccount = DratefenAuthenticationProvider.Instance.FindAccount( accountNumber );
        // An account number that cannot be found is treated as cash, not as an error.
        if( selectedAccount == null )
          return AcctTypeOptions.Cash;

        if( !selectedAccount.HasMarginAgreement )
         return AcctTypeOptions.Cash;

        return AcctTypeOptions.Margin;
      }
      else
      {
        // Any non-empty value other than exactly "Cash" is treated as margin.
        if( order.AccountTradeType.Equals( "Cash" ) )
          accountType = AcctTypeOptions.Cash;
        else
          accountType = AcctTypeOptions.Margin;
      }

      return accountType;
    }
  }
}
