// Stands in for the remote services the program calls: brokerage sign-in, accounts and trading,
// quotes and history bars, research, metrics, the update check with its installer and the
// trading-signals service.
// It is an HTTP proxy on 127.0.0.1 (port from the first argument or STUB_PORT, default 8877): it
// answers CONNECT for the program's own host names with TLS (certificate server.pfx in
// RALVALIA_STUB_DIR, made and trusted by env.sh), serves plain http requests sent through it too,
// and computes every reply from the request and its own in-memory state. Requests sent to it
// directly, not as a proxy, reach the test-only calls under /_stub/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace StubServer
{
	class Req
	{
		public string Method, Host, Path, Url, Body = "";
		public Dictionary<string, string> Query = Dict(), Form = Dict(), Headers = Dict();
		public Dictionary<string, string> Cookies = new Dictionary<string, string>();

		public static Dictionary<string, string> Dict() { return new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase ); }

		// A field of the form body, else of the query string, else "".
		public string this[ string key ]
		{
			get { string v; return Form.TryGetValue( key, out v ) || Query.TryGetValue( key, out v ) ? v : ""; }
		}

		public static void Parse( string s, Dictionary<string, string> into )
		{
			foreach( var pair in s.Split( '&' ) )
			{
				int eq = pair.IndexOf( '=' );
				if( pair != "" )
					into[ Unescape( eq < 0 ? pair : pair.Substring( 0, eq ) ) ] = eq < 0 ? "" : Unescape( pair.Substring( eq + 1 ) );
			}
		}

		static string Unescape( string s )
		{
			try { return Uri.UnescapeDataString( s.Replace( '+', ' ' ) ); }
			catch { return s; }
		}
	}

	class Resp
	{
		public int Status = 200;
		public string Type = "text/xml; charset=utf-8", Body;
		public List<string> Headers = new List<string>();

		public Resp( string xml ) { Body = xml; }
		public Resp( int status, string body, string type = "text/plain; charset=utf-8" ) { Status = status; Body = body; Type = type; }
	}

	static class Util
	{
		public static ulong Hash( string s )
		{
			ulong h = 14695981039346656037;
			foreach( char c in s )
				h = ( h ^ c ) * 1099511628211;
			return h;
		}

		public static string Hex( string s ) { return Hash( s ).ToString( "X16" ); }
		public static string Esc( string s ) { return SecurityElement.Escape( s ?? "" ); }
		public static string El( string name, string value ) { return "<" + name + ">" + Esc( value ) + "</" + name + ">"; }
		public static string F( double v ) { return v.ToString( "0.####", CultureInfo.InvariantCulture ); }

		public static string Md5Base64( string s )
		{
			using( var md5 = MD5.Create() )
				return Convert.ToBase64String( md5.ComputeHash( Encoding.UTF8.GetBytes( s ) ) );
		}
	}

	static class Program
	{
		// Every host name the program's code calls; the certificate made by env.sh lists each one.
		public static readonly string[] Hosts = { "login.brokerage.example", "accounts.example", "oltx.dratefen.com",
			"watchlists.dratefen.com", "fastquote.dratefen.com", "fastquote.contoso.example", "www.contoso.example",
			"research.example", "research-relay.example", "visitor-id.example", "metrics-gateway.example",
			"updates.example", "signals.example" };
		public static string Dir;
		static X509Certificate2 _cert;
		static readonly object _gate = new object();
		static readonly List<string> _metrics = new List<string>();
		static readonly Dictionary<string, Version> _published = new Dictionary<string, Version>( StringComparer.OrdinalIgnoreCase );
		static int _visitors;

		static int Main( string[] args )
		{
			if( args.Length > 0 && args[ 0 ] == "--hosts" )
			{
				Console.WriteLine( string.Join( " ", Hosts ) );
				return 0;
			}
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			int port = int.Parse( args.Length > 0 ? args[ 0 ] : Env( "STUB_PORT", "8877" ) );
			Dir = Env( "RALVALIA_STUB_DIR", Path.GetTempPath() );
			_cert = new X509Certificate2( Path.Combine( Dir, "server.pfx" ), "stub" );
			Broker.Init();
			var listener = new TcpListener( IPAddress.Loopback, port );
			listener.Start();
			Console.WriteLine( "StubServer listening on 127.0.0.1:" + port );
			while( true )
			{
				var client = listener.AcceptTcpClient();
				Task.Run( () => Serve( client ) );
			}
		}

		public static string Env( string name, string dflt )
		{
			var v = Environment.GetEnvironmentVariable( name );
			return string.IsNullOrEmpty( v ) ? dflt : v;
		}

		static void Serve( TcpClient client )
		{
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			using( client )
			{
				client.NoDelay = true;
				try
				{
					Stream s = client.GetStream();
					string tunnel = null;
					while( true )
					{
						string head = ReadHead( s );
						if( head == null )
							return;
						var lines = head.Split( new[] { "\r\n" }, StringSplitOptions.None );
						var first = lines[ 0 ].Split( ' ' );
						var q = new Req { Method = first[ 0 ] };
						foreach( var line in lines.Skip( 1 ) )
						{
							int colon = line.IndexOf( ':' );
							if( colon > 0 )
								q.Headers[ line.Substring( 0, colon ).Trim() ] = line.Substring( colon + 1 ).Trim();
						}
						if( q.Method == "CONNECT" )
						{
							tunnel = first[ 1 ].Split( ':' )[ 0 ].ToLowerInvariant();
							if( !Hosts.Contains( tunnel ) )
							{
								Write( s, new Resp( 502, "This proxy serves only the program's own hosts, not " + tunnel ), false );
								return;
							}
							WriteRaw( s, "HTTP/1.1 200 Connection established\r\n\r\n" );
							var ssl = new SslStream( s );
							ssl.AuthenticateAsServer( _cert, false, SslProtocols.Tls12, false );
							s = ssl;
							continue;
						}
						string target = first[ 1 ], v;
						if( target.StartsWith( "http://" ) || target.StartsWith( "https://" ) )
						{
							var uri = new Uri( target );
							q.Host = uri.Host;
							target = uri.PathAndQuery;
						}
						else
							q.Host = tunnel ?? ( q.Headers.TryGetValue( "Host", out v ) ? v.Split( ':' )[ 0 ] : "" );
						q.Host = q.Host.ToLowerInvariant();
						q.Url = ( tunnel != null ? "https://" : "http://" ) + q.Host + target;
						int mark = target.IndexOf( '?' );
						q.Path = mark < 0 ? target : target.Substring( 0, mark );
						if( mark >= 0 )
							Req.Parse( target.Substring( mark + 1 ), q.Query );
						if( q.Headers.TryGetValue( "Expect", out v ) && v.ToLowerInvariant() == "100-continue" )
							WriteRaw( s, "HTTP/1.1 100 Continue\r\n\r\n" );
						if( q.Headers.TryGetValue( "Content-Length", out v ) && int.Parse( v ) > 0 )
							q.Body = Encoding.UTF8.GetString( ReadBytes( s, int.Parse( v ) ) );
						if( q.Headers.TryGetValue( "Content-Type", out v ) && v.StartsWith( "application/x-www-form-urlencoded" ) )
							Req.Parse( q.Body, q.Form );
						if( q.Headers.TryGetValue( "Cookie", out v ) )
							foreach( var c in v.Split( ';' ) )
								if( c.IndexOf( '=' ) > 0 )
									q.Cookies[ c.Substring( 0, c.IndexOf( '=' ) ).Trim() ] = c.Substring( c.IndexOf( '=' ) + 1 ).Trim();
						Resp r;
						try
						{
							lock( _gate )
								r = Route( q );
						}
						catch( Exception e )
						{
							r = new Resp( 500, e.ToString() );
						}
						Console.WriteLine( "{0:HH:mm:ss} {1} {2} -> {3}", DateTime.Now, q.Method, q.Url, r.Status );
						bool close = q.Headers.TryGetValue( "Connection", out v ) && v.ToLowerInvariant() == "close";
						Write( s, r, !close );
						if( close )
							return;
					}
				}
				catch( Exception e )
				{
					Console.WriteLine( "connection ended: " + e.Message );
				}
			}
		}

		static Resp Route( Req q )
		{
			switch( q.Host )
			{
				case "login.brokerage.example":
					return Broker.SignIn( q );
				case "accounts.example":
				case "oltx.dratefen.com":
				case "watchlists.dratefen.com":
					return Broker.Handle( q );
				case "signals.example":
					return Broker.Signals( q );
				case "fastquote.dratefen.com":
				case "fastquote.contoso.example":
					return Market.Handle( q );
				case "research.example":
					return Market.Wsod( q );
				case "research-relay.example":
					return Market.Ess( q );
				case "www.contoso.example":
					return Tracking( q );
				case "visitor-id.example":
				case "metrics-gateway.example":
					return Metrics( q );
				case "updates.example":
					return Updates( q );
				case "127.0.0.1":
				case "localhost":
					return Control( q );
			}
			return new Resp( 404, "Unknown host " + q.Host );
		}

		// The site's front page gives a new visitor its tracking cookie MC.
		static Resp Tracking( Req q )
		{
			var r = new Resp( 200, "<html><body>" + Util.Esc( q.Path ) + "</body></html>", "text/html" );
			if( !q.Cookies.ContainsKey( "MC" ) )
				r.Headers.Add( "Set-Cookie: MC=" + Util.Hex( "visitor" + ++_visitors + DateTime.UtcNow.Ticks ) + "; Domain=.contoso.example; Path=/" );
			return r;
		}

		// Visitor identification answers the member id for the MC cookie; the metrics gateway records
		// an event when it names the event, machine, member and application.
		static Resp Metrics( Req q )
		{
			string mc;
			if( q.Host == "visitor-id.example" )
			{
				if( !q.Path.EndsWith( "/visitoridentification/v1" ) )
					return new Resp( 404, "Unknown service " + q.Path );
				if( !q.Cookies.TryGetValue( "MC", out mc ) )
					return new Resp( 401, "{\"error\":\"no visitor cookie\"}", "application/json" );
				return new Resp( 200, "{\"visitorIdentification\":{\"cvi\":{\"p2\":\"MID" + Util.Hex( mc ) + "\"}}}", "application/json" );
			}
			if( q.Path != "/exec" )
				return new Resp( 404, "Unknown service " + q.Path );
			var missing = new[] { "event_name", "tid", "mid", "app_name" }.Where( k => q[ k ] == "" ).ToList();
			if( missing.Count > 0 )
				return new Resp( 400, "{\"status\":\"rejected\",\"missing\":\"" + string.Join( ",", missing ) + "\"}", "application/json" );
			_metrics.Add( q[ "event_name" ] + " " + q[ "app_name" ] + " " + q[ "mid" ] + " " + q[ "appVersion" ] );
			int count = _metrics.Count( m => m.StartsWith( q[ "event_name" ] + " " ) );
			return new Resp( 200, "{\"status\":\"accepted\",\"event\":\"" + q[ "event_name" ] + "\",\"count\":" + count + "}", "application/json" );
		}

		// /ralvalia/update?product=P&version=V tells whether a newer version of P (the program, or an
		// extension by its file name) was published and where its installer is. Nothing is published
		// unless a test does it.
		static Resp Updates( Req q )
		{
			if( q.Path.StartsWith( "/ralvalia/installer/" ) )
				return new Resp( 200, "MZ" + new string( '.', 300000 ), "application/octet-stream" );
			if( q.Path != "/ralvalia/update" )
				return new Resp( 404, "Unknown service " + q.Path );
			Version installed, latest;
			if( !Version.TryParse( q[ "version" ], out installed ) )
				return new Resp( 400, "<update error=\"version expected\"/>" );
			if( !_published.TryGetValue( q[ "product" ], out latest ) || latest < installed )
				latest = installed;
			return new Resp( "<update product=\"" + Util.Esc( q[ "product" ] ) + "\" installed=\"" + installed + "\" latest=\"" + latest +
				"\" available=\"" + ( latest > installed ? "true" : "false" ) +
				"\" installer=\"https://updates.example/ralvalia/installer/" + Util.Esc( Uri.EscapeDataString( q[ "product" ] ) ) + "-" + latest + ".exe\"/>" );
		}

		// Test-only calls, reached only by requests sent straight to the server.
		static Resp Control( Req q )
		{
			switch( q.Path )
			{
				case "/_stub/user":
					Broker.AddUser( q[ "name" ], q[ "password" ] );
					return new Resp( 200, "ok" );
				case "/_stub/expire":
					return new Resp( 200, Broker.Expire( q[ "user" ] ) + " sessions ended" );
				case "/_stub/subscribe":
					return new Resp( 200, Broker.Subscribe( q[ "user" ], q[ "system" ], q[ "symbols" ], q[ "status" ] ) );
				case "/_stub/publish":
					_published[ q[ "product" ] ] = Version.Parse( q[ "version" ] );
					return new Resp( 200, "ok" );
				case "/_stub/metrics":
					return new Resp( 200, string.Join( "\n", _metrics ) );
			}
			return new Resp( 404, "Unknown call " + q.Path );
		}

		static string ReadHead( Stream s )
		{
			var b = new List<byte>();
			while( true )
			{
				int c = s.ReadByte();
				if( c < 0 )
					return null;
				b.Add( (byte)c );
				int n = b.Count;
				if( n >= 4 && c == '\n' && b[ n - 2 ] == '\r' && b[ n - 3 ] == '\n' && b[ n - 4 ] == '\r' )
					return Encoding.ASCII.GetString( b.ToArray(), 0, n - 4 );
			}
		}

		static byte[] ReadBytes( Stream s, int count )
		{
			var buf = new byte[ count ];
			for( int got = 0, n; got < count; got += n )
				if( ( n = s.Read( buf, got, count - got ) ) <= 0 )
					throw new EndOfStreamException();
			return buf;
		}

		static void WriteRaw( Stream s, string text )
		{
			var b = Encoding.ASCII.GetBytes( text );
			s.Write( b, 0, b.Length );
			s.Flush();
		}

		static void Write( Stream s, Resp r, bool keepAlive )
		{
			var body = Encoding.UTF8.GetBytes( r.Body );
			var h = new StringBuilder( "HTTP/1.1 " + r.Status + " " + (HttpStatusCode)r.Status + "\r\nContent-Type: " + r.Type +
				"\r\nContent-Length: " + body.Length + "\r\nConnection: " + ( keepAlive ? "keep-alive" : "close" ) + "\r\n" );
			foreach( var x in r.Headers )
				h.Append( x ).Append( "\r\n" );
			var all = Encoding.ASCII.GetBytes( h.Append( "\r\n" ).ToString() ).Concat( body ).ToArray();
			s.Write( all, 0, all.Length );
			s.Flush();
		}
	}
}
