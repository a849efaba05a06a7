using System;
using System.Reflection;
using RalvaLiaPro;
using Xunit;

namespace RalvaLia.Tests
{
	public class TamperWatchdogTests
	{
		// The main window's watchdog acts once the executor's TNP is below its own minimum.
		[Fact]
		public void ExecutorTnpSatisfiesTheWatchdogUntilALowerValueIsSet()
		{
			PropertyInfo min = typeof(MainForm).GetProperty("_secureCodeMin", BindingFlags.NonPublic | BindingFlags.Static);
			TradingSystemExecutor executor = new TradingSystemExecutor();
			executor.TNP = executor.TNP;
			Assert.False(executor.TNP < (double)min.GetValue(null));
			executor.TNP = DateTime.Now.ToOADate();
			Assert.True(executor.TNP < (double)min.GetValue(null));
		}
	}
}
