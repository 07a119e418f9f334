/*
 * Creates a configuration item for a feature and links it to a configuration baseline, returning
 * an MIKResult code rather than throwing for the expected failures. The baseline may be given by
 * name or as a baseline object. The method first enables the feature's hardware inventory classes,
 * then gets a plugin for the feature and initializes its settings from a copy of the caller's
 * properties. It then stores the item under the plugin's name through MIKCI.CreatePolicy and, for
 * an existing baseline, redeploys inventory afterwards.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.ConfigurationManagement.ApplicationManagement.MsiInstaller;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using AdminUI.DcmObjectWrapper;
using DcmObjectModel;
using IXVEVO.Server.MIK.Common;
using System.Security.Cryptography;
using MfaPolicyCompilerLib;
using MfaPolicySignerLib;
using System.Xml.Serialization;
using IXVEVO.Server.MIK.Logger;

namespace IXVEVO.Server.MIK.SDK
{
    public partial class MIKCore
    {

        #region private methods

        /// <summary>
        /// This method creates a policy
        /// </summary>
        /// <param name="featureType">Feature Type</param>
        /// <param name="configurationBaseline">This Configuration Baseline can either be the name (string) or it can be a reference to an existing baseline (BaselineConfigurationItem object); this method will internally generate a BaselineConfigurationItem object if needed</param>
        /// <param name="receivedPluginPropertiesDictionary">Plugin Properties</param>
        /// <returns>MIKResult</returns>
        private MIKResult CreatePolicyInternalCall(FeatureType featureType, dynamic configurationBaseline, Dictionary<string, object> receivedPluginPropertiesDictionary)
        {
            log.Info("Processing the create plugin request for feature " + featureType.ToString());
            // The rest of the method reads and passes on the result of CloneDictionary, not the
            // caller's dictionary. Only the clone reaches the plugin.
            Dictionary<string, object> pluginPropertiesDictionary = Utils.CloneDictionary(receivedPluginPropertiesDictionary);
            string configurationBaselineName = "";
            // A null baseline throws here at runtime binding, before any name is resolved or any
            // result code can be returned.
            Type configurationBaselineType = configurationBaseline.GetType();
            log.Info("Processing the plugin request for feature " + featureType.ToString());
            // The type is matched by its simple name only, so a type from any namespace with one
            // of these names is accepted. For example, passing "Baseline A" gives the name
            // "Baseline A". An int reaches the else branch and returns INVALID_BASELINE_NAME
            // before anything is changed.
            if (configurationBaselineType.Name.Equals("String"))
            {
                configurationBaselineName = (string)configurationBaseline;
                log.Info(string.Format("Configuration Baseline Name = {0}", configurationBaseline));
            }
            else if (configurationBaselineType.Name.Equals("BaselineConfigurationItem"))
            {
                configurationBaselineName = configurationBaseline.Name;
                log.Info(string.Format("Configuration Baseline Name = {0}", configurationBaseline.Name));
            }
            else if (configurationBaselineType.Name.Equals("ConfigurationBaselineProperties"))
            {
                configurationBaselineName = configurationBaseline.Name;
                log.Info(string.Format("Configuration Baseline Name = {0}", configurationBaseline.Name));
            }
            else
            {
                log.Error("Invalid Configuration Baseline passed as a parameter");
                return MIKResult.INVALID_BASELINE_NAME;
            }

            log.Info("Plugin Properties =");
            foreach (KeyValuePair<string, Object> objKVP in pluginPropertiesDictionary)
            {
                log.Info(string.Format("\t{0} => {1}", objKVP.Key, objKVP.Value));
            }

            #region Enable SCCM Hardware Inventory
            // This runs before the plugin is created or validated. Inventory classes enabled here
            // are not undone by this method when a later step returns an error.
            foreach (HardwareInventoryFeatureType hInventoryFeature in MIKSDKGlobals.GetHardwareInventoryFeatureType(featureType))
            {
                CreateHardwareInventory(hInventoryFeature, true);
            }
            #endregion

            string ciName = null;
            MIKResult result = MIKResult.SUCCESS;
            // create and initialize instance of plugin class for current feature...
            MIKPlugin lPlugin = MIKPluginFactory.GetPlugin(mikSCCM, featureType, configurationBaselineName);
            if (lPlugin == null)
            {
                log.Error(string.Format("Unable to instantiate plugin class for feature type \"{0}\"", featureType.ToString()));
                return MIKResult.INVALID_FEATURE_TYPE;
            }
            try
            {
                // The two trailing arguments are passed as empty strings. A certificate fetch
                // failure maps to its own result code. Any other exception from initialization is
                // not caught here and reaches the caller.
                if (ReturnType.ERROR == lPlugin.InitializeCISettingsDictionary(pluginPropertiesDictionary, "", ""))
                {
                    log.Error("Unable to initialize CISettingsDictionary");
                    return MIKResult.FAILED_TO_CREATE_POLICY;
                }
            }
            catch (MIKCertificateFetchException)
            {
                return MIKResult.FAILED_TO_RETRIEVE_CERTIFICATE;
            }
            // The item's name and description are read from the plugin only after initialization,
            // because the call above is what supplies the settings they come from.
            ciName = lPlugin.sPluginName;
            string ciDescription = lPlugin.sPluginDescription;

            log.Info(string.Format("Configuration Item Name = {0}", ciName));

            // Only null is rejected. An empty name passes on to CreatePolicy.
            if (ciName == null)
            {
                result = MIKResult.INVALID_POLICY_NAME;
                log.Error(string.Format("Error occurred - {0}", result.ToString()));
                return result;
            }

            try
            {
                // Create SCCM Create object
                MIKCI mikCI = new MIKCI(mikSCCM);
                if (mikCI == null)
                {
                    log.Error("Unable to create MIKCI Object");
                    return MIKResult.FAILED;
                }
                // Create Configuration Item and Link it to Configuration Baseline.............
                result = mikCI.CreatePolicy(configurationBaseline, ciName, lPlugin);

                // A non-success code from CreatePolicy is returned unchanged, so the caller sees
                // the specific failure rather than a generic one.
                if (result != MIKResult.SUCCESS)
                {
                    log.Error(string.Format("Failed to create the Configuration Item \"{0}\" and link it to Configuration Baseline \"{1}\"", ciName, configurationBaselineName));
                    return result;
                }
                // Inventory is redeployed only after the item has been stored and linked. When
                // storing fails, the newly enabled inventory classes are not redeployed. A baseline
                // given by name is new and has no assignments, so there is nothing to redeploy.
                if (!(configurationBaseline is string))
                    RetriggerHardwareInventoryDeployment(configurationBaseline);
                log.Info(String.Format("Successfully stored the Configuration Item \"{0}\" and linked it to Configuration Baseline \"{1}\"", ciName, configurationBaselineName));
            }
            catch (Exception e)
            {
                // Any exception in this block maps to FAILED_TO_CREATE_POLICY, including one from
                // the inventory redeployment. In that case the item may already have been stored
                // and linked.
                log.Error(String.Format("Failed to create the Configuration Item \"{0}\" and link it to Configuration Baseline \"{1}\"", ciName, configurationBaselineName), e);
                return MIKResult.FAILED_TO_CREATE_POLICY;
            }

            // This point is reached only when the item was stored, linked and, for a non-string
            // baseline, inventory redeployment returned without throwing.
            return MIKResult.SUCCESS;
        }
        #endregion private methods
    }
}
