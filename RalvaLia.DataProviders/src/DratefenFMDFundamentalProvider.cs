/*
 * Supplies split and dividend history for symbols from a FundamentalDataStore kept under a
 * per-provider folder. ProcessCorporateActionString parses space-separated lists of action codes,
 * dates and rates, which are matched by position. It sorts the recognised codes into split and
 * dividend items and saves them to the store. RequestItems reads them back, and for "dividend"
 * divides each dividend by the value of the splits dated on or after it. The store's root path is
 * rechecked on Initialize and on every request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace RalvaLia.DataProviders
{
	public class DratefenFMDFundamentalProvider : FundamentalDataProvider
	{
		public override void Initialize(IDataHost dataHost)
		{
			base.Initialize(dataHost);
			_fds = new FundamentalDataStore(dataHost, this);

			ResetRootPath();
			_currentSymbol = "";
		}

		void ResetRootPath()
		{
			string relocatedRoot = DataLocation;
			if (_fds.RootPath != relocatedRoot)
				_fds.RootPath = relocatedRoot;
		}

		/// <summary>
		/// Base folder from SymbolManagement, with a backslash added if missing, then the class
		/// name: a base of D:\Data gives D:\Data\DratefenFMDFundamentalProvider\.
		/// </summary>
		private string DataLocation
		{
			get
			{
				// Build a dynamic root folder path based on the generic app and provider.
				StringBuilder sb = new StringBuilder();

				if (SymbolManagement.DataRelocationEnabled)
					sb.Append(SymbolManagement.DataLocation);
				else
					sb.Append(SymbolManagement.DefaultDataLocation);

				if (!sb.ToString().EndsWith("\\"))
					sb.Append("\\");

				sb.Append(this.GetType().Name);
				sb.Append("\\");

				return sb.ToString();
			}
		}

		public override string FriendlyName
		{
			get { return "Dratefen FMD Corporate Actions"; }
		}

		public override string Description
		{
			get { return "Delivers historical split and dividend data for securities."; }
		}

		public override IList<FundamentalItem> RequestItems(string itemName)
		{
			// Rechecking the root on each request lets a change of SymbolManagement's data
			// location apply to the next request.
			ResetRootPath();
			return _fds.RequestNonSymbolItems(itemName);
		}

		public override IList<FundamentalItem> RequestItems(string symbol, string itemName)
		{
			ResetRootPath();

			// The store hands out new item objects on each request, so the dividends are adjusted
			// on every "dividend" request.
			if (itemName == "dividend")
			{
				_currentSymbol = symbol;

				List<FundamentalItem> dividends = _fds.RequestSymbolItems(symbol, itemName);
				List<FundamentalItem> splits = _fds.RequestSymbolItems(symbol, "split");

				// For each split, dividends are walked in list order and divided by the split
				// value until one is dated after the split, which assumes ascending date order;
				// splits dated after today change nothing. Example: a 2.0 split on day 20 with
				// dividends of 1.00 on day 10 and 0.50 on day 30 turns the first into 0.50 and
				// leaves the second. A dividend before two splits is divided by both.
				for (int s = 0; s < splits.Count; s++)
					for (int d = 0; d < dividends.Count; d++)
					{
						if (splits[s].Date < dividends[d].Date) break;
						if (splits[s].Date.Date > DateTime.Now.Date) break;
						dividends[d].Value /= splits[s].Value;
					}

				return dividends;
			}

			return _fds.RequestSymbolItems(symbol, itemName);
		}

		public override IList<string> SymbolSpecificItemsProvided
		{
			get { return _symbolItemsProvided; }
		}

		private string[] _symbolItemsProvided = new string[] { "split", "dividend" };

		public override IList<string> NonSymbolSpecificItemsProvided
		{
			get { return _nonSymbolItemsProvided; }
		}

		private string[] _nonSymbolItemsProvided = new string[] { };

		public override FundamentalItem CreateItem(string itemName)
		{
			if (itemName == "split")
				return new FundamentalItemSplit("split");
			else if (itemName == "dividend")
				return new FundamentalItemDividend("dividend");
			else
				return new FundamentalItem(itemName);
		}

		public override System.Drawing.Bitmap Glyph
		{
			get { return Properties.Resources.EduStaticProvider; }
		}

		/// <summary>
		/// Empty action, date or rate strings leave the store unchanged. Only as many entries as
		/// the shortest list are read, and codes in neither list are skipped. A date or rate that
		/// fails to parse throws before any update, so nothing is saved for that call.
		/// </summary>
		public void ProcessCorporateActionString(string symbol, string action, string exDate, string rate)
		{
			if (action == "" || exDate == "" || rate == "") return;

			List<FundamentalItem> splits = new List<FundamentalItem>();
			List<FundamentalItem> dividends = new List<FundamentalItem>();

			string[] aParams = action.Split(new char[] { ' ' });
			string[] dParams = exDate.Split(new char[] { ' ' });
			string[] rParams = rate.Split(new char[] { ' ' });
			int count = aParams.Length;
			if (count > dParams.Length) count = dParams.Length;
			if (count > rParams.Length) count = rParams.Length;

			for (int i = 0; i < count; i++)
			{
				// The ";" on both sides makes the lookup an exact code match, so "SP" does not match
				// inside "SP.RP", and "CD.CN" does not match inside "CD.CN15".
				string delimitedCode = ";" + aParams[i] + ";";

				// SPLIT_CODES ends with ';', so the leading ';' added here lets the first code
				// match as ";SP;" as well.
				if ((";" + SPLIT_CODES).Contains(delimitedCode))
				{
					DateTime date = RoadRunner.UnixTimeToDateTime(System.Int32.Parse(dParams[i]));
					// Parsed with en-US so "0.5" reads the same on any machine culture.
					double value = Double.Parse(rParams[i], CULTURE);
					FundamentalItem item = CreateItem("split");
					item.Date = date.Date;
					item.Value = value;
					item.SetDetail("DPC", aParams[i]);
					splits.Add(item);
				}
				else if ((";" + DIVIDEND_CODES).Contains(delimitedCode))
				{
					DateTime date = RoadRunner.UnixTimeToDateTime(System.Int32.Parse(dParams[i]));
					double value = Double.Parse(rParams[i], CULTURE);
					FundamentalItem item = CreateItem("dividend");
					item.Date = date.Date;
					item.Value = value;
					item.SetDetail("DPC", aParams[i]);
					dividends.Add(item);
				}
			}

			// Both lists are passed to the store even when one is empty, and the store is saved
			// once after both updates.
			_fds.UpdateSymbolItems(symbol, "split", splits);
			_fds.UpdateSymbolItems(symbol, "dividend", dividends);
			_fds.SaveSymbolItems();
		}

		FundamentalDataStore _fds;
		private static System.Globalization.CultureInfo CULTURE = new System.Globalization.CultureInfo("en-US");

		const string SPLIT_CODES = "SP;SP.RP;";
		const string DIVIDEND_CODES = "CD.AR;CD.CG;CD.CN;CD.CN15;CD.FC;CD.NU;CD.OP;CD.PS;CD.R;CD.US15;CD.X;CD.LC;CD.LF;CD.CN10;CD.PS.CN15;CD.PS.CN10;CD.PR;CD.SL.PR;CD.SL.IT;";

		private string _currentSymbol;
	}
}
