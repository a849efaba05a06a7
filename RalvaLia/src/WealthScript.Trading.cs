namespace RalvaLia
{
	/// <summary>
	/// What a strategy's code calls: the series of its bars, its parameters, and the market
	/// orders that open and close its positions.
	/// </summary>
	public partial class WealthScript
	{
		public DataSeries Open { get { return Bars.Open; } }
		public DataSeries High { get { return Bars.High; } }
		public DataSeries Low { get { return Bars.Low; } }
		public DataSeries Close { get { return Bars.Close; } }
		public DataSeries Volume { get { return Bars.Volume; } }

		/// <summary>
		/// The most recent position, or null before the first one.
		/// </summary>
		public Position LastPosition
		{
			get { return Positions.Count == 0 ? null : Positions[Positions.Count - 1]; }
		}

		public bool IsLastPositionActive
		{
			get { return LastPosition != null && LastPosition.Active; }
		}

		/// <summary>
		/// A parameter the user can vary from start to stop in steps of step; called in the
		/// strategy's constructor.
		/// </summary>
		protected StrategyParameter CreateParameter(string name, double value, double start, double stop, double step)
		{
			StrategyParameter sp = new StrategyParameter(name, value, start, stop, step);
			Parameters.Add(sp);
			return sp;
		}

		/// <summary>
		/// Opens a long position at the bar's open; null for a bar past the last (no trade yet).
		/// </summary>
		public Position BuyAtMarket(int bar)
		{
			return EnterAtMarket(bar, PositionType.Long);
		}

		public Position ShortAtMarket(int bar)
		{
			return EnterAtMarket(bar, PositionType.Short);
		}

		/// <summary>
		/// Closes an active long position at the bar's open; false when there is no such bar or
		/// the position is not an active long one entered before.
		/// </summary>
		public bool SellAtMarket(int bar, Position position)
		{
			return ExitAtMarket(bar, position, PositionType.Long);
		}

		public bool CoverAtMarket(int bar, Position position)
		{
			return ExitAtMarket(bar, position, PositionType.Short);
		}

		private Position EnterAtMarket(int bar, PositionType type)
		{
			if (bar >= Bars.Count)
				return null;
			Position p = new Position(Bars, type, bar, Bars.Open[bar], 0);
			Positions.Add(p);
			return p;
		}

		private bool ExitAtMarket(int bar, Position p, PositionType type)
		{
			if (bar >= Bars.Count || p == null || !p.Active || p.PositionType != type || bar < p.EntryBar)
				return false;
			p.ExitBar = bar;
			p.ExitPrice = Bars.Open[bar];
			return true;
		}
	}
}
