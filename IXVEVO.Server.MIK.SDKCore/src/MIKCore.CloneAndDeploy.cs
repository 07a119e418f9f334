using System;
using System.Collections.Generic;
using ConfigMgrCBDK; // SCCM SDK for policy deployment and Policy Management
using IXVEVO.Server.MIK.Common; //For Utils
using IXVEVO.Server.MIK.Logger; // Common library for Loging Activities
using Microsoft.ConfigurationManagement.ManagementProvider;
using SMS_CI_ContentPackage_SchemaVersion.v3;
using System.Management;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;  // SCCM SDK for Baseline Management
using System.Xml.Linq;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using DcmObjectModel;
using MfaPolicyCompilerLib;
using MfaPolicySignerLib;
using SMS_CI_ISVendorExtensions;
using SMS_CI_ContentPackage_SchemaVersion.v4;
using SMS_CI_ContentPackage_SchemaVersion.v6;
using SMS_CI_ContentPackage_SchemaVersion.v7;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using RevisionHistory = SMS_CI_ContentPackage_SchemaVersion.v3.RevisionHistory;
using RevisionHistoryWow = SMS_CI_ContentPackage_SchemaVersion.v3.RevisionHistoryWow;
using Version = Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Version;


// Create namespace IXVEVO.Server.MIK.SDKCore. SDKCore will host all the core business logic to build and deploy the DCM Policies and Baselines.
namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// This class is used to house overall MIKCore functions related to policy management.
    /// </summary>
    public partial class MIKCore
    {
        /// <summary>
        /// Wrapper function to call internal clone plugin api based on the object type
        /// </summary>
        /// <param name="featureType">Feature type enum</param>
        /// <param name="configurationBaseline">Baseline object</param>
        /// <returns></returns>
        public MIKResult ClonePolicy(FeatureType featureType, BaselineConfigurationItem configurationBaseline)
        {
            try
            {
                // Any exception from the clone path, including runtime binder errors from the
                // dynamic dispatch, is logged and reported as FAILED_TO_CLONE_POLICY, so callers
                // only ever see an MIKResult.
                return ClonePolicyInternalCall(featureType, configurationBaseline);
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                return MIKResult.FAILED_TO_CLONE_POLICY;
            }

        }

        /// <summary>
        /// Wrapper function to call internal clone plugin api based on the object type
        /// </summary>
        /// <param name="featureType">Feature type enum</param>
        /// <param name="configurationBaselineProperties">Configuration Properties object</param>
        /// <returns></returns>
        public MIKResult ClonePolicy(FeatureType featureType, ConfigurationBaselineProperties configurationBaselineProperties)
        {
            try
            {
                // The properties object is passed as dynamic, so overload resolution for the
                // helpers happens at run time against its actual type.
                return ClonePolicyInternalCall(featureType, configurationBaselineProperties);
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                return MIKResult.FAILED_TO_CLONE_POLICY;
            }
        }


        /// <summary>
        /// Main driver function to clone policy to WS and new location configuration
        /// </summary>
        /// <param name="featureType">Type of Feature</param>
        /// <param name="configurationBaseline">Configuration Baseline object</param>
        /// <returns></returns>
        public MIKResult ClonePolicyInternalCall(FeatureType featureType, dynamic configurationBaseline)
        {
            // Takes either a BaselineConfigurationItem or a ConfigurationBaselineProperties
            // through dynamic; a type no helper accepts throws at run time and is caught by the
            // public ClonePolicy wrappers.
            log.Info($"Processing the clone plugin request for feature {featureType.ToString()}");

            MIKResult mikResult;
            ConfigurationItemInfo configurationItemInfo;
            Dictionary<string, object> pluginProperties;

            //collect the configuration item info
            mikResult = GetConfigurationItemInfoFromBaseline(featureType, configurationBaseline, out configurationItemInfo);
            if (mikResult != MIKResult.SUCCESS)
            {
                return mikResult;
            }
            // A SUCCESS result can still come with a null info object, so both checks are needed
            // before going on.
            if (configurationItemInfo == null)
            {
                log.Error("Invalid policy details. Please send correct policy details.");
                return MIKResult.INVALID_POLICY_NAME;
            }

            // Retreive the plugin configuration properties of prereq policy based on featurte type
            mikResult = RetrievePluginProperties(featureType, configurationBaseline, out pluginProperties);
            if (mikResult != MIKResult.SUCCESS)
            {
                return mikResult;
            }
            
            //Delete the guid and version, so that it creates as new policy
            if (pluginProperties.ContainsKey("PolicyGUID"))
            {
                // Without the GUID and version the copied properties describe a new policy instead
                // of overwriting the source one.
                pluginProperties.Remove("PolicyGUID");
            }
            if (pluginProperties.ContainsKey("PolicyVersion"))
            {
                pluginProperties.Remove("PolicyVersion");
            }
            // Validate the pre-req policy properties
            if (pluginProperties == null)
            {
                log.Error("Unable to retrieve plugin properties");
                return MIKResult.FAILED_TO_CLONE_POLICY;
            }

            // Create policy with copied attributes and store
            mikResult = CreatePolicy(featureType, configurationBaseline, pluginProperties);

            //if policy is already created then return failed to clone
            if (mikResult == MIKResult.FAILED_TO_CREATE_POLICY)
            {
                // A create failure here usually means the policy already exists, and it is
                // reported as a clone failure so the caller sees one consistent code for this
                // operation.
                mikResult= MIKResult.FAILED_TO_CLONE_POLICY;
            }

            return mikResult;
        }

        /// <summary>
        /// This method is used to deploy the compliance items, baseline and hardware inventory policy.
        /// </summary>
        /// <param name="configurationBaseline"></param>
        /// <param name="sCollectionId"></param>
        /// <returns></returns>
        public MIKResult DeployPolicy(BaselineConfigurationItem configurationBaseline, string sCollectionId)
        {
            try
            {
                return DeployPolicyInternalCall(configurationBaseline, sCollectionId);
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                return MIKResult.FAILED_TO_DEPLOY_POLICY;
            }
            
        }

        /// <summary>
        /// This method is used to deploy the compliance items, baseline and hardware inventory policy.
        /// </summary>
        /// <param name="configurationBaseline"></param>
        /// <param name="sCollectionID"></param>
        /// <returns></returns>
        private MIKResult DeployPolicyInternalCall(dynamic configurationBaseline, string sCollectionID)
        {
            MIKResult result = MIKResult.SUCCESS;
            try
            {

                // Only null is rejected here; an empty collection id goes on to the deployment
                // calls.
                if (null == sCollectionID)
                {
                    log.Error("Invalid collection pool");
                    return MIKResult.INVALID_COLLECTION_POOL;
                }
                //Identify needed features and update/create hardware inventory
                result = IdentifyAndDeployHardwareInventory(configurationBaseline, sCollectionID);
                if (result != MIKResult.SUCCESS)
                {
                    return result;
                }
                MIKCI mikCI = new MIKCI(mikSCCM);
                // A constructor result is never null in C#, so this branch cannot be taken.
                if (null == mikCI)
                {
                    log.Error("Unable to create MIKCI Object");
                    return MIKResult.FAILED;
                }
                //Deploy the Baseline for the custom client settings for Computer agent
                #region DCM Client Agent
                ComplianceSettingStatus enable = ComplianceSettingStatus.ENABLE;
                // The compliance client agent is enabled at site level before the custom settings
                // and baselines that depend on it are deployed.
                ReturnType returnCode = mikCI.EnableDisableDCMClientAgent(mikSCCM.GetSiteServerCode(), enable);
                if (returnCode == ReturnType.FAILURE)
                {
                    return MIKResult.FAILED_TO_ENABLE_COMPLIANCE_CLIENT_SETTINGS;
                }

                // The name is fixed, so every deployment reuses one shared custom client settings
                // object and creates it only on first use.
                String csSettings = "MIK CI Deployment";
                bool tempBool = mikCI.CheckForExistenceOfClientSettings(csSettings);
                if (!tempBool)
                {
                    returnCode = mikCI.CreateCustomClientSettingsForComputerAgent(csSettings);
                    if (returnCode == ReturnType.FAILURE)
                    {
                        return MIKResult.FAILED_TO_ENABLE_COMPLIANCE_CLIENT_SETTINGS;
                    }
                }
                // sCollectionID was already checked for null above, so this check and the one
                // before the baseline deployment always pass.
                if (sCollectionID != null)
                {
                    returnCode = mikCI.DeployCustomClientSettings(csSettings, sCollectionID);

                    if (returnCode == ReturnType.FAILURE)
                    {
                        log.Error("Unable to deploy the custom client settings");
                        return MIKResult.FAILED_TO_DEPLOY_COMPLIANCE_CLIENT_SETTINGS;
                    }
                }

                #endregion

                //Deploy Compliance Items and Baselines
                if (null != sCollectionID)
                {
                    result = mikCI.DeployPolicy(configurationBaseline, sCollectionID);
                    if (result != MIKResult.SUCCESS)
                    {
                        // The inner result code is returned unchanged so the caller can tell which
                        // part of the baseline deployment failed.
                        log.Error(string.Format("Failed to deploy the Configuration Baseline \"{0}\"", configurationBaseline.Name));
                        return result;
                    }
                }
                log.Info(string.Format("Successfully deployed the Configuration Baseline \"{0}\"", configurationBaseline.Name));
                return MIKResult.SUCCESS;
            }
            catch (Exception e)
            {
                // Name is read through dynamic here as well; if configurationBaseline itself
                // caused the exception, this line can throw again, and that second exception is
                // caught by the public DeployPolicy wrapper.
                log.Error(string.Format("Failed to deploy the Configuration Baseline \"{0}\"", configurationBaseline.Name), e);
                return MIKResult.FAILED_TO_DEPLOY_POLICY;
            }

        }
    }
}
