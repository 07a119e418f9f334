/*
 * Code-behind for a summary page user control whose XAML wires a cancel button and a save-policy
 * button to the handlers below.
 */
using System.Windows;
using System.Windows.Controls;

namespace IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX
{
    /// <summary>
    /// Interaction logic for GALRIREXSummayPage.xaml
    /// </summary>
    public partial class GALRIREXSummayPage : UserControl
    {
        public GALRIREXSummayPage()
        {
            // Must run before the buttons exist or can raise clicks.
            InitializeComponent();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {

        }

        private void buttonSavePolicy_Click(object sender, RoutedEventArgs e)
        {

        }

    }
}
