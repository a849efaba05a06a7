using System;
using System.Windows.Forms;
using RalvaLia;
using Veldevik.Common.RichScriptEdit.Roslyn;

namespace RalvaLiaPro
{
	public partial class ChartForm
	{
		private ListBox lstRules;
		private CheckedListBox lstCombined;

		/// <summary>
		/// The Rules tab lists the rules strategy's rules, with the controls that add an entry or
		/// exit rule and remove the selected one; the Combination Strategy tab lists the program's
		/// strategies, the checked ones being combined. The strategy's positions are drawn on the
		/// chart.
		/// </summary>
		private void InitRulesPage(TabPage page, Strategy value)
		{
			chart.Positions = PrimaryExecutor.MasterPositions;
			if (value.StrategyType == StrategyType.Combination)
			{
				lstCombined = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
				lstCombined.ItemCheck += (s, e) =>
				{
					string id = ((Strategy)lstCombined.Items[e.Index]).ID.ToString();
					strategy.ChildStrategyIDs.Remove(id);
					if (e.NewValue == CheckState.Checked)
						strategy.ChildStrategyIDs.Add(id);
					NeedSave = true;
				};
				page.Enter += (s, e) => FillCombinedStrategies();
				FillCombinedStrategies();
				page.Controls.Add(lstCombined);
				return;
			}
			lstRules = new ListBox { Dock = DockStyle.Fill };
			lstRules.Items.AddRange(value.Rules.ToArray());
			ComboBox cmbCondition = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Name = "cmbCondition" };
			cmbCondition.Items.AddRange(new object[] { RuleCondition.CloseAboveAverage, RuleCondition.CloseBelowAverage, RuleCondition.BarsHeld });
			cmbCondition.SelectedIndex = 0;
			ComboBox cmbType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Name = "cmbType", Width = 60 };
			cmbType.Items.AddRange(new object[] { PositionType.Long, PositionType.Short });
			cmbType.SelectedIndex = 0;
			NumericUpDown numPeriod = new NumericUpDown { Minimum = 1, Maximum = 500, Value = 20, Width = 60, Name = "numPeriod" };
			Button btnEntry = new Button { Text = "Add Entry", AutoSize = true };
			Button btnExit = new Button { Text = "Add Exit", AutoSize = true };
			Button btnRemove = new Button { Text = "Remove", AutoSize = true };
			EventHandler add = (s, e) =>
			{
				StrategyRule rule = new StrategyRule { Exit = s == btnExit, Condition = (RuleCondition)cmbCondition.SelectedItem, PositionType = (PositionType)cmbType.SelectedItem, Period = (int)numPeriod.Value };
				strategy.Rules.Add(rule);
				lstRules.Items.Add(rule);
				NeedSave = true;
			};
			btnEntry.Click += add;
			btnExit.Click += add;
			btnRemove.Click += (s, e) =>
			{
				if (lstRules.SelectedItem == null)
					return;
				strategy.Rules.Remove((StrategyRule)lstRules.SelectedItem);
				lstRules.Items.Remove(lstRules.SelectedItem);
				NeedSave = true;
			};
			FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
			bar.Controls.AddRange(new Control[] { cmbType, cmbCondition, numPeriod, btnEntry, btnExit, btnRemove });
			page.Controls.Add(lstRules);
			page.Controls.Add(bar);
		}

		private void FillCombinedStrategies()
		{
			lstCombined.Items.Clear();
			foreach (Strategy s in MainModule.Instance.Strategies.Strategies)
				if (s.StrategyType != StrategyType.Combination && s != strategy)
					lstCombined.Items.Add(s, strategy.ChildStrategyIDs.Contains(s.ID.ToString()));
		}

		/// <summary>
		/// Makes the script of a rules or combination strategy for a run. A combined strategy
		/// that is missing or does not compile stops the run with its name in the status bar:
		/// then false.
		/// </summary>
		private bool MakeRulesScript()
		{
			if (strategy == null || editor != null)
				return true;
			string failed;
			wealthScript = StrategyScript(strategy, out failed);
			if (wealthScript != null)
				return true;
			performance = null;
			PrimaryExecutor.Clear(true);
			lblStatus.Text = "The combined strategy " + failed + " is missing or did not compile";
			UpdateTitle();
			RefreshChart();
			return false;
		}

		/// <summary>
		/// The script of a strategy as a strategy window makes it: the rules, the compiled code
		/// (with its saved parameter values), or the scripts of the combined strategies. Null
		/// when a code strategy does not compile, or a combined strategy (named in failed) is
		/// missing or does not compile.
		/// </summary>
		internal static WealthScript StrategyScript(Strategy s, out string failed)
		{
			failed = s.Name;
			if (s.StrategyType != StrategyType.Combination)
				return ChildScript(s);
			CombinationScript cs = new CombinationScript();
			foreach (string id in s.ChildStrategyIDs)
			{
				Strategy child = MainModule.Instance.Strategies.LookupID(id);
				WealthScript ws = child == null ? null : ChildScript(child);
				if (ws == null)
				{
					failed = child == null ? id : child.Name;
					return null;
				}
				cs.Children[id] = ws;
			}
			return cs;
		}

		private static WealthScript ChildScript(Strategy child)
		{
			if (child.StrategyType == StrategyType.RulesBuilder)
				return new RulesScript(child.Rules);
			if (child.StrategyType != StrategyType.CodeBuilder)
				return null;
			// compiled as a copy under its own document, which is dropped from the workspace after
			using (ChartForm cf = new ChartForm())
			{
				cf.Strategy = new Strategy { StrategyType = child.StrategyType, Code = child.Code, References = child.References, ParameterValues = child.ParameterValues };
				cf.CompileStrategy();
				cf.editor.UnregisterCode(cf.editor.FileName);
				return cf.wealthScript;
			}
		}
	}
}
