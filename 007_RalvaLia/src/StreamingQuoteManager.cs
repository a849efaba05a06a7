using System.Collections.Generic;
using QuoteCollections;

namespace RalvaLia
{
	/// <summary>
	/// Keeps the last streaming quote of each symbol subscribed through it. FreshQuoteReady tells,
	/// once, that quotes came in since it was last asked.
	/// </summary>
	public partial class StreamingQuoteManager
	{
		private readonly QuoteList _quotes = new QuoteList();
		private readonly List<string> _symbols = new List<string>();
		private StreamingDataProvider _provider;
		private volatile bool _fresh;

		public IConnectionStatus ConnectionStatus { get; set; }

		public StreamingDataProvider Provider
		{
			get { return _provider; }
			set
			{
				if (_provider == value)
					return;
				if (_provider != null)
					_provider.QuoteReceived -= QuoteReceived;
				_provider = value;
				if (_provider != null)
					_provider.QuoteReceived += QuoteReceived;
			}
		}

		public bool FreshQuoteReady
		{
			get
			{
				bool fresh = _fresh;
				_fresh = false;
				return fresh;
			}
		}

		public void Subscribe(string symbol)
		{
			lock (_symbols)
				_symbols.Add(symbol);
			if (_provider != null)
				_provider.SubscribeQuotes(symbol);
		}

		/// <summary>
		/// Ends one subscription; the provider is told when none is left for the symbol.
		/// </summary>
		public void Unsubscribe(string symbol)
		{
			bool last;
			lock (_symbols)
				last = _symbols.Remove(symbol) && !_symbols.Contains(symbol);
			if (last)
			{
				_quotes.Remove(symbol);
				if (_provider != null)
					_provider.UnSubscribeQuotes(symbol);
			}
		}

		public Quote GetLastQuote(string symbol)
		{
			return _quotes.Get(symbol);
		}

		private void QuoteReceived(Quote q)
		{
			lock (_symbols)
				if (!_symbols.Contains(q.Symbol))
					return;
			_quotes.Set(q);
			_fresh = true;
		}
	}
}

namespace QuoteCollections
{
	/// <summary>
	/// The latest quote per symbol, safe to fill from a provider's thread while read from the UI.
	/// </summary>
	public class QuoteList
	{
		private readonly Dictionary<string, RalvaLia.Quote> _quotes = new Dictionary<string, RalvaLia.Quote>();

		public void Set(RalvaLia.Quote quote)
		{
			lock (_quotes)
				_quotes[quote.Symbol] = new RalvaLia.Quote(quote);
		}

		public RalvaLia.Quote Get(string symbol)
		{
			RalvaLia.Quote q;
			lock (_quotes)
				return _quotes.TryGetValue(symbol, out q) ? q : null;
		}

		public void Remove(string symbol)
		{
			lock (_quotes)
				_quotes.Remove(symbol);
		}
	}
}
