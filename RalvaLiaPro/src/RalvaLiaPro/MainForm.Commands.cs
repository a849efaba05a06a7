using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RalvaLia;

namespace RalvaLiaPro
{
	public partial class MainForm
	{
		// File > Log In, the navigation bar's and the trade ticket's Log In: the provider's login,
		// as the streaming status and the signals window start it
		private void btnLogin_Click(object sender, EventArgs e)
		{
			MainModule.Instance.Authenticate();
		}

		// A View item shows or hides its bar as Load does from the setting (the navigation bar's
		// icons through ShowNavBarIcons) and stores the setting, so the next start shows the same.
		private void ViewToggle(ToolStripMenuItem item, string setting, Control bar)
		{
			item.Click += (s, e) =>
			{
				item.Checked = !item.Checked;
				if (bar == null)
					ShowNavBarIcons();
				else
					bar.Visible = item.Checked;
				MainModule.Instance.Settings.Set(setting, item.Checked);
			};
		}

		// The Edit menu acts on the editor of the active strategy window's Editor tab; on the Chart
		// tab Copy copies the chart's picture. Other tabs and windows have nothing to copy.
		private void EditMenu_Click(object sender, EventArgs e)
		{
			ChartForm cf = ActiveChartWindow;
			if (cf != null && sender == mniCopy && cf.CurrentTabName == "Chart")
				Clipboard.SetImage(cf.ChartPicture());	// not disposed: Mono's clipboard keeps the picture itself
			RichTextBox box = cf != null && cf.CurrentTabName == "Editor" ? cf.Editor : null;
			if (box == null)
				return;
			if (sender == mniUndoDelete)
				box.Undo();
			else if (sender == mniCut)
				box.Cut();
			else if (sender == mniCopy)
				box.Copy();
			else if (sender == mniPaste)
				box.Paste(DataFormats.GetFormat(DataFormats.UnicodeText));	// the code as text, without the copied formatting
			else if (sender == mniDelete)
				box.SelectedText = "";
			else if (sender == mniSelectAll)
				box.SelectAll();
			else if (sender == mniFindReplace)
			{
				string[] texts = AskTexts("Find and Replace", "Find what:", "Replace with:");
				if (texts != null)
					box.Text = box.Text.Replace(texts[0], texts[1]);
			}
			else
			{
				// the next occurrence after the selection, else the first one
				string[] texts = AskTexts("Find", "Find what:");
				if (texts == null)
					return;
				int i = box.Text.IndexOf(texts[0], box.SelectionStart + box.SelectionLength, StringComparison.Ordinal);
				if (i < 0)
					i = box.Text.IndexOf(texts[0], StringComparison.Ordinal);
				if (i >= 0)
				{
					box.Select(i, texts[0].Length);
					box.Focus();	// an editor without the focus hides its selection
				}
				else
					MessageBox.Show(this, "\"" + texts[0] + "\" was not found.", "Find");
			}
		}

		// Asks for the texts the labels name; null when cancelled or the first is empty.
		private string[] AskTexts(string title, params string[] labels)
		{
			using (Form dialog = new Form { Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false,
				ShowInTaskbar = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(330, 46 + 28 * labels.Length) })
			{
				TextBox[] boxes = labels.Select((label, i) => new TextBox { Left = 110, Top = 10 + 28 * i, Width = 210 }).ToArray();
				for (int i = 0; i < labels.Length; i++)
					dialog.Controls.Add(new Label { Text = labels[i], Left = 10, Top = 13 + 28 * i, AutoSize = true });
				Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 164, Top = 14 + 28 * labels.Length };
				Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 245, Top = ok.Top };
				dialog.Controls.AddRange(boxes);
				dialog.Controls.AddRange(new Control[] { ok, cancel });
				dialog.AcceptButton = ok;
				dialog.CancelButton = cancel;
				return dialog.ShowDialog(this) == DialogResult.OK && boxes[0].Text != "" ? boxes.Select(b => b.Text).ToArray() : null;
			}
		}

		// File > Close: the active window
		private void mniClose_Click(object sender, EventArgs e)
		{
			ActiveMdiChild?.Close();
		}

		// Workspaces > Close Workspace: all the windows of this main window
		private void mniCloseWorkspace_Click(object sender, EventArgs e)
		{
			foreach (Form f in MdiChildren)
				f.Close();
		}

		// Help > About: the provider's application name and version
		private void mniAbout_Click(object sender, EventArgs e)
		{
			AuthenticationProvider auth = MainModule.Instance.AuthProvider;
			MessageBox.Show(this, auth.ApplicationName + Environment.NewLine + "Version " + auth.ApplicationVersion, "About " + auth.ApplicationName,
				MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}
