using System;
using System.Windows.Forms;
using RalvaLia;

namespace RalvaLiaPro
{
	public partial class ChartForm
	{
		// Streaming mode: the streaming quotes of the chart's symbol update its last bar, or open
		// the next bar once a quote's time is past the last one. The status bar's Streaming button
		// turns it on or off for the window, its menu for all charts.
		private readonly StreamingQuoteManager streamingQuotes = new StreamingQuoteManager();
		private ToolStripSplitButton btnStreaming;
		private Timer timerStreaming;
		private string streamingSymbol;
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

		// Subscribes the symbol of the bars shown, and puts a fresh quote into the bars.
		private void StreamQuotes()
		{
			if (bars == null || bars.Count == 0)
				return;
			if (streamingSymbol != bars.Symbol)
			{
				StopStreaming();
				streamingQuotes.Provider = MainModule.Instance.StreamingProvider;
				streamingSymbol = bars.Symbol;
				streamingQuotes.Subscribe(streamingSymbol);
			}
			Quote q;
			if (streamingQuotes.FreshQuoteReady && (q = streamingQuotes.GetLastQuote(streamingSymbol)) != null && UpdateLastBar(q))
			{
				UpdateTitle();
				RefreshChart();
			}
		}

		private void StopStreaming()
		{
			if (streamingSymbol != null)
				streamingQuotes.Unsubscribe(streamingSymbol);
			streamingSymbol = null;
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
			if (q.Price <= 0 || date < bars.Date[last])
				return false;
			if (date > bars.Date[last])
				bars.Add(date, q.Price, q.Price, q.Price, q.Price, 0);
			else
			{
				bars.Close[last] = q.Price;
				bars.High[last] = Math.Max(bars.High[last], q.Price);
				bars.Low[last] = Math.Min(bars.Low[last], q.Price);
			}
			return true;
		}
	}
}
