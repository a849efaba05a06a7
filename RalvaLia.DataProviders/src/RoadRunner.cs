/*
 * Fetches market data over HTTP and turns the XML replies into bar series, symbol details and
 * quotes. Callers set scale, bar interval, date range and flags through properties, then call
 * RequestHistoricalDataMulti or its single-symbol wrapper. That method builds one chart URL for
 * all symbols, parses each Symbol element in order into a Bars object, and stores corporate action
 * text per symbol. SetCorporateActionInfoSymbol then copies one symbol's stored text into the
 * CorporateActions properties. Symbols whose replies carry errors are counted and quarantined
 * through SymbolManagement's shared lists, so later requests leave them out.
 */
using log4net;
using System;
using System.Reflection;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Text;
using RalvaLia;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Configuration;
using System.Windows;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.Globalization;
using System.Drawing.Imaging;

namespace RalvaLia.DataProviders
{
    /// <summary>
    /// Derives from Component so it can sit on a designer surface; the attribute names the toolbox
    /// image resource.
    /// </summary>
    [ToolboxBitmap(typeof(RoadRunner), "RoadRunner")]
    public class RoadRunner : Component
    {
        private static readonly ILog log = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );
        /// <summary>
        /// Prices are parsed with this fixed en-US culture, so a decimal point reads the same on
        /// any machine locale.
        /// </summary>
        private static CultureInfo CULTURE = new CultureInfo("en-US");
        /// <summary>
        /// Base for the Unix-second timestamps in the chart reply.
        /// </summary>
        private static DateTime UNIX_DATE_ORIGIN = new DateTime(1970, 1, 1, 0, 0, 0);
        /// <summary>
        /// Raw address; every read goes through BaseURL, which passes it through the auth
        /// provider's TransformUrl.
        /// </summary>
        private string _baseURL = @"https://fastquote.contoso.example/atng/";
        /// <summary>
        /// Adds the seconds to the epoch as ticks, treats the result as UTC and converts it to the
        /// Windows "Eastern Standard Time" zone, which applies daylight saving by date. The int
        /// times long product is a long, so large second counts do not overflow int. Example: 86400
        /// is midnight of the second day UTC, returned as 19:00 on the first day Eastern.
        /// </summary>
        public static DateTime UnixTimeToDateTime(int unixTime)
        {
            DateTime date = UNIX_DATE_ORIGIN + new TimeSpan(unixTime * TimeSpan.TicksPerSecond);

            TimeZoneInfo estZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
            date = TimeZoneInfo.ConvertTimeFromUtc(date, estZone);

            return date;
        }
        
        /// <summary>
        /// Both default bounds are fixed when the instance is created, not when a request is sent,
        /// so a long-lived instance keeps an aging window unless they are set.
        /// </summary>
        private DateTime _startDate = DateTime.Now - new TimeSpan(365, 0, 0, 0);   // a YEAR ago... this is safest
        private DateTime _endDate = DateTime.Now;
        /// <summary>
        /// Minutes per bar; used for the granularity code and the timestamp shift only when Scale
        /// is Minute.
        /// </summary>
        private int _barInterval = 5;     //default 5 min bars
        private bool _extendedMarket = false;
        /// <summary>
        /// The Scale setter rejects Second and Tick, so only the other scales reach the request
        /// code.
        /// </summary>
        private BarScale _scale = BarScale.Daily;
        private bool _includeCorporateActions = false;

        /// <summary>
        /// Corporate action strings for the symbol last parsed or last chosen by
        /// SetCorporateActionInfoSymbol; exposed read-only by the three Browsable(false)
        /// properties.
        /// </summary>
        private string _actions = "";
        private string _exDates = "";
        private string _rates = "";

        /// <summary>
        /// Sent only when IncludeCorporateActions is true; the defaults span ten years back to
        /// three months ahead of construction.
        /// </summary>
        private DateTime _corporateActionStartDate = DateTime.Now.AddYears(-10);
        private DateTime _corporateActionEndDate = DateTime.Now.AddMonths(3);

        private string _version;

        // key is symbol, value is info as csv
        private Dictionary<string, string> _multiSymbolActions = new Dictionary<string, string>();
        /// <summary>
        /// Keyed like _multiSymbolActions; all three maps are cleared only after a chart reply with
        /// status OK arrives.
        /// </summary>
        private Dictionary<string, string> _multiSymbolExDates = new Dictionary<string, string>();
        private Dictionary<string, string> _multiSymbolRates = new Dictionary<string, string>();

        /// <summary>
        /// Supplies each day's open and close times, used to drop minute bars outside regular
        /// hours.
        /// </summary>
        private MarketHours _hrs = new MarketHours();
        private const string FuturesSymbolsIndicator = ";";
        private const string IndexesSymbolIndicator = ".";

        /// <summary>
        /// Static, so an MC cookie captured by any instance is seen by all of them.
        /// </summary>
        static System.Net.Cookie _cookieMC;

        /// <summary>
        /// Chart requests carry dd=y when this is true and dd=n otherwise.
        /// </summary>
        bool _delayedChart = false;

        private IContainer components;

        public RoadRunner()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Adding to the container lets the container dispose this component with the others.
        /// </summary>
        public RoadRunner(IContainer container)
        {
            container.Add(this);
            InitializeComponent();
        }

