using System.Collections.Generic;

namespace RalvaLia
{
	public enum RuleCondition
	{
		CloseAboveAverage,
		CloseBelowAverage,
		BarsHeld
	}

	/// <summary>
	/// A rule of a rules strategy. At the close of a bar a position of PositionType is opened
	/// when every entry rule holds, and the active one is closed when any exit rule holds; the
	/// order fills at the next bar's open. The average is the simple average of Period closes;
	/// BarsHeld holds once the position was held Period bars.
	/// </summary>
	public partial class StrategyRule
	{
		public bool Exit { get; set; }
		public PositionType PositionType { get; set; }
		public RuleCondition Condition { get; set; }
		public int Period { get; set; } = 20;

		public bool Holds(Bars bars, int bar, Position position)
		{
			if (Condition == RuleCondition.BarsHeld)
				return position != null && bar + 1 - position.EntryBar >= Period;
			if (Period < 1 || bar + 1 < Period)
				return false;
			double sum = 0;
			for (int i = bar + 1 - Period; i <= bar; i++)
				sum += bars.Close[i];
			return Condition == RuleCondition.CloseAboveAverage ? bars.Close[bar] > sum / Period : bars.Close[bar] < sum / Period;
		}

		public override string ToString()
		{
			return (Exit ? "Exit when " : PositionType == PositionType.Long ? "Buy when " : "Short when ") + Condition + " " + Period;
		}
	}

	public partial class Strategy
	{
		/// <summary>
		/// The rules of a rules strategy.
		/// </summary>
		public List<StrategyRule> Rules { get; set; } = new List<StrategyRule>();

		/// <summary>
		/// The IDs of the strategies a combination strategy combines.
		/// </summary>
		public List<string> ChildStrategyIDs { get; set; } = new List<string>();
	}

	/// <summary>
	/// The script of a rules strategy: its rules, run like code. With no entry rule it takes no
	/// position.
	/// </summary>
	public partial class RulesScript : WealthScript
	{
		private readonly List<StrategyRule> rules;

		public RulesScript(List<StrategyRule> rules)
		{
			this.rules = rules;
		}

		protected override void Execute()
		{
			List<StrategyRule> entries = rules.FindAll(r => !r.Exit);
			List<StrategyRule> exits = rules.FindAll(r => r.Exit);
			if (entries.Count == 0)
				return;
			for (int bar = 0; bar < Bars.Count; bar++)
			{
				Position p = LastPosition;
				if (IsLastPositionActive)
				{
					if (exits.Exists(r => r.Holds(Bars, bar, p)))
					{
						if (p.PositionType == PositionType.Long)
							SellAtMarket(bar + 1, p);
						else
							CoverAtMarket(bar + 1, p);
					}
				}
				else if (entries.TrueForAll(r => r.Holds(Bars, bar, null)))
				{
					if (entries[0].PositionType == PositionType.Long)
						BuyAtMarket(bar + 1);
					else
						ShortAtMarket(bar + 1);
				}
			}
		}
	}

	/// <summary>
	/// The script of a combination strategy: the scripts of the strategies it combines, by
	/// strategy ID. The executor runs each as a child strategy and sums their positions.
	/// </summary>
	public partial class CombinationScript : WealthScript
	{
		public Dictionary<string, WealthScript> Children { get; } = new Dictionary<string, WealthScript>();
	}

	public partial class TradingSystemExecutor
	{
		/// <summary>
		/// Runs each strategy of the combination, found through LookupStrategy, in a child
		/// executor with this one's settings, and takes all their positions; each child's
		/// ParentSysPerf is then the summed performance.
		/// </summary>
		private void ExecuteCombination(Strategy strategy, CombinationScript cs, Bars chartBars, List<Bars> barsList, bool appendPositions)
		{
			Strategy = strategy;
			if (!appendPositions)
				MasterPositions.Clear();
			List<TradingSystemExecutor> children = new List<TradingSystemExecutor>();
			foreach (string id in strategy.ChildStrategyIDs)
			{
				StrategyEventArgs e = new StrategyEventArgs(id);
				LookupStrategy?.Invoke(this, e);
				WealthScript ws;
				if (e.Strategy == null || !cs.Children.TryGetValue(id, out ws))
					throw new KeyNotFoundException("The combined strategy " + id + " was not found.");
				TradingSystemExecutor child = new TradingSystemExecutor();
				child.ApplySettings(this);
				child.isChildStrategy = true;
				child.StrategyName = e.Strategy.Name;
				child.ExceptionEvents = ExceptionEvents;
				child.ApplyWFODateRange = ApplyWFODateRange;
				child.WFOStartDate = WFOStartDate;
				child.WFOEndDate = WFOEndDate;
				if (WealthScriptException != null)
					child.WealthScriptException += (s, a) => WealthScriptException(this, a);
				child.ExternalSymbolRequested += (s, a) => LoadExternalSymbol(a);
				child.ExternalSymbolFromDataSetRequested += (s, a) => LoadExternalSymbol(a);
				child.TrendlineGetValue += (s, a) => TrendLineValue(a);
				child.DebugLine += PrintDebug;
				child.Execute(e.Strategy, ws, chartBars, barsList, false);
				MasterPositions.AddRange(child.MasterPositions);
				children.Add(child);
			}
			Performance = new SystemPerformance(PosSize, barsList, MasterPositions);
			foreach (TradingSystemExecutor child in children)
				child.ParentSysPerf = Performance;
		}
	}
}
