/*
 * Keeps one settings dictionary for the SureShield core feature in step with a single SureShield
 * page. The constructor seeds a default dictionary, builds a navigation controller with that page
 * as its only node, hands the defaults to an information manager and fills the page from it.
 * PopulateUIFromPluginDictionary copies dictionary values onto page properties and backfills
 * missing keys from the defaults. PopulatePluginDictionaryFromUI writes page values back.
 * SummaryPageData first runs that write-back and then builds On/Off rows. Every method reaches the
 * page through navController.PageControls[0], so the single node added in the constructor must
 * stay first.
 */
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using IXVEVO.Server.MIK.UIWizardTemplate.SureShield.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using WPFUserControls;

namespace IXVEVO.Server.MIK.UIWizardTemplate.SureShield
{
    public class SureShieldUI : TabbedPluginUIBase2, ISummaryViewEditHandler
    {
        #region Local Variables

        /// <summary>
        /// Replaced in PopulateUIFromPluginDictionary by whatever object the manager's indexer
        /// returns, so later writes land in that object. Values are dynamic, so they go to typed
        /// page properties without casts, and a type mismatch shows up only at run time as an
        /// exception.
        /// </summary>
        Dictionary<string, dynamic> pluginDictionary;
        /// <summary>
        /// Reference set of keys and default values, used to validate the manager's dictionary and
        /// to fill any keys it lacks. The four exclusion entries are string lists and the others
        /// are "enable"/"disable" strings.
        /// </summary>
        Dictionary<string, object> pluginDefaultDictionary;

        #endregion local Variable

        #region Public Methods

        /// <summary>
        /// SureShieldUI Constructor.
        /// </summary>
        public SureShieldUI()
        {
            // Starts empty so the field is never null before PopulateUIFromPluginDictionary
            // replaces it.
            pluginDictionary = new Dictionary<string, dynamic>();
            pluginDefaultDictionary = new Dictionary<string, object>
            {
                {"protection", "enable"},
                {"ransom_service", "enable" },
                {"add_path_exclusion_invoker", "enable" },
                {"delete_static_path_exclusion_invoker", "enable" },
                {"add_process_exclusion_invoker", "enable" },
                {"delete_static_process_exclusion_invoker", "enable" },
                { "add_path_exclusion", new List<string>()},
                { "delete_static_path_exclusion", new List<string>() },
                { "add_process_exclusion", new List<string>() },
                { "delete_static_process_exclusion", new List<string>() },
                {"cloud", "enable"},
                {"auto_updates","enable" },
                {"debug_logs", "disable" },
                {"notifications","enable" },
                {"opt_in", "disable" },
                {"cloud_invoker", "enable" },
                {"auto_updates_invoker","enable" },
                {"debug_logs_invoker", "disable" },
                {"notifications_invoker","enable" },
                {"opt_in_invoker", "disable" }
            };
            // One node only; the methods below read the page by index 0, so adding a node ahead of
            // this one would break them.
            navController = new NavigationController2();
            navController.Nodes.Add(new NavigationNode2()
            {
                Title = NodeName.HPSureSense,
                Icon = Resources.SureShield,
                Parent = null,
                Children = null,
                PageControl = new SureShield()
            });

            // The manager starts with an empty dictionary for the core feature, and SetDictionary
            // then loads the defaults, so the first population reads default values.
            pluginInfoManager = new SureShieldInformationManager(FeatureType.FeatureType_SureShield_Core, new Dictionary<string, object>());
            pluginInfoManager.SetDictionary(pluginDefaultDictionary, FeatureType.FeatureType_SureShield_Core);
            // The change handler is attached only after this initial population has run.
            PopulateUIFromPluginDictionary(pluginInfoManager);
            pluginInfoManager.FeatureDictionaryChanged += new DictionaryChangedHndler(FeatureDictionaryChanged);
        }

        #endregion Public Methods

        #region TabbedPlugin2 Members

        /// <summary>
        /// Gets the plugin startup page information with a reference to NavigationControllerNode it should navigate to.
        /// </summary>
        public override PluginStartupPageInfo StartPageInfo
        {
            get
            {
                // A new info object is built on each read.
                return new PluginStartupPageInfo()
                {
                    NavigationNodeName = NodeName.HPSureSense,
                    Title = Resources.SureShield_Title,
                    Info = Resources.SureShield_Info
                };
            }
        }

