using System;
using System.Collections.Generic;
using RalvaLia;
using System.Xml;
using System.Windows.Forms;
using System.Collections;
using System.Security.Cryptography;
using System.Reflection;
using System.Drawing;

namespace RalvaLia.DataProviders
{
	public class DratefenWSODSecuritySentimentProvider : DratefenWSODProvider
	{
		Dictionary<String, Type> _itemNames = new Dictionary<String, Type>();				// stores FundamentalItem Types
		Dictionary<String, String> _items = new Dictionary<string, string>();	// stores FundamentalItemName, human-readable description pairs
		List<string> _canDragDropItems = new List<string>();
        List<String> _allDragDropItems = new List<string>();
		List<String> _chartableItems = new List<string>();
		private static string m_api = "securitysentiment.asp";


		public DratefenWSODSecuritySentimentProvider(): base() 
		{
		}

		public override FundamentalItem CreateItem(string itemName)
        {
            Type itemtype;

            // Registered names are built through reflection, so the item type needs a public
            // constructor that takes the name string. Unknown names get a plain FundamentalItem.
            if (_itemNames.TryGetValue(itemName, out itemtype))
				return (FundamentalItem)Activator.CreateInstance(itemtype, new object[] {itemName});
			else
				return new FundamentalItem(itemName);
        }

        public override void Initialize(IDataHost dataHost)
        {
			base.Initialize(dataHost);

            // _symbolFundamentalItems and _itemDescriptions are parallel arrays, indexed by the
            // same i. Dictionary.Add throws on a repeated name, including a second call to
            // Initialize.
            for (int i = 0; i < FundamentalItemInsiderTransaction._symbolFundamentalItems.Length; ++i)
            {
                string itemName = FundamentalItemInsiderTransaction._symbolFundamentalItems[i];
                _chartableItems.Add(itemName);
				_allDragDropItems.Add(itemName);
                _itemNames.Add(itemName, typeof(FundamentalItemInsiderTransaction));
                _items.Add(itemName, FundamentalItemInsiderTransaction._itemDescriptions[i]);
            }

			foreach (string name in _canDragDropItems)
				_allDragDropItems.Add(name);

		}

        /// <summary>
        /// The friendly name that appears in the RalvaLia Data Source Tab.
        /// </summary>
        public override String FriendlyName
        {
            get
            {
                return "Dratefen Security Sentiment Data for Securities";

            }
        }

        public override String Description
        {
            get
            {
                return "Returns historical security sentiment data, supplied by Wall Street On Demand.";
            }
        }

        /// <summary>
        /// All data provider classes that extend FundamentalDataProvider are required to implement the RequestItems method.
        /// 
        /// Once all of the data is downloaded, RequestItems is called by the Local Cache Manager to load the desired data item. 
        /// </summary>
        /// <param name="symbol">The symbol being requested.</param>
        /// <param name="itemName">The item being requested.</param>
        /// <returns>A list of FundamentalItems that combined compose the requested fundamental item.</returns>
        public override IList<FundamentalItem> RequestItems(string symbol, string itemName)
        {
            ResetRootPath();
			List<FundamentalItem> items = new List<FundamentalItem>();

			// These four names, including the literal "Insider Transactions", all return the
			// derived net series. Any other name is read as stored.
			if (itemName == FundamentalItemInsiderTransaction.m_fItemNet || itemName == FundamentalItemInsiderTransaction.m_fItem
				|| itemName == "Insider Transactions" || itemName == FundamentalItemInsiderTransaction.m_fItemElement) {
				// first get buys and sells, then create nets at same dates
				List<FundamentalItem> buys = _dataStore.RequestSymbolItems(symbol, FundamentalItemInsiderTransaction.m_fItemBuy);
				List<FundamentalItem> sells = _dataStore.RequestSymbolItems(symbol, FundamentalItemInsiderTransaction.m_fItemSell);
				// merge sorted lists
				int buyIndex = 0;
				int sellIndex = 0;
				// Both lists must already be sorted by ascending date. This is a merge, so an
				// unsorted input gives nets that pair the wrong days or never pair them at all.
				while (buyIndex < buys.Count && sellIndex < sells.Count) {
					// When a buy and a sell fall on the same date, they become one net item and
					// both indexes advance. A date with only buys or only sells is copied under
					// the net name by copyTo, which negates sells.
					if (buys[buyIndex].Date == sells[sellIndex].Date) {
						// add "net"
						items.Add(createNet(buys[buyIndex++], sells[sellIndex++]));
					}
					else if (buys[buyIndex].Date < sells[sellIndex].Date) {
						// add "buy" with different name
						items.Add(copyTo(buys[buyIndex++], FundamentalItemInsiderTransaction.m_fItemNet));
					}
					else {
						// add "sell" with different name
						items.Add(copyTo(sells[sellIndex++], FundamentalItemInsiderTransaction.m_fItemNet));
					}
				}
				// At most one of these two loops runs. It appends whatever is left in the longer
				// list, already in date order.
				while (buyIndex < buys.Count)
					items.Add(copyTo(buys[buyIndex++], FundamentalItemInsiderTransaction.m_fItemNet));
				while (sellIndex < sells.Count)
					items.Add(copyTo(sells[sellIndex++], FundamentalItemInsiderTransaction.m_fItemNet));
			}
			else {
				// don't need to calculate 
				items = _dataStore.RequestSymbolItems(symbol, itemName);
			}
			return items;
        }

