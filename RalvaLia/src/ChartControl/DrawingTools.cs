using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RalvaLia.ChartControl
{
	/// <summary>
	/// Drawing with the mouse: while a drawing tool is chosen (TypeOfObjectToDraw), pressing the
	/// left button in the price pane starts an object of that type and dragging places its end;
	/// releasing it adds the object and ends the tool's use. The objects belong to the symbol of
	/// the bars they were drawn on, and show again with its bars (DrawingManager keeps them).
	/// </summary>
	public partial class Chart
	{
		private Bars drawingsBars;
		private List<DrawingObject> drawings = new List<DrawingObject>();
		private DrawingObject drawing;
		private int drawBar;
		private double drawPrice;

		/// <summary>
		/// An object was drawn with the mouse.
		/// </summary>
		public event EventHandler DrawingObjectAdded;

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (TypeOfObjectToDraw == null || e.Button != MouseButtons.Left || Bars == null || Bars.Count == 0 || !Renderer.PricePane.Contains(e.Location))
				return;
			drawing = (DrawingObject)Activator.CreateInstance(TypeOfObjectToDraw);
			drawing.Name = (drawing is TrendLine ? "Trendline " : TypeOfObjectToDraw.Name) + (DrawingObjects.Count + 1);
			drawBar = Renderer.Bar(e.X);
			drawPrice = Renderer.Price(e.Y);
			drawing.Place(drawBar, drawPrice, drawBar, drawPrice);
			DrawingObjects.Add(drawing);
		}

		private List<DrawingObject> DrawingsOf(Bars bars)
		{
			if (bars != drawingsBars)
			{
				drawingsBars = bars;
				drawings = bars == null ? new List<DrawingObject>() : DrawingManager.Load(bars);
			}
			return drawings;
		}

		public void ClearDrawingObjects()
		{
			DrawingObjects.Clear();
			if (Bars != null)
				DrawingManager.Clear(Bars.Symbol);
		}

		private bool MoveDrawing(Point p)
		{
			if (drawing == null)
				return false;
			drawing.Place(drawBar, drawPrice, Renderer.Bar(p.X), Renderer.Price(p.Y));
			return true;
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (!MoveDrawing(e.Location))
				return;
			DrawingManager.Add(Bars, drawing, drawBar, drawPrice, Renderer.Bar(e.X), Renderer.Price(e.Y));
			drawing = null;
			TypeOfObjectToDraw = null;
			Invalidate();
			DrawingObjectAdded?.Invoke(this, EventArgs.Empty);
		}
	}

	public partial class ChartRenderer
	{
		/// <summary>
		/// The bar at an x of the last drawing.
		/// </summary>
		public int Bar(float x)
		{
			return FirstVisibleBar + (int)Math.Floor((x - pricePane.Left) / Math.Max(1, BarSpacing));
		}

		/// <summary>
		/// The price at a y of the last drawing.
		/// </summary>
		public double Price(float y)
		{
			double lo = log ? Math.Log(min) : min, hi = log ? Math.Log(max) : max;
			double v = lo + (pricePane.Bottom - y) / Math.Max(1, pricePane.Height) * (hi - lo);
			return log ? Math.Exp(v) : v;
		}
	}

	public abstract partial class DrawingObject
	{
		/// <summary>
		/// Places the object from its first point to its second (bar, price).
		/// </summary>
		public abstract void Place(int bar1, double price1, int bar2, double price2);
	}

	/// <summary>
	/// A straight line through two points of the chart.
	/// </summary>
	public class TrendLine : DrawingObject
	{
		public int Bar1 { get; set; }
		public double Price1 { get; set; }
		public int Bar2 { get; set; }
		public double Price2 { get; set; }

		public override void Place(int bar1, double price1, int bar2, double price2)
		{
			Bar1 = bar1;
			Price1 = price1;
			Bar2 = bar2;
			Price2 = price2;
		}

		public override void Draw(Graphics g, ChartRenderer renderer)
		{
			using (Pen pen = new Pen(Color.Red, 2))
				g.DrawLine(pen, renderer.X(Bar1), renderer.Y(Price1), renderer.X(Bar2), renderer.Y(Price2));
		}

		public override double ValueAt(int bar)
		{
			return Bar1 == Bar2 ? double.NaN : Price1 + (Price2 - Price1) * (bar - Bar1) / (Bar2 - Bar1);
		}
	}

	/// <summary>
	/// The trend line tool of the drawing toolbar.
	/// </summary>
	public class TrendLineHelper : DrawingObjectHelper
	{
		public override string FriendlyName
		{
			get { return "Trend Line"; }
		}

		public override string Description
		{
			get { return "Draws a trend line: press on the chart and drag to its end."; }
		}

		public override Bitmap Glyph
		{
			get
			{
				Bitmap bmp = new Bitmap(16, 16);
				using (Graphics g = Graphics.FromImage(bmp))
				{
					g.Clear(Color.White);
					g.DrawLine(Pens.Red, 1, 14, 14, 1);
				}
				return bmp;
			}
		}

		public override ToolBarGroup Grouping
		{
			get { return ToolBarGroup.Lines; }
		}

		public override Type DrawingObjectType
		{
			get { return typeof(TrendLine); }
		}
	}
}
