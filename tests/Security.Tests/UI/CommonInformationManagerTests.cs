/*
 * Checks that a plugin's settings round-trip through a configuration baseline. Each test connects
 * to a new server from SdkServer and creates an empty baseline named "Phones". Settings are
 * written through Save and read back with a separate CommonInformationManager whose own defaults
 * are both "True". So any "False" read back must have come from the baseline.
 */
using System.Collections.Generic;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Security.Tests.Sdk;
using Xunit;

namespace Security.Tests.UI
{
    /// <summary>
    /// A plugin's settings kept in a configuration baseline through CommonInformationManager and
    /// MIKCore, with the PhoneWise feature.
    /// </summary>
    public class CommonInformationManagerTests
    {
        private static readonly FeatureType phoneWise = FeatureType.CONFIG_PHONEWISE;

        /// <summary>
        /// Values are strings, not booleans, and the reads compare them as strings.
        /// </summary>
        private static Dictionary<string, object> Settings(string enabled, string storePin)
        {
            return new Dictionary<string, object> { { "PhoneWiseEnabled", enabled }, { "iOSPinStoreSupported", storePin } };
        }

        /// <summary>
        /// The manager is always built with True/True defaults, so what is stored comes only from
        /// the settings map passed to SavePolicy. The failed names are discarded here, and edit
        /// chooses between creating and updating the policy.
        /// </summary>
        private static bool Save(MIKCore core, BaselineConfigurationItem baseline, Dictionary<string, object> settings, bool edit)
        {
            var manager = new CommonInformationManager(phoneWise, Settings("True", "True"));
            return manager.SavePolicy(core, baseline, new Dictionary<FeatureType, Dictionary<string, object>> { { phoneWise, settings } }, out _, edit);
        }

        [Fact]
        public void SavedPolicyIsReadBackFromTheBaselineAndUpdated()
        {
            MIKCore core = SdkServer.Core(SdkServer.Connect());
            core.CreateEmptyBaseline("Phones", out BaselineConfigurationItem baseline);
            // With edit false, the PhoneWise policy is created in the baseline.
            Assert.True(Save(core, baseline, Settings("True", "False"), false));

            var reader = new CommonInformationManager(phoneWise, Settings("True", "True"));
            var changed = new List<FeatureType>();
            // Records each feature whose dictionary the retrieve fills; exactly one event, for
            // PhoneWise, is expected.
            reader.FeatureDictionaryChanged += (feature, dictionary) => changed.Add(feature);
            Assert.True(reader.RetrievePolicy(core, baseline, out List<string> failed));
            Assert.Empty(failed);
            // "False" differs from the reader's default "True", so this value was read from the
            // baseline.
            Assert.Equal("False", reader[phoneWise]["iOSPinStoreSupported"]);
            Assert.Equal(phoneWise, Assert.Single(changed));
            Assert.Equal("Phones", reader.PolicyName);

            // With edit true, the existing policy is updated in place, and the next retrieve sees
            // PhoneWiseEnabled as "False".
            Assert.True(Save(core, baseline, Settings("False", "False"), true));
            reader.RetrievePolicy(core, baseline, out _);
            Assert.Equal("False", reader[phoneWise]["PhoneWiseEnabled"]);
        }

        [Fact]
        public void RetrieveOfAMissingPolicyNamesItAndKeepsTheDefaults()
        {
            MIKCore core = SdkServer.Core(SdkServer.Connect());
            core.CreateEmptyBaseline("Phones", out BaselineConfigurationItem baseline);
            var reader = new CommonInformationManager(phoneWise, Settings("True", "True"));

            // The baseline has no PhoneWise policy, so the retrieve returns false and reports the
            // plugin's name as the failed entry. The reader's defaults stay untouched.
            Assert.False(reader.RetrievePolicy(core, baseline, out List<string> failed));
            Assert.Equal(new[] { MIKPlugin.GetPluginName(phoneWise) }, failed);
            Assert.Equal("True", reader[phoneWise]["iOSPinStoreSupported"]);
        }

        [Fact]
        public void EditOfAPolicyTheBaselineLacksCreatesIt()
        {
            MIKCore core = SdkServer.Core(SdkServer.Connect());
            core.CreateEmptyBaseline("Phones", out BaselineConfigurationItem baseline);

            // An edit save succeeds even though nothing was created first; the policy is made by
            // it.
            Assert.True(Save(core, baseline, Settings("False", "True"), true));
            var reader = new CommonInformationManager(phoneWise, Settings("True", "True"));
            Assert.True(reader.RetrievePolicy(core, baseline, out _));
            Assert.Equal("False", reader[phoneWise]["PhoneWiseEnabled"]);
        }
    }
}