        /// <summary>
        /// Returns the items available for this provider.
        /// </summary>
        /// <returns>An IList<string> of the Fundamental Items supporting symbols</returns>
		public override IList<String> SymbolSpecificItemsProvided
        {
            get 
            {
                return new List<string>(_itemNames.Keys);
            }
        }

        /// <summary>
        /// Returns an IList<string> of items that can be dragged and dropped into the DataSource.
        /// </summary>
        /// <param name="ignoreDragandDrop">If True, return all available items.</param>
        /// <returns>An IList<string> of the Fundamental Items supporting symbols that can be dragged and dropped into the DataSource</returns>
        public override IList<String> SymbolSpecificDragDropItems(bool ignoreDragandDrop)
        { 
            if (ignoreDragandDrop)
                return _allDragDropItems;
            else
			    return _canDragDropItems;
        }

        public override bool SupportsProviderUpdate
        {
            get { return true; }
        }

        /// <summary>
        /// Retrieve a list of fundamental items that are charted by default in the Local Cache.
        /// </summary>
        public override IList<string> ChartableItems
        {
            get { return _chartableItems; }
        }

        public override bool CanDragDropItem(string itemName)
        {
            return _canDragDropItems.Contains(itemName);
        }

        /// <summary>
        /// Gives a short description of the fundamental item.
        /// </summary>
        /// <param name="itemName">The name of the fundamental item, where the hierarchy is denoted by backslashes.</param>
        /// <returns>A short description of the fundamental item.</returns>
        public override string ItemDescription(string itemName)
        {
            string itemDescription;
            if (_items.TryGetValue(itemName, out itemDescription))
                return itemDescription;
            else
				return itemName;
        }

        /// <summary>
        /// Retrieve the name of the pane in which to display this item by default in the Local Cache.
        /// </summary>
        /// <param name="itemName">The name of the fundamental item.</param>
        /// <returns>The name of the default chart pane, or empty string to use the default pane.</returns>
        public override string ItemPane(string itemName)
        {
            Type itemtype;

            if (_itemNames.TryGetValue(itemName, out itemtype))
            {
                // The public static m_fItem field of the item type names the pane. Every insider
                // item therefore shares one pane, and other names fall back to their own name.
                FieldInfo fItem = itemtype.GetField("m_fItem", BindingFlags.Static | BindingFlags.Public);
                if (fItem != null)
                    return (string)fItem.GetValue(null);
            }
            return itemName;
        }

        /// <summary>
        /// If true, provider supplies data for symbols not listed by RalvaLia. 
        /// </summary>
        public override bool SupportsDataSourceUpdate
        {
            get { return true; }
        }

		protected override String API
		{
			get { return m_api; }
		}


