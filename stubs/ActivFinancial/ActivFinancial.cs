// Stands in for the ACTIV Financial ContentGateway / Middleware .NET API: only the types and
// members the streaming provider (DratefenACTIVStreamingProvider) calls. Connecting and
// subscribing raise the callbacks the real API raises, in its order, on the application thread.
// Prices come from the quote service over HTTP (the same service the history client calls),
// reached through the normal web request path, so the http_proxy setting applies.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Xml;
using ActivFinancial.ContentPlatform.ContentGatewayApi.ClientCallbacks;
using ActivFinancial.ContentPlatform.ContentGatewayApi.Common;
using ActivFinancial.ContentPlatform.ContentGatewayApi.Reconnects;
using ActivFinancial.ContentPlatform.ContentGatewayApi.RequestParameters;
using ActivFinancial.Middleware;
using ActivFinancial.Middleware.ActivBase;
using ActivFinancial.Middleware.FieldTypes;
using ActivFinancial.Middleware.Misc;
using SysDateTime = System.DateTime;
using GetEqualParams = ActivFinancial.ContentPlatform.ContentGatewayApi.GetEqual;

namespace ActivFinancial.Middleware
{
	public enum StatusCode
	{
		StatusCodeSuccess,
		StatusCodeFailure,
		StatusCodeResolvingHost,
		StatusCodeServerInitializing,
		StatusCodeServerMaxConnections
	}

	public class MiddlewareException : Exception
	{
		public MiddlewareException(StatusCode statusCode) : base(statusCode.ToString())
		{
			StatusCode = statusCode;
		}

		public StatusCode StatusCode { get; private set; }
	}

	/// <summary>
	/// A message as it arrives from the gateway; the Deserialize helpers read it.
	/// </summary>
	public class HeapMessage
	{
		internal HeapMessage(object content)
		{
			Content = content;
		}

		internal object Content { get; private set; }
	}
}

namespace ActivFinancial.Middleware.Application
{
	public class Settings
	{
	}
}

namespace ActivFinancial.Middleware.ActivBase
{
	/// <summary>
	/// Runs the callbacks of its clients, one at a time, on its own thread.
	/// </summary>
	public class ActivApplication
	{
		private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
		private Thread _thread;

		public ActivApplication(ActivFinancial.Middleware.Application.Settings settings)
		{
		}

		public void StartThread()
		{
			if (_thread != null)
				return;
			_thread = new Thread(() => { foreach (Action a in _queue.GetConsumingEnumerable()) a(); });
			_thread.IsBackground = true;
			_thread.Name = "ActivApplication";
			_thread.Start();
		}

		internal void Post(Action a)
		{
			_queue.Add(a);
		}
	}
}

namespace ActivFinancial.Middleware.Service
{
	public class ServiceAccessPoint
	{
		public string Url { get; set; }
	}

	public class ServiceInstance
	{
		public ServiceInstance(string serviceId, string url, string environment)
		{
			ServiceAccessPointList = new List<ServiceAccessPoint> { new ServiceAccessPoint { Url = url } };
		}

		public IList<ServiceAccessPoint> ServiceAccessPointList { get; private set; }
	}
}

namespace ActivFinancial.Middleware.System
{
	public enum PlatformType
	{
		Windows,
		Linux
	}

	public class SystemInfo
	{
		public string SystemName { get; set; }
		public int MemoryModel { get; set; }
		public SysDateTime UtcStartupDateTime { get; set; }
		public string MiddlewareVersion { get; set; }
		public string MiddlewareDate { get; set; }
		public string BoostVersion { get; set; }
		public long UpTimeSeconds { get; set; }
		public string ComputerName { get; set; }
		public string OsName { get; set; }
		public string SchedulerInfo { get; set; }
		public int NumberOfProcessorCores { get; set; }
		public int NumberOfProcessorThreads { get; set; }
		public int NumberOfProcessorPackages { get; set; }
		public IList<string> ProcessorInfoList { get; set; }
		public long PhysicalMemory { get; set; }
		public long FreeMemory { get; set; }
		public PlatformType PlatformType { get; set; }
		public long MiddlewareVersionValue { get; set; }
		public long WindowsDpcProcessorAffinityMask { get; set; }

