/*
 * Builds the plugin's page tree, supplies default settings, and keeps related pages in step as the
 * user moves between tabs. InitializeNavigationController creates every page, arranges them under
 * navigation nodes, and subscribes the plugin to change events from any page that raises them.
 * InitializeDefaultDictionary fills five default dictionaries. It reads advPage and a manifest
 * file in the application base directory, so it needs the pages to exist first. The navigation
 * callbacks pick their work by tab title: PreInitialise runs on entry, PostValidate on exit, and
 * PreSavePolicyCheck runs before saving. Node titles and switch labels must therefore match
 * exactly.
 */
using System;
using System.Collections.Generic;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Pages;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.ModelView;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.Logger;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties;
using System.Text;
using System.Windows.Forms;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    /// <summary>
    /// Interaction logic for ClientSecurityUI3.xaml
    /// </summary>
    public partial class ClientSecurityUI3 : TabbedPluginUIBase2, ITabPageNavigationNotifier, ISummaryViewEditHandler
    {
        /// <summary>
        /// Initialize. All the pages are created and associated with data context.
        /// A navigation tree is created.
        /// Policy Settings page is created and added under Client Security Manager node.
        /// Security Provisioning Settings Page is created and added as a node.
        /// </summary>
        private void InitializeNavigationController()
        {            
            // DataContext = this makes each page's bindings resolve against this plugin object, so
            // the pages and the plugin share one set of bound properties.
            authPage = new AuthenticationPage2 { DataContext = this };
            advPage = new AdvancedOptionsPage2 { DataContext = this };
            iaPage = new IAPage2 { DataContext = this };
            wlPage = new WindowsLogonPage2 { DataContext = this };
            wsPage = new WindowsSessionPage2 { DataContext = this };
            vpnPage = new VPNPage { DataContext = this };
            spPage = new SecurityProvisioningPage { DataContext = this };
            damStartPage = new DAMPage2 { DataContext = this };
            rmPage = new RemovableMediaPage2 { DataContext = this };
            hdPage = new HardwarePage2 { DataContext = this };

            // The tree has four root nodes in display order: Client Security Manager with six
            // children, Device Access Manager with two children, then Security Provisioning and
            // IXVEVO Sure Recover-style leaf roots. Adding nodes in a different order changes
            // what the user sees.
            navController = new NavigationController2();
            // csNode is a grouping node with no PageControl, unlike damParentNode, which shows
            // damStartPage. Parent nodes get an empty collection because Children.Add is called on
            // them; leaf nodes keep Children null, so calling Add on a leaf would throw.
            NavigationNode2 csNode = new NavigationNode2 { Title = "Client Security Manager", Parent = null, Children = new System.Collections.ObjectModel.ObservableCollection<NavigationNode2>() {}, Icon = IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties.Resources.NI_CSM };
            NavigationNode2 authNode = new NavigationNode2 { Title = "Authentication", Children = null, Parent = csNode, PageControl = authPage, Icon = IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties.Resources.NI_Authenticate };
            NavigationNode2 iaNode = new NavigationNode2 { Title = "Intel Authenticate (TM)", Children = null, Parent = csNode, PageControl = iaPage, Icon = IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties.Resources.NI_IA };
            NavigationNode2 wlNode = new NavigationNode2 { Title = "Windows Logon Policy", Children = null, Parent = csNode, PageControl = wlPage, Icon = IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties.Resources.NI_Wlp };
            NavigationNode2 wsNode = new NavigationNode2 { Title = "Windows Session Policy", Children = null, Parent = csNode, PageControl = wsPage, Icon = IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties.Resources.NI_Wsp };
            NavigationNode2 vpnNode = new NavigationNode2 { Title = "Intel Authenticate VPN Policy", Children = null, Parent = csNode, PageControl = vpnPage, Icon = IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties.Resources.NI_VPN };
            NavigationNode2 advNode = new NavigationNode2 { Title = "Advanced Options", Children = null,  Parent = csNode, PageControl = advPage, Icon = IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties.Resources.NI_AdvancedOptions };

            // Children are shown in insertion order, so these six Add calls fix the order of the
            // sub-pages under this node.
            csNode.Children.Add(authNode);
            csNode.Children.Add(iaNode);
            csNode.Children.Add(wlNode);
            csNode.Children.Add(wsNode);
            csNode.Children.Add(vpnNode);
            csNode.Children.Add(advNode);

            navController.Nodes.Add(csNode);

            //adding DAM Node // top one on left side add hardware and media is childeren below
            NavigationNode2 damParentNode = new NavigationNode2 { Title = "Device Access Manager", Parent = null, Children = new System.Collections.ObjectModel.ObservableCollection<NavigationNode2>() { }, PageControl = damStartPage, Icon = IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties.Resources.NI_DAM };
            // Hardware and Removable Media point back to damParentNode through Parent, matching
            // their insertion into its Children below.
            NavigationNode2 hdNode = new NavigationNode2 { Title = "Hardware", Children = null, Parent = damParentNode, PageControl = hdPage, Icon = IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties.Resources.NI_Hardware };
            NavigationNode2 rmNode = new NavigationNode2 { Title = "Removable Media", Children = null, Parent = damParentNode, PageControl = rmPage, Icon = IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties.Resources.NI_RemoveableMedia };
            damParentNode.Children.Add(hdNode);
            damParentNode.Children.Add(rmNode);
            navController.Nodes.Add(damParentNode);


            //adding SP   // one without childeren
            NavigationNode2 spNode = new NavigationNode2 { Title = "Security Provisioning", Parent = null, Children = null };

            // Security Provisioning is a root leaf. Its title is the case label that PreInitialise
            // uses to refresh certificate status and provisioning options.
            spNode.Icon = IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties.Resources.NI_Sp;
            spNode.PageControl = spPage;
            
            navController.Nodes.Add(spNode);

            //adding hepPage(HP endpoint PRotection) // one without childeren
            hepPage = new HEPPage();
            // hepPage is created here, not with the other pages, and it is given no DataContext.
            // Its node is a root leaf placed after Security Provisioning.
            NavigationNode2 hepNode = new NavigationNode2 { Title = "IXVEVO Sure Run", Parent = null, Children = null };

            hepNode.Icon = IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties.Resources.NI_HEP;
            hepNode.PageControl = hepPage;

            navController.Nodes.Add(hepNode);

            
            //Platform Recovery
            recoveryPage = new PlatformRecovery();
            // The title "IXVEVO Sure Recover" is matched literally in PostValidate to run the
            // recovery URL and key checks.
            NavigationNode2 recoveryNode = new NavigationNode2 { Title = "IXVEVO Sure Recover", Parent = null, Children = null };
            // The recovery page's fields read by PostValidate come from recoveryPage, the control
            // attached to this node.
            recoveryNode.Icon = IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties.Resources.NI_PR;
            recoveryNode.PageControl = recoveryPage;


            // Root order is the order of these Nodes.Add calls: Client Security Manager, Device
            // Access Manager, Security Provisioning, then the two leaf roots.
            navController.Nodes.Add(recoveryNode);

            // Register for event handlers for all the pages
            
                foreach (System.Windows.Controls.Control ctl in navController.PageControls)
                {
                    
               
                // The as cast yields null for pages that do not implement
                // IPluginDictionaryChangeNotifier, so only notifier pages are subscribed. The rest
                // are skipped without error.
                IPluginDictionaryChangeNotifier notifyContainer = ctl as IPluginDictionaryChangeNotifier;
                if (notifyContainer != null)
                {
                    // Each page is subscribed once per call to this method. A repeat call builds a
                    // new controller and new pages, so handlers are not stacked on the same page.
                    notifyContainer.KeyValueChanged += NotifyContainer_KeyValueChanged;
                   
                }

                }
            
            

            
        }

        /// <summary>
        /// The Client Security Manager's Policy and the Device Access Manager (DAM) Policy options are populated with
        /// default values which will be loaded into the default dictionaries.
        /// Password bypass groups are taken from the advanced options page.
        /// </summary>
        private void InitializeDefaultDictionary(out Dictionary<string, object> csDefaultDict, out Dictionary<string, object> damDefaultDict, out Dictionary<string, object> hepDefaultDict, out Dictionary<string, object> prDefaultDict, out Dictionary<string,object> p21DefaultDict)
        {
            // Each out dictionary is assigned before any step that can throw, as the language
            // requires for out parameters. If the manifest check throws, the caller receives none
            // of them.
            csDefaultDict = new Dictionary<string, object>();
            damDefaultDict = new Dictionary<string, object>();
            hepDefaultDict = new Dictionary<string, object>();
            prDefaultDict = new Dictionary<string, object>();
            p21DefaultDict = new Dictionary<string, object>();
                    
            //Defaults from MIK
            csDefaultDict.Add("MFAWindowsLogonEnabled", "True");
            csDefaultDict.Add("MFAOneStepLogonEnabled", "True");
            csDefaultDict.Add("MFAPreBootLogonEnabled", "False");
            csDefaultDict.Add("PasswordManagerDisabled", "False");            
            csDefaultDict.Add("SpareKeyEnabled", "True");            
            csDefaultDict.Add("IA", "");
            // Reads advPage.BypassGroupSID, so advPage must already exist. Otherwise this line
            // throws NullReferenceException, which means InitializeNavigationController has to run
            // before this method.
            csDefaultDict.Add("PasswordBypassGroups", this.advPage.BypassGroupSID);

            //Policy
            csDefaultDict.Add("PasswordBypassMaxAttempts", "5");
            // The admin and user logon lists hold the same 12 comma-separated values. The runtime
            // and VPN lists below hold 11, and they differ from this list only by leaving out the
            // value 8.
            csDefaultDict.Add("LogonPolicyAdmin", "1,4,16,32,256,4096,2,8,32768,8192,16384,65536");
            csDefaultDict.Add("LogonPolicyUser", "1,4,16,32,256,4096,2,8,32768,8192,16384,65536");
            // UseLogonPolicy and UseLogonPolicyInVPN both default to "False". Each policy page
            // therefore starts with its own settings rather than a copy of the logon policy.
            csDefaultDict.Add("UseLogonPolicy", "False");
            //Runtime Policy
            csDefaultDict.Add("RuntimePolicyAdmin", "1,4,16,32,256,4096,2,32768,8192,16384,65536");
            csDefaultDict.Add("RuntimePolicyUser", "1,4,16,32,256,4096,2,32768,8192,16384,65536");
            //VPN Policy            
            csDefaultDict.Add("UseLogonPolicyInVPN", "False");
            csDefaultDict.Add("VPNPolicyAdmin", "1,4,16,32,256,4096,2,32768,8192,16384,65536");
            csDefaultDict.Add("VPNPolicyUser", "1,4,16,32,256,4096,2,32768,8192,16384,65536");
            // Advanced Policy
            csDefaultDict.Add("ForceFingerPrintEnrolled", "1");
            csDefaultDict.Add("FingerprintsMinFingers", "2");
            csDefaultDict.Add("FingerprintsMaxFingers", "7");
            csDefaultDict.Add("FingerprintsFalseAcceptRate", "10000");
            csDefaultDict.Add("SmartcardLockUponRemoval", "True");
            csDefaultDict.Add("PinMinLength", "5");
            csDefaultDict.Add("PinMaxLength", "10");

            //DAM Presets
            //Biometric Devices
            damDefaultDict.Add("BiometricAccessAdmin", "1");
            damDefaultDict.Add("BiometricAccessUser", "1");
            //Bluetooth
            damDefaultDict.Add("BluetoothAccessAdmin", "1");
            damDefaultDict.Add("BluetoothAccessUser", "1");
            //Imaging Device
            damDefaultDict.Add("ImagingDevicesAccessAdmin", "1");
            damDefaultDict.Add("ImagingDevicesAccessUser", "1");
            //Network Interfaces
            damDefaultDict.Add("NetworkAccessAdmin", "1");
            damDefaultDict.Add("NetworkAccessUser", "1");
            //Ports
            damDefaultDict.Add("PortsAccessAdmin", "1");
            damDefaultDict.Add("PortsAccessUser", "1");

            //Removable Storage
            damDefaultDict.Add("RemovableStorageAccessAdmin", "3");
            damDefaultDict.Add("RemovableStorageAccessUser", "3");
            //CD/DVD
            damDefaultDict.Add("CdDvdAccessAdmin", "3");
            damDefaultDict.Add("CdDvdAccessUser", "3");
            //Jita Duration Default
            damDefaultDict.Add("RemovableStorageJitaDurationAdmin", "15");
            damDefaultDict.Add("RemovableStorageJitaDurationUser", "15");
            //Jita Duration Default CDDVD
            damDefaultDict.Add("CdDvdJitaDurationAdmin", "15");
            damDefaultDict.Add("CdDvdJitaDurationUser", "15");


            //HEP
            hepDefaultDict.Add("HEPEnabled", ENABLED);

            // The manifest path is BaseDirectory joined to the file name by plain string
            // concatenation, not Path.Combine. The result depends on how BaseDirectory ends.
            string ManifestfilePath = AppDomain.CurrentDomain.BaseDirectory + @"HEPManifest.xml";

            // A missing manifest stops initialization with an exception. The recovery and
            // provisioning defaults after this point are never filled in that case.
            if (!File.Exists(ManifestfilePath))
                throw new Exception("Unable to initialze plugin. HP Sure Run Missing Manifest File.");

            // The manifest is loaded into a ManifestObject and stored as the text its ToString
            // returns. Later consumers therefore get a string, not the object.
            ManifestObject item = XMLHelper.LoadObjectFromFile(ManifestfilePath);
            string ManifestfileXMLData = item.ToString();

            hepDefaultDict.Add("Manifest", ManifestfileXMLData);

            // These use the indexer rather than Add. A repeated key would overwrite the earlier
            // value, whereas Add throws ArgumentException on a duplicate.
            prDefaultDict["PlatformRecovery"] = "Enable"; 
            prDefaultDict["SecureErase"] = "Enable"; 
            prDefaultDict["SchedulePlatformRecovery"] = "Disable"; 
            // Enum values from SDKCore are stored as objects alongside strings in the same
            // dictionary. Readers must cast by key, not assume every value is a string.
            prDefaultDict["DayOfTheWeek"] = IXVEVO.Server.MIK.SDKCore.PRDayOfTheWeek.Any; 
            // The scheduled recovery time is split into separate Hour "9" and Minute "15" strings.
            // The image download time is one "09:00" string.
            prDefaultDict["Hour"] = "9"; 
            prDefaultDict["Minute"] = "15"; 
            prDefaultDict["RecoveryEnvironmentLocation"] = IXVEVO.Server.MIK.SDKCore.PRRecoveryEnvironmentLocation.HDD;
            prDefaultDict["RecoveryImageLocation"] = IXVEVO.Server.MIK.SDKCore.PRRecoveryImageLocation.HDD;
            prDefaultDict["CustomRecoveryLocation"] = "http://www.vendor.example"; 
            // Key paths and credentials default to empty strings, not null. Code reading them sees
            // a present key with no text.
            prDefaultDict["CustomKeyForRecoveryPath"] = ""; 
            prDefaultDict["Username"] = ""; 
            prDefaultDict["Password"] = ""; 
            prDefaultDict["PlatformDriver"] = "Disable";
            prDefaultDict["RecoveryAgentImageLocation"] = IXVEVO.Server.MIK.SDKCore.PRAgentRecoveryImageLocation.None;
            prDefaultDict["CustomAgentRecoveryLocation"] = "http://www.vendor.example";
            prDefaultDict["CustomAgentKeyForRecoveryPath"] = "";
            prDefaultDict["AgentUsername"] = "";
            prDefaultDict["AgentPassword"] = "";
            prDefaultDict["ScheduleImageDownload"] = "Disable";
            prDefaultDict["ImageDownloadDays"] = "None";
            prDefaultDict["ImageDownloadTime"] = "09:00";

            p21DefaultDict.Add("SigningKeyPath", "");
            p21DefaultDict.Add("KEKeyCertificatePath", "");
            // The provisioning command defaults to the P21Commands.PermanentProvision enum value,
            // stored as an object.
            p21DefaultDict.Add("P21CommandType", P21Commands.PermanentProvision);
                
        }
        public override DictionaryCompareHandler DictionaryComparer
        {
            get
            {
                // Returns the TestCSDictForEquality method as the comparison delegate. Each get
                // creates a new delegate instance for the same method.
                return TestCSDictForEquality;
            }
        }

        bool ITabPageNavigationNotifier.PreInitialise(string currentTabPageName) //ITabPageNavigationNotifier interface function, this is similar to onActivate function.
        {
            // Runs when a tab is entered and syncs that page with its siblings before it shows.
            // The method always returns true, so entry is never blocked here.
            switch (currentTabPageName)
            {
              case "Authentication":
                   //To set spareKey value based intelAuthenticate CheckBox
                   authPage.SpareKeyVisible = !iaPage.IntelAuthenticateEnabled;

                    break;
                case "Windows Logon Policy":
                   // To set the SessionPolicy value based on the valus in session policy 
                    ClientSecurity.Pages.FactorContainer.CredeVisibility = new WinLogonCredentialVisibility();
                    wlPage.IntelAuthenticateEnabled = iaPage.IntelAuthenticateEnabled;
                    
                    // The logon page's checkboxes mirror the session and VPN pages' flags. A flag
                    // set by PostValidate on another tab shows up here on the next visit.
                    if (wsPage.UseLogonPolicy)
                    {
                        wlPage.SessionPolicychk.IsChecked = true;
                    }
                    else
                    {
                        wlPage.SessionPolicychk.IsChecked = false;
                    }

                    // to set the Vpn policy value based on the valued in vpn policy
                    if (vpnPage.UseLogonPolicyInVPN)
                    {
                        wlPage.VpnPolicychk.IsChecked = true;
                    }
                    else
                    {
                        wlPage.VpnPolicychk.IsChecked = false;
                    }
                   break;
                case "Windows Session Policy":
                    // To set the local session policy value based on the user input
                    wsPage.IntelAuthenticateEnabled = iaPage.IntelAuthenticateEnabled;
                    ClientSecurity.Pages.FactorContainer.CredeVisibility = new WinSessionCredeVisibility();
                    // The CopySettings checkbox is refreshed from UseLogonPolicy. UseLogonPolicy
                    // may have been set when the user left the logon tab.
                    if (wsPage.UseLogonPolicy)
                    {
                        wsPage.CopySettings.IsChecked = true;
                    }
                    else
                    {
                        wsPage.CopySettings.IsChecked = false;
                    }
                    break; 
                case "Intel Authenticate VPN Policy":
                    vpnPage.IntelAuthenticateEnabled = iaPage.IntelAuthenticateEnabled;
                    ClientSecurity.Pages.FactorContainer.CredeVisibility = new VPNCredeVisibility();
                   // To set the Local Vpn Policy based on the user inputs
                    if (vpnPage.UseLogonPolicyInVPN)
                    {
                        vpnPage.CopySettings.IsChecked = true;
                    }
                    else
                    {
                        vpnPage.CopySettings.IsChecked = false;
                    }
                    break;
                case "Security Provisioning" :
                    // The null check applies to tempObj, but the P21 key check that follows calls
                    // mikCoreObj, a separate field.
                    MIKCore tempObj = MIKCore.GetInstance();
                    if(tempObj!=null)
                    {
                        if(mikCoreObj.CheckForP21Keys()==MIKResult.MIK_OK)
                        {
                            spPage.DisplayCertInfo = System.Windows.Visibility.Visible;
                        }
                        else
                        {
                            spPage.DisplayCertInfo = System.Windows.Visibility.Collapsed;
                        }

                        MIKResult retVal = tempObj.CheckForP21KEKKey();

                        // If the KEK key check does not return MIK_OK, both options are disabled
                        // and the status label shows the certificate error. Otherwise both options
                        // are enabled again, so a later successful check restores them.
                        if (retVal != MIKResult.MIK_OK)
                        {                            
                            spPage.optDeprov.IsEnabled = false;
                            spPage.optUpdateProv.IsEnabled = false;
                            spPage.StatusLbl.Content = Resources.Provisioning_Cert_Error;
                        }                        
                        else
                        {
                            spPage.optDeprov.IsEnabled = true;
                            spPage.optUpdateProv.IsEnabled = true;
                        }
                    }

                    break;
                default:
                    break;
            }
            return true;
        }

        bool ITabPageNavigationNotifier.PostValidate(string tabPageName, out string message)
        {
            // message starts empty, so callers get an empty string whenever validation passes.
            message = string.Empty;

            switch (tabPageName)
            {
                case "Authentication":
                    break;                
                case "Windows Logon Policy":
                    // IsChecked is a nullable bool, so == true treats an indeterminate or null
                    // state the same as unchecked.
                    if(wlPage.SessionPolicychk.IsChecked ==true)
                    {
                    // When checked, the logon policy object is copied into the session page and
                    // the session page is marked to use it. Unchecking only clears the flag and
                    // leaves the earlier WinLogonPolicy in place.
                    wsPage.WinLogonPolicy = wlPage.WinLogonPolicy;
                    wsPage.UseLogonPolicy = true;
                    }
                    else
                    {
                        wsPage.UseLogonPolicy = false;
                    }
                    //To pass the vpn policy to vpn tab form login policy tab
                    if (wlPage.VpnPolicychk.IsChecked == true)
                    {
                        vpnPage.WinLogonPolicy = wlPage.WinLogonPolicy;
                        vpnPage.UseLogonPolicyInVPN = true;
                    }
                    else
                    {
                        vpnPage.UseLogonPolicyInVPN = false;
                    }
                    // Credentials are cleared after the policy has been copied, so the copy is
                    // made before anything is wiped.
                    wlPage.ClearCredentials();
                    break;
                case "Windows Session Policy":
                    //To pass the session policy to login page form session page
                    if (wsPage.CopySettings.IsChecked == true)
                    {
                        // Leaving the session tab writes its choice back to the logon page's
                        // checkbox. The two tabs then agree the next time PreInitialise runs for
                        // the logon tab.
                        wlPage.SessionPolicychk.IsChecked =true;
                        wsPage.UseLogonPolicy = true;
                    }
                    else
                    {
                        wlPage.SessionPolicychk.IsChecked = false;
                        wsPage.UseLogonPolicy = false;
                    }

                    wsPage.ClearCredentials();
                    break;

                case "Intel Authenticate VPN Policy":
                    //To pass the vpn policy to loginpage from vpn 
                    if (vpnPage.CopySettings.IsChecked == true)
                    {
                        wlPage.VpnPolicychk.IsChecked = true;
                        vpnPage.UseLogonPolicyInVPN = true;
                    }
                    else
                    {
                        wlPage.VpnPolicychk.IsChecked = false;
                        vpnPage.UseLogonPolicyInVPN = false;
                    }
                    vpnPage.ClearCredentials();
                    break;
                // to validate HP Sure Recover is enabled or disabled
                case "IXVEVO Sure Recover":
                    // Only an explicit false skips validation. A null IsChecked does not equal
                    // false, so checks still run in that case.
                    if (recoveryPage.plateformRecCB.IsChecked == false)
                        return true;
                    // case "enabled": Validate the URLs provided.
                    if (recoveryPage.RecoveryImageURLOption == PRRecoveryImageLocation.Custom_Server && recoveryPage.AgentRecoveryImageURLOption == PRAgentRecoveryImageLocation.Custom_Server
                        && (!recoveryPage.IsCustomRevoveryImageLocationValid && !recoveryPage.IsCustomAgentRevoveryImageLocationValid))
                    {
                        message = String.Format(Resources.PR_Validation_Error_1, Resources.PlatformImage, Resources.Recovery_Agent_Label);
                        return false;
                    }
                    else if (recoveryPage.RecoveryImageURLOption == PRRecoveryImageLocation.Custom_Server
                        && recoveryPage.AgentRecoveryImageURLOption == PRAgentRecoveryImageLocation.Custom_Server
                        && (recoveryPage.IsCustomRevoveryImageLocationValid && !recoveryPage.IsCustomAgentRevoveryImageLocationValid))
                    {
                        message = String.Format(Resources.PR_Validation_Error_2, Resources.Recovery_Agent_Label);
                        return false;
                    }
                    else if (recoveryPage.RecoveryImageURLOption == PRRecoveryImageLocation.Custom_Server
                        && recoveryPage.AgentRecoveryImageURLOption == PRAgentRecoveryImageLocation.Custom_Server
                        && (!recoveryPage.IsCustomRevoveryImageLocationValid && recoveryPage.IsCustomAgentRevoveryImageLocationValid))
                    {
                        message = String.Format(Resources.PR_Validation_Error_2, Resources.PlatformImage);
                        return false;
                    }
                    else if (recoveryPage.RecoveryImageURLOption == PRRecoveryImageLocation.Custom_Server)
                    {

                        if (!recoveryPage.IsCustomRevoveryImageLocationValid)
                        {
                            message = String.Format(Resources.PR_Validation_Error_2, Resources.PlatformImage);
                            return false;
                        }

                        if(!recoveryPage.IsCustomRecoveryVerificationKey)
                        {
                            message = String.Format(Resources.HPSureRecovery_Cert_Error, Resources.PlatformRecovery_Label9);
                            return false;
                        }

                    }

                    // Runs after the image checks when no earlier return has happened. A valid
                    // custom image location still needs a valid agent location and key.
                    if (recoveryPage.AgentRecoveryImageURLOption == PRAgentRecoveryImageLocation.Custom_Server)
                    {
                        if (!recoveryPage.IsCustomAgentRevoveryImageLocationValid)
                        {
                            // Unlike the other messages here, this text is a literal string, not a
                            // resource, so it is not localized.
                            message = String.Format("Please provide valid details for {0}", Resources.Recovery_Agent_Label);
                            return false;
                        }

                        if (!recoveryPage.IsCustomAgentRecoveryVerificationKey)
                        {
                            message = String.Format(Resources.HPSureRecovery_Cert_Error, Resources.Rec_Agent_Verification_Key_Label);
                            return false;

                        }
                    }                    
                    
                    // The recovery case returns directly. Every other tab reaches the final return
                    // true after its switch case.
                    return true;
                default:
                    break;
            }
            return true;
        }

        bool ITabPageNavigationNotifier.PreSavePolicyCheck(out string message)
        {
            bool retVal = true;
            // The builder collects only warnings meant for the message output. The provisioning
            // warning is shown in a dialog instead and is never appended.
            StringBuilder builder = new StringBuilder();

            // A certificate warning is added only when the IA option is on and its certificate is
            // not saved; with the option off, nothing is checked.
            if (iaPage.IntelAuthenticateEnabled)
            {
                if (!iaPage.IntelAuthenticateCertificateSaved)
                {
                    builder.Append(global::IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties.Resources.IA_Cert_Warning_Msg + "\n");
                    retVal = false;
                }
            }

            if (!spPage.IsCertificateSubmitted)
            {
                string warningMsg = global::IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties.Resources.SecurityProvisioning_Error1 + "\n" + global::IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties.Resources.SecurityProvisioning_Error2 + "\n" + global::IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties.Resources.SecurityProvisioning_Error3;
                // PluginTitle is the dialog caption. The user's Yes or No answer sets retVal
                // directly.
                DialogResult yesNo = System.Windows.Forms.MessageBox.Show(warningMsg, PluginTitle, System.Windows.Forms.MessageBoxButtons.YesNo);
                if (yesNo == DialogResult.Yes)
                    retVal = true;
                else
                {
                    retVal = false;
                }
            }

            // Choosing Deprovision turns off HEP and platform recovery on their pages. This
            // happens whatever retVal is, so the pages change even when saving is refused.
            if (P21Commands.Deprovision == spPage.P21CommandType)
            {
                hepPage.EnableHEP = false;
                recoveryPage.PlatformRecoveryVal = "Disable";
            }

            // message holds each IA warning line ending in a newline, or an empty string when none
            // was added.
            message = builder.ToString();

            return retVal;
        }
    }
}
