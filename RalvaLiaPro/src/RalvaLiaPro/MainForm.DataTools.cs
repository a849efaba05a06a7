using System;
using System.Windows.Forms;

namespace RalvaLiaPro
{
	public partial class MainForm
	{
		// menu option Tools > Debug Window: the window AddDebugLine writes to
		private void mniDebug_Click(object sender, EventArgs e)
		{
			if (DebugForm.Instance == null)
			{
				DebugForm.Instance = new DebugForm();
				DebugForm.Instance.Show();
			}
			DebugForm.Instance.BringToFront();
		}
	}
}