		public static long MakeVersionValue(long major, long minor, long build, long revision)
		{
			return ((major * 1000 + minor) * 1000 + build) * 1000 + revision;
		}
	}
}

namespace ActivFinancial.Middleware.Misc
{
	public static class EnumDescription
	{
		public static string GetDescription(Enum value)
		{
			return value.ToString();
		}
	}
}

namespace ActivFinancial.Middleware.FieldTypes
{
	public enum FieldTypeEnum
	{
		RationalId,
		TRationalId,
		TimeId,
		BinaryStringId,
		DateTimeId
	}

	/// <summary>
	/// The value of a field.
	/// </summary>
	public abstract class FieldType
	{
		public abstract FieldTypeEnum Type { get; }
	}

	public class Rational : FieldType
	{
		public Rational(double value)
		{
			Double = value;
		}

		public double Double { get; private set; }

		public override FieldTypeEnum Type
		{
			get { return FieldTypeEnum.RationalId; }
		}

		public override string ToString()
		{
			return Double.ToString();
		}
	}

	/// <summary>
	/// A price with a trend; only the price is kept here.
	/// </summary>
	public class TRational : FieldType
	{
		public TRational(double value)
		{
			Value = new Rational(value);
		}

		public Rational Value { get; private set; }

		public override FieldTypeEnum Type
		{
			get { return FieldTypeEnum.TRationalId; }
		}

		public override string ToString()
		{
			return Value.ToString();
		}
	}

	public class BinaryString : FieldType
	{
		private readonly string _value;

		public BinaryString(string value)
		{
			_value = value;
		}

		public override FieldTypeEnum Type
		{
			get { return FieldTypeEnum.BinaryStringId; }
		}

		public string ToString(bool quoted)
		{
			return quoted ? "\"" + _value + "\"" : _value;
		}

		public override string ToString()
		{
			return _value;
		}
	}

	/// <summary>
	/// A time of day: seconds since midnight and nanoseconds.
	/// </summary>
	public class Time : FieldType
	{
		private readonly TimeSpan _time;

		public Time(long seconds, long nanoseconds)
		{
			_time = TimeSpan.FromSeconds(seconds % 86400) + TimeSpan.FromTicks(nanoseconds / 100);
		}

		public override FieldTypeEnum Type
		{
			get { return FieldTypeEnum.TimeId; }
		}

		public override string ToString()
		{
			return _time.ToString(@"hh\:mm\:ss");
		}
	}

	public class DateTime : FieldType
	{
		private readonly SysDateTime _value;

		public DateTime(SysDateTime value)
		{
			_value = value;
		}

		public override FieldTypeEnum Type
		{
			get { return FieldTypeEnum.DateTimeId; }
		}

		/// <summary>
		/// Seconds reduced to a time of day.
		/// </summary>
		public static long GetJulianTime(long seconds)
		{
			return seconds % 86400;
		}

		public override string ToString()
		{
			return _value.ToString("s", CultureInfo.InvariantCulture);
		}
	}
}

namespace ActivFinancial.ContentPlatform.ContentGatewayApi.Reconnects
{
	public interface IReconnectPolicy
	{
		bool OnBreak();
		void OnConnect();
		bool OnConnectFailed(StatusCode statusCode);
		ContentGatewayApi.ConnectParameters ReconnectParameters { get; }
		string CurrentUrl { get; }
		int BreakReconnectTimeout { get; }
		int ConnectFailedReconnectTimeout { get; }
	}
}

namespace ActivFinancial.ContentPlatform.ContentGatewayApi.ClientCallbacks
{
	public class CommunicationCallbackAdapter
	{
		public virtual void OnConnect()
		{
		}

		public virtual void OnConnectFailed(StatusCode statusCode)
		{
		}

		public virtual void OnBreak()
		{
		}

		public virtual void OnDisconnect()
		{
		}
	}

	public class RealtimeResponsesCallbackAdapter
	{
		public virtual void OnGetEqualResponse(HeapMessage response)
		{
		}

		public virtual void OnRecordUpdate(HeapMessage update)
		{
		}
	}

	public class HeartbeatCallbackAdapter
	{
		public virtual void OnHeartbeat(ActivFinancial.Middleware.FieldTypes.DateTime dateTime)
		{
		}
	}
}

