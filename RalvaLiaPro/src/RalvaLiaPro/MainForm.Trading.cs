using System;
using System.Linq;

namespace RalvaLiaPro
{
	public partial class MainForm
	{
		// Accounts (nav bar) and Tools, Accounts & Positions: one window per main window
		private void btnAcctsPositions_Click(object sender, EventArgs e)
		{
			AccountsPositionsForm f = MdiChildren.OfType<AccountsPositionsForm>().FirstOrDefault();
			if (f == null)
			{
				f = new AccountsPositionsForm();
				f.MdiParent = this;
				f.Show();
			}
			f.Activate();
		}

		// Trade (nav bar), View, Trade Ticket and the tool bar button show or hide the trade ticket;
		// its own close button hides it
		private void TradeTicketToggle_Click(object sender, EventArgs e)
		{
			bool show = sender != btnCloseTradeTicket && !pnlTrade.Visible;
			DisplayTradeTicket(show);
			MainModule.Instance.Settings.Set("ShowTradeTicket", show);
		}
	}
}
