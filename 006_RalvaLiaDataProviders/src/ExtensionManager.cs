using System.IO;
using System.Windows.Forms;

namespace RalvaLia.Extensions
{
	/// <summary>
	/// Extensions are assemblies in the Extensions folder of the user's data; new ones are put in
	/// its Pending folder and installed at the next start, before the program loads them.
	/// </summary>
	public class ExtensionManager
	{
		private static string Folder
		{
			get { return Path.Combine(Application.UserAppDataPath, "Extensions"); }
		}

		public void UpdateExtensions()
		{
			string pending = Path.Combine(Folder, "Pending");
			if (!Directory.Exists(pending))
				return;
			foreach (string file in Directory.GetFiles(pending))
			{
				File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)), true);
				File.Delete(file);
			}
		}

		/// <summary>
		/// Extensions come as files; there is no catalogue to ask for newer ones.
		/// </summary>
		public void CheckForUpdates(RalvaLia.IAuthenticationHost authHost)
		{
		}

		/// <summary>
		/// Lists the installed extensions.
		/// </summary>
		public void ClickHandler(RalvaLia.IAuthenticationHost authHost)
		{
			string list = "";
			if (Directory.Exists(Folder))
				foreach (string file in Directory.GetFiles(Folder, "*.dll"))
					list += Path.GetFileName(file) + "\n";
			MessageBox.Show(list == "" ? "No extensions are installed." : list, "Extension Manager");
		}
	}
}