namespace ActivFinancial.ContentPlatform.ContentGatewayApi.RequestParameters
{
	public class SubscribeParameters
	{
		public enum TypeEnum
		{
			None,
			All
		}

		public TypeEnum Type { get; set; }
	}
}

namespace ActivFinancial.ContentPlatform.ContentGatewayApi.Common
{
	public class SymbolId
	{
		public SymbolId()
		{
		}

		public SymbolId(string symbol)
		{
			Symbol = symbol;
		}

		public string Symbol { get; set; }
	}

	public class RequestId
	{
		public static RequestId GenerateEmptyRequestId()
		{
			return new RequestId();
		}
	}

	public class RequestBlock
	{
		[Flags]
		public enum FlagsEnum
		{
			None = 0,
			Subscribe = 1
		}

		public RequestBlock()
		{
			FieldIdList = new List<int>();
		}

		public List<int> FieldIdList { get; private set; }
		public FlagsEnum Flags { get; set; }
		public int RelationshipId { get; set; }
	}

	/// <summary>
	/// The fields of a record, as sent.
	/// </summary>
	public class FieldData
	{
		internal readonly List<FieldListValidator.Field> Fields = new List<FieldListValidator.Field>();
	}

	public class ResponseBlock
	{
		public SymbolId RequestedKey { get; internal set; }
		public SymbolId ResponseKey { get; internal set; }
		public SymbolId ResolvedKey { get; internal set; }
		public FieldData FieldData { get; internal set; }

		/// <summary>
		/// 0 when the symbol was found, 1 when it is not known.
		/// </summary>
		public byte Status { get; internal set; }

		public bool IsValidResponse()
		{
			return Status == 0;
		}

		public static string StatusToString(byte status)
		{
			return status == 0 ? "success" : "not found";
		}
	}

	public class RecordUpdate
	{
		public RecordUpdate()
		{
			SymbolId = new SymbolId();
		}

		public SymbolId SymbolId { get; internal set; }
		public ContentGatewayApi.Consts.EventTypeEnum EventType { get; internal set; }
		public FieldData FieldData { get; internal set; }
	}

	public static class RecordUpdateHelper
	{
		public static StatusCode Deserialize(ContentGatewayApi.ContentGatewayClient client, HeapMessage message, RecordUpdate recordUpdate)
		{
			RecordUpdate sent = message.Content as RecordUpdate;
			if (sent == null)
				return StatusCode.StatusCodeFailure;
			recordUpdate.SymbolId = sent.SymbolId;
			recordUpdate.EventType = sent.EventType;
			recordUpdate.FieldData = sent.FieldData;
			return StatusCode.StatusCodeSuccess;
		}
	}

	public class UniversalFieldHelper
	{
		public string Name { get; internal set; }
	}

	/// <summary>
	/// Walks the fields of a record.
	/// </summary>
	public class FieldListValidator : IEnumerable<FieldListValidator.Field>
	{
		private List<Field> _fields = new List<Field>();

		public class Field
		{
			public int FieldId { get; internal set; }

			/// <summary>
			/// 0 when the field has a value, 1 when it has none.
			/// </summary>
			public byte FieldStatus { get; internal set; }

			/// <summary>
			/// Bit 0 set: the value does not come from a trade in the market.
			/// </summary>
			public int Rules { get; internal set; }

			public FieldType FieldType { get; internal set; }

			public StatusCode GetActivFieldType<T>(byte fieldType, out T value) where T : class
			{
				value = FieldType as T;
				return value == null ? StatusCode.StatusCodeFailure : StatusCode.StatusCodeSuccess;
			}
		}

		public void Initialize(FieldData fieldData)
		{
			_fields = fieldData == null ? new List<Field>() : fieldData.Fields;
		}

		public Field GetField(int fieldId)
		{
			return _fields.Find(f => f.FieldId == fieldId);
		}

		public IEnumerator<Field> GetEnumerator()
		{
			return _fields.GetEnumerator();
		}

		global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

namespace ActivFinancial.ContentPlatform.ContentGatewayApi.GetEqual
{
	public class RequestParameters
	{
		public RequestParameters()
		{
			SymbolId = new SymbolId();
			SubscribeParameters = new SubscribeParameters();
			RequestBlockList = new List<RequestBlock>();
		}

