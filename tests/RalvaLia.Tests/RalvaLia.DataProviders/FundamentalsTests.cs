using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using RalvaLia;
using RalvaLia.DataProviders;
using RalvaLia.DataProviders.Properties;
using Xunit;

namespace RalvaLia.Tests
{
	public class FundamentalItemTests
	{
		static object Image(string name)
		{
			return typeof(Resources).GetProperty(name).GetValue(null);
		}

		[Theory]
		[InlineData(1.5, "3:2 Stock Split")]
		[InlineData(3.0, "3:1 Stock Split")]
		public void SplitShowsItsRatio(double factor, string expected)
		{
			Assert.Equal(expected, new FundamentalItemSplit("split") { Value = factor }.FormatValue());
		}

		[Fact]
		public void AnalystUpgradeShowsFirmActionAndRatings()
		{
			FundamentalItemAnalystRating item = new FundamentalItemAnalystRating(DratefenWSODAnalystRatingsProvider.m_fItemUp) { Date = new DateTime(2012, 6, 15), Value = 1 };
			item.SetDetail(DratefenWSODAnalystRatingsProvider.attrFirmName, "Firm One");
			item.SetDetail(DratefenWSODAnalystRatingsProvider.attrNormRating, "Buy");
			item.SetDetail(DratefenWSODAnalystRatingsProvider.attrPrevNormRating, "Hold");
			Assert.Equal(item.Date.ToShortDateString() + "\nFirm One,\nUPGRADE to Buy (1)\nFrom Hold", item.FormatValue());
			Assert.True(item.isUpgrade());
			Assert.Same(Resources.AnalystRatingUp, item.Glyph);
			Assert.Same(Resources.AnalystRatingDn, new FundamentalItemAnalystRating(DratefenWSODAnalystRatingsProvider.m_fItemDown).Glyph);
		}

		[Theory]
		[InlineData(1.0, "sell")]
		[InlineData(3.0, "underperform")]
		[InlineData(3.1, "neutral")]
		[InlineData(9.0, "outperform")]
		[InlineData(9.5, "buy")]
		public void EquitySummaryScoreGlyphFollowsScoreBands(double score, string glyph)
		{
			FundamentalItemESS item = new FundamentalItemESS("equity summary score") { Value = score };
			Assert.Same(Image(glyph), item.Glyph);
		}

		[Theory]
		[InlineData(ESSCategories.VeryBearish, ESSCategories.Bearish, "Upgrade to Bearish", "up_underperform")]
		[InlineData(ESSCategories.Neutral, ESSCategories.Bearish, "Downgrade to Bearish", "down_underperform")]
		[InlineData(ESSCategories.Bullish, ESSCategories.Neutral, "Downgrade to Neutral", "down_neutral")]
		[InlineData(ESSCategories.Bullish, ESSCategories.VeryBullish, "Upgrade to Very Bullish", "up_buy")]
		[InlineData(ESSCategories.Bearish, ESSCategories.VeryBearish, "Downgrade to Very Bearish", "down_sell")]
		public void CategoryChangeShowsDirectionAndArrow(ESSCategories previous, ESSCategories category, string text, string glyph)
		{
			FundamentalItemESSCategory item = new FundamentalItemESSCategory("equity summary category") { PreviousCategory = previous, Category = category };
			Assert.Equal(text, item.FormatValue());
			Assert.Same(Image(glyph), item.Glyph);
		}

		[Fact]
		public void ScoreAndDividendTextUseTheirFormats()
		{
			CultureInfo saved = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
			try
			{
				FundamentalItemESS ess = new FundamentalItemESS("equity summary score") { Value = 6.24, Date = new DateTime(2012, 6, 15) };
				ess.SetDetail("firms", "12");
				Assert.Equal("Score: 6.2" + Environment.NewLine + "Firms: 12" + Environment.NewLine + "6/15/2012", ess.FormatValue());
				Assert.Equal("$0.0025 per share Dividend", new FundamentalItemDividend("dividend") { Value = 0.0025 }.FormatValue());
				Assert.Equal("$0.25 per share Dividend", new FundamentalItemDividend("dividend") { Value = 0.25 }.FormatValue());
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = saved;
			}
		}
	}

