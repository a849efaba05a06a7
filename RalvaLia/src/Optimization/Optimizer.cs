using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace RalvaLia
{
	/// <summary>
	/// The window an optimizer runs in: the metric names of its scorecard, and room for the
	/// optimizer's own views.
	/// </summary>
	public interface IOptimizationHost
	{
		IList<string> MetricNames { get; }
		void CreateTab(string text, UserControl userControl);
	}

	/// <summary>
	/// Prints a list or a picture under the host's report header.
	/// </summary>
	public interface IPrintHost
	{
		void Print(string title, ListView listView, bool bUseDefaultDisclosure);
		void Print(string title, Bitmap graphic, bool bUseDefaultDisclosure);
		PageSettings GetPageSettings();
		bool ShowPrintDialog();
		bool ShowPrintPreview();
		DataObject GetReportTemplate(string title);
	}

	/// <summary>
	/// An optimization method: it sets the script's parameter values for each run, from FirstRun
	/// until NextRun returns false.
	/// </summary>
	public abstract partial class Optimizer
	{
		public IOptimizationHost Host { get; set; }
		public IPrintHost PrintHost { get; set; }
		public WealthScript WealthScript { get; set; }
		public Strategy Strategy { get; set; }

		public abstract string FriendlyName { get; }

		public virtual string Description
		{
			get { return ""; }
		}

		/// <summary>
		/// How many runs one optimization takes.
		/// </summary>
		public abstract double NumberOfRuns { get; }

		public virtual void Initialize()
		{
		}

		/// <summary>
		/// Sets the parameters for the first run.
		/// </summary>
		public abstract void FirstRun();

		/// <summary>
		/// Sets the parameters for the next run from the last run's results; false when done.
		/// </summary>
		public abstract bool NextRun(SystemPerformance performance, OptimizationResult result);

		public virtual void RefreshViews()
		{
		}

		public override string ToString()
		{
			return FriendlyName;
		}
	}

	/// <summary>
	/// Runs every combination of the parameter values, each parameter from Start to Stop in steps
	/// of Step, the last parameter changing fastest.
	/// </summary>
	public partial class ExhaustiveOptimizer : Optimizer
	{
		private int[] steps = new int[0];

		public override string FriendlyName
		{
			get { return "Exhaustive"; }
		}

		public override string Description
		{
			get { return "Runs the Strategy with every combination of its Parameter values, from Start to Stop by Step."; }
		}

		public override double NumberOfRuns
		{
			get
			{
				double runs = 1;
				if (WealthScript != null)
					foreach (StrategyParameter sp in WealthScript.Parameters)
						runs *= StepCount(sp);
				return runs;
			}
		}

		public override void FirstRun()
		{
			steps = new int[WealthScript.Parameters.Count];
			SetValues();
		}

		public override bool NextRun(SystemPerformance performance, OptimizationResult result)
		{
			for (int i = steps.Length - 1; i >= 0; i--)
			{
				if (++steps[i] < StepCount(WealthScript.Parameters[i]))
				{
					SetValues();
					return true;
				}
				steps[i] = 0;
			}
			return false;
		}

		private static int StepCount(StrategyParameter sp)
		{
			if (sp.Step <= 0 || sp.Stop < sp.Start)
				return 1;
			return (int)Math.Floor((sp.Stop - sp.Start) / sp.Step + 1e-9) + 1;
		}

		private void SetValues()
		{
			for (int i = 0; i < steps.Length; i++)
			{
				StrategyParameter sp = WealthScript.Parameters[i];
				sp.Value = Math.Round(sp.Start + steps[i] * sp.Step, 10);
			}
		}
	}
}
