using System.Windows.Forms;

namespace RalvaLiaPro
{
	public partial class ChartForm
	{
		// The window's part in the chart toolbar and the symbol box: a line drawn with the main
		// window's drawing tool ends that tool's use, and the Link button makes the window follow
		// the symbol chosen for another chart (LinkedToSymbol).
		private void InitializeChartTools()
		{
			chart.DrawingObjectAdded += (s, e) => MyMainForm?.ClearDrawingObjectSelectedTool();
			ToolStripButton btnLink = new ToolStripButton("Link to Symbol") { CheckOnClick = true, ToolTipText = "Load the symbol chosen in the main window" };
			btnLink.CheckedChanged += (s, e) => LinkedToSymbol = btnLink.Checked;
			statusBar.Items.Add(btnLink);
		}
	}
}
