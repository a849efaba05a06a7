using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using RalvaLia.ChartStyles;

namespace RalvaLia.ChartControl
{
	/// <summary>
	/// The chart control: draws its bars through its Renderer. The drawing tool and the crosshair
	/// are chosen for all charts at once.
	/// </summary>
	public partial class Chart : UserControl
	{
		private Point mouse = Point.Empty;

		public Chart()
		{
			DoubleBuffered = true;
			BackColor = Color.White;
			Renderer = new ChartRenderer();
		}

		public static Type TypeOfObjectToDraw { get; set; }
		public static bool DisplayCrossHair { get; set; }
		public static DrawingObjectManager DrawingManager { get; set; } = new DrawingObjectManager();

		public ChartRenderer Renderer { get; private set; }
		public Bars Bars { get; set; }
		public List<DataSeries> Indicators { get; } = new List<DataSeries>();
		public List<DrawingObject> DrawingObjects { get { return DrawingsOf(Bars); } }

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Renderer.Render(e.Graphics, ClientRectangle, Bars, Indicators, DrawingObjects, DisplayCrossHair ? mouse : Point.Empty);
			Renderer.RenderPositions(e.Graphics, Bars, Positions);
			Renderer.RenderFundamentals(e.Graphics, Bars, FundamentalItems);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			mouse = e.Location;
			if (MoveDrawing(e.Location) || DisplayCrossHair)
				Invalidate();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			Invalidate();
		}
	}

	/// <summary>
	/// Lays out and draws a chart: a price pane in the chosen chart style, a volume pane below,
	/// price axis on the right and dates along the bottom. The last bars that fit at BarSpacing
	/// pixels per bar are shown; prices are scaled linearly or, with LogScale, logarithmically.
	/// </summary>
	public partial class ChartRenderer
	{
		public const int DefaultBarSpacing = 6;
		private const int AxisWidth = 60, DateHeight = 18;
		private double min, max;
		private bool log;
		private Rectangle pricePane;

		public ChartRenderer()
		{
			ChartStyle = new CandleChartStyle();
			BarSpacing = DefaultBarSpacing;
			IndicatorLabelsVisible = true;
			FundamentalsVisible = true;
		}

		public ChartStyle ChartStyle { get; set; }
		public bool LogScale { get; set; }
		public bool IndicatorLabelsVisible { get; set; }
		public bool FundamentalsVisible { get; set; }
		public int BarSpacing { get; set; }
		public int FirstVisibleBar { get; private set; }
		public Rectangle PricePane { get { return pricePane; } }

		/// <summary>
		/// The x of a bar's centre.
		/// </summary>
		public float X(int bar)
		{
			return pricePane.Left + (bar - FirstVisibleBar) * BarSpacing + BarSpacing / 2f;
		}

		public float Y(double price)
		{
			double lo = log ? Math.Log(min) : min, hi = log ? Math.Log(max) : max, v = log ? Math.Log(Math.Max(price, min)) : price;
			return (float)(pricePane.Bottom - (v - lo) / (hi - lo) * pricePane.Height);
		}

		public void Render(Graphics g, Rectangle bounds, Bars bars, List<DataSeries> indicators, List<DrawingObject> drawings, Point crossHair)
		{
			if (bars == null || bars.Count == 0)
			{
				g.DrawString(bars == null ? "No symbol" : "No data for " + bars.Symbol, SystemFonts.DefaultFont, Brushes.Gray, bounds.Left + 10, bounds.Top + 10);
				return;
			}
			Rectangle plot = new Rectangle(bounds.Left + 2, bounds.Top + 4, Math.Max(10, bounds.Width - AxisWidth - 2), Math.Max(20, bounds.Height - DateHeight - 4));
			int volumeHeight = plot.Height / 5;
			pricePane = new Rectangle(plot.Left, plot.Top, plot.Width, plot.Height - volumeHeight - 4);
			Rectangle volumePane = new Rectangle(plot.Left, pricePane.Bottom + 4, plot.Width, volumeHeight);
			FirstVisibleBar = Math.Max(0, bars.Count - Math.Max(1, plot.Width / Math.Max(1, BarSpacing)));
			int last = bars.Count - 1;
			min = double.MaxValue;
			max = double.MinValue;
			double maxVolume = 0;
			for (int bar = FirstVisibleBar; bar <= last; bar++)
			{
				min = Math.Min(min, bars.Low[bar]);
				max = Math.Max(max, bars.High[bar]);
				maxVolume = Math.Max(maxVolume, bars.Volume[bar]);
			}
			if (max <= min)
			{
				max += 0.5;
				min -= 0.5;
			}
			log = LogScale && min > 0;
			g.DrawRectangle(Pens.Silver, pricePane);
			g.DrawRectangle(Pens.Silver, volumePane);
			CultureInfo ci = CultureInfo.CurrentCulture;
			for (int i = 0; i <= 4; i++)
			{
				double price = log ? Math.Exp(Math.Log(min) + (Math.Log(max) - Math.Log(min)) * i / 4) : min + (max - min) * i / 4;
				float y = Y(price);
				g.DrawLine(Pens.Gainsboro, pricePane.Left, y, pricePane.Right, y);
				g.DrawString(price.ToString("N2", ci), SystemFonts.DefaultFont, Brushes.Black, pricePane.Right + 2, y - 7);
			}
			int step = Math.Max(1, 80 / Math.Max(1, BarSpacing));
			for (int bar = FirstVisibleBar; bar <= last; bar += step)
				g.DrawString(bars.Date[bar].ToString(bars.IsIntraday ? "g" : "d", ci), SystemFonts.DefaultFont, Brushes.Black, X(bar) - 4, plot.Bottom + 2);
			for (int bar = FirstVisibleBar; bar <= last && maxVolume > 0; bar++)
			{
				float h = (float)(bars.Volume[bar] / maxVolume * volumePane.Height);
				g.FillRectangle(Brushes.LightSteelBlue, X(bar) - Math.Max(1, BarSpacing / 2 - 1), volumePane.Bottom - h, Math.Max(1, BarSpacing - 2), h);
			}
			Region clip = g.Clip;
			g.SetClip(pricePane);
			if (ChartStyle != null)
				ChartStyle.RenderBars(g, this, bars, FirstVisibleBar, last);
			Color[] colors = { Color.Blue, Color.DarkOrange, Color.Purple, Color.Teal };
			for (int i = 0; i < indicators.Count; i++)
				using (Pen pen = new Pen(colors[i % colors.Length]))
				{
					DataSeries ds = indicators[i];
					for (int bar = Math.Max(1, FirstVisibleBar); bar <= last && bar < ds.Count; bar++)
						if (!double.IsNaN(ds[bar - 1]) && !double.IsNaN(ds[bar]))
							g.DrawLine(pen, X(bar - 1), Y(ds[bar - 1]), X(bar), Y(ds[bar]));
					if (IndicatorLabelsVisible)
						g.DrawString(ds.Description, SystemFonts.DefaultFont, new SolidBrush(pen.Color), pricePane.Left + 4, pricePane.Top + 4 + 14 * i);
				}
			foreach (DrawingObject d in drawings)
				d.Draw(g, this);
			g.Clip = clip;
			if (crossHair != Point.Empty && plot.Contains(crossHair))
			{
				g.DrawLine(Pens.Gray, plot.Left, crossHair.Y, plot.Right, crossHair.Y);
				g.DrawLine(Pens.Gray, crossHair.X, plot.Top, crossHair.X, plot.Bottom);
			}
		}
	}

	/// <summary>
	/// Something the user drew on a chart, drawn again with the chart.
	/// </summary>
	public abstract partial class DrawingObject
	{
		public string Name { get; set; }

		public abstract void Draw(Graphics g, ChartRenderer renderer);

		/// <summary>
		/// The object's price at a bar, for scripts that read lines drawn on the chart; NaN when
		/// it has none there.
		/// </summary>
		public virtual double ValueAt(int bar)
		{
			return double.NaN;
		}
	}

	/// <summary>
	/// A drawing tool of the drawing toolbar: the kind of DrawingObject it draws and its button.
	/// </summary>
	public abstract partial class DrawingObjectHelper
	{
		public enum ToolBarGroup
		{
			Lines,
			Shapes,
			Annotations,
			Selector
		}

		public abstract string FriendlyName { get; }
		public abstract string Description { get; }
		public abstract Bitmap Glyph { get; }
		public abstract ToolBarGroup Grouping { get; }
		public abstract Type DrawingObjectType { get; }

		/// <summary>
		/// Whether a separator follows the group's buttons.
		/// </summary>
		public virtual bool GroupSeparator(ToolBarGroup group)
		{
			return group != ToolBarGroup.Selector;
		}
	}

	/// <summary>
	/// Keeps the objects drawn on the charts, per symbol: under RootPath, in the text file
	/// DrawingObjects/&lt;symbol&gt;.txt (in memory only while RootPath is not set), one line per
	/// object with its type, its name and its two points as date and price, written when they
	/// change. So an object shows again on any bars of the symbol that hold its dates.
	/// </summary>
	public partial class DrawingObjectManager
	{
		private const string DateFormat = "yyyyMMddHHmmss";
		private readonly Dictionary<string, List<string>> lines = new Dictionary<string, List<string>>();

		public string RootPath { get; set; }

		public List<DrawingObject> Load(Bars bars)
		{
			List<DrawingObject> list = new List<DrawingObject>();
			CultureInfo ci = CultureInfo.InvariantCulture;
			foreach (string line in LinesOf(bars.Symbol))
			{
				string[] f = line.Split('\t');
				Type type = Type.GetType(f[0]);
				int bar1 = BarAt(bars, DateTime.ParseExact(f[2], DateFormat, ci)), bar2 = BarAt(bars, DateTime.ParseExact(f[4], DateFormat, ci));
				if (type == null || bar1 < 0 || bar2 < 0)
					continue;
				DrawingObject d = (DrawingObject)Activator.CreateInstance(type);
				d.Name = f[1];
				d.Place(bar1, double.Parse(f[3], ci), bar2, double.Parse(f[5], ci));
				list.Add(d);
			}
			return list;
		}

		// the object placed from (bar1, price1) to (bar2, price2) on the bars
		public void Add(Bars bars, DrawingObject d, int bar1, double price1, int bar2, double price2)
		{
			CultureInfo ci = CultureInfo.InvariantCulture;
			Func<int, string> date = bar => bars.Date[Math.Max(0, Math.Min(bars.Count - 1, bar))].ToString(DateFormat, ci);
			LinesOf(bars.Symbol).Add(string.Join("\t", d.GetType().FullName + ", " + d.GetType().Assembly.GetName().Name, d.Name,
				date(bar1), price1.ToString("R", ci), date(bar2), price2.ToString("R", ci)));
			Write(bars.Symbol);
		}

		public void Clear(string symbol)
		{
			LinesOf(symbol).Clear();
			Write(symbol);
		}

		// the last bar at or before the date; -1 before the first bar
		private static int BarAt(Bars bars, DateTime date)
		{
			int i = bars.Date.BinarySearch(date);
			return i >= 0 ? i : ~i - 1;
		}

		private string FileName(string symbol)
		{
			return RootPath == null ? null : Path.Combine(RootPath, "DrawingObjects", SymbolFileNameConverter.SymbolToFileName(symbol) + ".txt");
		}

		private List<string> LinesOf(string symbol)
		{
			List<string> list;
			if (!lines.TryGetValue(symbol, out list))
			{
				string file = FileName(symbol);
				lines[symbol] = list = file != null && File.Exists(file) ? new List<string>(File.ReadAllLines(file)) : new List<string>();
			}
			return list;
		}

		private void Write(string symbol)
		{
			string file = FileName(symbol);
			if (file == null)
				return;
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllLines(file, lines[symbol]);
		}
	}

	/// <summary>
	/// A fundamental item dragged from the fundamentals window onto a chart.
	/// </summary>
	public partial class DraggedFundamentalItem
	{
		public DraggedFundamentalItem(string itemName)
		{
			ItemName = itemName;
		}

		public string ItemName { get; private set; }
	}
}
