using System;
using System.Collections.Generic;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.ConfigurationManagement.AdminConsole.AppManFoundation;
using Microsoft.ConfigurationManagement.AdminConsole.DcmObjectWrapper;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ApplicationManagement.MsiInstaller;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.Common;

namespace IXVEVO.Server.MIK.SDK
{
    public partial class MIKCore
    {
        // Calls the plugin class library that corresponds with the type of feature (FeatureType enum) (such as BIOS) that
        // user sent to the server and retrieves the plugin's properties as a dictionary (key-value pair) and goes through 
        // each key to extract value from received plugin dictionary
        // The extracted values are verified not to be empty and once the verification is completed, the Configuration Item will be modified
        private MIKResult ModifyPolicyInternalCall(FeatureType featureType, dynamic configurationBaseline, Dictionary<string, object> receivedPluginPropertiesDictionary)
        {
            log.Info(string.Format("Processing the modify plugin request for feature {0}", featureType.ToString()));

            // The plugin and MIKCI receive this copy, so whatever they add or change never reaches
            // the caller's dictionary.
            Dictionary<string, object> receivedPluginPropertiesDictionaryCopy = Utils.CloneDictionary(receivedPluginPropertiesDictionary);

            // Get the Configuration Item Info that corresponds to the Configuration Baseline info
            ConfigurationItemInfo configurationItemInfo;
            // Runs before anything else reads the baseline, so a baseline with no matching
            // Configuration Item stops the request with that lookup's own result code.
            MIKResult retMikResult = GetConfigurationItemInfoFromBaseline(featureType, configurationBaseline, out configurationItemInfo);
            if (retMikResult != MIKResult.SUCCESS)
                return retMikResult;

            log.Info("Plugin Properties =");
            foreach (KeyValuePair<string, object> kvp in receivedPluginPropertiesDictionaryCopy)
            {
                log.Info(string.Format("\t{0} => {1}", kvp.Key, kvp.Value));
            }

            string policyGUID = "";
            string policyVersion = "";
            Dictionary<string, object> pluginPropertiesAfterUpdatedDictionary;
            // Reads the properties currently stored for the baseline; only PolicyGUID and
            // PolicyVersion are taken from them, so the existing policy identity is kept when the
            // plugin is reinitialised.
            retMikResult = RetrievePluginProperties(featureType, configurationBaseline, out pluginPropertiesAfterUpdatedDictionary, false);
            if (retMikResult != MIKResult.SUCCESS)
                return retMikResult;

            if (pluginPropertiesAfterUpdatedDictionary.ContainsKey("PolicyGUID")) policyGUID = (string)pluginPropertiesAfterUpdatedDictionary["PolicyGUID"];
            if (pluginPropertiesAfterUpdatedDictionary.ContainsKey("PolicyVersion")) policyVersion = (string)pluginPropertiesAfterUpdatedDictionary["PolicyVersion"];
            // Get the plugin and validate whether each properties can be applied or not
            string pluginName = null; // A MIKPlugin implements this property
            // The baseline name is passed along with the feature type; a null result means no
            // plugin class matches this feature type.
            MIKPlugin plugin = (MIKPlugin)MIKPluginFactory.GetPlugin(mikSCCM, featureType, configurationBaseline.Name);
            if (plugin == null)
            {
                log.Error(string.Format("Unable to instantiate plugin class for feature type \"{0}\"", featureType.ToString()));
                return MIKResult.INVALID_FEATURE_TYPE;
            }
            // Both values must be present to be passed on; if either one is missing, the plugin
            // gets two empty strings instead of a half identity.
            if (policyGUID != "" && policyVersion != "")
            {
                // Initialisation failure is reported as FAILED_TO_CREATE_POLICY even on this
                // modify path, and it happens before any change reaches the Configuration Item.
                if (plugin.InitializeCISettingsDictionary(receivedPluginPropertiesDictionaryCopy, policyGUID, policyVersion) == ReturnType.FAILED)
                {
                    log.Error("Unable to initialize CISettingsDictionary");
                    return MIKResult.FAILED_TO_CREATE_POLICY;
                }
            }
            else
            {
                if (plugin.InitializeCISettingsDictionary(receivedPluginPropertiesDictionaryCopy, "", "") == ReturnType.FAILED)
                {
                    log.Error("Unable to initialize CISettingsDictionary");
                    return MIKResult.FAILED_TO_CREATE_POLICY;
                }
            }
            pluginName = plugin.sPluginName;
            string pluginDescription = plugin.sPluginDescription;

            // All Configuration Item/Baseline Management activities should occur inside of a Try/Catch block.
            try
            {
                MIKCI mikCI = new MIKCI(this.mikSCCM);
                if (mikCI == null)
                {
                    log.Error("Unable to create MIKCI Object");
                    return MIKResult.FAILED;
                }
                // Receives the initialised plugin, so the settings written to the item are the
                // ones the plugin accepted above.
                retMikResult = mikCI.ModifyPolicy(configurationBaseline, configurationItemInfo, receivedPluginPropertiesDictionaryCopy, plugin);
                if (retMikResult != MIKResult.SUCCESS)
                {
                    log.Error(
                        string.Format(
                            "Failed to modify the Configuration Item \"{0}\" which is linked to Configuration Baseline \"{1}\"",
                            pluginName, configurationBaseline.Name));
                    return retMikResult;
                }

                // Signal client hardware inventory compliance scanning for BIOS.. to detect hardware changes
                RetriggerHardwareInventoryDeployment(configurationBaseline);

                log.Info(string.Format("Successfully modified the Configuration Item \"{0}\" which is linked to Configuration Baseline \"{1}\"", pluginName, configurationBaseline.Name));
            }
            catch (Exception e)
            {
                log.Error(
                    string.Format(
                        "Failed to modify the Configuration Item \"{0}\" which is linked to Configuration Baseline \"{1}\"",
                        pluginName, configurationBaseline.Name), e);
                return MIKResult.FAILED_TO_MODIFY_POLICY;
            }
            return MIKResult.SUCCESS;
        }
    }
}
