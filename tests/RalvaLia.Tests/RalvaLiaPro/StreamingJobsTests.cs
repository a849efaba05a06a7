using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using ControlLibrary;
using RalvaLia.DataProviders;
using RalvaLiaPro;
using Xunit;
using static RalvaLia.Tests.TestAccess;

namespace RalvaLia.Tests
{
	/// <summary>
	/// Streaming (P17) driven in the program's domain (made there through ProgramRun.Ui), each step
	/// on the main window's thread. Streaming needs the session the entitlement check refuses to
	/// the program: a step sets it up as the provider tests do, with the code's own request.
	/// </summary>
	public class StreamingRun : MarshalByRefObject
	{
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		static string Texts(IEnumerable items) { return string.Join(" ", items.Cast<object>().Select(i => i is ToolStripItem ? ((ToolStripItem)i).Text : string.Join("|", ((ListViewItem)i).SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)))); }

		static ToolStripItem Item(Form f, string text) { return f.Controls.OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).Single(i => i.Text.StartsWith(text)); }

		// the connection labels, the ticker's on/off label shown and the ticker labels (the status
		// items with a symbol as Tag)
		public string Status()
		{
			return (string)Ui(() => Texts(new[] { "statusStreamingProvider", "statusStreamingStatus", "statusStreamingSymbolsOff", "statusStreamingSymbolsOn" }
				.Select(n => Get<ToolStripItem>(Main, n)).Where(i => i.Available).Concat(Get<StatusStrip>(Main, "status").Items.Cast<ToolStripItem>().Where(i => i.Tag is string))));
		}

		// the symbols the ACTIV gateway stand-in streams (bars as symbol_interval), once it streams
		// those of has and none of hasNot
		public string[] Gateway(string[] has, string[] hasNot)
		{
			string[] roots = null;
			WaitFor(() => (bool)Ui(() =>
			{
				IDictionary subs = Get<IDictionary>(typeof(DratefenACTIVStreamingProvider).GetField("_activClient", Private).GetValue(null), "_subscriptions");
				lock (subs)
					roots = subs.Values.Cast<object>().Select(s => Get<string>(s, "_symbol").Replace("@_", "")).ToArray();
				return !has.Except(roots).Any() && !hasNot.Intersect(roots).Any();
			}));
			return roots;
		}

		// a click on the "(Disconnected)" label (or another item that signs in); the sign-in form it
		// opens is answered as the user demo; the messages shown on the way are returned, each closed
		public string ClickStatus(string item = "statusStreamingStatus")
		{
			bool done = false;
			List<string> seen = new List<string>();
			Main.BeginInvoke(new Action(() => { Get<ToolStripItem>(Main, item).PerformClick(); done = true; }));
			for (int i = 0; !done; i++, Thread.Sleep(100))
			{
				if (i == 300)
					throw new TimeoutException(string.Join("|", seen));
				Ui(() =>
				{
					Form m = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible && x.DialogResult == DialogResult.None);
					if (m is LoginForm)
					{
						m.Controls.OfType<TextBox>().ToList().ForEach(box => box.Text = "demo");
						m.AcceptButton.PerformClick();
					}
					else if (m != null)
					{
						seen.Add(Get<string>(m, "msgbox_text"));
						m.Close();
					}
					return null;
				});
			}
			return string.Join("|", seen);
		}

		// signed out: the provider as logged out, the program's logout path disconnects streaming
		public void SignedOut()
		{
			Ui(() => { MainModule.Instance.AuthProvider.LoggedIn = false; Main.ShowLoggedInState(false); return null; });
		}

		// behind the entitlement check: the session as the provider tests set it up (a sign-in
		// that reached the account list, then the code's own streaming session request), then the
		// status clicked as a user does, until the ticker shows its quotes
		public void Connected()
		{
			if (!MainModule.Instance.StreamingProvider.IsConnected)
			{
				if (DratefenAuthenticationProvider.Instance.AccountList == null)
					ClickStatus();
				MainModule.Instance.AuthProvider.LoggedIn = true;
				new OLTXActivSessionRequest().RunSynchronously();
				ClickStatus();
			}
			WaitFor(() => (bool)Ui(() => Get<ToolStripItem>(Main, "statusStreamingStatus").Text == "(Connected)" &&
				Get<StatusStrip>(Main, "status").Items.Cast<ToolStripItem>().Where(i => i.Tag != null).All(i => i.Text.Any(char.IsDigit))));
		}

		public void Disconnect()
		{
			Ui(() => { MainModule.Instance.StreamingProvider.DisconnectStreaming(Main); return null; });
		}

		public void Setting(string name, string value)
		{
			MainModule.Instance.Settings.Set(name, value);
		}

		// a Quotes window from the New menu (the only one), the symbols typed in with Add, a limit
		// order's alert watched in it
		public void OpenQuotes(string alert, params string[] symbols)
		{
			Ui(() =>
			{
				foreach (QuotesForm f in Main.MdiChildren.OfType<QuotesForm>())
					f.Close();
				Get<ToolStripMenuItem>(Main, "mniNewQuote").PerformClick();
				QuotesForm q = (QuotesForm)Main.ActiveMdiChild;
				foreach (string s in symbols)
				{
					Item(q, "Add").Owner.Items.OfType<ToolStripTextBox>().Single().Text = s;
					Item(q, "Add").PerformClick();
				}
				if (alert != null)
					q.AddAlert(new Alert { Symbol = alert, AlertType = TradeType.Buy, Shares = 100, OrderType = OrderType.Limit, Price = 20 });
				return null;
			});
		}

		// the title of the Quotes window of the mode, its rows once each symbol but ZZTOP has a
		// quote, and its status line once it starts with status
		public string Quotes(AutoTradingMode mode, string status = "Streaming from")
		{
			QuotesForm q = (QuotesForm)Ui(() => Main.GetQuoteForm(mode));
			WaitFor(() => (bool)Ui(() => q.Controls.OfType<ListView>().Single().Items.Cast<ListViewItem>().All(i => i.Text == "ZZTOP" || i.SubItems[1].Text != "") &&
				q.Controls.OfType<StatusStrip>().Single().Items[0].Text.StartsWith(status)));
			return (string)Ui(() => q.Text + " " + Texts(q.Controls.OfType<ListView>().Single().Items) + " " + Texts(q.Controls.OfType<StatusStrip>().Single().Items));
		}

		public void RemoveQuotes(params string[] symbols)
		{
			Ui(() =>
			{
				QuotesForm q = Main.GetQuoteForm(AutoTradingMode.Off);
				foreach (ListViewItem i in q.Controls.OfType<ListView>().Single().Items)
					i.Selected = symbols.Contains(i.Text);
				Item(q, "Remove").PerformClick();
				return null;
			});
		}

		// a new chart of the symbol from the data set (daily; else in 5-minute bars) with the data
		// range ending days ago, its Streaming button clicked: its last bars, the button, the data
		// panel's range text
		public string StreamChart(string symbol, int daysAgo, string dataSet = "Dow 30")
		{
			int count = 0;
			ChartForm cf = (ChartForm)Ui(() =>
			{
				foreach (ChartForm f in Main.MdiChildren.OfType<ChartForm>())
					f.Close();
				Get<BarDataRangeSelecter>(Main, "dataRange").DataRange = new BarDataRange { Range = BarRange.Fixed, StartDate = DateTime.Today.AddDays(-daysAgo - 30), EndDate = DateTime.Today.AddDays(-daysAgo) };
				Main.SelectTreeNode(MainModule.Instance.DataSources.FindDataSource(dataSet), symbol);
				Get<ComboBox>(Get<ScaleSelecter>(Main, "scale"), "cmbScale").SelectedIndex = dataSet == "Dow 30" ? 1 : 0;	// Daily, or Minute (5)
				count = Main.ActiveChartWindow.Bars.Count;	// before streaming: a streamed bar is taken in at once
				((ToolStripSplitButton)Item(Main.ActiveChartWindow, "Streaming")).PerformButtonClick();
				return Main.ActiveChartWindow;
			});
			WaitFor(() => (bool)Ui(() => cf.Bars.Count > count));
			return (string)Ui(() => ChartBars(cf) + " | " + Get<Label>(Get<BarDataRangeSelecter>(Main, "dataRange"), "lblText").Text);
		}

		// a streaming chart of the symbol from a new data set of 5-minute bars: the date and close
		// of its last bar, once they are those of the last bar the provider streamed for it
		public string StreamBars(string symbol)
		{
			BarData streamed = null;
			MainModule.Instance.StreamingProvider.BarReceived += (s, i, b) => { if (s == symbol && i == 5) streamed = b; };
			Ui(() =>
			{
				MainModule.Instance.DataSources.AddDataSource(new DataSource { Name = "5-Minute", Provider = MainModule.Instance.DataSources.FindDataSource("Dow 30").Provider,
					BarDataScale = new BarDataScale(BarScale.Minute, 5), Symbols = new List<string> { symbol } });
				return null;
			});
			StreamChart(symbol, 1, "5-Minute");
			Func<BarData, string> shown = b => b == null ? "" : b.Timestamp.ToString("yyyy-MM-dd HH:mm ") + b.Close;
			Func<string> last = () => { Bars b = Main.ActiveChartWindow.Bars; return shown(new BarData { Timestamp = b.Date[b.Count - 1], Close = b.Close[b.Count - 1] }); };
			WaitFor(() => last() == shown(streamed));
			return (string)Ui(last);
		}

		static string ChartBars(ChartForm cf)
		{
			Bars b = cf.Bars;
			return string.Join(" ", Enumerable.Range(b.Count - 2, 2).Select(i => string.Format("{0:yyyy-MM-dd} {1:N2} {2:N2} {3:N2} {4:N2}", b.Date[i], b.Open[i], b.High[i], b.Low[i], b.Close[i]))) +
				" " + Item(cf, "Streaming").Text + " " + cf.DisconnectedWhileStreaming;
		}

		public string Chart()
		{
			return (string)Ui(() => ChartBars(Main.MdiChildren.OfType<ChartForm>().Single()));
		}
	}

	public class StreamingJobsTests : IClassFixture<ProgramFixture>
	{
		static readonly string[] None = new string[0];
		readonly StreamingRun steps;

		public StreamingJobsTests(ProgramFixture program)
		{
			steps = (StreamingRun)program.Run.Ui(f => new StreamingRun());
		}

		// the stand-in's date: its clock is US Eastern
		static DateTime StandInToday
		{
			get { return TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, "Eastern Standard Time").Date; }
		}

		[Fact]
		public void ConnectingWithoutSessionEndsAtTheEntitlementAndWithItTheTickerShowsItsSymbols()
		{
			steps.SignedOut();
			Assert.Contains("(Disconnected)", steps.Status());
			Assert.StartsWith("Log In failure: RalvaLia Entitlement failed.", steps.ClickStatus());
			Assert.Contains("(Disconnected)", steps.Status());

			steps.Setting("StreamingSymbols", ".SPX,KO");
			steps.Connected();
			Assert.Matches(@"^Northwind Brokerage Streaming Data \(Connected\) Stop Ticker \.SPX [\d,]+\.\d\d \([+-][\d,]+\.\d\d\) KO [\d,]+\.\d\d \([+-][\d,]+\.\d\d\)$", steps.Status());
		}

		[Fact]
		public void LogInFromTheFileMenuEndsAtTheEntitlement()
		{
			steps.SignedOut();
			Assert.StartsWith("RalvaLia Entitlement failed.", steps.ClickStatus("mniLogin"));
		}

		[Fact]
		public void QuotesWindowShowsStreamingQuotesAndItsAlerts()
		{
			steps.Connected();
			steps.OpenQuotes("GE", "IBM", "ZZTOP");
			Assert.Matches(@"^Quotes IBM\|[\d,]+\.\d\d\|.*\| ZZTOP\|\|\|\|\|\| GE\|[\d,]+\.\d\d\|.*\|Buy 100 Limit 20\.00 Streaming from Northwind Brokerage Streaming Data Auto-Trading Off$",
				steps.Quotes(AutoTradingMode.Off));
			// an auto-trading mode has a window of its own
			Assert.Matches(@"^Quotes \(Auto-Trading: Stage\) +Streaming from", steps.Quotes(AutoTradingMode.Stage));
		}

		[Fact]
		public void RemovingASymbolStopsItsStreamUnlessTheTickerHoldsIt()
		{
			steps.Connected();
			steps.OpenQuotes(null, "PEP", ".SPX");
			steps.Gateway(new[] { "PEP", ".SPX" }, None);
			steps.RemoveQuotes("PEP", ".SPX");
			Assert.Contains(".SPX", steps.Gateway(None, new[] { "PEP" }));
		}

		[Fact]
		public void StreamingChartTakesTheQuoteAsItsNewLastBar()
		{
			steps.Connected();
			Match m = Regex.Match(steps.StreamChart("MSFT", 20), @"^\S+ [\d.,]+ [\d.,]+ [\d.,]+ [\d.,]+ (\S+) ([\d.,]+) \2 \2 \2 Streaming: On False \| .*\(streaming\)$");
			Assert.True(m.Success);
			// a first snapshot has the last trading day's date, a streamed quote this machine's date
			Assert.InRange(DateTime.Parse(m.Groups[1].Value), StandInToday.AddDays(-5), DateTime.Today);
		}

		[Fact]
		public void AMinuteStreamingChartTakesTheStreamedBarAsItsLastBar()
		{
			steps.Connected();
			// the bar's end time of day arrives alone: the program dates it on this machine's date
			Assert.InRange(DateTime.Parse(steps.StreamBars("AA").Substring(0, 16)), DateTime.Today, DateTime.Today.AddDays(1));
			steps.Gateway(new[] { "AA_5" }, new[] { "AA" });
		}

		[Fact]
		public void DisconnectStopsStreamingEverywhereAndReconnectResumesIt()
		{
			steps.Connected();
			steps.StreamChart("KO", 10);
			steps.OpenQuotes(null, "IBM");
			steps.Quotes(AutoTradingMode.Off);
			steps.Disconnect();
			Assert.EndsWith("Streaming: Off True", steps.Chart());
			Assert.Contains("(Disconnected)", steps.Status());
			steps.Quotes(AutoTradingMode.Off, "Streaming not connected");
			Assert.Empty(steps.Gateway(None, None));

			Assert.Equal("", steps.ClickStatus());
			steps.Connected();
			Assert.EndsWith("Streaming: On False", steps.Chart());
			steps.Quotes(AutoTradingMode.Off);
			steps.Gateway(new[] { "IBM", "KO" }, None);
		}
	}
}
