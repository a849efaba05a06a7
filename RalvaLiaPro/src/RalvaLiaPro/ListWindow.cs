using System;
using System.Drawing;
using System.Windows.Forms;
using Dratefen.Components;
using RalvaLia;

namespace RalvaLiaPro
{
	/// <summary>
	/// A window that lists what the program holds in a sortable list, with a tool bar above it and
	/// a status line below. Print prints the list under the program's report header.
	/// </summary>
	public partial class ListWindow : Form
	{
		protected readonly SortableListView list;
		protected readonly ToolStrip toolbar;
		protected readonly ToolStripStatusLabel statusText;

		protected ListWindow(string title, params string[] columns)
		{
			Text = title;
			ClientSize = new Size(640, 360);
			list = new SortableListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
			foreach (string column in columns)
				list.Columns.Add(column, 90);
			toolbar = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden, Visible = false };
			StatusStrip status = new StatusStrip();
			statusText = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
			status.Items.Add(statusText);
			Controls.AddRange(new Control[] { list, toolbar, status });
		}

		public MainForm MyMainForm
		{
			get { return (MdiParent ?? Owner) as MainForm ?? MainForm.LastActivated ?? MainModule.Instance.FirstMainForm; }
		}

		protected ListViewItem AddRow(object tag, params string[] cells)
		{
			ListViewItem item = new ListViewItem(cells);
			item.Tag = tag;
			list.Items.Add(item);
			return item;
		}

		public void Print()
		{
			MainModule.Instance.PrintReport(Text, false, MyMainForm, data => data.SetData(PrintReport.fmtListView.Name, list));
		}
	}
}
