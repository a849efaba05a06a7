/*
 * Streams quotes over a websocket. Connect picks an endpoint from the configured environment and
 * wires four handlers onto the base client's events, and each text message then passes through
 * OnMessage. A status message supplies the session id and sends the kept subscriptions again.
 * Other messages are routed by Command to the subscribe or unsubscribe handler, each run on a
 * thread-pool task. The _subscriptions dictionary, locked on itself, maps each symbol to one
 * shared SubscribedQuoteSymbol whose Data is merged with every update and whose Quote property
 * builds what OnUpdate raises; the count kept in that entry decides when Subscribe and UnSubscribe
 * actually send a request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using WebSocketSharp;
using RalvaLia.DataProviders;

namespace RalvaLia.DataProviders
{
    /// <summary>
    /// Uses Connect(url, useDefaultCredentials), Send, Close and the OnWebSocket events it
    /// inherits, adding quote-specific request building and response merging on top.
    /// </summary>
    public class DratefenQuoteWebsocketClient : DratefenWebsocketClient
    {
        /// <summary>
        /// One instance per symbol, shared by all of that symbol's subscribers. Data holds the
        /// latest value of each field keyed by the integer value of SubscriptionField, and
        /// NumberOfSubscriptions and RequestID come from SubscribedSymbol.
        /// </summary>
        protected class SubscribedQuoteSymbol : SubscribedSymbol
        {
            /// <summary>
            /// Static, so the lookup runs once for every instance. FindSystemTimeZoneById throws if
            /// the host has no zone with this id, and that happens when the type is first used.
            /// </summary>
            private static TimeZoneInfo _easternZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");

            // TFSMDDS-3743: Add logic for Volume
            public double LastVolume { get; set; }

            /// <summary>
            /// Built fresh on every read from the current Data, so each caller gets a new Quote
            /// object. A missing field, or one whose text is blank, becomes 0, and numbers are
            /// converted with CI as the format provider.
            /// </summary>
            public Quote Quote
            {                
                get
                {
                    double ask = 0;
                    if (Data.ContainsKey((int)SubscriptionField.Ask))
                    {
                        var askObject = Data[(int)SubscriptionField.Ask];
                        if (!string.IsNullOrWhiteSpace(askObject.ToString()))
                            ask = Convert.ToDouble(askObject, CI);
                    }

                    double bid = 0;
                    if (Data.ContainsKey((int)SubscriptionField.Bid))
                    {
                        var bidObject = Data[(int)SubscriptionField.Bid];
                        if (!string.IsNullOrWhiteSpace(bidObject.ToString()))
                            bid = Convert.ToDouble(bidObject, CI);
                    }

                    double last = 0;
                    if (Data.ContainsKey((int)SubscriptionField.Last))
                    {
                        var lastObject = Data[(int)SubscriptionField.Last];
                        if (!string.IsNullOrWhiteSpace(lastObject.ToString()))
                            last = Convert.ToDouble(lastObject, CI);
                    }

                    double open = 0;
                    if (Data.ContainsKey((int)SubscriptionField.Open))
                    {
                        var openObject = Data[(int)SubscriptionField.Open];
                        if (!string.IsNullOrWhiteSpace(openObject.ToString()))
                            open = Convert.ToDouble(openObject, CI);
                    }

                    double prevClose = 0;
                    if (Data.ContainsKey((int)SubscriptionField.PrevClose))
                    {
                        var prevCloseObject = Data[(int)SubscriptionField.PrevClose];
                        if (!string.IsNullOrWhiteSpace(prevCloseObject.ToString()))
                            prevClose = Convert.ToDouble(prevCloseObject, CI);
                    }

                    // TFSMDDS-3743: Add logic for Volume
                    double vol = 0;
                    if (Data.ContainsKey((int)SubscriptionField.Volume))
                    {
                        var volObject = Data[(int)SubscriptionField.Volume];
                        if (!string.IsNullOrWhiteSpace(volObject.ToString()))
                            vol = Convert.ToDouble(volObject, CI);
                    }

                    // The stored time is treated as UTC and shifted to the eastern zone. With no
                    // LastDateTime stored, the current UTC time is used, so the timestamp is then
                    // the moment the quote is read. Example: 14:30 UTC in January becomes 09:30.
                    DateTime lastDateTime = TimeZoneInfo.ConvertTimeFromUtc( (Data.ContainsKey((int)SubscriptionField.LastDateTime) ? Convert.ToDateTime(Data[(int)SubscriptionField.LastDateTime], CI) : DateTime.UtcNow), _easternZone); // Interval Bar Label only supports Exchange Time

                    Quote quote = new Quote
                    {
                        Price = last,
                        Ask = ask,
                        Bid = bid,
                        Open = open,
                        PreviousClose = prevClose,
                        Size = vol, // TFSMDDS-3743: Add logic for Volume
                        Symbol = Convert.ToString(Data[(int)SubscriptionField.Symbol]),                        
                        TimeStamp = lastDateTime,
                    };

                    return quote;

                }
            }
        }

        /// <summary>
        /// Set by each successful status message and copied into every request. Until the first one
        /// arrives, requests carry a null SessionId.
        /// </summary>
        private string _sessionID;

        /// <summary>
        /// Raised from thread-pool tasks, not from the caller's thread. Initial responses and later
        /// updates both go through the same Quote property.
        /// </summary>
        public event EventHandler<Quote> OnUpdate;
        /// <summary>
        /// Every read and write locks on this dictionary, because the message handlers run on
        /// thread-pool tasks while callers subscribe and unsubscribe from their own threads.
        /// </summary>
        private Dictionary<string, SubscribedQuoteSymbol> _subscriptions = new Dictionary<string, SubscribedQuoteSymbol>();

        public DratefenQuoteWebsocketClient() { }

        /// <summary>
        /// Throws ArgumentException before touching the handlers or the socket when the environment
        /// is not one of the three known tokens. PROD is the only case that leaves
        /// useDefaultCredentials false.
        /// </summary>
        public void Connect()
        {
            string url = null;
            bool useDefaultCredentials = false;

            string productID = DratefenAuthenticationProvider.QuoteWebSocketProductID;

            switch (DratefenAuthenticationProvider.WebsocketEnvironment)
            {
                case "PROD":                    
                    url = "wss://quotes.example?productid=" + productID;
                    break;
                case "XQ1":
                    useDefaultCredentials = true;
                    url = "wss://quotes-uat.example?productid=" + productID;
                    break;
                case "QA1":
                    useDefaultCredentials = true;
                    url = "wss://quotes-dev.example?productid=" + productID;                
                    break;
                default:
                    throw new ArgumentException("Unknown Environment token: " + DratefenAuthenticationProvider.EnvironmentToken);
            }                          

            // TFSMDDS-3743: Make sure event handlers are attached exactly once
            OnWebSocketOpen -= OnOpen;
            OnWebSocketClose -= OnClose;
            OnWebSocketError -= OnError;
            OnWebSocketMessage -= OnMessage;
            // Because each handler is removed before it is added, a repeated Connect call leaves a
            // single handler on each event. This includes the call OnClose makes after an unclean
            // close. Removing a handler that is not attached does nothing.
            OnWebSocketOpen += OnOpen;
            OnWebSocketClose += OnClose;
            OnWebSocketError += OnError;
            OnWebSocketMessage += OnMessage;
            
            // The handlers are attached before connecting, so events raised while the connection
            // opens, including the status message that starts the session, already reach them.
            Connect(url, useDefaultCredentials);
        }
        
        /// <summary>
        /// The handlers are detached before base.Close, so the close event of this deliberate close
        /// reaches no OnClose and cannot start a reconnect. _subscriptions is left untouched.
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
        /// A symbol already in _subscriptions with a count above 0 only gets its count raised; no
        /// request is sent. A symbol's entry is created only when its Initial response arrives. Until
        /// then, and while an entry at count 0 waits for its unsubscribe confirmation, every call
        /// sends another subscribe request.
        /// </summary>
        public void Subscribe(string symbol)
        {
            // The lock covers the count check, the increment and the Send, so concurrent callers
            // for one symbol see each other's changes in order.
            lock (_subscriptions)
            try
            {
                if (_subscriptions.ContainsKey(symbol) && _subscriptions[symbol].NumberOfSubscriptions > 0)
                {                    
                    _subscriptions[symbol].NumberOfSubscriptions += 1;
                    return;                    
                }
         
                // No request id is set here. The id that the server returns in its response is the
                // one HandleSubscriptionMessage stores and UnSubscribe later sends.
                DratefenWebsocketClient.SubscriptionRequest request = new DratefenWebsocketClient.SubscriptionRequest()
                {
                    SessionId = _sessionID,
                    Command = "subscribe",
                    Symbol = symbol,
                };

                // TFSMDDS-3459: Preventing Subscription request with an empty array of fields, since the Real-Time Quotes' service
                // does not know how to interpret an empty array of fields. It drops the whole request even if the SampleResponse
                // for this subscription action does include an empty fields array.                
                string subscriptionSample = JsonConvert.SerializeObject(request);                

                // Send runs while the lock is held, so other Subscribe and UnSubscribe calls, and
                // the handlers' lookups, wait until it returns.
                Send(subscriptionSample);

            }
            catch(Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// An unknown symbol is ignored. Example: at count 2, the first call leaves 1 and only
        /// logs; the second reaches 0 and sends an unsubscribe with the stored RequestID. The entry
        /// stays at 0 until the confirmation removes it. A further call takes the count to -1 and
        /// sends nothing.
        /// </summary>
        public void UnSubscribe(String symbol)
        {
            lock (_subscriptions)
            try
            {
                // TFSMDDS-3743: Decrement subscription and issue Unsubscribe only when Number of subscriptions goes to 0
                if (!_subscriptions.ContainsKey(symbol))                
                    return;                
                    
                SubscribedQuoteSymbol subscribedSymbol = _subscriptions[symbol];
                subscribedSymbol.NumberOfSubscriptions -= 1;

                if (subscribedSymbol.NumberOfSubscriptions == 0)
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
        /// Only the first element of response.Data is used. An Initial response creates or counts
        /// the entry; any other type merges its fields into the entry's Data and raises OnUpdate
        /// with the merged quote. Exceptions are logged and not rethrown, so a bad message never
        /// faults the awaiting OnMessage.
        /// </summary>
        private async Task HandleSubscriptionMessage(DratefenWebsocketClient.SubscriptionResponse response)
        {
            await Task.Run(() =>
            {
                try
                {
                    // First throws InvalidOperationException when Data is empty, and the catch
                    // below logs it.
                    var responseData = response.Data.First();
                    var symbol = (string)responseData[(int)SubscriptionField.Symbol];

                    // The result of this early lookup is used only by the update branch. The
                    // Initial branch looks the entry up again under its own lock.
                    SubscribedQuoteSymbol subscribedQuoteSymbol = null;
                    lock (_subscriptions)
                        if (_subscriptions.ContainsKey(symbol))
                            subscribedQuoteSymbol = _subscriptions[symbol];

                    if (response.Type == ResponseTypes.Initial)
                    {
                        // The first Initial response stores its field set as the base data, with a
                        // count of 1. The RequestID kept here is the one later sent with the
                        // unsubscribe request. The entry is looked up again under the lock, so
                        // of two Initial responses handled at once only the first adds it.
                        lock (_subscriptions)
                        {
                            _subscriptions.TryGetValue(symbol, out subscribedQuoteSymbol);
                            if (subscribedQuoteSymbol == null)
                            {
                                // TFSMDDS-3743: reusing the requestID here.
                                subscribedQuoteSymbol = new SubscribedQuoteSymbol
                                {
                                    Data = responseData,
                                    RequestID = response.Request,
                                    NumberOfSubscriptions = 1
                                };

                                _subscriptions.Add(symbol, subscribedQuoteSymbol);
                                // TFSMDDS-3743: No need to setup a new event handler, as this object will be shared across all new requests
                            }
                            else
                            {
                                // TFSMDDS-3743: Already subscribed, second connection to stream quotes
                                subscribedQuoteSymbol.NumberOfSubscriptions += 1;
                            }
                        }

                        if (OnUpdate != null)
                        {
                            // When an Initial response only raised the count of an existing entry,
                            // this quote comes from the stored Data, not from this response's
                            // fields.
                            var quote = subscribedQuoteSymbol.Quote;
                            if (quote != null)
                                OnUpdate(this, quote);
                        }
                    }
                    else
                    {
                        // An update for a symbol with no entry, such as one that arrives after the
                        // unsubscribe confirmation removed it, is logged and dropped.
                        if (subscribedQuoteSymbol == null)
                        {
                            Console.WriteLine("No symbole quote subscription found.");
                            return;
                        }

                        // The lock on Data keeps the merges for one symbol in sequence. It is the
                        // same dictionary that the Quote property reads from.
                        var existingSubscriptionData = subscribedQuoteSymbol.Data;

                        // TFSMDDS-3743: Modify previous data and send to the client the merged information
                        lock (existingSubscriptionData)
                        {
                            if (responseData.ContainsKey((int)SubscriptionField.Last))
                            {
                                Console.WriteLine("Last: {0:N2}", responseData[(int)SubscriptionField.Last]);
                                // Stored as a double, which Quote then converts directly. A value
                                // that cannot be converted throws, and the catch drops the rest of
                                // this update while the fields already merged stay in place.
                                existingSubscriptionData[(int)SubscriptionField.Last] = Convert.ToDouble(responseData[(int)SubscriptionField.Last], CI);
                            }                                

                            // Volume is written on every update: the new value, the remembered
                            // LastVolume when a ClosePrice arrives without volume, or 0 otherwise.
                            // Example: volume 1200, then an update with only Last gives 0, then
                            // one with ClosePrice gives 1200 again.
                            if (responseData.ContainsKey((int)SubscriptionField.Volume))
                            {
                                Console.WriteLine("New Volume: {0:N2}", responseData[(int)SubscriptionField.Volume]);
                                lock(subscribedQuoteSymbol)
                                    subscribedQuoteSymbol.LastVolume = Convert.ToDouble(responseData[(int)SubscriptionField.Volume], CI);

                                existingSubscriptionData[(int)SubscriptionField.Volume] = subscribedQuoteSymbol.LastVolume;
                            } else if (responseData.ContainsKey((int)SubscriptionField.ClosePrice))
                            {
                                // TFSMDDS-3743: If closing price is included it means trading day has ended so far, and repeat the last volume
                                Console.WriteLine("Old Volume: {0:N2}", subscribedQuoteSymbol.LastVolume);
                                existingSubscriptionData[(int)SubscriptionField.Volume] = subscribedQuoteSymbol.LastVolume;
                            } else
                            {
                                // TFSMDDS-3743: There is no data about volume. Report 0.                                 
                                existingSubscriptionData[(int)SubscriptionField.Volume] = 0;
                            }

                            if (responseData.ContainsKey((int)SubscriptionField.Ask))
                            {
                                Console.WriteLine("Ask: {0:N2}", responseData[(int)SubscriptionField.Ask]);
                                existingSubscriptionData[(int)SubscriptionField.Ask] = Convert.ToDouble(responseData[(int)SubscriptionField.Ask], CI);
                            }                                

                            if (responseData.ContainsKey((int)SubscriptionField.Bid))
                            {
                                Console.WriteLine("Bid: {0:N2}", responseData[(int)SubscriptionField.Bid]);
                                existingSubscriptionData[(int)SubscriptionField.Bid] = Convert.ToDouble(responseData[(int)SubscriptionField.Bid], CI);
                            }                                

                            if (responseData.ContainsKey((int)SubscriptionField.Open))                            
                                existingSubscriptionData[(int)SubscriptionField.Open] = Convert.ToDouble(responseData[(int)SubscriptionField.Open], CI);

                            if (responseData.ContainsKey((int)SubscriptionField.PrevClose))                            
                                existingSubscriptionData[(int)SubscriptionField.PrevClose] = Convert.ToDouble(responseData[(int)SubscriptionField.PrevClose], CI);                            

                            // A LastDateTime in the response always wins. Otherwise a TradeDate is
                            // stored as LastDateTime only when it is later than the current quote
                            // time.
                            if (responseData.ContainsKey((int)SubscriptionField.LastDateTime))                            
                                existingSubscriptionData[(int)SubscriptionField.LastDateTime] = Convert.ToDateTime(responseData[(int)SubscriptionField.LastDateTime], CI);                            
                            else if (responseData.ContainsKey((int)SubscriptionField.TradeDate))
                            {
                                var tradeDate = Convert.ToDateTime(responseData[(int)SubscriptionField.TradeDate], CI);

                                // TimeStamp here is the eastern-zone time built from the stored
                                // LastDateTime, or from the current time when none is stored. The
                                // parsed TradeDate is compared with it as it stands.
                                if (tradeDate > subscribedQuoteSymbol.Quote.TimeStamp)
                                {
                                    existingSubscriptionData[(int)SubscriptionField.LastDateTime] = tradeDate;
                                }                                    
                            }                

                            // Raised while the Data lock is held, so the handler receives a quote
                            // that matches the state just merged, and the next merge for this
                            // symbol waits until the handler returns.
                            if (OnUpdate != null)
                            {
                                var quote = subscribedQuoteSymbol.Quote;
                                if (quote != null)
                                    OnUpdate(this, quote);
                            }
                        }                            
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("HandleSubscriptionMessage Exception: {0}", e.Message);
                }

            });
        }

        /// <summary>
        /// On a success status, the symbol's entry is removed by symbol alone, whatever its count
        /// and without comparing RequestID. Any other status throws, and the catch logs it together
        /// with the symbol.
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
                            if (_subscriptions.ContainsKey(symbol))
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
        /// Every text message is parsed first as a connection status. A non-null Status marks it as
        /// a status message, and a successful one supplies the session id used by later requests and
        /// asks again for each subscription kept from an earlier connection.
        /// </summary>
        private async void OnMessage(object sender, MessageEventArgs e)
        {
     
            // Binary frames are logged and otherwise ignored.
            if (!e.IsText)
            {
                Console.WriteLine("Quote No Text Message");
                return;
            }

            Console.WriteLine("Quote {0}: {1}", System.DateTime.Now.ToString("HH:mm:ss"), e.Data);           
            var connectionStatusResponse = JsonConvert.DeserializeObject<DratefenWebsocketClient.ConnectionStatusResponse>(e.Data);
            if (connectionStatusResponse.Status != null) {
                if (connectionStatusResponse.IsSuccess)
                {
                    _sessionID = connectionStatusResponse.SessionId;

                    // The kept entries are dropped and each subscription is sent again, so their
                    // Initial responses rebuild the entries with the same counts.
                    Dictionary<string, SubscribedQuoteSymbol> keptSubscriptions;
                    lock (_subscriptions)
                    {
                        // The entries are copied under the lock, and Subscribe is called on the
                        // copy; with the dictionary cleared, each call finds no entry and sends a
                        // request. Example: a kept entry at count 3 sends three requests, and
                        // their Initial replies recreate it at 1 and then raise it to 3.
                        keptSubscriptions = new Dictionary<string, SubscribedQuoteSymbol>(_subscriptions);
                        _subscriptions.Clear();
                    }
                    foreach (var keptSubscription in keptSubscriptions)
                        for (int i = 0; i < keptSubscription.Value.NumberOfSubscriptions; i++)
                            Subscribe(keptSubscription.Key);
                }
                else
                    Console.WriteLine("Quote Websocket: ErrorOnOpen - {0}. {1}", connectionStatusResponse.Status, connectionStatusResponse.Message);

                return;
            }

            var subscriptionResponse = JsonConvert.DeserializeObject<DratefenWebsocketClient.SubscriptionResponse>(e.Data);
            // A null Command is treated like subscribe, so streaming updates without a command
            // reach the subscribe handler. Messages with any other command are ignored.
            if (subscriptionResponse.Command == "subscribe" || subscriptionResponse.Command == null)
                await HandleSubscriptionMessage(subscriptionResponse);
            else if (subscriptionResponse.Command == "unsubscribe")            
                await HandleUnsubscriptionMessage(subscriptionResponse);
            
        }
        
        /// <summary>
        /// Only logs. Reconnecting happens in OnClose, not here.
        /// </summary>
        void OnError(object sender, ErrorEventArgs e)
        {
            Console.WriteLine("Quote Websocket: Error");
            Console.WriteLine("Error: " + e.Message);
        }

        /// <summary>
        /// Only an unclean close reconnects. Subscriptions are not sent again here; _subscriptions
        /// keeps its entries and counts until the new connection's status message sends them again.
        /// </summary>
        private void OnClose(object sender, CloseEventArgs e)
        {
            Console.WriteLine("Quote Websocket: Closed");
            if (!e.WasClean)
            {
                // TFSMDDS-3743
                Console.WriteLine("Reason: (" + e.Code + ") " + e.Reason);
                // Connect reattaches the same handlers without duplicating them. It throws
                // ArgumentException from inside this close event if the environment token is
                // unknown.
                Connect();
            }
        }

        /// <summary>
        /// Only logs. Requests carry no session id until the status message that follows sets
        /// _sessionID.
        /// </summary>
        private void OnOpen(object sender, EventArgs e)
        {
            Console.WriteLine("Quote Websocket: Open");
        }
    }
}
