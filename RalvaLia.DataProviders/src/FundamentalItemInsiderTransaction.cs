using System.Drawing;

namespace RalvaLia.DataProviders
{
	/// <summary>
	/// One day's insider buys, sells or net shares. Details: transaction count and type, and per
	/// transaction i the insider, title and shares (attrInsider + i, ...).
	/// </summary>
	public class FundamentalItemInsiderTransaction : FundamentalItem
	{
		public static string m_fItem = "insider transactions";
		public static string m_fItemNet = "insider net shares";
		public static string m_fItemBuy = "insider buys";
		public static string m_fItemSell = "insider sells";

		/// <summary>
		/// The element of the service's symbol data that holds the transactions.
		/// </summary>
		public static string m_fItemElement = "InsiderTransactions";

		/// <summary>
		/// Its child elements: transaction types (B or S), shares, insiders, titles.
		/// </summary>
		public static string[] _elementNames = { "TransactionType", "Shares", "Insider", "Title" };

		public static string[] _symbolFundamentalItems = { m_fItem, m_fItemNet, m_fItemBuy, m_fItemSell };
		public static string[] _itemDescriptions = { "Net shares bought (+) or sold (-) by insiders per day", "Net shares bought (+) or sold (-) by insiders per day",
			"Shares bought by insiders per day", "Shares sold by insiders per day" };

		public static string attrTransCount = "transaction count";
		public static string attrTransType = "transaction type";
		public static string attrTransTypeBuy = "Buy";
		public static string attrTransTypeSell = "Sell";
		public static string attrTransTypeNet = "Net";
		public static string attrInsider = "insider";
		public static string attrTitle = "title";
		public static string attrShares = "shares";

		public FundamentalItemInsiderTransaction(string name) : base(name)
		{
		}

		public override Bitmap Glyph
		{
			get { return Properties.Resources.fundamentals; }
		}
	}
}
