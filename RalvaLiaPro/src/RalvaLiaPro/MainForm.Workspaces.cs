using System;
using System.IO;
using System.Windows.Forms;

namespace RalvaLiaPro
{
	public partial class MainForm
	{
		// Workspaces > Save Workspace...: the open windows go to a workspace file the user names.
		private void mniSaveWorkSpace_Click(object sender, EventArgs e)
		{
			saveFileDialog.InitialDirectory = Path.GetFullPath(WorkspacePath);
			if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
				SaveWorkspaceTo(saveFileDialog.FileName);
		}

		// Workspaces > Load Workspace... and File > Open Workspace...
		private void mniLoadWorkSpace_Click(object sender, EventArgs e)
		{
			openFileDialog.InitialDirectory = Path.GetFullPath(WorkspacePath);
			if (openFileDialog.ShowDialog(this) == DialogResult.OK)
				LoadWorkspaceFrom(openFileDialog.FileName);
		}
	}
}
