using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using System.Collections.Generic;
using System.Windows.Controls;

namespace IXVEVO.Server.MIK.UIWizardTemplate.SureStart
{
    /// <summary>
    /// The BIOS security settings page: one check box per on/off setting, stored as "Enable" or
    /// "Disable". The labels come from the wizard's FeatureGroupData through DataContext.
    /// </summary>
    public partial class BiosSecuritySettings2 : UserControl, ITabbedPluginPage
    {
        public BiosSecuritySettings2()
        {
            InitializeComponent();
        }

        private Dictionary<string, CheckBox> Settings => new Dictionary<string, CheckBox>
        {
            { "BootImagePreBootVerification", cbBootBlock },
            { "BootImageRuntimeVerification", cbRuntimeScanning },
            { "LockBIOSVersion", cbLockBiosVersion },
            { "SureStartBIOSSettingsProtection", cbBiosSettingsProtection },
            { "RuntimeFWIntrusionPreventionAndOrDetection", cbFirmwareRuntime }
        };

        public void PopulateUIFromPluginDictionary(IPluginInformationManager pluginInformationManager)
        {
            SureStartPage.Show(pluginInformationManager, Settings);
        }

        public void PopulatePluginDictionaryFromUI(IPluginInformationManager pluginInformationManager)
        {
            SureStartPage.Store(pluginInformationManager, Settings);
        }
    }

    /// <summary>
    /// Moves the on/off settings of a Sure Start page between its check boxes and the feature
    /// dictionary; only the exact text "Enable" checks a box.
    /// </summary>
    internal static class SureStartPage
    {
        public static void Show(IPluginInformationManager pluginInformationManager, Dictionary<string, CheckBox> settings)
        {
            foreach (KeyValuePair<string, CheckBox> setting in settings)
            {
                setting.Value.IsChecked = "Enable".Equals(pluginInformationManager[FeatureType.SureStart][setting.Key]);
            }
        }

        public static void Store(IPluginInformationManager pluginInformationManager, Dictionary<string, CheckBox> settings)
        {
            foreach (KeyValuePair<string, CheckBox> setting in settings)
            {
                pluginInformationManager[FeatureType.SureStart][setting.Key] = setting.Value.IsChecked == true ? "Enable" : "Disable";
            }
        }
    }
}
