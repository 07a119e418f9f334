/*
 * Keeps a SureStart wizard page's event and recovery settings in WPF controls and moves them to
 * and from the SureStart section of the plugin information dictionary.
 * PopulateUIFromPluginDictionary turns stored strings into control states through the typed
 * properties, and PopulatePluginDictionaryFromUI reads those properties back into strings. The
 * security event policy lives in a dependency property whose setter also raises notifyParent,
 * which the KeyValueChanged interface event shares. The other settings live only in the checked
 * state of their radio and toggle controls.
 */
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using System.Windows;
using System.Windows.Controls;
using WPFUserControls.Helper;

namespace IXVEVO.Server.MIK.UIWizardTemplate.SureStart
{
    /// <summary>
    /// Interaction logic for EventsAndRecoverySettings2.xaml
    /// </summary>
    public partial class EventsAndRecoverySettings2 : UserControl, ITabbedPluginPage, IPluginDictionaryChangeNotifier
    {
        public event NotifyHandler notifyParent;

        /// <summary>
        /// Subscribing through the interface adds to the same notifyParent list, so a parent
        /// listening by either route gets each change.
        /// </summary>
        event NotifyHandler IPluginDictionaryChangeNotifier.KeyValueChanged
        {
            add { notifyParent += value; }
            remove { notifyParent -= value; }
        }

        public EventPolicy SecurityEventPolicy
        {
            get
            {
                return (EventPolicy)GetValue(SecurityEventPolicyProperty);
            }
            set
            {
                SetValue(SecurityEventPolicyProperty, value);
                // Reports the value read back from the dependency property under the key
                // "SecurityEventPolicy". WPF bindings and styles call SetValue directly, so
                // changes made that way skip this setter and raise no notification.
                notifyParent?.Invoke("SecurityEventPolicy", SecurityEventPolicy);
            }
        }

        /// <summary>
        /// No metadata is given, so until it is set the property holds the enum's zero value.
        /// </summary>
        public static readonly DependencyProperty SecurityEventPolicyProperty = DependencyProperty.Register("SecurityEventPolicy", typeof(EventPolicy), typeof(EventsAndRecoverySettings2));

        /// <summary>
        /// Not supported.
        /// </summary>
        public bool LogEventPolicy
        {
            // Fixed value with no setter; the dictionary methods below neither read nor write it.
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public bool PowerOffSystemPolicy
        {
            get
            {
                return true;
            }
        }

        public bool BiosDataRecoveryPolicy
        {
            get
            {
                // IsChecked is a nullable bool, and Value throws if it is null, so this needs
                // rbAutomatic to hold true or false.
                return rbAutomatic.IsChecked.Value ? true : false;
            }
            set
            {
                rbAutomatic.IsChecked = value;
                // Keeps the pair opposite: false leaves rbAutomatic unchecked and rbManual
                // checked, so a later read returns false.
                rbManual.IsChecked = !rbAutomatic.IsChecked;
            }
        }

        public bool PromptOnNetworkChange
        {
            get
            {
                return tbNetworkController.IsChecked.Value ? true : false;
            }
            set
            {
                tbNetworkController.IsChecked = value;
            }
        }

        public bool SavePartitionTalbleonHardDisk
        {
            get
            {
                return tbSaveRestoreHardDrive.IsChecked.Value ? true : false;
            }
            set
            {
                tbSaveRestoreHardDrive.IsChecked = value;
            }
        }

        public EventsAndRecoverySettings2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Keeps the toggle's text in step with its state: "Enabled" here, "Disabled" in the
        /// Unchecked handler below.
        /// </summary>
        private void tbNetworkController_Checked(object sender, RoutedEventArgs e)
        {
            tbNetworkController.Content = "Enabled";
        }

        private void tbNetworkController_Unchecked(object sender, RoutedEventArgs e)
        {
            tbNetworkController.Content = "Disabled";
        }

        private void tbSaveRestoreHardDrive_Checked(object sender, RoutedEventArgs e)
        {
            tbSaveRestoreHardDrive.Content = "Enabled";
        }

        private void tbSaveRestoreHardDrive_Unchecked(object sender, RoutedEventArgs e)
        {
            tbSaveRestoreHardDrive.Content = "Disabled";
        }

        public void PopulateUIFromPluginDictionary(IXVEVO.Server.MIK.UI.Templates.Interfaces.IPluginInformationManager pluginInformationManager)
        {
            // Goes through the SecurityEventPolicy setter, so each load raises notifyParent once
            // for the policy.
            SecurityEventPolicy = (EventPolicy)EnumUtils.GetEnumValue(typeof(EventPolicy), pluginInformationManager[SDKCore.FeatureType.SureStart]["SureStartSecurityEventPolicy"], typeof(EventPolicy));
            // Only the exact text "Automatic" yields true; "Manual" or any other value gives
            // false, which checks rbManual.
            BiosDataRecoveryPolicy = (pluginInformationManager[SDKCore.FeatureType.SureStart]["SureStartRecoveryPolicy"] == "Automatic") ? true : false;
            // "Enable" gives true; any other value, such as "Disable", gives false.
            PromptOnNetworkChange = (pluginInformationManager[SDKCore.FeatureType.SureStart]["PromptOnNetworkControllerConfigChange"] == "Enable") ? true : false;
            SavePartitionTalbleonHardDisk = (pluginInformationManager[SDKCore.FeatureType.SureStart]["SaveRestoreSystemHardDrivePartitionTable"] == "Enable") ? true : false;
        }

        public void PopulatePluginDictionaryFromUI(IPluginInformationManager pluginInformationManager)
        {
            // Stores the policy as the text GetDescriptionString returns;
            // PopulateUIFromPluginDictionary turns that text back into the enum through
            // EnumUtils.GetEnumValue.
            pluginInformationManager[SDKCore.FeatureType.SureStart]["SureStartSecurityEventPolicy"] = SecurityEventPolicy.GetDescriptionString();

            // Writes the same words the loader tests for, so a save followed by a load restores
            // the same control states.
            pluginInformationManager[SDKCore.FeatureType.SureStart]["SureStartRecoveryPolicy"] = BiosDataRecoveryPolicy ? "Automatic" : "Manual";
            pluginInformationManager[SDKCore.FeatureType.SureStart]["PromptOnNetworkControllerConfigChange"] = PromptOnNetworkChange ? "Enable" : "Disable";
            pluginInformationManager[SDKCore.FeatureType.SureStart]["SaveRestoreSystemHardDrivePartitionTable"] = SavePartitionTalbleonHardDisk ? "Enable" : "Disable";
        }
    }
}
