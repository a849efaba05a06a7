using System.Globalization;
using System.Windows.Forms;

namespace CtrlLib
{
	/// <summary>
	/// A text box for a number: it takes only the keys of its InputType, and Value is the number
	/// typed (0 when there is none).
	/// </summary>
	public partial class NumEdit : TextBox
	{
		public enum NumEditType
		{
			Double,
			Integer
		}

		public NumEditType InputType { get; set; }

		public double Value
		{
			get
			{
				double value;
				return double.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out value) ? value : 0;
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			string separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
			bool decimalKey = InputType == NumEditType.Double && separator.IndexOf(e.KeyChar) >= 0 && !Text.Contains(separator);
			if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && !decimalKey)
				e.Handled = true;
			base.OnKeyPress(e);
		}
	}
}