        /// <summary>
        /// Accepts 0 and 90 besides the sizes with their own granularity codes; in
        /// RequestHistoricalDataMulti both 0 and 90 fall to granularity 8.
        /// </summary>
        static public bool IsBarIntervalValid(int value)
        {
            if (
                value == 0 ||
                value == 1 ||
                value == 3 ||
                value == 5 ||
                value == 10 ||
                value == 15 ||
                value == 30 ||
                value == 60 ||
                value == 90
                )
                return true;

            return false;
        }

        public int BarInterval
        {
            get { return _barInterval; }
            set
            {
                // A rejected value throws ArgumentOutOfRangeException and leaves the previous
                // interval in place.
                if (IsBarIntervalValid(value))
                    _barInterval = value;
                else
                    throw new ArgumentOutOfRangeException("Bar Interval of " + value + " not supported by RoadRunner");
            }
        }

        /// <summary>
        /// Matters only for minute bars: it sets incextendedhours, and when false, bars outside
        /// market hours are dropped during parsing.
        /// </summary>
        public bool ExtendedMarket
        {
            get { return _extendedMarket; }
            set { _extendedMarket = value; }
        }

        public BarScale Scale
        {
            get { return _scale; }
            set
            {
                // Rejected before assignment, so the stored scale keeps its previous value.
                if (value == BarScale.Second)
                    throw new ArgumentOutOfRangeException("Second Scale not supported by RoadRunner");

                if (value == BarScale.Tick)
                    throw new ArgumentOutOfRangeException("Tick Scale not supported by RoadRunner");

                _scale = value;
            }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }

        /// <summary>
        /// When false, corpStart/corpEnd are not sent and CORPORATE_ACTIONS elements in the reply
        /// are ignored.
        /// </summary>
        public bool IncludeCorporateActions
        {
            get { return _includeCorporateActions; }
            set { _includeCorporateActions = value; }
        }

        public DateTime CorporateActionStartDate
        {
            get { return _corporateActionStartDate; }
            set { _corporateActionStartDate = value; }
        }

        public DateTime CorporateActionEndDate
        {
            get { return _corporateActionEndDate; }
            set { _corporateActionEndDate = value; }
        }

        public string BaseURL
        {
            get
            {
                // The transform runs on every read, so the setter stores the raw value and each
                // URL built from BaseURL gets the transformed form.
                return DratefenAuthenticationProvider.Instance.TransformUrl(_baseURL);
            }
            set {
                _baseURL = value;
            }
        }

        public string Version
        {
            get
            {
                // Never returns null: an unset version reads as an empty string, so the version
                // parameter is always appended with text.
                if (_version == null)
                    _version = "";
                return _version;
            }
            set
            {
                _version = value;
            }
        }

        /// <summary>
        /// True only when an MC cookie has been captured and its value is non-empty.
        /// </summary>
        public static bool HasTrackingCookies { get { return CookieMC != null && CookieMC.Value != ""; } }
        public static System.Net.Cookie CookieMC { get { return _cookieMC; } set { _cookieMC = value; } }

        /// <summary>
        /// Hidden from the designer's property grid; the value comes from parsing, not from
        /// configuration.
        /// </summary>
        [Browsable( false )]
        public string CorporateActions
        {
            get { return _actions; }
        }

        [Browsable( false )]
        public string CorporateActionExDates
        {
            get { return _exDates; }
        }

        [Browsable( false )]
        public string CorporateActionRates
        {
            get { return _rates; }
        }

        /// <summary>
        /// Sends a minimal chart request for one symbol and closes the response. It returns
        /// nothing, so a failure shows only as the exception GetResponse throws, a WebException for
        /// network errors or error status codes.
        /// </summary>
        public void CheckConnection()
        {
            string productId = ConfigurationManager.AppSettings["RRCode"];
            string userAgent = ConfigurationManager.AppSettings["RRUserAgent"];

            string url = BaseURL + "chartLite.phtml?XML=&NAME=ChartLite&p1=QQQ&granularity=1&startDate=2007/01/01-00:00:00" +
                "&endDate=2007/01/01-00:00:00&prior=0&intraday=f&dates=n&field=time+open+high+low+close+actions+volume&productid=" +
                productId + "&version=" + Version + "&incextendedhours=n&dd=n&corpStart=2007/01/01-00:00:00&corpEnd=2007/01/01-16:00:49";

            var req = (HttpWebRequest)WebRequest.Create(url);
            // The configured user agent is sent only outside the web service path.
            if (!ComingFromWebService)
                req.UserAgent = userAgent;
            var resp = (HttpWebResponse)req.GetResponse();

            resp.Close();
        }

        /// <summary>
        /// The three corporate action strings are cleared first, so a failed or empty reply leaves
        /// them empty instead of holding an earlier symbol's data. Returns null when no bars came
        /// back.
        /// </summary>
        public RalvaLia.Bars RequestHistoricalData(string symbol)
        {
            _actions = "";
            _exDates = "";
            _rates = "";

            List<RalvaLia.Bars> list = RequestHistoricalDataMulti(new string[] { symbol });

            if ((list == null) || (list.Count == 0))
                return null;

            return list[0];
        }

        public List<RalvaLia.Bars> RequestHistoricalDataMulti(List<string> symbols)
        {
            // Copying into a new array means the caller's list is not uppercased in place, unlike
            // with the array overload.
            string[] symbolArray = new string[symbols.Count];
            for (int i = 0; i < symbols.Count; i++)
                symbolArray[i] = symbols[i];

            return RequestHistoricalDataMulti(symbolArray);
        }

