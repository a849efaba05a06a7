using System;
using System.Windows.Forms;
using RalvaLia.IndexDefinitions;

namespace RalvaLiaPro
{
	/// <summary>
	/// The market indexes of the program's data sets, with the data sets that hold each.
	/// </summary>
	public partial class IndexManagerForm : ListWindow
	{
		public IndexManagerForm()
			: base("Index Manager", "Index", "Data Sets")
		{
			Instance = this;
			list.Columns[1].Width = 400;
			Activated += delegate { FillList(); };
			FormClosed += delegate { Instance = null; };
			FillList();
		}

		public static IndexManagerForm Instance { get; private set; }

		private void FillList()
		{
			list.BeginUpdate();
			list.Items.Clear();
			foreach (IndexDefinition index in IndexDefinition.FromDataSources(MainModule.Instance.DataSources.DataSources))
				AddRow(index, index.Symbol, string.Join(", ", index.DataSetNames));
			list.EndUpdate();
			statusText.Text = list.Items.Count + " Indexes";
		}
	}
}
