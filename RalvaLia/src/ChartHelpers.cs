using System;
using System.Collections.Generic;
using System.IO;
using Dratefen.Components;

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
	/// Loads fundamental items for charts and strategies from the fundamental providers it holds:
	/// setting DataHost finds the FundamentalDataProvider types beside the program, the way the
	/// program finds its other plug-in types, and initializes one of each with the host.
	/// </summary>
	public partial class FundamentalsLoader : IDisposable
	{
		private IDataHost dataHost;

		public IDataHost DataHost
		{
			get { return dataHost; }
			set
			{
				dataHost = value;
				Providers.Clear();
				AssemblyLoader loader = new AssemblyLoader { BaseClass = "FundamentalDataProvider", Path = Path.GetDirectoryName(typeof(FundamentalsLoader).Assembly.Location) };
				foreach (Type type in loader.Types)
				{
					FundamentalDataProvider provider = (FundamentalDataProvider)loader.CreateInstance(type);
					provider.Initialize(value);
					Providers.Add(provider);
				}
			}
		}

		public List<FundamentalDataProvider> Providers { get; } = new List<FundamentalDataProvider>();

		/// <summary>
		/// Whether any provider has items per symbol, the items that can be dragged onto a chart.
		/// </summary>
		public bool HasDragDropFundamentals
		{
			get { return Providers.Exists(p => p.SymbolSpecificItemsProvided.Count > 0); }
		}

		public void Dispose()
		{
			Providers.Clear();
		}
	}
}
