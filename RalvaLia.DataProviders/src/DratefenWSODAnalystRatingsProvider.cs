/*
 * Supplies analyst rating records for securities: it turns a symbol's XML response into rating
 * items split into upgrades, downgrades and other ratings, stores each group in the data store
 * under its own item name, and on request merges the stored upgrades and downgrades into one list
 * ordered by date. Initialize fills the item-name list and the description dictionary from
 * parallel arrays, so CreateItem, ItemDescription and SymbolSpecificItemsProvided give their
 * specific answers only after it has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace RalvaLia.DataProviders
{
    /// <summary>
    /// This RalvaLiaDataProvider provides analyst ratings data from Dratefen API. 
    /// </summary>
    public class DratefenWSODAnalystRatingsProvider : DratefenWSODProvider
    {
        /// <summary>
        /// Filled by Initialize; until then CreateItem returns a plain FundamentalItem for every
        /// name.
        /// </summary>
        private List<string> _itemNames = new List<string>();
        private Dictionary<string, string> _items = new Dictionary<string, string>();
        /// <summary>
        /// Parallel to _itemDescriptions: entry i is described by description i, so both arrays
        /// must keep the same length and order.
        /// </summary>
        private string[] _symbolFundamentalItems =
            new string[] { m_fItemAll, m_fItemUp, m_fItemDown };
        private string[] _itemDescriptions = new string[] {
            "Analyst ratings appear as a normalized numerical rating: 1 (Buy) - 5 (Sell). This is a composite of the analyst upgrades and downgrades, useful in the rules.",
            "Analyst Upgrades appear as a normalized numerical rating: 1 (Buy) - 5 (Sell)",
            "Analyst Downgrades appear as a normalized numerical rating: 1 (Buy) - 5 (Sell)" };
        /// <summary>
        /// Indexed by the constants FN through AN below, which select the XML element for each
        /// record field.
        /// </summary>
        private string[] m_elementNames = new String[] { "firmName", "NormalizedRating", "ActionCode",
              "PrevNormalizedRating", "NormalizedNumericalRating", "AnalystName" };
        const int FN = 0;
        const int NR = 1;
        const int AC = 2;
        const int PNR = 3;
        const int NNR = 4;
        const int AN = 5;
        public static string attrFirmName = "firm name";
        public static string attrNormRating = "normalized rating";
        public static string attrActionCode = "action code";
        public static string attrPrevNormRating = "prev normalized rating";
        public static string attrAnalystName = "analyst name";
        public static string attrActionCodeUp = "UPGRADE";
        public static string attrActionCodeDown = "DOWNGRADE";
        /// <summary>
        /// Only a request name: records are stored under m_fItem, m_fItemUp or m_fItemDown, never
        /// under this one.
        /// </summary>
        public static string m_fItemAll = "all analyst ratings";
        public static string m_fItemUp = "analyst upgrade";
        public static string m_fItemDown = "analyst downgrade";
        private static string m_api = "analystrating.asp";
        /// <summary>
        /// Not in _symbolFundamentalItems, so CreateItem gives a plain FundamentalItem for it and
        /// ItemDescription echoes the name back.
        /// </summary>
        private static string m_fItem = "analyst ratings";

        public override FundamentalItem CreateItem(string itemName)
        {
            if (_itemNames.Contains(itemName))
                return new FundamentalItemAnalystRating(itemName);
            else return new FundamentalItem(itemName);
        }
        public override void Initialize(IDataHost dataHost)
        {
            base.Initialize(dataHost);
            for (int i = 0; i < _symbolFundamentalItems.Length; i++)
            {
                _itemNames.Add(_symbolFundamentalItems[i]);
                // Dictionary.Add throws on a duplicate key, so Initialize can run only once per
                // instance.
                _items.Add(_symbolFundamentalItems[i], _itemDescriptions[i]);
            }
        }
        public override string FriendlyName { get { return "Dratefen Analyst Ratings Data for Securities"; } }
        public override string Description { get { return "Returns historical analyst ratings data, supplied by Wall Street On Demand."; } }

        public override string ItemDescription(string itemName)
        {
            string d;
            // Unknown names fall back to the name itself as their description.
            if (_items.TryGetValue(itemName, out d))
                return d;
            else
                return itemName;
        }

        public override IList<FundamentalItem> RequestItems(string symbol, string itemName)
        {
            ResetRootPath();
            List<FundamentalItem> items = new List<FundamentalItem>();
            // Both names merge only the stored upgrade and downgrade lists; records stored under
            // m_fItem for other action codes are not included, while any other name is passed
            // straight to the store.
            if (itemName == m_fItem || itemName == m_fItemAll)
            {
                // Merge up and down items into one set
                List<FundamentalItem> up = _dataStore.RequestSymbolItems(symbol, m_fItemUp);
                List<FundamentalItem> down = _dataStore.RequestSymbolItems(symbol, m_fItemDown);
                int upIndex = 0;
                int downIndex = 0;
                // Two-way merge: with upgrades on Jan 3 and Jan 10 and a downgrade on Jan 5, the
                // result is Jan 3 up, Jan 5 down, Jan 10 up. On equal dates the upgrade comes
                // first, and the output is in date order only if both stored lists are.
                while (upIndex < up.Count && downIndex < down.Count)
                {
                    if (up[upIndex].Date <= down[downIndex].Date)
                        items.Add(up[upIndex++]);
                    else
                        items.Add(down[downIndex++]);
                }
                // Once one list is exhausted, the rest of the other is appended unchanged; at most
                // one of these two loops adds anything.
                while (upIndex <= up.Count - 1)
                    items.Add(up[upIndex++]);
                while (downIndex <= down.Count - 1)
                    items.Add(down[downIndex++]);
            }
            else
                items = _dataStore.RequestSymbolItems(symbol, itemName);
            return items;
        }
        public override bool SupportsProviderUpdate { get { return true; } }
        public override bool SupportsDataSourceUpdate { get { return true; } }
        public override IList<string> SymbolSpecificItemsProvided { get { return _itemNames; } }
        public override bool CanDragDropItem(string itemName) { return false; }
        public override string ItemPane(string itemName) { return "Analyst Ratings"; }
        protected override string API { get { return m_api; } }
        protected override bool ProcessSymbolDataXML(XmlNode fromNode)
        {
            string status = getXMLText(fromNode, "status"),
                inputSymbol = getXMLText(fromNode, "input_symbol"),
                symbol = getXMLText(fromNode, "symbol");
            // An empty input_symbol falls back to the returned symbol, which then names the stored
            // items and the messages.
            if (inputSymbol == "")
                inputSymbol = symbol;
            // Any status other than "1" is reported and nothing is stored.
            if (status != "1")
            {
                _dataUpdateMsg.DisplayUpdateMessage(inputSymbol + "\tProvider does not recognize symbol");
                return false;
            }
            // int.Parse throws on a missing or non-numeric count, and this call sits outside both
            // try blocks, so that exception leaves the method.
            int recordCount = int.Parse(getXMLText(fromNode, "record_count"));
            // With zero records nothing is stored, and the message reports a count of 0.
            if (recordCount > 0)
            {
                List<DateTime> dates = parseDateStrings(getXMLText(fromNode, "RatingEffectiveData"));
                // Records are capped at the number of parsed dates so dates[i] stays in range; the
                // other field lists may still be shorter, which the check on the action codes and
                // the try block below handle.
                if (recordCount > dates.Count)
                    recordCount = dates.Count;
                // Each element holds the values of one field for all records; index i across these
                // lists forms record i.
                List<string> firmNames = parseXMLText(getXMLText(fromNode, m_elementNames[FN]));
                List<string> normRatings = parseXMLText(getXMLText(fromNode, m_elementNames[NR]));
                List<string> actionCodes = parseXMLText(getXMLText(fromNode, m_elementNames[AC]));
                List<string> prevNormRatings = parseXMLText(getXMLText(fromNode, m_elementNames[PNR]));
                List<string> normNumRatings = parseXMLText(getXMLText(fromNode, m_elementNames[NNR]));
                List<string> analystNames = parseXMLText(getXMLText(fromNode, m_elementNames[AN]));
                List<FundamentalItem> upItems = new List<FundamentalItem>();
                List<FundamentalItem> downItems = new List<FundamentalItem>();
                List<FundamentalItem> items = new List<FundamentalItem>();
                for (int i = 0; i < recordCount; i++)
                {
                    // A record with no action code is dropped like one missing any other field.
                    if (i >= actionCodes.Count)
                        continue;
                    // Exact, case-sensitive match: "UPGRADE" goes to m_fItemUp, "DOWNGRADE" to
                    // m_fItemDown, and any other code to m_fItem.
                    string attrItem = "";
                    if (actionCodes[i] == attrActionCodeUp)
                        attrItem = m_fItemUp;
                    else if (actionCodes[i] == attrActionCodeDown)
                        attrItem = m_fItemDown;
                    else attrItem = m_fItem;
                    // Assign Analyst Ratings data attributes to an analyst rating record
                    FundamentalItem thisItem = new FundamentalItemAnalystRating(attrItem);
                    // A field list shorter than i or a rating that float.Parse rejects throws
                    // here, and the record is dropped without a message.
                    try
                    {
                        thisItem.Date = dates[i];
                        // The "&nbsp;" entity is turned into a plain space in firm and analyst
                        // names.
                        thisItem.SetDetail(attrFirmName, firmNames[i].Replace("&nbsp;", " "));
                        thisItem.SetDetail(attrNormRating, normRatings[i]);
                        thisItem.SetDetail(attrActionCode, actionCodes[i]);
                        thisItem.SetDetail(attrPrevNormRating, prevNormRatings[i]);
                        thisItem.SetDetail(attrAnalystName, analystNames[i].Replace("&nbsp;", " "));
                        // The item's numeric value is the normalized numerical rating, parsed with
                        // the provider's CULTURE.
                        thisItem.Value = float.Parse(normNumRatings[i], CULTURE);
                    }
                    catch
                    {
                        continue;
                    }
                    // Routes the record to the same group chosen for its item name above.
                    if (attrItem == m_fItemUp)
                        upItems.Add(thisItem);
                    else if (attrItem == m_fItemDown)
                        downItems.Add(thisItem);
                    else items.Add(thisItem);
                }
                try
                {
                    // Each non-empty group replaces or updates its own item name, and the store is
                    // saved once at the end, only if at least one group had records.
                    bool doSave = false;
                    if (items.Count > 0)
                    {
                        _dataStore.UpdateSymbolItems(inputSymbol, m_fItem, items);
                        doSave = true;
                    }
                    if (upItems.Count > 0)
                    {
                        _dataStore.UpdateSymbolItems(inputSymbol, m_fItemUp, upItems);
                        doSave = true;
                    }
                    if (downItems.Count > 0)
                    {
                        _dataStore.UpdateSymbolItems(inputSymbol, m_fItemDown, downItems);
                        doSave = true;
                    }
                    if (doSave)
                        _dataStore.SaveSymbolItems();
                }
                catch (Exception ex)
                {
                    // A store failure is reported with its message and the method returns false.
                    _dataUpdateMsg.DisplayUpdateMessage(inputSymbol + "\tError: " + ex.Message);
                    return false;
                }
            }
            // recordCount is the count after capping to the parsed dates, not the number kept:
            // with 5 records, 4 dates and one bad rating, this reports 4 while 3 were stored.
            _dataUpdateMsg.DisplayUpdateMessage(inputSymbol + "\t" + recordCount + "\t" + m_fItem + " updated");
            return true;
        }
    }
}
