using System;
using System.Collections.Generic;

namespace RalvaLia
{
	/// <summary>
	/// Cover and CoverShort are one action: buying back a short position.
	/// </summary>
	public enum TradeType
	{
		Buy,
		Sell,
		Short,
		Cover,
		CoverShort = Cover
	}

	/// <summary>
	/// Stop and StopMarket are one order type.
	/// </summary>
	public enum OrderType
	{
		Market,
		Limit,
		Stop,
		StopMarket = Stop,
		AtClose
	}

	public enum OrderStatus
	{
		New,
		Submitted,
		Active,
		PartiallyFilled,
		FullyExecuted,
		CancelPending,
		Cancelling,
		Cancelled,
		Rejected,
		Error,
		Unknown
	}

	/// <summary>
	/// A trade a strategy or the user wants: what, how many, and on which account.
	/// </summary>
	public partial class Alert
	{
		public Alert()
		{
			ExtendedOrderType = "";
		}

		public string Symbol { get; set; }
		public string Account { get; set; }
		public string AccountTradeType { get; set; }
		public string Route { get; set; }
		public string TIF { get; set; }
		public TradeType AlertType { get; set; }
		public OrderType OrderType { get; set; }
		public string ExtendedOrderType { get; set; }
		public double Shares { get; set; }
		public double Price { get; set; }

		/// <summary>
		/// The order type as the trade ticket lists it: Market, Limit, Stop, or one of the broker's
		/// extended types (trailing stops), which are stop orders that name the type.
		/// </summary>
		public string OrderTypeString
		{
			get { return string.IsNullOrEmpty(ExtendedOrderType) ? OrderType.ToString() : ExtendedOrderType; }
			set
			{
				bool basic = value == "Market" || value == "Limit" || value == "Stop";
				OrderType = basic ? (OrderType)Enum.Parse(typeof(OrderType), value) : OrderType.Stop;
				ExtendedOrderType = basic ? "" : value;
			}
		}

		/// <summary>
		/// True when both name the same account trade type, an empty one matching an empty one.
		/// </summary>
		public static bool AccountTradeTypeMatch(string type1, string type2)
		{
			return (type1 ?? "") == (type2 ?? "");
		}
	}

	/// <summary>
	/// An alert sent to a broker, with the broker's state of it.
	/// </summary>
	public partial class Order : Alert
	{
		public Order()
		{
			RequestStatus = true;
		}

		public string OrderID { get; set; }
		public string CUSIP { get; set; }
		public OrderStatus Status { get; set; }
		public DateTime TimeStamp { get; set; }
		public bool RequestStatus { get; set; }
		public object BrokerResponse { get; set; }
		public object BrokerTag { get; set; }

		public bool IsActiveAtBackEnd
		{
			get { return Status == OrderStatus.New || Status == OrderStatus.Submitted || Status == OrderStatus.Active; }
		}
	}

	public partial class Account
	{
		public Account()
		{
			Positions = new List<AccountPosition>();
		}

		public string AccountNumber { get; set; }
		public string Description { get; set; }
		public double NetWorth { get; set; }
		public double AvailableCash { get; set; }
		public double BuyingPower { get; set; }
		public double AccountValue { get; set; }
		public DateTime AccountValueTimeStamp { get; set; }
		public bool HasMarginAgreement { get; set; }
		public List<AccountPosition> Positions { get; private set; }

		public bool IsPaperAccount
		{
			get { return AccountNumber != null && AccountNumber.StartsWith("Paper"); }
		}
	}

	public class AccountPosition
	{
		public Account Account { get; set; }
		public string Symbol { get; set; }
		public string CUSIP { get; set; }
		public string AcctType { get; set; }
		public PositionType PositionType { get; set; }
		public double Quantity { get; set; }
		public double EntryPrice { get; set; }
		public double LastPrice { get; set; }
	}

