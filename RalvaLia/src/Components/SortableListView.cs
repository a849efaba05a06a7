/*
 * Sorts a ListView's rows when a column header is clicked. Each click records the column and
 * direction and installs a fresh RowComparer. The comparer compares that column's cells as numbers
 * when both parse, and as case-insensitive text otherwise.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace Dratefen.Components
{
	/// <summary>
	/// A list view that sorts its rows by the column clicked, numbers as numbers; a second click
	/// on the same column reverses the order.
	/// </summary>
	public partial class SortableListView : ListView
	{
		private int _column = -1;
		private bool _descending;

		protected override void OnColumnClick(ColumnClickEventArgs e)
		{
			// The first click on a column sorts ascending and each repeat flips the order.
			// Switching to another column starts ascending again.
			_descending = e.Column == _column && !_descending;
			_column = e.Column;
			// Assigning a sorter makes the list sort at once.
			ListViewItemSorter = new RowComparer(_column, _descending);
			base.OnColumnClick(e);
		}

		private class RowComparer : IComparer
		{
			private readonly int _column;
			private readonly bool _descending;

			public RowComparer(int column, bool descending)
			{
				_column = column;
				_descending = descending;
			}

			public int Compare(object x, object y)
			{
				string a = Cell((ListViewItem)x), b = Cell((ListViewItem)y);
				double da, db;
				// Leading $ and trailing % are stripped first, so "$12.50" against "9%" compares
				// 12.5 with 9. A missing sub-item reads as "", which does not parse and falls back
				// to text.
				int result = double.TryParse(a.TrimStart('$').TrimEnd('%'), NumberStyles.Any, CultureInfo.CurrentCulture, out da)
					&& double.TryParse(b.TrimStart('$').TrimEnd('%'), NumberStyles.Any, CultureInfo.CurrentCulture, out db)
					? da.CompareTo(db) : string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
				return _descending ? -result : result;
			}

			private string Cell(ListViewItem item)
			{
				return _column < item.SubItems.Count ? item.SubItems[_column].Text : "";
			}
		}
	}
}
