// Stands in for the market-data and research services: history bars (chartLite), symbol info and
// quotes (quoteLite, quote/full), analyst ratings, estimated earnings and insider transactions
// (the research API) and the equity summary score. Prices come from a deterministic generator
// seeded by the symbol: every symbol has a whole daily history from 1970 to today, and each day a
// minute path from its open to its close, so any range and scale can be asked for. Symbols starting
// with "ZZ" are unknown to every service and get its error answer; a history of a symbol ending in
// "-NC" comes without its CLOSE series.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using static StubServer.Util;

namespace StubServer
{
	class Bar
	{
		public DateTime D;
		public double O, H, L, C, V;
	}

	static class Market
	{
		static readonly TimeZoneInfo Et = Zone();
		static readonly DateTime Epoch = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );
		static readonly int[] Minutes = { 5, 1, 3, 5, 10, 15, 30, 60, 90 };
		static readonly string[] Ratings = { "Buy", "Outperform", "Hold", "Underperform", "Sell" };
		static readonly string[] Titles = { "CEO", "CFO", "COO", "Director", "VP" };
		static readonly Dictionary<string, List<Bar>> _walks = new Dictionary<string, List<Bar>>();

		static TimeZoneInfo Zone()
		{
			try { return TimeZoneInfo.FindSystemTimeZoneById( "America/New_York" ); }
			catch { return TimeZoneInfo.FindSystemTimeZoneById( "Eastern Standard Time" ); }
		}

		public static DateTime Now { get { return TimeZoneInfo.ConvertTimeFromUtc( DateTime.UtcNow, Et ); } }

		static long Unix( DateTime et )
		{
			return (long)( TimeZoneInfo.ConvertTimeToUtc( DateTime.SpecifyKind( et, DateTimeKind.Unspecified ), Et ) - Epoch ).TotalSeconds;
		}

		public static bool Unknown( string s ) { return s == "" || s.StartsWith( "ZZ", StringComparison.OrdinalIgnoreCase ); }
		static bool IsFund( string s ) { return s.Length == 5 && s.EndsWith( "X" ); }
		public static string Name( string s ) { return Unknown( s ) ? "" : s + ( IsFund( s ) ? " Fund" : " Corporation" ); }
		public static string Cusip( string s ) { return Unknown( s ) ? "" : Hex( "CUSIP" + s ).Substring( 0, 9 ); }
		static bool Weekday( DateTime d ) { return d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday; }
		static long Day( DateTime d ) { return d.Ticks / TimeSpan.TicksPerDay; }

		// A number in [0, 1) fixed by the symbol and two keys.
		static double R( string sym, long a, long b = 0 )
		{
			ulong z = Hash( sym ) + (ulong)a * 0x9E3779B97F4A7C15 + (ulong)b * 0xBF58476D1CE4E5B9;
			z = ( z ^ ( z >> 30 ) ) * 0xBF58476D1CE4E5B9;
			z = ( z ^ ( z >> 27 ) ) * 0x94D049BB133111EB;
			return ( ( z ^ ( z >> 31 ) ) >> 11 ) / (double)( 1UL << 53 );
		}

		static double Base( string sym ) { return 5 + 195 * R( sym, 1 ); }

		// The symbol's daily bars on every weekday from 1970 to today (today's as if the day were over).
		static List<Bar> Walk( string sym )
		{
			List<Bar> w;
			var today = Now.Date;
			string key = sym + today.ToString( "yyyyMMdd" );
			if( _walks.TryGetValue( key, out w ) )
				return w;
			w = new List<Bar>();
			double b = Base( sym ), c = b, lnb = Math.Log( b ), vol = 2e5 + 3e6 * R( sym, 2 );
			for( var d = new DateTime( 1970, 1, 1 ); d <= today; d = d.AddDays( 1 ) )
			{
				if( !Weekday( d ) )
					continue;
				long k = Day( d );
				double o = Math.Round( c * ( 1 + ( R( sym, k, 1 ) - 0.5 ) * 0.01 ), 2 );
				c = Math.Round( c * Math.Exp( ( R( sym, k, 2 ) - 0.5 ) * 0.05 + 0.01 * ( lnb - Math.Log( c ) ) ), 2 );
				w.Add( new Bar { D = d, O = o, C = c, H = Math.Round( Math.Max( o, c ) * ( 1 + R( sym, k, 3 ) * 0.015 ), 2 ),
					L = Math.Round( Math.Min( o, c ) * ( 1 - R( sym, k, 4 ) * 0.015 ), 2 ), V = Math.Round( vol * ( 0.5 + R( sym, k, 5 ) ) ) } );
			}
			return _walks[ key ] = w;
		}

