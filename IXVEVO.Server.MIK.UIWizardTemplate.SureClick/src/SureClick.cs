/*
 * Edits one settings page of four string-valued settings, "IsActivated", "IsEnabled",
 * "AdvancedProtection" and "TrustedSites", by copying them between the page control and
 * pluginDictionary. The constructor builds a one-page navigation tree, fills the dictionary from
 * the new page's values, and hands that dictionary and a table of defaults to an information
 * manager. PopulateUIFromPluginDictionary pushes manager data onto the page, and
 * PopulatePluginDictionaryFromUI pulls it back; both summary properties pull from the page first.
 * The comparer counts two trusted-site lists as equal when they hold the same non-empty
 * comma-separated entries in any order.
 */
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.UI;
using IXVEVO.Server.MIK.UI.Templates;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows;
using WPFUserControls;
using IXVEVO.Server.MIK.SDKCore;

namespace IXVEVO.Server.MIK.UIWizardTemplate.SureClick
{
      /// <summary>
      /// Every member that reads the page assumes navController.PageControls[0] is the page built
      /// in the constructor.
      /// </summary>
      public class SureClick : TabbedPluginUIBase2, ISummaryViewEditHandler
    {
        /// <summary>
        /// Values are dynamic so they can be compared and assigned directly to the page's string
        /// properties; every value stored here is a string.
        /// </summary>
        private Dictionary<string, dynamic> pluginDictionary;
        /// <summary>
        /// Static, so all instances share it. It holds the last activation value read from the page
        /// while editing a policy, and the page-filling method compares against it to decide
        /// whether the activation control stays enabled.
        /// </summary>
        private static string lastSavedValue = "False";

        /// <summary>
        /// Default values for the four keys. They are used both to validate incoming dictionaries
        /// and to seed the information manager.
        /// </summary>
        private Dictionary<string, object> pluginDefaultDictionaryData;

        public override Image PluginImage
        {
            get
            {

                return global::IXVEVO.Server.MIK.UI.Properties.Resources.sureview_pluginui;
            }

        }

        public override string PluginTitle
        {
            get
            {
                return "IXVEVO Sure Click";
            }
        }

        public override Dictionary<string, object> SummaryDataDictionary
        {
            get
            {
                // The page is read back first so any pending edits are stored before the manager
                // is queried.
                PopulatePluginDictionaryFromUI();
                var dict = new Dictionary<string, object>();

                // The summary value comes from the manager's dictionary, not from pluginDictionary
                // directly.
                dict.Add("SureClickState", pluginInfoManager[FeatureType.HPSureClick]["IsActivated"]);

                return dict;
            }
        }

