/*
 * A fundamental item that only adds the provider's own glyph.
 */
using System.Drawing;

namespace RalvaLia.DataProviders
{
	public class FundamentalItemDummy : FundamentalItem
	{
		public FundamentalItemDummy(string name) : base(name)
		{
		}

		public override Bitmap Glyph
		{
			get { return Properties.Resources.DratefenStaticProvider; }
		}
	}
}
