/*
 * Serves a fixed set of twenty non-symbol economic indicators from the data store and parses
 * indicator XML into dated items. Three parallel arrays tie each response element name to an item
 * name and a description by index, so getItemName and getItemDescription depend on their shared
 * order. ProcessXMLDocument walks data/symbol_data nodes into ProcessNonSymbolDataXML, which
 * checks the status and hands each element name to ProcessFundamentalItemXML. That method pairs
 * release dates, observation dates and value tokens, then writes and saves the items.
 * UpdateProvider only shows a message, and UpdateNonSymbolFundamentals does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using RalvaLia;
using RalvaLia.Data;

namespace RalvaLia.DataProviders
{
	public class DratefenWSODEconomicsProvider : DratefenWSODProvider
	{
		#region local variables

		/// <summary>
		/// Detail key under which each item records the element name it was parsed from.
		/// </summary>
		public const string attrRefID = "ref id";
		private string m_api = "economics.asp";
		private int m_AsOfDateFmt = 2;
		/// <summary>
		/// Item names. Index i matches m_elementNames[i] and _itemDescriptions[i], and all three
		/// arrays hold twenty entries, so a new indicator must be added to each at the same
		/// position.
		/// </summary>
		private string[] m_NonSymbolItemsProvided =
							new string[] { 	"cpi", "capacity utilization", "consumer confidence", "core cpi", "core ppi", 
											"existing home sales", "gdp-forecast", "gdp", "housing starts", "ism index", 
											"initial jobless claims", "michigan sentiment-final", "new home sales", "non-farm payroll", "ppi",
											"personal spending", "retail sales (excl autos)", "retail sales", "trade balance", "unemployment rate"};

		/// <summary>
		/// Response element names, one per indicator; ProcessNonSymbolDataXML processes them in
		/// this order.
		/// </summary>
		private string[] m_elementNames =
							new string[] { "usa11801", "usa02205", "usa05005", "usa11806", "usa11006",
											"usa03200", "usa05912", "usa01200", "usa03010", "usa04000", 
											"usa09056", "usa05500", "usa03020", "usa09040", "usa11106",
											"usa12420", "usa08701", "usa08700", "usa17006", "usa09005"};

		/// <summary>
		/// Descriptions returned by getItemDescription, aligned by index with
		/// m_NonSymbolItemsProvided.
		/// </summary>
		private string[] _itemDescriptions =
							new string[] { 	"Millions USD; Monthly; Bureau of Labor Statistics", "Percentage; Monthly; Federal Reserve Board", "Value, hundreds; Monthly; The Conference Board", "Millions USD; Monthly; Bureau of Labor Statistics", "Millions USD; Monthly; Bureau of Labor Statistics", 
											"Millions of units; Monthly; National Association of Realtors", "Billions USD; Semi-annual; Federal Reserve Bank of Philadelphia", "Billions USD; Quarterly; US Dept of Commerce", "Millions of units; Monthly; US Dept of Commerce", "Percentage; Monthly; The Institute for Supply Management", 
											"Number of persons; Weekly; US Dept of Labor", "Percentage Index; Monthly; University of Michigan", "Millions of units; Monthly; US Dept of Commerce", "Millions of persons; Monthly; Bureau of Labor Statistics", "Millions USD; Monthly; Bureau of Labor Statistics",
											"Millions USD; Monthly; US Dept of Commerce", "Millions USD; Monthly; US Dept of Commerce", "Millions USD; Monthly; US Dept of Commerce", "Billions USD; Monthly; US Dept of Commerce", "Percentage; Monthly; Bureau of Labor Statistics" };
		#endregion

		#region abstract class definitions
		public override FundamentalItem CreateItem(String itemName)
		{
			return (new FundamentalItemEconomics(itemName));
		}
		public override void Initialize(IDataHost dataHost)
		{
			base.Initialize(dataHost);
		}
		public override string FriendlyName
		{
			get { return "Dratefen Economic Indicator Data (Decommissioned)"; }
		}
		public override string Description
		{
			get { return "Returns historical economic indicator data, supplied by Wall Street On Demand.  " +
						"Note: This Provider has been *DECOMMISSIONED* and data updates are no longer available."; }
		}

		public override IList<string> NonSymbolSpecificItemsProvided
		{
			get { return m_NonSymbolItemsProvided; }
		}
		/// <summary>
		/// ResetRootPath runs before the read, and the items come from _dataStore for the given
		/// name.
		/// </summary>
		public override IList<FundamentalItem> RequestItems(string itemName)
		{
			ResetRootPath();
			return _dataStore.RequestNonSymbolItems(itemName);
		}

		public override string ItemDescription(string itemName)
		{
			return (getItemDescription(itemName));
		}

		public override bool SupportsProviderUpdate
		{
			get { return true; }
		}

		/// <summary>
		/// Does no fetch and no store work; its only effect is one message on dataUpdateMsg.
		/// </summary>
		public override void UpdateProvider(IDataUpdateMessage dataUpdateMsg,
											List<DataSource> dataSources,
											bool updateNonDSSymbols,
											bool deleteNonDSSymbols)
		{
			dataUpdateMsg.DisplayUpdateMessage("The Economic data Provider has been decommissioned and data updates are no longer possible.");
		}

		public override bool CanDragDropItem(String itemName)
		{
			return true;
		}
		#endregion

		#region protected methods
		protected override string API
		{
			get { return (m_api); }
		}
		protected override int AsOfDateFmt
		{
			get { return (m_AsOfDateFmt); }
		}
		protected override void UpdateNonSymbolFundamentals()
		{	// no longer available
		}

		/// <summary>
		/// Only "symbol_data" children of a root "data" node that have child nodes are parsed. An
		/// exception from one node is shown as a message and the walk continues. _cancel is checked
		/// before each node, so a cancel returns quietly.
		/// </summary>
		protected override void ProcessXMLDocument(XmlDocument xml)
		{
			foreach (XmlNode nodeRoot in xml.ChildNodes)
			{
				if (_cancel)
					return;
				if (nodeRoot.Name == "data")
				{
					foreach (XmlNode node in nodeRoot.ChildNodes)
					{
						if (_cancel)
							return;
						if (node.Name == "symbol_data")
						{
							if (node.HasChildNodes)
							{
								try
								{
									ProcessNonSymbolDataXML(node);
								}
								catch (Exception e)
								{
									_dataUpdateMsg.DisplayUpdateMessage("Error: " + e.Message);
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Any status other than "1" stops processing and returns false. Otherwise each of the
		/// twenty elements is tried on its own: a failure is reported and the next one runs, and
		/// the result is true even if every element failed.
		/// </summary>
		protected override bool ProcessNonSymbolDataXML(XmlNode fromNode)
		{
			String status = getXMLText(fromNode, "status");
			if (status != "1")
			{   // Error in retrieving data from WSOD
				_dataUpdateMsg.DisplayUpdateMessage("Error retieving Economic Indicators, Status = " + status);
				return (false);
			}

			foreach (String fItem in m_elementNames)
			{
				if (_cancel)
					return (false);
				try
				{
					ProcessFundamentalItemXML(fromNode, fItem);
				}
				catch (Exception e)
				{
					_dataUpdateMsg.DisplayUpdateMessage("Error: " + e.Message);
				}
			}
			return (true);
		}

		protected void ProcessFundamentalItemXML(XmlNode fromNode, String fItem)
		{
			// An element missing from m_elementNames maps to "", is reported, and nothing is
			// written.
			String itemName = getItemName(fItem);
			if (itemName == "")
			{
				_dataUpdateMsg.DisplayUpdateMessage("Error: " + fItem + " is not a valid Economic Indicator element");
				return;
			}
			// The periodicity attribute is copied unchanged into each item's "period" detail.
			String period = getXMLAttribute(fromNode, fItem, "periodicity");
			String data = getXMLText(fromNode, fItem);
			// A missing value element, release-date element (fItem + "ReleaseDate") or
			// observation-date element (fItem + "Date") ends processing for this indicator with a
			// message.
			if (data == null)
			{
				_dataUpdateMsg.DisplayUpdateMessage("Error: Economic Indicator element " + fItem + " not returned by provider");
				return;
			}
			String releaseDateElement = fItem + "ReleaseDate";
			String dates = getXMLText(fromNode, releaseDateElement);
			if (dates == null)
			{
				_dataUpdateMsg.DisplayUpdateMessage("Error: Economic Indicator element " + releaseDateElement + " not returned by provider");
				return;
			}
			List<DateTime> releaseDates = parseDateStrings(dates);

			String obsDateElement = fItem + "Date";
			String obsDateText = getXMLText(fromNode, obsDateElement);
			if (obsDateText == null)
			{
				_dataUpdateMsg.DisplayUpdateMessage("Error: Economic Indicator element " + obsDateElement + " not returned by provider");
				return;
			}
			List<DateTime> obsDates = parseDateStrings(obsDateText);
			
			// nPtr is the read position in data and is passed by ref to GetNextToken; nObs indexes
			// obsDates.
			int nPtr = 0;
			int nObs = 0;
			string obsDate;
			String rv;
			List<FundamentalItem> items = new List<FundamentalItem>();
			FundamentalItemEconomics ec;
			// Release dates drive the loop, so the k-th release date pairs with the k-th value
			// token and the k-th observation date. When obsDates is shorter, later items get an
			// empty observation date. Example: release dates d1, d2, d3 with tokens "1.2", "NA",
			// "3.4" give two items, 1.2 at d1 and 3.4 at d3.
			foreach (DateTime d in releaseDates)
			{
				// A negative read position ends the loop, even if release dates remain.
				if (nPtr < 0)
					break;
				obsDate = "";
				if (nObs < obsDates.Count)
					obsDate = obsDates[nObs++].ToShortDateString();
				// The token is read and the observation date consumed before the NA and parse
				// checks. A skipped entry therefore still advances both, and later pairs stay
				// aligned.
				rv = GetNextToken(data, ref nPtr);
				if (rv != "NA")
				{
					ec = new FundamentalItemEconomics(fItem);
					try
					{
						// float.Parse without a culture argument uses the current culture; a token
						// that fails to parse is dropped.
						ec.Value = float.Parse(rv);
					}
					catch
					{
						continue;	// skip these
					}
					// The item's date is the release date; the observation date is kept only as
					// detail text.
					ec.Date = d;
					ec.SetDetail(attrRefID, fItem);
					ec.SetDetail("period", period);
					ec.SetDetail("observation date", obsDate);
					items.Add(ec);
				}
			}

			try
			{
				// The store is written and saved only when at least one item parsed, but the count
				// message is shown even for zero.
				if (items.Count > 0)
				{
					_dataStore.UpdateNonSymbolItems(itemName, items);
					_dataStore.SaveNonSymbolItems();
				}
				_dataUpdateMsg.DisplayUpdateMessage("\t"+items.Count+"\t" + itemName + " items updated");
			}
			catch (Exception e)
			{
				_dataUpdateMsg.DisplayUpdateMessage("Error: " + e.Message);
			}
		}
		#endregion

		#region Dratefen helper methods
		/// <summary>
		/// Linear search by element name; an unknown element gives "".
		/// </summary>
		private string getItemName(String fItem)
		{
			for (int i = 0; i < m_elementNames.Length; i++)
			{
				if (m_elementNames[i] == fItem)
					return (m_NonSymbolItemsProvided[i]);
			}
			return ("");
		}

		/// <summary>
		/// The same lookup keyed by item name; unknown names give "".
		/// </summary>
		private string getItemDescription(String fItem)
		{
			for (int i = 0; i < m_NonSymbolItemsProvided.Length; i++)
			{
				if (m_NonSymbolItemsProvided[i] == fItem)
					return (_itemDescriptions[i]);
			}
			return ("");
		}
		#endregion

	}
}