		// Index of the last bar dated on or before d (-1 if none).
		static int At( List<Bar> w, DateTime d )
		{
			int lo = 0, hi = w.Count - 1;
			while( lo <= hi )
			{
				int mid = ( lo + hi ) / 2;
				if( w[ mid ].D <= d ) lo = mid + 1; else hi = mid - 1;
			}
			return hi;
		}

		// Minute k after 4:00 of day i: before 9:30 the price moves from the previous close to the
		// open, from 9:30 to 16:00 it follows the day's path to its close, after 16:00 it stays there.
		static Bar Minute( string sym, List<Bar> w, int i, int k )
		{
			Bar b = w[ i ];
			double pc = i > 0 ? w[ i - 1 ].C : b.O, o, c, v = b.V * 0.0003;
			if( k < 330 )
			{
				o = pc + ( b.O - pc ) * k / 330;
				c = pc + ( b.O - pc ) * ( k + 1 ) / 330;
			}
			else if( k < 720 )
			{
				o = k == 330 ? b.O : Path( sym, b, k - 331 );
				c = Path( sym, b, k - 330 );
				v = b.V / 390 * ( 0.5 + R( sym, Day( b.D ), 1000 + k ) );
			}
			else
				o = c = b.C;
			o = Math.Round( o, 2 );
			c = Math.Round( c, 2 );
			return new Bar { D = b.D.AddMinutes( 240 + k ), O = o, C = c, H = Math.Max( o, c ), L = Math.Min( o, c ), V = Math.Round( v ) };
		}

		static double Path( string sym, Bar b, int j )
		{
			double f = ( j + 1 ) / 390.0;
			double p = b.O + ( b.C - b.O ) * f + ( b.H - b.L ) * 0.4 * ( R( sym, Day( b.D ), 100 + j ) - 0.5 ) * Math.Sin( Math.PI * f );
			return Math.Min( b.H, Math.Max( b.L, p ) );
		}

		// Bars of n minutes starting in [from, to] and not after now; regular hours unless ext.
		static List<Bar> Intraday( string sym, int n, bool ext, DateTime from, DateTime to )
		{
			var w = Walk( sym );
			var res = new List<Bar>();
			var now = Now;
			int first = ext ? 0 : 330, end = ext ? 960 : 720;
			for( int i = Math.Max( 0, At( w, from.Date ) ); i < w.Count && w[ i ].D <= to; i++ )
				for( int k = first; k < end; k += n )
				{
					var t = w[ i ].D.AddMinutes( 240 + k );
					if( t < from || t > to || t > now )
						continue;
					Bar bar = null;
					for( int m = k; m < Math.Min( k + n, end ) && w[ i ].D.AddMinutes( 240 + m ) <= now; m++ )
					{
						var x = Minute( sym, w, i, m );
						if( bar == null )
							bar = new Bar { D = t, O = x.O, H = x.H, L = x.L, C = x.C, V = x.V };
						else
							Merge( bar, x );
					}
					res.Add( bar );
				}
			return res;
		}

		static void Merge( Bar into, Bar x )
		{
			into.H = Math.Max( into.H, x.H );
			into.L = Math.Min( into.L, x.L );
			into.C = x.C;
			into.V += x.V;
		}

		// Daily bars up to now: today's bar, once the session has opened, holds the day so far.
		public static List<Bar> Days( string sym )
		{
			var w = Walk( sym );
			var now = Now;
			var last = w[ w.Count - 1 ];
			if( last.D != now.Date || now.Hour >= 16 )
				return w;
			var days = w.GetRange( 0, w.Count - 1 );
			if( now.TimeOfDay >= TimeSpan.FromHours( 9.5 ) )
			{
				var today = Intraday( sym, 390, false, last.D, now )[ 0 ];
				today.D = last.D;
				days.Add( today );
			}
			return days;
		}

