using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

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
		/// Asks the update service for a newer version of each installed extension (by file name and
		/// assembly version) and downloads it into the Pending folder; the user is told once. A file that
		/// is no assembly, or a service out of reach, is passed over.
		/// </summary>
		public void CheckForUpdates(RalvaLia.IAuthenticationHost authHost)
		{
			string pending = Path.Combine(Folder, "Pending"), told = "";
			foreach (string file in Directory.Exists(Folder) ? Directory.GetFiles(Folder, "*.dll") : new string[0])
				try
				{
					XmlElement update = RalvaLia.AuthenticationProvider.CheckUpdate(Path.GetFileName(file), AssemblyName.GetAssemblyName(file).Version.ToString());
					if (update.GetAttribute("available") != "true")
						continue;
					Directory.CreateDirectory(pending);
					using (WebClient wc = new WebClient())
						wc.DownloadFile(update.GetAttribute("installer"), Path.Combine(pending, Path.GetFileName(file)));
					told += "\n" + Path.GetFileName(file) + " " + update.GetAttribute("latest");
				}
				catch (Exception e) when (e is WebException || e is BadImageFormatException)
				{
					// not an assembly, or the service is out of reach: the program starts without the check
				}
			if (told != "")
				MessageBox.Show(RalvaLia.AuthenticationProvider.MainControl, "Newer versions of these extensions were downloaded and will be installed at the next start:" + told, "Extension Manager");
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
