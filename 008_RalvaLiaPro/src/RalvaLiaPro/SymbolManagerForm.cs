using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RalvaLia;

namespace RalvaLiaPro
{
	/// <summary>
	/// The symbols of the program's data sets, with the data sets that hold each.
	/// </summary>
	public partial class SymbolManagerForm : ListWindow
	{
		public SymbolManagerForm()
			: base("Symbol Info Manager", "Symbol", "Data Sets")
		{
			Instance = this;
			list.Columns[1].Width = 400;
			Activated += delegate { FillList(); };
			FormClosed += delegate { Instance = null; };
			FillList();
		}

		public static SymbolManagerForm Instance { get; private set; }

		private void FillList()
		{
			SortedDictionary<string, List<string>> symbols = new SortedDictionary<string, List<string>>();
			foreach (DataSource ds in MainModule.Instance.DataSources.DataSources)
				foreach (string symbol in ds.Symbols)
				{
					List<string> sets;
					if (!symbols.TryGetValue(symbol, out sets))
						symbols[symbol] = sets = new List<string>();
					sets.Add(ds.Name);
				}
			list.BeginUpdate();
			list.Items.Clear();
			foreach (KeyValuePair<string, List<string>> s in symbols)
				AddRow(s.Key, s.Key, string.Join(", ", s.Value));
			list.EndUpdate();
			statusText.Text = list.Items.Count + " Symbols";
		}
	}
}
