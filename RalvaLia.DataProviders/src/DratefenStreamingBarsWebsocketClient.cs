/*
 * Streams minute bars for symbols over a websocket, with the same connect, close and message
 * routing as the quote client. Each symbol has one entry in _subscriptions that holds its interval
 * and a Data dictionary of bar fields. Subscribe creates that entry at count 0 and sends the
 * request; the first response fills Data and sets the count to 1 and the RequestID. Every response
 * merges only the fields it carries into Data, and OnUpdate receives the StreamingBarUpdateInfo
 * built from the merged result. A successful status message only stores the session id, and an
 * unsubscribe confirmation removes an entry only when its RequestID matches.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WebSocketSharp;

namespace RalvaLia.DataProviders
{
    public class DratefenStreamingBarsWebsocketClient : DratefenWebsocketClient
    {
        /// <summary>
        /// Stored from each successful status message. Unlike in the quote client, nothing here
        /// sends subscriptions again when a new session id arrives.
        /// </summary>
        private string _sessionID;

        public event EventHandler<StreamingBarUpdateInfo> OnUpdate;
        /// <summary>
        /// Keyed by symbol, so each symbol has at most one interval at a time. Every access locks
        /// on the dictionary itself.
        /// </summary>
        private Dictionary<string, SubscribedBarSymbol> _subscriptions = new Dictionary<string, SubscribedBarSymbol>();

        /// <summary>
        /// A snapshot produced on each read of Bar. Changing it does not change the stored Data.
        /// </summary>
        public class StreamingBarUpdateInfo
        {
            public string Symbol { get; set; }
            public int Interval { get; set; }
            public double Open { get; set; }
            public double High { get; set; }
            public double Low { get; set; }
            public double Close { get; set; }
            public double Volume { get; set; }
            public DateTime Timestamp { get; set; }
        }


        protected class SubscribedBarSymbol 
            : SubscribedSymbol
        {
            public int Interval { get; set; }
            /// <summary>
            /// Missing or blank numeric fields become 0. Timestamp needs both LastUpdateTime and
            /// BarDate; without either of them it stays DateTime.MinValue, so the reported time is
            /// MinValue plus one second.
            /// </summary>
            public StreamingBarUpdateInfo Bar
            {                
                get
                {
                    double open = 0;
                    if (Data.ContainsKey((int)SubscriptionField.BarOpen))
                    {
                        var openObject = Data[(int)SubscriptionField.BarOpen];
                        if (!string.IsNullOrWhiteSpace(openObject.ToString()))
                            open = Convert.ToDouble(openObject, CI);
                    }

                    double high = 0;
                    if (Data.ContainsKey((int)SubscriptionField.BarHigh))
                    {
                        var highObject = Data[(int)SubscriptionField.BarHigh];
                        if (!string.IsNullOrWhiteSpace(highObject.ToString()))
                            high = Convert.ToDouble(highObject, CI);
                    }

                    double low = 0;
                    if (Data.ContainsKey((int)SubscriptionField.BarLow))
                    {
                        var lowObject = Data[(int)SubscriptionField.BarLow];
                        if (!string.IsNullOrWhiteSpace(lowObject.ToString()))
                            low = Convert.ToDouble(lowObject, CI);
                    }

                    double close = 0;
                    if (Data.ContainsKey((int)SubscriptionField.BarClose))
                    {
                        var closeObject = Data[(int)SubscriptionField.BarClose];
                        if (!string.IsNullOrWhiteSpace(closeObject.ToString()))
                            close = Convert.ToDouble(closeObject, CI);
                    }

                    double vol = 0;
                    if (Data.ContainsKey((int)SubscriptionField.BarVol))
                    {
                        var volObject = Data[(int)SubscriptionField.BarVol];
                        if (!string.IsNullOrWhiteSpace(volObject.ToString()))
                            vol = Convert.ToDouble(volObject, CI);
                    }                                        

                    DateTime lastUpdatetime = DateTime.MinValue;
                    if (Data.ContainsKey((int)SubscriptionField.LastUpdateTime) && Data.ContainsKey((int)SubscriptionField.BarDate))
                    {
                        // These casts expect string values. HandleSubscriptionMessage stores both
                        // fields with Convert.ToString when it merges them.
                        var lastUpdatetimeObject = (string)Data[(int)SubscriptionField.LastUpdateTime];
                        var lastDateObject = (string)Data[(int)SubscriptionField.BarDate];   
                        
                        if (!string.IsNullOrWhiteSpace(lastUpdatetimeObject) && !string.IsNullOrWhiteSpace(lastDateObject))
                        {
                            // Parsed with the format provider used for the numbers, joining the
                            // date and the time with a space.
                            lastUpdatetime = DateTime.Parse($"{lastDateObject} {lastUpdatetimeObject}", CI);
                        } 
                    }
                    
                    var streamingBarupdateInfo = new StreamingBarUpdateInfo
                    {
                        Close = close,
                        High = high,
                        Low = low,
                        Open = open,
                        Volume = vol,
                        Symbol = this.Symbol,
                        Interval = this.Interval,
                        // This isn't performing exactly as expected. The bar revevived doesn't match the foma in the plugin, but it's close enough
                        // We add a second because if this is generated at the instant the previously completed bar must have been delivered
                        Timestamp = lastUpdatetime.AddSeconds(1),
                    };

                    return streamingBarupdateInfo;

                }
            }
        }        

        public DratefenStreamingBarsWebsocketClient() { }

        /// <summary>
        /// Same environment switch as the quote client, but with the bar product id. An unknown
        /// token throws before any handler changes.
        /// </summary>
        public void Connect()
        {
            string url = null;
            bool useDefaultCredentials = false;

            string productID = DratefenAuthenticationProvider.BarWebSocketProductID;

            switch (DratefenAuthenticationProvider.WebsocketEnvironment)
            {
                case "PROD":                    
                    url = "wss://bars.example?productid=" + productID;
                    break;
                case "XQ1":
                    useDefaultCredentials = true;
                    url = "wss://bars-uat.example?productid=" + productID;
                    break;
                case "QA1":
                    useDefaultCredentials = true;
                    url = "wss://bars-dev.example?productid=" + productID;
                    break;
                default:
                    throw new ArgumentException("Unknown Environment token: " + DratefenAuthenticationProvider.EnvironmentToken);
            }            

            // Each handler is removed before it is added, so repeated Connect calls, including
            // reconnects from OnClose, leave one handler on each event.
            OnWebSocketOpen -= OnOpen;
            OnWebSocketClose -= OnClose;
            OnWebSocketError -= OnError;
            OnWebSocketMessage -= OnMessage;
            OnWebSocketOpen += OnOpen;
            OnWebSocketClose += OnClose;
            OnWebSocketError += OnError;
            OnWebSocketMessage += OnMessage;

            Connect(url, useDefaultCredentials);
        }

        /// <summary>
        /// The handlers are detached before base.Close, so this close does not run OnClose and
        /// start a reconnect.
        /// </summary>
        public override void Close()
        {
            // TFSMDDS-3743: Make sure event handlers are removed exactly once
            OnWebSocketOpen -= OnOpen;
            OnWebSocketClose -= OnClose;
            OnWebSocketError -= OnError;
            OnWebSocketMessage -= OnMessage;

            base.Close();
        }

        /// <summary>
        /// A symbol has one bar subscription at a time. Subscribing again first sends an
        /// unsubscribe when the count falls to 0 or below, then replaces the entry with a new interval.
        /// </summary>
        public void Subscribe(string symbol, int barInterval)
        {
            // UnSubscribe below takes this same lock again on the same thread. C# locks are
            // reentrant, so this does not deadlock.
            lock (_subscriptions)
            try
            {
                Console.WriteLine(string.Format("streamingbars-{0}-{1}", symbol, barInterval));
                if (_subscriptions.ContainsKey(symbol))
                {
                    // Example: an entry already filled by a response (count 1) drops to 0 and
                    // sends an unsubscribe. An entry created here but not yet filled (count 0)
                    // goes to -1 and also sends one, with no RequestID recorded yet.
                    UnSubscribe(symbol);                    
                }

                // The new entry replaces the old one at once, with an empty Data, count 0 and no
                // RequestID. The first response for the symbol then fills it.
                _subscriptions[symbol] = new SubscribedBarSymbol
                {
                    Data= new Dictionary<int, Object>(),
                    NumberOfSubscriptions = 0,
                    Symbol = symbol,
                    Interval = barInterval,
                };

                // Example: interval 5 gives the command subscribe_5-minute-bar. The interval is
                // not otherwise checked.
                var command = string.Format("subscribe_{0}-minute-bar", barInterval);

                DratefenWebsocketClient.SubscriptionRequest request = new DratefenWebsocketClient.SubscriptionRequest()
                {
                    SessionId = _sessionID,
                    Command = command,
                    Symbol = symbol                    
                };

                // TFSMDDS-3459: Preventing Subscription request with an empty array of fields, since the Real-Time Quotes' service
                // does not know how to interpret an empty array of fields. It drops the whole request even if the SampleResponse
                // for this subscription action does include an empty fields array.                
                string subscriptionSample = JsonConvert.SerializeObject(request);
                
                Send(subscriptionSample);
                
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Same counting rule as the quote client: the request is sent when the count reaches 0,
        /// or falls below it for an entry that Subscribe made and no message has filled yet.
        /// </summary>
        public void UnSubscribe(String symbol)
        {
            lock (_subscriptions)
            try
            {
                if (!_subscriptions.ContainsKey(symbol))
                    return;

                SubscribedBarSymbol subscribedSymbol = _subscriptions[symbol];

                subscribedSymbol.NumberOfSubscriptions -= 1;                                

                if (subscribedSymbol.NumberOfSubscriptions <= 0)
                {
                    DratefenWebsocketClient.UnsubscribeRequest request = new DratefenWebsocketClient.UnsubscribeRequest()
                    {
                        SessionId = _sessionID,
                        Command = "unsubscribe",
                        Request = subscribedSymbol.RequestID,
                        Symbol = symbol
                    };

                    string unsubscriptionSample = JsonConvert.SerializeObject(request);                    
                    Send(unsubscriptionSample);

                    Console.WriteLine("Unsubscribing to " + symbol);
                    
                } else
                    Console.WriteLine("Reduced subscriptions of {0}. {1} connections left.", symbol, subscribedSymbol.NumberOfSubscriptions);
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Every subscribe or command-less response is handled the same way, with no separate
        /// Initial branch. The symbol is read from BarSymbol rather than Symbol.
        /// </summary>
        private async Task HandleSubscriptionMessage(DratefenWebsocketClient.SubscriptionResponse response)
        {
            await Task.Run(() =>
            {
                try
                {
                    var responseData = response.Data.First();

                    var symbol = (string)responseData[(int)SubscriptionField.BarSymbol];

                    SubscribedBarSymbol subscribedBarSymbol = null;
                    lock (_subscriptions)
                    {
                        if (_subscriptions.ContainsKey(symbol))
                            subscribedBarSymbol = _subscriptions[symbol];
                        else
                        {                        
                            // A response for a symbol with no entry, such as one arriving after
                            // its confirmation removed it, creates a new entry at count 1 instead
                            // of being dropped.
                            subscribedBarSymbol = new SubscribedBarSymbol
                            {
                                Data = responseData,
                                RequestID = response.Request,
                                NumberOfSubscriptions = 1,
                                Symbol = symbol
                            };

                            _subscriptions.Add(symbol, subscribedBarSymbol);                        
                            // TFSMDDS-3743: No need to setup a new event handler, as this object will be shared across all new requests
                        }

                        // TFSMDDS-3743: In a disconnection situation the user will need to reconnect/resubscribe
                        if (subscribedBarSymbol.NumberOfSubscriptions == 0)
                        {
                            subscribedBarSymbol.Data = responseData;
                            subscribedBarSymbol.NumberOfSubscriptions = 1;
                            subscribedBarSymbol.RequestID = response.Request;
                        }                        
                    }

                    if (subscribedBarSymbol == null)
                    {
                        Console.WriteLine("No symbole bar subscription found.");
                        return;
                    }

                    // For an entry just created or reset above, Data is responseData itself, so
                    // the merges below write each field back onto the same dictionary.
                    var existingSubscriptionData = subscribedBarSymbol.Data;

                    // TFSMFBRIX-558: Only updating values included as part of the response
                    // "In the 'last' report scenario it means all the bars are exhausted now. So I do not expect bar open 
                    // high low close value for that matched timestamp.“

                    if (responseData.ContainsKey((int)SubscriptionField.BarOpen))
                        lock(existingSubscriptionData)
                            existingSubscriptionData[(int)SubscriptionField.BarOpen] = Convert.ToDouble(responseData[(int)SubscriptionField.BarOpen], CI);

                    if (responseData.ContainsKey((int)SubscriptionField.BarHigh))
                        lock (existingSubscriptionData)
                            existingSubscriptionData[(int)SubscriptionField.BarHigh] = Convert.ToDouble(responseData[(int)SubscriptionField.BarHigh], CI);

                    if (responseData.ContainsKey((int)SubscriptionField.BarLow))
                        lock(existingSubscriptionData)
                            existingSubscriptionData[(int)SubscriptionField.BarLow] = Convert.ToDouble(responseData[(int)SubscriptionField.BarLow], CI);

                    if (responseData.ContainsKey((int)SubscriptionField.BarClose))
                        lock(existingSubscriptionData)
                            existingSubscriptionData[(int)SubscriptionField.BarClose] = Convert.ToDouble(responseData[(int)SubscriptionField.BarClose], CI);

                    if (responseData.ContainsKey((int)SubscriptionField.BarVol))                    
                        lock(existingSubscriptionData)
                            existingSubscriptionData[(int)SubscriptionField.BarVol] = Convert.ToDouble(responseData[(int)SubscriptionField.BarVol], CI);

                    // Times are kept as strings, which matches the string casts in Bar.
                    if (responseData.ContainsKey((int)SubscriptionField.LastUpdateTime))                                            
                        lock(existingSubscriptionData)
                            existingSubscriptionData[(int)SubscriptionField.LastUpdateTime] = Convert.ToString(responseData[(int)SubscriptionField.LastUpdateTime]);

                     
                   if (responseData.ContainsKey((int)SubscriptionField.BarDate))                        
                        lock(existingSubscriptionData)
                            existingSubscriptionData[(int)SubscriptionField.BarDate] = Convert.ToString(responseData[(int)SubscriptionField.BarDate], CI);                    

                    if (responseData.ContainsKey((int)SubscriptionField.LastModifiedDate))
                        lock(existingSubscriptionData)
                            existingSubscriptionData[(int)SubscriptionField.LastModifiedDate] = Convert.ToString(responseData[(int)SubscriptionField.LastModifiedDate]);

                    // Bar is built after the merges and raised for every response, including ones
                    // with no bar prices. Such a response therefore carries the earlier open,
                    // high, low, close and volume.
                    if (OnUpdate != null)
                        OnUpdate(this, subscribedBarSymbol.Bar);
                }
                catch (Exception e)
                {
                    Console.WriteLine("HandleSubscriptionMessage Exception: {0}", e.Message);
                }

            });
        }

        /// <summary>
        /// Status and Symbol are read from the first Data element. On success, the entry is removed
        /// only when its RequestID equals response.Request, so a confirmation whose Request differs
        /// from a newer entry's RequestID leaves that entry in place. Any other status is logged
        /// through the catch.
        /// </summary>
        private async Task HandleUnsubscriptionMessage(DratefenWebsocketClient.SubscriptionResponse response)
        {
            await Task.Run(() =>
            {
                try
                {
                    var responseData = response.Data.First();
                    if ((String)responseData[(int)SubscriptionField.Status] == "success")
                    {
                        // Unsubscribe logic
                        var symbol = (string)responseData[(int)SubscriptionField.Symbol];
                        lock (_subscriptions)
                        {
                            if (_subscriptions.ContainsKey(symbol) && (_subscriptions[symbol].RequestID == response.Request) )
                                _subscriptions.Remove(symbol);                            
                        }
                    }
                    else
                        throw new Exception($"{(String)responseData[(int)SubscriptionField.Status]}. Symbol: {(String)responseData[(int)SubscriptionField.Symbol]}");
                }
                catch (Exception e)
                {
                    Console.WriteLine("HandleUnsubscriptionMessage Exception: {0}", e.Message);
                }

            });
        }

        /// <summary>
        /// Non-text frames are dropped without a log. Status messages only set the session id or
        /// log the error, and are never passed on.
        /// </summary>
        private async void OnMessage(object sender, MessageEventArgs e)
        {
            
            if (!e.IsText)            
                return;

            Console.WriteLine("Bar Message: " + e.Data);
            
            var connectionStatusResponse = JsonConvert.DeserializeObject<DratefenWebsocketClient.ConnectionStatusResponse>(e.Data);
            if (connectionStatusResponse.Status != null)
            {
                if (connectionStatusResponse.IsSuccess)
                    _sessionID = connectionStatusResponse.SessionId;        
                else
                    Console.WriteLine("Bar Websocket: ErrorOnOpen - {0}. {1}", connectionStatusResponse.Status, connectionStatusResponse.Message);

                return;
            }

            var subscriptionResponse = JsonConvert.DeserializeObject<DratefenWebsocketClient.SubscriptionResponse>(e.Data);
            // A null Command is treated like subscribe, as in the quote client, and any other
            // command is ignored.
            if (subscriptionResponse.Command == null || subscriptionResponse.Command == "subscribe")
                await HandleSubscriptionMessage(subscriptionResponse);
            else if (subscriptionResponse.Command == "unsubscribe")
                await HandleUnsubscriptionMessage(subscriptionResponse);

        }
                
        /// <summary>
        /// Only logs. Reconnecting is left to OnClose.
        /// </summary>
        void OnError(object sender, ErrorEventArgs e)
        {
            Console.WriteLine("Bar Websocket: Error");
            Console.WriteLine("Error: " + e.Message);
        }

        /// <summary>
        /// An unclean close calls Connect again. _subscriptions keeps its entries and counts, but
        /// nothing sends their subscriptions on the new connection.
        /// </summary>
        private void OnClose(object sender, CloseEventArgs e)
        {
            Console.WriteLine("Bar Websocket: Closed");
            if (!e.WasClean)
            {
                // TFSMDDS-3743
                Console.WriteLine("Reason: (" + e.Code + ") " + e.Reason);
                Connect();
            }            
        }

        /// <summary>
        /// Only logs. Requests carry a session id only after the status message that follows sets
        /// _sessionID.
        /// </summary>
        private void OnOpen(object sender, EventArgs e)
        {
            Console.WriteLine("Bar Websocket: Open");
        }
    }
}
