/*
 * Four WinForms pickers: bar scale, data range, position sizing and account trade type. The first
 * three share one pattern. A Show method copies the held value into the controls with the showing
 * flag set, so change events raised while code updates the controls are ignored. A UserChanged
 * handler then builds a new value from all the controls, stores it, and raises the picker's event
 * only for edits made by the user. Combo box indexes double as enum values or array positions, so
 * the item lists must stay in step with them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RalvaLia;
using RalvaLiaPro;

namespace ControlLibrary
{
	/// <summary>
	/// Chooses a bar scale: minute bars of an interval, daily, weekly or monthly. ValueChanged
	/// follows a change by the user only; PreviousDataScale is the scale before it.
	/// </summary>
	public partial class ScaleSelecter : UserControl
	{
		/// <summary>
		/// Same order as the combo box items; the selected index maps to a scale through this
		/// array.
		/// </summary>
		private static readonly BarScale[] scales = { BarScale.Minute, BarScale.Daily, BarScale.Weekly, BarScale.Monthly };
		private readonly ComboBox cmbScale = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
		private readonly NumericUpDown numInterval = new NumericUpDown { Minimum = 1, Maximum = 240, Value = 5, Width = 50, Dock = DockStyle.Left };
		private BarDataScale dataScale = new BarDataScale(BarScale.Daily, 0);
		private bool showing;

		public event EventHandler ValueChanged;

		public ScaleSelecter()
		{
			Height = 22;
			cmbScale.Items.AddRange(new object[] { "Minute", "Daily", "Weekly", "Monthly" });
			Controls.AddRange(new Control[] { cmbScale, numInterval });
			cmbScale.SelectedIndexChanged += UserChanged;
			numInterval.ValueChanged += UserChanged;
			ShowScale();
		}

		public BarDataScale PreviousDataScale { get; private set; }

		public BarDataScale DataScale
		{
			get { return dataScale; }
			set
			{
				dataScale = value;
				ShowScale();
			}
		}

		private void ShowScale()
		{
			showing = true;
			// A scale not in the list shows as the first item, Minute.
			cmbScale.SelectedIndex = Math.Max(0, Array.IndexOf(scales, dataScale.Scale));
			numInterval.Visible = dataScale.Scale == BarScale.Minute;
			// The interval is clamped to the box's 1 to 240 range, and is left as it was when the
			// scale is not Minute.
			if (numInterval.Visible)
				numInterval.Value = Math.Max(1, Math.Min(240, dataScale.BarInterval));
			showing = false;
		}

		private void UserChanged(object sender, EventArgs e)
		{
			if (showing)
				return;
			BarScale scale = scales[cmbScale.SelectedIndex];
			// PreviousDataScale changes only here, not when DataScale is set by code.
			PreviousDataScale = dataScale;
			// Only minute bars carry an interval; the other scales store 0.
			dataScale = new BarDataScale(scale, scale == BarScale.Minute ? (int)numInterval.Value : 0);
			numInterval.Visible = scale == BarScale.Minute;
			// Raised after the new scale is stored, so handlers can read DataScale and
			// PreviousDataScale.
			ValueChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Chooses the bars to load: all, the most recent bars or years, or a fixed date range.
	/// DataRangeChanged follows a change by the user; the label shows the range, and marks it
	/// while the chart streams.
	/// </summary>
	public partial class BarDataRangeSelecter : UserControl
	{
		/// <summary>
		/// The order must match BarRange, since the selected index is cast to and from it.
		/// </summary>
		private static readonly string[] names = { "All Data", "Most Recent Bars", "Most Recent Years", "Date Range" };
		private readonly Label lblText = new Label { Dock = DockStyle.Top, Height = 16 };
		private readonly ComboBox cmbRange = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
		private readonly NumericUpDown numValue = new NumericUpDown { Minimum = 1, Maximum = 100000, Width = 60, Dock = DockStyle.Right };
		private readonly DateTimePicker dtStart = new DateTimePicker { Format = DateTimePickerFormat.Short, Dock = DockStyle.Left, Width = 85 };
		private readonly DateTimePicker dtEnd = new DateTimePicker { Format = DateTimePickerFormat.Short, Dock = DockStyle.Right, Width = 85 };
		private readonly Panel pnlDates = new Panel { Dock = DockStyle.Top, Height = 22 };
		private BarDataRange dataRange = new BarDataRange();
		private bool showing;

		public event EventHandler DataRangeChanged;

		public BarDataRangeSelecter()
		{
			Height = 62;
			cmbRange.Items.AddRange(names);
			Panel pnlRange = new Panel { Dock = DockStyle.Top, Height = 22 };
			pnlRange.Controls.AddRange(new Control[] { cmbRange, numValue });
			pnlDates.Controls.AddRange(new Control[] { dtStart, dtEnd });
			// Top-docked controls stack in reverse order of adding, so the label ends up above the
			// range row, with the date row below it.
			Controls.AddRange(new Control[] { pnlDates, pnlRange, lblText });
			cmbRange.SelectedIndexChanged += UserChanged;
			numValue.ValueChanged += UserChanged;
			dtStart.ValueChanged += UserChanged;
			dtEnd.ValueChanged += UserChanged;
			ShowRange();
		}

		public bool IsStreaming { get; set; }

		public BarDataRange DataRange
		{
			get { return dataRange; }
			set
			{
				dataRange = value;
				ShowRange();
			}
		}

		public void UpdateText()
		{
			// Setting IsStreaming does not update the label; this must be called afterwards.
			lblText.Text = dataRange.Text + (IsStreaming ? " (streaming)" : "");
		}

		private void ShowRange()
		{
			showing = true;
			cmbRange.SelectedIndex = (int)dataRange.Range;
			numValue.Visible = dataRange.Range == BarRange.RecentBars || dataRange.Range == BarRange.RecentYears;
			// the box would take in a number typed and left unconfirmed when its value is set: its text is set first
			decimal value = Math.Max(numValue.Minimum, Math.Min(numValue.Maximum, dataRange.Value));
			numValue.Text = value.ToString();
			numValue.Value = value;
			pnlDates.Visible = dataRange.Range == BarRange.Fixed;
			// Dates are clamped because a DateTimePicker refuses values outside its limits.
			dtStart.Value = Clamp(dataRange.StartDate);
			dtEnd.Value = Clamp(dataRange.EndDate);
			UpdateText();
			showing = false;
		}

		private static DateTime Clamp(DateTime date)
		{
			return date < DateTimePicker.MinimumDateTime ? DateTimePicker.MinimumDateTime : date > DateTimePicker.MaximumDateTime ? DateTimePicker.MaximumDateTime : date;
		}

		private void UserChanged(object sender, EventArgs e)
		{
			if (showing)
				return;
			// Every field is taken from the controls, even hidden ones, so switching the range
			// kind keeps the other settings.
			BarDataRange range = new BarDataRange();
			range.Range = (BarRange)cmbRange.SelectedIndex;
			range.Value = (int)numValue.Value;
			range.StartDate = dtStart.Value.Date;
			range.EndDate = dtEnd.Value.Date;
			// Going through the property refreshes visibility and the label, and the showing flag
			// keeps this handler from running again meanwhile.
			DataRange = range;
			DataRangeChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Chooses how positions are sized: the mode, its size and, for the portfolio modes, the
	/// starting capital. SizingChanged follows a change by the user.
	/// </summary>
	public partial class PositionSizeSelecter : UserControl
	{
		/// <summary>
		/// The order must match PosSizeMode, since the selected index is cast to it.
		/// </summary>
		private static readonly string[] names = { "Raw Profit, $ per position", "Raw Profit, shares per position", "Shares per position", "$ per position", "% of equity" };
		private readonly ComboBox cmbMode = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
		private readonly NumericUpDown numSize = new NumericUpDown { Maximum = 1000000000, DecimalPlaces = 2, Dock = DockStyle.Fill };
		private readonly NumericUpDown numCapital = new NumericUpDown { Maximum = 1000000000, Increment = 1000, Dock = DockStyle.Fill };
		private readonly Panel pnlCapital = new Panel { Dock = DockStyle.Top, Height = 22 };
		private PositionSize positionSize = new PositionSize();
		private bool showing;

		public event EventHandler SizingChanged;

		public PositionSizeSelecter()
		{
			Height = 68;
			cmbMode.Items.AddRange(names);
			Panel pnlSize = new Panel { Dock = DockStyle.Top, Height = 22 };
			pnlSize.Controls.AddRange(new Control[] { numSize, new Label { Text = "Size:", Width = 55, Dock = DockStyle.Left } });
			pnlCapital.Controls.AddRange(new Control[] { numCapital, new Label { Text = "Capital:", Width = 55, Dock = DockStyle.Left } });
			Controls.AddRange(new Control[] { pnlCapital, pnlSize, cmbMode });
			cmbMode.SelectedIndexChanged += UserChanged;
			numSize.ValueChanged += UserChanged;
			numCapital.ValueChanged += UserChanged;
			ShowSize();
		}

		public PositionSize PositionSize
		{
			get { return positionSize; }
			set
			{
				positionSize = value;
				ShowSize();
			}
		}

		private void ShowSize()
		{
			showing = true;
			cmbMode.SelectedIndex = (int)positionSize.Mode;
			// Values above the box's maximum are capped to it rather than rejected.
			numSize.Value = (decimal)Math.Min(positionSize.Size, (double)numSize.Maximum);
			numCapital.Value = (decimal)Math.Min(positionSize.StartingCapital, (double)numCapital.Maximum);
			// Capital matters only outside the raw-profit modes, so its row is hidden in those
			// modes.
			pnlCapital.Visible = !positionSize.RawProfitMode;
			showing = false;
		}

		private void UserChanged(object sender, EventArgs e)
		{
			if (showing)
				return;
			PosSizeMode mode = (PosSizeMode)cmbMode.SelectedIndex;
			// a new mode starts from its own size, the other fields from the sizing before
			PositionSize ps = new PositionSize(mode, sender == cmbMode ? new PositionSize { Mode = mode }.Size : (double)numSize.Value);
			ps.StartingCapital = (double)numCapital.Value;
			// No control edits the margin factor, so it is carried over from the previous sizing.
			ps.MarginFactor = positionSize.MarginFactor;
			// Re-showing loads the new mode's size into the box and shows or hides the capital
			// row.
			PositionSize = ps;
			SizingChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Chooses the account trade type (cash, margin, short) the broker allows for an account and
	/// action. While IgnoreCalls is set, InitAccountTradeType leaves the list as it is.
	/// </summary>
	public partial class AccountTypeSelector : UserControl
	{
		private readonly ComboBox cmbType = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };

		public AccountTypeSelector()
		{
			Size = new Size(75, 21);
			Controls.Add(cmbType);
		}

		public bool IgnoreCalls { get; set; }

		public string AccountTradeType
		{
			get { return cmbType.Text; }
		}

		/// <summary>
		/// Refills the list with the broker's allowed types. The previous choice is kept when it is
		/// still offered; otherwise the first type is chosen. After Margin, a list of Cash and
		/// Short selects Cash, and an empty list selects nothing.
		/// </summary>
		public void InitAccountTradeType(string account, string action)
		{
			if (IgnoreCalls)
				return;
			string selected = cmbType.Text;
			IList<string> types = MainModule.Instance.BrokerProvider.AccountTradeTypesAllowed(account, action);
			cmbType.Items.Clear();
			foreach (string type in types)
				cmbType.Items.Add(type);
			cmbType.SelectedIndex = cmbType.Items.Count == 0 ? -1 : Math.Max(0, cmbType.Items.IndexOf(selected));
		}
	}
}
