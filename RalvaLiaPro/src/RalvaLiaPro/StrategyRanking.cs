using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RalvaLia;

namespace RalvaLiaPro
{
	/// <summary>
	/// Runs the checked strategies over the data set or symbol of the main window, with the
	/// window's scale, range and position size, and ranks them by net profit. A strategy runs with
	/// the script of the strategy window it is open in, else with the script a strategy window
	/// would make of it.
	/// </summary>
	public partial class StrategyRanking : ListWindow
	{
		private readonly TradingSystemExecutor executor = new TradingSystemExecutor();
		private bool activating;
		private BarDataRange dataRange = new BarDataRange();
		private PositionSize positionSize = new PositionSize();
		private readonly BasicScorecard scorecard = new BasicScorecard();
		private BarsLoader loader;

		public StrategyRanking()
			: base("Strategy Ranking", "Strategy", "Rank", "Net Profit", "Profit per Year", "Trades", "Win Rate %")
		{
			list.CheckBoxes = true;
			list.Columns[0].Width = 180;
			BarDataScale = new BarDataScale(BarScale.Daily, 0);
			Symbol = "";
			toolbar.Items.Add(new ToolStripButton("Rank", null, delegate { ExecuteRankings(); }));
			toolbar.Visible = true;
			executor.LookupStrategy += ChartForm.LookupStrategy;
			executor.ExternalSymbolRequested += (s, e) => ChartForm.LoadSymbol(loader, DataSet, e);
			executor.ExternalSymbolFromDataSetRequested += (s, e) => ChartForm.LoadSymbol(loader, DataSet, e);
			Load += delegate
			{
				foreach (Strategy s in MainModule.Instance.Strategies.Strategies.Concat(OpenStrategies.Keys).Distinct())
					AddRow(s, s.Name, "", "", "", "", "");
				statusText.Text = "Check the Strategies to rank, select a Data Set or Symbol and click Rank";
			};
		}

		public BarDataScale BarDataScale { get; set; }

		public BarScale BarScale
		{
			get { return BarDataScale.Scale; }
			set { BarDataScale = new BarDataScale(value, BarDataScale.BarInterval); }
		}

		public int BarInterval
		{
			get { return BarDataScale.BarInterval; }
			set { BarDataScale = new BarDataScale(BarDataScale.Scale, value); }
		}

		public BarDataRange DataRange
		{
			get { return dataRange; }
			set
			{
				dataRange = value;
				SettingsChanged();
			}
		}

		public PositionSize PositionSize
		{
			get { return positionSize; }
			set
			{
				positionSize = value;
				SettingsChanged();
			}
		}

		public DataSource DataSet { get; set; }
		public string Symbol { get; set; }

		public bool MultiSymbolMode
		{
			get { return Symbol == ""; }
		}

		/// <summary>
		/// The main window sets the data panel from the ranking between Activate(true) and
		/// Activate(false); those changes are not the user's.
		/// </summary>
		public void Activate(bool starting)
		{
			activating = starting;
		}

		public void ExecuteRankings()
		{
			if (MyMainForm == null || MyMainForm.DataSource == null)
			{
				MessageBox.Show(this, "Please click a DataSet or Symbol in the Tree to rank the Strategies on.", Text);
				return;
			}
			DataSet = MyMainForm.DataSource;
			Symbol = MyMainForm.Symbol ?? "";
			loader = new BarsLoader { BarDataScale = BarDataScale };
			DataRange.ConfigureBarsLoader(loader);
			List<Bars> barsList = new List<Bars>();
			foreach (string symbol in MultiSymbolMode ? DataSet.Symbols : new List<string> { Symbol })
				barsList.Add(loader.GetData(DataSet, symbol));

			Dictionary<Strategy, WealthScript> scripts = OpenStrategies;
			List<ListViewItem> ranked = new List<ListViewItem>();
			foreach (ListViewItem item in list.Items)
			{
				for (int i = 1; i < item.SubItems.Count; i++)
					item.SubItems[i].Text = "";
				WealthScript ws;
				string failed;
				if (!item.Checked)
					continue;
				if (!scripts.TryGetValue((Strategy)item.Tag, out ws) && (ws = ChartForm.StrategyScript((Strategy)item.Tag, out failed)) == null)
				{
					item.SubItems[1].Text = failed + " is missing or did not compile";
					continue;
				}
				try
				{
					executor.PosSize = PositionSize;
					executor.DataSet = DataSet;
					executor.Execute((Strategy)item.Tag, ws, null, barsList, false);
				}
				catch (Exception ex)
				{
					item.SubItems[1].Text = ex.Message;
					continue;
				}
				// the columns after the rank are metrics of the basic scorecard
				for (int i = 2; i < item.SubItems.Count; i++)
					item.SubItems[i].Text = BasicScorecard.Value(list.Columns[i].Text, executor.Performance).ToString(scorecard.GetFormatCode(list.Columns[i].Text));
				item.SubItems[1].Tag = executor.Performance.Results.NetProfit;
				ranked.Add(item);
			}
			ranked.Sort((a, b) => ((double)b.SubItems[1].Tag).CompareTo((double)a.SubItems[1].Tag));
			for (int i = 0; i < ranked.Count; i++)
				ranked[i].SubItems[1].Text = (i + 1).ToString();
			statusText.Text = ranked.Count + " Strategies ranked on " + (MultiSymbolMode ? DataSet.Name : Symbol) + " (" + PositionSize.Text + ")";
		}

		// The scripts of the strategies open in the main window's strategy windows.
		private Dictionary<Strategy, WealthScript> OpenStrategies
		{
			get
			{
				Dictionary<Strategy, WealthScript> scripts = new Dictionary<Strategy, WealthScript>();
				if (MyMainForm != null)
					foreach (ChartForm cf in MyMainForm.MdiChildren.OfType<ChartForm>())
						if (cf.Strategy != null && cf.WealthScript != null)
							scripts[cf.Strategy] = cf.WealthScript;
				return scripts;
			}
		}

		private void SettingsChanged()
		{
			if (!activating && IsHandleCreated)
				statusText.Text = "Settings changed: click Rank to rank again";
		}
	}
}