		public class Quote
		{
			public DateTime T;
			public double Last, Prev, Bid, Ask;
			public Bar Day;
		}

		public static Quote Get( string sym )
		{
			var d = Days( sym );
			Bar b = d[ d.Count - 1 ];
			var now = Now;
			var q = new Quote { Day = b, Last = b.C, Prev = d[ d.Count - 2 ].C, T = b.D == now.Date && now.Hour < 16 ? now : b.D.AddHours( 16 ) };
			double spread = Math.Max( 0.01, Math.Round( b.C * 0.0005, 2 ) );
			q.Bid = Math.Round( b.C - spread, 2 );
			q.Ask = Math.Round( b.C + spread, 2 );
			return q;
		}

		public static Resp Handle( Req q )
		{
			if( q.Path.EndsWith( "/chartLite.phtml" ) )
				return Chart( q );
			var syms = q[ q.Path.EndsWith( "/quoteLite.phtml" ) ? "p1" : "symbols" ].Split( ',' ).Select( s => s.Trim().ToUpperInvariant() ).ToList();
			var x = new StringBuilder();
			if( q.Path.EndsWith( "/quoteLite.phtml" ) )
			{
				bool none = syms.All( Unknown );
				x.Append( "<FQLR><STATUS ERROR_CODE=\"" + ( none ? "1" : "0" ) + "\" ERROR_TEXT=\"" + ( none ? Esc( "Unknown symbol " + string.Join( ",", syms ) ) : "" ) + "\"/>" );
				foreach( var s in syms )
				{
					if( Unknown( s ) )
					{
						x.Append( "<Q_L T=\"ERR\" S=\"" + Esc( s ) + "\"/>" );
						continue;
					}
					var t = Get( s );
					// Positions the program reads: 0 date, 1 time, 2 last, 3 change, 15 ask, 18 bid.
					var f = new[] { t.T.ToString( "MM/dd/yyyy", CultureInfo.InvariantCulture ), t.T.ToString( "h:mm:sstt", CultureInfo.InvariantCulture ),
						F( t.Last ), F( Math.Round( t.Last - t.Prev, 2 ) ), F( t.Day.O ), F( t.Day.H ), F( t.Day.L ), F( t.Day.V ), F( t.Prev ),
						F( Math.Round( ( t.Last - t.Prev ) / t.Prev * 100, 2 ) ), Name( s ), "", "", "", "", F( t.Ask ), "100", "", F( t.Bid ), "100" };
					x.Append( "<Q_L T=\"" + ( IsFund( s ) ? "MF" : "EQ" ) + "\" S=\"" + Esc( s ) + "\" E=\"" + ( IsFund( s ) ? "M" : s.Length == 4 ? "Q" : "N" ) +
						"\" X=\"" + Esc( string.Join( "|", f ) ) + "\"/>" );
				}
				return new Resp( x.Append( "</FQLR>" ).ToString() );
			}
			if( !q.Path.EndsWith( "/service/quote/full" ) )
				return new Resp( 404, "Unknown service " + q.Path );
			x.Append( "<QUOTE>" );
			foreach( var s in syms )
			{
				bool bad = Unknown( s );
				x.Append( "<SYMBOL_RESPONSE><STATUS>" + El( "ERROR_CODE", bad ? "1" : "0" ) + El( "ERROR_TEXT", bad ? "Unknown symbol " + s : "" ) + "</STATUS>" + El( "SYMBOL", s ) );
				if( !bad )
				{
					var t = Get( s );
					x.Append( "<QUOTE_DATA>" + El( "LAST_PRICE", F( t.Last ) ) + El( "BID_PRICE", F( t.Bid ) ) + El( "ASK_PRICE", F( t.Ask ) ) + El( "PREVIOUS_CLOSE", F( t.Prev ) ) +
						El( "LAST_DATE", t.T.ToString( "MM/dd/yyyy", CultureInfo.InvariantCulture ) ) + El( "LAST_TIME", t.T.ToString( "h:mm:sstt", CultureInfo.InvariantCulture ) ) + "</QUOTE_DATA>" );
				}
				x.Append( "</SYMBOL_RESPONSE>" );
			}
			return new Resp( x.Append( "</QUOTE>" ).ToString() );
		}

