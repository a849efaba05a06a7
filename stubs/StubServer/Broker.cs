// Stands in for the brokerage services and the trading-signals service. Sign-in checks the user's
// password, opens a session and sets the session cookies (also written to cookies.txt in
// RALVALIA_STUB_DIR, which the wininet stand-in reads as the browser's cookie store). The account
// list grants the market-data agreement RTQ and never the product entitlement WLP. Positions,
// balances and orders live in memory: orders are checked, filled against the generator's quotes,
// cancelled, replaced and paired one-cancels-other. An expired session is answered with a redirect
// to the sign-in page. The signals service checks the password hash; a user has no subscriptions
// unless a test adds one with /_stub/subscribe.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using static StubServer.Util;

namespace StubServer
{
	class User
	{
		public string Name, Password;
		public List<Account> Accounts = new List<Account>();
		public List<string[]> Lists = new List<string[]>();   // id, name, symbols...
		public List<string[]> Systems = new List<string[]>(); // name, strong name, status, symbols...
	}

	class Session
	{
		public string Token;
		public User User;
		public DateTime Last;
		public bool Ended;
	}

	class Account
	{
		public string Number, Name, Type;
		public bool Margin;
		public double Cash;
		public Dictionary<string, double[]> Pos = new Dictionary<string, double[]>();   // symbol -> quantity (short < 0), cost
	}

	class Order
	{
		public string Num, Account, Symbol, Action, AcctType, PriceType, Tif, Peer, Status = "1", Note = "";
		public double Qty, Price, Trail, Fill = -1, Filled;
		public DateTime Entered;
		public bool Buy { get { return Action == "B" || Action == "BH"; } }
	}

	static class Broker
	{
		static readonly Dictionary<string, User> _users = new Dictionary<string, User>( StringComparer.OrdinalIgnoreCase );
		static readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
		static readonly Dictionary<string, Order> _orders = new Dictionary<string, Order>();
		static readonly Dictionary<string, string> _verified = new Dictionary<string, string>();
		static Session _latest;
		static int _nextOrder = 100000, _nextList = 100;
		static TimeSpan _idle;

		static string CookieFile { get { return Path.Combine( Program.Dir, "cookies.txt" ); } }

		// Users come from STUB_USERS ("name:password,..."; default demo:demo) and /_stub/user;
		// sessions end after STUB_SESSION_MINUTES (default 60) without a request.
		public static void Init()
		{
			foreach( var u in Program.Env( "STUB_USERS", "demo:demo" ).Split( ',' ) )
				AddUser( u.Split( ':' )[ 0 ], u.Substring( u.IndexOf( ':' ) + 1 ) );
			_idle = TimeSpan.FromMinutes( double.Parse( Program.Env( "STUB_SESSION_MINUTES", "60" ), CultureInfo.InvariantCulture ) );
			File.WriteAllText( CookieFile, "" );
		}

		// A new user gets two brokerage accounts (margin and cash) and a retirement account.
		public static void AddUser( string name, string password )
		{
			User u;
			if( !_users.TryGetValue( name, out u ) )
			{
				u = _users[ name ] = new User { Name = name };
				ulong h = Hash( name );
				long n = 10000000 + (long)( h % 80000000 );
				double cash = 25000 + 1000 * ( h % 100 );
				u.Accounts.Add( new Account { Number = "Z" + n, Name = "Individual", Type = "Brokerage Individual", Margin = true, Cash = cash } );
				u.Accounts.Add( new Account { Number = "Z" + ( n + 1 ), Name = "Cash", Type = "Brokerage Cash", Cash = cash / 2 } );
				u.Accounts.Add( new Account { Number = "Z" + ( n + 2 ), Name = "Retirement", Type = "Retirement IRA", Cash = cash } );
			}
			u.Password = password;
		}

		public static int Expire( string user )
		{
			int n = 0;
			foreach( var s in _sessions.Values.Where( s => !s.Ended && ( user == "" || s.User.Name.Equals( user, StringComparison.OrdinalIgnoreCase ) ) ) )
			{
				s.Ended = true;
				n++;
			}
			return n;
		}

