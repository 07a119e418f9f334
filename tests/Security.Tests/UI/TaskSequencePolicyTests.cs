/*
 * Checks how TSCommonInformationManager saves Image Assistant settings as task-sequence packages
 * on a new server. RecordingManager exposes the manager's protected map from policy name to saved
 * package ID. That map is what the deploy window is given. Packages queries
 * SMS_TaskSequencePackage, so the tests compare the server's packages with what the manager
 * recorded. The settings dictionaries differ only in UserAccount, which separates the defaults
 * from the current settings.
 */
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Security.Tests.Sdk;
using Xunit;

namespace Security.Tests.UI
{
    /// <summary>
    /// The task-sequence policy save through TSCommonInformationManager (the Image Assistant job
    /// itself: ImageAssistantTests). The create window only supplies the package name.
    /// </summary>
    public class TaskSequencePolicyTests
    {
        private static readonly FeatureType imageAssistant = FeatureType.HPImageAssistant;

        /// <summary>The deploy window receives the packages the manager recorded while saving.</summary>
        private class RecordingManager : TSCommonInformationManager
        {
            public RecordingManager(Dictionary<string, object> defaults) : base(imageAssistant, defaults)
            {
            }

            /// <summary>
            /// Keyed by policy name, and the value is the package's PackageID string.
            /// </summary>
            public Dictionary<string, string> SavedPackages => tsPackages;
        }

        private static Dictionary<string, object> Settings(string userAccount)
        {
            // The driver-management choices are stored as an object under "DriverManagementJson",
            // not as a string.
            var updates = new AutomatedDriverManagementSetting
            {
                Categories = new Categories { BIOS = "Enabled", Driver = "Enabled", Firmware = "Enabled", Software = "Disabled" },
                SoftpaqType = new SoftpaqType { Critical = "Enabled", Recommend = "Enabled", Routine = "Disabled" },
                Action = new Actions { UpdatesOnlyInstalled = "Enabled", UpdateExistingMachine = "Disabled" },
                Compliance = new Compliance { Measure = "Enabled" }
            };
            return new Dictionary<string, object>
            {
                { "DriverManagementJson", updates }, { "SystemID", "" }, { "RecommendationListPath", "" },
                { "UserAccount", userAccount }, { "UserPassword", "" }
            };
        }

        private static Dictionary<FeatureType, Dictionary<string, object>> Map(Dictionary<string, object> settings)
        {
            return new Dictionary<FeatureType, Dictionary<string, object>> { { imageAssistant, settings } };
        }

        private static List<IResultObject> Packages(WqlConnectionManager server)
        {
            return server.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_TaskSequencePackage").Cast<IResultObject>().ToList();
        }

        [Fact]
        public void EmptySettingsAreNotSavedAndThePolicyIsNamed()
        {
            var server = SdkServer.Connect();
            var manager = new RecordingManager(Settings("admin"));

            // An empty settings map is refused. SavePolicy returns false and names the policy as
            // failed, no package reaches the server, and nothing is recorded.
            Assert.False(manager.SavePolicy(SdkServer.Core(server), "Driver updates", Map(new Dictionary<string, object>()), out List<string> failed, false));
            Assert.Equal(new[] { "Driver updates" }, failed);
            Assert.Empty(Packages(server));
            Assert.Empty(manager.SavedPackages);
        }

        [Fact]
        public void SavingAgainInOneSessionRecordsTheLatestPackageAndKeepsTheDefaults()
        {
            var server = SdkServer.Connect();
            MIKCore core = SdkServer.Core(server);
            Dictionary<string, object> defaults = Settings("admin");
            var manager = new RecordingManager(defaults);
            // Replaces the current dictionary, while the default stays the very same instance
            // passed to the constructor.
            manager.SetDictionary(Settings("operator"), imageAssistant);
            Assert.Same(defaults, manager.GetDefaultDictionary(imageAssistant));

            Assert.True(manager.SavePolicy(core, "Driver updates", Map(manager[imageAssistant]), out List<string> failed, false));
            // The same name is saved twice with edit false. The recorded ID must equal the
            // PackageID of the last package the query lists, so the later save replaces the
            // earlier entry.
            Assert.True(manager.SavePolicy(core, "Driver updates", Map(manager[imageAssistant]), out failed, false));
            Assert.Equal(Packages(server).Last()["PackageID"].StringValue, manager.SavedPackages["Driver updates"]);
        }
    }
}
