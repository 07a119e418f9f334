/*
 * Creates a policy (configuration item) for a feature and links it to a configuration baseline,
 * reporting handled failures as MIKResult codes. The baseline may be a plain name string or a
 * BaselineConfigurationItem or ConfigurationBaselineProperties object, whose Name is used. The
 * method resolves the name, creates the feature's hardware inventory entries, gets a plugin from
 * MIKPluginFactory and fills its CI settings from the properties. It then passes the plugin to
 * MIKCI.CreatePolicy.
 */
using AdminUI.AppManFoundation;
using IXVEVO.Server.MIK.Common;
using System;
using System.Collections.Generic;
using System.Security;

namespace IXVEVO.Server.MIK.SDKCore
{ 
    public partial class MIKCore
    {

        private MIKResult CreatePolicyInternalCall(FeatureType featureType, dynamic configurationBaseline, Dictionary<string, dynamic> receivedPluginPropertiesDictionary) 
        {
            log.Info(string.Format("Processing the create plugin request for feature {0}", featureType.ToString()));

            // Everything below, including the plugin initialization, uses only this copy, never
            // the received dictionary.
            Dictionary<string, dynamic> pluginPropertiesDictionary = Utils.CloneDictionary(receivedPluginPropertiesDictionary);
            var baselineName = "";
            var objType = configurationBaseline.GetType();
            log.Info(string.Format("Processing the plugin request for feature {0}", featureType.ToString()));
            // The match is on the short type name only, so any other type, such as an int, takes
            // the else branch and returns INVALID_BASELINE_NAME before anything is created.
            if (objType.Name.Equals("String"))
            {
                baselineName = configurationBaseline;
                log.Info(string.Format("Configuration Baseline Name = {0}", configurationBaseline));
            }
            else if (objType.Name.Equals("BaselineConfigurationItem"))
            {
                baselineName = configurationBaseline.Name;
                log.Info(string.Format("Configuration Baseline Name = {0}", configurationBaseline.Name));
            }
            else if (objType.Name.Equals("ConfigurationBaselineProperties"))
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
            foreach (KeyValuePair<string, dynamic> KeyValue in pluginPropertiesDictionary) { log.Info(string.Format("\t{0} => {1}", KeyValue.Key, KeyValue.Value)); }

            // Hardware inventory entries are created before the plugin is looked up, so they are
            // already created even if a later step returns a failure code.
            List<HardwareInventoryFeatureType> hardwareInventoryFeatureTypes = MIKSDKGlobals.GetHardwareInventoryFeatureType(featureType);

            foreach (HardwareInventoryFeatureType hardwareInventoryFeatureType in hardwareInventoryFeatureTypes)
            {
                CreateHardwareInventory(hardwareInventoryFeatureType, true);
            }

            string sPluginName = null;
            string sPluginDescription = null;
            MIKResult result = MIKResult.SUCCESS;

            // The factory gets only the resolved name string, whatever form the caller gave the
            // baseline in.
            MIKPlugin plugin = MIKPluginFactory.GetPlugin(mikSCCM, featureType, baselineName);

            if (plugin == null)
            {
                log.Error(String.Format("Unable to instantiate plugin class for feature type \"{0}\"", featureType.ToString()));
                return MIKResult.INVALID_FEATURE_TYPE;
            }

            try
            {
                // Only MIKCertificateFetchException is caught here; any other exception thrown
                // during initialization is not handled by this method and reaches the caller.
                if (plugin.InitializeCISettingsDictionary(pluginPropertiesDictionary, "",  "") ==
                    IXVEVO.Server.MIK.Common.ReturnType.FAILED)
                {
                    log.Error("Unable to initialize CISettingsDictionary");
                    return MIKResult.FAILED_TO_CREATE_POLICY;
                }
            }
            catch (MIKCertificateFetchException)
            {
                return MIKResult.FAILED_TO_RETRIEVE_CERTIFICATE;
            }

            // The name and description are read after initialization, so a plugin that did not set
            // its name during that step is caught by the null check below.
            sPluginName = plugin.sPluginName;
            sPluginDescription = plugin.sPluginDescription;

            log.Info(string.Format("Configuration Item Name = {0}", sPluginName));

            if (sPluginName == null)
            {
                result = MIKResult.INVALID_POLICY_NAME;
                log.Error(string.Format("Error occurred - {0}", result.ToString()));
                return result;
            }

            try
            {
                MIKCI mikci = new MIKCI(mikSCCM);

                if (mikci == null)
                {
                    log.Error("Unable to create MIKCI Object");
                    return MIKResult.FAILED;
                }
                else
                {
                    // Receives the original dynamic baseline object rather than baselineName, so
                    // CreatePolicy sees the same string or object the caller passed.
                    result = mikci.CreatePolicy(configurationBaseline, sPluginName, plugin);
                    if (result != MIKResult.SUCCESS)
                    {
                        log.Error(string.Format("Failed to create the Configuration Item \"{0}\" and link it to Configuration Baseline \"{1}\"", sPluginName, baselineName ));
                        return result;
                    }
                    else
                    {
                        // Retrigger Hardware Inventory so that the Software String has been updated.
                        // A baseline given by name is new and has no assignments to redeploy to.
                        if (!(configurationBaseline is string))
                            RetriggerHardwareInventoryDeployment(configurationBaseline);

                        log.Info(string.Format("Successfully stored the Configuration Item \"{0}\" and linked it to Configuration Baseline \"{1}\"", sPluginName, baselineName));
                    }
                }
            }
            catch (Exception execption)
            {
                // Any exception thrown after the null check returns FAILED_TO_CREATE_POLICY. This
                // includes one from the inventory retrigger, thrown after CreatePolicy has already
                // succeeded.
                log.Error(string.Format("Failed to create the Configuration Item \"{0}\" and link it to Configuration Baseline \"{1}\"", sPluginName, baselineName), execption);
                return MIKResult.FAILED_TO_CREATE_POLICY;
            }

            return MIKResult.SUCCESS;
        }
    }
}
