/*
 * Draws price bars in three styles that share one ChartStyle base. Each RenderBars walks the bars
 * from firstBar to lastBar inclusive and places them with the renderer's X and Y. FriendlyName
 * gives the style's display name.
 */
using System;
using System.Drawing;
using RalvaLia.ChartControl;

namespace RalvaLia.ChartStyles
{
	/// <summary>
	/// How the renderer draws the price bars. The program finds the styles by this base class.
	/// </summary>
	public abstract partial class ChartStyle
	{
		public abstract string FriendlyName { get; }

		public virtual Bitmap Glyph
		{
			// No glyph unless a style overrides it.
			get { return null; }
		}

		public abstract void RenderBars(Graphics g, ChartRenderer renderer, Bars bars, int firstBar, int lastBar);
	}

	public partial class CandleChartStyle : ChartStyle
	{
		public override string FriendlyName
		{
			get { return "CandleStick"; }
		}

		public override void RenderBars(Graphics g, ChartRenderer r, Bars bars, int firstBar, int lastBar)
		{
			// Half the body or tick width: one pixel less than half the bar spacing, and never
			// under 1. A spacing of 10 gives 4; a spacing of 2 gives 1.
			float half = Math.Max(1, r.BarSpacing / 2 - 1);
			for (int bar = firstBar; bar <= lastBar; bar++)
			{
				float x = r.X(bar), open = r.Y(bars.Open[bar]), close = r.Y(bars.Close[bar]);
				// The wick runs from high to low through the bar's centre.
				g.DrawLine(Pens.Black, x, r.Y(bars.High[bar]), x, r.Y(bars.Low[bar]));
				// The body spans open to close and is at least 1 pixel tall, so a bar whose open
				// equals its close still shows.
				RectangleF body = new RectangleF(x - half, Math.Min(open, close), 2 * half, Math.Max(1, Math.Abs(open - close)));
				// Hollow when the close is at or above the open, filled black when it fell.
				g.FillRectangle(bars.Close[bar] >= bars.Open[bar] ? Brushes.White : Brushes.Black, body);
				g.DrawRectangle(Pens.Black, body.X, body.Y, body.Width, body.Height);
			}
		}
	}

	public partial class BarChartStyle : ChartStyle
	{
		public override string FriendlyName
		{
			get { return "Bar"; }
		}

		public override void RenderBars(Graphics g, ChartRenderer r, Bars bars, int firstBar, int lastBar)
		{
			float half = Math.Max(1, r.BarSpacing / 2 - 1);
			for (int bar = firstBar; bar <= lastBar; bar++)
			{
				float x = r.X(bar);
				Pen pen = bars.Close[bar] >= bars.Open[bar] ? Pens.Green : Pens.Red;
				g.DrawLine(pen, x, r.Y(bars.High[bar]), x, r.Y(bars.Low[bar]));
				// The open tick goes to the left and the close tick to the right, green when close
				// is at or above open and red otherwise.
				g.DrawLine(pen, x - half, r.Y(bars.Open[bar]), x, r.Y(bars.Open[bar]));
				g.DrawLine(pen, x, r.Y(bars.Close[bar]), x + half, r.Y(bars.Close[bar]));
			}
		}
	}

	public partial class LineChartStyle : ChartStyle
	{
		public override string FriendlyName
		{
			get { return "Line"; }
		}

		public override void RenderBars(Graphics g, ChartRenderer r, Bars bars, int firstBar, int lastBar)
		{
			// Starting one bar in joins each close to the previous one, so a range of a single bar
			// draws nothing.
			for (int bar = firstBar + 1; bar <= lastBar; bar++)
				g.DrawLine(Pens.Navy, r.X(bar - 1), r.Y(bars.Close[bar - 1]), r.X(bar), r.Y(bars.Close[bar]));
		}
	}
}