		public static string Subscribe( string user, string system, string symbols, string status )
		{
			User u;
			if( !_users.TryGetValue( user, out u ) )
				return "unknown user " + user;
			string strong = "WS." + new string( system.Where( char.IsLetterOrDigit ).ToArray() );
			u.Systems.RemoveAll( x => x[ 1 ] == strong );
			u.Systems.Add( new[] { system, strong, status == "" ? "Active" : status }.Concat( symbols.Split( ',' ).Where( x => x != "" ).Select( x => x.ToUpperInvariant() ) ).ToArray() );
			return strong;
		}

		// POST /signin with userId and password.
		public static Resp SignIn( Req q )
		{
			if( q.Path != "/signin" )
				return new Resp( 404, "Unknown page " + q.Path );
			if( q.Method != "POST" )
				return new Resp( 200, "<html><body><form method=\"post\" action=\"/signin\">User <input name=\"userId\"/> Password " +
					"<input name=\"password\" type=\"password\"/><input type=\"submit\" value=\"Log In\"/></form></body></html>", "text/html" );
			User u;
			if( !_users.TryGetValue( q[ "userId" ], out u ) || u.Password != q[ "password" ] )
				return new Resp( 401, "<signin status=\"failed\" reason=\"Invalid user name or password\"/>" );
			var s = new Session { Token = Guid.NewGuid().ToString( "N" ), User = u, Last = DateTime.UtcNow };
			_sessions[ s.Token ] = _latest = s;
			var r = new Resp( "<signin status=\"ok\" user=\"" + Esc( u.Name ) + "\"/>" );
			var jar = new StringBuilder();
			foreach( var name in new[] { "ATC", "FC", "MC", "RC", "SC", "RtEntC" } )
			{
				string value = name == "SC" ? s.Token : name == "MC" ? Hex( "MC" + u.Name ) : Hex( name + s.Token );
				r.Headers.Add( "Set-Cookie: " + name + "=" + value + "; Domain=.brokerage.example; Path=/; Secure; HttpOnly" );
				jar.Append( ".brokerage.example\t" + name + "\t" + value + "\n" );
			}
			File.WriteAllText( CookieFile, jar.ToString() );
			return r;
		}

		// The session named by the SC cookie; a request without one belongs to the latest sign-in.
		static Session Current( Req q )
		{
			string token;
			Session s = _latest;
			if( q.Cookies.TryGetValue( "SC", out token ) && !_sessions.TryGetValue( token, out s ) )
				return null;
			if( s != null && DateTime.UtcNow - s.Last > _idle )
				s.Ended = true;
			if( s == null || s.Ended )
				return null;
			s.Last = DateTime.UtcNow;
			return s;
		}

