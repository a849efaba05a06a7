using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace RalvaLia.WebServices
{
	/// <summary>
	/// Calls a web service that takes form fields and answers with an XML document.
	/// </summary>
	public static partial class XmlServiceClient
	{
		/// <summary>
		/// Posts the fields, form-encoded, to url and reads the XML answer.
		/// </summary>
		public static XmlDocument Post(string url, IDictionary<string, string> fields, int timeout = 30000)
		{
			StringBuilder body = new StringBuilder();
			foreach (KeyValuePair<string, string> field in fields)
			{
				if (body.Length > 0)
					body.Append('&');
				body.Append(Uri.EscapeDataString(field.Key)).Append('=').Append(Uri.EscapeDataString(field.Value ?? ""));
			}
			byte[] data = Encoding.UTF8.GetBytes(body.ToString());

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			request.ContentLength = data.Length;
			request.Timeout = timeout;
			using (Stream s = request.GetRequestStream())
				s.Write(data, 0, data.Length);
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			using (Stream s = response.GetResponseStream())
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(s);
				return doc;
			}
		}
	}
}
