using System;
using System.IO;
using RalvaLia;

namespace RalvaLiaPro
{
	public partial class MainForm
	{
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
		/// listed. A saved strategy is listed among the strategies and in the recently used ones.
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
			StrategyManager strategies = MainModule.Instance.Strategies;
			if (saveAs && File.Exists(file ?? ""))
			{
				Strategy old = Strategy.FromFile(file);
				old.Folder = s.Folder;
				strategies.Strategies.Add(old);
			}
			s.Folder = Path.GetFileName(Path.GetDirectoryName(Path.GetFullPath(s.FileName)));
			if (!strategies.Strategies.Contains(s))
				strategies.Strategies.Add(s);
			MainModule.Instance.AddStrategyToMRU(s);
		}
	}
}
