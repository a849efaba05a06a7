/*
 * Lists every strategy of MainModule in a ListWindow and opens the selected one in the main form
 * on a double-click. A second label on the same status strip shows the auto-trading mode, set on
 * Load and by callers through ShowAutoTradingState.
 */
using System;
using System.Windows.Forms;
using RalvaLia;

namespace RalvaLiaPro
{
	/// <summary>
	/// The strategies the program holds; double-clicking one opens it in a strategy window. The
	/// status line shows the auto-trading state.
	/// </summary>
	public partial class StrategyCenterForm : ListWindow
	{
		private readonly ToolStripStatusLabel statusAutoTrading;

		public StrategyCenterForm()
			: base("Strategy Center", "Strategy", "Folder", "Type", "Description")
		{
			Instance = this;
			statusAutoTrading = new ToolStripStatusLabel();
			statusText.Owner.Items.Add(statusAutoTrading);
			list.DoubleClick += delegate { OpenSelected(); };
			// The list is rebuilt every time the window is activated, so changes made elsewhere
			// appear when the user returns to it.
			Activated += delegate { FillList(); };
			Load += delegate { ShowAutoTradingState(MainModule.Instance.AutoTradingEnabled); };
			FormClosed += delegate { Instance = null; };
			FillList();
		}

		public static StrategyCenterForm Instance { get; set; }

		public void ShowAutoTradingState(AutoTradingMode mode)
		{
			// Off gives "Auto-Trading Off"; any other mode shows its enum name in brackets after
			// On.
			statusAutoTrading.Text = "Auto-Trading " + (mode == AutoTradingMode.Off ? "Off" : "On (" + mode + ")");
		}

		private void FillList()
		{
			list.BeginUpdate();
			list.Items.Clear();
			foreach (Strategy s in MainModule.Instance.Strategies.Strategies)
				AddRow(s, s.Name, s.Folder ?? "", s.StrategyType.ToString(), s.Description);
			list.EndUpdate();
			statusText.Text = list.Items.Count + " Strategies";
		}

		private void OpenSelected()
		{
			if (list.SelectedItems.Count == 1 && MyMainForm != null)
				MyMainForm.OpenStrategyWindow((Strategy)list.SelectedItems[0].Tag, false, false);
		}
	}
}
