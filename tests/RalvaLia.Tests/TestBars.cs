using System;
using RalvaLia;

namespace RalvaLia.Tests
{
	/// <summary>
	/// Builds bars for tests from rows of open, high, low, close.
	/// </summary>
	static class TestBars
	{
		public static Bars Make(DateTime first, TimeSpan step, params double[][] ohlc)
		{
			Bars bars = new Bars("TEST", BarScale.Minute, 1);
			for (int i = 0; i < ohlc.Length; i++)
				bars.Add(first + TimeSpan.FromTicks(step.Ticks * i), ohlc[i][0], ohlc[i][1], ohlc[i][2], ohlc[i][3], 1000);
			return bars;
		}
	}
}
