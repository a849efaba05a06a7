using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Media;
using System.Text;
using System.Windows.Forms;
using Dratefen.Components;
using RalvaLia;
using RalvaLia.ChartControl;
using RalvaLia.DataProviders;

namespace RalvaLiaPro
{
	/// <summary>
	/// The parts the program's windows share: settings, data sets, the providers, the strategy
	/// executor and the trade manager. It is also the host the authentication provider adds its
	/// menu items to. Program data lives in DataPath; on the first start (no settings file there
	/// yet) it is seeded from the Data folder beside the exe.
	/// </summary>
	public partial class MainModule : UserControl, IAuthenticationHost
	{
		private const string SettingsFile = "Settings.txt";
		private readonly List<DynamicMenuItem> dynamicMenuItems = new List<DynamicMenuItem>();
		private readonly List<string> workspaceMenuItems = new List<string>();
		private readonly StaticDataProvider staticProvider;
		private List<Optimizer> optimizers;
		private AutoTradingMode autoTradingEnabled;
		internal AssemblyLoader optimizerLoader;

		public static MainModule Instance { get; private set; }

		/// <summary>
		/// Creates the parts, then the first main window, which also owns the providers' dialogs.
		/// </summary>
		public static MainForm Start()
		{
			Instance = new MainModule();
			Instance.FirstMainForm = new MainForm();
			AuthenticationProvider.MainControl = Instance.FirstMainForm;
			return Instance.FirstMainForm;
		}

		private MainModule()
		{
			AppPath = Path.GetDirectoryName(Application.ExecutablePath);
			DataPath = Application.UserAppDataPath;
			if (!File.Exists(Path.Combine(DataPath, SettingsFile)))
				CopyMissingFiles(Path.Combine(AppPath, "Data"), DataPath);
			Settings = new SettingsManager();
			Settings.RootPath = DataPath;
			Settings.FileName = SettingsFile;
			HelpProvider = new HelpProvider();
			HelpProvider.HelpNamespace = Path.Combine(AppPath, "RalvaLiaPro.chm");
			Renderer = new ChartRenderer();
			Strategies = new StrategyManager(Path.Combine(DataPath, "Strategies"));
			DataRange = new BarDataRange();

			AuthProvider = new DratefenAuthenticationProvider();
			DataSources = new DataSourceManager();
			DataSources.Folder = Path.Combine(DataPath, "DataSets");
			DataSources.BaseDataFolder = Path.Combine(DataPath, "Data");
			DataSources.SettingsHost = Settings;
			DataSources.AuthProvider = AuthProvider;
			DataSources.OnDemandUpdatesEnabled = Settings.Get("OnDemandDataEnabled", true);
			staticProvider = new DratefenStaticProvider();
			staticProvider.Initialize(DataSources);
			DataSources.LoadDataSources(new List<StaticDataProvider> { staticProvider });
			AuthProvider.PreInitialize();
			AuthProvider.Initialize(DataSources, this);

			// the broker that trades real accounts is the one marked as the production provider
			TradeManager = new TradeManager();
			TradeManager.OrdersChanged += TradeManager_OrdersChanged;
			AssemblyLoader brokerLoader = new AssemblyLoader();
			brokerLoader.BaseClass = "BrokerProvider";
			brokerLoader.PathMask = "RalvaLia*.dll";
			brokerLoader.Path = AppPath;
			Type brokerType = brokerLoader.Types.First(t => t.IsDefined(typeof(ProductionBrokerProviderAttribute), false));
			BrokerProvider = (BrokerProvider)brokerLoader.CreateInstance(brokerType);
			BrokerProvider.Initialize(TradeManager, AuthProvider);
			BrokerProvider.RequestUpdates();
			TradeManager.BrokerProvider = BrokerProvider;

			StreamingProvider = new DratefenACTIVStreamingProvider();
			StreamingProvider.Initialize(DataSources);
			Executor = new TradingSystemExecutor();
			optimizerLoader = new AssemblyLoader();
			optimizerLoader.BaseClass = "Optimizer";
			optimizerLoader.Path = AppPath;
		}

