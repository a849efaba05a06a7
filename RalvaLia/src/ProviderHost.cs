using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;

namespace RalvaLia
{
	/// <summary>
	/// What the main window shows of the provider: the login button, the upgrade command.
	/// </summary>
	public abstract partial class AuthenticationProvider
	{
		/// <summary>
		/// The service that tells whether a newer version of a product was published.
		/// </summary>
		private const string UpgradeCheckUrl = "https://updates.example/ralvalia/update";

		public event AsyncCompletedEventHandler OnInstallerDownloadComplete;
		public event DownloadProgressChangedEventHandler OnInstallerDownloadProgressChanged;

		public virtual bool LoginButtonVisible
		{
			get { return true; }
		}

		public virtual bool SupportsSoftwareUpgrade
		{
			get { return true; }
		}

		/// <summary>
		/// Asks the update service about ApplicationVersion of this provider's product; when a
		/// newer version is published the user is told which, and the result is true. If the user
		/// wants it, its installer is downloaded to the temporary folder in the background, raising
		/// OnInstallerDownloadProgressChanged and OnInstallerDownloadComplete.
		/// </summary>
		public virtual bool DoUpgradeCheck()
		{
			XmlElement update = CheckUpdate(Name, ApplicationVersion);
			if (update.GetAttribute("available") != "true")
				return false;
			if (MessageBox.Show(MainControl, "Version " + update.GetAttribute("latest") + " of " + ApplicationName + " is available. Download it now?",
				ApplicationName, MessageBoxButtons.YesNo) != DialogResult.Yes)
				return true;
			Uri installer = new Uri(update.GetAttribute("installer"));
			string file = Path.Combine(Path.GetTempPath(), Path.GetFileName(installer.LocalPath));
			WebClient download = new WebClient();
			download.DownloadProgressChanged += (s, e) => OnInstallerDownloadProgressChanged?.Invoke(this, e);
			download.DownloadFileCompleted += (s, e) =>
			{
				download.Dispose();
				OnInstallerDownloadComplete?.Invoke(this, e);
				MessageBox.Show(MainControl, e.Error == null ? "The installer was saved to " + file + "." : e.Error.Message, ApplicationName);
			};
			download.DownloadFileAsync(installer, file);
			return true;
		}

		/// <summary>
		/// The update service's answer for a product at a version: whether a newer one is
		/// "available", the "latest" version and its "installer".
		/// </summary>
		public static XmlElement CheckUpdate(string product, string version)
		{
			XmlDocument doc = new XmlDocument();
			using (WebClient wc = new WebClient())
				doc.LoadXml(wc.DownloadString(UpgradeCheckUrl + "?product=" + Uri.EscapeDataString(product) + "&version=" + Uri.EscapeDataString(version)));
			return doc.DocumentElement;
		}
	}

	public abstract partial class StaticDataProvider
	{
		public virtual string FriendlyName
		{
			get { return GetType().Name; }
		}

		/// <summary>
		/// Whether the provider can fetch bars of that scale itself; otherwise they can only be
		/// made from the bars a data source holds.
		/// </summary>
		public virtual bool SupportsDynamicUpdate(BarScale scale)
		{
			return false;
		}
	}

	/// <summary>
	/// The trade ticket's rules: routes per account, order types per route, decimals per order type.
	/// </summary>
	public abstract partial class BrokerProvider
	{
		public virtual IList<string> RoutesForAccountNumber(string acctNumber)
		{
			return Routes;
		}

		public virtual bool AllowOrderTypeForRoute(string route, OrderType orderType)
		{
			return true;
		}

		public virtual bool AllowDecimalsForExtendedOrderType(string orderType)
		{
			return true;
		}
	}
}