		public static Resp Handle( Req q )
		{
			var s = Current( q );
			if( s == null )
			{
				var r = new Resp( 302, "", "text/html" );
				r.Headers.Add( "Location: https://login.brokerage.example/signin?ReturnURL=" + Uri.EscapeDataString( q.Url ) );
				return r;
			}
			foreach( var o in _orders.Values.ToList() )
				Settle( o );
			var u = s.User;
			switch( q.Path.Substring( q.Path.LastIndexOf( '/' ) + 1 ) )
			{
				case "summary":
					return new Resp( "<accountlist><person><entitlementInfo><RTQ>true</RTQ></entitlementInfo></person><accountGroups><group><accounts>" +
						string.Concat( u.Accounts.Select( a => "<account>" + El( "accountTypeName", a.Type ) + El( "number", a.Number ) + El( "accountName", a.Name ) +
							El( "netWorth", F( Equity( a ) ) ) + "<accountIndicators><isClosed>false</isClosed>" + El( "isMarginAgreementSigned", a.Margin ? "true" : "false" ) +
							"</accountIndicators></account>" ) ) + "</accounts></group></accountGroups></accountlist>" );
				case "portfolioPositions":
					return new Resp( "<portfoliopositions><accounts>" + string.Concat( q[ "ACCTS" ].Split( ',' ).Select( n => Find( u, n ) ).Where( a => a != null ).Select( a =>
						"<account>" + El( "number", a.Number ) + "<positions>" + string.Concat( a.Pos.Where( p => p.Value[ 0 ] != 0 ).Select( p =>
							"<position>" + El( "type", !a.Margin ? "1" : p.Value[ 0 ] > 0 ? "2" : "3" ) + El( "mostRecentPrice", F( Market.Get( p.Key ).Last ) ) +
							El( "intradayQuantity", F( p.Value[ 0 ] ) ) + "<financialInstrument>" + El( "CUSIP", Market.Cusip( p.Key ) ) + El( "symbol", p.Key ) +
							"</financialInstrument>" + El( "positionCostBasis", F( Math.Round( p.Value[ 1 ], 2 ) ) ) + "</position>" ) ) + "</positions></account>" ) ) +
						"</accounts></portfoliopositions>" );
				case "BrokerageBalances":
					var acct = Find( u, q[ "ACCOUNT" ] );
					return new Resp( acct == null ? "<brokeragebalances/>" : "<brokeragebalances><brokerageAccount>" + El( "accountNumber", acct.Number ) +
						"<currentBalances>" + El( "forCashTrades", F( Math.Round( acct.Cash, 2 ) ) ) + El( "totalCashAndMargin", F( Math.Round( BuyingPower( acct ), 2 ) ) ) +
						El( "totalAcctValue", F( Math.Round( Equity( acct ), 2 ) ) ) + "</currentBalances></brokerageAccount></brokeragebalances>" );
				case "activeTraderConfigInfo":
					return new Resp( "<clientAppConfig><dataSources>" + El( "sessionData", "ACT" + Hex( "ACTIV" + s.Token ) ) +
						string.Concat( new[] { "Q", "N", "A", "P" }.Select( e => "<MAP Exchange=\"" + e + "\" TZ_Win=\"Eastern Standard Time\"/>" ) ) + "</dataSources></clientAppConfig>" );
				case "stockSOP":
					var order = new Order { Account = q[ "ACCOUNT" ], Symbol = q[ "SYMBOL" ].ToUpperInvariant(), Action = q[ "ORDER_ACTION" ], AcctType = q[ "ACCT_TYPE" ],
						PriceType = q[ "PRICE_TYPE" ], Tif = q[ "TIME_IN_FORCE" ] };
					string err = Check( u, order, q[ "QTY" ], q[ order.PriceType == "S" ? "STOP_PRICE" : "LIMIT_STOP_PRICE" ], q[ "TRAILING_VALUE" ] );
					if( err == null )
						Open( order, null );
					return new Resp( "<tradeequityconfirm>" + Errors( err ) + "<order>" + OrderXml( order ) + "</order></tradeequityconfirm>" );
				case "ordersDetails":
					return Detail( u, q );
				case "cancelOrderConfirm":
					return Cancel( u, q );
				case "cancelReplaceVerify":
				case "cancelReplaceConfirm":
					return Replace( u, q, q.Path.EndsWith( "Confirm" ) );
				case "conditionalVerify":
				case "conditionalConfirm":
					return Conditional( u, q, q.Path.EndsWith( "Confirm" ) );
				case "ATPWatchlist":
					return Watchlist( u, q[ "XML" ] );
			}
			return new Resp( 404, "Unknown service " + q.Path );
		}

		static Account Find( User u, string number ) { return u.Accounts.FirstOrDefault( a => a.Number == number ); }

		static double Value( Account a, bool gross )
		{
			return a.Pos.Sum( p => ( gross ? Math.Abs( p.Value[ 0 ] ) : p.Value[ 0 ] ) * Market.Get( p.Key ).Last );
		}

		static double Equity( Account a ) { return a.Cash + Value( a, false ); }

		// A cash account may spend its cash; a margin account twice its equity less what it holds.
		static double BuyingPower( Account a ) { return Math.Max( 0, a.Margin ? 2 * Equity( a ) - Value( a, true ) : a.Cash ); }

		static string Errors( string err ) { return "<txnStatus><errorMsgs>" + ( err == null ? "" : El( "message", err ) ) + "</errorMsgs></txnStatus>"; }

