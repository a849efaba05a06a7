using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using log4net;
using RalvaLia;
using RalvaLia.Controls;
using RalvaLia.DataProviders;
using Dratefen.Components;

namespace RalvaLia.DataProviders
{
    [ToolboxItem(false)]
    public partial class SymbolManagement : DataBehaviorUserControl
    {
        private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// -1 means no threshold has been set in this process yet. The getter then reads the
        /// settings file, with a default of 3.
        /// </summary>
        private static int _errorThreshold = -1;
        private static bool _comingFromWebService = false;
        private static bool _inDataRelocation = false;

        /// <summary>
        /// Starts true so that controls filled from settings during load don't write the settings
        /// back.
        /// </summary>
        private bool fInitializing = true;

        private static string _defaultDataLocation;
        private static SettingsManager _quarantineList;
        private static SettingsManager _errorCountList;
        private static SettingsManager _quarantineSettings;
        private static StaticDataProvider _staticDataProvider;
        private static SettingsManager _smDataRelocation;

        /// <summary>
        /// All state here is static, so this constructor replaces the provider and the default
        /// location for every instance.
        /// </summary>
        public SymbolManagement(StaticDataProvider sdp)
        {
            _staticDataProvider = sdp;
            // A trailing backslash is required by SettingsDataLocation, which appends a folder
            // name directly.
            _defaultDataLocation = _staticDataProvider.DataHost.BaseDataFolder + @"\";

            InitializeSymbolManagement();
            Initialize(sdp.DataHost);
        }

        public SymbolManagement()
        {
            //DataHost.BaseDataFolder info only available if not initializing the client
            //Not really great behavior, so hackish solution
            //Values used during the WebService program execution are not used by the client program
            if (!_comingFromWebService)
                _defaultDataLocation = Application.UserAppDataPath + @"\Data\";

            InitializeSymbolManagement();
        }

        private void InitializeSymbolManagement()
        {
            InitializeComponent();
            InitializeQuarantineSettings();
            InitializeDataRelocation();

            // Setting Value fires SymQuarErrorNum_ValueChanged, which writes the threshold back
            // and saves it. The designer leaves the NumericUpDown range at 0..100, and a stored
            // value outside that range throws ArgumentOutOfRangeException.
            SymQuarErrorNum.Value = ErrorThreshold;
            // This fires CheckedChanged only when the value differs from the unchecked default. It
            // then saves QuarantineEnabled again.
            QuarantineEnabledCheckBox.Checked = QuarantineEnabled;
        }

        /// <summary>
        /// Under the web service this leaves _quarantineSettings null.
        /// </summary>
        static void InitializeQuarantineSettings()
        {
            //Quarantine settings are only used client-side, never by the WebService
            if (_comingFromWebService)
                return;

            _quarantineSettings = new SettingsManager();

            _quarantineSettings.RootPath = SettingsDataLocation;

            if (!Directory.Exists(_quarantineSettings.RootPath))
                Directory.CreateDirectory(_quarantineSettings.RootPath);

            // Same folder and file as _smDataRelocation. Two managers share one file, with
            // separate keys: QuarantineEnabled/ErrorThreshold here,
            // DataRelocationEnabled/DataLocation there.
            _quarantineSettings.FileName = "SymbolManagementProperties.txt";
        }

        public static SettingsManager QuarantineList
        {
            get
            {
                // The root path is chosen once, on first access. Relocation changes made later in
                // the process don't move this list.
                if (_quarantineList == null)
                {
                    _quarantineList = new SettingsManager();
                    //NOTE: If the user has opted to use the relocated Data Root directory
                    // we will put all of these settings data files into the same directory
                    // where our data files are located.  Overwrite the default altered
                    // RootPath variable with our new value.  If we don't do this, then
                    // the settings will now be set to the user data drive and not the new
                    // data drive, which will look like we did not save our settings.
                    // When we overwrite this RootPath variable, the settings managers
                    // should function as expected without needing any changed code
                    if (DataRelocationEnabled)
                        _quarantineList.RootPath = DataLocation + @"\" + "DratefenStaticProvider";
                    else
                        _quarantineList.RootPath = SettingsDataLocation;

                    _quarantineList.FileName = "SymbolQuarantineList.txt";
                }

                return _quarantineList;
            }
        }

