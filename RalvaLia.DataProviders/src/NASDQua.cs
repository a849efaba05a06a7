using System.Diagnostics;
using System.Net;
using System.Windows.Forms;

namespace RalvaLia.DataProviders
{
	/// <summary>
	/// Shows where to read and accept the market data agreement: StartURL, opened in the web
	/// browser from the link.
	/// </summary>
	public class NASDQua : Form
	{
		public NASDQua(string url)
		{
			StartURL = url;
			Text = "Nasdaq User Agreement";
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new System.Drawing.Size(480, 110);
			LinkLabel link = new LinkLabel { Text = "Open the agreement in your web browser", Left = 12, Top = 16, AutoSize = true };
			link.LinkClicked += (s, e) => Process.Start(StartURL);
			Button ok = new Button { Text = "OK", Left = 393, Top = 76, DialogResult = DialogResult.OK };
			Controls.AddRange(new Control[] { link, ok });
			AcceptButton = ok;
		}

		public string StartURL { get; set; }

		/// <summary>
		/// The session cookies of the agreement site.
		/// </summary>
		public CookieCollection Cookies { get; set; }
	}
}
