using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RalvaLia
{
	/// <summary>
	/// Equity summary score categories, from most bearish to most bullish.
	/// </summary>
	public enum ESSCategories
	{
		VeryBearish,
		Bearish,
		Neutral,
		Bullish,
		VeryBullish
	}

	/// <summary>
	/// The levels of a GICS code: 2, 4, 6 and 8 digits.
	/// </summary>
	public enum GICSCode
	{
		Sector,
		IndustryGroup,
		Industry,
		SubIndustry
	}

	/// <summary>
	/// One dated value of a fundamental item, e.g. a dividend, with named details.
	/// </summary>
	public class FundamentalItem
	{
		internal readonly Dictionary<string, string> Details = new Dictionary<string, string>();

		public FundamentalItem(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
		public DateTime Date { get; set; }
		public double Value { get; set; }

		public void SetDetail(string key, string value)
		{
			Details[key] = value;
		}

		/// <summary>
		/// Null when the item has no such detail.
		/// </summary>
		public string GetDetail(string key)
		{
			string value;
			return Details.TryGetValue(key, out value) ? value : null;
		}

		public virtual string FormatValue()
		{
			return Value.ToString();
		}

		public virtual Bitmap Glyph
		{
			get { return null; }
		}
	}

	/// <summary>
	/// A source of fundamental items: per symbol (e.g. dividends) or not (e.g. economic data).
	/// </summary>
	public abstract class FundamentalDataProvider
	{
		public IDataHost DataHost { get; private set; }

		public virtual void Initialize(IDataHost dataHost)
		{
			DataHost = dataHost;
		}

		public abstract string FriendlyName { get; }
		public abstract string Description { get; }
		public abstract Bitmap Glyph { get; }
		public abstract IList<string> SymbolSpecificItemsProvided { get; }
		public abstract IList<string> NonSymbolSpecificItemsProvided { get; }
		public abstract FundamentalItem CreateItem(string itemName);
		public abstract IList<FundamentalItem> RequestItems(string symbol, string itemName);
		public abstract IList<FundamentalItem> RequestItems(string itemName);

		public virtual string URL
		{
			get { return ""; }
		}

		public virtual bool CanDragDropItem(string itemName)
		{
			return false;
		}

		public virtual IList<string> SymbolSpecificDragDropItems(bool ignoreDragandDrop)
		{
			return new List<string>();
		}

		public virtual IList<string> ChartableItems
		{
			get { return new List<string>(); }
		}

		public virtual string ItemDescription(string itemName)
		{
			return itemName;
		}

		public virtual string ItemURL(string itemName)
		{
			return URL;
		}

		public virtual string ItemPane(string itemName)
		{
			return itemName;
		}

		public virtual bool SupportsProviderUpdate
		{
			get { return false; }
		}

		public virtual bool SupportsDataSourceUpdate
		{
			get { return false; }
		}

		public virtual void UpdateProvider(IDataUpdateMessage dataUpdateMsg, List<DataSource> dataSources, bool updateNonDSSymbols, bool deleteNonDSSymbols)
		{
		}

		public virtual void UpdateDataSource(DataSource ds, IDataUpdateMessage dataUpdateMsg)
		{
		}

		public virtual void CancelUpdate()
		{
		}
	}

	/// <summary>
	/// A provider's items, one text file per symbol under RootPath (tab-separated lines: item
	/// name, date, value, then key=value details). Each request returns new item objects, made
	/// by the provider's CreateItem and sorted by date; updates are written by the Save calls.
	/// RootPath starts as the provider's folder in the host's data folder.
	/// </summary>
	public class FundamentalDataStore
	{
		private const string NonSymbol = "";
		private readonly FundamentalDataProvider _provider;
		private readonly Dictionary<string, Dictionary<string, List<FundamentalItem>>> _pending = new Dictionary<string, Dictionary<string, List<FundamentalItem>>>();

		public FundamentalDataStore(IDataHost host, FundamentalDataProvider provider)
		{
			_provider = provider;
			if (host != null && host.BaseDataFolder != null)
				RootPath = Path.Combine(host.BaseDataFolder, provider.GetType().Name);
		}

		public string RootPath { get; set; }

		private string FileName(string symbol)
		{
			return Path.Combine(RootPath, symbol == NonSymbol ? "_NonSymbolItems.txt" : SymbolFileNameConverter.SymbolToFileName(symbol) + ".txt");
		}

		public bool ContainsSymbol(string symbol)
		{
			return _pending.ContainsKey(symbol) || File.Exists(FileName(symbol));
		}

		/// <summary>
		/// The local time the symbol's file was last written.
		/// </summary>
		public DateTime SymbolLastUpdated(string symbol)
		{
			return File.GetLastWriteTime(FileName(symbol));
		}

		public List<FundamentalItem> RequestSymbolItems(string symbol, string itemName)
		{
			Dictionary<string, List<FundamentalItem>> pending;
			List<FundamentalItem> items;
			if (_pending.TryGetValue(symbol, out pending) && pending.TryGetValue(itemName, out items))
				return new List<FundamentalItem>(items);
			return Load(symbol).Where(i => i.Name == itemName).ToList();
		}

		/// <summary>
		/// Replaces the stored items dated from the first of the new items on; older ones stay.
		/// </summary>
		public void UpdateSymbolItems(string symbol, string itemName, List<FundamentalItem> items)
		{
			List<FundamentalItem> merged = RequestSymbolItems(symbol, itemName);
			if (items.Count > 0)
			{
				DateTime from = items.Min(i => i.Date);
				merged.RemoveAll(i => i.Date >= from);
				merged.AddRange(items);
			}
			if (!_pending.ContainsKey(symbol))
				_pending[symbol] = new Dictionary<string, List<FundamentalItem>>();
			_pending[symbol][itemName] = merged.OrderBy(i => i.Date).ToList();
		}

		public void SaveSymbolItems()
		{
			foreach (KeyValuePair<string, Dictionary<string, List<FundamentalItem>>> symbol in _pending)
			{
				List<FundamentalItem> all = Load(symbol.Key).Where(i => !symbol.Value.ContainsKey(i.Name)).ToList();
				foreach (List<FundamentalItem> items in symbol.Value.Values)
					all.AddRange(items);
				Directory.CreateDirectory(Path.GetFullPath(RootPath));
				File.WriteAllLines(FileName(symbol.Key), all.Select(Format).ToArray());
			}
			_pending.Clear();
		}

		public void RemoveFile(string symbol)
		{
			_pending.Remove(symbol);
			if (File.Exists(FileName(symbol)))
				File.Delete(FileName(symbol));
		}

		public IList<FundamentalItem> RequestNonSymbolItems(string itemName)
		{
			return RequestSymbolItems(NonSymbol, itemName);
		}

		public void UpdateNonSymbolItems(string itemName, List<FundamentalItem> items)
		{
			UpdateSymbolItems(NonSymbol, itemName, items);
		}

		public void SaveNonSymbolItems()
		{
			SaveSymbolItems();
		}

		private static string Format(FundamentalItem item)
		{
			CultureInfo ci = CultureInfo.InvariantCulture;
			string line = item.Name + "\t" + item.Date.ToString("s", ci) + "\t" + item.Value.ToString("R", ci);
			foreach (KeyValuePair<string, string> detail in item.Details)
				line += "\t" + detail.Key + "=" + detail.Value;
			return line;
		}

		private List<FundamentalItem> Load(string symbol)
		{
			List<FundamentalItem> items = new List<FundamentalItem>();
			if (RootPath == null || !File.Exists(FileName(symbol)))
				return items;
			CultureInfo ci = CultureInfo.InvariantCulture;
			foreach (string line in File.ReadAllLines(FileName(symbol)))
			{
				string[] f = line.Split('\t');
				if (f.Length < 3)
					continue;
				FundamentalItem item = _provider.CreateItem(f[0]);
				item.Date = DateTime.Parse(f[1], ci);
				item.Value = double.Parse(f[2], ci);
				for (int i = 3; i < f.Length; i++)
				{
					int eq = f[i].IndexOf('=');
					item.SetDetail(f[i].Substring(0, eq), f[i].Substring(eq + 1));
				}
				items.Add(item);
			}
			return items.OrderBy(i => i.Date).ToList();
		}
	}
}
