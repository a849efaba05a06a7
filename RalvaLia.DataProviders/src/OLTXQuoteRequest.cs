using RalvaLia.PaperTrading;
using System;
using System.Collections.Generic;
using System.Xml;
using RalvaLia;

namespace RalvaLia.DataProviders
{
	/// <summary>
	/// Handles OLTX Quote Request
	/// </summary>
	public class OLTXQuoteRequest : OLTXRequest
	{
		#region Private Vars
		private List<string> _symbols;
		private Dictionary<string,Quote> _quotes = new Dictionary<string,Quote>();
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes an instance of the OLTXQuoteRequest class
		/// </summary>
        /// <param name="symbols">List of symbols</param>
		public OLTXQuoteRequest(List<string> symbols)
		{
			_symbols = symbols;
		}

		/// <summary>
		/// Initializes an instance of the OLTXQuoteRequest class
		/// </summary>
		/// <param name="symbol">Symbol</param>
		public OLTXQuoteRequest(string symbol)
		{
			_symbols = new List<string>();
			_symbols.Add(symbol);
		}
		#endregion

		#region Public

		/// <summary>
		/// Symbols
		/// </summary>
		public List<string> Symbols { get { return _symbols; } }

		/// <summary>
		/// Quotes
		/// </summary>
		public Dictionary<string,Quote> Quotes { get { return _quotes; } }

		#endregion

		#region Protected

		/// <summary>
		/// OLTXQuoteRequest.BaseUrl
		/// </summary>
		/// <returns>String containing specified URL.</returns>
		public override string BaseUrl
		{
			get
			{	return "https://fastquote.dratefen.com/service/quote/full"; }
		}
		
		/// <summary>
		/// OLTXQuoteRequest.Url
		/// </summary>
        /// <returns>String containing specified URL.</returns>
        public override string Url
        {
            get
            {
                if (DratefenAuthenticationProvider.EnvironmentToken == "QA1")
                    return "https://fastquote-uat.dratefen.com/service/quote/full";
                else
                    return base.Url;
            }
        }

        /// <summary>
        /// OLTXQuoteRequest.Template
        /// </summary>
        /// <returns>String containing specified template.</returns>
        public override string BaseTemplate
        {
            get
            {
                return "productid=ATBT&amp;" +
					"quotetype=R&amp;" +
					"timeout=1&amp;" +
					"symbols=@symbol@&amp;" +
	                "searchListCC=ALL";
			}
		}

		/// <summary>
		/// OLTXQuoteRequest.Method
		/// </summary>
		/// <returns>String containing specified method.</returns>
		public override string Method
		{
			get{ return "GET"; }
		}
		#endregion

		#region Public

		/// <summary>
		/// OLTXQuoteRequest.ReplaceTemplateTags()
		/// </summary>
		public override void ReplaceTemplateTags()
		{
			base.ReplaceTemplateTags();
			ReplaceTag("symbol", _symbols.ToDelimitedString(","));
			
			// Only the product id "ATBT" becomes "wealth"; symbols are left as they are.
			Template = Template.Replace("productid=ATBT", "productid=wealth");
			
		}
		
		/// <summary>
		/// OLTXQuoteRequest.ProcessCompletedRequest()
		/// </summary>
		public override void ProcessCompletedRequest()
		{
			XmlNode nInvalid = ResponseXml.SelectSingleNode("INVALID_RESPONSE");
			if( nInvalid != null )
			{
				// An INVALID_RESPONSE node fails the whole batch, while a per-symbol error only
				// skips that symbol.
				throw new InvalidOperationException(nInvalid.InnerXml);
			}

			foreach(XmlNode n in ResponseXml.SelectNodes("QUOTE/SYMBOL_RESPONSE"))
			{
				// Symbols with a nonzero error code are absent from Quotes instead of being
				// present with zero values.
				if (GetNodeValue(n, "STATUS/ERROR_CODE") != "0") continue;
				Quote q = new Quote();
				q.Symbol = GetNodeValue(n, "SYMBOL");
				q.Price = GetNodeValueDouble(n, "QUOTE_DATA/LAST_PRICE");
				q.Bid = GetNodeValueDouble(n, "QUOTE_DATA/BID_PRICE");
				q.Ask = GetNodeValueDouble(n, "QUOTE_DATA/ASK_PRICE");
				string tsD = GetNodeValue(n, "QUOTE_DATA/LAST_DATE");
				string tsT = GetNodeValue(n, "QUOTE_DATA/LAST_TIME");
				q.TimeStamp = DateTime.ParseExact(tsD + " " + tsT, "MM/dd/yyyy h:mm:sstt", System.Globalization.CultureInfo.InvariantCulture);
				// Quotes are keyed by the symbol the server returns, which may differ in form from
				// the requested symbol. A duplicate symbol keeps the last entry.
				_quotes[q.Symbol] = q;
			}
		}
		#endregion
	}
}
