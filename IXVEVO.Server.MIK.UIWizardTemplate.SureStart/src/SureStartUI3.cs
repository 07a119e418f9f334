/*
 * Drives a wizard plugin page for Sure Start firmware settings. It holds label data for each
 * setting group and keeps the setting values in a dictionary inside an information manager. The
 * constructor creates the label objects and the manager, subscribes to the manager's change event,
 * builds a three-page navigation tree whose pages all use this object as their data context, adds
 * default values, maps summary labels to groups, and then fills the UI from the manager. Both
 * summary properties first copy the UI back into the manager through
 * PopulatePluginDictionaryFromUI and then read the same ten keys from the sureStart dictionary, so
 * the keys added as defaults must match the keys read there.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using WPFUserControls;
using WPFUserControls.Helper;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using UIHelper.ObjectValidator;
using IXVEVO.Server.MIK.SDKCore;

namespace IXVEVO.Server.MIK.UIWizardTemplate.SureStart
{
    /// <summary>
    /// Implements ISummaryViewEditHandler explicitly, so GetTabPageTitleFromSettingID can be called
    /// only through a reference of that interface type.
    /// </summary>
    public class SureStartUI3 : TabbedPluginUIBase2, ISummaryViewEditHandler
    {
        /// <summary>
        /// Holds the same value as the FeatureType.sureStart literal used elsewhere in this class;
        /// only InitializeDefaultDictionary reads this constant.
        /// </summary>
        const FeatureType featureType = FeatureType.sureStart;
        /// <summary>
        /// Each FeatureGroupData property below is a plain get/set over its own field. They are
        /// public because the navigation pages receive this object as DataContext and can reach
        /// them from there.
        /// </summary>
        private FeatureGroupData _bootBlockData;
        public FeatureGroupData BootBlockData
        {
            get { return _bootBlockData; }
            set { _bootBlockData = value; }
        }
        private FeatureGroupData _runtimeScanning;
        public FeatureGroupData RuntimeScanning
        {
            get { return _runtimeScanning; }
            set { _runtimeScanning = value; }
        }
        private FeatureGroupData _lockBiosVersion;
        public FeatureGroupData LockBiosVersion
        {
            get { return _lockBiosVersion; }
            set { _lockBiosVersion = value; }
        }
        private FeatureGroupData _biosSettingsProtection;
        public FeatureGroupData BiosSettingsProtection
        {
            get { return _biosSettingsProtection; }
            set { _biosSettingsProtection = value; }
        }
        private FeatureGroupData _firmwareRuntime;
        public FeatureGroupData FirmwareRuntime
        {
            get { return _firmwareRuntime; }
            set { _firmwareRuntime = value; }
        }
        private FeatureGroupData _sureStartSecurityEvent;
        public FeatureGroupData SureStartSecurityEvent
        {
            get { return _sureStartSecurityEvent; }
            set { _sureStartSecurityEvent = value; }
        }
        private FeatureGroupData _logEvent;
        public FeatureGroupData LogEvent
        {
            get { return _logEvent; }
            set { _logEvent = value; }
        }
        private FeatureGroupData _powerOffSystem;
        public FeatureGroupData PowerOffSystem
        {
            get { return _powerOffSystem; }
            set { _powerOffSystem = value; }
        }

        private FeatureGroupData _biosDataRecovery;
        public FeatureGroupData BIOSDataRecovery
        {
            get { return _biosDataRecovery; }
            set { _biosDataRecovery = value; }
        }
        private FeatureGroupData _networkController;
        public FeatureGroupData NetworkController
        {
            get { return _networkController; }
            set { _networkController = value; }
        }
        private FeatureGroupData _saveRestoreHardDrive;
        public FeatureGroupData SaveRestoreHardDrive
        {
            get { return _saveRestoreHardDrive; }
            set { _saveRestoreHardDrive = value; }
        }
        /// <summary>
        /// Order matters here. The manager must exist before its change handler is attached and
        /// before the default dictionary is requested from it, and the UI is filled from the
        /// manager only after the defaults have been added.
        /// </summary>
        public SureStartUI3()
        {
            // The third constructor argument is an empty string for every group created here.
            _bootBlockData = new FeatureGroupData(Properties.Resources.VerifyBoot_Label1, Properties.Resources.VerifyBoot_Label2, "");
            _runtimeScanning = new FeatureGroupData(Properties.Resources.RuntimeScanning_Label1, Properties.Resources.RuntimeScanning_Label2, "");
            _lockBiosVersion = new FeatureGroupData(Properties.Resources.LockBiosVersion_Label1, Properties.Resources.LockBiosVersion_Label2,"");
            _biosSettingsProtection = new FeatureGroupData(Properties.Resources.BiosSettingsProtection_Label1, Properties.Resources.BiosSettingsProtection_Label2,"");
            _firmwareRuntime = new FeatureGroupData(Properties.Resources.FirmwareRuntime_Label1, Properties.Resources.FirmwareRuntime_Label2,"");
            _sureStartSecurityEvent = new FeatureGroupData(Properties.Resources.SureStartSecurityEvent_Label1, Properties.Resources.SureStartSecurityEvent_Label2,"");
            // LogEvent and PowerOffSystem get a single resource label and an empty second
            // argument, unlike the other groups, which get two labels.
            _logEvent = new FeatureGroupData(Properties.Resources.LogEvent_Label, "","");
            _powerOffSystem = new FeatureGroupData(Properties.Resources.PowerOffSystem_Label, "","");
            _biosDataRecovery = new FeatureGroupData(Properties.Resources.BiosDataRecovery_label1, Properties.Resources.BiosDataRecovery_label2,"");
            _networkController = new FeatureGroupData(Properties.Resources.NetworkController_Label1, Properties.Resources.NetworkController_Label2,"");
            _saveRestoreHardDrive = new FeatureGroupData(Properties.Resources.SaveRestoreHardDrive_label1, Properties.Resources.SaveRestoreHardDrive_label2,"");
            // Starts with an empty dictionary for sureStart; the setting values are added
            // afterwards in InitializeDefaultDictionary.
            pluginInfoManager = new CommonInformationManager(FeatureType.sureStart, new Dictionary<string, object>());
            // Attached before the remaining setup calls, so the handler is already in place while
            // the defaults are added and the UI is populated.
            pluginInfoManager.FeatureDictionaryChanged += new DictionaryChangedHndler(FeatureDictionaryChanged);
            InitializeNavigationController();
            InitializeDefaultDictionary();
            InitializeSummaryGroups();
            PopulateUIFromPluginDictionary(pluginInfoManager);
        }

        /// <summary>
        /// Returns true for this plugin whatever settings are chosen.
        /// </summary>
        public override bool BiosPasswordRequired
        {
            get { return true; }
        }

        public override System.Drawing.Image PluginImage
        {
            get { return Properties.Resources.SureStart; }
        }

        /// <summary>
        /// The same literal is used as the start page title, as the navigation node name and as the
        /// root navigation node title.
        /// </summary>
        public override string PluginTitle
        {
            get { return "IXVEVO Sure Start"; }
        }

        /// <summary>
        /// Returns the raw stored values keyed by display labels; with the defaults, the security
        /// event policy reads "Log Event Only". SummaryPageData, by contrast, turns "Enable" into
        /// "Enabled". Each label here is also a key added to summaryGroups in
        /// InitializeSummaryGroups.
        /// </summary>
        public override Dictionary<string, object> SummaryDataDictionary
        {
            get
            {
                // Copies the current UI state into the manager first, so the values read below
                // reflect edits made on the pages and not only the defaults.
                PopulatePluginDictionaryFromUI();
                Dictionary<string, object> hash = new Dictionary<string, object>();
                // The cast throws InvalidCastException if the stored object is not a
                // Dictionary<string, dynamic>, and the indexer throws KeyNotFoundException for a
                // missing key. Add would also throw if two labels here were equal.
                hash.Add("Verify Boot Block on every boot", ((Dictionary<string , dynamic>)(pluginInfoManager[FeatureType.sureStart]))["BootImagePreBootVerification"]);
                hash.Add("Dynamic Runtime Scanning of Boot Block", ((Dictionary<string, dynamic>)(pluginInfoManager[FeatureType.sureStart]))["BootImageRuntimeVerification"]);
                hash.Add("Lock BIOS version", ((Dictionary<string, dynamic>)(pluginInfoManager[FeatureType.sureStart]))["LockBIOSVersion"]);
                hash.Add("SureStart BIOS setting protection", ((Dictionary<string, dynamic>)(pluginInfoManager[FeatureType.sureStart]))["SureStartBIOSSettingsProtection"]);
                hash.Add("Enhanced IXVEVO Firmware runtime intrusion prevention and detection", ((Dictionary<string, dynamic>)(pluginInfoManager[FeatureType.sureStart]))["RuntimeFWIntrusionPreventionAndOrDetection"]);
                hash.Add("SureStart security event policy", ((Dictionary<string, dynamic>)(pluginInfoManager[FeatureType.sureStart]))["SureStartSecurityEventPolicy"]);
                hash.Add("SureStart recovery policy", ((Dictionary<string, dynamic>)(pluginInfoManager[FeatureType.sureStart]))["SureStartRecoveryPolicy"]);
                hash.Add("Prompt on network controller configuration change", ((Dictionary<string, dynamic>)(pluginInfoManager[FeatureType.sureStart]))["PromptOnNetworkControllerConfigChange"]);
                hash.Add("Save/Restore hard drive partition table", ((Dictionary<string, dynamic>)(pluginInfoManager[FeatureType.sureStart]))["SaveRestoreSystemHardDrivePartitionTable"]);
                hash.Add("Gather event logs", ((Dictionary<string, dynamic>)(pluginInfoManager[FeatureType.sureStart]))["AuditLog"]);
                return hash;
            }
        }

        /// <summary>
        /// Creates a new PluginStartupPageInfo on every get, including a new BitmapImage loaded
        /// from a pack URI into this assembly's Images folder.
        /// </summary>
        public override PluginStartupPageInfo StartPageInfo
        {
            get
            {
                return new PluginStartupPageInfo()
                {
                    NavigationNodeName = "IXVEVO Sure Start",
                    Title = "IXVEVO Sure Start",
                    Info = Properties.Resources.SureStartInfo_Label,
                    HeaderImage = IXVEVO.Server.MIK.UI.Properties.Resources.sure_start_icon1,
                    HeaderImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/IXVEVO.Server.MIK.UIWizardTemplate.SureStart;component/Images/SureStartPolicyIcon.png", UriKind.RelativeOrAbsolute))
                };
            }
        }

        /// <summary>
        /// Builds one root node with three leaf pages; the leaves have null Children and point back
        /// to the root through Parent.
        /// </summary>
        private void InitializeNavigationController()
        {
            navController = new NavigationController2();

            // The root has no parent and becomes a top-level node once it is added to
            // navController.Nodes.
            NavigationNode2 plugin = new NavigationNode2() { Parent = null, Children = new ObservableCollection<NavigationNode2>() };
            plugin.Title = "IXVEVO Sure Start";
            plugin.Icon = Properties.Resources.SureStart;

            NavigationNode2 child1 = new NavigationNode2() { Children = null, Parent = plugin };
            child1.Title = "BIOS Security Settings";
            child1.PageControl = new BiosSecuritySettings2();
            // Each page uses this plugin instance as its DataContext, so all three pages work on
            // the same FeatureGroupData properties.
            child1.PageControl.DataContext = this;
            child1.Icon = Properties.Resources.BiosSecurity;

            NavigationNode2 child2 = new NavigationNode2() { Children = null, Parent = plugin };
            child2.Title = "Events and Recovery Settings";
            child2.PageControl = new EventsAndRecoverySettings2();
            child2.PageControl.DataContext = this;
            child2.Icon = Properties.Resources.EventsAndRecovery;

            NavigationNode2 child3 = new NavigationNode2() { Children = null, Parent = plugin };
            // "Audit log" is the string that GetTabPageTitleFromSettingID returns for setting
            // "10"; the other two page titles likewise match its other return values.
            child3.Title = "Audit log";
            child3.PageControl = new AuditLog2();
            child3.PageControl.DataContext = this;
            child3.Icon = Properties.Resources.AuditLog;

            // ObservableCollection keeps insertion order, so the pages are stored as BIOS
            // security, then events and recovery, then audit log.
            plugin.Children.Add(child1);
            plugin.Children.Add(child2);
            plugin.Children.Add(child3);
            navController.Nodes.Add(plugin);
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if a key is already present in the dictionary
        /// returned for featureType. The keys must match the strings read in the summary properties
        /// exactly, including case.
        /// </summary>
        private void InitializeDefaultDictionary()
        {
            Dictionary<string, object> defaultDict = pluginInfoManager.GetDefaultDictionary(featureType);
            defaultDict.Add("BootImagePreBootVerification", "Enable");
            defaultDict.Add("BootImageRuntimeVerification", "Enable");
            defaultDict.Add("LockBIOSVersion", "Enable");
            defaultDict.Add("SureStartBIOSSettingsProtection", "Enable");
            defaultDict.Add("RuntimeFWIntrusionPreventionAndOrDetection", "Enable");
            // The two policy settings hold named choices rather than "Enable"; SummaryPageData
            // shows them unchanged.
            defaultDict.Add("SureStartSecurityEventPolicy", "Log Event Only");
            defaultDict.Add("SureStartRecoveryPolicy", "Automatic");
            defaultDict.Add("PromptOnNetworkControllerConfigChange", "Enable");
            defaultDict.Add("SaveRestoreSystemHardDrivePartitionTable", "Enable");
            defaultDict.Add("AuditLog", "Enable");
        }

        /// <summary>
        /// Maps each label used as a key in SummaryDataDictionary to the group it belongs under;
        /// Add throws on a duplicate label.
        /// </summary>
        private void InitializeSummaryGroups()
        {
            summaryGroups.Add("Verify Boot Block on every boot", "BIOS Security Settings");
            summaryGroups.Add("Dynamic Runtime Scanning of Boot Block", "BIOS Security Settings");
            summaryGroups.Add("Lock BIOS version", "BIOS Security Settings");
            summaryGroups.Add("SureStart BIOS setting protection", "BIOS Security Settings");
            summaryGroups.Add("Enhanced IXVEVO Firmware runtime intrusion prevention and detection", "BIOS Security Settings");
            summaryGroups.Add("SureStart security event policy", "Events and Recovery Settings");
            summaryGroups.Add("SureStart recovery policy", "Events and Recovery Settings");
            summaryGroups.Add("Prompt on network controller configuration change", "Events and Recovery Settings");
            summaryGroups.Add("Save/Restore hard drive partition table", "Events and Recovery Settings");
            summaryGroups.Add("Gather event logs", "Audit Logs");
        }

        /// <summary>
        /// Maps the SettingID strings assigned in SummaryPageData back to the matching navigation
        /// page title. For example, "7" falls through the cases to "Events and Recovery Settings".
        /// A switch on a null string also goes to default, so null and any unknown ID return the
        /// empty string.
        /// </summary>
        string ISummaryViewEditHandler.GetTabPageTitleFromSettingID(string settingID)
        {
            switch (settingID)
            {
                case "1":
                case "2":
                case "3":
                case "4":
                case "5":
                    return "BIOS Security Settings";
                case "6":
                case "7":
                case "8":
                case "9":
                    return "Events and Recovery Settings";
                case "10":
                    return "Audit log";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Builds ten rows with SettingID "1" to "10": five BIOS security settings, four event and
        /// recovery settings and one audit log setting, each tagged with its page group.
        /// </summary>
        public override List<PluginSummaryData> SummaryPageData
        {
            get
            {
                // Copies the UI into the manager before reading, as SummaryDataDictionary does, so
                // both summaries see the same current values.
                PopulatePluginDictionaryFromUI();
                List<PluginSummaryData> plugindata = new List<PluginSummaryData>();

                // A stored "Enable" becomes "Enabled", and any other stored value shows as
                // "Disabled". The comparison runs on a dynamic value, so a string is compared by
                // content.
                plugindata.Add(new PluginSummaryData { SettingID = "1", SettingGroupName = "BIOS Security Settings", SettingName = "Verify Boot Block on every boot", SettingValue = ((Dictionary<string, dynamic>)(pluginInfoManager[FeatureType.sureStart]))["BootImagePreBootVerification"] == "Enable" ? "Enabled" : "Disabled" });
                plugindata.Add(new PluginSummaryData { SettingID = "2", SettingGroupName = "BIOS Security Settings", SettingName = "Dynamic Runtime Scanning of Boot Block", SettingValue = ((Dictionary<string, dynamic>)(pluginInfoManager[FeatureType.sureStart]))["BootImageRuntimeVerification"] == "Enable" ? "Enabled" : "Disabled" });
                plugindata.Add(new PluginSummaryData { SettingID = "3", SettingGroupName = "BIOS Security Settings", SettingName = "Lock BIOS Version", SettingValue = ((Dictionary<string, dynamic>)(pluginInfoManager[FeatureType.sureStart]))["LockBIOSVersion"] == "Enable" ? "Enabled" : "Disabled" });
                plugindata.Add(new PluginSummaryData { SettingID = "4", SettingGroupName = "BIOS Security Settings", SettingName = "Sure Start BIOS Settings Protection", SettingValue = ((Dictionary<string, dynamic>)(pluginInfoManager[FeatureType.sureStart]))["SureStartBIOSSettingsProtection"] == "Enable" ? "Enabled" : "Disabled" });
                plugindata.Add(new PluginSummaryData { SettingID = "5", SettingGroupName = "BIOS Security Settings", SettingName = "Enhanced IXVEVO Firmware Runtime Intrusion Prevention and Detection", SettingValue = ((Dictionary<string, dynamic>)(pluginInfoManager[FeatureType.sureStart]))["RuntimeFWIntrusionPreventionAndOrDetection"] == "Enable" ? "Enabled" : "Disabled" });
                // The policy values are passed through as stored, such as "Log Event Only" here or
                // "Automatic" for the recovery policy with the defaults.
                plugindata.Add(new PluginSummaryData { SettingID = "6", SettingGroupName = "Events and Recovery Settings", SettingName = "Sure Start Security Event Policy", SettingValue = ((Dictionary<string, dynamic>)(pluginInfoManager[FeatureType.sureStart]))["SureStartSecurityEventPolicy"] });
                plugindata.Add(new PluginSummaryData { SettingID = "7", SettingGroupName = "Events and Recovery Settings", SettingName = "BIOS Data Recovery Policy", SettingValue = ((Dictionary<string, dynamic>)(pluginInfoManager[FeatureType.sureStart]))["SureStartRecoveryPolicy"] });
                plugindata.Add(new PluginSummaryData { SettingID = "8", SettingGroupName = "Events and Recovery Settings", SettingName = "Prompt on Network Controller Configuration Change", SettingValue = ((Dictionary<string, dynamic>)(pluginInfoManager[FeatureType.sureStart]))["PromptOnNetworkControllerConfigChange"] == "Enable" ? "Enabled" : "Disabled" });
                plugindata.Add(new PluginSummaryData { SettingID = "9", SettingGroupName = "Events and Recovery Settings", SettingName = "Save/Restore Hard Drive Partition Table", SettingValue = ((Dictionary<string, dynamic>)(pluginInfoManager[FeatureType.sureStart]))["SaveRestoreSystemHardDrivePartitionTable"] == "Enable" ? "Enabled" : "Disabled" });
                // SettingID "10" is the only ID that GetTabPageTitleFromSettingID maps to the
                // "Audit log" page.
                plugindata.Add(new PluginSummaryData { SettingID = "10", SettingGroupName = "Audit log", SettingName = "Gather Sure Start event logs", SettingValue = ((Dictionary<string, dynamic>)(pluginInfoManager[FeatureType.sureStart]))["AuditLog"] == "Enable" ? "Enabled" : "Disabled" });
                return plugindata;
            }
        } 
    }
}
