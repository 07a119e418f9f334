/*
 * Clones and deploys configuration baseline policies. Each public overload takes either a
 * BaselineConfigurationItem or a ConfigurationBaselineProperties, catches any exception, logs it
 * and returns a failure code for that operation, and forwards the baseline as a dynamic argument
 * to one shared internal routine. Cloning finds the configuration item behind the baseline, reads
 * its properties through RetrievePluginProperties, removes the source policy's GUID and version,
 * and passes the rest to CreatePolicy. Retrieval reads the raw item properties through MIKCI over
 * the shared mikSCCM connection, then lets the feature's plugin package them.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using AdminUI.WqlQueryEngine;
using IXVEVO.Server.MIK.Common;
using System.Management;
using IXVEVO.Server.MIK.Bios;
using IXVEVO.Server.MIK.Client;
using IXVEVO.Server.MIK.LocalizeText;
using System.Resources;
using System.Security.Principal;
using System.Security.Permissions;
using System.Security.AccessControl;
using System.Xml.Serialization;
using System.Diagnostics.Eventing.Reader;
using com.hp.ssg.bios;
using System.Xml.Linq;
using Microsoft.Win32;
using IXVEVO.Server.MIK.Logger;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Contains Methods and Properties relating to the manageability SDK
    /// </summary>
    public partial class MIKCore
    {
        /// <summary>
        /// Clones an existing ConfigurationManagement Feature Policy
        /// </summary>
        /// <param name="featureType">BIOSSettings, SoftpaqDownload, Firmware or BIOSPassword</param>
        /// <param name="configurationBaseline">ConfigurationBaselineInfo Object</param>
        /// <returns></returns>
        public MIKResult ClonePolicy(FeatureType featureType, BaselineConfigurationItem configurationBaseline)
        {
            // Any exception from the clone steps becomes FAILED_TO_CLONE_POLICY, so callers
            // receive a result code instead of an exception.
            try
            {
                // Passing the typed baseline into a dynamic parameter lets one routine serve both
                // overloads; calls made with it inside are bound at run time by the object's
                // actual type.
                return ClonePolicyInternalCall(featureType, configurationBaseline);
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED_TO_CLONE_POLICY;
            }
        }

        /// <summary>
        /// Clones an existing ConfigurationManagement Feature Policy
        /// </summary>
        /// <param name="featureType">BIOSSettings, SoftpaqDownload, Firmware or BIOSPassword</param>
        /// <param name="configurationBaselineProperties">ConfigurationBaselineInfo Object</param>
        /// <returns></returns>
        public MIKResult ClonePolicy(FeatureType featureType, ConfigurationBaselineProperties configurationBaselineProperties)
        {
            try
            {
                // Same flow as the other overload, with the same exception-to-code mapping.
                return ClonePolicyInternalCall(featureType, configurationBaselineProperties);
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED_TO_CLONE_POLICY;
            }
        }
        /// <summary>
        /// Each step returns early with its own non-SUCCESS code, so a caller may get a lookup or
        /// retrieval code rather than a clone-specific one.
        /// </summary>
        public MIKResult ClonePolicyInternalCall(FeatureType featureType, dynamic configurationBaseline)
        {
            log.Info(string.Format("Processing the clone plugin request for feature {0}", featureType.ToString()));
            MIKResult result = MIKResult.FAILED;

            ConfigurationItemInfo configurationItemInfo;
            // A SUCCESS result can still leave the out value null, which the next check reports as
            // INVALID_POLICY_NAME.
            result = GetConfigurationItemInfoFromBaseline(featureType, configurationBaseline, out configurationItemInfo);
            if (result != MIKResult.SUCCESS)
                return result;

            if (configurationItemInfo == null)
            {
                log.Error("Invalid policy details. Please send correct policy details.");
                return MIKResult.INVALID_POLICY_NAME;
            }

            Dictionary<string, object> pluginPropertiesDictionary;
            // Relies on the default removeNonPluginProperties = true, so the dictionary holds only
            // the properties the plugin packages.
            result = RetrievePluginProperties(featureType, configurationBaseline, out pluginPropertiesDictionary);
            if (result != MIKResult.SUCCESS)
                return result;

            //To remove the old policy GUID
            if(pluginPropertiesDictionary.ContainsKey("PolicyGUID"))
            {
                pluginPropertiesDictionary.Remove("PolicyGUID");
            }

            //To remove the old policy version
            if (pluginPropertiesDictionary.ContainsKey("PolicyVersion"))
            {
                pluginPropertiesDictionary.Remove("PolicyVersion");
            }

            if (pluginPropertiesDictionary == null)
            {
                log.Error("Unable to retrieve plugin properties");
                return MIKResult.FAILED_TO_CLONE_POLICY;
            }

            // CreatePolicy gets the original baseline together with the stripped dictionary.
            result = CreatePolicy(featureType, configurationBaseline, pluginPropertiesDictionary);

            // Only FAILED_TO_CREATE_POLICY is renamed; SUCCESS and every other code pass through
            // unchanged.
            if (result == MIKResult.FAILED_TO_CREATE_POLICY)
            { result = MIKResult.FAILED_TO_CLONE_POLICY; }

            return result;
        }


        /// <summary>
        /// Public entry for reading a baseline's plugin properties, also used by cloning.
        /// </summary>
        public MIKResult RetrievePluginProperties(FeatureType featureType, BaselineConfigurationItem configurationBaseline, out Dictionary<string, object> pluginPropertiesDictionary, bool removeNonPluginProperties = true)
        {
            try
            {
                return RetrievePluginPropertiesInternalCall(featureType, configurationBaseline, out pluginPropertiesDictionary, removeNonPluginProperties);
            }
            catch (Exception ex)
            {
                // The out parameter must be assigned on every path, so an exception leaves it null
                // next to FAILED_TO_RETRIEVE_POLICY.
                pluginPropertiesDictionary = null;
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED_TO_RETRIEVE_POLICY;
            }
        }

        public MIKResult RetrievePluginProperties(FeatureType featureType, ConfigurationBaselineProperties configurationBaselineProperties, out Dictionary<string, object> pluginPropertiesDictionary, bool removeNonPluginProperties = true)
        {
            try
            {
                return RetrievePluginPropertiesInternalCall(featureType, configurationBaselineProperties, out pluginPropertiesDictionary, removeNonPluginProperties);
            }
            catch (Exception ex)
            {
                // Same null assignment as the other overload, for the same reason.
                pluginPropertiesDictionary = null;
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED_TO_RETRIEVE_POLICY;
            }
        }
        /// <summary>
        /// Runs three steps in order: resolve the configuration item, read its raw properties, then
        /// have the feature plugin package them.
        /// </summary>
        private MIKResult RetrievePluginPropertiesInternalCall(FeatureType featureType, dynamic configurationBaseline, out Dictionary<string, object> pluginPropertiesDictionary, bool removeNonPluginProperties = true)
        {
            // Assigned first so that every early return leaves the out value defined.
            pluginPropertiesDictionary = null;

            MIKResult result = MIKResult.FAILED;

            ConfigurationItemInfo configurationItemInfo;
            result = GetConfigurationItemInfoFromBaseline(featureType, configurationBaseline, out configurationItemInfo);
            if (result != MIKResult.SUCCESS)
                return result;

            // MIKCI works over the same mikSCCM instance that this class holds.
            MIKCI mikci = new MIKCI(mikSCCM);
            if (mikci == null)
            {
                log.Error("Unable to create instance of MIKCI");
                return MIKResult.FAILED;
            }

            // Fills the dictionary from the configuration item; a failure code here is returned as
            // is.
            result = mikci.RetrieveConfigurationItemProperties(configurationItemInfo, out pluginPropertiesDictionary);
            if (result != MIKResult.SUCCESS)
                return result;

            // The plugin is chosen by feature type, so the packaging rules differ per feature.
            MIKPlugin mikPlugin = MIKPluginFactory.GetPlugin(mikSCCM, featureType, "");
            if (mikPlugin == null)
            {
                log.Error(string.Format("Unable to instantiate plugin class for feature type \"{0}\"", featureType.ToString()));
                return MIKResult.FAILED_TO_RETRIEVE_POLICY;
            }

            // The same dictionary object is returned to the caller, so whatever packaging the
            // plugin does is applied to it directly; an ERROR result becomes
            // FAILED_TO_RETRIEVE_POLICY.
            if (mikPlugin.PackagePluginProperties(pluginPropertiesDictionary, removeNonPluginProperties) == IXVEVO.Server.MIK.Common.ReturnType.ERROR)
                return MIKResult.FAILED_TO_RETRIEVE_POLICY;

            // At this point result still holds the SUCCESS from the property read.
            return result;
        }


        /// <summary>
        /// Deploys an existing ConfigurationManagement Feature Policy
        /// </summary>
        /// <param name="configurationBaseline">ConfigurationBaselineInfo Object</param>
        /// <param name="sCollectionName">SCCM CollectionName</param>
        /// <returns></returns>
        public MIKResult DeployPolicy(BaselineConfigurationItem configurationBaseline, string sCollectionName)
        {
            // Any exception during deployment is logged and reported as FAILED_TO_DEPLOY_POLICY.
            try
            {
                return DeployPolicyInternalCall(configurationBaseline, sCollectionName);
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED_TO_DEPLOY_POLICY;
            }
        }

        /// <summary>
        /// Deploys an existing ConfigurationManagement Feature Policy
        /// </summary>
        /// <param name="configurationBaselineProperties">ConfigurationBaselineInfo Object</param>
        /// <param name="sCollectionName">SCCM CollectionName</param>
        /// <returns></returns>
        public MIKResult DeployPolicy(ConfigurationBaselineProperties configurationBaselineProperties, string sCollectionName)
        {
            try
            {
                // Forwards the baseline as a dynamic argument with the target collection name to
                // the shared deploy routine.
                return DeployPolicyInternalCall(configurationBaselineProperties, sCollectionName);
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED_TO_DEPLOY_POLICY;
            }
        }


    }
}
