/*
 * Fetches watch lists from the watch-list service. With no ID it lists every watch-list account
 * without positions; with an ID it also reads each returned list's symbols.
 * ProcessCompletedRequest applies an ERROR-attribute check, then adds one entry to WatchLists per
 * matching Account element.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace RalvaLia.DataProviders
{
	public class OLTXWatchListGetRequest : OLTXRequest
	{
		private string _wlID;
		private List<DratefenWatchList> _watchLists;

		public OLTXWatchListGetRequest( string watchListID = "" )
		{
			this._watchLists = new List<DratefenWatchList>();
			// The default "" sends an empty listId and also switches off position reading in
			// ProcessCompletedRequest.
			this._wlID = watchListID;
		}

		/// <summary>
		/// Entries accumulate; running the same instance again appends to the existing list.
		/// </summary>
		public List<DratefenWatchList> WatchLists
		{
			get { return this._watchLists; }
		}

		public override string BaseUrl
		{
			get { return "https://watchlists.dratefen.com/ftgw/fbc/ofwatchlist/ATPWatchlist"; }
		}

		public override string BaseTemplate
		{
			get
			{
				// Retrieve a watch list
				return "XML=<GetWatchlist><uuid>fe8b430a-223a-11de-bd87-ac196951aa77</uuid><listId>@WATCHLIST_ID@</listId><listType>@WATCHLIST_TYPE@</listType></GetWatchlist>";
			}
		}

		public override void ReplaceTemplateTags()
		{
			base.ReplaceTemplateTags();

			ReplaceTag( "WATCHLIST_ID", this._wlID );
			ReplaceTag( "WATCHLIST_TYPE", "" );
		}

		public override void ProcessCompletedRequest()
		{
			// Check for errors
			if( this.ResponseXml.ChildNodes?.Count > 1 )
			{
				var root = this.ResponseXml.ChildNodes[1];
				if( root?.Attributes?[ "ERROR" ] != null )
				{
					string error = root.Attributes[ "ERROR" ].Value;
					if( error != "0" && error != null )
						throw new InvalidOperationException( root.Attributes[ "ERROR" ].Value );
				}
			}

			// Keeps only Account elements whose acctype child is WL; if none match, WatchLists
			// stays empty.
			var accounts = this.ResponseXml.SelectNodes( "WatchlistAndBasketResp/Account[acctype='WL']" );
			if( accounts == null || accounts.Count == 0 )
				return;

			foreach( XmlNode acct in accounts )
			{
				DratefenWatchList wl = new DratefenWatchList();
				wl.Name = GetNodeValue( acct, "acctName" );
				wl.ID = GetNodeValue( acct, "acctId" );

				// Always set to an empty list, so lists fetched without an ID have no positions
				// rather than null.
				wl.WLPositions = new List<string>();

				// Get positions just for one named watch list. Otherwise only get watch lists.
				if( _wlID != "" )
				{
					var positions = acct.SelectNodes( "Position" );
					foreach( XmlNode pos in positions )
					{
						string symbol = GetNodeValue( pos, "symbol" );
						wl.WLPositions.Add( symbol );
					}
				}

				this._watchLists.Add( wl );
			}
		}
	}
}
