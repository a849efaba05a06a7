using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace RalvaLia.ChartControl
{
	public partial class Chart
	{
		/// <summary>
		/// A strategy's positions; those taken on the chart's bars are drawn on it.
		/// </summary>
		public List<Position> Positions { get; set; }
	}

	public partial class ChartRenderer
	{
		/// <summary>
		/// Draws each position of the bars (after Render): a triangle at the entry bar, under the
		/// low for a long and above the high for a short, one the other way at the exit bar, and
		/// a dashed line from the entry price to the exit price (the last close while active),
		/// green for a gain and red for a loss.
		/// </summary>
		public void RenderPositions(Graphics g, Bars bars, List<Position> positions)
		{
			if (bars == null || bars.Count == 0 || positions == null)
				return;
			Region clip = g.Clip;
			g.SetClip(pricePane);
			float size = System.Math.Max(3, BarSpacing / 2f + 1);
			using (Pen pen = new Pen(Color.Green) { DashStyle = DashStyle.Dash })
				foreach (Position p in positions)
				{
					int exitBar = p.Active ? bars.Count - 1 : p.ExitBar;
					if (p.Bars != bars || exitBar < FirstVisibleBar)
						continue;
					bool isLong = p.PositionType == PositionType.Long;
					pen.Color = p.Profit > 0 ? Color.Green : Color.Red;
					g.DrawLine(pen, X(p.EntryBar), Y(p.EntryPrice), X(exitBar), Y(p.Active ? bars.Close[exitBar] : p.ExitPrice));
					Triangle(g, isLong ? Brushes.Blue : Brushes.Red, p.EntryBar, isLong ? Y(bars.Low[p.EntryBar]) + 2 : Y(bars.High[p.EntryBar]) - 2, isLong, size);
					if (!p.Active)
						Triangle(g, Brushes.Black, exitBar, isLong ? Y(bars.High[exitBar]) - 2 : Y(bars.Low[exitBar]) + 2, !isLong, size);
				}
			g.Clip = clip;
		}

		// a triangle pointing up from below y, or down from above it
		private void Triangle(Graphics g, Brush brush, int bar, float y, bool up, float size)
		{
			float x = X(bar), baseY = up ? y + size * 1.5f : y - size * 1.5f;
			g.FillPolygon(brush, new PointF[] { new PointF(x, y), new PointF(x - size, baseY), new PointF(x + size, baseY) });
		}
	}
}
