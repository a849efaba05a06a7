/*
 * Builds a time-of-day profile of candle size from a bar series, with each size expressed as a
 * percentage of that bar's open. The constructor does all the work in one pass over the bars. Bars
 * are grouped into buckets by hour and minute, and each bucket keeps a running sum, count and
 * average. A separate record accumulates the gaps between one day's close and the next day's open.
 * Results are read afterwards through the two getters.
 */
using System;
using System.Collections.Generic;
using RalvaLia;

namespace DalraRel.Components
{
    public class AvgCandleVolatility
    {
        public struct AvgCandleVolatilityReport
        {         
            public DateTime Time;
            public double SumVolatility;
            public int CandlesCount;
            public double AvgVolatility;
        }

        private List<AvgCandleVolatilityReport> _intradayReport;
        private AvgCandleVolatilityReport _dailyGap;

        public AvgCandleVolatility(Bars Bars, bool HighLow)
        {
            double Volatility;
            AvgCandleVolatilityReport CandleVolatility;

            _intradayReport = new List<AvgCandleVolatilityReport>();
            _dailyGap = new AvgCandleVolatilityReport();
            // This Time is only a stamp and is not tied to any bar.
            _dailyGap.Time = DateTime.Today;
            _dailyGap.SumVolatility = 0;
            _dailyGap.CandlesCount = 0;
            _dailyGap.AvgVolatility = 0;

            for (int bar = 0; bar < Bars.Count; bar++)
            {                
                if (bar > 0)
                {
                    // A calendar date later than the previous bar's marks the first bar of a new
                    // day. Its gap is the move from the prior close to this open, as a percentage
                    // of the open: an open of 50 after a close of 49 gives 2.
                    if (Bars.Date[bar].Date > Bars.Date[bar-1].Date)
                    {
                        Volatility = 100 / Bars.Open[bar] * Math.Abs(Bars.Open[bar] - Bars.Close[bar - 1]);
                        _dailyGap.SumVolatility += Volatility;
                        _dailyGap.CandlesCount += 1;
                        _dailyGap.AvgVolatility = _dailyGap.SumVolatility / _dailyGap.CandlesCount;
                    }
                }

                // HighLow selects the full bar range; otherwise only the candle body, the absolute
                // close minus open, is measured.
                if (HighLow)
                {
                    Volatility = (Bars.High[bar] - Bars.Low[bar]);
                }
                else
                {
                    Volatility = Math.Abs(Bars.Close[bar] - Bars.Open[bar]);
                }            
            
                Volatility = 100 / Bars.Open[bar] * Volatility;
                
                // Buckets match on hour and minute only, so bars at 10:30 on different days share
                // one entry.
                int index = _intradayReport.FindIndex(a => a.Time.Hour == Bars.Date[bar].Hour && 
                                                           a.Time.Minute == Bars.Date[bar].Minute);
                // The report is a struct, so this is a copy, and changes reach the list only
                // through Add or the indexed assignment below.
                CandleVolatility = index >= 0 ? _intradayReport[index] : new AvgCandleVolatilityReport();
                
                if (CandleVolatility.CandlesCount == 0)
                {
                    CandleVolatility = new AvgCandleVolatilityReport();
                    // Buckets are stamped on today's date so that comparing Time orders them
                    // purely by time of day.
                    CandleVolatility.Time = DateTime.Today.AddHours(Bars.Date[bar].Hour).AddMinutes(Bars.Date[bar].Minute);
                    CandleVolatility.SumVolatility = Volatility;
                    CandleVolatility.CandlesCount = 1;
                    CandleVolatility.AvgVolatility = Volatility;
                    _intradayReport.Add(CandleVolatility);
                }
                else
                {
                    CandleVolatility.SumVolatility += Volatility;
                    CandleVolatility.CandlesCount += 1;
                    CandleVolatility.AvgVolatility = CandleVolatility.SumVolatility / CandleVolatility.CandlesCount;
                    _intradayReport[index] = CandleVolatility;
                }
            }
            // Buckets are appended in the order they first appear; this puts them in time-of-day
            // order.
            _intradayReport.Sort((a, b) => a.Time.CompareTo(b.Time));
        }

        public List<AvgCandleVolatilityReport> GetAvgCandleVolatility()
        {
            // Returns the list itself, so changes a caller makes affect this instance's data.
            return _intradayReport;
        }

        public AvgCandleVolatilityReport GetAvgDailyGaps()
        {
            return _dailyGap;
        }
    }
}
