using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using com.hp.dfm.biosalias;
using IXVEVO.Server.MIK.BCU.UI;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UIWizardTemplate.BCU;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Security.Tests.Sdk;
using Security.Tests.Start;
using Xunit;

namespace Security.Tests.Wizards
{
    /// <summary>
    /// The BIOS configuration wizard below its WPF page: BCUInformationManager saves what the page
    /// chose (BCUData per alias, as BIOSConfigurationPage builds it) and reads it back; the BCU
    /// controls' CascadeHelper reads the alias file shipped next to the program (014's
    /// aliases.xml). One class, so the tests that swap that file run one at a time.
    /// </summary>
    public class BcuWizardTests
    {
        private static readonly string aliasFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "aliases.xml");

        /// <summary>The path the page and CascadeHelper read (a test host's base directory may lack its final separator).</summary>
        private static readonly string besideProgram = AppDomain.CurrentDomain.BaseDirectory + "aliases.xml";

        /// <summary>What the page saves for a chosen alias: its value, enforcement, access mode and BIOS names.</summary>
        private static BCUData Chosen(string alias, string value)
        {
            AliasSetting setting = new Builder(string.Empty).FromAliasFile(aliasFile, false).Single(a => a.Name == alias);
            return new BCUData { propertyEnforcement = setting.IsEnforceable, propertyAccessMode = PropertyAccessMode.READ_WRITE, propertyValue = value, propertyBIOSName = setting.Settings };
        }

        [Fact]
        public void BcuPolicyPutsTheChosenSettingsSignedWithTheBaselinePasswordAndIsEditedAndReadBack()
        {
            var connection = SdkServer.Connect();
            using (SdkServer.RecordConnection(connection))
            {
                MIKCore core = SdkServer.Core(connection);
                PolicyJobTests.StoreSigningKeys(core);
                core.CreateEmptyBaseline("Lab", out BaselineConfigurationItem baseline);
                // The wizard's baseline step selects the baseline before the plugins save.
                BaselineHelper.SelectedBaselineConfigurationItem = baseline;
                try
                {
                    // The nested BIOS Password wizard saves the baseline's password with a core of its own;
                    // closing resets the key manager, and collecting that core closes its connection (~MIKCore).
                    MIKCore nested = SdkServer.Core(connection);
                    Assert.True(BiosPasswordPolicyTests.Manager().SavePolicy(nested, baseline, BiosPasswordPolicyTests.Pages("LabKey"), out _, false));
                    nested.ResetBeamManager();
                    nested.mikSCCM.CloseConnection();

                    // BIOSConfigurationUI: the manager holds the wizard's dictionary; the page's choices (a listed value's label) go into it.
                    var manager = new BCUInformationManager(FeatureType.BIOS);
                    manager.SetDictionary(new Dictionary<string, object>(), FeatureType.BIOS);
                    manager[FeatureType.BIOS]["VirtualizationTechnology"] = Chosen("VirtualizationTechnology", "Enabled");
                    manager[FeatureType.BIOS]["AssetTrackingNumber"] = Chosen("AssetTrackingNumber", "ASSET-0042");
                    FeatureWizardPolicyTests.Save(manager, core, baseline, FeatureType.BIOS, false);

                    string virtualization = SdkServer.StoredSetting(core, FeatureType.BIOS, baseline, "VirtualizationTechnology").RemediationScript.Script;
                    Assert.Contains("<put name='VirtualizationTechnology' password='UFNXRA4A'>Enabled</put>", virtualization);
                    // One signature per BIOS setting behind the alias and BIOS value the alias value stands for.
                    foreach (string biosName in new[] { "Virtualization Technology (VTx)", "Virtualization Technology (VT)" })
                    {
                        Assert.Contains($"name='{biosName}' value='Enable' auth='", virtualization);
                    }
                    Assert.Contains("name='Virtualization Technology (VTx)' value='Enabled' auth='", virtualization);
                    Assert.Contains(">ASSET-0042</put>", SdkServer.StoredSetting(core, FeatureType.BIOS, baseline, "AssetTrackingNumber").RemediationScript.Script);

                    manager[FeatureType.BIOS]["AssetTrackingNumber"] = Chosen("AssetTrackingNumber", "ASSET-0043");
                    FeatureWizardPolicyTests.Save(manager, core, baseline, FeatureType.BIOS, true);
                    var reader = new BCUInformationManager(FeatureType.BIOS);
                    Assert.True(reader.RetrievePolicy(core, baseline, out _));
                    Dictionary<string, object> stored = reader[FeatureType.BIOS];
                    Assert.Equal("ASSET-0043", ((BCUData)stored["AssetTrackingNumber"]).propertyValue);
                    Assert.Equal("Enabled", ((BCUData)stored["VirtualizationTechnology"]).propertyValue);
                    Assert.Contains(">ASSET-0043</put>", SdkServer.StoredSetting(core, FeatureType.BIOS, baseline, "AssetTrackingNumber").RemediationScript.Script);
                }
                finally
                {
                    BaselineHelper.SelectedBaselineConfigurationItem = null;
                }
            }
        }

