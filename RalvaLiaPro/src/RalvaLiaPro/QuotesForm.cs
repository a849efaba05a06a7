using System;
using System.Windows.Forms;
using RalvaLia;

namespace RalvaLiaPro
{
	/// <summary>
	/// A quotes window: symbols with their last streaming quote, and the alert added for each shown
	/// in its row; the title shows the auto-trading mode set on it.
	/// </summary>
	public partial class QuotesForm : ListWindow
	{
		private readonly StreamingQuoteManager quotes = new StreamingQuoteManager();
		private readonly ToolStripTextBox txtSymbol;
		private readonly ToolStripStatusLabel statusAutoTrading;
		private readonly Timer timer;
		private AutoTradingMode autoTradingMode;

		public QuotesForm()
			: base("Quotes", "Symbol", "Last", "Bid", "Ask", "Change", "Time", "Alert")
		{
			txtSymbol = new ToolStripTextBox { ToolTipText = "Symbol to add" };
			// Mono lays out a tool strip's text box with no width unless it has a minimum one
			txtSymbol.TextBox.MinimumSize = new System.Drawing.Size(80, 0);
			txtSymbol.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) AddSymbol(); };
			toolbar.Items.AddRange(new ToolStripItem[] { new ToolStripLabel("Symbol:"), txtSymbol, new ToolStripButton("Add", null, (s, e) => AddSymbol()),
				new ToolStripButton("Remove", null, (s, e) => RemoveSelected()) });
			toolbar.Visible = true;
			statusAutoTrading = new ToolStripStatusLabel();
			statusText.Owner.Items.Add(statusAutoTrading);
			timer = new Timer { Interval = 1000 };
			timer.Tick += (s, e) => { ShowConnection(); if (quotes.FreshQuoteReady) ShowQuotes(); };
			Load += delegate
			{
				if (MyMainForm != null)
				{
					MyMainForm.ItemAdded(this);
					MyMainForm.ItemChanged(this);
				}
				Connect(false);
				ShowAutoTradingState(MainModule.Instance.AutoTradingEnabled);
				timer.Start();
			};
			FormClosed += delegate
			{
				timer.Stop();
				foreach (ListViewItem item in list.Items)
					quotes.Unsubscribe(item.Text);
				if (MyMainForm != null)
					MyMainForm.ItemRemoved(this);
			};
		}

		public AutoTradingMode AutoTradingMode
		{
			get { return autoTradingMode; }
			set
			{
				autoTradingMode = value;
				Text = value == AutoTradingMode.Off ? "Quotes" : "Quotes (Auto-Trading: " + value + ")";
				if (IsHandleCreated && MyMainForm != null)
					MyMainForm.ItemChanged(this);
			}
		}

		public void ShowAutoTradingState(AutoTradingMode mode)
		{
			statusAutoTrading.Text = "Auto-Trading " + (mode == AutoTradingMode.Off ? "Off" : "On");
		}

		/// <summary>
		/// Subscribes the window's symbols with the streaming provider, again after a reconnect.
		/// </summary>
		public void Connect(bool reconnect)
		{
			quotes.Provider = MainModule.Instance.StreamingProvider;
			if (reconnect)
				quotes.Resubscribe();
			ShowConnection();
		}

		private void ShowConnection()
		{
			statusText.Text = quotes.IsConnected ? "Streaming from " + quotes.Provider.FriendlyName : "Streaming not connected";
		}

		/// <summary>
		/// Watches the alert: its symbol's row shows it.
		/// </summary>
		public void AddAlert(Alert alert)
		{
			ListViewItem item = Row(alert.Symbol);
			item.Tag = alert;
			item.SubItems[6].Text = alert.AlertType + " " + alert.Shares.ToString("N0") + " " + alert.OrderType +
				(alert.OrderType == OrderType.Market ? "" : " " + alert.Price.ToString("N2"));
		}

		private void AddSymbol()
		{
			string symbol = txtSymbol.Text.Trim().ToUpperInvariant();
			if (symbol != "")
				Row(symbol);
			txtSymbol.Text = "";
		}

		private void RemoveSelected()
		{
			foreach (ListViewItem item in list.SelectedItems)
			{
				quotes.Unsubscribe(item.Text);
				list.Items.Remove(item);
			}
		}

		// The symbol's row, added and subscribed when new.
		private ListViewItem Row(string symbol)
		{
			foreach (ListViewItem item in list.Items)
				if (item.Text == symbol)
					return item;
			quotes.Subscribe(symbol);
			return AddRow(null, symbol, "", "", "", "", "", "");
		}

		private void ShowQuotes()
		{
			foreach (ListViewItem item in list.Items)
			{
				Quote q = quotes.GetLastQuote(item.Text);
				if (q == null)
					continue;
				item.SubItems[1].Text = q.Price.ToString("N2");
				item.SubItems[2].Text = q.Bid.ToString("N2");
				item.SubItems[3].Text = q.Ask.ToString("N2");
				item.SubItems[4].Text = q.PreviousClose == 0 ? "" : (q.Price - q.PreviousClose).ToString("+0.00;-0.00;0.00");
				item.SubItems[5].Text = q.TimeStamp == DateTime.MinValue ? "" : q.TimeStamp.ToLongTimeString();
			}
		}
	}
}
