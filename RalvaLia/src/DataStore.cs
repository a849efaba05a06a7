using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using RalvaLia.Data;

namespace RalvaLia
{
	/// <summary>
	/// A list of symbols read from one static provider at one bar scale.
	/// </summary>
	public class DataSource
	{
		public DataSource()
		{
			Symbols = new List<string>();
		}

		public string Name { get; set; }
		public List<string> Symbols { get; set; }
		public StaticDataProvider Provider { get; set; }
		public BarDataScale BarDataScale { get; set; }

		public string ProviderName
		{
			get { return Provider == null ? null : Provider.GetType().Name; }
		}
	}

	public partial class DataSourceManager
	{
		/// <summary>
		/// Gives the data source the symbols, each once, in order.
		/// </summary>
		public void ModifyDataSourceSymbols(DataSource ds, List<string> symbols)
		{
			List<string> list = new List<string>();
			foreach (string symbol in symbols)
				if (!list.Contains(symbol))
					list.Add(symbol);
			list.Sort();
			ds.Symbols = list;
		}
	}

	/// <summary>
	/// A provider's bar files: &lt;base folder&gt;/&lt;provider&gt;/&lt;scale&gt;/&lt;symbol&gt;.&lt;ext&gt;,
	/// where scale is e.g. "Daily" or "Minute5".
	/// </summary>
	public class DataStore
	{
		private readonly string _folder;
		private readonly string _ext;

		public DataStore(string baseFolder, string providerTypeName, string ext)
		{
			_folder = Path.Combine(baseFolder, providerTypeName);
			_ext = "." + ext.ToLowerInvariant();
		}

		public string FileNameForBars(Bars bars)
		{
			return FileName(bars.Symbol, bars.Scale, bars.BarInterval);
		}

		private string FileName(string symbol, BarScale scale, int barInterval)
		{
			string folder = scale == BarScale.Daily || scale == BarScale.Weekly || scale == BarScale.Monthly ? scale.ToString() : scale + barInterval.ToString();
			return Path.Combine(_folder, folder, SymbolFileNameConverter.SymbolToFileName(symbol) + _ext);
		}

		public List<string> GetExistingSymbols()
		{
			List<string> symbols = new List<string>();
			if (Directory.Exists(_folder))
				foreach (string file in Directory.GetFiles(_folder, "*" + _ext, SearchOption.AllDirectories))
				{
					string symbol = SymbolFileNameConverter.FileNameToSymbol(Path.GetFileNameWithoutExtension(file));
					if (!symbols.Contains(symbol))
						symbols.Add(symbol);
				}
			return symbols;
		}

		public IEnumerable<BarDataScale> GetExistingBarScales()
		{
			List<BarDataScale> scales = new List<BarDataScale>();
			if (Directory.Exists(_folder))
				foreach (string dir in Directory.GetDirectories(_folder))
				{
					string name = Path.GetFileName(dir);
					int digits = name.IndexOfAny("0123456789".ToCharArray());
					BarScale scale;
					if (Enum.TryParse(digits < 0 ? name : name.Substring(0, digits), out scale))
						scales.Add(new BarDataScale(scale, digits < 0 ? 0 : int.Parse(name.Substring(digits))));
				}
			return scales;
		}

		public void RemoveFile(string symbol, BarScale scale, int barInterval)
		{
			string file = FileName(symbol, scale, barInterval);
			if (File.Exists(file))
				File.Delete(file);
		}
	}

	/// <summary>
	/// Reads a data source's bars of one symbol from its provider's store, limited to StartDate ..
	/// EndDate and to the last MaxBars bars (0: all). With on-demand updates on, bars missing
	/// from the store, not up to today or starting after the start wanted are first requested
	/// from the provider; in a session, a symbol and scale is asked again only for an earlier
	/// start than asked before. Bars of another scale than the data source's are read at that
	/// scale, or made from the data source's bars when those convert to it.
	/// </summary>
	public partial class BarsLoader
	{
		private static readonly Dictionary<string, DateTime> requestedFrom = new Dictionary<string, DateTime>();

		public BarDataScale BarDataScale { get; set; }
		public DateTime StartDate { get; set; } = DateTime.MinValue;
		public DateTime EndDate { get; set; } = DateTime.MaxValue;
		public int MaxBars { get; set; }

