/*
 * A fixed dialog with OK and Cancel in a 36-pixel bottom strip, and a filling panel above it that
 * hosts the page passed to AddUserControl.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalvaLiaPro
{
	/// <summary>
	/// The settings dialog of an optimization method: hosts the method's own settings page.
	/// </summary>
	public partial class OptimizerSettings : Form
	{
		private Panel pnlSettings;

		public OptimizerSettings()
		{
			Text = "Optimization Settings";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			pnlSettings = new Panel { Dock = DockStyle.Fill };
			Panel pnlButtons = new Panel { Dock = DockStyle.Bottom, Height = 36 };
			Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Top | AnchorStyles.Right };
			Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Top | AnchorStyles.Right };
			pnlButtons.Controls.AddRange(new Control[] { btnOK, btnCancel });
			// Added first, so it docks last and fills what the bottom strip leaves.
			Controls.Add(pnlSettings);
			Controls.Add(pnlButtons);
			ClientSize = new Size(320, 200);
			// Placed after the client size is set, so the buttons are measured from the strip's
			// right edge; the right anchor keeps them there when AddUserControl resizes the
			// dialog.
			btnOK.Location = new Point(pnlButtons.Width - 166, 6);
			btnCancel.Location = new Point(pnlButtons.Width - 85, 6);
			AcceptButton = btnOK;
			CancelButton = btnCancel;
		}

		/// <summary>
		/// Shows the page, sizing the dialog to it.
		/// </summary>
		public void AddUserControl(UserControl page)
		{
			// At least 240 wide, plus 36 in height for the button strip: a 300 by 150 page gives a
			// 300 by 186 client area.
			ClientSize = new Size(Math.Max(page.Width, 240), page.Height + 36);
			page.Dock = DockStyle.Fill;
			pnlSettings.Controls.Add(page);
		}
	}
}
