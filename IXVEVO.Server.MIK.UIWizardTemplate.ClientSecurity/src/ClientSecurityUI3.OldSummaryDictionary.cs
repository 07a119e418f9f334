/*
 * Builds the read-only summary for the client security wizard as a map from display labels to
 * display values. The getter first copies the current UI state into the plugin dictionaries. It
 * then reads the security, credential provider and device access dictionaries from
 * pluginInfoManager, along with state held by the iaPage, wlPage, wsPage and vpnPage objects.
 * Flag-like settings become ENABLED/DISABLED or Yes/No, and counts and paths pass through as
 * stored. Device access rows appear only when damEnabled is set and that dictionary exists.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using Microsoft.ConfigurationManagement.ManagementProvider;
using WPFUserControls;
using WPFUserControls.Helper;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    public partial class ClientSecurityUI3 : TabbedPluginUIBase2, ITabPageNavigationNotifier, ISummaryViewEditHandler
    {
        /// <summary>
        /// A new dictionary is built on every read, so nothing is cached between calls. Entries set
        /// through the indexer overwrite an existing key, while entries added with Add throw
        /// ArgumentException if the label is already present.
        /// </summary>
        public override Dictionary<string, object> SummaryDataDictionary
        {
            get
            {
                // This must run before the dictionaries are read, or the summary would show values
                // from before the user's latest edits on the pages.
                PopulatePluginDictionaryFromUI();
                var summaryDictionary = new Dictionary<string, object>();
                var securityDictionary = pluginInfoManager[FeatureType.Security];
                var damDictionary = pluginInfoManager[FeatureType.DeviceAccess];
                var cpDictionary = pluginInfoManager[FeatureType.CredentialProvider];

                // Any stored value that does not compare equal to "True" is shown as DISABLED,
                // including a missing or differently cased value.
                summaryDictionary["Windows Logon"] = securityDictionary["MFAWindowsLogonEnabled"] == "True" ? ENABLED : DISABLED;
                summaryDictionary["Power On Authentication"] = securityDictionary["MFAPreBootLogonEnabled"] == "True" ? ENABLED : DISABLED;
                summaryDictionary["One Step Logon"] = securityDictionary["MFAOneStepLogonEnabled"] == "True" ? ENABLED : DISABLED;
                // The stored flag is inverted here: PasswordManagerDisabled "False" shows ENABLED,
                // and "True" or any other value shows DISABLED.
                summaryDictionary["Password Manager"] = securityDictionary["PasswordManagerDisabled"] == "False" ? ENABLED : DISABLED;
                summaryDictionary["Spare Key"] = securityDictionary["SpareKeyEnabled"] == "True" ? ENABLED : DISABLED;
                // These four rows come from page objects rather than the plugin dictionaries, so
                // they reflect page state directly.
                summaryDictionary["Enable Intel Authenticate"] = iaPage.IntelAuthenticateEnabled ? ENABLED : DISABLED;
                summaryDictionary["Windows Logon Policy"] = wlPage.LogonSettingSumaryString;
                summaryDictionary["Session policy credentials"] = wsPage.LogonSettingSumaryString;
                summaryDictionary["VPN policy credentials"] = vpnPage.LogonSettingSumaryString;
                summaryDictionary["Use logon policy"] = securityDictionary["UseLogonPolicy"] == "True" ? "Yes" : "No";
                summaryDictionary["Use logon policy For VPN"] = securityDictionary["UseLogonPolicyInVPN"] == "True" ? "Yes" : "No";
                // This flag is stored as "1" rather than "True"; a stored "True" would show
                // DISABLED.
                summaryDictionary["Force number of fingerprints to be enrolled"] = securityDictionary["ForceFingerPrintEnrolled"] == "1" ? ENABLED : DISABLED; ;
                // Counts and the accuracy setting are copied unformatted, exactly as stored.
                summaryDictionary.Add("Minimum number of fingerprints", securityDictionary["FingerprintsMinFingers"]);
                summaryDictionary.Add("Maximum number of fingerprints", securityDictionary["FingerprintsMaxFingers"]);
                summaryDictionary.Add("Fingerprint recognition accuracy", securityDictionary["FingerprintsFalseAcceptRate"]);

                summaryDictionary["Lock PC when smart card is removed"] = securityDictionary["SmartcardLockUponRemoval"] == "True" ? ENABLED : DISABLED;
                summaryDictionary.Add("Set minimum allowed PIN length", securityDictionary["PinMinLength"]);
                // The maximum PIN length row is left out when Intel Authenticate is enabled, so
                // the number of rows depends on that page.
                if (!iaPage.IntelAuthenticateEnabled)
                    summaryDictionary.Add("Set maximum allowed PIN length", securityDictionary["PinMaxLength"]);
                summaryDictionary.Add("Password Bypass Max Attempts", securityDictionary["PasswordBypassMaxAttempts"]);
                summaryDictionary.Add("Password Bypass Groups", securityDictionary["PasswordBypassGroups"]);

                // Both key rows read from the credential provider dictionary, not the security
                // dictionary.
                summaryDictionary.Add("Signing Key", cpDictionary["SigningKeyPath"]);
                summaryDictionary.Add("Enforcement Key", cpDictionary["KEKeyCertificatePath"]);

                // Both conditions are needed: the null check guards the lookups below, and
                // damEnabled hides the whole device group even when data exists.
                if(damEnabled && damDictionary!=null)
                {

                    // Each device class is listed for Administrator first and then for Standard
                    // User, and the summary keeps that order.
                    summaryDictionary.Add("Biometric Devices (Administrator)", TranslateEnableDisable(damDictionary["BiometricAccessAdmin"]));
                    summaryDictionary.Add("Bluetooth (Administrator)", TranslateEnableDisable(damDictionary["BluetoothAccessAdmin"]));
                    summaryDictionary.Add("Imaging devices (Administrator)", TranslateEnableDisable(damDictionary["ImagingDevicesAccessAdmin"]));
                    summaryDictionary.Add("Network adapters (Administrator)", TranslateEnableDisable(damDictionary["NetworkAccessAdmin"]));
                    summaryDictionary.Add("Ports (COM & LPT) (Administrator)", TranslateEnableDisable(damDictionary["PortsAccessAdmin"]));

                    summaryDictionary.Add("Biometric Devices (Standard User)", TranslateEnableDisable(damDictionary["BiometricAccessUser"]));
                    summaryDictionary.Add("Bluetooth (Standard User)", TranslateEnableDisable(damDictionary["BluetoothAccessUser"]));
                    summaryDictionary.Add("Imaging devices (Standard User)", TranslateEnableDisable(damDictionary["ImagingDevicesAccessUser"]));
                    summaryDictionary.Add("Network adapters (Standard User)", TranslateEnableDisable(damDictionary["NetworkAccessUser"]));
                    summaryDictionary.Add("Ports (COM & LPT) (Standard User)", TranslateEnableDisable(damDictionary["PortsAccessUser"]));

                    // Enum.Parse accepts a JITAccess member name or a numeric string. Any other
                    // text throws ArgumentException, and a null stored value fails at ToString
                    // before the parse.
                    JITAccess jit_enclAccessAdmin = (JITAccess)Enum.Parse(typeof(JITAccess), damDictionary["RemovableStorageAccessAdmin"].ToString());
                    summaryDictionary.Add("Removable Storage (e.g. USB drive) (Administrator)", EnumUtils.GetDescriptionString(jit_enclAccessAdmin));
                    // The duration row follows its access row only for JustInTime. For example, a
                    // stored duration of 30 is shown as "30 Min".
                    if (jit_enclAccessAdmin == JITAccess.JustInTime)
                        summaryDictionary.Add("Set Removable Storage (e.g. USB drive) JITA duration for Admin", damDictionary["RemovableStorageJitaDurationAdmin"] + " Min");

                    JITAccess jit_cdvdAccessAdmin = (JITAccess)Enum.Parse(typeof(JITAccess), damDictionary["CdDvdAccessAdmin"].ToString());
                    summaryDictionary.Add("CD/DVD-ROM Drive (Administrator)", EnumUtils.GetDescriptionString(jit_cdvdAccessAdmin));
                    if (jit_cdvdAccessAdmin == JITAccess.JustInTime)
                        summaryDictionary.Add("Set CD/DVD-ROM Drive JITA duration for Admin", damDictionary["CdDvdJitaDurationAdmin"] + " Min");

                    // Standard User storage repeats the Administrator logic above, using its own
                    // access and duration keys.
                    JITAccess jit_enclAccessUser = (JITAccess)Enum.Parse(typeof(JITAccess), damDictionary["RemovableStorageAccessUser"].ToString());
                    summaryDictionary.Add("Removable Storage (e.g. USB drive) (Standard User)", EnumUtils.GetDescriptionString(jit_enclAccessUser));
                    if (jit_enclAccessUser == JITAccess.JustInTime)
                        summaryDictionary.Add("Set Removable Storage (e.g. USB drive) JITA duration for User", damDictionary["RemovableStorageJitaDurationUser"] + " Min");

                    JITAccess jit_cdvdAccessUser = (JITAccess)Enum.Parse(typeof(JITAccess), damDictionary["CdDvdAccessUser"].ToString());
                    summaryDictionary.Add("CD/DVD-ROM Drive (Standard User)", EnumUtils.GetDescriptionString(jit_cdvdAccessUser));
                    if (jit_cdvdAccessUser == JITAccess.JustInTime)
                        summaryDictionary.Add("Set CD/DVD-ROM Drive JITA duration for User", damDictionary["CdDvdJitaDurationUser"] + " Min");
                }
                // Callers receive the finished map. With device access off it holds only the
                // security and credential provider rows.
                return summaryDictionary;
            }
        }
    }
}
