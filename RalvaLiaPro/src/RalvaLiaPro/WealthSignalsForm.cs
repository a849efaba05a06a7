/*
 * Shows trading-system signals downloaded from a subscription web service, grouped by system, and
 * turns the selected ones into alerts for the order manager or the quotes window. Logging in
 * stores the credentials in fields, and each later service call sends them with the password
 * hashed. DownloadSignals rebuilds the list and attaches an Alert to each real signal row through
 * its Tag. Placeholder rows have no Alert and are skipped when submitting. The trade-type combo is
 * refilled from the accounts of the selected rows. A timer repeats the download until shortly
 * before the market opens in Eastern time.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using RalvaLia;
using System.Collections.Generic;
using System.Text;
using System.Data;
using RalvaLiaPro.WealthSignalsWebService;
using System.Security.Cryptography;
using System.Drawing;
using Dratefen.Components;

namespace RalvaLiaPro
{

    public class WealthSignalsForm : Form
    {
        /// <summary>
        /// Index into imgOrders for the placeholder row of a system that is under review; the
        /// designer maps 4 to "alert.bmp".
        /// </summary>
        private const int UnderReviewImageIndex = 4;
        /// <summary>
        /// Index into imgOrders for the "No Signals Today" row; the designer maps 5 to "pulse.bmp".
        /// </summary>
        private const int NoSignalsImageIndex = 5;
        /// <summary>
        /// Used in btnQuote_Click to pick the quotes form when the item's account is not found by
        /// the trade manager.
        /// </summary>
        private const AutoTradingMode DefaultAutoTradingMode = AutoTradingMode.Stage;
        /// <summary>
        /// Created on the first login and reused for later attempts.
        /// </summary>
        private WealthSignalsLoginForm loginForm;
        /// <summary>
        /// Time in Eastern time at which the next timer tick may download again; set only by
        /// DownloadSignals.
        /// </summary>
        private DateTime nextAutoUpdate;
        /// <summary>
        /// An empty userName means nobody is logged in, so btnLogin_Click shows the login dialog
        /// again.
        /// </summary>
        private string userName = "";
        /// <summary>
        /// Kept as typed and passed through HashPassword before every service call.
        /// </summary>
        private string password = "";
        /// <summary>
        /// The trade type the user last chose in the combo; PopulateAccountTradeTypes selects it
        /// again after refilling the list when it is still offered.
        /// </summary>
        private string selectedTradeType;
        /// <summary>
        /// Set by the constructor and cleared on FormClosed, so other code can reach the open form
        /// or see that none is open.
        /// </summary>
        public static WealthSignalsForm Instance;
        /// <summary>
        /// True while Select All sets Selected on every row, so the selection handler skips
        /// refilling the combo once per row.
        /// </summary>
        private bool selectingAll;
        /// <summary>
        /// True while the combo is refilled in code, so its SelectedIndexChanged handler leaves
        /// selectedTradeType unchanged.
        /// </summary>
        private bool updatingTradeTypes;

        private IContainer components;
        private ToolStrip toolbar;
        private StatusStrip status;
        private ToolStripButton btnSelectAll;
        private ToolStripButton btnPlaceOrders;
        private ToolStripButton btnStageOrders;
        private ToolStripButton btnQuote;
        private ToolStrip toolbarLogin;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnAssociate;
        private ToolStripStatusLabel statusSignals;
        private ToolStripStatusLabel statusLoggedIn;
        private ToolStripStatusLabel statusLastDownload;
        private ToolStripStatusLabel statusCheckNext;
        private ImageList imgOrders;
        private ToolStripButton btnUpdateSignals;
        private SortableListView lvSignals;
        private ColumnHeader colAction;
        private ColumnHeader colSymbol;
        private ColumnHeader colQty;
        private ColumnHeader colOrderType;
        private ColumnHeader colOrderPrice;
        private ColumnHeader colAccount;
        private ColumnHeader colDownloaded;
        private ToolStripComboBox tscmbAccountTradeType;
        private Timer autoUpdateTimer;
        private ToolStripButton btnLogin;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btnHelp;

        public MainForm MyMainForm
        {
            get { return this.MdiParent as MainForm; }
        }

        public WealthSignalsForm()
        {
            Instance = this;
            InitializeComponent();
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the value with MD5 and returns the 16-byte digest as Base64,
        /// which is always 24 characters long.
        /// </summary>
        private string HashPassword(string value)
        {
            MD5 md5 = MD5.Create();
            byte[] hash = md5.ComputeHash(UTF8Encoding.UTF8.GetBytes(value));
            return Convert.ToBase64String(hash);
        }
     
        /// <summary>
        /// When nobody is logged in, shows the disclaimer once per settings store and then the
        /// login dialog. Cancelling either one leaves the form unchanged.
        /// </summary>
        private void btnLogin_Click(object sender, EventArgs e)
        {
            if (userName == "")
            {
                SettingsManager settings = MainModule.Instance.Settings;
                if (!settings.Get("WealthSignalsShowedLegalDisclaimer", false))
                {
                    WealthSignalsLegalInformationForm form = new WealthSignalsLegalInformationForm();
                    if (form.ShowDialog(this) == DialogResult.Cancel)
                    {
                        // They don't accept the legal agreement.  Bail.
                        return;
                    }
                    settings.Set("WealthSignalsShowedLegalDisclaimer", true);
                }
                if (loginForm == null)
                {
                    loginForm = new WealthSignalsLoginForm();
                }
                DialogResult dialogResult = this.loginForm.ShowDialog(this);
                if (dialogResult == DialogResult.Cancel)
                {
                    return;
                }
                userName = this.loginForm.UserName;
                password = this.loginForm.Password;
            }

            // Fetching the subscribed systems doubles as the credential check. A failure clears
            // the stored credentials so the next click prompts again.
            try
            {
                WealthSignalsWebService.Service service = new WealthSignalsWebService.Service();
                WealthSignalsWebService.Result result = service.GetTradingSystemsBySubscription(userName, HashPassword(this.password));
                if (result.Type != WealthSignalsWebService.ResultType.Success)
                {
                    MessageBox.Show("Login failed: " + result.Type, "WealthSignals Login");
                    userName = "";
                    password = "";
                    return;
                }
                // Only after a successful check are the download and account buttons enabled and
                // the login button disabled for good.
                btnAssociate.Enabled = true;
                btnUpdateSignals.Enabled = true;
                DownloadSignals();
                PopulateAccountTradeTypes();
                btnLogin.Enabled = false;
                btnLogin.Text = "Logged into WealthSignals";
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Gathers the trade types of every account that owns a selected row, looking up each group
        /// only once, and merges them without duplicates into the sorted combo list. If nothing is
        /// selected, the combo is left empty.
        /// </summary>
        internal void PopulateAccountTradeTypes()
        {
            List<String> accountTradeTypes = new List<String>();
            List<ListViewGroup> lvgroups = new List<ListViewGroup>();

            foreach (ListViewItem lvItem in lvSignals.SelectedItems)
            {
                ListViewGroup group = lvItem.Group;
                if (!lvgroups.Contains(group))
                {
                    lvgroups.Add(group);
                    String account = GetAccountForItem(lvItem);
                    IList<string> tradeTypes = MainModule.Instance.AccountTradeTypes(account);
                    foreach (string s in tradeTypes)
                    {
                        if (!accountTradeTypes.Contains(s))
                            accountTradeTypes.Add(s);
                    }
                }
            }
            accountTradeTypes.Sort();

            updatingTradeTypes = true;
            tscmbAccountTradeType.BeginUpdate();
            tscmbAccountTradeType.Items.Clear();

            foreach (string s in accountTradeTypes)
            {
                tscmbAccountTradeType.Items.Add(s);
            }

            // Selection order is the user's earlier choice, then "Margin", then the first entry.
            // For example, with ["Cash","IRA"] and no earlier choice, neither lookup matches and
            // index 0 ("Cash") is selected.
            int idx = -1;
            if (selectedTradeType != null)
            {
                idx = tscmbAccountTradeType.Items.IndexOf(selectedTradeType);
            }
            if (idx == -1)
            {
                idx = tscmbAccountTradeType.Items.IndexOf("Margin");
            }
            if (idx >= 0)
            {
                tscmbAccountTradeType.SelectedIndex = idx;
            }
            if (tscmbAccountTradeType.SelectedIndex == -1 && tscmbAccountTradeType.Items.Count > 0) tscmbAccountTradeType.SelectedIndex = 0;
            updatingTradeTypes = false;
            tscmbAccountTradeType.EndUpdate();
        }

        /// <summary>
        /// Rebuilds the list from the service: one group per subscribed system, tagged with that
        /// system, then one row per signal or a placeholder row. Afterwards it always reschedules
        /// the auto-update, even if the download failed.
        /// </summary>
        private void DownloadSignals()
        {
            statusLastDownload.Text = "Downloading ...";
            // Repaints the status strip now, because the service calls below block the UI thread.
            status.Refresh();
            
            try
            {
                int totalSignals = 0;
                WealthSignalsWebService.Service service = new WealthSignalsWebService.Service();
                WealthSignalsWebService.Result r = service.GetTradingSystemsBySubscription(this.userName, HashPassword(password));

                Array systems = ((Array)r.ResponseObject);

                this.lvSignals.Items.Clear();

                foreach (WealthSignalsWebService.TradingSystems ts in systems)
                {
                    ListViewGroup group = new ListViewGroup(ts.Name);
                    group.Tag = ts;
                    lvSignals.Groups.Add(group);

                    WealthSignalsWebService.Result signalsResult = service.GetSystemSignalsBySubscription(ts.StrongName, this.userName, HashPassword(this.password));
                    Array signals = ((Array)signalsResult.ResponseObject);

                    // A system under review gets an extra placeholder row without an Alert tag, in
                    // addition to any signals it has.
                    if (ts.StatusType == WealthSignalsWebService.SystemStatuses.UnderReview)
                    {
                        ListViewItem item = lvSignals.Items.Add("Under Review");
                        item.ImageIndex = UnderReviewImageIndex;
                        item.Group = group;
                    }
                    totalSignals += signals.Length;
                    foreach (WealthSignalsWebService.SystemSignals signal in signals)
                    {
                        ListViewItem item = lvSignals.Items.Add(signal.ActionType.ToString());
                        // The action enum value is used directly as the image index, so the action
                        // order must match the image list order (0–3: buy, sell, short, cover).
                        item.ImageIndex = (int)signal.ActionType;
                        item.SubItems.Add(signal.Symbol);
                        item.SubItems.Add(signal.Shares.ToString("N0"));
                        item.SubItems.Add(signal.OrderType.ToString());
                        // The two OrderType enums are compared by integer value; market orders
                        // show no price.
                        if ((int)signal.OrderType == (int)OrderType.Market)
                        {
                            item.SubItems.Add("");
                        }
                        else
                        {
                            item.SubItems.Add(((double)signal.OrderPrice).ToString("N2"));
                        }

                        // Placeholder for the Account column (sub-item 5). UpdateAccountColumn
                        // fills it in after all systems are loaded.
                        item.SubItems.Add("");
                        item.SubItems.Add(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString());

                        item.Group = group;

                        Alert a = new Alert();
                        // The Alert mirrors the signal. The service enums are converted to the
                        // local TradeType and OrderType by integer value, so their numbering must
                        // line up. Price is set only when the signal carries one.
                        a.AlertType = (TradeType)Enum.ToObject(typeof(TradeType), (int)signal.ActionType);
                        a.Symbol = signal.Symbol;
                        a.Shares = signal.Shares;
                        a.OrderType = (OrderType)Enum.ToObject(typeof(OrderType), (int)signal.OrderType);
                        a.AlertDate = DateTime.Now;
                        a.WealthSignalsStrategyName = ts.Name;
                        if (signal.OrderPrice != null)
                            a.Price = (double)signal.OrderPrice;

                        a.Account = MainModule.Instance.DefaultAccountNumber;

                        item.Tag = a;
                    }

                    // A system with no signals gets one status row: "No Signals Today" if the
                    // service reports a no-signal report, otherwise "Awaiting Publication".
                    if (signals.Length == 0)
                    {
                        //check to see if they published a "no signals today" report
                        r = service.NoSignalReportExists(ts.StrongName, this.userName, HashPassword(this.password));
                        bool signalsPublished = false;
                        if (r.ResponseObject != null && ((bool)r.ResponseObject))
                        {
                            signalsPublished = true;
                            //Adding a no signals today to the group
                            ListViewItem item = lvSignals.Items.Add("No Signals Today");
                            item.ImageIndex = NoSignalsImageIndex;
                            item.Group = group;
                        }
                        if (!signalsPublished)
                        {
                            ListViewItem item = lvSignals.Items.Add("Awaiting Publication");
                            item.Group = group;
                        }
                    }
                }
                UpdateAccountColumn();
                statusSignals.Text = totalSignals + " Signals Downloaded";
                statusLoggedIn.Text = "Logged In";
                statusLastDownload.Text = "Signals Last Downloaded " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "WealthSignals Download Error");
                statusLastDownload.Text = "Download Error";
            }

            // Before 9:25 Eastern, the next download is scheduled 15 minutes ahead, or 5 minutes
            // ahead during the 9 o'clock hour. For example, 8:50 schedules 9:05, and 9:10
            // schedules 9:15. From 9:25 on, the timer stops for the day.
            DateTime dateTimeNow = EasternNow;
            bool beforeOpen = dateTimeNow.Hour < 9;
            if (dateTimeNow.Hour == 9)
                beforeOpen = dateTimeNow.Minute < 25;
            if (beforeOpen)
            {
                int minsToAdd = 15;
                if (dateTimeNow.Hour == 9)
                    minsToAdd = 5;
                nextAutoUpdate = dateTimeNow.AddMinutes(minsToAdd);
                autoUpdateTimer.Enabled = true;
                statusCheckNext.Text = "Next Auto-Update at " + nextAutoUpdate.ToShortTimeString() + " EST";
            }
            else
            {
                autoUpdateTimer.Enabled = false;
                statusCheckNext.Text = "No more Auto-Updates today";
            }
        }

        /// <summary>
        /// Converts the local clock to UTC using the current zone's name, then from UTC to Eastern
        /// Standard Time.
        /// </summary>
        private DateTime EasternNow
        {
            get
            {
                string localZone = TimeZoneInformation.CurrentTimeZone.Name;
                DateTime utc = TimeZoneInformation.ToUniversalTime(localZone, DateTime.Now);
                DateTime eastern = TimeZoneInformation.ToLocalTime(utc, "Eastern Standard Time");
                return eastern;
            }
        }

        private void btnUpdateSignals_Click(object sender, EventArgs e)
        {
            DownloadSignals();
        }

        /// <summary>
        /// Collects the Alert of each selected row, applies the row's account and a trade type that
        /// account supports, then hands the batch to the trade manager. placeOrders chooses between
        /// placing orders and staging them.
        /// </summary>
        private void SubmitSelectedAlerts(bool placeOrders)
        {
            List<Alert> alertsToSubmit = new List<Alert>();
            alertsToSubmit.Clear();

            // Find the selected signals.

            Alert alert = null;
            IList<string> uiTradeTypes = null;
            string account = null;

            foreach (ListViewItem item in this.lvSignals.SelectedItems)
            {
                alert = ((Alert)item.Tag);
                if (alert == null)
                {
                    continue;
                }
                alertsToSubmit.Add(alert);

                // Set the account.
                string itemAccount = GetAccountForItem(item);
                if (itemAccount != "")
                {
                    alert.Account = itemAccount;
                }

                // Set the account trade types.
                if (itemAccount != account)
                {
                    account = itemAccount;
                    uiTradeTypes = MainModule.Instance.AccountTradeTypes(itemAccount);
                }

                // Set the account type.
                string tradeType = tscmbAccountTradeType.Text;
                if (tradeType != "")
                {
                    // Correct if the account doesn't support the selected type.
                    if (!uiTradeTypes.Contains(tradeType))
                    {
                        if (uiTradeTypes.Contains("Cash"))
                        {
                            tradeType = "Cash";
                        }
                        else if (uiTradeTypes.Count > 0)
                        {
                            tradeType = uiTradeTypes[0];
                        }
                        else
                        {
                            tradeType = "";
                        }
                    }
                    alert.AccountTradeType = tradeType;
                }
            }

            if (alertsToSubmit.Count > 0)
            {
                MainModule.Instance.TradeManager.AddAlerts(alertsToSubmit, placeOrders, false);
                MainModule.Instance.FirstMainForm.OpenOrderManager();
                // Switches the orders view to the first submitted alert's account, or the default
                // account when that one is empty.
                alert = alertsToSubmit[0];
                account = alert.Account;
                if (account == "")
                    account = MainModule.Instance.DefaultAccountNumber;
                OrdersAlertsForm.Instance.SwitchToAccount(account);
            }
        }

        private void btnPlaceOrders_Click(object sender, EventArgs e)
        {
            int num = 0;
            string empty = "";
            // Authenticate reports failure through the string ref. Null means no message is shown,
            // and empty is replaced with a generic text. On success, the combo is refreshed before
            // submitting.
            if (MainModule.Instance.AuthProvider.Authenticate(ref num, ref empty))
            {
                this.PopulateAccountTradeTypes();
                this.SubmitSelectedAlerts(true);
                return;
            }
            if (empty == null)
            {
                return;
            }
            if (empty == "")
            {
                empty = "Log In failure.";
            }
            MessageBox.Show(empty, "Log In");
        }

        private void btnStageOrders_Click(object sender, EventArgs e)
        {
            SubmitSelectedAlerts(false);
        }

        /// <summary>
        /// Assigns an account to the strategy of the first selected row. The account is stored
        /// encoded in the settings under the strategy's strong name, and the Account column is then
        /// refreshed.
        /// </summary>
        private void btnAssociate_Click(object sender, EventArgs e)
        {
            if (lvSignals.SelectedItems.Count == 0)
            {
                return;
            }
            ListViewGroup group = lvSignals.SelectedItems[0].Group;
            TradingSystems system = (TradingSystems)group.Tag;
            string strongName = system.StrongName;
            SettingsManager settings = MainModule.Instance.Settings;
            StrategyAccountForm accountForm = new StrategyAccountForm();
            string account = settings.Get(strongName, "");
            if (account != "")
            {
                try
                {
                    // A stored value that cannot be decoded is treated as no account, so the
                    // dialog opens blank instead of failing.
                    account = MainModule.Instance.DecodeAccountNumber(account);
                }
                catch
                {
                    account = "";
                }
            }
            accountForm.AccountNumber = account;
            accountForm.SetStrategyName("\"" + system.Name.Trim() + "\"");
            using (accountForm)
            {
                if (accountForm.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                account = MainModule.Instance.EncodeAccountNumber(accountForm.AccountNumber);
            }
            settings.Set(strongName, account);
            settings.SaveSettings();
            UpdateAccountColumn();
        }        

        /// <summary>
        /// Only rows with sub-items have an Account column; placeholder rows hold only their text
        /// and are skipped.
        /// </summary>
        private void UpdateAccountColumn()
        {
            foreach (ListViewItem lvItem in lvSignals.Items)
            {
                if (lvItem.SubItems.Count > 3)
                {
                    lvItem.SubItems[5].Text = GetAccountForItem(lvItem);
                }
            }
        }

        /// <summary>
        /// Reads the strategy's stored account, falling back to the default account number. The
        /// default is returned as is, and any other stored value is decoded. Any exception, such as
        /// a missing group or a group Tag that is not a trading system, also yields the default
        /// account.
        /// </summary>
        private string GetAccountForItem(ListViewItem listViewItem)
        {
            try
            {
                SettingsManager setting = MainModule.Instance.Settings;
                ListViewGroup group = listViewItem.Group;
                WealthSignalsWebService.TradingSystems system = (WealthSignalsWebService.TradingSystems)group.Tag;
                string strongName = system.StrongName;
                string account = setting.Get(strongName, MainModule.Instance.DefaultAccountNumber);
                if (account != MainModule.Instance.DefaultAccountNumber)
                {
                    account = MainModule.Instance.DecodeAccountNumber(account);
                }

                return account;
            }
            catch
            {
                return MainModule.Instance.DefaultAccountNumber;
            }
        }

        /// <summary>
        /// The action buttons follow whether anything is selected. The combo is refilled only when
        /// rows remain selected and Select All is not running.
        /// </summary>
        private void lvSignals_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnAssociate.Enabled = (lvSignals.SelectedItems.Count > 0);
            btnPlaceOrders.Enabled = btnAssociate.Enabled;
            btnStageOrders.Enabled = btnAssociate.Enabled;
            btnQuote.Enabled = btnAssociate.Enabled;
            if (lvSignals.SelectedItems.Count == 0)    // Important! top disables these.  This just checks if any left are selected.
                return;
               
            if (selectingAll)
            {
                return;
            }
            PopulateAccountTradeTypes();
        }

        /// <summary>
        /// Sends each selected Alert to the quotes form that matches its account's auto-trading
        /// mode, logging in first if needed. Unlike SubmitSelectedAlerts, it always sets the trade
        /// type, using empty when nothing is chosen in the combo.
        /// </summary>
        private void btnQuote_Click(object sender, EventArgs e)
        {
            string account = null;
            IList<string> uiTradeTypes = null;
            MainForm mainForm = (MainForm)MdiParent;
            if (!MainModule.Instance.IsAuthenticated)
            {
                if (!MainModule.Instance.Authenticate())
                {
                    return;
                }
                PopulateAccountTradeTypes();
            }
            bool alertAdded = false;
            foreach (ListViewItem listViewItem in lvSignals.SelectedItems)
            {
                Alert alert = (Alert)listViewItem.Tag;
                if (alert == null)
                {
                    continue;
                }
                string itemAccount = GetAccountForItem(listViewItem);
                if (itemAccount != "")
                {
                    alert.Account = itemAccount;
                }

                Account acct = MainModule.Instance.TradeManager.FindAccount(itemAccount);
                if (itemAccount != account)
                {
                    account = itemAccount;
                    uiTradeTypes = MainModule.Instance.AccountTradeTypes(itemAccount);
                }

                // Set the account type.
                string tradeType = "";
                if (tscmbAccountTradeType.SelectedIndex >= 0)
                {
                    tradeType = (string)tscmbAccountTradeType.Items[tscmbAccountTradeType.SelectedIndex];
                    // Correct if the account doesn't support the selected type.
                    if (!uiTradeTypes.Contains(tradeType))
                    {
                        if (uiTradeTypes.Contains("Cash"))
                        {
                            tradeType = "Cash";
                        }
                        else if (uiTradeTypes.Count > 0)
                        {
                            tradeType = uiTradeTypes[0];
                        }
                        else
                        {
                            tradeType = "";
                        }
                    }
                }
                alert.AccountTradeType = tradeType;

                QuotesForm quoteForm = mainForm.GetQuoteForm(acct == null ? DefaultAutoTradingMode : acct.AutoTradingMode);

                quoteForm.BringToFront();
                quoteForm.WindowState = FormWindowState.Normal;
                quoteForm.AddAlert(alert);
                alertAdded = true;
            }

            if (!alertAdded)
            {
                MessageBox.Show("No Signals were selected for Monitoring in the Quotes Window.");
            }
        }

        /// <summary>
        /// The timer fires every 15 seconds but downloads only once nextAutoUpdate has passed. It
        /// is disabled first so that DownloadSignals alone decides whether it runs again.
        /// </summary>
        private void autoUpdateTimer_Tick(object sender, EventArgs e)
        {
            DateTime nowTime = EasternNow;
            if (nowTime >= nextAutoUpdate)
            {
                autoUpdateTimer.Enabled = false; //we disable it and it gets enabled from the method below if needed
                DownloadSignals();
            }
        }

        /// <summary>
        /// Selects every row with the per-row combo refill suppressed, then refills the combo once
        /// for the whole selection.
        /// </summary>
        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            selectingAll = true;
            foreach (ListViewItem lvItem in lvSignals.Items)
            {
                lvItem.Selected = true;
            }
            selectingAll = false;
            PopulateAccountTradeTypes();
        }

        private void WealthSignalsForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            Instance = null;
        }

        private void tscmbAccountTradeType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (updatingTradeTypes)
                return;
            if (tscmbAccountTradeType.SelectedIndex >= 0)
                selectedTradeType = (string)tscmbAccountTradeType.Items[tscmbAccountTradeType.SelectedIndex];
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            MainModule.Instance.ContextSensitiveHelp("WealthSignals_Trader.htm");
        }

        private void WealthSignalsForm_Load(object sender, EventArgs e)
        {
            MainModule.Instance.HelpProvider.SetHelpNavigator(this, HelpNavigator.Topic);
            MainModule.Instance.HelpProvider.SetHelpKeyword(this, "WealthSignals_Trader.htm");          
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbars, status strip and signal list. The column order (Action, Symbol,
        /// Qty, Order Type, Order Price, Account, Downloaded) fixes the sub-item indices that
        /// DownloadSignals and UpdateAccountColumn use. Image indices 0–5 match the action values
        /// and the two constants, and the auto-update timer is set to tick every 15 seconds.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(WealthSignalsForm));
            ListViewGroup listViewGroup1 = new ListViewGroup("Wealth-Signals Strategy: Nomad 1", HorizontalAlignment.Left);
            ListViewGroup listViewGroup2 = new ListViewGroup("Wealth-Signals Strategy: VK Bands", HorizontalAlignment.Left);
            ListViewGroup listViewGroup3 = new ListViewGroup("Wealth-Signals Strategy: Infrequent Trader", HorizontalAlignment.Left);
            ListViewGroup listViewGroup4 = new ListViewGroup("Wealth-Signals Strategy: Lazy Author", HorizontalAlignment.Left);
            this.toolbar = new ToolStrip();
            this.btnSelectAll = new ToolStripButton();
            this.tscmbAccountTradeType = new ToolStripComboBox();
            this.btnPlaceOrders = new ToolStripButton();
            this.btnStageOrders = new ToolStripButton();
            this.btnQuote = new ToolStripButton();
            this.status = new StatusStrip();
            this.statusSignals = new ToolStripStatusLabel();
            this.statusLoggedIn = new ToolStripStatusLabel();
            this.statusLastDownload = new ToolStripStatusLabel();
            this.statusCheckNext = new ToolStripStatusLabel();
            this.toolbarLogin = new ToolStrip();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.btnUpdateSignals = new ToolStripButton();
            this.btnAssociate = new ToolStripButton();
            this.imgOrders = new ImageList(this.components);
            this.lvSignals = new SortableListView();
            this.colAction = new ColumnHeader();
            this.colSymbol = new ColumnHeader();
            this.colQty = new ColumnHeader();
            this.colOrderType = new ColumnHeader();
            this.colOrderPrice = new ColumnHeader();
            this.colAccount = new ColumnHeader();
            this.colDownloaded = new ColumnHeader();
            this.autoUpdateTimer = new Timer(this.components);
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.btnHelp = new ToolStripButton();
            this.btnLogin = new ToolStripButton();
            this.toolbar.SuspendLayout();
            this.status.SuspendLayout();
            this.toolbarLogin.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolbar
            // 
            this.toolbar.GripStyle = ToolStripGripStyle.Hidden;
            this.toolbar.Items.AddRange(new ToolStripItem[] {
                this.btnSelectAll,
                this.tscmbAccountTradeType,
                this.btnPlaceOrders,
                this.btnStageOrders,
                this.btnQuote});
            this.toolbar.Location = new Point(0, 25);
            this.toolbar.Name = "toolbar";
            this.toolbar.Size = new Size(686, 25);
            this.toolbar.TabIndex = 0;
            this.toolbar.Text = "toolStrip1";
            // 
            // btnSelectAll
            // 
            this.btnSelectAll.Image = (Image)resources.GetObject("btnSelectAll.Image");
            this.btnSelectAll.ImageTransparentColor = Color.Magenta;
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Size = new Size(75, 22);
            this.btnSelectAll.Text = "Select All";
            this.btnSelectAll.Click += new EventHandler(this.btnSelectAll_Click);
            // 
            // tscmbAccountTradeType
            // 
            this.tscmbAccountTradeType.AutoToolTip = true;
            this.tscmbAccountTradeType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.tscmbAccountTradeType.Name = "tscmbAccountTradeType";
            this.tscmbAccountTradeType.Size = new Size(80, 25);
            this.tscmbAccountTradeType.ToolTipText = "Trade Type for Buy and Sell Alerts";
            this.tscmbAccountTradeType.SelectedIndexChanged += new EventHandler(this.tscmbAccountTradeType_SelectedIndexChanged);
            // 
            // btnPlaceOrders
            // 
            this.btnPlaceOrders.Enabled = false;
            this.btnPlaceOrders.Image = (Image)resources.GetObject("btnPlaceOrders.Image");
            this.btnPlaceOrders.ImageTransparentColor = Color.Magenta;
            this.btnPlaceOrders.Name = "btnPlaceOrders";
            this.btnPlaceOrders.Size = new Size(93, 22);
            this.btnPlaceOrders.Text = "Place Orders";
            this.btnPlaceOrders.ToolTipText = "Place Orders for selected Alerts";
            this.btnPlaceOrders.Click += new EventHandler(this.btnPlaceOrders_Click);
            // 
            // btnStageOrders
            // 
            this.btnStageOrders.Enabled = false;
            this.btnStageOrders.Image = (Image)resources.GetObject("btnStageOrders.Image");
            this.btnStageOrders.ImageTransparentColor = Color.Magenta;
            this.btnStageOrders.Name = "btnStageOrders";
            this.btnStageOrders.Size = new Size(94, 22);
            this.btnStageOrders.Text = "Stage Orders";
            this.btnStageOrders.ToolTipText = "Stage Orders for selected Alerts";
            this.btnStageOrders.Click += new EventHandler(this.btnStageOrders_Click);
            // 
            // btnQuote
            // 
            this.btnQuote.Enabled = false;
            this.btnQuote.Image = (Image)resources.GetObject("btnQuote.Image");
            this.btnQuote.ImageTransparentColor = Color.Magenta;
            this.btnQuote.Name = "btnQuote";
            this.btnQuote.Size = new Size(171, 22);
            this.btnQuote.Text = "Monitor in Quotes Window";
            this.btnQuote.ToolTipText = "Monitor selected Alerts in Quotes Window";
            this.btnQuote.Click += new EventHandler(this.btnQuote_Click);
            // 
            // status
            // 
            this.status.Items.AddRange(new ToolStripItem[] {
                this.statusSignals,
                this.statusLoggedIn,
                this.statusLastDownload,
                this.statusCheckNext});
            this.status.Location = new Point(0, 401);
            this.status.Name = "status";
            this.status.Size = new Size(686, 24);
            this.status.TabIndex = 1;
            this.status.Text = "statusStrip1";
            // 
            // statusSignals
            // 
            this.statusSignals.BorderSides = ToolStripStatusLabelBorderSides.Right;
            this.statusSignals.Name = "statusSignals";
            this.statusSignals.Size = new Size(57, 19);
            this.statusSignals.Text = "0 Signals";
            // 
            // statusLoggedIn
            // 
            this.statusLoggedIn.BorderSides = ToolStripStatusLabelBorderSides.Right;
            this.statusLoggedIn.Name = "statusLoggedIn";
            this.statusLoggedIn.Size = new Size(87, 19);
            this.statusLoggedIn.Text = "Not Logged in";
            // 
            // statusLastDownload
            // 
            this.statusLastDownload.BorderSides = ToolStripStatusLabelBorderSides.Right;
            this.statusLastDownload.Name = "statusLastDownload";
            this.statusLastDownload.Size = new Size(141, 19);
            this.statusLastDownload.Text = "Signals Not Downloaded";
            // 
            // statusCheckNext
            // 
            this.statusCheckNext.Name = "statusCheckNext";
            this.statusCheckNext.Size = new Size(0, 19);
            // 
            // toolbarLogin
            // 
            this.toolbarLogin.GripStyle = ToolStripGripStyle.Hidden;
            this.toolbarLogin.Items.AddRange(new ToolStripItem[] {
                this.btnLogin,
                this.toolStripSeparator1,
                this.btnUpdateSignals,
                this.btnAssociate,
                this.toolStripSeparator2,
                this.btnHelp});
            this.toolbarLogin.Location = new Point(0, 0);
            this.toolbarLogin.Name = "toolbarLogin";
            this.toolbarLogin.Size = new Size(686, 25);
            this.toolbarLogin.TabIndex = 3;
            this.toolbarLogin.Text = "toolStrip1";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(6, 25);
            // 
            // btnUpdateSignals
            // 
            this.btnUpdateSignals.Enabled = false;
            this.btnUpdateSignals.Image = (Image)resources.GetObject("btnUpdateSignals.Image");
            this.btnUpdateSignals.ImageTransparentColor = Color.Magenta;
            this.btnUpdateSignals.Name = "btnUpdateSignals";
            this.btnUpdateSignals.Size = new Size(121, 22);
            this.btnUpdateSignals.Text = "Download Signals";
            this.btnUpdateSignals.Click += new EventHandler(this.btnUpdateSignals_Click);
            // 
            // btnAssociate
            // 
            this.btnAssociate.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.btnAssociate.Enabled = false;
            this.btnAssociate.Image = (Image)resources.GetObject("btnAssociate.Image");
            this.btnAssociate.ImageTransparentColor = Color.Magenta;
            this.btnAssociate.Name = "btnAssociate";
            this.btnAssociate.Size = new Size(87, 22);
            this.btnAssociate.Text = "Set Account ...";
            this.btnAssociate.Click += new EventHandler(this.btnAssociate_Click);
            // 
            // imgOrders
            // 
            this.imgOrders.ImageStream = (ImageListStreamer)resources.GetObject("imgOrders.ImageStream");
            this.imgOrders.TransparentColor = Color.Silver;
            this.imgOrders.Images.SetKeyName(0, "buy.bmp");
            this.imgOrders.Images.SetKeyName(1, "sell.bmp");
            this.imgOrders.Images.SetKeyName(2, "short.bmp");
            this.imgOrders.Images.SetKeyName(3, "cover.bmp");
            this.imgOrders.Images.SetKeyName(4, "alert.bmp");
            this.imgOrders.Images.SetKeyName(5, "pulse.bmp");
            // 
            // lvSignals
            // 
            this.lvSignals.Columns.AddRange(new ColumnHeader[] {
                this.colAction,
                this.colSymbol,
                this.colQty,
                this.colOrderType,
                this.colOrderPrice,
                this.colAccount,
                this.colDownloaded});
            this.lvSignals.Dock = DockStyle.Fill;
            this.lvSignals.FullRowSelect = true;
            listViewGroup1.Header = "Wealth-Signals Strategy: Nomad 1";
            listViewGroup1.Name = "listViewGroup1";
            listViewGroup1.Tag = "Nomad 1";
            listViewGroup2.Header = "Wealth-Signals Strategy: VK Bands";
            listViewGroup2.Name = "listViewGroup2";
            listViewGroup2.Tag = "VK Bands";
            listViewGroup3.Header = "Wealth-Signals Strategy: Infrequent Trader";
            listViewGroup3.Name = "listViewGroup3";
            listViewGroup3.Tag = "Infrequent Trader";
            listViewGroup4.Header = "Wealth-Signals Strategy: Lazy Author";
            listViewGroup4.Name = "listViewGroup4";
            listViewGroup4.Tag = "Lazy Author";
            this.lvSignals.Groups.AddRange(new ListViewGroup[] {
                listViewGroup1,
                listViewGroup2,
                listViewGroup3,
                listViewGroup4});
            this.lvSignals.HideSelection = false;
            this.lvSignals.Location = new Point(0, 50);
            this.lvSignals.Name = "lvSignals";
            this.lvSignals.Size = new Size(686, 351);
            this.lvSignals.SmallImageList = this.imgOrders;
            this.lvSignals.TabIndex = 4;
            this.lvSignals.UseCompatibleStateImageBehavior = false;
            this.lvSignals.View = View.Details;
            this.lvSignals.SelectedIndexChanged += new EventHandler(this.lvSignals_SelectedIndexChanged);
            // 
            // colAction
            // 
            this.colAction.Text = "Action";
            this.colAction.Width = 127;
            // 
            // colSymbol
            // 
            this.colSymbol.Text = "Symbol";
            this.colSymbol.Width = 62;
            // 
            // colQty
            // 
            this.colQty.Text = "Qty";
            this.colQty.TextAlign = HorizontalAlignment.Right;
            this.colQty.Width = 62;
            // 
            // colOrderType
            // 
            this.colOrderType.Text = "Order Type";
            this.colOrderType.TextAlign = HorizontalAlignment.Right;
            this.colOrderType.Width = 76;
            // 
            // colOrderPrice
            // 
            this.colOrderPrice.Text = "Order Price";
            this.colOrderPrice.TextAlign = HorizontalAlignment.Right;
            this.colOrderPrice.Width = 72;
            // 
            // colAccount
            // 
            this.colAccount.Text = "Account";
            this.colAccount.Width = 90;
            // 
            // colDownloaded
            // 
            this.colDownloaded.Text = "Date/time Downloaded";
            this.colDownloaded.Width = 137;
            // 
            // autoUpdateTimer
            // 
            this.autoUpdateTimer.Interval = 15000;
            this.autoUpdateTimer.Tick += new EventHandler(this.autoUpdateTimer_Tick);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(6, 25);
            // 
            // btnHelp
            // 
            this.btnHelp.Image = (Image)resources.GetObject("btnHelp.Image");
            this.btnHelp.ImageTransparentColor = Color.White;
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new Size(52, 22);
            this.btnHelp.Text = "Help";
            this.btnHelp.Click += new EventHandler(this.btnHelp_Click);
            // 
            // btnLogin
            // 
            this.btnLogin.Image = (Image)resources.GetObject("btnLogin.Image");
            this.btnLogin.ImageTransparentColor = Color.Magenta;
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new Size(151, 22);
            this.btnLogin.Text = "Log in to WealthSignals";
            this.btnLogin.Click += new EventHandler(this.btnLogin_Click);
            // 
            // WealthSignalsForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(686, 425);
            this.Controls.Add(this.lvSignals);
            this.Controls.Add(this.toolbar);
            this.Controls.Add(this.toolbarLogin);
            this.Controls.Add(this.status);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "WealthSignalsForm";
            this.Text = "WealthSignals Trader ";
            this.FormClosed += new FormClosedEventHandler(this.WealthSignalsForm_FormClosed);
            this.Load += new EventHandler(this.WealthSignalsForm_Load);
            this.toolbar.ResumeLayout(false);
            this.toolbar.PerformLayout();
            this.status.ResumeLayout(false);
            this.status.PerformLayout();
            this.toolbarLogin.ResumeLayout(false);
            this.toolbarLogin.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
