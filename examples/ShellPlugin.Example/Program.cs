using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Dratefen.ATP.Modules.Commons.Abstractions;
using Dratefen.ATP.Modules.Commons.BusinessObjects;
using Dratefen.ATP.Modules.RalvaLiaPro.Services;
using Microsoft.Win32;
using Tellevex.Kali.Common.Abstractions;

// Plays the shell's part: composes the RalvaLiaPro plug-in with MEF and asks it to launch the
// program, first with the registry naming the program given as argument, then with it naming none.
class Program : IViewLocator, ILogger
{
	public void AddViewEx(string viewName, Context context, bool activate, object owner) { Console.WriteLine("shell shows view {0} at {1}", viewName, context.Url); }
	public void Error(string message) { Console.WriteLine("shell log: " + message); }

	static void Main(string[] args)
	{
		Program shell = new Program();
		CompositionContainer container = new CompositionContainer(new AssemblyCatalog(typeof(RalvaLiaProService).Assembly));
		container.ComposeExportedValue(new UserConfiguration { RalvaLiaProInfoUrl = "https://info.invalid/ralvalia-pro" });
		container.ComposeExportedValue<ILogger>(shell);
		container.ComposeExportedValue<IViewLocator>(shell);
		RalvaLiaProService service = (RalvaLiaProService)container.GetExportedValue<IRalvaLiaProService>();

		RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Dratefen Investments\RalvaLiaPro");
		foreach (string path in new[] { System.IO.Path.GetFullPath(args[0]), "" })
		{
			key.SetValue("WLPLOCATION", path);
			service.LaunchApplication();
			Console.WriteLine("WLPLOCATION '{0}': installed {1}, started {2}", path, service.Model.IsInstalled, service.Model.WLPExecutablePath);
		}
		key.DeleteValue("WLPLOCATION");
	}
}