		public SymbolId SymbolId { get; set; }
		public SubscribeParameters SubscribeParameters { get; set; }
		public IList<RequestBlock> RequestBlockList { get; set; }
	}

	public class ResponseParameters
	{
		public ResponseParameters()
		{
			ResponseBlockList = new List<ResponseBlock>();
		}

		public IList<ResponseBlock> ResponseBlockList { get; internal set; }
		public long SubscriptionCookie { get; internal set; }
	}
}

namespace ActivFinancial.ContentPlatform.ContentGatewayApi
{
	public enum StateEnum
	{
		Closed,
		Connecting,
		Connected
	}

	public enum UniversalFieldID
	{
		PrimaryLast = 1,
		NetChange,
		CumulativeVolume,
		PrimaryLastTime,
		PrimaryLastDate,
		TradeLastSize,
		PrimaryOpen,
		PrimaryOpenTime,
		PrimaryOpenDate,
		PrimaryClose,
		EntityType,
		NetChangeTime,
		Volume1,
		QuoteLastTime,
		BidPrice,
		PrimaryBid,
		OfferPrice,
		PrimaryOffer,
		TradeIndicator
	}

	public static class Consts
	{
		public enum EventTypeEnum
		{
			EventIdNone,
			EventIdInvalidSymbol,
			EventIdExchangeClose,
			EventIdMarketVolume,
			EventIdForceReset
		}

		public enum EntityTypeEnum
		{
			IndexType = 1,
			FutureType = 2
		}
	}

	[Flags]
	public enum LogonFlagsEnum
	{
		None = 0,
		Session = 1
	}

	public enum ProxyAutoConfigure
	{
		none,
		detect
	}

	public class ProxyConnectionParameters
	{
		public ProxyAutoConfigure ProxyAutoConfigure { get; set; }
	}

	public class ConnectParameters
	{
		public ConnectParameters()
		{
			ProxyConnectionParameters = new ProxyConnectionParameters();
		}

		public string ServiceId { get; set; }
		public string Url { get; set; }

		/// <summary>
		/// With LogonFlagsEnum.Session, the session id of the brokerage login.
		/// </summary>
		public string UserId { get; set; }
		public LogonFlagsEnum LogonFlags { get; set; }
		public ProxyConnectionParameters ProxyConnectionParameters { get; private set; }
	}

	public enum ConflationType
	{
		None,
		Quote,
		Trade
	}

	public class ConflationInfo
	{
		public IList<ConflationType> ConflationTypeList { get; } = new List<ConflationType>();
		public IList<int> ConflationIntervalList { get; } = new List<int>();
		public bool IsDynamicConflationAvailable { get; set; }
		public IDictionary<byte, IDictionary<int, int>> FeedConflationIntervalMap { get; } = new Dictionary<byte, IDictionary<int, int>>();
	}

	public class ContentGatewayInfo
	{
		public string Version { get; set; }
		public ActivFinancial.Middleware.System.SystemInfo SystemInfo { get; } = new ActivFinancial.Middleware.System.SystemInfo { ProcessorInfoList = new List<string> { "" } };
		public bool IsHistoryServiceAvailable { get; set; }
		public bool IsSymbolDirectoryServiceAvailable { get; set; }
		public bool IsNewsServerServiceAvailable { get; set; }
		public IList<byte> PermissionLevelList { get; } = new List<byte>();
		public ConflationInfo ConflationInfo { get; } = new ConflationInfo();
	}

	/// <summary>
	/// A connection to the content gateway. Once connected it answers each posted GetEqual
	/// request with OnGetEqualResponse, then, every UpdateInterval, sends OnRecordUpdate for each
	/// subscription whose data changed, and OnHeartbeat every fifth time.
	/// </summary>
	public class ContentGatewayClient
	{
		internal const int UpdateInterval = 2000;
		private const string QuoteUrl = "https://fastquote.contoso.example/service/quote/full?productid=wealth&symbols=";
		private static long _lastCookie;
		private readonly Dictionary<long, Subscription> _subscriptions = new Dictionary<long, Subscription>();
		private Timer _timer;
		private int _ticks;

		public ContentGatewayClient(ActivApplication application)
		{
			Application = application;
		}

