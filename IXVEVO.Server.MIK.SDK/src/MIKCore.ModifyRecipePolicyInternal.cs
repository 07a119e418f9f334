/*
 * Updates the configuration item linked to a configuration baseline for a recipe plugin. The
 * plugin's properties are cloned, the item's info is found in the baseline, and any stored policy
 * GUID and version are read. Those values set up the plugin's settings dictionary, and then
 * MIKCI.ModifyPolicy applies the change. Each step that fails returns its MIKResult code at once,
 * so later steps never run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDK.Plugins;
namespace IXVEVO.Server.MIK.SDKCore;

public partial class MIKCore
{
	private MIKResult ModifyPolicyInternalCall(dynamic configurationBaseline, IXVEVO.Server.MIK.SDK.Plugins.RecipePlugin recipePlugin)
	{
		if (recipePlugin == null)
		{
			MIKCore.log.Error(string.Format("Unable to instantiate plugin class for feature type \"{0}\"", FeatureType.RECIPE_POLICY), "ModifyPolicyInternalCall", "C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCore.cs", 2341);
			return MIKResult.INVALID_FEATURE_TYPE;
		}
		MIKCore.log.Info((object)string.Format("Processing the modify plugin request for feature {0}", recipePlugin.GetRecipeType()), "ModifyPolicyInternalCall", "C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCore.cs", 2345);
		// Stays null when the plugin has no properties, and in that case null is what the later
		// calls receive.
		Dictionary<string, dynamic> dictionary = null;
		if (recipePlugin.RecipeProperties.Count() != 0)
		{
			// Later steps use the result of Utils.CloneDictionary, not RecipeProperties itself.
			dictionary = Utils.CloneDictionary(recipePlugin.RecipeProperties);
		}
		ConfigurationItemInfo configurationItemInfo = default(ConfigurationItemInfo);
		// If the item can't be found in the baseline, the method returns that call's own code
		// unchanged.
		MIKResult val = (MIKResult)GetConfigurationItemInfoFromBaseline(recipePlugin, configurationBaseline, out configurationItemInfo);
		if (val != MIKResult.SUCCESS)
		{
			return val;
		}
		MIKCore.log.Info((object)"Plugin Properties =", "ModifyPolicyInternalCall", "C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCore.cs", 2359);
		// The empty fallback stops foreach from throwing a NullReferenceException when nothing was
		// cloned.
		foreach (KeyValuePair<string, dynamic> item in dictionary ?? new Dictionary<string, dynamic>())
		{
			MIKCore.log.Info(string.Format("\t{0} => {1}", item.Key, item.Value));
		}
		string policyGUID = "";
		string policyVersion = "";
		Dictionary<string, dynamic> storedProperties = default(Dictionary<string, dynamic>);
		// The stored properties supply the GUID and version of a policy that already exists.
		val = (MIKResult)RetrievePluginProperties(recipePlugin, configurationBaseline, out storedProperties, false);
		if (val != MIKResult.SUCCESS)
		{
			return val;
		}
		if (storedProperties.ContainsKey("PolicyGUID"))
		{
			policyGUID = (string)storedProperties["PolicyGUID"];
		}
		if (storedProperties.ContainsKey("PolicyVersion"))
		{
			policyVersion = (string)storedProperties["PolicyVersion"];
		}
		// Both values must be non-empty to pass them on. For example, if a GUID is stored but no
		// version is, the else branch runs and the plugin gets two empty strings.
		if (policyGUID != "" && policyVersion != "")
		{
			if (recipePlugin.InitializeCISettingsDictionary(dictionary, policyGUID, policyVersion) == ReturnType.FAILED)
			{
				MIKCore.log.Error((object)"Unable to initialize CISettingsDictionary", "ModifyPolicyInternalCall", "C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCore.cs", 2388);
				return MIKResult.FAILED_TO_CREATE_POLICY;
			}
		}
		else if (recipePlugin.InitializeCISettingsDictionary(dictionary, "", "") == ReturnType.FAILED)
		{
			MIKCore.log.Error((object)"Unable to initialize CISettingsDictionary", "ModifyPolicyInternalCall", "C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCore.cs", 2396);
			return MIKResult.FAILED_TO_CREATE_POLICY;
		}
		// The name is read before the try block so that the catch handler can log it too.
		string configurationItemName = recipePlugin.GetConfigurationItemName();
		string description = recipePlugin.Description;
		try
		{
			MIKCI obj = new MIKCI(mikSCCM);
			if (obj == null)
			{
				MIKCore.log.Error((object)"Unable to create MIKCI Object", "ModifyPolicyInternalCall", "C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCore.cs", 2409);
				return MIKResult.FAILED;
			}
			// This call receives the same baseline, item info and properties built above.
			val = (MIKResult)obj.ModifyPolicy(configurationBaseline, configurationItemInfo, dictionary, recipePlugin);
			if (val != MIKResult.SUCCESS)
			{
				MIKCore.log.Error(string.Format("Failed to modify the Configuration Item \"{0}\" which is linked to Configuration Baseline \"{1}\"", configurationItemName, configurationBaseline.Name));
				return val;
			}
			MIKCore.log.Info(string.Format("Successfully modified the Configuration Item \"{0}\" which is linked to Configuration Baseline \"{1}\"", configurationItemName, configurationBaseline.Name));
		}
		catch (Exception arg)
		{
			// Any exception is mapped to FAILED_TO_MODIFY_POLICY, while a failure code returned by
			// ModifyPolicy is passed back as it is.
			MIKCore.log.Error(string.Format("Failed to modify the Configuration Item \"{0}\" which is linked to Configuration Baseline \"{1}\"", configurationItemName, configurationBaseline.Name), arg);
			return MIKResult.FAILED_TO_MODIFY_POLICY;
		}
		return MIKResult.SUCCESS;
	}
}
