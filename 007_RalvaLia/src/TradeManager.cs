using System;
using System.Collections.Generic;

namespace RalvaLia
{
	public partial class Alert
	{
		public DateTime AlertDate { get; set; }
		public string WealthSignalsStrategyName { get; set; }
	}

	public partial class Account
	{
		public AutoTradingMode AutoTradingMode { get; set; }
	}

	/// <summary>
	/// The orders of the session. Alerts become orders; placed ones go to the broker provider,
	/// staged ones wait. The broker reports back through IBrokerHost, and OrdersChanged follows
	/// every change.
	/// </summary>
	public partial class TradeManager : IBrokerHost
	{
		private readonly List<Order> _orders = new List<Order>();
		private int _lastOrderID;

		public BrokerProvider BrokerProvider { get; set; }

		public event EventHandler OrdersChanged;

		public int OrderCount
		{
			get { lock (_orders) return _orders.Count; }
		}

		public int ActiveOrderCount
		{
			get
			{
				lock (_orders)
					return _orders.FindAll(o => o.Status == OrderStatus.Submitted || o.Status == OrderStatus.Active || o.Status == OrderStatus.PartiallyFilled).Count;
			}
		}

		public void AddAlert(Alert alert, bool placeOrder, bool fromStrategy)
		{
			AddAlerts(new List<Alert> { alert }, placeOrder, fromStrategy);
		}

		/// <summary>
		/// Makes an order of each alert; with placeOrders they are placed with the broker together.
		/// </summary>
		public void AddAlerts(List<Alert> alerts, bool placeOrders, bool fromStrategy)
		{
			List<Order> orders = new List<Order>();
			lock (_orders)
				foreach (Alert a in alerts)
				{
					Order o = new Order();
					o.OrderID = (++_lastOrderID).ToString();
					o.Symbol = a.Symbol;
					o.Account = a.Account;
					o.AccountTradeType = a.AccountTradeType;
					o.Route = a.Route;
					o.TIF = a.TIF;
					o.AlertType = a.AlertType;
					o.OrderType = a.OrderType;
					o.ExtendedOrderType = a.ExtendedOrderType;
					o.Shares = a.Shares;
					o.Price = a.Price;
					o.AlertDate = a.AlertDate;
					o.WealthSignalsStrategyName = a.WealthSignalsStrategyName;
					o.Status = OrderStatus.New;
					o.TimeStamp = DateTime.Now;
					orders.Add(o);
					_orders.Add(o);
				}
			OnOrdersChanged();
			if (placeOrders)
				BrokerProvider.PlaceOrder(orders);
		}

		public Account FindAccount(string accountNumber)
		{
			return BrokerProvider == null ? null : BrokerProvider.Accounts.Find(a => a.AccountNumber == accountNumber);
		}

		public void OrderStatusUpdate(string orderId, OrderStatus status, DateTime time, double fillPrice, double fillQty, double commission, string message)
		{
			Order order;
			lock (_orders)
				order = _orders.Find(o => o.OrderID == orderId);
			if (order == null)
				return;
			order.Status = status;
			order.TimeStamp = time;
			OnOrdersChanged();
		}

		public void OrderStatusUpdate(string orderId, OrderStatus status, DateTime time, double fillPrice, double fillQty, double commission, string message, int ahf)
		{
			OrderStatusUpdate(orderId, status, time, fillPrice, fillQty, commission, message);
		}

		public IEnumerable<Order> GetOrders(Account account)
		{
			lock (_orders)
				return _orders.FindAll(o => o.Account == account.AccountNumber);
		}

		private void OnOrdersChanged()
		{
			OrdersChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
