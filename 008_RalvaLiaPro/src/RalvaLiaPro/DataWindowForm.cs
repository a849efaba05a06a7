using System;
using System.Drawing;
using System.Windows.Forms;
using RalvaLia;

namespace RalvaLiaPro
{
	/// <summary>
	/// The values of the last bar of the active chart, refreshed as the chart changes.
	/// </summary>
	public partial class DataWindowForm : Form
	{
		private readonly ListView list;
		private readonly Timer timer;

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
			timer = new Timer { Interval = 500 };
			timer.Tick += delegate { ShowBar(); };
			Load += delegate
			{
				timer.Start();
				UpdateChecks();
			};
			FormClosed += delegate
			{
				timer.Stop();
				Instance = null;
				UpdateChecks();
			};
		}

		public static DataWindowForm Instance { get; private set; }

		private void UpdateChecks()
		{
			MainForm owner = Owner as MainForm;
			if (owner != null)
				owner.UpdateDataWindowChecks();
		}

		private void ShowBar()
		{
			MainForm owner = Owner as MainForm;
			ChartForm chart = owner == null ? null : owner.ActiveMdiChild as ChartForm;
			Bars bars = chart == null ? null : chart.Bars;
			int bar = bars == null ? -1 : bars.Count - 1;
			string[] values = bar < 0 ? new string[7] : new string[] { bars.Symbol, bars.Date[bar].ToString("g"), bars.Open[bar].ToString("N2"),
				bars.High[bar].ToString("N2"), bars.Low[bar].ToString("N2"), bars.Close[bar].ToString("N2"), bars.Volume[bar].ToString("N0") };
			for (int i = 0; i < values.Length; i++)
				list.Items[i].SubItems[1].Text = values[i] ?? "";
		}
	}
}
