/*
 * Start page user control that turns each of its two button clicks into a parameterless internal
 * event, so only code in the same assembly can subscribe and decide which page follows.
 */
using System.Windows;
using System.Windows.Controls;

namespace IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX
{
    /// <summary>
    /// Interaction logic for GALRIREXStartPage.xaml
    /// </summary>
    public partial class GALRIREXStartPage : UserControl
    {
        internal delegate void OpenAutomatedDriverManagementControl();
        internal event OpenAutomatedDriverManagementControl AutomatedDriverManagementPolicy;

        internal delegate void OpenBaselineDriverConfigurationControl();
        internal event OpenBaselineDriverConfigurationControl BaselineConfigurationPolicy;

        public GALRIREXStartPage()
        {
            // Loads the XAML layout, which creates the buttons and wires their Click handlers.
            InitializeComponent();
        }

        private void buttonAUM_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber, the click does nothing.
            AutomatedDriverManagementPolicy?.Invoke();
        }

        private void buttonBDC_Click(object sender, RoutedEventArgs e)
        {
            BaselineConfigurationPolicy?.Invoke();
        }

    }
}
