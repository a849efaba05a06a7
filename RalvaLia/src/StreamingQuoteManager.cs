using System.Collections.Generic;
using System.Runtime.CompilerServices;
using QuoteCollections;

namespace RalvaLia
{
	/// <summary>
	/// Keeps the last streaming quote of each symbol subscribed through it. FreshQuoteReady tells,
	/// once, that quotes came in since it was last asked. The windows of the program each have
	/// one; the provider is told to stop a symbol only when no manager of it holds the symbol.
	/// </summary>
	public partial class StreamingQuoteManager
	{
		// per provider: how many subscriptions all its managers hold for each symbol
		private static readonly ConditionalWeakTable<StreamingDataProvider, Dictionary<string, int>> _held = new ConditionalWeakTable<StreamingDataProvider, Dictionary<string, int>>();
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

		/// <summary>
		/// Whether the provider streams now.
		/// </summary>
		public bool IsConnected
		{
			get { return _provider != null && _provider.IsConnected; }
		}

		public void Subscribe(string symbol)
		{
			lock (_symbols)
				_symbols.Add(symbol);
			if (_provider != null && Hold(symbol, 1) == 1)
				_provider.SubscribeQuotes(symbol);
		}

		/// <summary>
		/// Ends one subscription; the provider is told when no manager holds the symbol any more.
		/// </summary>
		public void Unsubscribe(string symbol)
		{
			bool held, last;
			lock (_symbols)
			{
				held = _symbols.Remove(symbol);
				last = held && !_symbols.Contains(symbol);
			}
			if (last)
				_quotes.Remove(symbol);
			if (held && _provider != null && Hold(symbol, -1) <= 0)
				_provider.UnSubscribeQuotes(symbol);
		}

		/// <summary>
		/// The symbol's streamed bars of the interval (the provider's BarReceived), held as
		/// "symbol_interval" like a symbol's quotes.
		/// </summary>
		public void SubscribeBars(string symbol, int interval)
		{
			if (_provider != null && Hold(symbol + "_" + interval, 1) == 1)
				_provider.SubscribeStreamingBars(symbol, interval);
		}

		public void UnsubscribeBars(string symbol, int interval)
		{
			if (_provider != null && Hold(symbol + "_" + interval, -1) <= 0)
				_provider.UnSubscribeStreamingBars(symbol, interval);
		}

		/// <summary>
		/// Asks the provider again for every symbol held here, as a new connection has none.
		/// </summary>
		public void Resubscribe()
		{
			List<string> symbols;
			lock (_symbols)
				symbols = new List<string>(_symbols);
			if (_provider != null)
				foreach (string symbol in new HashSet<string>(symbols))
					_provider.SubscribeQuotes(symbol);
		}

		// Adds to the provider's count of the symbol's subscriptions; the new count.
		private int Hold(string symbol, int change)
		{
			Dictionary<string, int> held = _held.GetOrCreateValue(_provider);
			lock (held)
			{
				int count;
				held.TryGetValue(symbol, out count);
				held[symbol] = count += change;
				return count;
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
