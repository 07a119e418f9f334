/*
 * Deploys configuration baselines, reads plugin settings out of them, manages hardware inventory
 * for plugin logging, and stores or fetches BIOS passwords, the IA certificate and the IA policy
 * version. Every helper object is built over the shared mikSCCM field, and most public entry
 * points catch exceptions, log them and return an operation-specific MIKResult code. Hardware
 * inventory works in two steps: CreateHardwareInventory enables the site-level client agent,
 * imports the MOF class and report, and creates the named custom client settings.
 * DeployHardwareInventory then deploys those settings to a collection and refuses to run if they
 * do not yet exist. The baseline path walks each configuration item, maps it to a plugin
 * FeatureType and deploys the matching audit-log or plugin-log inventory.
 * RetriggerHardwareInventoryDeployment repeats that walk once for each collection the baseline is
 * assigned to.
 */
using System;
using System.Linq;
using IXVEVO.Server.MIK.SDK;
using System.Collections.Generic;
using Microsoft.ConfigurationManagement.AdminConsole;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.AdminConsole.AppManFoundation;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ApplicationManagement.Serialization;
using Microsoft.ConfigurationManagement.AdminConsole.Application.Wizards.DeploymentTypeWizard.VirtualEnvironment;
using Microsoft.ConfigurationManagement.AdminConsole.ApplicationGroupWizard.MergeApplicationGroupOptions;
using IXVEVO.Server.MIK.Common;
using System.Dynamic;
using ZXing.Aztec.Internal;
using static IXVEVO.Server.MIK.SDKCore.MIKPlugin;
using static System.Net.Mime.MediaTypeNames;
using System.Security.Policy;
using Microsoft.ConfigurationManagement.ApplicationManagement.Validation;
using IXVEVO.Server.MIK.Logger;

namespace IXVEVO.Server.MIK.SDKCore
{
    public partial class MIKCore
    {
        #region PublicMethods

        /// <summary>
        /// This method is used to deploy the policy provided by the user
        /// </summary>
        /// <param name="configurationBaselineProperties">Policy that needs to be deployed</param>
        /// <param name="sCollectionId">Collection name in which the deployment should happen</param>
        /// <returns></returns>
        public MIKResult DeployPolicy(ConfigurationBaselineProperties configurationBaselineProperties, string sCollectionId)
        {
            // Any exception thrown while deploying is logged and turned into
            // FAILED_TO_DEPLOY_POLICY, so callers only ever get a MIKResult back and never an
            // exception.
            try
            {
                return DeployPolicyInternalCall(configurationBaselineProperties, sCollectionId);
            }
            catch (Exception err)
            {
                // The exception object goes to the logger so the stack trace is kept even though
                // the caller only sees the result code.
                log.Error("Exception occurred", err);
               return MIKResult.FAILED_TO_DEPLOY_POLICY;
            }
        }

       

        /// <summary>
        /// This method is used to identify the plugin type and deploy the respective Inventory 
        /// </summary>
        /// <param name="configurationBaseline"></param>
        /// <param name="sCollectionID"></param>
        /// <returns></returns>
        private MIKResult IdentifyAndDeployHardwareInventory(BaselineConfigurationItem configurationBaseline, string sCollectionID)
        {
            // Overload for a BaselineConfigurationItem. It resolves the baseline's configuration
            // items, then hands off to the ConfigurationBaselineInfo overload with policy-log
            // redeploy turned on.
            ConfigurationBaselineInfo configurationBaselineInfo = GetAllConfigurationItemsFromBaseline(configurationBaseline);
            if (configurationBaselineInfo == null)
            {
                log.Error("Unable to fetch the configuation items from baseline", "IdentifyAndDeployHardwareInventory");
               // A baseline whose items cannot be resolved is reported as INVALID_BASELINE_NAME,
               // and no inventory work is attempted.
               return MIKResult.INVALID_BASELINE_NAME;
            }

            // Passing true means every item also gets its plugin-log inventory redeployed with
            // logging disabled, unless a Sure Start item returns early.
            return IdentifyAndDeployHardwareInventory(configurationBaselineInfo, sCollectionID, true);
        }

