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

	public partial class Order
	{
		/// <summary>
		/// Kept in the program until the user places it; the broker has not seen it.
		/// </summary>
		public bool Staged { get; set; }
		public double FillPrice { get; set; }
		public double FillQty { get; set; }

		/// <summary>
		/// The broker's last word on the order, e.g. "Order Active - Order Number: 100012".
		/// </summary>
		public string StatusMessage { get; set; }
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

		/// <summary>
		/// All orders of the session, staged ones included, oldest first.
		/// </summary>
		public List<Order> Orders
		{
			get { lock (_orders) return new List<Order>(_orders); }
		}

		public int OrderCount
		{
			get { lock (_orders) return _orders.Count; }
		}

		/// <summary>
		/// Orders the broker holds and may still fill.
		/// </summary>
		public int ActiveOrderCount
		{
			get
			{
				lock (_orders)
					return _orders.FindAll(o => !o.Staged && (o.IsActiveAtBackEnd || o.Status == OrderStatus.PartiallyFilled)).Count;
			}
		}

		public void AddAlert(Alert alert, bool placeOrder, bool fromStrategy)
		{
			AddAlerts(new List<Alert> { alert }, placeOrder, fromStrategy);
		}

		/// <summary>
		/// Makes an order of each alert; with placeOrders they are placed with the broker together,
		/// else they are staged.
		/// </summary>
		public void AddAlerts(List<Alert> alerts, bool placeOrders, bool fromStrategy)
		{
			List<Order> orders = new List<Order>();
			foreach (Alert a in alerts)
			{
				Order o = NewOrder(a);
				o.Staged = !placeOrders;
				o.RequestStatus = placeOrders;
				orders.Add(o);
			}
			lock (_orders)
				_orders.AddRange(orders);
			OnOrdersChanged();
			if (placeOrders)
				BrokerProvider.PlaceOrder(orders);
		}

		/// <summary>
		/// Sends staged orders to the broker.
		/// </summary>
		public void PlaceOrders(IList<Order> orders)
		{
			List<Order> staged = new List<Order>();
			foreach (Order o in orders)
				if (o.Staged && o.Status == OrderStatus.New)
				{
					o.Staged = false;
					o.RequestStatus = true;
					staged.Add(o);
				}
			if (staged.Count > 0)
				BrokerProvider.PlaceOrder(staged);
		}

		/// <summary>
		/// Staged orders are cancelled here; the others are asked of the broker, which reports back.
		/// </summary>
		public void CancelOrders(IList<Order> orders)
		{
			List<Order> placed = new List<Order>();
			foreach (Order o in orders)
				if (o.Staged)
					OrderStatusUpdate(o.OrderID, OrderStatus.Cancelled, DateTime.Now, 0, 0, 0, "Cancelled before placing");
				else
					placed.Add(o);
			if (placed.Count > 0)
				BrokerProvider.CancelOrder(placed);
		}

		/// <summary>
		/// Changes the order type, shares and price of an order: a staged order in place, a placed
		/// one by the broker's cancel and replace with a new order.
		/// </summary>
		public Order ReplaceOrder(Order order, string orderType, double shares, double price)
		{
			Order replacement = order.Staged ? order : NewOrder(order);
			replacement.OrderTypeString = orderType;
			replacement.Shares = shares;
			replacement.Price = replacement.OrderType == OrderType.Market ? 0 : price;
			if (!order.Staged)
				lock (_orders)
					_orders.Add(replacement);
			OnOrdersChanged();
			if (!order.Staged)
				BrokerProvider.CancelReplace(order, replacement);
			return replacement;
		}

		public Account FindAccount(string accountNumber)
		{
			return BrokerProvider == null ? null : BrokerProvider.Accounts.Find(a => a.AccountNumber == accountNumber);
		}

		/// <summary>
		/// The broker's report on an order, under the order's present id (a broker may have given
		/// it the server's number before reporting).
		/// </summary>
		public void OrderStatusUpdate(string orderId, OrderStatus status, DateTime time, double fillPrice, double fillQty, double commission, string message)
		{
			Order order;
			lock (_orders)
				order = _orders.Find(o => o.OrderID == orderId);
			if (order == null)
				return;
			order.Status = status;
			order.TimeStamp = time;
			if (fillQty > 0)
			{
				order.FillPrice = fillPrice;
				order.FillQty = fillQty;
			}
			if (!string.IsNullOrEmpty(message))
				order.StatusMessage = message;
			OnOrdersChanged();
		}

		public void OrderStatusUpdate(string orderId, OrderStatus status, DateTime time, double fillPrice, double fillQty, double commission, string message, int ahf)
		{
			OrderStatusUpdate(orderId, status, time, fillPrice, fillQty, commission, message);
		}

		/// <summary>
		/// The account's orders that were sent to the broker.
		/// </summary>
		public IEnumerable<Order> GetOrders(Account account)
		{
			lock (_orders)
				return _orders.FindAll(o => !o.Staged && o.Account == account.AccountNumber);
		}

		private Order NewOrder(Alert a)
		{
			Order o = new Order();
			lock (_orders)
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
			return o;
		}

		private void OnOrdersChanged()
		{
			OrdersChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
