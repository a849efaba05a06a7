using System.Collections.Generic;
using System.IO;
using RalvaLia.Config;

namespace Dratefen.Components
{
	/// <summary>
	/// Where a component reads and writes its named settings.
	/// </summary>
	public interface ISettingsHost
	{
		string Get(string key, string defaultValue);
		void Set(string key, string value);
	}

	/// <summary>
	/// A component whose settings are edited on a page of the host's settings dialog.
	/// </summary>
	public interface ICustomSettings
	{
		System.Windows.Forms.UserControl GetSettingsUI();
		void ChangeSettings(System.Windows.Forms.UserControl ui);
		void ReadSettings(ISettingsHost host);
		void WriteSettings(ISettingsHost host);
	}

	/// <summary>
	/// Settings kept as "key=value" lines in the file FileName under RootPath. The file is read
	/// when both are set, and written only by SaveSettings.
	/// </summary>
	public partial class SettingsManager : ISettingsHost
	{
		private string _rootPath;
		private string _fileName;

		public SettingsManager()
		{
			Settings = new Dictionary<string, string>();
		}

		public IDictionary<string, string> Settings { get; private set; }

		public string RootPath
		{
			get { return _rootPath; }
			set { _rootPath = value; Load(); }
		}

		public string FileName
		{
			get { return _fileName; }
			set { _fileName = value; Load(); }
		}

		private string FullName
		{
			get { return _rootPath == null || _fileName == null ? null : Path.Combine(_rootPath, _fileName); }
		}

		private void Load()
		{
			Settings.Clear();
			if (FullName != null)
				KeyValueFile.Read(FullName, Settings);
		}

		public void SaveSettings()
		{
			if (FullName != null)
				KeyValueFile.Write(FullName, Settings);
		}

		public bool ContainsKey(string key)
		{
			return Settings.ContainsKey(key);
		}

		public string Get(string key, string defaultValue)
		{
			string value;
			return Settings.TryGetValue(key, out value) ? value : defaultValue;
		}

		public bool Get(string key, bool defaultValue)
		{
			bool value;
			return bool.TryParse(Get(key, null), out value) ? value : defaultValue;
		}

		public int Get(string key, int defaultValue)
		{
			int value;
			return int.TryParse(Get(key, null), out value) ? value : defaultValue;
		}

		public void Set(string key, string value)
		{
			Settings[key] = value;
		}

		public void Set(string key, bool value)
		{
			Settings[key] = value.ToString();
		}

		public void Set(string key, int value)
		{
			Settings[key] = value.ToString();
		}
	}
}

namespace RalvaLia.Config
{
	/// <summary>
	/// Reads and writes a text file of "key=value" lines.
	/// </summary>
	internal static class KeyValueFile
	{
		public static void Read(string fileName, IDictionary<string, string> into)
		{
			if (!File.Exists(fileName))
				return;
			foreach (string line in File.ReadAllLines(fileName))
			{
				int eq = line.IndexOf('=');
				if (eq > 0)
					into[line.Substring(0, eq)] = line.Substring(eq + 1);
			}
		}

		public static void Write(string fileName, IDictionary<string, string> values)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in values)
				lines.Add(kv.Key + "=" + kv.Value);
			File.WriteAllLines(fileName, lines.ToArray());
		}
	}
}
