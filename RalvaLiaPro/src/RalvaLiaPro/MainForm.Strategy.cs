using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RalvaLia;

namespace RalvaLiaPro
{
	public partial class MainForm
	{
		/// <summary>
		/// File > Exit first closes the strategy windows with unsaved changes, each asking to save
		/// them; one kept open keeps the program running (Mono's Application.Exit would close them
		/// whatever they answer).
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.ApplicationExitCall)
				foreach (ChartForm cf in MdiChildren.OfType<ChartForm>().Where(c => c.NeedSave))
				{
					cf.Close();
					e.Cancel = !cf.IsDisposed;
					if (e.Cancel)
						break;
				}
			base.OnFormClosing(e);
		}

		private void mniOpenStrategy_Click(object sender, EventArgs e)
		{
			OpenStrategyExplorer();
		}

		private void mniSaveStrategy_Click(object sender, EventArgs e)
		{
			SaveActiveStrategy(false);
		}

		private void mniSaveStrategyAs_Click(object sender, EventArgs e)
		{
			SaveActiveStrategy(true);
		}

		/// <summary>
		/// The active strategy window saves its strategy, asking for a file the first time; Save
		/// As always asks, and the copy gets an ID of its own while the file it came from stays
		/// listed.
		/// </summary>
		private void SaveActiveStrategy(bool saveAs)
		{
			IWealthScriptProvider provider = ActiveMdiChild as IWealthScriptProvider;
			if (provider == null || provider.Strategy == null)
				return;
			Strategy s = provider.Strategy;
			string file = s.FileName;
			Guid id = s.ID;
			if (saveAs)
			{
				s.FileName = null;
				s.ID = Guid.NewGuid();
			}
			if (!provider.SaveStrategy())
			{
				s.FileName = file;
				s.ID = id;
				return;
			}
			if (saveAs && File.Exists(file ?? ""))
				MainModule.Instance.Strategies.Register(Strategy.FromFile(file));
		}
	}
}