		// The order rules; null when the order is accepted.
		static string Check( User u, Order o, string qty, string price, string trail )
		{
			var a = Find( u, o.Account );
			double held = a != null && a.Pos.ContainsKey( o.Symbol ) ? a.Pos[ o.Symbol ][ 0 ] : 0;
			if( a == null )
				return "Account " + o.Account + " is not available";
			if( Market.Unknown( o.Symbol ) )
				return "Symbol not found: " + o.Symbol;
			if( !double.TryParse( qty, NumberStyles.Float, CultureInfo.InvariantCulture, out o.Qty ) || o.Qty <= 0 || o.Qty != Math.Floor( o.Qty ) )
				return "Invalid quantity: " + qty;
			if( !new[] { "B", "S", "SH", "BH" }.Contains( o.Action ) || !new[] { "M", "L", "S", "TS" }.Contains( o.PriceType ) || !new[] { "D", "G" }.Contains( o.Tif ) )
				return "Invalid order: action " + o.Action + ", price type " + o.PriceType + ", time in force " + o.Tif;
			if( ( o.PriceType == "L" || o.PriceType == "S" ) && !( double.TryParse( price, NumberStyles.Float, CultureInfo.InvariantCulture, out o.Price ) && o.Price > 0 ) )
				return "A limit or stop price is required";
			if( o.PriceType == "TS" && !( double.TryParse( trail, NumberStyles.Float, CultureInfo.InvariantCulture, out o.Trail ) && o.Trail > 0 ) )
				return "A trailing value is required";
			if( o.PriceType == "M" && o.Tif == "G" )
				return "Market orders must be day orders";
			if( o.Action == "SH" && !a.Margin )
				return "Short sales require a margin account";
			if( o.Action == "S" && held < o.Qty )
				return "Not enough shares of " + o.Symbol + " to sell: " + Math.Max( 0, held ) + " held";
			if( o.Action == "BH" && -held < o.Qty )
				return "No short position of " + o.Qty + " " + o.Symbol + " to cover";
			if( o.Buy && o.Qty * ( o.PriceType == "L" ? o.Price : Market.Get( o.Symbol ).Ask ) > BuyingPower( a ) )
				return "Insufficient buying power";
			return null;
		}

		static void Open( Order o, string number )
		{
			o.Num = number ?? ( ++_nextOrder ).ToString();
			o.Entered = Market.Now;
			_orders[ o.Num ] = o;
			Settle( o );
		}

		// An open order fills once the market reaches it; a day order left open expires overnight.
		static void Settle( Order o )
		{
			if( o.Status != "1" )
				return;
			if( o.Tif == "D" && o.Entered.Date < Market.Now.Date )
			{
				o.Status = "4";
				return;
			}
			var t = Market.Get( o.Symbol );
			double px = o.Buy ? t.Ask : t.Bid;
			if( o.PriceType == "TS" || o.PriceType == "L" && ( o.Buy ? px > o.Price : px < o.Price ) || o.PriceType == "S" && ( o.Buy ? t.Last < o.Price : t.Last > o.Price ) )
				return;
			o.Status = "0";
			o.Fill = px;
			o.Filled = o.Qty;
			var a = _users.Values.SelectMany( x => x.Accounts ).First( x => x.Number == o.Account );
			double[] p;
			if( !a.Pos.TryGetValue( o.Symbol, out p ) )
				p = a.Pos[ o.Symbol ] = new double[ 2 ];
			double q = o.Buy ? o.Qty : -o.Qty, left = p[ 0 ] + q;
			p[ 1 ] = p[ 0 ] * q >= 0 ? p[ 1 ] + q * px : left * p[ 0 ] > 0 ? p[ 1 ] * left / p[ 0 ] : left * px;
			p[ 0 ] = left;
			a.Cash -= q * px;
			Order peer;
			if( o.Peer != null && _orders.TryGetValue( o.Peer, out peer ) && peer.Status == "1" )
			{
				peer.Status = "5";
				peer.Note = ": order " + o.Num + " of its pair was filled";
			}
		}

		static string OrderXml( Order o )
		{
			return El( "account", o.Account ) + El( "orderNum", o.Num ) + El( "orderAction", o.Action ) + El( "qty", F( o.Qty ) ) + "<security>" + El( "symbol", o.Symbol ) +
				El( "CUSIP", Market.Cusip( o.Symbol ) ) + El( "name", Market.Name( o.Symbol ) ) + "</security><priceData>" +
				El( "price", Market.Unknown( o.Symbol ) ? "" : F( o.Fill >= 0 ? o.Fill : Market.Get( o.Symbol ).Last ) ) + "</priceData>" + El( "timeInForce", o.Tif ) +
				El( "priceType", o.PriceType ) + El( "trailingValueInd", o.PriceType == "TS" ? "D" : "" ) + El( "trailingValue", o.Trail > 0 ? F( o.Trail ) : "" ) +
				El( "limitStopPrice", o.Price > 0 ? F( o.Price ) : "" );
		}

		static Order Owned( User u, string number, string account )
		{
			Order o;
			return _orders.TryGetValue( number, out o ) && o.Account == account && Find( u, account ) != null ? o : null;
		}

