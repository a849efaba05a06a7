using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;
using RalvaLia;

namespace RalvaLia.DataProviders
{
	/// <summary>
	/// This is an abstract class as a helper for implementing WSOD data sources
	/// </summary>
	public abstract class DratefenWSODProvider : FundamentalDataProvider
	{
 		protected bool _cancel;
 		protected FundamentalDataStore _dataStore;
		protected IDataUpdateMessage _dataUpdateMsg;

		protected WSOD _wsod = new WSOD();
		protected MarketHours _hrs = new MarketHours();
		protected static string m_url;
		/// <summary>
		/// Fixed en-US culture so parseWSODdate reads month/day/year, and the providers read numbers
		/// with a decimal point, the same way whatever the user's regional settings are.
		/// </summary>
		protected static CultureInfo CULTURE = new CultureInfo("en-US"); // to parse dates and numbers

		protected DratefenWSODProvider() : base()
		{
		}

		//
		// WLP Members
		//

		/// <summary>
		/// This must be overridden in derived classes and must return the API entrypoint name.
		/// </summary>
		protected abstract string API { get; }

		public override FundamentalItem CreateItem(string itemName)
		{
			return new FundamentalItem(itemName);
		}

		public override void Initialize(IDataHost dataHost)
		{
			base.Initialize(dataHost);
			// The store must exist before ResetRootPath, which reads and sets its RootPath.
			_dataStore = new FundamentalDataStore(dataHost, this);
			ResetRootPath();
			_cancel = false;
			// Static, so every provider instance shares this guide path; each Initialize sets it
			// to the same file beside the executable.
			m_url = Path.GetDirectoryName(Application.ExecutablePath) + "\\WLP Fundamental Data Guide.pdf";
		}

		/// <summary>
		/// Called again at the start of each update, so a data relocation made since Initialize is
		/// picked up.
		/// </summary>
		protected void ResetRootPath()
		{
			string relocate = DataLocation;
			if ( _dataStore.RootPath != relocate)
				_dataStore.RootPath = relocate;
		}

		/// <summary>
		/// Builds "&lt;data folder&gt;\&lt;concrete type name&gt;\", so each derived provider keeps
		/// its files in its own subfolder. The separator is added only when the configured folder
		/// lacks one.
		/// </summary>
		private string DataLocation
		{
			get
			{
				StringBuilder sb = new StringBuilder();

				if (SymbolManagement.DataRelocationEnabled)
				{
					sb.Append(SymbolManagement.DataLocation);
				}
				else
				{
					sb.Append(SymbolManagement.DefaultDataLocation);
				}

				if (!sb.ToString().EndsWith("\\"))
					sb.Append("\\");

				sb.Append(this.GetType().Name);
				sb.Append("\\");
				return sb.ToString();
			}
		}

		public override string Description
		{
			get
			{
				return "Returns historical securities and market data, supplied by Wall Street On Demand.";
			}
		}

		public override Bitmap Glyph
		{
			get
			{
				return Properties.Resources.DratefenStaticProvider;
			}
		}

		public override bool CanDragDropItem(string itemName)
		{
			return false;
		}

		public override string ItemDescription(string itemName)
		{
			return (itemName + " description");
		}

		public override string ItemURL(string itemName)
		{
			return m_url;
		}

		public override string URL
		{
			get
			{
				return m_url;
			}
		}

		public override string ItemPane(string itemName)
		{
			return itemName;
		}

		/// <summary>
		/// Only raises the flag. The update loops check it between batches and XML nodes, and
		/// Application.DoEvents there lets this call be handled during a run.
		/// </summary>
		public override void CancelUpdate()
		{
			this._cancel = true;
		}

		public override IList<string> NonSymbolSpecificItemsProvided
		{
			get
			{
				return new List<String>();
			}
		}

		public override IList<FundamentalItem> RequestItems(string itemName)
		{
			return new List<FundamentalItem>();
		}

		public override IList<String> SymbolSpecificItemsProvided
		{
			get
			{
				return new List<String>();
			}
		}

		public override IList<FundamentalItem> RequestItems(string symbol, string itemName)
		{
			return new List<FundamentalItem>();
		}

