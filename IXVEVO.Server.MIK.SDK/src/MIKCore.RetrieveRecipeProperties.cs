using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDK.Plugins;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Rules;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using System;
using System.Collections.Generic;
using System.Management;

namespace IXVEVO.Server.MIK.SDKCore
{
	/// <summary>
	/// MIK Core class
	/// </summary>
	public partial class MIKCore
	{
		#region Private methods

		#region Internal common methods as per plugin types

		/// <summary>
		/// Internal common method to retrieve applicable configuration item info object from baseline object as per respective plugin type name
		/// </summary>
		/// <param name="recipePlugin">Recipe plugin</param>
		/// <param name="configurationBaseline">Configuration baseline</param>
		/// <param name="configurationItemInfo">Configuration item info</param>
		/// <returns>Operation status</returns>
		private MIKResult GetConfigurationItemInfoFromBaseline(RecipePlugin recipePlugin, dynamic configurationBaseline, out ConfigurationItemInfo configurationItemInfo)
		{
			// Assigned first so every early return leaves the out parameter defined as null.
			configurationItemInfo = null;

			if (recipePlugin == null)
			{
				log.Error(string.Format("Unable to instantiate plugin class for feature type \"{0}\"", FeatureType.RECIPE_POLICY.ToString()));
				return MIKResult.FAILED_TO_RETRIEVE_POLICY;
			}

			// The baseline arrives as dynamic, so the runtime type name picks the path; only the
			// two SDK types named below are accepted, and anything else fails before any lookup.
			Type enumType = configurationBaseline.GetType();

			string baselineName = "";

			if (enumType.Name.Equals("BaselineConfigurationItem"))
			{
				baselineName = configurationBaseline.Name;

				log.Info(string.Format("Configuration Baseline Name = {0}", configurationBaseline.Name));
			}
			else if (enumType.Name.Equals("ConfigurationBaselineProperties"))
			{
				baselineName = configurationBaseline.Name;

				log.Info(string.Format("Configuration Baseline Name = {0}", configurationBaseline.Name));
			}
			else
			{
				log.Error("Invalid Configuration Baseline passed as a parameter");
				return MIKResult.INVALID_BASELINE_NAME;
			}

			// Because configurationBaseline is dynamic, this call binds at run time to the
			// overload matching its actual type, BaselineConfigurationItem or
			// ConfigurationBaselineProperties; both overloads swallow exceptions and return null.
			configurationItemInfo = GetSpecificConfigurationItemFromBaseline(recipePlugin, configurationBaseline);

			// A null here covers both "no matching item" and an exception inside the lookup, so
			// the log cannot tell them apart; the exception itself was logged by the overload.
			if (configurationItemInfo == null)
			{
				log.Error(string.Format("Unable to fetch the plugin \"{0}\" from baseline \"{1}\"", recipePlugin.GetRecipeType(), baselineName));
				return MIKResult.FAILED_TO_RETRIEVE_POLICY;
			}

			return MIKResult.SUCCESS;
		}

		/// <summary>
		/// Common method to fetch relevant configuration item info object from configuration baseline object as per plugin type name
		/// </summary>
		/// <param name="recipePlugin">Recipe plugin object</param>
		/// <param name="configurationBaseline">Configuration baseline</param>
		/// <returns>Configuration item info object</returns>
		private ConfigurationItemInfo GetSpecificConfigurationItemFromBaseline(RecipePlugin recipePlugin, BaselineConfigurationItem configurationBaseline)
		{
			// Exceptions from the item lookup are logged and turned into null so the caller
			// reports FAILED_TO_RETRIEVE_POLICY instead of propagating.
			try
			{
				return GetSpecificConfigurationItemFromBaselineInternalCall(recipePlugin, configurationBaseline);
			}
			catch (Exception ex)
			{
				log.Error("Exception occurred", ex);
				return null;
			}
		}

		/// <summary>
		/// Common method to fetch relevant configuration item info object from configuration baseline properties object as per plugin type name
		/// </summary>
		/// <param name="recipePlugin">Recipe plugin object</param>
		/// <param name="configurationBaselineProperties">Configuration baseline properties</param>
		/// <returns>Configuration item info object</returns>
		private ConfigurationItemInfo GetSpecificConfigurationItemFromBaseline(RecipePlugin recipePlugin, ConfigurationBaselineProperties configurationBaselineProperties)
		{
			try
			{
				return GetSpecificConfigurationItemFromBaselineInternalCall(recipePlugin, configurationBaselineProperties);
			}
			catch (Exception ex)
			{
				log.Error("Exception occurred", ex);
				return null;
			}
		}

		/// <summary>
		/// Internal common method to fetch relevant configuration item info object from baseline object as per plugin type name
		/// </summary>
		/// <param name="recipePlugin">Recipe plugin object</param>
		/// <param name="configurationBaseline">Configuration baseline</param>
		/// <returns>Configuration item info object</returns>
		private ConfigurationItemInfo GetSpecificConfigurationItemFromBaselineInternalCall(RecipePlugin recipePlugin, dynamic configurationBaseline)
		{
			ConfigurationItemInfo configurationItemInfo = null;

			if (recipePlugin == null)
			{
				log.Error(string.Format("Unable to instantiate plugin class for feature type \"{0}\"", FeatureType.RECIPE_POLICY.ToString()));
				return configurationItemInfo;
			}

			// A constructor call never yields null, so the check below cannot fire; failures would
			// surface as exceptions caught by the callers.
			MIKCI mikCI = new MIKCI(mikSCCM);

			if (mikCI == null)
			{
				log.Error("Unable to create instance of MIKCI");
				return null;
			}

			// The status returned by MIKCI is ignored; only whether configurationItemInfo comes
			// back non-null decides success.
			mikCI.GetSpecificConfigurationItemFromBaseline(recipePlugin, configurationBaseline, out configurationItemInfo);

			return configurationItemInfo;
		}

