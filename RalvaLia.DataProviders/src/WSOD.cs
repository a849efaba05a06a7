using System;
using System.Net;
using System.Xml;

namespace RalvaLia.DataProviders
{
	/// <summary>
	/// Client of the research service ("Wall Street On Demand") behind the analyst ratings,
	/// estimated earnings and security sentiment providers. A request is
	/// GET BaseURL + api + "?symbols=A,B&amp;fromDate=yyyyMMdd&amp;dateFmt=N"; the reply is the
	/// XML document the providers read.
	/// </summary>
	public class WSOD
	{
		public WSOD()
		{
			BaseURL = "https://research.example/research/reports/ralvalia/api/";
		}

		public string BaseURL { get; set; }

		/// <summary>
		/// How the service stamps dates: 0 as-of date without time zone, other codes a time of day.
		/// </summary>
		public int DateFmt { get; set; }

		/// <summary>
		/// Null when the request or the XML fails.
		/// </summary>
		public XmlDocument RequestHistoricalDataMulti(string api, DateTime fromDate, string[] symbols)
		{
			try
			{
				string[] encoded = Array.ConvertAll(symbols, SymbolFileNameConverter.UrlEncode);
				string url = BaseURL + api + "?symbols=" + string.Join(",", encoded) + "&fromDate=" + fromDate.ToString("yyyyMMdd") + "&dateFmt=" + DateFmt;
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
				using (WebResponse response = request.GetResponse())
				{
					XmlDocument xml = new XmlDocument();
					xml.Load(response.GetResponseStream());
					return xml;
				}
			}
			catch (Exception e)
			{
				Logger.Log(this, "request failed: " + api, e);
				return null;
			}
		}

		public XmlDocument RequestHistoricalData(string api, DateTime fromDate, string symbol)
		{
			return RequestHistoricalDataMulti(api, fromDate, new string[] { symbol });
		}
	}
}
