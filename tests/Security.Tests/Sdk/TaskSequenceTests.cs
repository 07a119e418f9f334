using System.Collections.Generic;
using System.Linq;
using IXVEVO.Server.MIK.SDK;
using IXVEVO.Server.MIK.SDKCore;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests.Sdk
{
    /// <summary>
    /// Task sequences through MIKCore: the Image Assistant sequence (feature DLTS) is created as a
    /// task sequence package with its steps, read back, modified and deployed to a collection.
    /// </summary>
    public class TaskSequenceTests
    {
        private static Dictionary<string, object> ImageAssistantSettings(string userAccount)
        {
            return new Dictionary<string, object>
            {
                ["DriverManagementJson"] = new AutomatedDriverManagementSetting
                {
                    Categories = new Categories { BIOS = "Enabled", Driver = "Enabled", Firmware = "Disabled", Software = "Disabled" },
                    SoftpaqType = new SoftpaqType { Critical = "Enabled" },
                    Action = new Actions { UpdatesOnlyInstalled = "Enabled" },
                    Compliance = new Compliance { Measure = "Disabled" },
                },
                ["UserAccount"] = userAccount,
                ["UserPassword"] = "Pa55",
            };
        }

        private static List<IResultObject> Steps(IResultObject package)
        {
            return ((IResultObject)package["Sequence"].ObjectValue).GetArrayItems("Steps");
        }

        [Fact]
        public void ImageAssistantSequenceIsCreatedReadModifiedAndDeployed()
        {
            WqlConnectionManager connection = SdkServer.Connect();
            string collectionId = SdkServer.AddCollection(connection, "Finance");
            MIKCore core = SdkServer.Core(connection);

            Assert.Equal(MIKResult.SUCCESS, core.CreateTSPolicy(FeatureType.DLTS, "Image updates", ImageAssistantSettings(@"LAB\admin"), out string tsId));
            Assert.Equal(tsId, core.GetTSPackageID("Image updates"));
            Assert.Equal(tsId, core.GetTSPackageObject("Image updates")["PackageID"].StringValue);
            IResultObject package = core.GetTSPackageFromPackageID(tsId);
            Assert.Equal("Image updates", package["Name"].StringValue);
            List<IResultObject> steps = Steps(package);
            Assert.Equal(new[] { "Download GALRIREX Package", "Automated Updates Management (IXVEVO Recommended Updates)", "Remove GALRIREX Package", "Remove Junks" }, steps.Select(s => s["Name"].StringValue));
            Assert.EndsWith(@"HPImageAssistant.exe /Operation:Analyze /Category:Drivers,Drivers /Selection:All /Action:Install /Debug /SoftpaqDownloadFolder:C:\SWSetup\GALRIREXSoftpaqs /Silent /ReportFolder:C:\SWSetup\GALRIREX_Analysis\GALRIREX_Recommendation", steps[1]["CommandLine"].StringValue);
            Assert.All(steps, s => Assert.Equal(@"LAB\admin", s["UserName"].StringValue));
            Assert.NotNull(steps[3]["Condition"].ObjectValue);

            Assert.Equal(MIKResult.SUCCESS, core.RetrievePluginSettings(FeatureType.DLTS, "Image updates", out Dictionary<string, object> settings));
            Assert.Equal(@"LAB\admin", settings["UserAccount"]);
            Assert.Equal("Enabled", ((AutomatedDriverManagementSetting)settings["DriverManagementJson"]).Categories.BIOS);

            Assert.Equal(MIKResult.SUCCESS, core.ModifyTS(FeatureType.DLTS, "Image updates", ImageAssistantSettings(@"LAB\operator")));
            package = core.GetTSPackageFromPackageID(tsId);
            Assert.Equal(@"LAB\operator", JObject.Parse(package["ISVString"].StringValue)["UserAccount"]["UserName"].ToString());
            Assert.Equal(@"LAB\operator", Steps(package)[0]["UserName"].StringValue);

            Assert.Contains("Finance", core.GetAllCollectionNames());
            Assert.Equal(MIKResult.SUCCESS, core.DeployTSPackage(FeatureType.DLTS, tsId, "Finance", "dp1.example.net"));
            IResultObject advertisement = connection.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_Advertisement WHERE PackageID = '" + tsId + "'").Cast<IResultObject>().Single();
            Assert.Equal(collectionId, advertisement["CollectionID"].StringValue);
        }

        [Fact]
        public void DeployedSequenceHasDeploymentStatusForEachDeviceOfTheCollection()
        {
            WqlConnectionManager connection = SdkServer.Connect();
            SdkServer.AddCollection(connection, "Finance");
            MIKCore core = SdkServer.Core(connection);
            IResultObject device = connection.CreateInstance("SMS_R_System");
            device["ResourceID"].IntegerValue = 16777220;
            device["Name"].StringValue = "PC-0042";
            device["Client"].BooleanValue = true;
            device.Put();
            IResultObject collection = connection.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_Collection WHERE Name = 'Finance'").Cast<IResultObject>().Single();
            IResultObject rule = connection.CreateEmbeddedObjectInstance("SMS_CollectionRuleDirect");
            rule["ResourceID"].IntegerValue = 16777220;
            collection.ExecuteMethod("AddMembershipRule", new Dictionary<string, object> { ["collectionRule"] = rule });
            collection.ExecuteMethod("RequestRefresh", new Dictionary<string, object>());
            core.CreateTSPolicy(FeatureType.DLTS, "Image updates", ImageAssistantSettings(@"LAB\admin"), out string tsId);
            core.DeployTSPackage(FeatureType.DLTS, tsId, "Finance", "dp1.example.net");

            MIKTaskSequenceCompliance compliance = new MIKTaskSequenceCompliance(connection);
            Assert.Equal("Finance", compliance.GetTSDeploymentInfo(tsId).Single()["CollectionName"].StringValue);
            Assert.Equal(1, compliance.GetTSDeploymentStatus(tsId).Single()["NumberTargeted"].IntegerValue);
            Assert.Equal("PC-0042", compliance.GetTSDeploymentAssetStatus(tsId).Single()["DeviceName"].StringValue);
        }

        [Fact]
        public void StepBuildersMakeAGroupWithConditionedSteps()
        {
            WqlConnectionManager connection = SdkServer.Connect();
            MIKTaskSequence taskSequence = new MIKTaskSequence(connection);
            IResultObject sequence = taskSequence.CreateTaskSequence();

            TaskSequenceCondition condition = new TaskSequenceCondition(connection);
            condition.AddExpression(taskSequence.CreateTaskSequenceVariableCondition(new TaskSequenceVariable(connection, "_SMSTSInWinPE", "false", "equals")));
            condition.GetConditions();
            IResultObject runStep = taskSequence.CreateRunCommandLineStep(new RunCommandLineAction(connection, "Apply", "Applies settings", "cmd.exe /c apply.cmd") { Conditions = condition.SetConditions() });
            IResultObject restartStep = taskSequence.CreateRestartComputerStep(new RestartComputerAction(connection, "Restart", "Restarts", "Restarting now"));
            IResultObject group = new TaskSequenceGroup(connection, "Security", "Security steps", new List<IResultObject> { runStep, restartStep }).CreateGroupStep();
            sequence.SetArrayItems("Steps", new List<IResultObject> { group });
            string packageId = taskSequence.CreateTaskSequencePackage("Security sequence", "Applies security", "Security", sequence);

            IResultObject package = SdkServer.Core(connection).GetTSPackageFromPackageID(packageId);
            IResultObject storedGroup = Steps(package).Single();
            Assert.Equal("Security", storedGroup["Name"].StringValue);
            List<IResultObject> groupSteps = storedGroup.GetArrayItems("Steps");
            Assert.Equal("cmd.exe /c apply.cmd", groupSteps[0]["CommandLine"].StringValue);
            Assert.Equal("_SMSTSInWinPE", ((IResultObject)groupSteps[0]["Condition"].ObjectValue).GetArrayItems("Operands").Single()["Variable"].StringValue);
            Assert.Equal("Restarting now", groupSteps[1]["Message"].StringValue);
        }

        [Fact]
        public void ExistingSequenceEmptySettingsAndUnknownPackageAreRefused()
        {
            WqlConnectionManager connection = SdkServer.Connect();
            MIKCore core = SdkServer.Core(connection);
            Assert.Null(core.GetTSPackageID("Image updates"));
            core.CreateTSPolicy(FeatureType.DLTS, "Image updates", ImageAssistantSettings(@"LAB\admin"), out string tsId);

            // The wizard refuses a second sequence of the same name by its package ID.
            Assert.Equal(tsId, core.GetTSPackageID("Image updates"));
            Assert.Equal(MIKResult.FAILED_TO_CREATE_POLICY, core.CreateTSPolicy(FeatureType.DLTS, "Other", new Dictionary<string, object>(), out _));
            Assert.Equal(MIKResult.INVALID_INPUT, core.ModifyTS(FeatureType.DLTS, "Image updates", new Dictionary<string, object>()));
            Assert.Equal(MIKResult.INVALID_PACKAGE_ID, core.RetrievePluginSettings(FeatureType.DLTS, "No such sequence", out _));
            Assert.Equal(MIKResult.FAILED, core.DeployTSPackage(FeatureType.DLTS, "ABC99999", "Finance", "dp1.example.net"));
        }
    }
}
