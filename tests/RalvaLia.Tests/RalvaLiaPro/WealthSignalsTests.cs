using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RalvaLiaPro;
using Xunit;
using static RalvaLia.Tests.TestAccess;

namespace RalvaLia.Tests
{
	/// <summary>
	/// The WealthSignals Trader window (P18) driven as a user drives it, in the program's domain
	/// (made there through ProgramRun.Ui): each step on the main window's thread, each dialog
	/// answered as it shows up.
	/// </summary>
	public class SignalsRun : MarshalByRefObject
	{
		static ListView Orders() { return OrdersAlertsForm.Instance.Controls.OfType<ListView>().Single(); }

		// a new window from the Tools menu, for a user who has not accepted the terms yet
		public void Open()
		{
			Ui(() =>
			{
				WealthSignalsForm.Instance?.Close();
				MainModule.Instance.Settings.Set("WealthSignalsShowedLegalDisclaimer", false);
				Get<ToolStripMenuItem>(Main, "mniWealthSignals").PerformClick();
				return null;
			});
		}

		// presses the window's button and answers the dialogs it opens: the terms (accepted or
		// declined), the log in (name, password), the account (name), a message (closed); returns
		// their titles and messages, and the error if the button's handler failed
		public string Press(string button, bool accept = true, string name = null, string password = null)
		{
			bool done = false;
			List<string> seen = new List<string>();
			List<Form> answered = new List<Form>();	// Mono: a dialog shown again keeps its last DialogResult
			Main.BeginInvoke(new Action(() =>
			{
				try { Get<ToolStripButton>(WealthSignalsForm.Instance, button).PerformClick(); }
				catch (Exception e) { seen.Add(e.Message); }
				done = true;
			}));
			for (int i = 0; !done; i++, Thread.Sleep(100))
			{
				if (i == 300)
					throw new TimeoutException(string.Join("|", seen));
				Ui(() =>
				{
					Form m = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && x.Visible && !answered.Contains(x));
					if (m == null)
						return null;
					if (m is WealthSignalsLoginForm)
					{
						Get<TextBox>(m, "txtUserName").Text = name;
						Get<TextBox>(m, "txtPassword").Text = password;
					}
					if (m is StrategyAccountForm)
						((StrategyAccountForm)m).AccountNumber = name;
					answered.Add(m);
					seen.Add(m.GetType().Name == "MessageBoxForm" ? Get<string>(m, "msgbox_text") : m.Text);
					if (m.AcceptButton == null)
						m.Close();
					else
						(accept ? m.AcceptButton : m.CancelButton).PerformClick();
					return null;
				});
			}
			return string.Join("|", seen);
		}

		// the signals' rows, "group: cells" with cells joined by '|'
		public string[] Rows()
		{
			return (string[])Ui(() => Get<ListView>(WealthSignalsForm.Instance, "lvSignals").Items.Cast<ListViewItem>()
				.Select(i => i.Group.Header + ": " + string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray());
		}

		public void Select(int row)
		{
			Ui(() =>
			{
				ListView list = Get<ListView>(WealthSignalsForm.Instance, "lvSignals");
				list.SelectedIndices.Clear();
				return list.Items[row].Selected = true;
			});
		}

		// the signals, logged-in and button texts
		public string State()
		{
			return (string)Ui(() => string.Join("|", Get<StatusStrip>(WealthSignalsForm.Instance, "status").Items.Cast<ToolStripItem>().Take(2)
				.Select(i => i.Text)) + "|" + Get<ToolStripButton>(WealthSignalsForm.Instance, "btnLogin").Text);
		}

		// the Orders window's rows of all accounts after its Place button is pressed on the orders
		// of the account (none: not pressed): status, account, action, symbol, type, strategy
		public string[] Orders(string place)
		{
			Ui(() =>
			{
				OrdersAlertsForm.Instance.Controls.OfType<ToolStrip>().SelectMany(t => t.Items.OfType<ToolStripComboBox>()).Single().SelectedIndex = 0;
				if (place != null)
				{
					foreach (ListViewItem i in Orders().Items)
						i.Selected = i.SubItems[2].Text == place;
					OrdersAlertsForm.Instance.Controls.OfType<ToolStrip>().SelectMany(t => t.Items.Cast<ToolStripItem>()).Single(b => b.Text == "Place").PerformClick();
				}
				return null;
			});
			return (string[])Ui(() => Orders().Items.Cast<ListViewItem>().Select(i => string.Join("|", new[] { 1, 2, 3, 5, 6, 13 }.Select(c => i.SubItems[c].Text))).ToArray());
		}
	}

