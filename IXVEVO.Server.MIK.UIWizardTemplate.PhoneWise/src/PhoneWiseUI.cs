/*
 * A wizard plugin tab for PhoneWise settings that keeps two string flags in a dictionary and moves
 * them between that dictionary and the single PhoneWisePage. The constructor builds one navigation
 * node holding the page, then registers the dictionary and its defaults with a
 * CommonInformationManager and subscribes to its change event. PopulateUIFromPluginDictionary
 * reads the manager's dictionary into the page's bool properties and fills in missing keys from
 * the defaults. PopulatePluginDictionaryFromUI writes the page back as "True"/"False" strings.
 * SummaryPageData first pulls the page state into the dictionary, then reports both settings as
 * summary rows.
 */
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using System;
using System.Collections.Generic;
using WPFUserControls;

namespace IXVEVO.Server.MIK.UIWizardTemplate.PhoneWise
{
    public class PhoneWiseUI : TabbedPluginUIBase2, ISummaryViewEditHandler
    {

        #region variable declarations
        Logger.ILogger _logger;
        private FeatureType _featureType = FeatureType.CONFIG_PHONEWISE;
        /// <summary>
        /// Values are the strings "True" or "False". Because the values are dynamic, the reads in
        /// PopulateUIFromPluginDictionary can assign them straight to string variables.
        /// </summary>
        private Dictionary<string, dynamic> _pluginDictionary = new Dictionary<string, dynamic>();
        /// <summary>
        /// These defaults are passed to the manager and are also used to fill in keys missing from
        /// a loaded dictionary.
        /// </summary>
        private Dictionary<string, Object> _pluginDictionaryDefaultData = new Dictionary<string, Object>()
        {
            {PHONEWISE_ENABLED, "True" },
            {STORE_PIN_ON_PC, "True" }
        };

        /// <summary>
        /// The defaults, the reads and the writes all use these exact key strings.
        /// </summary>
        private const string PHONEWISE_ENABLED = "PhoneWiseEnabled";
        private const string STORE_PIN_ON_PC = "iOSPinStoreSupported";
        #endregion

        public override bool BiosPasswordRequired { get { return false; } }

        public override System.Drawing.Image PluginImage { get { return Properties.Resources.NI_PhoneWise; } }

        public override string PluginTitle { get { return "PhoneWise (PC/Phone Integration)"; } }

        public override Dictionary<string, object> SummaryDataDictionary { get { throw new NotImplementedException(); } }

        public override List<PluginSummaryData> SummaryPageData
        {
            get
            {
                // Populating updated changes from UI to Plug-in dictionary.
                PopulatePluginDictionaryFromUI();
                // The page is taken as the first page control, which matches the single node added
                // in InitializeNavigation.
                PhoneWisePage _pageControl = navController.PageControls[0] as PhoneWisePage;
                return new List<PluginSummaryData>()
                {
                    new PluginSummaryData()
                    {
                        SettingID = "1",
                        SettingGroupName = "IXVEVO PhoneWise",
                        SettingName = "Enable PhoneWise",
                        SettingValue = _pageControl.EnablePhoneWise ? "Enabled" : "Disabled"
                    },
                    new PluginSummaryData()
                    {
                        SettingID = "2",
                        SettingGroupName = "IXVEVO PhoneWise",
                        SettingName = "Store PIN on PC",
                        SettingValue = _pageControl.StorePinOnPC ? "Yes" : "No"
                    }
                };
            }
        }

        /// <summary>
        /// InitializeNavigation creates the page that later methods fetch from navController.
        /// InitializePluginInfoManager then registers the dictionary with the manager.
        /// </summary>
        public PhoneWiseUI()
        {
            _logger = Logger.LogService.GetInstance();
            InitializeNavigation();
            InitializePluginInfoManager();
        }

        private void InitializeNavigation()
        {
            navController = new NavigationController2();
           
            NavigationNode2 node = new NavigationNode2()
            {
                 Title = "PhoneWise (PC/Phone Integration)",
                 Icon = Properties.Resources.NI_PhoneWise,
                 Parent = null,
                 PageControl = new PhoneWisePage(),
                 Children = null
            };
            navController.Nodes.Add(node);
        }

        private void InitializePluginInfoManager()
        {   
            // Add throws on a duplicate key, so this must run only once per instance, which the
            // constructor ensures.
            _pluginDictionary.Add(PHONEWISE_ENABLED, "True");
            _pluginDictionary.Add(STORE_PIN_ON_PC, "True");

            pluginInfoManager = new CommonInformationManager(_featureType, _pluginDictionaryDefaultData);
            pluginInfoManager.SetDictionary(_pluginDictionary, _featureType);
            // Hooking callback to listen change in plugin dictionary.
            pluginInfoManager.FeatureDictionaryChanged += FeatureDictionaryChanged;
        }

        protected override void PopulateUIFromPluginDictionary(IPluginInformationManager pluginInformationManager)
        {
            try
            {
                // Filling the plugin dictionary from pluginInfoManager.
                _pluginDictionary = pluginInformationManager[_featureType];
                // Fixed values are set first. If a later step throws, the catch only logs, and the
                // page keeps EnablePhoneWise true and StorePinOnPC false.
                PhoneWisePage _pageControl = navController.PageControls[0] as PhoneWisePage;
                _pageControl.EnablePhoneWise = true;
                _pageControl.StorePinOnPC = false;

                // Validation of dictionary data for missing key-value pair
                if (!PluginHelper.ValidateDictionaryData(_pluginDictionaryDefaultData, _pluginDictionary))
                {
                    // A missing key does not stop loading: the defaults are merged in and
                    // population continues.
                    _logger.Error(string.Format("Validation of dictionary of plugin properties for MIK PhoneWise plugin failed due to missing key-value pair."));
                    // Adding default key-value pair to plugin dictionary
                    PluginHelper.updateDictionaryData(_pluginDictionaryDefaultData, _pluginDictionary);
                }

                //Populating data from plugin dictionary to UI
                string _enablePhoneWiseValue = _pluginDictionary[PHONEWISE_ENABLED];
                // The test ignores case. "true" or "TRUE" gives true, and any other text, such as
                // "False" or "1", gives false. A null value throws, and the catch below logs it.
                _pageControl.EnablePhoneWise = _enablePhoneWiseValue.ToUpper().Equals("TRUE") ? true : false;

                string _storePinOnPCValue = _pluginDictionary[STORE_PIN_ON_PC];
                _pageControl.StorePinOnPC = _storePinOnPCValue.ToUpper().Equals("TRUE") ? true : false;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while populating UI from plugin dictionary.", ex);               
            }
        }

        protected override void PopulatePluginDictionaryFromUI()
        {
            try
            {
                PhoneWisePage _pageControl = navController.PageControls[0] as PhoneWisePage;
                // Values are written as "True"/"False", the same form the defaults use and the
                // reads above accept.
                string enablePhoneWiseValue = _pageControl.EnablePhoneWise ? "True" : "False";
                string storePinOnPCValue = _pageControl.StorePinOnPC ? "True" : "False";

                // Indexer assignment adds a key or replaces its value, so this works even when a
                // key is absent.
                _pluginDictionary[PHONEWISE_ENABLED] = enablePhoneWiseValue;
                _pluginDictionary[STORE_PIN_ON_PC] = storePinOnPCValue;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while populating plugin dictionary from UI.", ex);
            }
        }

        /// <summary>
        /// Every setting ID maps to the one tab title, since this plugin has a single page.
        /// </summary>
        public string GetTabPageTitleFromSettingID(string settingID)
        {
            return "PhoneWise (PC/Phone Integration)";
        }
    }
}
