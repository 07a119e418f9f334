/*
 * Wires the client-security wizard plugin into the tabbed plugin host. It exposes the
 * feature-group data sets as plain properties and keeps references to the wizard's tab pages, two
 * feature flags and a core object. It fixes the plugin's icon and title and declares that a BIOS
 * password is needed. The baseline BIOS password setter copies the password into the parameter
 * dictionaries of the power-on and Windows-logon features.
 */
using System;
using System.Collections.Generic;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using IXVEVO.Server.MIK.UI.Templates.Interfaces.Logging;
using IXVEVO.Server.MIK.UI.Properties;
using System.Xml.Serialization;
using IXVEVO.Server.MIK.SDKCore;
using WPFUserControls.Helper;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    public partial class ClientSecurityUI3 : TabbedPluginUIBase2, ITabPageNavigationNotifier, ISummaryViewEditHandler
    {
        /// <summary>
        /// Each feature-group property below is a bare get/set over its backing field, with no
        /// validation or change notification, so it stays null until some caller assigns it.
        /// </summary>
        private FeatureGroupData _WindowsLogonData;
        public FeatureGroupData WindowsLogonData
        {
            get { return _WindowsLogonData; }
            set { _WindowsLogonData = value; }
        }
        private FeatureGroupData _PowerOnAuth;
        public FeatureGroupData PowerOnAuth
        {
            get { return _PowerOnAuth; }
            set { _PowerOnAuth = value; }
        }

        private FeatureGroupData _OneStepLogon;
        public FeatureGroupData OneStepLogon
        {
            get { return _OneStepLogon; }
            set { _OneStepLogon = value; }
        }

        private FeatureGroupData _PasswordManager;
        public FeatureGroupData PasswordManager
        {
            get { return _PasswordManager; }
            set { _PasswordManager = value; }
        }
        private FeatureGroupData _SpareKey;
        public FeatureGroupData SpareKey
        {
            get { return _SpareKey; }
            set { _SpareKey = value; }
        }
        private FeatureGroupData _pinOptionFG;
        public FeatureGroupData pinOptionFG
        {
            get { return _pinOptionFG; }
            set { _pinOptionFG = value; }
        }
        private FeatureGroupData _fingerPrintFG1;
        public FeatureGroupData fingerPrintFG1
        {
            get { return _fingerPrintFG1; }
            set { _fingerPrintFG1 = value; }
        }
        private FeatureGroupData _fingerPrintFG2;
        public FeatureGroupData fingerPrintFG2
        {
            get { return _fingerPrintFG2; }
            set { _fingerPrintFG2 = value; }
        }
        private FeatureGroupData _smartCardFG;
        public FeatureGroupData smartCardFG
        {
            get { return _smartCardFG; }
            set { _smartCardFG = value; }
        }
        private FeatureGroupData _bypassAttempts;
        public FeatureGroupData ByPassAttempts
        {
            get { return _bypassAttempts; }
            set { _bypassAttempts = value; }
        }
        private FeatureGroupData _bypassGroups;
        public FeatureGroupData ByPassGroups
        {
            get { return _bypassGroups; }
            set { _bypassGroups = value; }
        }

        /// <summary>
        /// One field per wizard tab page; this code only declares them.
        /// </summary>
        private AdvancedOptionsPage2 advPage;
        private IAPage2 iaPage;
        private AuthenticationPage2 authPage;
        private WindowsLogonPage2 wlPage;
        private WindowsSessionPage2 wsPage;
        private VPNPage vpnPage;
        private SecurityProvisioningPage spPage;
        private DAMPage2 damStartPage;
        private HardwarePage2 hdPage;
        private RemovableMediaPage2 rmPage;
        private PlatformRecovery recoveryPage;
        private HEPPage hepPage;
        /// <summary>
        /// Both flags start false and are never changed here.
        /// </summary>
        bool damEnabled = false;
        bool p21Deprovisioned = false;

        /// <summary>
        /// Runs as a field initializer, so the core instance is fetched, with a null argument,
        /// every time this class is constructed.
        /// </summary>
        MIKCore mikCoreObj = MIKCore.GetInstance(null);

        /// <summary>
        /// Returns true unconditionally; no setting changes this answer.
        /// </summary>
        public override bool BiosPasswordRequired
        {
            get { return true; }
        }


        /// <summary>
        /// Write-only: for each supported PowerOnAuthentication1, PowerOnAuthentication2 or
        /// WindowsLogonSettings feature, it stores the password under both "withPassword" and
        /// "withPasswordPlainText" in that feature's parameter dictionary.
        /// </summary>
        public override string BaselineBiosPassword
        {
            set
            {
                FeatureType ft = 0;
                try
                {
                    // For example, if the list holds PowerOnAuthentication1 and
                    // WindowsLogonSettings, both dictionaries receive the same value; other
                    // feature types are left untouched.
                    foreach (FeatureType f in this.SupportedFeatureList)
                    {
                        if ((f == FeatureType.PowerOnAuthentication1) || (f == FeatureType.PowerOnAuthentication2)
                                || (f == FeatureType.WindowsLogonSettings))
                        {
                            ft = f;
                            System.Collections.Generic.Dictionary<String, Object> param = this.pluginInfoManager[ft];
                            // A feature with no parameter dictionary is skipped rather than given
                            // a new one.
                            if (param == null)
                                continue;
                            param["withPassword"] = value;
                            param["withPasswordPlainText"] = value;
                        }
                    }
                }
                catch
                {
                    // Any exception ends the loop silently: dictionaries written before the
                    // failure keep the new password, and later ones keep their old values.
                    return;
                }
            }
        }


        private const string ENABLED = "Enabled";
        private const string DISABLED = "Disabled";


        public override System.Drawing.Image PluginImage
        {
            get
            {
                // The full namespace is needed because this file also imports the assembly's own
                // Properties namespace, which would make a bare Resources reference ambiguous.
                return IXVEVO.Server.MIK.UI.Properties.Resources.csm_icon3;
            }
        }

        public override string PluginTitle
        {
            get
            {
                // The title is a fixed literal and is not loaded from resources.
                return "IXVEVO Client Security Suite";
            }
        }
    }
}
