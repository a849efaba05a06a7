using System;
using System.Collections.Generic;
using System.Linq;

namespace RalvaLia.IndexDefinitions
{
	/// <summary>
	/// A market index of the data sets: a symbol starting with '.', which the quote service keeps for
	/// indexes (".DJI"; the fundamental providers skip such symbols as not equities), with the data
	/// sets that hold it.
	/// </summary>
	public partial class IndexDefinition
	{
		public string Symbol { get; private set; }
		public List<string> DataSetNames { get; } = new List<string>();

		/// <summary>
		/// The indexes of the data sets, by symbol.
		/// </summary>
		public static List<IndexDefinition> FromDataSources(IEnumerable<DataSource> dataSources)
		{
			SortedDictionary<string, IndexDefinition> indexes = new SortedDictionary<string, IndexDefinition>(StringComparer.Ordinal);
			foreach (DataSource ds in dataSources)
				foreach (string symbol in ds.Symbols.Where(s => s.StartsWith(".")))
				{
					IndexDefinition index;
					if (!indexes.TryGetValue(symbol, out index))
						indexes[symbol] = index = new IndexDefinition { Symbol = symbol };
					index.DataSetNames.Add(ds.Name);
				}
			return indexes.Values.ToList();
		}
	}
}
