using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;

namespace IXVEVO.Server.MIK.UIWizardTemplate.BiosPasswordPlugin
{
    /// <summary>
    /// The security provisioning page: the provisioning command and the signing and key
    /// endorsement certificates, which Submit stores on the site through MIKCore.
    /// </summary>
    public partial class ProvisioningPage : UserControl, ITabbedPluginPage
    {
        private readonly MIKCore mikCore;
        private bool submitted;

        public ProvisioningPage(MIKCore mikCore, bool isEditPolicy)
        {
            InitializeComponent();
            this.mikCore = mikCore;
        }

        /// <summary>
        /// Shows that the site's certificates are stored; the certificate fields stay for the
        /// first provisioning and for replacing them.
        /// </summary>
        public Visibility DisplayCertInfo
        {
            set { certInfo.Visibility = value; }
        }

        /// <summary>
        /// True once the certificates are stored: from this page now, or before (shown by DisplayCertInfo).
        /// </summary>
        public bool IsCertificateSubmitted
        {
            get { return submitted || certInfo.Visibility == Visibility.Visible; }
        }

        /// <summary>
        /// The selected command's label; empty when none is selected.
        /// </summary>
        public string ProvisioningType()
        {
            foreach (RadioButton option in new[] { optInitialProv, optUpdateProv, optDeprov })
            {
                if (option.IsChecked == true)
                {
                    return (string)option.Content;
                }
            }
            return "";
        }

        private void browseSigningKey_Click(object sender, RoutedEventArgs e)
        {
            Browse(tbSigningKey);
        }

        private void browseKeyEndorCert_Click(object sender, RoutedEventArgs e)
        {
            Browse(tbKeyEndorCert);
        }

        private static void Browse(TextBox target)
        {
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog { Filter = "Certificates (*.pfx)|*.pfx" };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                target.Text = dialog.FileName;
            }
        }

        private void submitCertificates_Click(object sender, RoutedEventArgs e)
        {
            MIKResult result = mikCore.StoreP21Certificate(P21Certificate.SIGN, tbSigningKey.Text, certPassBox.SecurePassword);
            if (result == MIKResult.SUCCESS)
            {
                result = mikCore.StoreP21Certificate(P21Certificate.KEY_ENFORCEMENT, tbKeyEndorCert.Text, certPassBox.SecurePassword);
            }
            submitted = result == MIKResult.SUCCESS;
            StatusLbl.Text = submitted ? "The certificates have been stored on the site." : "The certificates could not be stored: " + result;
            LogService.GetInstance().Info(StatusLbl.Text);
        }

        public void PopulateUIFromPluginDictionary(IPluginInformationManager pluginInformationManager)
        {
            Dictionary<string, object> p21Dictionary = pluginInformationManager[FeatureType.P21_PROVISIONING];
            tbSigningKey.Text = p21Dictionary["SigningKeyPath"] as string;
            tbKeyEndorCert.Text = p21Dictionary["KEKeyCertificatePath"] as string;
            // A stored policy gives the command back as its name.
            if (!(p21Dictionary["P21CommandType"] is P21Commands command) && !System.Enum.TryParse(p21Dictionary["P21CommandType"] as string, out command))
            {
                command = P21Commands.Version;
            }
            optInitialProv.IsChecked = command == P21Commands.INITIAL_PROVISION;
            optUpdateProv.IsChecked = command == P21Commands.UPDATE_PROVISION;
            optDeprov.IsChecked = command == P21Commands.DE_PROVISION;
        }

        /// <summary>
        /// No command selected keeps the provisioning as it is (Version).
        /// </summary>
        public void PopulatePluginDictionaryFromUI(IPluginInformationManager pluginInformationManager)
        {
            Dictionary<string, object> p21Dictionary = pluginInformationManager[FeatureType.P21_PROVISIONING];
            p21Dictionary["SigningKeyPath"] = tbSigningKey.Text;
            p21Dictionary["KEKeyCertificatePath"] = tbKeyEndorCert.Text;
            p21Dictionary["P21CommandType"] = optInitialProv.IsChecked == true ? P21Commands.INITIAL_PROVISION
                : optUpdateProv.IsChecked == true ? P21Commands.UPDATE_PROVISION
                : optDeprov.IsChecked == true ? P21Commands.DE_PROVISION : P21Commands.Version;
        }
    }
}