		static DateTime Date( string s, string format, DateTime dflt )
		{
			DateTime d;
			return DateTime.TryParseExact( s, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out d ) ? d : dflt;
		}

		// granularity 1-8 with intraday=y: 1, 3, 5, 10, 15, 30, 60, 90 minutes; else 1 daily, 2 weekly, 3 monthly.
		static Resp Chart( Req q )
		{
			int g;
			int.TryParse( q[ "granularity" ], out g );
			DateTime from = Date( q[ "startDate" ], "yyyy/MM/dd-HH:mm:ss", DateTime.MinValue ), to = Date( q[ "endDate" ], "yyyy/MM/dd-HH:mm:ss", Now );
			var x = new StringBuilder( "<Chart>" );
			foreach( var raw in q[ "p1" ].Split( ',' ) )
			{
				var s = raw.Trim().ToUpperInvariant();
				x.Append( "<Symbol>" );
				if( Unknown( s ) )
					x.Append( "<Error>" + El( "ERROR_CODE", "404" ) + El( "TEXT", "Unknown symbol " + s ) + "</Error>" );
				else
				{
					List<Bar> bars;
					if( q[ "intraday" ] == "y" )
						bars = Intraday( s, Minutes[ g >= 1 && g <= 8 ? g : 0 ], q[ "incextendedhours" ] == "y", from, to );
					else
					{
						bars = new List<Bar>();
						foreach( var d in Days( s ).Where( d => d.D >= from.Date && d.D <= to.Date ) )
							if( bars.Count > 0 && ( g == 2 ? Week( bars[ bars.Count - 1 ].D ) == Week( d.D ) : g == 3 && bars[ bars.Count - 1 ].D.Month == d.D.Month && bars[ bars.Count - 1 ].D.Year == d.D.Year ) )
								Merge( bars[ bars.Count - 1 ], d );
							else
								bars.Add( new Bar { D = d.D, O = d.O, H = d.H, L = d.L, C = d.C, V = d.V } );
					}
					x.Append( El( "DESCRIPTION", Name( s ) ) + El( "SC_CODE", IsFund( s ) ? "M" : "E" ) + El( "TIMESTAMPS", string.Join( " ", bars.Select( b => Unix( b.D ) ) ) ) +
						"<VALUES>" + El( "OPEN", string.Join( " ", bars.Select( b => F( b.O ) ) ) ) + El( "HIGH", string.Join( " ", bars.Select( b => F( b.H ) ) ) ) +
						El( "LOW", string.Join( " ", bars.Select( b => F( b.L ) ) ) ) + ( s.EndsWith( "-NC" ) ? "" : El( "CLOSE", string.Join( " ", bars.Select( b => F( b.C ) ) ) ) ) +
						El( "VOLUME", string.Join( " ", bars.Select( b => F( b.V ) ) ) ) + "</VALUES>" );
					if( q[ "corpStart" ] != "" )
						x.Append( Actions( s, Date( q[ "corpStart" ], "yyyy/MM/dd-HH:mm:ss", DateTime.MinValue ), Date( q[ "corpEnd" ], "yyyy/MM/dd-HH:mm:ss", Now ) ) );
				}
				x.Append( "</Symbol>" );
			}
			return new Resp( x.Append( "</Chart>" ).ToString() );
		}

		static DateTime Week( DateTime d ) { return d.AddDays( -( ( (int)d.DayOfWeek + 6 ) % 7 ) ); }

		static DateTime NextWeekday( DateTime d )
		{
			while( !Weekday( d ) )
				d = d.AddDays( 1 );
			return d;
		}

