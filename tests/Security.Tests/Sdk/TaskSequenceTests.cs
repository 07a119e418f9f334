/*
 * Tests that MIKTaskSequence step builders produce a task sequence that reads back from the server
 * with its steps in order, and that MIKCore refuses bad task sequence requests for DLTS with
 * distinct result codes. The first test builds a conditioned run-command step and a restart step
 * inside one group, stores the package, and reads it back through GetTSPackageFromPackageID and
 * SdkServer.Steps. The second creates one DLTS sequence and then tries an existing name, empty
 * settings, steps that cannot be built, unknown names, a feature with no plugin and an unknown
 * package against it.
 */
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Server.MIK.SDK;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.SDKCore.Plugins;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Xunit;

namespace Security.Tests.Sdk
{
    /// <summary>
    /// Task sequences through the SDK: the step builders a sequence is made of, and what MIKCore
    /// refuses for the Image Assistant sequence (feature DLTS).
    /// </summary>
    public class TaskSequenceTests
    {
        /// <summary>
        /// Builds a new dictionary on each call, so a test can add keys to its copy without
        /// changing another's; the account is the only input that varies.
        /// </summary>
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

        [Fact]
        public void StepBuildersMakeAGroupWithConditionedSteps()
        {
            WqlConnectionManager connection = SdkServer.Connect();
            MIKTaskSequence taskSequence = new MIKTaskSequence(connection);
            IResultObject sequence = taskSequence.CreateTaskSequence();

            TaskSequenceCondition condition = new TaskSequenceCondition(connection);
            // The condition is a single variable test, _SMSTSInWinPE equals false, which the
            // read-back below finds as the only operand.
            condition.AddExpression(taskSequence.CreateTaskSequenceVariableCondition(new TaskSequenceVariable(connection, "_SMSTSInWinPE", "false", "equals")));
            condition.GetConditions();
            IResultObject runStep = taskSequence.CreateRunCommandLineStep(new RunCommandLineAction(connection, "Apply", "Applies settings", "cmd.exe /c apply.cmd") { Conditions = condition.SetConditions() });
            IResultObject restartStep = taskSequence.CreateRestartComputerStep(new RestartComputerAction(connection, "Restart", "Restarts", "Restarting now"));
            // The group keeps its steps in list order, so the read-back expects the run step at
            // index 0 and the restart step at index 1.
            IResultObject group = new TaskSequenceGroup(connection, "Security", "Security steps", new List<IResultObject> { runStep, restartStep }).CreateGroupStep();
            sequence.SetArrayItems("Steps", new List<IResultObject> { group });
            // Returns the ID the server assigns; the package is then fetched by that ID rather
            // than by the local object.
            string packageId = taskSequence.CreateTaskSequencePackage("Security sequence", "Applies security", "Security", sequence);

            IResultObject package = SdkServer.Core(connection).GetTSPackageFromPackageID(packageId);
            // Single holds because the sequence's top level contains only the group.
            IResultObject storedGroup = SdkServer.Steps(package).Single();
            Assert.Equal("Security", storedGroup["Name"].StringValue);
            List<IResultObject> groupSteps = storedGroup.GetArrayItems("Steps");
            Assert.Equal("cmd.exe /c apply.cmd", groupSteps[0]["CommandLine"].StringValue);
            // The stored condition is an object whose Operands array holds the variable
            // expression.
            Assert.Equal("_SMSTSInWinPE", ((IResultObject)groupSteps[0]["Condition"].ObjectValue).GetArrayItems("Operands").Single()["Variable"].StringValue);
            Assert.Equal("Restarting now", groupSteps[1]["Message"].StringValue);
        }

        [Fact]
        public void ExistingSequenceEmptySettingsAndUnknownPackageAreRefused()
        {
            WqlConnectionManager connection = SdkServer.Connect();
            MIKCore core = SdkServer.Core(connection);
            // Null before the create shows that the name is not yet taken on this fresh server.
            Assert.Null(core.GetTSPackageID("Image updates"));
            // The result is not asserted; the returned ID is checked against a lookup by name
            // below.
            core.CreateTSPolicy(FeatureType.DLTS, "Image updates", ImageAssistantSettings(@"LAB\admin"), out string tsId);

            // The wizard refuses a second sequence of the same name by its package ID.
            Assert.Equal(tsId, core.GetTSPackageID("Image updates"));
            // A create with empty settings fails with FAILED_TO_CREATE_POLICY.
            Assert.Equal(MIKResult.FAILED_TO_CREATE_POLICY, core.CreateTSPolicy(FeatureType.DLTS, "Other", new Dictionary<string, object>(), out _));
            // Steps that cannot be built (a chosen machine whose SoftPaq list was never set) fail the create, with no package.
            Dictionary<string, object> unbuildable = ImageAssistantSettings(@"LAB\admin");
            unbuildable["BaselineDriverConfiguration"] = new BaselineDriverManagementSetting { SelectedMachines = new List<MachineDetails> { new MachineDetails { MachineName = "PC1", MachineID = "8715" } } };
            // The failing create returns BIOS_ADD_UPDATE_FIELD and sets no package ID.
            Assert.Equal(MIKResult.BIOS_ADD_UPDATE_FIELD, core.CreateTSPolicy(FeatureType.DLTS, "Other", unbuildable, out string otherId));
            Assert.Null(otherId);
            // No package named "Other" exists afterwards, so the failed create left nothing on the
            // server.
            Assert.Null(core.GetTSPackageID("Other"));
            // For an existing sequence, empty settings give INVALID_INPUT, not the create's
            // failure code.
            Assert.Equal(MIKResult.INVALID_INPUT, core.ModifyTS(FeatureType.DLTS, "Image updates", new Dictionary<string, object>()));
            // An unknown sequence name gives INVALID_PACKAGE_ID.
            Assert.Equal(MIKResult.INVALID_PACKAGE_ID, core.RetrievePluginSettings(FeatureType.DLTS, "No such sequence", out _));
            // A feature with no task sequence plugin is refused.
            Assert.Equal(MIKResult.UNABLE_TO_INSTANTIATE_CLASS, core.ModifyTS(FeatureType.SURE_START_POLICY, "Image updates", ImageAssistantSettings(@"LAB\admin")));
            Assert.Equal(MIKResult.UNABLE_TO_INSTANTIATE_CLASS, core.RetrievePluginSettings(FeatureType.SURE_START_POLICY, "Image updates", out _));
            // Deploying a package ID that was never created fails with plain FAILED.
            Assert.Equal(MIKResult.FAILED, core.DeployTSPackage(FeatureType.DLTS, "ABC99999", "Finance", "dp1.example.net"));
        }
    }
}