		public ActivApplication Application { get; private set; }
		public StateEnum State { get; private set; }
		public RealtimeResponsesCallbackAdapter RealtimeResponsesCallback { get; set; }
		public CommunicationCallbackAdapter CommunicationCallback { get; set; }
		public HeartbeatCallbackAdapter HeartbeatCallback { get; set; }
		public IReconnectPolicy ReconnectPolicy { get; set; }

		/// <summary>
		/// Starts connecting; OnConnect, or OnConnectFailed when there is no session id, follows.
		/// </summary>
		public StatusCode Connect(ConnectParameters parameters, int timeout)
		{
			if (State != StateEnum.Closed)
				return StatusCode.StatusCodeSuccess;
			State = StateEnum.Connecting;
			Application.Post(() =>
			{
				if (State != StateEnum.Connecting)
					return;
				if (string.IsNullOrEmpty(parameters.UserId))
				{
					State = StateEnum.Closed;
					if (CommunicationCallback != null)
						CommunicationCallback.OnConnectFailed(StatusCode.StatusCodeFailure);
					return;
				}
				State = StateEnum.Connected;
				if (ReconnectPolicy != null)
					ReconnectPolicy.OnConnect();
				if (CommunicationCallback != null)
					CommunicationCallback.OnConnect();
				_timer = new Timer(_ => Application.Post(Tick), null, UpdateInterval, UpdateInterval);
			});
			return StatusCode.StatusCodeSuccess;
		}

		public void Disconnect()
		{
			if (State == StateEnum.Closed)
				return;
			State = StateEnum.Closed;
			if (_timer != null)
				_timer.Dispose();
			lock (_subscriptions)
				_subscriptions.Clear();
			Application.Post(() => { if (CommunicationCallback != null) CommunicationCallback.OnDisconnect(); });
		}

		public StatusCode Unsubscribe(long subscriptionCookie, IList<SymbolId> symbols)
		{
			lock (_subscriptions)
				return _subscriptions.Remove(subscriptionCookie) ? StatusCode.StatusCodeSuccess : StatusCode.StatusCodeFailure;
		}

		public StatusCode GetContentGatewayInfo(ContentGatewayInfo info)
		{
			info.Version = "stand-in";
			info.SystemInfo.SystemName = "ContentGateway stand-in";
			return StatusCode.StatusCodeSuccess;
		}

		public static bool IsValidResponse(HeapMessage response)
		{
			return response != null && response.Content is GetEqualParams.ResponseParameters;
		}

		private void Respond(string symbol, List<int> fieldIds, bool subscribe)
		{
			if (State != StateEnum.Connected)
				return;
			Subscription sub = new Subscription(symbol, fieldIds);
			StockQuote quote = FetchQuote(sub.Root);
			GetEqualParams.ResponseParameters response = new GetEqualParams.ResponseParameters();
			response.ResponseBlockList.Add(new ResponseBlock
			{
				RequestedKey = new SymbolId(symbol),
				ResponseKey = new SymbolId(symbol),
				ResolvedKey = new SymbolId(symbol),
				Status = (byte)(quote == null ? 1 : 0),
				FieldData = quote == null ? new FieldData() : sub.Snapshot(quote)
			});
			if (quote != null && subscribe)
			{
				response.SubscriptionCookie = Interlocked.Increment(ref _lastCookie);
				lock (_subscriptions)
					_subscriptions[response.SubscriptionCookie] = sub;
			}
			if (RealtimeResponsesCallback != null)
				RealtimeResponsesCallback.OnGetEqualResponse(new HeapMessage(response));
		}

		private void Tick()
		{
			if (State != StateEnum.Connected)
				return;
			List<Subscription> subs;
			lock (_subscriptions)
				subs = new List<Subscription>(_subscriptions.Values);
			foreach (Subscription sub in subs)
			{
				StockQuote quote = FetchQuote(sub.Root);
				RecordUpdate update = quote == null ? null : sub.Update(quote);
				if (update != null && RealtimeResponsesCallback != null)
					RealtimeResponsesCallback.OnRecordUpdate(new HeapMessage(update));
			}
			if (++_ticks % 5 == 0 && HeartbeatCallback != null)
				HeartbeatCallback.OnHeartbeat(new ActivFinancial.Middleware.FieldTypes.DateTime(SysDateTime.UtcNow));
		}

