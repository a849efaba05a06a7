/*
 * Serves one symbol-specific item, estimated earnings, from the data store and turns per-symbol
 * XML into quarterly earnings-per-share items. ProcessSymbolDataXML checks the status and splits
 * each named element into a list of values. It then builds one item per record, dated by
 * getDateEstimate, and writes and saves the items under the input symbol. Initialize must run
 * before SymbolSpecificItemsProvided is read, because Initialize is what adds the item name to
 * _itemNames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using RalvaLia;
using RalvaLia.Config;
using RalvaLia.Data;

namespace RalvaLia.DataProviders
{
	public class DratefenWSODEstimatedEarningsProvider : DratefenWSODProvider
	{
		#region local variables

		/// <summary>
		/// Detail keys are public statics, so other code can read stored details by the same names.
		/// </summary>
		public static string attrCalYear = "calendar year";
		public static string attrCurQtrMonth = "current qtr month";
		public static string attrSumTTM = "sum TTM mean value";
		public static string attrSumFTM = "sum FTM mean value";
		private static string m_api = "estimatedearnings.asp";
		private static string m_fItem = "estimated earnings";
		private List<string> _itemNames = new List<string>();
		private string[] _symbolFundamentalItems =
						new string[] { m_fItem };  // only a single fundamental item

		// indices of names used to extract values from estimated earnings data
		private const int CY = 0;
		private const int FY = 1;
		private const int CQ = 2;
		private const int CQM = 3;
		private const int TTM = 4;
		private const int FTM = 5;
		private const int EPS = 6;

		/// <summary>
		/// Element names read from each response. The CY to EPS constants index this array, so
		/// reordering it changes which list feeds which detail.
		/// </summary>
		private string [] m_elementNames =
						new string[] { "CalendarYear", "FY", "CurQTR", "CurQTRMonth",
										"SUMTTMMeanValue", "SumFTMMeanValue", "EPSCurQ" }; 
		#endregion

		#region abstract class definitions
		/// <summary>
		/// Only the exact name m_fItem gets the estimated-earnings type; any other name gets a
		/// plain FundamentalItem.
		/// </summary>
		public override FundamentalItem CreateItem(String itemName)
		{
			return (itemName == m_fItem ? new FundamentalItemEstimatedEarnings(itemName) : new FundamentalItem(itemName));
		}
		public override void Initialize(IDataHost dataHost)
		{
			base.Initialize(dataHost);
			_itemNames.Add(m_fItem);
		}

		public override string FriendlyName
		{
			get { return "Dratefen Estimated Earnings Data for Securities"; }
		}

		public override string Description
		{
			get { return "Returns historical Estimated Earnings data, supplied by Wall Street On Demand."; }
		}

		public override string ItemDescription(string itemName)
		{
			return ("Concensus estimated earnings per share");
		}

		/// <summary>
		/// "Estimated Earnings" with capitals maps to the lower-case stored name; other names pass
		/// through unchanged.
		/// </summary>
		public override IList<FundamentalItem> RequestItems(string symbol, string itemName)
		{
			ResetRootPath();
			string toProcess = itemName;
			if (itemName == "Estimated Earnings")
				toProcess = m_fItem;
			return _dataStore.RequestSymbolItems(symbol, toProcess);
		}

		public override bool SupportsProviderUpdate
		{
			get { return true; }
		}

		public override bool SupportsDataSourceUpdate
		{
			get { return true; }
		}

		public override IList<string> SymbolSpecificItemsProvided
		{
			get { return _itemNames; }
		}

		public override bool CanDragDropItem(String itemName)
		{
			return true;
		}

		public override string ItemPane(string itemName)
		{
			return "Earnings";
		}
		#endregion

		#region protected methods
		protected override string API
		{
			get { return (m_api); }
		}
		protected override bool ProcessSymbolDataXML(XmlNode fromNode)
		{
			// input_symbol is used for messages and storage; when it is empty, the symbol returned
			// in the response is used instead.
			string status = getXMLText(fromNode, "status");
			string iSymbol = getXMLText(fromNode, "input_symbol");
			string wodSymbol = getXMLText(fromNode, "symbol");
			if (iSymbol == "")
				iSymbol = wodSymbol;
			if (status != "1")
			{	// Error in retrieving data from WSOD
				_dataUpdateMsg.DisplayUpdateMessage(iSymbol + "\tProvider does not recognize symbol");
				return (false);
			}

			// WSOD processing
			int cnt = int.Parse(getXMLText(fromNode, "record_count"));
			// record_count drives the loop, and every list is indexed by i up to it, so each
			// element must carry at least that many values. A count of zero writes nothing but
			// still reports success.
			if (cnt > 0)
			{
				List<string> listCY = parseXMLText(getXMLText(fromNode, m_elementNames[CY]));
				List<string> listFY = parseXMLText(getXMLText(fromNode, m_elementNames[FY]));
				List<string> listCQ = parseXMLText(getXMLText(fromNode, m_elementNames[CQ]));
				List<string> listCQM = parseXMLText(getXMLText(fromNode, m_elementNames[CQM]));
				List<string> listTTM = parseXMLText(getXMLText(fromNode, m_elementNames[TTM]));
				List<string> listFTM = parseXMLText(getXMLText(fromNode, m_elementNames[FTM]));
				List<string> listEPS = parseXMLText(getXMLText(fromNode, m_elementNames[EPS]));

				List<FundamentalItem> items = new List<FundamentalItem>();
				for (int i = 0; i < cnt; i++)
				{
					// A record whose date cannot be built gets the OLE zero date and is skipped.
					DateTime d = getDateEstimate(listFY[i], listCQ[i], listCQM[i]);
					if (d != DateTime.FromOADate(0))
					{
						FundamentalItem ee = new FundamentalItemEstimatedEarnings(m_fItem);
						// If the EPS value fails to parse with CULTURE or any detail throws, the
						// whole record is dropped instead of stored in part.
						try
						{
							ee.Date = d;
							ee.Value = float.Parse(listEPS[i], CULTURE);
							ee.SetDetail("period", "quarterly");
							ee.SetDetail(attrCalYear, listCY[i]);
							ee.SetDetail("fiscal year", listFY[i]);
							ee.SetDetail("current quarter", listCQ[i]);
							ee.SetDetail(attrCurQtrMonth, listCQM[i]);
							ee.SetDetail(attrSumTTM, listTTM[i]);
							ee.SetDetail(attrSumFTM, listFTM[i]);
						}
						catch
						{
							continue;
						}
						items.Add(ee);
					}
				}
				try
				{
					// The store is written and saved only for a non-empty list; a store failure is
					// reported and returns false.
					if (items.Count > 0)
					{
						_dataStore.UpdateSymbolItems(iSymbol, m_fItem, items);
						_dataStore.SaveSymbolItems();
					}
				}
				catch (Exception e)
				{
					_dataUpdateMsg.DisplayUpdateMessage(iSymbol + "\tError: " + e.Message);
					return (false);
				}
			}
			// The message reports record_count, not the number of items kept.
			_dataUpdateMsg.DisplayUpdateMessage(
				iSymbol + "\t" + cnt + "\t" + m_fItem + " updated");
			return (true);
		}
		#endregion

		#region Dratefen helper methods
		/// <summary>
		/// Returns the OLE zero date when any part is empty, "NA" or unparsable. Otherwise it
		/// shifts the fiscal year for some quarter/month pairs and takes the last day of that
		/// month. A weekend date is moved back to the Friday before. Example: FY 2019, quarter 2,
		/// month 6 keeps 2019; 30 June 2019 is a Sunday, so the result is 28 June 2019.
		/// </summary>
		private DateTime getDateEstimate(String FY, String CurQTR, String CurQTRMonth)
		{
			if (FY == "" || FY == "NA" ||
				CurQTR == "" || CurQTR == "NA" ||
				CurQTRMonth == "" || CurQTRMonth == "NA")
				return(DateTime.FromOADate(0.0));
			try
			{
				int iFY = int.Parse(FY);
				int iCurQTR = int.Parse(CurQTR);
				int iQTRM = int.Parse(CurQTRMonth);

				// Quarter 1 with month above 8 and quarter 2 with month 12 use the prior year.
				// Quarter 3 with month below 3 and quarter 4 with month below 6 use the next year.
				// For example, FY 2020, quarter 1, month 9 gives September 2019.
				if (iCurQTR == 1 && iQTRM > 8)
					iFY--;
				else if (iCurQTR == 2 && iQTRM == 12)
					iFY--;
				else if (iCurQTR == 3 && iQTRM < 3)
					iFY++;
				else if (iCurQTR == 4 && iQTRM < 6)
					iFY++;

				int day = DateTime.DaysInMonth(iFY, iQTRM);

				// The text is built as month/day/year and parsed with CULTURE.
				DateTime date = DateTime.Parse(iQTRM + "/" + day + "/" + iFY, CULTURE);
				if (date.DayOfWeek == DayOfWeek.Sunday)
					date -= TimeSpan.FromDays(2);
				if (date.DayOfWeek == DayOfWeek.Saturday)
					date -= TimeSpan.FromDays(1);
				return(date);
			}
			catch
			{
				return(DateTime.FromOADate(0.0));
			}
		}
			#endregion

	}
}
