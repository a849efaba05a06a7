using System;
using System.Windows.Forms;

namespace RalvaLiaPro
{
	public partial class MainForm
	{
		// Home (nav bar, View menu, and at start when ShowHomePage is set): the workspace's home
		// page window, made when there is none (CreateHomePageWindow makes it this way too).
		private void btnHome_Click(object sender, EventArgs e)
		{
			Form home = Array.Find(MdiChildren, f => f is HomeForm);
			if (home == null)
			{
				home = new HomeForm();
				home.MdiParent = this;
				home.Show();
			}
			else
				home.Activate();
		}

		// Bring All to Front of the Charts and of the Quotes dropdown.
		private void mniChartFront_Click(object sender, EventArgs e)
		{
			foreach (Form f in MdiChildren)
				if (sender == mniChartFront ? f is ChartForm : f is QuotesForm)
					f.BringToFront();
		}

		// New quotes window; it reports itself to the Quotes dropdown (IItemTracker).
		private void mniNewQuote_Click(object sender, EventArgs e)
		{
			QuotesForm quotesForm = new QuotesForm();
			quotesForm.MdiParent = this;
			quotesForm.Show();
		}
	}
}
