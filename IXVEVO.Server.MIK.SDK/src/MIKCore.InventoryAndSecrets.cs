/*
 * Wraps the hardware-inventory, BIOS-password, certificate, policy-version and
 * configuration-baseline operations of MIKCore. Each operation builds a short-lived helper
 * (MIKHardwareInventory, MIKBIOSPassword, MIKSiteControlFile, P21Utils or MIKCI) around the shared
 * mikSCCM object and turns the outcome into a MIKResult code or a nullable result. Hardware
 * inventory is a two-step flow. CreateHardwareInventory enables the client agent and, when the
 * named client settings are absent, imports the reporting classes and creates those settings.
 * DeployHardwareInventory refuses to run until those settings exist, so creation must come first.
 * Most wrappers catch exceptions and map them to an operation-specific failure code instead of
 * letting them reach the caller.
 */
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDK.SCCM;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.Commands.ThirdParty.ComputerManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;

namespace IXVEVO.Server.MIK.SDK
{
    public partial class MIKCore
    {
        /// <summary>
        /// This method creates the hardware inventory for a particular feature type
        /// </summary>
        public MIKResult CreateHardwareInventory(HardwareInventoryFeatureType sFeatureType, bool bEnableFlag = true)
        {
            // The connection is fetched once and reused by both the agent-enable call and the
            // client-settings creation further down.
            ConnectionManagerBase connectionMgrBase = mikSCCM.GetConnectionObject();

            log.Info("Processing the Hardware Inventory request");

            MsgEventArgs args = new MsgEventArgs();
            // CreateInventory picks the inventory implementation for the feature type. A null
            // result means the type has none, and the method stops here before touching the site.
            MIKHardwareInventory hardwareInventory = MIKHardwareInventory.CreateInventory(sFeatureType, mikSCCM);
            if (hardwareInventory == null)
            {
                log.Error(string.Format("Unable to instantiate hardware inventory class for feature type \"{0}\"", sFeatureType.ToString()));
                return MIKResult.INVALID_INVENTORY_FEATURE_TYPE;
            }

            // The site code is needed by the agent-enable and MOF import steps. It is validated
            // before any of them run, so a null code leaves the site unchanged and yields
            // INVALID_SITE_CODE.
            string siteCode = mikSCCM.GetSiteServerCode();

            // The same settings name drives both the existence check and the creation step below,
            // so an existing settings object with this name suppresses the import entirely.
            string strSettingsName = hardwareInventory.m_sLogClientSettingsName;         
            string classNameSearchstring = hardwareInventory.m_sWMIClassNameSearchString;

            if (siteCode == null)
            {
                return MIKResult.INVALID_SITE_CODE;
            }

            //
            // Enable/Disable the hardware inventory client agent
            //
            HardwareInventoryStatus enableHIStatus = HardwareInventoryStatus.ENABLE;
            // bEnableFlag does not reach this call; enableHIStatus is fixed to ENABLE. The flag
            // only gates the import and settings creation that follow, so the agent step runs on
            // every call that gets this far.
            if (hardwareInventory.EnableOrDisableHardwareInventoryClientAgent(connectionMgrBase, siteCode, enableHIStatus) == ReturnType.FAILED)
            {
                return MIKResult.FAILED;
            }
            //
            // Check for the existence of the client settings. If already present do not re-create
            // This also means that if another task category is selected, then after updating the client settings
            // can be deployed, so that the hardware inventory related to all tasks are included
            // type e.g., Plugin log, SCCM-SA Info, TPM info, System restore etc.,
            //
            // Import the classes & reports only if required
            //
            if (!hardwareInventory.CheckForExistenceOfClientSettings(strSettingsName) && bEnableFlag)
            {
                //
                // Get reporting class MOF file path
                //
                string mofFilePath = hardwareInventory.GetReportingClassMOFFilePath();
                // A null MOF path is reported before anything is imported, so no partial state is
                // left on the site.
                if (mofFilePath == null)
                {
                    return MIKResult.FAILED_TO_GET_MOF_FILE;
                }

                //
                // Import the class mof file
                //
                if (hardwareInventory.ImportInventoryReport(siteCode, mofFilePath, "{00000000-0000-0000-0000-000000000001}", InventoryImportType.BOTH_CLASS_AND_REPORT) == ReturnType.FAILED)
                {
                    // Settings creation only runs after a successful import of both classes and
                    // reports.
                    return MIKResult.FAILED_TO_IMPORT_MOF_FILE;
                }

                //
                // Create the custom client settings
                //
                if (hardwareInventory.CreateCustomClientSettings(connectionMgrBase, strSettingsName) == ReturnType.FAILED)
                {
                    // If this step fails after the import succeeded, the imported classes stay in
                    // place. Because the guard above tests only for the settings, the next call
                    // will import again before retrying creation.
                    return MIKResult.FAILED_TO_CREATE_CUSTOM_CLIENT_SETTINGS;
                }
            }

            // SUCCESS is also returned when the settings already existed or bEnableFlag was false.
            // In those cases only the agent step ran.
            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// This method will deploy the hardware inventory for a particular feature type
        /// </summary>
        public MIKResult DeployHardwareInventory(HardwareInventoryFeatureType sFeatureType, List<string> sCollectionList, bool bEnableFlag = true)
        {
            // The failure flag is sticky: every collection is attempted even after one fails. An
            // empty list therefore returns SUCCESS, and a null list throws from the foreach, which
            // is not caught here.
            bool isFailed = false;
            foreach(string collection in sCollectionList)
            {
                // Each collection goes through the single-collection overload, so every
                // per-collection check (collection lookup, site code, settings existence) is
                // repeated for each entry.
                if (DeployHardwareInventory(sFeatureType, collection, bEnableFlag) != MIKResult.SUCCESS)
                {
                    isFailed = true;
                }
            }

            if (isFailed)
            {
                // The specific per-collection codes are collapsed into FAILED. For example, with
                // three collections where only the second fails, the first and third are still
                // deployed and the caller sees FAILED.
                return MIKResult.FAILED;
            }

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// This method will deploy the hardware inventory for a particular feature type
        /// </summary>
        public MIKResult DeployHardwareInventory(HardwareInventoryFeatureType hardwareInventoryFeatureType, string sCollectionName, bool bEnableFlag = true)
        {
            // The connection is only consumed by DeployCustomClientSettings at the end.
            ConnectionManagerBase connectionMgrBase = mikSCCM.GetConnectionObject();

            log.Info("Deploying the Hardware Inventory request");
            log.Info(string.Format("Collection Name = {0}", sCollectionName));

            MsgEventArgs args = new MsgEventArgs();

            //
            // Get collection ID
            //
            string collectionID = GetCollectionID(sCollectionName);
           
            if (collectionID == null)
            {
                log.Error("Invalid collection pool");
                return MIKResult.INVALID_COLLECTION_POOL;
            }

            MIKHardwareInventory hardwareInventory = MIKHardwareInventory.CreateInventory(hardwareInventoryFeatureType, mikSCCM);
            if (hardwareInventory == null)
            {
                log.Error(string.Format("Unable to instantiate hardware inventory class for feature type \"{0}\"", hardwareInventoryFeatureType.ToString()));
                return MIKResult.INVALID_INVENTORY_FEATURE_TYPE;
            }

            // The site code is only validated here, not used further in this method; a null code
            // still blocks deployment.
            string siteCode = mikSCCM.GetSiteServerCode();
            string strSettingsName = hardwareInventory.m_sLogClientSettingsName;

            if (siteCode == null)
            {
                return MIKResult.INVALID_SITE_CODE;
            }

            //
            // Check for the existence of the client settings. If already present do not re-create
            // This also means that if another task category is selected, then after updating the client settings
            // can be deployed, so that the hardware inventory related to all tasks are included
            // type e.g., Plugin log, SCCM-SA Info, TPM info, System restore etc.,
            //
            if (!hardwareInventory.CheckForExistenceOfClientSettings(strSettingsName))
            {
                // Deployment requires the settings created by CreateHardwareInventory. Their
                // absence is reported with the deploy failure code rather than a separate one, so
                // callers cannot tell it apart from a failed deployment except through the log.
                log.Error(string.Format("The client settings \"{0}\" is not yet created. Please create it before deploying", strSettingsName));
                return MIKResult.FAILED_TO_DEPLOY_CUSTOM_CLIENT_SETTINGS;
            }

            //
            // Deploy the custom client settings to the collection pool
            //
            if (hardwareInventory.DeployCustomClientSettings(connectionMgrBase, strSettingsName, collectionID, bEnableFlag) == ReturnType.FAILED)
            {
                return MIKResult.FAILED_TO_DEPLOY_CUSTOM_CLIENT_SETTINGS;
            }

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// This method will deploy the hardware inventory for a particular policy feature type
        /// </summary>
        private MIKResult DeployPolicyLogHardwareInventory(FeatureType featureType, string sCollectionName, bool bEnableFlag = true)
        {
            // Maps each policy feature to the plugin-log inventory of the same area; for example,
            // BCU_POLICY deploys BCU_PLUGIN_LOG to the named collection.
            switch (featureType)
            {
                case FeatureType.SURE_START_POLICY:
                    return DeployHardwareInventory(HardwareInventoryFeatureType.SURE_START_PLUGIN_LOG, sCollectionName, bEnableFlag);
                case FeatureType.DEVICE_GUARD_POLICY:
                    return DeployHardwareInventory(HardwareInventoryFeatureType.DEVICE_GUARD_PLUGIN_LOG, sCollectionName, bEnableFlag);
                case FeatureType.POWER_MGMT_POLICY:
                    return DeployHardwareInventory(HardwareInventoryFeatureType.POWER_MGMT_PLUGIN_LOG, sCollectionName, bEnableFlag);
                case FeatureType.CLIENT_SECURITY_POLICY:
                    return DeployHardwareInventory(HardwareInventoryFeatureType.CLIENT_SECURITY_PLUGIN_LOG, sCollectionName, bEnableFlag);
                case FeatureType.DEVICE_ACCESS_MANAGER_POLICY:
                    return DeployHardwareInventory(HardwareInventoryFeatureType.DEVICE_ACCESS_MANAGER_PLUGIN_LOG, sCollectionName, bEnableFlag);
                case FeatureType.TPM_FIRMWARE_UPDATE_POLICY:
                    return DeployHardwareInventory(HardwareInventoryFeatureType.TPM_FIRMWARE_UPDATE_PLUGIN_LOG, sCollectionName, bEnableFlag);
                case FeatureType.WORK_WISE_POLICY:
                    return DeployHardwareInventory(HardwareInventoryFeatureType.WORK_WISE_PLUGIN_LOG, sCollectionName, bEnableFlag);
                case FeatureType.BCU_POLICY:
                    return DeployHardwareInventory(HardwareInventoryFeatureType.BCU_PLUGIN_LOG, sCollectionName, bEnableFlag);
            }

            // Feature types without a plugin-log mapping fall through to SUCCESS without deploying
            // anything, so callers can pass any policy type.
            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// This method will create the Base64 encoded BIOS password
        /// </summary>
        public MIKResult CreateBiosPassword(string password, ref string base64Password)
        {
            try
            {
                // A new MIKBIOSPassword is built per call, so no password state is kept on MIKCore
                // between calls.
                MIKBIOSPassword mikBiosPassword = new MIKBIOSPassword(mikSCCM);                

                // The encoded value comes back through the ref parameter. A non-success code from
                // the helper is returned as-is after logging, while thrown exceptions become
                // FAILED_TO_CREATE_BIOS_PASSWORD.
                MIKResult result = mikBiosPassword.CreateBiosPassword(password, ref base64Password);
                if (result != MIKResult.SUCCESS)
                {
                    log.Error("Failed to create BIOS password");
                    return result;
                }

                return MIKResult.SUCCESS;
            }
            catch (Exception exception)
            {
                log.Error("Exception occurred", exception);
                return MIKResult.FAILED_TO_CREATE_BIOS_PASSWORD;
            }
        }

        /// <summary>
        /// Create & Store BIOS password
        /// </summary>
        public MIKResult CreateAndStoreBiosPassword(string password, bool applyPasswordToAllCollections = false)
        {
            try
            {
                MIKBIOSPassword mikBiosPassword = new MIKBIOSPassword(mikSCCM);

                // applyPasswordToAllCollections is forwarded unchanged. Helper failure codes pass
                // through, and exceptions are reported as FAILED_TO_STORE_BIOS_PASSWORD.
                MIKResult result = mikBiosPassword.CreateAndStoreBiosPassword(password, applyPasswordToAllCollections);
                if (result != MIKResult.SUCCESS)
                {
                    log.Error("Failed to create & store BIOS password");
                    return result;
                }

                return MIKResult.SUCCESS;
            }
            catch (Exception exception)
            {
                log.Error("Exception occurred", exception);
                return MIKResult.FAILED_TO_STORE_BIOS_PASSWORD;
            }
        }

        /// <summary>
        /// Create & Store BIOS password
        /// </summary>
        public MIKResult CreateAndStoreBiosPassword(string password, string collectionName)
        {
            try
            {
                MIKBIOSPassword mikBiosPassword = new MIKBIOSPassword(mikSCCM);

                // This overload scopes the stored password to one collection name; its error
                // mapping matches the other store overload.
                MIKResult result = mikBiosPassword.CreateAndStoreBiosPassword(password, collectionName);
                if (result != MIKResult.SUCCESS)
                {
                    log.Error("Failed to create & store BIOS password");
                    return result;
                }

                return MIKResult.SUCCESS;
            }
            catch (Exception exception)
            {
                log.Error("Exception occurred", exception);
                return MIKResult.FAILED_TO_STORE_BIOS_PASSWORD;
            }
        }

        /// <summary>
        /// Retrieve BIOS password
        /// </summary>
        public MIKResult RetrieveBiosPassword(ref string base64Password)
        {
            try
            {
                MIKBIOSPassword mikBiosPassword = new MIKBIOSPassword(mikSCCM);
                // The helper result is returned directly without extra logging. On an exception,
                // base64Password is not reset here, so callers should rely on the returned code
                // rather than on the string.
                return mikBiosPassword.RetrieveBiosPassword(ref base64Password);
            }
            catch (Exception exception)
            {
                log.Error("Exception occurred", exception);
                return MIKResult.FAILED_TO_RETRIEVE_BIOS_PASSWORD;
            }
        }

        /// <summary>
        /// Retrieve BIOS password
        /// </summary>
        public MIKResult RetrieveBiosPassword(ref string base64Password, string collectionName)
        {
            try
            {
                MIKBIOSPassword mikBiosPassword = new MIKBIOSPassword(mikSCCM);
                // Collection-scoped counterpart of the retrieval above, with the same exception
                // mapping.
                return mikBiosPassword.RetrieveBiosPassword(ref base64Password, collectionName);
            }
            catch (Exception exception)
            {
                log.Error("Exception occurred", exception);
                return MIKResult.FAILED_TO_RETRIEVE_BIOS_PASSWORD;
            }
        }

        /// <summary>
        /// This method will store the IA Certificate in SCCM
        /// </summary>
        public MIKResult StoreIACertificate(string pfxPath, SecureString password)
        {
            try
            {
                MIKSiteControlFile mikSiteControlFile = new MIKSiteControlFile(mikSCCM);
                // The certificate is stored under the fixed name "IACertificate", which
                // RetrieveIACertificate reads back. Renaming one without the other would break
                // retrieval.
                return mikSiteControlFile.StorePfxCertificateInSCCM("IACertificate", pfxPath, password);
            }
            catch (Exception exception)
            {
                log.Error("Exception occurred", exception);
                return MIKResult.FAILED_TO_STORE_CERTIFICATE;
            }
        }

        /// <summary>
        /// This method will retrieve the IA Certificate from SCCM
        /// </summary>
        public MIKResult RetrieveIACertificate()
        {
            try
            {
                MIKSiteControlFile mikSiteControlFile = new MIKSiteControlFile(mikSCCM);
                byte[] certificateData;

                // Only the MIKResult reaches the caller, so this call reports whether the stored
                // certificate can be read under that name.
                return mikSiteControlFile.RetrievePfxCertificateFromSCCM("IACertificate", out certificateData);
            }
            catch (Exception exception)
            {
                log.Error("Exception occurred", exception);
                return MIKResult.FAILED_TO_RETRIEVE_CERTIFICATE;
            }
        }

        /// <summary>
        /// This method will store the IA Policy version in SCCM
        /// </summary>
        public MIKResult StoreIAPolicyVersion(string policyVersion)
        {
            try
            {
                MIKSiteControlFile mikSiteControlFile = new MIKSiteControlFile(mikSCCM);
                // "IAPolicyVersion" is the single property key shared by the store, update,
                // retrieve and next-version methods.
                return mikSiteControlFile.StorePropertyInSCCM("IAPolicyVersion", policyVersion);
            }
            catch (Exception exception)
            {
                log.Error("Exception occurred", exception);
                return MIKResult.FAILED_TO_STORE_PROPERTY;
            }
        }

        /// <summary>
        /// Update the IA Policy version in SCCM
        /// </summary>
        public MIKResult UpdateIAPolicyVersion()
        {
            try
            {
                MIKSiteControlFile mikSiteControlFile = new MIKSiteControlFile(mikSCCM);
                // Only the property name is passed, so the new value is decided by
                // UpdatePropertyInSCCM. Exceptions map to the same code as a failed store.
                return mikSiteControlFile.UpdatePropertyInSCCM("IAPolicyVersion");
            }
            catch (Exception exception)
            {
                log.Error("Exception occurred", exception);
                return MIKResult.FAILED_TO_STORE_PROPERTY;
            }
        }

        /// <summary>
        /// This method will retrieve the IA Policy version from SCCM
        /// </summary>
        public MIKResult RetrieveIAPolicyVersion(out string policyVersion)
        {
            try
            {
                MIKSiteControlFile mikSiteControlFile = new MIKSiteControlFile(mikSCCM);
                return mikSiteControlFile.RetrievePropertyFromSCCM("IAPolicyVersion", out policyVersion);
            }
            catch (Exception exception)
            {
                // An out parameter must be assigned on every path, so the exception path sets "0",
                // the same default RetrieveNextIAPolicyVersion treats as no version.
                policyVersion = "0";
                log.Error("Exception occurred", exception);
                return MIKResult.FAILED_TO_RETRIEVE_PROPERTY;
            }
        }

        /// <summary>
        /// This method will retrieve the next IA Policy version from SCCM
        /// </summary>
        public MIKResult RetrieveNextIAPolicyVersion(out string policyVersion)
        {
            MIKResult result = MIKResult.SUCCESS;
            // Pre-assigning "0" gives the out parameter a value before the try block, as the
            // compiler requires for the exception path.
            policyVersion = "0";

            try
            {
                MIKSiteControlFile mikSiteControlFile = new MIKSiteControlFile(mikSCCM);                
                // The retrieval result is kept and returned even when it is a failure code. The
                // incremented version below is still computed, so callers must check the code
                // before trusting the value.
                result = mikSiteControlFile.RetrievePropertyFromSCCM("IAPolicyVersion", out policyVersion);

                int nPolicyVersion = 0;
                try
                {
                    // Convert.ToInt32 returns 0 for a null string. Non-numeric text or a value
                    // beyond the Int32 range throws, and the catch below also falls back to 0.
                    nPolicyVersion = Convert.ToInt32(policyVersion);
                }
                catch (Exception)
                {
                    nPolicyVersion = 0;
                }

                // Worked examples: a stored "7" yields "8"; a missing, empty or unparsable value
                // yields "1".
                nPolicyVersion = nPolicyVersion + 1;
                policyVersion = nPolicyVersion.ToString();
                return result;
            }
            catch (Exception exception)
            {
                // "1" here matches the result a version of 0 would give, so a failed lookup still
                // proposes the first version.
                policyVersion = "1";
                log.Error("Exception occurred", exception);
                return MIKResult.FAILED_TO_RETRIEVE_PROPERTY;
            }
        }

        /// <summary>
        /// This method will store the specified P21 certificate
        /// </summary>
        public MIKResult StoreP21Certificate(P21Certificate p21Certificate, string filePath, SecureString password)
        {
            string propertyName = "";
            // Only SIGN and KEY_ENFORCEMENT map to a property key from P21Data; any other value
            // leaves propertyName empty.
            switch (p21Certificate)
            {
                case P21Certificate.SIGN:
                    propertyName = P21Data.sP21CertificateSKKey;
                    break;
                case P21Certificate.KEY_ENFORCEMENT:
                    propertyName = P21Data.sP21CertificateKEKey;
                    break;
            }

            // An unmapped certificate type is rejected here, before any helper is created or file
            // is read.
            if (propertyName.Equals(""))
            {
                log.Error("Invalid request to store certificate");
                return MIKResult.FAILED_TO_STORE_CERTIFICATE;
            }

            try
            {
                P21Utils p21Utils = new P21Utils(mikSCCM);
                // Helper failure codes pass through unchanged; only thrown exceptions become
                // FAILED_TO_STORE_CERTIFICATE.
                MIKResult result = p21Utils.StoreP21Certificate(propertyName, filePath, password);
                if (result != MIKResult.SUCCESS)
                {
                    return result;
                }

                return MIKResult.SUCCESS;
            }
            catch (Exception exception)
            {
                log.Error("Exception occurred", exception);
                return MIKResult.FAILED_TO_STORE_CERTIFICATE;
            }
        }

        /// <summary>
        /// Check for the existence of P21 KEK Public key
        /// </summary>
        public MIKResult CheckForP21KEKKey()
        {
            try
            {
                MIKSiteControlFile mikSiteControlFile = new MIKSiteControlFile(mikSCCM);
                byte[] certificateData;

                // Reads back the key that StoreP21Certificate uses for KEY_ENFORCEMENT. The bytes
                // are not needed here, so the result code alone serves as the presence test.
                return mikSiteControlFile.RetrievePfxCertificateFromSCCM(P21Data.sP21CertificateKEKey, out certificateData);
            }
            catch (Exception exception)
            {
                log.Error("Exception occurred", exception);
                return MIKResult.FAILED_TO_RETRIEVE_CERTIFICATE;
            }
        }

        /// <summary>
        /// Fetches the List of all CI Baselines
        /// </summary>
        public List<BaselineConfigurationItem> GetAllConfigurationBaselines()
        {
            // Stays null unless the helper fills it, so callers must handle null on both the
            // failure and exception paths.
            List<BaselineConfigurationItem> configurationBaselineCollection = null;

            try
            {
                MIKCI mikCI = new MIKCI(mikSCCM);
                if (mikCI == null)
                {
                    log.Error("Unable to create instance of MIKCI");
                    return configurationBaselineCollection;
                }

                // The list comes straight from the out parameter, with no filtering.
                mikCI.GetAllConfigurationBaselines(out configurationBaselineCollection);
                return configurationBaselineCollection;
            }
            catch (Exception exception)
            {
                log.Error("Exception occurred", exception);
                return configurationBaselineCollection;
            }
        }

        /// <summary>
        /// This function fetches the Configuration baselines containing the specified feature type (NOT / NON)
        /// </summary>
        public List<BaselineConfigurationItem> GetSpecificConfigurationBaselines(FeatureType featureType, bool enableNotCondition = false)
        {
            List<BaselineConfigurationItem> configurationBaselineCollection = null;

            try
            {
                MIKCI mikCI = new MIKCI(mikSCCM);
                if (mikCI == null)
                {
                    log.Error("Unable to create instance of MIKCI");
                    return configurationBaselineCollection;
                }

                mikCI.GetAllConfigurationBaselines(out configurationBaselineCollection);
                // A null list from the helper skips filtering and is returned as null.
                if (configurationBaselineCollection != null)
                {
                    // Iterating from the end keeps RemoveAt from shifting entries that have not
                    // been visited yet. For example, in a list of three, removing index 2 leaves
                    // indexes 0 and 1 in place for the remaining checks.
                    for (int count = configurationBaselineCollection.Count - 1; count > -1; count--)
                    {
                        // A baseline counts as containing the feature when
                        // GetSpecificConfigurationItemFromBaseline finds a matching item in it,
                        // that is, returns non-null.
                        ConfigurationItemInfo configurationItemInfo = GetSpecificConfigurationItemFromBaseline(featureType, configurationBaselineCollection[count]);
                        // With enableNotCondition false, only baselines containing the feature are
                        // kept; with true, only those lacking it are kept. Either way the helper's
                        // list is filtered in place and returned.
                        if (!enableNotCondition)
                        {
                            if (configurationItemInfo == null)
                            {
                                configurationBaselineCollection.RemoveAt(count);
                            }
                        }
                        else
                        {
                            if (configurationItemInfo != null)
                            {
                                configurationBaselineCollection.RemoveAt(count);
                            }
                        }
                    }
                }

                return configurationBaselineCollection;
            }
            catch (Exception exception)
            {
                log.Error("Exception occurred", exception);
                return configurationBaselineCollection;
            }
        }

        /// <summary>
        /// This function fetches the Configuration baselines
        /// </summary>
        public List<BaselineConfigurationItem> GetSpecificConfigurationBaselines(string recipeName, bool enableNotCondition = false)
        {
            List<BaselineConfigurationItem> configurationBaselineCollection = null;

            try
            {
                MIKCI mikCI = new MIKCI(mikSCCM);
                if (mikCI == null)
                {
                    log.Error("Unable to create instance of MIKCI");
                    return configurationBaselineCollection;
                }

                // The full baseline list from the helper is returned as fetched.
                mikCI.GetAllConfigurationBaselines(out configurationBaselineCollection);

                return configurationBaselineCollection;
            }
            catch (Exception)
            {
                // Exceptions here yield null without logging, unlike the feature-type overload.
                return null;
            }
        }

        /// <summary>
        /// Get all configuration items from baseline
        /// </summary>
        public ConfigurationBaselineInfo GetAllConfigurationItemsFromBaseline(BaselineConfigurationItem configurationBaseline)
        {
            try
            {
                // Both overloads delegate to GetAllConfigurationItemsFromBaselineInternalCall.
                // This wrapper only adds logging and turns exceptions into a null result.
                return GetAllConfigurationItemsFromBaselineInternalCall(configurationBaseline);
            }
            catch (Exception exception)
            {
                log.Error("Exception occurred", exception);
                return null;
            }
        }

        /// <summary>
        /// Get all configuration items from baseline
        /// </summary>
        public ConfigurationBaselineInfo GetAllConfigurationItemsFromBaseline(ConfigurationBaselineProperties configurationBaselineProperties)
        {
            try
            {
                // Same behaviour as the BaselineConfigurationItem overload, but starting from
                // ConfigurationBaselineProperties; callers must check for null either way.
                return GetAllConfigurationItemsFromBaselineInternalCall(configurationBaselineProperties);
            }
            catch (Exception exception)
            {
                log.Error("Exception occurred", exception);
                return null;
            }
        }
    }
}
