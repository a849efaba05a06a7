using System.IO;
using System.Windows.Forms;

namespace RalvaLia.DataProviders
{
	/// <summary>
	/// Shows LicenseWLPro.rtf from the program's folder; Instance is the open window, if any.
	/// </summary>
	public class UserAgreementForm : Form
	{
		public static UserAgreementForm Instance { get; private set; }

		public UserAgreementForm()
		{
			Instance = this;
			Text = "User Agreement";
			ClientSize = new System.Drawing.Size(640, 480);
			RichTextBox box = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true };
			box.LoadFile(Path.GetDirectoryName(Application.ExecutablePath) + "\\LicenseWLPro.rtf");
			Controls.Add(box);
			FormClosed += (s, e) => Instance = null;
		}
	}
}
