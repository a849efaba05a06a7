/*
 * Holds one double per bar in a growing list, with a free-text Description. Add appends the next
 * bar. The indexer reads or replaces an existing bar and throws when bar is outside 0 to Count -
 * 1.
 */
using System.Collections.Generic;

namespace RalvaLia
{
	/// <summary>
	/// A series of doubles, one value per bar.
	/// </summary>
	public class DataSeries
	{
		private readonly List<double> _values = new List<double>();

		public DataSeries(string description)
		{
			Description = description;
		}

		public string Description { get; set; }

		public int Count
		{
			get { return _values.Count; }
		}

		public double this[int bar]
		{
			get { return _values[bar]; }
			set { _values[bar] = value; }
		}

		public void Add(double value)
		{
			_values.Add(value);
		}
	}
}
