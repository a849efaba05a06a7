using System;

using RalvaLia;
using RalvaLia.PaperProvider;

namespace RalvaLia.DataProviders
{
	public class DratefenPaperProvider : PaperBrokerProvider
	{
		public override Quote GetQuote(string symbol)
		{
			try
			{
				// When the user is logged in, the parent provider's quote is used instead of the
				// delayed quote.
				if (this.AuthProvider != null && AuthProvider.LoggedIn && this.ParentProvider != null)
				{
					// If logged into Dratefen, we want real-time quotes and not
					// delayed data, which is what this provider gets us
					return ParentProvider.GetQuote(symbol);
				}

				return _rr.GetQuote(symbol, true);
			}
			catch
			{
				// Any failure yields a null quote rather than an exception to the caller.
				return null;
			}
		}

		public override Bars RequestHistoricalData(string symbol, DateTime startDate, DateTime endDate)
		{
			_rr.StartDate = startDate;
			_rr.EndDate = endDate;
			// Corporate actions are excluded from the history returned for paper trading.
			_rr.IncludeCorporateActions = false;
			return _rr.RequestHistoricalData(symbol);
		}
		private RoadRunner _rr = new RoadRunner();
	}
}
