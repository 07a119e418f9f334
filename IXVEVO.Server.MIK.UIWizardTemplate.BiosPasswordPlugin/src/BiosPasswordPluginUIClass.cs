/*
 * Builds and drives a four-page wizard plugin: a start page with BIOS password, security
 * provisioning and sure-admin child pages. The constructor builds the page tree, loads this
 * feature's dictionary plus the P21 provisioning dictionary (or defaults) into a
 * BiosPasswordPluginManager, then fills the password page from that dictionary.
 * PopulatePluginDictionaryFromUI and PopulateUIFromPluginDictionary copy values between the
 * password page and pluginDictionary, which is shared state. The summary is built in a fixed order
 * (password, provisioning, sure admin), and each group's ID range is stored in settingIndex so
 * GetTabPageTitleFromSettingID can map a summary row back to its page. PreInitialise, PostValidate
 * and PreSavePolicyCheck gate navigation and saving with message boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Windows.Media.Imaging;

using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using WPFUserControls;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.Server.MIK.UIWizardTemplate.BiosPasswordPlugin.Properties;
using System.Windows.Media;

namespace IXVEVO.Server.MIK.UIWizardTemplate.BiosPasswordPlugin
{
    /// <summary>
    /// Several methods cast navController.PageControls[1] to the password page and PageControls[2]
    /// to the provisioning page, so these casts rely on the page order set up in
    /// InitializeNavigationController.
    /// </summary>
    public class BiosPasswordPluginUIClass : TabbedPluginUIBase2, ITabPageNavigationNotifier, ISummaryViewEditHandler
    {
        /// <summary>
        /// The switch cases in PreInitialise and PostValidate only fire when the incoming page name
        /// equals one of these literal strings. The same strings also serve as summary group names
        /// and settingIndex keys.
        /// </summary>
        private struct NodeName
        {
            public const string StartPage = "BIOS Authentication Management";
            public const string BIOSPassword = "BIOS Password";
            public const string BEAMmode = "IXVEVO Sure Admin";
            public const string Summarypage = "Summary";
            public const string ProvisionPage = "Security Provisioning";
        }


        /// <summary>
        /// Maps internal property keys to summary labels. The plain-text keys map to an empty label
        /// so they get no visible name.
        /// </summary>
        Dictionary<string,string> propertyDisplayNames = new Dictionary<string, string>();
        /// <summary>
        /// Holds the BIOS_AUTHENTICATION_MANAGEMENT feature dictionary.
        /// PopulateUIFromPluginDictionary re-points it at the manager's copy, so later reads and
        /// writes go to the manager's dictionary.
        /// </summary>
        private Dictionary<string, dynamic> pluginDictionary = null;
        private FeatureType featureType = FeatureType.BIOS_AUTHENTICATION_MANAGEMENT;
        private SDKCore.MIKCore mikCoreObj = null;
        private bool DoEditPolicy = false;

        EnhancedBIOSAuthMode authMode;
        BiosPassswordManager biosPwdMgr;
        BiosStartPage biosStartPage;
        ProvisioningPage provisionPage;
        private WPFUserControls.PluginSummaryView summaryView;
        /// <summary>
        /// Group name to (start, end) pair, where start is the summary row count before the group
        /// was added and end is the count after it. Rows in the group have 1-based IDs from start+1
        /// to end.
        /// </summary>
        Dictionary<String, Tuple<int, int>> settingIndex = new Dictionary<string, Tuple<int, int>>();


        /// <summary>
        /// The order matters. A temporary CommonInformationManager must exist before
        /// InitialisePluginDictionary writes into it. mikCoreObj and DoEditPolicy must be set
        /// before the pages are built with them. The navigation controller must exist before
        /// PopulateUIFromPluginDictionary reads PageControls and before summaryView is used.
        /// </summary>
        public BiosPasswordPluginUIClass(SDKCore.MIKCore mikCore, bool isEditPolicy)
        {
            pluginInfoManager = new CommonInformationManager(featureType, new Dictionary<string, object>());
            mikCoreObj = mikCore;
            DoEditPolicy = isEditPolicy;

            InitialisePropertyDisplayNames();
            InitialisePluginDictionary();
            InitializeNavigationController();

            Dictionary<string, object> P21DefaultDict;
            // The defaults are only used when the P21 lookup below yields null.
            InitializeDefaultDictionary(out P21DefaultDict);

            Dictionary<string, object> P21dict;
            Dictionary<FeatureType, Dictionary<string, object>> dictionary = new Dictionary<FeatureType, Dictionary<string, object>>();
            // The BIOS feature starts with an empty dictionary; PopulateUIFromPluginDictionary
            // later fills its missing entries from the default dictionary.
            dictionary.Add(FeatureType.BIOS_AUTHENTICATION_MANAGEMENT, new Dictionary<string, object>()); 
            mikCore.RetrievePluginProperties(FeatureType.P21_PROVISIONING, BaselineHelper.SelectedBaselineConfigurationItem, out P21dict,true);
            //Check the default value if P21Dict is null
            if (P21dict == null)
                dictionary.Add(FeatureType.P21_PROVISIONING, P21DefaultDict);
            else
                dictionary.Add(FeatureType.P21_PROVISIONING, P21dict);

            // This replaces the temporary manager from the first line, so the dictionary made by
            // InitialisePluginDictionary belongs to the discarded one.
            pluginInfoManager = new BiosPasswordPluginManager(dictionary);
            pluginInfoManager.FeatureDictionaryChanged += FeatureDictionaryChanged;

            PopulateUIFromPluginDictionary(pluginInfoManager);
            // Reading SummaryPageData here builds the first summary list and fills settingIndex as
            // a side effect.
            summaryView.SummaryDataList = SummaryPageData;
        }
        void InitializeDefaultDictionary(out Dictionary<string, object> P21DefaultDict)
        {
            P21DefaultDict = new Dictionary<string, object>();
            P21DefaultDict.Add("SigningKeyPath", "");
            P21DefaultDict.Add("KEKeyCertificatePath", "");
            // Both key paths start empty and the command starts as Version.
            P21DefaultDict.Add("P21CommandType", P21Commands.Version);
        }
        /// <summary>
        /// Builds a single root node with three children in the order password, provisioning, sure
        /// admin. The PageControls index casts elsewhere depend on this order.
        /// </summary>
        void InitializeNavigationController()
        {
            navController = new NavigationController2();

            biosStartPage = new BiosStartPage();

            NavigationNode2 nodeBaseline = new NavigationNode2()
            {
                Parent = null,
                Children = new ObservableCollection<NavigationNode2>(),
                PageControl = biosStartPage,
                Title = Properties.Resources.BAMstartPage,
                Icon = Properties.Resources.bios_pwd_manager
            };
            // The password, provisioning and sure-admin pages all receive the core object and the
            // edit-policy flag, so they must be built after the constructor stores both.
            biosPwdMgr = new BiosPassswordManager(mikCoreObj, DoEditPolicy);
            
            NavigationNode2 biosPwd = new NavigationNode2()
            {
                Children = null,
                Parent = nodeBaseline,
                Title = Properties.Resources.BIOSPassword,
                Icon = Properties.Resources.bios_pwd_manager,
                PageControl = biosPwdMgr
            };
            provisionPage = new ProvisioningPage(mikCoreObj, DoEditPolicy);
            NavigationNode2 biosProvisioningOption = new NavigationNode2()
            {
                Children = null,
                Parent = nodeBaseline,
                Title = Properties.Resources.PR_SecurityProvisioning_Title,
                Icon = Properties.Resources.NI_Wsp,
                PageControl = provisionPage
            };
            authMode = new EnhancedBIOSAuthMode(mikCoreObj, DoEditPolicy);
            NavigationNode2 beamPage = new NavigationNode2()
            {
                Children = null,
                Parent = nodeBaseline,
                Title = Properties.Resources.BEAMmode,
                PageControl = authMode,
                Icon = Properties.Resources.HPSureAdmin
            };

            // The summary view is not a navigation node. It is shown with navigation buttons,
            // next-page and save enabled.
            summaryView = new WPFUserControls.PluginSummaryView();
            summaryView.ShowNavigationButtons = true;
            summaryView.ShowNextPage = true;
            summaryView.SaveButtonEnabled = true;

            nodeBaseline.Children.Add(biosPwd);
            nodeBaseline.Children.Add(biosProvisioningOption);
            nodeBaseline.Children.Add(beamPage);

            // Only the root is added to the controller; the children are reached through its
            // Children collection.
            navController.Nodes.Add(nodeBaseline);
        }

        public override PluginStartupPageInfo StartPageInfo
        {
            // A new info object is built on each read. The header image is loaded from this
            // assembly's embedded Images/Warning_Icon.png through a WPF pack URI.
            get
            {
                return new PluginStartupPageInfo()
                {
                    NavigationNodeName = NodeName.StartPage,
                    Title = "IXVEVO Client Security Suite",
                    Info = Properties.Resources.BEAMpage,
                    HeaderImage = global::IXVEVO.Server.MIK.UI.Properties.Resources.csm_icon3,
                    HeaderImageSource = new BitmapImage(new Uri("pack://application:,,,/IXVEVO.Server.MIK.UIWizardTemplate.BiosPasswordPlugin;component/Images/Warning_Icon.png",
                                UriKind.RelativeOrAbsolute)),

                };
            }
        }

        /// <summary>
        /// Keys with an empty label are the plain-text copies that the summary must not show.
        /// </summary>
        private void InitialisePropertyDisplayNames()
        {
            propertyDisplayNames.Add("CurrentPassword", "Current Password");
            propertyDisplayNames.Add("IsSetPassword", "Apply New Password");
            propertyDisplayNames.Add("_SetupPassword", "New Password");
            propertyDisplayNames.Add("CurrentPasswordPlainText", "");       // not to be displayed
            propertyDisplayNames.Add("_SetupPasswordPlaintText", "");       // not to be displayed
        }
        /// <summary>
        /// An unknown or null key makes the indexer throw. The catch turns that into an empty
        /// string, the same result as the keys that are deliberately mapped to "".
        /// </summary>
        public string GetPropertyDisplayName(string propertyName)
        {
            try
            {
                return propertyDisplayNames[propertyName];
            }
            catch
            {
                return "";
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
        /// Stores a new empty dictionary under this feature on whatever pluginInfoManager exists at
        /// call time.
        /// </summary>
        private void InitialisePluginDictionary()
        {

            pluginDictionary = new Dictionary<string, dynamic>();
            pluginInfoManager[featureType] = pluginDictionary;
        }

        /// <summary>
        /// Builds a label-to-text map for the password settings. For example, a non-empty current
        /// password gives "Current Password" = "Set". An empty one is stored under the raw key
        /// "CurrentPassword" rather than its display label.
        /// </summary>
        private Dictionary<string, object> GenerateSummaryDataDictionary(Dictionary<string, dynamic> pluginDict)
        {
            Dictionary<string, object> myDict = new Dictionary<string, object>();

            if (pluginDict.ContainsKey("CurrentPassword"))
            {
                BCUData propValue = pluginDict["CurrentPassword"];
                string pwd_str = propValue.propertyValue;
                if (pwd_str != null && pwd_str.Length > 0)
                {
                    myDict[propertyDisplayNames["CurrentPassword"]] = "Set";
                }
                else
                {
                    myDict["CurrentPassword"] = "Currently BIOS Password Not Set";
                }
            }

            if (pluginDict.ContainsKey("IsSetPassword"))
            {
                BCUData propValue = pluginDict["IsSetPassword"];
                
                // The raw value text is copied into the summary as-is, such as "True" or "False".
                string apply_new_pwd_str = propValue.propertyValue;
                myDict[propertyDisplayNames["IsSetPassword"]] = apply_new_pwd_str;

                // Contains is used here, while PopulatePluginDictionaryFromUI tests with Equals.
                // That method only stores _SetupPassword when the value equals "True", which is
                // what makes the lookup below find it.
                if (apply_new_pwd_str.Contains("True"))
                {
                    BCUData confirm_pwd_set = pluginDict["_SetupPassword"];
                    string pwd_set = confirm_pwd_set.propertyValue;
                    // A present but empty new password is reported as removing the BIOS password.
                    if (confirm_pwd_set != null && pwd_set!=null && pwd_set.Length > 0)
                        myDict[propertyDisplayNames["_SetupPassword"]] = "Set";
                    else
                        myDict[propertyDisplayNames["_SetupPassword"]] = "Remove BIOS Password";
                }
                else
                {
                    myDict[propertyDisplayNames["_SetupPassword"]] = "Not Set";
                }
            }

            return myDict;
            
        }
        public override Dictionary<string, string> SummaryGroups
        {
            get
            {
                return summaryGroups;
            }
        }
        /// <summary>
        /// Copies the password page into pluginDictionary after the base class copy. Any exception
        /// is swallowed, so entries written before the failure stay and later ones are skipped.
        /// </summary>
        protected override void PopulatePluginDictionaryFromUI()
        {

            try
            {
                base.PopulatePluginDictionaryFromUI();

                BiosPassswordManager ctrl = (BiosPassswordManager)navController.PageControls[1];
                pluginDictionary["CurrentPassword"] = ctrl.CurrentPassword;
                // The plain-text copies are wrapped in new BCUData entries with admin access mode
                // and enforcement on.
                pluginDictionary["CurrentPasswordPlainText"] = new BCUData() { propertyAccessMode = PropertyAccessMode.HP_SYSTEM_ADMIN, propertyEnforcement = true, propertyValue = ctrl.CurrentPasswordText };
                pluginDictionary["IsSetPassword"] = ctrl.ApplyNewPassword;

                if (ctrl.ApplyNewPassword.propertyValue.Equals("True"))
                {
                    pluginDictionary["_SetupPassword"] = ctrl.NewPassword;
                    pluginDictionary["_SetupPasswordPlainText"] = new BCUData() { propertyAccessMode = PropertyAccessMode.HP_SYSTEM_ADMIN, propertyEnforcement = true, propertyValue = ctrl.NewPasswordText };
                }
                else
                {
                    // When no new password is applied, both new-password entries are removed so
                    // stale values are not summarised or read back into the page.
                    if (pluginDictionary.ContainsKey("_SetupPassword"))
                    {
                        pluginDictionary.Remove("_SetupPassword");
                    }
                    if (pluginDictionary.ContainsKey("_SetupPasswordPlainText"))
                    {
                        pluginDictionary.Remove("_SetupPasswordPlainText");
                    }
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Loads the dictionary, fills gaps from defaults, then pushes values into the password
        /// page. The validation step runs before the try block, so a failure there is not caught
        /// here.
        /// </summary>
        protected override void PopulateUIFromPluginDictionary(IPluginInformationManager plginInformationManager)
        {
            base.PopulateUIFromPluginDictionary(pluginInfoManager);
            pluginDictionary = plginInformationManager[FeatureType.BIOS_AUTHENTICATION_MANAGEMENT];
            BiosPassswordManager ctrl = (BiosPassswordManager)navController.PageControls[1];

            //Retrieve Representative dictionary
            pluginDictionary = pluginInfoManager[featureType];
            //Retrieve default dictionary
            Dictionary<string, object> dictionary_Default = pluginInfoManager.GetDefaultDictionary(featureType);
            // When validation fails, entries from the default dictionary are written into
            // pluginDictionary, for example when nothing was stored yet.
            bool validated = PluginHelper.ValidateDictionaryData(dictionary_Default, pluginDictionary);
            if (!validated)
            {
                //Fallback logic when pre-populated location does not have any dictionary values stored
                PluginHelper.updateDictionaryData(dictionary_Default, pluginDictionary);
            }
            // A missing key throws inside this try and is swallowed. The remaining controls keep
            // their values and IsRevoked is not reset.
            try
            {
                if (pluginDictionary.ContainsKey("_SetupPassword"))
                {
                    ctrl.NewPassword = pluginDictionary["_SetupPassword"];
                    // Both the new and confirm boxes get the stored value, so they match when
                    // reloaded.
                    ctrl.ConfirmNewPassword = pluginDictionary["_SetupPassword"];
                    ctrl.CurrentPassword = pluginDictionary["CurrentPassword"];
                    BCUData propValue = pluginDictionary["_SetupPasswordPlainText"];
                    ctrl.NewPasswordText = propValue.propertyValue;
                    propValue = pluginDictionary["CurrentPasswordPlainText"];
                    ctrl.CurrentPasswordText = propValue.propertyValue;
                }
                else
                {
                    ctrl.CurrentPassword = pluginDictionary["CurrentPassword"];
                    BCUData propValue = pluginDictionary["CurrentPasswordPlainText"];
                    ctrl.CurrentPasswordText = propValue.propertyValue;
                }
                ctrl.ApplyNewPassword = pluginDictionary["IsSetPassword"];
                base.IsRevoked = false;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Each read first pulls the latest page values into pluginDictionary, so the summary
        /// reflects the current UI.
        /// </summary>
        public override Dictionary<string, object> SummaryDataDictionary
        {
            get
            {
                PopulatePluginDictionaryFromUI();
                return GenerateSummaryDataDictionary(pluginDictionary);
            }
        }

        /// <summary>
        /// Runs three checks in order. First, the password page's warning is shown and Cancel
        /// aborts. Next, sure admin enabled with an empty modulus, when not deprovisioning, blocks
        /// the save. Last, an unsubmitted certificate warns and Cancel aborts. Nothing is appended
        /// to messageBuilder, so message is empty whenever the method returns.
        /// </summary>
        bool ITabPageNavigationNotifier.PreSavePolicyCheck(out string message)
        {
            StringBuilder messageBuilder = new StringBuilder();
            BiosPassswordManager biosPwdCtrl = (BiosPassswordManager)navController.PageControls[1];
            biosPwdCtrl.PreSavePolicyWarning(out message);
            if(!String.IsNullOrEmpty(message))
            {
                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(message, PluginTitle,
                        System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Warning);
                if (result == System.Windows.Forms.DialogResult.Cancel)
                {
                    message = "";
                    return false;
                }
            }
            message = "";
            // Deprovisioning needs no certificate, so the missing-modulus error is skipped for it.
            if(authMode.IsBeamEnabled && String.IsNullOrEmpty(authMode.Modulus) && provisionPage.ProvisioningType()!= Resources.PR_Deprovision_Label)
            {
                //Show the error
                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(Properties.Resources.beamError1, PluginTitle,
                                                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return false;
            }
            if(!provisionPage.IsCertificateSubmitted)
            {
                // The three error texts are joined with newlines into one dialog message.
                message = Resources.PR_Error1 + "\n" + Resources.PR_Error2 + "\n" + Resources.PR_Error3;
                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(message,PluginTitle,System.Windows.Forms.MessageBoxButtons.OKCancel, 
                                                                        System.Windows.Forms.MessageBoxIcon.Exclamation);
                if (result == System.Windows.Forms.DialogResult.Cancel)
                {
                    message = "";
                    return false;
                }
            }
            message = messageBuilder.ToString();
            return true;
        }

        /// <summary>
        /// Sets page state before a tab is shown and always returns true. Names other than the
        /// provisioning and sure-admin pages change nothing.
        /// </summary>
        public bool PreInitialise(string currentTabPageName)
        {
            ProvisioningPage ctrl = (ProvisioningPage)navController.PageControls[2];
            
            switch (currentTabPageName)
            {
                // When CheckForP21Keys returns ERROR_OPERATION_FAIL, the certificate info is
                // shown. Otherwise it is hidden and the deprovision and update options are
                // disabled.
                case NodeName.ProvisionPage:
                    {
                        // Enabling the controls based on the P21 keys existance.
                         if (mikCoreObj.CheckForP21Keys() == MIKResult.ERROR_OPERATION_FAIL) 
                         {
                             ctrl.DisplayCertInfo = Visibility.Visible;
                         }
                        else
                         {
                            ctrl.DisplayCertInfo = Visibility.Collapsed;
                            ctrl.optDeprov.IsEnabled = false;
                            ctrl.optUpdateProv.IsEnabled = false;
                         }
                        
                    }
                    break;
                // IsSecurityProvisioned is true only when the provisioning choice is not
                // Deprovision and CheckForP21Keys returns ERROR_OPERATION_FAIL.
                case NodeName.BEAMmode:
                    {
                        // This enables the Beam certificate checking box based on the P21 keys policy and provisioning option selected.
                        // P21 keys should be present, Provisioning Option should not be Deprovision.
                        if (ctrl.ProvisioningType() != Resources.PR_Deprovision_Label && 
                            mikCoreObj.CheckForP21Keys() == MIKResult.ERROR_OPERATION_FAIL)
                        {
                            authMode.IsSecurityProvisioned = true;
                        }
                        else
                        {
                            authMode.IsSecurityProvisioned = false;
                        }
                    }
                    break;
            }
            return true;
        }
        /// <summary>
        /// Validates the page being left. status stays true unless the password page check fails;
        /// the sure-admin branch returns false directly. Any message text is cleared to null before
        /// the final return, so callers only see it through the dialog already shown.
        /// </summary>
        bool ITabPageNavigationNotifier.PostValidate(string tabPageName, out string message)
        {
            // Assume the validation is successfull by default.
            bool status = true;
            message = "";

            switch (tabPageName)
            {
                case NodeName.BIOSPassword:
                    {
                        BiosPassswordManager ctrl = (BiosPassswordManager)navController.PageControls[1];
                        status = ctrl.PreSavePolicyErrorCheck(out message);
                        if (!status)
                        {
                            if (!String.IsNullOrEmpty(message))
                                System.Windows.Forms.MessageBox.Show(message, PluginTitle, System.Windows.Forms.MessageBoxButtons.OK,
                                                        System.Windows.Forms.MessageBoxIcon.Error);
                        }
                       
                    }
                    break;
                // Recomputes the sure-admin provisioning flag on leaving the provisioning page,
                // with the same rule as in PreInitialise, so a changed provisioning choice takes
                // effect.
                case NodeName.ProvisionPage:
                    {
                        // Enabling the Beam certificate checking box based on the P21 keys policy and provisioning option selected.
                        // P21 keys should be present, Provisioning Option should not be Deprovision.
                        if (provisionPage.ProvisioningType() != Resources.PR_Deprovision_Label &&
                            mikCoreObj.CheckForP21Keys() == MIKResult.ERROR_OPERATION_FAIL)
                        {
                            authMode.IsSecurityProvisioned = true;
                        }
                        else
                        {
                            authMode.IsSecurityProvisioned = false;
                        }
                    }
                    break;
                case NodeName.BEAMmode:
                    {
                        // Validation is no more required for deprovision  as certificate is not required this case.
                        if (authMode.IsBeamEnabled && String.IsNullOrEmpty(authMode.Modulus) && provisionPage.ProvisioningType() != Resources.PR_Deprovision_Label)
                        {
                            //Show the error
                            System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(Properties.Resources.beamError1, PluginTitle,
                                                                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                            return false;
                        }
                        // Only a non-empty modulus is checked for changed keys.
                        if (!String.IsNullOrEmpty(authMode.Modulus))
                        {
                            //Checking if the public key Modulus Is in edit
                            if(authMode.IsBeamKeysChanged())
                            {
                                //Need user confirmation to proceed.
                                //Confirm the Message box for modulus text changing
                                System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(Properties.Resources.BEAM_Key_Error, PluginTitle,
                                                                System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Warning);
                                // OK keeps the current key settings and Cancel does not. Both
                                // answers return false.
                                if (result == System.Windows.Forms.DialogResult.OK)
                                {
                                    //Need to retain the current key settings in edit mode.
                                    authMode.RetainBEAMSettings();
                                }
                                return false; 
                            }
                        }
                    }
                    break;

            }
            message = null;
            return status;
        }

        private bool IsBeamKeysChangedStatusInEdit()
        {
            if (authMode.TempBEAMKeysPair == null)
                return false;
            foreach (var item in authMode.TempBEAMKeysPair)
            {
            }
            return false;
        }
        /// <summary>
        /// A null key set counts as changed. Otherwise the result is true as soon as any key that
        /// also exists in pluginDictionary holds a different value; keys missing from
        /// pluginDictionary are ignored.
        /// </summary>
        private bool IsBeamKeysChangedStatusInCreate()
        {
            if (authMode.TempBEAMKeysPair == null)
                return true;
            foreach (var item in authMode.TempBEAMKeysPair)
            {
                if (pluginDictionary.ContainsKey(item.Key))
                {
                    if (pluginDictionary[item.Key] != item.Value)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Parses the ID and returns the first group whose stored range holds it. For example, with
        /// two password rows stored as (0,2) and provisioning stored as (2,5), ID "4" returns
        /// "Security Provisioning". Non-numeric IDs, or IDs in no range, give "".
        /// </summary>
        public string GetTabPageTitleFromSettingID(string settingID)
        {

            int id = -1;
            if (int.TryParse(settingID, out id))
            {
                foreach (var idPair in settingIndex)
                {
                    Tuple<int, int> range = idPair.Value;
                    if (id >= range.Item1 && id <= range.Item2)
                        return idPair.Key;
                }
            }
            return "";
        }

        public override System.Drawing.Image PluginImage
        {
            get
            {
                return IXVEVO.Server.MIK.UIWizardTemplate.BiosPasswordPlugin.Properties.Resources.bios_pwd_manager;
            }
        }
        public override string PluginTitle
        {
            get
            {
                return Properties.Resources.BAMstartPage;
            }
        }

        /// <summary>
        /// Writes the given password into the P21 provisioning dictionary under both the normal and
        /// the plain-text key. A null dictionary is skipped, and any exception ends the setter
        /// silently.
        /// </summary>
        public override string BaselineBiosPassword
        {
            set
            {
                FeatureType fType = 0;
                try
                {
                    foreach (FeatureType type in SupportedFeatureList)
                    {
                        if (type == FeatureType.P21_PROVISIONING)
                        {
                            fType = type;
                            Dictionary<string, object> dict = pluginInfoManager[fType];
                            if (dict == null)
                            {
                                continue;
                            }
                            dict["withPassword"] = value;
                            dict["withPasswordPlainText"] = value;
                        }
                    }
                }
                catch
                {
                    return;
                }
                if (fType == 0)
                {

                    return;
                }
            }
        }
        
        /// <summary>
        /// Rebuilds the list on each read. The call order fixes the numbering: password rows first,
        /// then provisioning, then sure admin. Each builder numbers its rows from the current count
        /// and records its range in settingIndex.
        /// </summary>
        public override List<PluginSummaryData> SummaryPageData
        {
            get
            {

                List<PluginSummaryData> summaryData = new List<PluginSummaryData>();

                BiosPwdMgrSummaryData(summaryData);

                ProvinPageSummaryDate(summaryData);

                BEAMPageSummaryData(summaryData);
                
                return summaryData;

            }
        }

        /// <summary>
        /// Always adds three rows: provisioning type, signing key path and key endorsement
        /// certificate path. TrimEnd(':') removes trailing colons so a label such as "Key:" becomes
        /// "Key".
        /// </summary>
        void ProvinPageSummaryDate(List<PluginSummaryData> summaryData)
        {
            // Start
            int startIndex = summaryData.Count;

            summaryData.Add(new PluginSummaryData()
            { 
                SettingID = (summaryData.Count + 1).ToString(),
                SettingGroupName = NodeName.ProvisionPage,
                SettingName = Resources.PR_SelectProvisioning_Label.TrimEnd(':'), 
                SettingValue = provisionPage.ProvisioningType() 
            });

            
            summaryData.Add(new PluginSummaryData()
            {
                SettingID = (summaryData.Count + 1).ToString(),
                SettingGroupName = NodeName.ProvisionPage,
                SettingName = Resources.PR_SigningKey_Label.TrimEnd(':'),
                SettingValue = provisionPage.tbSigningKey.Text
            });
            
            summaryData.Add(new PluginSummaryData()
            {
                SettingID = (summaryData.Count + 1).ToString(),
                SettingGroupName = NodeName.ProvisionPage,
                SettingName = Resources.PR_KeyEndorsement_Label.TrimEnd(':'),
                SettingValue = provisionPage.tbKeyEndorCert.Text
            });
            // End
            settingIndex[NodeName.ProvisionPage] = new Tuple<int, int>(startIndex, summaryData.Count);
        }

        /// <summary>
        /// When disabled, adds one row. When enabled, adds four common rows plus rows for the
        /// export type, e.g. CREATE_EXPORT adds one path row for five in all. The checkbox's
        /// nullable IsChecked is read with .Value.
        /// </summary>
        void BEAMPageSummaryData(List<PluginSummaryData> summaryData)
        {

            // Start
            int startIndex = summaryData.Count;

            //If (Enable IXVEVO Sure Admin = Selected)
            bool isEnabled = authMode.chkEnableAuthMode.IsChecked.Value;
            if (isEnabled)
            {
                summaryData.Add(new PluginSummaryData()
                {
                    SettingID = (summaryData.Count + 1).ToString(),
                    SettingGroupName = NodeName.BEAMmode,
                    SettingName = Resources.EnableBEAM,
                    SettingValue = "Enabled"
                });
                // Create Type
                summaryData.Add(new PluginSummaryData()
                {
                    SettingID = (summaryData.Count + 1).ToString(),
                    SettingGroupName = NodeName.BEAMmode,
                    SettingName = Resources.selectCreationType.TrimEnd(':') ,
                    SettingValue = authMode.GetExportTypeName()
                });

                // Key Name
                summaryData.Add(new PluginSummaryData()
                {
                    SettingID = (summaryData.Count + 1).ToString(),
                    SettingGroupName = NodeName.BEAMmode,
                    SettingName = Resources.KeyNameLabel.TrimEnd(':'),
                    SettingValue = authMode.txtBoxKeyName.Text
                });

                
                // Passphrase
                summaryData.Add(new PluginSummaryData()
                {
                    SettingID = (summaryData.Count + 1).ToString(),
                    SettingGroupName = NodeName.BEAMmode,
                    SettingName = Resources.PassphraseLabel.TrimEnd(':'),
                    SettingValue = authMode.txtBoxPassphrase.Text
                });

                // Export types not listed here add no extra rows beyond the four common ones.
                switch (authMode.GetExportType())
                {
                    case EXPORT_TYPE.CREATE_EXPORT:
                        {
                            // Export BEAM key path
                            summaryData.Add(new PluginSummaryData()
                            {
                                SettingID = (summaryData.Count + 1).ToString(),
                                SettingGroupName = NodeName.BEAMmode,
                                SettingName = Resources.ExportPathLabel.TrimEnd(':'),
                                SettingValue = authMode.ExportKeyPath
                            });
                        }
                        break;
                    case EXPORT_TYPE.CREATE_EXPORT_REVOCE:
                        {
                            Dictionary<string, string> cmbGrpNameSource = (Dictionary<string, string>)authMode.cmbGroupName.SelectedItem;
                            // This if has no braces, so it guards only the group-name row. The
                            // export path row below is always added.
                            if(cmbGrpNameSource!=null)
                            // Azure group name
                            summaryData.Add(new PluginSummaryData()
                            {
                                SettingID = (summaryData.Count + 1).ToString(),
                                SettingGroupName = NodeName.BEAMmode,
                                SettingName = Resources.AzureADgroupNameLabel.TrimEnd(':'),
                                SettingValue = cmbGrpNameSource["Name"]
                            });

                            // Export BEAM key path
                            summaryData.Add(new PluginSummaryData()
                            {
                                SettingID = (summaryData.Count + 1).ToString(),
                                SettingGroupName = NodeName.BEAMmode,
                                SettingName = Resources.ExportPathLabel.TrimEnd(':'),
                                SettingValue = authMode.ExportKeyPath
                            });
                        }
                        break;
                    case EXPORT_TYPE.CREATE_EXPORT_ONE_DRIVE:
                        {
                            Dictionary<string, string> cmbGrpNameSource = (Dictionary<string, string>)authMode.cmbGroupName.SelectedItem;
                            // As above, only the group-name row depends on a selected group; the
                            // OneDrive row is always added.
                            if (cmbGrpNameSource != null)
                                // Azure group name
                                summaryData.Add(new PluginSummaryData()
                                {
                                    SettingID = (summaryData.Count + 1).ToString(),
                                    SettingGroupName = NodeName.BEAMmode,
                                    SettingName = Resources.AzureADgroupNameLabel.TrimEnd(':'),
                                    SettingValue = cmbGrpNameSource["Name"]
                                });
                            // One Drive Address
                            summaryData.Add(new PluginSummaryData()
                            {
                                SettingID = (summaryData.Count + 1).ToString(),
                                SettingGroupName = NodeName.BEAMmode,
                                SettingName = Resources.oneDrive.TrimEnd(':'),
                                SettingValue = authMode.txtBoxOneDrive.Text
                            });
                        }
                        break;
                };
            }
            else
            {
                summaryData.Add(new PluginSummaryData()
                {
                    SettingID = (summaryData.Count + 1).ToString(),
                    SettingGroupName = NodeName.BEAMmode,
                    SettingName = Resources.EnableBEAM,
                    SettingValue = "Disabled"
                });
            }
            // End
            settingIndex[NodeName.BEAMmode] = new Tuple<int, int>(startIndex, summaryData.Count);
        }

        /// <summary>
        /// Refreshes pluginDictionary from the page, then adds an action row and one or two detail
        /// rows based on the checkboxes. For example, changing the password adds three rows:
        /// action, current and new.
        /// </summary>
        void BiosPwdMgrSummaryData(List<PluginSummaryData> summaryData)
        {
            //Get the start index 
            int startIndex = summaryData.Count;

            PopulatePluginDictionaryFromUI();

            // Get BIOS Password Manager page information
            string tmpString = String.Empty;
            
            // Action
            if (!biosPwdMgr.passwordOptionCB.IsChecked.Value)
            {
                tmpString = "Enter Current BIOS Password";
            }
            else
            {
                if (biosPwdMgr.setPassCB.IsChecked.Value)
                {
                    tmpString = "Set BIOS Password";
                }
                else if (biosPwdMgr.remPassCB.IsChecked.Value)
                {
                    tmpString = "Remove BIOS Password";
                }
                else if (biosPwdMgr.changePassCB.IsChecked.Value)
                {
                    tmpString = "Change BIOS Password";
                }
            }
            summaryData.Add(new PluginSummaryData()
            {
                SettingID = (summaryData.Count + 1).ToString(),
                SettingGroupName = NodeName.BIOSPassword,
                SettingName = "BIOS Password Manager Action",
                SettingValue = tmpString
            });

            if (!biosPwdMgr.passwordOptionCB.IsChecked.Value)
            {
                string strCurrentBiosPassword;
                // Only the length is used, so the summary shows "Set" or "Not Set" and never the
                // password itself.
                if (biosPwdMgr.curPassBox.Password.Length == 0)
                {
                    strCurrentBiosPassword = "Not Set";
                }
                else
                {
                    strCurrentBiosPassword = "Set";
                }
                summaryData.Add(new PluginSummaryData()
                {
                    SettingID = (summaryData.Count + 1).ToString(),
                    SettingGroupName = NodeName.BIOSPassword,
                    SettingName = "Current BIOS Password",
                    SettingValue = strCurrentBiosPassword
                });
            }
            else
            {
                // If none of the three boxes is checked, no detail row follows the action row.
                if (biosPwdMgr.setPassCB.IsChecked.Value)
                {
                    //new password
                    if (biosPwdMgr.newPassBox.Password.Length > 0)
                    {
                        tmpString = "Set";
                    }
                    else
                    {
                        tmpString = "Not Set";
                    }
                    summaryData.Add(new PluginSummaryData()
                    {
                        SettingID = (summaryData.Count + 1).ToString(),
                        SettingGroupName = NodeName.BIOSPassword,
                        SettingName = "New Password",
                        SettingValue = tmpString
                    });
                }
                else if (biosPwdMgr.remPassCB.IsChecked.Value)
                {
                    // current password
                    if (biosPwdMgr.curPassBox.Password.Length > 0)
                    {
                        tmpString = "Set";
                    }
                    else
                    {
                        tmpString = "Not Set";
                    }
                    summaryData.Add(new PluginSummaryData()
                    {
                        SettingID = (summaryData.Count + 1).ToString(),
                        SettingGroupName = NodeName.BIOSPassword,
                        SettingName = "Current Password",
                        SettingValue = tmpString
                    });
                }
                else if (biosPwdMgr.changePassCB.IsChecked.Value)
                {
                    // current password
                    if (biosPwdMgr.curPassBox.Password.Length > 0)
                    {
                        tmpString = "Set";
                    }
                    else
                    {
                        tmpString = "Not Set";
                    }
                    summaryData.Add(new PluginSummaryData()
                    {
                        SettingID = (summaryData.Count + 1).ToString(),
                        SettingGroupName = NodeName.BIOSPassword,
                        SettingName = "Current Password",
                        SettingValue = tmpString
                    });
                    // new password
                    if (biosPwdMgr.newPassBox.Password.Length > 0)
                    {
                        tmpString = "Set";
                    }
                    else
                    {
                        tmpString = "Not Set";
                    }
                    summaryData.Add(new PluginSummaryData()
                    {
                        SettingID = (summaryData.Count + 1).ToString(),
                        SettingGroupName = NodeName.BIOSPassword,
                        SettingName = "New Password",
                        SettingValue = tmpString
                    });
                }
            }
            // Get the end index 
            settingIndex[NodeName.BIOSPassword] = new Tuple<int, int>(startIndex, summaryData.Count);
            
        }
    }
}
