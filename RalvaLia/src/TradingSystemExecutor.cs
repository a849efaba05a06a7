using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using RalvaLia.ChartControl;
using RalvaLia.PosSizers;

namespace RalvaLia
{
	/// <summary>
	/// Runs a strategy's script over bars, one symbol after another, and gathers the positions it
	/// takes into MasterPositions and their results into Performance.
	/// </summary>
	public partial class TradingSystemExecutor : Component
	{
		private bool tampered;

		public TradingSystemExecutor()
		{
			PosSize = new PositionSize();
			MasterPositions = new List<Position>();
			ExceptionEvents = true;
			BuildEquityCurves = true;
		}

		public TradingSystemExecutor(IContainer container) : this()
		{
			container.Add(this);
		}

		public bool ApplyCommission { get; set; }
		public bool ApplyDividends { get; set; }
		public bool ApplyInterest { get; set; }
		public bool BenchmarkBuyAndHoldON { get; set; }
		public bool BuildEquityCurves { get; set; }
		public bool EnableSlippage { get; set; }
		public bool ExceptionEvents { get; set; }
		public bool isChildStrategy { get; set; }
		public bool IsStreaming { get; set; }
		public bool LimitDaySimulation { get; set; }
		public bool LimitOrderSlippage { get; set; }
		public bool NoDecimalRoundingForLimitStopPrice { get; set; }
		public bool ReduceQtyBasedOnVolume { get; set; }
		public bool RoundLots { get; set; }
		public bool RoundLots50 { get; set; }
		public bool WorstTradeSimulation { get; set; }
		public string BenchmarkSymbol { get; set; }
		public string StrategyName { get; set; }
		public double CashRate { get; set; }
		public double MarginRate { get; set; }
		public double OverrideShareSize { get; set; }
		public double RedcuceQtyPct { get; set; }
		public double SlippageUnits { get; set; }
		public int PricingDecimalPlaces { get; set; }
		public int SlippageTicks { get; set; }
		public BarsLoader BarsLoader { get; set; }
		public FundamentalsLoader FundamentalsLoader { get; set; }
		public SystemPerformance ParentSysPerf { get; set; }
		public ChartRenderer Renderer { get; set; }
		public Strategy Strategy { get; set; }
		public PositionSize PosSize { get; set; }
		public DataSource DataSet { get; set; }

		/// <summary>
		/// When set, only positions entered from WFOStartDate to WFOEndDate are kept.
		/// </summary>
		public bool ApplyWFODateRange { get; set; }
		public DateTime WFOStartDate { get; set; }
		public DateTime WFOEndDate { get; set; }

		public List<Position> MasterPositions { get; private set; }
		public SystemPerformance Performance { get; private set; }

		public event EventHandler<StrategyEventArgs> LookupStrategy;
		public event EventHandler<LoadSymbolEventArgs> ExternalSymbolRequested;
		public event EventHandler<LoadSymbolFromDataSetEventArgs> ExternalSymbolFromDataSetRequested;
		public event EventHandler<WSExceptionEventArgs> WealthScriptException;
		public event EventHandler<TrendLineEventArgs> TrendlineGetValue;
		public event Action<string> DebugLine;

		/// <summary>
		/// The executor's check value for the main window's watchdog, by the main window's own
		/// rule: the live code, or the plain time once a value below the code was set.
		/// </summary>
		public double TNP
		{
			get { return tampered ? DateTime.Now.ToOADate() : SecureCode; }
			set
			{
				if (value < DateTime.FromOADate(SecureCode).Subtract(new TimeSpan(0, 0, 0, 1)).ToOADate())
					tampered = true;
			}
		}

		private static double SecureCode
		{
			get
			{
				DateTime now = DateTime.Now;
				return now.Add(new TimeSpan(now.Day, now.Hour, now.Minute, now.Second)).ToOADate();
			}
		}

		// A script's requests: another symbol's bars (from the script's data source, or from a
		// named data set), a drawn line's value, a debug line.
		internal Bars LoadExternalSymbol(LoadSymbolEventArgs e)
		{
			if (e is LoadSymbolFromDataSetEventArgs)
				ExternalSymbolFromDataSetRequested?.Invoke(this, (LoadSymbolFromDataSetEventArgs)e);
			else
				ExternalSymbolRequested?.Invoke(this, e);
			return e.Bars;
		}

