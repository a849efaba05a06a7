using System;
using System.Collections.Generic;
using System.Linq;

namespace RalvaLia
{
	/// <summary>
	/// One optimization run: the symbol (or "(Average)", "(DataSetName)") it was made on, the
	/// parameter values used and the scorecard's metric values in the order of the metric names.
	/// </summary>
	public partial class OptimizationResult
	{
		public OptimizationResult()
			: this("")
		{
		}

		public OptimizationResult(string symbol)
		{
			Symbol = symbol;
			ParameterValues = new List<double>();
			Results = new List<double>();
		}

		public string Symbol { get; set; }
		public List<double> ParameterValues { get; set; }
		public List<double> Results { get; set; }
		public double AverageProfitAcrossTotalTimeSpan { get; set; }
	}

	/// <summary>
	/// The results of an optimization, with the names of their metrics.
	/// </summary>
	public partial class OptimizationResultList
	{
		public const string AverageSymbol = "(Average)";

		public OptimizationResultList()
		{
			Names = new List<string>();
			Results = new List<OptimizationResult>();
		}

		public string StrategyID { get; set; }
		public string Scorecard { get; set; }
		public string OptimizationMethod { get; set; }
		public List<string> Names { get; set; }
		public List<OptimizationResult> Results { get; set; }

		/// <summary>
		/// Forgets the results and metric names; the strategy, scorecard and method stay.
		/// </summary>
		public void Clear()
		{
			Names.Clear();
			Results.Clear();
		}

		public void Add(OptimizationResult result)
		{
			Results.Add(result);
		}

		/// <summary>
		/// One "(Average)" result per set of parameter values: the mean of the metrics of every
		/// symbol's result with those values, in the order the sets first appear.
		/// </summary>
		public OptimizationResultList AverageResultList
		{
			get
			{
				OptimizationResultList list = new OptimizationResultList();
				list.Names.AddRange(Names);
				foreach (var group in Results.GroupBy(r => string.Join(";", r.ParameterValues)))
				{
					OptimizationResult first = group.First();
					OptimizationResult avg = new OptimizationResult(AverageSymbol);
					avg.ParameterValues.AddRange(first.ParameterValues);
					for (int i = 0; i < first.Results.Count; i++)
						avg.Results.Add(group.Average(r => i < r.Results.Count ? r.Results[i] : 0));
					avg.AverageProfitAcrossTotalTimeSpan = group.Average(r => r.AverageProfitAcrossTotalTimeSpan);
					list.Add(avg);
				}
				return list;
			}
		}

		/// <summary>
		/// The parameter values of the symbol's result with the highest (highLow 1) or lowest
		/// (highLow -1) value of the metric; null when the symbol has no result.
		/// </summary>
		public List<double> FindBestMetric(string symbol, string metric, int highLow)
		{
			int index = Names.IndexOf(metric);
			OptimizationResult best = null;
			double bestValue = 0;
			foreach (OptimizationResult r in ResultsFor(symbol))
			{
				double value = highLow * (index >= 0 && index < r.Results.Count ? r.Results[index] : r.AverageProfitAcrossTotalTimeSpan);
				if (best == null || value > bestValue)
				{
					best = r;
					bestValue = value;
				}
			}
			return best == null ? null : new List<double>(best.ParameterValues);
		}

		/// <summary>
		/// The symbol's result made with these parameter values, or null.
		/// </summary>
		public OptimizationResult FindResult(string symbol, List<double> parameterValues)
		{
			if (parameterValues == null)
				return null;
			return ResultsFor(symbol).FirstOrDefault(r => r.ParameterValues.SequenceEqual(parameterValues));
		}

		private IEnumerable<OptimizationResult> ResultsFor(string symbol)
		{
			if (symbol == AverageSymbol)
				return AverageResultList.Results;
			return Results.Where(r => r.Symbol == symbol);
		}
	}
}