		// Corporate actions in [from, to]: most stocks pay a quarterly cash dividend (CD.CN) of about
		// 0.4% of the price; now and then a stock splits 2 for 1 (SP) in June.
		static string Actions( string s, DateTime from, DateTime to )
		{
			var w = Walk( s );
			var acts = new List<Tuple<DateTime, string, double>>();
			for( int y = Math.Max( 1970, from.Year ); y <= to.Year; y++ )
			{
				foreach( int m in new[] { 2, 5, 8, 11 } )
				{
					var d = NextWeekday( new DateTime( y, m, 10 ) );
					int i = At( w, d );
					if( !IsFund( s ) && R( s, 5 ) < 0.6 && i >= 0 )
						acts.Add( Tuple.Create( d, "CD.CN", Math.Max( 0.01, Math.Round( w[ i ].C * 0.004, 2 ) ) ) );
				}
				if( R( s, 6, y ) < 0.05 )
					acts.Add( Tuple.Create( NextWeekday( new DateTime( y, 6, 15 ) ), "SP", 2.0 ) );
			}
			acts = acts.Where( a => a.Item1 >= from.Date && a.Item1 <= to ).OrderBy( a => a.Item1 ).ToList();
			return "<CORPORATE_ACTIONS>" + El( "ACTION_TYPE", string.Join( " ", acts.Select( a => a.Item2 ) ) ) + El( "EX_DATE", string.Join( " ", acts.Select( a => Unix( a.Item1 ) ) ) ) +
				El( "RATE", string.Join( " ", acts.Select( a => F( a.Item3 ) ) ) ) + "</CORPORATE_ACTIONS>";
		}

		// The research API: <base>analystrating.asp|estimatedearnings.asp|securitysentiment.asp
		// ?symbols=A,B&fromDate=yyyyMMdd; records dated from fromDate (default ten years back) to today.
		public static Resp Wsod( Req q )
		{
			string api = q.Path.Substring( q.Path.LastIndexOf( '/' ) + 1 );
			if( api != "analystrating.asp" && api != "estimatedearnings.asp" && api != "securitysentiment.asp" )
				return new Resp( 404, "Unknown research service " + api );
			var today = Now.Date;
			var from = Date( q[ "fromDate" ].Length >= 8 ? q[ "fromDate" ].Substring( 0, 8 ) : "", "yyyyMMdd", today.AddYears( -10 ) );
			var x = new StringBuilder( "<data>" );
			foreach( var raw in q[ "symbols" ].Split( ',' ).Where( r => r.Trim() != "" ) )
			{
				var s = raw.Trim().ToUpperInvariant();
				x.Append( "<symbol_data>" + El( "status", Unknown( s ) ? "0" : "1" ) + El( "input_symbol", raw.Trim() ) + El( "symbol", Unknown( s ) ? "" : s ) );
				if( !Unknown( s ) )
				{
					var cols = new List<string>[ 7 ];
					for( int i = 0; i < 7; i++ )
						cols[ i ] = new List<string>();
					string[] names;
					if( api == "estimatedearnings.asp" )
					{
						names = new[] { "CalendarYear", "FY", "CurQTR", "CurQTRMonth", "SUMTTMMeanValue", "SumFTMMeanValue", "EPSCurQ" };
						Earnings( s, from, today, cols );
					}
					else if( api == "analystrating.asp" )
					{
						names = new[] { "RatingEffectiveData", "firmName", "NormalizedRating", "ActionCode", "PrevNormalizedRating", "NormalizedNumericalRating", "AnalystName" };
						for( var d = from; d <= today; d = d.AddDays( 1 ) )
						{
							long k = Day( d );
							if( !Weekday( d ) || R( s, k, 200 ) >= 0.025 )
								continue;
							int now = (int)( R( s, k, 202 ) * 5 ), prev = (int)( R( s, k, 203 ) * 5 );
							Add( cols, d.ToString( "yyyyMMdd" ), "Research&nbsp;Desk&nbsp;" + (char)( 'A' + R( s, k, 201 ) * 8 ), Ratings[ now ],
								now < prev ? "UPGRADE" : now > prev ? "DOWNGRADE" : "REITERATE", Ratings[ prev ], ( now + 1 ).ToString(), "Analyst&nbsp;" + (char)( 'A' + R( s, k, 204 ) * 20 ) );
						}
					}
					else
					{
						// Insider transactions: the element and field names FundamentalItemInsiderTransaction reads.
						names = new[] { "date", "TransactionType", "Shares", "Insider", "Title" };
						for( var d = from; d <= today; d = d.AddDays( 1 ) )
						{
							long k = Day( d );
							if( Weekday( d ) && R( s, k, 400 ) < 0.02 )
								for( int r = 0; r <= R( s, k, 401 ) * 3; r++ )
									Add( cols, d.ToString( "yyyyMMdd" ), R( s, k, 410 + r ) < 0.5 ? "B" : "S", ( 100 * ( 1 + (int)( R( s, k, 420 + r ) * 50 ) ) ).ToString(),
										"Insider-" + (char)( 'A' + R( s, k, 430 + r ) * 8 ), Titles[ (int)( R( s, k, 440 + r ) * Titles.Length ) ] );
						}
						x.Append( "<InsiderTransactions>" );
					}
					x.Append( El( "record_count", cols[ 0 ].Count.ToString() ) );
					for( int i = 0; i < names.Length; i++ )
						x.Append( El( names[ i ], string.Join( i >= 3 && names.Length == 5 ? "," : " ", cols[ i ] ) ) );
					if( names.Length == 5 )
						x.Append( "</InsiderTransactions>" );
				}
				x.Append( "</symbol_data>" );
			}
			return new Resp( x.Append( "</data>" ).ToString() );
		}

