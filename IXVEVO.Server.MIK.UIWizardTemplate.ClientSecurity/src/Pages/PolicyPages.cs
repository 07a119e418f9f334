/*
 * Builds three settings pages of the Client Security wizard on SettingsPage rows: the sign-in
 * switches, Intel Authenticate with the upload of its signing certificate, and the fingerprint,
 * smart card, PIN and password-bypass rules. Most rows bind a key of the Policy dictionary through
 * AddCheck or AddText, so SettingsPage's populate methods read and write them. The remaining
 * values are properties the wizard sets or reads. "MFAWindowsLogonEnabled" and "IA" reach the
 * wizard through Notify. The IA page calls the SDK directly, and treats a SUCCESS from
 * RetrieveIACertificate as a certificate stored on the site.
 */
using System;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Controls;
using Microsoft.Win32;
using WPFUserControls.Helper;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    /// <summary>
    /// The sign-in features the policy turns on. Windows logon is announced, as it changes the wizard's tree.
    /// </summary>
    public class AuthenticationPage2 : SettingsPage
    {
        /// <summary>
        /// Kept so that SpareKeyVisible can hide this row later; the row stays bound, so its value
        /// is still written back while hidden.
        /// </summary>
        private readonly CheckBox spareKey;

        public AuthenticationPage2()
        {
            // A "group:" label takes its text and tip from the FeatureGroupData at that path; the
            // key is stored as "True" or "False".
            CheckBox windowsLogon = AddCheck("group:WindowsLogonData", FeatureType.Policy, "MFAWindowsLogonEnabled");
            // Click fires only on a user click, not when PopulateUIFromPluginDictionary sets
            // IsChecked, so loading a policy announces nothing.
            windowsLogon.Click += (s, e) => Notify("MFAWindowsLogonEnabled", windowsLogon.IsChecked == true);
            AddCheck("group:PowerOnAuth", FeatureType.Policy, "MFAPreBootLogonEnabled");
            AddCheck("group:OneStepLogon", FeatureType.Policy, "MFAOneStepLogonEnabled");
            // The policy keeps the password manager's switch the other way round.
            AddCheck("group:PasswordManager", FeatureType.Policy, "PasswordManagerDisabled", "False", "True");
            spareKey = AddCheck("group:SpareKey", FeatureType.Policy, "SpareKeyEnabled");
        }

        /// <summary>Spare Key is offered only without Intel Authenticate.</summary>
        public bool SpareKeyVisible
        {
            set { spareKey.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }
    }

    /// <summary>
    /// Turns Intel Authenticate on (announced as "IA") and stores on the site the certificate that
    /// signs its policies.
    /// </summary>
    public class IAPage2 : SettingsPage
    {
        /// <summary>
        /// Not bound to a dictionary key; the wizard reads and sets it through
        /// IntelAuthenticateEnabled.
        /// </summary>
        private readonly CheckBox enable;
        private readonly TextBlock certificateState = new TextBlock();
        private readonly TextBox certificatePath = new TextBox { MinWidth = 250, HorizontalAlignment = HorizontalAlignment.Left };
        private readonly PasswordBox certificatePassword = new PasswordBox { MinWidth = 150, HorizontalAlignment = HorizontalAlignment.Left };
        /// <summary>
        /// Written only through IntelAuthenticateCertificateSaved, so the flag and the state text
        /// always change together.
        /// </summary>
        private bool certificateSaved;

        public IAPage2()
        {
            enable = Add(new CheckBox(), "Enable Intel Authenticate");
            // Each click, on or off, asks the site again before announcing, so the state text is
            // current when the wizard reacts to "IA".
            enable.Click += (s, e) =>
            {
                IntelAuthenticateCertificateSaved = IntelAuthenticateHelper.RetrieveIACertificate() == MIKResult.SUCCESS;
                Notify("IA", IntelAuthenticateEnabled);
            };
            Add(certificateState, null);
            Add(certificatePath, "Signing certificate (.pfx)");
            Button browse = Add(new Button { HorizontalAlignment = HorizontalAlignment.Left }, "Browse...");
            browse.Click += (s, e) =>
            {
                OpenFileDialog dialog = new OpenFileDialog { Filter = "Certificate (*.pfx)|*.pfx" };
                if (dialog.ShowDialog() == true)
                {
                    certificatePath.Text = dialog.FileName;
                }
            };
            Add(certificatePassword, "Certificate password");
            Button save = Add(new Button { HorizontalAlignment = HorizontalAlignment.Left }, "Save certificate");
            save.Click += (s, e) => SaveCertificate();
            // The TextBlock starts empty; going through the setter shows the "no certificate" text
            // at once.
            IntelAuthenticateCertificateSaved = false;
        }

        public bool IntelAuthenticateEnabled
        {
            get { return enable.IsChecked == true; }
            set { enable.IsChecked = value; }
        }

        public bool IntelAuthenticateCertificateSaved
        {
            get { return certificateSaved; }
            set
            {
                certificateSaved = value;
                certificateState.Text = value ? "The signing certificate is stored on the site." : "No signing certificate is stored on the site.";
            }
        }

        /// <summary>
        /// Stores the certificate, logs the SDK result and refreshes the state.
        /// </summary>
        private void SaveCertificate()
        {
            // The path is passed as typed, and the password as the box's SecureString.
            MIKResult result = MIKCore.GetInstance(null).StoreIACertificate(certificatePath.Text, certificatePassword.SecurePassword);
            LogService.GetInstance().Info(string.Format("Storing the Intel Authenticate certificate: {0}", result));
            // A failed store still counts as saved if the site already holds a certificate, e.g. a
            // wrong password on a second upload keeps the state at "stored".
            IntelAuthenticateCertificateSaved = result == MIKResult.SUCCESS || IntelAuthenticateHelper.RetrieveIACertificate() == MIKResult.SUCCESS;
        }
    }

    /// <summary>
    /// Fingerprint, smart card and PIN rules, and who may bypass the password (a group by its SID).
    /// </summary>
    public class AdvancedOptionsPage2 : SettingsPage
    {
        private readonly TextBox bypassGroup;

        public AdvancedOptionsPage2()
        {
            // Stored as "1" or "0" rather than the default "True" and "False".
            AddCheck("group:fingerPrintFG1", FeatureType.Policy, "ForceFingerPrintEnrolled", "1", "0");
            // Both counts are stored as the typed text.
            AddText("Minimum number of fingerprints", FeatureType.Policy, "FingerprintsMinFingers");
            AddText("Maximum number of fingerprints", FeatureType.Policy, "FingerprintsMaxFingers");
            // The slider steps are powers of ten of the false accept rate.
            FingerPrintAccuracyToSliderValue accuracy = new FingerPrintAccuracyToSliderValue();
            // Five positions, 0 to 4, snapping to whole steps.
            Slider slider = Add(new Slider { Minimum = 0, Maximum = 4, IsSnapToTickEnabled = true, TickFrequency = 1, MaxWidth = 300, HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 200 }, "group:fingerPrintFG2");
            // The getter turns the slider position back into the stored rate string; the setter
            // reads the stored value as an int and moves the slider to its position.
            Bind(FeatureType.Policy, "FingerprintsFalseAcceptRate", () => Convert.ToString(accuracy.ConvertBack(slider.Value, typeof(double), null, null)),
                value => slider.Value = (int)accuracy.Convert(Convert.ToInt32(value), typeof(double), null, null));
            AddCheck("group:smartCardFG", FeatureType.Policy, "SmartcardLockUponRemoval");
            // An empty TextBlock is not a ContentControl, so Add puts the group's label above it,
            // and it serves as the heading of the PIN rows.
            Add(new TextBlock(), "group:pinOptionFG");
            AddText("Minimum PIN length", FeatureType.Policy, "PinMinLength");
            AddText("Maximum PIN length", FeatureType.Policy, "PinMaxLength");
            AddText("group:ByPassAttempts", FeatureType.Policy, "PasswordBypassMaxAttempts");
            bypassGroup = AddText("group:ByPassGroups", FeatureType.Policy, "PasswordBypassGroups");
            // A default shown until PopulateUIFromPluginDictionary finds a "PasswordBypassGroups"
            // value, which then replaces it.
            bypassGroup.Text = ClientSecurityUI3.ActiveDirectoryBypassUser.ActiveDirectory_DefaultSID;
        }

        public string BypassGroupSID
        {
            get { return bypassGroup.Text; }
        }

        /// <summary>The account name of the bypass group's SID; the SID itself when it names no account here.</summary>
        public string BypassGroupSIDName
        {
            get
            {
                try
                {
                    // The SecurityIdentifier constructor throws on text that is not a SID, and
                    // Translate throws when no account maps; both end in the catch below.
                    return new SecurityIdentifier(BypassGroupSID).Translate(typeof(NTAccount)).Value;
                }
                catch (Exception)
                {
                    return BypassGroupSID;
                }
            }
        }
    }
}