		static string State( Order o )
		{
			switch( o.Status )
			{
				case "0": return "filled";
				case "3": return "replaced";
				case "4": return "expired";
				case "5": return "cancelled";
			}
			return "open";
		}

		// Status codes: 0 filled, 1 open, 3 replaced, 4 expired, 5 cancelled.
		static Resp Detail( User u, Req q )
		{
			var o = Owned( u, q[ "ORDER_NUMBER" ], q[ "ACCOUNT" ] );
			if( o == null )
				return new Resp( "<OrderDetails>" + Errors( "Order " + q[ "ORDER_NUMBER" ] + " was not found in account " + q[ "ACCOUNT" ] ) + "</OrderDetails>" );
			string desc = o.Status == "0" ? "Filled at $" + o.Fill.ToString( "0.00", CultureInfo.InvariantCulture ) : char.ToUpper( State( o )[ 0 ] ) + State( o ).Substring( 1 ) + o.Note;
			return new Resp( "<OrderDetails>" + Errors( null ) + "<orders><order>" + El( "accountNumber", o.Account ) + El( "orderStatus", o.Status ) + El( "orderAction", o.Action ) +
				El( "orderNumber", o.Num ) + "<security>" + El( "symbol", o.Symbol ) + "</security>" + El( "qty", F( o.Qty ) ) + El( "trailingValue", F( o.Trail ) ) +
				El( "trailingValueInd", o.PriceType == "TS" ? "D" : "" ) + El( "averagePrice", F( o.Fill ) ) + El( "executedQty", F( o.Filled ) ) +
				El( "displayOrderDescription", desc ) + El( "displayOrderEntryTime", o.Entered.ToString( "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture ) ) +
				"</order></orders></OrderDetails>" );
		}

		// Cancelling one order of a one-cancels-other pair cancels both.
		static Resp Cancel( User u, Req q )
		{
			var o = Owned( u, q[ "ORDER_NUM" ], q[ "ACCOUNT" ] );
			if( o == null )
				return new Resp( "<INVALID_RESPONSE>Order " + Esc( q[ "ORDER_NUM" ] ) + " was not found in account " + Esc( q[ "ACCOUNT" ] ) + "</INVALID_RESPONSE>" );
			string severity = "", code = "", text = "";
			if( o.Status != "1" )
			{
				severity = "E";
				code = "ORDER_NOT_OPEN";
				text = "Order " + o.Num + " cannot be cancelled: it is " + State( o );
			}
			else
				foreach( var x in new[] { o.Num, o.Peer }.Where( n => n != null && _orders[ n ].Status == "1" ) )
					_orders[ x ].Status = "5";
			return new Resp( "<PSLORDX_RESPONSE><CANCEL_ORDER_RESPONSE><CANCEL_DATA>" + El( "ORDER_NUM", o.Num ) + El( "ACCT_NUM", o.Account ) + El( "ORDER_ACTION", o.Action ) +
				"<TRANS_STATUS>" + El( "TRANS_ERROR_SEVERITY", severity ) + El( "TRANS_ERROR_CODE", code ) + El( "TRANS_ERROR_TEXT", text ) + "</TRANS_STATUS>" +
				El( "ORIG_QTY", F( o.Qty ) ) + El( "EXECUTED_QTY", F( o.Filled ) ) + El( "REMAIN_QTY", F( o.Status == "1" ? o.Qty - o.Filled : 0 ) ) +
				"</CANCEL_DATA></CANCEL_ORDER_RESPONSE></PSLORDX_RESPONSE>" );
		}

		// Verify checks the new terms and reserves the new order's number; confirm, given that number,
		// marks the old order replaced and opens the new one. The action stays the old order's.
		static Resp Replace( User u, Req q, bool confirm )
		{
			var old = Owned( u, q[ "CANCELLED_ORDER_NUMBER" ], q[ "ACCOUNT" ] );
			var o = new Order { Account = q[ "ACCOUNT" ], PriceType = q[ "PRICE_TYPE" ], Tif = q[ "TIME_IN_FORCE" ], Symbol = old?.Symbol ?? "", Action = old?.Action, AcctType = old?.AcctType };
			string err = old == null ? "Order " + q[ "CANCELLED_ORDER_NUMBER" ] + " was not found in account " + q[ "ACCOUNT" ]
				: old.Status != "1" ? "Order " + old.Num + " cannot be replaced: it is " + State( old )
				: Check( u, o, q[ "QTY" ], q[ "LIMIT_STOP_PRICE_A" ], q[ "TRAILING_VALUE" ] );
			string number = confirm ? q[ "ORDER_NUM" ] : ( ++_nextOrder ).ToString(), reserved;
			if( err == null && confirm && !( _verified.TryGetValue( number, out reserved ) && reserved == old.Num ) )
				err = "Replacement " + number + " of order " + old.Num + " was not verified";
			if( err == null && confirm )
			{
				_verified.Remove( number );
				old.Status = "3";
				old.Note = " by order " + number;
				Open( o, number );
			}
			else if( err == null )
			{
				_verified[ number ] = old.Num;
				o.Num = number;
			}
			return new Resp( "<tradeequityverify>" + Errors( err ) + "<order>" + OrderXml( o ) + "</order></tradeequityverify>" );
		}

		// One-cancels-other pair of legs A and B: verify checks both and reserves their numbers;
		// confirm, given them, opens both; when one fills the other is cancelled.
		static Resp Conditional( User u, Req q, bool confirm )
		{
			var legs = new[] { "A", "B" }.Select( x => new Order { Account = q[ "ACCOUNT" ], Symbol = q[ "SYMBOL_" + x ].ToUpperInvariant(), Action = q[ "ORDER_ACTION_" + x ],
				AcctType = q[ "ACCT_TYPE_" + x ], PriceType = q[ "PRICE_TYPE_" + x ], Tif = q[ "TIME_IN_FORCE_" + x ] } ).ToArray();
			string err = q[ "CONDITIONAL_ORDER_TYPE" ] != "OCO" ? "Unsupported conditional order type " + q[ "CONDITIONAL_ORDER_TYPE" ]
				: Check( u, legs[ 0 ], q[ "QTY_A" ], q[ "AMOUNT_A" ], "" ) ?? Check( u, legs[ 1 ], q[ "QTY_B" ], q[ "AMOUNT_B" ], "" ), reserved;
			string a = confirm ? q[ "ORDER_NUM_A" ] : ( ++_nextOrder ).ToString(), b = confirm ? q[ "ORDER_NUM_B" ] : ( ++_nextOrder ).ToString();
			if( err == null && confirm && !( _verified.TryGetValue( a, out reserved ) && reserved == "OCO " + b ) )
				err = "Orders " + a + " and " + b + " were not verified";
			if( err == null && confirm )
			{
				_verified.Remove( a );
				legs[ 0 ].Peer = b;
				legs[ 1 ].Peer = a;
				legs[ 0 ].Num = a;
				legs[ 1 ].Num = b;
				_orders[ a ] = legs[ 0 ];
				_orders[ b ] = legs[ 1 ];
				Open( legs[ 0 ], a );
				Open( legs[ 1 ], b );
			}
			else if( err == null )
			{
				_verified[ a ] = "OCO " + b;
				legs[ 0 ].Num = a;
				legs[ 1 ].Num = b;
			}
			string root = confirm ? "conditionalConfirm" : "conditionalVerify";
			return new Resp( "<" + root + ">" + Errors( err ) + "<order><orderA>" + OrderXml( legs[ 0 ] ) + "</orderA><orderB>" + OrderXml( legs[ 1 ] ) + "</orderB></order></" + root + ">" );
		}

		// XML=<GetWatchlist><listId>ID or empty</listId>... lists the user's watch lists (with their
		// symbols when one list is asked for); XML=<EditWatchlist tran="add"><acctName>N</acctName>
		// <position><symbol>S</symbol>... creates list N or adds the symbols to it.
		static Resp Watchlist( User u, string xml )
		{
			var d = new XmlDocument();
			try
			{
				d.LoadXml( xml );
			}
			catch( XmlException e )
			{
				return new Resp( "<?xml version=\"1.0\"?><WatchlistAndBasketResp ERROR=\"2\">" + El( "message", e.Message ) + "</WatchlistAndBasketResp>" );
			}
			var root = d.DocumentElement;
			if( root.Name == "EditWatchlist" && root.GetAttribute( "tran" ) == "add" )
			{
				string name = root.SelectSingleNode( "acctName" )?.InnerText ?? "";
				var list = u.Lists.FirstOrDefault( l => l[ 1 ] == name ) ?? new[] { ( ++_nextList ).ToString(), name };
				u.Lists.Remove( list );
				list = list.Take( 2 ).Concat( list.Skip( 2 ).Concat( root.SelectNodes( "position/symbol" ).Cast<XmlNode>().Select( n => n.InnerText.Trim().ToUpperInvariant() ) ).Distinct() ).ToArray();
				u.Lists.Add( list );
				return new Resp( "<?xml version=\"1.0\"?><WatchlistResp ERROR=\"0\">" + ListXml( list, false, true ) + "</WatchlistResp>" );
			}
			if( root.Name != "GetWatchlist" )
				return new Resp( "<?xml version=\"1.0\"?><WatchlistAndBasketResp ERROR=\"2\"/>" );
			string id = root.SelectSingleNode( "listId" )?.InnerText ?? "";
			var lists = u.Lists.Where( l => id == "" || l[ 0 ] == id ).ToList();
			return new Resp( "<?xml version=\"1.0\"?><WatchlistAndBasketResp ERROR=\"" + ( lists.Count == 0 && id != "" ? "1" : "0" ) + "\">" +
				string.Concat( lists.Select( l => ListXml( l, true, id != "" ) ) ) + "</WatchlistAndBasketResp>" );
		}

		static string ListXml( string[] l, bool type, bool symbols )
		{
			return "<Account>" + ( type ? El( "acctype", "WL" ) : "" ) + El( "acctName", l[ 1 ] ) + El( "acctId", l[ 0 ] ) +
				( symbols ? string.Concat( l.Skip( 2 ).Select( s => "<Position>" + El( "symbol", s ) + "</Position>" ) ) : "" ) + "</Account>";
		}

		// The signals service: <base>/Service/<call> with userName, passwordHash (Base64 of the
		// password's MD5) and, for the signal calls, strongName, as query or form fields. Replies are
		// <Result><Type>Success|LoginFailed|NotSubscribed</Type><ResponseObject>...</ResponseObject></Result>.
		public static Resp Signals( Req q )
		{
			User u;
			string call = q.Path.Substring( q.Path.LastIndexOf( '/' ) + 1 );
			if( !q.Path.StartsWith( "/Service/" ) )
				return new Resp( 404, "Unknown service " + q.Path );
			if( !_users.TryGetValue( q[ "userName" ], out u ) || Md5Base64( u.Password ) != q[ "passwordHash" ].Replace( ' ', '+' ) )
				return Result( "LoginFailed", "" );
			if( call == "GetTradingSystemsBySubscription" )
				return Result( "Success", string.Concat( u.Systems.Select( x => "<TradingSystems>" + El( "Name", x[ 0 ] ) + El( "StrongName", x[ 1 ] ) + El( "StatusType", x[ 2 ] ) + "</TradingSystems>" ) ) );
			var sys = u.Systems.FirstOrDefault( x => x[ 1 ] == q[ "strongName" ] );
			if( call != "GetSystemSignalsBySubscription" && call != "NoSignalReportExists" )
				return new Resp( 404, "Unknown call " + call );
			if( sys == null )
				return Result( "NotSubscribed", "" );
			// One signal per symbol from the last completed day: buy above the 10-day average, sell
			// below it, limit at the close, about $10,000 worth.
			var signals = new StringBuilder();
			foreach( var s in sys.Skip( 3 ).Where( x => !Market.Unknown( x ) ) )
			{
				var days = Market.Days( s );
				if( days[ days.Count - 1 ].D == Market.Now.Date && Market.Now.Hour < 16 )
					days.RemoveAt( days.Count - 1 );
				double close = days[ days.Count - 1 ].C, avg = days.Skip( days.Count - 10 ).Average( b => b.C );
				signals.Append( "<SystemSignals>" + El( "ActionType", close > avg ? "Buy" : "Sell" ) + El( "Symbol", s ) + El( "Shares", Math.Max( 1, Math.Floor( 10000 / close ) ).ToString() ) +
					El( "OrderType", "Limit" ) + El( "OrderPrice", F( close ) ) + "</SystemSignals>" );
			}
			return Result( "Success", call == "NoSignalReportExists" ? ( signals.Length == 0 ? "true" : "false" ) : signals.ToString() );
		}

		static Resp Result( string type, string response )
		{
			return new Resp( "<Result>" + El( "Type", type ) + "<ResponseObject>" + response + "</ResponseObject></Result>" );
		}
	}
}
