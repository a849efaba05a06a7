/*
 * Fetches a single-symbol quote from the lightweight quote service with a GET call and parses its
 * pipe-delimited record into a Quote. The host changes when the environment token is "QA1";
 * otherwise the base Url is used. ProcessCompletedRequest checks the reply's structure and status
 * before splitting the record. A missing node, an error code or an unparsable field ends in an
 * exception.
 */
using RalvaLia.PaperTrading;
using System;
using System.Xml;
using RalvaLia;

namespace RalvaLia.DataProviders
{
    /// <summary>
    /// OLTX Quote Lite Requests
    /// </summary>
    public class OLTXQuoteLiteRequest : OLTXRequest
    {
        #region Private Vars
        private string _symbol;
        /// <summary>
        /// Replaced with a new Quote at the start of each ProcessCompletedRequest, so after a
        /// failed parse it can hold a partly filled quote.
        /// </summary>
        private Quote _quote;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes new instance of OLTXQuoteLiteRequest class.
        /// </summary>
        /// <param name="symbol">String containing security symbol</param>
        public OLTXQuoteLiteRequest(string symbol)
        {
            _symbol = symbol;
        }
        #endregion

        #region Public

        /// <summary>
        /// Quote is returned
        /// </summary>
        public Quote Quote { get { return _quote; } }
        #endregion

        #region Protected

        /// <summary>
        /// OLTXQuoteLiteRequest.BaseUrl
        /// </summary>
        /// <returns>String containing specified URL.</returns>
        public override string BaseUrl
        {
            get { return "https://fastquote.dratefen.com/atng/quoteLite.phtml"; }
        }

        /// <summary>
        /// OLTXQuoteLiteRequest.Url
        /// </summary>
        /// <returns>String containing specified URL.</returns>
        public override string Url
        {
            get
            {
                // Selects an alternate quote host for this token only; every other token value
                // falls through to base.Url.
                if (DratefenAuthenticationProvider.EnvironmentToken == "QA1")
                    return "https://fastquote-uat.dratefen.com/atng/quoteLite.phtml";
                else
                    return base.Url;
            }
        }

        /// <summary>
        /// OLTXQuoteLiteRequest.Template
        /// </summary>
        /// <returns>String containing specified template.</returns>
        public override string BaseTemplate
        {
            get
            {
                // The @symbol@ placeholder is filled in ReplaceTemplateTags; the other parameters
                // are fixed.
                return "NAME=QUOTELITE&XML=y&p1=@symbol@&timeout=1000&news_timestamp=1";
            }
        }

        /// <summary>
        /// OLTXQuoteLiteRequest.Method
        /// </summary>
        /// <returns>String containing specified method.</returns>
        public override string Method
        {
            get { return "GET"; }
        }
        #endregion

        #region Public

        /// <summary>
        /// OLTXQuoteLiteRequest.ReplaceTemplateTags()
        /// </summary>
        public override void ReplaceTemplateTags()
        {
            base.ReplaceTemplateTags();
            ReplaceTag("symbol", _symbol);
        }

        /// <summary>
        /// OLTXQuoteLiteRequest.ProcessCompletedRequest()
        /// </summary>
        public override void ProcessCompletedRequest()
        {
            // Created before any check, so Quote is not null once this method has started, even if
            // it throws below.
            _quote = new Quote();
            XmlNode n = ResponseXml.SelectSingleNode("FQLR");
            if (n == null) throw new InvalidOperationException("Unrecognized XML");
            XmlNode nStatus = n.SelectSingleNode("STATUS");
            if (nStatus == null) throw new InvalidOperationException("No Status Node");
            // A status code other than "0" throws with the server's ERROR_TEXT attribute as the
            // message.
            if (GetNodeAttribute(nStatus, "ERROR_CODE") != "0") throw new InvalidOperationException(GetNodeAttribute(nStatus, "ERROR_TEXT"));
            XmlNode nQuote = n.SelectSingleNode("Q_L");
            string quote = GetNodeAttribute(nQuote, "X");
            // The X attribute of Q_L holds the whole quote as one pipe-separated record, and
            // fields are picked by position.
            string[] q = quote.Split(new char[] { '|' }); /*  This is fixed format */
            // Indexes up to 18 are read below, so at least 19 fields are required.
            if (q.Length < 19) throw new InvalidOperationException("Unexpected QuoteLite Result: " + quote);
            // Fields 0 and 1 are the date and time. Joined with a space, they must match the
            // pattern exactly, with the time written like "4:05:09PM" and no space before the
            // AM/PM marker, or ParseExact throws.
            string s = q[0] + " " + q[1];
            _quote.TimeStamp = DateTime.ParseExact(s, "MM/dd/yyyy h:mm:sstt", System.Globalization.CultureInfo.InvariantCulture);
            _quote.Price = Double.Parse(q[2], System.Globalization.CultureInfo.InvariantCulture);
            // Bid is taken from field 18 and ask from field 15; all prices parse with a dot
            // decimal separator.
            _quote.Bid = Double.Parse(q[18], System.Globalization.CultureInfo.InvariantCulture);
            _quote.Ask = Double.Parse(q[15], System.Globalization.CultureInfo.InvariantCulture);

            double dayChg = Double.Parse(q[3], System.Globalization.CultureInfo.InvariantCulture);
            // Field 3 is read as the day's change, and previous close is derived from it: price
            // 101.50 with change 1.50 gives 100.00, while a negative change gives a higher
            // previous close.
            _quote.PreviousClose = _quote.Price - dayChg;
        }
        #endregion
    }
}
