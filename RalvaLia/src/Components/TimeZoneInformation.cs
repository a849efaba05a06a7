using System;

namespace Dratefen.Components
{
	/// <summary>
	/// A time zone known by its Windows name, e.g. "Eastern Standard Time"; StandardName is that
	/// name. Times are converted through the system's zone of that name.
	/// </summary>
	public partial class TimeZoneInformation
	{
		private TimeZoneInformation(string name)
		{
			StandardName = name;
		}

		public string StandardName { get; private set; }

		/// <summary>
		/// Throws ArgumentException when the system has no zone of that name.
		/// </summary>
		public static TimeZoneInformation GetTimeZone(string name)
		{
			Find(name);
			return new TimeZoneInformation(name);
		}

		/// <summary>
		/// The wall-clock time in the zone dstName at the moment the zone srcName shows time.
		/// </summary>
		public static DateTime ToLocalTime(string srcName, DateTime time, string dstName)
		{
			return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(time, DateTimeKind.Unspecified), Find(srcName), Find(dstName));
		}

		private static TimeZoneInfo Find(string name)
		{
			try
			{
				return TimeZoneInfo.FindSystemTimeZoneById(name);
			}
			catch (TimeZoneNotFoundException e)
			{
				throw new ArgumentException("Unknown time zone: " + name, e);
			}
		}
	}
}