		/// <summary>
		/// The symbol's delayed quote from the quote service; null when it has none.
		/// </summary>
		private static StockQuote FetchQuote(string symbol)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(QuoteUrl + Uri.EscapeDataString(symbol));
				XmlDocument xml = new XmlDocument();
				using (WebResponse response = request.GetResponse())
					xml.Load(response.GetResponseStream());
				XmlNode root = xml.SelectSingleNode("QUOTE/SYMBOL_RESPONSE");
				if (root.SelectSingleNode("STATUS/ERROR_CODE").InnerText.Trim() != "0")
					return null;
				XmlNode data = root.SelectSingleNode("QUOTE_DATA");
				Func<string, string> text = name => data.SelectSingleNode(name).InnerText.Trim();
				Func<string, double> number = name => double.Parse(text(name), CultureInfo.InvariantCulture);
				return new StockQuote
				{
					Last = number("LAST_PRICE"),
					Bid = number("BID_PRICE"),
					Ask = number("ASK_PRICE"),
					PreviousClose = number("PREVIOUS_CLOSE"),
					Time = SysDateTime.ParseExact(text("LAST_DATE") + " " + text("LAST_TIME"), "MM/dd/yyyy h:mm:sstt", CultureInfo.InvariantCulture)
				};
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static class Equal
		{
			public static StatusCode PostRequest(ContentGatewayClient client, RequestId requestId, GetEqualParams.RequestParameters parameters)
			{
				if (client.State != StateEnum.Connected)
					return StatusCode.StatusCodeFailure;
				List<int> fieldIds = new List<int>();
				bool subscribe = false;
				foreach (RequestBlock block in parameters.RequestBlockList)
				{
					fieldIds.AddRange(block.FieldIdList);
					subscribe |= (block.Flags & RequestBlock.FlagsEnum.Subscribe) != 0;
				}
				string symbol = parameters.SymbolId.Symbol;
				client.Application.Post(() => client.Respond(symbol, fieldIds, subscribe));
				return StatusCode.StatusCodeSuccess;
			}

			public static StatusCode Deserialize(ContentGatewayClient client, HeapMessage response, GetEqualParams.ResponseParameters responseParameters)
			{
				GetEqualParams.ResponseParameters sent = response.Content as GetEqualParams.ResponseParameters;
				if (sent == null)
					return StatusCode.StatusCodeFailure;
				responseParameters.ResponseBlockList = sent.ResponseBlockList;
				responseParameters.SubscriptionCookie = sent.SubscriptionCookie;
				return StatusCode.StatusCodeSuccess;
			}
		}

		public static class MetaData
		{
			private static readonly string[] BarFieldNames = { "BarVolume", "BarClose", "BarOpen", "BarHigh", "BarLow", "BarStartTime", "BarEndTime", "BarDate" };

			/// <summary>
			/// The field's name, "Bid" and "Ask" for the bid and offer prices; null if unknown.
			/// </summary>
			public static UniversalFieldHelper GetUniversalFieldHelper(ContentGatewayClient client, int fieldId)
			{
				string name = null;
				if (fieldId == (int)UniversalFieldID.BidPrice)
					name = "Bid";
				else if (fieldId == (int)UniversalFieldID.OfferPrice)
					name = "Ask";
				else if (Enum.IsDefined(typeof(UniversalFieldID), fieldId))
					name = ((UniversalFieldID)fieldId).ToString();
				else if (fieldId >= Subscription.BarFirstField && fieldId < Subscription.BarFirstField + BarFieldNames.Length)
					name = BarFieldNames[fieldId - Subscription.BarFirstField];
				return name == null ? null : new UniversalFieldHelper { Name = name };
			}
		}
	}

	internal class StockQuote
	{
		public double Last, Bid, Ask, PreviousClose;
		public SysDateTime Time;
	}

	/// <summary>
	/// A requested symbol: "@_" + symbol for quotes, symbol + "_" + minutes for bars, with the
	/// fields asked for. Bars are built from the quotes' prices in the quotes' (market) time.
	/// </summary>
	internal class Subscription
	{
		public const int BarFirstField = 5497;
		private readonly string _symbol;
		private readonly List<int> _fieldIds;
		private readonly int _barInterval;
		private bool _barSent;
		private double _last, _open, _high, _low;
		private SysDateTime _time, _barStart;

