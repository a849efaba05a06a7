using System;
using System.Drawing;
using System.Windows.Forms;
using RalvaLia;
using RalvaLia.ChartControl;

namespace RalvaLiaPro
{
	/// <summary>
	/// The values of the bar under the mouse on the active chart of the main window that owns it.
	/// </summary>
	public partial class DataWindowForm : Form
	{
		private readonly ListView list;
		private Chart chart;

		public DataWindowForm()
		{
			Instance = this;
			Text = "Data Window";
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			ShowInTaskbar = false;
			ClientSize = new Size(200, 190);
			list = new ListView { Dock = DockStyle.Fill, View = View.Details, HeaderStyle = ColumnHeaderStyle.None };
			list.Columns.Add("", 70);
			list.Columns.Add("", 110);
			foreach (string name in new string[] { "Symbol", "Date", "Open", "High", "Low", "Close", "Volume" })
				list.Items.Add(name).SubItems.Add("");
			Controls.Add(list);
			Load += delegate
			{
				MyMainForm.MdiChildActivate += MainForm_MdiChildActivate;
				MainForm_MdiChildActivate(null, null);
				MyMainForm.UpdateDataWindowChecks();
			};
			FormClosed += delegate
			{
				MyMainForm.MdiChildActivate -= MainForm_MdiChildActivate;
				if (chart != null)
					chart.MouseMove -= chart_MouseMove;
				Instance = null;
				MyMainForm.UpdateDataWindowChecks();
			};
		}

		public static DataWindowForm Instance { get; private set; }

		private MainForm MyMainForm
		{
			get { return (MainForm)Owner; }
		}

		/// <summary>
		/// Follows the mouse on the chart of the window that becomes active.
		/// </summary>
		private void MainForm_MdiChildActivate(object sender, EventArgs e)
		{
			if (chart != null)
				chart.MouseMove -= chart_MouseMove;
			chart = MyMainForm.ActiveMdiChild == null ? null : FindChart(MyMainForm.ActiveMdiChild);
			if (chart != null)
				chart.MouseMove += chart_MouseMove;
		}

		private static Chart FindChart(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				Chart found = c as Chart ?? FindChart(c);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// The bar whose slot of the price pane holds the mouse; elsewhere the values stay.
		/// </summary>
		private void chart_MouseMove(object sender, MouseEventArgs e)
		{
			Bars bars = chart.Bars;
			Rectangle pane = chart.Renderer.PricePane;
			int bar = e.X < pane.Left || e.X >= pane.Right ? -1 : chart.Renderer.FirstVisibleBar + (e.X - pane.Left) / chart.Renderer.BarSpacing;
			if (bars == null || bar < 0 || bar >= bars.Count)
				return;
			string[] values = { bars.Symbol, bars.Date[bar].ToString(bars.IsIntraday ? "g" : "d"), bars.Open[bar].ToString("N2"), bars.High[bar].ToString("N2"),
				bars.Low[bar].ToString("N2"), bars.Close[bar].ToString("N2"), bars.Volume[bar].ToString("N0") };
			for (int i = 0; i < values.Length; i++)
				list.Items[i].SubItems[1].Text = values[i];
		}
	}
}
