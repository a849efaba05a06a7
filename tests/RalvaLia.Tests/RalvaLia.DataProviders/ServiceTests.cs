/*
 * Integration tests that drive the program's sign-in, market data, broker, streaming, research and
 * data-page providers against a local stub server whose port and folder come from environment
 * variables. ServiceHost records the settings and order updates the providers report. Service
 * signs in once and keeps that session for every test, running all window work on one STA thread
 * with a message loop, which OnUi reaches through Invoke. Service.Start must run before anything
 * reads Service.Host or Service.Auth, and BrokerTests keeps one broker built on that session. The
 * research tests instead build their own Host with a temporary folder and on-demand downloads off.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Dratefen.Components;
using RalvaLia;
using RalvaLia.DataProviders;
using RalvaLia.Extensions;
using Xunit;
using static RalvaLia.Tests.TestAccess;
using Activ = ActivFinancial.ContentPlatform.ContentGatewayApi;
using ActivFields = ActivFinancial.Middleware.FieldTypes;

namespace RalvaLia.Tests
{
	/// <summary>
	/// The program's side of the providers: settings, menus, order updates, connection.
	/// </summary>
	class ServiceHost : IDataHost, IAuthenticationHost, ISettingsHost, IBrokerHost, IConnectionStatus
	{
		/// <summary>
		/// Backs Get and Set; the sign-in test reads the "MC" key that the sign-in writes here.
		/// </summary>
		public readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
		/// <summary>
		/// Each entry is the order id, a space, the status name, a space and the message, so a
		/// search for the id followed by a space cannot match a longer id.
		/// </summary>
		public readonly List<string> Updates = new List<string>();
		/// <summary>
		/// Set by Connect and cleared by Disconnect; the streaming tests wait on it and assert on
		/// it.
		/// </summary>
		public bool Connected;

		public ISettingsHost SettingsHost { get { return this; } }
		public AuthenticationProvider AuthProvider { get { return DratefenAuthenticationProvider.Instance; } }
		public bool OnDemandUpdateEnabled { get { return true; } }
		public IEnumerable<DataSource> DataSources { get { return new DataSource[0]; } }
		public string BaseDataFolder { get { return Application.UserAppDataPath + "\\Data"; } }
		public void DeleteSymbolFromDataSets(string symbol, StaticDataProvider provider) { }
		public void AddMenuItem(string text, string parentText, string afterText, ClickMenuItem handler) { }
		public void AddMenuItem(string text, string parentText, string afterText, ClickMenuItem handler, System.Drawing.Image image) { }
		public void AddWorkspaceMenuItem(string text) { }
		/// <summary>
		/// A key that was never set gives back the caller's default.
		/// </summary>
		public string Get(string key, string defaultValue) { string v; return Settings.TryGetValue(key, out v) ? v : defaultValue; }
		public void Set(string key, string value) { Settings[key] = value; }
		public void Connect(bool reconnect) { Connected = true; }
		public void Disconnect() { Connected = false; }
		public IEnumerable<Order> GetOrders(Account account) { return new Order[0]; }

		public void OrderStatusUpdate(string orderId, OrderStatus status, DateTime time, double fillPrice, double fillQty, double commission, string message)
		{
			// Providers may report from other threads, so every writer and the reader in Update
			// take the same lock on the list.
			lock (Updates)
				Updates.Add(orderId + " " + status + " " + message);
		}

		public void OrderStatusUpdate(string orderId, OrderStatus status, DateTime time, double fillPrice, double fillQty, double commission, string message, int ahf)
		{
			// Drops the extra int and records the update as the shorter overload does.
			OrderStatusUpdate(orderId, status, time, fillPrice, fillQty, commission, message);
		}

		/// <summary>
		/// The last order update that holds the text, waiting for one.
		/// </summary>
		public string Update(string text)
		{
			// Captured by the predicate, so the match found when the wait ends is the one
			// returned.
			string found = null;
			// The scan runs under the list's lock so a concurrent Add cannot change it mid-scan;
			// LastOrDefault takes the newest match, so a later status for the same order wins over
			// an earlier one.
			WaitFor(() => { lock (Updates) found = Updates.LastOrDefault(u => u.Contains(text)); return found != null; });
			return found;
		}
	}

	/// <summary>
	/// One signed-in session for all service tests, on one thread that runs the program's message
	/// loop (the main window's thread). Any sign-in form opened there is filled in and sent as a
	/// user would, with the stand-in's user demo.
	/// </summary>
	static class Service
	{
		/// <summary>
		/// The hidden form whose thread runs the message loop; created only once, by the first OnUi
		/// call.
		/// </summary>
		static Form _main;
		public static ServiceHost Host;
		/// <summary>
		/// Set by Start; a non-null value is what makes later Start calls return at once.
		/// </summary>
		public static DratefenAuthenticationProvider Auth;
		public static bool Authenticated;
		/// <summary>
		/// The message Authenticate returned through its ref argument.
		/// </summary>
		public static string Message;

		/// <summary>
		/// Runs requests whose prices must agree within one minute of the stand-in's clock (its
		/// prices move each minute in market hours): late in a minute it waits for the next first.
		/// </summary>
		public static void InOneMinute(Action requests)
		{
			// From second 45 on it sleeps to the next minute: at second 50 it sleeps (60 - 50) *
			// 1000 = 10000 ms, so the requests start near the top of a minute.
			if (DateTime.UtcNow.Second >= 45)
				Thread.Sleep((60 - DateTime.UtcNow.Second) * 1000);
			// Whole minutes counted in ticks; the requests pass only if this count is unchanged
			// after them, which leaves at least about 15 seconds when starting at second 44.
			long minute = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMinute;
			requests();
			Assert.True(minute == DateTime.UtcNow.Ticks / TimeSpan.TicksPerMinute, "the requests took over 15 seconds");
		}

		/// <summary>
		/// Runs on every timer tick on the UI thread; only visible login forms whose DialogResult
		/// is still None are touched, so a form already answered is not sent twice.
		/// </summary>
		static void SignInForms(object sender, EventArgs e)
		{
			// The ToList snapshot keeps the loop valid when clicking closes a form and OpenForms
			// changes.
			foreach (LoginForm login in Application.OpenForms.OfType<LoginForm>().Where(f => f.Visible && f.DialogResult == DialogResult.None).ToList())
			{
				// Only the form's direct TextBox children are filled, each with "demo".
				login.Controls.OfType<TextBox>().ToList().ForEach(box => box.Text = "demo");
				((Button)login.AcceptButton).PerformClick();
			}
		}

		public static T OnUi<T>(Func<T> call)
		{
			// two threads may ask first at once (a test waits on the UI while a task uses it)
			lock (typeof(Service))
				if (_main == null)
				{
					// Keeps the caller from using _main before its handle exists on the new
					// thread.
					var ready = new ManualResetEvent(false);
					var thread = new Thread(() =>
					{
						_main = new Form();
						// Reading Handle forces the window handle to be created, which Invoke from
						// other threads needs.
						_main.Handle.ToInt64();
						// A Windows Forms timer ticks through this thread's message loop, so
						// SignInForms always runs on the UI thread every 100 ms.
						var timer = new System.Windows.Forms.Timer { Interval = 100 };
						timer.Tick += SignInForms;
						timer.Start();
						ready.Set();
						// Runs the loop with no main form; IsBackground lets the test process end
						// while it still runs.
						Application.Run();
					}) { IsBackground = true };
					// Windows Forms needs a single-threaded apartment.
					thread.SetApartmentState(ApartmentState.STA);
					thread.Start();
					ready.WaitOne();
					// Set only after ready, so _main is already built when the provider is given
					// it.
					AuthenticationProvider.MainControl = _main;
				}
			T result = default(T);
			Exception error = null;
			// Invoke blocks until the call has run on the UI thread; an exception there is caught
			// and kept rather than lost on that thread.
			_main.Invoke(new Action(() =>
			{
				try { result = call(); }
				catch (Exception e) { error = e; }
			}));
			// Rethrown on the caller's thread with the same message and the original as inner
			// exception.
			if (error != null)
				throw new Exception(error.Message, error);
			return result;
		}

		/// <summary>
		/// Shows the control in a window on the main window's thread.
		/// </summary>
		public static T Show<T>(Func<T> create) where T : Control
		{
			// Each call makes a new form shown modelessly, which stays open; only the created
			// control is returned.
			return OnUi(() => { T control = create(); Form form = new Form(); form.Controls.Add(control); form.Show(); return control; });
		}

		/// <summary>
		/// Signs in through the provider's own Authenticate, which ends at the entitlement check,
		/// then opens the session that check guards with the code's own requests and members.
		/// </summary>
		public static void Start()
		{
			if (Auth != null)
				return;
			OnUi(() =>
			{
				Host = new ServiceHost();
				Auth = new DratefenAuthenticationProvider();
				Auth.PreInitialize();
				Auth.Initialize(Host, Host);
				// Passed by reference to Authenticate, which may change them; days starts at 5.
				int days = 5;
				string msg = "";
				Authenticated = Auth.Authenticate(ref days, ref msg);
				Message = msg;
				// Forced on because the sign-in test expects Authenticate to fail at the
				// entitlement check, and the requests below and every later test need a signed-in
				// session.
				Auth.LoggedIn = true;
				// Positions for the signed-in accounts are fetched first, then the streaming
				// session, whose id the sign-in test expects to be non-empty afterward.
				Assert.True(new OLTXPositionsRequest(Auth.AccountList).RunSynchronously());
				Assert.True(new OLTXActivSessionRequest().RunSynchronously());
				return 0;
			});
		}

		/// <summary>
		/// A call straight to the stand-in server's test-only API.
		/// </summary>
		public static string Stub(string call)
		{
			// The address is the loopback host, the port from STUB_PORT and the path under
			// /_stub/; Proxy is null so the request goes straight to the local server.
			var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + Environment.GetEnvironmentVariable("STUB_PORT") + "/_stub/" + call);
			request.Proxy = null;
			using (var reader = new System.IO.StreamReader(request.GetResponse().GetResponseStream()))
				return reader.ReadToEnd();
		}
	}

	public class SignInTests
	{
		[Fact]
		public void SignInReachesTheAccountListAndIsRefusedAtTheEntitlement()
		{
			Service.Start();
			// The session itself stays usable: the rest checks the account list, cookies, the
			// saved MC setting and the streaming session id.
			Assert.False(Service.Authenticated);
			Assert.StartsWith("RalvaLia Entitlement failed.", Service.Message);
			Assert.Equal("true", Service.Auth.GetUserInformation("RTQ"));
			Assert.Equal(2, Service.Auth.AccountList.Count);
			Assert.True(Service.Auth.AccountList[0].HasMarginAgreement);
			Assert.Contains(Service.Auth.LoginCookies.Cast<Cookie>(), c => c.Name == "SC");
			Assert.Equal(RoadRunner.CookieMC.Value, Service.Host.Get("MC", ""));
			Assert.False(string.IsNullOrEmpty(DratefenACTIVStreamingProvider.SessionID));
		}

		[Fact]
		public void SignInKeepsTheFormsCookiesWhenTheCookieStoreHasNone()
		{
			Service.Start();
			// The cookie store's text is kept so the finally block can put it back.
			string store = Path.Combine(Environment.GetEnvironmentVariable("RALVALIA_STUB_DIR"), "cookies.txt"), kept = File.ReadAllText(store);
			// The session's container is kept because SaveCookies replaces the provider's cookies.
			CookieContainer session = Service.Auth.LoginCookieContainer;
			LoginForm form = Service.OnUi(() => new LoginForm());
			form.Cookies.Add(new Cookie("SC", "formsession", "/", "login.brokerage.example"));
			// Empties the store so SaveCookies finds no cookies there and only the form's SC
			// cookie can supply the value.
			File.WriteAllText(store, "");
			try
			{
				// SaveCookies is not public, so it is reached by reflection on the shared provider
				// with the form as its one argument.
				typeof(DratefenAuthenticationProvider).GetMethod("SaveCookies", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Service.Auth, new object[] { form });
				Assert.Equal("formsession", Service.Auth.LoginCookies["SC"].Value);
			}
			finally
			{
				File.WriteAllText(store, kept);
				Service.Auth.LoginCookieContainer = session;
			}
		}
	}

	public class ExtensionUpdateTests
	{
		[Fact]
		public void APublishedNewerExtensionIsDownloadedAndInstalledAtTheNextStart()
		{
			// The test assembly's own file is copied in as ZExt.dll so an installed extension of
			// that name exists for the check.
			string folder = Path.Combine(Application.UserAppDataPath, "Extensions"), file = Path.Combine(folder, "ZExt.dll");
			Directory.CreateDirectory(folder);
			File.Copy(typeof(ExtensionManager).Assembly.Location, file, true);
			try
			{
				// Tells the stub server that version 99.0 of ZExt.dll is published.
				Service.Stub("publish?product=ZExt.dll&version=99.0");
				// Run from a task because CheckForUpdates shows a modal box on the UI thread; the
				// modal loop still handles the test thread's OnUi calls below, which find and
				// close the box.
				Task check = Task.Run(() => Service.OnUi(() => { new ExtensionManager().CheckForUpdates(null); return 0; }));
				string told = null;
				WaitFor(() => (told = Service.OnUi(() =>
				{
					// The box is found by its type's name and closed; its text is read from its
					// non-public msgbox_text member.
					Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
					box?.Close();
					return box == null ? null : Get<string>(box, "msgbox_text");
				})) != null);
				// Only after the box is closed can CheckForUpdates return and the task end.
				check.Wait();
				Assert.EndsWith("at the next start:\nZExt.dll 99.0", told);
				// The download is expected in a Pending subfolder at 300002 bytes, before anything
				// is installed.
				Assert.Equal(300002, new FileInfo(Path.Combine(folder, "Pending", "ZExt.dll")).Length);
				// A fresh provider's PreInitialize is expected to move the pending file over the
				// installed one and leave Pending empty.
				new DratefenAuthenticationProvider().PreInitialize();
				Assert.Empty(Directory.GetFiles(Path.Combine(folder, "Pending")));
				Assert.Equal(300002, new FileInfo(file).Length);
			}
			finally
			{
				// Removes the whole Extensions folder, copied and downloaded files included,
				// whether or not the asserts passed.
				Directory.Delete(folder, true);
			}
		}
	}

	public class MarketDataTests
	{
		[Fact]
		public void HistorySymbolInfoAndQuoteComeFromTheQuoteService()
		{
			Service.Start();
			RoadRunner rr = new RoadRunner { Scale = BarScale.Daily, StartDate = new DateTime(2024, 1, 2), EndDate = new DateTime(2024, 1, 31) };
			// The symbol is asked for in lower case; the bars come back named in upper case.
			Bars daily = rr.RequestHistoricalData("msft");
			Assert.Equal("MSFT", daily.Symbol);
			Assert.Equal(22, daily.Count);
			Assert.Equal(new DateTime(2024, 1, 31), daily.Date[21]);
			// a later symbol whose reply has no closes gets no bars of the one before
			Assert.Equal(new[] { 22, 0 }, rr.RequestHistoricalDataMulti("MSFT", "IBM-NC").Select(b => b.Count));

			rr = new RoadRunner { Scale = BarScale.Minute, BarInterval = 5, StartDate = new DateTime(2024, 1, 3), EndDate = new DateTime(2024, 1, 3, 23, 0, 0) };
			Bars minutes = rr.RequestHistoricalData("MSFT");
			// The first 5-minute bar of the day is expected stamped 9:35.
			Assert.Equal(new DateTime(2024, 1, 3, 9, 35, 0), minutes.Date[0]);

			List<SymbolInfo> info = rr.GetSymbolInfo(new[] { "MSFT", "VFINX" });
			Assert.Equal(SecurityType.Mutual, info.Single(i => i.Symbol == "VFINX").SecurityType);

			Quote q = null;
			Bars recent = null;
			// The quote and the recent daily bars are requested within one minute so both reflect
			// the same prices.
			Service.InOneMinute(() =>
			{
				q = rr.GetQuote("MSFT", true);
				recent = new RoadRunner { Scale = BarScale.Daily, StartDate = DateTime.Today.AddDays(-10), EndDate = DateTime.Today }.RequestHistoricalData("MSFT");
			});
			// The quote's price must equal the last daily close and its previous close the close
			// before it.
			Assert.Equal(recent.Close[recent.Count - 1], q.Price);
			Assert.Equal(recent.Close[recent.Count - 2], q.PreviousClose);
		}
	}

	public class BrokerTests
	{
		/// <summary>
		/// One broker shared by every test in the class, built by Broker on first use.
		/// </summary>
		static DratefenBrokerProvider _broker;

		static DratefenBrokerProvider Broker()
		{
			Service.Start();
			if (_broker == null)
				_broker = Service.OnUi(() => { var b = new DratefenBrokerProvider(); b.Initialize(Service.Host, Service.Auth); b.RequestUpdates(); return b; });
			return _broker;
		}

		static Order Make(Account account, TradeType action, OrderType type, double shares, double price, string symbol = "IBM")
		{
			// The "W" plus 32 hex digits keeps each order id unique; the trade type follows the
			// account's margin agreement.
			return new Order { OrderID = "W" + Guid.NewGuid().ToString("N"), Symbol = symbol, Account = account.AccountNumber, AccountTradeType = account.HasMarginAgreement ? "Margin" : "Cash",
				AlertType = action, OrderType = type, Shares = shares, Price = price, TIF = "Day", Route = "Auto" };
		}

		/// <summary>
		/// Places the orders and returns the update each got: the server's order number replaces
		/// the program's own before the update is sent.
		/// </summary>
		static string[] Place(params Order[] orders)
		{
			// The original ids are kept because placing replaces each order's OrderID with the
			// server's order number.
			string[] ids = orders.Select(o => o.OrderID).ToArray();
			Broker().PlaceOrder(orders.ToList());
			// The wait ends only once every order carries an id that is none of the originals.
			WaitFor(() => orders.All(o => !ids.Contains(o.OrderID)));
			// The trailing space limits the match to this exact order number.
			return orders.Select(o => Service.Host.Update(o.OrderID + " ")).ToArray();
		}

		static string Poll(Order order)
		{
			// Only updates added after this count show the answer to this poll.
			int count = Service.Host.Updates.Count;
			Broker().RequestOrderStatusUpdatesForOrders(new List<Order> { order });
			WaitFor(() => Service.Host.Updates.Skip(count).Any(u => u.StartsWith(order.OrderID + " ")));
			return Service.Host.Update(order.OrderID + " ");
		}

		[Fact]
		public void AccountsOrdersAndTheirStatusGoThroughTheTradingService()
		{
			DratefenBrokerProvider broker = Broker();
			Account margin = Service.Auth.AccountList[0];
			// The margin account is expected after "Paper Account" in the broker's list.
			Assert.Equal(new[] { "Paper Account", margin.AccountNumber }, broker.Accounts.Select(a => a.AccountNumber).Where(n => n == margin.AccountNumber || n.StartsWith("Paper")));
			broker.RequestBalanceUpdate(margin);
			Assert.True(margin.AvailableCash > 0);

			Order buy = Make(margin, TradeType.Buy, OrderType.Market, 100, 0);
			string placed = Place(buy)[0];
			// The reported order number must be the same as the id the order now carries.
			Assert.Equal(buy.OrderID + " Submitted Order Active - Order Number: " + buy.OrderID, placed);
			Assert.Contains(" FullyExecuted ", Poll(buy));
			broker.UpdateAccount(margin.AccountNumber);
			Assert.Equal(100, margin.Positions.Single(p => p.Symbol == "IBM").Quantity);

			double price = broker.GetQuote("IBM").Price;
			// A limit at twice the price and a stop at half, so neither fills at once.
			Order target = Make(margin, TradeType.Sell, OrderType.Limit, 100, price * 2), stop = Make(margin, TradeType.Sell, OrderType.Stop, 100, price / 2);
			Assert.All(Place(target, stop), u => Assert.Contains("Submitted Order Active", u));
			Assert.Equal("ConditionalOrderType:O", target.BrokerTag);
			broker.CancelOrder(target);
			// Waits for the target's CancelPending; the test then expects the stop to end
			// Cancelled as well.
			Service.Host.Update(target.OrderID + " CancelPending");
			Assert.Contains(" Cancelled ", Poll(stop));
		}

		[Fact]
		public void ARefusedCancelComesBackWithTheServersReason()
		{
			// A cash account that is not the paper account.
			Account cash = Broker().Accounts.First(a => !a.HasMarginAgreement && !a.IsPaperAccount);
			Order buy = Make(cash, TradeType.Buy, OrderType.Market, 1, 0, "MSFT");
			Place(buy);
			Broker().CancelOrder(buy);
			Assert.EndsWith("Submitted Error(s): Order " + buy.OrderID + " cannot be cancelled: it is filled", Service.Host.Update(buy.OrderID + " Submitted Error"));
		}

		[Fact]
		public void ARefusedReplaceConfirmComesBackWithTheServersReason()
		{
			Account margin = Broker().Accounts.First(a => a.HasMarginAgreement);
			Order old = Make(margin, TradeType.Buy, OrderType.Limit, 1, 1, "KO"), replacement = Make(margin, TradeType.Buy, OrderType.Limit, 1, 2, "KO");
			Place(old);
			// The private response handler is bound to the shared broker as the request's
			// callback, so the confirm's answer is handled as the broker's own would be.
			var handler = typeof(DratefenBrokerProvider).GetMethod("receiveCancelReplaceResponse", BindingFlags.NonPublic | BindingFlags.Instance);
			new OLTXReplaceConfirmRequest(old, replacement).RunAsynchronously((OLTXRequest.OLTXRequestCallback)Delegate.CreateDelegate(typeof(OLTXRequest.OLTXRequestCallback), Broker(), handler));
			Assert.EndsWith(" of order " + old.OrderID + " was not verified", Service.Host.Update(replacement.OrderID + " Cancelled"));
		}

		[Fact]
		public void AnAccountWithNoPositionsLeftIsEmptied()
		{
			Account cash = Broker().Accounts.First(a => !a.HasMarginAgreement && !a.IsPaperAccount);
			// A position that the reply below does not list.
			cash.Positions.Add(new AccountPosition { Account = cash, Symbol = "SOLD", Quantity = 5 });
			OLTXPositionsRequest request = new OLTXPositionsRequest(cash.AccountNumber);
			request.ResponseXml = new System.Xml.XmlDocument();
			// A reply for this account with an empty positions element, processed directly with no
			// request sent.
			request.ResponseXml.LoadXml("<portfoliopositions><accounts><account><number>" + cash.AccountNumber + "</number><positions/></account></accounts></portfoliopositions>");
			request.ProcessCompletedRequest();
			Assert.Empty(cash.Positions);
		}

		[Fact]
		public void AnExpiredSessionAsksForSignInAgainAndGoesOn()
		{
			Account margin = Broker().Accounts.First(a => a.HasMarginAgreement);
			// Makes the stub server expire the demo user's sessions; the reply must not report 0
			// sessions.
			Assert.DoesNotContain("0 sessions", Service.Stub("expire?user=demo"));
			OLTXBalancesRequest balances = new OLTXBalancesRequest(margin);
			// Run through OnUi, the thread whose timer fills any sign-in form; the first request
			// fails with LoginTimeoutException.
			Assert.False(Service.OnUi(() => balances.RunSynchronously()));
			Assert.IsType<LoginTimeoutException>(balances.Exception);
			// After signing in again, the same kind of request succeeds.
			Assert.True(Service.OnUi(() => new OLTXBalancesRequest(margin).RunSynchronously()));
		}

		// the quote service that the stand-in's log shows answering last
		static string QuoteService()
		{
			// FileShare.ReadWrite lets the log be read while the server holds it open for writing.
			using (StreamReader log = new StreamReader(new FileStream(Path.Combine(Environment.GetEnvironmentVariable("RALVALIA_STUB_DIR"), "server.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				return Regex.Matches(log.ReadToEnd(), @"GET \S+?(/atng/quoteLite\.phtml|/service/quote/full)\?").Cast<Match>().Last().Groups[1].Value;
		}

		[Fact]
		public void PaperQuotesAreLiveSignedInElseDelayed()
		{
			// The paper provider uses the shared broker as its parent.
			DratefenPaperProvider paper = new DratefenPaperProvider { ParentProvider = Broker() };
			paper.Initialize(Service.Host, Service.Auth);
			Quote delayed = null;
			Bars bars = null;
			string liveBy = null, delayedBy = null;
			Service.InOneMinute(() =>
			{
				Assert.NotNull(paper.GetQuote("AA"));
				liveBy = QuoteService();
				// Switched off only for the delayed quote and back on before the history request.
				Service.Auth.LoggedIn = false;
				delayed = paper.GetQuote("AA");
				delayedBy = QuoteService();
				Service.Auth.LoggedIn = true;
				bars = paper.RequestHistoricalData("AA", DateTime.Today.AddDays(-30), DateTime.Today);
			});
			// Signed in, the quote is expected from the quoteLite path; signed out, from the full
			// quote path.
			Assert.Equal("/atng/quoteLite.phtml /service/quote/full", liveBy + " " + delayedBy);
			Assert.True(delayed.Bid < delayed.Price);
			Assert.Equal(delayed.Price, bars.Close[bars.Count - 1]);
		}
	}

	public class StreamingTests
	{
		static void Connect(DratefenACTIVStreamingProvider streaming)
		{
			// Connecting runs on the UI thread as the program does.
			Service.OnUi(() => { streaming.ConnectStreaming(Service.Host); return 0; });
		}

		static T Set<T>(T o, string property, object value)
		{
			// Sets a public property by reflection and returns the object, so calls can be
			// chained.
			typeof(T).GetProperty(property).SetValue(o, value);
			return o;
		}

		// runs the call on the gateway stand-in's application thread, after what is queued there,
		// as the stand-in raises its callbacks
		static void OnGateway(Action<Activ.ClientCallbacks.RealtimeResponsesCallbackAdapter> call)
		{
			Exception error = null;
			var done = new ManualResetEvent(false);
			// The provider's private static client is read by reflection to reach its application
			// and callback adapter.
			var client = (Activ.ContentGatewayClient)typeof(DratefenACTIVStreamingProvider).GetField("_activClient", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			// The call is queued through the application's non-public Post method, so it runs
			// after everything already queued there.
			client.Application.GetType().GetMethod("Post", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(client.Application, new object[] { new Action(() =>
			{
				try { call(client.RealtimeResponsesCallback); }
				catch (Exception e) { error = e; }
				done.Set();
			}) });
			// Blocks until the posted call has run; an exception from it is rethrown here with the
			// original as inner exception.
			done.WaitOne();
			if (error != null)
				throw new Exception(error.Message, error);
		}

		// the fields (id, value, ...) of the symbol as asked ("@_" + symbol): a snapshot, or with an
		// event type a live update
		static void Send(string symbol, Activ.Consts.EventTypeEnum? update, params object[] fields)
		{
			var data = new Activ.Common.FieldData();
			// The fields come in pairs, id then value: (PrimaryLast, TRational(101.25)) becomes
			// one Field with FieldId and FieldType set.
			for (int i = 0; i < fields.Length; i += 2)
				Get<List<Activ.Common.FieldListValidator.Field>>(data, "Fields").Add(Set(Set(new Activ.Common.FieldListValidator.Field(), "FieldId", Convert.ToInt32(fields[i])), "FieldType", fields[i + 1]));
			// The same "@_"-prefixed key serves as requested, response and resolved key.
			var key = new Activ.Common.SymbolId("@_" + symbol);
			var response = new Activ.GetEqual.ResponseParameters();
			response.ResponseBlockList.Add(Set(Set(Set(Set(new Activ.Common.ResponseBlock(), "RequestedKey", key), "ResponseKey", key), "ResolvedKey", key), "FieldData", data));
			// EventType falls back to the enum's default when update is null, but the record is
			// then not sent.
			var record = Set(Set(Set(new Activ.Common.RecordUpdate(), "SymbolId", key), "EventType", update.GetValueOrDefault()), "FieldData", data);
			// HeapMessage is built through its non-public constructor around the response or the
			// record.
			var message = (ActivFinancial.Middleware.HeapMessage)Activator.CreateInstance(typeof(ActivFinancial.Middleware.HeapMessage), BindingFlags.NonPublic | BindingFlags.Instance, null,
				new object[] { update == null ? (object)response : record }, null);
			// No event type sends a snapshot through OnGetEqualResponse; an event type sends a
			// live update through OnRecordUpdate.
			OnGateway(callback => { if (update == null) callback.OnGetEqualResponse(message); else callback.OnRecordUpdate(message); });
		}

		[Fact]
		public void QuotesAndBarsStreamOnceConnected()
		{
			Service.Start();
			DratefenACTIVStreamingProvider streaming = new DratefenACTIVStreamingProvider();
			streaming.Initialize(Service.Host);
			var quotes = new List<Quote>();
			var bars = new List<string>();
			streaming.QuoteReceived += q => { lock (quotes) quotes.Add(q); };
			streaming.BarReceived += (symbol, interval, bar) => { lock (bars) bars.Add(symbol + " " + interval + " " + bar.Close); };
			Connect(streaming);
			WaitFor(() => Service.Host.Connected && streaming.IsConnected);

			// The streamed GE price must fall within 2 percent of this quote.
			double price = new RoadRunner().GetQuote("GE", true).Price;
			streaming.SubscribeQuotes("GE");
			streaming.SubscribeStreamingBars("GE", 5);
			WaitFor(() => { lock (quotes) return quotes.Any(q => q.Symbol == "GE"); });
			Assert.InRange(quotes.First(q => q.Symbol == "GE").Price, price * 0.98, price * 1.02);
			WaitFor(() => { lock (bars) return bars.Count > 0; });
			// Bars are recorded as symbol, interval and close, so the first must start with "GE 5
			// ".
			Assert.StartsWith("GE 5 ", bars[0]);

			streaming.DisconnectStreaming(Service.Host);
			// Disconnecting clears the host's flag before the call returns.
			Assert.False(Service.Host.Connected);
		}

		[Fact]
		public void AFailedConnectCanBeRetriedAndEachFieldIsTakenForWhatItIs()
		{
			Service.Start();
			string session = DratefenACTIVStreamingProvider.SessionID;
			DratefenACTIVStreamingProvider streaming = new DratefenACTIVStreamingProvider();
			streaming.Initialize(Service.Host);
			var quotes = new List<string>();
			// Only ZQ symbols are kept, formatted with the invariant culture so the expected
			// strings do not depend on the machine's culture.
			streaming.QuoteReceived += q => { if (q.Symbol.StartsWith("ZQ")) quotes.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5} {6:yyyy-MM-dd HH:mm}",
				q.Symbol, q.Price, q.PreviousClose, q.Bid, q.Ask, q.Size, q.TimeStamp)); };
			// with no session the gateway refuses the login and reports the connect failed; once it
			// has, a connect is tried again
			DratefenACTIVStreamingProvider.SessionID = null;
			Connect(streaming);
			// An empty call waits until the gateway has handled the refused login queued before
			// it, so the retry starts after the failure is reported.
			OnGateway(callback => { });
			DratefenACTIVStreamingProvider.SessionID = session;
			Connect(streaming);
			WaitFor(() => Service.Host.Connected && streaming.IsConnected);

			// 10 * 3600 + 30 * 60 = 37800 seconds, the 10:30 expected in ZQD's time stamp.
			var time = new ActivFields.Time(10 * 3600 + 30 * 60, 0);
			Send("ZQA", null, Activ.UniversalFieldID.PrimaryLast, new ActivFields.TRational(101.25), Activ.UniversalFieldID.NetChange, new ActivFields.Rational(1.5),
				Activ.UniversalFieldID.BidPrice, new ActivFields.Rational(101.2), Activ.UniversalFieldID.OfferPrice, new ActivFields.Rational(101.3));
			Send("ZQB", null, Activ.UniversalFieldID.PrimaryClose, new ActivFields.Rational(99), Activ.UniversalFieldID.PrimaryLast, new ActivFields.TRational(101.25),
				Activ.UniversalFieldID.NetChange, new ActivFields.Rational(1.5));
			// a trade time with no last price, a quote time with no price: no quote from either
			Send("ZQC", null, Activ.UniversalFieldID.PrimaryLastTime, time);
			Send("ZQF", null, Activ.UniversalFieldID.QuoteLastTime, time);
			// a future: its date and time of the last trade
			Send("ZQD", null, Activ.UniversalFieldID.EntityType, new ActivFields.Rational((int)Activ.Consts.EntityTypeEnum.FutureType), Activ.UniversalFieldID.PrimaryLast,
				new ActivFields.TRational(50), Activ.UniversalFieldID.PrimaryLastDate, new ActivFields.BinaryString("03/02/2026"), Activ.UniversalFieldID.PrimaryLastTime, time);
			// out of the market: a net change and the close it is from, then the first total volume
			Send("ZQE", null, Activ.UniversalFieldID.PrimaryClose, new ActivFields.Rational(40), Activ.UniversalFieldID.NetChange, new ActivFields.Rational(0.5));
			Send("ZQE", Activ.Consts.EventTypeEnum.EventIdMarketVolume, Activ.UniversalFieldID.CumulativeVolume, new ActivFields.Rational(120000));
			// Expected: 101.25 - 1.5 = 99.75 as ZQA's previous close; ZQB's previous close is also
			// 99.75, not its close of 99; ZQE is 40 + 0.5 = 40.5, and its volume of 120000 shows
			// as size 1200; ZQC and ZQF give no quote.
			Assert.Equal(new[] { "ZQA 101.25 99.75 101.2 101.3 0 0001-01-01 00:00", "ZQB 101.25 99.75 0 0 0 0001-01-01 00:00", "ZQD 50 50 0 0 0 2026-03-02 10:30",
				"ZQE 40.5 40 0 0 1200 0001-01-01 00:00" }, quotes);
			streaming.DisconnectStreaming(Service.Host);
		}
	}

	public class ResearchTests
	{
		/// <summary>
		/// Drops what a provider stored for the symbol, so it is asked for again.
		/// </summary>
		static void Forget(string symbol, params Type[] providers)
		{
			// Each provider's cached file lives at DefaultDataLocation, the provider's type name,
			// then the symbol with ".txt".
			foreach (Type provider in providers)
				if (System.IO.File.Exists(SymbolManagement.DefaultDataLocation + provider.Name + "\\" + symbol + ".txt"))
					System.IO.File.Delete(SymbolManagement.DefaultDataLocation + provider.Name + "\\" + symbol + ".txt");
		}

		[Fact]
		public void EquitySummaryScoresAreFetchedOnDemand()
		{
			Service.Start();
			Forget("GE", typeof(EquitySummaryScoreProvider));
			EquitySummaryScoreProvider ess = new EquitySummaryScoreProvider();
			ess.Initialize(Service.Host);
			Assert.NotEmpty(ess.RequestItems("GE", "equity summary score"));
			Assert.NotEmpty(ess.RequestItems("GE", "equity summary category"));
			// A symbol with no scores gives an empty list.
			Assert.Empty(ess.RequestItems("ZZTOP", "equity summary score"));
		}

		[Fact]
		public void HistoryStoresCorporateActionsAndEconomicsReadsStoredData()
		{
			Service.Start();
			DratefenStaticProvider bars = new DratefenStaticProvider();
			bars.Initialize(Service.Host);
			DataSource ds = new DataSource { Symbols = new List<string> { "MSFT" }, Provider = bars, BarDataScale = new BarDataScale(BarScale.Daily, 0) };
			// Three years of daily bars must come to more than 700.
			Assert.True(bars.RequestData(ds, "MSFT", DateTime.Today.AddYears(-3), DateTime.Today).Count > 700);
			DratefenFMDFundamentalProvider fmd = new DratefenFMDFundamentalProvider();
			fmd.Initialize(Service.Host);
			Assert.True(fmd.RequestItems("MSFT", "dividend").Count >= 30);

			DratefenWSODEconomicsProvider economics = new DratefenWSODEconomicsProvider();
			economics.Initialize(Service.Host);
			// The store is rooted in the economics provider's own data folder, so the provider
			// reads what is saved here.
			FundamentalDataStore stored = new FundamentalDataStore(Service.Host, economics) { RootPath = SymbolManagement.DefaultDataLocation + "DratefenWSODEconomicsProvider\\" };
			stored.UpdateNonSymbolItems("cpi", new List<FundamentalItem> { new FundamentalItem("cpi") { Date = new DateTime(2012, 5, 31), Value = 229.5 } });
			stored.SaveNonSymbolItems();
			// The one saved cpi item comes back as a FundamentalItemEconomics.
			Assert.IsType<FundamentalItemEconomics>(economics.RequestItems("cpi").Single());
		}

		/// <summary>
		/// The program's side of a dataset update, with on-demand downloads off; a message holding
		/// CancelAt cancels the update, as the user's Cancel would.
		/// </summary>
		class Host : IDataHost, ISettingsHost, IDataUpdateMessage
		{
			/// <summary>
			/// A new temporary folder for each Host, so runs do not share data.
			/// </summary>
			public readonly string Folder = Path.Combine(Path.GetTempPath(), "research-" + Guid.NewGuid().ToString("N"));
			public FundamentalDataProvider Provider;
			public string CancelAt;
			public ISettingsHost SettingsHost { get { return this; } }
			public AuthenticationProvider AuthProvider { get { return null; } }
			public bool OnDemandUpdateEnabled { get { return false; } }
			public IEnumerable<DataSource> DataSources { get { return new DataSource[0]; } }
			public string BaseDataFolder { get { return Folder; } }
			public void DeleteSymbolFromDataSets(string symbol, StaticDataProvider provider) { }
			/// <summary>
			/// Settings are never stored: Get always returns the default and Set discards the
			/// value.
			/// </summary>
			public string Get(string key, string defaultValue) { return defaultValue; }
			public void Set(string key, string value) { }
			/// <summary>
			/// Provider must be set whenever CancelAt is, because a matching message calls its
			/// CancelUpdate.
			/// </summary>
			public void DisplayUpdateMessage(string message) { if (CancelAt != null && message.Contains(CancelAt)) Provider.CancelUpdate(); }
			public void ReportUpdateProgress(int percent) { }
		}

		static string NewSymbol()
		{
			// "R" followed by six upper-case hex digits, so each test gets a symbol nothing has
			// stored yet.
			return "R" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
		}

		[Fact]
		public void EstimatesAreFetchedAfterACancelledUpdateAndReadWithTheirPoint()
		{
			Host host = new Host();
			DratefenWSODEstimatedEarningsProvider ee = new DratefenWSODEstimatedEarningsProvider();
			ee.Initialize(host);
			string symbol = NewSymbol();
			// Cancelled before the update starts; the estimates are still expected to be readable
			// afterward.
			ee.CancelUpdate();
			UnderCommaCulture(() => ee.UpdateDataSource(new DataSource { Symbols = new List<string> { symbol } }, host));
			IList<FundamentalItem> items = ee.RequestItems(symbol, "estimated earnings");
			// The cached file is removed before the asserts so the next run fetches again.
			File.Delete(SymbolManagement.DefaultDataLocation + "DratefenWSODEstimatedEarningsProvider\\" + symbol + ".txt");
			Assert.True(items.Count > 4);
			// the trailing sum, passed on as text, adds up the last four quarters' estimates
			double ttm = double.Parse(items[items.Count - 1].GetDetail(DratefenWSODEstimatedEarningsProvider.attrSumTTM), CultureInfo.InvariantCulture);
			// Compared to two decimal places with the sum of the last four items' values.
			Assert.Equal(ttm, items.Skip(items.Count - 4).Sum(i => i.Value), 2);
		}

		[Fact]
		public void ACancelledDatasetUpdateKeepsScoresToScaleAndDownloadsNoMore()
		{
			Host host = new Host();
			EquitySummaryScoreProvider ess = new EquitySummaryScoreProvider();
			ess.Initialize(host);
			host.Provider = ess;
			string first = NewSymbol(), second = NewSymbol();
			// The cancel fires on the message naming the first symbol, after its scores are added.
			host.CancelAt = "Scores added to " + first;
			UnderCommaCulture(() => ess.UpdateDataSource(new DataSource { Symbols = new List<string> { first, second } }, host));
			IList<FundamentalItem> scores = ess.RequestItems(first, "equity summary score");
			Assert.NotEmpty(scores);
			// Every stored score must lie between 1 and 10.
			Assert.All(scores, score => Assert.InRange(score.Value, 1, 10));
			// The second symbol was never downloaded, so nothing is stored for it.
			Assert.Null(ess.RequestItems(second, "equity summary score"));
			Directory.Delete(host.Folder, true);
		}
	}

	public class DataPageTests
	{
		static T Find<T>(Control page, string name) where T : Control
		{
			// Searches all nested controls; Single requires exactly one control with that name.
			return (T)page.Controls.Find(name, true).Single();
		}

		[Fact]
		public void AQuarantinedSymbolIsListedOnTheSymbolManagementPageAndRestored()
		{
			Service.Start();
			DratefenStaticProvider provider = new DratefenStaticProvider();
			provider.Initialize(Service.Host);
			SymbolManagement page = Service.Show(() => (SymbolManagement)provider.DataBehaviorControl());
			// Quarantine is turned on with a threshold of two errors through the page's own
			// controls.
			Service.OnUi(() => { Find<CheckBox>(page, "QuarantineEnabledCheckBox").Checked = true; Find<NumericUpDown>(page, "SymQuarErrorNum").Value = 2; return 0; });
			Assert.Equal(2, SymbolManagement.ErrorThreshold);
			string symbol = "ZZQ" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
			RoadRunner rr = new RoadRunner();
			// A symbol unknown to the server: the first empty reply does not yet quarantine it.
			Assert.Equal(0, rr.RequestHistoricalData(symbol).Count);
			Assert.False(SymbolManagement.QuarantineList.ContainsKey(symbol));
			Assert.Equal(0, rr.RequestHistoricalData(symbol).Count);
			// The second empty reply reaches the threshold of 2, and the symbol is quarantined.
			Assert.True(SymbolManagement.QuarantineList.ContainsKey(symbol));
			// Once quarantined, a request returns null instead of empty bars.
			Assert.Null(rr.RequestHistoricalData(symbol));

			ListView list = Find<ListView>(page, "SymQuarListView");
			Button restore = Find<Button>(page, "SymQuarRestoreSym");
			// The page is hidden and shown again before the list is searched, and the symbol is
			// expected among its items.
			Service.OnUi(() => { page.Hide(); page.Show(); list.Items.Cast<ListViewItem>().Single(i => i.Text == symbol).Selected = true; return 0; });
			Assert.True(restore.Enabled);
			// Clicking Restore is expected to take the symbol off the quarantine list and out of
			// the list view.
			Service.OnUi(() => { restore.PerformClick(); return 0; });
			Assert.False(SymbolManagement.QuarantineList.ContainsKey(symbol));
			Assert.DoesNotContain(symbol, Service.OnUi(() => list.Items.Cast<ListViewItem>().Select(i => i.Text).ToList()));
		}
	}

	public class MetricsTests
	{
		[Fact]
		public void TheMemberIdComesFromTheLoginCookiesThroughTheVisitorIdService()
		{
			Service.Start();
			IMetricsTracker tracker = Service.Auth.MetricsTracker;
			// Waits for the metric to be sent; the tracker is expected to hold a member id
			// afterward.
			tracker.SendMetric("TestLogin").Wait();
			// the service answers a member id only for the login's MC cookie
			Assert.StartsWith("MID", Get<string>(tracker, "_MID"));
		}
	}
}
