namespace RalvaLia
{
	/// <summary>
	/// The base of every strategy: the bars it runs on.
	/// </summary>
	public class WealthScript
	{
		public Bars Bars { get; set; }
	}
}