		internal double TrendLineValue(TrendLineEventArgs e)
		{
			TrendlineGetValue?.Invoke(this, e);
			return e.Value;
		}

		internal void PrintDebug(string line)
		{
			DebugLine?.Invoke(line);
		}

		/// <summary>
		/// Forgets the positions; all also forgets the performance.
		/// </summary>
		public void Clear(bool all)
		{
			MasterPositions.Clear();
			if (all)
				Performance = null;
		}

		/// <summary>
		/// Takes the simulation settings of another executor.
		/// </summary>
		public void ApplySettings(TradingSystemExecutor other)
		{
			ApplyCommission = other.ApplyCommission;
			ApplyDividends = other.ApplyDividends;
			ApplyInterest = other.ApplyInterest;
			BenchmarkBuyAndHoldON = other.BenchmarkBuyAndHoldON;
			BenchmarkSymbol = other.BenchmarkSymbol;
			BuildEquityCurves = other.BuildEquityCurves;
			CashRate = other.CashRate;
			EnableSlippage = other.EnableSlippage;
			LimitDaySimulation = other.LimitDaySimulation;
			LimitOrderSlippage = other.LimitOrderSlippage;
			MarginRate = other.MarginRate;
			NoDecimalRoundingForLimitStopPrice = other.NoDecimalRoundingForLimitStopPrice;
			OverrideShareSize = other.OverrideShareSize;
			PricingDecimalPlaces = other.PricingDecimalPlaces;
			RedcuceQtyPct = other.RedcuceQtyPct;
			ReduceQtyBasedOnVolume = other.ReduceQtyBasedOnVolume;
			RoundLots = other.RoundLots;
			RoundLots50 = other.RoundLots50;
			SlippageTicks = other.SlippageTicks;
			SlippageUnits = other.SlippageUnits;
			WorstTradeSimulation = other.WorstTradeSimulation;
			PosSize = other.PosSize;
		}

		/// <summary>
		/// Runs the script on each of the bars. The positions are added to MasterPositions, which
		/// is emptied first unless appendPositions; those the script left unsized get PosSize.
		/// A combination strategy's script runs the strategies it combines.
		/// A script's exception is reported through WealthScriptException when ExceptionEvents
		/// is set, and thrown otherwise.
		/// </summary>
		public void Execute(Strategy strategy, WealthScript ws, Bars chartBars, List<Bars> barsList, bool appendPositions)
		{
			if (ws is CombinationScript)
			{
				ExecuteCombination(strategy, (CombinationScript)ws, chartBars, barsList, appendPositions);
				return;
			}
			Strategy = strategy;
			ws.executor = this;
			if (!appendPositions)
				MasterPositions.Clear();
			foreach (Bars bars in barsList)
			{
				try
				{
					ws.Run(bars);
				}
				catch (Exception ex)
				{
					if (!ExceptionEvents || WealthScriptException == null)
						throw;
					WealthScriptException(this, new WSExceptionEventArgs(ex, bars.Symbol));
					continue;
				}
				foreach (Position p in ws.Positions)
				{
					if (ApplyWFODateRange && (p.EntryDate < WFOStartDate || p.EntryDate > WFOEndDate))
						continue;
					MasterPositions.Add(p);
				}
			}
			// in entry order, each on the starting capital plus the profit of the positions closed before it
			foreach (Position p in MasterPositions.Where(p => p.Shares == 0).OrderBy(p => p.EntryDate).ToList())
				p.Shares = PositionSizer.CalcShares(PosSize, p.EntryPrice, PosSize.StartingCapital + MasterPositions.Where(c => !c.Active && c.Bars.Date[c.ExitBar] < p.EntryDate).Sum(c => c.Profit), OverrideShareSize, RoundLots ? 100 : RoundLots50 ? 50 : 1);
			Performance = new SystemPerformance(PosSize, barsList, MasterPositions);
		}
	}

	/// <summary>
	/// A trade of a script: entered at a bar, and exited at a later one unless still active.
	/// </summary>
	public partial class Position
	{
		public Position(Bars bars, PositionType positionType, int entryBar, double entryPrice, double shares)
		{
			Bars = bars;
			PositionType = positionType;
			EntryBar = entryBar;
			EntryPrice = entryPrice;
			Shares = shares;
			ExitBar = -1;
		}

