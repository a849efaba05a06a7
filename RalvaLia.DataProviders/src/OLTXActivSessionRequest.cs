using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Xml;

namespace RalvaLia.DataProviders

{
	/// <summary>
	/// Fetches the streaming-quote session and exchange time-zone map, then pushes the session ID,
	/// full ACTIV address and map into DratefenACTIVStreamingProvider.
	/// </summary>
	public class OLTXActivSessionRequest : OLTXRequest
	{
		//This is updated by ProcessCompletedRequest
		public string SessionID { get; set; } = "";

		//This is updated by ProcessCompletedRequest
		public Dictionary<string, string> TimeZoneMap = new Dictionary<string, string>();

		public string ActivUrl
		{
			get
			{

				// Any token other than PROD, XQ1 or QA1 throws, so reading this property fails
				// until the environment token is one of those.
				switch (DratefenAuthenticationProvider.EnvironmentToken)
				{
					case "PROD":
					case "XQ1": //My observation is that XQ1 is an alternative way to call the PROD environment
						return "ams://sq.dratefen.mktdatanet.com";
					case "QA1":
						return "ams://sq-bos.dratefen.mktdatanet.com";
					default:
						throw new ArgumentException("Unknown environment token: " + DratefenAuthenticationProvider.EnvironmentToken);
				}
			}
		}
		//OLTX Session Request

		override public string BaseTemplate
		{
			get
			{
				 // The ampersands are written as XML entities, unlike the cancel template which
				 // uses bare ampersands.
				 return "SESSIONID=Y&amp;TIMEZONE=Y&amp;GMT=Y";
			}
		}
		public int ActivPort
		{
			get
			{
				return 9002;
			}
		}

		public string ActivServiceName
		{
			get
			{
				return "/ContentGateway:Service,rxCompression=Rdc";
			}
		}

		//Streaming data uses a different URL and method than is used for standard HTTP
		override public string BaseUrl => "https://oltx.dratefen.com/ftgw/fbc/ofoltx/rest/activeTraderConfigInfo";
		override public string Method => "GET";

		override public void ProcessCompletedRequest()
		{
			//We need to retrive the Session ID so we can use it to request streaming data
			XmlNode sessionIDNode = ResponseXml.SelectSingleNode("clientAppConfig/dataSources/sessionData");
			
			// A missing session node is only logged, and SessionID keeps its previous value, which
			// starts as an empty string.
			if (sessionIDNode != null)
			{
				SessionID = sessionIDNode.InnerText;
			}
			else
			{
				Logger.LogError(this, "Failed to find ACTIV Session ID in XML");
			}
			//TimeZone maps are needed to translate ACTIV'd Eastern time to the user's current time zone
			//This is for time stamps on streaming quotes denoting time of last size change (not last trade time) for stocks and ETFs.
			//The time zone map is also used for option quotes where a time stamp is provided for last trade
			ProcessTimeZoneMap(ResponseXml);
			// When the response carries no usable MAP entries, the map bundled in resources is
			// loaded instead, so the streaming provider always gets the fallback rather than an
			// empty map.
			if (TimeZoneMap.Count == 0)
			{
				XmlDocument hardCodedDocument = new XmlDocument();
				hardCodedDocument.LoadXml(Properties.Resources.TimeZoneMaps);
				ProcessTimeZoneMap(hardCodedDocument);
			}
			DratefenACTIVStreamingProvider.SessionID = SessionID;
			// Joins host, port and service name, for example the PROD host plus ":9002" followed
			// by the gateway service path.
			DratefenACTIVStreamingProvider.ActivUrl = this.ActivUrl + ":" + ActivPort + ActivServiceName;
			DratefenACTIVStreamingProvider.TimeZoneMap = TimeZoneMap;
		}

		private void ProcessTimeZoneMap(XmlNode node)
		{
			// Cleared first so the fallback pass does not mix with entries from an earlier
			// response.
			TimeZoneMap.Clear();
			XmlNodeList mapNodes = node.SelectNodes("clientAppConfig/dataSources/MAP");
			foreach (XmlNode mapNode in mapNodes)
			{
				XmlAttribute exchangeAttribute = mapNode.Attributes["Exchange"];
				XmlAttribute timeZoneAttribute = mapNode.Attributes["TZ_Win"];
				// Entries missing either attribute are skipped, and a repeated exchange keeps the
				// last time zone seen.
				if ((exchangeAttribute != null) && (timeZoneAttribute != null))
					TimeZoneMap[exchangeAttribute.Value] = timeZoneAttribute.Value;
			}
		}

	}
}
