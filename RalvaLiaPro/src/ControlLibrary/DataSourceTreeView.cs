using System;
using System.Windows.Forms;
using RalvaLia;

namespace ControlLibrary
{
	/// <summary>
	/// The data sets as a tree: one node per data set with its symbols below. Every node's Tag is
	/// its data set. Choosing a node raises DataSourceSelected once, with the symbol for a symbol
	/// node; choosing the same node again raises nothing until ClearLastSelection.
	/// </summary>
	public partial class DataSourceTreeView : TreeView, IDataSourceObserver
	{
		private TreeNode lastSelection;

		public event EventHandler<DataSourceEventArgs> DataSourceSelected;

		public DataSource DataSource
		{
			get { return SelectedNode == null ? null : (DataSource)SelectedNode.Tag; }
		}

		public string Symbol
		{
			get { return SelectedNode == null || SelectedNode.Parent == null ? "" : SelectedNode.Text; }
		}

		public void Populate(DataSourceManager dataSources)
		{
			BeginUpdate();
			Nodes.Clear();
			lastSelection = null;
			foreach (DataSource ds in dataSources.DataSources)
			{
				TreeNode node = Nodes.Add(ds.Name);
				node.Tag = ds;
				foreach (string symbol in ds.Symbols)
					node.Nodes.Add(symbol).Tag = ds;
			}
			EndUpdate();
		}

		/// <summary>
		/// Shows the data sets again and keeps the node chosen, without raising DataSourceSelected.
		/// </summary>
		public void DataSourcesChanged(DataSourceManager dataSources)
		{
			DataSource ds = DataSource;
			string symbol = Symbol;
			Populate(dataSources);
			lastSelection = FindNode(ds, symbol);
			if (lastSelection != null)
				SelectedNode = lastSelection;
		}

		/// <summary>
		/// The node of the data set, or of its symbol when one is given; null when there is none.
		/// </summary>
		public TreeNode FindNode(DataSource dataSource, string symbol)
		{
			foreach (TreeNode node in Nodes)
				if (node.Tag == dataSource)
				{
					if (string.IsNullOrEmpty(symbol))
						return node;
					foreach (TreeNode child in node.Nodes)
						if (child.Text == symbol)
							return child;
					return null;
				}
			return null;
		}

		public void SelectSymbol(DataSource dataSource, string symbol)
		{
			TreeNode node = FindNode(dataSource, symbol);
			if (node != null)
				SelectedNode = node;
		}

		public void SelectDataSource(DataSource dataSource)
		{
			SelectSymbol(dataSource, "");
		}

		public void ClearLastSelection()
		{
			lastSelection = null;
		}

		protected override void OnAfterSelect(TreeViewEventArgs e)
		{
			base.OnAfterSelect(e);
			if (e.Node == null || e.Node == lastSelection)
				return;
			lastSelection = e.Node;
			DataSource ds = (DataSource)e.Node.Tag;
			DataSourceSelected?.Invoke(this, e.Node.Parent == null ? new DataSourceEventArgs(ds) : new DataSourceSymbolEventArgs(ds, e.Node.Text));
		}
	}
}
