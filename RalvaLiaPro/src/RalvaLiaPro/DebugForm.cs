using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalvaLiaPro
{
	/// <summary>
	/// The debug window: the lines the program writes to it, each with its time.
	/// </summary>
	public partial class DebugForm : Form
	{
		private TextBox txtLines;

		public DebugForm()
		{
			Text = "Debug Window";
			ClientSize = new Size(520, 300);
			txtLines = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
			Controls.Add(txtLines);
			FormClosed += delegate { Instance = null; };
		}

		public static DebugForm Instance { get; set; }

		public void AddLine(string line)
		{
			txtLines.AppendText(DateTime.Now.ToLongTimeString() + "  " + line + Environment.NewLine);
		}
	}
}
