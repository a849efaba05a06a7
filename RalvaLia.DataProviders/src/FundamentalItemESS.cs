/*
 * Shows a score with one decimal, its firm count and date, and picks a glyph from the score's
 * band.
 */
using System;
using System.Drawing;

namespace RalvaLia.DataProviders
{
	public class FundamentalItemESS : FundamentalItem
	{
		public FundamentalItemESS(string name)
			: base(name)
		{ }

		public override string FormatValue()
		{
			string retval = "Score: " + Value.ToString("N1");
			retval += Environment.NewLine + "Firms: " + GetDetail("firms");
			retval += Environment.NewLine + Date.ToShortDateString();
			return retval;
		}

		public override Bitmap Glyph
		{
			get
			{
				// Each bound is an inclusive upper limit, checked in order: 2.5 gives
				// underperform, 7.0 neutral, and anything above 9.0 buy.
				if (this.Value <= 1.0)
					return Properties.Resources.sell;
				if (this.Value <= 3.0)
					return Properties.Resources.underperform;
				if (this.Value <= 7.0)
					return Properties.Resources.neutral;
				if (this.Value <= 9.0)
					return Properties.Resources.outperform;
				return Properties.Resources.buy;
			}
		}
		private static Bitmap _glyph = Properties.Resources.fundamentals;
	}
}
