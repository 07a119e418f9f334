using System;
using IXVEVO.Server.MIK.Logger;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Server.MIK.SDK.Plugins;

namespace IXVEVO.Server.MIK.SDK
{
    public partial class MIKCore
    {
        /// <summary>
        /// This method is to get the particular Configuration item from a configuration baseline.
        /// </summary>
        /// <param name="featureType">Pass the feature type which needs to be retireved from the configuration baseline</param>
        /// <param name="configurationBaseline">Pass the configurationbaseline which needs to be inspected ( either Baseline or ConfigurationBaselineProperties can be passed here)</param>
        /// <param name="configurationItemInfo">The reference of the ConfigurtionItemInfo object which has to build by calling this function</param>
        /// <returns>Return the Success or respective failure code</returns>
        private MIKResult GetConfigurationItemInfoFromBaseline(FeatureType featureType, dynamic configurationBaseline, out ConfigurationItemInfo configurationItemInfo)
        {
            configurationItemInfo = null;

            String bistrName = "";

            // The type is checked by its simple class name, because the parameter is dynamic. Any
            // other type, including a null argument, ends the call before the item lookup.
            if (configurationBaseline.GetType().Name.Equals("BaselineConfigurationItem"))
            {
                bistrName = configurationBaseline.Name;
                String strMsg = string.Format("Configuration Baseline Name = {0}", configurationBaseline.Name);
                log.Info(strMsg);
            }
            else if (configurationBaseline.GetType().Name.Equals("ConfigurationBaselineProperties"))
            {
                bistrName = configurationBaseline.Name;
                String strMsg = string.Format("Configuration Baseline Name = {0}", configurationBaseline.Name);
                log.Info(strMsg);
            }
            else
            {
                log.Error("Invalid Configuration Baseline passed as a parameter");
                return MIKResult.INVALID_BASELINE_NAME;
            }

            // The out parameter stays null on every failure path, so callers should test the
            // result code before using it.
            configurationItemInfo = GetSpecificConfigurationItemFromBaseline(featureType, configurationBaseline);

            if (configurationItemInfo == null)
            {
                log.Error(String.Format("Unable to fetch the plugin \"{0}\" from baseline \"{1}\"", featureType.ToString(), bistrName));
                return MIKResult.FAILED_TO_RETRIEVE_POLICY;
            }

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// This method checks whether a Configuration Baseline with the given name exists.
        /// </summary>
        /// <param name="configurationBaselineName">You will need to pass the ConfigurationBaselineName which you need to check.</param>
        /// <returns>true if succeeds else false</returns>
        public Boolean CheckIfConfigurationBaselineExists(String configurationBaselineName)
        {
            MIKCI mikCI = new MIKCI(mikSCCM);
            // A constructor call never yields null, so this branch cannot run. Exceptions from the
            // MIKCI constructor propagate to the caller.
            if (mikCI == null)
            {
                log.Error("Unable to create instance of MIKCI");
                return false;
            }

            return mikCI.CheckIfConfigurationBaselineExists(configurationBaselineName);
        }

        /// <summary>
        /// Returns the BaselineConfigurationItem
        /// </summary>
        /// <param name="configurationBaselineProperties">You will need to pass the properties of the Configuration Baseline which you need to retrieve.</param>
        /// <returns>BaselineConfigurationItem</returns>
        public BaselineConfigurationItem GetConfigurationBaseline(ConfigurationBaselineProperties configurationBaselineProperties)
        {
            // UniqueID is expected in the form "scope/logicalName". An ID without a '/' makes the
            // second index throw IndexOutOfRangeException, and only the first two segments are
            // used.
            string[] strPolicyIds = configurationBaselineProperties.UniqueID.Split('/');
            string authoringScopeID = strPolicyIds[0];
            string logicalName = strPolicyIds[1];

            // Package version 0 is passed for the lookup. The cast throws InvalidCastException if
            // the returned item is not a baseline.
            return (BaselineConfigurationItem)GetConfigurationItem(authoringScopeID, logicalName, 0);
        }


        /// <summary>
        /// Returns the specific ConfigurationItem given by a string ( either plugin name alone or PluginName/BaselineName)
        /// </summary>
        /// <param name="configurationItemName"></param>
        /// <returns>ConfigurationItem</returns>
        public ConfigurationItem GetConfigurationItem(String configurationItemName)
        {
            MIKCI mikCI = new MIKCI(mikSCCM);
            if (mikCI == null)
            {
                log.Error("Unable to create instance of MIKCI");
                return null;
            }

            return mikCI.GetConfigurationItem(configurationItemName);
        }

        /// <summary>
        /// Returns the specific ConfigurationItem given by its authoring scope, logical name and package version
        /// </summary>
        /// <param name="authoringScopeID"></param>
        /// <param name="logicalName"></param>
        /// <param name="packageVersion"></param>
        /// <returns>ConfigurationItem</returns>
        public ConfigurationItem GetConfigurationItem(String authoringScopeID, String logicalName, int packageVersion)
        {
            MIKCI mikCI = new MIKCI(mikSCCM);
            if (mikCI == null)
            {
                log.Error("Unable to create instance of MIKCI");
                return null;
            }

            return mikCI.GetConfigurationItem(authoringScopeID, logicalName, packageVersion);
        }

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
        /// This Method will retrieve the Configuration Baselines from the SCCM Server
        /// which do not yet hold a configuration item named after the baseline suffixed with the recipename.
        /// </summary>
        /// <param name="recipeName">You will need to pass the recipename which you need to retrieve.</param>
        /// <returns>BaselineConfigurationItem list of the matching configuration baselines.</returns>
        public List<BaselineConfigurationItem> GetSpecificConfigurationBaselines(String recipeName)
        {
            List<BaselineConfigurationItem> configurationBaselines = new List<BaselineConfigurationItem>();
            try
            {
                List<BaselineConfigurationItem> ConfigurationBaselines = GetAllConfigurationBaselines();

                if (ConfigurationBaselines == null)
                    return null;

                for (int j = 0; j < ConfigurationBaselines.Count; j++)
                {
                    // A baseline is kept only if it holds no item named exactly "<baseline
                    // name>-<recipe name>". For example, baseline "Win10" with recipe "Bios" looks
                    // for "Win10-Bios". The comparison is ordinal and case-sensitive.
                    String configurationItemName = ConfigurationBaselines[j].Name + "-" + recipeName;
                    List<ConfigurationItemInfo> configurationItemInfos;
                    ConfigurationBaselineInfo ConfigurationBaselineInfo = GetAllConfigurationItemsFromBaseline(ConfigurationBaselines[j]);
                    configurationItemInfos = new List<ConfigurationItemInfo>();
                    foreach (ConfigurationItemInfo configurationItemInfo in ConfigurationBaselineInfo.configurationItemInfoList)
                    {
                        if (configurationItemInfo.configurationItemName.Equals(configurationItemName))
                        {
                            configurationItemInfos.Add(configurationItemInfo);
                        }
                    }
                    if (configurationItemInfos.Count == 0)
                    {
                        configurationBaselines.Add(ConfigurationBaselines[j]);
                    }
                }
                return configurationBaselines;
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                // Any failure while scanning yields null, not a partial list.
                return null;
            }
        }

        /// <summary>
        /// This is an utility function which inserts the timeout value that is passed as a paramter to the DLL
        /// Which in turn is written to the Script.scf file located on the right client.
        /// </summary>
        /// <param name="connection">Connection object</param>
        /// <param name="mikSCCM">MIKSDK Infomration structure</param>
        /// <param name="timeout">Timeout which needs to be set</param>
        /// <returns>Boolean denoting the success or failure of the response</returns>
        public static Boolean AdjustScriptExecutionTimeout(Microsoft.ConfigurationManagement.ManagementProvider.ConnectionManagerBase connection, MIKSCCM mikSCCM, int timeout)
        {
            // Find the Site Code
            String siteCode = mikSCCM.GetSiteServerCode();

            try
            {
                // Backslashes are doubled before quotes are escaped, so the backslash added for a
                // quote is not doubled again. For example, a site code of P'1 becomes P\'1. A null
                // or empty site code goes into the query unchanged.
                String escapedSiteCode = String.IsNullOrEmpty(siteCode) ? siteCode : siteCode.Replace("\\", "\\\\").Replace("'", "\\'");
                String query = string.Format("SELECT * FROM SMS_SCI_ClientComp WHERE ClientComponentName = 'Configuration Management Agent' AND SiteCode = '{0}'", escapedSiteCode);
                WqlQueryResultsObject objFeatures = connection.QueryProcessor.ExecuteQuery(query) as WqlQueryResultsObject;

                const String ScriptTimeoutPropertyName = "ScriptExecutionTimeout";

                // Only the first matching client component is updated, and the method returns from
                // inside the loop. When the query returns no rows, the method falls through and
                // still returns true, even though nothing was written.
                foreach (IResultObject winFeature in objFeatures)
                {
                    if (!mikSCCM.WriteScfEmbeddedProperty(winFeature, ScriptTimeoutPropertyName, timeout, "REG_DWORD", ""))
                        return false;

                    // The property written into the embedded SCF setting is only persisted to the
                    // server by Put(). If this call is skipped, the new timeout is held only in
                    // memory.
                    winFeature.Put();

                    return true;
                }
            }
            catch (MIKInSufficientPrivilegesException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }

            return true;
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
