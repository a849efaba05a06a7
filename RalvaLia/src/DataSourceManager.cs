using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Dratefen.Components;
using RalvaLia.Config;

namespace RalvaLia
{
	/// <summary>
	/// Shows the data sets, and is told when they change.
	/// </summary>
	public interface IDataSourceObserver
	{
		void DataSourcesChanged(DataSourceManager manager);
	}

	/// <summary>
	/// The program's data sets, and the host its data providers read from. Each data set is a
	/// file "&lt;name&gt;.txt" in Folder of "key=value" lines: Provider (the static provider's type
	/// name), Scale, BarInterval and Symbols (separated by commas).
	/// </summary>
	public partial class DataSourceManager : IDataHost
	{
		private readonly List<DataSource> _dataSources = new List<DataSource>();
		private readonly List<IDataSourceObserver> _observers = new List<IDataSourceObserver>();

		public string Folder { get; set; }
		public ISettingsHost SettingsHost { get; set; }
		public AuthenticationProvider AuthProvider { get; set; }
		public string BaseDataFolder { get; set; }
		public bool OnDemandUpdatesEnabled { get; set; }

		bool IDataHost.OnDemandUpdateEnabled
		{
			get { return OnDemandUpdatesEnabled; }
		}

		public IEnumerable<DataSource> DataSources
		{
			get { return _dataSources; }
		}

		public DataSource FindDataSource(string name)
		{
			return _dataSources.Find(ds => ds.Name == name);
		}

		public void RegisterObserver(IDataSourceObserver observer)
		{
			_observers.Add(observer);
		}

		/// <summary>
		/// Reads the data sets of Folder whose provider is one of the providers given.
		/// </summary>
		public void LoadDataSources(IList<StaticDataProvider> providers)
		{
			_dataSources.Clear();
			if (Folder != null && Directory.Exists(Folder))
				foreach (string file in Directory.GetFiles(Folder, "*.txt"))
				{
					Dictionary<string, string> values = new Dictionary<string, string>();
					KeyValueFile.Read(file, values);
					string providerName;
					values.TryGetValue("Provider", out providerName);
					StaticDataProvider provider = null;
					foreach (StaticDataProvider p in providers)
						if (p.GetType().Name == providerName)
							provider = p;
					if (provider == null)
						continue;
					DataSource ds = new DataSource();
					ds.Name = SymbolFileNameConverter.FileNameToSymbol(Path.GetFileNameWithoutExtension(file));
					ds.Provider = provider;
					ds.BarDataScale = new BarDataScale((BarScale)Enum.Parse(typeof(BarScale), values["Scale"]), int.Parse(values["BarInterval"], CultureInfo.InvariantCulture));
					ds.Symbols.AddRange(values["Symbols"].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
					_dataSources.Add(ds);
				}
			Sort();
			Notify();
		}

		/// <summary>
		/// Adds a new data set and writes its file.
		/// </summary>
		public void AddDataSource(DataSource ds)
		{
			_dataSources.Add(ds);
			Sort();
			Save(ds);
			Notify();
		}

		/// <summary>
		/// Takes the symbol out of every data set of the provider.
		/// </summary>
		public void DeleteSymbolFromDataSets(string symbol, StaticDataProvider provider)
		{
			foreach (DataSource ds in _dataSources)
				if (ds.Provider == provider && ds.Symbols.Remove(symbol))
					Save(ds);
			Notify();
		}

		private void Sort()
		{
			_dataSources.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
		}

		private void Save(DataSource ds)
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			values["Provider"] = ds.ProviderName;
			values["Scale"] = ds.BarDataScale.Scale.ToString();
			values["BarInterval"] = ds.BarDataScale.BarInterval.ToString(CultureInfo.InvariantCulture);
			values["Symbols"] = string.Join(",", ds.Symbols);
			KeyValueFile.Write(Path.Combine(Folder, SymbolFileNameConverter.SymbolToFileName(ds.Name) + ".txt"), values);
		}

		private void Notify()
		{
			foreach (IDataSourceObserver observer in _observers)
				observer.DataSourcesChanged(this);
		}
	}
}
