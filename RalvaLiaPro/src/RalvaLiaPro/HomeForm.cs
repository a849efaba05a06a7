using System.Drawing;
using System.Windows.Forms;

namespace RalvaLiaPro
{
	/// <summary>
	/// The home page window, shown in a workspace when no other window is open.
	/// </summary>
	public partial class HomeForm : Form
	{
		public HomeForm()
		{
			Text = "Home";
			ClientSize = new Size(520, 300);
			Label lbl = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(Font.FontFamily, 11) };
			lbl.Text = "Select a data set or symbol in the data tree to open a chart,\nor use New to start a strategy.";
			Controls.Add(lbl);
		}
	}
}
