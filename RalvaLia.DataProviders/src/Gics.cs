using System;
using RalvaLia.DataProviders;
using System.Windows.Forms;

namespace RalvaLia.DataProviders
{
	public static class Gics
	{
		// gics data struct, reloaded whenever DataPath is set
		private static GicsManager _gics = new GicsManager();

		// gics data load time
		private static DateTime _dtGicsFile = DateTime.MinValue;

		/// <summary>
		/// set to user-defined folder or WLP User Settings folder for GICS data
		/// </summary>
		public static string DataPath 
		{
			get { return _gics.DataPath; } 
			set { _gics.DataPath = value; }
		}

		/// <summary>
		/// get the descriptor for a gics code
		/// </summary>
		/// <param name="gicsCode"></param>
		/// <returns></returns>
		public static string GetDesc(string gicsCode)
		{
			LoadGicsData();
			return(_gics.GetGicsDesc(gicsCode));
		}

		/// <summary>
		/// Returns the sector code for the symbol from the current GICS data set
		/// </summary>
		/// <param name="symbol"></param>
		/// <returns></returns>
		public static string GetSector(string symbol) 
		{
			return GetGicsCode(symbol, GICSCode.Sector);
		}

		/// <summary>
		/// Returns the industry group code for a symbol in the current GICS data set
		/// </summary>
		/// <param name="symbol"></param>
		/// <returns></returns>
		public static string GetIndustryGroup(string symbol) 
		{
			return GetGicsCode(symbol, GICSCode.IndustryGroup);
		}

		/// <summary>
		/// Returns the industry code for a symbol in the current GICS data set
		/// </summary>
		/// <param name="symbol"></param>
		/// <returns></returns>
		public static string GetIndustry(string symbol) 
		{
			return GetGicsCode(symbol, GICSCode.Industry);
		}

		/// <summary>
		/// Returns the sub-industry code for a symbol in the current GICS data set
		/// </summary>
		/// <param name="symbol"></param>
		/// <returns></returns>
		public static string GetSubIndustry(string symbol) 
		{
			return GetGicsCode(symbol, GICSCode.SubIndustry);
		}

		/// <summary>
		/// Check GICS data and DataPath, see if data is not loaded
		/// or if DataPath has changed, or if GICS XML file is newer
		/// argument is DateTime is not used to handle un-updated
		/// files
		/// </summary>
		/// <returns></returns>
		private static bool GicsDataIsFresh() 
		{
			// check _dtGicsFile for updates to physical GICS XML file
			return _gics.SymbolCount > 0 && _dtGicsFile >= _gics.GicsFileDateTime;
		}

 		/// <summary>
 		/// Reloads only when nothing is loaded or the file is newer than the last load. An empty
 		/// DataPath falls back to the user's application data folder plus "\Data", and a missing
 		/// file is downloaded first.
 		/// </summary>
 		private static void LoadGicsData()
		{
			if (GicsDataIsFresh()) return;

			if (string.IsNullOrEmpty(DataPath))
			{
				DataPath = Application.UserAppDataPath + "\\Data";
			}

			if (!_gics.GicsXmlFileExists) 
			{
				_gics.DownloadGicsFile();
			}

			// The file time is stored before loading, so the next GicsDataIsFresh check compares
			// against this load.
			_dtGicsFile = _gics.GicsFileDateTime;
			_gics.LoadGicsData(true);
		}

		/// <summary>
		/// Codes are cut by prefix: for "45102010" the sector is "45", the group "4510", the
		/// industry "451020", and the sub-industry the whole code. A stored code shorter than the
		/// prefix, or a missing one, throws.
		/// </summary>
		private static string GetGicsCode(string symbol, GICSCode level) 
		{
			LoadGicsData();
			string gics = _gics.GetGicsCode(symbol);

			switch (level) 
			{
				case GICSCode.Sector:
					// sector (first two digits)
					gics = _gics.GetGicsCode(symbol).Substring(0, 2);
					break;
				case GICSCode.IndustryGroup:
					// industry group (first four digits)
					gics = _gics.GetGicsCode(symbol).Substring(0, 4);
					break;
				case GICSCode.Industry:
					// industry (first six digits)
					gics = _gics.GetGicsCode(symbol).Substring(0, 6);
					break;
				case GICSCode.SubIndustry:
					// sub-industry (entire code)
					gics = _gics.GetGicsCode(symbol);
					break;
			}

			return gics;
		}
	}
}
