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
    /// The task-sequence policy job through TSCommonInformationManager. The create and select
    /// windows only supply the package name or object, which the tests pass as the windows would.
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

            public Dictionary<string, string> SavedPackages => tsPackages;
        }

        private static Dictionary<string, object> Settings(string userAccount)
        {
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
        public void TaskSequencePolicyIsCreatedReadBackAndUpdatedOnTheServer()
        {
            var server = SdkServer.Connect();
            MIKCore core = SdkServer.Core(server);
            var manager = new RecordingManager(Settings("admin"));

            Assert.True(manager.SavePolicy(core, "Driver updates", Map(Settings("admin")), out List<string> failed, false));
            IResultObject package = Packages(server).Single();
            Assert.Equal("Driver updates", package["Name"].StringValue);
            Assert.Contains("\"UserName\":\"admin\"", package["ISVString"].StringValue);
            Assert.Equal(package["PackageID"].StringValue, manager.SavedPackages["Driver updates"]);

            var editor = new RecordingManager(Settings(""));
            Assert.True(editor.RetrievePolicy(core, core.GetTSPackageObject("Driver updates"), out failed));
            Dictionary<string, object> retrieved = editor[imageAssistant];
            Assert.Equal("admin", retrieved["UserAccount"]);
            Assert.Equal("Disabled", ((AutomatedDriverManagementSetting)retrieved["DriverManagementJson"]).Categories.Software);

            Assert.True(editor.SavePolicy(core, editor.tsPackageObject, Map(Settings("operator")), out failed, true));
            package = Packages(server).Single();
            Assert.Contains("\"UserName\":\"operator\"", package["ISVString"].StringValue);
            Assert.Equal(package["PackageID"].StringValue, editor.SavedPackages["Driver updates"]);
        }

        [Fact]
        public void EmptySettingsAreNotSavedAndThePolicyIsNamed()
        {
            var server = SdkServer.Connect();
            var manager = new RecordingManager(Settings("admin"));

            Assert.False(manager.SavePolicy(SdkServer.Core(server), "Driver updates", Map(new Dictionary<string, object>()), out List<string> failed, false));
            Assert.Equal(new[] { "Driver updates" }, failed);
            Assert.Empty(Packages(server));
            Assert.Empty(manager.SavedPackages);
        }
    }
}