        /// <summary>
        /// Normalises the symbols, drops quarantined ones, sends one request and pairs the n-th
        /// Symbol element of the reply with the n-th entry of the possibly filtered symbol array.
        /// Returns null when no symbol remains to request, an empty list on a non-OK status, and
        /// otherwise one Bars per Symbol element, including elements that carry no data.
        /// </summary>
        public List<RalvaLia.Bars> RequestHistoricalDataMulti(params string[] symbols)
        {
            // Today holds the calendar day whose hours are in MarketOpen and MarketClose; MinValue
            // forces a lookup on the first bar. All three are shared across every symbol in the
            // reply.
            DateTime Today = DateTime.MinValue;
            DateTime MarketOpen = DateTime.MinValue;
            DateTime MarketClose = DateTime.MinValue;

            // Collects the symbols that are not already quarantined. When quarantine is on, only
            // those symbols are requested, and none at all when every symbol is quarantined.
            List<string> quarantineCheckSymbols = new List<string>();

            for (int i = 0; i < symbols.Length; i++)
            {
                // Rewrites the caller's array in place, so "brk b" becomes "BRKB" both in the URL
                // and in the returned Bars.
                symbols[i] = symbols[i].ToUpper();
                symbols[i] = symbols[i].Replace(" ", "");

                if (!SymbolManagement.QuarantineEnabled)
                    continue;

                if (!SymbolManagement.QuarantineList.ContainsKey(symbols[i]))
                    quarantineCheckSymbols.Add(symbols[i]);
            }

            if (SymbolManagement.QuarantineEnabled)
            {
                string[] symbolpool = new string[quarantineCheckSymbols.Count];
                for (int i = 0; i < quarantineCheckSymbols.Count; i++)
                    symbolpool[i] = quarantineCheckSymbols[i];

                // The filtered array replaces symbols, so the later positional match against
                // Symbol elements uses the filtered order.
                symbols = symbolpool;
            }

            List<RalvaLia.Bars> list = new List<RalvaLia.Bars>();

            // The first symbol is added even if empty; later empty entries are skipped. Example:
            // {"IBM", "", "MSFT"} gives "IBM,MSFT".
            string symbolCSV = symbols.Length == 0 ? "" : UrlEncode(symbols[0]);

            for (int i = 1; i < symbols.Length; i++)
            {
                if (!string.IsNullOrEmpty(symbols[i]))
                    symbolCSV += "," + UrlEncode(symbols[i]);
            }

            // Having no symbols, or only quarantined ones, gives null rather than an empty list.
            if (string.IsNullOrEmpty(symbolCSV))
                return null;

            // The shift applied to each minute bar's timestamp during parsing.
            TimeSpan tinterval = new TimeSpan(0, _barInterval, 0);

            string intraday;
            string granularity;

            if (this.Scale == BarScale.Minute)
            {
                intraday = "y";
                // Codes: 1→1, 3→2, 5→3, 10→4, 15→5, 30→6, 60→7. Any other size, which after
                // validation means 0 or 90, maps to 8.
                switch (_barInterval)        // assertion: _scale == BarScale.Minute
                {
                    case 1: granularity = "1"; break;
                    case 3: granularity = "2"; break;
                    case 5: granularity = "3"; break;
                    case 10: granularity = "4"; break;
                    case 15: granularity = "5"; break;
                    case 30: granularity = "6"; break;
                    case 60: granularity = "7"; break;
                    default: granularity = "8"; break;
                }
            }
            else
            {
                // Non-minute scales send intraday=f with code 2 for weekly, 3 for monthly and 1
                // for everything else.
                intraday = "f";
                switch (_scale)
                {
                    case BarScale.Weekly: granularity = "2"; break;
                    case BarScale.Monthly: granularity = "3"; break;
                    default: granularity = "1"; break;          // Daily or DailyToIntraday
                }
            }

            DateTime t;

            // Requests never start before this floor: 2004 for minute data, 1971 for other scales.
            // EndDate is sent unchanged.
            if (this.Scale == BarScale.Minute)
                t = new DateTime(2004, 1, 1);
            else
                t = new DateTime(1971, 1, 1);

            DateTime sDate = this.StartDate;
            if (sDate < t)
                sDate = t;

            string startTime = RRDateFormat(sDate);
            string endTime = RRDateFormat(this.EndDate);

            string extendedHours;
            if (this.ExtendedMarket) extendedHours = "y"; else extendedHours = "n";

            // Product id and user agent come from the appSettings keys RRCode and RRUserAgent; a
            // missing key yields null, which concatenates as empty text.
            string productId = ConfigurationManager.AppSettings["RRCode"];
            string userAgent = ConfigurationManager.AppSettings["RRUserAgent"];

            string rrRequest = BaseURL + "chartLite.phtml?XML=&NAME=ChartLite&p1=" + symbolCSV + "&granularity=" + granularity + "&startDate=" + startTime + "&endDate=" + endTime +
                "&prior=0&intraday=" + intraday + "&dates=n&field=time+open+high+low+close+actions+volume&productid=" + productId + "&version=" + Version + "&incextendedhours=" + extendedHours;
            if (_delayedChart)
                rrRequest += "&dd=y";
            else
                rrRequest += "&dd=n";

            // The corporate action window uses the same date format as the bar window.
            if (IncludeCorporateActions)
                rrRequest += "&corpStart=" + RRDateFormat(CorporateActionStartDate) + "&corpEnd=" + RRDateFormat(CorporateActionEndDate);

            if (log.IsDebugEnabled)
            {
                log.Debug("ROADRUNNER REQUEST: " + rrRequest);
                log.Debug("ROADRUNNER REQUEST STARTED AT: " + DateTime.Now);
            }

            HttpWebResponse resp;
            try
            {
                var rrHttpWebRequest = (HttpWebRequest)WebRequest.Create(rrRequest);
                if (!ComingFromWebService)
                {
                    // Cookies from the auth provider and the configured user agent are used only
                    // outside the web service path. Gzip/deflate decompression is enabled for
                    // every request.
                    rrHttpWebRequest.CookieContainer =
                        DratefenAuthenticationProvider.Instance.GetCookiesForDomain(rrRequest);
                    rrHttpWebRequest.UserAgent = userAgent;
                }
                rrHttpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                resp = (HttpWebResponse)rrHttpWebRequest.GetResponse();
            }
            catch (WebException e)
            {
                log.Debug("WebException Caught", e);
                // Name resolution failures and timeouts become new WebExceptions with user-facing
                // messages; any other WebException is rethrown.
                switch (e.Status)
                {
                    case System.Net.WebExceptionStatus.NameResolutionFailure:
                        throw new WebException("Internet connection error: Failure connecting to Contoso for chart data.");
                    case System.Net.WebExceptionStatus.Timeout:
                        throw new WebException("Sorry but the chart request for " + symbolCSV + " has timed out. Please press 'F5' or click the 'Go' button to try and reload the chart.");
                    default: throw e;
                }
            }

            log.Debug("ROADRUNNER RESPONSE RECEIVED AT: " + DateTime.Now);

            // A non-OK status returns the empty list and leaves the corporate action maps as the
            // previous request left them.
            if (resp.StatusCode != HttpStatusCode.OK)
            {
                log.Debug("BAD ROADRUNNER RESPONSE WITH STATUS = " + resp.StatusCode);
                return list;
            }

            XmlDocument xd = new XmlDocument();
            xd.Load(resp.GetResponseStream());
            if (log.IsDebugEnabled)
                log.Debug("ROADRUNNER XML RESPONSE:" + xd.OuterXml);

            // The response is closed only after the whole document is loaded from its stream.
            resp.Close();

            string timestamps = "";
            string open_s = "";
            string high_s = "";
            string low_s = "";
            string close_s = "";
            string volume_s = "";

            // Cleared only after a successful reply, so SetCorporateActionInfoSymbol sees only
            // this request's symbols.
            _multiSymbolActions.Clear();
            _multiSymbolExDates.Clear();
            _multiSymbolRates.Clear();

            // Each Symbol element consumes the next requested symbol name, so the reply is taken
            // to list symbols in request order.
            int symbolIdx = 0;
            foreach (XmlNode n1 in xd.ChildNodes)
            {
                if (n1.Name == "Chart")
                {
                    foreach (XmlNode n2 in n1.ChildNodes)
                    {
                        if (n2.Name == "Symbol")
                        {
                            if (symbolIdx >= symbols.Length)    // shouldn't happen but let's be defensive...
                                break;

                            string symbol = symbols[symbolIdx++];

                            // The Bars object is added before its data is checked, so a symbol
                            // with an error or with no values still appears in the list with zero
                            // bars.
                            RalvaLia.Bars bars = new RalvaLia.Bars(symbol, Scale, BarInterval);
                            list.Add(bars);

                            // Reset for every Symbol element, so series from the previous symbol
                            // never carry over.
                            timestamps = "";
                            open_s = "";
                            high_s = "";
                            low_s = "";
                            close_s = "";
                            volume_s = "";

                            foreach (XmlNode n3 in n2.ChildNodes)     // name, error or values or corp actions
                            {
                                if (n3.Name == "DESCRIPTION")
                                {
                                    bars.SecurityName = n3.InnerText;
                                }
                                else
                                    if (n3.Name == "TIMESTAMPS")
                                    {
                                        timestamps = n3.InnerText;
                                    }
                                    else
                                        if (n3.Name == "Error")
                                        {
                                            // The message is only logged. The symbol is passed to
                                            // quarantine counting, and the break stops reading
                                            // that symbol's children, so elements after Error are
                                            // skipped.
                                            string s = "An error returned in response XML for symbol(s):\n" + symbolCSV;

                                            foreach (XmlNode e in n3.ChildNodes)
                                            {
                                                if (e.Name == "ERROR_CODE")
                                                    s += "\n<ERROR_CODE> = " + e.InnerText + ".";
                                                if (e.Name == "TEXT")
                                                    s += "\n<TEXT> = " + e.InnerText + ".";
                                            }
                                            log.Debug("ROADRUNNER RESPONSE CONTAINS FOLLOWING ERROR(S) : " + s);
                                            QuarantineSymbol(symbol);
                                            break;
                                        }
                                        else
                                            if (n3.Name == "VALUES")
                                            {
                                                // Each series is one space-separated string, read by
                                                // GetNextToken in step with the timestamps.
                                                foreach (XmlNode n4 in n3.ChildNodes)        // OPEN, HIGH, LOW, CLOSE, VOLUME
                                                {
                                                    if (n4.Name == "OPEN")
                                                        open_s = n4.InnerText;
                                                    else if (n4.Name == "HIGH")
                                                        high_s = n4.InnerText;
                                                    else if (n4.Name == "LOW")
                                                        low_s = n4.InnerText;
                                                    else if (n4.Name == "CLOSE")
                                                        close_s = n4.InnerText;
                                                    else if (n4.Name == "VOLUME")
                                                        volume_s = n4.InnerText;
                                                }
                                            }
                                            else
                                                if (n3.Name == "CORPORATE_ACTIONS" && IncludeCorporateActions)
                                                {
                                                    foreach (XmlNode n4 in n3.ChildNodes)        // ACTION_TYPE, EX_DATE, RATE
                                                    {
                                                        if (n4.Name == "ACTION_TYPE")
                                                        {
                                                            // Each value overwrites the current public string
                                                            // and is stored under the symbol. After parsing, the
                                                            // public strings hold the last symbol's values until
                                                            // SetCorporateActionInfoSymbol picks one.
                                                            _actions = n4.InnerText;
                                                            _multiSymbolActions[symbol] = _actions;
                                                        }
                                                        else
                                                            if (n4.Name == "EX_DATE")
                                                            {
                                                                _exDates = n4.InnerText;
                                                                _multiSymbolExDates[symbol] = _exDates;
                                                            }
                                                            else
                                                                if (n4.Name == "RATE")
                                                                {
                                                                    _rates = n4.InnerText;
                                                                    _multiSymbolRates[symbol] = _rates;
                                                                }
                                                    }
                                                }
                                                else
                                                    if (n3.Name == "SC_CODE" && n3.InnerText == "M")
                                                        bars.SymbolInfo.SecurityType = SecurityType.Mutual;
                            }

                            // Without timestamps or closes no bar can be built, and this symbol's
                            // Bars stays empty.
                            if (timestamps == "" || close_s == "")
                                continue;

                            // One cursor per series; GetNextToken advances each and sets it to -1
                            // once its string is used up.
                            int openIdx = 0;
                            int highIdx = 0;
                            int lowIdx = 0;
                            int closeIdx = 0;
                            int volIdx = 0;
                            int tstampIdx = 0;

                            string token = "";

                            // The loop ends when the timestamps run out or any present series runs
                            // out (the breaks). Example: three timestamps and two closes yield at
                            // most two bars.
                            while (tstampIdx >= 0)
                            {
                                token = GetNextToken(timestamps, ref tstampIdx);
                                if (token == "")
                                    break;

                                // int.Parse throws FormatException on a non-numeric token, and
                                // that exception leaves this method.
                                DateTime barDate = UnixTimeToDateTime(int.Parse(token));
                                if (this.Scale == BarScale.Minute)
                                {
                                    // Minute bars move forward by one interval, so a 5-minute bar
                                    // stamped 09:30 is stored at 09:35.
                                    barDate = barDate + tinterval;
                                }

                                // Market hours are looked up only when the calendar day changes,
                                // not once per bar.
                                if (barDate.Date != Today)
                                {
                                    Today = barDate.Date;
                                    _hrs.GetMarketHoursForDate(Today, ref MarketOpen, ref MarketClose);
                                }

                                token = GetNextToken(close_s, ref closeIdx);
                                if (token == "")
                                    break;

                                double priceClose = double.Parse(token, CULTURE);

                                double priceOpen;
                                // A missing open, high or low series falls back to the close for
                                // each bar; a missing volume series gives 0.
                                if (open_s == "")
                                    priceOpen = priceClose;
                                else
                                {
                                    token = GetNextToken(open_s, ref openIdx);
                                    if (token == "")
                                        break;
                                    priceOpen = double.Parse(token, CULTURE);
                                }

                                double priceHigh;
                                if (high_s == "")
                                    priceHigh = priceClose;
                                else
                                {
                                    token = GetNextToken(high_s, ref highIdx);
                                    if (token == "")
                                        break;
                                    priceHigh = double.Parse(token, CULTURE);
                                }

                                double priceLow;
                                if (low_s == "")
                                    priceLow = priceClose;
                                else
                                {
                                    token = GetNextToken(low_s, ref lowIdx);
                                    if (token == "")
                                        break;
                                    priceLow = double.Parse(token, CULTURE);
                                }

                                double vol;
                                if (volume_s == "")
                                    vol = 0;
                                else
                                {
                                    token = GetNextToken(volume_s, ref volIdx);
                                    if (token == "")
                                        break;
                                    vol = double.Parse(token, CULTURE);
                                }

                                // Without extended hours, minute bars are kept only when strictly
                                // after the open minute and at or before the close minute. With
                                // 09:30 and 16:00: 09:30 is dropped, 09:35 kept, 16:00 kept, 16:05
                                // dropped. Only hour and minute are compared.
                                if (!ExtendedMarket && this.Scale == BarScale.Minute && (barDate.Hour < MarketOpen.Hour || (barDate.Hour == MarketOpen.Hour && barDate.Minute <= MarketOpen.Minute) ||
                                    barDate.Hour > MarketClose.Hour || (barDate.Hour == MarketClose.Hour && barDate.Minute > MarketClose.Minute)))
                                    continue;

                                // don't allow bars on weekend
                                if (barDate.DayOfWeek == DayOfWeek.Saturday || barDate.DayOfWeek == DayOfWeek.Sunday)
                                    continue;

                                // Bars are added in reply order.
                                bars.Add(barDate,
                                        priceOpen,
                                        priceHigh,
                                        priceLow,
                                        priceClose,
                                        vol);
                            }
                        }
                    }
                }
            }

            // The per-symbol counts are logged only when debug logging is on.
            if (log.IsDebugEnabled)
            {
                log.Debug("BarsList has " + list.Count + " objects");
                foreach (Bars b in list)
                    log.Debug(b.Symbol + " has " + b.Count + " bars");
            }

            return list;
        }

