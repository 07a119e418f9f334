/*
 * Moves the client security plugin's settings between its wizard pages and the per-feature
 * dictionaries held by pluginInfoManager, in both directions. The constructor builds those
 * dictionaries, wraps them in a CSMInformationManager and then fills the pages from them.
 * PopulatePluginDictionaryFromUI writes page values back into the Policy dictionary.
 * NotifyContainer_KeyValueChanged reacts to single page changes by copying the logon policy into
 * dependent pages and including or excluding navigation nodes. Booleans are stored in the policy
 * dictionary as the strings "True" and "False", and the iaPage toggle decides whether the VPN and
 * IA keys exist at all.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI.Controls;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using WPFUserControls.Helper;
using Image = System.Windows.Controls.Image;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    public partial class ClientSecurityUI3 : TabbedPluginUIBase2, ITabPageNavigationNotifier, ISummaryViewEditHandler
    {
        /// <summary>
        /// Each get builds a new info object, including a freshly loaded header bitmap from the
        /// assembly's pack resource.
        /// </summary>
        public override PluginStartupPageInfo StartPageInfo
        {
            get
            {
                return new PluginStartupPageInfo
                {
                    NavigationNodeName = "Client Security Manager",
                    Title = "IXVEVO Client Security Suite",
                    Info = IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties.Resources.CSM_Info,
                    HeaderImage = IXVEVO.Server.MIK.UI.Properties.Resources.csm_icon3,
                    HeaderImageSource = new BitmapImage(new Uri("pack://application:,,,/IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity;component/Images/CSMPolicyIcon.png", UriKind.RelativeOrAbsolute))
                };
            }
        }

        protected override void PopulatePluginDictionaryFromUI()
        {
            base.PopulatePluginDictionaryFromUI();
            // The Policy dictionary is changed in place; each Admin and User key pair receives the
            // same page value, so the two stay equal after a save.
            Dictionary<string, dynamic> policy = pluginInfoManager[FeatureType.Policy];
            // Any exception below is caught and logged but not rethrown, so keys written before
            // the failure keep their new values.
            try
            {
                policy["LogonPolicyAdmin"] = wlPage.WinLogonPolicy;
                policy["LogonPolicyUser"] = wlPage.WinLogonPolicy;
                policy["UseLogonPolicy"] = wsPage.UseLogonPolicy ? "True" : "False";

                policy["RuntimePolicyAdmin"] = wsPage.WinSessionPolicy;
                policy["RuntimePolicyUser"] = wsPage.WinSessionPolicy;

                // When the toggle is on, the three VPN keys and the derived IA string are added or
                // replaced; when off, all four are removed, and the missing "IA" key is what
                // PopulateUIFromPluginDictionary reads as disabled.
                if (iaPage.IntelAuthenticateEnabled)
                {
                    if (!policy.ContainsKey("VPNPolicyAdmin"))
                        policy.Add("VPNPolicyAdmin", vpnPage.VPNPolicy);
                    else
                        policy["VPNPolicyAdmin"] = vpnPage.VPNPolicy;

                    if (!policy.ContainsKey("VPNPolicyUser"))
                        policy.Add("VPNPolicyUser", vpnPage.VPNPolicy);
                    else
                        policy["VPNPolicyUser"] = vpnPage.VPNPolicy;

                    if (!policy.ContainsKey("UseLogonPolicyInVPN"))
                        policy.Add("UseLogonPolicyInVPN", vpnPage.UseLogonPolicyInVPN ? "True" : "False");
                    else
                        policy["UseLogonPolicyInVPN"] = vpnPage.UseLogonPolicyInVPN ? "True" : "False";

                    int minPinLength;
                    // PinMinLength must already be in the dictionary, because a missing key makes
                    // the indexer throw and ends the save through the catch. A stored value that
                    // does not parse as an int, such as "abc", falls back to 5.
                    bool TryToParse = int.TryParse(policy["PinMinLength"], out minPinLength);
                    if (!TryToParse) minPinLength = 5;

                    // The IA string combines the credential lists parsed from the logon, session
                    // and VPN policy strings with the minimum PIN length found above.
                    var ia = IntelAuthenticate.GetIAPolicyString(CredentialConverter2.ConvertStringToCredentialList(wlPage.WinLogonPolicy, true),
                        CredentialConverter2.ConvertStringToCredentialList(wsPage.WinSessionPolicy, true),
                        CredentialConverter2.ConvertStringToCredentialList(vpnPage.VPNPolicy, true), minPinLength);

                    if (!policy.ContainsKey("IA"))
                        policy.Add("IA", ia);
                    else
                        policy["IA"] = ia;
                }
                else
                {
                    policy.Remove("IA");
                    policy.Remove("VPNPolicyAdmin");
                    policy.Remove("VPNPolicyUser");
                    policy.Remove("UseLogonPolicyInVPN");
                }

                // The DAM flag is not kept as a dictionary key but as the SaveDAMPolicy property
                // on the manager, which PopulateUIFromPluginDictionary reads back.
                CSMInformationManager _cSMInformationManager = pluginInfoManager as CSMInformationManager;
                //Send the DAM policy throungh to the Setting Values.           
                _cSMInformationManager.SaveDAMPolicy = damStartPage.DAMEnabled;
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error("Exception caught while setting PluginDictionary from UI.", ex);
            }
        }

        protected override void PopulateUIFromPluginDictionary(IPluginInformationManager pluginInfoManager)
        {
            base.PopulateUIFromPluginDictionary(pluginInfoManager);
            Dictionary<string, dynamic> policy = pluginInfoManager[FeatureType.Policy];

            // Presence of the "IA" key alone marks the feature enabled; the certificate-saved flag
            // then depends on whether retrieving the certificate returns MIKResult.Success.
            if (!policy.ContainsKey("IA"))
            {
                this.iaPage.IntelAuthenticateEnabled = false;
            }
            else
            {
                this.iaPage.IntelAuthenticateEnabled = true;

                if (IntelAuthenticateHelper.RetrieveIACertificate() == MIKResult.Success)
                {
                    this.iaPage.IntelAuthenticateCertificateSaved = true;
                }
                else
                {
                    this.iaPage.IntelAuthenticateCertificateSaved = false;
                }
            }
            this.wlPage.WinLogonPolicy = policy["LogonPolicyAdmin"];
            this.wlPage.WinLogonPolicy = policy["LogonPolicyUser"];
            this.wsPage.WinSessionPolicy = policy["RuntimePolicyAdmin"];
            this.wsPage.WinSessionPolicy = policy["RuntimePolicyUser"];
            // Only the exact string "True" maps to true; "true", "False" or any other value gives
            // false.
            this.wsPage.UseLogonPolicy = policy["UseLogonPolicy"] == "True" ? true : false;
            // The loaded logon policy is copied into the session page, matching what the
            // "LogonPolicyAdmin" notification does later.
            this.wsPage.WinLogonPolicy = this.wlPage.WinLogonPolicy;

            if (policy.ContainsKey("VPNPolicyAdmin"))
            {
                this.vpnPage.VPNPolicy = policy["VPNPolicyAdmin"];
            }

            if (policy.ContainsKey("VPNPolicyAdmin"))
            {
                this.vpnPage.VPNPolicy = policy["VPNPolicyUser"];
            }

            // A missing key resets the VPN checkbox to false, so a value from an earlier load does
            // not remain.
            if (policy.ContainsKey("UseLogonPolicyInVPN"))
            {
                this.vpnPage.UseLogonPolicyInVPN = policy["UseLogonPolicyInVPN"] == "True" ? true : false;
            }
            else
                this.vpnPage.UseLogonPolicyInVPN = false;
            this.vpnPage.WinLogonPolicy = this.wlPage.WinLogonPolicy;

            // The DAM checkbox is shown only while DAMPolicyRetrieved is false, and its state
            // comes from SaveDAMPolicy, the same property the save path writes.
            CSMInformationManager _cSMInformationManager = pluginInfoManager as CSMInformationManager;
            damStartPage.DAMCheckboxVisible = !_cSMInformationManager.DAMPolicyRetrieved;
            damStartPage.DAMEnabled = _cSMInformationManager.SaveDAMPolicy;
        }

        /// <summary>
        /// Handles key/value notifications from the pages; unknown keys are ignored. Cases that use
        /// paramValue cast it to bool, so a non-bool value for those keys throws
        /// InvalidCastException. GetNodeFromTitle results are used directly, so each title must
        /// match an existing node.
        /// </summary>
        private void NotifyContainer_KeyValueChanged(string paramKey, object paramValue)
        {
            switch (paramKey)
            {
                case "MFAWindowsLogonEnabled":
                    bool mfaEnabled = (bool)paramValue;
                    // The navigation tree callback is optional and is invoked only when one is
                    // attached.
                    if (this.notifyNavigationTreeChanged != null)
                        this.notifyNavigationTreeChanged();
                    break;
                // Enabling pushes the flag to the logon, session and VPN pages, includes the VPN
                // policy node and shows the VPN checkbox on the logon page; disabling does the
                // reverse.
                case "IA":
                    bool iaEnabled = (bool)paramValue;
                    wlPage.IntelAuthenticateEnabled = iaEnabled;
                    wsPage.IntelAuthenticateEnabled = iaEnabled;
                    this.navController.GetNodeFromTitle("Intel Authenticate VPN Policy").Exclude = !iaEnabled;
                    vpnPage.IntelAuthenticateEnabled = iaEnabled;
                    wlPage.VpnPolicychk.Visibility = iaEnabled ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    break;
                // The flag is kept in p21Deprovisioned; when true it excludes two navigation nodes
                // and unchecks the matching checkboxes on the hep and recovery pages, and when
                // false it includes and checks them.
                case "Deprovision":
                    p21Deprovisioned = (bool)paramValue;
                    this.navController.GetNodeFromTitle("IXVEVO Sure Run").Exclude = p21Deprovisioned;
                    this.navController.GetNodeFromTitle("IXVEVO Sure Recover").Exclude = p21Deprovisioned;
                    
                    this.hepPage.HEPEnable.IsChecked = ! p21Deprovisioned;
                    this.recoveryPage.plateformRecCB.IsChecked = ! p21Deprovisioned;

                    if (this.notifyNavigationTreeChanged != null)
                        this.notifyNavigationTreeChanged();
                    break;
                // A logon policy change is mirrored into the session and VPN pages, keeping
                // current the copies made during loading.
                case "LogonPolicyAdmin":
                    wsPage.WinLogonPolicy = wlPage.WinLogonPolicy;
                    vpnPage.WinLogonPolicy = wlPage.WinLogonPolicy;
                    break;
                // The DAM flag excludes or includes the hardware and removable media nodes
                // together, then asks the tree to refresh.
                case "DAMEnable":
                    this.damEnabled = (bool)paramValue;
                    this.navController.GetNodeFromTitle("Hardware").Exclude = !this.damEnabled;
                    this.navController.GetNodeFromTitle("Removable Media").Exclude = !this.damEnabled;
                    if (this.notifyNavigationTreeChanged != null)
                        this.notifyNavigationTreeChanged();
                    break;
                default: break;
            }
        }

        public ClientSecurityUI3(MIKCore mikCore)
        {
            isRevokeSupported = true;

            InitializeNavigationController();

            // Default dictionaries for each feature come from InitializeDefaultDictionary;
            // baseline is used only as a fallback below.
            Dictionary<string, object> policy, spareKey, winLogon, winRuntime, baseline;
            InitializeDefaultDictionary(out policy, out spareKey, out winLogon, out winRuntime, out baseline);
            Dictionary<string, object> credManBaseline;
            
            var dictionaries = new Dictionary<FeatureType, Dictionary<string, object>>
            {
                {FeatureType.Policy, policy},
                {FeatureType.SpareKey, spareKey},
                {FeatureType.WinLogon, winLogon},
                {FeatureType.WinRuntime, winRuntime},
            };

            // The credential manager baseline is fetched for the selected configuration item; a
            // null result falls back to the default baseline.
            mikCore.RetrievePluginProperties(FeatureType.CredManBaseline, BaselineHelper.SelectedBaselineConfigurationItem, out credManBaseline, true);
            if (credManBaseline == null)
               dictionaries.Add(FeatureType.CredManBaseline, baseline);
            else
               dictionaries.Add(FeatureType.CredManBaseline, credManBaseline);
            
            // The manager must exist before PopulateUIFromPluginDictionary runs, since that method
            // reads the Policy dictionary and casts the manager to CSMInformationManager.
            pluginInfoManager = new CSMInformationManager(dictionaries);
            // Subscribed before the UI is populated, so any FeatureDictionaryChanged raised during
            // population reaches the handler.
            pluginInfoManager.FeatureDictionaryChanged += this.FeatureDictionaryChanged;

            PopulateUIFromPluginDictionary(pluginInfoManager);

            //Default as DAM enabled.
            this.damEnabled = true;
            // damEnabled was just set to true regardless of the DAMEnabled value loaded into the
            // start page above.
            this.mikCoreObj = mikCore;

            // Each feature group holds two resource strings and an empty third value.
            _WindowsLogonData = new FeatureGroupData(Properties.Resources.WindowsLogonData_Label1, Properties.Resources.WindowsLogonData_Label2, "");
            _PowerOnAuth = new FeatureGroupData(Properties.Resources.PowerOnAuth_Label1, Properties.Resources.PowerOnAuth_Label2, "");
            _OneStepLogon = new FeatureGroupData(Properties.Resources.OneStepLogon_Label1, Properties.Resources.OneStepLogon_Label2, "");
            _PasswordManager = new FeatureGroupData(Properties.Resources.PasswordManager_Label1, Properties.Resources.PasswordManager_Label2, "");
            _SpareKey = new FeatureGroupData(Properties.Resources.SpareKey_Label1, Properties.Resources.SpareKey_Label2, "");
            _pinOptionFG = new FeatureGroupData(Properties.Resources.pinOptionFG_Label1, Properties.Resources.pinOptionFG_Label2, "");
            _fingerPrintFG1 = new FeatureGroupData(Properties.Resources.fingerPrintFG1_Label1, Properties.Resources.fingerPrintFG1_Label2, "");
            _fingerPrintFG2 = new FeatureGroupData(Properties.Resources.fingerPrintFG2_Label1, Properties.Resources.fingerPrintFG2_Label2, "");
            _smartCardFG = new FeatureGroupData(Properties.Resources.smartCardFG_Label1, Properties.Resources.smartCardFG_Label2, "");
            _bypassAttempts = new FeatureGroupData(Properties.Resources.BypassAttempts_Label, Properties.Resources.BypassAttempts_Desc, "");
            _bypassGroups = new FeatureGroupData(Properties.Resources.BypassGroups_Label, Properties.Resources.BypassGroups_Desc, "");
        }
    }
}
