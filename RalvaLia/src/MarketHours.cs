using System;
using RalvaLia.Core;

namespace RalvaLia
{
	/// <summary>
	/// The regular session of the US equity market: 09:30 to 16:00 Eastern time, Monday to
	/// Friday.
	/// </summary>
	public class MarketHours
	{
		/// <summary>
		/// Sets the session's open and close on the given date; false on a weekend.
		/// </summary>
		public bool GetMarketHoursForDate(DateTime date, ref DateTime open, ref DateTime close)
		{
			open = date.Date.AddHours(9.5);
			close = date.Date.AddHours(16);
			return date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday;
		}

		/// <summary>
		/// The market's own (Eastern) time at the given local time.
		/// </summary>
		public DateTime ConvertLocalTimeToNative(DateTime localTime)
		{
			return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(localTime, DateTimeKind.Local), EasternTime.Zone);
		}

		/// <summary>
		/// The close of the latest session that has ended, in UTC.
		/// </summary>
		public DateTime LastTradingSessionEnded
		{
			get
			{
				DateTime now = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, EasternTime.Zone);
				DateTime open = DateTime.MinValue, close = DateTime.MinValue;
				DateTime day = now.Date;
				while (!GetMarketHoursForDate(day, ref open, ref close) || close > now)
					day = day.AddDays(-1);
				return TimeZoneInfo.ConvertTimeToUtc(close, EasternTime.Zone);
			}
		}
	}
}

namespace RalvaLia.Core
{
	internal static class EasternTime
	{
		public static TimeZoneInfo Zone
		{
			get { return TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time"); }
		}
	}
}