        /// <summary>
        /// Normalises the caller's array in place like the chart request. At least one element is
        /// needed, since symbols[0] is read directly and an empty array throws
        /// IndexOutOfRangeException. The quote request is sent without cookies or user agent.
        /// </summary>
        public List<SymbolInfo> GetSymbolInfo(string[] symbols)
        {
            string symbolList;

            for (int i = 0; i < symbols.Length; i++)
            {
                symbols[i] = symbols[i].ToUpper();
                symbols[i] = symbols[i].Replace(" ", "");
            }

            List<SymbolInfo> list = new List<SymbolInfo>();
            // The first element is added even if empty; later empty entries are skipped.
            symbolList = UrlEncode(symbols[0]);

            for (int i = 1; i < symbols.Length; i++)
            {
                if (!string.IsNullOrEmpty(symbols[i]))
                    symbolList += "," + UrlEncode(symbols[i]);
            }

            if (string.IsNullOrEmpty(symbolList))
                return null;

            string uri = BaseURL + "quoteLite.phtml?NAME=QUOTELITE&XML=y&p1=" + symbolList + "&p2=N" + "&timeout=1000" + "&news_timestamp=1";
            if (log.IsDebugEnabled)
            {
                log.Debug("ROADRUNNER REQUEST: " + uri);
                log.Debug("ROADRUNNER REQUEST STARTED AT: " + DateTime.Now);
            }

            HttpWebResponse resp;
            try
            {
                var httpGetRequest = (HttpWebRequest)WebRequest.Create(uri);

                resp = (HttpWebResponse)httpGetRequest.GetResponse();
            }
            catch (WebException e)
            {
                log.Debug("WebException Caught", e);
                switch (e.Status)
                {
                    case System.Net.WebExceptionStatus.NameResolutionFailure:
                        throw new WebException("Internet connection error: Failure connecting to Contoso for quote data.");
                    case System.Net.WebExceptionStatus.Timeout:
                        throw new WebException("Sorry but the quote request for " + symbolList + " has timed out. Please press 'F5' or click the 'Go' button to try and reload the chart.");
                    default: throw e;
                }
            }

            log.Debug("ROADRUNNER RESPONSE RECEIVED AT: " + DateTime.Now);

            if (resp.StatusCode != HttpStatusCode.OK)
            {
                log.Debug("BAD ROADRUNNER RESPONSE WITH STATUS = " + resp.StatusCode);
                // A non-OK status returns the empty list.
                return list;
            }

            Stream dataStream = resp.GetResponseStream();

            // Open the stream using a StreamReader for easy access.
            StreamReader reader = new StreamReader(dataStream);
            // Read the content.
            string reqFromHost = reader.ReadToEnd().Trim();
            // Clean up the streams.
            reader.Close();
            dataStream.Close();
            resp.Close();
            XmlDocument xd = new XmlDocument();
            xd.LoadXml(reqFromHost);

            if (log.IsDebugEnabled)
                log.Debug("ROADRUNNER XML RESPONSE:" + xd.OuterXml);

            resp.Close();

            // Each Q_L element under FQLR is one symbol. Entries whose T attribute is "ERR" are
            // logged and dropped, not quarantined, so the list can be shorter than the input;
            // match results by Symbol, not by position.
            if (TrySelectNodes(xd, out XmlNodeList nodelist, "FQLR/Q_L"))
            {
                foreach (XmlNode n in nodelist)
                {
                    string type;
                    // TryParseSingleNode yields "" for a missing attribute, so a Q_L without T
                    // counts as a valid entry.
                    TryParseSingleNode(n, out type, "@T");

                    if (type != "ERR")
                    {
                        SymbolInfo info = new SymbolInfo();

                        string sym;
                        TryParseSingleNode(n, out sym, "@S");
                        info.Symbol = sym;

                        string exchange;
                        TryParseSingleNode(n, out exchange, "@E");
                        // An E of "M" means mutual fund; any other value, including a missing
                        // attribute, means equity.
                        if (exchange == "M")
                            info.SecurityType = SecurityType.Mutual;
                        else
                            info.SecurityType = SecurityType.Equity;

                        list.Add(info);
                    }
                    else
                    {
                        string s = "An error returned in response XML for symbol(s):\n" + symbolList;
                        log.Debug("ROADRUNNER RESPONSE CONTAINS FOLLOWING ERROR(S) : " + s);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Fetches the site root only while no MC cookie is held. A fresh CookieContainer means
        /// only cookies set by this response are examined, and MC is copied into the static
        /// CookieMC. Name resolution failures and timeouts are rethrown; other errors are logged
        /// and swallowed, leaving the cookie unset. The transformed root URI is returned whenever
        /// nothing is thrown.
        /// </summary>
        private Uri GetTrackingCookie()
        {
            string webUrl = "https://www.contoso.example";
            webUrl = DratefenAuthenticationProvider.Instance.TransformUrl(webUrl);
            var uri = new Uri(webUrl);

            if (!HasTrackingCookies)
            {
                try
                {
                    var httpGetRequest = (HttpWebRequest)WebRequest.Create(uri);
                    httpGetRequest.CookieContainer = new System.Net.CookieContainer();
                    if (!ComingFromWebService)
                        httpGetRequest.UserAgent = "RalvaLiaPro";

                    var resp = (HttpWebResponse)httpGetRequest.GetResponse();

                    foreach (System.Net.Cookie cook in httpGetRequest.CookieContainer.GetCookies(httpGetRequest.RequestUri))
                    {
                        if (cook.Name == "MC")
                        {
                            // Only name, value, path and domain are copied into the new cookie.
                            CookieMC = new System.Net.Cookie(cook.Name, cook.Value, cook.Path, cook.Domain);
                        }
                    }

                    resp.Close();

                }
                catch (Exception e)
                {
                    if (e is WebException)
                        switch ((e as WebException).Status)
                        {
                            case System.Net.WebExceptionStatus.NameResolutionFailure:
                            case System.Net.WebExceptionStatus.Timeout:
                                throw e;
                        }

                    log.Error("Exception in req.CookieContainer.GetCookies", e);
                }
            }
            return uri;
        }

        // Ticker quarantine is a list of tickers known (or believed) to be non-data, but not
        // in the RR masterlist and not a symbol that RalvaLia maintains.
        private static void QuarantineSymbol(string symbol)
        {
            if (!SymbolManagement.QuarantineEnabled)
                return;

            if (!SymbolManagement.ErrorCountList.ContainsKey(symbol))
            {
                if (SymbolManagement.ErrorThreshold > 1)
                    SymbolManagement.ErrorCountList.Set(symbol, "1");
                else
                    SymbolManagement.QuarantineList.Set(symbol, 1);
            }
            else
            {
                int errorCount = SymbolManagement.ErrorCountList.Get(symbol, 1) + 1;
                if (errorCount >= SymbolManagement.ErrorThreshold)
                {
                    SymbolManagement.QuarantineList.Set(symbol, "");
                    SymbolManagement.ErrorCountList.Settings.Remove(symbol);
                }
                else
                    SymbolManagement.ErrorCountList.Set(symbol, errorCount);

            }

            SymbolManagement.ErrorCountList.SaveSettings();
            SymbolManagement.QuarantineList.SaveSettings();

        }

        /// <summary>
        /// Chooses which symbol's stored text the three public properties show. A symbol missing
        /// from the last reply, or without that element, gives "". Keys are the uppercased,
        /// space-free symbols produced by the request.
        /// </summary>
        public void SetCorporateActionInfoSymbol(string symbol)
        {
            if (_multiSymbolActions.ContainsKey(symbol))
                _actions = _multiSymbolActions[symbol];
            else
                _actions = "";

            if (_multiSymbolExDates.ContainsKey(symbol))
                _exDates = _multiSymbolExDates[symbol];
            else
                _exDates = "";

            if (_multiSymbolRates.ContainsKey(symbol))
                _rates = _multiSymbolRates[symbol];
            else
                _rates = "";
        }

        /// <summary>
        /// Requests one symbol from the quote service; delayed or web service calls send no cookies
        /// or user agent. A nonzero ERROR_CODE throws InvalidOperationException carrying
        /// ERROR_TEXT. The finally block copies whatever was parsed into q, so after a WebException
        /// other than name resolution or timeout, the quote is returned with the passed symbol,
        /// today's date and zero prices.
        /// </summary>
        public Quote GetQuote(string symbol, bool delayed)
        {
            string ticker = symbol;
            DateTime timestamp = DateTime.Today;
            double last = 0;
            double bid = 0;
            double ask = 0;
            double prevClose = 0;

            Quote q = new Quote();

            try
            {
                string url = "https://fastquote.contoso.example/service/quote/full?productid=wealth&symbols=" + UrlEncode(symbol);
                url = DratefenAuthenticationProvider.Instance.TransformUrl(url);

                var httpGetRequest = (HttpWebRequest)WebRequest.Create(url);
                if (!ComingFromWebService && !delayed)
                {
                    httpGetRequest.CookieContainer = DratefenAuthenticationProvider.Instance.GetCookiesForDomain(url);
                    httpGetRequest.UserAgent = "RalvaLiaPro";
                }

                var resp = (HttpWebResponse)httpGetRequest.GetResponse();

                log.Debug("FastQuote QUOTE RESPONSE RECEIVED AT: " + DateTime.Now);

                // A non-OK status is only logged, and parsing goes on.
                if (resp.StatusCode != HttpStatusCode.OK)
                {
                    log.Debug("BAD FastQuote QUOTE RESPONSE WITH STATUS = " + resp.StatusCode);
                }

                String xmlResponse = new StreamReader(resp.GetResponseStream()).ReadToEnd().Trim();
                resp.Close();

                XmlDocument xd = new XmlDocument();
                xd.LoadXml(xmlResponse);

                XmlNode rootNode = xd.SelectSingleNode("QUOTE/SYMBOL_RESPONSE");

                XmlNode statusNode = rootNode.SelectSingleNode("STATUS");
                int errorCode = int.Parse(statusNode.SelectSingleNode("ERROR_CODE").InnerText);
                if (errorCode != 0)
                {
                    throw new InvalidOperationException(statusNode.SelectSingleNode("ERROR_TEXT").InnerText);
                }

                ticker = rootNode.SelectSingleNode("SYMBOL").InnerText;
                XmlNode quoteData = rootNode.SelectSingleNode("QUOTE_DATA");
                // The date and time are parsed separately with the invariant culture and combined.
                // Example: LAST_TIME "4:05:09PM" gives 16:05:09 on the LAST_DATE day.
                DateTime d = DateTime.ParseExact(quoteData.SelectSingleNode("LAST_DATE").InnerText, "MM/dd/yyyy", CultureInfo.InvariantCulture);
                DateTime t = DateTime.ParseExact(quoteData.SelectSingleNode("LAST_TIME").InnerText, "h:mm:sstt", CultureInfo.InvariantCulture);
                timestamp = d.Date + t.TimeOfDay;

                // Prices use the invariant culture, which also reads "." as the decimal point.
                last = double.Parse(quoteData.SelectSingleNode("LAST_PRICE").InnerText, CultureInfo.InvariantCulture);
                bid = double.Parse(quoteData.SelectSingleNode("BID_PRICE").InnerText, CultureInfo.InvariantCulture);
                ask = double.Parse(quoteData.SelectSingleNode("ASK_PRICE").InnerText, CultureInfo.InvariantCulture);
                prevClose = double.Parse(quoteData.SelectSingleNode("PREVIOUS_CLOSE").InnerText, CultureInfo.InvariantCulture);
            }
            catch (WebException e)
            {
                switch (e.Status)
                {
                    case System.Net.WebExceptionStatus.NameResolutionFailure:
                        throw new WebException("Internet connection error: Failure connecting to Contoso for quote data.");
                    case System.Net.WebExceptionStatus.Timeout:
                        throw new WebException("Sorry but the quote request for " + ticker + " has timed out.");
                    default: log.Error(e); break;
                }
            }
            finally
            {
                q.Symbol = ticker;
                q.TimeStamp = timestamp;
                q.Price = last;
                q.Bid = bid;
                q.Ask = ask;
                q.PreviousClose = prevClose;
            }

            return q;
        }

        /// <summary>
        /// Returns false, with a null list, when SelectNodes returns null or throws; an exception,
        /// such as a bad XPath, is also logged.
        /// </summary>
        protected bool TrySelectNodes(XmlNode theNode, out XmlNodeList NodeList, string xpath)
        {
            try
            {
                var xnl = theNode.SelectNodes(xpath);
                if (xnl == null)
                {
                    NodeList = null;
                    return false;
                }

                NodeList = xnl;
                return true;
            }
            catch (Exception e)
            {
                log.Error($"Exception parsing XML Response: {xpath}", e);
                NodeList = null;
                return false;
            }
        }

        /// <summary>
        /// Always sets text. A missing node gives "" and still returns true. Only an XPath
        /// exception returns false.
        /// </summary>
        protected bool TryParseSingleNode(XmlNode theNode, out string text, string xpath)
        {
            try
            {
                var xn = theNode.SelectSingleNode(xpath);
                text = xn != null ? xn.InnerText : "";
                return true;
            }
            catch (Exception e)
            {
                log.Error($"Exception parsing XML Response: {xpath}", e);
                text = "";
                return false;
            }
        }

        public bool DelayedChart
        {
            get { return _delayedChart; }
            set { _delayedChart = value; }
        }

        private string UrlEncode(string symbol)
        {
            return SymbolFileNameConverter.UrlEncode(symbol);
        }

        /// <summary>
        /// Returns the text from idx up to the next space and moves idx past that space; at the end
        /// of the string it returns the rest and sets idx to -1, after which it returns "". Trace
        /// for "10 20 30": from 0 it returns "10" with idx 3, then "20" with idx 6, then "30" with
        /// idx -1. An empty string returns "" and sets idx to -1.
        /// </summary>
        private string GetNextToken(string s, ref int idx)
        {
            if (idx == -1)
                return "";

            int start = idx;
            while (idx < s.Length - 1)
            {
                idx++;
                if (s[idx] == ' ')
                {
                    idx++;
                    return s.Substring(start, idx - start - 1);
                }
            }

            idx = -1;
            return s.Substring(start, s.Length - start);
        }

        /// <summary>
        /// Builds year/month/day-hour:minute:second with two-digit fields and a 24-hour clock.
        /// Example: the 1971 floor becomes "1971/01/01-00:00:00".
        /// </summary>
        private string RRDateFormat(DateTime dt)
        {
            StringBuilder tm = new StringBuilder();
            tm.Append(dt.Year.ToString());
            tm.Append("/");
            tm.Append(dt.Month.ToString("00"));
            tm.Append("/");
            tm.Append(dt.Day.ToString("00"));
            tm.Append("-");
            tm.Append(dt.Hour.ToString("00"));
            tm.Append(":");
            tm.Append(dt.Minute.ToString("00"));
            tm.Append(":");
            tm.Append(dt.Second.ToString("00"));
            return tm.ToString();
        }

        /// <summary>
        /// When true, chart, connection and cookie requests skip the user agent, and chart and
        /// quote requests skip the auth provider's cookies.
        /// </summary>
        bool _comingFromWebService = false;
        public bool ComingFromWebService { get { return _comingFromWebService; } set { _comingFromWebService = value; } }

        /// <summary>
        /// Disposes the designer container only on explicit disposal, not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the container that Dispose releases; both constructors call this.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
