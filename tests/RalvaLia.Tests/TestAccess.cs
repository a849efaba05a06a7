using System.Reflection;

namespace RalvaLia.Tests
{
	/// <summary>
	/// Reads the program's private fields for the tests.
	/// </summary>
	static class TestAccess
	{
		internal static T Get<T>(object o, string field)
		{
			return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}
	}
}
