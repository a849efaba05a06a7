/*
 * Prints or previews a report whose parts are read from a DataObject by custom format name. Every
 * page repeats a header of title strings, then shows either a list view's rows split across pages
 * or one image scaled to fit. nextRow carries the list position from one PrintPage call to the
 * next. It is reset on BeginPrint, so every run of the document starts at the first row, including
 * a print started from the preview. With useDefaultDisclosure, a fixed disclaimer is printed at
 * the foot of each page.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace RalvaLia
{
	/// <summary>
	/// Prints a report: a header of application name, title, symbol, strategy and details, then a
	/// list view's rows or a picture, each held in the DataObject under the formats below.
	/// </summary>
	public partial class PrintReport
	{
		/// <summary>
		/// Registers or looks up named clipboard formats; each report part is stored in the
		/// DataObject under one of these names.
		/// </summary>
		public static readonly DataFormats.Format fmtListView = DataFormats.GetFormat("RalvaLia.Report.ListView");
		public static readonly DataFormats.Format fmtGraphic = DataFormats.GetFormat("RalvaLia.Report.Graphic");
		public static readonly DataFormats.Format fmtBaseTitle = DataFormats.GetFormat("RalvaLia.Report.BaseTitle");
		public static readonly DataFormats.Format fmtTitle = DataFormats.GetFormat("RalvaLia.Report.Title");
		public static readonly DataFormats.Format fmtSymbol = DataFormats.GetFormat("RalvaLia.Report.Symbol");
		public static readonly DataFormats.Format fmtStrategy = DataFormats.GetFormat("RalvaLia.Report.Strategy");
		public static readonly DataFormats.Format fmtDetails = DataFormats.GetFormat("RalvaLia.Report.Details");

		private const string Disclosure = "Results are hypothetical: they come from a simulation on past data and do not show what future trading will give.";

		private readonly DataObject data;
		private readonly bool useDefaultDisclosure;
		private int nextRow;

		public PrintReport(DataObject data, bool useDefaultDisclosure)
		{
			this.data = data;
			this.useDefaultDisclosure = useDefaultDisclosure;
		}

		public bool ShowPrintPreview { get; set; }
		public bool ShowPrintDialog { get; set; }

		public void PrintGraphicReport(PageSettings pageSettings)
		{
			using (PrintDocument document = new PrintDocument())
			{
				document.DocumentName = Text(fmtTitle);
				if (pageSettings != null)
					document.DefaultPageSettings = pageSettings;
				document.BeginPrint += delegate { nextRow = 0; };
				document.PrintPage += PrintPage;
				// Cancelling the print dialog returns here without printing or previewing.
				if (ShowPrintDialog)
				{
					using (PrintDialog dialog = new PrintDialog { Document = document })
						if (dialog.ShowDialog() != DialogResult.OK)
							return;
				}
				if (ShowPrintPreview)
				{
					using (PrintPreviewDialog preview = new PrintPreviewDialog { Document = document })
						preview.ShowDialog();
				}
				else
					document.Print();
			}
		}

		private string Text(DataFormats.Format format)
		{
			// A part that is missing or not a string becomes "", which DrawText skips, so that
			// part takes no space.
			return data.GetData(format.Name) as string ?? "";
		}

		private void PrintPage(object sender, PrintPageEventArgs e)
		{
			Graphics g = e.Graphics;
			RectangleF area = e.MarginBounds;
			float y = area.Top;
			using (Font big = new Font("Arial", 14, FontStyle.Bold), bold = new Font("Arial", 11, FontStyle.Bold), small = new Font("Arial", 8))
			{
				y = DrawText(g, Text(fmtBaseTitle), big, area, y);
				y = DrawText(g, Text(fmtTitle), bold, area, y);
				y = DrawText(g, Text(fmtSymbol), bold, area, y);
				y = DrawText(g, Text(fmtStrategy), small, area, y);
				y = DrawText(g, Text(fmtDetails), small, area, y) + small.Height;
				// Three small lines are kept free at the foot for the disclosure, which is drawn
				// one line below where the rows must stop.
				float bottom = area.Bottom - (useDefaultDisclosure ? 3 * small.Height : 0);
				if (useDefaultDisclosure)
					DrawText(g, Disclosure, small, area, bottom + small.Height);

				ListView listView = data.GetData(fmtListView.Name) as ListView;
				Image graphic = data.GetData(fmtGraphic.Name) as Image;
				// A list view takes precedence; the image is printed only when no list view with
				// columns is present.
				if (listView != null && listView.Columns.Count > 0)
				{
					float total = 0;
					foreach (ColumnHeader c in listView.Columns)
						total += Math.Max(c.Width, 1);
					// Column widths are scaled to fill the margin width, with zero widths counted
					// as 1. Widths 100 and 200 on a 600-wide area give a scale of 2.
					float scale = area.Width / total;
					DrawRow(g, small, area.Left, y, scale, listView, null);
					y += small.Height + 2;
					// A row is drawn only if it fits wholly above the reserved foot. Remaining
					// rows go to the following pages, after the header and column titles are
					// repeated.
					while (nextRow < listView.Items.Count && y + small.Height <= bottom)
					{
						DrawRow(g, small, area.Left, y, scale, listView, listView.Items[nextRow++]);
						y += small.Height;
					}
					e.HasMorePages = nextRow < listView.Items.Count;
				}
				else if (graphic != null)
				{
					// The smaller ratio keeps the image's aspect and fits it both to the width and
					// to the height left below the header.
					float scale = Math.Min(area.Width / graphic.Width, (bottom - y) / graphic.Height);
					g.DrawImage(graphic, area.Left, y, graphic.Width * scale, graphic.Height * scale);
				}
			}
		}

		private static float DrawText(Graphics g, string text, Font font, RectangleF area, float y)
		{
			if (text == "")
				return y;
			// Measuring at the area width wraps long text, and the returned y lies just below it.
			SizeF size = g.MeasureString(text, font, (int)area.Width);
			g.DrawString(text, font, Brushes.Black, new RectangleF(area.Left, y, area.Width, size.Height));
			return y + size.Height;
		}

		// The header row when item is null, else the item's sub-items, in the list's column widths.
		private static void DrawRow(Graphics g, Font font, float x, float y, float scale, ListView listView, ListViewItem item)
		{
			for (int i = 0; i < listView.Columns.Count; i++)
			{
				float width = Math.Max(listView.Columns[i].Width, 1) * scale;
				string text = item == null ? listView.Columns[i].Text : i < item.SubItems.Count ? item.SubItems[i].Text : "";
				g.DrawString(text, font, Brushes.Black, new RectangleF(x, y, width, font.Height));
				x += width;
			}
		}
	}
}
