using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RalvaLia;
using RalvaLia.ChartControl;

namespace RalvaLiaPro
{
	/// <summary>
	/// The indicators and fundamental items put on the chart. Both are kept as chosen (the
	/// indicator, the item) and made again from each symbol the chart loads.
	/// </summary>
	public partial class ChartForm
	{
		private readonly List<IndicatorHelper> indicators = new List<IndicatorHelper>();
		private readonly List<DraggedFundamentalItem> draggedItems = new List<DraggedFundamentalItem>();

		public void PlotIndicator(IndicatorHelper helper)
		{
			indicators.Add(helper);
			if (bars != null)
				chart.Indicators.Add(helper.CreateSeries(bars));
			RefreshChart();
		}

		public void ClearIndicators()
		{
			indicators.Clear();
			chart.Indicators.Clear();
			RefreshChart();
		}

		/// <summary>
		/// Puts a fundamental item on the chart: the items of that name for the chart's symbol from
		/// the providers that have it.
		/// </summary>
		public void PlotFundamentalItem(DraggedFundamentalItem item)
		{
			draggedItems.Add(item);
			AddFundamentalItems(item);
			RefreshChart();
		}

		private void PlotIndicatorsAndFundamentals()
		{
			chart.Indicators.Clear();
			chart.FundamentalItems.Clear();
			if (bars == null)
				return;
			foreach (IndicatorHelper helper in indicators)
				chart.Indicators.Add(helper.CreateSeries(bars));
			foreach (DraggedFundamentalItem item in draggedItems)
				AddFundamentalItems(item);
		}

		// A provider with no data for the symbol gives none (or null); a failed request is shown
		// in the status bar.
		private void AddFundamentalItems(DraggedFundamentalItem item)
		{
			if (symbol == "")
				return;
			if (fundamentalsLoader.DataHost == null)
				fundamentalsLoader.DataHost = MainModule.Instance.DataSources;
			foreach (FundamentalDataProvider provider in fundamentalsLoader.Providers)
				try
				{
					IList<FundamentalItem> items = provider.SymbolSpecificItemsProvided.Contains(item.ItemName) ? provider.RequestItems(symbol, item.ItemName)
						: provider.NonSymbolSpecificItemsProvided.Contains(item.ItemName) ? provider.RequestItems(item.ItemName) : null;
					if (items != null)
						chart.FundamentalItems.AddRange(items);
				}
				catch (Exception ex)
				{
					lblStatus.Text = provider.FriendlyName + ": " + ex.Message;
				}
		}

		private void chart_DragEnter(object sender, DragEventArgs e)
		{
			e.Effect = e.Data.GetDataPresent(typeof(DraggedFundamentalItem)) ? DragDropEffects.Copy : DragDropEffects.None;
		}

		private void chart_DragDrop(object sender, DragEventArgs e)
		{
			Activate();
			MyMainForm?.BuildFundamentalItem((DraggedFundamentalItem)e.Data.GetData(typeof(DraggedFundamentalItem)));
		}
	}
}
