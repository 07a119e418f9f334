/*
 * Deploys a configuration baseline to a collection and keeps hardware inventory collection in step
 * with the baseline's configuration items. DeployPolicyInternalCall resolves the collection name
 * to an ID, runs the hardware inventory step, enables the compliance client agent, makes sure a
 * client settings object named "MIK CI Deployment" exists and deploys it, and then deploys the
 * baseline. The IdentifyAndDeployHardwareInventory overloads expand a baseline into its
 * configuration items and scan them, switching Sure Start audit log inventory on or off and
 * optionally redeploying policy-log inventory. RetriggerHardwareInventoryDeployment repeats that
 * scan for each collection the baseline is already assigned to.
 */
using System;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.Common;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.AdminConsole;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
namespace IXVEVO.Server.MIK.SDK
{
    public partial class MIKCore
    {
        /// <summary>
        /// A null sCollectionName skips the lookup and leaves sCollectionID null, so the client
        /// settings and baseline deployments below are skipped. The hardware inventory step still
        /// runs with the null name, and success is still logged.
        /// </summary>
        private MIKResult DeployPolicyInternalCall(dynamic configurationBaseline, string sCollectionName)
        {
            MIKResult mikResult = MIKResult.SUCCESS;
            try
            {
                string sCollectionID = null;

                if (sCollectionName != null)
                {
                    sCollectionID = GetCollectionID(sCollectionName);
                    if (sCollectionID == null)
                    {
                        log.Error("Invalid collection pool");
                        return MIKResult.INVALID_COLLECTION_POOL;
                    }
                }
                // Get the ConfigItem Name and find the corresponding Plugin
                mikResult = IdentifyAndDeployHardwareInventory(configurationBaseline, sCollectionName);
                // A non-success result from the inventory step is returned before any compliance
                // agent or client settings change is made.
                if (mikResult != MIKResult.SUCCESS)
                {
                    return mikResult;
                }
                MIKCI mikCISDK = new MIKCI(mikSCCM);
                if (mikCISDK == null)
                {
                    log.Error("Unable to create MIKCI Object");
                    return MIKResult.FAILED;
                }
                ComplianceSettingStatus complianceSettingStatus = ComplianceSettingStatus.ENABLE;
                // Only ReturnType.FAILED counts as an error here and in the checks below; any
                // other return value lets the method go on.
                ReturnType mikCIReturnType = mikCISDK.EnableDisableDCMClientAgent(mikSCCM.GetSiteServerCode(), complianceSettingStatus);
                if (mikCIReturnType == ReturnType.FAILED)
                {
                    return MIKResult.FAILED_TO_ENABLE_COMPLIANCE_CLIENT_SETTINGS;
                }
                string clientSettingsName = "MIK CI Deployment";
                // The settings object is created only when absent, so repeated deployments reuse
                // the existing "MIK CI Deployment" settings instead of creating another.
                if (!mikCISDK.CheckForExistenceOfClientSettings(clientSettingsName))
                {
                    mikCIReturnType = mikCISDK.CreateCustomClientSettingsForComputerAgent(clientSettingsName);
                    if (mikCIReturnType == ReturnType.FAILED)
                    {
                        return MIKResult.FAILED_TO_ENABLE_COMPLIANCE_CLIENT_SETTINGS;
                    }
                }
                // The client settings are deployed to the collection before the baseline itself,
                // and both steps need a resolved collection ID.
                if (sCollectionID != null)
                {
                    mikCIReturnType = mikCISDK.DeployCustomClientSettings(clientSettingsName, sCollectionID);
                    if (mikCIReturnType == ReturnType.FAILED)
                    {
                        log.Error("Unable to deploy the custom client settings");
                        return MIKResult.FAILED_TO_DEPLOY_COMPLIANCE_CLIENT_SETTINGS;
                    }
                }
                if (sCollectionID != null)
                {
                    mikResult = mikCISDK.DeployPolicy(configurationBaseline, sCollectionID);
                    if (mikResult != MIKResult.SUCCESS)
                    {
                        log.Error(string.Format("Failed to deploy the Configuration Baseline \"{0}\"", configurationBaseline.Name));
                        return mikResult;
                    }
                }
                log.Info(string.Format("Successfully deployed the Configuration Baseline \"{0}\"", configurationBaseline.Name));
                return MIKResult.SUCCESS;
            }
            catch (Exception ex)
            {
                // configurationBaseline is dynamic, so Name is resolved at run time. Any exception
                // from the steps above ends up here as FAILED_TO_DEPLOY_POLICY.
                log.Error(string.Format("Failed to deploy the Configuration Baseline \"{0}\"", configurationBaseline.Name), ex);
                return MIKResult.FAILED_TO_DEPLOY_POLICY;
            }
        }
        /// <summary>
        /// Both single-baseline overloads differ only in input type. Each maps a null item list to
        /// INVALID_BASELINE_NAME and forwards to the list-based overload with redeployment on by
        /// default. Because the caller passes a dynamic, the overload is chosen at run time from
        /// the argument's actual type.
        /// </summary>
        private MIKResult IdentifyAndDeployHardwareInventory(BaselineConfigurationItem configurationBaseline, string sCollectionName)
        {
            ConfigurationBaselineInfo configurationBaselineInfo = GetAllConfigurationItemsFromBaseline(configurationBaseline);
            if (configurationBaselineInfo == null)
            {
                log.Error("Unable to fetch the configuation items from baseline");
                return MIKResult.INVALID_BASELINE_NAME;
            }
            return IdentifyAndDeployHardwareInventory(configurationBaselineInfo, sCollectionName);
        }
        private MIKResult IdentifyAndDeployHardwareInventory(ConfigurationBaselineProperties configurationBaselineProperties, string sCollectionName)
        {
            ConfigurationBaselineInfo configurationBaselineInfo = GetAllConfigurationItemsFromBaseline(configurationBaselineProperties);
            if (configurationBaselineInfo == null)
            {
                log.Error("Unable to fetch the configuation items from baseline");
                return MIKResult.INVALID_BASELINE_NAME;
            }
            return IdentifyAndDeployHardwareInventory(configurationBaselineInfo, sCollectionName);
        }
        /// <summary>
        /// Scans the items in list order and returns SUCCESS when the loop ends without hitting a
        /// Sure Start item whose AuditLog could be read.
        /// </summary>
        private MIKResult IdentifyAndDeployHardwareInventory(ConfigurationBaselineInfo configurationBaselineInfo, string sCollectionName, bool redeployPolicyLogHardwareInventory = true)
        {
            MIKCI mikCiSDK = new MIKCI(mikSCCM);
            if (mikCiSDK == null)
            {
                log.Error("Unable to create instance of MIKCI");
                return MIKResult.INVALID_POLICY_NAME;
            }
            foreach (ConfigurationItemInfo configurationItemInfo in configurationBaselineInfo.configurationItemInfoList)
            {
                FeatureType pluginType = MIKPlugin.GetPluginType(configurationItemInfo.featureType);
                if (pluginType == FeatureType.SURE_START_POLICY)
                {
                    string strAuditLog = "AuditLog";
                    dynamic auditLog;
                    // If the AuditLog property can't be read, the error is only logged, and the
                    // item falls through to the redeploy step below.
                    if (mikCiSDK.RetrieveConfigurationItemProperty(configurationItemInfo.configurationItem, strAuditLog, out auditLog) == ReturnType.FAILED)
                    {
                        log.Error(string.Format("Unable to retrieve the property name \"{0}\"", strAuditLog));
                    }
                    else
                    {
                        // Only the exact value "Enable" turns the audit log inventory on; any
                        // other value turns it off. Either branch returns, so items after the
                        // first readable Sure Start item are not processed, and the caller gets
                        // DeployHardwareInventory's result.
                        if (auditLog.Equals("Enable"))
                        {
                            // Enable HardwareInventoryRequest for Sure Start Audit Log
                            return DeployHardwareInventory(HardwareInventoryFeatureType.SS_AUDIT_LOG, sCollectionName, true);
                        }
                        // Disable HardwareInventoryRequest for Sure Start Audit Log
                        return DeployHardwareInventory(HardwareInventoryFeatureType.SS_AUDIT_LOG, sCollectionName, false);
                    }
                }
                if (redeployPolicyLogHardwareInventory == true)
                {
                    // The result of this call is discarded, so a failure here doesn't stop the
                    // loop or change the returned value.
                    DeployPolicyLogHardwareInventory(pluginType, sCollectionName, false);
                }
            }
            return MIKResult.SUCCESS;
        }
        /// <summary>
        /// With no assignments, the method returns SUCCESS without doing anything. For a baseline
        /// assigned to two collections, the item scan runs twice, once per collection name. Each
        /// scan runs with redeployment off, so only the Sure Start audit log inventory is touched,
        /// and the first non-success result stops the remaining assignments.
        /// </summary>
        private MIKResult RetriggerHardwareInventoryDeployment(dynamic configurationBaseline)
        {
            ConfigurationBaselineInfo configurationBaselineInfo = GetAllConfigurationItemsFromBaseline(configurationBaseline);
            if (configurationBaselineInfo == null)
            {
                log.Error("Unable to fetch the configuation items from baseline");
                return MIKResult.INVALID_BASELINE_NAME;
            }
            foreach (BaselineAssignment baselineAssignment in configurationBaselineInfo.configurationBaseline.Assignments)
            {
                MIKResult mikResult = IdentifyAndDeployHardwareInventory(configurationBaselineInfo, baselineAssignment.CollectionName, false);
                if (mikResult != MIKResult.SUCCESS)
                {
                    return mikResult;
                }
            }
            return MIKResult.SUCCESS;
        }
    }
}