        protected override void PopulateUIFromPluginDictionary(IPluginInformationManager plginInformationManager)
        {
            // The field is replaced by the manager's dictionary, so later page reads write into
            // that dictionary.
            pluginDictionary = plginInformationManager[FeatureType.HPSureClick];

            SureClickUI uiControl = navController.PageControls[0] as SureClickUI;
            // Validation uses the four default keys. On failure the error is logged and the helper
            // is called with the defaults before any key is read.
            if (!PluginHelper.ValidateDictionaryData(pluginDefaultDictionaryData, pluginDictionary))
            {
                LogService.GetInstance().Error(String.Format("MIK SDK Sure Click plugin properties dictionary validation failed due to missing key-value pair."), "PopulateUIFromPluginDictionary");
                PluginHelper.updateDictionaryData(pluginDefaultDictionaryData, pluginDictionary);
            }
            try
            {
                // While editing, a stored "False" always enables the activation control. A stored
                // value that differs from lastSavedValue disables it; for example, a stored "True"
                // while lastSavedValue is still "False" locks it. A stored value equal to
                // lastSavedValue leaves the control as it was. Outside edit mode the control is
                // always enabled.
                if (IsEditPolicy)
                {

                    if (pluginDictionary["IsActivated"] == "False")
                    {
                        uiControl.EnableActivateSureClick = true;
                    }
                    else if (lastSavedValue != pluginDictionary["IsActivated"])
                    {
                        uiControl.EnableActivateSureClick = false;
                    }

                }
                else
                {
                    uiControl.EnableActivateSureClick = true;
                }
                // These assignments run in order, so a failing key lookup leaves the earlier ones
                // applied and the rest unset.
                uiControl.ActivateSureClick = pluginDictionary["IsActivated"];
                uiControl.ForceEnablementHPSureClick = pluginDictionary["IsEnabled"];
                uiControl.PreventDisableHPSureClick = pluginDictionary["AdvancedProtection"];
                uiControl.TrustedSites = pluginDictionary["TrustedSites"];
            }
            catch
            {
                LogService.GetInstance().Error(String.Format("Failed to fetch the MIK SDK Sure Click plugin properties dictionary data."), "PopulateUIFromPluginDictionary");
            }

        }
        public override List<PluginSummaryData> SummaryPageData
        {
            get
            {
                PopulatePluginDictionaryFromUI();
                //Summary Page 
                SureClickUI uiControl = navController.PageControls[0] as SureClickUI;
                List<PluginSummaryData> summaryData = new List<PluginSummaryData>();


                // Setting IDs 1 to 4 fix the row order. Only the exact string "True" shows
                // "Enabled"; any other value shows "Disabled".
                summaryData.Add(new PluginSummaryData { SettingID = "1", SettingGroupName = "IXVEVO Sure Click", SettingName = IXVEVO.Server.MIK.UIWizardTemplate.SureClick.Properties.Resources.activateSureClick, SettingValue = uiControl.ActivateSureClick == "True" ? "Enabled" : "Disabled" });
                summaryData.Add(new PluginSummaryData { SettingID = "2", SettingGroupName = "IXVEVO Sure Click", SettingName = IXVEVO.Server.MIK.UIWizardTemplate.SureClick.Properties.Resources.ForceEnablement, SettingValue = uiControl.ForceEnablementHPSureClick == "True" ? "Enabled" : "Disabled" });
                summaryData.Add(new PluginSummaryData { SettingID = "3", SettingGroupName = "IXVEVO Sure Click", SettingName = IXVEVO.Server.MIK.UIWizardTemplate.SureClick.Properties.Resources.PreventLocalUser, SettingValue = uiControl.PreventDisableHPSureClick == "True" ? "Enabled" : "Disabled" });

                string TrustedSitesOutput = string.Empty;

                // Each comma-separated site goes on its own line. For "a,b" the loop builds "a",
                // newline, "b", newline.
                string[] mylist = uiControl.TrustedSites.Split(new char[] { ',' });
                for (int i = 0; i < mylist.Length; i++)
                {
                    TrustedSitesOutput = TrustedSitesOutput + mylist[i];
                    TrustedSitesOutput = TrustedSitesOutput + Environment.NewLine;
                }
                // TrimEnd removes every trailing newline character, so the final line break goes,
                // and so does any run of empty trailing entries.
                TrustedSitesOutput = TrustedSitesOutput.ToString().TrimEnd(Environment.NewLine.ToCharArray());
                summaryData.Add(new PluginSummaryData { SettingID = "4", SettingGroupName = "IXVEVO Sure Click", SettingName = IXVEVO.Server.MIK.UIWizardTemplate.SureClick.Properties.Resources.TrustedSites, SettingValue = TrustedSitesOutput });

                return summaryData;
            }
        }

        public override bool BiosPasswordRequired
        {
            get
            {
                return false;
            }

        }

        /// <summary>
        /// Direct calls get PluginTitle, while calls through the interface reach the explicit
        /// implementation below.
        /// </summary>
        public string GetTabPageTitleFromSettingID(String settingID)
        {
            return PluginTitle;
        }

