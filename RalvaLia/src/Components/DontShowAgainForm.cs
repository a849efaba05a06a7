/*
 * Shows a fixed-size modal message with an OK button and a check box. After the dialog returns,
 * DontShowAgain reports the box's state however the dialog was closed.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Dratefen.Components
{
	/// <summary>
	/// A message with a "Don't show this again" box; DontShowAgain tells how it was left.
	/// </summary>
	public partial class DontShowAgainForm : Form
	{
		private readonly CheckBox _check;

		public DontShowAgainForm(string title, string message)
		{
			Text = title;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(400, 150);
			Label label = new Label { Text = message, Location = new Point(12, 12), Size = new Size(376, 80) };
			_check = new CheckBox { Text = "Don't show this message again", Location = new Point(12, 110), AutoSize = true };
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(313, 112) };
			Controls.AddRange(new Control[] { label, _check, ok });
			// Enter presses OK; no cancel button is set.
			AcceptButton = ok;
		}

		/// <summary>
		/// Reads the check box each time it is asked; nothing is stored when the dialog closes.
		/// </summary>
		public bool DontShowAgain
		{
			get { return _check.Checked; }
		}
	}
}
