/*
 * Drives the Image Assistant task-sequence flow against the test SDK server: a settings map is
 * saved as a sequence, read back into a fresh manager, edited and saved again, then deployed to a
 * collection. Settings builds the per-feature map that both constructs TSCommonInformationManager
 * and is passed to SavePolicy; Query, AddDevice and ReportSuccess work the site's WMI classes
 * directly. The compliance test then makes collection members, marks deployments successful one
 * device at a time, and watches the report's percentage move before deleting the sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Server.MIK.SDK;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.SDKCore.Helper;
using IXVEVO.Server.MIK.SDKCore.Plugins;
using IXVEVO.Server.MIK.UI;
using IXVEVO.Server.MIK.UI.Templates;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Newtonsoft.Json.Linq;
using Security.Tests.Sdk;
using Xunit;

namespace Security.Tests.Wizards
{
    /// <summary>
    /// The Image Assistant wizard's jobs below its WPF pages, as WizardTemplate2 runs them: the
    /// manager HPImageAssistant builds (TSCommonInformationManager) saves, reads back and edits the
    /// driver-update task sequence named in the task-sequence window, the deployment page's handler
    /// deploys it to a collection, and the Existing Task Sequences page lists, refreshes and
    /// deletes the sequences through GALRIREXComplianceReport.
    /// </summary>
    public class ImageAssistantTests
    {
        /// <summary>The settings the wizard starts with (HPImageAssistant's defaults) and the account the steps run as.</summary>
        private static Dictionary<FeatureType, Dictionary<string, object>> Settings(string userAccount, string password)
        {
            // DriverManagementJson holds a typed AutomatedDriverManagementSetting object rather
            // than text; SystemID and RecommendationListPath start empty, and Routine updates and
            // updating existing machines start disabled.
            var settings = new Dictionary<string, object>
            {
                ["DriverManagementJson"] = new AutomatedDriverManagementSetting
                {
                    Categories = new Categories { BIOS = "Enabled", Firmware = "Enabled", Software = "Enabled", Driver = "Enabled" },
                    SoftpaqType = new SoftpaqType { Critical = "Enabled", Recommend = "Enabled", Routine = "Disabled" },
                    Action = new Actions { UpdatesOnlyInstalled = "Enabled", UpdateExistingMachine = "Disabled" },
                    Compliance = new Compliance { Measure = "Enabled" },
                },
                ["SystemID"] = "",
                ["RecommendationListPath"] = "",
                ["BaselineDriverConfiguration"] = new BaselineDriverManagementSetting { SelectedMachines = new List<MachineDetails>() },
                ["UserAccount"] = userAccount,
                ["UserPassword"] = password,
            };
            // Keyed by feature type, so the same map can build a manager and also be handed to
            // SavePolicy as the settings to write.
            return new Dictionary<FeatureType, Dictionary<string, object>> { [FeatureType.HPImageAssistant] = settings };
        }

        private static IResultObject Query(WqlConnectionManager connection, string query)
        {
            // Single makes the helper demand exactly one matching row; no match or several matches
            // throw and fail the test.
            return connection.QueryProcessor.ExecuteQuery(query).Cast<IResultObject>().Single();
        }

        /// <summary>A client of the site, made a member of the collection.</summary>
        private static void AddDevice(WqlConnectionManager connection, string collection, int resourceId, string name)
        {
            IResultObject device = connection.CreateInstance("SMS_R_System");
            device["ResourceID"].IntegerValue = resourceId;
            device["Name"].StringValue = name;
            device["Client"].BooleanValue = true;
            // The device is stored first so the direct membership rule below refers to a resource
            // that exists.
            device.Put();
            IResultObject rule = connection.CreateEmbeddedObjectInstance("SMS_CollectionRuleDirect");
            rule["ResourceID"].IntegerValue = resourceId;
            IResultObject target = Query(connection, "SELECT * FROM SMS_Collection WHERE Name = '" + collection + "'");
            target.ExecuteMethod("AddMembershipRule", new Dictionary<string, object> { ["collectionRule"] = rule });
            // Adding a rule alone does not update the member list; the refresh request has the
            // collection re-evaluated so later deployment status rows exist for the device.
            target.ExecuteMethod("RequestRefresh", new Dictionary<string, object>());
        }

        /// <summary>The device reports the deployment succeeded (status type 1).</summary>
        private static void ReportSuccess(WqlConnectionManager connection, string packageId, string device)
        {
            IResultObject status = Query(connection, "SELECT * FROM SMS_ClassicDeploymentAssetDetails WHERE PackageID = '" + packageId + "' AND DeviceName = '" + device + "'");
            // Updating the existing status row found by package and device name is what the
            // compliance report counts.
            status["StatusType"].IntegerValue = 1;
            status.Put();
        }

        [Fact]
        public void ImageAssistantJobIsSavedRetrievedModifiedAndDeployed()
        {
            // The console's custom data names the wizard; a new sequence is named in the create window.
            FeatureType featureType = SCCMCustomDataHelper.GetFeatureType("IXVEVO Image Assistant,Create");
            // The feature type is read from the text before the comma in the console's custom
            // data.
            Assert.Equal(FeatureType.HPImageAssistant, featureType);
            Assert.Equal("IXVEVO Image Assistant", MIKPlugin.GetPluginName(featureType));
            WqlConnectionManager connection = SdkServer.Connect();
            string collectionId = SdkServer.AddCollection(connection, "Finance");
            MIKCore core = SdkServer.Core(connection);
            var map = Settings(@"LAB\admin", "Pa55");

            // The last argument is false for a new sequence; failed collects the names of settings
            // that could not be saved, so an empty list means every step was written.
            Assert.True(new TSCommonInformationManager(map).SavePolicy(core, "Driver updates", map, out List<string> failed, false));
            Assert.Empty(failed);
            IResultObject package = core.GetTSPackageObject("Driver updates");
            Assert.Equal("IXVEVO Image Assistant", package["Category"].StringValue);
            List<IResultObject> steps = SdkServer.Steps(package);
            Assert.Equal(new[] { "Download GALRIREX Package", "Automated Updates Management (IXVEVO Recommended Updates)", "Remove GALRIREX Package", "Remove Junks" }, steps.Select(s => s["Name"].StringValue));
            // The share path is built from the connection's ServerName, so the expected command
            // follows whichever server the test connects to; the double space after /c is part of
            // the generated text.
            Assert.Equal(@"cmd.exe /c  xcopy \\" + connection.NamedValueDictionary["ServerName"] + @"\SMS_ABC\IXVEVO\MIK\sp91856 C:\SWSetup\sp91856 /O /X /E /H /K /Y /I", steps[0]["CommandLine"].StringValue);
            // With all four categories Enabled the command line carries /Category:All rather than
            // a list.
            Assert.EndsWith(@"HPImageAssistant.exe /Operation:Analyze /Category:All /Selection:All /Action:Install /ResultFilePath:C:\SWSetup\GALRIREX_Analysis\GALRIREX_ComplianceReport /SoftpaqDownloadFolder:C:\SWSetup\GALRIREXSoftpaqs /Silent /ReportFolder:C:\SWSetup\GALRIREX_Analysis\GALRIREX_Recommendation", steps[1]["CommandLine"].StringValue);
            Assert.All(steps, s => Assert.Equal(@"LAB\admin", s["UserName"].StringValue));

            // Editing: the sequence chosen in the select window is read into a new manager, then saved by name as an edit.
            var edited = new TSCommonInformationManager(Settings("", ""));
            // Reading starts from a manager built with a blank account, so the values asserted
            // next come only from the stored package.
            Assert.True(edited.RetrievePolicy(core, package, out failed));
            Dictionary<string, object> settings = edited[FeatureType.HPImageAssistant];
            Assert.Equal(@"LAB\admin", settings["UserAccount"]);
            // The account is read back but the password comes back empty.
            Assert.Equal("", settings["UserPassword"]);
            var automated = (AutomatedDriverManagementSetting)settings["DriverManagementJson"];
            automated.Categories = new Categories { BIOS = "Enabled", Driver = "Disabled", Firmware = "Enabled", Software = "Disabled" };
            automated.Compliance.Measure = "Disabled";
            settings["UserAccount"] = @"LAB\operator";
            settings["UserPassword"] = "Pa66";
            Assert.True(edited.SavePolicy(core, "Driver updates", new Dictionary<FeatureType, Dictionary<string, object>> { [FeatureType.HPImageAssistant] = settings }, out failed, true));
            package = core.GetTSPackageObject("Driver updates");
            steps = SdkServer.Steps(package);
            // Driver and Software were set to Disabled, so only the two categories still Enabled,
            // BIOS and Firmware, appear in the category list.
            Assert.Contains("/Category:BIOS,Firmware /Selection:All /Action:Install /Debug /SoftpaqDownloadFolder", steps[1]["CommandLine"].StringValue);
            Assert.Equal(@"LAB\operator", steps[1]["UserName"].StringValue);
            // The new password Pa66 was given to the save, yet the JSON stored on the package
            // holds an empty password.
            Assert.Equal("", JObject.Parse(package["ISVString"].StringValue)["UserAccount"]["UserPassword"].ToString());

            // The deployment page deploys the sequence by name.
            Assert.True(PluginHelper.GALRIREXDeployHandler(core, "Driver updates", "dp1.example.net", "Finance"));
            // The advertisement for the package must target the collection AddCollection created,
            // compared by collection ID.
            Assert.Equal(collectionId, Query(connection, "SELECT * FROM SMS_Advertisement WHERE PackageID = '" + package["PackageID"].StringValue + "'")["CollectionID"].StringValue);
        }

        [Fact]
        public void ComplianceViewListsRefreshesAndDeletesImageAssistantSequences()
        {
            WqlConnectionManager connection = SdkServer.Connect();
            SdkServer.AddCollection(connection, "Finance");
            // Two members give the report a denominator of two devices.
            AddDevice(connection, "Finance", 16777220, "PC-0042");
            AddDevice(connection, "Finance", 16777221, "PC-0043");
            MIKCore core = SdkServer.Core(connection);
            var map = Settings(@"LAB\admin", "Pa55");
            new TSCommonInformationManager(map).SavePolicy(core, "Driver updates", map, out List<string> failed, false);
            string packageId = core.GetTSPackageID("Driver updates");
            PluginHelper.GALRIREXDeployHandler(core, "Driver updates", "dp1.example.net", "Finance");
            // Another task sequence on the site, deployed too, is not the Image Assistant's.
            MIKTaskSequence taskSequence = new MIKTaskSequence(connection);
            string otherId = taskSequence.CreateTaskSequencePackage("Security sequence", "Applies security", "Security", taskSequence.CreateTaskSequence());
            // This second sequence is deployed to the same collection through the DLTS feature
            // type, so the listing below has to leave it out.
            core.DeployTSPackage(FeatureType.DLTS, otherId, "Finance", "dp1.example.net");
            ReportSuccess(connection, packageId, "PC-0042");

            var report = new GALRIREXComplianceReport(core.mikSCCM2);
            report.GetAllTaskSequencesReport();
            // Although two sequences are deployed to Finance, the report lists only the one saved
            // through TSCommonInformationManager.
            TaskSequenceCompliance listed = Assert.Single(report.DeployedTaskSequenceList);
            Assert.Equal(packageId, listed.PackageID);
            Assert.Equal("Driver updates", listed.Name);
            Assert.Equal("Finance", listed.CollectionName);
            // One success out of two members: 1 of 2 gives 50%.
            Assert.Equal("50%", listed.CompliancePercent);
            // The deployment was made moments earlier, so the deployed date is shown as a relative
            // text in seconds.
            Assert.EndsWith("seconds ago", listed.DateDeployed);

            ReportSuccess(connection, packageId, "PC-0043");
            // After PC-0043 also reports success, 2 of 2 gives 100%; refreshing the sequence the
            // report does not list yields null.
            Assert.Equal("100%", report.RefreshTaskSequence(packageId).CompliancePercent);
            Assert.Null(report.RefreshTaskSequence(otherId));

            // Deleting through the report removes the package itself, while the other sequence
            // stays, and a fresh listing then comes back empty.
            Assert.True(report.DeleteTaskSequence(packageId));
            Assert.Null(core.GetTSPackageID("Driver updates"));
            Assert.NotNull(core.GetTSPackageID("Security sequence"));
            report.GetAllTaskSequencesReport();
            Assert.Empty(report.DeployedTaskSequenceList);
        }
    }
}