		public Bars Bars { get; private set; }
		public PositionType PositionType { get; private set; }
		public int EntryBar { get; private set; }
		public double EntryPrice { get; private set; }
		public double Shares { get; set; }
		public int ExitBar { get; set; }
		public double ExitPrice { get; set; }

		public string Symbol
		{
			get { return Bars.Symbol; }
		}

		public bool Active
		{
			get { return ExitBar < 0; }
		}

		public DateTime EntryDate
		{
			get { return Bars.Date[EntryBar]; }
		}

		/// <summary>
		/// The gain in money; an active position is valued at the last close.
		/// </summary>
		public double Profit
		{
			get
			{
				double exit = Active ? Bars.Close[Bars.Count - 1] : ExitPrice;
				return (exit - EntryPrice) * Shares * (PositionType == PositionType.Long ? 1 : -1);
			}
		}
	}

	/// <summary>
	/// The results of one execution.
	/// </summary>
	public partial class SystemPerformance
	{
		public SystemPerformance(PositionSize positionSize, List<Bars> barsList, List<Position> positions)
		{
			PositionSize = positionSize;
			Bars = new List<Bars>(barsList);
			Results = new SystemResults(barsList, positions);
		}

		public PositionSize PositionSize { get; private set; }
		public List<Bars> Bars { get; private set; }
		public SystemResults Results { get; private set; }
	}

	public partial class SystemResults
	{
		public SystemResults(List<Bars> barsList, List<Position> positions)
		{
			Positions = new List<Position>(positions);
			foreach (Position p in positions)
				NetProfit += p.Profit;
			DateTime first = DateTime.MaxValue, last = DateTime.MinValue;
			foreach (Bars bars in barsList)
				if (bars.Count > 0)
				{
					first = bars.Date[0] < first ? bars.Date[0] : first;
					last = bars.Date[bars.Count - 1] > last ? bars.Date[bars.Count - 1] : last;
				}
			double years = last > first ? (last - first).TotalDays / 365.25 : 0;
			AverageProfitAcrossTotalTimeSpan = years > 0 ? NetProfit / years : NetProfit;
		}

		public List<Position> Positions { get; private set; }
		public double NetProfit { get; private set; }

		/// <summary>
		/// Net profit per year of the time the bars span.
		/// </summary>
		public double AverageProfitAcrossTotalTimeSpan { get; private set; }
	}

	/// <summary>
	/// Walks the dates of several bars together: every date that any of them has, in order.
	/// </summary>
	public partial class SynchronizedBarIterator
	{
		private readonly List<DateTime> dates;
		private int index;

		public SynchronizedBarIterator(List<Bars> barsList)
		{
			SortedSet<DateTime> all = new SortedSet<DateTime>();
			foreach (Bars bars in barsList)
				all.UnionWith(bars.Date);
			dates = new List<DateTime>(all);
		}

		public DateTime Date
		{
			get { return index < dates.Count ? dates[index] : DateTime.MinValue; }
		}

		public bool Next()
		{
			return ++index < dates.Count;
		}
	}

	public enum PosSizeMode
	{
		RawProfitDollar,
		RawProfitShare,
		SharesModel,
		DollarModel,
		PctEquityModel
	}

	/// <summary>
	/// How many shares a position takes. The raw-profit modes size each trade alone; the others
	/// simulate a portfolio that starts with StartingCapital.
	/// </summary>
	public partial class PositionSize
	{
		public PositionSize()
		{
			Mode = PosSizeMode.RawProfitDollar;
			DollarSize = RawProfitDollarSize = 5000;
			ShareSize = RawProfitShareSize = 100;
			PctSize = 10;
			RiskSize = 3;
			MarginFactor = 1;
			StartingCapital = 100000;
			PosSizerConfig = SimuScriptName = "";
		}

		public PositionSize(PosSizeMode mode, double size) : this()
		{
			Mode = mode;
			Size = size;
		}

		public PosSizeMode Mode { get; set; }
		public double DollarSize { get; set; }
		public double MarginFactor { get; set; }
		public double OverrideShareSize { get; set; }
		public double PctSize { get; set; }
		public string PosSizerConfig { get; set; }
		public double RawProfitDollarSize { get; set; }
		public double RawProfitShareSize { get; set; }
		public double RiskSize { get; set; }
		public double ShareSize { get; set; }
		public string SimuScriptName { get; set; }
		public double StartingCapital { get; set; }

