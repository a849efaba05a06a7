namespace RalvaLia.Commissions
{
	/// <summary>
	/// A commission schedule: what the broker charges for a trade. The namespace is the one the main
	/// window imports; no schedule is applied by the program.
	/// </summary>
	public abstract partial class Commission
	{
	}
}
