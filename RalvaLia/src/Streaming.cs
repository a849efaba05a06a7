using System;
using System.Collections.Generic;
using System.Drawing;

namespace RalvaLia
{
	/// <summary>
	/// The latest trade and quote of a symbol.
	/// </summary>
	public class Quote
	{
		public Quote()
		{
		}

		public Quote(Quote q)
		{
			Symbol = q.Symbol;
			Price = q.Price;
			Ask = q.Ask;
			Bid = q.Bid;
			Open = q.Open;
			PreviousClose = q.PreviousClose;
			Size = q.Size;
			TimeStamp = q.TimeStamp;
		}

		public string Symbol { get; set; }
		public double Price { get; set; }
		public double Ask { get; set; }
		public double Bid { get; set; }
		public double Open { get; set; }
		public double PreviousClose { get; set; }
		public double Size { get; set; }
		public DateTime TimeStamp { get; set; }
	}

	public enum ConnStatus
	{
		Connected,
		Disconnected,
		Information
	}

	/// <summary>
	/// The host's view of the streaming connection.
	/// </summary>
	public interface IConnectionStatus
	{
		void Connect(bool reconnect);
		void Disconnect();
	}

	/// <summary>
	/// A source of streaming quotes and bars. The host asks for symbols with SubscribeQuotes and
	/// SubscribeStreamingBars and receives QuoteReceived and BarReceived.
	/// </summary>
	public abstract class StreamingDataProvider
	{
		public event Action<Quote> QuoteReceived;
		public event Action<string, int, BarData> BarReceived;

		public IDataHost DataHost { get; private set; }
		public IConnectionStatus ConnectionStatus { get; private set; }

		public virtual void Initialize(IDataHost dataHost)
		{
			DataHost = dataHost;
		}

		public abstract string FriendlyName { get; }
		public abstract string Description { get; }
		public abstract Bitmap Glyph { get; }
		public abstract string URL { get; }
		public abstract bool IsConnected { get; }
		public abstract StaticDataProvider GetStaticProvider();

		public virtual bool StreamingAtDisconnect
		{
			get { return false; }
		}

		public virtual bool SupportsStreamingBars
		{
			get { return false; }
		}

		public virtual List<int> StreamingBarIntervals
		{
			get { return new List<int>(); }
		}

		public virtual void ConnectStreaming(IConnectionStatus connStatus)
		{
			ConnectionStatus = connStatus;
		}

		public virtual void DisconnectStreaming(IConnectionStatus connStatus)
		{
			ConnectionStatus = connStatus;
		}

		public void SubscribeQuotes(string symbol)
		{
			Subscribe(symbol);
		}

		public void UnSubscribeQuotes(string symbol)
		{
			UnSubscribe(symbol);
		}

		public void SubscribeStreamingBars(string symbol, int barInterval)
		{
			SubscribeBars(symbol, barInterval);
		}

		public void UnSubscribeStreamingBars(string symbol, int barInterval)
		{
			UnSubscribeBars(symbol, barInterval);
		}

		protected abstract void Subscribe(string symbol);
		protected abstract void UnSubscribe(string symbol);

		protected virtual void SubscribeBars(string symbol, int barInterval)
		{
		}

		protected virtual void UnSubscribeBars(string symbol, int barInterval)
		{
		}

		/// <summary>
		/// The last bar of today's history, compressed to barInterval minutes; null when none.
		/// </summary>
		public virtual BarData GetMostRecentBar(string symbol, int baseInterval, int barInterval)
		{
			return null;
		}

		public void UpdateQuote(Quote q)
		{
			Action<Quote> handler = QuoteReceived;
			if (handler != null)
				handler(q);
		}

		/// <summary>
		/// Passes on the state of a streaming bar; flags names the values the update carried.
		/// </summary>
		public void UpdateStreamingBar(string symbol, int barInterval, double open, double high, double low, double close, double volume, DateTime timestamp, string flags)
		{
			Action<string, int, BarData> handler = BarReceived;
			if (handler != null)
				handler(symbol, barInterval, new BarData { Open = open, High = high, Low = low, Close = close, Volume = volume, Timestamp = timestamp });
		}

		/// <summary>
		/// The provider's report of the server time; the program keeps no clock of it.
		/// </summary>
		protected void Heartbeat(DateTime serverTime)
		{
		}
	}
}