		public Bars GetData(DataSource ds, string symbol)
		{
			Bars bars = Read(ds, symbol, BarDataScale);
			if (bars.Count == 0 && !BarDataScale.Equals(ds.BarDataScale))
			{
				Bars native = Read(ds, symbol, ds.BarDataScale);
				bars = ds.BarDataScale.CanConvertTo(BarDataScale) ? BarScaleConverter.ToScale(native, BarDataScale) : native;
			}
			Bars result = bars.CreateBarsInDateRange(StartDate, EndDate);
			if (MaxBars > 0 && result.Count > MaxBars)
				result = result.CreateBarsInDateRange(result.Date[result.Count - MaxBars], DateTime.MaxValue);
			return result;
		}

		private Bars Read(DataSource ds, string symbol, BarDataScale scale)
		{
			Bars bars = new Bars(symbol, scale.Scale, scale.BarInterval);
			BarFile.Read(bars, ds.Provider.DataStore.FileNameForBars(bars));
			IDataHost host = ds.Provider.DataHost;
			string key = ds.Provider.GetType().Name + "|" + scale.Scale + scale.BarInterval + "|" + symbol;
			DateTime start = StartDate != DateTime.MinValue ? StartDate : DateTime.Today.AddYears(scale.IsIntraday ? 0 : -10).AddDays(scale.IsIntraday ? -30 : 0);
			DateTime from;
			bool asked = requestedFrom.TryGetValue(key, out from) ? from <= start : bars.Count > 0 && bars.Date[bars.Count - 1] >= DateTime.Today && bars.Date[0] <= start;
			if (!scale.Equals(ds.BarDataScale) || host == null || !host.OnDemandUpdateEnabled || asked)
				return bars;
			if (bars.Count > 0 && bars.Date[0] < start)
				start = bars.Date[0];
			requestedFrom[key] = start;
			Bars requested = ds.Provider.RequestData(ds, symbol, start, DateTime.Now);
			return requested ?? bars;
		}
	}

	/// <summary>
	/// Symbols in file names and URLs: characters a file name or a query can't hold are written
	/// as %XX.
	/// </summary>
	public static class SymbolFileNameConverter
	{
		public static string UrlEncode(string symbol)
		{
			return Uri.EscapeDataString(symbol);
		}

		public static string SymbolToFileName(string symbol)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in symbol)
				if ("%\\/:*?\"<>|".IndexOf(c) >= 0)
					sb.Append('%').Append(((int)c).ToString("X2"));
				else
					sb.Append(c);
			return sb.ToString();
		}

		public static string FileNameToSymbol(string fileName)
		{
			return Uri.UnescapeDataString(fileName);
		}
	}
}

namespace RalvaLia.Data
{
	/// <summary>
	/// The text form of a bar file: one "yyyyMMddHHmmss,open,high,low,close,volume" line per bar.
	/// </summary>
	internal static class BarFile
	{
		public static void Write(Bars bars, string fileName)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
			CultureInfo ci = CultureInfo.InvariantCulture;
			using (StreamWriter w = new StreamWriter(fileName))
				for (int bar = 0; bar < bars.Count; bar++)
					w.WriteLine(string.Join(",", bars.Date[bar].ToString("yyyyMMddHHmmss", ci), bars.Open[bar].ToString("R", ci), bars.High[bar].ToString("R", ci),
						bars.Low[bar].ToString("R", ci), bars.Close[bar].ToString("R", ci), bars.Volume[bar].ToString("R", ci)));
		}

		public static void Read(Bars bars, string fileName)
		{
			if (!File.Exists(fileName))
				return;
			CultureInfo ci = CultureInfo.InvariantCulture;
			foreach (string line in File.ReadAllLines(fileName))
			{
				string[] f = line.Split(',');
				if (f.Length == 6)
					bars.Add(DateTime.ParseExact(f[0], "yyyyMMddHHmmss", ci), double.Parse(f[1], ci), double.Parse(f[2], ci),
						double.Parse(f[3], ci), double.Parse(f[4], ci), double.Parse(f[5], ci));
			}
		}
	}
}