		public MainForm FirstMainForm { get; private set; }
		public string AppPath { get; private set; }
		public string DataPath { get; private set; }
		public SettingsManager Settings { get; private set; }
		public HelpProvider HelpProvider { get; private set; }
		public ChartRenderer Renderer { get; private set; }
		public StrategyManager Strategies { get; private set; }
		public DataSourceManager DataSources { get; private set; }
		public AuthenticationProvider AuthProvider { get; private set; }
		public BrokerProvider BrokerProvider { get; private set; }
		public StreamingDataProvider StreamingProvider { get; private set; }
		public TradeManager TradeManager { get; private set; }
		public TradingSystemExecutor Executor { get; private set; }
		public BarDataRange DataRange { get; set; }

		public bool IsAuthenticated
		{
			get { return AuthProvider.LoggedIn; }
		}

		public string DefaultAccountNumber
		{
			get { return Settings.Get("DefaultAccountNumber", ""); }
		}

		public IEnumerable<string> AccountNumbers
		{
			get { return BrokerProvider.Accounts.Select(a => a.AccountNumber); }
		}

		public IEnumerable<DynamicMenuItem> DynamicMenuItems
		{
			get { return dynamicMenuItems; }
		}

		public IEnumerable<string> WorkspaceMenuItems
		{
			get { return workspaceMenuItems; }
		}

		/// <summary>
		/// The code a new code strategy starts with, kept in TemplateCode.txt in DataPath.
		/// </summary>
		public string StrategyTemplateCode
		{
			get
			{
				string file = Path.Combine(DataPath, "TemplateCode.txt");
				return File.Exists(file) ? File.ReadAllText(file) : "";
			}
			set { File.WriteAllText(Path.Combine(DataPath, "TemplateCode.txt"), value); }
		}

		/// <summary>
		/// One of each optimizer found beside the exe.
		/// </summary>
		public IEnumerable<Optimizer> Optimizers
		{
			get
			{
				if (optimizers == null)
					optimizers = optimizerLoader.Types.Select(t => (Optimizer)optimizerLoader.CreateInstance(t)).ToList();
				return optimizers;
			}
		}

		/// <summary>
		/// Setting it shows the new state in every main window.
		/// </summary>
		public AutoTradingMode AutoTradingEnabled
		{
			get { return autoTradingEnabled; }
			set
			{
				autoTradingEnabled = value;
				foreach (MainForm form in MainForms)
					form.ShowAutoTradingState(value);
			}
		}

		private static IEnumerable<MainForm> MainForms
		{
			get { return Application.OpenForms.OfType<MainForm>().ToList(); }
		}

		public void SaveSettings()
		{
			Settings.SaveSettings();
		}

