using System;
using System.Windows.Forms;

namespace RalvaLiaPro
{
	public partial class ChartForm
	{
		private WFO wfo;
		private bool wfoInitialized;

		/// <summary>
		/// A strategy window's walk-forward panel, set up for the window when its tab is first
		/// shown and kept when the window takes another strategy (as loading results does); its
		/// settings are kept when the window closes.
		/// </summary>
		private void AddWfoTab()
		{
			if (wfo == null)
			{
				wfo = new WFO { Dock = DockStyle.Fill };
				new TabPage("Walk-Forward Optimization").Controls.Add(wfo);
				tabs.SelectedIndexChanged += wfoTab_Selected;
				FormClosed += wfo_Closed;
			}
			tabs.TabPages.Add((TabPage)wfo.Parent);
		}

		private void wfoTab_Selected(object sender, EventArgs e)
		{
			if (wfoInitialized || tabs.SelectedTab != wfo.Parent)
				return;
			wfoInitialized = true;
			wfo.Initialize(this);
		}

		private void wfo_Closed(object sender, FormClosedEventArgs e)
		{
			if (wfoInitialized)
				wfo.SaveSettings();
		}
	}
}
