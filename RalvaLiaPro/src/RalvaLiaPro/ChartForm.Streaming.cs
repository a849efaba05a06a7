using System;
using System.Windows.Forms;
using RalvaLia;

namespace RalvaLiaPro
{
	public partial class ChartForm
	{
		// Streaming mode: the streaming quotes of the chart's symbol update its last bar, or open
		// the next bar once a quote's time is past the last one; a minute scale whose interval the
		// provider streams takes its streamed bars instead. The status bar's Streaming button
		// turns it on or off for the window, its menu for all charts.
		private readonly StreamingQuoteManager streamingQuotes = new StreamingQuoteManager();
		private ToolStripSplitButton btnStreaming;
		private Timer timerStreaming;
		private string streamingSymbol;
		private int streamingBarInterval;	// 0 while the chart takes quotes
		private BarData streamedBar;	// the last bar streamed, taken in at the next tick
		private bool isStreaming;

		public bool DisconnectedWhileStreaming { get; private set; }

		private void InitializeStreaming()
		{
			btnStreaming = new ToolStripSplitButton("Streaming: Off") { ToolTipText = "Update the last bar from streaming quotes" };
			btnStreaming.ButtonClick += (s, e) =>
			{
				IsStreaming = !IsStreaming;
				if (MyMainForm != null && MyMainForm.ActiveChartWindow == this)
				{
					MyMainForm.SynchDataRangeControl(this);
					MyMainForm.EnableSliders();
				}
			};
			btnStreaming.DropDownItems.Add("Stream All Charts", null, (s, e) => MyMainForm?.SetStreamingGlobal(true));
			btnStreaming.DropDownItems.Add("Stop All Charts", null, (s, e) => MyMainForm?.SetStreamingGlobal(false));
			statusBar.Items.Add(btnStreaming);
			timerStreaming = new Timer(components) { Interval = 1000 };
			timerStreaming.Tick += (s, e) => StreamQuotes();
			FormClosed += (s, e) => IsStreaming = false;
		}

		public bool IsStreaming
		{
			get { return isStreaming; }
			set
			{
				isStreaming = value;
				btnStreaming.Text = value ? "Streaming: On" : "Streaming: Off";
				timerStreaming.Enabled = value;
				if (value)
					StreamQuotes();
				else
					StopStreaming();
			}
		}

		/// <summary>
		/// Before the window loads other bars: the next quotes are asked for the bars loaded.
		/// </summary>
		public void ResetStreaming()
		{
			DisconnectedWhileStreaming = false;
			StopStreaming();
		}

		public void Connect(bool reconnect)
		{
			if (DisconnectedWhileStreaming)
				IsStreaming = true;
			DisconnectedWhileStreaming = false;
		}

		public void Disconnect()
		{
			DisconnectedWhileStreaming = IsStreaming;
		}

		// Subscribes the symbol of the bars shown, its bars (starting from the current one) or its
		// quotes, and puts the bar or fresh quote that came in into the bars.
		private void StreamQuotes()
		{
			if (bars == null || bars.Count == 0)
				return;
			if (streamingSymbol != bars.Symbol)
			{
				StopStreaming();
				StreamingDataProvider provider = streamingQuotes.Provider = MainModule.Instance.StreamingProvider;
				streamingSymbol = bars.Symbol;
				streamingBarInterval = bars.Scale == BarScale.Minute && provider.SupportsStreamingBars && provider.StreamingBarIntervals.Contains(bars.BarInterval) ? bars.BarInterval : 0;
				if (streamingBarInterval == 0)
					streamingQuotes.Subscribe(streamingSymbol);
				else
				{
					streamedBar = provider.GetMostRecentBar(streamingSymbol, streamingBarInterval, streamingBarInterval);
					provider.BarReceived += BarReceived;
					streamingQuotes.SubscribeBars(streamingSymbol, streamingBarInterval);
				}
			}
			BarData bar = System.Threading.Interlocked.Exchange(ref streamedBar, null);
			Quote q;
			if (bar != null ? UpdateLastBar(bar.Timestamp, bar.Open, bar.High, bar.Low, bar.Close, bar.Volume)
				: streamingQuotes.FreshQuoteReady && (q = streamingQuotes.GetLastQuote(streamingSymbol)) != null && UpdateLastBar(q))
			{
				UpdateTitle();
				RefreshChart();
			}
		}

		private void StopStreaming()
		{
			if (streamingSymbol != null && streamingBarInterval > 0)
			{
				streamingQuotes.Provider.BarReceived -= BarReceived;
				streamingQuotes.UnsubscribeBars(streamingSymbol, streamingBarInterval);
			}
			else if (streamingSymbol != null)
				streamingQuotes.Unsubscribe(streamingSymbol);
			streamingSymbol = null;
		}

		// on the provider's thread
		private void BarReceived(string symbol, int interval, BarData bar)
		{
			if (symbol == streamingSymbol && interval == streamingBarInterval)
				streamedBar = bar;
		}

		// The quote's price closes the last bar, or opens a new one when the quote's day (minute
		// bars: the end of its interval) is past the last bar's; a quote older than the last bar
		// is left out. Bars of other scales take the price into the last bar.
		private bool UpdateLastBar(Quote q)
		{
			int last = bars.Count - 1;
			DateTime time = q.TimeStamp == DateTime.MinValue ? DateTime.Now : q.TimeStamp;
			int interval = Math.Max(1, bars.BarInterval);
			DateTime date = bars.Scale == BarScale.Minute ? time.Date.AddMinutes(Math.Ceiling(time.TimeOfDay.TotalMinutes / interval) * interval)
				: bars.Scale == BarScale.Daily ? time.Date : bars.Date[last];
			return UpdateLastBar(date, q.Price, q.Price, q.Price, q.Price, 0);
		}

		// A bar of the last bar's date closes it and widens its range and volume, a later one
		// follows it; an earlier one, or one without a price, is left out.
		private bool UpdateLastBar(DateTime date, double open, double high, double low, double close, double volume)
		{
			int last = bars.Count - 1;
			if (close <= 0 || date < bars.Date[last])
				return false;
			if (date > bars.Date[last])
				bars.Add(date, open, high, low, close, volume);
			else
			{
				bars.Close[last] = close;
				bars.High[last] = Math.Max(bars.High[last], high);
				bars.Low[last] = Math.Min(bars.Low[last], low);
				bars.Volume[last] = Math.Max(bars.Volume[last], volume);
			}
			return true;
		}
	}
}
