using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Dratefen.Components;

namespace RalvaLia
{
	/// <summary>
	/// What a data provider reads from the program that hosts it.
	/// </summary>
	public interface IDataHost
	{
		ISettingsHost SettingsHost { get; }
		AuthenticationProvider AuthProvider { get; }
		bool OnDemandUpdateEnabled { get; }
		IEnumerable<DataSource> DataSources { get; }
		string BaseDataFolder { get; }
		void DeleteSymbolFromDataSets(string symbol, StaticDataProvider provider);
	}

	/// <summary>
	/// Shows the progress of a data update.
	/// </summary>
	public interface IDataUpdateMessage
	{
		void DisplayUpdateMessage(string message);
		void ReportUpdateProgress(int percent);
	}

	/// <summary>
	/// A provider of price history, kept in its DataStore under the host's data folder.
	/// </summary>
	public abstract partial class StaticDataProvider
	{
		public IDataHost DataHost { get; private set; }
		public DataStore DataStore { get; private set; }

		public virtual void Initialize(IDataHost dataHost)
		{
			DataHost = dataHost;
			DataStore = new DataStore(dataHost.BaseDataFolder, GetType().Name, "WL");
		}

		/// <summary>
		/// The bars of a symbol at the data source's scale between the two dates.
		/// </summary>
		public abstract Bars RequestData(DataSource ds, string symbol, DateTime startDate, DateTime endDate);

		public virtual void DeleteSymbolDataFile(DataSource ds, string symbol)
		{
			DataStore.RemoveFile(symbol, ds.BarDataScale.Scale, ds.BarDataScale.BarInterval);
		}

		/// <summary>
		/// The new-data-set wizard's page for this provider, or null; WizardSymbols then holds the
		/// symbols chosen on it.
		/// </summary>
		public virtual UserControl WizardFirstPage()
		{
			return null;
		}

		public virtual List<string> WizardSymbols()
		{
			return null;
		}

		/// <summary>
		/// The provider's page in the data settings, or null.
		/// </summary>
		public virtual UserControl DataBehaviorControl()
		{
			return null;
		}
	}
}

namespace RalvaLia.Controls
{
	/// <summary>
	/// A provider's page in the data settings.
	/// </summary>
	public class DataBehaviorUserControl : UserControl
	{
		public IDataHost DataHost { get; private set; }

		public void Initialize(IDataHost dataHost)
		{
			DataHost = dataHost;
		}
	}
}
