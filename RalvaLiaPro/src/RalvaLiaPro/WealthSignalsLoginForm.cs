/*
 * Builds a fixed-size dialog with a user name box and a masked password box. The caller shows it
 * and reads UserName and Password after Log In returns OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalvaLiaPro
{
	/// <summary>
	/// Asks for the WealthSignals user name and password.
	/// </summary>
	public partial class WealthSignalsLoginForm : Form
	{
		private TextBox txtUserName;
		private TextBox txtPassword;

		public WealthSignalsLoginForm()
		{
			Text = "WealthSignals Log In";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(300, 112);
			txtUserName = new TextBox { Location = new Point(90, 12), Width = 196 };
			txtPassword = new TextBox { Location = new Point(90, 42), Width = 196, UseSystemPasswordChar = true };
			Button btnOK = new Button { Text = "Log In", DialogResult = DialogResult.OK, Location = new Point(130, 76) };
			Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(211, 76) };
			Controls.AddRange(new Control[] { new Label { Text = "User Name:", Location = new Point(10, 15), AutoSize = true }, txtUserName,
				new Label { Text = "Password:", Location = new Point(10, 45), AutoSize = true }, txtPassword, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
		}

		public string UserName
		{
			// Surrounding spaces are trimmed from the user name only. The password is returned
			// exactly as typed, since spaces may be part of it.
			get { return txtUserName.Text.Trim(); }
		}

		public string Password
		{
			get { return txtPassword.Text; }
		}
	}
}
