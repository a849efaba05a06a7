using System;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using RalvaLia;

namespace RalvaLia
{
  public static class CandlePatternExtensionMethods
	{
	
		/// <summary>
		/// True when bar-1 is a down candle closing below bar-2's close, and bar opens inside
		/// bar-1's body but closes above bar-1's open.
		/// </summary>
		public static bool isBullishOneWhiteSoldier(this WealthScript obj, int bar)
		{
			Bars bars = obj.Bars;
			
			if (bars.Count < 3)
				return false;
			// bar-2 is read below, so bars 0 and 1 return false instead of using a negative index.
			if (bar < 2)
				return false;
			
			return 
			  (bars.Close[bar-1] < bars.Close[bar-2]) 
			  &&
			  (bars.Close[bar-1] < bars.Open[bar-1])
			  &&
			  (bars.Open[bar] > bars.Close[bar-1])
			  &&
			  (bars.Close[bar] > bars.Open[bar-1])
			  &&
			  (bars.Open[bar] < bars.Open[bar-1]);
		}
		
		/// <summary>
		/// Mirrors isBullishOneWhiteSoldier with every comparison reversed.
		/// </summary>
		public static bool isBearishOneBlackCrow(this WealthScript obj, int bar)
		{
			Bars bars = obj.Bars;
			
			if (bars.Count < 3)
				return false;
			if (bar < 2)
				return false;
			
			return 
			  (bars.Close[bar-1] > bars.Close[bar-2]) 
			  &&
			  (bars.Close[bar-1] > bars.Open[bar-1])
			  &&
			  (bars.Open[bar] < bars.Close[bar-1])
			  &&
			  (bars.Close[bar] < bars.Open[bar-1])
			  &&
			  (bars.Open[bar] > bars.Open[bar-1]);
		}
	}
}
