/*
 * Tests creating and modifying recipe policies on a baseline made first with CreateEmptyBaseline.
 * The templates written in the constructor carry numbered placeholders. The assertions check that
 * a setting's name and value land in its discovery and remediation scripts, and that the setting's
 * rule compares against that value. Each test instance gets its own folder, deleted in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVEVO.Server.MIK.SDKCore;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Xunit;

namespace Security.Tests.Sdk
{
    /// <summary>
    /// Recipe policies through MIKCore as the recipe manager calls them: the recipe's discovery and
    /// remediation script templates become one script setting per recipe property in an item named
    /// "baseline-recipe" that the baseline requires.
    /// </summary>
    public class RecipePolicyTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "recipe-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The provider entries are passed as they stand to CreateRecipePolicy and
        /// ModifyRecipePolicy; the tests do not check how they are used.
        /// </summary>
        private readonly Dictionary<string, string> provider = new Dictionary<string, string>
        {
            ["ProviderNameSpace"] = @"root\Security\Settings",
            ["ProviderClassName"] = "Security_Setting",
            ["ProviderMethod"] = "Put",
            ["ProviderVersion"] = "2.0",
        };

        public RecipePolicyTests()
        {
            Directory.CreateDirectory(folder);
            // In the discovery template, placeholder 4 is the setting name and 5 its value, as the
            // assertion "Get 'Wake On LAN' expecting 'Disable'" shows. In the remediation
            // template, 7 and 8 are the name and value.
            File.WriteAllText(Path.Combine(folder, "discovery.ps1"), "# log {0}, item {1}, {2}:{3}\r\nGet '{4}' expecting '{5}' with {6}");
            File.WriteAllText(Path.Combine(folder, "remediation.ps1"), "# log {0}, item {1}, {2}:{3}.{4}\r\nRead {5}\r\nPut {6}\r\nSet '{7}' = '{8}'");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string Script(string name) => Path.Combine(folder, name);

        [Fact]
        public void RecipeItemIsCreatedInItsBaselineAndModified()
        {
            WqlConnectionManager connection = SdkServer.Connect();
            MIKCore core = SdkServer.Core(connection);
            core.CreateEmptyBaseline("Hardening", out _);
            BaselineConfigurationItem baseline = core.GetSpecificConfigurationBaseline("Hardening");

            // A withPassword entry with an empty value is sent alongside the setting; the second
            // test shows that creation fails without it.
            var settings = new Dictionary<string, object> { ["withPassword"] = "", ["Wake On LAN"] = "Disable" };
            Assert.Equal(MIKResult.SUCCESS, core.CreateRecipePolicy(baseline, "Lock", Script("discovery.ps1"), Script("remediation.ps1"), provider, settings));

            ConfigurationItem item = core.GetConfigurationItem("Hardening-Lock");
            // The baseline is read back from the server, and its required items must include the
            // new item's logical name.
            Assert.Contains(core.GetSpecificConfigurationBaseline("Hardening").RequiredItems, r => r.LogicalName == item.LogicalName);
            ScriptSetting wakeOnLan = item.Settings.ChildSimpleSettings.OfType<ScriptSetting>().Single(s => s.Name == "Wake On LAN");
            Assert.Contains("Get 'Wake On LAN' expecting 'Disable'", wakeOnLan.DiscoveryScript.Script);
            Assert.Contains("Set 'Wake On LAN' = 'Disable'", wakeOnLan.RemediationScript.Script);
            // The rule named after the setting compares against the constant Disable.
            Assert.Equal("Disable", ((ConstantValue)item.Rules.Single(r => r.Name.Contains("Wake On LAN")).SecondOperand).Value);

            settings = new Dictionary<string, object> { ["withPassword"] = "", ["Wake On LAN"] = "Enable" };
            // The baseline is looked up again by name and UniqueID before the modify call.
            BaselineConfigurationItem edited = core.GetConfigurationBaseline(new ConfigurationBaselineProperties { Name = "Hardening", UniqueID = baseline.UniqueID });
            Assert.Equal(MIKResult.SUCCESS, core.ModifyRecipePolicy(edited, "Lock", Script("discovery.ps1"), Script("remediation.ps1"), provider, settings));
            item = core.GetConfigurationItem("Hardening-Lock");
            // After the change, the same item's rule holds Enable instead of Disable.
            Assert.Equal("Enable", ((ConstantValue)item.Rules.Single(r => r.Name.Contains("Wake On LAN")).SecondOperand).Value);
        }

        [Fact]
        public void MissingScriptsAndMissingPasswordEntryAreRefused()
        {
            WqlConnectionManager connection = SdkServer.Connect();
            MIKCore core = SdkServer.Core(connection);
            core.CreateEmptyBaseline("Hardening", out BaselineConfigurationItem baseline);

            var settings = new Dictionary<string, object> { ["withPassword"] = "", ["Wake On LAN"] = "Disable" };
            // A missing discovery script gives FAILED_TO_CREATE_POLICY.
            Assert.Equal(MIKResult.FAILED_TO_CREATE_POLICY, core.CreateRecipePolicy(baseline, "Lock", Script("missing.ps1"), Script("remediation.ps1"), provider, settings));
            // Settings without the withPassword key give the same failure.
            Assert.Equal(MIKResult.FAILED_TO_CREATE_POLICY, core.CreateRecipePolicy(baseline, "Lock", Script("discovery.ps1"), Script("remediation.ps1"), provider, new Dictionary<string, object> { ["Wake On LAN"] = "Disable" }));
            // Neither refused call left an item named Hardening-Lock behind.
            Assert.Null(core.GetConfigurationItem("Hardening-Lock"));
        }
    }
}
