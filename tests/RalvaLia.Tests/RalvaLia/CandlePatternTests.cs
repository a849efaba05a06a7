/*
 * Checks the one-bar soldier and crow candle patterns on daily series built by TestBars.Make, each
 * bar given as open, high, low and close. At bar 2 the two patterns are expected to rule each
 * other out, they must not match at bar 1, and neither may match when the series has only two
 * bars.
 */
using System;
using RalvaLia;
using Xunit;

namespace RalvaLia.Tests
{
	public class CandlePatternTests
	{
		static WealthScript Script(params double[][] ohlc)
		{
			return new WealthScript { Bars = TestBars.Make(new DateTime(2024, 1, 2), TimeSpan.FromDays(1), ohlc) };
		}

		[Fact]
		public void OneWhiteSoldierAndOneBlackCrowAreMirrors()
		{
			WealthScript up = Script(new double[] { 10, 11, 9, 10.5 }, new double[] { 10, 10, 8.9, 9 }, new double[] { 9.5, 10.4, 9.4, 10.2 });
			Assert.True(up.isBullishOneWhiteSoldier(2));
			Assert.False(up.isBearishOneBlackCrow(2));
			Assert.False(up.isBullishOneWhiteSoldier(1));

			WealthScript down = Script(new double[] { 10, 10.5, 9, 9.5 }, new double[] { 9, 10.1, 9, 10 }, new double[] { 9.5, 9.6, 8.5, 8.8 });
			Assert.True(down.isBearishOneBlackCrow(2));
			Assert.False(down.isBullishOneWhiteSoldier(2));
		}

		[Fact]
		public void FewerThanThreeBarsNeverMatch()
		{
			WealthScript two = Script(new double[] { 10, 11, 9, 10.5 }, new double[] { 10, 10, 8.9, 9 });
			Assert.False(two.isBullishOneWhiteSoldier(2));
			Assert.False(two.isBearishOneBlackCrow(2));
		}
	}
}
