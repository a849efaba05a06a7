/*
 * Sends named usage events as GET requests to a metrics gateway, tagging each with a member ID and
 * a machine fingerprint. SendMetric first calls InitClient, which picks endpoints from the
 * environment token and builds a one-shot member-ID request carrying selected login cookies.
 * BuildUrl then asks that endpoint for the member ID, reads the machine's account-domain SID as
 * the fingerprint, and appends the app version. The member ID and fingerprint are cached on the
 * instance once found. Any failure along the way makes SendMetric return false instead of
 * throwing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;

namespace RalvaLia.DataProviders
{
    public class DratefenMetricsTracker : IMetricsTracker
    {
        private HttpClient MetricsClient;
        /// <summary>
        /// Sent at most once. GetMemberID sets it back to null after a failure, and InitClient
        /// rebuilds it only while it is null.
        /// </summary>
        private HttpWebRequest MidRequestClient;
        private const string AppID = "APP_ID_PLACEHOLDER";
        /// <summary>
        /// Cached once a non-blank value comes back. After that the member-ID endpoint is not
        /// called again for this instance.
        /// </summary>
        private string _MID;
        /// <summary>
        /// Stays null while the lookup throws, so each BuildUrl call tries the lookup again.
        /// </summary>
        private string _hardwareFingerPrint;

        private string _midEndpoint;
        private string _midCookieDomain;
        private string _ensightenEndpoint;
        private string _ensightenServerTags;
        /// <summary>
        /// Only login cookies with these exact, case-sensitive names are copied to the member-ID
        /// request.
        /// </summary>
        private List<string> COOKIE_INCLUDES = new List<string>() { "_abck", "bm_sz", "ATC", "FC", "MC", "RC", "SC" };

        private void InitClient(bool isTest = false)
        {
            // Setup runs until it completes. If reading the login cookies throws, MidRequestClient
            // is dropped again, so the next call repeats setup.
            if (MidRequestClient == null)
            {
                // A token other than PROD or QA1 throws before MidRequestClient is assigned.
                // SendMetric catches it and returns false, and the next call tries setup again.
                switch (DratefenAuthenticationProvider.EnvironmentToken)
                {
                    case "PROD":
                        _midEndpoint = "https://visitor-id.example/ftgw/dpdirect/measurement/visitoridentification/v1";
                        _midCookieDomain = "visitor-id.example";
                        _ensightenEndpoint = "nexus.ensighten.com";
                        _ensightenServerTags = "server-tags";
                        break;
                    case "QA1":
                        _midEndpoint = "https://visitor-id-qa.example/ftgw/dpdirect/measurement/visitoridentification/v1?qa=corp";
                        _midCookieDomain = "visitor-id-qa.example";
                        _ensightenEndpoint = "nexus-test.ensighten.com";
                        _ensightenServerTags = "server-tags-dev";
                        break;
                    default:
                        throw new ArgumentException("Unknown Environment token: " + DratefenAuthenticationProvider.EnvironmentToken);
                }
                MidRequestClient = (HttpWebRequest)WebRequest.Create(_midEndpoint);

                CookieContainer cc = new CookieContainer();

                try
                {
                    foreach (Cookie loginCookie in DratefenAuthenticationProvider.Instance.LoginCookies)
                    {
                        //only cookies that pertain to MID are required.

                        if (COOKIE_INCLUDES.Contains(loginCookie.Name))
                        {
                            // Each cookie is re-created for the member-ID domain with path "/", so
                            // the container sends it to that host whatever domain the login cookie
                            // had.
                            Cookie c = new Cookie(loginCookie.Name, loginCookie.Value, "/", _midCookieDomain);
                            // Expiry is ten hours from the local time at setup. For example, setup
                            // at 09:00 gives 19:00.
                            c.Expires = DateTime.Now.AddHours(10);
                            cc.Add(c);
                        }
                    }
                }
                catch (Exception)
                {
                    //just skip it and return...
                    MidRequestClient = null;
                    return;
                }

                MidRequestClient.CookieContainer = cc;
                MidRequestClient.ContentType = "application/x-www-form-urlencoded";
                MidRequestClient.UserAgent = "RalvaLiaPro";
                MidRequestClient.Method = "GET";

                // A new HttpClient is made each time setup completes, which happens only while
                // MidRequestClient was null.
                MetricsClient = new HttpClient();
                MetricsClient.DefaultRequestHeaders.Accept.Clear();
                MetricsClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            }
        }

        private string GetHardwareFingerPrint()
        {
            if (_hardwareFingerPrint == null)
            {
                try
                {
                    DirectoryEntry dirEntry = new DirectoryEntry(String.Format("WinNT://{0},Computer", Environment.MachineName));
                    // Reads objectSID from the first child entry of the local machine. Its
                    // AccountDomainSid is the same for every local account, so it serves as a
                    // per-machine value.
                    var sidBytes = dirEntry.Children.Cast<DirectoryEntry>().First().InvokeGet("objectSID");
                    var securityId = new SecurityIdentifier((byte[])sidBytes, 0);
                    string domain = securityId.AccountDomainSid.Value;

                    // Assigned only on success. If anything above throws, the field stays null and
                    // BuildUrl returns null.
                    _hardwareFingerPrint = domain;
                }
                catch (Exception e)
                {

                }

            }
            return _hardwareFingerPrint;
        }

        private string GetMemberID()
        {
            // An HttpWebRequest can be sent only once. After a failure it is dropped, so the next
            // SendMetric sets up a new one and asks again.
            if (_MID == null)
            {
                try
                {
                    // A synchronous call, so it blocks the thread that runs SendMetric. If setup
                    // left MidRequestClient null, the NullReferenceException here is caught below.
                    var response = (HttpWebResponse)MidRequestClient.GetResponse();
                    var streamReader = new StreamReader(response.GetResponseStream());
                    var responseText = streamReader.ReadToEnd();
                    response.Close();
                    var returnedValue = JsonConvert.DeserializeObject<MIDModel>(responseText);
                    // Throws NullReferenceException if visitorIdentification or cvi is missing
                    // from the JSON. The catch below then drops the request object.
                    var mid = returnedValue.GetMID();
                    // A blank member ID is not cached, so _MID stays null and BuildUrl returns
                    // null.
                    if (!string.IsNullOrWhiteSpace(mid))
                        _MID = mid;
                }
                catch (Exception e)
                {
                    MidRequestClient = null;
                }
            }
            return _MID;
        }

        private string GetAppVersion()
        {
            try
            {
                // If the entry assembly is null, the exception is caught and null is returned, and
                // the appVersion parameter is left off.
                return Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
            catch (Exception e)
            {

            }

            return null;
        }

        /// <summary>
        /// Runs synchronously despite being async. The member ID is checked first, so the
        /// fingerprint lookup is skipped when no member ID is available.
        /// </summary>
        private async Task<string> BuildUrl(string eventName)
        {
            string analyticsID = GetMemberID();

            if (analyticsID == null)
                return null;

            string fingerprint = GetHardwareFingerPrint();

            if (fingerprint == null)
                return null;

            string RequestUri = string.Format("https://metrics-gateway.example/exec?nexusHost={0}&event_name={1}&tid={2}&space={3}&app_name={4}&mid={5}",
                                              _ensightenEndpoint,
                                              eventName,
                                              fingerprint,
                                              _ensightenServerTags,
                                              AppID,
                                              analyticsID);
            string version = GetAppVersion();

            if (version != null)
                RequestUri += @"&appVersion=" + version;

            return RequestUri;
        }

        /// <summary>
        /// Returns true only when the gateway answers with a 2xx status. A null URL or any
        /// exception, including from setup, gives false.
        /// </summary>
        public async Task<bool> SendMetric(string eventName)
        {
            try
            {
                InitClient(false);

                var url = await BuildUrl(eventName);

                if (url == null)
                    return false;

                var response = await MetricsClient.GetAsync(url);

                return response.IsSuccessStatusCode;
            }
            catch (Exception e)
            {
                //sink it.
                return false;
            }
        }
    }
}