        /// <summary>
        /// Method called to personalize the UI. Takes plugin dictionary as a input parameter.
        /// </summary>
        /// <param name="plginInformationManager">PluginHelper</param>
        protected override void PopulateUIFromPluginDictionary(IPluginInformationManager plginInformationManager)
        {
            // Takes the manager's dictionary for the core feature as the working dictionary for
            // this class.
            pluginDictionary = plginInformationManager[FeatureType.FeatureType_SureShield_Core];
            // The "as" cast yields null instead of throwing if the page is of another type; the
            // property writes below would then throw inside the try and only be logged.
            SureShield SureShieldPage = navController.PageControls[0] as SureShield;
            // On a failed validation the error is logged and the missing keys are filled from the
            // defaults, so the lookups below can find them.
            if (!PluginHelper.ValidateDictionaryData(pluginDefaultDictionary, pluginDictionary))
            {
                LogService.GetInstance().Error(String.Format("MIK SDK Sure Shield plugin properties dictionary validation failed due to missing key-value pair."));
                PluginHelper.updateDictionaryData(pluginDefaultDictionary, pluginDictionary);
            }
            try
            {
                // Assignments run in order; if one throws (missing key or wrong value type), the
                // ones before it remain applied, the rest are skipped, and only the message is
                // logged.
                SureShieldPage.Protection = pluginDictionary["protection"];
                SureShieldPage.EnhancedThreatProtection = pluginDictionary["ransom_service"];
                // Added paths and added processes are shown as one merged list; e.g. paths ["a"]
                // and processes ["b.exe"] give ["a", "b.exe"], paths first.
                SureShieldPage.WhiteListFiles = GetAddRemoveWhiteListFiles(pluginDictionary["add_path_exclusion"], pluginDictionary["add_process_exclusion"]);
                SureShieldPage.RemoveWhiteListFiles = GetAddRemoveWhiteListFiles(pluginDictionary["delete_static_path_exclusion"], pluginDictionary["delete_static_process_exclusion"]);
                // The list boxes are bound to the very list objects just stored on the page.
                SureShieldPage.lbWhiteFiles.ItemsSource = SureShieldPage.WhiteListFiles;
                SureShieldPage.lbRemoveWhiteFiles.ItemsSource = SureShieldPage.RemoveWhiteListFiles;
                SureShieldPage.FileReputatioCloud = pluginDictionary["cloud"];
                SureShieldPage.DebugLogs = pluginDictionary["debug_logs"];
                SureShieldPage.AutomaticUpdates = pluginDictionary["auto_updates"];
                SureShieldPage.Notification = pluginDictionary["notifications"];
                SureShieldPage.CustomerExperienceImprovement = pluginDictionary["opt_in"];
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error(String.Format("Failed to fetch the MIK SDK Sure Shield plugin properties dictionary data. Error Details: {0}", ex.Message.ToString()));
            }
        }

        /// <summary>
        /// Concatenates path entries then process entries into a new list. A null argument makes
        /// Concat throw ArgumentNullException, which is logged, and an empty list is returned. A
        /// value that is not a List&lt;string&gt; fails when the dynamic call is bound, before this
        /// method runs, and is handled by the caller's catch.
        /// </summary>
        List<string> GetAddRemoveWhiteListFiles(List<string> pathList, List<string> processList)
        {
            List<string> _returnlst = new List<string>();
            try
            {
                _returnlst = pathList.Concat(processList).ToList();
            }
            catch(Exception ex)
            {
                LogService.GetInstance().Error(String.Format("Failed to concat the lists.{0}", ex.Message.ToString()));
            }
            return _returnlst;
        }

        /// <summary>
        /// Method called to save the UI data. This method uses internal pluginDictionary object to save the dictionary data.
        /// 
        /// </summary>
        protected override void PopulatePluginDictionaryFromUI()
        {
            try
            {
                // Write-back uses the page's separate add/remove path and process properties, not
                // the merged display lists built when populating.
                SureShield SureShieldPage = navController.PageControls[0] as SureShield;
                pluginDictionary["protection"] = SureShieldPage.Protection;
                pluginDictionary["ransom_service"] = SureShieldPage.EnhancedThreatProtection;
                pluginDictionary["add_path_exclusion"] = SureShieldPage.AddPathExclusion;
                pluginDictionary["delete_static_path_exclusion"] = SureShieldPage.RemovePathExclusion;
                pluginDictionary["add_process_exclusion"] = SureShieldPage.AddProcessExclusion;
                pluginDictionary["delete_static_process_exclusion"] = SureShieldPage.RemoveProcessExclusion;
                pluginDictionary["cloud"] = SureShieldPage.FileReputatioCloud;
                pluginDictionary["debug_logs"] = SureShieldPage.DebugLogs;
                pluginDictionary["auto_updates"] = SureShieldPage.AutomaticUpdates;
                pluginDictionary["notifications"] = SureShieldPage.Notification;
                pluginDictionary["opt_in"] = SureShieldPage.CustomerExperienceImprovement;
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error(String.Format("Failed to update the MIK SDK Sure Shield plugin properties dictionary data. Error Details: {0}", ex.Message.ToString()));
            }
        }

