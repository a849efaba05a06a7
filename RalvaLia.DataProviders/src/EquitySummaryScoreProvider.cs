/*
 * Serves Equity Summary Score history per symbol, plus a derived list of category changes, through
 * the fundamental data provider interface. Scores are read from a local fundamental data store and
 * fetched from a web API as XML when the store is empty or out of date. Single requests go through
 * RequestItems. Dataset and provider updates group stored symbols into batches of ten for
 * UpdateBatch. New symbols are fetched one at a time through RequestItems while _updatingDataSet
 * is set. The _cancel flag, set by CancelUpdate and checked between symbols and batches, ends
 * these update loops early.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Collections;
using System.Xml;
using System.Net;
using System.Windows.Forms;
using System.Linq;

using RalvaLia;
using RalvaLia.Data;
using RalvaLia.DataProviders.Properties;

namespace RalvaLia.DataProviders
{
    public class EquitySummaryScoreProvider : FundamentalDataProvider, System.Collections.Generic.IComparer<FundamentalItem>
    {
        /// <summary>
        /// Item names that this provider serves; they also act as the store key and as the name
        /// given to each created item.
        /// </summary>
        string ESS = "equity summary score";
        string ESS_CATEGORY = "equity summary category";
		/// <summary>
		/// Symbols already downloaded through the on-demand path of RequestItems; this class only
		/// adds to it, so each symbol is refreshed that way at most once per provider instance.
		/// </summary>
		List<string> _updatesToday = new List<string> ();
        IDataHost _dataHost;
        FundamentalDataStore _dataStore = null;
        List<string> _itemNames;
        List<string> _nullList;        
    
        /// <summary>
        /// Set by CancelUpdate and reset at the start of each update run; the update loops poll it
        /// between symbols and batches.
        /// </summary>
        bool _cancel;

        /// <summary>
        /// The store and the item-name lists are created only on the first call, so a later call
        /// with another host updates _dataHost but keeps the store built for the first host.
        /// </summary>
        public override void Initialize(IDataHost dataHost)
        {
            base.Initialize(dataHost);
            _dataHost = dataHost;

            if (_dataStore == null)
            {
                _dataStore = new FundamentalDataStore(_dataHost, this);
                _itemNames = new List<string>();
                _itemNames.Add(ESS);
                _itemNames.Add(ESS_CATEGORY);
                _nullList = new List<string>();
            }
        }

        /// <summary>
        /// Score requests return stored history, topped up from the server when updating is
        /// enabled. Any other item name builds category-change items from that same score history.
        /// </summary>
        public override IList<FundamentalItem> RequestItems(string symbol, string itemName)
        {
            if (itemName == ESS)
            {
                List<FundamentalItem> symbolItems = null;
                bool useLocalData = false;
                DateTime startDateToDownload;
                DateTime lastStored;
                if (_dataStore.ContainsSymbol(symbol))
                {
                    symbolItems = _dataStore.RequestSymbolItems(symbol, itemName);
                    // A symbol that is in the store but has no items is treated as unknown, so it
                    // takes the full-download branch below.
                    useLocalData = symbolItems != null && symbolItems.Count > 0;
                }
                if (useLocalData)
                {
                    symbolItems = _dataStore.RequestSymbolItems(symbol, itemName);
                    // See if an update is required
    				if( _dataHost.OnDemandUpdateEnabled || _updatingDataSet ) 
					{
									
						// The end date is rolled back to the latest weekday: Saturday becomes
						// Friday, and Sunday goes to Saturday and then Friday.
						startDateToDownload = DateTime.Now.Date;
						while( startDateToDownload.DayOfWeek == DayOfWeek.Saturday || startDateToDownload.DayOfWeek == DayOfWeek.Sunday ) 
							startDateToDownload = startDateToDownload.AddDays(-1);
						// The last stored item is taken as the newest one.
						lastStored = symbolItems[symbolItems.Count-1].Date;
						// A download happens only when the newest stored date is before that
						// weekday and the symbol was not already refreshed by this instance.
						if (lastStored.Date < startDateToDownload && !_updatesToday.Contains (symbol))
						{
							_updatesToday.Add (symbol);
							// The download starts the day after the last stored date, so normally
							// only missing days are asked for.
							List<FundamentalItem> recentItems = GetItemsFromServerForOneSymbol (symbol, lastStored.Date.AddDays (1), startDateToDownload);
							if (recentItems.Count > 0) 
							{
								foreach (FundamentalItem fi in recentItems) 
								{
									// This drops anything the server returns on or before the last
									// stored timestamp, so overlapping data is not appended twice.
									if (fi.Date > lastStored) 
									{
										symbolItems.Add (fi);
									}
								}
								_dataStore.UpdateSymbolItems (symbol, ESS, symbolItems);
								_dataStore.SaveSymbolItems ();
							}
						}
					}
                }
                else
                {
					if (_dataHost.OnDemandUpdateEnabled || _updatingDataSet) 
					{
						// A symbol with no stored data gets a ten-year history. When updating is
						// disabled, nothing is fetched and null is returned.
						symbolItems = GetItemsFromServerForOneSymbol (symbol, DateTime.Now.Date.AddYears (-10), DateTime.Now.Date);
						_dataStore.UpdateSymbolItems (symbol, ESS, symbolItems);
						_dataStore.SaveSymbolItems ();
					}
                }

                return symbolItems;
            }
            else // request category item
            {
                // This goes back through the score path, so a category request can also trigger a
                // download.
                IList<FundamentalItem> scores = RequestItems(symbol, ESS);
                List<FundamentalItem> list = new List<FundamentalItem>();
                if (scores != null && scores.Count > 0)
                {
                    // The first score always yields a category item, and that item has no previous
                    // category set.
                    FundamentalItemESSCategory category = new FundamentalItemESSCategory(ESS_CATEGORY);
                    FundamentalItem scoreItem = scores[0];
                    category.Category = GetCategoryFromScore(scoreItem.Value);
                    category.Value = scoreItem.Value;
                    category.Date = scoreItem.Date;
                    list.Add(category);

                    // now step through subsequent categories
                    // we always return the first one
                    for (int scr = 1; scr < scores.Count; scr++) 
                    {
                        double lastScore = scores[scr - 1].Value;
                        double score = scores[scr].Value;
                        ESSCategories last = GetCategoryFromScore(lastScore);
                        ESSCategories now = GetCategoryFromScore(score);
                        if (last != now)
                        {
                            // create a new category item
                            category = new FundamentalItemESSCategory(ESS_CATEGORY);
                            category.Value = (scores[scr].Value);
                            category.Date = (scores[scr].Date);
                            category.Category = now;
                            category.PreviousCategory = last;
                            // add to list
                            list.Add(category);
                        }
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Band bounds are inclusive at the top. 1 gives VeryBearish, 2.5 Bearish, 7 Neutral, 8.4
        /// Bullish, and anything above 9 VeryBullish. The download filter drops scores of zero or
        /// less, but they would map to VeryBearish.
        /// </summary>
        public ESSCategories GetCategoryFromScore(double score)
        {
            if (score <= 1)
                return ESSCategories.VeryBearish;
            if (score <= 3)
                return ESSCategories.Bearish;
            if (score <= 7)
                return ESSCategories.Neutral;
            if (score <= 9)
                return ESSCategories.Bullish;
            return ESSCategories.VeryBullish;
        }

        private List<FundamentalItem> GetItemsFromServerForOneSymbol(string symbol, DateTime startDate, DateTime endDate)
        {
            // When the response has no entry for the symbol, an empty list is returned, so callers
            // can check Count without a null test.
            Dictionary<string, List<FundamentalItem>> allItemsDictionary = GetItemsFromServer(symbol, startDate, endDate);
            if (allItemsDictionary.ContainsKey(symbol))
                return allItemsDictionary[symbol];
            else
                return new List<FundamentalItem>();           
        }

        /// <summary>
        /// Downloads and parses score history for one symbol or a '|'-joined group of symbols. The
        /// result is a dictionary keyed by the Symbol text in each Event node. Exceptions from the
        /// request or the parsing leave this method and reach the caller.
        /// </summary>
        private Dictionary<string, List<FundamentalItem>> GetItemsFromServer(string symbol, DateTime startDate, DateTime endDate)
        {
            // returns a dictionary keyed by symbol containing corresponding symbol items
            if (startDate < DateTime.Now.AddYears(-20))
                startDate = DateTime.Now.AddYears(-20);
            // Start dates older than twenty years are clamped above. A start date after today
            // returns an empty dictionary with no request made.
            Dictionary<string, List<FundamentalItem>> dict = new Dictionary<string, List<FundamentalItem>>();
            if (startDate > DateTime.Now.Date) // then no download required
                return dict;

            //build our HttpWebRequest
            string url = DataHost.SettingsHost.Get("ESSUrl", @"https://research-relay.example");
            // Dates are sent as month-day-year without leading zeros on month and day.
            HttpWebRequest webPostRequest = (HttpWebRequest)WebRequest.Create(url + "/research/net/API/DataGovernance/RalvaLia?symbols=" + symbol + 
                                               "&startDate=" + startDate.ToString("M-d-yyyy") + 
                                               "&endDate=" + endDate.ToString("M-d-yyyy"));
            var response = (HttpWebResponse)webPostRequest.GetResponse();

            XmlDocument xmlResponseDoc = new XmlDocument();
            xmlResponseDoc.Load(response.GetResponseStream());
            response.Close();

            // The response returns a data node containing Event nodes, one node for each requested symbol
            foreach (XmlNode dataNode in xmlResponseDoc.ChildNodes)
            {
                // Only the first data node is read; the break after its events ends the outer
                // loop.
                if (dataNode.Name == "data")  
                {
                    foreach (XmlNode eventNode in dataNode.ChildNodes)
                    {
                        if (eventNode.Name == "Event")  
                        {
                            List<FundamentalItem> items = null;
                            foreach (XmlNode eventPart in eventNode.ChildNodes)
                            {
                                // An Error part is shown through the current update message, if
                                // one is set, and ends parsing of that event.
                                if (eventPart.Name == "Error") // then the quote API returned an error
                                {
                                    if (_updateMessage != null)
                                        _updateMessage.DisplayUpdateMessage(eventPart.InnerText);
                                    break;
                                }
                                if (eventPart.Name == "Symbol")
                                {
                                    // initialize list to hold new items
                                    items = new List<FundamentalItem>();
                                    string sym = eventPart.InnerText;
                                    // The list is stored in the dictionary before it is filled, so
                                    // items added below show up in the result without being
                                    // assigned again.
                                    dict[sym] = items;
                                }
                                else if (eventPart.Name == "EquitySummaryScoreHistoryList")
                                {
                                    // then step through the list of summary score items
                                    foreach (XmlNode historyNode in eventPart.ChildNodes)
                                    {
                                        if (historyNode.Name == "EquitySummaryScoreHistory")
                                        {
                                            DateTime? reportDate = null;
                                            double score = 0;
                                            int numFirms = 0;
                                            foreach (XmlNode fieldNode in historyNode.ChildNodes)
                                            {
                                                if (fieldNode.Name == "Date")
                                                {
                                                    // The Date text is split on '/' and read as month,
                                                    // day, year in that order.
                                                    string[] parsedDate = fieldNode.InnerText.Split(new char[] { '/' });
                                                    int month = int.Parse(parsedDate[0]);
                                                    int day = int.Parse(parsedDate[1]);
                                                    int year = int.Parse(parsedDate[2]);
                                                    reportDate = new DateTime(year, month, day);
                                                }
                                                else if (fieldNode.Name == "Score")
                                                {
                                                    try
                                                    {
                                                        // A score that fails to parse becomes 0, and the
                                                        // score > 0 check below then discards that history
                                                        // entry.
                                                        score = double.Parse(fieldNode.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                                                    }
                                                    catch
                                                    {
                                                        score = 0;
                                                    }
                                                }
                                                else if (fieldNode.Name == "NumberOfFirms")
                                                {
                                                    numFirms = int.Parse(fieldNode.InnerText);
                                                }
                                            }
                                            // An entry is kept only if it has a positive score, at
                                            // least one firm and a date.
                                            if (score > 0 && numFirms > 0 && reportDate.HasValue)
                                            {
                                                //create and fill a FundamentalItem
                                                // First, check to see that the last item has different values than this item
                                                // This is a safeguard against bad download and redundant data
                                                bool addThis = true;
                                                // An entry with the same score and firm count as the
                                                // previously added one is skipped. This compares
                                                // against the last added entry in server order,
                                                // before sorting.
                                                if (items.Count > 0)
                                                {
                                                    FundamentalItem lastItem = items[items.Count - 1];
                                                    if (lastItem.Value == score && lastItem.GetDetail("firms") == numFirms.ToString())
                                                        addThis = false;
                                                }
                                                if (addThis)
                                                {
                                                    FundamentalItemESS item = new FundamentalItemESS(ESS);
                                                    item.Date = reportDate.Value;
                                                    item.Value = score;
													item.SetDetail ("firms", numFirms.ToString ());
                                                    items.Add(item);
                                                }
                                            }
                                        }
                                    }
                                    // Once the history list has been read, the remaining parts of
                                    // this event are ignored.
                                    break;
                                }
                            }
                            //sort them by date
                            if (items != null)
                                items.Sort(this);
                        }
                    }
                    break;
                }
            }
            return dict;
        }

        /// <summary>
        /// The provider serves no items that are not tied to a symbol, so this returns null and
        /// NonSymbolSpecificItemsProvided is empty.
        /// </summary>
        public override IList<FundamentalItem> RequestItems(string itemName)
        {
            return null;
        }

        public override IList<string> SymbolSpecificItemsProvided
        {
            get { return _itemNames; }
        }

        public override IList<string> NonSymbolSpecificItemsProvided
        {
            get { return _nullList; }
        }

        /// <summary>
        /// The score name creates a score item; every other name creates a category item.
        /// </summary>
        public override FundamentalItem CreateItem(string itemName)
        {
			if (itemName == ESS)
				return new FundamentalItemESS(itemName);
			
            return new FundamentalItemESSCategory(itemName);
        }

        public override string FriendlyName
        {
            get { return "Equity Summary Scores"; }
        }

        public override string Description
        {
            get { return "Provides the Equity Summary Score data."; }
        }

        public override Bitmap Glyph
        {
            get { return Resources.up_buy; }
        }

        public override bool CanDragDropItem(string itemName)
        {
            return true;
        }

        public override void CancelUpdate()
        {
            _cancel = true;
        }

        public override bool SupportsDataSourceUpdate
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Lets GetItemsFromServer show server errors during an update run; cleared only when
        /// UpdateDataSource finishes normally.
        /// </summary>
        IDataUpdateMessage _updateMessage = null;
        /// <summary>
        /// While true, RequestItems downloads even if on-demand updating is disabled;
        /// UpdateDataSource sets it only around its loop over new symbols.
        /// </summary>
        bool _updatingDataSet = false;
        /// <summary>
        /// Symbols already in the store are refreshed in batches of ten; symbols not yet stored are
        /// downloaded one by one afterwards.
        /// </summary>
        public override void UpdateDataSource(DataSource ds, IDataUpdateMessage dataUpdateMsg)
        {
            _updateMessage = dataUpdateMsg;

            _cancel = false;
            dataUpdateMsg.DisplayUpdateMessage("Updating Equity Summary Scores for Dataset ...");
            dataUpdateMsg.ReportUpdateProgress(0);

            int count = 0;
            List<string> batchBuilder = new List<string>();
            List<string> batchNew = new List<string>();
            // Progress is count * 100 / total symbols. With 25 symbols, one full batch reports 40
            // before the remainder is sent.
            foreach (string symbol in ds.Symbols)
            {
                if (_dataStore.ContainsSymbol(symbol))
                {
                    batchBuilder.Add(symbol);
                    if (batchBuilder.Count == 10)
                    {
                        UpdateBatch(batchBuilder, dataUpdateMsg);
                        batchBuilder.Clear();
                        count += 10;
                        dataUpdateMsg.ReportUpdateProgress((count * 100) / ds.Symbols.Count);
                    }
                }
                else
                    batchNew.Add(symbol);

				// On cancel, the method returns without its completion message. _updateMessage stays set.
				if (_cancel)
					return;
            }
			if (_cancel)
				return;

            // The partial batch left after the loop is sent here. Its size is added to count
            // whether or not it was sent.
            if (batchBuilder.Count > 0)
                UpdateBatch(batchBuilder, dataUpdateMsg);

            count += batchBuilder.Count;
            if (ds.Symbols.Count > 0)
                dataUpdateMsg.ReportUpdateProgress((count * 100) / ds.Symbols.Count);

            _updatingDataSet = true;
            foreach (string newsymbol in batchNew)
            {
                try
                {
                    // the Request method fetches the item when the local data store doesn't have it, 
                    // and stores it into the store
                    IList<FundamentalItem> list = this.RequestItems(newsymbol, ESS);
                    if (list.Count > 0)
                        dataUpdateMsg.DisplayUpdateMessage(list.Count + " Scores added to " + newsymbol + ".");
					
					// Cancelling between symbols returns early and ends the dataset updating;
					// _updateMessage stays set.
					if (_cancel)
					{
						_updatingDataSet = false;
						return;
					}

                    // Each new symbol adds one to count whether or not it returned scores, so
                    // progress reaches 100 once the loop finishes without cancelling.
                    count++;
                    dataUpdateMsg.ReportUpdateProgress((count * 100) / ds.Symbols.Count);
                    // Lets the UI process pending events between downloads, which is how a cancel
                    // request can set _cancel during the loop.
                    Application.DoEvents();
                }
                catch (Exception exc)
                {
                    // A failure on one symbol is reported, and the loop moves on to the next
                    // symbol.
                    dataUpdateMsg.DisplayUpdateMessage("Error encountered during update: " + exc.Message);
                }
            }
            _updatingDataSet = false;
            dataUpdateMsg.DisplayUpdateMessage("Equity Summary Scores data update complete.");
            _updateMessage = null;
        }

        /// <summary>
        /// Sends one request for the whole batch, starting the day after the earliest last-updated
        /// date among its symbols and ending tomorrow.
        /// </summary>
        private void UpdateBatch(List<string> list, IDataUpdateMessage updateMessage)
        {
            string symbols = "";
            string symbolsWithDelimiter = "";
            DateTime startDate = DateTime.MaxValue;
            foreach (string symbol in list)
            {
                if (symbols != "")
                {
                    symbols += ",";
                    symbolsWithDelimiter += "|";
                }
                symbols += symbol;
                symbolsWithDelimiter += symbol;
                // The earliest date wins, so the request covers the most out-of-date symbol.
                // Symbols that are more recent get overlapping data, which the date filter below
                // discards.
                if (_dataStore.SymbolLastUpdated(symbol).Date < startDate)
                    startDate = _dataStore.SymbolLastUpdated(symbol).Date;
            }
            updateMessage.DisplayUpdateMessage("Updating " + symbols + " ...");

            int numAdded = 0;
            try
            {
                // The end date is tomorrow, so today's scores are included.
                Dictionary<string, List<FundamentalItem>> dict = GetItemsFromServer(symbolsWithDelimiter, startDate.AddDays(1), DateTime.Now.Date.AddDays(1));
                // The dictionary is keyed by symbol containing corresponding symbol items 					
                foreach (string symbol in dict.Keys)
                {
                    List<FundamentalItem> newItems = dict[symbol];

                    List<FundamentalItem> fetchedItems = _dataStore.RequestSymbolItems(symbol, ESS);
                    // With an empty store entry, anything from the last twenty years is accepted.
                    DateTime oldestNewItemToAdd = DateTime.Now.AddYears(-20);
                    if (fetchedItems.Count > 0)
                        oldestNewItemToAdd = fetchedItems[fetchedItems.Count - 1].Date;

                    // we may not receive exactly the requested date range. Some continuous future symbols didn't allow this.
                    foreach (FundamentalItem newItem in newItems)
                    {
                        // Only items strictly newer than the last stored item are appended. If the
                        // last stored date is D and items dated D and D+1 arrive, only the D+1
                        // item is added.
                        if (newItem.Date > oldestNewItemToAdd)
                        {
                            numAdded++;
                            fetchedItems.Add(newItem);
                        }
                    }
                    _dataStore.UpdateSymbolItems(symbol, ESS, fetchedItems);
                    // The store is saved once per symbol returned, not once per batch.
                    _dataStore.SaveSymbolItems();
                }
                updateMessage.DisplayUpdateMessage(numAdded + " new Scores added.");
            }
            catch (Exception exc)
            {
                // Any exception from the download or the parsing is reported and ends this batch
                // only; the caller goes on with later batches.
                updateMessage.DisplayUpdateMessage("Error encountered during update: " + exc.Message);
            }
        }

        public override bool SupportsProviderUpdate
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Builds the list of symbols to refresh, optionally deleting stored files for symbols
        /// outside the data sources, then refreshes the list in batches of ten.
        /// </summary>
        public override void UpdateProvider(IDataUpdateMessage dataUpdateMsg, List<DataSource> dataSources, bool updateNonDSSymbols, bool deleteNonDSSymbols)
        {
			List<string> newsymbollist = new List<string> ();
            String deleted = "";
            int ndeleted = 0;
            if (dataSources.Count > 0)
            {
                // With data sources given and updateNonDSSymbols false, the list is the sorted,
                // duplicate-free union of their symbols.
                if (!updateNonDSSymbols)
                {
                    foreach (DataSource ds in dataSources)
                    {
                        foreach (string s in ds.Symbols)
                        {
                            if (!newsymbollist.Contains(s))
                                newsymbollist.Add(s);
                        }
                    }
                    newsymbollist.Sort();

                    if (deleteNonDSSymbols) // then delete the files on disk
                    {
                        // The symbols considered for deletion are those found as files in the
                        // providers' folders, not those in this provider's store.
                        List<string> existingsymbols = getAllSymbols(dataSources);
                        // run through symbols existing on disk.  For each symbol not in newsymbollist, delete it.
                        foreach (string s in existingsymbols)
                        {
                            if (!newsymbollist.Contains(s))
                            {
                                _dataStore.RemoveFile(s);// delete it
                                if (deleted != "")
                                    deleted += ", ";
                                deleted += s;
                                ndeleted++;
                            }
                        }

                    }
                }
                else 
                {
                    // With updateNonDSSymbols set, every symbol found in the data sources'
                    // provider folders is refreshed.
                    newsymbollist = this.getAllSymbols(dataSources);
                }
            }
            else
            {
                // we have been asked to update all symbols for a given provider, but did not provide a symbol list,
                // so we need to fetch everything.  Lets use DratefenStaticProvider to get symbols from the other data providers.
                DratefenStaticProvider staticProvider = new DratefenStaticProvider();
                staticProvider.Initialize(DataHost);

                List<string> allExistingSymbols = staticProvider.DataStore.GetExistingSymbols();
                if (!updateNonDSSymbols)
                {
                    List<string> symbolsToKeep = new List<string>();
                    foreach (DataSource ds in staticProvider.DataHost.DataSources)
                        symbolsToKeep.AddRange(ds.Symbols); // copies values, not references

                    foreach (string s in allExistingSymbols)
                    {
                        if (symbolsToKeep.Contains(s))
                            newsymbollist.Add(s);
                        else if (deleteNonDSSymbols)
                        {
                            _dataStore.RemoveFile(s);
                            if (deleted != "")
                                deleted += ", ";
                            deleted += s;
                            ndeleted++;
                        }
                    }
                }
                else
                {
                    newsymbollist = allExistingSymbols;
                }
            }

            if (deleteNonDSSymbols && ndeleted > 0)
            {
                dataUpdateMsg.DisplayUpdateMessage("Deleted Symbols " + deleted);
                dataUpdateMsg.DisplayUpdateMessage("Deleted " + ndeleted + " Symbol data files");
            }

            _cancel = false;
            // An empty list ends the run with a message, before any progress is reported.
            if (newsymbollist.Count == 0)
            {
                dataUpdateMsg.DisplayUpdateMessage("No Equity Summary Scores data has been downloaded yet.  Update one or more individual Datasets to collect ESS data.");
                return;
            }

            dataUpdateMsg.DisplayUpdateMessage("Updating Equity Summary Scores for " + newsymbollist.Count + " symbols ...");
            dataUpdateMsg.ReportUpdateProgress(0);


            int count = 0;
            List<string> batchSymbols = new List<string>();
            foreach (string symbol in newsymbollist)
            {
                // Empty symbols, and symbols whose first character is not a letter, are skipped.
                if (!string.IsNullOrEmpty(symbol) && char.IsLetter(symbol.First()))
                {
                    batchSymbols.Add(symbol);
                    if (batchSymbols.Count == 10)
                    {
                        UpdateBatch(batchSymbols, dataUpdateMsg);
                        batchSymbols.Clear();
                        count += 10;
                        // Progress counts only full batches; the skipped symbols and the final
                        // partial batch are covered by the fixed 100 reported at the end.
                        dataUpdateMsg.ReportUpdateProgress((count * 100) / newsymbollist.Count);
                    }
                    Application.DoEvents();
                    if (_cancel)
                        return;
                }
            }
            Application.DoEvents();
            if (_cancel)
                return;

            if (batchSymbols.Count > 0)
                UpdateBatch(batchSymbols, dataUpdateMsg);

            dataUpdateMsg.ReportUpdateProgress(100);
            dataUpdateMsg.DisplayUpdateMessage("Equity Summary Scores data update complete.");
            
            return;
        }

		/// <summary>
		/// Orders items by date ascending; items with equal dates compare as 0.
		/// </summary>
		public int Compare (FundamentalItem x, FundamentalItem y)
		{
			return x.Date.CompareTo (y.Date);
		}

		/// <summary>
		/// Recursively collects symbols from the .wl file names in a folder and all its subfolders,
		/// adding each symbol only once. A folder that does not exist adds nothing.
		/// </summary>
		private void ProcessFolder (string folder, List<string> symbolList)
		{
			if (Directory.Exists (folder)) {
				var files = Directory.GetFiles (folder, "*.wl");
				for (int i = 0; i < files.Length; i++) {
					string s = Path.GetFileNameWithoutExtension (files[i]);
					s = SymbolFileNameConverter.FileNameToSymbol (s);
					if (!symbolList.Contains (s))
						symbolList.Add (s);
				}
				var dirs = Directory.GetDirectories (folder);
				for (int i = 0; i < dirs.Length; i++)
					ProcessFolder (dirs [i], symbolList);
			} 
		}

		/// <summary>
		/// Each distinct provider is scanned once. Its folder is BaseDataFolder plus the
		/// ProviderName of the first data source that uses it.
		/// </summary>
		private List<string> getAllSymbols (List<DataSource> dataSources)
		{
			List<string> symbols = new List<string>();
			List<StaticDataProvider> providers = new List<StaticDataProvider> ();
		
			foreach (DataSource ds in dataSources) {
				if (!providers.Contains (ds.Provider)) {
					providers.Add (ds.Provider);
					string path = ds.Provider.DataHost.BaseDataFolder;
					path += "\\" + ds.ProviderName;
					ProcessFolder (path, symbols);
				} 
			} 
			return symbols;
		}
	}
}
