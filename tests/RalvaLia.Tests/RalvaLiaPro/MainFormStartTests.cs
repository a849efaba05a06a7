using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ControlLibrary;
using RalvaLiaPro;
using Xunit;
using static RalvaLia.Tests.TestAccess;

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

		// runs f on the first main window's thread, as the window's own code runs (f: a lambda that
		// captures nothing, so it can cross into the program's domain)
		public object Ui(Func<MainForm, object> f)
		{
			MainForm form = MainModule.Instance.FirstMainForm;
			return form.Invoke(new Func<object>(() => f(form)));
		}

		// the same without waiting, for a step that opens a modal window (its error is one of the errors)
		public void Post(Action<MainForm> f)
		{
			MainForm form = MainModule.Instance.FirstMainForm;
			form.BeginInvoke(new Action(() =>
			{
				try { f(form); }
				catch (Exception e) { _errors.Add(e.ToString()); }
			}));
		}

		public void Close()
		{
			MainForm form = MainModule.Instance == null ? null : MainModule.Instance.FirstMainForm;
			if (form != null && form.IsHandleCreated)
				form.Invoke(new Action(() =>
				{
					foreach (ChartForm c in form.MdiChildren.OfType<ChartForm>())
						c.NeedSave = false;	// closed without the question
					form.Close();
				}));
		}
	}

	/// <summary>
	/// The program started as a new user starts it (its data folder seeded afresh), for one test
	/// or a test class (IClassFixture); Run drives it, Loaded is what AfterLoad saw.
	/// </summary>
	public class ProgramFixture : IDisposable
	{
		readonly string _config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
		readonly string _home;
		readonly bool _keep;
		readonly AppDomain _domain;
		readonly Thread _main;
		public readonly ProgramRun Run;
		public readonly string[] Loaded;

		public ProgramFixture() : this(null)
		{
		}

		// home: a data folder kept after the run, so that a later run starts on what this one saved
		internal ProgramFixture(string home)
		{
			_keep = home != null;
			_home = home ?? Path.Combine(Path.GetTempPath(), "ralvalia-" + Guid.NewGuid().ToString("N"));
			// Mono trusts the stand-in's CA from the config folder's .mono: the new folder gets a copy
			string mono = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono");
			if (Directory.Exists(mono))
				foreach (string file in Directory.GetFiles(mono, "*", SearchOption.AllDirectories))
				{
					string copy = Path.Combine(_home, file.Substring(Path.GetDirectoryName(mono).Length + 1));
					Directory.CreateDirectory(Path.GetDirectoryName(copy));
					File.Copy(file, copy, true);
				}
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _home);
			string bin = Path.GetDirectoryName(typeof(MainModule).Assembly.Location);
			AppDomainSetup setup = new AppDomainSetup { ApplicationBase = bin, ConfigurationFile = Path.Combine(bin, "RalvaLiaPro.exe.config") };
			_domain = AppDomain.CreateDomain("RalvaLiaPro", null, setup);
			try
			{
				Run = (ProgramRun)_domain.CreateInstanceAndUnwrap(typeof(ProgramRun).Assembly.FullName, typeof(ProgramRun).FullName);
				// a background thread, so that a program left hanging by a failed test cannot keep the run alive
				_main = new Thread(() => Run.Main(Path.Combine(bin, "RalvaLiaPro.exe"))) { IsBackground = true };
				_main.Start();
				Loaded = Run.AfterLoad();
			}
			catch
			{
				Dispose();
				throw;
			}
		}

		public bool Ended(int ms)
		{
			return _main.Join(ms);
		}

		// first in the program started as a new user's, File > Exit, then next in the program
		// started again on the data folder the first kept: what each returned
		internal static string[] NextStart(Func<ProgramRun, string> first, Func<ProgramRun, string> next)
		{
			string home = Path.Combine(Path.GetTempPath(), "ralvalia-" + Guid.NewGuid().ToString("N"));
			try
			{
				string before;
				using (ProgramFixture one = new ProgramFixture(home))
				{
					before = first(one.Run);
					one.Run.Post(f => Get<ToolStripItem>(f, "mniExit").PerformClick());
					Assert.True(one.Ended(30000));
				}
				using (ProgramFixture two = new ProgramFixture(home))
					return new[] { before, next(two.Run) };
			}
			finally
			{
				Directory.Delete(home, true);
			}
		}

		public void Dispose()
		{
			bool ended = _main == null;
			try
			{
				if (_main != null)
				{
					Run.Close();
					Assert.True(ended = _main.Join(60000));
				}
			}
			finally
			{
				// unloading a domain whose program still runs hangs under Mono
				if (ended)
					AppDomain.Unload(_domain);
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _config);
				if (!_keep && Directory.Exists(_home))
					Directory.Delete(_home, true);
			}
		}
	}

	public class MainFormStartTests
	{
		[Fact]
		public void ProgramStartsWithTheShippedDataSetsInTheDataTree()
		{
			// a new user: the program data is seeded from the Data folder beside the program
			string[] loaded;
			using (ProgramFixture program = new ProgramFixture())
				loaded = program.Loaded;
			Assert.Equal("", loaded[0]);
			Assert.Equal("Dow 30,Market Indexes", loaded[1]);
			Assert.Contains("AA", loaded[2].Split(','));
			// the provider's workspace items are added at the end of Load
			Assert.Contains("&Trading Workspace", loaded[3].Split(','));
		}

		// each View item's check and whether its bar shows (the navigation bar's icons: its Home
		// button shows its image)
		static string View(MainForm f)
		{
			string[] bars = { "mniViewNavBar", "toolbarNav", "mniViewToolbar", "toolbar", "mniViewDataPanel", "pnlTree", "mniViewDrawingBar", "toolbarDrawing", "mniViewStatusBar", "status" };
			return string.Join(" ", Enumerable.Range(0, 5).Select(i => Get<ToolStripMenuItem>(f, bars[2 * i]).Checked + "/" + Get<Control>(f, bars[2 * i + 1]).Visible)) + " " +
				Get<ToolStripMenuItem>(f, "mniNavIcons").Checked + "/" + Get<ToolStripItem>(f, "btnHome").DisplayStyle;
		}

		[Fact]
		public void ViewItemsHideTheirBarsAndTheNextStartShowsTheSame()
		{
			string[] r = ProgramFixture.NextStart(run => (string)run.Ui(f =>
			{
				string shown = View(f);
				foreach (ToolStripItem item in Get<ToolStripMenuItem>(f, "mniView").DropDownItems.OfType<ToolStripMenuItem>().Skip(1).Take(6))
					item.PerformClick();
				return shown + " | " + View(f);
			}), run => (string)run.Ui(View));
			Assert.Equal("True/True True/True True/True True/True True/True False/Text | False/False False/False False/False False/False False/False True/ImageAndText", r[0]);
			Assert.Equal(r[0].Split('|')[1].Trim(), r[1]);
		}
	}
}