        public SureClick()
        {
            // Created before the page is read, because PopulatePluginDictionaryFromUI writes into
            // it.
            pluginDictionary = new Dictionary<string, dynamic>();

            pluginDefaultDictionaryData = new Dictionary<String, Object>
           {
            { "IsActivated",  "False"},
            { "IsEnabled", "True" },
            { "AdvancedProtection", "True" },
               {"TrustedSites", "https://www.hp.com;"}
           };

            // The navigation tree must hold the page before PopulatePluginDictionaryFromUI runs,
            // since that method reads PageControls[0].
            navController = new NavigationController2();

            NavigationNode2 HPSureClickNode = new NavigationNode2
            {
                Title = "IXVEVO Sure Click",
                Icon = IXVEVO.Server.MIK.UI.Properties.Resources.sureview_pluginui,
                Parent = null,
                Children = null,
                PageControl = new SureClickUI()
            };

            navController.Nodes.Add(HPSureClickNode);
            // Seeds the dictionary with whatever values a freshly created page starts with.
            PopulatePluginDictionaryFromUI();

            // The manager gets the defaults and the page-seeded dictionary, then change
            // notifications are wired to the base handler.
            pluginInfoManager = new CommonInformationManager(FeatureType.HPSureClick, pluginDefaultDictionaryData);
            pluginInfoManager.SetDictionary(pluginDictionary, FeatureType.HPSureClick);
            pluginInfoManager.FeatureDictionaryChanged += this.FeatureDictionaryChanged;

        }
        protected override void PopulatePluginDictionaryFromUI()
        {
            try
            {
                SureClickUI uiControl = (navController.PageControls[0] as SureClickUI);
                // Only edit-policy mode records the activation value, which later decides whether
                // the control is locked.
                if (IsEditPolicy)
                { lastSavedValue = uiControl.ActivateSureClick; }
                pluginDictionary["IsActivated"] = uiControl.ActivateSureClick;
                pluginDictionary["IsEnabled"] = uiControl.ForceEnablementHPSureClick;
                pluginDictionary["AdvancedProtection"] = uiControl.PreventDisableHPSureClick;
                pluginDictionary["TrustedSites"] = uiControl.TrustedSites;

            }
            catch
            {
                // A failure part-way leaves the keys written before it updated and the others
                // unchanged.
                LogService.GetInstance().Error(String.Format("Failed to populate the MIK SDK Sure Click plugin properties dictionary data."), "PopulatePluginDictionaryFromUI");
            }

        }

        string ISummaryViewEditHandler.GetTabPageTitleFromSettingID(string settingID)
        {
            return NodeName.HPSureClick;
        }

        public override DictionaryCompareHandler DictionaryComparer
        {
            // A new delegate wrapping the static comparer is created on each read.
            get { return new DictionaryCompareHandler(TestSureClickDictForEquality); }
        }

        /// <summary>
        /// Dictionaries differ if their counts differ or if any key of dict1 has a missing, null or
        /// unequal value in dict2. The one exception is TrustedSites.
        /// </summary>
        private static bool TestSureClickDictForEquality(Dictionary<string, object> dict1, Dictionary<string, object> dict2)
        {
            if (dict1.Count != dict2.Count)
                return false;

            foreach (var item in dict1)
            {
                dynamic val2;
                dict2.TryGetValue(item.Key, out val2);
                if (null == val2 || !val2.Equals(item.Value))
                {
                    // Trusted sites are split on commas, empty entries are dropped, and both lists
                    // are sorted before comparison. "a,b," and "b,a" both become [a, b] and match.
                    // Duplicates are kept, so "a,a" and "a" still differ.
                    if (item.Key == "TrustedSites")
                    {
                        string trustedSitesInDictionary = val2 as string;
                        string trustedSitesInUI = item.Value as string;
                        string[] trustedSitesInUIArray = trustedSitesInDictionary.Split(new char[] { ',' });
                        List<string> trustedSitesInUIList = new List<string>();
                        for (int i = 0; i < trustedSitesInUIArray.Length; i++)
                        {
                            if (trustedSitesInUIArray[i].Length > 0)
                            {
                                trustedSitesInUIList.Add(trustedSitesInUIArray[i]);
                            }
                        }


                        trustedSitesInUIArray = trustedSitesInUI.Split(new char[] { ',' });
                        List<string> trustedSitesInDictionaryList = new List<string>();
                        for (int i = 0; i < trustedSitesInUIArray.Length; i++)
                        {
                            if (trustedSitesInUIArray[i].Length > 0)
                            {
                                trustedSitesInDictionaryList.Add(trustedSitesInUIArray[i]);
                            }
                        }
                        trustedSitesInUIList.Sort();
                        trustedSitesInDictionaryList.Sort();
                        if (trustedSitesInDictionaryList.SequenceEqual(trustedSitesInUIList))
                        {
                            // Equal site lists skip the false return and move on to the next key.
                            continue;
                        }
                    }
                    return false;
                }

            }

            return true;
        }
        /// <summary>
        /// Holds the title returned through the explicit interface method.
        /// </summary>
        private static class NodeName
        {
            public const string HPSureClick = "IXVEVO Sure Click";
        }
    }
}
