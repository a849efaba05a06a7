/*
 * Shows an earnings estimate as its quarter and fiscal year, the estimated EPS, and the two sum
 * details that the estimated earnings provider names.
 */
using System.Text;
using System.Drawing;

namespace RalvaLia.DataProviders
{
	public class FundamentalItemEstimatedEarnings : FundamentalItem
	{
		public FundamentalItemEstimatedEarnings(string name)
			: base(name)
		{
		}

		public override string FormatValue()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Q");
			sb.Append(GetDetail("current quarter"));
			sb.Append(":");
			sb.Append(GetDetail("fiscal year"));
			sb.Append("\nEst EPS: ");
			// C3 uses the current culture's currency format, so 1.2 shows as $1.200 under en-US.
			sb.Append(Value.ToString("C3") );
			sb.Append("\nSum TTM Mean: ");
			sb.Append(GetDetail(DratefenWSODEstimatedEarningsProvider.attrSumTTM));
			sb.Append("\nSum FTM Mean: ");
			sb.Append(GetDetail(DratefenWSODEstimatedEarningsProvider.attrSumFTM));
			return sb.ToString();
		}

		public override Bitmap Glyph
		{
			get 
			{
				// return EPS icon
				return Properties.Resources.EstimatedEPS;
			}
		}
	}
}