		/// <summary>
		/// Internal common method to retrieve plugin properties
		/// </summary>
		/// <param name="recipePlugin">Recipe plugin</param>
		/// <param name="configurationBaseline">Configuration baseline</param>
		/// <param name="pluginPropertiesDictionary">Retrieved recipe properties</param>
		/// <param name="removeNonPluginProperties">Remove non plugin properties</param>
		/// <returns>Operation status</returns>
		private MIKResult RetrievePluginPropertiesInternalCall(RecipePlugin recipePlugin, dynamic configurationBaseline, out Dictionary<string, object> pluginPropertiesDictionary, bool removeNonPluginProperties)
		{
			// Left null on every failure path, so callers must check the returned status before
			// using the dictionary.
			pluginPropertiesDictionary = null;

			if (recipePlugin == null)
			{
				log.Error(string.Format("Unable to instantiate plugin class for feature type \"{0}\"", FeatureType.RECIPE_POLICY.ToString()));
				return MIKResult.FAILED_TO_RETRIEVE_POLICY;
			}

			ConfigurationItemInfo configurationItemInfo;

			// Resolves the configuration item first; its status code, such as
			// INVALID_BASELINE_NAME, is passed through unchanged.
			MIKResult mikResult = GetConfigurationItemInfoFromBaseline(recipePlugin, configurationBaseline, out configurationItemInfo);

			if (mikResult != MIKResult.SUCCESS)
			{
				return mikResult;
			}

			MIKCI mikCI = new MIKCI(mikSCCM);

			if (mikCI == null)
			{
				log.Error("Unable to create instance of MIKCI");
				return MIKResult.FAILED;
			}

			// On success the dictionary holds the item's raw properties, which the plugin then
			// reshapes in place.
			mikResult = mikCI.RetrieveConfigurationItemProperties(configurationItemInfo, out pluginPropertiesDictionary);

			if (mikResult != MIKResult.SUCCESS)
			{
				return mikResult;
			}

			// The plugin edits the same dictionary instance returned to the caller, so with
			// removeNonPluginProperties true the caller sees only the plugin's own properties.
			var mikPluginResult = recipePlugin.PackagePluginProperties(pluginPropertiesDictionary, removeNonPluginProperties);

			// Only FAILURE is treated as an error; any other ReturnType counts as success. The
			// dictionary is not cleared, so it may hold partly packaged data even though the
			// status is FAILED_TO_RETRIEVE_POLICY.
			if (mikPluginResult == ReturnType.FAILURE)
			{
				return MIKResult.FAILED_TO_RETRIEVE_POLICY;
			}

			return MIKResult.SUCCESS;
		}

		#endregion Internal common methods as per plugin types

		#endregion Private methods

		#region Public methods

		/// <summary>
		/// Public common method to retrieve plugin properties
		/// </summary>
		/// <param name="recipePlugin">Recipe plugin</param>
		/// <param name="configurationBaseline">Configuration baseline</param>
		/// <param name="retrievedPluginPropertiesDictionary">Retrieved recipe properties</param>
		/// <param name="removeNonPluginProperties">Remove non plugin properties</param>
		/// <returns>Operation status</returns>
		public MIKResult RetrievePluginProperties(RecipePlugin recipePlugin, BaselineConfigurationItem configurationBaseline, out Dictionary<string, object> retrievedPluginPropertiesDictionary, bool removeNonPluginProperties = true)
		{
			try
			{
				// Passing the typed baseline into a dynamic parameter keeps one shared code path
				// for both public overloads.
				return RetrievePluginPropertiesInternalCall(recipePlugin, configurationBaseline, out retrievedPluginPropertiesDictionary, removeNonPluginProperties);
			}
			catch (Exception ex)
			{
				// Out parameters must be assigned on the exception path too; null signals that no
				// properties are available.
				retrievedPluginPropertiesDictionary = null;

				log.Error("Exception occurred", ex);
				return MIKResult.FAILED_TO_RETRIEVE_POLICY;
			}
		}

		/// <summary>
		/// Public common method to retrieve plugin properties
		/// </summary>
		/// <param name="recipePlugin">Recipe plugin</param>
		/// <param name="configurationBaselineProperties">Configuration baseline properties</param>
		/// <param name="retrievedPluginPropertiesDictionary">Retrieved recipe properties</param>
		/// <param name="removeNonPluginProperties">Remove non plugin properties</param>
		/// <returns>Operation status</returns>
		public MIKResult RetrievePluginProperties(RecipePlugin recipePlugin, ConfigurationBaselineProperties configurationBaselineProperties, out Dictionary<string, object> retrievedPluginPropertiesDictionary, bool removeNonPluginProperties = true)
		{
			try
			{
				return RetrievePluginPropertiesInternalCall(recipePlugin, configurationBaselineProperties, out retrievedPluginPropertiesDictionary, removeNonPluginProperties);
			}
			catch (Exception ex)
			{
				retrievedPluginPropertiesDictionary = null;

				log.Error("Exception occurred", ex);
				return MIKResult.FAILED_TO_RETRIEVE_POLICY;
			}
		}

		#endregion Public methods
	}
}
