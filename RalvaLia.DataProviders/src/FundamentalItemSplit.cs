/*
 * Shows a split factor as a ratio, using the smallest denominator that brings the factor near an
 * integer.
 */
using System.Drawing;

namespace RalvaLia.DataProviders
{
	public class FundamentalItemSplit : FundamentalItem
	{
		public FundamentalItemSplit(string name)
			: base(name)
		{
		}

		public override string FormatValue()
		{
			// For a factor of 1.5, num 1 leaves d at -0.5, but num 2 gives 3.0, so the text is
			// "3:2 Stock Split".
			int num = 1;
			double factor = this.Value;
			double d = (factor * num) - (int)(factor * num + 0.5);
			while ((d * d) > 0.00025) // tolerance
			{
				num++;
				d = (factor * num) - (int)(factor * num + 0.5);
				if (num > 1000)
					break;
			}
			return (int)(factor * num + 0.5) + ":" + num + " Stock Split";
		}

		public override Bitmap Glyph
		{
			get { return _glyph; }
		}
		private static Bitmap _glyph = Properties.Resources.Split;
	}
}
