using System;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.Server.MIK.UI.Templates.Interfaces; 
using IXVEVO.Server.MIK.SDKCore; 
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX
{
    public partial class UserAccountControl : UserControl, ITabbedPluginPage
    {
        /// <summary>
        /// The registered name must match the UserName property. The TextBox binds to it by that
        /// name and pushes each keystroke.
        /// </summary>
        public static readonly DependencyProperty UserNameProperty =
                            DependencyProperty.Register("UserName", typeof(string), typeof(UserAccountControl));

        public UserAccountControl()
        {
            InitializeComponent();
        }

        public string UserName
        {
            get { return (string)GetValue(UserNameProperty); }
            set { SetValue(UserNameProperty, value); }
        }

        /// <summary>
        /// Copies whatever the fields hold when called. The outcome of Set Credentials is not
        /// consulted here.
        /// </summary>
        public void PopulatePluginDictionaryFromUI(IPluginInformationManager pluginInformationManager)
        {
            // Gets the UserPassword details
            string uPwd = pwdBox.Password;

            // Set the User UD and Password in the pluginInformationManager for sending back to the Wizard
            (pluginInformationManager[FeatureType.User])["UserAccount"] = UserName;
            (pluginInformationManager[FeatureType.User])["UserPassword"] = uPwd;
        }

        public void PopulateUIFromPluginDictionary(IPluginInformationManager pluginInformationManager)
        {
            // Only the account name is restored. The password boxes are left as they are.
            UserName = (string)(pluginInformationManager[FeatureType.User])["UserAccount"];
        }

        internal delegate void GotoSummaryNode();

        internal event GotoSummaryNode OpenSummaryPage;

        private void buttonSetAccount_Click(object sender, RoutedEventArgs e)
        {
            //When the Set Credentials button is clicked, validate user inputs
            string loginAcc = userNameTxtBox.Text;
            string pwdAcc = pwdBox.Password;
            string cnfPwdAcc = cnfPwdBox.Password;

            //If Username and Password inputs are valid, display successs message
            //Else if Password inputs are empty, prompt user to complete them
            //Else display password mismatch message
            if ((string.Equals(pwdAcc, cnfPwdAcc)) && (!string.IsNullOrEmpty(pwdAcc)) && (!string.IsNullOrEmpty(cnfPwdAcc)))
            {
                successPrompt.Text = "Successfully Added User Account!";
                successPrompt.Visibility = Visibility.Visible;
                buttonSummaryPage.Visibility = Visibility.Visible;
                buttonSetAccount.Visibility = Visibility.Hidden;
            }
            else if ((string.IsNullOrEmpty(pwdAcc)) && (string.IsNullOrEmpty(cnfPwdAcc)))
            {
                // Reached only when both boxes are empty. One empty box falls through to the
                // mismatch message.
                successPrompt.Text = "Password Fields are Empty!";
                successPrompt.Visibility = Visibility.Visible;
            }
            else
            {
                successPrompt.Text = "Password Mismatch!";
                successPrompt.Visibility = Visibility.Visible;
            }

            //If login is empty, display empty message
            if (string.IsNullOrEmpty(loginAcc))
            {
                // Runs after the password checks, so an empty name overrides their message and
                // withdraws Continue even when the passwords match.
                successPrompt.Text = "User name is empty!";
                successPrompt.Visibility = Visibility.Visible;
                buttonSummaryPage.Visibility = Visibility.Hidden;
                buttonSetAccount.Visibility = Visibility.Visible;
            }
        }

        private void buttonSummaryPage_Click(object sender, RoutedEventArgs e)
        {
            if (OpenSummaryPage != null)
            {
                // Does nothing when no handler is subscribed.
                OpenSummaryPage();
            }
        }

        /// <summary>
        /// Both password boxes share this handler, so editing either one hides Continue until Set
        /// Credentials succeeds again.
        /// </summary>
        private void pwdBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            //Toggle success prompt and continue button until input is valid
            successPrompt.Visibility = Visibility.Hidden;
            buttonSummaryPage.Visibility = Visibility.Hidden;
            buttonSetAccount.Visibility = Visibility.Visible;
        }
        private void userNameTxtBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Toggle success prompt and continue button until input is valid
            successPrompt.Visibility = Visibility.Hidden;
            buttonSummaryPage.Visibility = Visibility.Hidden;
            buttonSetAccount.Visibility = Visibility.Visible;
        }
    }
}
