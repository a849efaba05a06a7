/*
 * Simulates a broker against one in-memory account. PlaceOrder checks the order against held
 * shares and the current quote. It then rejects the order, reports it active, or books it through
 * PaperFill.Apply at the quote price and reports it filled. The account is created lazily from
 * StartingCapital and dropped when the settings page changes the capital, so the next call starts
 * fresh.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Dratefen.Components;
using RalvaLia.PaperTrading;

namespace RalvaLia.PaperProvider
{
	/// <summary>
	/// Simulated trading on one paper account that starts with StartingCapital in cash. Orders
	/// that the current quote makes marketable fill at once; the others stay active.
	/// </summary>
	public abstract class PaperBrokerProvider : BrokerProvider, ICustomSettings
	{
		private Account _account;

		protected PaperBrokerProvider()
		{
			StartingCapital = 100000;
		}

		public BrokerProvider ParentProvider { get; set; }
		public double StartingCapital { get; set; }

		public abstract Bars RequestHistoricalData(string symbol, DateTime startDate, DateTime endDate);

		protected override List<Account> GetAccounts()
		{
			// The same account object is kept between calls until ChangeSettings clears it.
			if (_account == null)
			{
				_account = new Account { AccountNumber = "Paper Account", Description = "Paper Trading" };
				_account.AvailableCash = _account.BuyingPower = _account.AccountValue = _account.NetWorth = StartingCapital;
			}
			return new List<Account> { _account };
		}

		public override void PlaceOrder(Order order)
		{
			Quote q = GetQuote(order.Symbol);
			bool buying = order.AlertType == TradeType.Buy || order.AlertType == TradeType.Cover;
			// Makes sure the account exists before its positions are searched.
			GetAccounts();
			AccountPosition held = PaperFill.Position(_account, order);
			// Sell and Cover must be covered by a position on their own side. This check runs
			// before the quote check, so an oversized close is rejected even without a quote.
			if ((order.AlertType == TradeType.Sell || order.AlertType == TradeType.Cover) && (held == null || held.Quantity < order.Shares))
			{
				BrokerHost.OrderStatusUpdate(order.OrderID, OrderStatus.Rejected, DateTime.Now, 0, 0, 0, "Not enough shares of " + order.Symbol + " to " + order.AlertType.ToString().ToLower() + ": " + (held == null ? 0 : held.Quantity) + " held");
				return;
			}
			if (q == null || q.Price <= 0)
			{
				BrokerHost.OrderStatusUpdate(order.OrderID, OrderStatus.Rejected, DateTime.Now, 0, 0, 0, "No quote for " + order.Symbol);
				return;
			}
			double price = q.Price;
			// Market and at-close orders always fill. A buy limit fills at or below its price and
			// a sell limit at or above it; stops work the reverse way. A buy limit of 50 fills at
			// a quote of 49.5 but stays active at 51.
			bool fill = order.OrderType == OrderType.Market || order.OrderType == OrderType.AtClose
				|| (order.OrderType == OrderType.Limit && (buying ? price <= order.Price : price >= order.Price))
				|| (order.OrderType == OrderType.Stop && (buying ? price >= order.Price : price <= order.Price));
			if (!fill)
			{
				BrokerHost.OrderStatusUpdate(order.OrderID, OrderStatus.Active, DateTime.Now, 0, 0, 0, "Order Active");
				return;
			}
			// The fill is booked at the quote price, not at the order's price.
			PaperFill.Apply(_account, order, price);
			BrokerHost.OrderStatusUpdate(order.OrderID, OrderStatus.FullyExecuted, DateTime.Now, price, order.Shares, 0, "Filled");
		}

		/// <summary>
		/// Only an order that is still open can be cancelled; any other keeps its status.
		/// </summary>
		public override void CancelOrder(Order order)
		{
			if (order.Status != OrderStatus.Active)
				BrokerHost.OrderStatusUpdate(order.OrderID, order.Status, DateTime.Now, 0, 0, 0, "Order " + order.OrderID + " cannot be cancelled: it is " + order.Status);
			else
				BrokerHost.OrderStatusUpdate(order.OrderID, OrderStatus.Cancelled, DateTime.Now, 0, 0, 0, "Cancelled");
		}

		public UserControl GetSettingsUI()
		{
			UserControl ui = new UserControl();
			Label label = new Label { Text = "Paper account starting capital:", AutoSize = true, Top = 8 };
			// The name "capital" is how ChangeSettings finds this box again.
			NumericUpDown capital = new NumericUpDown { Name = "capital", Maximum = 1000000000, Increment = 1000, Left = 200, Top = 4, Width = 120 };
			capital.Value = (decimal)StartingCapital;
			ui.Controls.Add(label);
			ui.Controls.Add(capital);
			return ui;
		}

		/// <summary>
		/// Takes the capital from the page and starts the paper account over.
		/// </summary>
		public void ChangeSettings(UserControl ui)
		{
			StartingCapital = (double)((NumericUpDown)ui.Controls["capital"]).Value;
			_account = null;
		}

		public void ReadSettings(ISettingsHost host)
		{
			// Invariant culture matches WriteSettings, so a value written under one locale reads
			// back under another. A missing key gives 100000. The current account is not reset
			// here.
			StartingCapital = double.Parse(host.Get("PaperStartingCapital", "100000"), CultureInfo.InvariantCulture);
		}

		public void WriteSettings(ISettingsHost host)
		{
			host.Set("PaperStartingCapital", StartingCapital.ToString(CultureInfo.InvariantCulture));
		}
	}
}

namespace RalvaLia.PaperTrading
{
	/// <summary>
	/// Books a filled order on an account: its cash, the position in the symbol and the account's value.
	/// </summary>
	internal static class PaperFill
	{
		/// <summary>
		/// Short and Cover act on the short side; Buy and Sell act on the long side.
		/// </summary>
		private static PositionType Side(Order order)
		{
			return order.AlertType == TradeType.Short || order.AlertType == TradeType.Cover ? PositionType.Short : PositionType.Long;
		}

		public static AccountPosition Position(Account account, Order order)
		{
			// Positions are kept per symbol and side, so a long and a short in one symbol stay
			// separate.
			return account.Positions.Find(p => p.Symbol == order.Symbol && p.PositionType == Side(order));
		}

		public static void Apply(Account account, Order order, double price)
		{
			PositionType side = Side(order);
			bool shortSide = side == PositionType.Short;
			AccountPosition pos = Position(account, order);
			bool opening = order.AlertType == TradeType.Buy || order.AlertType == TradeType.Short;
			if (opening)
			{
				if (pos == null)
				{
					pos = new AccountPosition { Account = account, Symbol = order.Symbol, PositionType = side, AcctType = shortSide ? "Short" : "Cash" };
					account.Positions.Add(pos);
				}
				// The entry price becomes the share-weighted average: 100 held at 10 plus 50
				// bought at 13 gives (1000 + 650) / 150 = 11.
				pos.EntryPrice = (pos.EntryPrice * pos.Quantity + price * order.Shares) / (pos.Quantity + order.Shares);
				pos.Quantity += order.Shares;
				pos.LastPrice = price;
			}
			else if (pos != null)
			{
				// The quantity never goes below zero, and an emptied position is removed.
				pos.Quantity -= Math.Min(order.Shares, pos.Quantity);
				pos.LastPrice = price;
				if (pos.Quantity == 0)
					account.Positions.Remove(pos);
			}
			double cash = price * order.Shares;
			// Buy and Cover pay out cash; Short and Sell take it in.
			account.AvailableCash += opening == shortSide ? cash : -cash;
			account.BuyingPower = account.AvailableCash;
			// Account value is cash plus longs minus shorts, each at its last fill price. Shorting
			// 100 at 20 from 100000 gives cash of 102000 less 2000, still 100000.
			account.AccountValue = account.NetWorth = account.AvailableCash + account.Positions.Sum(p => p.Quantity * p.LastPrice * (p.PositionType == PositionType.Long ? 1 : -1));
		}
	}
}