        /// <summary>
        /// Unlike QuarantineList, this always stays under SettingsDataLocation, even when data is
        /// relocated.
        /// </summary>
        public static SettingsManager ErrorCountList
        {
            get
            {
                if (_errorCountList == null)
                {
                    _errorCountList = new SettingsManager();
                    _errorCountList.RootPath = SettingsDataLocation;
                    // Keep this file name as it is, since it locates counts already saved on disk.
                    _errorCountList.FileName = "SymbolErorCountList.txt";
                }

                return _errorCountList;
            }

        }

        public static bool QuarantineEnabled
        {
            get
            {
                if (_comingFromWebService)
                    return false;

                if (_quarantineSettings == null)
                    InitializeQuarantineSettings();

                // Defaults to on when no setting is stored. Under the web service it always reads
                // as off.
                return _quarantineSettings.Get("QuarantineEnabled", true);
            }
            set
            {
                if (_quarantineSettings == null)
                    InitializeQuarantineSettings();

                _quarantineSettings.Set("QuarantineEnabled", value);
                _quarantineSettings.SaveSettings();
            }
        }

        /// <summary>
        /// Like QuarantineEnabled, both accessors create _quarantineSettings when needed. Under the
        /// web service there is none: the default 3 is read and a set value is kept in this
        /// process only.
        /// </summary>
        public static int ErrorThreshold
        {
            get
            {
                if (_quarantineSettings == null)
                    InitializeQuarantineSettings();

                if (_errorThreshold == -1)
                    return _quarantineSettings == null ? 3 : _quarantineSettings.Get("ErrorThreshold", 3);
                else
                    return _errorThreshold;
            }
            set
            {
                _errorThreshold = value;
                if (_quarantineSettings == null)
                    InitializeQuarantineSettings();
                if (_quarantineSettings == null)
                    return;
                _quarantineSettings.Set("ErrorThreshold", value);
                _quarantineSettings.SaveSettings();
            }
        }

        public static bool comingFromWebService
        {
            get { return _comingFromWebService; }
            set { _comingFromWebService = value; }
        }

        private void SymQuarErrorNum_ValueChanged(object sender, EventArgs e)
        {
            // Value is a whole number in 0..100, so the Int16 conversion can't overflow.
            ErrorThreshold = Convert.ToInt16(((NumericUpDown)sender).Value);
        }

        /// <summary>
        /// Fires on both show and hide, and is also called directly after edits. The list shows
        /// only the keys of QuarantineList.
        /// </summary>
        private void SymbolManagement_VisibleChanged(object sender, EventArgs e)
        {
            SymQuarListView.Items.Clear();
            foreach (KeyValuePair<string, string> kp in QuarantineList.Settings)
            {
                ListViewItem lvi = new ListViewItem(kp.Key);
                SymQuarListView.Items.Add(lvi);
            }
        }

        private void QuarantineEnabledCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (((CheckBox)sender).Checked)
                QuarantineEnabled = true;
            else
                QuarantineEnabled = false;
        }