		protected override bool ProcessSymbolDataXML(XmlNode fromNode) {
			var status = getXMLText(fromNode, "status");
			var iSymbol = getXMLText(fromNode, "input_symbol");

			// can't find a single xml file with description of this status NodeValue, 
			// so will hard code most common value
			if (status != "1") {
				_dataUpdateMsg.DisplayUpdateMessage(iSymbol + "\t" + "Provider does not recognize symbol");
				return false;
			}

			string itemName = "";
			int record_count = 0;
            bool anySymbols = false;

			foreach (XmlNode fromItemNode in fromNode.ChildNodes) {
				// read symbol from node
				if (_cancel)
					return false;
				if (fromItemNode.Name == FundamentalItemInsiderTransaction.m_fItemElement) {
					itemName = FundamentalItemInsiderTransaction.m_fItem;
					record_count = int.Parse(getXMLText(fromItemNode, "record_count"));
					if (record_count > 0) {
						var dates = parseDateStrings(getXMLText(fromItemNode, "date"));
						// The count is clipped to the number of parsed dates so that dates[i]
						// stays in range.
						if (record_count > dates.Count)
							record_count = dates.Count;    // in case, any inconsistency in records
						var transType = parseXMLText(getXMLText(fromItemNode, FundamentalItemInsiderTransaction._elementNames[0]));
						var shares = parseXMLText(getXMLText(fromItemNode, FundamentalItemInsiderTransaction._elementNames[1]));
						var insiders = parseXMLText(getXMLText(fromItemNode, FundamentalItemInsiderTransaction._elementNames[2]), ',');
						var insiderTitles = parseXMLText(getXMLText(fromItemNode, FundamentalItemInsiderTransaction._elementNames[3]), ',');
						List<FundamentalItem> sellItems = new List<FundamentalItem>();
						List<FundamentalItem> buyItems = new List<FundamentalItem>();
						int sellCount = 0;
						FundamentalItem insiderSell = null;
						int buyCount = 0;
						FundamentalItem insiderBuy = null;
						// The start date only acts as a value the first record's date will differ
						// from. It never reaches an item, because the counts are still zero at the
						// first flush.
						DateTime currentDate = DateTime.FromOADate(0);
						// Records for one date are grouped only while they are next to each other.
						// If a date comes back after another date, a second item with that same
						// date is produced.
						for (int i = 0; i < record_count; ++i) {
							// Records whose parallel lists are too short, or whose shares do not
							// parse, throw and are skipped so the rest of the symbol still loads.
							try {
								// The finished items for the previous date are flushed before
								// currentDate moves on. Otherwise they would be stamped with the
								// new date.
								if (currentDate != dates[i]) {
									if (sellCount > 0) {
										// save the info to item
										insiderSell.SetDetail(FundamentalItemInsiderTransaction.attrTransCount, sellCount.ToString());
										sellItems.Add(insiderSell);
										sellCount = 0;
										insiderSell = null;
									}
									if (buyCount > 0) {
										insiderBuy.SetDetail(FundamentalItemInsiderTransaction.attrTransCount, buyCount.ToString());
										buyItems.Add(insiderBuy);
										buyCount = 0;
										insiderBuy = null;
									}
									currentDate = dates[i];
								}
								// Read before a count is raised, so a record whose shares do not
								// parse, or that has no insider or title, adds nothing.
								float recordShares = float.Parse(shares[i], CULTURE);
								string recordInsider = insiders[i], recordTitle = insiderTitles[i];
								// mark 'S' and 'B' only, ignore everything else here
								if ("S" == transType[i]) {
									if (insiderSell == null) {
										insiderSell = new FundamentalItemInsiderTransaction(FundamentalItemInsiderTransaction.m_fItemSell);
										insiderSell.Date = currentDate;
										// leave insiderSell attributes NumInsidersN blank to indicate no info
										insiderSell.SetDetail(FundamentalItemInsiderTransaction.attrTransType, FundamentalItemInsiderTransaction.attrTransTypeSell);
										insiderSell.Value = 0.0;
									}
									++sellCount;
									// Entries are numbered from 1 within the date, and the item
									// Value totals the shares. For example, sells of 100 and 250
									// on one day give Value 350 and a count of 2.
									insiderSell.SetDetail(FundamentalItemInsiderTransaction.attrInsider + sellCount.ToString(), recordInsider);
									insiderSell.SetDetail(FundamentalItemInsiderTransaction.attrTitle + sellCount.ToString(), recordTitle);
									insiderSell.SetDetail(FundamentalItemInsiderTransaction.attrShares + sellCount.ToString(), shares[i]);
									insiderSell.Value += recordShares;
								}
								else if ("B" == transType[i]) {
									if (insiderBuy == null) {
										insiderBuy = new FundamentalItemInsiderTransaction(FundamentalItemInsiderTransaction.m_fItemBuy);
										insiderBuy.Date = currentDate;
										// leave insiderBus attributes NumInsidersN blank to indicate no info
										insiderBuy.SetDetail(FundamentalItemInsiderTransaction.attrTransType, FundamentalItemInsiderTransaction.attrTransTypeBuy);
										insiderBuy.Value = 0.0;
									}
									++buyCount;
									insiderBuy.SetDetail(FundamentalItemInsiderTransaction.attrInsider + buyCount.ToString(), recordInsider);
									insiderBuy.SetDetail(FundamentalItemInsiderTransaction.attrTitle + buyCount.ToString(), recordTitle);
									insiderBuy.SetDetail(FundamentalItemInsiderTransaction.attrShares + buyCount.ToString(), shares[i]);
									insiderBuy.Value += recordShares;
								}
							} catch (Exception) {
								// do nothing, just skip
							}
						}
						// need to finish with last item
						try {
							if (sellCount > 0) {
								insiderSell.SetDetail(FundamentalItemInsiderTransaction.attrTransCount, sellCount.ToString());
								sellItems.Add(insiderSell);
							}
							if (buyCount > 0) {
								insiderBuy.SetDetail(FundamentalItemInsiderTransaction.attrTransCount, buyCount.ToString());
								buyItems.Add(insiderBuy);
							}
							// update fundamental items
							if (sellItems.Count > 0){
								_dataStore.UpdateSymbolItems(iSymbol, FundamentalItemInsiderTransaction.m_fItemSell, sellItems);
								anySymbols = true;
							}
							if (buyItems.Count > 0){
								_dataStore.UpdateSymbolItems(iSymbol, FundamentalItemInsiderTransaction.m_fItemBuy, buyItems);
								anySymbols = true;
							}
						} catch (Exception exc) {
							// this should absolutely never happen, as we checked data above
							_dataUpdateMsg.DisplayUpdateMessage(iSymbol + "\t" + "Error: " + exc.Message);
						}
					}
					_dataUpdateMsg.DisplayUpdateMessage(iSymbol + "\t" + record_count + "\t" + itemName + " updated");
				}
			}
			try
			{
				// Saving happens once per response and only when some buy or sell list was
				// updated.
				if (anySymbols)
					_dataStore.SaveSymbolItems();
			}
			catch(Exception e)
			{
				_dataUpdateMsg.DisplayUpdateMessage(iSymbol + "\t" + "Error: " + e.Message);
			}
			// This returns true even when saving failed, because the failure is only reported as a
			// message.
			return true;
        }


