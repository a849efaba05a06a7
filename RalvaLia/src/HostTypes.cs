using System;
using System.Drawing;

namespace RalvaLia
{
	/// <summary>
	/// Told when a window of type T opens, changes its title or closes.
	/// </summary>
	public interface IItemTracker<T>
	{
		void ItemAdded(T item);
		void ItemChanged(T item);
		void ItemRemoved(T item);
	}

	/// <summary>
	/// Holds the check value that the main window's watchdog compares with its own.
	/// </summary>
	public interface INotifier
	{
		double TNP { get; set; }
	}

	/// <summary>
	/// What becomes of the alerts of strategies and quote windows: nothing, alerts only, staged
	/// orders, or orders placed at once.
	/// </summary>
	public enum AutoTradingMode
	{
		Off,
		Alert,
		Stage,
		Place
	}

	/// <summary>
	/// A menu item a provider adds to the main menu: Text is inserted in the menu MainMenuItemText
	/// at the item SubMenuItemText.
	/// </summary>
	public class DynamicMenuItem
	{
		public string Text { get; set; }
		public string MainMenuItemText { get; set; }
		public string SubMenuItemText { get; set; }
		public EventHandler OnClick { get; set; }
		public Image ItemImage { get; set; }
	}

	/// <summary>
	/// A data set chosen, e.g. in the data tree.
	/// </summary>
	public class DataSourceEventArgs : EventArgs
	{
		public DataSourceEventArgs(DataSource dataSource)
		{
			DataSource = dataSource;
		}

		public DataSource DataSource { get; private set; }
	}

	/// <summary>
	/// A symbol of a data set chosen.
	/// </summary>
	public class DataSourceSymbolEventArgs : DataSourceEventArgs
	{
		public DataSourceSymbolEventArgs(DataSource dataSource, string symbol) : base(dataSource)
		{
			Symbol = symbol;
		}

		public string Symbol { get; private set; }
	}
}