		static void Add( List<string>[] cols, params string[] values )
		{
			for( int i = 0; i < values.Length; i++ )
				cols[ i ].Add( values[ i ] );
		}

		// Quarterly earnings estimates for fiscal years ending in June, September or December, for
		// quarters ending from `from` to three months ahead.
		static void Earnings( string s, DateTime from, DateTime today, List<string>[] cols )
		{
			int fyEnd = new[] { 6, 9, 12 }[ (int)( R( s, 300 ) * 3 ) ];
			Func<int, double> eps = k => Math.Round( Base( s ) * ( 0.006 + 0.008 * R( s, 301, k ) ), 2 );
			for( int fy = from.Year - 1; fy <= today.Year + 2; fy++ )
				for( int q = 1; q <= 4; q++ )
				{
					int month = ( fyEnd + 3 * q - 1 ) % 12 + 1, year = month > fyEnd ? fy - 1 : fy, k = fy * 4 + q;
					var end = new DateTime( year, month, DateTime.DaysInMonth( year, month ) );
					if( end >= from && end <= today.AddMonths( 3 ) )
						Add( cols, year.ToString(), fy.ToString(), q.ToString(), month.ToString(), F( Enumerable.Range( k - 3, 4 ).Sum( eps ) ),
							F( Enumerable.Range( k + 1, 4 ).Sum( eps ) ), F( eps( k ) ) );
				}
		}

		// Equity summary score: /research/net/API/DataGovernance/RalvaLia?symbols=A|B&startDate=M-d-yyyy
		// &endDate=M-d-yyyy; one score each Friday in the range, moving slowly between 1.1 and 9.9.
		public static Resp Ess( Req q )
		{
			if( q.Path != "/research/net/API/DataGovernance/RalvaLia" )
				return new Resp( 404, "Unknown service " + q.Path );
			DateTime today = Now.Date, from = Date( q[ "startDate" ], "M-d-yyyy", today.AddYears( -1 ) ), to = Date( q[ "endDate" ], "M-d-yyyy", today );
			var x = new StringBuilder( "<data>" );
			foreach( var raw in q[ "symbols" ].Split( '|' ) )
			{
				var s = raw.Trim().ToUpperInvariant();
				x.Append( "<Event>" + El( "Symbol", raw ) );
				if( Unknown( s ) )
					x.Append( El( "Error", "Symbol not found: " + raw ) );
				else
				{
					x.Append( "<EquitySummaryScoreHistoryList>" );
					for( var d = from; d <= to && d <= today; d = d.AddDays( 1 ) )
					{
						long w = Day( d ) / 7;
						if( d.DayOfWeek == DayOfWeek.Friday )
							x.Append( "<EquitySummaryScoreHistory>" + El( "Date", d.ToString( "M/d/yyyy", CultureInfo.InvariantCulture ) ) +
								El( "Score", F( Math.Round( 5.5 + 4.4 * Math.Sin( 2 * Math.PI * ( w / ( 20 + 40 * R( s, 500 ) ) + R( s, 501 ) ) ), 1 ) ) ) +
								El( "NumberOfFirms", ( 3 + (int)( R( s, 502, w / 13 ) * 12 ) ).ToString() ) + "</EquitySummaryScoreHistory>" );
					}
					x.Append( "</EquitySummaryScoreHistoryList>" );
				}
				x.Append( "</Event>" );
			}
			return new Resp( x.Append( "</data>" ).ToString() );
		}
	}
}
