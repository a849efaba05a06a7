using System;
using System.Collections.Generic;

namespace RalvaLia
{
	/// <summary>
	/// A view of a strategy's results on a tab of its window.
	/// </summary>
	public interface IPerformanceVisualizer
	{
		bool SupportClipboardCopy { get; }
		bool SupportsPrint { get; }
	}

	/// <summary>
	/// An indicator the user can plot on a chart: its series computed from the chart's bars.
	/// </summary>
	public abstract partial class IndicatorHelper
	{
		public abstract string FriendlyName { get; }
		public abstract DataSeries CreateSeries(Bars bars);
	}

	/// <summary>
	/// Loads fundamental items for charts and strategies from the fundamental providers it holds.
	/// </summary>
	public partial class FundamentalsLoader : IDisposable
	{
		public IDataHost DataHost { get; set; }
		public List<FundamentalDataProvider> Providers { get; } = new List<FundamentalDataProvider>();

		/// <summary>
		/// Whether any provider has items that can be dragged onto a chart.
		/// </summary>
		public bool HasDragDropFundamentals
		{
			get { return Providers.Exists(p => p.SymbolSpecificDragDropItems(false).Count > 0); }
		}

		public void Dispose()
		{
			Providers.Clear();
		}
	}
}
