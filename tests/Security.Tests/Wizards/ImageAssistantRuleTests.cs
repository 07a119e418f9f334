using System.Collections.Generic;
using System.Linq;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX;
using Xunit;

namespace Security.Tests.Wizards
{
    /// <summary>
    /// Rules of the driver-setting tree the Automate Updates Management page shows
    /// (ViewModelResolver over AutomatedDriverManagementSetting). The wizard class itself holds
    /// its WPF pages as fields and does not load under Mono.
    /// </summary>
    public class ImageAssistantRuleTests
    {
        private static AutomatedDriverManagementSetting Setting(string bios, string firmware, string software, string driver)
        {
            return new AutomatedDriverManagementSetting
            {
                Categories = new Categories { BIOS = bios, Firmware = firmware, Software = software, Driver = driver },
                SoftpaqType = new SoftpaqType { Critical = "Enabled", Recommend = "Enabled", Routine = "Disabled" },
                Action = new Actions { UpdatesOnlyInstalled = "Enabled", UpdateExistingMachine = "Enabled" },
                Compliance = new Compliance { Measure = "Disabled" },
            };
        }

        [Fact]
        public void SettingTreeHasItsGroupsInOrderEachCheckedFromItsSettings()
        {
            IList<TreeViewModel> tree = ViewModelResolver.SetTree(Setting("Enabled", "Enabled", "Enabled", "Enabled"));

            Assert.Equal(new[] { "Categories", "Softpaq Type", "Actions", "Compliance" }, tree.Select(group => group.Name));
            Assert.Equal(new[] { "Critical", "Recommended", "Routine" }, tree[1].Children.Select(item => item.Name));
            Assert.Equal(new bool?[] { true, true, false }, tree[1].Children.Select(item => item.IsChecked));
            Assert.Equal(new bool?[] { true, null, true, false }, tree.Select(group => group.IsChecked));
        }

        // A setting is checked when its text holds "Enabled" (case counts); a group is checked when
        // all its settings are, unchecked when none is, and undecided (null) otherwise.
        [Theory]
        [InlineData("Disabled", "Disabled", "Disabled", "Disabled", false)]
        [InlineData("enabled", "Enabled (default)", "", "Disabled", null)]
        public void CategoriesGroupFollowsItsSettings(string bios, string firmware, string software, string driver, bool? group)
        {
            TreeViewModel categories = ViewModelResolver.SetTree(Setting(bios, firmware, software, driver))[0];

            Assert.Equal(new[] { bios, firmware, software, driver }.Select(value => (bool?)value.Contains("Enabled")), categories.Children.Select(item => item.IsChecked));
            Assert.Equal(group, categories.IsChecked);
        }

        [Fact]
        public void CheckingAGroupChecksItsSettingsAndASettingUpdatesItsGroup()
        {
            TreeViewModel softpaqType = ViewModelResolver.SetTree(Setting("Enabled", "Enabled", "Enabled", "Enabled"))[1];

            softpaqType.IsChecked = true;
            Assert.All(softpaqType.Children, item => Assert.True(item.IsChecked));
            softpaqType.Children[0].IsChecked = false;
            Assert.Null(softpaqType.IsChecked);
        }
    }
}
