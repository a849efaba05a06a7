using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace RalvaLia
{
	public delegate void ClickMenuItem(object sender, System.EventArgs e);

	/// <summary>
	/// The main window's side of an authentication provider: the menu items it adds.
	/// </summary>
	public interface IAuthenticationHost
	{
		void AddMenuItem(string text, string parentText, string afterText, ClickMenuItem handler);
		void AddMenuItem(string text, string parentText, string afterText, ClickMenuItem handler, Image image);
		void AddWorkspaceMenuItem(string text);
	}

	/// <summary>
	/// Sends a named usage event; the task's result tells whether it was delivered.
	/// </summary>
	public interface IMetricsTracker
	{
		Task<bool> SendMetric(string eventName);
	}

	/// <summary>
	/// Signs the user in with the brokerage and says what the session allows.
	/// </summary>
	public abstract partial class AuthenticationProvider
	{
		/// <summary>
		/// The main window: the owner of the provider's dialogs and the thread they run on.
		/// </summary>
		public static Control MainControl { get; set; }

		public IDataHost DataHost { get; private set; }
		public IAuthenticationHost AuthHost { get; private set; }
		public bool LoggedIn { get; set; }
		public bool AllowStreaming { get; set; }
		public bool AllowAutoTrading { get; set; }

		public virtual void PreInitialize()
		{
		}

		public virtual void Initialize(IDataHost dataHost, IAuthenticationHost authHost)
		{
			DataHost = dataHost;
			AuthHost = authHost;
		}

		public abstract bool Authenticate(ref int daysBeforeNextAuthRequired, ref string msg);
		public abstract string Name { get; }
		public abstract string ApplicationName { get; }
		public abstract string ApplicationVersion { get; }
		public abstract string WhatsNewLink { get; }
		public abstract string LoginPhrase { get; }
		public abstract string LoggedInPhrase { get; }
		public abstract string ThirdPartySiteWarning { get; }
		public abstract Bitmap Glyph { get; }
		public abstract int GracePeriod { get; }
		public abstract bool ShowGracePeriodWarning { get; }
		public abstract bool ShowLogoffButtonAfterLogin { get; }
		public abstract bool ShowTradeTicket { get; }
		public abstract IMetricsTracker MetricsTracker { get; }
	}
}
