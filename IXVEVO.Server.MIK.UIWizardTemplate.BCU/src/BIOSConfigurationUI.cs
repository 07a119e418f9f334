/*
 * Wires the BIOS settings page into the tabbed plugin wizard as a single navigation node and backs
 * it with a BCUInformationManager for the BIOS feature. PopulatePluginDictionaryFromUI copies the
 * page's selections into the manager's BIOS dictionary, and PopulateUIFromPluginDictionary pushes
 * a stored dictionary back to the page. PreSavePolicyCheck rebuilds the selections and rejects a
 * policy with no selected setting or with failing validation. The constructor creates the page
 * before InitializeNavigation because that method hands the page to the navigation node.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.UI;
using WPFUserControls;

namespace IXVEVO.Server.MIK.UIWizardTemplate.BCU
{
    public class BIOSConfigurationUI : TabbedPluginUIBase2, ISummaryViewEditHandler, ITabPageNavigationNotifier
    {
        #region Member Variables

        BIOSConfigurationPage _biosConfigurationPage;
        ILogger _logger;
        FeatureType _featureType = FeatureType.BIOS;
        /// <summary>
        /// Starts empty and is handed to the manager at construction. Later it is replaced by the
        /// page's dictionary or the manager's BIOS dictionary as data moves either way.
        /// </summary>
        Dictionary<string, object> _pluginDictionary = new Dictionary<string, object>();

        #endregion Member Variables

        #region Constructor

        public BIOSConfigurationUI()
        {
            _logger = LogService.GetInstance();

            _biosConfigurationPage = new BIOSConfigurationPage();

            InitializeNavigation();
            InitializePluginInfoManager();
        }

        #endregion Constructor

        #region Overrides

        public override bool BiosPasswordRequired
        {
            get { return true; }
        }

        public override Image PluginImage
        {
            get { return Properties.Resources.bios_config_logo; }
        }

        public override string PluginTitle
        {
            get { return "IXVEVO BIOS Configuration"; }
        }

        protected override void PopulatePluginDictionaryFromUI()
        {
            try
            {
                _pluginDictionary = _biosConfigurationPage.GeneratePluginDictionaryFromUI();

                // Keys are copied to a list so removal does not disturb enumeration. Entries the
                // page no longer reports are dropped, except "withPassword", which is kept even
                // when the page's dictionary lacks it.
                foreach (string key in new List<string>(pluginInfoManager[_featureType].Keys))
                {
                    if (!_pluginDictionary.ContainsKey(key) && !key.Equals("withPassword"))
                        pluginInfoManager[_featureType].Remove(key);
                }

                foreach (KeyValuePair<string, object> dataEntry in _pluginDictionary)
                {
                    // The indexer adds new keys and overwrites existing ones, so values from the
                    // page replace stored ones.
                    pluginInfoManager[_featureType][dataEntry.Key] = dataEntry.Value;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while populating plugin dictionary from UI.", ex);
            }
        }

        protected override void PopulateUIFromPluginDictionary(IPluginInformationManager pluginInformationManager)
        {
            try
            {
                // The page stores this same dictionary reference and marks the matching settings
                // selected.
                _pluginDictionary = pluginInformationManager[_featureType];
                _biosConfigurationPage.LoadUIFromPluginDictionary(_pluginDictionary);
                PluginHelper.ValidateDictionaryData(null, _pluginDictionary);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while populating UI from plugin dictionary.", ex);
            }
        }

        public override List<WPFUserControls.PluginSummaryData> SummaryPageData
        {
            get { return _biosConfigurationPage.GetSummaryPageData(); }
        }
        #endregion Overrides

        #region Interfaces Implementation

        /// <summary>
        /// These interface members return fixed results: every setting ID maps to the one tab
        /// title, and the hooks return true with an empty message.
        /// </summary>
        public string GetTabPageTitleFromSettingID(string settingID)
        {
            return "IXVEVO BIOS Configuration";
        }

        public bool PreInitialise(string currentTabPageName)
        {
            return true;
        }

        public bool PostValidate(string tabPageName, out string message)
        {
            message = string.Empty;

            return true;
        }

        public bool PreSavePolicyCheck(out string errorMessage)
        {
            bool preSaveCheckStatus = true;

            errorMessage = string.Empty;

            try
            {
                _pluginDictionary = _biosConfigurationPage.GeneratePluginDictionaryFromUI();

                // An empty dictionary means no setting is both selected and visible. If the page
                // never built a dictionary, Count throws and the catch reports the generic error.
                if(_pluginDictionary.Count < 1)
                {
                    errorMessage = "Please select at least one BIOS setting to save the policy.";
                    preSaveCheckStatus = false;
                }
                else if (!_biosConfigurationPage.ValidateSettings())
                {
                    errorMessage = "Validation has failed for one or more settings. Please recheck the input(s) provided.";
                    preSaveCheckStatus = false;
                }
            }
            catch(Exception ex)
            {
                errorMessage = "Unknown error occurred while saving the policy!";
                preSaveCheckStatus = false;
                _logger.Error("Exception caught while performing PreSavePolicy check", ex);
            }
            

            return preSaveCheckStatus;
        }

        #endregion Interfaces Implementation

        #region Private Methods

        private void InitializeNavigation()
        {
            this.navController = new NavigationController2();

            NavigationNode2 node = new NavigationNode2
            {
                Parent = null,
                Children = null
            };
            node.Title = "IXVEVO BIOS Configuration";
            node.Icon = Properties.Resources.bios_config_logo;
            node.PageControl = _biosConfigurationPage;

            NavigationNode2 navigationNode = node;

            this.navController.Nodes.Add(navigationNode);
        }

        private void InitializePluginInfoManager()
        {
            // The still-empty _pluginDictionary becomes the manager's BIOS dictionary, and the
            // inherited FeatureDictionaryChanged handler is subscribed to the manager's change
            // event.
            this.pluginInfoManager = new BCUInformationManager(_featureType);
            this.pluginInfoManager.SetDictionary(_pluginDictionary, _featureType);
            this.pluginInfoManager.FeatureDictionaryChanged += this.FeatureDictionaryChanged;
        }

        #endregion Private Methods
    }
}
