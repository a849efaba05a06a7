using System;
using System.Collections.Generic;

namespace RalvaLia
{
	/// <summary>
	/// The base of every strategy: the bars it runs on, its parameters and the positions it takes.
	/// </summary>
	public partial class WealthScript
	{
		public Bars Bars { get; set; }
		public List<StrategyParameter> Parameters { get; } = new List<StrategyParameter>();
		public List<Position> Positions { get; } = new List<Position>();

		// the executor running the script, whose handlers answer the script's requests
		internal TradingSystemExecutor executor;

		/// <summary>
		/// The strategy's rules, run once over Bars.
		/// </summary>
		protected virtual void Execute()
		{
		}

		/// <summary>
		/// Runs the strategy on the bars; the positions it takes are left in Positions.
		/// </summary>
		internal void Run(Bars bars)
		{
			Bars = bars;
			Positions.Clear();
			Execute();
		}

		/// <summary>
		/// Another symbol's bars, loaded by the handler of the executor running the script from
		/// the script's data source, or from the named data set. Synchronized, they have one bar
		/// for each of the script's bars: the last of theirs dated at or before it (NaN before
		/// their first).
		/// </summary>
		public Bars GetExternalSymbol(string symbol, bool synchronize)
		{
			return GetExternalSymbol(null, symbol, synchronize);
		}

		public Bars GetExternalSymbol(string dataSetName, string symbol, bool synchronize)
		{
			LoadSymbolEventArgs e = dataSetName == null ? new LoadSymbolEventArgs(symbol) : new LoadSymbolFromDataSetEventArgs(dataSetName, symbol);
			Bars ext = executor.LoadExternalSymbol(e);
			if (ext == null || ext.Count == 0)
				throw new KeyNotFoundException("No bars were found for the symbol " + e.Symbol + ".");
			if (!synchronize)
				return ext;
			Bars synced = new Bars(ext.Symbol, Bars.Scale, Bars.BarInterval);
			for (int bar = 0, i = -1; bar < Bars.Count; bar++)
			{
				while (i + 1 < ext.Count && ext.Date[i + 1] <= Bars.Date[bar])
					i++;
				if (i < 0)
					synced.Add(Bars.Date[bar], double.NaN, double.NaN, double.NaN, double.NaN, double.NaN);
				else
					synced.Add(Bars.Date[bar], ext.Open[i], ext.High[i], ext.Low[i], ext.Close[i], ext.Volume[i]);
			}
			return synced;
		}

		/// <summary>
		/// The value at the bar of the line of that name drawn on the chart; NaN when there is none.
		/// </summary>
		public double TrendLineValue(int bar, string name)
		{
			return executor.TrendLineValue(new TrendLineEventArgs(name, bar));
		}

		/// <summary>
		/// Writes the value as a line of the Debug Window.
		/// </summary>
		public void PrintDebug(object value)
		{
			executor.PrintDebug(Convert.ToString(value));
		}
	}
}
