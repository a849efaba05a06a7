namespace RalvaLia
{
	/// <summary>
	/// The time unit of one bar. Intraday is another name for Minute.
	/// </summary>
	public enum BarScale
	{
		Tick,
		Second,
		Minute,
		Intraday = Minute,
		Daily,
		Weekly,
		Monthly
	}
}
