using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RalvaLia;

namespace RalvaLiaPro
{
	public partial class MainModule
	{
		/// <summary>
		/// The provider of the data sets' bars.
		/// </summary>
		internal StaticDataProvider StaticProvider
		{
			get { return staticProvider; }
		}

		/// <summary>
		/// Asks for the name and the symbols of a new daily data set of the static provider: typed, or
		/// imported on the provider's own page (a brokerage watch list). The set is saved with the
		/// others, and the data trees show it.
		/// </summary>
		public void CreateNewDataSource()
		{
			using (Form dialog = new Form())
			{
				dialog.Text = "New Data Set";
				dialog.StartPosition = FormStartPosition.CenterParent;
				dialog.ClientSize = new Size(560, 540);
				TextBox name = new TextBox { Name = "txtName", Dock = DockStyle.Top };
				TextBox symbols = new TextBox { Name = "txtSymbols", Dock = DockStyle.Bottom, Height = 60, Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical };
				Label message = new Label { Name = "lblMessage", Dock = DockStyle.Bottom, ForeColor = Color.Red };
				Button ok = new Button { Text = "OK" };
				Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
				FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32, FlowDirection = FlowDirection.RightToLeft };
				buttons.Controls.AddRange(new Control[] { cancel, ok });
				Control page = staticProvider.WizardFirstPage();
				page.Dock = DockStyle.Fill;
				dialog.Controls.AddRange(new Control[] { page, name, new Label { Text = "Name:", Dock = DockStyle.Top },
					new Label { Text = "Symbols (separated by spaces, commas or lines), or import a Watchlist above:", Dock = DockStyle.Bottom },
					symbols, message, buttons });
				dialog.AcceptButton = ok;
				dialog.CancelButton = cancel;
				ok.Click += delegate
				{
					List<string> list = symbols.Text.ToUpperInvariant().Split(new char[] { ' ', ',', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries)
						.Concat(staticProvider.WizardSymbols()).ToList();
					if (name.Text.Trim() == "")
						message.Text = "Enter the name of the new Data Set.";
					else if (DataSources.FindDataSource(name.Text.Trim()) != null)
						message.Text = "A Data Set named \"" + name.Text.Trim() + "\" exists already.";
					else if (list.Count == 0)
						message.Text = "Enter the symbols of the new Data Set, or import a Watchlist.";
					else
					{
						DataSource ds = new DataSource { Name = name.Text.Trim(), Provider = staticProvider, BarDataScale = new BarDataScale(BarScale.Daily, 0) };
						DataSources.ModifyDataSourceSymbols(ds, list);
						DataSources.AddDataSource(ds);
						dialog.DialogResult = DialogResult.OK;
					}
				};
				try
				{
					dialog.ShowDialog(FirstMainForm);
				}
				finally
				{
					// the provider keeps its page for the next data set
					dialog.Controls.Remove(page);
				}
			}
		}
	}
}
