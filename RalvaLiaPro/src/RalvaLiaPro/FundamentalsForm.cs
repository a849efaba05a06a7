/*
 * Lists every item of each fundamental data provider the loader finds, one group per provider,
 * marking each item as per-symbol or general. Each row carries a DraggedFundamentalItem, which a
 * double-click hands to the main form and a drag offers as a copy. Instance points at the open
 * window and is cleared when it closes.
 */
using System;
using System.Windows.Forms;
using RalvaLia;
using RalvaLia.ChartControl;

namespace RalvaLiaPro
{
	/// <summary>
	/// The fundamental data providers the program finds beside it and the items each provides.
	/// Double-clicking an item, or dragging it onto a chart, puts it on that chart.
	/// </summary>
	public partial class FundamentalsForm : ListWindow
	{
		public FundamentalsForm()
			: base("Fundamentals", "Item", "Kind", "Description")
		{
			Instance = this;
			// Widens the Description column.
			list.Columns[2].Width = 300;
			// The loader is disposed once the rows are built; the rows keep their own item
			// objects.
			using (FundamentalsLoader loader = new FundamentalsLoader())
			{
				loader.DataHost = MainModule.Instance.DataSources;
				foreach (FundamentalDataProvider provider in loader.Providers)
				{
					ListViewGroup group = new ListViewGroup(provider.FriendlyName);
					list.Groups.Add(group);
					foreach (string item in provider.SymbolSpecificItemsProvided)
						AddRow(new DraggedFundamentalItem(item), item, "Symbol", provider.ItemDescription(item)).Group = group;
					foreach (string item in provider.NonSymbolSpecificItemsProvided)
						AddRow(new DraggedFundamentalItem(item), item, "General", provider.ItemDescription(item)).Group = group;
				}
			}
			statusText.Text = list.Groups.Count + " Providers. Double-click an Item, or drag it onto a Chart, to show it on the Chart";
			list.DoubleClick += delegate
			{
				// Acts only on a single selection and only when a main form is attached.
				if (list.SelectedItems.Count == 1 && MyMainForm != null)
					MyMainForm.BuildFundamentalItem((DraggedFundamentalItem)list.SelectedItems[0].Tag);
			};
			list.ItemDrag += (s, e) => list.DoDragDrop(((ListViewItem)e.Item).Tag, DragDropEffects.Copy);
			FormClosed += delegate { Instance = null; };
		}

		public static FundamentalsForm Instance { get; private set; }
	}
}
