using Microsoft.ConfigurationManagement.ManagementProvider;
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;

namespace IXVEVO.Server.MIK.SDK
{
    using System;

    /// <summary>
    /// Client settings operations that all go through one MIKSCCM object. The inventory classes
    /// derive from it and add their own settings.
    /// </summary>
    public class MIKClientSettings
    {
        /// <summary>
        /// This field is static, so each constructor call replaces the logger that all instances
        /// share.
        /// </summary>
        private static ILogger log;
        private MIKSCCM m_MIKSCCM;

        public MIKClientSettings(MIKSCCM mikSCCM)
        {
            log = LogService.GetInstance(); m_MIKSCCM = mikSCCM;
        }

        /// <summary>
        /// This function checks for the existence of client settings on the server connected through the MIKSCCM object
        /// </summary>
        /// <param name="sClientSettingsName">Name of the client settings</param>
        /// <returns>true if the client settings was found, false otherwise</returns>
        public bool CheckForExistenceOfClientSettings(string sClientSettingsName)
        {

            IResultObject clientSettings;
            // Get the existing client settings
            try
            {
                string query = "select * from SMS_ClientSettings";
                // Any failure of the query returns false, the same answer as a missing name. A
                // false result therefore does not prove that the settings are absent.
                clientSettings = m_MIKSCCM.RunQuery(query);
            }
            catch (Exception)
            {
                return false;
            }
            foreach (IResultObject settings in clientSettings)
            {
                // String Equals is ordinal and case-sensitive, so names that differ only in case
                // count as different settings.
                if (settings["Name"].StringValue.Equals(sClientSettingsName))
                {
                    log.Info($"The client agent settings with name \"{sClientSettingsName}\" already exists");
                    return true;
                }
            }
            log.Info($"The client agent settings with name \"{sClientSettingsName}\" doesn't exist");
            return false;
        }

        /// <summary>
        /// Function to create Client Agent Settings for Computer Agent
        /// </summary>
        /// <param name="sClientSettingsName">Name of the client settings</param>
        /// <returns>A ReturnType enum corresponding to ReturnType.SUCCESS or ReturnType.FAILURE</returns>
        public ReturnType CreateCustomClientSettingsForComputerAgent(string sClientSettingsName)
        {
            // Returns early, without contacting the server, when the MIKSCCM object reports no
            // connection.
            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return ReturnType.FAILURE;
            }
            ConnectionManagerBase connection = m_MIKSCCM.GetConnectionObject();

            log.Info($"Creating custom client settings with name \"{sClientSettingsName}\"");
            // Only SmsException is turned into FAILURE. Any other exception from creating or
            // saving reaches the caller.
            try
            {
                IResultObject PowerShellExecPolicy = connection.CreateEmbeddedObjectInstance("SMS_ConfigMgrClientAgentConfig");
                PowerShellExecPolicy["PowerShellExecutionPolicy"].IntegerValue = 1;

                System.Collections.Generic.List<IResultObject> agentConfigItems = new System.Collections.Generic.List<IResultObject>();
                agentConfigItems.Add(PowerShellExecPolicy);

                IResultObject clientSettings = connection.CreateInstance("SMS_ClientSettings");
                clientSettings["Name"].StringValue = sClientSettingsName;

                // The agent configuration is an embedded object. It is stored only as an item of
                // AgentConfigurations and is written by the single Put below.
                clientSettings.SetArrayItems("AgentConfigurations", agentConfigItems);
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
        /// <param name="sClientSettingsName">Name of the client settings</param>
        /// <param name="sTargetCollectionID">The collection ID on which the client settings has to be deployed</param>
        /// <returns>A ReturnType enum corresponding to ReturnType.SUCCESS or ReturnType.FAILURE</returns>
        public ReturnType DeployCustomClientSettings(string sClientSettingsName, string sTargetCollectionID)
        {
            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return ReturnType.FAILURE;
            }
            ConnectionManagerBase connection = m_MIKSCCM.GetConnectionObject();

            log.Info($"Deploying custom client settings with name \"{sClientSettingsName}\" on collection id \"{sTargetCollectionID}\"");

            // Get the object of the client settings created
            IResultObject clientSettings;
            // Get the existing client settings

            try
            {
                string query = "select * from SMS_ClientSettings";
                clientSettings = m_MIKSCCM.RunQuery(query);
            }
            catch (Exception)
            {
                return ReturnType.FAILURE;
            }
            // 0 marks "not found". It changes only when a settings object has exactly this name,
            // and the first match wins.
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
                log.Info("Please deploy the client settings after creating it");
                return ReturnType.FAILURE;
            }

            // The assignment is created and saved outside any try block, so a server error here
            // throws instead of returning FAILURE.
            IResultObject clientSettingsAssignment = connection.CreateInstance("SMS_ClientSettingsAssignment");
            clientSettingsAssignment["ClientSettingsID"].IntegerValue = clientSettingsID;
            clientSettingsAssignment["CollectionID"].StringValue = sTargetCollectionID;

            clientSettingsAssignment.Put();
            return ReturnType.SUCCESS;
        }
    }
}
