using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.ConfigurationManagement.ManagementProvider;
using IXVEVO.Server.MIK.Common;
using com.hp.dfm.biosalias;
using IXVEVO.Server.MIK.Logger;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// BCU Data class used for QueueMgmt [Instance] Get/Set functionlaity.
    /// </summary>
    public class BCUData
    {
        public bool propertyEnforcement;
        public PropertyAccessMode propertyAccessMode;
        public dynamic propertyValue;
        public List<AliasSetting.SettingDefinition> propertyBIOSName;

        /// <summary>
        /// Default contructor for BCUData.
        /// </summary>
        public BCUData()
        {
            // By default a new object is enforced, readable and writable, and has no value.
            propertyEnforcement = true;
            propertyAccessMode = PropertyAccessMode.RD_WR;
            propertyValue = null;
            propertyBIOSName = null;
        }

        /// <summary>
        /// ToString function fetches current instance's stringified value.
        /// </summary>
        public override string ToString()
        {
            // The value's own ToString is used, resolved at runtime because the field is dynamic.
            return (propertyValue != null) ? "Property Value: " + propertyValue.ToString() : "BCU Property Value is null.";
        }

        /// <summary>
        /// Overloaded contructor for BCUData
        /// </summary>
        /// <param name="propertyEnforcement">Enfore property</param>
        /// <param name="propertyAccessMode">Access mode for property.</param>
        /// <param name="propertyValue">Property value.</param>
        public BCUData(bool propertyEnforcement, PropertyAccessMode propertyAccessMode, Object propertyValue)
        {
            // This constructor leaves propertyBIOSName at its default of null.
            this.propertyEnforcement = propertyEnforcement;
            this.propertyAccessMode = propertyAccessMode;
            this.propertyValue = propertyValue;
        }

        /// <summary>
        /// Member function to initialize BCUData object.
        /// </summary>
        /// <param name="propertyEnforcement">Enforce property</param>
        /// <param name="propertyAccessMode">Access mode for property.</param>
        /// <param name="propertyValue">Property value.</param>
        public void FillBCUData(bool propertyEnforcement, PropertyAccessMode propertyAccessMode, Object propertyValue)
        {
            // propertyBIOSName is not changed by this method.
            this.propertyEnforcement = propertyEnforcement;
            this.propertyAccessMode = propertyAccessMode;
            this.propertyValue = propertyValue;
        }

        /// <summary>
        /// Member funuction to copre two objects.
        /// </summary>
        /// <param name="other">BCU Object for comparison.</param>
        /// <returns></returns>
        public bool Equals(BCUData other)
        {
            // propertyValue is dynamic, so == is resolved at runtime from the two values' actual
            // types. A null other throws before anything is compared.
            if (propertyEnforcement == other.propertyEnforcement && propertyAccessMode == other.propertyAccessMode && propertyValue == other.propertyValue)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Base for each log inventory type. Subclasses fill in the MOF file names, the client settings
    /// name and the class search string in their constructors.
    /// </summary>
    public abstract class MIKHardwareInventory : MIKClientSettings
    {
        /// <summary>
        /// HardwareInventoryReportID
        /// </summary>
        public const string sHardwareInventoryReportID = "{00000000-0000-0000-0000-000000000001}";
        /// <summary>
        /// Class used for logging
        /// </summary>
        private static ILogger log = null;
        /// <summary>
        /// Class used to Create new Hardware Inventory
        /// </summary>
        private MIKSCCM mikSCCM;
        /// <summary>
        /// Configuration file
        /// </summary>
        private const string sConfigurationFile = "configuration.mof";
        /// <summary>
        /// Configuration file path in current system
        /// </summary>
        private string sConfigurationFilePath = "";
        /// <summary>
        /// start of the string to be appended into configuration file
        /// </summary>
        private string sExtensionStartTag = "//<<START IXVEVO MIK EXTENSION>>";
        /// <summary>
        /// end of the string to be appended into configuration file
        /// </summary>
        private string sExtensionEndTag = "//<<END IXVEVO MIK EXTENSION>>";
        /// <summary>
        /// To save Log reporting class MOF file name
        /// </summary>
        protected string m_sLogReportingClassMOFFile;
        /// <summary>
        /// To save Log Data class MOF file name
        /// </summary>
        protected string m_sLogDataClassMOFFile;
        /// <summary>
        /// To be searched class in configuration.mof file
        /// </summary>
        public string m_sWMIClassNameSearchString;
        /// <summary>
        /// Client settings name
        /// </summary>
        public string m_sLogClientSettingsName;
        /// <summary>
        /// Default inbox path where hardware inventory will save client info
        /// </summary>
        private string sHardwareInventoryInboxPath = "%ProgramW6432%\\Microsoft Configuration Manager\\inboxes\\clifiles.src\\hinv";
        /// <summary>
        /// parameterized constructor to initialize the MIKHardwareInventory object and clientsettings for plugin
        /// </summary>
        /// <param name="mikSCCM"></param>
        public MIKHardwareInventory(MIKSCCM mikSCCM) : base(mikSCCM)
        {
            // The logger is set before any method that logs can run.
            log = LogService.GetInstance();
            this.mikSCCM = mikSCCM;
        }

        /// <summary>
        /// Function to create and return hardware inventory object.
        /// </summary>
        /// <param name="hardwareInventoryFeatureType">Hardware Inventory feature type.</param>
        /// <param name="mikSCCM">MIKSCCM object.</param>
        /// <returns></returns>
        public static MIKHardwareInventory CreateInventory(HardwareInventoryFeatureType hardwareInventoryFeatureType, MIKSCCM mikSCCM)
        {
            // An unknown feature type returns null, so callers must check for null before use.
            switch (hardwareInventoryFeatureType)
            {
                case HardwareInventoryFeatureType.SS_AUDIT_LOG:
                    return new SSAuditLogInventory(mikSCCM);

                case HardwareInventoryFeatureType.IPM_PLUS_LOG:
                    return new IPMPlusLogInventory(mikSCCM);

                case HardwareInventoryFeatureType.SURE_START_PLUGIN_LOG:
                    return new SureStartPluginLogInventory(mikSCCM);

                case HardwareInventoryFeatureType.DEVICE_GUARD_PLUGIN_LOG:
                    return new DeviceGuardPluginLogInventory(mikSCCM);

                case HardwareInventoryFeatureType.POWER_MGMT_PLUGIN_LOG:
                    return new PowerMgmtPluginLogInventory(mikSCCM);

                case HardwareInventoryFeatureType.CLIENT_SECURITY_PLUGIN_LOG:
                    return new ClientSecurityPluginLogInventory(mikSCCM);

                case HardwareInventoryFeatureType.DEVICE_ACCESS_MANAGER_PLUGIN_LOG:
                    return new DeviceAccessManagerPluginLogInventory(mikSCCM);

                case HardwareInventoryFeatureType.TPM_FIRMWARE_UPDATE_PLUGIN_LOG:
                    return new TPMFirmwareUpdatePluginLogInventory(mikSCCM);

                case HardwareInventoryFeatureType.WORK_WISE_PLUGIN_LOG:
                    return new WorkWisePluginLogInventory(mikSCCM);

                case HardwareInventoryFeatureType.BCU_PLUGIN_LOG:
                    return new BCUPluginLogInventory(mikSCCM);

                default:
                    return null;
            }
        }

        /// <summary>
        /// To retrieve inbox path from registry
        /// </summary>
        /// <returns></returns>
        private string GetHardwareInventoryInboxPath()
        {
            // A registry value overrides the built-in inbox path. When the value is absent, the
            // read gives null and the default is kept.
            string sValue = WinRegistry.Read(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\IXVEVO\MIK\Paths", "HardwareInventoryInboxPath");
            string sPath = sHardwareInventoryInboxPath;
            if (sValue != null)
            {
                sPath = sValue;
            }

            log.Info(String.Format("sHardwareInventoryInboxPath = {0}", sPath), "GetHardwareInventoryInboxPath");

            // Expansion runs after the override is chosen, so a registry value may also contain
            // variables such as %ProgramW6432%.
            sPath = Environment.ExpandEnvironmentVariables(sPath);

            log.Info(String.Format("Hardware Inventory Inbox Path = {0}", sPath), "GetHardwareInventoryInboxPath");
            return sPath;
        }

        /// <summary>
        /// To check for the existence of configuration.mof file
        /// </summary>
        /// <returns></returns>
        public bool CheckForExistenceofConfigurationMOFFile()
        {
            // File.Exists returns false for an empty or invalid path rather than throwing.
            if (!File.Exists(sConfigurationFilePath))
            {
                log.Error(String.Format("Configuration file \"{0}\" doesn't exist", sConfigurationFilePath), "CheckForExistenceofConfigurationMOFFile");
                return false;
            }

            string sLogMessage = String.Format("Configuration file \"{0}\" exists", sConfigurationFilePath);
            log.Info(sLogMessage, "CheckForExistenceofConfigurationMOFFile");
            return true;
        }

        /// <summary>
        /// Adds or refreshes the extension block that contains sSearchClassString in the
        /// configuration file. Returns true after a write, and false when the file or the resource
        /// cannot be read.
        /// </summary>
        public bool AddDataClassToConfigurationMOF(string sSearchClassString, string sDataClassPath)
        {
            string sOriginalString = null;
            string sNewString = null;
            string sEncodedString = null;
            string sStartTag = null;
            string sEndTag = null;

            log.Info(String.Format("Adding Data Class present at \"{0}\" to configuration.mof", sDataClassPath), "AddDataClassToConfigurationMOF");

            // Open and load configuration.mof
            try
            {
                // Read configuration.mof file
                StreamReader srConfig = new StreamReader(sConfigurationFilePath);
                // The whole file is held in memory and later rewritten in full. Nothing is written
                // if reading fails.
                sOriginalString = srConfig.ReadToEnd();
                srConfig.Close();

                // Read MOF class definition from the embedded resource
                sEncodedString = Resource.GetEmbeddedResourceStreamData(sDataClassPath);
                // A null resource means no such embedded MOF. The configuration file is left
                // untouched in that case.
                if (sEncodedString == null)
                {
                    log.Error(String.Format("Unable to retrieve embedded resource MOF file \"{0}\"", sDataClassPath), "AddDataClassToConfigurationMOF");
                    return false;
                }
            }
            catch (Exception)
            {
                log.Error(String.Format("Unable to retrieve embedded resource MOF file \"{0}\"", sDataClassPath), "AddDataClassToConfigurationMOF");
                return false;
            }

            // Scan through Original string to check for data class extensions and whether the new class already
            // exists in configuration.mof
            int iScanOffset = 0;
            while (iScanOffset < sOriginalString.Length)
            {
                // Tags are matched without regard to case, so an edited marker in other casing is
                // still found.
                int iStartMarker = sOriginalString.IndexOf(sExtensionStartTag, iScanOffset, StringComparison.CurrentCultureIgnoreCase);
                int iEndMarker = sOriginalString.IndexOf(sExtensionEndTag, iScanOffset, StringComparison.CurrentCultureIgnoreCase);
                // Both markers must be found. A lone start or end tag counts as no block, and
                // scanning stops.
                if (iStartMarker != -1 && iEndMarker != -1)
                {
                    sStartTag = sExtensionStartTag + "\n";
                    sEndTag = sExtensionEndTag + "\n";
                    // The class name is searched only between the start tag and the start of the
                    // end tag, so a match outside an extension block is not counted. The count is
                    // iEndMarker - iStartMarker, e.g. start 100 and end 400 searches 300
                    // characters.
                    int iSearchIndex = sOriginalString.IndexOf(sSearchClassString, iStartMarker, iEndMarker - iStartMarker, StringComparison.CurrentCultureIgnoreCase);
                    if (iSearchIndex >= 0)
                    {
                        // Class already exists
                        sNewString = sOriginalString.Remove(iStartMarker, iEndMarker - iStartMarker + sExtensionEndTag.Length);
                        sNewString = sNewString.Insert(iStartMarker, sStartTag);
                        // Each insert offset adds the lengths of what was inserted before it. If
                        // the order of these three inserts changes, the offsets must change too.
                        sNewString = sNewString.Insert(iStartMarker + sStartTag.Length, sEncodedString);
                        sNewString = sNewString.Insert(iStartMarker + sStartTag.Length + sEncodedString.Length, sEndTag);

                        // Save updated configuration.mof
                        StreamWriter swConfig = new StreamWriter(sConfigurationFilePath);
                        swConfig.Write(sNewString);
                        swConfig.Close();

                        return true;
                    }
                    // Scanning resumes just past this end tag so the next block can be found. With
                    // a 20-character end tag at 400, the next search starts at 420.
                    iScanOffset = iEndMarker + sExtensionEndTag.Length;
                }
                else
                {
                    // This ends the loop. The offset then equals the file length, so the new block
                    // below is always appended at the end.
                    iScanOffset = sOriginalString.Length;
                }
            }

            // Class not found. Create new Data Class extensions close to the end of the file
            sStartTag = "\n" + sExtensionStartTag + "\n";
            sEndTag = "\n" + sExtensionEndTag + "\n";
            sNewString = sOriginalString.Insert(iScanOffset, sStartTag);
            sNewString = sNewString.Insert(iScanOffset + sStartTag.Length, sEncodedString);
            // The end tag goes at the current end of the string. Since the block was inserted at
            // the end, it follows the class text directly.
            sNewString = sNewString.Insert(sNewString.Length, sEndTag);

            // Save updated configuration.mof
            StreamWriter swrConfig = new StreamWriter(sConfigurationFilePath);
            swrConfig.Write(sNewString);
            swrConfig.Close();

            return true;
        }

        public ReturnType EnableOrDisableHardwareInventoryClientAgent(ConnectionManagerBase connection, string sSiteCode, HardwareInventoryStatus enableDisableFlag)
        {
            if (enableDisableFlag == HardwareInventoryStatus.DISABLE)
            {
                log.Info("Disabling the Hardware Inventory Client Agent", "EnableOrDisableHardwareInventoryClientAgent");
            }
            else
            {
                log.Info("Enabling the Hardware Inventory Client Agent", "EnableOrDisableHardwareInventoryClientAgent");
            }

            try
            {
                // For every environment bitness:
                //  - Get the Hardware Inventory client component
                //  - Update its Status (i.e., enable/disable Hardware Inventory)
                //  - Save the update into ConfigMgr
                for (int fileType = 1; fileType <= 2; fileType++)
                {
                    // The same component is updated once for FileType 1 and once for FileType 2.
                    // An exception on the first leaves the second unchanged.
                    IResultObject resultObject = connection.GetInstance(String.Format(@"SMS_SCI_ClientComp.FileType={0},ItemType='Client Component',SiteCode='{1}',ItemName='Hardware Inventory Agent'", fileType, sSiteCode));
                    // The "D" format writes the enum's numeric value, not its name, into Flags.
                    resultObject["Flags"].StringValue = enableDisableFlag.ToString("D");
                    resultObject.Put();
                }
                return ReturnType.SUCCESS;
            }
            catch (SmsException sex)
            {
                log.Error("Exception occurred while enabling/disabling hardware inventory client agent", sex, "EnableOrDisableHardwareInventoryClientAgent");
                return ReturnType.FAILURE;
            }
        }

        public ReturnType ImportInventoryReport(string sSiteCode, string sMOFFilePath, string sInventoryReportID = sHardwareInventoryReportID, InventoryImportType importOption = InventoryImportType.BOTH_CLASS_AND_REPORT)
        {
            string sEncoded = null;

            // Read MOF class definition from the embedded resource
            try
            {
                // Any failure to load the resource, thrown or null, returns FAILURE before a
                // connection is used.
                sEncoded = Resource.GetEmbeddedResourceStreamData(sMOFFilePath);
                if (sEncoded == null)
                {
                    log.Error(String.Format("Unable to retrieve embedded resource MOF file \"{0}\"", sMOFFilePath), "ImportInventoryReport");
                    return ReturnType.FAILURE;
                }
            }
            catch (Exception)
            {
                log.Error(String.Format("Unable to retrieve embedded resource MOF file \"{0}\"", sMOFFilePath), "ImportInventoryReport");
                return ReturnType.FAILURE;
            }

            ConnectionManagerBase connection = mikSCCM.GetConnectionObject();
            try
            {
                Dictionary<string, object> inParams = new Dictionary<string, object>();
                inParams["InventoryReportID"] = sInventoryReportID;
                // The import type is passed as its numeric value cast to uint.
                inParams["ImportType"] = (uint)importOption;
                inParams["MofBuffer"] = sEncoded;
                IResultObject outParams = connection.ExecuteMethod(@"SMS_InventoryReport", @"ImportInventoryReport", inParams);
                // IntegerValue is cast to uint, so a negative provider value becomes a large
                // unsigned code.
                uint uStatusCode = (uint)outParams[@"StatusCode"].IntegerValue;

                // uStatusCode should be 0 if the method succeeded.
                // Rebuilding ActiveX and repoting class not needed, as they are taken care with MIF Import method.
                // If the report was not imported, the method returns 0, but ImportComplete property is FALSE.
                if (uStatusCode == 0)
                {
                    log.Info(String.Format("ImportInventoryReport for file {0} succeed", sMOFFilePath), "ImportInventoryReport");
                    return ReturnType.SUCCESS;
                }
                else
                {
                    log.Error(String.Format("ImportInventoryReport for file {0} failed with error code:{1} ", sMOFFilePath, uStatusCode), "ImportInventoryReport");
                    return ReturnType.FAILURE;
                }
            }
            catch (Exception ex)
            {
                log.Error(String.Format("Failed to execute ImportInventoryReport for file {0}", sMOFFilePath), ex, "ImportInventoryReport");
                return ReturnType.FAILURE;
            }
        }

        /// <summary>
        /// To create custom client settings that can later be applied for client
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="sClientSettingsName"></param>
        /// <returns></returns>
        public ReturnType CreateCustomClientSettings(ConnectionManagerBase connection, string sClientSettingsName)
        {
            log.Info(String.Format("Creating custom client settings with name \"{0}\"", sClientSettingsName), "CreateCustomClientSettings");
            try
            {
                // Create a new embedded object to contain the agent configuration
                IResultObject agentConfig = connection.CreateEmbeddedObjectInstance("SMS_HardwareInventoryAgentConfig");
                // Every custom setting created here uses the same fixed report ID.
                agentConfig["InventoryReportID"].StringValue = sHardwareInventoryReportID;
                // Collect MOF and reconcile changes
                agentConfig["MIFCollection"].IntegerValue = 4;
                // Agent should be enabled
                agentConfig["Enabled"].IntegerValue = 1;
                // Set schedule
                agentConfig["Schedule"].StringValue = "0001200000100008";

                // Build a list of agent configurations - in this case, only one entry is needed
                List<IResultObject> agentConfigs = new List<IResultObject>();
                agentConfigs.Add(agentConfig);

                // Create the custom client settings and set the agent configurations
                IResultObject custom = connection.CreateInstance("SMS_ClientSettings");
                custom["Name"].StringValue = sClientSettingsName;
                custom.SetArrayItems("AgentConfigurations", agentConfigs);

                // Save the client settings to the provider
                custom.Put();
                log.Info("Saved custom client settings", "CreateCustomClientSettings");
                return ReturnType.SUCCESS;
            }
            catch (SmsException sex)
            {
                log.Info("Unable to apply custom client settings", sex, "CreateCustomClientSettings");
                return ReturnType.FAILURE;
            }
        }

        /// <summary>
        /// To deploy the custom client settings created for any hardware inventory feature log
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="sClientSettingsName"></param>
        /// <param name="sTargetCollectionID"></param>
        /// <param name="bEnableFlag"></param>
        /// <returns></returns>
        public ReturnType DeployCustomClientSettings(ConnectionManagerBase connection, string sClientSettingsName, string sTargetCollectionID, bool bEnableFlag = true)
        {
            log.Info(String.Format("Deploying custom client settings with name \"{0}\" on collection id \"{1}\"", sClientSettingsName, sTargetCollectionID), "DeployCustomClientSettings");

            IResultObject resultObject;
            int iClientSettingsID = 0;

            // Get client settings instance
            string sClientSettingsQuery = "select * from SMS_ClientSettings";
            try
            {
                // If the query fails, FAILURE is returned without logging.
                resultObject = mikSCCM.RunQuery(sClientSettingsQuery);
            }
            catch (Exception)
            {
                return ReturnType.FAILURE;
            }

            // Get client setting id from name provided
            foreach (IResultObject client in resultObject)
            {
                string sName = client["Name"].StringValue;
                // Names are compared exactly and are case-sensitive. The first matching setting
                // wins.
                if (sName.Equals(sClientSettingsName))
                {
                    iClientSettingsID = client["SettingsID"].IntegerValue;
                    break;
                }
            }

            // A SettingsID of 0 is treated as "not found".
            if (iClientSettingsID == 0)
            {
                // When enabling, a missing setting is an error. When disabling, there is nothing
                // to remove.
                if (bEnableFlag == true)
                {
                    log.Info("Please create the client settings before deploying it", "DeployCustomClientSettings");
                    return ReturnType.FAILURE;
                }
                else
                {
                    // If the client settings is not found for the client settings name provided and the plugin is getting disabled
                    // No need to disable anything, just exit successfully.
                    return ReturnType.SUCCESS;
                }
            }

            try
            {
                if (bEnableFlag == true)
                {
                    // Now deploy the custom client setting (called SMS_ClientSettingsAssignment in ConfigurationMgr)
                    IResultObject clientSettingsAssignment = connection.CreateInstance("SMS_ClientSettingsAssignment");
                    // Creating the assignment links the setting to the target collection.
                    clientSettingsAssignment["ClientSettingsID"].IntegerValue = iClientSettingsID;
                    clientSettingsAssignment["CollectionID"].StringValue = sTargetCollectionID;
                    clientSettingsAssignment.Put();
                    return ReturnType.SUCCESS;
                }
                else
                {
                    // Get instance to disable deployment
                    IResultObject clientSettingAssignment = connection.GetInstance("SMS_ClientSettingsAssignment.ClientSettingsID=" + iClientSettingsID + ",CollectionID='" + sTargetCollectionID + "'");
                    clientSettingAssignment.Delete();
                    return ReturnType.SUCCESS;
                }
            }
            catch (SmsException sex)
            {
                log.Error("Exception occurred", sex, "DeployCustomClientSettings");
                return ReturnType.FAILURE;
            }
        }

        /// <summary>
        /// To get log reporting class MOF file location
        /// </summary>
        /// <returns></returns>
        public string GetReportingClassMOFFilePath()
        {
            if (m_sLogReportingClassMOFFile != null)
            {
                // The resource name is the MIKPlugin namespace, then "MOFs", then the file name.
                // For example, namespace A.B gives "A.B.MOFs.SSAuditLogReportingClass.mof".
                return String.Format("{0}.MOFs.{1}", typeof(MIKPlugin).Namespace, m_sLogReportingClassMOFFile);
            }
            else
            {
                // The file name is null here, so the message shows an empty name.
                log.Error(String.Format("MOF File \"{0}\" doesn't exist", m_sLogReportingClassMOFFile), "GetReportingClassMOFFilePath");
                return null;
            }
        }

        /// <summary>
        /// To get log data class MOF file location
        /// </summary>
        /// <returns></returns>
        public string GetDataClassMOFFilePath()
        {
            if (m_sLogDataClassMOFFile != null)
            {
                // Same format as the reporting class path, but built from the data class file
                // name.
                return String.Format("{0}.MOFs.{1}", typeof(MIKPlugin).Namespace, m_sLogDataClassMOFFile);
            }
            else
            {
                log.Error(String.Format("MOF File \"{0}\" doesn't exist", m_sLogDataClassMOFFile), "GetDataClassMOFFilePath");
                return null;
            }
        }
    }

    internal class SSAuditLogInventory : MIKHardwareInventory
    {
        /// <summary>
        /// Class used for logging
        /// </summary>
        private static ILogger log = null;
        /// <summary>
        /// To initialize the class type, MOF file names etc for SS_AUDIT_LOG here
        /// </summary>
        /// <param name="mikSCCM"></param>
        public SSAuditLogInventory(MIKSCCM mikSCCM) : base(mikSCCM)
        {
            // The subclass keeps its own static logger, separate from the base class logger.
            log = LogService.GetInstance();
            m_sLogReportingClassMOFFile = "SSAuditLogReportingClass.mof";
            m_sLogDataClassMOFFile = "SSAuditLogDataClass.mof";
            m_sLogClientSettingsName = "IXVEVO Sure Start Audit Log";
            // This text is what AddDataClassToConfigurationMOF looks for inside existing extension
            // blocks.
            m_sWMIClassNameSearchString = "Class HP_SureStartAuditLogEntry";
        }
    }

    internal class IPMPlusLogInventory : MIKHardwareInventory
    {
        /// <summary>
        /// Class used for logging
        /// </summary>
        private static ILogger log = null;
        /// <summary>
        /// To initialize the class type, MOF file names etc for IPM_PLUS_LOG here
        /// </summary>
        /// <param name="mikSCCM"></param>
        public IPMPlusLogInventory(MIKSCCM mikSCCM) : base(mikSCCM)
        {
            log = LogService.GetInstance();
            m_sLogReportingClassMOFFile = "IPMPlusLogReportingClass.mof";
            m_sLogDataClassMOFFile = "IPMPlusLogDataClass.mof";
            m_sLogClientSettingsName = "IXVEVO IPM+ Event Log";
            // This text is what AddDataClassToConfigurationMOF looks for inside existing extension
            // blocks.
            m_sWMIClassNameSearchString = "Class HP_IPMPlusLogEntry";
        }
    }

}
