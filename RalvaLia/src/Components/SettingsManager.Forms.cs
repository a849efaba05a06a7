using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Dratefen.Components
{
	public partial class SettingsManager
	{
		/// <summary>
		/// Restores the window's placement kept under the key: "&lt;key&gt;.Bounds" as
		/// "left,top,width,height" and "&lt;key&gt;.WindowState". False when none is kept.
		/// </summary>
		public bool Get(Form form, string key)
		{
			string[] b = Get(key + ".Bounds", "").Split(',');
			if (b.Length != 4)
				return false;
			CultureInfo ci = CultureInfo.InvariantCulture;
			form.StartPosition = FormStartPosition.Manual;
			form.Bounds = new Rectangle(int.Parse(b[0], ci), int.Parse(b[1], ci), int.Parse(b[2], ci), int.Parse(b[3], ci));
			FormWindowState state;
			if (Enum.TryParse(Get(key + ".WindowState", ""), out state))
				form.WindowState = state;
			return true;
		}

		/// <summary>
		/// Keeps the window's placement under the key; a minimized or maximized window keeps its
		/// normal bounds.
		/// </summary>
		public void Set(Form form, string key)
		{
			Rectangle b = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
			Set(key + ".Bounds", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", b.Left, b.Top, b.Width, b.Height));
			Set(key + ".WindowState", form.WindowState == FormWindowState.Minimized ? FormWindowState.Normal.ToString() : form.WindowState.ToString());
		}
	}
}
