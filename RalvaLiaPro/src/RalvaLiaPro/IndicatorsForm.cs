/*
 * Lists one row per IndicatorHelper type loaded from the application path, each row carrying a new
 * instance of that type. Double-clicking a single row passes its instance to the main form to
 * plot. Instance points at the open window until it closes.
 */
using System;
using System.Windows.Forms;
using Dratefen.Components;
using RalvaLia;

namespace RalvaLiaPro
{
	/// <summary>
	/// The indicators the program finds beside it; double-clicking one plots it on the active
	/// chart.
	/// </summary>
	public partial class IndicatorsForm : ListWindow
	{
		public IndicatorsForm()
			: base("Indicators", "Indicator")
		{
			Instance = this;
			list.Columns[0].Width = 240;
			AssemblyLoader loader = new AssemblyLoader { BaseClass = "IndicatorHelper", Path = MainModule.Instance.AppPath };
			foreach (Type type in loader.Types)
			{
				// Each type is instantiated once here, and that same instance is used for every
				// plot from its row.
				IndicatorHelper helper = (IndicatorHelper)loader.CreateInstance(type);
				AddRow(helper, helper.FriendlyName);
			}
			statusText.Text = "Double-click an Indicator to plot it on the active Chart";
			list.DoubleClick += delegate
			{
				if (list.SelectedItems.Count == 1 && MyMainForm != null)
					MyMainForm.PlotIndicator((IndicatorHelper)list.SelectedItems[0].Tag);
			};
			FormClosed += delegate { Instance = null; };
		}

		public static IndicatorsForm Instance { get; private set; }
	}
}
