using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace Dratefen.Components
{
	/// <summary>
	/// The settings of the other kinds a settings host passes on (the walk-forward panel keeps its
	/// optimizers' settings through them), each kept as invariant text.
	/// </summary>
	public partial class SettingsManager
	{
		public double Get(string key, double defaultValue)
		{
			double value;
			return double.TryParse(Get(key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public void Set(string key, double value)
		{
			Settings[key] = value.ToString("R", CultureInfo.InvariantCulture);
		}

		public DateTime Get(string key, DateTime defaultValue)
		{
			DateTime value;
			return DateTime.TryParse(Get(key, null), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value) ? value : defaultValue;
		}

		public void Set(string key, DateTime value)
		{
			Settings[key] = value.ToString("o", CultureInfo.InvariantCulture);
		}

		public Color Get(string key, Color defaultValue)
		{
			return (Color)FromText(key, typeof(Color), defaultValue);
		}

		public void Set(string key, Color value)
		{
			Settings[key] = TypeDescriptor.GetConverter(typeof(Color)).ConvertToInvariantString(value);
		}

		internal object FromText(string key, Type type, object defaultValue)
		{
			string text = Get(key, null);
			if (text == null)
				return defaultValue;
			try
			{
				return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}
	}

	/// <summary>
	/// Font settings, as extensions so that a call with a null default still means the text one.
	/// </summary>
	public static partial class SettingsManagerFonts
	{
		public static Font Get(this SettingsManager settings, string key, Font defaultValue)
		{
			return (Font)settings.FromText(key, typeof(Font), defaultValue);
		}

		public static void Set(this SettingsManager settings, string key, Font value)
		{
			settings.Settings[key] = TypeDescriptor.GetConverter(typeof(Font)).ConvertToInvariantString(value);
		}
	}
}
