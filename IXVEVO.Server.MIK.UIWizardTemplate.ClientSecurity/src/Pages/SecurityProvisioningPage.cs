/*
 * Lets the user choose a firmware provisioning command and upload the two certificates it needs.
 * The three radio buttons map to P21Commands through P21CommandType, bound to the "P21CommandType"
 * key of the P21Commands dictionary; the two certificate paths are bound as well, but the password
 * is never stored. Submit stores the signing certificate, then the key enforcement one, through
 * the SDK, shows and logs the outcome. IsCertificateSubmitted joins that outcome with the banner
 * the wizard shows when the site already holds the certificates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Controls;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    /// <summary>
    /// The firmware provisioning command (deprovisioning is announced as "Deprovision") and the
    /// signing and key enforcement certificates, which it stores on the site.
    /// </summary>
    public class SecurityProvisioningPage : SettingsPage
    {
        public readonly RadioButton optProv, optUpdateProv, optDeprov;
        /// <summary>
        /// Stays empty until Submit writes its outcome.
        /// </summary>
        public readonly Label StatusLbl = new Label();
        /// <summary>
        /// Collapsed until the wizard sets DisplayCertInfo; its visibility also feeds
        /// IsCertificateSubmitted.
        /// </summary>
        private readonly TextBlock certInfo = new TextBlock { Text = "The signing and key enforcement certificates are stored on the site.", Visibility = Visibility.Collapsed };
        /// <summary>
        /// One password serves both certificate files.
        /// </summary>
        private readonly PasswordBox certPassBox = new PasswordBox { MinWidth = 150, HorizontalAlignment = HorizontalAlignment.Left };
        private readonly TextBox signingKey, keyEnforcement;
        /// <summary>
        /// True only after a successful Submit; a later failing Submit sets it back to false.
        /// </summary>
        private bool submitted;

        public SecurityProvisioningPage()
        {
            optProv = Add(new RadioButton { IsChecked = true }, "Provision");
            optUpdateProv = Add(new RadioButton(), "Update provisioning");
            optDeprov = Add(new RadioButton(), "Deprovision");
            // Checked and Unchecked fire also when IsChecked is set in code, so loading
            // DE_PROVISION from the dictionary announces "Deprovision" too, and picking another
            // option announces false.
            optDeprov.Checked += (s, e) => Notify("Deprovision", true);
            optDeprov.Unchecked += (s, e) => Notify("Deprovision", false);
            // The setter accepts the enum itself or its name as a string; Enum.TryParse also
            // accepts a numeric string.
            Bind(FeatureType.P21Commands, "P21CommandType", () => P21CommandType, value =>
            {
                P21Commands command;
                if (value is P21Commands)
                {
                    command = (P21Commands)value;
                }
                else if (!Enum.TryParse(Convert.ToString(value), out command))
                {
                    // A null or unparsable value leaves the current selection as it is.
                    return;
                }
                // A command other than these three clears all buttons, and P21CommandType then
                // reports PermanentProvision.
                optProv.IsChecked = command == P21Commands.PermanentProvision;
                optUpdateProv.IsChecked = command == P21Commands.UPDATE_PROVISION;
                optDeprov.IsChecked = command == P21Commands.DE_PROVISION;
            });
            Add(certInfo, null);
            signingKey = AddText("Signing key (.pfx)", FeatureType.P21Commands, "SigningKeyPath");
            keyEnforcement = AddText("Key enforcement certificate (.pfx)", FeatureType.P21Commands, "KEKeyCertificatePath");
            Add(certPassBox, "Certificate password");
            Button submit = Add(new Button { HorizontalAlignment = HorizontalAlignment.Left }, "Submit certificates");
            submit.Click += (s, e) => Submit();
            Add(StatusLbl, null);
        }

        public P21Commands P21CommandType
        {
            // Deprovision wins over update; with neither checked, including no button at all, the
            // command is PermanentProvision.
            get { return optDeprov.IsChecked == true ? P21Commands.DE_PROVISION : optUpdateProv.IsChecked == true ? P21Commands.UPDATE_PROVISION : P21Commands.PermanentProvision; }
        }

        /// <summary>Shown while the site holds both certificates.</summary>
        public Visibility DisplayCertInfo
        {
            set { certInfo.Visibility = value; }
        }

        /// <summary>True once the certificates are stored: now, or before (shown by DisplayCertInfo).</summary>
        public bool IsCertificateSubmitted
        {
            get { return submitted || certInfo.Visibility == Visibility.Visible; }
        }

        private void Submit()
        {
            MIKCore mikCore = MIKCore.GetInstance(null);
            // The key enforcement certificate is tried only after the signing one is stored, so a
            // failure reports the first failing step.
            MIKResult result = mikCore.StoreP21Certificate(P21Certificate.SIGN, signingKey.Text, certPassBox.SecurePassword);
            if (result == MIKResult.SUCCESS)
            {
                result = mikCore.StoreP21Certificate(P21Certificate.KEY_ENFORCEMENT, keyEnforcement.Text, certPassBox.SecurePassword);
            }
            submitted = result == MIKResult.SUCCESS;
            // A failure shows the MIKResult name, and the log receives the same text.
            StatusLbl.Content = submitted ? "The certificates have been stored on the site." : "The certificates could not be stored: " + result;
            LogService.GetInstance().Info(StatusLbl.Content.ToString());
        }
    }
}