		protected void ProcessFundamentalItemXML(XmlNode fromNode, string sym) {

		}


		// this function must be called only from items, which exists in database (buy or sell)
		private FundamentalItemInsiderTransaction copyTo(FundamentalItem source, string itemName) {
			var item = new FundamentalItemInsiderTransaction(itemName);
			// invert value if sell (that differs for different actions!)
			if (source.Name != FundamentalItemInsiderTransaction.m_fItemSell)
				item.Value = source.Value;
			else
				item.Value = -source.Value;
			item.Date = source.Date;
			item.SetDetail(FundamentalItemInsiderTransaction.attrTransCount, source.GetDetail(FundamentalItemInsiderTransaction.attrTransCount));
			item.SetDetail(FundamentalItemInsiderTransaction.attrTransType, source.GetDetail(FundamentalItemInsiderTransaction.attrTransType));
			int count = int.Parse(source.GetDetail(FundamentalItemInsiderTransaction.attrTransCount));
			for (int i = 1; i <= count; ++i) {
				var attr = FundamentalItemInsiderTransaction.attrInsider + i.ToString();
				item.SetDetail(attr, source.GetDetail(attr));
				attr = FundamentalItemInsiderTransaction.attrTitle + i.ToString();
				item.SetDetail(attr, source.GetDetail(attr));
				attr = FundamentalItemInsiderTransaction.attrShares + i.ToString();
				item.SetDetail(attr, source.GetDetail(attr));
			}
			return item;
		}

