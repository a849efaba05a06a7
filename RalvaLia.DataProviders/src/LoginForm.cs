/*
 * Shows a modal sign-in dialog that sends the typed user id and password as a URL-encoded form
 * POST when Log In is pressed. The sign-in address is first passed through
 * DratefenAuthenticationProvider.Instance.TransformUrl. If the response succeeds, Cookies is
 * replaced with the cookies it set and the dialog closes with OK. A WebException leaves the dialog
 * open with a warning, so the user can try again.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace RalvaLia.DataProviders
{
	/// <summary>
	/// The sign-in dialog: posts the user id and password to the sign-in service
	/// (POST SignInUrl, form fields userId and password) and keeps the cookies it sets in
	/// Cookies. It closes with OK once the service accepts them.
	/// </summary>
	public class LoginForm : Form
	{
		public const string SignInUrl = "https://login.brokerage.example/signin";

		private readonly TextBox _userId = new TextBox { Left = 100, Top = 12, Width = 180 };
		private readonly TextBox _password = new TextBox { Left = 100, Top = 42, Width = 180, UseSystemPasswordChar = true };

		public LoginForm()
		{
			Text = "Log In";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new System.Drawing.Size(300, 112);
			Button ok = new Button { Text = "Log In", Left = 124, Top = 76 };
			Button cancel = new Button { Text = "Cancel", Left = 205, Top = 76, DialogResult = DialogResult.Cancel };
			ok.Click += OkClick;
			Controls.AddRange(new Control[] { new Label { Text = "User ID", Left = 12, Top = 15, AutoSize = true }, _userId,
				new Label { Text = "Password", Left = 12, Top = 45, AutoSize = true }, _password, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
			// Starts empty, so Cookies is never null, even when the dialog is cancelled.
			Cookies = new CookieCollection();
		}

		public CookieCollection Cookies { get; private set; }

		private void OkClick(object sender, EventArgs e)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(DratefenAuthenticationProvider.Instance.TransformUrl(SignInUrl));
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				request.UserAgent = "RalvaLiaPro";
				// Without a cookie container HttpWebResponse.Cookies stays empty, so this is what
				// makes the service's cookies readable after the response.
				request.CookieContainer = new CookieContainer();
				// Each value is percent-escaped, so characters such as & or = in a password cannot
				// split the form fields.
				byte[] body = Encoding.ASCII.GetBytes("userId=" + Uri.EscapeDataString(_userId.Text) + "&password=" + Uri.EscapeDataString(_password.Text));
				using (Stream s = request.GetRequestStream())
					s.Write(body, 0, body.Length);
				// GetResponse throws WebException for error status codes as well, so reaching the
				// next lines means the service accepted the credentials.
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
					Cookies = response.Cookies;
				// Setting DialogResult on a modal form closes it.
				DialogResult = DialogResult.OK;
			}
			catch (WebException ex)
			{
				MessageBox.Show(this, "Log In failed: " + ex.Message, "Log In", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}
	}
}