		public Subscription(string symbol, List<int> fieldIds)
		{
			_symbol = symbol;
			_fieldIds = fieldIds;
			int sep = symbol.LastIndexOf('_');
			if (symbol.StartsWith("@_"))
				Root = symbol.Substring(2);
			else if (sep > 0 && int.TryParse(symbol.Substring(sep + 1), out _barInterval))
				Root = symbol.Substring(0, sep);
			else
				Root = symbol;
		}

		public string Root { get; private set; }

		public FieldData Snapshot(StockQuote q)
		{
			Take(q);
			return Fields(_fieldIds, q);
		}

		/// <summary>
		/// The update for a new quote, or null when nothing changed. Trades come as market
		/// volume events with the trade's time and net change; bars as events of no type, the
		/// first one right after subscribing with the bar as it stands.
		/// </summary>
		public RecordUpdate Update(StockQuote q)
		{
			if (q.Last == _last && q.Time == _time && (_barInterval == 0 || _barSent))
				return null;
			_barSent = true;
			Take(q);
			List<int> ids = new List<int>(_fieldIds);
			if (_barInterval == 0)
				ids.AddRange(new[] { (int)UniversalFieldID.PrimaryLastTime, (int)UniversalFieldID.NetChange });
			return new RecordUpdate
			{
				SymbolId = new SymbolId(_symbol),
				EventType = _barInterval == 0 ? Consts.EventTypeEnum.EventIdMarketVolume : Consts.EventTypeEnum.EventIdNone,
				FieldData = Fields(ids, q)
			};
		}

		private void Take(StockQuote q)
		{
			_last = q.Last;
			_time = q.Time;
			if (_barInterval == 0)
				return;
			SysDateTime start = q.Time.Date.AddMinutes(Math.Floor(q.Time.TimeOfDay.TotalMinutes / _barInterval) * _barInterval);
			if (start != _barStart)
			{
				_barStart = start;
				_open = _high = _low = q.Last;
			}
			_high = Math.Max(_high, q.Last);
			_low = Math.Min(_low, q.Last);
		}

		private FieldData Fields(List<int> ids, StockQuote q)
		{
			FieldData data = new FieldData();
			foreach (int id in ids)
			{
				FieldType value = Value(id, q);
				if (value != null && data.Fields.Find(f => f.FieldId == id) == null)
					data.Fields.Add(new FieldListValidator.Field { FieldId = id, FieldType = value });
			}
			return data;
		}

		private FieldType Value(int id, StockQuote q)
		{
			switch (id)
			{
				case (int)UniversalFieldID.PrimaryLast: return new TRational(q.Last);
				case (int)UniversalFieldID.PrimaryClose: return new Rational(q.PreviousClose);
				case (int)UniversalFieldID.NetChange: return new Rational(Math.Round(q.Last - q.PreviousClose, 4));
				case (int)UniversalFieldID.PrimaryLastTime: return new Time((long)q.Time.TimeOfDay.TotalSeconds, 0);
				case (int)UniversalFieldID.PrimaryLastDate: return new BinaryString(q.Time.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
				case (int)UniversalFieldID.BidPrice:
				case (int)UniversalFieldID.PrimaryBid: return new Rational(q.Bid);
				case (int)UniversalFieldID.OfferPrice:
				case (int)UniversalFieldID.PrimaryOffer: return new Rational(q.Ask);
				case BarFirstField: return new Rational(0);
				case BarFirstField + 1: return new Rational(_last);
				case BarFirstField + 2: return new Rational(_open);
				case BarFirstField + 3: return new Rational(_high);
				case BarFirstField + 4: return new Rational(_low);
				case BarFirstField + 5: return new BinaryString(_barStart.ToString("HH:mm"));
				case BarFirstField + 6: return new BinaryString(_barStart.AddMinutes(_barInterval - 1).ToString("HH:mm"));
				case BarFirstField + 7: return new BinaryString(_barStart.ToString("yyyy-MM-dd"));
			}
			return null;
		}
	}
}
