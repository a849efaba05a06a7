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
	}
}
