/*
 * Builds a recipe plugin for a configuration baseline and passes both to ModifyPolicyInternalCall,
 * which produces the result. The baseline can be given as a BaselineConfigurationItem or as
 * ConfigurationBaselineProperties, and both overloads follow the same steps. Each call reads the
 * baseline name, constructs a RecipePlugin from it and the other arguments, and stores it in the
 * shared recipePlugin field, replacing any earlier one. It then sets the plugin's item name and
 * recipe type before delegating. Any exception is logged and returned as FAILED_TO_MODIFY_POLICY
 * instead of being thrown.
 */
using Microsoft.ConfigurationManagement.ApplicationManagement.Serialization;

using System;
using System.Collections.Generic;
using IXVEVO.Server.MIK.Common;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using System.Management;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;

using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using Microsoft.ConfigurationManagement.ApplicationManagement.Extender;
using IXVEVO.Server.MIK.SDK.Plugins;
using IXVEVO.Server.MIK.Logger;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Rules;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Expressions.ComplexConstants;
using com.hp.dfm.biosalias;

namespace IXVEVO.Server.MIK.SDKCore
{
    public partial class MIKCore
    {
		/// <summary>
		/// Overload for a baseline already held as a BaselineConfigurationItem.
		/// </summary>
		public MIKResult ModifyRecipePolicy( BaselineConfigurationItem ConfigurationBaseline,
                string recipeName,
                string DiscoveryScriptPath,
                string RemediationScriptPath,
                Dictionary<string, string> ProviderInfo,
                Dictionary<string, object> pluginPropertiesDictionary)
        {
            try
            {    
                // A null baseline throws a NullReferenceException here, which the catch below
                // turns into FAILED_TO_MODIFY_POLICY.
                string configurationitemName = ConfigurationBaseline.Name;

                recipePlugin = new IXVEVO.Server.MIK.SDK.Plugins.RecipePlugin(mikSCCM, configurationitemName, recipeName, DiscoveryScriptPath,
                    RemediationScriptPath, ProviderInfo, pluginPropertiesDictionary);

                // These setters run before the plugin is passed on, so ModifyPolicyInternalCall
                // receives it fully configured.
                recipePlugin.SetConfigurationItemName(configurationitemName, recipeName);
                recipePlugin.SetRecipeType(recipeName);

                return ModifyPolicyInternalCall(ConfigurationBaseline, recipePlugin);
            }
            catch (Exception e)
            {
                // The catch covers the plugin constructor, both setters and the internal call
                // alike.
                log.Error("Exception occurred", e);
                return MIKResult.FAILED_TO_MODIFY_POLICY;
            }
        }

		/// <summary>
		/// Same steps as the overload above, for a baseline described by
		/// ConfigurationBaselineProperties.
		/// </summary>
		public MIKResult ModifyRecipePolicy(ConfigurationBaselineProperties configurationBaselineProperties,
				string recipeName,
				string DiscoveryScriptPath,
				string RemediationScriptPath,
				Dictionary<string, string> ProviderInfo,
				Dictionary<string, object> pluginPropertiesDictionary)
		{
			try
			{
				string configurationitemName = configurationBaselineProperties.Name;

				recipePlugin = new IXVEVO.Server.MIK.SDK.Plugins.RecipePlugin(mikSCCM, configurationitemName, recipeName, DiscoveryScriptPath,
					RemediationScriptPath, ProviderInfo, pluginPropertiesDictionary);

				recipePlugin.SetConfigurationItemName(configurationitemName, recipeName);
				recipePlugin.SetRecipeType(recipeName);

				return ModifyPolicyInternalCall(configurationBaselineProperties, recipePlugin);
			}
			catch (Exception e)
			{
				log.Error("Exception occurred", e);
				return MIKResult.FAILED_TO_MODIFY_POLICY;
			}
		}
    }
}