        // The manager's own rules: the Unmanage flag as text or BCUData, and clearing the page's
        // choices while other entries stay.
        [Fact]
        public void BcuManagerReadsUnmanageInBothFormsAndClearsOnlyTheChosenSettings()
        {
            var manager = new BCUInformationManager(FeatureType.BCU);
            var settings = new Dictionary<string, object> { { "withPassword", "" }, { "UEFIBootOrder", new BCUData(true, PropertyAccessMode.RD_WR, "USB:1") } };
            manager.SetDictionary(settings, FeatureType.BIOS);
            Assert.False(manager.Unmanage);
            // Text read back from the server is a new string, not the literal.
            settings["Unmanage"] = new string("True".ToCharArray());
            Assert.True(manager.Unmanage);
            settings["Unmanage"] = new BCUData(true, PropertyAccessMode.RD_WR, "True");
            Assert.True(manager.Unmanage);
            settings["Unmanage"] = "False";

            manager.ClearAllBCUData();
            Assert.Equal(new[] { "withPassword", "Unmanage" }, settings.Keys);
        }

        // The cascade rules the settings view applies: targets of a setting's values, the target
        // value a source value sets (a fixed value before a pattern), and the pattern's extraction.
        [Fact]
        public void CascadeRulesComeFromTheAliasFile()
        {
            CollectionOf<AliasSetting> aliases = new Builder(string.Empty).FromAliasFile(aliasFile, false);
            AliasSetting.SettingDefinition virtualization = aliases.Single(a => a.Name == "VirtualizationTechnology").Settings[0];
            AliasSetting.SettingDefinition ownership = aliases.Single(a => a.Name == "OwnershipTag").Settings[0];

            Assert.Equal(new[] { "VirtualizationTechnologyDirectedIO" }, CascadeHelper.GetCascadeSettingList(virtualization));
            Assert.Empty(CascadeHelper.GetCascadeSettingList(null));
            Assert.Equal("Disable", CascadeHelper.GetCascadeTargetValueForSourceValue(virtualization, "VirtualizationTechnologyDirectedIO", virtualization.Values[1]));
            Assert.Equal(string.Empty, CascadeHelper.GetCascadeTargetValueForSourceValue(virtualization, "VirtualizationTechnologyDirectedIO", virtualization.Values[0]));
            string pattern = CascadeHelper.GetCascadeTargetValueForSourceValue(ownership, "AssetTrackingNumber", ownership.Values[0]);
            Assert.Equal("ACME-0042", CascadeHelper.ComputeValueFromRegex("ACME-0042 Lab 3", pattern));
            Assert.Equal(string.Empty, CascadeHelper.ComputeValueFromRegex("ACME", "(["));
            Assert.Equal("Disabled", CascadeHelper.GetValueLabelString(virtualization, "Disable"));
        }

        // Labels: the culture's language, else English; the file next to the program is read
        // first.
        [Fact]
        public void AliasLabelsFollowTheLanguageAndTheFileNextToTheProgramComesFirst()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            string shipped = File.Exists(besideProgram) ? File.ReadAllText(besideProgram) : null;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal("UEFI-Startreihenfolge", CascadeHelper.GetSettingLabelString("UEFIBootOrder"));
                Assert.Equal("POST Delay (seconds)", CascadeHelper.GetSettingLabelString("POSTDelay"));
                Assert.Equal(string.Empty, CascadeHelper.GetSettingLabelString("NoSuchSetting"));
                Assert.True(CascadeHelper.IsSettingVisible("UEFIBootOrder"));

                File.WriteAllText(besideProgram, "<Aliases><Alias name='UEFIBootOrder' visible='false'><Label lang='en'>Start order</Label><Setting name='Boot' type='STRING' /></Alias></Aliases>");
                Assert.Equal("Start order", CascadeHelper.GetSettingLabelString("UEFIBootOrder"));
                Assert.False(CascadeHelper.IsSettingVisible("UEFIBootOrder"));
            }
            finally
            {
                if (shipped == null)
                {
                    File.Delete(besideProgram);
                }
                else
                {
                    File.WriteAllText(besideProgram, shipped);
                }
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
