/*
 * Represents one analyst rating change as a fundamental item. The constructor marks items named as
 * the provider's up or down item with the matching action code detail, and FormatValue, Glyph and
 * isUpgrade read that name and those details back for display.
 */
using System.Text;
using System.Drawing;

namespace RalvaLia.DataProviders
{
	public class FundamentalItemAnalystRating : FundamentalItem
	{
		/// <summary>
		/// An item whose name matches neither the up nor the down item gets no action code from
		/// this constructor, so isUpgrade is false for it until that detail is set.
		/// </summary>
		public FundamentalItemAnalystRating(string name) : base(name)
		{
			// set the action code if item is a downgrade or upgrade
			if (name == DratefenWSODAnalystRatingsProvider.m_fItemUp) 
			{
				SetDetail(DratefenWSODAnalystRatingsProvider.attrActionCode, DratefenWSODAnalystRatingsProvider.attrActionCodeUp);
			}
			else if (name == DratefenWSODAnalystRatingsProvider.m_fItemDown) 
			{
				SetDetail(DratefenWSODAnalystRatingsProvider.attrActionCode, DratefenWSODAnalystRatingsProvider.attrActionCodeDown);
			}
		}

		/// <summary>
		/// Builds a multi-line text: the date, the firm name, the action code "to" the new rating
		/// with the numeric value in parentheses, then "From" the previous rating.
		/// </summary>
		public override string FormatValue()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(this.Date.ToShortDateString());
			sb.Append("\n");
			sb.Append(GetDetail(DratefenWSODAnalystRatingsProvider.attrFirmName));
			sb.Append(",\n");
			sb.Append(GetDetail(DratefenWSODAnalystRatingsProvider.attrActionCode));
			sb.Append(" to ");
			sb.Append(GetDetail(DratefenWSODAnalystRatingsProvider.attrNormRating));
			sb.Append(" (");
			sb.Append(Value.ToString());
			sb.Append(")\nFrom ");
			sb.Append(GetDetail(DratefenWSODAnalystRatingsProvider.attrPrevNormRating));
			return sb.ToString();
		}

		public override Bitmap Glyph
		{
			get 
			{ 
				if (this.Name == DratefenWSODAnalystRatingsProvider.m_fItemDown ) 
				{
					return Properties.Resources.AnalystRatingDn;
				}
				else if (this.Name == DratefenWSODAnalystRatingsProvider.m_fItemUp) 
				{
					return Properties.Resources.AnalystRatingUp;
				}
				else 
				{
					return Properties.Resources.AnalystRatingAll; 
				}
			}
		}

		/// <summary>
		/// Checks the stored action code detail, not the item name, so it reflects any later
		/// SetDetail on that key.
		/// </summary>
		public bool isUpgrade() 
		{
			return GetDetail(DratefenWSODAnalystRatingsProvider.attrActionCode) == DratefenWSODAnalystRatingsProvider.attrActionCodeUp;
		}
	}
}
