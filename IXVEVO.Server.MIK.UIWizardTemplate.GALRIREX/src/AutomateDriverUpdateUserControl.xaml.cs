/*
 * Shows the settings object stored under the feature's "DriverManagementJson" key as a tree of
 * check boxes, and writes the boxes back into that same object. PopulateUIFromPluginDictionary has
 * to run first, because it builds the tree that PopulatePluginDictionaryFromUI later reads. Until
 * then, saving does nothing. The Cancel and Next buttons do not act on the settings; they raise
 * events for whoever owns the page.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;

namespace IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX
{
    /// <summary>
    /// The Automate Updates Management page: the driver-management settings
    /// (DriverManagementJson) as a tree of check boxes built by ViewModelResolver.
    /// </summary>
    public partial class AutomateDriverUpdateUserControl : UserControl, ITabbedPluginPage
    {
        /// <summary>
        /// Both delegates take no arguments, so a subscriber learns only that the button was
        /// pressed and must read the settings itself.
        /// </summary>
        internal delegate void SaveAUMControl();
        internal delegate void CancelAUMControl();

        internal event SaveAUMControl AutomatedDriverManagementSavePolicy;
        internal event CancelAUMControl AutomatedDriverManagementCancelPolicy;

        /// <summary>
        /// Holds the groups at the top level and the settings as their children. It is null until
        /// the page has been populated.
        /// </summary>
        private IList<TreeViewModel> tree;

        public AutomateDriverUpdateUserControl()
        {
            InitializeComponent();
        }

        public void PopulateUIFromPluginDictionary(IPluginInformationManager pluginInformationManager)
        {
            // The cast throws if the stored value is not an AutomatedDriverManagementSetting. The
            // same object is read again on save.
            tree = ViewModelResolver.SetTree((AutomatedDriverManagementSetting)pluginInformationManager[FeatureType.HPImageAssistant]["DriverManagementJson"]);
            treeSettings.ItemsSource = tree;
        }

        /// <summary>
        /// Writes each setting of the tree back into the stored setting: "Enabled" when checked,
        /// "Disabled" otherwise.
        /// </summary>
        public void PopulatePluginDictionaryFromUI(IPluginInformationManager pluginInformationManager)
        {
            if (tree == null)
            {
                return;
            }
            // The writes below change this object in place; nothing is put back into the
            // dictionary.
            AutomatedDriverManagementSetting setting = (AutomatedDriverManagementSetting)pluginInformationManager[FeatureType.HPImageAssistant]["DriverManagementJson"];
            foreach (TreeViewModel group in tree)
            {
                // Only second-level nodes are read, so a group's own checked state never reaches
                // the setting.
                foreach (TreeViewModel item in group.Children)
                {
                    // Anything but true, including null, is stored as "Disabled".
                    string value = item.IsChecked == true ? "Enabled" : "Disabled";
                    // Names must match exactly; an unknown name is skipped. For example,
                    // "Recommended" writes SoftpaqType.Recommend.
                    switch (item.Name)
                    {
                        case "BIOS": setting.Categories.BIOS = value;
                            break;
                        case "Firmware": setting.Categories.Firmware = value;
                            break;
                        case "Software": setting.Categories.Software = value;
                            break;
                        case "Driver": setting.Categories.Driver = value;
                            break;
                        case "Critical": setting.SoftpaqType.Critical = value;
                            break;
                        case "Recommended": setting.SoftpaqType.Recommend = value;
                            break;
                        case "Routine": setting.SoftpaqType.Routine = value;
                            break;
                        case "Update Only Installed": setting.Action.UpdatesOnlyInstalled = value;
                            break;
                        case "Update existing machines": setting.Action.UpdateExistingMachine = value;
                            break;
                        case "Measure": setting.Compliance.Measure = value;
                            break;
                    }
                }
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber, the null-conditional call does nothing.
            AutomatedDriverManagementCancelPolicy?.Invoke();
        }

        private void buttonNext_Click(object sender, RoutedEventArgs e)
        {
            AutomatedDriverManagementSavePolicy?.Invoke();
        }
    }
}