        private void SymQuarListView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // Deselecting one item of several leaves the others selected, so the count decides.
            if (((ListView)sender).SelectedItems.Count > 0)
            {
                SymQuarDeleteSym.Enabled = true;
                SymQuarRestoreSym.Enabled = true;

                // Renaming needs exactly one selected symbol. Setting SymQuarOldSym.Text also
                // fires its TextChanged handler.
                if (((ListView)sender).SelectedItems.Count == 1)
                {
                    SymQuarChangeSym.Enabled = true;
                    SymQuarOldSym.Text = ((ListView)sender).SelectedItems[0].Text;
                    SymQuarNewSym.Enabled = true;
                }
                else
                {
                    SymQuarChangeSym.Enabled = false;
                    SymQuarOldSym.Text = "";
                    SymQuarNewSym.Enabled = false;
                }

            }
            else
            {
                SymQuarDeleteSym.Enabled = false;
                SymQuarRestoreSym.Enabled = false;
                SymQuarChangeSym.Enabled = false;
                SymQuarNewSym.Enabled = false;
                SymQuarOldSym.Text = "";
            }
        }

        private void SymQuarDeleteSym_Click(object sender, EventArgs e)
        {
            // Only QuarantineList.Settings changes inside the loop. The list view is rebuilt after
            // it, which keeps SelectedItems stable while it is enumerated.
            foreach (ListViewItem lvi in SymQuarListView.SelectedItems)
            {
                QuarantineList.Settings.Remove(lvi.Text);

                //look for the proper DratefenStaticProvider.  Found the first match and call
                //it complete. Previously we were trying to call DeleteSymbolFromFile for all
                //Static Providers since it took a symbol, but this is wrong since there's
                //only one symbol directory for all StaticDataProviders.  So now the proper
                //dataSource is found and the symbol deletion is appropriate
                foreach (DataSource ds in _staticDataProvider.DataHost.DataSources)
                {
                    // Only the first static data source holding the symbol is used. All of them
                    // share one symbol directory.
                    if (ds.Symbols.Contains(lvi.Text))
                    {
                        if ((ds.ProviderName.Equals("DratefenStaticProvider")) || (ds.ProviderName.Equals("EduStaticProvider")))
                        {
                            ds.Provider.DeleteSymbolDataFile(ds, lvi.Text);
                            base.DataHost.DeleteSymbolFromDataSets(lvi.Text, ds.Provider);
                            break;
                        }
                    }
                }

                //DataHost.DeleteSymbolFromDataFile calls Provider.DeleteSymbolDataFile(ds, symData) -> BarData.DeleteSymbol(symData)
                //The delete from DataSet and from BarData call only DeleteSymbolFromFile(symbol, true), ignoring the new list after
                //the deletion (false by default).  So lets do that ourselves with the complete deletion of the file using the DataStore

                //Gather the list of BarDataScales from DataStore and from the current loaded DratefenStaticProviders
                List<BarDataScale> BarScales = new List<BarDataScale>();

                //DataStore wasn't picking up existing bardatascales for multiscale files
                //had to add a dataprovider property to the ds then declare it and get it from there
                DataStore dstore = _staticDataProvider.DataStore;
                // Merges the scales found on disk with those of the loaded data sources, without
                // duplicates, so each file is removed once per scale.
                foreach (BarDataScale bds in dstore.GetExistingBarScales())
                    if (!BarScales.Contains(bds))
                        BarScales.Add(bds);

                foreach (DataSource d in _staticDataProvider.DataHost.DataSources)
                    if (!BarScales.Contains(d.BarDataScale))
                        BarScales.Add(d.BarDataScale);

                //Remove the symbol's file for every scale in the BarScales list
                foreach (BarDataScale bds in BarScales)
                    dstore.RemoveFile(lvi.Text, bds.Scale, bds.BarInterval);
            }

            // Saved once, after every selected symbol has been handled.
            QuarantineList.SaveSettings();
            SymbolManagement_VisibleChanged(sender, e);
            SymQuarDeleteSym.Enabled = false;
            SymQuarRestoreSym.Enabled = false;
            SymQuarOldSym.Text = "";
            SymQuarNewSym.Text = "";
            SymQuarChangeSym.Enabled = false;
            SymQuarNewSym.Enabled = false;
        }

        private void SymQuarRestoreSym_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem lvi in SymQuarListView.SelectedItems)
                QuarantineList.Settings.Remove(lvi.Text);

            QuarantineList.SaveSettings();
            SymbolManagement_VisibleChanged(sender, e);
            SymQuarRestoreSym.Enabled = false;
            SymQuarDeleteSym.Enabled = false;
            SymQuarOldSym.Text = "";
            SymQuarNewSym.Text = "";
            SymQuarChangeSym.Enabled = false;
            SymQuarNewSym.Enabled = false;
        }

        private void SymQuarChangeSym_Click(object sender, EventArgs e)
        {
            string oldsym = SymQuarOldSym.Text;
            string newsym = SymQuarNewSym.Text;

            if (!String.IsNullOrEmpty(oldsym) && !String.IsNullOrEmpty(newsym))
            {
                DataSourceManager dsm = new DataSourceManager();
                foreach (DataSource ds in _staticDataProvider.DataHost.DataSources)
                {
                    if (ds.Symbols.Contains(oldsym))
                    {
                        if ((ds.ProviderName.Equals("DratefenStaticProvider")) || (ds.ProviderName.Equals("EduStaticProvider")))
                        {
                            DataStore dstore = new DataStore(DataHost.BaseDataFolder, ds.Provider.GetType().Name, "WL");
                            BarsLoader bl = new BarsLoader();
                            bl.BarDataScale = ds.BarDataScale;
                            Bars bars = bl.GetData(ds, oldsym);

                            // The first call uses the old symbol, so a copy is made only when the
                            // old file exists.
                            if (File.Exists(dstore.FileNameForBars(bars)))
                            {
                                bars.Symbol = newsym; //Must be assigned here so the proper file name is created based on the new symbol
                                string filename = dstore.FileNameForBars(bars);
                                bars.SaveToFile(filename);
                            }

                            //Previously the SymbolQuarantineList BarData outputted intermediate Dates
                            //had to add a case to modifyDataSourceSymbols which controls what symbols
                            //are allowed in the DratefenStaticProvider Data Sets
                            ds.Symbols.Add(newsym);
                            dsm.ModifyDataSourceSymbols(ds, ds.Symbols);
                        }
                    }
                }

                //The delete from DataSet and from BarData call only DeleteSymbolFromFile(symbol, true), ignoring the new list after
                //the deletion (false by default).  So lets do that ourselves with the complete deletion of the file using the DataStore
                foreach (DataSource ds in _staticDataProvider.DataHost.DataSources)
                {
                    if (ds.Symbols.Contains(oldsym))
                    {
                        if ((ds.ProviderName.Equals("DratefenStaticProvider")) || (ds.ProviderName.Equals("EduStaticProvider")))
                        {
                            ds.Provider.DeleteSymbolDataFile(ds, oldsym);
                        }
                    }
                }

                //DataHost.DeleteSymbolFromDataFile calls Provider.DeleteSymbolDataFile(ds, symData) -> BarData.DeleteSymbol(symData)
                //The delete from DataSet and from BarData call only DeleteSymbolFromFile(symbol, true), ignoring the new list after
                //the deletion (false by default).  So lets do that ourselves with the complete deletion of the file using the DataStore
                foreach (DataSource ds in _staticDataProvider.DataHost.DataSources)
                {
                    // DeleteSymbolFromDataSets runs once, with the first static provider found.
                    if ((ds.ProviderName.Equals("DratefenStaticProvider")) || (ds.ProviderName.Equals("EduStaticProvider")))
                    {
                        base.DataHost.DeleteSymbolFromDataSets(oldsym, ds.Provider);
                        break;
                    }
                }
            }

            // This runs even when the rename was skipped because the new symbol was empty. The old
            // symbol then leaves quarantine unchanged, as in a restore.
            QuarantineList.Settings.Remove(oldsym);
            SymbolManagement_VisibleChanged(sender, e);
            QuarantineList.SaveSettings();
            SymQuarOldSym.Text = "";
            SymQuarNewSym.Text = "";
            SymQuarChangeSym.Enabled = false;
            SymQuarDeleteSym.Enabled = false;
            SymQuarRestoreSym.Enabled = false;
            SymQuarNewSym.Enabled = false;
        }

        private void SymQuarOldSym_TextChanged(object sender, EventArgs e)
        {
            // An empty old symbol also clears the new symbol and disables renaming.
            if (((TextBox)sender).Text == String.Empty)
            {
                SymQuarNewSym.Text = "";
                SymQuarNewSym.Enabled = false;
                SymQuarChangeSym.Enabled = false;
            }
            else
            {
                SymQuarChangeSym.Enabled = true;
                SymQuarNewSym.Enabled = true;
            }
        }

        #region DataRelocation
        void InitializeDataRelocation()
        {
            //Static variables throw errors under web service
            if (_comingFromWebService)
                return;

            if (_smDataRelocation == null)
                InitializeDataRelocationSettings();

            // While this is true, setting Checked and Text below raises their change events
            // without saving anything or flagging the location as changed. Under the web service
            // this method returns early, and the flag stays true for good.
            fInitializing = true;
            cbRelocateData.Checked = DataRelocationEnabled;
            txbxDataLocation.Text = DataLocation;
            fInitializing = false;
        }

        static void InitializeDataRelocationSettings()
        {
            _smDataRelocation = new SettingsManager();

            _smDataRelocation.RootPath = SettingsDataLocation;
            _smDataRelocation.FileName = "SymbolManagementProperties.txt";
        }

        /// <summary>
        /// Relies on DefaultDataLocation ending with a backslash. Both assignments add one, so
        /// "...\Data\" becomes "...\Data\DratefenStaticProvider". A null DefaultDataLocation
        /// concatenates as empty, leaving only the folder name.
        /// </summary>
        private static string SettingsDataLocation
        {
            get { return DefaultDataLocation + @"DratefenStaticProvider"; }
        }

        /// <summary>
        /// The getter has a side effect. Outside the relocation panel it validates the stored path
        /// and can disable relocation with a dialog.
        /// </summary>
        public static Boolean DataRelocationEnabled
        {
            get
            {
                //Static variables throw errors under web service
                if (_comingFromWebService)
                    return false;

                if (_smDataRelocation == null)
                    InitializeDataRelocationSettings();

                //Want to validate all environments because new settings or migrated must check the location
                if (!_inDataRelocation)
                    ValidateRelocation();

                return _smDataRelocation.Get("DataRelocationEnabled", false);
            }
            set
            {
                _smDataRelocation.Set("DataRelocationEnabled", value);
                _smDataRelocation.SaveSettings();
            }
        }

        public static string DataLocation
        {
            get
            {
                if (_smDataRelocation == null)
                    InitializeDataRelocationSettings();

                return _smDataRelocation.Get("DataLocation", DefaultDataLocation);
            }
            set
            {
                _smDataRelocation.Set("DataLocation", value);
                _smDataRelocation.SaveSettings();
            }
        }

        /// <summary>
        /// Resolved lazily, in this order: the value set by a constructor, then the provider's
        /// BaseDataFolder, then the user app-data Data folder. Under the web service it returns
        /// whatever was stored, possibly null.
        /// </summary>
        public static string DefaultDataLocation
        {
            get
            {
                //DataHost.BaseDataFolder info only available if not initializing the client
                if (!_comingFromWebService)
                    if (_defaultDataLocation == null)
                        if (_staticDataProvider != null)
                            _defaultDataLocation = _staticDataProvider.DataHost.BaseDataFolder + @"\";
                        else
                            _defaultDataLocation = Application.UserAppDataPath + @"\Data\";


                return _defaultDataLocation;
            }
        }

        /// <summary>
        /// Ensure that the DataLocation set in the settings file is valid.  The normal control is through the UI, but the user has access to the settings file
        /// that can be changed outside of WL and then invalidate the value
        /// </summary>
        private static Boolean ValidateRelocation()
        {
            // A disabled relocation always counts as valid. Only an enabled one whose folder is
            // missing fails.
            if ((_smDataRelocation.Get("DataRelocationEnabled", false)) && (!Directory.Exists(_smDataRelocation.Get("DataLocation", DefaultDataLocation))))
            {
                // While the user is inside the relocation panel, an invalid path returns false
                // quietly and the flag is left unchanged.
                if (!_inDataRelocation)
                {
                    MessageBox.Show("The data relocation path is not found:" + Environment.NewLine + Environment.NewLine + _smDataRelocation.Get("DataLocation", DefaultDataLocation)
                        + Environment.NewLine + Environment.NewLine + "Data relocation will be disabled.", "Data Relocation Path Not Found", MessageBoxButtons.OK);
                    _smDataRelocation.Set("DataRelocationEnabled", false);
                    _smDataRelocation.SaveSettings();
                }
                return false;
            }
            return true;
        }

        private void cbRelocateData_CheckedChanged(object sender, EventArgs e)
        {
            EnableDataLocationTextBox(cbRelocateData.Checked);
            if (!fInitializing)
            {
                // Saved before any folder is chosen, so relocation can be enabled while the path
                // is still empty.
                DataRelocationEnabled = cbRelocateData.Checked;
                if (cbRelocateData.Checked)
                {
                    if (txbxDataLocation.Text == null || txbxDataLocation.Text == "")
                    {
                        if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
                            txbxDataLocation.Text = folderBrowserDialog1.SelectedPath;
                    }
                    // Focus goes to the text box so that its Leave handler runs when focus moves
                    // on, storing the path.
                    this.ActiveControl = txbxDataLocation;
                }
            }
        }

        private void EnableDataLocationTextBox(Boolean enable)
        {
            txbxDataLocation.Enabled = enable;
            this.btnFindFolder.Visible = enable;
            this.btnFindFolder.Enabled = enable;
        }

        private void btnFindFolder_Click(object sender, EventArgs e)
        {
            folderBrowserDialog1.SelectedPath = txbxDataLocation.Text;
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                txbxDataLocation.Text = folderBrowserDialog1.SelectedPath;
                ActiveControl = txbxDataLocation;
            }
        }

        private void txbxDataLocation_Enter(object sender, EventArgs e)
        {
        }

        private void txbxDataLocation_TextChanged(object sender, EventArgs e)
        {
            if (!fInitializing)
                fLocationChanged = true;
        }

        private void txbxDataLocation_Leave(object sender, EventArgs e)
        {
            // Inside the panel _inDataRelocation is true, so this read skips validation. The path
            // is stored only while relocation is on.
            if ((fLocationChanged) && (DataRelocationEnabled))
                DataLocation = txbxDataLocation.Text;
        }

        private Boolean fLocationChanged;
        private Boolean eventAdded;

        private void panel1_Enter(object sender, EventArgs e)
        {
            _inDataRelocation = true;
            //Want to add event that is called when we leave the settings dialog
            if ((!eventAdded) && (Parent is TabPage))
            {
                (Parent as TabPage).Leave += new EventHandler(panel1_Leave);
                eventAdded = true;
            }
        }

        private void panel1_Leave(object sender, EventArgs e)
        {
            // Cleared before ValidateRelocation so that its dialog can show and relocation can be
            // switched off. While the flag is true, a half-typed path that doesn't exist yet
            // raises no message.
            _inDataRelocation = false;
            //ValidateRelocation will tell you of the result
            if (ValidateRelocation())
            {
                //Reinitialize explictly
                _staticDataProvider.Initialize(_staticDataProvider.DataHost);
            }
            else
                cbRelocateData.Checked = false;

        }
        #endregion
    }
}
