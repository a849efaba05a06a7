using System;

namespace RalvaLia.DataProviders
{
	/// <summary>
	/// Company fundamentals from the research service; only its number format is in use.
	/// </summary>
	public static class DratefenWSODFundamentalProvider
	{
		/// <summary>
		/// Two decimals, large amounts in millions or billions: 2500000000 gives "2.50B".
		/// </summary>
		public static string FormatValue(string itemName, double value)
		{
			if (Math.Abs(value) >= 1e9)
				return (value / 1e9).ToString("N2") + "B";
			if (Math.Abs(value) >= 1e6)
				return (value / 1e6).ToString("N2") + "M";
			return value.ToString("N2");
		}
	}
}
