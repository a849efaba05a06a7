namespace RalvaLia.Commissions
{
	/// <summary>
	/// A commission schedule: what the broker charges for a trade. Schedules are plug-ins that
	/// derive from this class.
	/// </summary>
	public abstract partial class Commission
	{
		public abstract string FriendlyName { get; }
		public abstract double Calculate(TradeType tradeType, OrderType orderType, double price, double shares);
	}
}
