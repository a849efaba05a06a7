using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace RalvaLia
{
	/// <summary>
	/// One walk-forward window: the in-sample span the parameters are optimized on, the
	/// out-of-sample span they are then run on, and the results of both. The "Current" window has
	/// no out-of-sample span.
	/// </summary>
	public partial class WFODateRange
	{
		public WFODateRange()
		{
			BestParameterValues = new List<double>();
		}

		public bool IsCurrent { get; set; }
		public DateTime InSampleStartDate { get; set; }
		public DateTime InSampleEndDate { get; set; }
		public DateTime OutOfSampleStartDate { get; set; }
		public DateTime OutOfSampleEndDate { get; set; }

		/// <summary>
		/// The number of dates in the in-sample span.
		/// </summary>
		public int InSampleWindowSize { get; set; }

		public OptimizationResult InSampleResult { get; set; }
		public OptimizationResult OutOfSampleResult { get; set; }
		public List<double> BestParameterValues { get; set; }

		/// <summary>
		/// The out-of-sample profit per year as a fraction of the in-sample profit per year; NaN
		/// when a result is missing or the in-sample profit is zero.
		/// </summary>
		public double WFOEfficiency
		{
			get
			{
				if (InSampleResult == null || OutOfSampleResult == null || InSampleResult.AverageProfitAcrossTotalTimeSpan == 0)
					return double.NaN;
				return OutOfSampleResult.AverageProfitAcrossTotalTimeSpan / InSampleResult.AverageProfitAcrossTotalTimeSpan;
			}
		}
	}

	/// <summary>
	/// Cuts a list of dates into walk-forward windows.
	/// </summary>
	public static partial class WFODateRangeCreator
	{
		/// <summary>
		/// Makes intervals windows of equal size, each an in-sample span followed by an
		/// out-of-sample span of outOfSamplePercent of the window. Each window starts one
		/// out-of-sample span after the previous one, so the out-of-sample spans follow each other
		/// up to the last date. Example: 1000 dates, 5 intervals and 40% give windows of 388 dates,
		/// 235 in sample and 153 out of sample.
		/// </summary>
		public static WFOResultList CalculateDateRange(List<DateTime> dates, int intervals, double outOfSamplePercent)
		{
			if (intervals < 1)
				throw new ArgumentException("At least one interval is needed for a Walk-Forward Optimization.");
			if (outOfSamplePercent <= 0 || outOfSamplePercent >= 100)
				throw new ArgumentException("The out-of-sample size must be between 0 and 100 percent.");
			int count = dates.Count;
			double window = count / (1 + (intervals - 1) * outOfSamplePercent / 100);
			int outOfSample = (int)(window * outOfSamplePercent / 100);
			int inSample = count - intervals * outOfSample;
			if (outOfSample < 1 || inSample < 1)
				throw new ArgumentException("There are not enough bars (" + count + ") to create " + intervals + " Walk-Forward intervals.");

			WFOResultList list = new WFOResultList();
			for (int i = 0; i < intervals; i++)
			{
				int start = i * outOfSample;
				WFODateRange range = new WFODateRange();
				range.InSampleWindowSize = inSample;
				range.InSampleStartDate = dates[start];
				range.InSampleEndDate = dates[start + inSample - 1];
				range.OutOfSampleStartDate = dates[start + inSample];
				range.OutOfSampleEndDate = dates[start + inSample + outOfSample - 1];
				list.Results.Add(range);
			}
			return list;
		}
	}

	/// <summary>
	/// The windows of a walk-forward optimization and what produced them, saved as XML.
	/// </summary>
	public partial class WFOResultList
	{
		public WFOResultList()
		{
			Results = new List<WFODateRange>();
		}

		public List<WFODateRange> Results { get; set; }
		public WFODateRange CurrentResult { get; set; }
		public string StrategyID { get; set; }
		public string OptimizationMethod { get; set; }
		public string Scorecard { get; set; }
		public string DatasetName { get; set; }
		public bool UsedExpandingWindow { get; set; }

		[XmlIgnore]
		public BarDataRange DataRange { get; set; }

		/// <summary>
		/// DataRange as its text, for the file.
		/// </summary>
		[XmlElement("DataRange")]
		public string DataRangeText
		{
			get { return DataRange == null ? null : DataRange.ToString(); }
			set { DataRange = string.IsNullOrEmpty(value) ? null : BarDataRange.Parse(value); }
		}

		public void SaveToFile(string fileName)
		{
			using (StreamWriter w = new StreamWriter(fileName))
				new XmlSerializer(typeof(WFOResultList)).Serialize(w, this);
		}

		public static WFOResultList LoadFromFile(string fileName)
		{
			using (StreamReader r = new StreamReader(fileName))
				return (WFOResultList)new XmlSerializer(typeof(WFOResultList)).Deserialize(r);
		}
	}
}
