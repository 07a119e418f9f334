using System.Collections.Generic;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UIWizardTemplate.BiosPasswordPlugin;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Security.Tests.Sdk;
using Xunit;

namespace Security.Tests.Start
{
    /// <summary>
    /// The BIOS password wizard's save: its information manager stores the password policy and the
    /// security provisioning policy (with the Sure Admin settings) in the baseline through MIKCore.
    /// The save selects the baseline and starts the site's Sure Admin key manager process-wide, as
    /// the wizard does; the other policy tests of the collection read both, so the test puts the
    /// selection back and resets the key manager, as the wizard does on closing.
    /// </summary>
    public class BiosPasswordPolicyTests
    {
        private static BCUData Data(string value)
        {
            return new BCUData { propertyAccessMode = PropertyAccessMode.HP_SYSTEM_ADMIN, propertyEnforcement = true, propertyValue = value };
        }

        /// <summary>The dictionaries the pages fill: a new password set on devices without one, Sure Admin on.</summary>
        internal static Dictionary<FeatureType, Dictionary<string, object>> Pages(string keyName)
        {
            return new Dictionary<FeatureType, Dictionary<string, object>>
            {
                {
                    FeatureType.BIOS_AUTHENTICATION_MANAGEMENT, new Dictionary<string, object>
                    {
                        { "CurrentPassword", Data("") }, { "CurrentPasswordPlainText", Data("") }, { "IsSetPassword", Data("True") },
                        { "_SetupPassword", Data("UFNXRA4A") }, { "_SetupPasswordPlainText", Data("Secret1") },
                        { "DoEnableBEAM", Data("Enable") }, { "ExportType", Data("0") }, { "KeyName", Data(keyName) }, { "ExportPath", Data("") }
                    }
                },
                {
                    FeatureType.P21_PROVISIONING, new Dictionary<string, object>
                    {
                        { "SigningKeyPath", "" }, { "KEKeyCertificatePath", "" }, { "P21CommandType", P21Commands.Version },
                        { "DoEnableBEAM", "Enable" }, { "LocalAccessKey", "bW9kdWx1cw==" }
                    }
                }
            };
        }

        internal static BiosPasswordPluginManager Manager()
        {
            return new BiosPasswordPluginManager(new Dictionary<FeatureType, Dictionary<string, object>>
            {
                { FeatureType.BIOS_AUTHENTICATION_MANAGEMENT, new Dictionary<string, object>() },
                { FeatureType.P21_PROVISIONING, new Dictionary<string, object> { { "SigningKeyPath", "" }, { "KEKeyCertificatePath", "" }, { "P21CommandType", P21Commands.Version } } }
            });
        }

        [Fact]
        public void SavedPoliciesGiveTheBaselinePasswordAndAreReadBackAndUpdated()
        {
            BaselineConfigurationItem selected = BaselineHelper.SelectedBaselineConfigurationItem;
            MIKCore core = SdkServer.Core(SdkServer.Connect());
            try
            {
                core.CreateEmptyBaseline("Lab", out BaselineConfigurationItem baseline);
                // The wizard's baseline step selects the baseline before the plugin saves.
                BaselineHelper.SelectedBaselineConfigurationItem = baseline;

                Assert.True(Manager().SavePolicy(core, baseline, Pages("LabKey"), out List<string> failed, false));
                Assert.Empty(failed);
                // Provisioning and Client Security read the plain password, the firmware settings the encoded one.
                Assert.Equal("Secret1", BaselineHelper.GetBaselinePassword(baseline, FeatureType.P21_PROVISION_POLICY, core));
                Assert.Equal("UFNXRA4A", BaselineHelper.GetBaselinePassword(baseline, FeatureType.BCU_POLICY, core));

                BiosPasswordPluginManager reader = Manager();
                Assert.True(reader.RetrievePolicy(core, baseline, out failed));
                Assert.Equal("Enable", reader[FeatureType.Enhanced_BIOS_Auth_Mode]["DoEnableBEAM"]);
                Assert.Equal("bW9kdWx1cw==", reader[FeatureType.Enhanced_BIOS_Auth_Mode]["LocalAccessKey"]);
                // The Sure Admin page reads its settings from the password policy as strings.
                Assert.Equal("Enable", reader[FeatureType.Bios_Password_Manager]["DoEnableBEAM"]);
                Assert.Equal("LabKey", reader[FeatureType.Bios_Password_Manager]["KeyName"]);

                Assert.True(Manager().SavePolicy(core, baseline, Pages("NewKey"), out failed, true));
                reader.RetrievePolicy(core, baseline, out failed);
                Assert.Equal("NewKey", reader[FeatureType.Bios_Password_Manager]["KeyName"]);
            }
            finally
            {
                BaselineHelper.SelectedBaselineConfigurationItem = selected;
                core.ResetBeamManager();
            }
        }
    }
}
