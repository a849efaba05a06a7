using System;
using System.Windows.Forms;

namespace RalvaLiaPro
{
	internal static class Program
	{
		/// <summary>
		/// Creates the program's parts and runs the first main window until it closes.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(MainModule.Start());
		}
	}
}