		public bool RawProfitMode
		{
			get { return Mode == PosSizeMode.RawProfitDollar || Mode == PosSizeMode.RawProfitShare; }
		}

		public bool SharesMode
		{
			get { return Mode == PosSizeMode.RawProfitShare || Mode == PosSizeMode.SharesModel; }
		}

		/// <summary>
		/// The size of the mode: dollars, shares or percent of equity per position.
		/// </summary>
		public double Size
		{
			get
			{
				switch (Mode)
				{
					case PosSizeMode.RawProfitDollar: return RawProfitDollarSize;
					case PosSizeMode.RawProfitShare: return RawProfitShareSize;
					case PosSizeMode.SharesModel: return ShareSize;
					case PosSizeMode.DollarModel: return DollarSize;
					default: return PctSize;
				}
			}
			set
			{
				switch (Mode)
				{
					case PosSizeMode.RawProfitDollar: RawProfitDollarSize = value; break;
					case PosSizeMode.RawProfitShare: RawProfitShareSize = value; break;
					case PosSizeMode.SharesModel: ShareSize = value; break;
					case PosSizeMode.DollarModel: DollarSize = value; break;
					default: PctSize = value; break;
				}
			}
		}

		public string Text
		{
			get
			{
				return (RawProfitMode ? "Raw Profit, " : "") + (Mode == PosSizeMode.PctEquityModel ? Size.ToString("N2") + "% of equity" :
					SharesMode ? Size.ToString("N0") + " shares" : Size.ToString("C0")) + " per position";
			}
		}
	}

	public enum BarRange
	{
		AllData,
		RecentBars,
		RecentYears,
		Fixed
	}

	/// <summary>
	/// Which bars to load: all, the most recent Value bars or years, or StartDate to EndDate.
	/// </summary>
	public partial class BarDataRange
	{
		public BarDataRange()
		{
			Range = BarRange.RecentYears;
			Value = 5;
			StartDate = DateTime.Today.AddYears(-1);
			EndDate = DateTime.Today;
		}

		public BarRange Range { get; set; }
		public int Value { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }

		public string Text
		{
			get
			{
				switch (Range)
				{
					case BarRange.AllData: return "All Data";
					case BarRange.RecentBars: return "Most Recent " + Value + " Bars";
					case BarRange.RecentYears: return "Most Recent " + Value + " Years";
					default: return StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString();
				}
			}
		}

		public void ConfigureBarsLoader(BarsLoader loader)
		{
			loader.StartDate = Range == BarRange.Fixed ? StartDate : Range == BarRange.RecentYears ? DateTime.Today.AddYears(-Value) : DateTime.MinValue;
			loader.EndDate = Range == BarRange.Fixed ? EndDate.Date.AddDays(1).AddTicks(-1) : DateTime.MaxValue;
			loader.MaxBars = Range == BarRange.RecentBars ? Value : 0;
		}

		/// <summary>
		/// "Range,Value,StartDate,EndDate", read back by Parse.
		/// </summary>
		public override string ToString()
		{
			CultureInfo ci = CultureInfo.InvariantCulture;
			return string.Join(",", Range, Value.ToString(ci), StartDate.ToString("s", ci), EndDate.ToString("s", ci));
		}

		public static BarDataRange Parse(string text)
		{
			CultureInfo ci = CultureInfo.InvariantCulture;
			string[] f = text.Split(',');
			BarDataRange range = new BarDataRange();
			range.Range = (BarRange)Enum.Parse(typeof(BarRange), f[0]);
			range.Value = int.Parse(f[1], ci);
			range.StartDate = DateTime.Parse(f[2], ci);
			range.EndDate = DateTime.Parse(f[3], ci);
			return range;
		}
	}
}

namespace RalvaLia.PosSizers
{
	public static partial class PositionSizer
	{
		/// <summary>
		/// The shares for an entry at price with the equity at hand, rounded down to whole lots;
		/// an override share size wins.
		/// </summary>
		public static double CalcShares(PositionSize ps, double price, double equity, double overrideShareSize, int lot)
		{
			if (overrideShareSize > 0)
				return overrideShareSize;
			if (price <= 0)
				return 0;
			double shares = ps.Mode == PosSizeMode.PctEquityModel ? equity * ps.Size / 100 / price : ps.SharesMode ? ps.Size : ps.Size / price;
			return Math.Floor(shares / lot) * lot;
		}
	}
}
