/*
 * Builds a fixed-size dialog with a caption, a drop-down of MainModule's account numbers, and OK
 * and Cancel buttons. The caller sets the strategy name and the current account, shows the dialog,
 * and reads AccountNumber back after OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RalvaLiaPro
{
	/// <summary>
	/// Picks the account a signal strategy's orders go to.
	/// </summary>
	public partial class StrategyAccountForm : Form
	{
		private Label lblStrategy;
		private ComboBox cmbAccount;

		public StrategyAccountForm()
		{
			Text = "Associate Account";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(320, 104);
			lblStrategy = new Label { Location = new Point(10, 10), Size = new Size(300, 30) };
			cmbAccount = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(10, 42), Width = 300 };
			foreach (string account in MainModule.Instance.AccountNumbers)
				cmbAccount.Items.Add(account);
			Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(154, 72) };
			Button btnCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(235, 72) };
			Controls.AddRange(new Control[] { lblStrategy, cmbAccount, btnOK, btnCancel });
			AcceptButton = btnOK;
			CancelButton = btnCancel;
		}

		public string AccountNumber
		{
			get { return cmbAccount.SelectedItem as string ?? ""; }
			set
			{
				// An account that is not among MainModule's is added so it can still be shown as
				// selected. An empty value clears the selection, and the getter reads that back as
				// empty.
				if (value != "" && !cmbAccount.Items.Contains(value))
					cmbAccount.Items.Add(value);
				cmbAccount.SelectedItem = value == "" ? null : value;
			}
		}

		public void SetStrategyName(string name)
		{
			lblStrategy.Text = "Send the orders of the signals of " + name + " to account:";
		}
	}
}