		/// <summary>
		/// With both update flags false, UpdateProvider and UpdateDataSource only reset the root
		/// path. A derived class must override these to fetch anything.
		/// </summary>
		public override bool SupportsProviderUpdate
		{
			get
			{
				return false;
			}
		}
 
		public override bool SupportsDataSourceUpdate
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Without updateNonDSSymbols, only data-source symbols are kept, with duplicates dropped.
		/// With deleteNonDSSymbols, the stored files of every other symbol found in the provider
		/// folders are removed.
		/// </summary>
		public override void UpdateProvider(IDataUpdateMessage dataUpdateMsg, List<DataSource> dataSources, bool updateNonDSSymbols, bool deleteNonDSSymbols)
		{
			ResetRootPath();
			this._dataUpdateMsg = dataUpdateMsg;

			if (this.SupportsProviderUpdate)
			{
				List<String> symbols = new List<String>();
				string deletedSyms = "";
				int deletedSymsCnt = 0;

				if (dataSources.Count > 0) 
				{
					if (!updateNonDSSymbols) 
					{
						foreach (DataSource ds in dataSources) 
						{
							foreach (string s in ds.Symbols) 
							{
								if(!symbols.Contains(s))
									symbols.Add(s);
							}
						}
						symbols.Sort();

						// move data files that exist for symbols not in a data source
						if (deleteNonDSSymbols) 
						{
							List<String> allSymbols = getAllSymbols(dataSources);
							foreach (string s in allSymbols)
							{
								if (!symbols.Contains(s))
								{
									_dataStore.RemoveFile(s);
									if (deletedSyms != "")
										deletedSyms += ", ";
									deletedSyms += s;
									deletedSymsCnt++;
								}
							}
						}
					} 
					else 
					{
						// Every symbol with a .wl file under any provider folder, not only those
						// listed in a data source.
						symbols = getAllSymbols(dataSources);
					}
				} 
				else 
				{
					// ?? user deleted all data sources, default to everything in the provider folders?
					// find symbols from the DratefenStaticProvider
					DratefenStaticProvider staticProvider = new DratefenStaticProvider();
					// With no data sources given, symbols come from the files already held by
					// DratefenStaticProvider's store, filtered against that host's data sources.
					staticProvider.Initialize(DataHost);
					List<string> allSymbols = staticProvider.DataStore.GetExistingSymbols();

					if (!updateNonDSSymbols) 
					{
						List<string> dsSymbols = new List<string>();
						foreach (DataSource ds in staticProvider.DataHost.DataSources)
							dsSymbols.AddRange(ds.Symbols);
						foreach (string s in allSymbols) 
						{
							if (dsSymbols.Contains(s))
								symbols.Add(s);
							else if (deleteNonDSSymbols)
							{
								_dataStore.RemoveFile(s);
								if (deletedSyms != "")
									deletedSyms += ", ";
								deletedSyms += s;
								deletedSymsCnt++;
							}
						}
					} 
					else 
					{
						symbols = allSymbols;
					}
				}

				if (deleteNonDSSymbols && deletedSymsCnt > 0) 
				{
					this._dataUpdateMsg.DisplayUpdateMessage("Deleted Symbols " + deletedSyms);
					this._dataUpdateMsg.DisplayUpdateMessage("Deleted " + deletedSymsCnt + " Symbol data files");
				}

				UpdateSymbolFundamentals(symbols);

				this._dataUpdateMsg.DisplayUpdateMessage("");
			}
		}

		/// <summary>
		/// Recursive walk: every *.wl file under the folder, at any depth, gives one symbol through
		/// SymbolFileNameConverter. A missing folder adds nothing.
		/// </summary>
		private void ProcessFolder(string folder, List<String> symbolList) 
		{
			if (Directory.Exists(folder)) 
			{
				foreach (String sfile in Directory.GetFiles(folder, "*.wl")) 
				{
					string sym = Path.GetFileNameWithoutExtension(sfile);
					sym = SymbolFileNameConverter.FileNameToSymbol(sym);
					if (!symbolList.Contains(sym))
						symbolList.Add(sym);
				}
				foreach (String fld in Directory.GetDirectories(folder)) 
				{
					ProcessFolder(fld, symbolList);
				}
			}
		}

