namespace RalvaLia.DataProviders
{
	// The brokerage's order fields. TradeRequest and OrderExtensions parse Order's TradeType,
	// TIF and Route strings into them by name.

	public enum ActionOptions
	{
		Buy,
		Short,
		Sell,
		Cover
	}

	public enum AcctTypeOptions
	{
		Cash,
		Margin
	}

	public enum TIFOptions
	{
		Day,
		GTC
	}

	public enum OrderTypeOptions
	{
		Market,
		Limit,
		Stop,
		TrailStopLossDollar,
		TrailStopLossPercent
	}

	public enum RouteOptions
	{
		Auto
	}
}
