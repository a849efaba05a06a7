using System;
using System.Collections.Generic;

namespace RalvaLia
{
	/// <summary>
	/// A symbol's price history: per bar its date, open, high, low, close and volume, in date order.
	/// </summary>
	public partial class Bars
	{
		public Bars(string symbol, BarScale scale, int barInterval)
		{
			Symbol = symbol;
			Scale = scale;
			BarInterval = barInterval;
			Date = new List<DateTime>();
			Open = new DataSeries("Open");
			High = new DataSeries("High");
			Low = new DataSeries("Low");
			Close = new DataSeries("Close");
			Volume = new DataSeries("Volume");
			SymbolInfo = new SymbolInfo();
			SymbolInfo.Symbol = symbol;
		}

		public string Symbol { get; set; }
		public BarScale Scale { get; set; }
		public int BarInterval { get; set; }
		public List<DateTime> Date { get; private set; }
		public DataSeries Open { get; private set; }
		public DataSeries High { get; private set; }
		public DataSeries Low { get; private set; }
		public DataSeries Close { get; private set; }
		public DataSeries Volume { get; private set; }
		public string SecurityName { get; set; }
		public SymbolInfo SymbolInfo { get; private set; }

		public int Count
		{
			get { return Date.Count; }
		}

		public bool IsIntraday
		{
			get { return new BarDataScale(Scale, BarInterval).IsIntraday; }
		}

		/// <summary>
		/// Series computed from these bars (e.g. indicators), by name; cleared between runs.
		/// </summary>
		public Dictionary<string, DataSeries> Cache { get; } = new Dictionary<string, DataSeries>();

		/// <summary>
		/// A copy of the bars dated from start to end, both included.
		/// </summary>
		public Bars CreateBarsInDateRange(DateTime start, DateTime end)
		{
			Bars bars = new Bars(Symbol, Scale, BarInterval);
			bars.SecurityName = SecurityName;
			for (int bar = 0; bar < Count; bar++)
				if (Date[bar] >= start && Date[bar] <= end)
					bars.Add(Date[bar], Open[bar], High[bar], Low[bar], Close[bar], Volume[bar]);
			return bars;
		}

		public void Add(DateTime date, double open, double high, double low, double close, double volume)
		{
			Date.Add(date);
			Open.Add(open);
			High.Add(high);
			Low.Add(low);
			Close.Add(close);
			Volume.Add(volume);
		}

		/// <summary>
		/// Writes the bars as text, one "yyyyMMddHHmmss,open,high,low,close,volume" line per bar.
		/// </summary>
		public void SaveToFile(string fileName)
		{
			RalvaLia.Data.BarFile.Write(this, fileName);
		}
	}
}
