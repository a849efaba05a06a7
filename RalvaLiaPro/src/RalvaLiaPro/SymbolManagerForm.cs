using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalvaLiaPro
{
	/// <summary>
	/// The data provider's Symbol Management page on a tab of its own: the symbols quarantined
	/// after failed requests (delete, restore, rename) and where the data is kept.
	/// </summary>
	public partial class SymbolManagerForm : Form
	{
		public SymbolManagerForm()
		{
			Instance = this;
			Text = "Symbol Info Manager";
			ClientSize = new Size(640, 440);
			Control page = MainModule.Instance.StaticProvider.DataBehaviorControl();
			page.Dock = DockStyle.Fill;
			TabControl tabs = new TabControl { Dock = DockStyle.Fill };
			tabs.TabPages.Add(new TabPage((string)page.Tag));
			tabs.TabPages[0].Controls.Add(page);
			Controls.Add(tabs);
			FormClosed += delegate { Instance = null; };
		}

		public static SymbolManagerForm Instance { get; private set; }
	}
}