	public class WealthSignalsTests : IClassFixture<ProgramFixture>
	{
		readonly SignalsRun steps;

		public WealthSignalsTests(ProgramFixture program)
		{
			steps = (SignalsRun)program.Run.Ui(f => new SignalsRun());
		}

		[Fact]
		public void P18_TheSignalsOfSubscribedSystemsBecomeOrdersOfTheAccountAssociated()
		{
			Service.Stub("user?name=wsjob&password=pw");
			Service.Stub("subscribe?user=wsjob&system=New%20Idea&symbols=IBM&status=UnderReview");
			Service.Stub("subscribe?user=wsjob&system=Trend%20Rider&symbols=AA,GE&status=");
			steps.Open();
			Assert.Equal("WealthSignals Legal Information|WealthSignals Log In", steps.Press("btnLogin", true, "wsjob", "pw"));
			Assert.Equal("3 Signals Downloaded|Logged In|Logged into WealthSignals", steps.State());
			string[] rows = steps.Rows();
			Assert.Equal("New Idea: Under Review", rows[0]);
			Assert.Equal(new[] { "New Idea: IBM", "Trend Rider: AA", "Trend Rider: GE" }, rows.Skip(1).Select(r => r.Split(':')[0] + ": " + r.Split('|')[1]));
			Assert.All(rows.Skip(1), r => Assert.Matches(@": (Buy|Sell)\|\w+\|[\d,]+\|Limit\|[\d,]+\.\d\d\|\|\d", r));
			// Trend Rider's orders go to the paper account; New Idea keeps none
			steps.Select(2);
			Assert.Equal("Associate Account", steps.Press("btnAssociate", true, "Paper Account"));
			Assert.Equal(new[] { "", "Paper Account", "Paper Account" }, steps.Rows().Skip(1).Select(r => r.Split('|')[5]));
			steps.Press("btnSelectAll");
			Assert.Equal("", steps.Press("btnStageOrders"));
			Assert.Equal(new[] { "Staged||IBM|New Idea", "Staged|Paper Account|AA|Trend Rider", "Staged|Paper Account|GE|Trend Rider" },
				steps.Orders(null).Select(r => string.Join("|", r.Split('|').Where((c, i) => i != 2 && i != 4))));
			string[] orders = steps.Orders("Paper Account");
			Assert.StartsWith("Staged|", orders[0]);
			// the signal's side follows the day's bars: a buy is placed, a sell of shares the account does not hold is rejected
			Assert.All(orders.Skip(1), r => Assert.Matches(@"^((Active|FullyExecuted)\|Paper Account\|Buy|Rejected\|Paper Account\|Sell)\|\w+\|Limit\|Trend Rider$", r));
		}

		[Fact]
		public void TheTermsAreAskedUntilAcceptedAWrongPasswordIsRefusedAndNoSubscriptionListsNoSystems()
		{
			Service.Stub("user?name=wsnone&password=pw");
			steps.Open();
			Assert.Equal("WealthSignals Legal Information", steps.Press("btnLogin", false));
			Assert.Equal("WealthSignals Legal Information|WealthSignals Log In|Login failed: LoginFailed", steps.Press("btnLogin", true, "wsnone", "wrong"));
			Assert.Equal("0 Signals|Not Logged in|Log in to WealthSignals", steps.State());
			Assert.Equal("WealthSignals Log In", steps.Press("btnLogin", true, "wsnone", "pw"));
			Assert.Equal("0 Signals Downloaded|Logged In|Logged into WealthSignals", steps.State());
			Assert.Empty(steps.Rows());
		}
	}
}
