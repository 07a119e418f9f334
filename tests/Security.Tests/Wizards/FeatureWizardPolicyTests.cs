/*
 * Runs the feature wizards' save and edit jobs over SDK connections. Lab opens a recorded site,
 * creates the baseline "Lab" and puts it in BaselineHelper's static selection; its wrapper clears
 * that selection before closing the site. Server only connects and creates the baseline, for
 * features that read no BIOS password. Save copies one feature's dictionary into a fresh map and
 * asserts that SavePolicy succeeds with no failed parts; BcuWizardTests reuses it. Each test
 * saves, checks the stored remediation script, edits one value, saves with edit=true and reads
 * back through a new manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using IXVEVO.Server.MIK.UIWizardTemplate.SureClick;
using IXVEVO.Server.MIK.UIWizardTemplate.SureShield;
using IXVEVO.Server.MIK.UIWizardTemplate.SureStart;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Security.Tests.Sdk;
using WPFUserControls.Helper;
using Xunit;

namespace Security.Tests.Wizards
{
    /// <summary>
    /// The feature wizards' policy jobs as WizardTemplate2 runs them: the wizard's information
    /// manager holds the feature dictionary as the wizard and its pages fill it, SavePolicy
    /// creates (then modifies) the item in the baseline on the stand-in server, and an edit
    /// reads it back with RetrievePolicy. The PhoneWise wizard uses CommonInformationManager as
    /// it stands (UI/CommonInformationManagerTests runs its job with its keys).
    /// </summary>
    public class FeatureWizardPolicyTests
    {
        /// <summary>
        /// A site, the SDK on it and the baseline "Lab", selected as the wizard's baseline choice
        /// selects it (the plugins read the BIOS password through it) until disposed.
        /// </summary>
        private static IDisposable Lab(out MIKCore core, out BaselineConfigurationItem baseline)
        {
            var connection = SdkServer.Connect();
            // The recording scope is wrapped so that disposing clears the selection first and only
            // then closes the site.
            var lab = new SelectedBaseline(SdkServer.RecordConnection(connection));
            core = SdkServer.Core(connection);
            core.CreateEmptyBaseline("Lab", out baseline);
            // Set after the baseline exists, as the wizard's baseline step would, before any
            // plugin saves.
            BaselineHelper.SelectedBaselineConfigurationItem = baseline;
            return lab;
        }

        /// <summary>
        /// Lets one using block undo both the static selection and the recorded connection.
        /// </summary>
        private sealed class SelectedBaseline : IDisposable
        {
            private readonly IDisposable site;

            public SelectedBaseline(IDisposable site)
            {
                this.site = site;
            }

            public void Dispose()
            {
                BaselineHelper.SelectedBaselineConfigurationItem = null;
                site.Dispose();
            }
        }

        /// <summary>
        /// Unlike Lab, sets no baseline selection and returns no scope; only the core is handed
        /// back.
        /// </summary>
        private static MIKCore Server(out BaselineConfigurationItem baseline)
        {
            MIKCore core = SdkServer.Core(SdkServer.Connect());
            core.CreateEmptyBaseline("Lab", out baseline);
            return core;
        }

        /// <summary>The wizard's save: a copy of the manager's dictionaries handed to its SavePolicy.</summary>
        internal static void Save(IPluginInformationManager manager, MIKCore core, BaselineConfigurationItem baseline, FeatureType feature, bool edit)
        {
            // Only the outer dictionary is copied: later edits through the manager's indexer do
            // not reach this map, but a list stored as a value is shared with it.
            var map = new Dictionary<FeatureType, Dictionary<string, object>> { { feature, new Dictionary<string, object>(manager[feature]) } };
            // edit=false creates the item; edit=true modifies the one already in the baseline.
            Assert.True(manager.SavePolicy(core, baseline, map, out List<string> failed, edit));
            Assert.Empty(failed);
        }

        [Fact]
        public void SureStartPolicyPutsItsSettingsWithTheBaselinePasswordAndIsEditedAndReadBack()
        {
            using (Lab(out MIKCore core, out BaselineConfigurationItem baseline))
            {
                var bios = new Dictionary<string, object> { { "CurrentPassword", new BCUData(true, PropertyAccessMode.RD_WR, "Firm1") } };
                // The BIOS password policy comes first, because the SureStart settings are written
                // with the baseline's password.
                Assert.Equal(MIKResult.SUCCESS, core.CreatePolicy(FeatureType.BiosPassword, baseline, bios));
                // The wizard's password workflow: the baseline's BIOS password for this feature.
                Assert.Equal("Firm1", BaselineHelper.GetBaselinePassword(baseline, FeatureType.SureStart, core));

                // SureStartUI3 registers its defaults after creating the manager, then the pages write.
                var manager = new CommonInformationManager(FeatureType.sureStart, new Dictionary<string, object>());
                // The eight "Enable" keys are never written through the indexer, yet
                // LockBIOSVersion is saved as Enable, so the defaults added here reach the
                // dictionary that Save copies.
                Dictionary<string, object> defaults = manager.GetDefaultDictionary(FeatureType.sureStart);
                foreach (string key in new[] { "BootImagePreBootVerification", "BootImageRuntimeVerification", "LockBIOSVersion", "SureStartBIOSSettingsProtection",
                    "RuntimeFWIntrusionPreventionAndOrDetection", "PromptOnNetworkControllerConfigChange", "SaveRestoreSystemHardDrivePartitionTable", "AuditLog" })
                {
                    defaults.Add(key, "Enable");
                }
                defaults.Add("SureStartSecurityEventPolicy", "Log Event Only");
                defaults.Add("SureStartRecoveryPolicy", "Automatic");
                // The description text is what the script carries, "Log Event and power off
                // system", as asserted below.
                manager[FeatureType.SureStart]["SureStartSecurityEventPolicy"] = EventPolicy.LogEventAndPowerOffSystem.GetDescriptionString();
                manager[FeatureType.SureStart]["SureStartRecoveryPolicy"] = "Manual";
                Save(manager, core, baseline, FeatureType.sureStart, false);
                // The password 'Firm1' comes from the BIOS password policy created above.
                Assert.Contains("<put name='LockBIOSVersion' password='Firm1'>Enable</put>", SdkServer.StoredSetting(core, FeatureType.SureStart, baseline, "LockBIOSVersion").RemediationScript.Script);
                Assert.Contains(">Log Event and power off system</put>", SdkServer.StoredSetting(core, FeatureType.SureStart, baseline, "SureStartSecurityEventPolicy").RemediationScript.Script);

                manager[FeatureType.SureStart]["LockBIOSVersion"] = "Disable";
                Save(manager, core, baseline, FeatureType.sureStart, true);
                // The reader starts with empty defaults, so everything it holds comes from the
                // server.
                var reader = new CommonInformationManager(FeatureType.sureStart, new Dictionary<string, object>());
                Assert.True(reader.RetrievePolicy(core, baseline, out _));
                // The whole dictionary must match, defaults included, not just the edited key.
                Assert.Equal(manager[FeatureType.SureStart], reader[FeatureType.SureStart]);
                // EnumUtils maps the stored description text back to the enum value.
                Assert.Equal(EventPolicy.LogEventAndPowerOffSystem, EnumUtils.GetEnumValue(typeof(EventPolicy), reader[FeatureType.SureStart]["SureStartSecurityEventPolicy"], typeof(EventPolicy)));
            }
        }

        [Fact]
        public void SureClickPolicyKeepsItsTrustedSitesAndIsEditedAndReadBack()
        {
            MIKCore core = Server(out BaselineConfigurationItem baseline);
            // The same defaults are given to the writer and to the reader; SetDictionary replaces
            // them with the page's values.
            var defaults = new Dictionary<string, object> { { "IsActivated", "False" }, { "IsEnabled", "True" }, { "AdvancedProtection", "True" }, { "TrustedSites", "" } };
            var manager = new CommonInformationManager(FeatureType.HPSureClick, defaults);
            manager.SetDictionary(new Dictionary<string, object>
            {
                { "IsActivated", "True" }, { "IsEnabled", "True" }, { "AdvancedProtection", "False" }, { "TrustedSites", "https://a.example,https://b.example" }
            }, FeatureType.HPSureClick);
            Save(manager, core, baseline, FeatureType.HPSureClick, false);
            // The comma-joined site list is stored as a single string.
            Assert.Contains("https://a.example,https://b.example", SdkServer.StoredSetting(core, FeatureType.SureClick, baseline, "TrustedSites").RemediationScript.Script);

            manager[FeatureType.HPSureClick]["AdvancedProtection"] = "True";
            Save(manager, core, baseline, FeatureType.HPSureClick, true);
            var reader = new CommonInformationManager(FeatureType.HPSureClick, defaults);
            Assert.True(reader.RetrievePolicy(core, baseline, out _));
            // The wizard's own comparison finds nothing unsaved after the edit is read back.
            var wizard = (SureClick)FormatterServices.GetUninitializedObject(typeof(SureClick));
            Assert.True(wizard.DictionaryComparer(manager[FeatureType.HPSureClick], reader[FeatureType.HPSureClick]));
        }

        [Fact]
        public void SureShieldExclusionListsReachTheServerAndComeBackAsLists()
        {
            MIKCore core = Server(out BaselineConfigurationItem baseline);
            // SureShieldUI's dictionary as its page leaves it: the invokers before their lists.
            var settings = new Dictionary<string, object> { { "protection", "enable" }, { "ransom_service", "disable" } };
            // Each of the four lists gets its "_invoker" key before the list itself, in the order
            // the page leaves them.
            foreach (string list in new[] { "add_path_exclusion", "delete_static_path_exclusion", "add_process_exclusion", "delete_static_process_exclusion" })
            {
                settings.Add(list + "_invoker", "enable");
            }
            settings.Add("add_path_exclusion", new List<string> { @"C:\Tools" });
            // An empty list is saved too and must come back as an empty list.
            settings.Add("delete_static_path_exclusion", new List<string>());
            settings.Add("add_process_exclusion", new List<string> { "tool.exe" });
            settings.Add("delete_static_process_exclusion", new List<string> { "old.exe" });
            // Each preference has a value and its own invoker, both "enable".
            foreach (string preference in new[] { "cloud", "auto_updates", "debug_logs", "notifications", "opt_in" })
            {
                settings.Add(preference, "enable");
                settings.Add(preference + "_invoker", "enable");
            }
            var manager = new SureShieldInformationManager(FeatureType.FeatureType_SureShield_Core, new Dictionary<string, object>());
            manager.SetDictionary(settings, FeatureType.FeatureType_SureShield_Core);
            Save(manager, core, baseline, FeatureType.FeatureType_SureShield_Core, false);
            // The first entry of the path list becomes $filePath1 in the invoker's script.
            Assert.Contains(@"$filePath1 = 'C:\Tools'", SdkServer.StoredSetting(core, FeatureType.SureShield, baseline, "add_path_exclusion_invoker").RemediationScript.Script);

            ((List<string>)manager[FeatureType.SureShield]["add_path_exclusion"]).Add(@"D:\Data");
            // The edit adds D:\Data in place, and because Save copies only the outer dictionary,
            // the new path is saved.
            Save(manager, core, baseline, FeatureType.FeatureType_SureShield_Core, true);
            var reader = new SureShieldInformationManager(FeatureType.FeatureType_SureShield_Core, new Dictionary<string, object>());
            var shown = new List<Dictionary<string, object>>();
            // Each raise of FeatureDictionaryChanged is copied, so later changes cannot alter what
            // was recorded.
            reader.FeatureDictionaryChanged += (feature, dictionary) => shown.Add(new Dictionary<string, object>(dictionary));
            Assert.True(reader.RetrievePolicy(core, baseline, out _));
            // The page is filled once, from the lists.
            Assert.Equal(new List<string> { @"C:\Tools", @"D:\Data" }, Assert.Single(shown)["add_path_exclusion"]);
            Assert.Equal(new List<string> { "old.exe" }, reader[FeatureType.SureShield]["delete_static_process_exclusion"]);
            // The empty list comes back as a List<string>, so the cast succeeds.
            Assert.Empty((List<string>)reader[FeatureType.SureShield]["delete_static_path_exclusion"]);
            Assert.Equal("disable", reader[FeatureType.SureShield]["ransom_service"]);
        }
    }
}
