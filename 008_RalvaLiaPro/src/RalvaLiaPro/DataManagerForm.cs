using System;
using System.Windows.Forms;
using RalvaLia;

namespace RalvaLiaPro
{
	/// <summary>
	/// The data sets the program holds: provider, scale and symbols of each.
	/// </summary>
	public partial class DataManagerForm : ListWindow
	{
		public DataManagerForm()
			: base("Data Manager", "Data Set", "Provider", "Scale", "Count", "Symbols")
		{
			Instance = this;
			list.Columns[1].Width = 140;
			list.Columns[4].Width = 300;
			Activated += delegate { FillList(); };
			FormClosed += delegate { Instance = null; };
			FillList();
		}

		public static DataManagerForm Instance { get; private set; }

		private void FillList()
		{
			list.BeginUpdate();
			list.Items.Clear();
			foreach (DataSource ds in MainModule.Instance.DataSources.DataSources)
				AddRow(ds, ds.Name, ds.Provider == null ? "" : ds.Provider.FriendlyName, ds.BarDataScale.IsIntraday ? ds.BarDataScale.BarInterval + "-" + ds.BarDataScale.Scale : ds.BarDataScale.Scale.ToString(), ds.Symbols.Count.ToString(), string.Join(", ", ds.Symbols));
			list.EndUpdate();
			statusText.Text = list.Items.Count + " Data Sets";
		}
	}
}
