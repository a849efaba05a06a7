using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace RalvaLia.Tests
{
	public class StrategyEngineTests
	{
		// buys at the second bar's open, and sells at the fourth's and buys again at the fifth's when given a reason to
		class BuyAtBar1 : WealthScript
		{
			readonly StrategyParameter sellBar;

			public BuyAtBar1()
			{
				sellBar = CreateParameter("Sell Bar", 0, 0, 4, 1);
			}

			protected override void Execute()
			{
				Position p = BuyAtMarket(1);
				if (sellBar.Value > 0)
				{
					Assert.False(CoverAtMarket((int)sellBar.Value, p));	// not a short
					Assert.True(SellAtMarket((int)sellBar.Value, p));
					Assert.False(SellAtMarket((int)sellBar.Value, p));	// closed already
					BuyAtMarket((int)sellBar.Value + 1);
				}
			}
		}

		[Theory]
		[InlineData(0, 0, 0, 0)]	// no bars: no trade
		[InlineData(5, 0, 1, 300)]	// still open at the end: valued at the last close, 14 - 11
		[InlineData(5, 3, 2, 200)]	// sold at the fourth bar's open, 13 - 11; the second trade 14 - 14
		public void MarketOrdersOpenAndClosePositionsSizedAndValuedByTheExecutor(int count, int sellBar, int trades, double profit)
		{
			List<double[]> rows = new List<double[]>();
			for (int i = 0; i < count; i++)
				rows.Add(new double[] { 10 + i, 10.5 + i, 9.5 + i, 10 + i });
			Bars bars = TestBars.Make(new DateTime(2024, 1, 2), TimeSpan.FromDays(1), rows.ToArray());
			BuyAtBar1 ws = new BuyAtBar1();
			ws.Parameters[0].Value = sellBar;
			TradingSystemExecutor executor = new TradingSystemExecutor { PosSize = new PositionSize(PosSizeMode.RawProfitShare, 100) };
			executor.Execute(new Strategy(), ws, bars, new List<Bars> { bars }, false);
			Assert.Equal(trades, executor.Performance.Results.Positions.Count);
			Assert.Equal(profit, executor.Performance.Results.NetProfit, 6);
			Assert.All(executor.MasterPositions, p => Assert.Equal(100, p.Shares));
			// on equity: 10% of the capital at 11, then of the capital plus the first trade's profit (909 * 2) at 14
			executor.PosSize = new PositionSize(PosSizeMode.PctEquityModel, 10);
			executor.Execute(new Strategy(), ws, bars, new List<Bars> { bars }, false);
			Assert.Equal(new double[] { 909, 727 }.Take(trades), executor.MasterPositions.Select(p => p.Shares));
		}
	}
}
