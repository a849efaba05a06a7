using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using RalvaLia;
using RalvaLia.IndexDefinitions;

namespace RalvaLiaPro
{
	/// <summary>
	/// The indexes the user defined over data sets, kept in the Indexes folder of the program's
	/// data: a new one takes the symbols of the data set chosen.
	/// </summary>
	public partial class IndexManagerForm : ListWindow
	{
		private readonly ToolStripTextBox txtName;
		private readonly ToolStripComboBox cmbDataSet;

		public IndexManagerForm()
			: base("Index Manager", "Index", "Data Set", "Symbols")
		{
			Instance = this;
			list.Columns[2].Width = 300;
			txtName = new ToolStripTextBox { ToolTipText = "Name of the new index" };
			cmbDataSet = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
			foreach (DataSource ds in MainModule.Instance.DataSources.DataSources)
				cmbDataSet.Items.Add(ds.Name);
			toolbar.Items.AddRange(new ToolStripItem[] { new ToolStripLabel("Name:"), txtName, new ToolStripLabel("Data Set:"), cmbDataSet,
				new ToolStripButton("Create", null, delegate { CreateIndex(); }), new ToolStripSeparator(), new ToolStripButton("Delete", null, delegate { DeleteSelected(); }) });
			toolbar.Visible = true;
			FormClosed += delegate { Instance = null; };
			FillList();
		}

		public static IndexManagerForm Instance { get; private set; }

		private static string Folder
		{
			get { return Path.Combine(MainModule.Instance.DataPath, "Indexes"); }
		}

		private void FillList()
		{
			list.BeginUpdate();
			list.Items.Clear();
			foreach (IndexDefinition index in IndexDefinition.Load(Folder))
				AddRow(index, index.Name, index.DataSetName, string.Join(", ", index.Symbols));
			list.EndUpdate();
			statusText.Text = list.Items.Count + " Indexes";
		}

		private void CreateIndex()
		{
			DataSource ds = cmbDataSet.SelectedItem == null ? null : MainModule.Instance.DataSources.FindDataSource((string)cmbDataSet.SelectedItem);
			if (txtName.Text.Trim() == "" || ds == null)
			{
				MessageBox.Show(this, "Enter a name and choose the Data Set whose symbols make up the index.", Text);
				return;
			}
			IndexDefinition index = new IndexDefinition();
			index.Name = txtName.Text.Trim();
			index.DataSetName = ds.Name;
			index.Symbols.AddRange(ds.Symbols);
			index.Save(Folder);
			txtName.Text = "";
			FillList();
		}

		private void DeleteSelected()
		{
			foreach (ListViewItem item in list.SelectedItems)
				((IndexDefinition)item.Tag).Delete(Folder);
			FillList();
		}
	}
}
