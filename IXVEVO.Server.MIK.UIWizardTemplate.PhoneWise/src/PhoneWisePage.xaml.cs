/*
 * Code-behind for the PhoneWise settings page. Two bool dependency properties hold the page state
 * so the plugin class can read and write it. A checkbox handler shows the PIN-storage row only
 * while PhoneWise is checked.
 */
using System.Windows;
using System.Windows.Controls;

namespace IXVEVO.Server.MIK.UIWizardTemplate.PhoneWise
{
    /// <summary>
    /// Interaction logic for PhoneWisePage.xaml
    /// </summary>
    public partial class PhoneWisePage : UserControl
    {
        public bool EnablePhoneWise
        {
            get { return (bool)GetValue(EnablePhoneWiseProperty); }
            set { SetValue(EnablePhoneWiseProperty, value); }
        }

        public bool StorePinOnPC
        {
            get { return (bool)GetValue(StorePinOnPCProperty); }
            set { SetValue(StorePinOnPCProperty, value); }         
        }

        /// <summary>
        /// These are registered without metadata, so each property defaults to false until it is
        /// set.
        /// </summary>
        public static readonly DependencyProperty EnablePhoneWiseProperty =
           DependencyProperty.Register("EnablePhoneWise", typeof(bool), typeof(PhoneWisePage));

        public static readonly DependencyProperty StorePinOnPCProperty =
           DependencyProperty.Register("StorePinOnPC", typeof(bool), typeof(PhoneWisePage));

        public PhoneWisePage()
        {
            InitializeComponent();
        }

        private void chkEnablePhoneWise_CheckedUnChecked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?. Comparing it with true and with false means the indeterminate
            // null state leaves the row unchanged.
            if (true == chkEnablePhoneWise.IsChecked)
            {
                gridRowStorePinOnPC.Height = System.Windows.GridLength.Auto;
            }
            else if (false == chkEnablePhoneWise.IsChecked)
            {
                // The PIN checkbox is cleared before its row collapses, so the hidden option is
                // not left checked.
                chkStorePinOnPC.IsChecked = false;
                gridRowStorePinOnPC.Height = new GridLength(0);
            }

        }
    }   
}
