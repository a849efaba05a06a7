using System;

namespace Dratefen.Components
{
	public partial class TimeZoneInformation
	{
		/// <summary>
		/// The zone of this computer.
		/// </summary>
		public static TimeZoneInformation CurrentTimeZone
		{
			get { return new TimeZoneInformation(TimeZoneInfo.Local.Id); }
		}

		public string Name
		{
			get { return StandardName; }
		}

		/// <summary>
		/// The universal time at the moment the zone shows time.
		/// </summary>
		public static DateTime ToUniversalTime(string name, DateTime time)
		{
			return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(time, DateTimeKind.Unspecified), Zone(name));
		}

		/// <summary>
		/// The wall-clock time in the zone at the universal time.
		/// </summary>
		public static DateTime ToLocalTime(DateTime utc, string name)
		{
			return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), Zone(name));
		}

		// The computer's own zone is known under its id even where the system list lacks it.
		private static TimeZoneInfo Zone(string name)
		{
			return name == TimeZoneInfo.Local.Id ? TimeZoneInfo.Local : Find(name);
		}
	}
}
