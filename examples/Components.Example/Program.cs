/*
 * Fills a Bars series from the CSV file named by the first argument and prints
 * AvgCandleVolatility's per-time and overnight-gap figures. It then walks the bars once, feeding
 * peaks to an ATAPeriod and WealthScript candle patterns to an MMD. Finally it prints the period,
 * the MMD orders and some type names.
 */
using System;
using System.Globalization;
using System.IO;
using DalraRel.Components;
using ObveTia;
using RalvaLia;
using Veldevik.Common.License;

// Reads bars (date,open,high,low,close,volume per line) and prints what each component computes.
class Program
{
	static void Main(string[] args)
	{
		// Invariant culture keeps date and decimal parsing the same on every machine. A header
		// line or a blank line makes a parse throw.
		CultureInfo c = CultureInfo.InvariantCulture;
		Bars bars = new Bars(Path.GetFileNameWithoutExtension(args[0]), BarScale.Minute, 30);
		foreach (string line in File.ReadAllLines(args[0]))
		{
			string[] f = line.Split(',');
			bars.Add(DateTime.Parse(f[0], c), double.Parse(f[1], c), double.Parse(f[2], c), double.Parse(f[3], c), double.Parse(f[4], c), double.Parse(f[5], c));
		}
		Console.WriteLine("{0}: {1} bars", bars.Symbol, bars.Count);

		AvgCandleVolatility vol = new AvgCandleVolatility(bars, true);
		foreach (var r in vol.GetAvgCandleVolatility())
			Console.WriteLine("range at {0:HH:mm}: {1:F3}% over {2} bars", r.Time, r.AvgVolatility, r.CandlesCount);
		Console.WriteLine("overnight gap: {0:F3}% over {1} days", vol.GetAvgDailyGaps().AvgVolatility, vol.GetAvgDailyGaps().CandlesCount);

		// peaks: bars whose high is above both neighbours
		ATAPeriod ata = new ATAPeriod(ATAPeriod.Period.Full);
		MMD mmd = new MMD(5);
		WealthScript script = new WealthScript { Bars = bars };
		// A peak needs a bar on each side, so only bars 1 to Count-2 can qualify. A high equal to
		// a neighbour's high does not count.
		for (int bar = 1; bar < bars.Count; bar++)
		{
			if (bar < bars.Count - 1 && bars.High[bar] > bars.High[bar - 1] && bars.High[bar] > bars.High[bar + 1])
				ata.SetPeak(bar);
			if (script.isBullishOneWhiteSoldier(bar))
			{
				Console.WriteLine("one white soldier at {0:yyyy-MM-dd HH:mm}", bars.Date[bar]);
				// The third argument lies twice the close-to-low distance above the close: close
				// 10 and low 9 give 12. For a crow, close 10 and high 11 give 8.
				mmd.NewMMD(bars.Close[bar], bars.Low[bar], bars.Close[bar] + 2 * (bars.Close[bar] - bars.Low[bar]));
			}
			else if (script.isBearishOneBlackCrow(bar))
			{
				Console.WriteLine("one black crow at {0:yyyy-MM-dd HH:mm}", bars.Date[bar]);
				mmd.NewMMD(bars.Close[bar], bars.High[bar], bars.Close[bar] - 2 * (bars.High[bar] - bars.Close[bar]));
			}
			else
				mmd.UpdateMMD(bars.High[bar], bars.Low[bar]);
		}
		Console.WriteLine("cycle period (full): {0} bars", ata.GetPeriod());
		MMD.MMDOrders orders = mmd.GetNewOrders();
		Console.WriteLine("MMD stop {0:F3}, target {1:F3}", orders.StopLoss, orders.TakeProfit);
		Console.WriteLine("license kinds: {0}; control interface {1} on class {2}", LicenseKind.CodeEditor | LicenseKind.Scripter, typeof(DratefenCtrl).Name, typeof(DratefenCtrlClass).Name);
	}
}
