using System;
using System.Collections.Generic;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using IXVEVO.Server.MIK.SDK.Plugins;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// The recipe members of the older SDK's MIKCore (007 MIKCore.cs and MIKCore.10.cs), carried
    /// verbatim so that the recipe callers reach them on the one MIKCore.
    /// </summary>
    public partial class MIKCore
    {
        public RecipePlugin recipePlugin;

        /// <summary>
        /// This Method will retrieve the Configuration Baseline from the SCCM Server
        /// given the name of the configuration baseline.
        /// </summary>
        /// <param name="configurationBaselineName">You will need to pass the ConfigurationBaselineName which you need to retrieve.</param>
        /// <returns>BaselineConfigurationItem of the configurationBaselineName passed.</returns>
        public BaselineConfigurationItem GetSpecificConfigurationBaseline(String configurationBaselineName)
        {
            if (String.IsNullOrEmpty(configurationBaselineName))
                return null;

            // The existence check runs before the full scan, so an unknown name returns null
            // without fetching every baseline.
            if (!CheckIfConfigurationBaselineExists(configurationBaselineName))
                return null;

            BaselineConfigurationItem configurationBaseline = null;
            List<BaselineConfigurationItem> configurationBaselines = GetAllConfigurationBaselines();
            foreach (BaselineConfigurationItem baselineConfigurationItem in configurationBaselines)
            {
                // The first baseline whose name matches exactly wins, and any later duplicates are
                // ignored.
                if (baselineConfigurationItem.Name.Equals(configurationBaselineName))
                {
                    configurationBaseline = baselineConfigurationItem;
                    break;
                }
            }

            return configurationBaseline;
        }

        /// <summary>
        /// this api is used for recipe policy creation . This function creates configuration items and configuration baseline for the recipe
        /// </summary>
        /// <param name="ConfigurationBaseline">properties of the baseline</param>
        /// <param name="recipeName">name of the recipe</param>
        /// <param name="DiscoveryScriptPath">path to discovery script</param>
        /// <param name="RemediationScriptPath">path to remediation script</param>
        /// <param name="ProviderInfo">a dictionary of provider info </param>
        /// <param name="pluginPropertiesDictionarys">dictionary containing the plugin info</param>
        /// <returns>MIKResult</returns>
        public MIKResult CreateRecipePolicy(ConfigurationBaselineProperties ConfigurationBaseline, string recipeName, string DiscoveryScriptPath, string RemediationScriptPath, Dictionary<string, string> ProviderInfo, Dictionary<string, object> pluginPropertiesDictionarys)
        {
            try
            {
                string configurationBaselineName = ConfigurationBaseline.Name;
                string psBiosStr = "";
                // The "withPassword" key must be present, or the indexer throws
                // KeyNotFoundException. That exception is caught below and reported as
                // FAILED_TO_CREATE_POLICY. A null or empty value skips encoding and leaves the
                // entry as it is.
                if (!string.IsNullOrEmpty((string)pluginPropertiesDictionarys["withPassword"]))
                {
                    string strWithPassword = (string)pluginPropertiesDictionarys["withPassword"];
                    CreateBiosPassword(strWithPassword, ref psBiosStr);
                    // The caller's dictionary is changed in place, so after this call it holds the
                    // encoded string rather than the plain password.
                    pluginPropertiesDictionarys["withPassword"] = psBiosStr;
                }

                // The password must be encoded before the plugin is built, because the plugin
                // receives this dictionary.
                recipePlugin = new IXVEVO.Server.MIK.SDK.Plugins.RecipePlugin(this.mikSCCM, configurationBaselineName, recipeName, DiscoveryScriptPath, RemediationScriptPath, ProviderInfo, pluginPropertiesDictionarys);

                // The item name is set from the same baseline and recipe names that
                // GetSpecificConfigurationBaselines compares against.
                recipePlugin.SetConfigurationItemName(configurationBaselineName, recipeName);
                recipePlugin.SetRecipeType(recipeName);

                return CreateRecipePolicyInternalCall(ConfigurationBaseline, recipePlugin);
            }
            catch (Exception e)
            {
                log.Error(e.Message);

                return MIKResult.FAILED_TO_CREATE_POLICY;
            }
        }
    }
}
