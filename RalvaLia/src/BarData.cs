using System;

namespace RalvaLia
{
	/// <summary>
	/// One bar's values, apart from any Bars.
	/// </summary>
	public class BarData
	{
		public double Open { get; set; }
		public double High { get; set; }
		public double Low { get; set; }
		public double Close { get; set; }
		public double Volume { get; set; }
		public DateTime Timestamp { get; set; }
	}

	/// <summary>
	/// A bar scale with its interval, e.g. 5-minute or daily. Equal when both parts are equal.
	/// </summary>
	public struct BarDataScale
	{
		public BarDataScale(BarScale scale, int barInterval)
		{
			Scale = scale;
			BarInterval = barInterval;
		}

		public BarScale Scale { get; set; }
		public int BarInterval { get; set; }

		public bool IsIntraday
		{
			get { return Scale == BarScale.Minute || Scale == BarScale.Second || Scale == BarScale.Tick; }
		}

		/// <summary>
		/// Whether bars of this scale can be joined into bars of the target scale: a multiple of
		/// the interval at the same scale, or any coarser scale, except weeks into months.
		/// </summary>
		public bool CanConvertTo(BarDataScale target)
		{
			if (target.Scale == Scale)
				return target.BarInterval == BarInterval || (BarInterval > 0 && target.BarInterval % BarInterval == 0);
			return target.Scale > Scale && Scale != BarScale.Weekly;
		}
	}

	public enum SecurityType
	{
		Equity,
		Mutual
	}

	public class SymbolInfo
	{
		public string Symbol { get; set; }
		public SecurityType SecurityType { get; set; }
	}

	public static class BarScaleConverter
	{
		/// <summary>
		/// Joins minute bars into bars of barInterval minutes within each day. Bars are stamped at
		/// their end, so 09:31..09:35 make the 09:35 bar of a 5-minute series.
		/// </summary>
		public static Bars ToIntradayCompressed(Bars source, BarScale scale, int barInterval)
		{
			Bars result = new Bars(source.Symbol, scale, barInterval);
			return Join(source, result, d => d.Date.AddMinutes((int)Math.Ceiling(d.TimeOfDay.TotalMinutes / barInterval) * barInterval), (end, d) => end);
		}

		/// <summary>
		/// Joins bars into bars of a scale they can be converted to (BarDataScale.CanConvertTo):
		/// minutes as above, else days, weeks (Monday to Sunday) or months, each bar dated by the
		/// day of its last bar.
		/// </summary>
		public static Bars ToScale(Bars source, BarDataScale target)
		{
			if (target.Scale == BarScale.Minute)
				return ToIntradayCompressed(source, BarScale.Minute, target.BarInterval);
			Bars result = new Bars(source.Symbol, target.Scale, 0);
			result.SecurityName = source.SecurityName;
			return Join(source, result, d => target.Scale == BarScale.Weekly ? d.Date.AddDays(-(((int)d.DayOfWeek + 6) % 7)) : target.Scale == BarScale.Monthly ? d.Date.AddDays(1 - d.Day) : d.Date, (p, d) => d.Date);
		}

		/// <summary>
		/// Joins each run of source bars of one period into a bar: the first open, the highest high,
		/// the lowest low, the last close and the summed volume, dated by stamp(period, last bar's date).
		/// </summary>
		static Bars Join(Bars source, Bars result, Func<DateTime, DateTime> periodOf, Func<DateTime, DateTime, DateTime> stamp)
		{
			DateTime period = DateTime.MinValue, last = DateTime.MinValue;
			double o = 0, h = 0, l = 0, c = 0, v = 0;
			for (int bar = 0; bar < source.Count; bar++)
			{
				DateTime p = periodOf(source.Date[bar]);
				if (p != period)
				{
					if (period != DateTime.MinValue)
						result.Add(stamp(period, last), o, h, l, c, v);
					period = p;
					o = source.Open[bar];
					h = source.High[bar];
					l = source.Low[bar];
					v = 0;
				}
				h = Math.Max(h, source.High[bar]);
				l = Math.Min(l, source.Low[bar]);
				c = source.Close[bar];
				v += source.Volume[bar];
				last = source.Date[bar];
			}
			if (period != DateTime.MinValue)
				result.Add(stamp(period, last), o, h, l, c, v);
			return result;
		}
	}
}
