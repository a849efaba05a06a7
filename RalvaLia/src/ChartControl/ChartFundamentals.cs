using System.Collections.Generic;
using System.Drawing;

namespace RalvaLia.ChartControl
{
	public partial class Chart
	{
		public List<FundamentalItem> FundamentalItems { get; } = new List<FundamentalItem>();
	}

	public partial class ChartRenderer
	{
		/// <summary>
		/// Draws each item's glyph in a frame along the bottom of the price pane, at the first bar
		/// on or after the item's date; items of one bar are stacked upwards. Call after Render.
		/// </summary>
		public void RenderFundamentals(Graphics g, Bars bars, List<FundamentalItem> items)
		{
			if (bars == null || bars.Count == 0 || !FundamentalsVisible)
				return;
			Dictionary<int, int> stacked = new Dictionary<int, int>();
			foreach (FundamentalItem item in items)
			{
				int bar = bars.Date.BinarySearch(item.Date);
				if (bar < 0)
					bar = ~bar;
				if (bar < FirstVisibleBar || bar >= bars.Count)
					continue;
				int n;
				stacked.TryGetValue(bar, out n);
				stacked[bar] = n + 1;
				Rectangle frame = new Rectangle((int)X(bar) - 9, PricePane.Bottom - 20 - 20 * n, 18, 18);
				g.FillRectangle(Brushes.White, frame);
				g.DrawRectangle(Pens.DarkGreen, frame);
				if (item.Glyph != null)
					g.DrawImage(item.Glyph, frame.X + 1, frame.Y + 1, 16, 16);
			}
		}
	}
}
