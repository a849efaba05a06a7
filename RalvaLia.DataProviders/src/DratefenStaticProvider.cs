using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RalvaLia.DataProviders
{
	/// <summary>
	/// Price history from the quote service (RoadRunner), kept in the provider's data store. The
	/// corporate actions that come with it go to the FMD provider's store.
	/// </summary>
	public class DratefenStaticProvider : StaticDataProvider
	{
		private DratefenWizardImport _wizard;

		public override Bars RequestData(DataSource ds, string symbol, DateTime startDate, DateTime endDate)
		{
			RoadRunner rr = new RoadRunner();
			rr.Scale = ds.BarDataScale.Scale;
			if (ds.BarDataScale.IsIntraday)
				rr.BarInterval = ds.BarDataScale.BarInterval;
			rr.StartDate = startDate;
			rr.EndDate = endDate;
			rr.IncludeCorporateActions = true;
			Bars bars = rr.RequestHistoricalData(symbol);
			if (bars == null)
				return null;
			bars.SaveToFile(DataStore.FileNameForBars(bars));
			DratefenFMDFundamentalProvider fmd = new DratefenFMDFundamentalProvider();
			fmd.Initialize(DataHost);
			fmd.ProcessCorporateActionString(bars.Symbol, rr.CorporateActions, rr.CorporateActionExDates, rr.CorporateActionRates);
			return bars;
		}

		/// <summary>
		/// The page that imports a brokerage watch list as a new data set.
		/// </summary>
		public override UserControl WizardFirstPage()
		{
			if (_wizard == null)
				_wizard = new DratefenWizardImport();
			_wizard.Initialize();
			return _wizard;
		}

		public override List<string> WizardSymbols()
		{
			return _wizard == null ? null : _wizard.Symbols;
		}

		public override UserControl DataBehaviorControl()
		{
			return new SymbolManagement(this);
		}
	}
}
