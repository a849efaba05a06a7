/*
 * Base class for form-encoded calls to the trading and watch-list web services; subclasses supply
 * the address and a template with @TAG@ placeholders, and read results from the parsed response. A
 * run goes through CreateRequest, which fills the template and writes it as the query string or
 * POST body. ProcessRequest then sends it with the authentication provider's cookies, turns
 * redirects and refresh errors into a login timeout, and loads the body into a namespace-free
 * XmlDocument. The subclass's ProcessCompletedRequest runs last. Failures are logged and kept in
 * Exception, and response logging to files is switched on by the LogRequests app setting.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Globalization;
using System.Configuration;

namespace RalvaLia.DataProviders
{
	public abstract class OLTXRequest
	{
		/// <summary>
		/// Raised once per asynchronous run: success is true after ProcessCompletedRequest returns
		/// and false when any step threw.
		/// </summary>
		public delegate void OLTXRequestCallback( OLTXRequest request, bool success );

		private static string _logDirectory;
		private static bool _writeLogs;
		private static Object _stringLock;
		private static Object _xmlLock;

		static OLTXRequest()
		{
			_logDirectory = System.Windows.Forms.Application.UserAppDataPath + "\\Logs\\";
			_writeLogs = false;
			_stringLock = new object();
			_xmlLock = new object();

			// A missing LogRequests setting makes the indexer return null and the ToUpper call
			// then throws; the empty catch leaves logging off in that case.
			try
			{
				if( System.Configuration.ConfigurationManager.AppSettings[ "LogRequests" ].ToUpper() == "TRUE" )
					_writeLogs = true;
			}
			catch { }
		}

		public virtual string Url
		{
			// BaseUrl passes through the authentication provider before use; CreateRequest and the
			// error logs read this transformed value.
			get { return DratefenAuthenticationProvider.Instance.TransformUrl( this.BaseUrl ); }
		}

		public abstract string BaseUrl
		{
			get;
		}

		public string RequestName
		{
			get
			{
				// Strips the prefix and suffix from the class name, e.g. OLTXWatchListGetRequest
				// gives "WatchListGet"; ProcessRequest uses this to exempt watch-list calls from
				// login-timeout handling.
				return this.GetType().Name.Replace( "OLTX", "" ).Replace( "Request", "" );
			}
		}

		public virtual string Method
		{
			get { return "POST"; }
		}

		public virtual string ContentType
		{
			get { return "application/x-www-form-urlencoded"; }
		}

		public string Template
		{
			get;
			set;
		} = "";

		public string ResponseString
		{
			get;
			set;
		}

		public XmlDocument ResponseXml
		{
			get;
			set;
		}

		public abstract string BaseTemplate
		{
			get;
		}

		public virtual void ReplaceTemplateTags()
		{
			this.Template = this.BaseTemplate;

			// Affects only templates containing the literal PRODUCT=ATP, and applies to every
			// subclass that calls this base method.
			this.Template = this.Template.Replace( "PRODUCT=ATP", "PRODUCT=LW" );

			// Has an effect only on templates that contain @ATVersion@.
			ReplaceTag( "ATVersion", "10" );
		}

		public void ReplaceTag( string tag, string value )
		{
			// Replaces every occurrence of the placeholder; a tag absent from the template leaves
			// it unchanged.
			this.Template = this.Template.Replace( "@" + tag + "@", value );
		}

		public void ClearTags( params string[] tags )
		{
			foreach( var tag in tags )
				ReplaceTag( tag, "" );
		}

		public virtual bool RunSynchronously()
		{
			try
			{
				// CreateRequest already sends the body for POST, so the three steps must run in
				// this order.
				var request = this.CreateRequest();
				this.ProcessRequest( request );
				this.ProcessCompletedRequest();
				return true;
			}
			catch( Exception e )
			{
				Logger.Log( this, "Error in RunSynchronously [" + this.Url + "]", e );
				this.Exception = e;
				return false;
			}
		}

		public virtual void RunAsynchronously( OLTXRequestCallback callback )
		{
			// The work runs on a thread-pool thread, so the callback also runs there and not on
			// the caller's thread.
			System.Threading.Tasks.Task.Run( () =>
			{
				try
				{
					var request = this.CreateRequest();
					this.ProcessRequest( request );
					this.ProcessCompletedRequest();

					if( callback != null )
						callback( this, true );
				}
				catch( Exception e )
				{
					Logger.Log( this, "Error in RunAsynchronously [" + this.Url + "]", e );
					this.Exception = e;

					if( callback != null )
						callback( this, false );
				}
			} );
		}

		public virtual void ProcessCompletedRequest()
		{
		}

		public Exception Exception
		{
			get;
			set;
		}

		public string GetNodeAttribute( XmlNode node, string attr )
		{
			if( node.Attributes == null )
				return "";

			if( node.Attributes[ attr ] == null )
				return "";

			return node.Attributes[ attr ].Value;
		}

		public string GetNodeValue( string nodePath )
		{
			return GetNodeValue( ResponseXml, nodePath );
		}

		public string GetNodeValue( XmlNode node, string nodePath )
		{
			// Returns "" when no response has been parsed yet, the same value as for a missing
			// node.
			if( this.ResponseXml == null )
				return "";

			try
			{
				// Only the first match is read; a malformed XPath lands in the catch below, which
				// logs and returns "".
				var v = node.SelectSingleNode( nodePath );

				if( v == null )
					return "";
				else
					return v.InnerText;
			}
			catch( Exception ex )
			{
				Logger.Log( this, "GetNodeValue error: " + node.ToString() + ", " + nodePath, ex );
				return "";
			}
		}

		public double GetNodeValueDouble( XmlNode node, string nodePath )
		{
			double ret = 0;
			string val = GetNodeValue( node, nodePath );

			try
			{
				// "12.75" gives 12.75; an empty or unparsable value leaves 0.
				ret = double.Parse( val, System.Globalization.CultureInfo.InvariantCulture );
			}
			catch { }

			return ret;
		}

		private HttpWebRequest CreateRequest()
		{
			this.ReplaceTemplateTags();
			string url = this.Url;

			// Templates hold "&amp;" between fields; they become real separators only here, after
			// all tags are filled.
			this.Template = this.Template.Replace( "&amp;", "&" );

			// For GET the filled template becomes the query string and no body is written.
			if( this.Method == "GET" )
				url += "?" + this.Template;

			var request = (HttpWebRequest)WebRequest.Create( url );
			request.Headers.Set( HttpRequestHeader.CacheControl, "No-cache" );
			request.Method = this.Method;

			request.CookieContainer = new CookieContainer();
			request.CookieContainer.Add( DratefenAuthenticationProvider.Instance.LoginCookies );
			// Login cookies go on every request, but for an address not containing "oltx" in any
			// letter case the whole container is replaced by the provider's cookies for that
			// domain.
			if( !this.Url.ToLower().Contains( "oltx" ) )
			{
				var cookies = DratefenAuthenticationProvider.Instance.GetCookiesForDomain( this.Url );
				request.CookieContainer = cookies;
			}

			// Redirects are not followed so that a 301 or 302 reaches ProcessRequest, which treats
			// it as an expired login.
			request.AllowAutoRedirect = false;
			request.UserAgent = "RalvaLiaPro";
			request.ContentType = ContentType;

			request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

			if( this.Method == "POST" )
			{
				// ASCII encoding turns any non-ASCII character in the template into '?';
				// ContentLength is set from the byte count before the body stream is opened.
				byte[] postBytes = new ASCIIEncoding().GetBytes( this.Template );
				request.ContentLength = postBytes.Length;
				Stream requestStream = request.GetRequestStream();
				requestStream.Write( postBytes, 0, postBytes.Length );
				requestStream.Close();
			}
			return request;
		}

		private void ProcessRequest( HttpWebRequest request )
		{
			Logger.Log( this, "Processing Request: " + request.RequestUri.ToString(), null );

			HttpWebResponse response = null;
			bool forceLoginError = false;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch( WebException we )
			{
				// With no response, e.g. a connection failure, there is nothing to inspect, so the
				// exception propagates.
				if( we.Response == null )
					throw we;

				response = (HttpWebResponse)we.Response;
				if( response.StatusCode == System.Net.HttpStatusCode.InternalServerError )
				{
					var sr = new StreamReader( response.GetResponseStream() );
					ResponseString = sr.ReadToEnd();
					// A 500 whose body holds a Refresh reason is treated as a login timeout
					// instead of an error; every other error status is closed and rethrown.
					if( ResponseString.Contains( "<Reason>Refresh</Reason>" ) )
						forceLoginError = true;
				}

				if( !forceLoginError )
				{
					response.Close();
					throw we;
				}
			}

			//Make sure the response is not a redirect
			if( DratefenAuthenticationProvider.Instance.ForceLogin )
				forceLoginError = true;
			else if( ( response.StatusCode == System.Net.HttpStatusCode.Found ) ||
				 ( response.StatusCode == System.Net.HttpStatusCode.Found ) ||
				 ( response.StatusCode == System.Net.HttpStatusCode.MovedPermanently ) ||
				 ( response.StatusCode == System.Net.HttpStatusCode.Moved ) )
				forceLoginError = true;

			// Watch-list requests skip this and carry on with whatever body came back.
			if( forceLoginError && !this.RequestName.ToUpper().Contains( "WATCHLIST" ) )
			{
				// Login Timeout detected
				DratefenAuthenticationProvider.Instance.LoginTimeout();
				response.Close();
				throw new LoginTimeoutException( "Status code: " + response.StatusCode );
			}

			// Cookies from each accepted response are passed to the authentication provider so
			// that later requests can send them.
			DratefenAuthenticationProvider.Instance.SaveResponseCookies( response.Cookies );

			var reader = new StreamReader( response.GetResponseStream() );
			// The body of a 500 that got this far was read above already.
			if( response.StatusCode != System.Net.HttpStatusCode.InternalServerError )
				ResponseString = reader.ReadToEnd();
			response.Close();

			if( _writeLogs )
			{
				if( !Directory.Exists( _logDirectory ) )
					Directory.CreateDirectory( _logDirectory );

				// One file per request type, overwritten by each response; the static lock
				// serialises writes from concurrent requests.
				var logPath = _logDirectory + this.GetType().Name + ".html";
				lock( _stringLock )
					File.WriteAllText( logPath, ResponseString );
			}

			ResponseXml = new XmlDocument();
			try
			{
				ResponseXml.LoadXml( this.ResponseString.Trim() );
				if( _writeLogs )
				{
					var logPath = _logDirectory + this.GetType().Name + ".xml";
					lock( _xmlLock )
						File.WriteAllText( logPath, ResponseXml.InnerXml );
				}

			}
			catch( Exception e )
			{
				var responseText = ResponseString;
				// Only the first 2048 characters of an unparsable body are logged.
				if( responseText.Length > 2048 )
					responseText = responseText.Substring( 0, 2048 );

				Logger.Log( this, "Error parsing XML Response from OLTX: " + responseText, e );
				throw e;
			}

			//OLTX Response: remove namespaces and namespace identifiers, ugh.
			string cleanUpResp = ResponseXml.InnerXml;
			// Removes default and prefixed xmlns declarations and xsi attributes, e.g. <q0:order
			// xmlns:q0="..."> becomes <q0:order >. The loop below then drops the q0: prefix, so
			// plain XPath paths such as tradeequityverify/order/orderNum match without a namespace
			// manager.
			string pattern = @"xmlns(:\w+)?=""([^""]+)""|xsi(:\w+)?=""([^""]+)""";
			cleanUpResp = Regex.Replace( cleanUpResp, pattern, "" );

			//Remove q0-q9 namespaces
			for( int i = 0; i < 10; i++ )
			{
				// Only prefixes q0 through q9 are stripped, by plain text replacement over the
				// whole document.
				var nsname = "q" + i + ":";
				cleanUpResp = cleanUpResp.Replace( nsname, "" );
			}

			var resp = new XmlDocument();
			resp.LoadXml( cleanUpResp );

			ResponseXml = resp;
		}
	}
}