        /// <summary>
        /// Constant: this plugin never asks for a BIOS password.
        /// </summary>
        public override bool BiosPasswordRequired
        {
            get
            {
                return false;
            }
        }

        public override Image PluginImage
        {
            get
            {
                return Resources.SureShield;
            }
        }

        public override String PluginTitle
        {
            get
            {
                return NodeName.HPSureSense;
            }
        }
        #endregion TabbedPlugin2 Members

        #region ISummaryViewEditHandler

        /// <summary>
        /// Summary data
        /// </summary>
        public override List<PluginSummaryData> SummaryPageData
        {
            get
            {
                // Reading this property has a side effect: it first copies the current page state
                // into the dictionary, so the summary and the saved data agree.
                PopulatePluginDictionaryFromUI();
                SureShield SureShieldPage = navController.PageControls[0] as SureShield;
                List<PluginSummaryData> summaryPageDataList = new List<PluginSummaryData>()
                {
                    new PluginSummaryData
                    {
                        // Each toggle shows "On" only when the page value is exactly "enable"; any
                        // other value, null included, shows "Off".
                        SettingID = "opt_in",
                        SettingGroupName = NodeName.HPSureSense,
                        SettingName = "Customer Experience Improvement",
                        SettingValue = SureShieldPage.CustomerExperienceImprovement == "enable" ? "On" : "Off"
                    },
                    new PluginSummaryData
                    {
                        SettingID = "protection",
                        SettingGroupName = NodeName.HPSureSense,
                        SettingName = "Threat Protection",
                        SettingValue = SureShieldPage.Protection == "enable" ?"On":"Off"
                    },
                    new PluginSummaryData
                    {
                        SettingID = "notifications",
                        SettingGroupName = NodeName.HPSureSense,
                        SettingName = "Notifications",
                        SettingValue = SureShieldPage.Notification == "enable"?"On":"Off"
                    },
                    new PluginSummaryData
                    {
                        SettingID = "ransom_service",
                        SettingGroupName = NodeName.HPSureSense,
                        SettingName = "Enhanced Threat Protection",
                        SettingValue = SureShieldPage.EnhancedThreatProtection == "enable"?"On":"Off"
                    },
                    new PluginSummaryData
                    {
                        SettingID = "cloud",
                        SettingGroupName = NodeName.HPSureSense,
                        SettingName = "File Reputation Cloud",
                        SettingValue = SureShieldPage.FileReputatioCloud == "enable"?"On":"Off"
                    },
                    new PluginSummaryData
                    {
                        SettingID = "auto_updates",
                        SettingGroupName = NodeName.HPSureSense,
                        SettingName = "Automatic Updates",
                        SettingValue = SureShieldPage.AutomaticUpdates == "enable" ?"On":"Off"
                    },
                    new PluginSummaryData
                    {
                        SettingID = "debug_logs",
                        SettingGroupName = NodeName.HPSureSense,
                        SettingName = "Debug Logs",
                        SettingValue = SureShieldPage.DebugLogs == "enable"?"On":"Off"
                    },
                    new PluginSummaryData
                    {
                        SettingID = "add_path_exclusion",
                        SettingGroupName = NodeName.HPSureSense,
                        SettingName = "Add Exclusion Files",
                        SettingValue = SureShieldPage.AddedWhiteListFilesSummary
                    },
                    new PluginSummaryData
                    {
                        SettingID = "add_path_exclusion",
                        SettingGroupName = NodeName.HPSureSense,
                        SettingName = "Remove Exclusion Files",
                        SettingValue = SureShieldPage.RemoveWhiteListFilesSummary
                    }
                };
                // The list is rebuilt on every read, with nine rows in the order written above.
                return summaryPageDataList;
            }
        }

        /// <summary>
        /// Returns tab page title from setting ID.
        /// </summary>
        /// <param name="settingID">setting ID</param>
        /// <returns>TAb Page Title past on Settings ID</returns>
        public string GetTabPageTitleFromSettingID(string settingID)
        {
            // Every listed case and the default return the same title, so any setting ID, null
            // included, maps to the single SureShield tab.
            switch (settingID)
            {
                case "opt_in":
                case "protection":
                case "notifications":
                case "ransom_service":
                case "cloud":
                case "auto_updates":
                case "debug_logs":
                case "add_path_exclusion":
                    return NodeName.HPSureSense;
                default:
                    return NodeName.HPSureSense;
            }
        }
        #endregion ISummaryViewEditHandler

        /// <summary>
        /// String constants for this plugin. HPSureSense is used as the navigation node title,
        /// plugin title, start page node name and summary group name, so changing it changes all of
        /// them together.
        /// </summary>
        private static class NodeName
        {
            public const string HPSureSense = "IXVEVO Sure Sense";
            public const string HPSureSensePreferences = "Preferences";
            public const string HPSureSenseAdditionalOptions = "Additional Options";
        }
    }
}
