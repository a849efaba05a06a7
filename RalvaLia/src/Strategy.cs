using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace RalvaLia
{
	/// <summary>
	/// How a strategy is written. A combination strategy is built in the combination builder
	/// and runs several strategies (multiple instruments), so the three names are one kind.
	/// </summary>
	public enum StrategyType
	{
		CodeBuilder,
		RulesBuilder,
		Combination,
		CombinationBuilder = Combination,
		MultipleInstrument = Combination
	}

	/// <summary>
	/// A strategy as it is kept in a file: its code (or rules), the data it last ran on and its
	/// saved and preferred parameter values.
	/// </summary>
	public partial class Strategy
	{
		public Strategy()
		{
			ID = Guid.NewGuid();
			Name = Code = References = DataSetName = Symbol = Description = "";
			DataScale = new BarDataScale(BarScale.Daily, 0);
			PositionSize = new PositionSize();
			DataRange = new BarDataRange();
		}

		public Guid ID { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public StrategyType StrategyType { get; set; }
		public string Code { get; set; }
		public string References { get; set; }
		public BarDataScale DataScale { get; set; }
		public PositionSize PositionSize { get; set; }
		public BarDataRange DataRange { get; set; }
		public string DataSetName { get; set; }
		public string Symbol { get; set; }
		public List<double> ParameterValues { get; set; } = new List<double>();
		public List<PreferredValues> PreferredValues { get; set; } = new List<PreferredValues>();

		[XmlIgnore]
		public string FileName { get; set; }
		[XmlIgnore]
		public string Folder { get; set; }

		public static Strategy FromFile(string fileName)
		{
			using (StreamReader r = new StreamReader(fileName))
			{
				Strategy s = (Strategy)new XmlSerializer(typeof(Strategy)).Deserialize(r);
				s.FileName = fileName;
				return s;
			}
		}

		public void SaveToFile(string fileName)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
			using (StreamWriter w = new StreamWriter(fileName))
				new XmlSerializer(typeof(Strategy)).Serialize(w, this);
			FileName = fileName;
		}

		public void StorePreferredValues(string symbol, WealthScript ws)
		{
			List<double> values = new List<double>();
			foreach (StrategyParameter sp in ws.Parameters)
				values.Add(sp.Value);
			StorePreferredValues(symbol, ws, values);
		}

		/// <summary>
		/// Keeps the values as the symbol's preferred parameter values, replacing earlier ones.
		/// </summary>
		public void StorePreferredValues(string symbol, WealthScript ws, List<double> values)
		{
			PreferredValues.RemoveAll(p => p.Symbol == symbol);
			PreferredValues.Add(new PreferredValues { Symbol = symbol, Values = new List<double>(values) });
		}

		public override string ToString()
		{
			return Name;
		}
	}

	public partial class PreferredValues
	{
		public string Symbol { get; set; }
		public List<double> Values { get; set; }
	}

	/// <summary>
	/// A value of a strategy that the user can vary between Start and Stop in steps of Step.
	/// </summary>
	public partial class StrategyParameter
	{
		public StrategyParameter(string name, double value, double start, double stop, double step)
		{
			Name = name;
			Value = DefaultValue = value;
			Start = start;
			Stop = stop;
			Step = step;
		}

		public string Name { get; set; }
		public double Value { get; set; }
		public double DefaultValue { get; set; }
		public double Start { get; set; }
		public double Stop { get; set; }
		public double Step { get; set; }

		public void Reset()
		{
			Value = DefaultValue;
		}
	}

	/// <summary>
	/// A window that shows a strategy and the script compiled from it.
	/// </summary>
	public interface IWealthScriptProvider
	{
		Strategy Strategy { get; }
		WealthScript WealthScript { get; }
		bool ParametersNeedSave { get; set; }
		bool SaveStrategy();
	}

	/// <summary>
	/// The strategies the program holds: the strategy files under Folder, each sub-folder a group.
	/// </summary>
	public partial class StrategyManager
	{
		public StrategyManager(string folder = null)
		{
			Folder = folder;
			if (folder == null || !Directory.Exists(folder))
				return;
			foreach (string file in Directory.GetFiles(folder, "*.xml", SearchOption.AllDirectories))
			{
				try
				{
					Register(Strategy.FromFile(file));
				}
				catch (InvalidOperationException)
				{
					// not a strategy file
				}
			}
		}

		public string Folder { get; private set; }
		public List<Strategy> Strategies { get; } = new List<Strategy>();

		/// <summary>
		/// Lists a strategy read from or saved to its file (once), its file's folder being its group.
		/// </summary>
		public void Register(Strategy s)
		{
			s.Folder = Path.GetFileName(Path.GetDirectoryName(Path.GetFullPath(s.FileName)));
			if (!Strategies.Contains(s))
				Strategies.Add(s);
		}

		public Strategy LookupID(string id)
		{
			return Strategies.Find(s => s.ID.ToString() == id);
		}

		/// <summary>
		/// Gives the script's parameters the strategy's saved values, or its preferred values for
		/// the symbol the script last ran on when it has them; false when none fit.
		/// </summary>
		public bool LoadStrategyParameters(Strategy strategy, WealthScript ws)
		{
			if (strategy == null || ws == null)
				return false;
			bool saved = SetValues(ws, strategy.ParameterValues);
			return ApplyPreferredValues(strategy, ws, ws.Bars == null ? "" : ws.Bars.Symbol) || saved;
		}

		/// <summary>
		/// Gives the script's parameters the strategy's preferred values for the symbol; false
		/// when it has none that fit.
		/// </summary>
		public bool ApplyPreferredValues(Strategy strategy, WealthScript ws, string symbol)
		{
			PreferredValues pv = strategy.PreferredValues.Find(p => p.Symbol == symbol);
			return pv != null && SetValues(ws, pv.Values);
		}

		private static bool SetValues(WealthScript ws, List<double> values)
		{
			if (values.Count == 0 || values.Count != ws.Parameters.Count)
				return false;
			for (int i = 0; i < values.Count; i++)
				ws.Parameters[i].Value = values[i];
			return true;
		}

		/// <summary>
		/// Keeps the script's parameter values with the strategy and in its file.
		/// </summary>
		public void SaveParameterValues(Strategy strategy, WealthScript ws)
		{
			strategy.ParameterValues = new List<double>();
			foreach (StrategyParameter sp in ws.Parameters)
				strategy.ParameterValues.Add(sp.Value);
			if (!string.IsNullOrEmpty(strategy.FileName))
				strategy.SaveToFile(strategy.FileName);
		}
	}

	public partial class StrategyEventArgs : EventArgs
	{
		public StrategyEventArgs(string strategyID)
		{
			StrategyID = strategyID;
		}

		public string StrategyID { get; private set; }
		public Strategy Strategy { get; set; }
	}

	/// <summary>
	/// A script asks for another symbol's bars; the handler sets Bars.
	/// </summary>
	public partial class LoadSymbolEventArgs : EventArgs
	{
		public LoadSymbolEventArgs(string symbol)
		{
			Symbol = symbol;
		}

		public string Symbol { get; private set; }
		public Bars Bars { get; set; }
	}

	public partial class LoadSymbolFromDataSetEventArgs : LoadSymbolEventArgs
	{
		public LoadSymbolFromDataSetEventArgs(string dataSetName, string symbol) : base(symbol)
		{
			DataSetName = dataSetName;
		}

		public string DataSetName { get; private set; }
	}

	/// <summary>
	/// A script asks for the value at a bar of a trend line drawn on the chart; the handler sets
	/// Value (NaN when there is no such line).
	/// </summary>
	public partial class TrendLineEventArgs : EventArgs
	{
		public TrendLineEventArgs(string name, int bar)
		{
			Name = name;
			Bar = bar;
			Value = double.NaN;
		}

		public string Name { get; private set; }
		public int Bar { get; private set; }
		public double Value { get; set; }
	}

	public partial class WSExceptionEventArgs : EventArgs
	{
		public WSExceptionEventArgs(Exception exception, string symbol)
		{
			Exception = exception;
			Symbol = symbol;
		}

		public Exception Exception { get; private set; }
		public string Symbol { get; private set; }
	}
}
