/*
 * Each call posts the user's name, the password hash and, for per-system calls, the system's
 * strong name as form fields to Url plus the call's name, then reads the XML reply. Call sets the
 * Result's Type and keeps the reply's ResponseObject element. On Success, the public methods turn
 * that element's children into typed arrays or a bool. Items and Field treat missing elements as
 * no items or as an empty string, so a sparse reply does not throw on lookup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using RalvaLia.WebServices;

namespace RalvaLiaPro.WealthSignalsWebService
{
	/// <summary>
	/// The signals service: the trading systems a user subscribes to, and each system's signals of
	/// the day. Every call sends the user name and the password's hash (Base64 of its MD5) and
	/// answers a Result whose ResponseObject is an array of TradingSystems or SystemSignals, or a
	/// bool.
	/// </summary>
	public partial class Service
	{
		public Service()
		{
			Url = "https://signals.example/Service";
		}

		public string Url { get; set; }

		public Result GetTradingSystemsBySubscription(string userName, string passwordHash)
		{
			// A null strongName leaves that field out of the post, since this call is per user
			// rather than per system.
			Result result = Call("GetTradingSystemsBySubscription", null, userName, passwordHash);
			if (result.Type == ResultType.Success)
			{
				List<TradingSystems> list = new List<TradingSystems>();
				foreach (XmlElement e in Items(result, "TradingSystems"))
				{
					TradingSystems ts = new TradingSystems();
					ts.Name = Field(e, "Name");
					ts.StrongName = Field(e, "StrongName");
					SystemStatuses status;
					// An unknown or missing status reads as Active instead of failing the whole
					// list.
					ts.StatusType = Enum.TryParse(Field(e, "StatusType"), out status) ? status : SystemStatuses.Active;
					list.Add(ts);
				}
				result.ResponseObject = list.ToArray();
			}
			return result;
		}

		public Result GetSystemSignalsBySubscription(string strongName, string userName, string passwordHash)
		{
			Result result = Call("GetSystemSignalsBySubscription", strongName, userName, passwordHash);
			if (result.Type == ResultType.Success)
			{
				CultureInfo ci = CultureInfo.InvariantCulture;
				List<SystemSignals> list = new List<SystemSignals>();
				foreach (XmlElement e in Items(result, "SystemSignals"))
				{
					SystemSignals signal = new SystemSignals();
					// Unlike the status, an action or order type that is empty or unknown makes
					// Enum.Parse throw, so one bad element ends the call with an exception.
					signal.ActionType = (SignalActions)Enum.Parse(typeof(SignalActions), Field(e, "ActionType"));
					signal.Symbol = Field(e, "Symbol");
					// Invariant culture keeps "1.5" meaning one and a half whatever the machine's
					// locale.
					signal.Shares = double.Parse(Field(e, "Shares"), ci);
					signal.OrderType = (SignalOrderTypes)Enum.Parse(typeof(SignalOrderTypes), Field(e, "OrderType"));
					string price = Field(e, "OrderPrice");
					// An empty or missing OrderPrice leaves OrderPrice null rather than zero.
					if (price != "")
						signal.OrderPrice = double.Parse(price, ci);
					list.Add(signal);
				}
				result.ResponseObject = list.ToArray();
			}
			return result;
		}

		public Result NoSignalReportExists(string strongName, string userName, string passwordHash)
		{
			Result result = Call("NoSignalReportExists", strongName, userName, passwordHash);
			if (result.Type == ResultType.Success)
				result.ResponseObject = result.ResponseXml.InnerText.Trim() == "true";
			return result;
		}

		private Result Call(string call, string strongName, string userName, string passwordHash)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			if (strongName != null)
				fields["strongName"] = strongName;
			fields["userName"] = userName;
			fields["passwordHash"] = passwordHash;
			// TrimEnd stops a Url ending in "/" from giving a doubled slash before the call name.
			XmlDocument doc = XmlServiceClient.Post(Url.TrimEnd('/') + "/" + call, fields);
			Result result = new Result();
			ResultType type;
			// A missing Type element yields "", which TryParse rejects, so the result is Error;
			// Enum.TryParse also takes numbers, so "1" reads as LoginFailed.
			result.Type = Enum.TryParse(Field(doc.DocumentElement, "Type"), out type) ? type : ResultType.Error;
			// This is null when the reply has no ResponseObject child, and Items then yields
			// nothing.
			result.ResponseXml = doc.DocumentElement["ResponseObject"];
			return result;
		}

		private static IEnumerable<XmlElement> Items(Result result, string name)
		{
			// The iterator runs lazily, so this check happens only when the foreach starts.
			if (result.ResponseXml != null)
				foreach (XmlNode node in result.ResponseXml.ChildNodes)
					if (node is XmlElement && node.Name == name)
						yield return (XmlElement)node;
		}

		private static string Field(XmlElement e, string name)
		{
			// A null element, such as a missing root, and a missing child both give "".
			XmlElement child = e == null ? null : e[name];
			return child == null ? "" : child.InnerText.Trim();
		}
	}

	public partial class Result
	{
		public ResultType Type { get; set; }

		/// <summary>
		/// TradingSystems[], SystemSignals[] or a bool, by the call; null when Type is not Success.
		/// </summary>
		public object ResponseObject { get; set; }

		internal XmlElement ResponseXml { get; set; }
	}

	public enum ResultType
	{
		Success,
		LoginFailed,
		NotSubscribed,
		Error
	}

	public enum SystemStatuses
	{
		Active,
		UnderReview,
		Inactive
	}

	/// <summary>
	/// The signal's action; its values are those of RalvaLia.TradeType.
	/// </summary>
	public enum SignalActions
	{
		Buy,
		Sell,
		Short,
		Cover
	}

	/// <summary>
	/// The signal's order type; its values are those of RalvaLia.OrderType.
	/// </summary>
	public enum SignalOrderTypes
	{
		Market,
		Limit,
		Stop,
		AtClose
	}

	public partial class TradingSystems
	{
		public string Name { get; set; }
		public string StrongName { get; set; }
		public SystemStatuses StatusType { get; set; }
	}

	public partial class SystemSignals
	{
		public SignalActions ActionType { get; set; }
		public string Symbol { get; set; }
		public double Shares { get; set; }
		public SignalOrderTypes OrderType { get; set; }
		public double? OrderPrice { get; set; }
	}
}