        /// <summary>
        /// This method is used to identify the plugin type and deploy the respective Inventory 
        /// </summary>
        /// <param name="configurationBaselineProperties"></param>
        /// <param name="sCollectionID"></param>
        /// <returns></returns>
        private MIKResult IdentifyAndDeployHardwareInventory(ConfigurationBaselineProperties configurationBaselineProperties, string sCollectionID)
        {
            // Same flow as the BaselineConfigurationItem overload, but it starts from
            // ConfigurationBaselineProperties. Both overloads end in the shared overload below.
            ConfigurationBaselineInfo configurationBaselineInfo = GetAllConfigurationItemsFromBaseline(configurationBaselineProperties);
            if (configurationBaselineInfo == null)
            {
                log.Error("Unable to fetch the configuation items from baseline", "IdentifyAndDeployHardwareInventory");
               return MIKResult.INVALID_BASELINE_NAME;
            }

            // Always redeploys the policy-log inventory, just as the other public-facing overload
            // does.
            return IdentifyAndDeployHardwareInventory(configurationBaselineInfo, sCollectionID, true);
        }

        /// <summary>
        /// Walks the resolved configuration items in order. A Sure Start item decides the Sure
        /// Start audit-log inventory from its "AuditLog" property and ends the method at once. For
        /// the other items, when redeployPolicyLogHardwareInventory is true, the plugin-log
        /// inventory for the item's feature type is deployed to the collection with logging off.
        /// </summary>
        private MIKResult IdentifyAndDeployHardwareInventory(ConfigurationBaselineInfo configurationBaselineInfo, string sCollectionID, bool redeployPolicyLogHardwareInventory = true)
        {
            // One MIKCI helper over the shared mikSCCM connection is reused to read the properties
            // of every item in the loop.
            MIKCI sccm = new MIKCI(mikSCCM);
            if (sccm == null)
            {
                log.Error("Unable to create instance of MIKCI", "IdentifyAndDeployHardwareInventory");
               return MIKResult.INVALID_POLICY_NAME;
            }

            // An empty item list skips the loop and yields SUCCESS without deploying anything.
            foreach (ConfigurationItemInfo configurationItemInfo in configurationBaselineInfo.configurationItemInfoList)
            {
                // Converts the item's stored feature type into the FeatureType enum. Only
                // SURE_START_POLICY gets special handling in the switch below.
                FeatureType featureType = MIKPlugin.GetPluginType(configurationItemInfo.featureType);
                switch (featureType)
                {
                    case FeatureType.SURE_START_POLICY:
                        {
                            string SS_AUDIT_LOG = "AuditLog";
                            object valueObj;
                            // Reads the "AuditLog" value from the item. On failure the break
                            // leaves only the switch, not the loop, so the policy-log redeploy
                            // step below still runs for this item.
                            if (sccm.RetrieveConfigurationItemProperty(configurationItemInfo.configurationItem, SS_AUDIT_LOG, out valueObj) == ReturnType.FAILURE)
                            {
                                log.Error(string.Format("Unable to retrieve the property name \"{0}\"", SS_AUDIT_LOG));
                                break;
                            }

                            // The value is compared with object.Equals, so only a value equal to
                            // "Enable" turns audit logging on. Any other value deploys the
                            // audit-log inventory with logging disabled.
                            if (valueObj.Equals("Enable"))
                            {
                                // This return exits the whole method. Later items are not
                                // processed, the policy-log redeploy for this item is skipped, and
                                // the audit-log deploy result becomes the method's result.
                                return DeployHardwareInventory(HardwareInventoryFeatureType.SS_AUDIT_LOG, sCollectionID, true);
                            }
                            else
                            {
                                // Still deploys the audit-log client settings, but with
                                // bEnableFlag false. That way a collection that earlier had audit
                                // logging enabled receives the disabled state.
                                return DeployHardwareInventory(HardwareInventoryFeatureType.SS_AUDIT_LOG, sCollectionID, false);
                            }
                        }
                }

                /* Redeploy all the policy log configuarion items */
                if (redeployPolicyLogHardwareInventory)
                {
                    // The returned MIKResult is not checked here. A failed plugin-log deploy
                    // therefore does not stop the loop or change the final SUCCESS. Feature types
                    // with no plugin-log mapping do nothing.
                    DeployPolicyLogHardwareInventory(featureType, sCollectionID, false);
                }
                
            }

            // Reached only when no Sure Start item returned early.
            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// This method is used to retrigger the deployment of configuration items in policy log collection 
        /// </summary>
        /// <param name="configurationBaseline"></param>
        /// <returns></returns>
        private MIKResult RetriggerHardwareInventoryDeployment(dynamic configurationBaseline)
        {
            /* Retrieving all the configuration items within the baseline */
            ConfigurationBaselineInfo configurationBaselineInfo = GetAllConfigurationItemsFromBaseline(configurationBaseline);
            // configurationBaseline is dynamic, so the GetAllConfigurationItemsFromBaseline
            // overload is picked at run time from the argument's actual type. An argument no
            // overload accepts fails at run time rather than at compile time.
            if (configurationBaselineInfo == null)
            {
                log.Error("Unable to fetch the configuation items from baseline", "RetriggerHardwareInventoryDeployment");
               return MIKResult.INVALID_BASELINE_NAME;
            }

            // Each assignment of the baseline is handled as its own target collection, using the
            // assignment's CollectionName as the collection identifier.
            foreach (BaselineAssignment baselineAssignment in configurationBaselineInfo.configurationBaseline.Assignments)
            {
                // The flag is false, so only Sure Start items cause a deployment here. For a
                // baseline with no Sure Start item each pass returns SUCCESS without deploying.
                MIKResult retVal = IdentifyAndDeployHardwareInventory(configurationBaselineInfo, baselineAssignment.CollectionName, false);
                if (retVal != MIKResult.SUCCESS)
                {
                    // Stops at the first collection that fails. Collections later in the
                    // assignment list are then left untouched.
                    return retVal;
                }
            }

            // Also returned when the baseline has no assignments at all.
            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// This method is used to retrieve the plugin specific properties from the provided baseline 
        /// </summary>
        /// <param name="featureType"></param>
        /// <param name="configurationBaseline"></param>
        /// <param name="pluginPropertiesDictionary">Whitelisted properties</param>
        /// <param name="removeNonPluginProperties">Set this flag to true if the grayListed properties needs to be avoided</param>
        /// <returns></returns>
        public MIKResult RetrievePluginProperties(FeatureType featureType, BaselineConfigurationItem configurationBaseline, out Dictionary<string, object> pluginPropertiesDictionary, bool removeNonPluginProperties = true)
        {
            // Wraps the internal call so that any exception becomes FAILED_TO_RETRIEVE_POLICY
            // instead of escaping to the caller.
            try
            {
                return RetrievePluginPropertiesInternalCall(featureType, configurationBaseline, out pluginPropertiesDictionary, removeNonPluginProperties);
            }
            catch (Exception err)
            {
                // An out parameter must be assigned on every path, so the exception path sets it
                // to null before returning.
                pluginPropertiesDictionary = null;
                log.Error("Exception occurred", err);
                return MIKResult.FAILED_TO_RETRIEVE_POLICY;
            }
        }

        /// <summary>
        /// This method is used to retrieve the plugin specific properties from the provided baseline 
        /// </summary>
        /// <param name="featureType"></param>
        /// <param name="configurationBaselineProperties"></param>
        /// <param name="pluginPropertiesDictionary">Whitelisted properties</param>
        /// <param name="removeNonPluginProperties">Set this flag to true if the grayListed properties needs to be avoided</param>
        /// <returns></returns>
        public MIKResult RetrievePluginProperties(FeatureType featureType, ConfigurationBaselineProperties configurationBaselineProperties, out Dictionary<string, object> pluginPropertiesDictionary, bool removeNonPluginProperties = true)
        {
            // Same wrapper as the BaselineConfigurationItem overload, for callers holding
            // ConfigurationBaselineProperties.
            try
            {
                return RetrievePluginPropertiesInternalCall(featureType, configurationBaselineProperties, out pluginPropertiesDictionary, removeNonPluginProperties);
            }
            catch (Exception err)
            {
                pluginPropertiesDictionary = null;
                log.Error("Exception occurred", err);
                return MIKResult.FAILED_TO_RETRIEVE_POLICY;
            }
        }



        /// <summary>
        /// Three steps in order: find the item for featureType in the baseline, read all its
        /// properties into a dictionary, then let the matching plugin package that dictionary. Any
        /// failing step returns its own code right away.
        /// </summary>
        private MIKResult RetrievePluginPropertiesInternalCall(FeatureType featureType, dynamic configurationBaseline, out Dictionary<string, object> pluginPropertiesDictionary, bool removeNonPluginProperties = true)
        {
            // Set first so that an early return from the item lookup leaves the caller with null
            // rather than an unassigned value.
            pluginPropertiesDictionary = null;

            /* Retrieve the configuration item info for the featuretype */
            ConfigurationItemInfo configurationItemInfo = default(ConfigurationItemInfo);
            // configurationBaseline is dynamic, so the lookup overload is chosen at run time. A
            // baseline without an item for featureType returns that lookup's failure code
            // unchanged.
            MIKResult mikResult = GetConfigurationItemInfoFromBaseline(featureType, configurationBaseline, out configurationItemInfo);
            if (mikResult != MIKResult.SUCCESS)
            {
                return mikResult;
            }

            MIKCI sccm = new MIKCI(mikSCCM);
            if (sccm == null)
            {
                log.Error("Unable to create instance of MIKCI", "RetrievePluginPropertiesInternalCall");
                return MIKResult.FAILED;
            }

            // Fills pluginPropertiesDictionary. If a later step fails, the caller still receives
            // the dictionary as it stands after this call.
            mikResult = sccm.RetrieveConfigurationItemProperties(configurationItemInfo, out pluginPropertiesDictionary);
            if(mikResult != MIKResult.SUCCESS)
            {
                return mikResult;
            }

            // A plugin instance is created per call for the requested feature type. A null result
            // means no plugin class exists for that type.
            MIKPlugin plugin = MIKPluginFactory.GetPlugin(mikSCCM, featureType, "");
            if (plugin == null)
            {
                log.Error(string.Format("Unable to instantiate plugin class for feature type \"{0}\"", featureType.ToString()), "RetrievePluginPropertiesInternalCall");
                return MIKResult.FAILED_TO_RETRIEVE_POLICY;
            }

            // The plugin packages the dictionary it is given. removeNonPluginProperties is passed
            // straight through, so its default of true also applies to both public overloads.
            ReturnType retVal = plugin.PackagePluginProperties(pluginPropertiesDictionary, removeNonPluginProperties);
            if (retVal == ReturnType.FAILURE)
            {
                return MIKResult.FAILED_TO_RETRIEVE_POLICY;
            }

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// This method is used to create a hardware inventory. It would also enable the site level setting if it is not yet enabled.
        /// </summary>
        /// <param name="sFeatureType"></param>
        /// <param name="bEnableFlag">Should the client log data to the MOF file or not</param>
        public MIKResult CreateHardwareInventory(HardwareInventoryFeatureType sFeatureType , bool bEnableFlag = true)
        {
            // The connection object is fetched once, and the client-agent and client-settings
            // calls below both reuse it.
            ConnectionManagerBase cMgr = mikSCCM.GetConnectionObject();

            log.Info("Processing the Hardware Inventory request", "CreateHardwareInventory");

            // * Internally used variables * //
            MsgEventArgs e = new MsgEventArgs();

            // The feature type selects the concrete inventory object. It supplies the
            // client-settings name and the MOF file used in every later step.
            MIKHardwareInventory inventory = MIKHardwareInventory.CreateInventory(sFeatureType, mikSCCM);
            if (inventory == null)
            {
                log.Error(string.Format("Unable to instantiate hardware inventory class for feature type \"{0}\"", sFeatureType.ToString()), "CreateHardwareInventory");

                return MIKResult.INVALID_INVENTORY_FEATURE_TYPE;
            }

            /* Extracting the mandatory details for hardware inventory */
            string sSiteCode = mikSCCM.GetSiteServerCode();
            // A null site code stops the method before any site setting is changed.
            if (sSiteCode == null)
            {
                return MIKResult.INVALID_SITE_CODE;
            }

            // This name is the key for both the existence check and the creation of the custom
            // client settings.
            string sHardwareInventoryName = inventory.m_sLogClientSettingsName;
            string reportingMOFFilePath;

            /* Enabling hardware inventory client agent for that site */
            HardwareInventoryStatus sHardwareInventoryStatus = HardwareInventoryStatus.ENABLE;
            // The site-level hardware inventory client agent is enabled on every call, even if the
            // client settings already exist or bEnableFlag is false.
            ReturnType retVal = inventory.EnableOrDisableHardwareInventoryClientAgent(cMgr, sSiteCode, sHardwareInventoryStatus);
            if (retVal == ReturnType.FAILURE)
            {
                return MIKResult.FAILED;
            }

            /* Finding whether a particular class type is defined in custom client settings */
            bool bClientSettingsPresent = inventory.CheckForExistenceOfClientSettings(sHardwareInventoryName);
            // The class import and settings creation run only when the settings are missing and
            // bEnableFlag is true. Existing settings are never re-created, and with bEnableFlag
            // false nothing new is created.
            if ((!bClientSettingsPresent) && (bEnableFlag))
            {
                /* Retrieving the MOF file path */
                reportingMOFFilePath = inventory.GetReportingClassMOFFilePath();
                // The MOF path must be known before anything is imported. A null path stops the
                // method before the import.
                if (reportingMOFFilePath == null)
                {
                    return MIKResult.FAILED_TO_GET_MOF_FILE;
                }

                /* Create reporting class and report file */
                /* Importing the MOF file */
                retVal = inventory.ImportInventoryReport(sSiteCode, reportingMOFFilePath, "{00000000-0000-0000-0000-000000000001}", InventoryImportType.BOTH_CLASS_AND_REPORT);
                // Both the reporting class and the report come from the MOF file in one import,
                // and that import must succeed before the client settings that depend on it are
                // created.
                if (retVal == ReturnType.FAILURE)
                {
                    return MIKResult.FAILED_TO_IMPORT_MOF_FILE;
                }

                /* Now creating the custom client settings */
                retVal = inventory.CreateCustomClientSettings(cMgr, sHardwareInventoryName);
                // Created only after a successful import. If this step fails, the imported class
                // and report stay in place.
                if (retVal == ReturnType.FAILURE)
                {
                    return MIKResult.FAILED_TO_CREATE_CUSTOM_CLIENT_SETTINGS;
                }
            }

            // Also returned when the settings already existed or bEnableFlag was false, in which
            // case only the client agent was touched.
            return MIKResult.SUCCESS;
        }

        

        /// <summary>
        /// Deploys to each collection in turn and keeps going after a failure, so every collection
        /// gets an attempt. Any single failure makes the whole call return the generic FAILED code,
        /// and the individual results are not kept.
        /// </summary>
        public MIKResult DeployHardwareInventory(HardwareInventoryFeatureType sFeatureType, List<string> sCollectionList, bool bEnableFlag = true)
        {
            bool bFlag = false;
            // An empty list runs no deployments and returns SUCCESS.
            foreach (string sColl in sCollectionList)
            {
                MIKResult mRet = DeployHardwareInventory(sFeatureType, sColl, bEnableFlag);
                if (mRet != MIKResult.SUCCESS)
                {
                    bFlag = true;
                }
            }

            // bFlag records whether at least one collection failed. Example: with three
            // collections where only the second fails, all three are attempted and FAILED is
            // returned.
            if (bFlag == true)
            {
                return MIKResult.FAILED;
            }

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// This method is used to deploy the hardware inventory to the provided collection
        /// </summary>
        /// <param name="hardwareInventoryFeatureType"></param>
        /// <param name="sCollectionID"></param>
        /// <param name="bEnableFlag"></param>
        public MIKResult DeployHardwareInventory(HardwareInventoryFeatureType hardwareInventoryFeatureType, string sCollectionID, bool bEnableFlag = true)
        {
            // Requires the custom client settings to have been created first by
            // CreateHardwareInventory. This method only deploys them and never creates them.
            ConnectionManagerBase cMgr = mikSCCM.GetConnectionObject();

            log.Info("Deploying the Hardware Inventory request", "DeployHardwareInventory");
            log.Info(string.Format("Collection Name = {0}", sCollectionID), "DeployHardwareInventory");

            // * Internally used variables * //
            MsgEventArgs e = new MsgEventArgs();
            // Only null is rejected here. An empty collection string continues on to the deploy
            // call.
            if (sCollectionID == null)
            {
                log.Error("Invalid collection pool", "DeployHardwareInventory");
                return MIKResult.INVALID_COLLECTION_POOL;
            }

            // A new inventory object is created for each call, so the list overload creates one
            // for every collection.
            MIKHardwareInventory inventory = MIKHardwareInventory.CreateInventory(hardwareInventoryFeatureType, mikSCCM);
            if (inventory == null)
            {
                log.Error(string.Format("Unable to instantiate hardware inventory class for feature type \"{0}\"", hardwareInventoryFeatureType.ToString()), "DeployHardwareInventory");

                return MIKResult.INVALID_INVENTORY_FEATURE_TYPE;
            }

            /* Extracting the mandatory details for hardware inventory */
            String sSiteCode = mikSCCM.GetSiteServerCode();
            // A null site code returns before the client-settings check is made.
            if (sSiteCode == null)
            {
                return MIKResult.INVALID_SITE_CODE;
            }

            // The same settings name CreateHardwareInventory creates, so both methods agree on
            // which settings object is meant.
            string sHardwareInventoryName = inventory.m_sLogClientSettingsName;

            /* Check whether the client settings is available or not */
            bool bClientSettingsPresent = inventory.CheckForExistenceOfClientSettings(sHardwareInventoryName);
            // Deploying settings that were never created is reported as
            // FAILED_TO_DEPLOY_CUSTOM_CLIENT_SETTINGS, the same code used when the deployment
            // itself fails.
            if (!bClientSettingsPresent)
            {
                log.Error(string.Format("The client settings \"{0}\" is not yet created. Please create it before deploying", sHardwareInventoryName));
                return MIKResult.FAILED_TO_DEPLOY_CUSTOM_CLIENT_SETTINGS;
            }

            // bEnableFlag is passed through unchanged, so the same call both enables and disables
            // logging for the collection.
            ReturnType retVal = inventory.DeployCustomClientSettings(cMgr, sHardwareInventoryName, sCollectionID, bEnableFlag);
            if (retVal == ReturnType.FAILURE)
            {
                return MIKResult.FAILED_TO_DEPLOY_CUSTOM_CLIENT_SETTINGS;
            }

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Maps a policy feature type to its plugin-log inventory type and deploys it. The baseline
        /// walk calls this with bEnableFlag false.
        /// </summary>
        private MIKResult DeployPolicyLogHardwareInventory(FeatureType featureType, string sCollectionID, bool bEnableFlag = true)
        {
            // Each listed policy type maps one to one to a *_PLUGIN_LOG inventory type. The deploy
            // result is returned as is.
            switch (featureType)
            {
                case FeatureType.SURE_START_POLICY:
                    return DeployHardwareInventory(HardwareInventoryFeatureType.SURE_START_PLUGIN_LOG, sCollectionID, bEnableFlag);

                case FeatureType.DEVICE_GUARD_POLICY:
                    return DeployHardwareInventory(HardwareInventoryFeatureType.DEVICE_GUARD_PLUGIN_LOG, sCollectionID, bEnableFlag);

                case FeatureType.POWER_MGMT_POLICY:
                    return DeployHardwareInventory(HardwareInventoryFeatureType.POWER_MGMT_PLUGIN_LOG, sCollectionID, bEnableFlag);

                case FeatureType.CLIENT_SECURITY_POLICY:
                    return DeployHardwareInventory(HardwareInventoryFeatureType.CLIENT_SECURITY_PLUGIN_LOG, sCollectionID, bEnableFlag);

                case FeatureType.DEVICE_ACCESS_MANAGER_POLICY:
                    return DeployHardwareInventory(HardwareInventoryFeatureType.DEVICE_ACCESS_MANAGER_PLUGIN_LOG, sCollectionID, bEnableFlag);

                case FeatureType.TPM_FIRMWARE_UPDATE_POLICY:
                    return DeployHardwareInventory(HardwareInventoryFeatureType.TPM_FIRMWARE_UPDATE_PLUGIN_LOG, sCollectionID, bEnableFlag);

                case FeatureType.WORK_WISE_POLICY:
                    return DeployHardwareInventory(HardwareInventoryFeatureType.WORK_WISE_PLUGIN_LOG, sCollectionID, bEnableFlag);

                case FeatureType.BCU_POLICY:
                    return DeployHardwareInventory(HardwareInventoryFeatureType.BCU_PLUGIN_LOG, sCollectionID, bEnableFlag);
            }

            // Feature types with no case above count as success, and nothing is deployed for them.
            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// This method is used to create a bios password
        /// </summary>
        /// <param name="password"></param>
        /// <param name="base64Password"></param>
        /// <returns></returns>
        public MIKResult CreateBiosPassword(string password, ref string base64Password)
        {
            try
            {
                // A new helper over the shared connection is built per call. No BIOS password
                // state is kept in this class.
                MIKBIOSPassword biosPassword = new MIKBIOSPassword(mikSCCM);

                // The helper writes the encoded password into the caller's base64Password through
                // the ref parameter. On failure its specific code is returned instead of the
                // generic one.
                MIKResult retVal = biosPassword.CreateBiosPassword(password, ref base64Password);
                if (retVal != MIKResult.SUCCESS)
                {
                    log.Error("Failed to create BIOS password", "CreateBiosPassword");
                    return retVal;
                }

               return MIKResult.SUCCESS;
            }
            catch (Exception err)
            {
                log.Error("Exception occurred", err);
               return MIKResult.FAILED_TO_CREATE_BIOS_PASSWORD;
            }
        }

        /// <summary>
        /// This method is used to create and store a bios password
        /// </summary>
        /// <param name="password"></param>
        /// <param name="applyPasswordToAllCollections"></param>
        /// <returns></returns>
        public MIKResult CreateAndStoreBiosPassword(string password, bool applyPasswordToAllCollections = false)
        {
            try
            {
                // With applyPasswordToAllCollections left at its default of false, the helper
                // decides the scope. This overload gives no collection name.
                MIKBIOSPassword biosPassword = new MIKBIOSPassword(mikSCCM);
                MIKResult retVal = biosPassword.CreateAndStoreBiosPassword(password, applyPasswordToAllCollections);
                if (retVal != MIKResult.SUCCESS)
                {
                    log.Error("Failed to create & store BIOS password", "CreateAndStoreBiosPassword");
                    return retVal;
                }

                return MIKResult.SUCCESS;
            }
            catch (Exception err)
            {
                log.Error("Exception occurred", err);
                return MIKResult.FAILED_TO_STORE_BIOS_PASSWORD;
            }
        }

        /// <summary>
        /// This method is used to create and store a bios password
        /// </summary>
        /// <param name="password"></param>
        /// <param name="collectionName"></param>
        /// <returns></returns>
        public MIKResult CreateAndStoreBiosPassword(string password, string collectionName)
        {
            try
            {
                // Same as the other overload, but it targets one named collection instead of a
                // flag for all collections.
                MIKBIOSPassword biosPassword = new MIKBIOSPassword(mikSCCM);
                MIKResult retVal = biosPassword.CreateAndStoreBiosPassword(password, collectionName);
                if (retVal != MIKResult.SUCCESS)
                {
                    log.Error("Failed to create & store BIOS password", "CreateAndStoreBiosPassword");
                    return retVal;
                }

                return MIKResult.SUCCESS;
            }
            catch (Exception err)
            {
                log.Error("Exception occurred", err);
               return MIKResult.FAILED_TO_STORE_BIOS_PASSWORD;
            }
        }



        /// <summary>
        /// This method is used to retrieve the bios password
        /// </summary>
        /// <param name="base64Password"></param>
        /// <returns></returns>
        public MIKResult RetrieveBiosPassword(ref string base64Password)
        {
            try
            {
                // The helper's result is returned directly. Only exceptions are mapped to
                // FAILED_TO_RETRIEVE_BIOS_PASSWORD.
                MIKBIOSPassword biosPassword = new MIKBIOSPassword(mikSCCM);
                return biosPassword.RetrieveBiosPassword(ref base64Password);
            }
            catch (Exception err)
            {
                log.Error("Exception occurred", err);
               return MIKResult.FAILED_TO_RETRIEVE_BIOS_PASSWORD;
            }
        }

        /// <summary>
        /// This method is used to retrieve the bios password
        /// </summary>
        /// <param name="base64Password"></param>
        /// <param name="collectionName"></param>
        /// <returns></returns>
        public MIKResult RetrieveBiosPassword(ref string base64Password, string collectionName)
        {
            try
            {
                // Collection-specific version of the retrieve call above. base64Password is
                // written through the ref parameter.
                MIKBIOSPassword biosPassword = new MIKBIOSPassword(mikSCCM);
                return biosPassword.RetrieveBiosPassword(ref base64Password, collectionName);
            }
            catch (Exception err)
            {
                log.Error("Exception occurred", err);
               return MIKResult.FAILED_TO_RETRIEVE_BIOS_PASSWORD;
            }
        }

        /// <summary>
        /// This method is used to store the IA certificate
        /// </summary>
        /// <param name="pfxPath"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public MIKResult StoreIACertificate(string pfxPath, System.Security.SecureString password)
        {
            try
            {
                // The IA certificate and IA policy version methods each build a site control file
                // helper over the shared connection and use a fixed property key.
                MIKSiteControlFile siteControlFile = new MIKSiteControlFile(mikSCCM);
                // Stored under the key "IACertificate", which RetrieveIACertificate reads back.
                // The password is forwarded as a SecureString.
                return siteControlFile.StorePfxCertificateInSCCM("IACertificate", pfxPath, password);
            }
            catch (Exception err)
            {
                log.Error("Exception occurred", err);
               return MIKResult.FAILED_TO_STORE_CERTIFICATE;
            }
        }

        /// <summary>
        /// This method is used to retrieve the IA certificate
        /// </summary>
        /// <returns></returns>
        public MIKResult RetrieveIACertificate()
        {
            try
            {
                MIKSiteControlFile siteControlFile = new MIKSiteControlFile(mikSCCM);
                byte[] pfxCertificate;
                // Reads the entry stored under "IACertificate". The caller gets only the status
                // code.
                return siteControlFile.RetrievePfxCertificateFromSCCM("IACertificate", out pfxCertificate);
            }
            catch (Exception err)
            {
                log.Error("Exception occurred", err);
               return MIKResult.FAILED_TO_RETRIEVE_CERTIFICATE;
            }
        }

        /// <summary>
        /// This method is used to store the IA Policy version
        /// </summary>
        /// <param name="policyVersion"></param>
        /// <returns></returns>
        public MIKResult StoreIAPolicyVersion(string policyVersion)
        {
            try
            {
                MIKSiteControlFile siteControlFile = new MIKSiteControlFile(mikSCCM);
                // The version string is stored under "IAPolicyVersion", the same key
                // UpdateIAPolicyVersion works on.
                return siteControlFile.StorePropertyInSCCM("IAPolicyVersion", policyVersion);
            }
            catch (Exception err)
            {
                log.Error("Exception occurred", err);
               return MIKResult.FAILED_TO_STORE_PROPERTY;
            }
        }

        /// <summary>
        /// This method is used to update the IA Policy version
        /// </summary>
        /// <returns></returns>
        public MIKResult UpdateIAPolicyVersion()
        {
            try
            {
                MIKSiteControlFile siteControlFile = new MIKSiteControlFile(mikSCCM);
                // Only the key is passed, so the value written is decided entirely by
                // UpdatePropertyInSCCM. Failures map to FAILED_TO_STORE_PROPERTY, the same code
                // the store call uses.
                return siteControlFile.UpdatePropertyInSCCM("IAPolicyVersion");
            }
            catch (Exception err)
            {
                log.Error("Exception occurred", err);
                return MIKResult.FAILED_TO_STORE_PROPERTY;
            }
        }
        #endregion PublicMethods
    }
}
