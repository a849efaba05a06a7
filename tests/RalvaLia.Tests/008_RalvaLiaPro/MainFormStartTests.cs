using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ControlLibrary;
using RalvaLiaPro;
using Xunit;

namespace RalvaLia.Tests
{
	/// <summary>
	/// The program run in an application domain of its own, as the exe with its config file:
	/// Main runs on one thread, the test reads the first main window through the others.
	/// </summary>
	public class ProgramRun : MarshalByRefObject
	{
		readonly List<string> _errors = new List<string>();
		readonly ManualResetEvent _idle = new ManualResetEvent(false);

		public void Main(string exe)
		{
			Application.ThreadException += (s, e) => _errors.Add(e.Exception.ToString());
			// the message loop idles first once the main window is shown, its Load done
			Application.Idle += (s, e) => _idle.Set();
			AppDomain.CurrentDomain.ExecuteAssembly(exe);
		}

		// the errors, the data sets, the symbols of the first one, and the Workspaces menu
		public string[] AfterLoad()
		{
			Assert.True(_idle.WaitOne(60000));
			MainForm form = MainModule.Instance.FirstMainForm;
			return (string[])form.Invoke(new Func<string[]>(() =>
			{
				DataSourceTreeView tree = All(form).OfType<DataSourceTreeView>().Single();
				ToolStripMenuItem workspaces = form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(m => m.Text == "Wor&kspaces");
				return new[] { string.Join("\n", _errors), string.Join(",", tree.Nodes.Cast<TreeNode>().Select(n => n.Text)),
					string.Join(",", tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text)), string.Join(",", workspaces.DropDownItems.Cast<ToolStripItem>().Select(m => m.Text)) };
			}));
		}

		public void Close()
		{
			MainForm form = MainModule.Instance == null ? null : MainModule.Instance.FirstMainForm;
			if (form != null && form.IsHandleCreated)
				form.Invoke(new Action(form.Close));
		}

		static IEnumerable<Control> All(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				yield return c;
				foreach (Control child in All(c))
					yield return child;
			}
		}
	}

	public class MainFormStartTests
	{
		[Fact]
		public void ProgramStartsWithTheShippedDataSetsInTheDataTree()
		{
			// a new user: the program data is seeded from the Data folder beside the program
			string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			string home = Path.Combine(Path.GetTempPath(), "ralvalia-p1-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
			string bin = Path.GetDirectoryName(typeof(MainModule).Assembly.Location);
			AppDomainSetup setup = new AppDomainSetup { ApplicationBase = bin, ConfigurationFile = Path.Combine(bin, "RalvaLiaPro.exe.config") };
			AppDomain domain = AppDomain.CreateDomain("RalvaLiaPro", null, setup);
			try
			{
				ProgramRun run = (ProgramRun)domain.CreateInstanceAndUnwrap(typeof(ProgramRun).Assembly.FullName, typeof(ProgramRun).FullName);
				Thread main = new Thread(() => run.Main(Path.Combine(bin, "RalvaLiaPro.exe")));
				main.Start();
				string[] loaded;
				try
				{
					loaded = run.AfterLoad();
				}
				finally
				{
					run.Close();
					Assert.True(main.Join(60000));
				}
				Assert.Equal("", loaded[0]);
				Assert.Equal("Dow 30,Market Indexes", loaded[1]);
				Assert.Contains("AA", loaded[2].Split(','));
				// the provider's workspace items are added at the end of Load
				Assert.Contains("&Trading Workspace", loaded[3].Split(','));
			}
			finally
			{
				AppDomain.Unload(domain);
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
				if (Directory.Exists(home))
					Directory.Delete(home, true);
			}
		}
	}
}
