/*
 * Streams quotes and intraday bars from an ACTIV Content Gateway into the host's
 * StreamingDataProvider. Host symbols are turned into gateway form ("@_" plus the symbol, or
 * root_interval for bars) and queued for one background worker, which posts the subscribe and
 * cancel requests. Each snapshot answer arrives in OnGetEqualResponse, which seeds static caches
 * of last price, previous close, volume and bid/ask and records the cookie and symbol mapping.
 * Live OnRecordUpdate ticks then build quotes and bars from those caches. Connect, the
 * communication callbacks and a custom reconnect policy keep _Connected and _WaitingToConnect in
 * step and replay subscriptions after a reconnect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using RalvaLia.DataProviders.Properties;
using log4net;

using Dratefen.Components;
using ActivFinancial.ContentPlatform.ContentGatewayApi;
using ActivFinancial.ContentPlatform.ContentGatewayApi.Common;
using ActivFinancial.ContentPlatform.ContentGatewayApi.ClientCallbacks;
using ActivFinancial.ContentPlatform.ContentGatewayApi.RequestParameters;
using ActivFinancial.ContentPlatform.ContentGatewayApi.GetEqual;
using ActivFinancial.ContentPlatform.ContentGatewayApi.Reconnects;
using ActivFinancial.Middleware;
using ActivFinancial.Middleware.ActivBase;
using ActivFinancial.Middleware.Application;
using ActivFinancial.Middleware.Service;
using ActivFinancial.Middleware.Misc;
using ActivFinancial.Middleware.System;
using ActivFinancial.Middleware.FieldTypes;

using DateTime = System.DateTime;
using Common = ActivFinancial.ContentPlatform.ContentGatewayApi.Common;
using GetEqual = ActivFinancial.ContentPlatform.ContentGatewayApi.GetEqual;
using FieldTypes = ActivFinancial.Middleware.FieldTypes;

namespace RalvaLia.DataProviders
{
    /// <summary>
    /// Nearly all connection, subscription and cache state is static, so every instance shares one
    /// gateway client and one set of caches. Only the worker threads, their queues, _subscriptions
    /// and _symbolSnapshotPending belong to a single instance.
    /// </summary>
    public class DratefenACTIVStreamingProvider : StreamingDataProvider
    {
        /// <summary>
        /// Static copy of DataHost, stored by ConnectStreaming, so that the static Connect and the
        /// reconnect policy can check the login without an instance. Both read it directly, so
        /// ConnectStreaming has to run before either of them is used.
        /// </summary>
        static IDataHost _dataHost;
        /// <summary>
        /// Bar intervals offered to the host. The field stays null until StreamingBarIntervals is
        /// first read.
        /// </summary>
        List<int> _streamingBarIntervals;

        /// <summary>
        /// Created and initialized with DataHost on the first GetStaticProvider call. The same
        /// object is returned from then on.
        /// </summary>
        DratefenStaticProvider _staticProvider;

        /// <summary>
        /// Connect sends this as the UserId with the session logon flag set. Connect logs an error
        /// and returns failure until this has been given a value, so it has to be set before any
        /// connect.
        /// </summary>
        public static string SessionID { get; set; } = "";

        /// <summary>
        /// Base gateway address. Connect passes it in the connect parameters and builds the three
        /// reconnect addresses from its host, path and query. It must parse as an absolute URI, or
        /// Connect throws before any request is made.
        /// </summary>
        public static string ActivUrl { get; set; } = "";

        /// <summary>
        /// True only between OnConnect and the next break, connect failure, logout or
        /// DisconnectStreaming. Subscribe and UnSubscribe use it to choose between the offline list
        /// _symbols and the worker queues. runSubscribe and runUnSubscribe return without doing
        /// anything while it is false.
        /// </summary>
        static bool _Connected = false;
        /// <summary>
        /// Set by OnBreak and OnConnectFailed. The next OnConnect reads it to report the connection
        /// as a reconnect and to resend every symbol in _currentSubscriptions, and then clears it.
        /// </summary>
        static bool _previousConnectionFailed = false;
        bool _bOnLoginEventAssigned = false;

        /// <summary>
        /// Running volume totals per gateway-form symbol, used to turn a cumulative volume into a
        /// per-update size. UnSubscribe removes a symbol's entry, and DisconnectStreaming clears
        /// the whole cache when symbols were subscribed.
        /// </summary>
        static Dictionary<string, IndexVolCache> _TotalVolCache;
        /// <summary>
        /// Wakes SubscriptionManagerThread. Because it is an AutoResetEvent, several Set calls made
        /// before the thread waits again collapse into one wake-up. The thread works through both
        /// queues on each wake, so the collapsed signals lose no queued item.
        /// </summary>
        AutoResetEvent _areSubscriber;
        /// <summary>
        /// The single worker that turns queued subscribe and unsubscribe requests into gateway
        /// calls. It is started in the constructor and is the only caller of runSubscribe and
        /// runUnSubscribe.
        /// </summary>
        Thread _subscriberThread;
        /// <summary>
        /// Pending subscribe requests in gateway form. Writers and the worker lock on the list
        /// itself. Duplicates are not filtered, so a symbol subscribed twice is posted twice.
        /// </summary>
        volatile List<String> _queueSubscribe;
        /// <summary>
        /// Pending unsubscribe requests in gateway form, locked the same way as the subscribe
        /// queue. The worker handles every one of these before it takes any queued subscribe.
        /// </summary>
        volatile List<String> _queueUnsubscribe;
        /// <summary>
        /// Set by DisconnectStreaming when symbols were subscribed at that moment. OnConnect then
        /// reports the next connection as a reconnect and walks _savedSymbols.
        /// </summary>
        bool _streamingAtDisconnect;
        /// <summary>
        /// The one gateway client shared by every instance. CreateActivClient closes it and
        /// replaces it. OnBreak passes the same object back to Connect without creating a new one.
        /// </summary>
        static ContentGatewayClient _activClient;
        /// <summary>
        /// Wakes RequestRoadRunnerSnapshotThread after Subscribe has queued a symbol for it.
        /// </summary>
        AutoResetEvent _areRRRequest;
        /// <summary>
        /// Gateway-form symbols waiting for the snapshot thread. DisconnectStreaming clears the
        /// list when symbols were subscribed.
        /// </summary>
        volatile List<String> _queueRRSnapshotSubscribe;
        /// <summary>
        /// Gateway-form symbols whose subscribe request was posted but whose snapshot answer
        /// OnResponseReceived has not yet handled. OnConnect empties the whole list, and
        /// DisconnectStreaming does too when symbols were subscribed.
        /// </summary>
        List<string> _symbolSnapshotPending = new List<string>();

        /// <summary>
        /// Maps the exchange suffix of a gateway symbol (the text after its last '.') to a time
        /// zone name for ConvertTimeToEST. It is filled from outside this class. A suffix with no
        /// entry leaves times unconverted.
        /// </summary>
        public static Dictionary<string, string> TimeZoneMap { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Plain symbols, with the prefix stripped, that QuoteCount has already recorded. It stops
        /// repeat work for a symbol until OnConnect or DisconnectStreaming clears it.
        /// </summary>
        private static volatile List<String> _RoadRunnerSymbolCache = new List<string>();

        /// <summary>
        /// True from the moment Connect starts a request until OnConnect, OnConnectFailed or a
        /// failed Connect clears it. While it is set, Connect returns success at once, and the
        /// login and ConnectStreaming paths skip CreateActivClient.
        /// </summary>
        static bool _WaitingToConnect = false;
        /// <summary>
        /// Last price per gateway-form symbol, filled by snapshot answers and by live last-price
        /// fields. The quote step at the end of OnRecordUpdate stops for any symbol with no entry
        /// here. Bars are sent before that step.
        /// </summary>
        static Dictionary<string, double> _symbolPrices = new Dictionary<string, double>();
        /// <summary>
        /// Previous close per gateway-form symbol. It comes from the primary close in a snapshot,
        /// or from last price minus net change.
        /// </summary>
        static Dictionary<string, double> _prevClose = new Dictionary<string, double>();
        /// <summary>
        /// Host-form symbols subscribed while not connected. OnConnect subscribes each one again
        /// and then empties the list. DisconnectStreaming also empties it.
        /// </summary>
        static List<string> _symbols = new List<string>();
        /// <summary>
        /// Every host-form symbol currently subscribed, whether or not a connection is up.
        /// DisconnectStreaming copies it into _savedSymbols, and OnConnect resends it after a
        /// failed connection.
        /// </summary>
        static List<string> _currentSubscriptions = new List<string>();
        /// <summary>
        /// Copy of _currentSubscriptions made by DisconnectStreaming. It stays null until the first
        /// disconnect that has subscriptions.
        /// </summary>
        static List<string> _savedSymbols = null;
        /// <summary>
        /// Held around each gateway subscribe post in runSubscribe.
        /// </summary>
        object _LockSubscribe = new object();
        /// <summary>
        /// Held around each gateway cancel in runUnSubscribe.
        /// </summary>
        object _LockUnsubscribe = new object();
        /// <summary>
        /// Gateway-form symbols whose subscribe post returned success. Unlike most collections
        /// here, this one belongs to the instance. The worker checks it to decide between a gateway
        /// cancel and dropping a queued subscribe, and OnResponseReceived checks it to cancel
        /// answers for symbols that are no longer wanted.
        /// </summary>
        List<string> _subscriptions = new List<string>();

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Last heartbeat time, after the fixed hour shift applied in UpdateHeartBeatTime.
        /// </summary>
        DateTime _serverTime = DateTime.MinValue;
        /// <summary>
        /// Converts local time to the market's native time for the check that drops quotes stamped
        /// more than five hours ahead.
        /// </summary>
        static MarketHours _hrs = new MarketHours();

        /// <summary>
        /// Subscription cookie per resolved gateway symbol, saved from snapshot answers. The
        /// gateway-level UnSubscribe can cancel only when an entry exists here. OnConnect clears
        /// it, and DisconnectStreaming does too when symbols were subscribed.
        /// </summary>
        private static Dictionary<string, long> _subscribedSymbolCookies = new Dictionary<string, long>();
        /// <summary>
        /// For each response-key symbol, a SortedList of the requested symbols that resolved to it.
        /// OnRecordUpdate uses it to name the quote and to fan one update out to every requested
        /// symbol.
        /// </summary>
        private static Dictionary<string, SortedList> _symbolMapping = new Dictionary<string, SortedList>();
        /// <summary>
        /// Last quote per symbol. OnRecordUpdate uses it to fill fields that a partial update
        /// leaves out, and to reuse the last timestamp for volume-only events.
        /// </summary>
        private static Dictionary<string, Quote> _previousMappedField = new Dictionary<string, Quote>();

        /// <summary>
        /// Field IDs requested only for bar-filter subscriptions, and read back when OnRecordUpdate
        /// builds bars. The presence of FID_BAR_OPEN_PRICE alone also makes IsMarketData treat an
        /// update as market data.
        /// </summary>
        static int FID_BAR_OPEN_PRICE = 5499;
        static int FID_BAR_HIGH_PRICE = 5500;
        static int FID_BAR_LOW_PRICE = 5501;
        static int FID_BAR_CLOSE_PRICE = 5498;
        static int FID_BAR_VOLUME = 5497;
        static int FID_BAR_START_TIME = 5502;
        static int FID_BAR_END_TIME = 5503;
        static int FID_BAR_DATE = 5504;

        /// <summary>
        /// Both threads are background threads, so they do not keep the process alive. Each loops
        /// forever, waiting on its own AutoResetEvent. Each queue and its event are created before
        /// the thread that reads them is started.
        /// </summary>
        public DratefenACTIVStreamingProvider()
        {
            // These two static caches are replaced whenever a provider is constructed, so creating
            // a second instance discards the volume totals and bid/ask entries gathered by the
            // first.
            _TotalVolCache = new Dictionary<string, IndexVolCache>();
            _AskPriceBidPriceCache = new Dictionary<string, Quote>();

            //Subscriber Mgr
            _areSubscriber = new AutoResetEvent(false);
            _queueSubscribe = new List<String>();
            _queueUnsubscribe = new List<String>();
            _subscriberThread = new Thread(SubscriptionManagerThread);
            _subscriberThread.Name = "StreamSubMgr";
            _subscriberThread.IsBackground = true;
            _subscriberThread.Start();

            _queueRRSnapshotSubscribe = new List<String>();
            _areRRRequest = new AutoResetEvent(false);
            _requestRRThread = new Thread(RequestRoadRunnerSnapshotThread);
            _requestRRThread.Name = "RoadRunnerSnap";
            _requestRRThread.IsBackground = true;
            _requestRRThread.Start();
        }


        /// <summary>
        /// A logout drops the connection. A login with streaming allowed connects, unless a
        /// connection attempt is already pending.
        /// </summary>
        private void fdp_OnLogin(bool status)
        {
            if (!DataHost.AuthProvider.LoggedIn)
            {
                // _Connected is cleared before the client is closed, so Subscribe calls made
                // during the teardown go to the offline list instead of the worker queue.
                _Connected = false;       
                ConnectionStatus.Disconnect();                
                DisconnectActivClient();
                return;
            }

            // _WaitingToConnect is checked before CreateActivClient because that method first
            // closes the existing client. While a connect is pending, creating a new client here
            // would close the one being connected.
            if (!_Connected && DataHost.AuthProvider.AllowStreaming)
            {                
                try
                {
                    if (!_WaitingToConnect)
                    {
                        CreateActivClient();
                        Connect();
                    }
                }
                catch (MiddlewareException mwEx)
                {
                    // Failures are logged and not rethrown. A failed connect here leaves
                    // _Connected false, and this handler schedules no retry.
                    log.Error("Error occured while connecting to ACTIV Client - " + mwEx.ToString());
                }
                catch (Exception exc)
                {
                    log.Error(exc.Message);
                }
            }          
        }

        /// <summary>
        /// Reports whether the last DisconnectStreaming happened while symbols were subscribed.
        /// </summary>
        public override bool StreamingAtDisconnect
        {
            get { return _streamingAtDisconnect; }
        }

        /// <summary>
        /// When the host is not logged in, this only tries to authenticate. Streaming connects on a
        /// later call once a login exists.
        /// </summary>
        public override void ConnectStreaming(IConnectionStatus connStatus)
        {
            // Stored first, because Connect and the reconnect policy are static and read _dataHost
            // rather than DataHost.
            _dataHost = DataHost;

            base.ConnectStreaming(connStatus);

            // Nothing is done when already connected. While a connect is pending, the
            // _WaitingToConnect check below skips the attempt.
            if (!IsConnected)
            {
                try
                {   
                    if (!_dataHost.AuthProvider.LoggedIn)
                    {
                        // If Authenticate leaves this message as the single space, Trim makes it
                        // empty and the generic failure text is shown instead.
                        int LoginStatus = 0;
                        string sLoginMessage = " ";

                        // The cast throws InvalidCastException if the host's auth provider is of
                        // another type. The outer catch logs it, and nothing else happens.
                        DratefenAuthenticationProvider authProvider = (DratefenAuthenticationProvider)_dataHost.AuthProvider;
                        if (!_bOnLoginEventAssigned)
                        {
                            _bOnLoginEventAssigned = true;
                        }

                        //////////To make sure we've logged into the DataHost
                        log.Debug("Calling Authenticate due to Logged=false in ConnectStreaming");
                        if (!authProvider.Authenticate(ref LoginStatus, ref sLoginMessage))
                        {
                            // A failed login with a null message shows no dialog. Only the debug
                            // line above records the attempt.
                            if (sLoginMessage != null)
                            {
                                String s;
                                if (string.IsNullOrEmpty(sLoginMessage.Trim()))
                                {
                                    s = "Log In failure.";
                                }
                                else
                                {
                                    s = "Log In failure: " + sLoginMessage;
                                }

                                // MessageBox.Show is modal, so this call does not return until the
                                // user closes the box.
                                MessageBox.Show(s,
                                    "Log In",
                                      MessageBoxButtons.OK,
                                      MessageBoxIcon.Warning,
                                      MessageBoxDefaultButton.Button1,
                                      MessageBoxOptions.RightAlign);
                            }
                        }                        
                    }
                    else
                    {
                        try
                        {
                            if (!_WaitingToConnect)
                            {
                                CreateActivClient();
                                // Success here only means the asynchronous request was accepted.
                                // _Connected becomes true later, when the communication callback
                                // calls OnConnect.
                                StatusCode activStatus = Connect();

                                if (activStatus != StatusCode.StatusCodeSuccess)
                                {                                    
                                    // Connect has already cleared _WaitingToConnect on failure.
                                    // The freshly created client is closed, and the host is told
                                    // the stream is disconnected.
                                    DisconnectActivClient();                                   
                                    log.Error("Attempt to connect failed - ConnectStreaming()");
                                    ConnectionStatus.Disconnect();
                                }
                            }                            
                        }
                        catch (MiddlewareException mwEx)
                        {
                            log.Error("Attempt to connect failed - ConnectStreaming()" + mwEx.ToString());
                        }
                        catch (Exception exc)
                        {
                            log.Error(exc.Message);
                        }
                    }
                }
                catch (System.Runtime.InteropServices.COMException comEx)
                {
                    // COM errors are logged with their exception. Like the other exceptions caught
                    // here, they are not rethrown.
                    log.Error(comEx.Message, comEx);                    
                }
                catch (Exception exc)
                {
                    log.Error(exc.Message, exc);                   
                    
                }
            }
        }

        /// <summary>
        /// The time is converted only when the exchange suffix is in TimeZoneMap. An unknown zone
        /// name is logged, and the time is returned unchanged.
        /// </summary>
        private static DateTime ConvertTimeToEST(DateTime dSourceTime, string sExchange)
        {            
            try
            {
                string sTimeZone;
                if (TimeZoneMap.TryGetValue(sExchange, out sTimeZone))
                {
                    TimeZoneInformation srcTimeZone = TimeZoneInformation.GetTimeZone(sTimeZone);
                    // The target zone name is fixed. Only the source zone changes with the
                    // exchange suffix.
                    TimeZoneInformation dstTimeZone = TimeZoneInformation.GetTimeZone("Eastern Standard Time");
                    dSourceTime = TimeZoneInformation.ToLocalTime(srcTimeZone.StandardName, dSourceTime, dstTimeZone.StandardName);
                }
            }
            catch (ArgumentException argEx)
            {
                // Only ArgumentException is caught. Any other exception from the time zone lookup
                // or conversion reaches the caller.
                log.Error(argEx.Message);
            }

            return dSourceTime;
        }


        /// <summary>
        /// Active subscriptions are saved and per-connection state is cleared before the client is
        /// closed. The saved list is then emptied at the end, so later logins do not resubscribe
        /// from it.
        /// </summary>
        public override void DisconnectStreaming(IConnectionStatus connStatus)
        {
            try
            {
                // Clearing _Connected first makes Subscribe and UnSubscribe calls that race with
                // teardown use the offline list. It also makes runSubscribe and runUnSubscribe
                // skip any work still queued.
                _Connected = false;

                //This Save Streaming Symbols across reconnects mechanism works if datahost doesnt get Logged off
                //If Streaming - 
                //Linux Relogin - Streaming symbols will be Re-Subscribed
                //Liux New Login - If the 2 conditions 
                //a) If the DataHost doesnt get Logged out before re-login
                //b) And Streaming and StreamingAtDisconnect are set - Streaming symbols will be Re-Subscribed                
                if (_currentSubscriptions.Count > 0)
                {
                    if (_savedSymbols != null)
                    {                        
                        _savedSymbols.Clear();
                    }
                    else
                    {
                        _savedSymbols = new List<string>();
                    }

                    // The copy is in host form, the same form Subscribe expects, so OnConnect can
                    // pass these names straight back to Subscribe.
                    _savedSymbols.AddRange(_currentSubscriptions);                    

                    if (_subscribedSymbolCookies.Count > 0)
                    {
                        _subscribedSymbolCookies.Clear();
                    }

                    // These per-subscription caches are cleared only when symbols were subscribed.
                    // _symbolPrices, _prevClose and the bid/ask cache are kept across the
                    // disconnect.
                    _previousMappedField.Clear();
                    _symbolMapping.Clear();

                    _symbolSnapshotPending.Clear();
                    _queueRRSnapshotSubscribe.Clear();
                    _TotalVolCache.Clear();
                    _streamingAtDisconnect = true;
                    _RoadRunnerSymbolCache.Clear();
                }
                // The base disconnect runs after state has been saved and before the gateway
                // client is closed.
                base.DisconnectStreaming(connStatus);
                ConnectionStatus.Disconnect();                
                // The client object stays in _activClient after this call. CreateActivClient
                // replaces it on the next login or ConnectStreaming.
                DisconnectActivClient();               
                // Symbols held while offline are discarded, so the next OnConnect replays none of
                // them.
                _symbols.Clear();

                //If new Login don't resuscribe - By clearing save steaming symbols
                if (_savedSymbols != null)
                {
                    _savedSymbols.Clear();
                }

                DratefenAuthenticationProvider authProvider = (DratefenAuthenticationProvider)DataHost.AuthProvider;
                if (_bOnLoginEventAssigned)
                {                    
                    _bOnLoginEventAssigned = false;
                }
            }
            catch (MiddlewareException mwEx)
            {
                // Failures while disconnecting are logged at debug level only and are not rethrown
                // to the caller.
                log.Debug("Attempt to disconnect failed - DisconnectStreaming() " + mwEx.Message);
            }
            catch (Exception exc)
            {
                log.Debug("Attempt to disconnect failed - DisconnectStreaming() " + exc.Message);
            }
            
        }

        /// <summary>
        /// The static provider is created lazily on first request and belongs to this instance.
        /// </summary>
        public override StaticDataProvider GetStaticProvider()
        {
            if (_staticProvider == null)
            {
                _staticProvider = new DratefenStaticProvider();
                _staticProvider.Initialize(this.DataHost);
            }
            return _staticProvider;
        }

        /// <summary>
        /// This reads the static flag, so every instance reports the state of the one shared
        /// connection.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                return _Connected;                
            }
        }

        /// <summary>
        /// True while a connect request is in flight and neither OnConnect nor OnConnectFailed has
        /// arrived yet.
        /// </summary>
        public bool WaitingForConnection
        {
            get
            {
                return _WaitingToConnect;
            }
        }

        /// <summary>
        /// This drains the snapshot queue, marking each symbol once in _RoadRunnerSymbolCache while
        /// connected. If RoadRunner cannot be created, the symbol is skipped.
        /// </summary>
        private void RequestRoadRunnerSnapshotThread()
        {
           
            if (log.IsDebugEnabled)
            {
                log.Debug("RequestRoadRunnerSnapshotThread.Start Priority=" + Thread.CurrentThread.Priority.ToString());
            }

            while (true)
            {                
                // The thread sleeps here until Subscribe sets the event. The inner loop then
                // empties the queue, so symbols added before the wake-up do not need another
                // signal.
                _areRRRequest.WaitOne();
                if (log.IsDebugEnabled)
                {
                    log.Debug("Road Runner Request Count = " + _queueRRSnapshotSubscribe.Count);
                }

                while (_queueRRSnapshotSubscribe.Count > 0)
                {
                    string symbol = string.Empty;
                           
                    lock (_queueRRSnapshotSubscribe)
                    {
                        symbol = _queueRRSnapshotSubscribe[0];
                        // List.Remove drops the first equal item, which is the head just read.
                        // Later duplicates of the same symbol stay queued and are filtered by the
                        // cache check below.
                        _queueRRSnapshotSubscribe.Remove(symbol);
                    }

                    if(!string.IsNullOrEmpty(symbol))
                    {                        
                        // Example: "@_MSFT" becomes "MSFT", while a bar symbol such as "MSFT_5" is
                        // kept as it is.
                        string symbolWithoutPrefixSuffix = ConvertToDratefenSymbology(symbol);
                        // This early check avoids creating a RoadRunner for a symbol that is
                        // already recorded. QuoteCount repeats the check under the lock.
                        if (!_RoadRunnerSymbolCache.Contains(symbolWithoutPrefixSuffix))
                        {
                            QuoteCount(symbolWithoutPrefixSuffix);
                        }
                    }                    
                }                
            }           
        }

        /// <summary>
        /// The argument is cast to string, so any other type throws InvalidCastException.
        /// </summary>
        private void QuoteCount(Object symbol)
        {
            string sSymbol = (string)symbol;

            RoadRunner rr;
            try
            {
                rr = new RoadRunner();
            }
            catch //file missing
            {
                // Any exception from the constructor ends the call with nothing recorded, so the
                // next request for the symbol tries again.
                return;
            }

            lock (_RoadRunnerSymbolCache)
            {
                // A symbol seen while disconnected is not recorded, so a request for it after
                // reconnecting is handled again.
                if (!_RoadRunnerSymbolCache.Contains(sSymbol) && _Connected)
                {
                    _RoadRunnerSymbolCache.Add(sSymbol);
                }
                else
                    return;
            }
        }

        /// <summary>
        /// This single worker drains both queues. All unsubscribes run before any subscribe, and
        /// subscribing stops as soon as a new unsubscribe is queued, so a remove always wins over a
        /// pending add.
        /// </summary>
        private void SubscriptionManagerThread()
        {
            if (log.IsDebugEnabled)
            {
                log.Debug("SubscriptionManagerThread.Start Priority=" + Thread.CurrentThread.Priority.ToString());
            }

            while (true)
            {

                // Woken by Subscribe and UnSubscribe. The thread waits here between batches.
                _areSubscriber.WaitOne();

                if (log.IsDebugEnabled)
                {
                    log.Debug("Blocking Counts=" + _queueSubscribe.Count.ToString() + ", " + _queueUnsubscribe.Count.ToString());
                }

                // The Count check is made outside the lock, so the lock is taken only to take the
                // head item.
                while (_queueUnsubscribe.Count > 0)
                {
                    string symbol = string.Empty;
                    lock (_queueUnsubscribe)
                    {
                        symbol = _queueUnsubscribe[0];
                        // List.Remove takes the first equal item, which is the head read just
                        // above. Only one copy of a duplicated symbol leaves per pass.
                        _queueUnsubscribe.Remove(symbol);
                    }

                    if (log.IsDebugEnabled)
                    {
                        log.Debug("UnSubscribe off = " + symbol);
                    }

                    // An empty name is dequeued and dropped without any call.
                    if (!string.IsNullOrEmpty(symbol))
                    {
                        //if successful we add symbol info in _subscriptions
                        if (_subscriptions.Contains(symbol))
                        {
                            // A gateway cancel is sent only for symbols whose subscribe post
                            // succeeded.
                            runUnSubscribe(symbol);
                        }
                        else
                        {
                            // Otherwise the subscribe has not run yet or has failed. A subscribe
                            // that is still queued is withdrawn, so a subscribe followed quickly
                            // by an unsubscribe sends nothing to the gateway. If it is not queued,
                            // nothing is done.
                            if (_queueSubscribe.Contains(symbol))
                            {
                                lock (_queueSubscribe)
                                {
                                    // Only the first queued copy is removed. If the symbol was
                                    // queued twice, the other copy is still posted later.
                                    _queueSubscribe.Remove(symbol);
                                }

                                if (log.IsDebugEnabled)
                                {
                                    log.Debug("Subscribe removed = " + symbol);
                                }
                            }
                        }
                    }
                }

                // Subscribing halts as soon as an unsubscribe arrives, and the next signal then
                // handles the unsubscribes first.
                while (_queueSubscribe.Count > 0 && _queueUnsubscribe.Count == 0)
                {
                    string symbol = string.Empty;
                    lock (_queueSubscribe)
                    {
                        symbol = _queueSubscribe[0];
                        _queueSubscribe.Remove(symbol);
                    }

                    if (!string.IsNullOrEmpty(symbol))
                    {
                        // runSubscribe returns without posting if the connection dropped after the
                        // symbol was queued.
                        runSubscribe(symbol);
                    }

                }
            }
        }

        /// <summary>
        /// Before a connection exists, symbols are held in _symbols and replayed by OnConnect. Once
        /// connected, they are queued in gateway form for the worker and the snapshot thread.
        /// _currentSubscriptions always holds the host's form of the symbol.
        /// </summary>
        protected override void Subscribe(string symbol)
        {
            // An empty symbol is ignored. A null one throws NullReferenceException when Length is
            // read.
            if (symbol.Length < 1)
            {
                return;
            }

            lock (_currentSubscriptions)
            {
                // The Contains check keeps each host-form symbol in the list at most once, however
                // often it is subscribed.
                if (!_currentSubscriptions.Contains(symbol))
                {
                    _currentSubscriptions.Add(symbol);
                }
            }
            if (!_Connected)
            {
                lock (_symbols)
                {
                    if (!_symbols.Contains(symbol))
                    {
                        _symbols.Add(symbol);
                    }
                }
            }
            else
            {
                // Example: "MSFT" becomes "@_MSFT". "MSFT_5" from SubscribeBars already contains
                // '_' and is queued unchanged.
                string actSymbol = ConvertToActivFMDSymbology(symbol);

                lock (_queueSubscribe)
                {
                    // No duplicate check is made here, so the worker posts a symbol once for each
                    // time it was queued.
                    _queueSubscribe.Add(actSymbol);
                }
                // This add is made without a lock, while the snapshot thread removes items from
                // the same list under one.
                _queueRRSnapshotSubscribe.Add(actSymbol);

                if (log.IsDebugEnabled)
                {
                    log.Debug("Invoking thread which manages subscription/un-subscription for symbol (in activ format) " + actSymbol);
                }

                // Both events are set only after both lists hold the symbol, so neither thread
                // wakes to an empty queue for this request.
                _areSubscriber.Set();
                _areRRRequest.Set();
            }
        }

        /// <summary>
        /// _subscriptions holds only symbols whose request was posted with a success status. The
        /// unsubscribe worker relies on this.
        /// </summary>
        private void runSubscribe(Object symbol)
        {
            // A symbol dequeued while offline is dropped here. It stays in _currentSubscriptions
            // and returns only through OnConnect's replay paths.
            if (!_Connected)
            {
                return;
            }

            // Convert.ToString turns the queued value back into the gateway-form symbol string.
            string sSymbol = Convert.ToString(symbol);

            lock (_LockSubscribe)
            {
                try
                {
                    // The client-and-string arguments pick the gateway-level overload, not the
                    // host-level Subscribe override.
                    StatusCode status = Subscribe(_activClient, sSymbol);
                    if (status != StatusCode.StatusCodeSuccess)
                    {
                        log.Debug("Subscribe for symbol " + sSymbol + " Failed. Returned with status : " + status.ToString());
                    }
                    else
                    {
                        // runSubscribe is called only from the worker thread, so this check and
                        // the add below do not race with another add.
                        if (!_subscriptions.Contains(sSymbol))
                        {
                            lock (_subscriptions)
                            {
                                _subscriptions.Add(sSymbol);
                            }
                        }
                    }
                }
                catch (MiddlewareException mwEx)
                {
                    // Exceptions are logged at debug level and swallowed, so one failing symbol
                    // does not stop the worker loop.
                    log.Debug("Subscribe for symbol " + sSymbol + " Failed", mwEx);
                }
                catch (Exception exc)
                {
                    log.Debug("Subscribe for symbol " + sSymbol + " Failed", exc);
                }
            }
        }

        /// <summary>
        /// The volume cache entry is removed even when the symbol is not connected, so a later
        /// resubscribe starts its volume difference over.
        /// </summary>
        protected override void UnSubscribe(string symbol)
        {
            if (symbol.Length < 1)
            {
                return;
            }

            // The volume entry is keyed in gateway form, so the host symbol is converted before
            // the lookup.
            lock (_TotalVolCache)
            {
                string activSymbol = ConvertToActivFMDSymbology(symbol);
                if (_TotalVolCache.ContainsKey(activSymbol))
                {
                    _TotalVolCache.Remove(activSymbol);
                }
            }

            lock (_currentSubscriptions)
            {
                if (_currentSubscriptions.Contains(symbol))
                {
                    _currentSubscriptions.Remove(symbol);
                }
            }

            if (!_Connected)
            {
                lock (_symbols)
                {
                    // Offline, the symbol is taken back out of the list that OnConnect would
                    // otherwise have replayed.
                    if (_symbols.Contains(symbol))
                    {
                        _symbols.Remove(symbol);
                    }
                }
            }
            else
            {
                string actSymbol = ConvertToActivFMDSymbology(symbol);

                // The same gateway form as Subscribe is used, so the worker can match this name
                // against _subscriptions and _queueSubscribe.
                lock (_queueUnsubscribe)
                {
                    _queueUnsubscribe.Add(actSymbol);
                }

                if (log.IsDebugEnabled)
                {
                    log.Debug("UnSubscribe on = " + actSymbol);
                }

                // Only the subscription worker is woken. The snapshot queue and
                // _RoadRunnerSymbolCache keep the symbol.
                _areSubscriber.Set();
            }
        }

        private void runUnSubscribe(Object symbol)
        {
            // If the link dropped after this symbol was queued, nothing is cancelled and the
            // symbol stays in _subscriptions.
            if (!_Connected)
            {
                return;
            }

            // The worker only queues strings, so this cast holds for every value it passes.
            string sSymbol = (string)symbol;

            lock (_LockUnsubscribe)
            {
                try
                {
                    // The symbol is removed from _subscriptions whatever status comes back, so a
                    // failed cancel is not retried.
                    StatusCode status = UnSubscribe(_activClient, sSymbol);
                    lock (_subscriptions)
                    {
                        _subscriptions.Remove(sSymbol);
                    }
                    if (status != StatusCode.StatusCodeSuccess)
                    {
                        log.Debug("UnSubscribe for symbol " + sSymbol + " Failed. Returned with status : " + status.ToString());
                    }
                    else
                    {
                        log.Debug("Unsubscribed symbol " + sSymbol + " successfully. Returned with status : " + status.ToString());
                    }
                }
                catch (MiddlewareException mwEx)
                {
                    log.Debug("UnSubscribe for symbol " + sSymbol + " Failed", mwEx);
                }
                catch (Exception exc)
                {
                    log.Debug("UnSubscribe for symbol " + sSymbol + " Failed", exc);
                }
            }
        }

        /// <summary>
        /// Example: symbol "MSFT" with interval 5 is subscribed as "MSFT_5". The '_' stops
        /// ConvertToActivFMDSymbology from adding a prefix, and the "_5" suffix makes
        /// IsStreamingFilterSymbol request the bar fields.
        /// </summary>
        protected override void SubscribeBars(string symbol, int barInterval)
        {
            Subscribe(symbol + "_" + barInterval);
        }

        /// <summary>
        /// This builds the same symbol_interval name as SubscribeBars, so the unsubscribe matches
        /// the queued or active bar subscription.
        /// </summary>
        protected override void UnSubscribeBars(string symbol, int barInterval)
        {
            UnSubscribe(symbol + "_" + barInterval);
        }

        public override string FriendlyName
        {
            get { return "Northwind Brokerage Streaming Data"; }
        }

        public override string Description
        {
            get { return "Provides streaming equity data from Northwind Brokerage."; }
        }

        /// <summary>
        /// The glyph reuses the static provider's resource image.
        /// </summary>
        public override Bitmap Glyph
        {
            get
            {
                return Resources.DratefenStaticProvider;
            }
        }

        /// <summary>
        /// No URL is offered for this provider, so an empty string is returned.
        /// </summary>
        public override string URL
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Bar subscriptions are accepted, and the intervals offered come from
        /// StreamingBarIntervals.
        /// </summary>
        public override bool SupportsStreamingBars
        {
            get { return true; }
        }

        /// <summary>
        /// The list is built once on first read. The same instance is returned after that.
        /// </summary>
        public override List<int> StreamingBarIntervals
        {
            get
            {
                // Each interval in this list has a matching suffix in IsStreamingFilterSymbol, so
                // every offered bar subscription requests the bar fields.
                if (_streamingBarIntervals == null)
                {
                    _streamingBarIntervals = new List<int>();
                    _streamingBarIntervals.Add(1);
                    _streamingBarIntervals.Add(3);
                    _streamingBarIntervals.Add(5);
                    _streamingBarIntervals.Add(10);
                    _streamingBarIntervals.Add(15);
                    _streamingBarIntervals.Add(30);
                }
                return _streamingBarIntervals;
            }
        }

        /// <summary>
        /// This builds the latest bar from today's intraday history. When the base and requested
        /// intervals differ, it compresses the history first. It returns null if there is no data
        /// for today.
        /// </summary>
        public override BarData GetMostRecentBar(string symbol, int baseInterval, int barInterval)
        {
            // The RoadRunner is constructed without a try here, so a failure to create it
            // propagates to the caller.
            RoadRunner rr = new RoadRunner();
            rr.Scale = BarScale.Intraday;
            rr.BarInterval = baseInterval;
            // The range runs from local midnight today to this same moment tomorrow, which covers
            // the whole current day.
            rr.StartDate = DateTime.Now.Date;
            rr.EndDate = DateTime.Now.AddDays(1);
            rr.IncludeCorporateActions = false;
            Bars b = rr.RequestHistoricalData(symbol);
            if (b == null || b.Count == 0)
                return null;

            //must convert
            if (baseInterval != barInterval)
                b = BarScaleConverter.ToIntradayCompressed(b, BarScale.Intraday, barInterval);

            BarData bd = new BarData();
            // The count check above guarantees at least one bar, so this index is valid.
            int i = b.Count - 1;
            bd.Open = b.Open[i];
            bd.High = b.High[i];
            bd.Low = b.Low[i];
            bd.Close = b.Close[i];
            bd.Volume = b.Volume[i];
            bd.Timestamp = b.Date[i];

            return bd;
        }

        /// <summary>
        /// This returns success without reconnecting when a connection is already up or pending.
        /// _WaitingToConnect is set as the first attempt starts (OnConnect may come before it
        /// returns) and cleared by OnConnect, or when the attempt or its connect fails.
        /// </summary>
        static StatusCode Connect()
        {
        // The login check comes first and reads _dataHost, so ConnectStreaming must have stored it
        // before any path calls Connect.
        if(!_dataHost.AuthProvider.LoggedIn)
        {
            return StatusCode.StatusCodeFailure;
        }


            // A pending request counts as success, so OnBreak and the login handler can call this
            // again without starting a second connect.
            if (_Connected || _WaitingToConnect)
                return StatusCode.StatusCodeSuccess;

            // Without a session ID nothing is attempted, and _WaitingToConnect stays false.
            if(SessionID=="")
            {
                Logger.LogError(DratefenAuthenticationProvider.Instance, "ACTIV Session ID not set in Connect");                   
                return StatusCode.StatusCodeFailure;
            }

            StatusCode status;
            ConnectParameters connect_parameters = new ConnectParameters();
            // The service ID matches the one given to each reconnect ServiceInstance.
            connect_parameters.ServiceId = "Service.ContentGateway";
            connect_parameters.Url = ActivUrl;
            connect_parameters.UserId = SessionID;
            // The session flag is OR-ed in, which keeps any flags already set. UserId carries the
            // session ID.
            connect_parameters.LogonFlags |= LogonFlagsEnum.Session;                        
            // Proxy settings are detected automatically rather than configured here.
            connect_parameters.ProxyConnectionParameters.ProxyAutoConfigure = ProxyAutoConfigure.detect;


            // new Uri inside this call throws for a URL that is not absolute. That happens before
            // _WaitingToConnect is set, so the flag stays false.
            var services = CreateReconnectionServiceList(connect_parameters.Url);
            // Reconnects rotate through the three gateway addresses built from the same host. The
            // break timeout is 0 and the connect-failed timeout is 1000.
            _activClient.ReconnectPolicy = new CustomReconnectPolicy(services, connect_parameters, 0, 1000);            

            if (log.IsDebugEnabled)
            {
                log.Debug(string.Format("Connect() - Connecting to Activ server with URL [{0}].", connect_parameters.Url));
            }

            _WaitingToConnect = true;
               // The request is asynchronous. Success means it was accepted, and the outcome
               // arrives later through the communication callback's OnConnect or OnConnectFailed.
               status = _activClient.Connect(connect_parameters, 0);            


            if (status != StatusCode.StatusCodeSuccess)
            {
                log.Error("Asynchronous Connection request to Activ failed with error Status - " + status.ToString());
            }

            // A host that is still resolving is retried up to 3 more times, 5 seconds apart, which
            // blocks the caller for up to 15 seconds.
            if (status == StatusCode.StatusCodeResolvingHost)
            {
                int retryCount = 3;
                while (retryCount > 0 && status == StatusCode.StatusCodeResolvingHost)
                {
                    System.Threading.Thread.Sleep(5000);

                    // Each retry reuses the same parameters. The loop ends early once the status
                    // is anything other than resolving-host.
                    status = _activClient.Connect(connect_parameters, 0);

                    retryCount--;
                }
            }

            if (status != StatusCode.StatusCodeSuccess)
            {
                _WaitingToConnect = false;
            }

            if (log.IsDebugEnabled)
            {
                log.Debug("Asynchronous Connection request to Activ raised with Status - " + status.ToString());
            }           
            return status;
        }

        /// <summary>
        /// Bar-filter symbols ask for the bar fields, and plain symbols ask only for the last
        /// price. The symbol is marked as awaiting a snapshot whatever the post status is.
        /// </summary>
        StatusCode Subscribe(ContentGatewayClient activClient, string symbol)
        {
            // One request block is built per call. It holds either the eight bar field IDs or the
            // single last-price field.
            GetEqual.RequestParameters requestParameters = new GetEqual.RequestParameters();
            Common.RequestBlock requestBlock_tick = new Common.RequestBlock();            

            // Example: "MSFT_5" asks for the bar fields, while "@_MSFT" asks only for the last
            // price.
            if (IsStreamingFilterSymbol(symbol))
            {
                requestBlock_tick.FieldIdList.Add(FID_BAR_VOLUME);
                requestBlock_tick.FieldIdList.Add(FID_BAR_CLOSE_PRICE);
                requestBlock_tick.FieldIdList.Add(FID_BAR_OPEN_PRICE);
                requestBlock_tick.FieldIdList.Add(FID_BAR_HIGH_PRICE);
                requestBlock_tick.FieldIdList.Add(FID_BAR_LOW_PRICE);
                requestBlock_tick.FieldIdList.Add(FID_BAR_START_TIME);
                requestBlock_tick.FieldIdList.Add(FID_BAR_END_TIME);
                requestBlock_tick.FieldIdList.Add(FID_BAR_DATE);
            }
            else
            {
                //Per ACTIV, better to request a smaller amount of data and make more requests.
                requestBlock_tick.FieldIdList.Add((int)UniversalFieldID.PrimaryLast);
            }

            requestBlock_tick.Flags |= RequestBlock.FlagsEnum.Subscribe;
            requestBlock_tick.RelationshipId = 0;
            IList<Common.RequestBlock> requestBlockList = new List<Common.RequestBlock>() { requestBlock_tick };

            requestParameters.SymbolId.Symbol = symbol;
            requestParameters.SubscribeParameters.Type = SubscribeParameters.TypeEnum.All;
            requestParameters.RequestBlockList = requestBlockList;

            if (log.IsDebugEnabled)
            {
                log.Debug("Making request for Subscription for symbol " + symbol);
            }

            // A new empty request ID is generated for each post. The returned status covers only
            // the posting of the request, and the data comes back through the callbacks.
            StatusCode requestStatus = ContentGatewayClient.Equal.PostRequest(activClient, RequestId.GenerateEmptyRequestId(), requestParameters);

            if (!_symbolSnapshotPending.Contains(symbol))
            {
                _symbolSnapshotPending.Add(symbol);
            }

            if (log.IsDebugEnabled)
            {
                log.Debug("Symbol " + symbol + " - Subscribed from ACTIV with ACTIV Client State - " + activClient.State.ToString());
            }

            return requestStatus;
        }

        /// <summary>
        /// Only symbols whose snapshot saved a cookie can be cancelled. Otherwise the status is a
        /// failure and the gateway is not called.
        /// </summary>
        StatusCode UnSubscribe(ContentGatewayClient activClient, string symbol)
        {
            long subscriptionCookie = 0;
            IList<SymbolId> symbolIdList = new List<SymbolId>();
            StatusCode status = StatusCode.StatusCodeFailure;
            // The lookup uses the gateway-form symbol passed in, while cookies are stored under
            // the snapshot's resolved key. A cancel works only when those two names match.
            if (_subscribedSymbolCookies.ContainsKey(symbol))
            {
                subscriptionCookie = _subscribedSymbolCookies[symbol];
                // The cookie and the last quote are removed before the gateway call, so they are
                // gone even if the cancel fails.
                _subscribedSymbolCookies.Remove(symbol);
                _previousMappedField.Remove(symbol);
                symbolIdList.Add(new SymbolId(symbol));
                // Only this one symbol is cancelled under the cookie, through a one-item list.
                status = activClient.Unsubscribe(subscriptionCookie, symbolIdList);
            }
            else
            {
                status = StatusCode.StatusCodeFailure;
            }

            return status;
        }

        private void UpdateQuoteWithSymbolChange(Quote q)
        {
            q.Symbol = ConvertToDratefenSymbology(q.Symbol);
            UpdateQuote(q);
        }

        /// <summary>
        /// The heartbeat time is shifted by a fixed -4 or -5 hours, chosen by whether the local
        /// zone is on daylight time at that moment.
        /// </summary>
        private void UpdateHeartBeatTime(DateTime dateTimeHeartbeatReceived)
        {
            int timeConversion = TimeConversiontoEST(dateTimeHeartbeatReceived);
            _serverTime = dateTimeHeartbeatReceived.AddHours(timeConversion);
            // The shifted time is handed to the base provider's Heartbeat.
            Heartbeat(_serverTime);
            if (log.IsDebugEnabled)
            {
                // The time is formatted and parsed back only for the log line. _serverTime is not
                // changed.
                log.Debug("HeartBeat received " + Convert.ToDateTime(_serverTime.ToString()).ToString());
            }
        }

        /// <summary>
        /// Daylight time is judged by the local machine's zone, not by any exchange zone. Example:
        /// a 14:00 heartbeat becomes 10:00 if the local zone is on daylight time at that moment,
        /// and 09:00 otherwise.
        /// </summary>
        private static int TimeConversiontoEST(DateTime dateTime)
        {
            int timeConversion;

            if (TimeZone.CurrentTimeZone.IsDaylightSavingTime(dateTime))
                timeConversion = -4;
            else
                timeConversion = -5;

            return timeConversion;
        }

        /// <summary>
        /// Any old client is closed first. Callbacks are attached before the application thread
        /// starts, so no early event misses a handler.
        /// </summary>
        void CreateActivClient()
        {
            DisconnectActivClient();
            // Each client gets a new application with default settings. Nothing from the previous
            // client is carried over.
            _activClient = new ContentGatewayClient(new ActivApplication(new ActivFinancial.Middleware.Application.Settings()));            

            RealTimeResponsesCallback realTimeResponsesCallback = new RealTimeResponsesCallback(this);

            // Quotes pass through UpdateQuoteWithSymbolChange, so the host receives host-form
            // symbols. Stored snapshot answers are reported to OnResponseReceived.
            realTimeResponsesCallback.QuoteUpdateDelegate = new ExecuteUpdateQuote(UpdateQuoteWithSymbolChange);
            realTimeResponsesCallback.OnResponseReceivedDelegate = new ExecuteOnResponseReceived(OnResponseReceived);
            _activClient.RealtimeResponsesCallback = realTimeResponsesCallback;


            // Connection events reach this instance's OnConnect, OnBreak and OnConnectFailed
            // through CommunicationCallback.
            _activClient.CommunicationCallback = new CommunicationCallback(this);

            //Heart Beat Callback
            var heartBeatCallback = new HeartBeatCallback();
            heartBeatCallback.HeartBeatReceivedDelegate = new ExecuteUpdateHeartBeat(UpdateHeartBeatTime);
            _activClient.HeartbeatCallback = heartBeatCallback;

            _activClient.Application.StartThread();
        }

        /// <summary>
        /// Nothing happens when no client has been created yet. Errors from Disconnect are logged
        /// and swallowed, so callers such as CreateActivClient carry on.
        /// </summary>
        void DisconnectActivClient()
        {
            if (_activClient != null)
            {                
                // The state is read before disconnecting so that the log line is written only when
                // the client was not already closed.
                ActivFinancial.ContentPlatform.ContentGatewayApi.StateEnum prevActivClientState = _activClient.State;
                try
                {   
                    _activClient.Disconnect();
                }
                catch (MiddlewareException mwEx)
                {
                    log.Error("Error occured disconnecting ACTIV Client - " + mwEx.Message);
                }
                catch (Exception exc)
                {
                    log.Error("Error occured disconnecting ACTIV Client - " + exc.Message);
                }

                if (log.IsDebugEnabled && prevActivClientState != ActivFinancial.ContentPlatform.ContentGatewayApi.StateEnum.Closed)
                {
                    log.Info("DisconnectActivClient() - Disconnect request to Activ server raised successfully.");
                }
            }
        }

        /// <summary>
        /// The connection is new, so every cookie, mapping and snapshot flag from the old one is
        /// dropped before symbols are subscribed again.
        /// </summary>
        internal void OnConnect()
        {
            
            // _Connected is set before any replay below, so the Subscribe calls in this method
            // take the connected path and queue symbols for the worker.
            _Connected = true;
            _WaitingToConnect = false;
            _WaitingToConnect = false;

            if(_subscribedSymbolCookies.Count>0)
            {
                _subscribedSymbolCookies.Clear();
            }
            
            _RoadRunnerSymbolCache.Clear();
            _previousMappedField.Clear();
            _symbolMapping.Clear();
            _symbolSnapshotPending.Clear();

            // The gateway's details are queried and logged only when debug logging is on.
            GetContentGatewayInfo();

            try
            {
                // This tells the host whether the connection is a reconnect, meaning after a
                // failure or after a disconnect that was streaming.
                if (_previousConnectionFailed || _streamingAtDisconnect)
                {
                    ConnectionStatus.Connect(true);
                }
                else
                {
                    ConnectionStatus.Connect(false);
                }
                
            }
            catch
            {
                //don't throw error
            }

            // Symbols queued while offline are replayed now that _Connected is true, so Subscribe
            // queues them for the worker.
            lock (_symbols)
            {
                // With _Connected set, Subscribe queues each symbol for the worker instead of
                // adding it back to _symbols.
                foreach (string sym in _symbols)
                {
                    Subscribe(sym);
                }
                // The list is emptied after replay, so the same symbols are not replayed on the
                // next connect.
                _symbols.Clear();
            }

            //This mechanism works if Linux Relogin
            //The Streaming symbols will be re-subscribed
            if (_streamingAtDisconnect)
            {
                // _savedSymbols is not null here, because DisconnectStreaming creates it in the
                // same branch that sets _streamingAtDisconnect.
                foreach (string sym in _savedSymbols)
                {
                    Subscribe(sym);
                }
            }


            //This mechanism would work in Win64/Linux in case
            //a) DataHost ReConnection is Sucessful (Subscritions are done in the OnConnect() according to the above)
            //b) Re-Connect to ACTIV data was Successful (Subscritions are done as below)
            if (_previousConnectionFailed)
            {
                // After a failed connection, every current subscription is sent again. Subscribe's
                // Contains checks keep _currentSubscriptions from changing while it is being
                // iterated.
                lock (_currentSubscriptions)
                {
                    foreach (string sym in _currentSubscriptions)
                    {
                        Subscribe(sym);
                    }
                    _previousConnectionFailed = false;
                }                
            }
        }

        /// <summary>
        /// After a break, the client is torn down and Connect is called again. Connect returns at
        /// once while _WaitingToConnect is still set.
        /// </summary>
        internal void OnBreak()
        {            
            // _Connected is cleared first, so Subscribe calls that arrive now are held in
            // _symbols.
            _Connected = false;
            _previousConnectionFailed = true;                       
            ConnectionStatus.Disconnect();            
            // The broken client is closed, and the same object is then used by Connect. No new
            // client is created on this path.
            DisconnectActivClient();
            // Connect's status is not checked here. Any failure is only logged inside Connect.
            Connect();
            
        }

        internal void OnConnectFailed()
        {
            _Connected = false;
            // Clearing the waiting flag lets the next ConnectStreaming call or login try again.
            _WaitingToConnect = false;
            try
            {
                ConnectionStatus.Disconnect();
            }
            catch
            {
                //don't throw error
            }
            // The failure is recorded so that the next successful OnConnect resends every current
            // subscription.
            _previousConnectionFailed = true;
            
        }

        /// <summary>
        /// Plain symbols whose subscribe request was answered but which are no longer in
        /// _subscriptions are unsubscribed here. Bar-filter symbols stay pending and are not
        /// removed.
        /// </summary>
        internal void OnResponseReceived(string symbol)
        {
            //This mechanism added to make sure every Subscribe symbol request
            //Even in off market hours gets a response from ACTIV H&S and we
            //do a post Un-Subscribe (if it is unsubscribed a infinite loop occurs)
            lock (_symbolSnapshotPending)
            {
                // The lock is held through the gateway cancel below, so the pending list does not
                // change while this symbol is being handled.
                if (_symbolSnapshotPending.Contains(symbol))
                {
                    if (!IsStreamingFilterSymbol(symbol))
                    {
                        _symbolSnapshotPending.Remove(symbol);

                        //Un-Subscribe if it's not allowed
                        if (!_subscriptions.Contains(symbol))
                        {
                            // This calls the gateway-level overload directly, which cancels the
                            // cookie saved just before this callback. _subscriptions is not
                            // touched.
                            UnSubscribe(_activClient, symbol);
                        }
                    }
                }
            }
        }

        private static string ConvertToActivFMDSymbology(string symbolValue)
        {
            if (symbolValue.Contains("_"))
            {
                return symbolValue;
            }

            symbolValue = "@_" + symbolValue.Trim();
            return symbolValue;
        }

        /// <summary>
        /// This suffix list includes _60, which is not among StreamingBarIntervals.
        /// </summary>
        private static bool IsStreamingFilterSymbol(string symbol)
        {
            // Example: "MSFT_15" matches "_15", and "@_MSFT" matches nothing. "MSFT_11" matches
            // none of the suffixes, because "_1" needs the underscore directly before the final
            // digit.
            if (symbol.EndsWith("_1"))
                return true;
            if (symbol.EndsWith("_3"))
                return true;
            if (symbol.EndsWith("_5"))
                return true;
            if (symbol.EndsWith("_10"))
                return true;
            if (symbol.EndsWith("_15"))
                return true;
            if (symbol.EndsWith("_30"))
                return true;
            if (symbol.EndsWith("_60"))
                return true;

            return false;
        }

        private static string ConvertToDratefenSymbology(string symbolValue)
        {
            if (IsStreamingFilterSymbol(symbolValue))
            {
                return symbolValue;
            }

            symbolValue = symbolValue.Remove(0, 2);
            return symbolValue;
        }

        private void GetContentGatewayInfo()
        {
            // The gateway is asked for its details only when debug logging is on, so OnConnect
            // makes no extra call otherwise.
            if (log.IsDebugEnabled)
            {
                ContentGatewayInfo contentGatewayInfo = new ContentGatewayInfo();
                StatusCode status = _activClient.GetContentGatewayInfo(contentGatewayInfo);
                log.Debug(string.Format("GetContentGatewayInfo() returned {0}\n", status.ToString()));

                if (status != StatusCode.StatusCodeSuccess)
                {
                    // A failed query logs only the status line above.
                    return;
                }

                LogContentGatewayInfo(contentGatewayInfo);
            }
        }

        /// <summary>
        /// Builds one multi-line report from the gateway's system, service and conflation details,
        /// and writes it as a single debug entry.
        /// </summary>
        private void LogContentGatewayInfo(ContentGatewayInfo contentGatewayInfo)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Empty);
            sb.AppendLine(string.Format("Version ............................. {0}\n", contentGatewayInfo.Version));
            sb.AppendLine(string.Format("System .............................. {0}\n", contentGatewayInfo.SystemInfo.SystemName));
            // A MemoryModel of 0 is shown as Shared, and any other value as Private.
            sb.AppendLine(string.Format("Memory model ........................ {0}\n", contentGatewayInfo.SystemInfo.MemoryModel == 0 ? "Shared" : "Private"));
            sb.AppendLine(string.Format("Started at .......................... {0} (UTC)\n", contentGatewayInfo.SystemInfo.UtcStartupDateTime.ToString()));
            sb.AppendLine(string.Format("ActivMiddleware version ............. {0} ({1})\n", contentGatewayInfo.SystemInfo.MiddlewareVersion, contentGatewayInfo.SystemInfo.MiddlewareDate));
            sb.AppendLine(string.Format("Boost version ....................... {0}\n", contentGatewayInfo.SystemInfo.BoostVersion));

            Time upTime = null;
            try
            {
                upTime = new Time((long)FieldTypes.DateTime.GetJulianTime(contentGatewayInfo.SystemInfo.UpTimeSeconds), 0L);
            }
            catch (MiddlewareException mwEx)
            {
                sb.AppendLine(mwEx.Message);
            }

            // 86400 seconds is one day. For example, 200000 seconds shows as 2 days.
            long upDays = contentGatewayInfo.SystemInfo.UpTimeSeconds / 86400L;
            sb.AppendLine(string.Format("Uptime .............................. {0} day{1}, {2}\n", upDays, 1L == upDays ? string.Empty : "s", upTime.ToString()));
            sb.AppendLine(string.Format("Host ................................ {0}\n", contentGatewayInfo.SystemInfo.ComputerName));
            sb.AppendLine(string.Format("Operating system .................... {0}\n", contentGatewayInfo.SystemInfo.OsName));
            sb.AppendLine(string.Format("Scheduler info ...................... {0}\n", contentGatewayInfo.SystemInfo.SchedulerInfo));

            // Example: 8 threads on 4 cores in 1 package prints "8 logical (4 cores, 1 package)".
            // When threads, cores and packages are all 4, only "4" is printed.
            if (contentGatewayInfo.SystemInfo.NumberOfProcessorCores != contentGatewayInfo.SystemInfo.NumberOfProcessorThreads
                || contentGatewayInfo.SystemInfo.NumberOfProcessorPackages != contentGatewayInfo.SystemInfo.NumberOfProcessorThreads)
            {
                sb.AppendLine(string.Format("Processor(s) ........................ {0} logical ({1} core{2}, {3} package{4})\n",
                    contentGatewayInfo.SystemInfo.NumberOfProcessorThreads,
                    contentGatewayInfo.SystemInfo.NumberOfProcessorCores,
                    1 == contentGatewayInfo.SystemInfo.NumberOfProcessorCores ? string.Empty : "s",
                    contentGatewayInfo.SystemInfo.NumberOfProcessorPackages,
                    1 == contentGatewayInfo.SystemInfo.NumberOfProcessorPackages ? string.Empty : "s"));
            }
            else
            {
                sb.AppendLine(string.Format("Processor(s) ........................ {0}\n", contentGatewayInfo.SystemInfo.NumberOfProcessorThreads));
            }

            // Only the first processor entry is printed.
            sb.AppendLine(string.Format("Processor type ...................... {0}\n", contentGatewayInfo.SystemInfo.ProcessorInfoList[0]));
            // Dividing by 1048576 gives whole mebibytes.
            sb.AppendLine(string.Format("Physical memory ..................... {0} MB ({1} MB free)\n", contentGatewayInfo.SystemInfo.PhysicalMemory / 1048576L, contentGatewayInfo.SystemInfo.FreeMemory / 1048576L));

            // The DPC affinity line appears only for Windows gateways whose middleware version
            // value is at least that of 1.6.25.0.
            if (PlatformType.Windows == contentGatewayInfo.SystemInfo.PlatformType
                && contentGatewayInfo.SystemInfo.MiddlewareVersionValue >= SystemInfo.MakeVersionValue(1L, 6L, 25L, 0L))
            {
                sb.AppendLine(string.Format("DPC processor affinity mask ......... 0x{0:x}\n", contentGatewayInfo.SystemInfo.WindowsDpcProcessorAffinityMask));
            }

            sb.AppendLine(string.Format("History service available ........... {0}\n", contentGatewayInfo.IsHistoryServiceAvailable ? "Yes" : "No"));
            sb.AppendLine(string.Format("Symbol directory service available .. {0}\n", contentGatewayInfo.IsSymbolDirectoryServiceAvailable ? "Yes" : "No"));
            sb.AppendLine(string.Format("News service available .............. {0}\n", contentGatewayInfo.IsNewsServerServiceAvailable ? "Yes" : "No"));

            StringBuilder permissionLevels = new StringBuilder();
            // Each permission level is followed by one space.
            foreach (byte permissionLevel in contentGatewayInfo.PermissionLevelList)
            {
                permissionLevels.Append(string.Format("{0} ", permissionLevel));
            }
            sb.AppendLine(string.Format("Permission levels available ......... {0}\n", permissionLevels.ToString()));

            StringBuilder conflationTypes = new StringBuilder();
            IList<ConflationType> conflationTypeList = contentGatewayInfo.ConflationInfo.ConflationTypeList;
            int index = 0;
            // The index check writes ", " before every type except the first, which gives a
            // comma-separated list.
            foreach (ConflationType conflationType in conflationTypeList)
            {
                if (index++ != 0)
                {
                    conflationTypes.Append(", ");
                }
                conflationTypes.Append(EnumDescription.GetDescription(conflationType));
            }
            sb.AppendLine(string.Format("Conflation types available .......... {0}\n", conflationTypes.ToString()));

            StringBuilder conflationIntervals = new StringBuilder();
            foreach (int conflationInterval in contentGatewayInfo.ConflationInfo.ConflationIntervalList)
            {
                conflationIntervals.Append(conflationInterval);
                conflationIntervals.Append(" ");
            }
            // An empty interval list prints None rather than an empty value.
            sb.AppendLine(string.Format("Conflation intervals available (ms) . {0}\n", contentGatewayInfo.ConflationInfo.ConflationIntervalList.Count == 0 ? "None" : conflationIntervals.ToString()));
            sb.AppendLine(string.Format("Is dynamic conflation available ..... {0}\n", contentGatewayInfo.ConflationInfo.IsDynamicConflationAvailable ? "Yes" : "No"));
            sb.AppendLine(string.Format("Has conflated inputs ................ {0}\n", contentGatewayInfo.ConflationInfo.FeedConflationIntervalMap.Count != 0 ? "Yes\n" : "No"));

            if (contentGatewayInfo.ConflationInfo.FeedConflationIntervalMap.Count != 0)
            {
                // The feed conflation table has one row per permission level and table number,
                // padded to 20-character columns.
                sb.AppendLine(string.Format("{0,-20} {1,-20} {2,-20}\n", "Permission Level", "Table Number", "Feed Conflation (ms)"));
                foreach (byte permissionLevel in contentGatewayInfo.ConflationInfo.FeedConflationIntervalMap.Keys)
                {
                    IDictionary<int, int> tableIntervals = contentGatewayInfo.ConflationInfo.FeedConflationIntervalMap[permissionLevel];
                    foreach (int tableNumber in tableIntervals.Keys)
                    {
                        sb.AppendLine(string.Format("{0,-20} {1,-20} {2,-20}\n", permissionLevel, tableNumber, tableIntervals[tableNumber]));
                    }
                }
            }

            log.Debug(sb.ToString());
        }

        /// <summary>
        /// Forwards gateway connection events to the owning provider's internal handlers and logs
        /// each one.
        /// </summary>
        private class CommunicationCallback :  CommunicationCallbackAdapter
        {
            DratefenACTIVStreamingProvider _dratefenACTIVStreamingProvider;

            internal CommunicationCallback(DratefenACTIVStreamingProvider dratefenACTIVStreamingProvider)
            {
                _dratefenACTIVStreamingProvider = dratefenACTIVStreamingProvider;
            }

            /// <summary>
            /// This callback notifies that a break has been detected on the current communication link.
            /// As a result, the client will try to reconnect autmatically.
            /// </summary>
            public override void OnBreak()
            {
                log.Error("OnBreak() - Connection to Activ server is broken. Reconnecting using asynchronous login.");
                _dratefenACTIVStreamingProvider.OnBreak();
            }

            /// <summary>
            /// This callback notifies that the communication layer has established a communication connection 
            /// with Activ server successfully.
            /// </summary>
            public override void OnConnect()
            {

                if (log.IsDebugEnabled)
                {
                    log.Debug("OnConnect() - Connection to Activ server opened sucessfully.");
                }

                _dratefenACTIVStreamingProvider.OnConnect();
                _previousConnectionFailed = false;
            }

            /// <summary>
            /// This callback notifies that a request to establish a communication connection with Activ server
            /// failed. As a result, the client will try to reconnect autmatically.
            /// </summary>
            /// <param name="statusCode">The code associated with the failure when a connection couldn't be established
            /// with the Activ server.</param>
            public override void OnConnectFailed(StatusCode statusCode)
            {
                // The provider's flags are updated before the failure is logged.
                _dratefenACTIVStreamingProvider.OnConnectFailed();
                log.Error("OnConnectFailed(() - Connection to Activ server failed. Reconnecting using asynchronous login.");
            }

            /// <summary>
            /// This callback notifies that the disconnect process has finished and the communication link with Activ
            /// server has been closed.
            /// </summary>
            public override void OnDisconnect()
            {
                base.OnDisconnect();

                log.Debug("OnDisconnect() - Connection to Activ server closed sucessfully.");
            }
        }
        /// <summary>
        /// Decodes snapshot answers and live updates into quote and bar calls on the provider. One
        /// RecordUpdate and one FieldListValidator are reused for every message. OnGetEqualResponse
        /// also reads the EventType that the last live update left in recordUpdate.
        /// </summary>
        private class RealTimeResponsesCallback : RealtimeResponsesCallbackAdapter
        {
            /// <summary>
            /// Bars go to UpdateStreamingBar on this provider. In the bar path, quotes go straight
            /// to UpdateQuote and skip the symbol conversion done by the delegate.
            /// </summary>
            StreamingDataProvider _sdp;
            Common.RecordUpdate recordUpdate = new Common.RecordUpdate();
            Common.FieldListValidator fieldListValidator = new Common.FieldListValidator();
            /// <summary>
            /// Set to UpdateQuoteWithSymbolChange by CreateActivClient. Every quote outside the bar
            /// path is sent through it.
            /// </summary>
            ExecuteUpdateQuote _onQuoteUpdate;
            /// <summary>
            /// Set to the provider's OnResponseReceived, and called each time a snapshot block's
            /// cookie and mapping have been stored.
            /// </summary>
            ExecuteOnResponseReceived _onResponseReceived;            

            /// <summary>
            /// The bar being built for each mapped bar symbol. Values persist between updates, so
            /// fields missing from an update keep their last values.
            /// </summary>
            Dictionary<string, BarData> _previousBarData = new Dictionary<string, BarData>();

            public RealTimeResponsesCallback(StreamingDataProvider sdp)
            {
                _sdp = sdp;
            }

            /// <summary>
            /// Handles one live update. It deserializes into recordUpdate, classifies the event,
            /// copies each present field value into sl keyed by field ID, and then builds a bar
            /// when bar fields arrived. It finally builds a quote from the last price, volume,
            /// times and caches, which goes out once per requested symbol mapped to the record.
            /// </summary>
            public override void OnRecordUpdate(HeapMessage update)
            {

                log.Debug("Update comes from Active :Inside ActiveStreamProvider - Entering OnRecordUpdate");
                // A failed deserialize returns before anything is cached or sent.
                StatusCode status = Common.RecordUpdateHelper.Deserialize(_activClient, update, recordUpdate);

                // Field values are kept as strings keyed by the integer field ID. Each later block
                // parses only the fields it needs.
                SortedList sl = new SortedList();
                bool bMarket = false;
                if (status != StatusCode.StatusCodeSuccess)
                {
                    log.Error("OnRecordUpdate() - Failed to deserialize update, " + status.ToString());
                    return;
                }

                Quote q = new Quote();
                int iCount = 0;

                System.Text.StringBuilder uLog = new StringBuilder(string.Empty);

                string[] sArr = recordUpdate.SymbolId.Symbol.Split(new char[] { '.' });
                // The exchange is taken as the text after the last '.' in the symbol, or the whole
                // symbol when it has no '.'.
                string tzExchange = sArr[sArr.Length - 1];

                string strValue = "";

                string fieldName = "";
                IndexVolCache volCacheEquity;

                try
                {
                    // The validator is reused, and Initialize points it at this update's fields.
                    fieldListValidator.Initialize(recordUpdate.FieldData);

                    uLog.AppendLine(string.Empty);
                    uLog.AppendLine("--------------- TICK START ---------------");

                    uLog.AppendLine("Tick Received for Symbol : " + recordUpdate.SymbolId.Symbol);
                    uLog.AppendLine("Arrival Time : " + DateTime.Now.ToString());
                    uLog.AppendLine("Event type : " + recordUpdate.EventType.ToString());                    

                    // An invalid-symbol event carries no trade data. Only the bid and ask fields
                    // are cached from it, and nothing is sent to the host.
                    if (recordUpdate.EventType == Consts.EventTypeEnum.EventIdInvalidSymbol)
                    {
                        CachePriceForSymbol(recordUpdate, ref uLog);
                        //return from here.
                        return;

                    }
                    else
                    {
                        // bMarket starts from the field rules and is then overridden by the event
                        // type. Exchange-close and market-volume events always count as market
                        // data. A none event counts only for bar-filter symbols, and every other
                        // event type is ignored.
                        IsMarketData(fieldListValidator, out bMarket);

                        switch (recordUpdate.EventType)
                        {
                            //Event type EventIdExchangeClose is considered to be a indirect tick.
                            case Consts.EventTypeEnum.EventIdExchangeClose:
                            case Consts.EventTypeEnum.EventIdMarketVolume:
                                bMarket = true;
                                break;
                            // A force-reset event produces no quote and no bar.
                            case Consts.EventTypeEnum.EventIdForceReset:
                                LogTickData(uLog);
                                return;
                            case Consts.EventTypeEnum.EventIdNone:
                                if (IsStreamingFilterSymbol(recordUpdate.SymbolId.Symbol))
                                {
                                    bMarket = true;
                                }
                                else
                                {
                                    return;
                                }
                                break;
                            default:
                                return;
                        }

                        // The first requested symbol in sorted order names the quote. Later
                        // lookups in the previous-quote, price and volume caches all use that
                        // name.
                        lock (_symbolMapping)
                        {
                            if (_symbolMapping.ContainsKey(recordUpdate.SymbolId.Symbol))
                            {

                                SortedList map = _symbolMapping[recordUpdate.SymbolId.Symbol];
                                q.Symbol = map.GetByIndex(0).ToString();
                            }
                            else
                            {
                                q.Symbol = recordUpdate.SymbolId.Symbol;
                            }
                        }

                        Quote previousQuote;
                        // The values from the last quote sent are carried forward so that fields
                        // missing from this partial update keep their last values. The first
                        // update for a symbol stores this new quote as its baseline.
                        if (_previousMappedField.TryGetValue(q.Symbol, out previousQuote))
                        {

                            q.PreviousClose = previousQuote.PreviousClose;
                            q.Price = previousQuote.Price;
                            q.Size = previousQuote.Size;
                            q.TimeStamp = previousQuote.TimeStamp;
                            q.Open = previousQuote.Open;
                        }
                        else
                        {
                            // The cached baseline is the same object as q, so later changes to q
                            // in this call also change the cached entry.
                            _previousMappedField.Add(q.Symbol, q);
                        }

                        // A non-market update still records the baseline above but produces no
                        // quote.
                        if (!bMarket)
                        {
                            //out of market hours
                            return;
                        }


                        foreach (Common.FieldListValidator.Field field in fieldListValidator)
                        {
                            try
                            {
                                // A field whose universal name cannot be looked up is still
                                // parsed. The name is used only for logging.
                                if (ContentGatewayClient.MetaData.GetUniversalFieldHelper(_activClient, field.FieldId) != null)
                                {
                                    fieldName = ContentGatewayClient.MetaData.GetUniversalFieldHelper(_activClient, field.FieldId).Name;
                                }
                                else
                                {
                                    log.Error("Symbol" + q.Symbol + " - ACTIV Field Name missing for FieldID = " + field.FieldId.ToString());
                                }

                            }
                            catch (MiddlewareException)
                            {
                                // Any exception from the name lookup skips this field entirely, so
                                // its value never reaches sl.
                                continue;
                            }
                            catch (Exception)
                            {
                                continue;
                            }

                            switch (field.FieldStatus)
                            {
                                // Field status 0 means a value is present. Status 1 is only logged
                                // as N/A, so fields with that status never reach the lookup list.
                                case 0:
                                    {
                                        if (field.FieldType.Type == FieldTypes.FieldTypeEnum.RationalId)
                                        {
                                            double value = ((Rational)field.FieldType).Double;
                                            strValue = value.ToString();
                                        }
                                        else if (field.FieldType.Type == FieldTypes.FieldTypeEnum.TRationalId)
                                        {
                                            double value = ((TRational)field.FieldType).Value.Double;
                                            strValue = value.ToString();
                                        }
                                        else if (field.FieldType is FieldTypes.BinaryString)
                                        {
                                            strValue = ((FieldTypes.BinaryString)field.FieldType).ToString(false);
                                        }
                                        else
                                        {
                                            strValue = field.FieldType.ToString();
                                        }

                                        uLog.AppendLine(q.Symbol + ": " + fieldName + "=" + strValue);
                                        // SortedList.Add throws when a field ID repeats within one
                                        // update, and the field loop has no handler for that
                                        // exception.
                                        sl.Add(field.FieldId, strValue);
                                        break;
                                    }
                                case 1:
                                    {
                                        uLog.AppendLine(q.Symbol + ": " + fieldName + "= N/A");
                                        break;
                                    }
                            }
                        }
                    }
                }
                catch (MiddlewareException mwEx)
                {
                    // Only MiddlewareException is caught here. Any other exception while reading
                    // fields leaves this callback.
                    log.Error("Error reading field data, " + mwEx.StatusCode.ToString());
                }

                // Only bar-filter subscriptions request FID_BAR_END_TIME, so this block expects a
                // symbol of the form root_interval. Splitting "@_MSFT_5" on '_' gives "@", "MSFT"
                // and "5", and tokens[1] is then "MSFT", so int.Parse depends on how the mapped
                // symbol is actually spelled.
                if (sl.Contains(FID_BAR_END_TIME))
                {
                    var tokens = q.Symbol.Split('_');
                    var rootSymbol = tokens[0];
                    int barInterval = int.Parse(tokens[1]);

                    //--
                    BarData bd = new BarData();
                    // The bar is kept per symbol and updated in place. Any of open, high, low or
                    // close that is missing or zero in this update keeps its value from the
                    // previous update.
                    if (_previousBarData.ContainsKey(q.Symbol))
                        bd = _previousBarData[q.Symbol];
                    else
                        _previousBarData[q.Symbol] = bd;

                    // bdValues records which bar fields arrived. For example, "MSFT_5" with a
                    // nonzero open, a zero close and a volume gives "MSFT,OzCV". It is passed
                    // along with the bar.
                    var bdValues = rootSymbol + ",";
                    if (sl.ContainsKey(FID_BAR_OPEN_PRICE))
                    {
                        // Double.Parse uses the current culture, which matches how the value was
                        // written into sl.
                        var price = Double.Parse(sl[FID_BAR_OPEN_PRICE] as string);
                        if (price != 0)
                        {
                            bdValues += "O";
                            bd.Open = price;
                        }
                        else
                            bdValues += "zO";

                    }

                    if (sl.ContainsKey(FID_BAR_HIGH_PRICE))
                    {
                        var price = Double.Parse(sl[FID_BAR_HIGH_PRICE] as string);
                        if (price != 0)
                        {
                            bdValues += "H";
                            bd.High = price;
                        }
                        else
                            bdValues += "zH";
                    }

                    if (sl.ContainsKey(FID_BAR_LOW_PRICE))
                    {
                        var price = Double.Parse(sl[FID_BAR_LOW_PRICE] as string);
                        if (price != 0)
                        {
                            bdValues += "L";
                            bd.Low = price;
                        }
                        else
                            bdValues += "zL";
                    }

                    if (sl.ContainsKey(FID_BAR_CLOSE_PRICE))
                    {
                        var price = Double.Parse(sl[FID_BAR_CLOSE_PRICE] as string);
                        if (price != 0)
                        {
                            bdValues += "C";
                            bd.Close = price;
                        }
                        else
                            bdValues += "zC";
                        // The quote price follows the bar close even when the close is zero. The
                        // zero-price check further down then drops that quote.
                        q.Price = price;
                    }

                    if (sl.ContainsKey(FID_BAR_VOLUME))
                    {
                        bdValues += "V";
                        // Volume replaces the previous value rather than being added to it.
                        bd.Volume = Double.Parse(sl[FID_BAR_VOLUME] as string);
                    }

                    // The size follows the bar's volume, which is left over from an earlier update
                    // when this one carries no volume.
                    q.Size = bd.Volume;
                    // The end time arrives as "HH:MM" with no date, so today's local date is used.
                    // The extra minute turns a bar ending at "09:34" into a 09:35 timestamp.
                    var endTimeParts = (sl[FID_BAR_END_TIME] as string).Split(':');
                    // Only hours and minutes are read. Any seconds part is ignored, and the
                    // seconds are set to zero.
                    int hr = int.Parse(endTimeParts[0]);
                    int min = int.Parse(endTimeParts[1]);
                    //If we can't get date - have to use System date
                    var barNow = DateTime.Now;
                    //This is what the time better be - because we're at the close of the bar!
                    var timestamp = new DateTime(barNow.Year, barNow.Month, barNow.Day, hr, min, 0);
                    //The feed apparently stamps it the wrong way, so fix it
                    timestamp = timestamp.AddMinutes(1); 
                    q.TimeStamp = timestamp;

                    lock (_symbolMapping)
                    {
                        // This pushes one bar and one quote for every requested symbol that the
                        // gateway resolved to this record. The bar uses the root symbol taken from
                        // each requested name.
                        foreach (KeyValuePair<String, SortedList> mapList in _symbolMapping)
                        {
                            if (mapList.Key == recordUpdate.SymbolId.Symbol)
                            {
                                foreach (string val in mapList.Value.Values)
                                {
                                    var mappedTokens = val.Split('_');
                                    // Each mapped name supplies its own root, so two requested
                                    // names mapped to one record get separate bars.
                                    _sdp.UpdateStreamingBar(mappedTokens[0], barInterval, bd.Open, bd.High, bd.Low, bd.Close, bd.Volume, timestamp, bdValues);

                                    // A new Quote is built for each mapped symbol. The same
                                    // instance is never reused once its Symbol has been changed
                                    // and it has been handed to the host.
                                    Quote qSymbolMap = new Quote(q);     //New instance of quote
                                    qSymbolMap.Symbol = val;
                                    _sdp.UpdateQuote(qSymbolMap);
                                }
                            }
                        }
                    }
                }

                //trade
                if (sl.Contains((int)UniversalFieldID.PrimaryLast))
                {
                    double close = 0;
                    double pClose = 0;
                    strValue = sl[(int)UniversalFieldID.PrimaryLast].ToString();

                    // pClose holds the last price here, and close will hold the net change.
                    pClose = Convert.ToDouble(strValue);

                    if (sl.Contains((int)UniversalFieldID.NetChange))
                    {
                        strValue = sl[(int)UniversalFieldID.NetChange].ToString();

                        close = Convert.ToDouble(strValue);
                        // The previous close comes from last price minus net change, rounded to 4
                        // places with banker's rounding. For example, 101.25 - 1.5 gives 99.75.
                        q.PreviousClose = Math.Round((pClose - close), 4, MidpointRounding.ToEven);
                    }


                    // The previous close is written even when no net change arrived. In that case
                    // it is whatever q.PreviousClose holds, such as the value carried from the
                    // last quote.
                    if (!_prevClose.ContainsKey(q.Symbol))
                    {
                        _prevClose.Add(q.Symbol, q.PreviousClose);
                    }
                    else
                    {
                        _prevClose[q.Symbol] = q.PreviousClose;
                    }
                    q.Price = pClose;


                    if (!_symbolPrices.ContainsKey(q.Symbol))
                    {
                        _symbolPrices.Add(q.Symbol, q.Price);
                    }
                    else
                    {
                        _symbolPrices[q.Symbol] = q.Price;
                    }
                    iCount++;
                }

                if (sl.Contains((int)UniversalFieldID.CumulativeVolume))
                {
                    strValue = sl[(int)UniversalFieldID.CumulativeVolume].ToString();

                    // CumulativeVolume only counts on market-volume events. The running total is
                    // divided by 100, and the size reported is the difference from the previous
                    // total. Example: 120000 then 150000 gives 1200 then 1500, so the size is 300.
                    if (recordUpdate.EventType == Consts.EventTypeEnum.EventIdMarketVolume)
                    {
                        double volumeReceived = double.Parse(strValue);
                        if (_TotalVolCache.TryGetValue(q.Symbol, out volCacheEquity))
                        {
                            volCacheEquity.PrevVolTotal = volCacheEquity.NewVolTotal;
                            volCacheEquity.NewVolTotal = volumeReceived / 100;
                            volCacheEquity.Size = Math.Round(volCacheEquity.NewVolTotal - volCacheEquity.PrevVolTotal, 2, MidpointRounding.ToEven);

                            _TotalVolCache[q.Symbol] = volCacheEquity;
                        }
                        else
                        {
                            // On the first sighting there is no earlier total, so Size is the
                            // whole total. Later sightings report only the difference.
                            volCacheEquity.PrevVolTotal = 0;
                            volCacheEquity.NewVolTotal = Math.Round(volumeReceived / 100, 2, MidpointRounding.ToEven);
                            volCacheEquity.Size = volCacheEquity.NewVolTotal;

                            _TotalVolCache.Add(q.Symbol, volCacheEquity);
                        }
                        iCount++;
                    }
                }


                if (sl.Contains((int)UniversalFieldID.PrimaryLastTime))
                {
                    strValue = sl[(int)UniversalFieldID.PrimaryLastTime].ToString();

                    // DateTime.Parse uses the current culture. A time with no date gets today's
                    // date before the exchange zone shift.
                    q.TimeStamp = DateTime.Parse(strValue);
                    q.TimeStamp = ConvertTimeToEST(q.TimeStamp, tzExchange);
                    ResetHeartBeatTimer(q);
                    iCount++;
                }



                // A trade size replaces any size taken from the bar or carried from the previous
                // quote.
                if (sl.Contains((int)UniversalFieldID.TradeLastSize))
                {
                    strValue = sl[(int)UniversalFieldID.TradeLastSize].ToString();

                    q.Size = double.Parse(strValue);
                    iCount++;
                }

                if (sl.Contains((int)UniversalFieldID.PrimaryOpen))
                {
                    strValue = sl[(int)UniversalFieldID.PrimaryOpen].ToString();

                    q.Open = Convert.ToDouble(strValue);
                    iCount++;
                }

                if (!bMarket && sl.Contains((int)UniversalFieldID.PrimaryOpenTime))
                {
                    strValue = sl[(int)UniversalFieldID.PrimaryOpenTime].ToString();

                    q.TimeStamp = DateTime.Parse(strValue);
                    q.TimeStamp = ConvertTimeToEST(q.TimeStamp, tzExchange);
                    ResetHeartBeatTimer(q);
                    iCount++;
                }


                // A quote goes out only after a last price for the symbol has been seen at least
                // once, either from this update or from an earlier snapshot. Until then, updates
                // are dropped.
                if (_symbolPrices.ContainsKey(q.Symbol))
                {
                    q.Price = _symbolPrices[q.Symbol];
                }
                else
                {
                    LogTickData(uLog);
                    return;
                }

                // The cached previous close replaces the value computed above. When a last price
                // arrived, the trade block has just written the same value.
                if (_prevClose.ContainsKey(q.Symbol))
                {
                    q.PreviousClose = _prevClose[q.Symbol];
                }

                if (recordUpdate.EventType == Consts.EventTypeEnum.EventIdMarketVolume)
                {
                    if (_TotalVolCache.TryGetValue(q.Symbol, out volCacheEquity))
                    {
                        // Market-volume events often carry no trade time. The last time sent is
                        // reused, and if there is none, the update is dropped.
                        if (q.TimeStamp == DateTime.MinValue)
                        {
                            Quote previousQuote;
                            if (_previousMappedField.TryGetValue(q.Symbol, out previousQuote))
                            {
                                q.TimeStamp = previousQuote.TimeStamp;
                            }
                            else
                            {
                                LogTickData(uLog);
                                return;
                            }
                        }
                        else
                        {
                            // The one-second nudge gives the volume-only quote a timestamp after
                            // the trade it follows, so the two do not share a timestamp.
                            q.TimeStamp = q.TimeStamp.AddSeconds(1);
                        }

                        q.Size = volCacheEquity.Size;
                        // The volume delta is reported once and then reset. A later update without
                        // new volume therefore does not report the same size again.
                        volCacheEquity.Size = 0;

                        _TotalVolCache[q.Symbol] = volCacheEquity;
                    }
                }

                DateTime now = DateTime.Now;
                now = _hrs.ConvertLocalTimeToNative(now);
                // Quotes stamped more than 5 hours ahead of the current market-native time are
                // dropped. Quotes at or before that point pass.
                if (q.TimeStamp > now)
                {
                    if ((q.TimeStamp - now).TotalHours > 5)
                    {
                        LogTickData(uLog);
                        return;
                    }
                }

                // Bid and ask come only from the cache filled by snapshot answers and
                // invalid-symbol events.
                if (_AskPriceBidPriceCache.TryGetValue(q.Symbol, out Quote cachedQ))
                {
                    q.Ask = cachedQ.Ask;
                    q.Bid = cachedQ.Bid;
                }

                // Example: no previous close and a price of 50 give a previous close of 50, so the
                // quote shows no change.
                if (q.PreviousClose == 0)
                {
                    q.PreviousClose = q.Price;
                }

                // A zero price is not sent. The update only goes to the tick log.
                if (q.Price == 0)
                {
                    LogTickData(uLog);
                    return;
                }

                // Only updates that were classed as market data reach the host. The mapping loop
                // still refreshes the per-symbol cache for the others.

                //TIP: This will send the 'mapped' quote as the streaming quote
                // and NOT the real quote. GoogleA had the issue.
                if (_symbolMapping.ContainsKey(recordUpdate.SymbolId.Symbol))
                {
                    // Reaching this line needs a mapping made by a snapshot answer. A record
                    // without one sends nothing, even after passing every check above.
                    SortedList symbolMapping = _symbolMapping[recordUpdate.SymbolId.Symbol];

                    foreach (string s in symbolMapping.Values)
                    {
                        // The same Quote instance is relabelled and stored for every mapped
                        // symbol, so after the loop each cache entry refers to the object that
                        // carries the last symbol.
                        q.Symbol = s;

                        if (_previousMappedField.ContainsKey(q.Symbol))
                        {
                            _previousMappedField[q.Symbol] = q;
                        }
                        else
                        {
                            _previousMappedField.Add(q.Symbol, q);
                        }

                        if (bMarket)
                        {
                            // The delegate converts q to host form before the host sees it, and
                            // the next pass of the loop overwrites that name.
                            _onQuoteUpdate.Invoke(q);
                        }

                    }
                }

                LogTickData(uLog);

                log.Debug("Update comes from Active : Inside ActiveStreamProvider - Exiting OnRecordUpdate");
            }

            private void ResetHeartBeatTimer(Quote q)
            {
            }

            /// <summary>
            /// Reads Ask and Bid from an invalid-symbol event's fields into the bid/ask cache,
            /// under the mapped or raw symbol. Nothing is sent to the host.
            /// </summary>
            private void CachePriceForSymbol(Common.RecordUpdate recordUpdate, ref System.Text.StringBuilder sb)
            {

                Quote q = new Quote();

                //No market data - so get bid & ask price from ACTIV as chances
                //are we will receive that from data provider
                if (_symbolMapping.ContainsKey(recordUpdate.SymbolId.Symbol))
                {
                    SortedList map = _symbolMapping[recordUpdate.SymbolId.Symbol];
                    q.Symbol = map.GetByIndex(0).ToString();
                }
                else
                {
                    q.Symbol = recordUpdate.SymbolId.Symbol;
                }

                foreach (Common.FieldListValidator.Field field in fieldListValidator)
                {
                    switch (field.FieldStatus)
                    {
                        case 0:
                            {
                                string fieldName;
                                string fieldValue;

                                ActivFinancial.ContentPlatform.ContentGatewayApi.Common.UniversalFieldHelper ufh = ActivFinancial.ContentPlatform.ContentGatewayApi.ContentGatewayClient.MetaData.GetUniversalFieldHelper(_activClient, field.FieldId);

                                if (ufh != null)
                                {
                                    fieldName = ufh.Name;

                                    if (field.FieldType.Type == ActivFinancial.Middleware.FieldTypes.FieldTypeEnum.TRationalId)
                                    {
                                        double value = ((ActivFinancial.Middleware.FieldTypes.TRational)field.FieldType).Value.Double;
                                        fieldValue = value.ToString();
                                    }
                                    else if (field.FieldType.Type == ActivFinancial.Middleware.FieldTypes.FieldTypeEnum.RationalId)
                                    {
                                        double value = ((ActivFinancial.Middleware.FieldTypes.Rational)field.FieldType).Double;
                                        fieldValue = value.ToString();
                                    }
                                    else if (field.FieldType is FieldTypes.BinaryString)
                                    {
                                        fieldValue = ((FieldTypes.BinaryString)field.FieldType).ToString(false);
                                    }
                                    else
                                    {
                                        fieldValue = field.FieldType.ToString();
                                    }

                                    sb.AppendLine(q.Symbol + ": " + fieldName + "=" + fieldValue);

                                    // The library's field name decides whether a value is an ask
                                    // or a bid. Text from "<" onward is cut off before parsing.
                                    if (fieldName == "Ask")
                                    {
                                        if (fieldValue.Contains("<"))
                                        {
                                            q.Ask = Convert.ToDouble(fieldValue.Substring(0, fieldValue.IndexOf("<")));
                                        }
                                        else
                                        {
                                            q.Ask = Convert.ToDouble(fieldValue);
                                        }


                                        // Each time a field is cached, the whole cache entry is
                                        // replaced with this quote, which holds the symbol and
                                        // whichever of ask or bid has been parsed so far in this
                                        // update.
                                        Quote cachedQuote;
                                        if (_AskPriceBidPriceCache.TryGetValue(q.Symbol, out cachedQuote))
                                        {
                                            _AskPriceBidPriceCache[q.Symbol] = q;
                                        }
                                        else
                                        {
                                            _AskPriceBidPriceCache.Add(q.Symbol, q);
                                        }

                                    }
                                    else if (fieldName == "Bid")
                                    {
                                        if (fieldValue.Contains("<"))
                                        {
                                            q.Bid = Convert.ToDouble(fieldValue.Substring(0, fieldValue.IndexOf("<")));
                                        }
                                        else
                                        {
                                            q.Bid = Convert.ToDouble(fieldValue);
                                        }

                                        Quote cachedQuote;
                                        if (_AskPriceBidPriceCache.TryGetValue(q.Symbol, out cachedQuote))
                                        {
                                            _AskPriceBidPriceCache[q.Symbol] = q;
                                        }
                                        else
                                        {
                                            _AskPriceBidPriceCache.Add(q.Symbol, q);
                                        }
                                    }
                                }
                                else
                                {
                                    // A field with no name helper is skipped, and continue moves
                                    // on to the next field.
                                    continue;
                                }
                                break;
                            }
                        case 1:
                            {
                                break;
                            }
                    }
                }
            }

            /// <summary>
            /// This handles the snapshot answer to a subscribe request. It seeds the last-price,
            /// previous-close and volume caches, sends one quote if it is market data, and records
            /// the subscription cookie and symbol mapping.
            /// </summary>
            public override void OnGetEqualResponse(HeapMessage response)
            {
                //Response on getEqual request with GVSubscribe flag

                SortedList sl = new SortedList();
                bool bValidResponses = true;
                bool bMarket = false;

                // First, see if the response is an error message.
                if (ContentGatewayClient.IsValidResponse(response))
                {
                    GetEqual.ResponseParameters responseParameters = new GetEqual.ResponseParameters();
                    // A failed deserialize also ends the call without logging.
                    StatusCode status = ContentGatewayClient.Equal.Deserialize(_activClient, response, responseParameters);

                    if (status == StatusCode.StatusCodeSuccess)
                    {
                        foreach (Common.ResponseBlock responseBlock in responseParameters.ResponseBlockList)
                        {
                            // bValidResponses stays false once any block in the response is
                            // invalid. From then on, no later block gets its cookie or mapping
                            // cached.
                            bValidResponses &= responseBlock.IsValidResponse();

                            if (responseBlock.IsValidResponse())
                            {
                                try
                                {
                                    System.Text.StringBuilder sbInitialSnapshotLog = new StringBuilder(string.Empty);
                                    sbInitialSnapshotLog.AppendLine(string.Empty);
                                    sbInitialSnapshotLog.AppendLine("------------ RESPONSE START ----------------");

                                    string symbol = responseBlock.RequestedKey.Symbol.ToString();
                                    sbInitialSnapshotLog.AppendLine("Response tick for Symbol : " + symbol);
                                    sbInitialSnapshotLog.AppendLine("Arrival Time : " + DateTime.Now.ToString());

                                    // The exchange suffix comes from the response key, while q is
                                    // named after the requested key.
                                    string[] sArr = responseBlock.ResponseKey.Symbol.Split(new char[] { '.' });

                                    string strValue;
                                    string fieldName;
                                    string tzExchange = sArr[sArr.Length - 1];


                                    fieldListValidator.Initialize(responseBlock.FieldData);



                                    IsMarketData(fieldListValidator, out bMarket);

                                    fieldName = string.Empty;
                                    int iCount = 0;
                                    Quote q = new Quote();
                                    // The quote and every cache write below use the requested
                                    // gateway-form symbol.
                                    q.Symbol = responseBlock.RequestedKey.Symbol;

                                    //Response on getEqual request with GVSubscribe flag
                                    foreach (Common.FieldListValidator.Field field in fieldListValidator)
                                    {
                                        try
                                        {
                                            if (ContentGatewayClient.MetaData.GetUniversalFieldHelper(_activClient, field.FieldId) != null)
                                            {
                                                fieldName = ContentGatewayClient.MetaData.GetUniversalFieldHelper(_activClient, field.FieldId).Name;
                                            }
                                            else
                                            {
                                                log.Error("Symbol" + q.Symbol + " - ACTIV Field Name missing for FieldID = " + field.FieldId.ToString());
                                            }

                                        }
                                        catch (MiddlewareException)
                                        {
                                            continue;
                                        }
                                        catch (Exception)
                                        {
                                            continue;
                                        }

                                        switch (field.FieldStatus)
                                        {
                                            case 0:
                                                {
                                                    if (field.FieldType.Type == ActivFinancial.Middleware.FieldTypes.FieldTypeEnum.RationalId)
                                                    {
                                                        double value = ((ActivFinancial.Middleware.FieldTypes.Rational)field.FieldType).Double;
                                                        strValue = value.ToString();
                                                    }
                                                    else if (field.FieldType.Type == ActivFinancial.Middleware.FieldTypes.FieldTypeEnum.TRationalId)
                                                    {
                                                        double value = ((ActivFinancial.Middleware.FieldTypes.TRational)field.FieldType).Value.Double;
                                                        strValue = value.ToString();
                                                    }
                                                    else if (field.FieldType is FieldTypes.BinaryString)
                                                    {
                                                        strValue = ((FieldTypes.BinaryString)field.FieldType).ToString(false);
                                                    }
                                                    else
                                                    {
                                                        strValue = field.FieldType.ToString();
                                                    }

                                                    sbInitialSnapshotLog.AppendLine(symbol + ": " + fieldName + "=" + strValue);
                                                    sl.Add(field.FieldId, strValue);
                                                    break;
                                                }
                                            case 1:
                                                {
                                                    break;
                                                }
                                        }
                                    }

                                    // The exchange's primary close is taken as the previous close
                                    // first. The net-change branches below run only when that
                                    // close is missing or zero.
                                    if (sl.Contains((int)UniversalFieldID.PrimaryClose))
                                    {
                                        string equitySymbol = responseBlock.RequestedKey.Symbol;
                                        strValue = sl[(int)UniversalFieldID.PrimaryClose].ToString();

                                        q.PreviousClose = Convert.ToDouble(strValue);

                                        if (!_prevClose.ContainsKey(equitySymbol))
                                        {
                                            _prevClose.Add(equitySymbol, Convert.ToDouble(strValue));
                                        }
                                        else
                                        {
                                            _prevClose[equitySymbol] = Convert.ToDouble(strValue);
                                        }


                                    }

                                    if (sl.Contains((int)UniversalFieldID.PrimaryOpen))
                                    {
                                        strValue = sl[(int)UniversalFieldID.PrimaryOpen].ToString();

                                        q.Open = Convert.ToDouble(strValue);
                                    }

                                    // EntityType is read without checking that it is present.
                                    // Convert.ToInt32 returns 0 for a null value, so the entity
                                    // type then becomes the enum member with value 0.
                                    Consts.EntityTypeEnum tkrType = (Consts.EntityTypeEnum)Convert.ToInt32(sl[(int)UniversalFieldID.EntityType]);

                                    // This block runs only when no primary close was found, or
                                    // when the one found was zero.
                                    if (q.PreviousClose == 0)
                                    {
                                        if (bMarket && sl.Contains((int)UniversalFieldID.PrimaryLast))
                                        {
                                            double close = 0;
                                            double pClose = 0;
                                            strValue = sl[(int)UniversalFieldID.PrimaryLast].ToString();

                                            pClose = Convert.ToDouble(strValue);
                                            if (sl.Contains((int)UniversalFieldID.NetChange))
                                            {
                                                strValue = sl[(int)UniversalFieldID.NetChange].ToString();

                                                close = Convert.ToDouble(strValue);
                                                // Example: a last price of 20.10 and a net change of
                                                // -0.35 give a previous close of 20.45.
                                                q.PreviousClose = Math.Round((pClose - close), 4, MidpointRounding.ToEven);
                                                if (!_prevClose.ContainsKey(symbol))
                                                {
                                                    _prevClose.Add(symbol, q.PreviousClose);
                                                }
                                                else
                                                {
                                                    _prevClose[symbol] = q.PreviousClose;
                                                }
                                            }


                                            q.Price = pClose;


                                            if (!_symbolPrices.ContainsKey(q.Symbol))
                                            {
                                                _symbolPrices.Add(q.Symbol, q.Price);
                                            }
                                            else
                                            {
                                                _symbolPrices[q.Symbol] = q.Price;
                                            }
                                            iCount++;
                                        }
                                        else if (!bMarket && sl.Contains((int)UniversalFieldID.NetChange) && sl.Contains((int)UniversalFieldID.PrimaryLast))
                                        {
                                            strValue = sl[(int)UniversalFieldID.NetChange].ToString();

                                            double change = Convert.ToDouble(strValue);

                                            strValue = sl[(int)UniversalFieldID.PrimaryLast].ToString();

                                            double previousClose = Convert.ToDouble(strValue);

                                            q.PreviousClose = Math.Round((previousClose - change), 4, MidpointRounding.ToEven);
                                            if (!_prevClose.ContainsKey(symbol))
                                            {
                                                _prevClose.Add(symbol, q.PreviousClose);
                                            }
                                            else
                                            {
                                                _prevClose[symbol] = q.PreviousClose;
                                            }

                                            // strValue was last set to the PrimaryLast text, so
                                            // the price here is the last price, not the net
                                            // change.
                                            q.Price = Convert.ToDouble(strValue);
                                            if (!_symbolPrices.ContainsKey(q.Symbol))
                                            {
                                                _symbolPrices.Add(q.Symbol, q.Price);
                                            }
                                            else
                                            {
                                                _symbolPrices[q.Symbol] = q.Price;
                                            }

                                            iCount++;
                                        }
                                    }

                                    // && binds tighter than ||, so this branch runs for any
                                    // snapshot that has a last price, or for a market-data
                                    // snapshot that has a last time.
                                    if (bMarket && sl.Contains((int)UniversalFieldID.PrimaryLastTime) || sl.Contains((int)UniversalFieldID.PrimaryLast))
                                    {
                                        // This runs only when none of the branches above has set a
                                        // price.
                                        if (q.Price == 0 && sl.Contains((int)UniversalFieldID.PrimaryLast))
                                        {
                                            double close = 0;
                                            double pClose = 0;
                                            strValue = sl[(int)UniversalFieldID.PrimaryLast].ToString();

                                            pClose = Convert.ToDouble(strValue);
                                            if (sl.Contains((int)UniversalFieldID.NetChange))
                                            {
                                                strValue = sl[(int)UniversalFieldID.NetChange].ToString();

                                                close = Convert.ToDouble(strValue);
                                                q.PreviousClose = Math.Round((pClose - close), 4, MidpointRounding.ToEven);
                                                if (!_prevClose.ContainsKey(symbol))
                                                {
                                                    _prevClose.Add(symbol, q.PreviousClose);
                                                }
                                                else
                                                {
                                                    _prevClose[symbol] = q.PreviousClose;
                                                }
                                            }


                                            q.Price = pClose;


                                            if (!_symbolPrices.ContainsKey(q.Symbol))
                                            {
                                                _symbolPrices.Add(q.Symbol, q.Price);
                                            }
                                            else
                                            {
                                                _symbolPrices[q.Symbol] = q.Price;
                                            }
                                            iCount++;
                                        }

                                        if (sl.Contains((int)UniversalFieldID.PrimaryLastTime))
                                        {
                                            strValue = string.Empty;

                                            if (sl.Contains((int)UniversalFieldID.PrimaryLastDate))
                                            {
                                                strValue = sl[(int)UniversalFieldID.PrimaryLastDate].ToString();
                                            }

                                            // When the date is missing, only the time is parsed,
                                            // and DateTime.Parse then uses today's date.
                                            strValue = strValue.Trim() + " " + sl[(int)UniversalFieldID.PrimaryLastTime].ToString();
                                            q.TimeStamp = DateTime.Parse(strValue, CultureInfo.InvariantCulture);
                                            q.TimeStamp = ConvertTimeToEST(q.TimeStamp, tzExchange);
                                            ResetHeartBeatTimer(q);
                                            iCount++;
                                        }

                                        if (sl.Contains((int)UniversalFieldID.TradeLastSize))
                                        {
                                            strValue = sl[(int)UniversalFieldID.TradeLastSize].ToString();

                                            // For index symbols, the last trade size is tracked
                                            // like a running total divided by 100, as for live
                                            // market-volume events. The size sent is the change
                                            // from the previous total.
                                            if (tkrType == Consts.EntityTypeEnum.IndexType)
                                            {
                                                Double volumeRequested = Double.Parse(strValue);
                                                IndexVolCache volCacheIndex;
                                                if (_TotalVolCache.TryGetValue(q.Symbol, out volCacheIndex))
                                                {
                                                    volCacheIndex.PrevVolTotal = volCacheIndex.NewVolTotal;
                                                    volCacheIndex.NewVolTotal = volumeRequested / 100;
                                                    volCacheIndex.Size = volCacheIndex.NewVolTotal - volCacheIndex.PrevVolTotal;

                                                    _TotalVolCache[q.Symbol] = volCacheIndex;
                                                }
                                                else
                                                {
                                                    volCacheIndex.PrevVolTotal = 0;
                                                    volCacheIndex.NewVolTotal = volumeRequested / 100;
                                                    volCacheIndex.Size = volCacheIndex.NewVolTotal;

                                                    _TotalVolCache.Add(q.Symbol, volCacheIndex);
                                                }
                                            }
                                        }

                                    }
                                    else if (!bMarket)
                                    {
                                        if (sl.Contains((int)UniversalFieldID.NetChange) || sl.Contains((int)UniversalFieldID.PrimaryLast))
                                        {
                                            if (sl.Contains((int)UniversalFieldID.PrimaryLast))
                                            {
                                                strValue = sl[(int)UniversalFieldID.PrimaryLast].ToString();
                                                q.Price = Convert.ToDouble(strValue);
                                                if (sl.Contains((int)UniversalFieldID.NetChange))
                                                {
                                                    strValue = sl[(int)UniversalFieldID.NetChange].ToString();
                                                    double change = Convert.ToDouble(strValue);
                                                    q.PreviousClose = Math.Round((q.Price - change), 4, MidpointRounding.ToEven);
                                                    if (!_prevClose.ContainsKey(symbol))
                                                    {
                                                        _prevClose.Add(symbol, q.PreviousClose);
                                                    }
                                                    else
                                                    {
                                                        _prevClose[symbol] = q.PreviousClose;
                                                    }
                                                }

                                                if (!_symbolPrices.ContainsKey(q.Symbol))
                                                {
                                                    _symbolPrices.Add(q.Symbol, q.Price);
                                                }
                                                else
                                                {
                                                    _symbolPrices[q.Symbol] = q.Price;
                                                }
                                                iCount++;

                                                // The last date is joined with the net-change
                                                // time, or else with the last time, before it is
                                                // parsed.
                                                if (sl.Contains((int)UniversalFieldID.PrimaryLastDate))
                                                {
                                                    strValue = sl[(int)UniversalFieldID.PrimaryLastDate].ToString();

                                                    if (sl.Contains((int)UniversalFieldID.NetChangeTime))
                                                    {
                                                        strValue = strValue.Trim() + " " + sl[(int)UniversalFieldID.NetChangeTime].ToString();
                                                    }
                                                    else if (sl.Contains((int)UniversalFieldID.PrimaryLastTime))
                                                    {
                                                        strValue = strValue.Trim() + " " + sl[(int)UniversalFieldID.PrimaryLastTime].ToString();
                                                    }

                                                    q.TimeStamp = DateTime.Parse(strValue, CultureInfo.InvariantCulture);
                                                    q.TimeStamp = ConvertTimeToEST(q.TimeStamp, tzExchange);
                                                    iCount++;
                                                }

                                                if (sl.Contains((int)UniversalFieldID.Volume1))
                                                {
                                                    strValue = sl[(int)UniversalFieldID.Volume1].ToString();

                                                    if (tkrType == Consts.EntityTypeEnum.IndexType)
                                                    {

                                                        Double volumeRequested = Double.Parse(strValue);
                                                        IndexVolCache volCacheIndex;
                                                        if (_TotalVolCache.TryGetValue(q.Symbol, out volCacheIndex))
                                                        {
                                                            volCacheIndex.PrevVolTotal = volCacheIndex.NewVolTotal;
                                                            volCacheIndex.NewVolTotal = volumeRequested / 100;
                                                            volCacheIndex.Size = volCacheIndex.NewVolTotal - volCacheIndex.PrevVolTotal;

                                                            _TotalVolCache[q.Symbol] = volCacheIndex;
                                                        }
                                                        else
                                                        {
                                                            volCacheIndex.PrevVolTotal = 0;
                                                            volCacheIndex.NewVolTotal = volumeRequested / 100;
                                                            volCacheIndex.Size = volCacheIndex.NewVolTotal;

                                                            _TotalVolCache.Add(q.Symbol, volCacheIndex);
                                                        }
                                                    }
                                                }

                                            }
                                            else if (sl.Contains((int)UniversalFieldID.NetChange) && q.PreviousClose != 0)
                                            {
                                                // With no last price, the price is the close plus
                                                // the net change.
                                                strValue = sl[(int)UniversalFieldID.NetChange].ToString();

                                                // Example: a previous close of 99.75 and a net
                                                // change of 1.5 give a price of 101.25, rounded to 4
                                                // places.
                                                if (strValue.Contains("<"))
                                                {
                                                    q.Price = Math.Round(q.PreviousClose + Convert.ToDouble(strValue.Substring(0, strValue.IndexOf("<"))), 4, MidpointRounding.ToEven);
                                                }
                                                else
                                                {
                                                    q.Price = Math.Round(q.PreviousClose + Convert.ToDouble(strValue), 4, MidpointRounding.ToEven);
                                                }


                                                if (!_symbolPrices.ContainsKey(q.Symbol))
                                                {
                                                    _symbolPrices.Add(q.Symbol, q.Price);
                                                }
                                                else
                                                {
                                                    _symbolPrices[q.Symbol] = q.Price;
                                                }
                                                iCount++;

                                                if (sl.Contains((int)UniversalFieldID.Volume1))
                                                {
                                                    // In this branch, index volume is tracked from
                                                    // Volume1 the same way TradeLastSize is tracked
                                                    // above.
                                                    strValue = sl[(int)UniversalFieldID.Volume1].ToString();

                                                    if (tkrType == Consts.EntityTypeEnum.IndexType)
                                                    {
                                                        Double volumeRequested = Double.Parse(strValue);
                                                        IndexVolCache volCacheIndex;
                                                        if (_TotalVolCache.TryGetValue(q.Symbol, out volCacheIndex))
                                                        {
                                                            volCacheIndex.PrevVolTotal = volCacheIndex.NewVolTotal;
                                                            volCacheIndex.NewVolTotal = volumeRequested / 100;
                                                            volCacheIndex.Size = volCacheIndex.NewVolTotal - volCacheIndex.PrevVolTotal;

                                                            _TotalVolCache[q.Symbol] = volCacheIndex;
                                                        }
                                                        else
                                                        {
                                                            volCacheIndex.PrevVolTotal = 0;
                                                            volCacheIndex.NewVolTotal = volumeRequested / 100;
                                                            volCacheIndex.Size = volCacheIndex.NewVolTotal;

                                                            _TotalVolCache.Add(q.Symbol, volCacheIndex);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // The trade size is taken only for market-data snapshots.
                                    if (bMarket && sl.Contains((int)UniversalFieldID.TradeLastSize))
                                    {
                                        strValue = sl[(int)UniversalFieldID.TradeLastSize].ToString();

                                        q.Size = double.Parse(strValue);
                                        iCount++;
                                    }

                                    // For futures, the last date and time replace any timestamp
                                    // set above.
                                    if (tkrType == Consts.EntityTypeEnum.FutureType)
                                    {
                                        if (sl.Contains((int)UniversalFieldID.PrimaryLastDate) && sl.Contains((int)UniversalFieldID.PrimaryLastTime))
                                        {
                                            strValue = sl[(int)UniversalFieldID.PrimaryLastDate].ToString();
                                            strValue = strValue.Trim() + " " + sl[(int)UniversalFieldID.PrimaryLastTime].ToString();

                                            q.TimeStamp = DateTime.Parse(strValue, CultureInfo.InvariantCulture);
                                            q.TimeStamp = ConvertTimeToEST(q.TimeStamp, tzExchange);
                                            ResetHeartBeatTimer(q);
                                            iCount++;
                                        }
                                    }

                                    if (!bMarket && sl.Contains((int)UniversalFieldID.PrimaryOpenDate) && sl.Contains((int)UniversalFieldID.PrimaryOpenTime))
                                    {
                                        // The open date and time are used only when nothing
                                        // earlier set a timestamp.
                                        if (q.TimeStamp == DateTime.MinValue)
                                        {
                                            strValue = sl[(int)UniversalFieldID.PrimaryOpenDate].ToString();
                                            strValue = strValue.Trim() + " " + sl[(int)UniversalFieldID.PrimaryOpenTime].ToString();

                                            q.TimeStamp = DateTime.Parse(strValue, CultureInfo.InvariantCulture);
                                            q.TimeStamp = ConvertTimeToEST(q.TimeStamp, tzExchange);
                                            ResetHeartBeatTimer(q);
                                            iCount++;
                                        }
                                    }

                                    // This runs only for non-market snapshots that have no price
                                    // yet.
                                    if (!bMarket && sl.Contains((int)UniversalFieldID.QuoteLastTime) && q.Price == 0)
                                    {
                                        strValue = sl[(int)UniversalFieldID.QuoteLastTime].ToString();

                                        // The quote time is no price: it stamps the quote.
                                        if (strValue.Contains("<"))
                                        {
                                            q.TimeStamp = DateTime.Parse(strValue.Substring(0, strValue.IndexOf("<")));
                                        }
                                        else
                                        {
                                            q.TimeStamp = DateTime.Parse(strValue);
                                        }
                                        q.TimeStamp = ConvertTimeToEST(q.TimeStamp, tzExchange);


                                        // Storing the zero gives the symbol an entry in
                                        // _symbolPrices. A later live update still needs its own
                                        // last price to be sent, since zero prices are dropped
                                        // there.
                                        if (!_symbolPrices.ContainsKey(q.Symbol))
                                        {
                                            _symbolPrices.Add(q.Symbol, q.Price);
                                        }
                                        else
                                        {
                                            _symbolPrices[q.Symbol] = q.Price;
                                        }

                                        iCount++;
                                    }

                                    // BidPrice or PrimaryBid is stored in Bid, and OfferPrice or
                                    // PrimaryOffer is stored in Ask. Live updates copy the cached
                                    // Ask and Bid onto quotes as they are.
                                    if (sl.Contains((int)UniversalFieldID.BidPrice))
                                    {
                                        strValue = sl[(int)UniversalFieldID.BidPrice].ToString();

                                        if (strValue.Contains("<"))
                                        {
                                            q.Bid = Convert.ToDouble(strValue.Substring(0, strValue.IndexOf("<")));
                                        }
                                        else
                                        {
                                            q.Bid = Convert.ToDouble(strValue);
                                        }
                                        Quote cachedQuote;
                                        // The whole quote object becomes the cache entry, so offer
                                        // handling later in this call updates the same cached
                                        // object.
                                        if (_AskPriceBidPriceCache.TryGetValue(q.Symbol, out cachedQuote))
                                        {
                                            _AskPriceBidPriceCache[q.Symbol] = q;
                                        }
                                        else
                                        {
                                            _AskPriceBidPriceCache.Add(q.Symbol, q);
                                        }
                                    }
                                    else if (sl.Contains((int)UniversalFieldID.PrimaryBid))
                                    {
                                        // PrimaryBid is used only when BidPrice is absent.
                                        strValue = sl[(int)UniversalFieldID.PrimaryBid].ToString();

                                        if (strValue.Contains("<"))
                                        {
                                            q.Bid = Convert.ToDouble(strValue.Substring(0, strValue.IndexOf("<")));
                                        }
                                        else
                                        {
                                            q.Bid = Convert.ToDouble(strValue);
                                        }
                                        Quote cachedQuote;
                                        if (_AskPriceBidPriceCache.TryGetValue(q.Symbol, out cachedQuote))
                                        {
                                            _AskPriceBidPriceCache[q.Symbol] = q;
                                        }
                                        else
                                        {
                                            _AskPriceBidPriceCache.Add(q.Symbol, q);
                                        }
                                    }

                                    if (sl.Contains((int)UniversalFieldID.OfferPrice))
                                    {
                                        strValue = sl[(int)UniversalFieldID.OfferPrice].ToString();

                                        if (strValue.Contains("<"))
                                        {
                                            q.Ask = Convert.ToDouble(strValue.Substring(0, strValue.IndexOf("<")));
                                        }
                                        else
                                        {
                                            q.Ask = Convert.ToDouble(strValue);
                                        }
                                        Quote cachedQuote;
                                        if (_AskPriceBidPriceCache.TryGetValue(q.Symbol, out cachedQuote))
                                        {
                                            _AskPriceBidPriceCache[q.Symbol] = q;
                                        }
                                        else
                                        {
                                            _AskPriceBidPriceCache.Add(q.Symbol, q);
                                        }
                                    }
                                    else if (sl.Contains((int)UniversalFieldID.PrimaryOffer))
                                    {
                                        // PrimaryOffer is used only when OfferPrice is absent.
                                        strValue = sl[(int)UniversalFieldID.PrimaryOffer].ToString();

                                        if (strValue.Contains("<"))
                                        {
                                            q.Ask = Convert.ToDouble(strValue.Substring(0, strValue.IndexOf("<")));
                                        }
                                        else
                                        {
                                            q.Ask = Convert.ToDouble(strValue);
                                        }
                                        Quote cachedQuote;
                                        if (_AskPriceBidPriceCache.TryGetValue(q.Symbol, out cachedQuote))
                                        {
                                            _AskPriceBidPriceCache[q.Symbol] = q;
                                        }
                                        else
                                        {
                                            _AskPriceBidPriceCache.Add(q.Symbol, q);
                                        }
                                    }

                                    // Only snapshots that produced at least a price, time or size
                                    // reach the per-symbol cache and the host.
                                    if (iCount > 0)
                                    {
                                        if (_previousMappedField.ContainsKey(q.Symbol))
                                        {
                                            _previousMappedField[q.Symbol] = q;
                                        }
                                        else
                                        {
                                            _previousMappedField.Add(q.Symbol, q);
                                        }

                                        // With no cached last price, the snapshot only records the
                                        // cookie and mapping and then returns, so any later blocks
                                        // in this response are not processed.
                                        if (_symbolPrices.ContainsKey(q.Symbol))
                                        {
                                            q.Price = _symbolPrices[q.Symbol];
                                        }
                                        else
                                        {
                                            LogTickData(sbInitialSnapshotLog);
                                            if (bValidResponses)
                                            {
                                                CacheSubscriptionCookieDataAndCreateSymbolMap(responseBlock, responseParameters);
                                            }
                                            //return from here.
                                            return;
                                        }

                                        if (_prevClose.ContainsKey(q.Symbol))
                                        {
                                            q.PreviousClose = _prevClose[q.Symbol];
                                        }

                                        if (tkrType == Consts.EntityTypeEnum.IndexType)
                                        {

                                            IndexVolCache volCacheIndex;
                                            if (_TotalVolCache.TryGetValue(q.Symbol, out volCacheIndex))
                                            {
                                                // An index with a cached volume entry is sent one
                                                // second later, with no size carried.
                                                q.TimeStamp = q.TimeStamp.AddSeconds(1);
                                                volCacheIndex.Size = 0;
                                                _TotalVolCache[q.Symbol] = volCacheIndex;
                                            }
                                        }

                                        if (q.PreviousClose == 0)
                                        {
                                            q.PreviousClose = q.Price;
                                        }

                                        DateTime now = DateTime.Now;
                                        now = _hrs.ConvertLocalTimeToNative(now);
                                        if (q.TimeStamp > now)
                                        {
                                            TimeSpan ts = q.TimeStamp - now;
                                            if (ts.TotalHours > 5)
                                            {
                                                // Snapshots stamped more than 5 hours ahead are
                                                // dropped, except for index symbols. The event type
                                                // checked here comes from the shared record-update
                                                // buffer, not from this response.
                                                if ((recordUpdate.EventType != Consts.EventTypeEnum.EventIdMarketVolume) && (tkrType != Consts.EntityTypeEnum.IndexType))
                                                {
                                                    LogTickData(sbInitialSnapshotLog);
                                                    if (bValidResponses)
                                                    {
                                                        CacheSubscriptionCookieDataAndCreateSymbolMap(responseBlock, responseParameters);
                                                    }
                                                    return;
                                                }
                                            }
                                        }

                                        if (bMarket)
                                        {
                                            // The quote goes out once under the requested symbol
                                            // and then once under each mapped symbol. The mapped
                                            // names are written onto the same Quote instance.
                                            _onQuoteUpdate.Invoke(q);

                                            // The mapping is keyed by the response key and is
                                            // recorded only after this send. When no earlier
                                            // snapshot has mapped this response key, the quote
                                            // goes out only under the requested name.
                                            if (_symbolMapping.ContainsKey(responseBlock.ResponseKey.Symbol))
                                            {
                                                foreach (String val in _symbolMapping[responseBlock.ResponseKey.Symbol].Values)
                                                {
                                                    // Each Invoke converts q.Symbol to host form, so the
                                                    // name is set again from the mapping before every
                                                    // send.
                                                    q.Symbol = val;
                                                    _onQuoteUpdate.Invoke(q);
                                                }
                                            }
                                        }
                                    }

                                    LogTickData(sbInitialSnapshotLog);
                                }
                                catch (MiddlewareException mwEx)
                                {
                                    // Only MiddlewareException is caught for each block. The loop
                                    // then goes on to the next block.
                                    log.Error("Error reading field data, " + mwEx.StatusCode.ToString());
                                }
                            }
                            else
                            {
                                System.Text.StringBuilder sbInitialSnapshotLog = new StringBuilder(string.Empty);
                                sbInitialSnapshotLog.AppendLine(string.Empty);
                                sbInitialSnapshotLog.AppendLine("------------ RESPONSE START ----------------");

                                string symbol = responseBlock.RequestedKey.Symbol.ToString();
                                sbInitialSnapshotLog.AppendLine("Invalid Response for Symbol : " + symbol);
                                sbInitialSnapshotLog.AppendLine("Response is invalid with error: " + ActivFinancial.ContentPlatform.ContentGatewayApi.Common.ResponseBlock.StatusToString((Byte)responseBlock.Status));
                                sbInitialSnapshotLog.AppendLine("------------ RESPONSE END ------------------");

                                // Invalid blocks are logged as errors with the block's status
                                // text.
                                log.Error(sbInitialSnapshotLog.ToString());
                            }

                            // The mapping is recorded for invalid blocks too, as long as no block
                            // so far has been invalid.
                            if (bValidResponses)
                            {
                                CacheSubscriptionCookieDataAndCreateSymbolMap(responseBlock, responseParameters);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// An update counts as market data if it has a bar-open field, or if its last-price,
            /// last-time or trade-indicator field is present without bit 0x01 set in Rules. A field
            /// that has that bit set stops the check and marks the update as non-market.
            /// </summary>
            private void IsMarketData(Common.FieldListValidator fieldListValidator, out bool isMarketData)
            {

                isMarketData = false;

                // A missing field comes back null and is skipped below.
                Common.FieldListValidator.Field barOpenPriceVal = fieldListValidator.GetField(FID_BAR_OPEN_PRICE);
                Common.FieldListValidator.Field tradeLast = fieldListValidator.GetField((int)ActivFinancial.ContentPlatform.ContentGatewayApi.UniversalFieldID.PrimaryLast);
                Common.FieldListValidator.Field tradeTime = fieldListValidator.GetField((int)ActivFinancial.ContentPlatform.ContentGatewayApi.UniversalFieldID.PrimaryLastTime);
                Common.FieldListValidator.Field tradeIndicator = fieldListValidator.GetField((int)ActivFinancial.ContentPlatform.ContentGatewayApi.UniversalFieldID.TradeIndicator);

                // Bar updates are always treated as market data, before any rule flags are looked
                // at.
                if (barOpenPriceVal != null)
                {
                    isMarketData = true;
                    return;
                }

                if (tradeLast != null)
                {
                    TRational tmpT = null;

                    // Only a field that holds a value (status 0) is judged. A field present
                    // without one leaves the result unchanged.
                    if (tradeLast.FieldStatus == 0)
                    {

                        tradeLast.GetActivFieldType<TRational>((byte)FieldTypes.FieldTypeEnum.TRationalId, out tmpT);

                        if ((tradeLast.Rules & 0x01) == 0x01)
                        {
                            isMarketData = false;
                            return;
                        }
                        else
                            isMarketData = true;
                    }
                }

                // A later field can turn an earlier true into false, because each check sets the
                // result again.
                if (tradeTime != null)
                {
                    Time tmpT = null;

                    if (tradeTime.FieldStatus == 0)
                    {

                        tradeTime.GetActivFieldType<Time>((byte)FieldTypes.FieldTypeEnum.TimeId, out tmpT);

                        if ((tradeTime.Rules & 0x01) == 0x01)
                        {
                            isMarketData = false;
                            return;
                        }
                        else
                            isMarketData = true;
                    }
                }

                if (tradeIndicator != null)
                {
                    BinaryString tmpT = null;

                    if (tradeIndicator.FieldStatus == 0)
                    {

                        tradeIndicator.GetActivFieldType<BinaryString>(9, out tmpT);

                        if ((tradeIndicator.Rules & 0x01) == 0x01)
                        {
                            isMarketData = false;
                            return;
                        }
                        else
                            isMarketData = true;
                    }
                }
            }

            private void LogTickData(System.Text.StringBuilder sb)
            {
            }

            /// <summary>
            /// This stores the resolved symbol's cookie, which UnSubscribe needs, and adds the
            /// requested symbol to the set mapped from the response key. It then tells the provider
            /// that a response came in for the requested symbol.
            /// </summary>
            private void CacheSubscriptionCookieDataAndCreateSymbolMap(Common.ResponseBlock responseBlock, GetEqual.ResponseParameters responseParameters)
            {
                /* Cache the mapping of ContentKey to subscription cookie for use by the OnRecordUpdate method.
                 * As multiple symbols can be returned for a given subscription cookie this information needs to be 
                 * cached to avoid decoding overhead when processing updates. */

                if (!_subscribedSymbolCookies.ContainsKey(responseBlock.ResolvedKey.Symbol))
                {
                    _subscribedSymbolCookies.Add(responseBlock.ResolvedKey.Symbol, responseParameters.SubscriptionCookie);
                }
                else
                {
                    _subscribedSymbolCookies[responseBlock.ResolvedKey.Symbol] = responseParameters.SubscriptionCookie;
                }

                //Mapping of book symbol to value for our use during record updates
                if (!_symbolMapping.ContainsKey(responseBlock.ResponseKey.Symbol))
                {
                    // A SortedList whose key and value are both the requested symbol keeps the
                    // mapped names unique and in order, so GetByIndex(0) always picks the same
                    // name.
                    SortedList sortSymbol = new SortedList();

                    sortSymbol.Add(responseBlock.RequestedKey.Symbol, responseBlock.RequestedKey.Symbol);

                    _symbolMapping.Add(responseBlock.ResponseKey.Symbol, sortSymbol);
                }
                else
                {
                    SortedList sortSymbol = _symbolMapping[responseBlock.ResponseKey.Symbol];

                    if (!sortSymbol.ContainsKey(responseBlock.RequestedKey.Symbol))
                    {
                        sortSymbol.Add(responseBlock.RequestedKey.Symbol, responseBlock.RequestedKey.Symbol);
                        _symbolMapping[responseBlock.ResponseKey.Symbol] = sortSymbol;
                    }
                }

                _onResponseReceived.Invoke(responseBlock.RequestedKey.Symbol);
            }

            /// <summary>
            /// Write-only. CreateActivClient sets it before the client's application thread is
            /// started.
            /// </summary>
            internal ExecuteUpdateQuote QuoteUpdateDelegate
            {
                set
                {
                    _onQuoteUpdate = value;
                }
            }

            internal ExecuteOnResponseReceived OnResponseReceivedDelegate
            {
                set
                {
                    _onResponseReceived = value;
                }
            }
        }
        /// <summary>
        /// Passes each gateway heartbeat time to the provider's UpdateHeartBeatTime.
        /// </summary>
        private class HeartBeatCallback : ActivFinancial.ContentPlatform.ContentGatewayApi.ClientCallbacks.HeartbeatCallbackAdapter
        {
            ExecuteUpdateHeartBeat _onHeartBeatReceived;

            /// <summary>
            /// Notifies that an ACTIV Network heartbeat has been received. This indicates that the client's
            /// connection to the server is still alive and well.
            /// </summary>
            public override void OnHeartbeat(FieldTypes.DateTime dateTime)
            {
                base.OnHeartbeat(dateTime);
                // The library time becomes a System.DateTime through its string form, parsed in
                // the current culture.
                _onHeartBeatReceived.Invoke(Convert.ToDateTime(dateTime.ToString()));
            }

            internal ExecuteUpdateHeartBeat HeartBeatReceivedDelegate
            {
                set
                {
                    _onHeartBeatReceived = value;
                }
            }
        }
        /// <summary>
        /// Tells the gateway client whether and where to reconnect. It stops once the host is
        /// logged out or the server refuses, and after other failures it picks the next of the
        /// three service addresses.
        /// </summary>
        private class CustomReconnectPolicy : IReconnectPolicy
        {
            private ConnectParameters reconnectParameters;
            private int breakReconnectTimeout;
            private int connectionFailedReconnectTimeout;
            private IList<ServiceInstance> serviceInstanceList;
            /// <summary>
            /// Index into serviceInstanceList. It starts at 0, the port 9002 address.
            /// </summary>
            private int serviceIndex;
            private Boolean connected;

            public CustomReconnectPolicy(IList<ServiceInstance> serviceInstanceList, ConnectParameters reconnectParameters, int breakReconnectTimeout, int connectionFailedReconnectTimeout)
            {
                this.serviceInstanceList = serviceInstanceList;
                this.reconnectParameters = reconnectParameters;
                this.breakReconnectTimeout = breakReconnectTimeout;
                this.connectionFailedReconnectTimeout = connectionFailedReconnectTimeout;
            }

            /// <summary>
            /// After a break, reconnecting goes on only while the host is still logged in.
            /// </summary>
            public Boolean OnBreak()
            {
                if (!_dataHost.AuthProvider.LoggedIn)
                {
                    return false;
                }

                return true;
            }

            public void OnConnect()
            {
                connected = true;
            }

            /// <summary>
            /// Server-initializing and max-connections errors stop reconnecting. A resolving-host
            /// error retries the same address, and any other error moves on to the next address.
            /// </summary>
            public bool OnConnectFailed(StatusCode errorCode)
            {
                if (!_dataHost.AuthProvider.LoggedIn)
                {
                    return false;
                }

                switch (errorCode)
                {
                    case StatusCode.StatusCodeServerInitializing:
                    case StatusCode.StatusCodeServerMaxConnections:
                        return false;
                    case StatusCode.StatusCodeResolvingHost:
                    default:
                        {
                            if (errorCode != StatusCode.StatusCodeResolvingHost)
                            {
                                serviceIndex = NextServiceIndex;
                                if (log.IsDebugEnabled)
                                {
                                    log.Debug("OnConnectFailed() - Reconnecting to ACTIV with next URL [" + serviceInstanceList[serviceIndex].ServiceAccessPointList[0].Url + "]");
                                }
                            }

                            break;
                        }
                }

                return true;
            }

            /// <summary>
            /// Once any connection has succeeded, later failures stay on the current address.
            /// Before that, the index wraps around: with 3 services it goes 0, 1, 2, 0.
            /// </summary>
            private int NextServiceIndex
            {
                get
                {
                    if (connected)
                    {
                        return serviceIndex;
                    }

                    return (serviceIndex + 1) % serviceInstanceList.Count;
                }
            }

            /// <summary>
            /// The URL is rewritten for the current service each time this is read, so the connect
            /// parameters shared with the client follow the rotation.
            /// </summary>
            public ConnectParameters ReconnectParameters
            {
                get
                {
                    reconnectParameters.Url = serviceInstanceList[serviceIndex].ServiceAccessPointList[0].Url;
                    return reconnectParameters;
                }
            }

            /// <summary>
            /// The address of the current service, read without changing the stored parameters.
            /// </summary>
            public String CurrentUrl
            {
                get
                {
                    return serviceInstanceList[serviceIndex].ServiceAccessPointList[0].Url;
                }
            }

            public int BreakReconnectTimeout
            {
                get
                {
                    return breakReconnectTimeout;
                }
            }

            public int ConnectFailedReconnectTimeout
            {
                get
                {
                    return connectionFailedReconnectTimeout;
                }
            }
        }

        /// <summary>
        /// Signature of UpdateQuoteWithSymbolChange, used to send quotes from the callback.
        /// </summary>
        delegate void ExecuteUpdateQuote(Quote q);

        /// <summary>
        /// Signature of UpdateHeartBeatTime.
        /// </summary>
        delegate void ExecuteUpdateHeartBeat(DateTime dateTime);

        delegate void ExecuteResetHeartBeatTimer(long milliSeconds);

        /// <summary>
        /// Signature of OnResponseReceived.
        /// </summary>
        delegate void ExecuteOnResponseReceived(String symbol);

        /// <summary>
        /// These values are the running total (already divided by 100), the previous total, and the
        /// delta to report. The struct is copied by value, so a changed entry must be written back
        /// to the dictionary.
        /// </summary>
        struct IndexVolCache
        {
            public Double PrevVolTotal;
            public Double NewVolTotal;
            public Double Size;
        }

        /// <summary>
        /// Bid and ask per gateway-form symbol, stored as whole Quote objects. OnRecordUpdate
        /// copies only Ask and Bid from them.
        /// </summary>
        private static Dictionary<string, Quote> _AskPriceBidPriceCache;
        /// <summary>
        /// The snapshot thread started by the constructor.
        /// </summary>
        private Thread _requestRRThread;

        /// <summary>
        /// Ports 80 and 443 map to the amst2 and amst2s schemes. Any other port falls back to ams
        /// on port 9002.
        /// </summary>
        static String CreateActivDefaultURL(String url)
        {
            // new Uri throws UriFormatException for a string that is not an absolute URI.
            Uri uri = new Uri(url);

            List<ServiceInstance> services = new List<ServiceInstance>();
            int prodPort = uri.Port;

            string serviceUrl;

            switch (prodPort)
            {
                case 80:
                    // Only the host, path and query of the input are kept. Its scheme, user info
                    // and fragment are dropped.
                    serviceUrl = string.Format("{0}{1}:{2}{3}", "amst2://", uri.DnsSafeHost, 80, uri.PathAndQuery);
                    break;
                case 443:
                    serviceUrl = string.Format("{0}{1}:{2}{3}", "amst2s://", uri.DnsSafeHost, 443, uri.PathAndQuery);
                    break;
                case 9002:
                    serviceUrl = string.Format("{0}{1}:{2}{3}", "ams://", uri.DnsSafeHost, 9002, uri.PathAndQuery);
                    break;

                default:
                    serviceUrl = string.Format("{0}{1}:{2}{3}", "ams://", uri.DnsSafeHost, 9002, uri.PathAndQuery);
                    break;

            }

            return serviceUrl;
        }

        /// <summary>
        /// The order is fixed at port 9002, then 80, then 443, all on the host from the given URL.
        /// The path and query are kept.
        /// </summary>
        static List<ServiceInstance> CreateReconnectionServiceList(String url)
        {
            List<ServiceInstance> serviceInstanceList = new List<ServiceInstance>();
            Uri uri = new Uri(url);

            string proxyUrl = string.Format("{0}{1}:{2}{3}", "ams://", uri.DnsSafeHost, 9002, uri.PathAndQuery);
            // Each instance uses the same service ID as the connect parameters and the same "PROD"
            // label.
            serviceInstanceList.Add(new ServiceInstance("Service.ContentGateway", proxyUrl, "PROD"));

            proxyUrl = string.Format("{0}{1}:{2}{3}", "amst2://", uri.DnsSafeHost, 80, uri.PathAndQuery);
            serviceInstanceList.Add(new ServiceInstance("Service.ContentGateway", proxyUrl, "PROD"));

            proxyUrl = string.Format("{0}{1}:{2}{3}", "amst2s://", uri.DnsSafeHost, 443, uri.PathAndQuery);
            serviceInstanceList.Add(new ServiceInstance("Service.ContentGateway", proxyUrl, "PROD"));

            return serviceInstanceList;
        }
    }
}
