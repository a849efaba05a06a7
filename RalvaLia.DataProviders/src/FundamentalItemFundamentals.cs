/*
 * Shows a fundamental item as its quarter and fiscal year, then a name and value line, always with
 * the same fundamentals icon.
 */
using System.Text;
using System.Drawing;

namespace RalvaLia.DataProviders
{
	public class FundamentalItemFundamentals : FundamentalItem
	{
		public FundamentalItemFundamentals(string name)
			: base(name)
		{
		}

		/// <summary>
		/// Number formatting is left to DratefenWSODFundamentalProvider.FormatValue, chosen by the
		/// item name.
		/// </summary>
		public override string FormatValue()
		{
			// With details "2" and "2012", the text starts "Q2 2012" and a newline.
			StringBuilder sb = new StringBuilder();
			sb.Append("Q");
			sb.Append(GetDetail("current quarter"));
			sb.Append(" ");
			sb.Append(GetDetail("fiscal year"));
			sb.Append("\n");
			sb.Append(Name);
			sb.Append(": ");
			sb.Append(DratefenWSODFundamentalProvider.FormatValue(Name, Value));
			return sb.ToString();
		}

		public override Bitmap Glyph
		{
			get 
			{ 
				return Properties.Resources.fundamentals;
			}
		}
	}
}