		/// <summary>
		/// The net value is buy minus sell, for example 1200 bought and 500 sold gives 700. The
		/// date is taken from the buy item, and the caller only pairs items with equal dates.
		/// </summary>
		private FundamentalItemInsiderTransaction createNet(FundamentalItem item1, FundamentalItem item2) {
			var item = new FundamentalItemInsiderTransaction(FundamentalItemInsiderTransaction.m_fItemNet);
			FundamentalItemInsiderTransaction buy, sell;
			if (item1.Name == FundamentalItemInsiderTransaction.m_fItemBuy) {
				buy = item1 as FundamentalItemInsiderTransaction;
				sell = item2 as FundamentalItemInsiderTransaction;
			}
			else {
				sell = item1 as FundamentalItemInsiderTransaction;
				buy = item2 as FundamentalItemInsiderTransaction;
			}
			item.Value = buy.Value - sell.Value;
			item.Date = buy.Date;
			item.SetDetail(FundamentalItemInsiderTransaction.attrTransType, FundamentalItemInsiderTransaction.attrTransTypeNet);
			int buyCount = int.Parse(buy.GetDetail(FundamentalItemInsiderTransaction.attrTransCount));
			int sellCount;
			for (int i = 1; i <= buyCount; ++i) {
				item.SetDetail(FundamentalItemInsiderTransaction.attrTransType + i.ToString(), FundamentalItemInsiderTransaction.attrTransTypeBuy);
				var attr = FundamentalItemInsiderTransaction.attrInsider + i.ToString();
				item.SetDetail(attr, buy.GetDetail(attr));
				attr = FundamentalItemInsiderTransaction.attrTitle + i.ToString();
				item.SetDetail(attr, buy.GetDetail(attr));
				attr = FundamentalItemInsiderTransaction.attrShares + i.ToString();
				item.SetDetail(attr, buy.GetDetail(attr));
			}
			sellCount = int.Parse(sell.GetDetail(FundamentalItemInsiderTransaction.attrTransCount));
			// Sell entries are numbered after the buy entries. With 2 buys and 3 sells, the sells
			// become entries 3 to 5 and the count becomes 5.
			for (int i = 1; i <= sellCount; ++i) { 
				int ind = buyCount + i;
				item.SetDetail(FundamentalItemInsiderTransaction.attrTransType + ind.ToString(), FundamentalItemInsiderTransaction.attrTransTypeSell);
				item.SetDetail(FundamentalItemInsiderTransaction.attrInsider + ind.ToString(), sell.GetDetail(FundamentalItemInsiderTransaction.attrInsider + i.ToString()));
				item.SetDetail(FundamentalItemInsiderTransaction.attrTitle + ind.ToString(), sell.GetDetail(FundamentalItemInsiderTransaction.attrTitle + i.ToString()));
				item.SetDetail(FundamentalItemInsiderTransaction.attrShares + ind.ToString(), sell.GetDetail(FundamentalItemInsiderTransaction.attrShares + i.ToString()));
			}
			buyCount += sellCount;
			item.SetDetail(FundamentalItemInsiderTransaction.attrTransCount, buyCount.ToString());
		return item;
		}


	}


	/// <summary>
	/// This is a read-only view over the passed array itself, not a copy. Later writes to that
	/// array show through it.
	/// </summary>
	public class ConstArray<T>
	{
	  private T[] _array;
		public ConstArray(T[] array)
	  {
	    _array = array;
	  }

	  public T this[int index]
	  {
	    get { return _array[index]; }
	  }

	  public int Length
	  {
	    get { return _array.Length; }
	  }
	}

	public class Nop {};

    public class FundamentalItemDividend : FundamentalItem
    {
        static Bitmap _glyph = Properties.Resources.Dividends;
        public FundamentalItemDividend(string name) : base(name) { }
        public override string FormatValue()
        {
            // Amounts below one cent get four decimals so they do not display as zero. For example
            // 0.0025 reads 0.0025 rather than 0.00, in the current culture's currency format.
            if (Value < 0.01)
               return Value.ToString("C4") + " per share Dividend";
            else
                return Value.ToString("C") + " per share Dividend";
        }
        public override Bitmap Glyph
        {
            get { return _glyph; }
        }
    
    }

}
