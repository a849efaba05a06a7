/*
 * Creates or updates a named watch list on the watch-list service by posting an XML payload with
 * one zero-quantity position per symbol, then reads the returned list back. ReplaceTemplateTags
 * fills in the name, a cash balance of 0 and the position elements built by BuildPositionXML.
 * ProcessCompletedRequest throws on a nonzero ERROR attribute and otherwise builds WatchList from
 * the Account elements of the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace RalvaLia.DataProviders
{
	public class OLTXWatchListEditRequest : OLTXRequest
	{
		private DratefenWatchList _wl;
		private string _wlName;
		private List<string> _symbols;

		public OLTXWatchListEditRequest( string wlName, List<string> symbols )
		{
			this._wlName = wlName;
			this._symbols = symbols;
		}

		/// <summary>
		/// Null until a run whose response holds at least one Account; when there are several, it
		/// holds the last one.
		/// </summary>
		public DratefenWatchList WatchList
		{
			get { return _wl; }
		}

		public override string BaseUrl
		{
			get { return "https://watchlists.dratefen.com/ftgw/fbc/ofwatchlist/ATPWatchlist"; }
		}

		public override string BaseTemplate
		{
			get
			{
				// Create or edit/update a watch list
				return "XML=<EditWatchlist tran=\"add\"><uuid>fe8b430a-223a-11de-bd87-ac196951aa77</uuid><acctName>@WATCHLIST_NAME@</acctName><cashBalance>@CASH_BAL@</cashBalance>@POSITION_LIST@</EditWatchlist>";
			}
		}

		public override void ReplaceTemplateTags()
		{
			base.ReplaceTemplateTags();

			ReplaceTag( "WATCHLIST_NAME", this._wlName );
			ReplaceTag( "CASH_BAL", "0" );
			ReplaceTag( "POSITION_LIST", BuildPositionXML() );
		}

		public override void ProcessCompletedRequest()
		{
			// Check for errors
			if( this.ResponseXml.ChildNodes?.Count > 1 )
			{
				// Index 1 is the second top-level node, taken as the root when a declaration node
				// comes first; documents with fewer top-level nodes skip this check.
				var root = this.ResponseXml.ChildNodes[1];
				if( root?.Attributes?[ "ERROR" ] != null )
				{
					string error = root.Attributes[ "ERROR" ].Value;
					// "0" means success; any other ERROR value becomes the exception message.
					if( error != "0" && error != null )
						throw new InvalidOperationException( root.Attributes[ "ERROR" ].Value );
				}
			}

			var accounts = this.ResponseXml.SelectNodes( "WatchlistResp/Account" );
			if( accounts == null || accounts.Count == 0 )
				return;

			foreach( XmlNode acct in accounts )
			{
				// Each Account replaces _wl, so only the last one read is kept.
				_wl = new DratefenWatchList();
				_wl.Name = GetNodeValue( acct, "acctName" );
				_wl.ID = GetNodeValue( acct, "acctId" );

				var positions = acct.SelectNodes( "Position" );
				foreach( XmlNode pos in positions )
				{
					string symbol = GetNodeValue( pos, "symbol" );
					_wl.WLPositions.Add( symbol );
				}
			}
		}

		private string BuildPositionXML()
		{
			var sb = new StringBuilder();

			string template = @"<position><symbol>{0}</symbol><quantity>0.0</quantity><purchase>0.0</purchase><note>Created by RalvaLia Pro</note><watch>N</watch></position>";

			// For symbols AAA and BBB this yields two position elements in list order; an empty
			// list sends none.
			foreach( string symbol in this._symbols )
				sb.Append( string.Format( template, symbol ) );

			return sb.ToString();
		}
	}
}