		private List<string> getAllSymbols(List<DataSource> dataSources)
		{
			List<string> symbols = new List<string>();
			List<StaticDataProvider> providers = new List<StaticDataProvider>();

			foreach (DataSource ds in dataSources) 
			{
 				// Each provider is scanned once, even when several data sources share it.
 				if (!providers.Contains(ds.Provider)) 
				{
					providers.Add(ds.Provider);
					string folder = ds.Provider.DataHost.BaseDataFolder;
					folder = folder + "\\" + ds.ProviderName;
					ProcessFolder(folder, symbols);
				}
			}

			return symbols;
		}
 
		public override void UpdateDataSource(DataSource ds, IDataUpdateMessage dataUpdateMsg)
		{
			ResetRootPath();
			this._dataUpdateMsg = dataUpdateMsg;

			if (this.SupportsDataSourceUpdate)
			{
				UpdateSymbolFundamentals(ds.Symbols);
			}
		}

		/// <summary>
		/// Return a date format for the service request datetime parameter. 
		/// 0: As Of Date (no timezone), AM, PM, or 4PM ET
		/// </summary>
		protected virtual Int32 AsOfDateFmt
		{
			get { return(0); }
		}

		/// <summary>
		/// Return a time offset to shift the time to updates data once each session instead of
		/// retrieving data from WSOD intraday.
		/// </summary>
		protected virtual double AsOfDateOffset
		{
			get { return(0.0); }
		}

		/// <summary>
		/// Return false to suppress processing Symbol Data XML (for testing)
		/// </summary>
		protected virtual bool ProcessNonSymbolDataXML(XmlNode fromNode)
		{ 
			return false;
		}

		/// <summary>
		/// Generate Fundamental Items for non-symbol-specific items
		/// </summary>
		protected virtual void UpdateNonSymbolFundamentals()
		{
			return;
		}

		/// <summary>
		/// Return false to suppress processing Symbol Data XML (for testing)
		/// </summary>
		protected virtual bool ProcessSymbolDataXML(XmlNode fromNode)
		{ 
			return false;
		}

