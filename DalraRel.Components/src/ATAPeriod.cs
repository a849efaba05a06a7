/*
 * Estimates a cycle length from bar indices that have been recorded as peaks. Callers add peaks
 * with SetPeak in any order. GetPeriod then sorts them and measures the spacing between the most
 * recent ones. The Period mode and SlowPeriod together decide how many gaps are averaged and how
 * many peaks are needed first; until then GetPeriod returns 0.
 */
using System;
using System.Collections.Generic;

namespace DalraRel.Components
{
    public class ATAPeriod
    {
        public enum Period
        {
            Fast,
            Full,
            Slow,
        }

        private Period _periodType;               
        public Period PeriodType
        {
            get
            {
                return _periodType;
            }
            set
            {
                _periodType = value;
            }
        }

        private int _slowPeriod;
        public int SlowPeriod
        {
            get
            {
                return _slowPeriod;
            }
            set
            {
                _slowPeriod = value;
            }
        }

        private List<int> _peaks = new List<int>();

        public ATAPeriod()
        {
            _periodType = Period.Fast;
            _slowPeriod = 0;            
        }

        public ATAPeriod(Period PeriodType)
        {
            _periodType = PeriodType;
            switch (_periodType)
            {
                case Period.Fast:
                    _slowPeriod = 0;
                    break;
                case Period.Full:
                    _slowPeriod = 1;
                    break;
                case Period.Slow:
                    _slowPeriod = 3;
                    break;
            }
        }

        /// <summary>
        /// Any value other than 0 or 1, including a negative one, selects Slow, and SlowPeriod
        /// keeps the number exactly as given.
        /// </summary>
        public ATAPeriod(int SlowPeriod)
        {
            if (SlowPeriod == 0)
            {
                _periodType = Period.Fast;
            }
            else if (SlowPeriod == 1)
            {
                _periodType = Period.Full;
            }
            else
            {
                _periodType = Period.Slow;
            }
            _slowPeriod = SlowPeriod;
        }

        public void SetPeak(int Bar)
        {
            _peaks.Add(Bar);
        }

        public int GetPeriod()
        {
            if (_peaks.Count < 2)
            {
                return 0;
            }

            if (_peaks.Count == 2 && _periodType == Period.Full)
            {
                return 0;
            }

            // A SlowPeriod of 3 needs at least 7 peaks, because 6 consecutive gaps are summed
            // below.
            if (_peaks.Count < _slowPeriod*2+1 && _periodType == Period.Slow)
            {
                return 0;
            }

            // Sorting in place lets peaks arrive out of order and makes the last index the latest
            // peak.
            _peaks.Sort();

            int i = _peaks.Count-1;
            if (_periodType == Period.Fast)
            {
                // Fast doubles the newest gap, so peaks 10 and 25 give 30.
                return (_peaks[i] - _peaks[i-1])*2;
            }

            int sum = 0;
            for (int j = 0; j < _slowPeriod*2; j++)
            {
                sum += _peaks[i-j] - _peaks[i-1-j];               
            }
            // The summed gaps add up to the span covered by 2*SlowPeriod gaps, so dividing by
            // SlowPeriod gives twice the mean gap, rounded by adding 0.5. Peaks 0, 10, ..., 60
            // with SlowPeriod 3 give 60/3 = 20.
            return (int)(((double)sum)/_slowPeriod + 0.5);
        }
    }
}
