using System;
using System.Collections.Generic;
using System.IO;
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.Win32;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Base for one inventory log type. Each derived class sets its MOF resource names, its client
    /// settings name and the class text that identifies its section in the configuration file.
    /// CreateInventory picks the derived class.
    /// </summary>
    public abstract class MIKHardwareInventory : MIKClientSettings
    {
        private static ILogger log;
        /// <summary>
        /// Kept here because the base class field that holds the same object is private.
        /// </summary>
        private MIKSCCM mikSCCM;

        /// <summary>
        /// Default report ID for ImportInventoryReport and the ID written by
        /// CreateCustomClientSettings. The imported report and the client settings match only while
        /// both use this value.
        /// </summary>
        public const string sHardwareInventoryReportID = "{00000000-0000-0000-0000-000000000001}";

        /// <summary>
        /// %ProgramW6432% expands to the 64-bit Program Files folder even inside a 32-bit process.
        /// </summary>
        private string sHardwareInventoryInboxPath = "%ProgramW6432%\\Microsoft Configuration Manager\\inboxes\\clifiles.src\\hinv";
        private const string sConfigurationFile = "configuration.mof";

        private string sConfigurationFilePath = "";
        /// <summary>
        /// Each extension section lies between these two marker lines.
        /// AddDataClassToConfigurationMOF finds sections by them, ignoring case.
        /// </summary>
        private string sExtensionStartTag = "//<<START IXVEVO MIK EXTENSION>>";
        private string sExtensionEndTag = "//<<END IXVEVO MIK EXTENSION>>";

        protected string m_sLogReportingClassMOFFile;
        protected string m_sLogDataClassMOFFile;
        public string m_sWMIClassNameSearchString;
        public string m_sLogClientSettingsName;
        public MIKHardwareInventory(MIKSCCM mikSCCM) : base(mikSCCM)
        {
            log = LogService.GetInstance();
            this.mikSCCM = mikSCCM;
        }

        /// <summary>
        /// Function to create a hardware inventory object based on the HardwareInventoryFeatureType parameter
        /// </summary>
        /// <param name="hardwareInventoryFeatureType">The type of hardware inventory to create</param>
        /// <param name="mikSCCM">The MIKSCCM object to use for retrieving SCCM connection information to the server</param>
        /// <returns>The MIKHardwareInventory object</returns>
        public static MIKHardwareInventory CreateInventory(HardwareInventoryFeatureType hardwareInventoryFeatureType, MIKSCCM mikSCCM)
        {
            // Any value without a case falls to default and yields null, so callers must check the
            // result.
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
        /// Function to get the hardware inventory inbox path
        /// </summary>
        /// <returns>Returns the hardware inventory inbox path</returns>
        private string GetHardwareInventoryInboxPath()
        {
            // A registry value overrides the built-in default. The cast throws if the value is
            // stored as a non-string type.
            string value = (string)WinRegistry.Read(RegistryHive.LocalMachine, "SOFTWARE\\IXVEVO\\MIK\\Paths", "HardwareInventoryInboxPath");
            string pathName = sHardwareInventoryInboxPath;
            if (value != null)
                pathName = value;
            log.Info($"sHardwareInventoryInboxPath = {pathName}");
            // Expansion runs after the source is chosen, so a registry path may also contain
            // environment variables.
            pathName = Environment.ExpandEnvironmentVariables(pathName);
            log.Info($"Hardware Inventory Inbox Path = {pathName}");
            return pathName;
        }

        /// <summary>
        /// This function checks for the existence of the configuration.MOF file
        /// </summary>
        /// <returns>true if the configuration.mof file is found, false otherwise</returns>
        public bool CheckForExistenceofConfigurationMOFFile()
        {
            // File.Exists returns false instead of throwing for a null, empty or inaccessible
            // path.
            if (!File.Exists(sConfigurationFilePath))
            {
                log.Error($"Configuration file \"{sConfigurationFilePath}\" doesn't exist");
                return false;
            }
            log.Info($"Configuration file \"{sConfigurationFilePath}\" exists");
            return true;
        }

        /// <summary>
        /// This function adds Hardware Inventory related data properties to the configuration.mof file
        /// </summary>
        /// <param name="sSearchClassString">The class to search in the configuration.mof file</param>
        /// <param name="sDataClassPath">The path of the embedded resource which contains Hardware Inventory Data specific to a IXVEVO log</param>
        /// <returns>true if addition to the configuration.mof file was successful, false otherwise</returns>
        public bool AddDataClassToConfigurationMOF(string sSearchClassString, string sDataClassPath)
        {
            // Read the configuration file
            string sOriginalText = null;
            string sEmbeddedText = null;
            string sNewText = null;
            string sStartTag = null;
            string sEndTag = null;

            log.Info($"Adding Data Class present at \"{sDataClassPath}\" to configuration.mof");
            // A failure reading either the configuration file or the resource is logged the same
            // way and returns false before anything is written.
            try
            {
                // Read the entire configuration.mof file
                StreamReader originalTextReader = new StreamReader(sConfigurationFilePath);
                sOriginalText = originalTextReader.ReadToEnd();
                originalTextReader.Close();

                // Read the Embedded Resource MOF file to be added to the configuration.mof
                sEmbeddedText = Resource.GetEmbeddedResourceStreamData(sDataClassPath);
                if (sEmbeddedText == null)
                {
                    log.Error($"Unable to retrieve embedded resource MOF file \"{sDataClassPath}\"");
                    return false;
                }
            }
            catch (Exception)
            {
                log.Error($"Unable to retrieve embedded resource MOF file \"{sDataClassPath}\"");
                return false;
            }

            // Find the extension tags in the file
            int index = 0;
            // Walks the sections in order. The first section whose text contains
            // sSearchClassString is replaced; if no section matches, a new one is appended.
            while (index < sOriginalText.Length)
            {
                int iStart = sOriginalText.IndexOf(sExtensionStartTag, index, StringComparison.CurrentCultureIgnoreCase);
                int iEnd = sOriginalText.IndexOf(sExtensionEndTag, index, StringComparison.CurrentCultureIgnoreCase);
                if ((iStart != -1) && (iEnd != -1))
                {
                    sStartTag = sExtensionStartTag + "\n";
                    sEndTag = sExtensionEndTag + "\n";

                    // If the section has the correct class replace the MOF text there
                    int iClassIndex = sOriginalText.IndexOf(sSearchClassString, iStart, iEnd - iStart, StringComparison.CurrentCultureIgnoreCase);
                    // The class text is searched only from the start marker up to the end marker,
                    // so a match outside a section does not count. With iStart 100 and iEnd 150,
                    // the removal covers 150 - 100 + 31 = 81 characters, both markers included,
                    // because the end marker is 31 characters long.
                    if (iClassIndex >= 0)
                    {
                        // Remove the text between the start and end text
                        sNewText = sOriginalText.Remove(iStart, iEnd - iStart + sExtensionEndTag.Length);

                        // Insert the start tag
                        sNewText = sNewText.Insert(iStart, sStartTag);

                        // Insert the embedded text
                        sNewText = sNewText.Insert(iStart + sStartTag.Length, sEmbeddedText);

                        // Insert the end tag
                        sNewText = sNewText.Insert(iStart + sStartTag.Length + sEmbeddedText.Length, sEndTag);

                        // Write out the new file
                        StreamWriter updatedTextFileReader = new StreamWriter(sConfigurationFilePath);
                        // Overwrites the whole file with the rebuilt text. Errors while writing
                        // are not caught here and reach the caller.
                        updatedTextFileReader.Write(sNewText);
                        updatedTextFileReader.Close();

                        return true;
                    }
                    else
                    {
                        // Continue searching from the end tag
                        index = iEnd + sExtensionEndTag.Length;
                    }
                }
                else
                {
                    // Since there is no more text bail out
                    index = sOriginalText.Length;
                }
            }

            // If we couldn't find an existing section create one
            sStartTag = "\n" + sExtensionStartTag + "\n";
            // After the loop, index equals the text length, so the new section goes at the end of
            // the file. The leading newline keeps the start marker off the last existing line. An
            // empty file gets the section at position 0.
            sEndTag = "\n" + sExtensionEndTag + "\n";

            // Append the start tag to the end
            sNewText = sOriginalText.Insert(index, sStartTag);

            // Insert the embedded text
            sNewText = sNewText.Insert(index + sStartTag.Length, sEmbeddedText);

            // Insert the end tag
            sNewText = sNewText.Insert(sNewText.Length, sEndTag);

            // Write out the new file
            StreamWriter newTextFileReader = new StreamWriter(sConfigurationFilePath);
            // Writing is outside the try block, so an I/O error here propagates instead of
            // returning false.
            newTextFileReader.Write(sNewText);
            newTextFileReader.Close();

            return true;
        }

        /// <summary>
        /// Function to enable or disable the Hardware Inventory Client Agent
        /// </summary>
        /// <param name="connection">The SCCM connection object</param>
        /// <param name="sSiteCode">The Site code of the current site</param>
        /// <param name="enableDisableFlag">An enum HardwareInventoryStatus corresponding to either HardwareInventoryStatus.ENABLED 
        /// or HardwareInventoryStatus.DISABLED</param>
        /// <returns>A ReturnType enum corresponding to ReturnType.SUCCESS or ReturnType.FAILURE</returns>
        public ReturnType EnableOrDisableHardwareInventoryClientAgent(ConnectionManagerBase connection, string sSiteCode, HardwareInventoryStatus enableDisableFlag)
        {
            if (enableDisableFlag == HardwareInventoryStatus.DISABLED)
            {
                log.Info("Disabling the Hardware Inventory Client Agent");
            }
            else
            {
                log.Info("Enabling the Hardware Inventory Client Agent");
            }

            // Set the flags of the Hardware Inventory Agent client component
            try
            {
                // Both FileType instances, 1 and 2, of the Hardware Inventory Agent component are
                // updated. Each Put commits on its own, so a failure on the second leaves the
                // first already changed.
                for (int iFileType = 1; iFileType <= 2; iFileType++)
                {
                    // The site code is escaped because it goes inside a quoted key value of the
                    // object path.
                    IResultObject clientInventoryAgent = connection.GetInstance($"SMS_SCI_ClientComp.FileType={iFileType},ItemType='Client Component',SiteCode='{EscapeWmiPathValue(sSiteCode)}',ItemName='Hardware Inventory Agent'");
                    // Format "D" writes the enum's numeric value, so Flags gets the value of
                    // ENABLED or DISABLED as a decimal string, not its name.
                    clientInventoryAgent["Flags"].StringValue = enableDisableFlag.ToString("D");
                    // Commit the update to the property
                    clientInventoryAgent.Put();
                }
                return ReturnType.SUCCESS;
            }
            catch (SmsException se)
            {
                log.Error("Exception occurred while enabling/disabling hardware inventory client agent", se);
                return ReturnType.FAILURE;
            }
        }

        /// <summary>
        /// Function to import the inventory report
        /// </summary>
        /// <param name="sInventoryReportID">The inventory report ID</param>
        /// <param name="sMOFFilePath">The resource MOF file path</param>
        /// <param name="sSiteCode">The site code of the site</param>
        /// <param name="importOption">The import option to use while importing the MOF</param>
        public ReturnType ImportInventoryReport(string sSiteCode, string sMOFFilePath,
            string sInventoryReportID = sHardwareInventoryReportID, InventoryImportType importOption = InventoryImportType.BOTH_CLASS_AND_REPORT)
        {
            // Read the report MOF file from the given path
            string mofFileData = null;
            try
            {
                // A null result and an exception are both treated as a missing resource, and
                // nothing is sent to the server.
                mofFileData = Resource.GetEmbeddedResourceStreamData(sMOFFilePath);
                if (mofFileData == null)
                {
                    log.Error($"Unable to retrieve embedded resource MOF file \"{sMOFFilePath}\"");
                    return ReturnType.FAILURE;
                }
            }
            catch (Exception)
            {
                log.Error($"Unable to retrieve embedded resource MOF file \"{sMOFFilePath}\"");
                return ReturnType.FAILURE;
            }

            ConnectionManagerBase connection = mikSCCM.GetConnectionObject();

            // Unlike the other server calls in this class, any exception here becomes FAILURE, not
            // only SmsException.
            try
            {
                // Prepare the method parameters
                Dictionary<string, object> prepareInventoryReportMethodParams = new Dictionary<string, object>();
                prepareInventoryReportMethodParams["InventoryReportID"] = sInventoryReportID;
                // The import option is passed to the method as its unsigned numeric value.
                prepareInventoryReportMethodParams["ImportType"] = (uint)importOption;
                prepareInventoryReportMethodParams["MofBuffer"] = mofFileData;

                // Invoke the method
                IResultObject prepareInventoryReportResults = connection.ExecuteMethod("SMS_InventoryReport", "ImportInventoryReport", prepareInventoryReportMethodParams);
                // StatusCode 0 is the only value treated as success. Any other code is logged and
                // returned as FAILURE.
                uint methodReturnValue = (uint)prepareInventoryReportResults["StatusCode"].IntegerValue;
                if (methodReturnValue == 0)
                {
                    log.Info($"ImportInventoryReport for file {sMOFFilePath} succeed");
                    return ReturnType.SUCCESS;
                }
                else
                {
                    log.Error($"ImportInventoryReport for file {sMOFFilePath} failed with error code:{methodReturnValue} ");
                    return ReturnType.FAILURE;
                }
            }
            catch (Exception e)
            {
                log.Error($"Failed to execute ImportInventoryReport for file {sMOFFilePath}", e);
                return ReturnType.FAILURE;
            }
        }

        /// <summary>
        /// Function to create custom client settings which enable the Hardware Inventory Agent
        /// </summary>
        /// <param name="connection">The SCCM connection object</param>
        /// <param name="sClientSettingsName">Name of the client settings</param>
        /// <returns>A ReturnType enum corresponding to ReturnType.SUCCESS or ReturnType.FAILURE</returns>
        public ReturnType CreateCustomClientSettings(ConnectionManagerBase connection, string sClientSettingsName)
        {
            log.Info($"Creating custom client settings with name \"{sClientSettingsName}\"");

            try
            {
                IResultObject hinv = connection.CreateEmbeddedObjectInstance("SMS_HardwareInventoryAgentConfig");
                // Uses the same report ID as the default in ImportInventoryReport, which ties
                // these settings to the report imported that way.
                hinv["InventoryReportID"].StringValue = sHardwareInventoryReportID;
                hinv["MIFCollection"].IntegerValue = 4;
                hinv["Enabled"].IntegerValue = 1;
                hinv["Schedule"].StringValue = "0001200000100008";
                System.Collections.Generic.List<IResultObject> hwInvItems = new System.Collections.Generic.List<IResultObject>();
                hwInvItems.Add(hinv);
                // Saved as a new client settings object whose only agent configuration is the
                // hardware inventory one.
                IResultObject clientSettings = connection.CreateInstance("SMS_ClientSettings");
                clientSettings["Name"].StringValue = sClientSettingsName;
                clientSettings.SetArrayItems("AgentConfigurations", hwInvItems);
                clientSettings.Put();
                log.Info("Saved custom client settings");
                return ReturnType.SUCCESS;
            }
            catch (SmsException se)
            {
                log.Info($"Unable to apply custom client settings", se);
                return ReturnType.FAILURE;
            }
        }

        /// <summary>
        /// Function to deploy client settings
        /// </summary>
        /// <param name="connection">The SCCM connection object</param>
        /// <param name="sClientSettingsName">Name of the client settings</param>
        /// <param name="sTargetCollectionID">The collection ID on which the client settings has to be deployed</param>
        /// <param name="bEnableFlag">Enable or disable this client settings</param>
        /// <returns>A ReturnType enum corresponding to ReturnType.SUCCESS or ReturnType.FAILURE</returns>
        public ReturnType DeployCustomClientSettings(ConnectionManagerBase connection, string sClientSettingsName, 
            string sTargetCollectionID, bool bEnableFlag = true)
        {
            log.Info($"Deploying custom client settings with name \"{sClientSettingsName}\" on collection id \"{sTargetCollectionID}\"");

            // Get the object of the client settings created
            IResultObject clientSettings;
            // Get the existing client settings

            try
            {
                string query = "select * from SMS_ClientSettings";
                clientSettings = mikSCCM.RunQuery(query);
            }
            catch (Exception)
            {
                return ReturnType.FAILURE;
            }
            // 0 marks a name that was not found. The first exact, case-sensitive match wins.
            int clientSettingsID = 0;
            foreach (IResultObject settings in clientSettings)
            {
                if (settings["Name"].StringValue.Equals(sClientSettingsName))
                {
                    clientSettingsID = settings["SettingsID"].IntegerValue;
                    break;
                }
            }
            if (clientSettingsID == 0)
            {
                // A missing settings object fails a deploy but counts as success for a removal,
                // since there is no assignment to delete.
                if (bEnableFlag)
                {
                    log.Info("Please create the client settings before deploying it");
                    return ReturnType.FAILURE;
                }
                else
                {
                    /*  Means user is trying to remove the client settings deployment but the client settings
                     *  is not deployed 
                     */
                    return ReturnType.SUCCESS;
                }
            }

            try
            {
                if (bEnableFlag)
                {
                    IResultObject clientSettingsAssignment = connection.CreateInstance("SMS_ClientSettingsAssignment");
                    clientSettingsAssignment["ClientSettingsID"].IntegerValue = clientSettingsID;
                    clientSettingsAssignment["CollectionID"].StringValue = sTargetCollectionID;

                    clientSettingsAssignment.Put();
                    return ReturnType.SUCCESS;
                }
                else
                {
                    // Removal fetches the existing assignment by both of its keys. The collection
                    // ID is escaped because it sits inside quotes in the path.
                    string path = $"SMS_ClientSettingsAssignment.ClientSettingsID={clientSettingsID},CollectionID='{EscapeWmiPathValue(sTargetCollectionID)}'";
                    IResultObject clientSettingsAssignment = connection.GetInstance(path);
                    clientSettingsAssignment.Delete();
                    return ReturnType.SUCCESS;
                }
            }
            catch (SmsException se)
            {
                log.Error($"Exception occurred", se);
                return ReturnType.FAILURE;
            }
        }

        /// <summary>
        /// Function to return Reporting Attributes Class MOF File Path
        /// </summary>
        /// <returns>The path of the embedded resource file</returns>
        public string GetReportingClassMOFFilePath()
        {
            // Builds the manifest resource name from MIKPlugin's namespace and the MOFs folder,
            // for example "<namespace>.MOFs.SSAuditLogReportingClass.mof". The result is null when
            // the derived class set no file name.
            if (m_sLogReportingClassMOFFile != null)
                return $"{typeof(MIKPlugin).Namespace}.MOFs.{m_sLogReportingClassMOFFile}";
            
            log.Error($"MOF File \"{m_sLogReportingClassMOFFile}\" doesn't exist");
            return null;
        }

        /// <summary>
        /// Function to return Data Attributes Class MOF File Path
        /// </summary>
        /// <returns>The path of the embedded resource file</returns>
        public string GetDataClassMOFFilePath()
        {
            // Same naming rule as GetReportingClassMOFFilePath, applied to the data class file.
            if (m_sLogDataClassMOFFile != null)
                return $"{typeof(MIKPlugin).Namespace}.MOFs.{m_sLogDataClassMOFFile}";

            log.Error($"MOF File \"{m_sLogDataClassMOFFile}\" doesn't exist");
            return null;
        }

        private static string EscapeWmiPathValue(string value)
        {
            // Backslashes are doubled first, then each quote gets a backslash in front. In the
            // other order, the backslash added before each quote would be doubled too. Example:
            // a'b\c becomes a\'b\\c. Null stays null.
            return value?.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
    /// <summary>
    /// Each derived class only fills in the names for its own log. m_sWMIClassNameSearchString is
    /// the text AddDataClassToConfigurationMOF looks for to recognise that log's section.
    /// </summary>
    internal class SSAuditLogInventory : MIKHardwareInventory
    {
        private static ILogger log;

        public SSAuditLogInventory(MIKSCCM mikSCCM) : base(mikSCCM)
        {
            log = LogService.GetInstance();
            m_sLogReportingClassMOFFile = "SSAuditLogReportingClass.mof";
            m_sLogDataClassMOFFile = "SSAuditLogDataClass.mof";
            m_sLogClientSettingsName = "IXVEVO Sure Start Audit Log";
            // Matched ignoring case inside a section. A search string that is a prefix of another
            // log's class text would also match that log's section.
            m_sWMIClassNameSearchString = "Class HP_SureStartAuditLogEntry";
        }
    }
    internal class IPMPlusLogInventory : MIKHardwareInventory
    {
        private static ILogger log;

        public IPMPlusLogInventory(MIKSCCM mikSCCM) : base(mikSCCM)
        {
            log = LogService.GetInstance();
            m_sLogReportingClassMOFFile = "IPMPlusLogReportingClass.mof";
            m_sLogDataClassMOFFile = "IPMPlusLogDataClass.mof";
            m_sLogClientSettingsName = "IXVEVO IPM+ Event Log";
            m_sWMIClassNameSearchString = "Class HP_IPMPlusLogEntry";
        }
    }
    internal class SureStartPluginLogInventory : MIKHardwareInventory
    {
        private static ILogger log;

        public SureStartPluginLogInventory(MIKSCCM mikSCCM) : base(mikSCCM)
        {
            log = LogService.GetInstance();
            m_sLogReportingClassMOFFile = "SureStartLogReportingClass.mof";
            m_sLogDataClassMOFFile = "SureStartLogDataClass.mof";
            m_sLogClientSettingsName = "IXVEVO Sure Start Plugin Log";
            m_sWMIClassNameSearchString = "Class HP_SureStartPluginLogEntry";
        }
    }
    internal class DeviceGuardPluginLogInventory : MIKHardwareInventory
    {
        private static ILogger log;

        public DeviceGuardPluginLogInventory(MIKSCCM mikSCCM) : base(mikSCCM)
        {
            log = LogService.GetInstance();
            m_sLogReportingClassMOFFile = "DeviceGuardLogReportingClass.mof";
            m_sLogDataClassMOFFile = "DeviceGuardLogDataClass.mof";
            m_sLogClientSettingsName = "IXVEVO Device Guard Plugin Log";
            m_sWMIClassNameSearchString = "Class HP_DeviceGuardPluginLogEntry";
        }
    }
    internal class PowerMgmtPluginLogInventory : MIKHardwareInventory
    {
        private static ILogger log;

        public PowerMgmtPluginLogInventory(MIKSCCM mikSCCM) : base(mikSCCM)
        {
            log = LogService.GetInstance();
            m_sLogReportingClassMOFFile = "PowerMgmtLogReportingClass.mof";
            m_sLogDataClassMOFFile = "PowerMgmtLogDataClass.mof";
            m_sLogClientSettingsName = "IXVEVO Power Management Plugin Log";
            m_sWMIClassNameSearchString = "Class HP_PowerMgmtPluginLogEntry";
        }
    }
    internal class ClientSecurityPluginLogInventory : MIKHardwareInventory
    {
        private static ILogger log;

        public ClientSecurityPluginLogInventory(MIKSCCM mikSCCM) : base(mikSCCM)
        {
            log = LogService.GetInstance();
            m_sLogReportingClassMOFFile = "ClientSecurityLogReportingClass.mof";
            m_sLogDataClassMOFFile = "ClientSecurityLogDataClass.mof";
            m_sLogClientSettingsName = "IXVEVO Client Security Plugin Log";
            m_sWMIClassNameSearchString = "Class HP_ClientSecurityPluginLogEntry";
        }
    }
    internal class DeviceAccessManagerPluginLogInventory : MIKHardwareInventory
    {
        private static ILogger log;

        public DeviceAccessManagerPluginLogInventory(MIKSCCM mikSCCM) : base(mikSCCM)
        {
            log = LogService.GetInstance();
            m_sLogReportingClassMOFFile = "DeviceAccessManagerLogReportingClass.mof";
            m_sLogDataClassMOFFile = "DeviceAccessManagerLogDataClass.mof";
            m_sLogClientSettingsName = "IXVEVO Device Access Manager Plugin Log";
            m_sWMIClassNameSearchString = "Class HP_DeviceAccessManagerPluginLogEntry";
        }
    }
    internal class TPMFirmwareUpdatePluginLogInventory : MIKHardwareInventory
    {
        private static ILogger log;

        public TPMFirmwareUpdatePluginLogInventory(MIKSCCM mikSCCM) : base(mikSCCM)
        {
            log = LogService.GetInstance();
            m_sLogReportingClassMOFFile = "TPMFirmwareUpdateLogReportingClass.mof";
            m_sLogDataClassMOFFile = "TPMFirmwareUpdateLogDataClass.mof";
            m_sLogClientSettingsName = "IXVEVO TPM Firmware Update Plugin Log";
            m_sWMIClassNameSearchString = "Class HP_TPMFirmwareUpdatePluginLogEntry";
        }
    }
    internal class WorkWisePluginLogInventory : MIKHardwareInventory
    {
        private static ILogger log;

        public WorkWisePluginLogInventory(MIKSCCM mikSCCM) : base(mikSCCM)
        {
            log = LogService.GetInstance();
            m_sLogReportingClassMOFFile = "WorkWiseLogReportingClass.mof";
            m_sLogDataClassMOFFile = "WorkWiseLogDataClass.mof";
            m_sLogClientSettingsName = "IXVEVO Work Wise Plugin Log";
            m_sWMIClassNameSearchString = "Class HP_WorkWisePluginLogEntry";
        }
    }
}
