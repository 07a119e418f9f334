/*
 * Creates a configuration item from a recipe plugin's settings and links it to a configuration
 * baseline, returning a MIKResult status code. The baseline arrives as a dynamic value, either a
 * plain string or an object typed BaselineConfigurationItem or ConfigurationBaselineProperties;
 * its name is extracted only for log messages. The plugin's properties are copied and used to
 * initialize its settings, then the item name is read from the plugin. Only after those steps
 * succeed does a MIKCI built over mikSCCM create the policy. Each failing step returns early with
 * its own result code.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDK.Plugins;
using System.Management;
using System.Xml.Serialization;
using System.Net.NetworkInformation;

namespace IXVEVO.Server.MIK.SDKCore
{
    public partial class MIKCore
    {
        private MIKResult CreateRecipePolicyInternalCall(dynamic configurationBaseline, RecipePlugin recipePlugin)
        {
            if (recipePlugin == null)
            {
                log.Error(string.Format("Unable to instantiate plugin class for feature type \"{0}\"", FeatureType.RECIPE_POLICY.ToString()));
                return MIKResult.INVALID_FEATURE_TYPE;
            }

            log.Info(string.Format("Processing the create plugin request for {0}", recipePlugin.RecipeName));

            // The cloned dictionary is what gets logged and handed to
            // InitializeCISettingsDictionary, so the work uses a copy rather than the plugin's own
            // RecipeProperties instance.
            Dictionary<string, Object> policyProperties = Utils.CloneDictionary(recipePlugin.RecipeProperties);
            string baselineName = "";

            Type type = configurationBaseline.GetType();
            log.Info(string.Format("Processing the plugin request for {0}", recipePlugin.RecipeName));
            // Matching is on Type.Name, the short name without its namespace, so any type carrying
            // one of these names is accepted. Any other type, such as an int, ends with
            // INVALID_BASELINE_NAME.
            if (type.Name.Equals("String"))
            {
                baselineName = (string)configurationBaseline;
                log.Info(string.Format("Configuration Baseline Name = {0}", configurationBaseline));
            }
            else if (type.Name.Equals("BaselineConfigurationItem"))
            {
                baselineName = configurationBaseline.Name;
                log.Info(string.Format("Configuration Baseline Name = {0}", configurationBaseline.Name));
            }
            else if (type.Name.Equals("ConfigurationBaselineProperties"))
            {
                baselineName = configurationBaseline.Name;
                log.Info(string.Format("Configuration Baseline Name = {0}", configurationBaseline.Name));
            }
            else
            {
                log.Error("Invalid Configuration Baseline passed as a parameter");
                return MIKResult.INVALID_BASELINE_NAME;
            }

            log.Info("Plugin Properties =");
            foreach (KeyValuePair<string, object> pair in policyProperties)
            {
                log.Info(string.Format("\t{0} => {1}", pair.Key, pair.Value));
            }
            string policyName = null;
            MIKResult ret = MIKResult.SUCCESS;
            
            try
            {
                // Both extra arguments are passed as empty strings. Only
                // MIKCertificateFetchException is caught here, and it maps to
                // FAILED_TO_RETRIEVE_CERTIFICATE. Any other exception thrown during initialization
                // propagates to the caller.
                if (recipePlugin.InitializeCISettingsDictionary(policyProperties, "", "") == ReturnType.FAILED)
                {
                    log.Error("Unable to initialize CISettingsDictionary");
                    return MIKResult.FAILED_TO_CREATE_POLICY;
                }
            }
            catch (MIKCertificateFetchException)
            {
                return MIKResult.FAILED_TO_RETRIEVE_CERTIFICATE;
            }

            policyName = recipePlugin.GetConfigurationItemName();
            log.Info(string.Format("Configuration Item Name = {0}", policyName));
            // A null name stops the call before any MIKCI is created, but an empty string is not
            // rejected here.
            if (policyName == null)
            {
                ret = MIKResult.INVALID_POLICY_NAME;
                log.Error(string.Format("Error occurred - {0}", ret.ToString()));
                return ret;
            }

            try
            {
                MIKCI mikci = new MIKCI(mikSCCM);
                if (mikci == null)
                {
                    log.Error("Unable to create MIKCI Object");
                    return MIKResult.FAILED;
                }

                // The original dynamic baseline value is passed on, not the extracted name. A
                // non-SUCCESS result from CreatePolicy is returned to the caller unchanged.
                ret = mikci.CreatePolicy(configurationBaseline, policyName, recipePlugin);
                if (ret != MIKResult.SUCCESS)
                {
                    log.Error(string.Format("Failed to create the Configuration Item \"{0}\" and link it to Configuration Baseline \"{1}\"",
						policyName, baselineName));
                    return ret;
                }
                else
                {
                    log.Info(string.Format("Successfully stored the Configuration Item \"{0}\" and linked it to Configuration Baseline \"{1}\"",
						policyName, baselineName));
                }
            }
            catch (Exception ex)
            {
                // Any exception from constructing MIKCI or from CreatePolicy is logged together
                // with its exception details. It is then reported as FAILED_TO_CREATE_POLICY.
                log.Error(string.Format("Failed to create the Configuration Item \"{0}\" and link it to Configuration Baseline \"{1}\"",
					policyName, baselineName), ex);
                return MIKResult.FAILED_TO_CREATE_POLICY;
            }
            return MIKResult.SUCCESS;
        }
    }
}
