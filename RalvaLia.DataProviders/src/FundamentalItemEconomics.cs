using System.Drawing;

namespace RalvaLia.DataProviders
{
	/// <summary>
	/// One release of a US economic indicator.
	/// </summary>
	public class FundamentalItemEconomics : FundamentalItem
	{
		public FundamentalItemEconomics(string name) : base(name)
		{
		}

		public override Bitmap Glyph
		{
			get { return Properties.Resources.fundamentals; }
		}
	}
}