		/// <summary>
		/// Update symbols from a list of symbols (with years of history)
		/// </summary>
		/// <param name="symbols"></param>
		protected virtual void UpdateSymbolFundamentals(List<string> symbols)
		{
			// A cancel ends only the update it was made in.
			this._cancel = false;
			// get the dates that symbols were last updated
			string upToDateSyms = "";
			int upToDateCount = 0;
			this._dataUpdateMsg.ReportUpdateProgress(0);
			Dictionary<DateTime, string> symLists = sortSymbolsToUpdate(symbols, out upToDateSyms, out upToDateCount);
			Int32 symCount = 0;

			// update progress
			if (upToDateCount > 0) 
			{
				this._dataUpdateMsg.DisplayUpdateMessage("Symbols already up to date: " + upToDateSyms);
				symCount = upToDateCount;
				// Progress starts from the symbols already up to date, so the percentage continues
				// from there. When every symbol is current, the method returns before any request.
				this._dataUpdateMsg.ReportUpdateProgress(symCount * 100 / symbols.Count);

				if (upToDateCount == symbols.Count)
					return;
			}

			// loop thru lists of symbols by update date
			List<string> reqSyms = new List<string>();
			string reqList;
			DateTime reqDate;
			int pos;
			string[] outSyms;
			StringBuilder s = new StringBuilder();
			// Each entry is one request date with a comma-joined symbol list. All its symbols are
			// requested from that date.
			foreach (KeyValuePair<DateTime, string> sl in symLists) 
			{
				if (this._cancel) return;

				reqDate = sl.Key;
				reqList = sl.Value;

				// parse symbol list to get requested symbols
				pos = 0;
				// GetNextToken sets pos to -1 after the last token, which ends this loop. The
				// batch loop below empties reqSyms before the next date group is parsed.
				while (pos >= 0)
					reqSyms.Add(GetNextToken(reqList, ',', ref pos));

				// request data in 20 symbol groups
				while (reqSyms.Count > 0) 
				{
					if (this._cancel) return;

					// get up to 20 symbols
					if (reqSyms.Count > 20)
						outSyms = new string[20];
					else
						outSyms = new string[reqSyms.Count];
					int taken = 0;
					while (reqSyms.Count > 0 && taken < 20) 
					{
						outSyms[taken++] = reqSyms[0];
						reqSyms.RemoveAt(0);
					}

					// update progress
					for (int i = 0; i < outSyms.Length; i++)
					{
						s.Append(outSyms[i]);
						if (i < (outSyms.Length - 1))
							s.Append(",");
						// symCount counts symbols sent, so progress after each batch is (up to
						// date + sent) * 100 / total, using integer division: 25 of 60 gives 41.
						symCount++;
					}

					_dataUpdateMsg.DisplayUpdateMessage("Requesting updates for " + s.ToString());
					s.Remove(0, s.Length);

					// retrieve the xml data
					_wsod.DateFmt = this.AsOfDateFmt;
 
					// The address can be set through the "WallStreetOnDemandURL" setting. Without
					// a settings host, BaseURL keeps whatever value it already has.
					if(base.DataHost.SettingsHost != null)
						_wsod.BaseURL = base.DataHost.SettingsHost.Get("WallStreetOnDemandURL",
						"https://research.example/research/reports/ralvalia/api/");
					
					XmlDocument xml = _wsod.RequestHistoricalDataMulti(API, reqDate, outSyms);
					// Keeps the window responsive while requests run and lets CancelUpdate be
					// processed.
					Application.DoEvents();
 
					// When a batch fails, it is split up. A symbol that still fails on its own is
					// reported and skipped, with no further attempt.
					if (xml == null) 
					{
						_dataUpdateMsg.DisplayUpdateMessage("Request failed. Retrying each symbol.");

						// request may fail due to a bad symbol, retry each sym (just once)
						foreach (string symbol in outSyms) 
						{
							if (this._cancel) return;

							xml = _wsod.RequestHistoricalData(API, reqDate, symbol);
							Application.DoEvents();

							if (xml != null) 
							{
								ProcessXMLDocument(xml);
							} 
							else 
							{
								_dataUpdateMsg.DisplayUpdateMessage(symbol + "\tRequest failed, please try again later.");
							}
						}

					} 
					else 
					{
						ProcessXMLDocument(xml);
					}

					// update progress
					_dataUpdateMsg.ReportUpdateProgress(symCount * 100 / symbols.Count);
				}
			}

		}

