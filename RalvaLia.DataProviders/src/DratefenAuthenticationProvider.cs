/*
 * Logs the user into the Dratefen brokerage for RalvaLia Pro and keeps the session cookies that
 * later requests reuse. Authenticate shows LoginForm and copies selected cookies into
 * LoginCookieContainer through SaveCookies. It then runs the account list request, the RTQ (Nasdaq
 * agreement) check, the WLP entitlement check, the positions request and the session request in
 * that order. Only when all succeed does it start a 30-minute ping timer. SaveResponseCookies
 * later refreshes the stored cookies from server responses, and both cookie writers rebuild the
 * container under _cookieLock. TransformUrl rewrites production hosts for the environment named in
 * the config file, and PreInitialize must run before Initialize because Initialize uses the
 * extension manager it creates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Net;
using System.Configuration;
using System.IO;

using RalvaLia.PaperProvider;
using Dratefen.Components;
using RalvaLia.Extensions;

namespace RalvaLia.DataProviders
{
    public class DratefenAuthenticationProvider : AuthenticationProvider
    {
        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed provider.
        /// </summary>
        public static DratefenAuthenticationProvider Instance     { get; set; }
        /// <summary>
        /// Holds only cookies whose names are in INCLUDE; SaveCookies and SaveResponseCookies
        /// replace the whole object rather than editing it.
        /// </summary>
        public CookieContainer                       LoginCookieContainer { get; set; } = new CookieContainer();
        /// <summary>
        /// Serialises the rebuilds of LoginCookieContainer so SaveCookies and SaveResponseCookies
        /// never interleave.
        /// </summary>
        private object                               _cookieLock  = new object();
        public const string                          ENVIRONMENT_PROD = "PROD";
        public const string                          ENVIRONMENT_QA1 = "QA1";
        public const string                          ENVIRONMENT_XQ1 = "XQ1";
        private DratefenMetricsTracker               _metricsTracker;
        /// <summary>
        /// Set while a re-login dialog from LoginTimeout is pending, so repeated timeouts open only
        /// one dialog.
        /// </summary>
        private bool                                 _loggingIn;
		private ExtensionManager                     _extensionManager;
		/// <summary>
		/// Created in Initialize but enabled only after Authenticate succeeds; as a Windows Forms
		/// timer its Tick runs on the UI thread.
		/// </summary>
		private Timer										_timerPing;
        private OLTXAccountListRequest _acctListRequest;

        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetGetCookieEx(string url, string cookieName, StringBuilder cookieData, ref int size, Int32 dwFlags, IntPtr lpReserved);

        /// <summary>
        /// Passed to InternetGetCookieEx so cookies marked HttpOnly are included in the result.
        /// </summary>
        private const int INTERNET_COOKIE_HTTPONLY = 0x00002000;

        public DratefenAuthenticationProvider()
        {
            Instance = this;
        }

        public override void Initialize(IDataHost dataHost, IAuthenticationHost authHost)
        {
            base.Initialize(dataHost, authHost);

            AllowStreaming = true;

            authHost.AddMenuItem("V&iew the User Agreement", "&Help", "Software Upgrade", new ClickMenuItem(ViewUserAgreement));
            authHost.AddMenuItem("WLP Fundamental &Data Guide", "&Help", "WealthScript Programming Guide", new ClickMenuItem(ViewFundamentalDataGuide));
            authHost.AddWorkspaceMenuItem("&Market Data Workspace");
            authHost.AddWorkspaceMenuItem("&Trading Workspace");
			// Image.FromFile throws if package.ico is missing from the startup folder, which stops
			// Initialize at this point.
			Image img = Image.FromFile(Path.Combine(Application.StartupPath, "package.ico"));
			authHost.AddMenuItem("Extension Manager", "&Tools", "&Preferences", ExtensionManagerOnClick, img);
			// _extensionManager is created in PreInitialize, which has to run before this call.
			_extensionManager.CheckForUpdates(authHost);

			// The timer is left disabled here; 30 * 60 * 1000 gives 1,800,000 ms between ticks
			// once Authenticate enables it.
			_timerPing = new Timer();
			_timerPing.Interval = 30 * 60 * 1000;	//30 minutes
			_timerPing.Tick += timerPing_Tick;
		}

        /// <summary>
        /// The PROD fallback applies only when reading configuration throws; a missing
        /// ConfigFileEnvironment key yields null, which TransformUrl rejects in its default case.
        /// </summary>
        public static string EnvironmentToken
        {
            get
            {
                try
                {
                    // EnvironmentToken can be QA1, XQ1, or PROD
                    return System.Configuration.ConfigurationManager.AppSettings["ConfigFileEnvironment"];
                }
                catch
                {
                    return ENVIRONMENT_PROD;
                }
            }
        }

        public static string WebsocketEnvironment
        {
            get
            {
                try
                {
                    return System.Configuration.ConfigurationManager.AppSettings["WebsocketEnvironment"];
                }
                catch
                {
                    return ENVIRONMENT_PROD;
                }
            }
        }

        /// <summary>
        /// Same pattern as EnvironmentToken: "wlp" is returned only when reading configuration
        /// throws, while an absent key gives null.
        /// </summary>
        public static string QuoteWebSocketProductID
        {
            get
            {
                try
                {
                    return System.Configuration.ConfigurationManager.AppSettings["QuoteWebSocketProductID"];
                }
                catch
                {
                    return "wlp";
                }

            }
        }

        public static string BarWebSocketProductID
        {
            get
            {
                try
                {
                    return System.Configuration.ConfigurationManager.AppSettings["BarWebSocketProductID"];
                }
                catch
                {
                    return "wlp";
                }

            }
        }
        /// <summary>
        /// Names of the cookies kept for the session; SaveCookies drops every other cookie from
        /// both the WinINet store and the login form.
        /// </summary>
        static List<string> INCLUDE = new List<String> { "ATC", "FC", "MC", "RC", "SC", "RtEntC", "_abck", "bm_sz"};



        //
        // Retrieve the root URL for a particular environment.
        // The parameter is the official root URL; the environment
        // token is the value from the config file.
        //
        public string TransformUrl(string url)
        {
            // The token is read once, so the switch and the QA1 rewrite use the same value.
            string envToken = EnvironmentToken;
			switch (envToken)
            {
                case "QA1":
                    {
                        // create the QA1 domain names.
                        int ixSlashes = url.IndexOf("//");
                        string domain = url.Substring(0, ixSlashes + 2);
                        url = url.Substring(ixSlashes + 2);

                        int ixPeriod = url.IndexOf(".");
                        string first = url.Substring(0, ixPeriod);
                        url = url.Substring(ixPeriod);

                        var finalurl = domain + first + envToken.ToLower() + url;

                        // Replace changes every occurrence, including hosts inside a query string
                        // such as the Nasdaq URL's ReturnURL, which get the QA domain without the
                        // inserted token.
                        finalurl = finalurl.Replace(".brokerage.example", ".brokerage-qa.example");
                        finalurl = finalurl.Replace("fastquoteqa1.brokerage-qa", "fastquote-uat.brokerage");
                        return finalurl;
                    }
                case "XQ1":
                    {
                        var finalurl = url.Replace(".brokerage", "xq1.brokerage");
                        return finalurl;
                    }
                case "PROD":
                    {
                        return url;
                    }
                default:
                    {
                        // Reached for any other token, including null from a missing config key.
                        throw new ArgumentException("Unknown Environment Token: " + EnvironmentToken);
                    }
            }
        }

        public override string ApplicationVersion
        {
            get
            {
                //
                // Format for version will be major.minor.build.revision.
                // We only need major.minor.
                //
                AssemblyName name = Assembly.GetEntryAssembly().GetName();
                return name.Version.Major + "." + name.Version.Minor;
            }
        }
        public override string ApplicationName
        {
            get { return "Dratefen RalvaLia Pro® " + ApplicationVersion; }
        }

        public override string WhatsNewLink
        {
            get { return null; }
        }

        public override string Name
        {
            get { return "Dratefen"; }
        }

        public override string LoginPhrase
        {
            get { return ""; }
        }

        public override string LoggedInPhrase
        {
            get { return ""; }
        }

        public override Bitmap Glyph
        {
            get { return Properties.Resources.DratefenStaticProvider; }
        }

        public override string ThirdPartySiteWarning
        {
            get
            {
                return "You are about to leave the RalvaLia application for a web site that is unaffiliated with Dratefen. Dratefen has not been involved in the preparation" +
                       " of the content supplied at the unaffiliated site and does not guarantee or assume any responsibility for its content.";
            }
        }

        public override int GracePeriod
        {
            get { return 0; }
        }

        public override bool ShowGracePeriodWarning
        {
            get { return false; }
        }

        public override bool ShowLogoffButtonAfterLogin
        {
            get { return false; }
        }

        public override bool ShowTradeTicket
        {
            get { return true; }
        }

        public bool ForceLogin
        {
            get; set;
        }

        /// <summary>
        /// Shows the login dialog again on the UI thread through Invoke, which blocks the calling
        /// thread until the dialog closes. A second call while the dialog is open returns at once
        /// because of _loggingIn; on cancel the application exits.
        /// </summary>
        public void LoginTimeout()
        {
            ForceLogin = false;

            if (_loggingIn)
                return;
            _loggingIn = true;

            AuthenticationProvider.MainControl.Invoke(new Action(() => 
            {
                var login = new LoginForm();
                if (login.ShowDialog(MainControl) == DialogResult.OK)
                {
                    SaveCookies(login);
                    _loggingIn = false;
                }
                else
                {
                    MessageBox.Show("Login failed, terminating RalvaLia Pro");
                    Application.Exit();
                }
            }));
        }

        /// <summary>
        /// Runs the login steps in order: dialog, cookie save, account list, RTQ check,
        /// entitlement, positions, session. The account list request also supplies
        /// GetUserInformation and AccountList, which the later checks and the positions request
        /// read. Any failure returns false, with msg filled for entitlement, positions and
        /// account-list failures.
        /// </summary>
        public override bool Authenticate(ref int daysBeforeNextAuthRequired, ref string msg)
        {
            daysBeforeNextAuthRequired = 0;

            LoginForm login = new LoginForm();

            if (login.ShowDialog(MainControl) == DialogResult.OK)
            {
                SaveCookies(login);

                _acctListRequest = new OLTXAccountListRequest();

                if (_acctListRequest.RunSynchronously())
                {
                    // RTQ must equal "true" in any case; otherwise the user goes through the
                    // Nasdaq agreement and the application exits, so login does not complete in
                    // this run.
                    if (GetUserInformation("RTQ").ToLower() != "true")
                    {
                        MessageBox.Show(MainControl, "After you view the following Nasdaq Agreement, you will need to restart RalvaLia Pro.");
                        string urlNasdaq = "https://agreements.brokerage.example/ftgw/nUA/Control/QnRDisplayForm?WETransform=QnRNuaentry&Appname=FIDNASD&ReturnURL=https://scs.brokerage.example/customeronly/rtquotes.shtml";
                        urlNasdaq = TransformUrl(urlNasdaq);
                        NASDQua nasdAgreement = new NASDQua(urlNasdaq);
                        nasdAgreement.StartURL = urlNasdaq;
                        string domain = "https://agreements.brokerage.example";
                        domain = TransformUrl(domain);
                        // GetCookiesForDomain copies every login cookie onto the agreements host
                        // so the agreement page receives the session cookies.
                        nasdAgreement.Cookies = GetCookiesForDomain(domain).GetCookies(new System.Uri(domain));
                        nasdAgreement.ShowDialog(MainControl);
                        MessageBox.Show(MainControl, "Please restart RalvaLia Pro.", "Nasdaq User Agreement",
                                               MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        Application.Exit();
                        return false;
                    }
                    string subscription = GetUserInformation("WLP");
                    // Any value whose length is not three, including an empty one, fails
                    // entitlement; only "WL5" also turns on auto-trading.
                    if (subscription.Length != 3)
                    {
                        Logger.LogError(this, "WL Entitlement failed: " + subscription);
                        msg = "RalvaLia Entitlement failed. \nYou must be entitled to use RalvaLia Pro to access this feature.  Please call a Dratefen Representative at 1-800-555-0199 for further assistance.";
                        return false;
                    }
                    else
                    {
                        AllowAutoTrading = subscription == "WL5";
                        OLTXPositionsRequest p = new OLTXPositionsRequest(this.AccountList);
                        if (p.RunSynchronously())
                        {
                            this.LoggedIn = true;
                            // call activ session to create the session before loading the control
                            OLTXActivSessionRequest s = new OLTXActivSessionRequest();
                            if (s.RunSynchronously())
                            {
                                // The keep-alive ping starts only after every step has succeeded.
                                _timerPing.Enabled = true;
                                return true;
                            }
                            else
                            {
                                Logger.LogError(this, "ACTV session request failed");
                                return false;
                            }
                        }
                        else
                        {
                            Logger.LogError(this, "Position Request failed");
                            msg = p?.Exception.Message;
                            return false;
                        }
                    }
                }
                else
                {
                    Logger.LogError(this, "AccountList Request failed");
                    msg = _acctListRequest.Exception?.Message;
                    return false;
                }
            }
            else
            {
                Logger.LogError(this, "Login failed");
                return false;
            }
        }

        public CookieCollection LoginCookies
        {
            get
            {
                return GetAllCookies(LoginCookieContainer);
            }
        }

        /// <summary>
        /// Null until Authenticate has created the account list request.
        /// </summary>
        public List<Account> AccountList
        {
            get
            {
                if (_acctListRequest != null)
                    return _acctListRequest.AccountList;
                return null; // must log in first.
                }
        }

        /// <summary>
        /// Linear search by exact account number, null when none matches; must be called after
        /// login, since AccountList is null before then.
        /// </summary>
        public Account FindAccount(string acctNum)
        {
            foreach (var item in AccountList)
            {
                if (item.AccountNumber == acctNum)
                    return item;
            }
            return null;
        }
        
        /// <summary>
        /// Returns "" before login instead of calling the request.
        /// </summary>
        public string GetUserInformation(string tag)
        {
            if (_acctListRequest == null)
                return "";
            return _acctListRequest.GetUserInformation(tag);
        }

        public CookieContainer GetCookiesForDomain(string url)
        {
            String domain = url.ToLower().Substring(8);
            int slashIndex = domain.IndexOf("/");
            if (slashIndex > 0)
                domain = domain.Substring(0, slashIndex);

            CookieContainer container = new CookieContainer();
            foreach (Cookie cookie in LoginCookies)
            {
                Cookie cook = new Cookie(cookie.Name, cookie.Value);
                cook.Expires = cookie.Expires;
                cook.Domain = domain;
                container.Add(cook);
            }
            return container;
        }

        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        public override IMetricsTracker MetricsTracker
        {
            get
            {
                if (_metricsTracker == null)
                    _metricsTracker = new DratefenMetricsTracker();

                return _metricsTracker;
            }
        }
        private void ExtensionManagerOnClick(object sender, EventArgs e)
		{
			_extensionManager.ClickHandler(AuthHost);
		}

		/// <summary>
		/// Creates the extension manager and updates extensions before Initialize, which calls
		/// CheckForUpdates on the same instance.
		/// </summary>
		public override void PreInitialize()
		{
			base.PreInitialize();
			_extensionManager = new ExtensionManager();
			_extensionManager.UpdateExtensions();
		}

        /// <summary>
        /// Rebuilds the session cookies from two sources: INCLUDE cookies read from WinINet for the
        /// OLTX host, then INCLUDE cookies from the login form, where a form cookie replaces a
        /// store cookie of the same name. Every kept cookie gets an expiry seven days from now.
        /// </summary>
        private void SaveCookies(LoginForm frm)
        {
            lock (_cookieLock)
            {
                var OltxUrl = TransformUrl("https://oltx.brokerage.example");
                string domainname = OltxUrl.Substring(8); // strip off https://
                // Cookies for the OLTX host are read from the WinINet store, including HttpOnly
                // ones, because the login form holds only cookies for the login host. A store with
                // none for that host leaves only the form's cookies.
                CookieCollection oltxCookies = GetUriCookieContainer(new Uri(OltxUrl))?.GetCookies(new Uri(OltxUrl)) ?? new CookieCollection();

                // Filled aside and put in place whole, so a request never reads a half-built set.
                CookieContainer container = new CookieContainer();
                List<Cookie> newCookies = new List<Cookie>();
                // these cookies are associated with the OLTX URL not the login URL and we need to copy them to the login cookies
                foreach (Cookie cookie in oltxCookies)
                {
                    if (INCLUDE.Contains(cookie.Name))
                    {
                        cookie.Expires = DateTime.Now.AddDays(7);
                        newCookies.Add(cookie);
                        SaveMCCookie(cookie);
                    }
                }
                foreach (Cookie cookie in frm.Cookies)
                {
                    if (INCLUDE.Contains(cookie.Name))
                    {
                        // Form cookies belong to the login host, so they are moved to the OLTX
                        // host before being stored.
                        cookie.Domain = domainname;
                        cookie.Expires = DateTime.Now.AddDays(7);

                        // Removes at most one earlier cookie of the same name; breaking right
                        // after Remove keeps the loop from enumerating a list it has just changed.
                        foreach (Cookie cook2 in newCookies)
                        {
                            if (cook2.Name == cookie.Name)
                            {
                                newCookies.Remove(cook2);
                                break;
                            }
                        }

                        newCookies.Add(cookie);
                    }                    
                }
                // SaveMCCookie runs again here so the MC cookie finally kept, which may be the
                // form's, is the one saved last.
                foreach (Cookie cookie in newCookies)
                {
                    SaveMCCookie(cookie);
                    container.Add(cookie);
                }
                LoginCookieContainer = container;
            }
        }
        /// <summary>
        /// Mirrors the MC cookie into the settings host and RoadRunner.CookieMC; all other names
        /// are ignored.
        /// </summary>
        private void SaveMCCookie(Cookie cookie)
        {
            if (cookie.Name == "MC")
            {
                DataHost.SettingsHost.Set("MC", cookie.Value);
                RoadRunner.CookieMC = cookie;
            }
        }
        /// <summary>
        /// Each stored cookie whose name appears in cc is replaced by a copy of the response value
        /// on the OLTX host with a new seven-day expiry; others are kept, and response cookies with
        /// new names are not added. Does nothing while no login cookies exist.
        /// </summary>
        public void SaveResponseCookies(CookieCollection cc)
        {
            String urlRoot = TransformUrl("https://oltx.brokerage.example");

            string domainname = urlRoot.Substring(8); // strip off https://
            if (this.LoginCookies.Count == 0)
                return;
            lock (_cookieLock)
            {
                List<Cookie> newCookies = new List<Cookie>();
                // Example: stored MC=a and RC=b with a response holding MC=c gives MC=c,
                // refreshed, and RC=b unchanged.
                foreach (Cookie oldCookie in this.LoginCookies)
                {
                    bool match = false;
                    foreach (Cookie newCookie in cc)
                    {
                        if (oldCookie.Name == newCookie.Name)
                        {
                            match = true;
                            var refreshedCookie = new Cookie(newCookie.Name, newCookie.Value);
                            refreshedCookie.Domain = domainname;
                            refreshedCookie.Expires = DateTime.Now.AddDays(7);
                            newCookies.Add(refreshedCookie);
                            break;
                        }
                    }
                    if (!match)
                        newCookies.Add(oldCookie);
                    
                }
                // The container is replaced rather than updated because CookieContainer has no
                // removal; readers of the old reference keep the old cookies. The new one is filled
                // before it is put in place, so no request sees it empty.
                CookieContainer container = new CookieContainer();
                foreach (var item in newCookies)
                {
                    container.Add(item);
                    SaveMCCookie(item);
                }
                this.LoginCookieContainer = container;
            }
        }
        /// <summary>
        /// Reads the WinINet cookies for uri, including HttpOnly ones, and parses them into a new
        /// container; returns null when the call fails or no cookie is found.
        /// </summary>
        internal static CookieContainer GetUriCookieContainer(Uri uri)
        {
            CookieContainer cookies = null;
            // Determine the size of the cookie
            int datasize = 0x20000;
            StringBuilder cookieData = new StringBuilder(datasize);
            if (!InternetGetCookieEx(uri.ToString(), null, cookieData, ref datasize, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero))
            {
                if (datasize < 0)
                    return null;
                // Allocate stringbuilder large enough to hold the cookie
                cookieData = new StringBuilder(datasize);
                if (!InternetGetCookieEx(
                    uri.ToString(),
                    null, cookieData,
                    ref datasize,
                    INTERNET_COOKIE_HTTPONLY,
                    IntPtr.Zero))
                    return null;
            }
            if (cookieData.Length > 0)
            {
                cookies = new CookieContainer();
                // WinINet returns cookies as "a=1; b=2", while SetCookies takes a comma-separated
                // list, so each ';' becomes ','.
                cookies.SetCookies(uri, cookieData.ToString().Replace(';', ','));
            }
            return cookies;
        }
        /// <summary>
        /// CookieContainer has no public member listing the cookies of every domain, so this reads
        /// its private fields named m_domainTable and m_list by reflection. Each domain entry holds
        /// a list keyed by path whose values are CookieCollection objects, all merged into one
        /// result.
        /// </summary>
        static CookieCollection GetAllCookies(CookieContainer container)
        {
            CookieCollection cookieCollection = new CookieCollection();

            IDictionary table = (IDictionary)container.GetType().GetRuntimeFields().FirstOrDefault(x => x.Name == "m_domainTable").GetValue(container);

            foreach (object pathList in table.Values)
            {
                IDictionary pathValues = (IDictionary)pathList.GetType().GetRuntimeFields().First(x => x.Name == "m_list").GetValue(pathList);
                foreach (CookieCollection cookiesCol in pathValues.Values)
                {
                    cookieCollection.Add(cookiesCol);
                }
            }
            return cookieCollection;
        }

        /// <summary>
        /// Opens the agreement as a modeless window owned by MainControl, or brings the open one
        /// forward through UserAgreementForm.Instance, only when LicenseWLPro.rtf is beside the
        /// executable.
        /// </summary>
        private void ViewUserAgreement(object Sender, EventArgs e)
        {
            if (File.Exists(Path.GetDirectoryName(Application.ExecutablePath) + "\\LicenseWLPro.rtf"))
            {
                if (UserAgreementForm.Instance == null)
                {
                    UserAgreementForm form = new UserAgreementForm();
                    UserControl userControl = (System.Windows.Forms.UserControl)AuthHost;
                    form.Show(MainControl);
                }
                else
                    UserAgreementForm.Instance.BringToFront();
            }
            else
            {
                MessageBox.Show(MainControl, "The User Agreement is not currently available.  Please check back later.",
                                       "User Agreement", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        private void ViewFundamentalDataGuide(object sender, EventArgs e)
        {
            string sPath = Path.GetDirectoryName(Application.ExecutablePath) + "\\WLP Fundamental Data Guide.pdf";

            if (File.Exists(sPath))
            {
                try
                {
                    // Process.Start opens the PDF with the program associated with .pdf files; any
                    // exception from it leads to the reader message.
                    System.Diagnostics.Process.Start(sPath);
                }
                catch
                {
                    MessageBox.Show("Unable to display the WLP Fundamental Data Guide. Make sure you have Adobe Acrobat or the Adobe Acrobat Reader installed.",
                        "WLP Fundamental Data Guide", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                MessageBox.Show("Unable to display the WLP Fundamental Data Guide." + Environment.NewLine + sPath + " cannot be found.",
                    "WLP Fundamental Data Guide", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
		
		/// <summary>
		/// Each tick starts a new account list request without waiting for it; the result is not
		/// stored in _acctListRequest.
		/// </summary>
		void timerPing_Tick(object sender, System.EventArgs e)
		{
			//we should send this periodically to keep the olds and ActiveMQ connections alive
			new OLTXAccountListRequest().RunAsynchronously(null);
		}




	}
}