	/// <summary>
	/// A broker's answer to a cancel request.
	/// </summary>
	public class CancelResponse
	{
		public string OrderNum { get; set; }
		public string AcctNum { get; set; }
		public string Action { get; set; }
		public string Severity { get; set; }
		public string ErrorCode { get; set; }
		public string ErrorText { get; set; }
		public string Desctiption { get; set; }
		public double Quantity { get; set; }
		public double QuantityExecuted { get; set; }
		public double QuantityRemaining { get; set; }
	}

	/// <summary>
	/// The program's side of a broker: it is told of each order's progress and holds the orders.
	/// </summary>
	public interface IBrokerHost
	{
		void OrderStatusUpdate(string orderId, OrderStatus status, DateTime time, double fillPrice, double fillQty, double commission, string message);
		void OrderStatusUpdate(string orderId, OrderStatus status, DateTime time, double fillPrice, double fillQty, double commission, string message, int ahf);
		IEnumerable<Order> GetOrders(Account account);
	}

	/// <summary>
	/// Marks the broker provider that trades with real accounts.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ProductionBrokerProviderAttribute : Attribute
	{
	}

	/// <summary>
	/// Places and tracks orders on a broker's accounts, and says which order settings it takes.
	/// </summary>
	public abstract partial class BrokerProvider
	{
		protected BrokerProvider()
		{
			Accounts = new List<Account>();
		}

		public IBrokerHost BrokerHost { get; private set; }
		public AuthenticationProvider AuthProvider { get; private set; }
		public List<Account> Accounts { get; private set; }

		public virtual void Initialize(IBrokerHost brokerHost, AuthenticationProvider authProvider)
		{
			BrokerHost = brokerHost;
			AuthProvider = authProvider;
		}

		public virtual void RequestUpdates()
		{
			UpdateAccounts();
		}

		public virtual void UpdateAccounts()
		{
			Accounts.Clear();
			Accounts.AddRange(GetAccounts());
		}

		protected abstract List<Account> GetAccounts();
		public abstract Quote GetQuote(string symbol);
		public abstract void PlaceOrder(Order order);
		public abstract void CancelOrder(Order order);

		public virtual void PlaceOrder(IList<Order> orders)
		{
			foreach (Order order in orders)
				PlaceOrder(order);
		}

		public virtual void CancelOrder(IList<Order> orders)
		{
			foreach (Order order in orders)
				CancelOrder(order);
		}

		public virtual void CancelReplace(Order order, Order newOrder)
		{
			CancelOrder(order);
			PlaceOrder(newOrder);
		}

		public virtual IList<string> Routes
		{
			get { return new List<string>(); }
		}

		public virtual void AccountPositionsMofidied(Account account)
		{
		}

		public virtual List<string> AccountTradeTypesAllowed(string acctNumber, string action)
		{
			return new List<string> { "Cash" };
		}

		public virtual bool AllowCancelReplace(Order order, string bracketConditional)
		{
			return false;
		}

		public virtual IList<string> CancelReplaceOrderTypesAllowed(Order order)
		{
			return new List<string>();
		}

		public virtual List<string> ExtendedOrderTypesAllowed(string acctNumber, string route, string action)
		{
			return new List<string>();
		}

		public virtual List<string> TifsAllowed(string acctNumber, string route, string orderType)
		{
			return new List<string> { "Day" };
		}

		public virtual string RouteForStrategyOrders(BarDataScale scale)
		{
			return Routes.Count > 0 ? Routes[0] : "";
		}

		public virtual string TifForStrategyOrders(BarDataScale scale)
		{
			return "Day";
		}

		public virtual void UpdateAccount(string acctNumber)
		{
		}

		public virtual void RequestBalanceUpdate(Account account)
		{
		}

		public virtual void RequestOrderStatusUpdates(Account account)
		{
		}

		public virtual void RequestOrderStatusUpdatesForOrders(IList<Order> orders)
		{
		}

		public virtual string GetPositionAccountTradeType(AccountPosition position)
		{
			return position.AcctType;
		}
	}

	public static class StringListExtensions
	{
		/// <summary>
		/// The strings joined with the separator, e.g. "A,B".
		/// </summary>
		public static string ToDelimitedString(this IEnumerable<string> values, string separator)
		{
			return string.Join(separator, values);
		}
	}
}
