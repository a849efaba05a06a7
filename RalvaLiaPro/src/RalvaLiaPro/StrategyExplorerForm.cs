/*
 * Builds a modal chooser over MainModule's strategies. The caller reads DialogResult (OK, Yes, No
 * or Cancel) and, after OK, StrategiesSelected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RalvaLia;

namespace RalvaLiaPro
{
	/// <summary>
	/// Chooses strategies to open: OK opens the selected ones, Yes makes a new strategy from code,
	/// No a new rules-based strategy.
	/// </summary>
	public partial class StrategyExplorerForm : Form
	{
		private readonly ListView list;

		public StrategyExplorerForm()
		{
			Text = "Strategies";
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			ClientSize = new Size(520, 340);
			list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
			list.Columns.Add("Strategy", 180);
			list.Columns.Add("Folder", 100);
			list.Columns.Add("Description", 220);
			foreach (Strategy s in MainModule.Instance.Strategies.Strategies)
				list.Items.Add(new ListViewItem(new string[] { s.Name, s.Folder ?? "", s.Description }) { Tag = s });
			// Setting DialogResult closes the modal dialog just as Open would. A double-click with
			// nothing selected is ignored.
			list.DoubleClick += delegate { if (list.SelectedItems.Count > 0) DialogResult = DialogResult.OK; };
			// RightToLeft puts the first button added, Cancel, at the right edge, with Open and
			// the two New buttons following leftward.
			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
			Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			Button btnOpen = new Button { Text = "Open", DialogResult = DialogResult.OK };
			buttons.Controls.AddRange(new Control[] { btnCancel, btnOpen, new Button { Text = "New Rules-Based", DialogResult = DialogResult.No, AutoSize = true },
				new Button { Text = "New from Code", DialogResult = DialogResult.Yes, AutoSize = true } });
			// The Fill list is added before the bottom panel, so it docks last and takes only the
			// space the panel leaves.
			Controls.AddRange(new Control[] { list, buttons });
			AcceptButton = btnOpen;
			CancelButton = btnCancel;
		}

		public IEnumerable<Strategy> StrategiesSelected
		{
			get
			{
				// A new list is built on each read and is empty when nothing is selected. Open
				// with no selection still returns OK.
				List<Strategy> selected = new List<Strategy>();
				foreach (ListViewItem item in list.SelectedItems)
					selected.Add((Strategy)item.Tag);
				return selected;
			}
		}
	}
}
