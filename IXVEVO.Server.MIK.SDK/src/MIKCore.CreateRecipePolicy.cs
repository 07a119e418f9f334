using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

using Microsoft.Win32;
using Microsoft.ConfigurationManagement.AdminConsole;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Rules;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Expressions;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Operators;

using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.ApplicationManagement.Serialization;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.ConfigurationManagement.CIProvider;
using Microsoft.ConfigurationManagement.CM.CIProvider;
using Microsoft.ConfigurationManagement.CM.DesiredConfigurationManagement;
using IXVEVO.Server.MIK.SDK.Plugins;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.Common;

namespace IXVEVO.Server.MIK.SDKCore
{
    public partial class MIKCore
    {
        /// <summary>
        /// this method creates a recipe Configuration item & deployment. 
        /// </summary>
        /// <param name="ConfigurationBaseline">Baseline object to hold configuration item & deployment objects</param>
        /// <param name="recipeName">recipe name from the MIK overview e.g. 'Set Rule E6.01.xml'</param>
        /// <param name="DiscoveryScriptPath">Run time discovery script path which will be bundled with configuration item</param>
        /// <param name="RemediationScriptPath">Run time remediation script path which will be bundled with configuration item</param>
        /// <param name="ProviderInfo">recipe provider information object i.e. name/ID/IXVEVO/version </param>
        /// <param name="pluginPropertiesDictionarys">recipe plugin properties read from recipreSettings.txt in MIK repository</param>
        /// <returns>returns policies created for recipe or not</returns>
        public MIKResult CreateRecipePolicy(BaselineConfigurationItem ConfigurationBaseline,
                                     string recipeName,
                                     string DiscoveryScriptPath,
                                     string RemediationScriptPath,
                                     Dictionary<string, string> ProviderInfo,
                                    Dictionary<string, object> pluginPropertiesDictionarys)
        {
            // Every exception, including a missing "withPassword" key or a non-string value in it,
            // is caught below and reported as FAILED_TO_CREATE_POLICY.
            try
            {
                // The baseline name is used as the configuration item name, so each recipe item is
                // named after the baseline that holds it.
                string cConfigurationItemName = ConfigurationBaseline.Name;
                string hashedPWD = "";
                // An empty or null password leaves the dictionary untouched and the recipe is
                // built without a converted password.
                if (string.IsNullOrEmpty((string)pluginPropertiesDictionarys["withPassword"]) == false)
                {
                    string withPwd = (string)pluginPropertiesDictionarys["withPassword"];
                    CreateBiosPassword(withPwd, ref hashedPWD);
                    // The plain password is overwritten in the caller's dictionary, so the plugin
                    // only ever receives the converted form; the caller sees the change too.
                    pluginPropertiesDictionarys["withPassword"] = hashedPWD;
                }
                // The plugin is stored in the recipePlugin field, replacing any earlier one, so
                // calls on the same MIKCore are not independent.
                recipePlugin = new RecipePlugin(mikSCCM, cConfigurationItemName, recipeName,
                                                DiscoveryScriptPath, RemediationScriptPath,
                                                ProviderInfo, pluginPropertiesDictionarys);
                // The name and recipe type are set after construction and before the internal
                // call, which builds the policy from this plugin state.
                recipePlugin.SetConfigurationItemName(cConfigurationItemName, recipeName);
                recipePlugin.SetRecipeType(recipeName);
                return CreateRecipePolicyInternalCall(ConfigurationBaseline, recipePlugin);
            }
            catch (Exception ex1)
            {
                log.Error(ex1.Message, "CreateRecipePolicy");
                return MIKResult.FAILED_TO_CREATE_POLICY;
            }
        }
    }
}
