/*
 * Declares delegate signatures and static state for the partial MainForm class; the static fields
 * belong to the class, so every MainForm instance shares one copy.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using RalvaLia;

namespace RalvaLiaPro
{
	public partial class MainForm : System.Windows.Forms.Form, IItemTracker<ChartForm>, IItemTracker<QuotesForm>, IConnectionStatus, INotifier
	{
		#region Inner types

		private delegate void UpdateViewCallback();
		private delegate void RefreshCallback();
		private delegate void BoolCallback(bool b);
		private delegate void StringCallback(string s);
		private delegate void MessageCallback(string s);
		private delegate void ToggleCallback(bool b);
		private delegate void SimpleCallback();
		private delegate void ConnectionStatusCallback(ConnStatus status, int connections, string message);
		private delegate void QuoteCallback(Quote q);
		/// <summary>
		/// Public, unlike the other delegates, so code outside MainForm can name this type.
		/// </summary>
		public delegate void OrdersUpdatedCallback();

		#endregion

		#region Fields

		private static bool initialFlag = true;
		private static int instanceCount = 0;
		private static bool secondaryFlag = false;
		/// <summary>
		/// Being static, this single list is shared by all MainForm instances, not kept per form.
		/// </summary>
		private static List<MainForm> openForms = new List<MainForm>();
		private static int firstCounter = 0;
		private static int secondCounter = 0;

		#endregion
	}
}
