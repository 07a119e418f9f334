/*
 * Modifies the configuration item linked to an existing configuration baseline for one feature
 * type. The caller's plugin properties are cloned, the baseline's configuration item info is
 * resolved, and the current CI settings are read for a stored PolicyGUID and PolicyVersion. The
 * feature's plugin is then initialized from the cloned properties and those two values, and
 * everything is passed to MIKCI.ModifyPolicy. A successful modify is followed by a retrigger of
 * the hardware inventory deployment for the baseline. Failures before the modify log and return
 * their own MIKResult, while exceptions raised during the modify step become
 * FAILED_TO_MODIFY_POLICY.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections;   // Required for using ArrayList
using System.Management;
using System.Dynamic;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using IXVEVO.Server.MIK.SDK;
using IXVEVO.Server.MIK.Common;



#endregion


namespace IXVEVO.Server.MIK.SDKCore
{
    #region SCCM Settings


    public partial class MIKCore
    {
        /// <summary>
        /// Returns SUCCESS only when every step succeeds, otherwise the result code of the first
        /// step that failed.
        /// </summary>
        private MIKResult ModifyPolicyInternalCall(FeatureType featureType, dynamic configurationBaseline, Dictionary<string, object> receivedPluginPropertiesDictionary)
        {
            log.Info(string.Format("Processing the modify plugin request for feature {0}", featureType.ToString()));
            // Every later step uses this cloned dictionary rather than
            // receivedPluginPropertiesDictionary.
            Dictionary<string, object> pluginPropertiesDictionary = Utils.CloneDictionary(receivedPluginPropertiesDictionary);
            ConfigurationItemInfo configurationItemInfo;
            MIKResult result = GetConfigurationItemInfoFromBaseline(featureType, configurationBaseline, out configurationItemInfo);
            if (result != MIKResult.SUCCESS)
            {
                return result;
            }
            var curlogger = log;
            log.Info("Plugin Properties =");
            foreach (KeyValuePair<string, object> kvp in pluginPropertiesDictionary)
            {
                curlogger.Info(string.Format("\t{0} => {1}", kvp.Key, kvp.Value));
            }


            Dictionary<string, object> ciSettingsDictionary;
            // Empty strings stand for a value that is absent from the stored CI settings, and the
            // branch at the plugin initialization depends on that.
            string sPolicyGUID = "";
            string sPolicyVersion = "";
            result = RetrievePluginProperties(featureType, configurationBaseline, out ciSettingsDictionary, false);

            if (result != MIKResult.SUCCESS)
            {
                return result;
            }
            if (ciSettingsDictionary.ContainsKey("PolicyGUID"))
            {
                // The casts assume these stored settings are strings.
                sPolicyGUID = (string)ciSettingsDictionary["PolicyGUID"];
            }

            if (ciSettingsDictionary.ContainsKey("PolicyVersion"))
            {
                sPolicyVersion = (string)ciSettingsDictionary["PolicyVersion"];
            }


            string sPluginName = null;
            string sPluginDescription = null;

            MIKPlugin mIKPlugin = (MIKPlugin)MIKPluginFactory.GetPlugin(mikSCCM, featureType, configurationBaseline.Name);
            if (mIKPlugin == null)
            {
                log.Error(string.Format("Unable to instantiate plugin class for feature type \"{0}\"", featureType.ToString()));
                return MIKResult.INVALID_FEATURE_TYPE;
            }

            // The stored identity is passed only when both values were found; if either is
            // missing, both are passed as empty. For example, a GUID with no version gives "" and
            // "".
            if (sPolicyGUID != "" && sPolicyVersion != "")
            {
                if (ReturnType.FAILURE == mIKPlugin.InitializeCISettingsDictionary(pluginPropertiesDictionary, sPolicyGUID, sPolicyVersion))
                {
                    log.Error("Unable to initialize CISettingsDictionary");
                    return MIKResult.FAILED_TO_CREATE_POLICY;
                }
            }
            else
            {
                if (ReturnType.FAILURE == mIKPlugin.InitializeCISettingsDictionary(pluginPropertiesDictionary, "", ""))
                {
                    log.Error("Unable to initialize CISettingsDictionary");
                    return MIKResult.FAILED_TO_CREATE_POLICY;
                }
            }
            // These names are read after initialization and are used only in log messages.
            sPluginName = mIKPlugin.sPluginName;
            sPluginDescription = mIKPlugin.sPluginDescription;

            try
            {                
                MIKCI ciObj = new MIKCI(mikSCCM);
                if (ciObj == null)
                {
                    log.Error("Unable to create MIKCI Object");
                    return MIKResult.FAILED;
                }                

                // The plugin initialized above is passed along with the cloned properties.
                result = ciObj.ModifyPolicy(configurationBaseline, configurationItemInfo, pluginPropertiesDictionary, mIKPlugin);
                if (result != MIKResult.SUCCESS)
                {
                    log.Error(string.Format("Failed to modify the Configuration Item \"{0}\" which is linked to Configuration Baseline \"{1}\"", sPluginName, configurationBaseline.Name));
                    return result;
                }
                // The retrigger runs only after a successful modify, and its outcome is not
                // checked here.
                RetriggerHardwareInventoryDeployment(configurationBaseline);
                log.Info(string.Format("Successfully modified the Configuration Item \"{0}\" which is linked to Configuration Baseline \"{1}\"", sPluginName, configurationBaseline.Name));
            }
            catch (Exception ex)
            {
                // sPluginName is still null here if the MIKCI constructor threw.
                log.Error(string.Format("Failed to modify the Configuration Item \"{0}\" which is linked to Configuration Baseline \"{1}\"", sPluginName, configurationBaseline.Name), ex);
                return MIKResult.FAILED_TO_MODIFY_POLICY;
            }
            return MIKResult.SUCCESS;
        }
    }
  
    #endregion
}
