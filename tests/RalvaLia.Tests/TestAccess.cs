using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RalvaLiaPro;
using Xunit;

namespace RalvaLia.Tests
{
	/// <summary>
	/// Shared by the tests: the program's private fields, its first main window and that window's
	/// thread (in the program's domain), the controls of a window, and waiting for a state.
	/// </summary>
	static class TestAccess
	{
		// the field of o, or MainForm's static field when o is null
		internal static T Get<T>(object o, string field)
		{
			return (T)(o?.GetType() ?? typeof(MainForm)).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(o);
		}

		internal static MainForm Main { get { return MainModule.Instance.FirstMainForm; } }

		internal static object Ui(Func<object> f) { return Main.Invoke(f); }

		internal static IEnumerable<Control> All(Control c) { return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x))); }

		// closes the windows of f but the home window, their unsaved changes dropped without the question
		internal static void CloseWindows(MainForm f)
		{
			foreach (Form c in f.MdiChildren.Where(c => !(c is HomeForm)))
			{
				if (c is ChartForm cf)
					cf.NeedSave = false;
				c.Close();
			}
		}

		// runs the call under a culture whose decimal separator is a comma
		internal static void UnderCommaCulture(Action call)
		{
			CultureInfo saved = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				call();
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = saved;
			}
		}

		// waits up to 30 seconds for done
		internal static void WaitFor(Func<bool> done)
		{
			for (DateTime end = DateTime.Now.AddSeconds(30); !done(); Thread.Sleep(100))
				Assert.True(DateTime.Now < end, "timed out");
		}
	}
}
