/*
 * Composes the plug-in service with MEF the way the host does and checks how LaunchApplication
 * uses the program path stored in the machine registry. The test class stands in for the view
 * locator and the logger and records opened views and logged errors in lists. An existing path
 * marks the program installed and opens no view. A missing path marks it not installed, opens the
 * browser view at the configured info address and logs one error.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Dratefen.ATP.Modules.Commons.Abstractions;
using Dratefen.ATP.Modules.Commons.BusinessObjects;
using Dratefen.ATP.Modules.RalvaLiaPro.Services;
using Microsoft.Win32;
using Tellevex.Kali.Common.Abstractions;
using Xunit;

namespace RalvaLia.Tests
{
	public class RalvaLiaProServiceTests : IViewLocator, ILogger
	{
		const string Key = @"SOFTWARE\Dratefen Investments\RalvaLiaPro";
		readonly List<string> _views = new List<string>();
		readonly List<string> _errors = new List<string>();

		/// <summary>
		/// Each view is recorded as its name and the context's URL, the form the assertion
		/// compares.
		/// </summary>
		public void AddViewEx(string viewName, Context context, bool activate, object owner) { _views.Add(viewName + " " + context.Url); }
		public void Error(string message) { _errors.Add(message); }

		// composes the plug-in the way the shell does
		RalvaLiaProService Compose()
		{
			CompositionContainer container = new CompositionContainer(new AssemblyCatalog(typeof(RalvaLiaProService).Assembly));
			container.ComposeExportedValue(new UserConfiguration { RalvaLiaProInfoUrl = "https://info.invalid/ralvalia" });
			container.ComposeExportedValue<ILogger>(this);
			container.ComposeExportedValue<IViewLocator>(this);
			return (RalvaLiaProService)container.GetExportedValue<IRalvaLiaProService>();
		}

		[Fact]
		public void LaunchesTheProgramNamedInTheRegistryElseShowsTheInfoPage()
		{
			RalvaLiaProService service = Compose();
			try
			{
				Registry.LocalMachine.CreateSubKey(Key).SetValue("WLPLOCATION", "/bin/true");
				service.LaunchApplication();
				Assert.True(service.Model.IsInstalled);
				Assert.Equal("/bin/true", service.Model.WLPExecutablePath);
				Assert.Empty(_views);

				Registry.LocalMachine.CreateSubKey(Key).SetValue("WLPLOCATION", "/nonexistent/RalvaLiaPro.exe");
				service.LaunchApplication();
				Assert.False(service.Model.IsInstalled);
				Assert.Equal(new[] { "Dratefen.ATP.Modules.ComplexBrowser https://info.invalid/ralvalia" }, _views);
				Assert.Single(_errors);
			}
			finally
			{
				// The key is removed even when an assertion fails, and passing false keeps a
				// missing key from throwing.
				Registry.LocalMachine.DeleteSubKeyTree(Key, false);
			}
		}
	}
}
