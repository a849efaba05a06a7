/*
 * Describes a move between two ESSCategories values. FormatValue words it as an upgrade or
 * downgrade. Glyph picks an arrow icon from the new category and, for the three middle categories,
 * from the previous one.
 */
using System;
using System.Drawing;

namespace RalvaLia.DataProviders
{
	public class FundamentalItemESSCategory : FundamentalItem
	{
		public FundamentalItemESSCategory(string name)
			: base(name)
		{

		}

		public ESSCategories Category { get; set; }

		public ESSCategories PreviousCategory { get; set; }

		public override string FormatValue()
		{
			// A higher enum value counts as an upgrade, so an unchanged category reads as
			// "Downgrade to".
			string retval = (PreviousCategory < Category) ? "Upgrade to " : "Downgrade to ";
			switch (Category)
			{
				case ESSCategories.VeryBearish:
					retval += "Very Bearish";
					break;
				case ESSCategories.VeryBullish:
					retval += "Very Bullish";
					break;
				default:
					retval += Category.ToString();
					break;
			}
			return retval;
		}

		public override Bitmap Glyph
		{
			get
			{
				// Bearish and Bullish arrows point back toward the previous side: coming from
				// VeryBearish, Bearish shows an up arrow, and coming from VeryBullish, Bullish
				// shows a down arrow. Any value outside the five cases throws.
				switch (Category)
				{
					case ESSCategories.VeryBearish:
						return Properties.Resources.down_sell;
					case ESSCategories.Bearish:
						if (PreviousCategory != ESSCategories.VeryBearish)
							return Properties.Resources.down_underperform;
						else
							return Properties.Resources.up_underperform;
					case ESSCategories.Neutral:
						if (PreviousCategory <= ESSCategories.Bearish)
							return Properties.Resources.up_neutral;
						else
							return Properties.Resources.down_neutral;
					case ESSCategories.Bullish:
						if (PreviousCategory != ESSCategories.VeryBullish)
							return Properties.Resources.up_outperform;
						else
							return Properties.Resources.down_outperform;
					case ESSCategories.VeryBullish:
						return Properties.Resources.up_buy;
					default:
						throw new ArgumentException("Unexpected Category: " + Category);
				}
			}
		}
	}
}
