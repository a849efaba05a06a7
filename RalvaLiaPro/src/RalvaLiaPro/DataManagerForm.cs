using System;
using System.Linq;
using System.Windows.Forms;
using RalvaLia;

namespace RalvaLiaPro
{
	/// <summary>
	/// The data sets the program holds: provider, scale and symbols of each. Update Data Set and
	/// Update All fill the fundamental providers' stores, reporting in the status bar.
	/// </summary>
	public partial class DataManagerForm : ListWindow, IDataUpdateMessage
	{
		private readonly ToolStripButton btnUpdate, btnUpdateAll, btnCancel;
		private readonly ToolStripProgressBar progress = new ToolStripProgressBar();
		private FundamentalDataProvider updating;
		private bool cancelled;

		public DataManagerForm()
			: base("Data Manager", "Data Set", "Provider", "Scale", "Count", "Symbols")
		{
			Instance = this;
			list.Columns[1].Width = 140;
			list.Columns[4].Width = 300;
			btnUpdate = new ToolStripButton("Update Data Set", null, delegate { DataSource ds = (DataSource)list.SelectedItems[0].Tag; RunUpdate(p => p.SupportsDataSourceUpdate, p => p.UpdateDataSource(ds, this)); }) { Enabled = false };
			btnUpdateAll = new ToolStripButton("Update All", null, delegate { RunUpdate(p => p.SupportsProviderUpdate, p => p.UpdateProvider(this, MainModule.Instance.DataSources.DataSources.ToList(), false, false)); });
			btnCancel = new ToolStripButton("Cancel", null, delegate { Cancel(); }) { Enabled = false };
			toolbar.Items.AddRange(new ToolStripItem[] { btnUpdate, btnUpdateAll, btnCancel, progress });
			toolbar.Visible = true;
			list.SelectedIndexChanged += delegate { EnableUpdate(); };
			Activated += delegate { FillList(); };
			FormClosed += delegate { Cancel(); Instance = null; };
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
			EnableUpdate();
			statusText.Text = list.Items.Count + " Data Sets";
		}

		// Update Data Set is for one selected data set, while no update runs.
		private void EnableUpdate()
		{
			btnUpdate.Enabled = updating == null && list.SelectedItems.Count == 1;
		}

		/// <summary>
		/// Runs the update on each fundamental provider, loaded as the charts load them, that
		/// supports it; the providers call Application.DoEvents, so Cancel is handled meanwhile.
		/// </summary>
		private void RunUpdate(Func<FundamentalDataProvider, bool> supports, Action<FundamentalDataProvider> update)
		{
			cancelled = false;
			btnUpdate.Enabled = btnUpdateAll.Enabled = false;
			btnCancel.Enabled = true;
			using (FundamentalsLoader loader = new FundamentalsLoader())
			{
				loader.DataHost = MainModule.Instance.DataSources;
				foreach (FundamentalDataProvider provider in loader.Providers.Where(supports))
				{
					if (cancelled)
						break;
					updating = provider;
					try
					{
						update(provider);
					}
					catch (Exception ex)
					{
						DisplayUpdateMessage(provider.FriendlyName + ": " + ex.Message);
					}
				}
			}
			updating = null;
			if (IsDisposed)
				return;
			EnableUpdate();
			btnUpdateAll.Enabled = true;
			btnCancel.Enabled = false;
			if (cancelled)
				DisplayUpdateMessage("Update cancelled.");
		}

		private void Cancel()
		{
			cancelled = true;
			if (updating != null)
				updating.CancelUpdate();
		}

		public void DisplayUpdateMessage(string message)
		{
			statusText.Text = (updating == null ? "" : updating.FriendlyName + ": ") + message;
		}

		public void ReportUpdateProgress(int percent)
		{
			progress.Value = Math.Max(0, Math.Min(100, percent));
		}
	}
}
