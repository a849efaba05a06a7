using System;
using System.Drawing;
using System.Windows.Forms;
using RalvaLia;

namespace RalvaLiaPro
{
	/// <summary>
	/// One slider per parameter of the script. Moving a slider sets its parameter's value and
	/// raises ValueChanged with that slider as sender; pressing one raises SliderMouseDown.
	/// </summary>
	public partial class ParameterSlidersContainer : Panel
	{
		private WealthScript wealthScript;

		public event EventHandler ValueChanged;
		public event EventHandler SliderMouseDown;

		public ParameterSlidersContainer()
		{
			AutoScroll = true;
		}

		public WealthScript WealthScript
		{
			get { return wealthScript; }
			set
			{
				wealthScript = value;
				SuspendLayout();
				Controls.Clear();
				if (value != null)
					for (int i = value.Parameters.Count - 1; i >= 0; i--)
					{
						ParameterSlider slider = new ParameterSlider(value.Parameters[i]);
						slider.ValueChanged += (s, e) => ValueChanged?.Invoke(s, e);
						slider.SliderMouseDown += (s, e) => SliderMouseDown?.Invoke(s, e);
						Controls.Add(slider);
					}
				ResumeLayout();
			}
		}

		/// <summary>
		/// Ends a drag that a dialog opened from SliderMouseDown interrupted.
		/// </summary>
		public void StopMouseDrag()
		{
			foreach (Control c in Controls)
				(c as ParameterSlider)?.StopMouseDrag();
		}
	}

	/// <summary>
	/// A parameter's name and value over a track bar from Start to Stop in steps of Step.
	/// </summary>
	public partial class ParameterSlider : UserControl
	{
		private readonly Label label = new Label { Dock = DockStyle.Top, Height = 15 };
		private readonly TrackBar track = new TrackBar { Dock = DockStyle.Top, Minimum = 0, TickStyle = TickStyle.None, AutoSize = false, Height = 24 };

		public event EventHandler ValueChanged;
		public event EventHandler SliderMouseDown;

		public ParameterSlider(StrategyParameter parameter)
		{
			Parameter = parameter;
			Dock = DockStyle.Top;
			Height = 40;
			track.Maximum = parameter.Step > 0 ? Math.Max(0, (int)Math.Round((parameter.Stop - parameter.Start) / parameter.Step)) : 0;
			track.Value = Math.Max(0, Math.Min(track.Maximum, parameter.Step > 0 ? (int)Math.Round((parameter.Value - parameter.Start) / parameter.Step) : 0));
			Controls.AddRange(new Control[] { track, label });
			ShowValue();
			track.Scroll += Track_Scroll;
			track.MouseDown += (s, e) => SliderMouseDown?.Invoke(this, e);
		}

		public StrategyParameter Parameter { get; private set; }

		internal void StopMouseDrag()
		{
			track.Capture = false;
		}

		private void ShowValue()
		{
			label.Text = Parameter.Name + ": " + Parameter.Value;
		}

		private void Track_Scroll(object sender, EventArgs e)
		{
			Parameter.Value = Parameter.Start + track.Value * Parameter.Step;
			ShowValue();
			ValueChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
