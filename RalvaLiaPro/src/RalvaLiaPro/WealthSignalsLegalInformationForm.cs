/*
 * Builds a fixed-size dialog around the read-only, scrolling Terms text, with Accept and Decline
 * buttons.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalvaLiaPro
{
	/// <summary>
	/// The terms of using WealthSignals, shown before the first log in: OK accepts them, Cancel
	/// declines.
	/// </summary>
	public partial class WealthSignalsLegalInformationForm : Form
	{
		/// <summary>
		/// The last paragraph names the Accept and Decline buttons, so renaming those buttons means
		/// editing this text too.
		/// </summary>
		private static readonly string Terms =
			"WealthSignals are the trading signals of strategies published by their authors. They are not investment advice, " +
			"and no signal is a recommendation to buy or sell a security. Past or simulated results of a strategy do not " +
			"guarantee future results. You alone decide which orders to stage or place, and you bear the risk of every trade." +
			Environment.NewLine + Environment.NewLine + "Click Accept to agree to these terms, or Decline to return without logging in.";

		public WealthSignalsLegalInformationForm()
		{
			Text = "WealthSignals Legal Information";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 230);
			TextBox txtTerms = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Text = Terms,
				Location = new Point(10, 10), Size = new Size(400, 170) };
			Button btnAccept = new Button { Text = "Accept", DialogResult = DialogResult.OK, Location = new Point(254, 192) };
			Button btnDecline = new Button { Text = "Decline", DialogResult = DialogResult.Cancel, Location = new Point(335, 192) };
			Controls.AddRange(new Control[] { txtTerms, btnAccept, btnDecline });
			// Enter triggers Accept and Escape triggers Decline. Closing the window by its frame
			// also yields Cancel.
			AcceptButton = btnAccept;
			CancelButton = btnDecline;
		}
	}
}
