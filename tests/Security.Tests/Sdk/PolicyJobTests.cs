/*
 * Runs the feature policy jobs of MIKCore against a server connection and checks what they leave
 * on the server. Each test opens a lab through Lab, which connects, records the connection, builds
 * the core and an empty baseline "Lab", and returns a disposable that the test's using block
 * releases at its end. Input builds the property dictionary for a feature, Setting names the
 * setting that carries its main value, and Plain brings input and retrieved properties to one form
 * so they can be compared. Results are read back with WQL through Query and as stored remediation
 * scripts through SdkServer.StoredSetting. The signed features need StoreSigningKeys to run after
 * Lab and before the policy is created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.SDKCore;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Xunit;

namespace Security.Tests.Sdk
{
    /// <summary>
    /// The feature policy jobs through MIKCore on a stand-in site: create, retrieve, modify,
    /// unmanage, clone and deploy, reading back what the server holds.
    /// </summary>
    public class PolicyJobTests
    {
        /// <summary>The properties dictionary the wizards pass: the settings and the password flags.</summary>
        private static Dictionary<string, object> Input(FeatureType featureType, string value)
        {
            // Both password flags start empty so every input carries them; Plain drops every key
            // starting with "withPassword", so they never take part in a comparison.
            var properties = new Dictionary<string, object> { { "withPassword", "" }, { "withPasswordPlainText", "" } };
            // The main value is stored under this name in every branch below, the same name the
            // tests later pass to StoredSetting and look up in retrieved properties.
            string setting = Setting(featureType);
            switch (featureType)
            {
                case FeatureType.BCU_POLICY:
                case FeatureType.BIOS_PASSWORD_POLICY:
                    // Firmware settings are wrapped in BCUData; Plain compares only its
                    // propertyValue, so "Enable" here is expected back as the plain string
                    // "Enable".
                    properties[setting] = new BCUData(true, PropertyAccessMode.RD_WR, value);
                    break;
                case FeatureType.SURE_SHIELD_POLICY:
                    // Lowercased, so "Enable" becomes "enable" in all three switches, while
                    // cloud_invoker stays empty.
                    properties[setting] = value.ToLowerInvariant();
                    properties["cloud"] = value.ToLowerInvariant();
                    properties["cloud_invoker"] = "";
                    properties["brain_protection"] = value.ToLowerInvariant();
                    break;
                case FeatureType.SURE_START_POLICY:
                    properties[setting] = value;
                    // The audit log switch is what the deploy test relies on to get the Sure Start
                    // audit log client settings sent to the collection.
                    properties["AuditLog"] = "Enable";
                    break;
                case FeatureType.HEP_POLICY:
                    // The suffix turns "Enable" into "Enabled" and "Disable" into "Disabled"; the
                    // stored-script checks still pass because they only look for the unsuffixed
                    // word.
                    properties[setting] = value + "d";
                    properties["Manifest"] = "<Manifest/>";
                    break;
                case FeatureType.P21_PROVISION_POLICY:
                    // The given value is ignored: create and modify both send "DE_PROVISION",
                    // whatever value is passed.
                    properties[setting] = "DE_PROVISION";
                    break;
                default:
                    // Every other feature stores the value as given, for example "Enable" under
                    // "Keyboard Backlight" for Work Wise.
                    properties[setting] = value;
                    break;
            }
            return properties;
        }

        /// <summary>
        /// Maps a feature to the setting that holds its main value; each feature without its own
        /// case shares "Keyboard Backlight", which is why the Work Wise, TPM and Sure View tests
        /// read retrieved["Keyboard Backlight"].
        /// </summary>
        private static string Setting(FeatureType featureType)
        {
            switch (featureType)
            {
                case FeatureType.BCU_POLICY: return "Fast Boot";
                case FeatureType.BIOS_PASSWORD_POLICY: return "Setup Password";
                case FeatureType.CLIENT_SECURITY_POLICY: return "SmartcardLockUponRemoval";
                case FeatureType.DEVICE_GUARD_POLICY: return "ActivateDeviceGuard";
                case FeatureType.SURE_SHIELD_POLICY: return "protection";
                case FeatureType.SURE_START_POLICY: return "LockBIOSVersion";
                case FeatureType.HEP_POLICY: return "HEPEnabled";
                case FeatureType.P21_PROVISION_POLICY: return "P21CommandType";
                case FeatureType.PLATFORM_RECOVERY_POLICY: return "PlatformRecovery";
                default: return "Keyboard Backlight";
            }
        }

        /// <summary>What RetrievePluginProperties gives back: the settings, BCU values unwrapped.</summary>
        private static Dictionary<string, object> Plain(Dictionary<string, object> properties)
        {
            // The prefix test removes both withPassword and withPasswordPlainText. Example:
            // {withPassword: "", withPasswordPlainText: "", "Fast Boot": BCUData(true, RD_WR,
            // "Enable")} becomes {"Fast Boot": "Enable"}. Dictionaries are compared by key and
            // value, so key order does not matter.
            return properties.Where(p => !p.Key.StartsWith("withPassword")).ToDictionary(p => p.Key, p => p.Value is BCUData data ? data.propertyValue : p.Value);
        }

        /// <summary>A site with its agents, the SDK connected to it and an empty baseline "Lab".</summary>
        private static IDisposable Lab(out WqlConnectionManager connection, out MIKCore core, out BaselineConfigurationItem baseline)
        {
            // The steps run in this order because each needs the previous one: the connection,
            // then its record on the site, then the core on that connection, then the baseline
            // made through the core.
            connection = SdkServer.Connect();
            IDisposable site = SdkServer.RecordConnection(connection);
            core = SdkServer.Core(connection);
            // The baseline is named "Lab", so policy items come out as "Lab - " plus the plugin
            // name, as the first theory expects.
            core.CreateEmptyBaseline("Lab", out baseline);
            return site;
        }

        private static List<IResultObject> Query(WqlConnectionManager connection, string wql)
        {
            // ToList runs the query once and keeps the rows, so Count, Single and repeated
            // enumeration see one snapshot; each call to Query asks the server again.
            return connection.QueryProcessor.ExecuteQuery(wql).Cast<IResultObject>().ToList();
        }

        // One row per plugin class that needs no site keys (Sure Run, Security Provisioning and
        // Sure Recover need them: see the signed test below); Audio shares Velocity's base class.
        // Sure Click, Sure Sense and PhoneWise are saved, edited and read back by their wizard tests.
        [Theory]
        [InlineData(FeatureType.BCU_POLICY)]
        [InlineData(FeatureType.BIOS_PASSWORD_POLICY)]
        [InlineData(FeatureType.CLIENT_SECURITY_POLICY)]
        [InlineData(FeatureType.DEVICE_GUARD_POLICY)]
        [InlineData(FeatureType.SURE_START_POLICY)]
        [InlineData(FeatureType.SURE_VIEW_POLICY)]
        [InlineData(FeatureType.POWER_MGMT_POLICY)]
        [InlineData(FeatureType.WORK_WISE_POLICY)]
        [InlineData(FeatureType.TPM_FIRMWARE_UPDATE_POLICY)]
        [InlineData(FeatureType.CONFERENCING_KEYBOARD_POLICY)]
        [InlineData(FeatureType.DEVICE_ACCESS_MANAGER_POLICY)]
        [InlineData(FeatureType.VELOCITY_POLICY)]
        public void PolicyIsStoredInTheBaselineAndReadBackAndModified(FeatureType featureType)
        {
            using (Lab(out WqlConnectionManager connection, out MIKCore core, out BaselineConfigurationItem baseline))
            {
                // The item name is rebuilt here from the baseline name and the plugin name so it
                // can be matched against the stored LocalizedDisplayName.
                string itemName = "Lab - " + MIKPlugin.GetPluginName(featureType);
                string setting = Setting(featureType);

                Assert.Equal(MIKResult.SUCCESS, core.CreatePolicy(featureType, baseline, Input(featureType, "Enable")));
                // Exactly one matching item shows the create made a single configuration item for
                // the feature.
                Assert.Single(Query(connection, $"SELECT * FROM SMS_ConfigurationItem WHERE LocalizedDisplayName = '{itemName}'"));
                Assert.Equal(itemName, core.GetSpecificConfigurationItemFromBaseline(featureType, baseline).configurationItemName);
                // The comparison ignores case because some inputs change the case or add a suffix,
                // as Input does for Sure Shield and HEP.
                Assert.Contains("Enable", SdkServer.StoredSetting(core, featureType, baseline, setting).RemediationScript.Script, StringComparison.OrdinalIgnoreCase);
                Assert.Equal(MIKResult.SUCCESS, core.RetrievePluginProperties(featureType, baseline, out Dictionary<string, object> retrieved));
                // The retrieved properties must equal the input once both pass through Plain,
                // which shows the settings survive storage unchanged.
                Assert.Equal(Plain(Input(featureType, "Enable")), Plain(retrieved));

                Assert.Equal(MIKResult.SUCCESS, core.ModifyPolicy(featureType, baseline, Input(featureType, "Disable")));
                // Still a single item after the modify, so ModifyPolicy is expected to rewrite the
                // existing item rather than add another.
                Assert.Single(Query(connection, $"SELECT * FROM SMS_ConfigurationItem WHERE LocalizedDisplayName = '{itemName}'"));
                Assert.Contains("Disable", SdkServer.StoredSetting(core, featureType, baseline, setting).RemediationScript.Script, StringComparison.OrdinalIgnoreCase);
                Assert.Equal(MIKResult.SUCCESS, core.RetrievePluginProperties(featureType, baseline, out retrieved));
                Assert.Equal(Plain(Input(featureType, "Disable")), Plain(retrieved));
            }
        }

        /// <summary>Stores the site's signing and key enforcement certificates, as the console's key setup does.</summary>
        internal static void StoreSigningKeys(MIKCore core)
        {
            // A fresh GUID in the file name keeps concurrent tests from writing to the same file;
            // the finally block removes it even when an assertion fails.
            string pfxPath = Path.Combine(Path.GetTempPath(), "keys-" + Guid.NewGuid().ToString("N") + ".pfx");
            // The certificate comes from SiteSecretsTests as Base64 and is written out as raw
            // bytes because StoreP21Certificate takes a file path.
            File.WriteAllBytes(pfxPath, Convert.FromBase64String(SiteSecretsTests.Pfx));
            try
            {
                // Both certificate roles are stored from the same file with the same password; the
                // signed tests need both before any signed policy is created.
                Assert.Equal(MIKResult.SUCCESS, core.StoreP21Certificate(P21Certificate.SIGN, pfxPath, SiteSecretsTests.Password("Secret1")));
                Assert.Equal(MIKResult.SUCCESS, core.StoreP21Certificate(P21Certificate.KEY_ENFORCEMENT, pfxPath, SiteSecretsTests.Password("Secret1")));
            }
            finally
            {
                File.Delete(pfxPath);
            }
        }

        // With the site's keys stored, the firmware settings also carry signed documents and the
        // provisioning features send signed commands (the setting and the signed part to look for).
        [Theory]
        [InlineData(FeatureType.HEP_POLICY, "HEPMethodInvoker", "<param name='sign'>")]
        [InlineData(FeatureType.P21_PROVISION_POLICY, "P21MethodInvoker", "<param name='sign'>")]
        [InlineData(FeatureType.PLATFORM_RECOVERY_POLICY, "PlatformRecoveryMethodInvoker", "<param name='sign'>")]
        [InlineData(FeatureType.BCU_POLICY, "VirtualizationTechnology", " auth='")]
        [InlineData(FeatureType.SURE_START_POLICY, "LockBIOSVersion", " auth='")]
        [InlineData(FeatureType.DEVICE_GUARD_POLICY, "ActivateDeviceGuard", " auth='")]
        public void SignedPolicyCarriesSignedDocumentsOnceTheSiteHasItsKeys(FeatureType featureType, string setting, string signedPart)
        {
            using (Lab(out WqlConnectionManager connection, out MIKCore core, out BaselineConfigurationItem baseline))
            {
                // The keys must be stored before CreatePolicy, since the reporting test expects
                // FAILED_TO_RETRIEVE_CERTIFICATE for signed features without them.
                StoreSigningKeys(core);
                Dictionary<string, object> input = Input(featureType, "Enable");
                if (featureType == FeatureType.BCU_POLICY)
                {
                    // Signed BIOS settings are named by their alias, which gives the firmware names to sign.
                    input = new Dictionary<string, object> { { "withPassword", "" }, { setting, new BCUData(true, PropertyAccessMode.RD_WR, "Enable") } };
                }

                Assert.Equal(MIKResult.SUCCESS, core.CreatePolicy(featureType, baseline, input));
                // signedPart is "<param name='sign'>" for the method-invoker features and "
                // auth='" for firmware settings; this check, unlike the first theory's, is
                // case-sensitive.
                Assert.Contains(signedPart, SdkServer.StoredSetting(core, featureType, baseline, setting).RemediationScript.Script);
                Assert.Equal(MIKResult.SUCCESS, core.RetrievePluginProperties(featureType, baseline, out Dictionary<string, object> retrieved));
                // Plain of the sent input is the baseline for comparison; only the HEP input holds
                // a Manifest, so only that case is adjusted.
                Dictionary<string, object> expected = Plain(input);
                if (expected.ContainsKey("Manifest"))
                {
                    // The manifest is kept Base64-encoded; the wizard decodes it after reading.
                    expected["Manifest"] = Convert.ToBase64String(Encoding.UTF8.GetBytes((string)expected["Manifest"]));
                }
                Assert.Equal(expected, Plain(retrieved));
                // Modifying with the same input must keep the signed part, so the rewrite signs
                // again rather than dropping the signature.
                Assert.Equal(MIKResult.SUCCESS, core.ModifyPolicy(featureType, baseline, input));
                Assert.Contains(signedPart, SdkServer.StoredSetting(core, featureType, baseline, setting).RemediationScript.Script);
            }
        }

        [Fact]
        public void SureRecoverRefusesACustomImageKeyThatHoldsNoModulus()
        {
            using (Lab(out WqlConnectionManager connection, out MIKCore core, out BaselineConfigurationItem baseline))
            {
                StoreSigningKeys(core);
                // The key file gets a unique name and is removed in the finally block; its content
                // is the key the test expects to be refused.
                string pemPath = Path.Combine(Path.GetTempPath(), "short-" + Guid.NewGuid().ToString("N") + ".pem");
                File.WriteAllText(pemPath, "-----BEGIN RSA PUBLIC KEY-----\nMAoCAwEAAQIDAQAB\n-----END RSA PUBLIC KEY-----\n");
                try
                {
                    Dictionary<string, object> input = Input(FeatureType.PLATFORM_RECOVERY_POLICY, "Enable");
                    // Choosing a custom server makes the recovery image location and the key path
                    // below take effect for the policy.
                    input["RecoveryImageLocation"] = PRRecoveryImageLocation.Custom_Server;
                    input["CustomRecoveryLocation"] = "http://images.example";
                    input["CustomKeyForRecoveryPath"] = pemPath;

                    // With the keys stored the certificate lookup succeeds, so the failure
                    // expected here is the creation failure caused by the key file.
                    Assert.Equal(MIKResult.FAILED_TO_CREATE_POLICY, core.CreatePolicy(FeatureType.PLATFORM_RECOVERY_POLICY, baseline, input));
                }
                finally
                {
                    File.Delete(pemPath);
                }
            }
        }

        [Fact]
        public void PolicyCreatedByBaselinePropertiesJoinsThatBaseline()
        {
            using (Lab(out WqlConnectionManager connection, out MIKCore core, out BaselineConfigurationItem baseline))
            {
                // Only the name and unique ID of the existing baseline are given, so this overload
                // must find "Lab" from them.
                var properties = new ConfigurationBaselineProperties { Name = baseline.Name, UniqueID = baseline.UniqueID };
                Assert.Equal(MIKResult.SUCCESS, core.CreatePolicy(FeatureType.WORK_WISE_POLICY, properties, Input(FeatureType.WORK_WISE_POLICY, "Enable")));

                // The baseline lists exactly the one new item, which shows the policy joined "Lab"
                // and no other baseline.
                Assert.Equal(new[] { "Lab - Work Wise" }, core.GetAllConfigurationItemsFromBaseline(properties).configurationItemInfoList.Select(i => i.configurationItemName));
                Assert.Equal(MIKResult.SUCCESS, core.ModifyPolicy(FeatureType.WORK_WISE_POLICY, properties, Input(FeatureType.WORK_WISE_POLICY, "Disable")));
                Assert.Equal(MIKResult.SUCCESS, core.RetrievePluginProperties(FeatureType.WORK_WISE_POLICY, properties, out Dictionary<string, object> retrieved));
                Assert.Equal("Disable", retrieved["Keyboard Backlight"]);
            }
        }

        [Fact]
        public void PolicyCreatedInANewBaselineGivenByNameSucceeds()
        {
            using (Lab(out WqlConnectionManager connection, out MIKCore core, out BaselineConfigurationItem baseline))
            {
                // "Fresh" does not exist before this call; the next line expects
                // GetSpecificConfigurationBaseline to find it afterwards.
                Assert.Equal(MIKResult.SUCCESS, core.CreatePolicy(FeatureType.WORK_WISE_POLICY, "Fresh", Input(FeatureType.WORK_WISE_POLICY, "Enable")));
                Assert.Equal(MIKResult.SUCCESS, core.RetrievePluginProperties(FeatureType.WORK_WISE_POLICY, core.GetSpecificConfigurationBaseline("Fresh"), out Dictionary<string, object> retrieved));
                Assert.Equal("Enable", retrieved["Keyboard Backlight"]);
            }
        }

        [Fact]
        public void UnmanagedDeviceGuardPolicyStoresNoPasswordSetting()
        {
            using (Lab(out WqlConnectionManager connection, out MIKCore core, out BaselineConfigurationItem baseline))
            {
                Dictionary<string, object> input = Input(FeatureType.DEVICE_GUARD_POLICY, "Enable");
                input["withPassword"] = "Secret1";
                input["withPasswordPlainText"] = "Secret1";
                // Unmanage is set together with both passwords to check that the unmanaged create
                // drops the password settings.
                input["Unmanage"] = "True";

                Assert.Equal(MIKResult.SUCCESS, core.CreatePolicy(FeatureType.DEVICE_GUARD_POLICY, baseline, input));
                var settings = core.GetSpecificConfigurationItemFromBaseline(FeatureType.DEVICE_GUARD_POLICY, baseline).configurationItem.Settings.ChildSimpleSettings;
                Assert.Contains(settings, s => s.Name == "ActivateDeviceGuard");
                // Checked by prefix, so neither withPassword nor withPasswordPlainText may appear
                // among the stored settings.
                Assert.DoesNotContain(settings, s => s.Name.StartsWith("withPassword"));
            }
        }

        [Fact]
        public void UnmanageTakesTheProviderOutOfManagedModeAndModifyBringsItBack()
        {
            using (Lab(out WqlConnectionManager connection, out MIKCore core, out BaselineConfigurationItem baseline))
            {
                Dictionary<string, object> input = Input(FeatureType.SURE_VIEW_POLICY, "Enable");
                input["Unmanage"] = "True";

                Assert.Equal(MIKResult.SUCCESS, core.CreatePolicy(FeatureType.SURE_VIEW_POLICY, baseline, input));
                // The unmanage step is stored as its own setting, named "__Manage-" plus the
                // provider class.
                string manage = SdkServer.StoredSetting(core, FeatureType.SURE_VIEW_POLICY, baseline, "__Manage-HP_SureView").RemediationScript.Script;
                Assert.Contains("@exit-managed-mode", manage);
                // When unmanaged, the feature setting's script is expected to start by writing
                // "0".
                Assert.StartsWith("Write-Output \"0\"", SdkServer.StoredSetting(core, FeatureType.SURE_VIEW_POLICY, baseline, "Keyboard Backlight").RemediationScript.Script);
                Assert.Equal(MIKResult.SUCCESS, core.RetrievePluginProperties(FeatureType.SURE_VIEW_POLICY, baseline, out Dictionary<string, object> retrieved));
                // Retrieved is compared without Plain: it must hold exactly the settings plus
                // Unmanage, with no password flags.
                Assert.Equal(Plain(input), retrieved);

                input["Unmanage"] = "False";
                Assert.Equal(MIKResult.SUCCESS, core.ModifyPolicy(FeatureType.SURE_VIEW_POLICY, baseline, input));
                manage = SdkServer.StoredSetting(core, FeatureType.SURE_VIEW_POLICY, baseline, "__Manage-HP_SureView").RemediationScript.Script;
                Assert.Contains("@enter-managed-mode", manage);
                // Single quotes are replaced by &apos; first, so the needle matches whether the
                // script holds the plain or the escaped quote, for example Keyboard
                // Backlight'>Enable.
                Assert.Contains("Keyboard Backlight&apos;&gt;Enable", manage.Replace("'", "&apos;"));
            }
        }

        [Fact]
        public void BaselineHoldsOnePolicyPerFeatureSoCreateAndCloneIntoItAreRefused()
        {
            using (Lab(out WqlConnectionManager connection, out MIKCore core, out BaselineConfigurationItem baseline))
            {
                Assert.Equal(MIKResult.SUCCESS, core.CreatePolicy(FeatureType.TPM_FIRMWARE_UPDATE_POLICY, baseline, Input(FeatureType.TPM_FIRMWARE_UPDATE_POLICY, "Enable")));
                Assert.Equal(MIKResult.SUCCESS, core.CreatePolicy(FeatureType.SURE_VIEW_POLICY, baseline, Input(FeatureType.SURE_VIEW_POLICY, "Enable")));

                // A second create of a feature already in the baseline is refused even with a
                // different value.
                Assert.Equal(MIKResult.SAME_FEATURE_TYPE_POLICY_ALREADY_EXISTS, core.CreatePolicy(FeatureType.TPM_FIRMWARE_UPDATE_POLICY, baseline, Input(FeatureType.TPM_FIRMWARE_UPDATE_POLICY, "Disable")));
                // The clone is created in the same baseline from the stored properties, so it meets the same rule;
                // a feature that needs the password, which is not stored, fails before it.
                Assert.Equal(MIKResult.SAME_FEATURE_TYPE_POLICY_ALREADY_EXISTS, core.ClonePolicy(FeatureType.TPM_FIRMWARE_UPDATE_POLICY, baseline));
                Assert.Equal(MIKResult.FAILED_TO_CLONE_POLICY, core.ClonePolicy(FeatureType.SURE_VIEW_POLICY, baseline));

                // Three items: the baseline itself, which the reporting test shows counts as one
                // on a fresh lab, plus the two policies; the refused create and both clones added
                // none.
                Assert.Equal(3, Query(connection, "SELECT * FROM SMS_ConfigurationItem").Count);
                Assert.Equal(MIKResult.SUCCESS, core.RetrievePluginProperties(FeatureType.TPM_FIRMWARE_UPDATE_POLICY, baseline, out Dictionary<string, object> retrieved));
                // Still "Enable", so the refused create with "Disable" changed nothing.
                Assert.Equal("Enable", retrieved["Keyboard Backlight"]);
            }
        }

        [Fact]
        public void DeployPolicyEnablesTheAgentsAndDeploysClientSettingsAndBaselineToTheCollection()
        {
            using (Lab(out WqlConnectionManager connection, out MIKCore core, out BaselineConfigurationItem baseline))
            {
                string collectionId = SdkServer.AddCollection(connection, "Lab machines");
                // Both agents switched off on the site first: Flags 0. The policy's audit log turns
                // the inventory agent on, the deployment the compliance agent.
                const string agents = "SELECT * FROM SMS_SCI_ClientComp WHERE ItemName = 'Configuration Management Agent' OR ItemName = 'Hardware Inventory Agent'";
                // Both agents are switched off first so that the check after deployment shows the
                // policy and deployment switched them on.
                Assert.Equal(ReturnType.SUCCESS, new MIKCI(core.mikSCCM).EnableDisableDCMClientAgent("ABC", ComplianceSettingStatus.DISABLE));
                Assert.Equal(ReturnType.SUCCESS, MIKHardwareInventory.CreateInventory(HardwareInventoryFeatureType.SS_AUDIT_LOG, core.mikSCCM).EnableOrDisableHardwareInventoryClientAgent(connection, "ABC", HardwareInventoryStatus.DISABLE));
                Assert.All(Query(connection, agents), agent => Assert.Equal("0", agent["Flags"].StringValue));
                // The result is not checked; this policy supplies the audit log the deployment
                // needs.
                core.CreatePolicy(FeatureType.SURE_START_POLICY, baseline, Input(FeatureType.SURE_START_POLICY, "Enable"));

                // A null collection is refused before anything is deployed.
                Assert.Equal(MIKResult.INVALID_COLLECTION_POOL, core.DeployPolicy(baseline, null));
                // The result is checked further down because it depends on the runtime.
                MIKResult result = core.DeployPolicy(baseline, collectionId);

                IResultObject compliance = Query(connection, "SELECT * FROM SMS_SCI_ClientComp WHERE ClientComponentName = 'Configuration Management Agent' AND FileType = 1").Single();
                // Deployment sets the compliance agent's ScriptExecutionTimeout to 600 on its
                // FileType 1 record.
                Assert.Equal(600, compliance.EmbeddedProperties["ScriptExecutionTimeout"]["Value"].IntegerValue);
                // All four agent records, both file types of both agents, must now have Flags "1".
                Assert.All(Query(connection, agents), agent => Assert.Equal("1", agent["Flags"].StringValue));
                var settingsIds = Query(connection, "SELECT * FROM SMS_ClientSettingsAssignment WHERE CollectionID = '" + collectionId + "'").Select(a => a["ClientSettingsID"].IntegerValue);
                var deployedSettings = Query(connection, "SELECT * FROM SMS_ClientSettings").Where(s => settingsIds.Contains(s["SettingsID"].IntegerValue)).Select(s => s["Name"].StringValue);
                // Sorted before comparing because the assignment order is not checked; exactly
                // these two client settings must be assigned to the collection.
                Assert.Equal(new[] { "IXVEVO Sure Start Audit Log", "MIK CI Deployment" }, deployedSettings.OrderBy(n => n));

                List<IResultObject> assignments = Query(connection, "SELECT * FROM SMS_BaselineAssignment");
                // Type.GetType returns non-null for this name only when running on Mono.
                if (Type.GetType("Mono.Runtime") != null)
                {
                    // Mono's System.Management leaves ManagementDateTimeConverter.ToDmtfDateTime
                    // unimplemented, and the assignment's start time is written with it.
                    Assert.Equal(MIKResult.FAILED_TO_DEPLOY_POLICY, result);
                    Assert.Empty(assignments);
                    return;
                }
                Assert.Equal(MIKResult.SUCCESS, result);
                Assert.Equal("Lab", assignments.Single()["AssignmentName"].StringValue);
                Assert.Equal(collectionId, assignments.Single()["TargetCollectionID"].StringValue);
                // Deploying a second time still succeeds and leaves a single assignment, so the
                // deployment does not duplicate it.
                Assert.Equal(MIKResult.SUCCESS, core.DeployPolicy(baseline, collectionId));
                Assert.Single(Query(connection, "SELECT * FROM SMS_BaselineAssignment"));
            }
        }

        [Fact]
        public void HardwareInventoryIsImportedOnceThenDeployedAndWithdrawn()
        {
            using (Lab(out WqlConnectionManager connection, out MIKCore core, out BaselineConfigurationItem baseline))
            {
                string collectionId = SdkServer.AddCollection(connection, "Lab machines");

                // Before the import there are no client settings to deploy, hence this failure.
                Assert.Equal(MIKResult.FAILED_TO_DEPLOY_CUSTOM_CLIENT_SETTINGS, core.DeployHardwareInventory(HardwareInventoryFeatureType.WORK_WISE_PLUGIN_LOG, collectionId));
                Assert.Equal(MIKResult.SUCCESS, core.CreateHardwareInventory(HardwareInventoryFeatureType.WORK_WISE_PLUGIN_LOG));
                // A second import also succeeds; the single report below shows it did not add a
                // new one.
                Assert.Equal(MIKResult.SUCCESS, core.CreateHardwareInventory(HardwareInventoryFeatureType.WORK_WISE_PLUGIN_LOG));
                // Single works because the site holds only its default report, so the import's MOF
                // class is expected in that report.
                Assert.Contains("class HP_WorkWisePluginLogEntry", Query(connection, "SELECT * FROM SMS_InventoryReport").Single()["MofBuffer"].StringValue);
                IResultObject settings = Query(connection, "SELECT * FROM SMS_ClientSettings WHERE Name = 'IXVEVO Work Wise Plugin Log'").Single();
                // The new client settings point to the site's default hardware inventory report
                // ID.
                Assert.Equal("{00000000-0000-0000-0000-000000000001}", settings.GetArrayItems("AgentConfigurations").Single()["InventoryReportID"].StringValue);

                Assert.Equal(MIKResult.SUCCESS, core.DeployHardwareInventory(HardwareInventoryFeatureType.WORK_WISE_PLUGIN_LOG, new List<string> { collectionId }));
                Assert.Equal(settings["SettingsID"].IntegerValue, Query(connection, "SELECT * FROM SMS_ClientSettingsAssignment WHERE CollectionID = '" + collectionId + "'").Single()["ClientSettingsID"].IntegerValue);
                // Passing false withdraws the deployment, and no client settings assignment may
                // remain afterwards.
                Assert.Equal(MIKResult.SUCCESS, core.DeployHardwareInventory(HardwareInventoryFeatureType.WORK_WISE_PLUGIN_LOG, collectionId, false));
                Assert.Empty(Query(connection, "SELECT * FROM SMS_ClientSettingsAssignment"));
            }
        }

        [Fact]
        public void PolicyJobsReportWhatIsMissing()
        {
            using (Lab(out WqlConnectionManager connection, out MIKCore core, out BaselineConfigurationItem baseline))
            {
                Dictionary<string, object> input = Input(FeatureType.POWER_MGMT_POLICY, "Enable");

                // RECIPE_POLICY is refused as a feature type before anything is stored.
                Assert.Equal(MIKResult.INVALID_FEATURE_TYPE, core.CreatePolicy(FeatureType.RECIPE_POLICY, baseline, input));
                // No Power Management policy exists yet, so retrieval fails and the out dictionary
                // is set to null.
                Assert.Equal(MIKResult.FAILED_TO_RETRIEVE_POLICY, core.RetrievePluginProperties(FeatureType.POWER_MGMT_POLICY, baseline, out Dictionary<string, object> retrieved));
                Assert.Null(retrieved);
                // Modify and clone both need the stored policy first, so they fail with the same
                // retrieval result.
                Assert.Equal(MIKResult.FAILED_TO_RETRIEVE_POLICY, core.ModifyPolicy(FeatureType.POWER_MGMT_POLICY, baseline, input));
                Assert.Equal(MIKResult.FAILED_TO_RETRIEVE_POLICY, core.ClonePolicy(FeatureType.POWER_MGMT_POLICY, baseline));
                // The ID is built from the real authoring scope, but no baseline "Gone" was ever
                // created, so the create must fail.
                var unknown = new ConfigurationBaselineProperties { Name = "Gone", UniqueID = baseline.AuthoringScopeId + "/Baseline_Gone" };
                Assert.Equal(MIKResult.FAILED_TO_CREATE_POLICY, core.CreatePolicy(FeatureType.POWER_MGMT_POLICY, unknown, input));
                // The signed features need the site's signing certificate, which this site has not stored.
                foreach (FeatureType signed in new[] { FeatureType.HEP_POLICY, FeatureType.P21_PROVISION_POLICY, FeatureType.PLATFORM_RECOVERY_POLICY })
                {
                    Assert.Equal(MIKResult.FAILED_TO_RETRIEVE_CERTIFICATE, core.CreatePolicy(signed, baseline, Input(signed, "Enable")));
                }
                // Only the baseline remains, so none of the failed jobs left an item behind.
                Assert.Single(Query(connection, "SELECT * FROM SMS_ConfigurationItem"));
            }
        }

        /// <summary>A plugin that only names its script templates, as the feature plugins do.</summary>
        private sealed class TemplatePlugin : MIKPlugin
        {
            /// <summary>
            /// Returns success without filling any settings, so the plugin only supplies its
            /// template name to the generator.
            /// </summary>
            public override ReturnType InitializeCISettingsDictionary(Dictionary<string, object> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "") => ReturnType.SUCCESS;

            public override void FillProviderInfo()
            {
            }
        }

        [Fact]
        public void TemplateAskingForMoreValuesThanTheGeneratorPassesGivesNoScript()
        {
            // The template is named by its full resource name in the SDK core assembly.
            var plugin = new TemplatePlugin { sTemplateResourceNameDiscoveryScript = "IXVEVO.Server.MIK.SDKCore.Scripts.Templates.SureView-Discovery.ps1" };
            var generator = new PSGenerator(plugin);
            generator.InitializePSGenerator();
            var provider = new ProviderInfo(@"root\IXVEVO\InstrumentedServices\v1", "HP_SureView", "put");

            // With a template that fits, the discovery content holds the provider class given in
            // ProviderInfo.
            Assert.Contains("HP_SureView", generator.GeneratePSDiscoveryContent(FeatureType.SURE_VIEW_POLICY, "Lab - Sure View", provider, "Privacy", "Enable", "<siam/>"));
            // This template reads {9}; discovery passes seven values.
            plugin.sTemplateResourceNameDiscoveryScript = "IXVEVO.Server.MIK.SDKCore.Scripts.Templates.DeviceGuard-Remediation.ps1";
            // The generator is expected to read the template name from the plugin at each call, so
            // the template set after initialisation is used, and to return null rather than throw.
            Assert.Null(generator.GeneratePSDiscoveryContent(FeatureType.SURE_VIEW_POLICY, "Lab - Sure View", provider, "Privacy", "Enable", "<siam/>"));
        }
    }
}