		/// <summary>
		/// Expects a root &lt;data&gt; element holding &lt;symbol_data&gt; children; other nodes
		/// are ignored. An exception from one symbol's node is shown as a message, and the
		/// remaining nodes are still processed.
		/// </summary>
		protected virtual void ProcessXMLDocument(XmlDocument xml)
		{
			foreach (XmlNode dataNode in xml.ChildNodes)
			{
				if (this._cancel) return;

				if (dataNode.Name == "data") 
				{
					foreach (XmlNode symbolNode in dataNode.ChildNodes)
					{
						if (this._cancel) return;

						if (symbolNode.Name == "symbol_data" && symbolNode.HasChildNodes) 
						{
							// process symbol_data xml
							try 
							{
								ProcessSymbolDataXML(symbolNode);
							} 
							catch (Exception ex) 
							{
								_dataUpdateMsg.DisplayUpdateMessage("Error: " + ex.Message);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// construct a Dictionary of symbols grouped by the last time updated
		/// 
		/// by default, return symbols sorted in (approximately) the order they will be provided in
		/// a request. the provider uses XML date like 20120615T123412Z, which would order the
		/// symbols by last update time.
		/// </summary>
		/// <param name="symbols">List of symbols requested by the user</param>
		/// <param name="upToDateSymbols">string list of requested symbols that did not need updating</param>
		/// <param name="upToDateCount">count of symbols that did not need updating</param>
		/// <returns></returns>
		protected Dictionary<DateTime, string> sortSymbolsToUpdate
			(List<string> symbols, out string upToDateSymbols, out int upToDateCount)
		{
			// return a dictionary of subsets of symbols sorted by date since updated
			Dictionary<DateTime, string> retval = new Dictionary<DateTime, string>();

			// count symbols that don't need updates
			StringBuilder sUpToDateSymStr = new StringBuilder();
			int upToDateSymCount = 0;

			// find symbols that need updates, list those with no existing data first
			List<String> noneSymList = new List<String>();
			List<String> updateSymList = new List<String>();
			foreach (string symbol in symbols) 
			{
				// Symbols failing IsEquitySymbol go into no list, so they are neither requested
				// nor counted as up to date.
				if (IsEquitySymbol(symbol)) 
				{
					if (this.NeedsUpdate(symbol) == false) 
					{
						// skip
						if (upToDateSymCount > 0)
							sUpToDateSymStr.Append(",");
						sUpToDateSymStr.Append(symbol);
						upToDateSymCount++;
					} 
					else if (this._dataStore.ContainsSymbol(symbol)) 
					{
						// an existing symbol
						updateSymList.Add(symbol);
					} 
					else 
					{
						// symbol has no data
						noneSymList.Add(symbol);
					}
				}
			}

			// return values
			upToDateSymbols = sUpToDateSymStr.ToString();
			upToDateCount = upToDateSymCount;

			// if 0 or all symbols, then fall thru			
			if (upToDateSymCount < symbols.Count) 
			{
				sUpToDateSymStr.Remove(0, sUpToDateSymStr.Length);

				DateTime dt;
				// process symbols with no existing data
				if (noneSymList.Count > 0) 
				{
					// Symbols with no stored data share one entry keyed ten years back from now,
					// so they are requested with that much history.
					dt = DateTime.Now.AddYears(-10);
					int k = 0; // count symbols added
					while (noneSymList.Count > 0) 
					{
						if (k > 0)
							sUpToDateSymStr.Append(",");
						sUpToDateSymStr.Append(noneSymList[0]);
						noneSymList.RemoveAt(0);
						k++;
					}
					retval.Add(dt, sUpToDateSymStr.ToString());
					sUpToDateSymStr.Remove(0, sUpToDateSymStr.Length);
				} 

				// create a list of symbols that need updates, by date
				string existStr = "";
				if (updateSymList.Count > 0) 
				{
					while (updateSymList.Count > 0) 
					{
						dt = this._dataStore.SymbolLastUpdated(updateSymList[0]);
						// Existing symbols are keyed by the calendar date of their last update,
						// moved back by AsOfDateOffset days. Symbols with the same key are joined:
						// "MSFT" then "IBM" on one date give "MSFT,IBM".
						dt = dt.Date.Subtract(TimeSpan.FromDays(AsOfDateOffset));
						if (retval.TryGetValue(dt, out existStr)) 
						{
							sUpToDateSymStr.Append(existStr);
							sUpToDateSymStr.Append(",");
							sUpToDateSymStr.Append(updateSymList[0]);
							// Removing and re-adding replaces the entry with the longer list.
							retval.Remove(dt);
							retval.Add(dt, sUpToDateSymStr.ToString());
							sUpToDateSymStr.Remove(0, sUpToDateSymStr.Length);
						} 
						else 
						{
							retval.Add(dt, updateSymList[0]);
						}
						updateSymList.RemoveAt(0);
					}
				}
			}

			return retval;
		}

		/// <summary>
		/// Rejects a leading '.', five or more characters ending in 'X' or 'x', '+' third from the
		/// end, or '#' second from the end. "ABCDX" and "AB+CD" are excluded, while "ABX" is kept.
		/// Needs a non-empty string, since sym[0] is read first.
		/// </summary>
		protected static bool IsEquitySymbol(string sym) 
		{
			// exclude symbols rendering FundamentalDataStore unreadable
			if (sym[0] == '.')
				return false;
			if (sym.Length >= 5 && CULTURE.TextInfo.ToUpper(sym[sym.Length - 1]) == 'X')
				return false;
			if ((sym.Length > 2 && sym[sym.Length - 3] == '+') ||
				(sym.Length > 1 && sym[sym.Length - 2] == '#'))
				return false;
			return true;
		}

		protected static string getXMLText(XmlNode fromNode, string nodeName)
		{
			// Returns the first node matched by the XPath, or null when none matches.
			XmlNode node = fromNode.SelectSingleNode(nodeName);
			if (node != null)
				return node.InnerText;
			return null;
		}

		/// <summary>
		/// Matches on LocalName, so a namespace prefix on the attribute is ignored. Returns null
		/// when the node or the attribute is absent.
		/// </summary>
		protected static string getXMLAttribute(XmlNode fromNode, string nodeName, string attrName)
		{
			XmlNode node = fromNode.SelectSingleNode(nodeName);
			if (node != null) 
			{
				foreach (XmlAttribute attr in node.Attributes) 
				{
					if (attr.LocalName == attrName) 
					{
						return attr.Value;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Splits on spaces. An empty string yields a list with one empty token, not an empty list.
		/// </summary>
		protected static List<string> parseXMLText(string tokens)
		{
			string token = "";
			List<string> values = new List<string>();

			int pos = 0;
			while (pos >= 0) 
			{
				token = GetNextToken(tokens, ref pos);
				values.Add(token);
			}

			return values;

		}

		protected static List<string> parseXMLText(string tokens, Char ch)
		{
			string token = "";
			List<string> values = new List<string>();

			int pos = 0;
			while (pos >= 0) 
			{
				token = GetNextToken(tokens, ch, ref pos);
				values.Add(token);
			}

			return values;
		}

		/// <summary>
		/// Stops at the first empty token. A token that cannot be parsed becomes FromOADate(0), 30
		/// December 1899, so the list keeps one date per token.
		/// </summary>
		protected static List<DateTime> parseDateStrings(string dateStr)
		{
			string token = "";
			DateTime dt;
			List<DateTime> values = new List<DateTime>();

			int pos = 0;
			while (pos >= 0) 
			{
				token = GetNextToken(dateStr, ref pos);
				if (token == "")
					break;
				try 
				{
					dt = parseWSODdate(token);
				} 
				catch 
				{
					dt = DateTime.FromOADate(0.0);
				}
				values.Add(dt);
			}

			return values;
		}

		protected static string GetNextToken(string s, ref int idx)
		{
			return GetNextToken(s, ' ', ref idx);
		}

		/// <summary>
		/// Returns the text from idx up to the next ch and moves idx past it. After the last token
		/// idx is -1, and further calls return "". With "A,B,C": "A" (idx 2), "B" (idx 4), then "C"
		/// with idx -1.
		/// </summary>
		protected static string GetNextToken(string s, Char ch, ref int idx)
		{
			if (idx == -1)
				return "";

			int pos = idx;
			while (idx < s.Length-1) 
			{
				if (s[idx++] == ch)
					return s.Substring(pos, idx-pos-1);
			}

			idx = -1; // out of tokens
			return s.Substring(pos, s.Length-pos);
		}

		/// <summary>
		/// Reads only the leading yyyyMMdd and drops any time part: "20120615T123412Z" becomes 15
		/// June 2012 at midnight. Tokens shorter than 8 characters throw.
		/// </summary>
		protected static DateTime parseWSODdate(string dateToken)
		{
			// parse ISO 8601 string back to DateTime
			StringBuilder sb = new StringBuilder();
			sb.Append(dateToken.Substring(4, 2));
			sb.Append('/');
			sb.Append(dateToken.Substring(6, 2));
			sb.Append('/');
			sb.Append(dateToken.Substring(0, 4));
			return DateTime.Parse(sb.ToString(), CULTURE);
		}

		/// <summary>
		/// A symbol with no stored data always needs an update. Otherwise it is stale when its last
		/// update, converted to UTC and moved back by AsOfDateOffset days, falls before the end of
		/// the last trading session.
		/// </summary>
		protected virtual bool NeedsUpdate(string symbol)
		{ 
			if (!_dataStore.ContainsSymbol(symbol))
				return(true);

			DateTime lastUpdate = _dataStore.SymbolLastUpdated(symbol).ToUniversalTime();
			TimeSpan asOfOffset = TimeSpan.FromDays(this.AsOfDateOffset);
			DateTime lastSession = _hrs.LastTradingSessionEnded;
			DateTime lastUpdateOffset = lastUpdate.Subtract(asOfOffset);
 
			return(lastUpdateOffset < lastSession);
		}
	}
}
