namespace RalvaLia
{
	/// <summary>
	/// The simple moving average of the closes over Period bars; the bars before the first full
	/// period have no value (NaN).
	/// </summary>
	public class SMAHelper : IndicatorHelper
	{
		private const int Period = 20;

		public override string FriendlyName
		{
			get { return "SMA (Simple Moving Average)"; }
		}

		public override DataSeries CreateSeries(Bars bars)
		{
			DataSeries sma = new DataSeries("SMA(Close," + Period + ")");
			double sum = 0;
			for (int bar = 0; bar < bars.Count; bar++)
			{
				sum += bars.Close[bar];
				if (bar >= Period)
					sum -= bars.Close[bar - Period];
				sma.Add(bar >= Period - 1 ? sum / Period : double.NaN);
			}
			return sma;
		}
	}
}