		/// <summary>
		/// Signs in through the authentication provider; then the accounts are read, the main
		/// windows show the session and streaming connects. A refusal shows the provider's message.
		/// </summary>
		public bool Authenticate()
		{
			int days = 0;
			string msg = "";
			if (!AuthProvider.Authenticate(ref days, ref msg))
			{
				if (!string.IsNullOrEmpty(msg))
					MessageBox.Show(FirstMainForm, msg, AuthProvider.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			BrokerProvider.UpdateAccounts();
			foreach (MainForm form in MainForms)
				form.ShowLoggedInState(true);
			if (AuthProvider.AllowStreaming)
				StreamingProvider.ConnectStreaming(FirstMainForm);
			return true;
		}

		public IList<string> AccountTradeTypes(string account)
		{
			return BrokerProvider.AccountTradeTypesAllowed(account, "");
		}

		/// <summary>
		/// Puts the strategy's file first in the list of recently used strategies (8 at most).
		/// </summary>
		public void AddStrategyToMRU(Strategy strategy)
		{
			if (string.IsNullOrEmpty(strategy.FileName))
				return;
			List<string> files = Settings.Get("StrategyMRU", "").Split('|').Where(f => f != "" && f != strategy.FileName).ToList();
			files.Insert(0, strategy.FileName);
			Settings.Set("StrategyMRU", string.Join("|", files.Take(8)));
		}

		public void SetOnDemand(bool onDemand)
		{
			DataSources.OnDemandUpdatesEnabled = onDemand;
			Settings.Set("OnDemandDataEnabled", onDemand);
			foreach (MainForm form in MainForms)
				form.SetOnDemand(onDemand);
		}

		public void PlaySound(Stream sound, bool synchronous)
		{
			SoundPlayer player = new SoundPlayer(sound);
			if (synchronous)
				player.PlaySync();
			else
				player.Play();
		}

		public void ContextSensitiveHelp(string topic)
		{
			if (File.Exists(HelpProvider.HelpNamespace))
				Help.ShowHelp(FirstMainForm, HelpProvider.HelpNamespace, HelpNavigator.Topic, topic);
			else
				MessageBox.Show("The help file is not available.", "Help", MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		/// <summary>
		/// Copies the rows of the list, headers first, as tab-separated lines.
		/// </summary>
		public void CopyListViewToClipboard(ListView listView)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(string.Join("\t", listView.Columns.Cast<ColumnHeader>().Select(c => c.Text)));
			foreach (ListViewItem item in listView.Items)
				sb.AppendLine(string.Join("\t", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)));
			Clipboard.SetText(sb.ToString());
		}

		/// <summary>
		/// Prints a report: the program's name and the title over what fill adds, with the print
		/// dialog and preview unless the settings hide them, on the main window's page settings.
		/// </summary>
		public void PrintReport(string title, bool hypothetical, MainForm mainForm, Action<DataObject> fill)
		{
			DataObject data = new DataObject();
			data.SetData(RalvaLia.PrintReport.fmtBaseTitle.Name, AuthProvider.ApplicationName);
			data.SetData(RalvaLia.PrintReport.fmtTitle.Name, title);
			fill(data);
			RalvaLia.PrintReport report = new RalvaLia.PrintReport(data, hypothetical);
			report.ShowPrintDialog = !Settings.Get("HidePrintDialog", false);
			report.ShowPrintPreview = !Settings.Get("HidePrintPreview", false);
			report.PrintGraphicReport(mainForm == null ? null : mainForm.DefaultPageSettings);
		}

		/// <summary>
		/// An account number in the form it is stored in the settings.
		/// </summary>
		public string EncodeAccountNumber(string account)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(account));
		}

		/// <summary>
		/// An account number from its stored form.
		/// </summary>
		public string DecodeAccountNumber(string stored)
		{
			return Encoding.UTF8.GetString(Convert.FromBase64String(stored));
		}

		#region IAuthenticationHost
		public void AddMenuItem(string text, string parentText, string afterText, ClickMenuItem handler)
		{
			AddMenuItem(text, parentText, afterText, handler, null);
		}

		public void AddMenuItem(string text, string parentText, string afterText, ClickMenuItem handler, Image image)
		{
			DynamicMenuItem item = new DynamicMenuItem();
			item.Text = text;
			item.MainMenuItemText = parentText;
			item.SubMenuItemText = afterText;
			item.OnClick = new EventHandler(handler);
			item.ItemImage = image;
			dynamicMenuItems.Add(item);
		}

		public void AddWorkspaceMenuItem(string text)
		{
			workspaceMenuItems.Add(text);
		}
		#endregion

		private void TradeManager_OrdersChanged(object sender, EventArgs e)
		{
			foreach (MainForm form in MainForms)
				form.OrdersUpdated();
		}

		private static void CopyMissingFiles(string from, string to)
		{
			if (!Directory.Exists(from))
				return;
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
			{
				string target = Path.Combine(to, Path.GetFileName(file));
				if (!File.Exists(target))
					File.Copy(file, target);
			}
			foreach (string dir in Directory.GetDirectories(from))
				CopyMissingFiles(dir, Path.Combine(to, Path.GetFileName(dir)));
		}
	}
}
