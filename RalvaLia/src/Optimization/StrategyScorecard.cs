using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace RalvaLia
{
	/// <summary>
	/// Scores an execution: the metrics shown for its results, as list view columns whose Tag says
	/// whether they hold a number ("N") or money ("C").
	/// </summary>
	public abstract partial class StrategyScorecard
	{
		public abstract string FriendlyName { get; }

		/// <summary>
		/// The metric names for Raw Profit sizing.
		/// </summary>
		public abstract IList<string> ColumnHeadersRawProfit { get; }

		/// <summary>
		/// The metric names for Portfolio Simulation sizing.
		/// </summary>
		public abstract IList<string> ColumnHeadersPortfolioSim { get; }

		/// <summary>
		/// The format string of a metric's value ("C2" money, "N2", "N0").
		/// </summary>
		public abstract string GetFormatCode(string metric);

		/// <summary>
		/// Adds one sub-item per metric of the sizing mode to the item, formatted as GetFormatCode says.
		/// </summary>
		public abstract void PopulateScorecard(ListViewItem item, SystemPerformance performance);

		/// <summary>
		/// Replaces the list's columns from firstColumn on with one column per metric of the
		/// sizing mode.
		/// </summary>
		public virtual void SetupListViewColumns(ListView listView, PositionSize positionSize, int firstColumn)
		{
			while (listView.Columns.Count > firstColumn)
				listView.Columns.RemoveAt(firstColumn);
			foreach (string name in positionSize.RawProfitMode ? ColumnHeadersRawProfit : ColumnHeadersPortfolioSim)
			{
				ColumnHeader column = listView.Columns.Add(name);
				column.Tag = GetFormatCode(name).StartsWith("C") ? "C" : "N";
				column.Width = 90;
				column.TextAlign = HorizontalAlignment.Right;
			}
		}

		public override string ToString()
		{
			return FriendlyName;
		}
	}

	/// <summary>
	/// Net profit, profit per year, trade count, win rate, and the average profit per trade (Raw
	/// Profit) or the return on starting capital (Portfolio Simulation).
	/// </summary>
	public partial class BasicScorecard : StrategyScorecard
	{
		private static readonly Dictionary<string, string> formats = new Dictionary<string, string>
		{
			{ "Net Profit", "C2" }, { "Profit per Year", "C2" }, { "Return %", "N2" }, { "Trades", "N0" },
			{ "Win Rate %", "N2" }, { "Avg Profit per Trade", "C2" }
		};

		public override string FriendlyName
		{
			get { return "Basic Scorecard"; }
		}

		public override IList<string> ColumnHeadersRawProfit
		{
			get { return new[] { "Net Profit", "Profit per Year", "Trades", "Win Rate %", "Avg Profit per Trade" }; }
		}

		public override IList<string> ColumnHeadersPortfolioSim
		{
			get { return new[] { "Net Profit", "Return %", "Profit per Year", "Trades", "Win Rate %" }; }
		}

		public override string GetFormatCode(string metric)
		{
			string format;
			return formats.TryGetValue(metric, out format) ? format : "N2";
		}

		public override void PopulateScorecard(ListViewItem item, SystemPerformance performance)
		{
			IList<string> names = performance.PositionSize.RawProfitMode ? ColumnHeadersRawProfit : ColumnHeadersPortfolioSim;
			foreach (string name in names)
				item.SubItems.Add(Value(name, performance).ToString(GetFormatCode(name)));
		}

		public static double Value(string metric, SystemPerformance performance)
		{
			SystemResults r = performance.Results;
			int trades = r.Positions.Count;
			switch (metric)
			{
				case "Net Profit": return r.NetProfit;
				case "Profit per Year": return r.AverageProfitAcrossTotalTimeSpan;
				case "Return %": return performance.PositionSize.StartingCapital == 0 ? 0 : r.NetProfit / performance.PositionSize.StartingCapital * 100;
				case "Trades": return trades;
				case "Win Rate %": return trades == 0 ? 0 : r.Positions.Count(p => p.Profit > 0) * 100.0 / trades;
				default: return trades == 0 ? 0 : r.NetProfit / trades;
			}
		}
	}
}
