using System;
using DalraRel.Components;
using RalvaLia;
using Xunit;

namespace RalvaLia.Tests
{
	public class ATAPeriodTests
	{
		[Theory]
		[InlineData(ATAPeriod.Period.Full, new[] { 50, 10, 30 }, 40)]
		[InlineData(ATAPeriod.Period.Fast, new[] { 10, 30, 60 }, 60)]
		[InlineData(ATAPeriod.Period.Slow, new[] { 0, 10, 20, 30, 40, 50, 62 }, 21)]
		// too few peaks for each mode
		[InlineData(ATAPeriod.Period.Fast, new[] { 10 }, 0)]
		[InlineData(ATAPeriod.Period.Full, new[] { 10, 30 }, 0)]
		[InlineData(ATAPeriod.Period.Slow, new[] { 0, 10, 20, 30, 40, 50 }, 0)]
		public void PeriodIsTwiceTheMeanOfTheLatestGaps(ATAPeriod.Period mode, int[] peaks, int expected)
		{
			ATAPeriod ata = new ATAPeriod(mode);
			foreach (int peak in peaks)
				ata.SetPeak(peak);
			Assert.Equal(expected, ata.GetPeriod());
		}
	}

	public class AvgCandleVolatilityTests
	{
		[Fact]
		public void BucketsByTimeOfDayAndCountsGapsOnNewDaysOnly()
		{
			Bars bars = new Bars("TEST", BarScale.Minute, 30);
			DateTime day = new DateTime(2024, 3, 4);
			bars.Add(day.AddHours(10), 200, 203, 200, 202, 1);
			bars.Add(day.AddHours(9.5), 202, 204, 201, 198, 1);
			bars.Add(day.AddDays(1).AddHours(9.5), 100, 104, 99, 101, 1);
			bars.Add(day.AddDays(1).AddHours(10), 101, 102, 100, 100, 1);

			AvgCandleVolatility range = new AvgCandleVolatility(bars, true);
			var report = range.GetAvgCandleVolatility();
			Assert.Equal(2, report.Count);
			Assert.Equal(new TimeSpan(9, 30, 0), report[0].Time.TimeOfDay);
			Assert.Equal(2, report[0].CandlesCount);
			Assert.Equal((100.0 / 202 * 3 + 5) / 2, report[0].AvgVolatility, 9);
			Assert.Equal(1.5 + 100.0 / 101 * 2, report[1].SumVolatility, 9);

			// one gap: the first bar of the second day opens 100 after a close of 198
			var gaps = range.GetAvgDailyGaps();
			Assert.Equal(1, gaps.CandlesCount);
			Assert.Equal(98, gaps.AvgVolatility, 9);

			AvgCandleVolatility body = new AvgCandleVolatility(bars, false);
			Assert.Equal((100.0 / 202 * 4 + 1) / 2, body.GetAvgCandleVolatility()[0].AvgVolatility, 9);
		}
	}

	public class MMDTests
	{
		[Fact]
		public void LongTradeStoppedOutKeepsWideningItsExcursions()
		{
			MMD mmd = new MMD(1);
			mmd.NewMMD(100, 98, 105);
			mmd.UpdateMMD(103, 97);
			mmd.UpdateMMD(106, 96);
			MMD.MMDOrders orders = mmd.GetNewOrders();
			Assert.Equal(4, orders.StopLoss, 9);
			Assert.Equal(6, orders.TakeProfit, 9);
		}

		[Fact]
		public void ShortTradeLocksWhenPriceTurnsAgainstItAfterTheTarget()
		{
			MMD mmd = new MMD(2);
			Assert.Equal(0, mmd.GetNewOrders().StopLoss);
			mmd.NewMMD(50, 52, 45);
			mmd.UpdateMMD(51, 44);
			mmd.UpdateMMD(53, 43);
			mmd.UpdateMMD(54, 40);
			MMD.MMDOrders orders = mmd.GetNewOrders();
			// averaged over the trades there are, fewer than Period
			Assert.Equal(1, orders.StopLoss, 9);
			Assert.Equal(7, orders.TakeProfit, 9);
		}
	}
}
