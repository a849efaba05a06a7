using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;

namespace RalvaLia.DataProviders.Properties
{
	/// <summary>
	/// The assembly's resources. The images are blank 16x16 placeholders, one object per name;
	/// the texts are the embedded files of this folder.
	/// </summary>
	public static class Resources
	{
		private static readonly Dictionary<string, Bitmap> _images = new Dictionary<string, Bitmap>();

		private static Bitmap Image([CallerMemberName] string name = null)
		{
			lock (_images)
			{
				Bitmap image;
				if (!_images.TryGetValue(name, out image))
					_images[name] = image = new Bitmap(16, 16);
				return image;
			}
		}

		private static string Text([CallerMemberName] string name = null)
		{
			using (Stream s = typeof(Resources).Assembly.GetManifestResourceStream(name))
			using (StreamReader r = new StreamReader(s))
				return r.ReadToEnd();
		}

		public static Bitmap DratefenStaticProvider { get { return Image(); } }
		public static Bitmap EduStaticProvider { get { return Image(); } }
		public static Bitmap Dividends { get { return Image(); } }
		public static Bitmap Split { get { return Image(); } }
		public static Bitmap fundamentals { get { return Image(); } }
		public static Bitmap EstimatedEPS { get { return Image(); } }
		public static Bitmap AnalystRatingUp { get { return Image(); } }
		public static Bitmap AnalystRatingDn { get { return Image(); } }
		public static Bitmap AnalystRatingAll { get { return Image(); } }
		public static Bitmap sell { get { return Image(); } }
		public static Bitmap underperform { get { return Image(); } }
		public static Bitmap neutral { get { return Image(); } }
		public static Bitmap outperform { get { return Image(); } }
		public static Bitmap buy { get { return Image(); } }
		public static Bitmap up_buy { get { return Image(); } }
		public static Bitmap down_sell { get { return Image(); } }
		public static Bitmap down_underperform { get { return Image(); } }
		public static Bitmap up_underperform { get { return Image(); } }
		public static Bitmap up_neutral { get { return Image(); } }
		public static Bitmap down_neutral { get { return Image(); } }
		public static Bitmap up_outperform { get { return Image(); } }
		public static Bitmap down_outperform { get { return Image(); } }

		/// <summary>
		/// The exchange to time zone map used when the session reply has none.
		/// </summary>
		public static string TimeZoneMaps { get { return Text(); } }

		/// <summary>
		/// The sectors, industry groups, industries and sub-industries, written out as Gics.xml.
		/// </summary>
		public static string Gics { get { return Text(); } }

		/// <summary>
		/// Lines "code,sub-industry,industry,industry group,sector", grouped by sector.
		/// </summary>
		public static string GicsMaster { get { return Text(); } }

		/// <summary>
		/// Lines "symbol,exchange,security type,sub-industry".
		/// </summary>
		public static string GicsSymbolCodes { get { return Text(); } }
	}
}