	public class GicsTests
	{
		[Fact]
		public void SymbolCodesAndDescriptionsComeFromTheBundledData()
		{
			string folder = Path.Combine(Path.GetTempPath(), "gics-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			Gics.DataPath = folder;
			Assert.Equal("45", Gics.GetSector("MSFT"));
			Assert.Equal("4510", Gics.GetIndustryGroup("MSFT"));
			Assert.Equal("451030", Gics.GetIndustry("MSFT"));
			Assert.Equal("45103020", Gics.GetSubIndustry("MSFT"));
			Assert.Equal("15", Gics.GetSector("AA"));
			Assert.Equal("Information Technology", Gics.GetDesc("45"));
			Assert.Equal("Software and Services", Gics.GetDesc("4510"));
			Assert.Equal("Systems Software", Gics.GetDesc("45103020"));
			Assert.True(File.Exists(Path.Combine(folder, "Gics.xml")));
			Assert.Throws<KeyNotFoundException>(() => Gics.GetSector("NOSUCH"));
			Directory.Delete(folder, true);
		}
	}

	public class CorporateActionTests
	{
		static int Unix(int year, int month, int day)
		{
			return (int)(new DateTime(year, month, day, 16, 0, 0, DateTimeKind.Utc) - new DateTime(1970, 1, 1)).TotalSeconds;
		}

		[Fact]
		public void DividendsBeforeASplitAreAdjustedOnEveryRequest()
		{
			string symbol = "FMD" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
			DratefenFMDFundamentalProvider fmd = new DratefenFMDFundamentalProvider();
			fmd.Initialize(null);
			string dates = string.Join(" ", Unix(2020, 3, 2), Unix(2020, 6, 1), Unix(2020, 9, 1), Unix(2020, 12, 1), Unix(2021, 1, 4));
			fmd.ProcessCorporateActionString(symbol, "CD.CN SP CD.CN RP CD.CN15", dates, "1.00 2 0.60 3 0.70");

			IList<FundamentalItem> splits = fmd.RequestItems(symbol, "split");
			Assert.Single(splits);
			Assert.Equal(new DateTime(2020, 6, 1), splits[0].Date);
			Assert.Equal("2:1 Stock Split", splits[0].FormatValue());
			for (int request = 0; request < 2; request++)
			{
				IList<FundamentalItem> dividends = fmd.RequestItems(symbol, "dividend");
				Assert.Equal(new[] { 0.5, 0.6, 0.7 }, new[] { dividends[0].Value, dividends[1].Value, dividends[2].Value });
				Assert.Equal("CD.CN15", dividends[2].GetDetail("DPC"));
				Assert.IsType<FundamentalItemDividend>(dividends[0]);
			}

			fmd.ProcessCorporateActionString(symbol, "CD.CN", Unix(2021, 4, 1).ToString(), "0.80");
			Assert.Equal(4, fmd.RequestItems(symbol, "dividend").Count);
			Assert.Single(fmd.RequestItems(symbol, "split"));
			File.Delete(SymbolManagement.DefaultDataLocation + "DratefenFMDFundamentalProvider\\" + symbol + ".txt");
		}
	}

	public class SymbolManagementTests
	{
		static void CountError(string symbol)
		{
			typeof(RoadRunner).GetMethod("QuarantineSymbol", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { symbol });
		}

		[Fact]
		public void NoErrorsAreCountedWhileQuarantineIsOff()
		{
			string symbol = "QOFF" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
			SymbolManagement.QuarantineEnabled = false;
			try
			{
				CountError(symbol);
				Assert.False(SymbolManagement.ErrorCountList.ContainsKey(symbol));
				Assert.False(SymbolManagement.QuarantineList.ContainsKey(symbol));
			}
			finally
			{
				SymbolManagement.QuarantineEnabled = true;
			}
		}

		[Fact]
		public void TheThresholdNeedsNoPageFirstAndThePageOpensUnderTheWebService()
		{
			FieldInfo settings = typeof(SymbolManagement).GetField("_quarantineSettings", BindingFlags.NonPublic | BindingFlags.Static);
			FieldInfo threshold = typeof(SymbolManagement).GetField("_errorThreshold", BindingFlags.NonPublic | BindingFlags.Static);
			object keptSettings = settings.GetValue(null), keptThreshold = threshold.GetValue(null);
			try
			{
				settings.SetValue(null, null);
				threshold.SetValue(null, -1);
				Assert.InRange(SymbolManagement.ErrorThreshold, 0, 100);
				settings.SetValue(null, null);
				SymbolManagement.comingFromWebService = true;
				new SymbolManagement().Dispose();
			}
			finally
			{
				SymbolManagement.comingFromWebService = false;
				settings.SetValue(null, keptSettings);
				threshold.SetValue(null, keptThreshold);
			}
		}
	}
}
