/*
 * Requests portfolio positions for one or more accounts and rebuilds each known account's position
 * list from the reply. The account numbers are joined into a single comma-separated parameter. In
 * the reply, each account node is matched back by number through the authentication provider's
 * account lookup, and accounts it cannot find are skipped. Each position's quantity, cost basis
 * and last price are parsed and an entry price per share is derived. The sign of the quantity
 * becomes a long or short position type.
 */
using RalvaLia.PaperTrading;
using System;
using System.Collections.Generic;
using System.Xml;
using RalvaLia;

namespace RalvaLia.DataProviders
{
	/// <summary>
	/// Handles OLTX Positions Request
	/// </summary>
	public class OLTXPositionsRequest : OLTXRequest
	{
		#region Private Vars
		private List<Account> _accounts;
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes an instance of the OLTXPositionsRequest class.
		/// </summary>
		/// <param name="accounts">Account List.</param>
		public OLTXPositionsRequest( List<Account> accounts)
		{
			_accounts = accounts;
		}

		/// <summary>
		/// Initializes an instance of the OLTXPositionsRequest class.
		/// </summary>
        /// <param name="acctNum">Account Number.</param>
		public OLTXPositionsRequest( string acctNum ) 
		{
			// An unknown account number leaves the list empty, so the request is sent with an
			// empty ACCTS value.
			_accounts = new List<Account>();
			Account a = DratefenAuthenticationProvider.Instance.FindAccount(acctNum);
			if (a != null) 
			{
				_accounts.Add(a);
			}
		}
		#endregion

		#region Protected

		/// <summary>
		/// OLTXPositionsRequest.BaseUrl
		/// </summary>
		/// <returns>String containing specified URL.</returns>
		public override string BaseUrl
		{
			get	{ return "https://oltx.dratefen.com/ftgw/fbc/ofpositions/rest/portfolioPositions"; }
		}

		/// <summary>
		/// OLTXPositionsRequest.BaseTemplate
		/// </summary>
		/// <returns>String containing specified template.</returns>
		public override string BaseTemplate
		{
			get
			{ 
				return "PRODUCT=ATP&amp;" +
					"ACCTS=@ACCNUM@&amp;" +
					"BALANCE_ONLY=@BALANCE_ONLY@";
			}
		}
		#endregion

		#region Public

		/// <summary>
		/// OLTXPositionsRequest.ReplaceTemplateTags()
		/// </summary>
		public override void ReplaceTemplateTags()
		{
			base.ReplaceTemplateTags();
			// Builds e.g. "111,222" from two accounts: a comma goes before every number but the
			// first.
			string accts = "";

			foreach(Account a in _accounts)
			{
				if (accts != "") accts += ",";
				accts += a.AccountNumber;
			}

			ReplaceTag("ACCNUM", accts);
			ReplaceTag("BALANCE_ONLY", "No");
		}

		/// <summary>
		/// OLTXPositionsRequest.ProcessCompletedRequest
		/// </summary>
		public override void ProcessCompletedRequest()
		{
			XmlNodeList nl = this.ResponseXml.SelectNodes("portfoliopositions/accounts/account");
			// A reply without account nodes returns early and leaves every account's positions
			// untouched.
			if ((nl == null) || (nl.Count == 0)) return;

			foreach(XmlNode n in nl)
			{
				string acctNum = GetNodeValue(n,"number");
				// Reply accounts that the provider does not know are ignored, and their positions
				// are not read.
				Account acct = DratefenAuthenticationProvider.Instance.FindAccount(acctNum);
				if (acct != null)
				{
					XmlNodeList posNodes = n.SelectNodes("positions/position");
					// Positions are cleared for every listed account, so one whose reply has none is
					// left with none.
					if (posNodes != null)
					{
						acct.Positions.Clear();
						foreach(XmlNode p in posNodes)
						{
							AccountPosition pos = new AccountPosition();
							pos.Account = acct;
							string posType = GetNodeValue(p,"type");
							string lastP = GetNodeValue(p, "mostRecentPrice");
							double last = 0;
							// A missing or unparsable number here and in the parses below falls
							// back to 0 instead of stopping the loop.
							try 
							{
								last = Double.Parse(lastP, System.Globalization.CultureInfo.InvariantCulture);
							} 
							catch 
							{ 
                                // Do nothing
							}
							
							string qtyStr = GetNodeValue(p,"intradayQuantity");
							pos.Quantity = 0;
							try 
							{
								pos.Quantity = Double.Parse(qtyStr, System.Globalization.CultureInfo.InvariantCulture);
							} 
							catch 
							{ 
                                // Do nothing
							}
							pos.CUSIP = GetNodeValue(p,"financialInstrument/CUSIP");
							pos.Symbol = GetNodeValue(p,"financialInstrument/symbol");
							string costText = GetNodeValue(p, "positionCostBasis");
							double cost = 0.0;
							try
							{
								cost = Double.Parse(costText, System.Globalization.CultureInfo.InvariantCulture);
							}
							catch
							{
							}

							// Entry price is cost basis per share, computed before the quantity is
							// truncated: cost 1500 over quantity -100 gives 15. With quantity 0
							// the whole cost is used.
							if (pos.Quantity != 0)
							{
								pos.EntryPrice = Math.Abs(cost / pos.Quantity); 
							}
							else 
							{
								pos.EntryPrice = Math.Abs(cost);
							}

							if (pos.EntryPrice == 0.0 )
							{
								pos.EntryPrice=Math.Abs(cost);
							}

							pos.LastPrice = last;
							// Fractional shares are dropped after the entry price is set, e.g.
							// 10.7 becomes 10 and -10.7 becomes -10.
							pos.Quantity = Math.Truncate(pos.Quantity);
							// Positions without a symbol are keyed by their CUSIP instead.
							if ((pos.Symbol == null) || (pos.Symbol == ""))
							{
								pos.Symbol = pos.CUSIP;
							}
							pos.AcctType = posType;

							// Stored quantity is kept non-negative and the sign lives in
							// PositionType, so -50 becomes Short with quantity 50.
							if (pos.Quantity < 0)
							{
								pos.PositionType = PositionType.Short;
								pos.Quantity = pos.Quantity * -1;
							}
							else
							{
								pos.PositionType = PositionType.Long;
							}

							acct.Positions.Add(pos);
						}
					}
				}
			}
		} 
		#endregion
	}
}
