/*
 * Looks up, creates and deploys SCCM client settings through the connection held by a shared
 * MIKSCCM object. The existence check and the deploy step each query every SMS_ClientSettings
 * instance and match on Name with exact, case-sensitive string equality. Creation saves a new
 * SMS_ClientSettings holding one embedded SMS_ConfigMgrClientAgentConfig. Deployment needs the
 * settings to exist already so their SettingsID can be found, so creation must come before
 * deployment.
 */
using System;
using System.Collections.Generic;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;

namespace IXVEVO.Server.MIK.SDKCore
{
    public class MIKClientSettings
    {
        /// <summary>
        /// Static, so all instances share it; each constructor call assigns it again from
        /// LogService.GetInstance().
        /// </summary>
        private static ILogger log = null;
        MIKSCCM m_MIKSCCM;

        public MIKClientSettings(MIKSCCM mikSCCM)
        {
            log = LogService.GetInstance();
            m_MIKSCCM = mikSCCM;
        }

        /// <summary>
        /// Unlike the other two methods, this does not check m_bIsConnected first. A failed query
        /// also returns false, which is the same result as finding no match.
        /// </summary>
        public Boolean CheckForExistenceOfClientSettings(string sClientSettingsName)
        {
            IResultObject query;
            try
            {
                string sQuery = "select * from SMS_ClientSettings";
                query = m_MIKSCCM.RunQuery(sQuery);
            }
            catch (Exception)
            {
                return false;
            }

            foreach (IResultObject ro in query)
            {
                string name = ro["Name"].StringValue;
                // The first matching name ends the search and returns true.
                if (name.Equals(sClientSettingsName))
                {
                    log.Info(string.Format("The client agent settings with name \"{0}\" already exists", sClientSettingsName));
                    return true;
                }
            }

            log.Info(string.Format("The client agent settings with name \"{0}\" doesn't exist", sClientSettingsName));
            return false;
        }

        public ReturnType CreateCustomClientSettingsForComputerAgent(string sClientSettingsName)
        {
            if (!m_MIKSCCM.m_bIsConnected) //SCCM server NOT connected
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return ReturnType.FAILURE;
            }
            ConnectionManagerBase conn = m_MIKSCCM.GetConnectionObject();

            log.Info(string.Format("Creating custom client settings with name \"{0}\"", sClientSettingsName));
            try
            {
                // The agent configuration is an embedded object, so it is saved only as part of
                // the client settings that hold it.
                IResultObject agentConfig = conn.CreateEmbeddedObjectInstance("SMS_ConfigMgrClientAgentConfig");
                agentConfig["PowerShellExecutionPolicy"].IntegerValue = 1;
                
                List<IResultObject> agentConfigurations = new List<IResultObject>();
                agentConfigurations.Add(agentConfig);
                
                IResultObject clientSetting = conn.CreateInstance("SMS_ClientSettings");
                clientSetting["Name"].StringValue = sClientSettingsName;
                // The one-element list becomes the AgentConfigurations array of the new settings
                // object.
                clientSetting.SetArrayItems("AgentConfigurations", agentConfigurations);
                // Put writes the object to the site. Only SmsException is caught and turned into
                // FAILURE; other exception types reach the caller.
                clientSetting.Put();
                log.Info("Saved custom client settings");
                return ReturnType.SUCCESS;
            }
            catch (SmsException err)
            {
                log.Info("Unable to apply custom client settings", err);
                return ReturnType.FAILURE;
            }
        }

        public ReturnType DeployCustomClientSettings(string sClientSettingsName, string sTargetCollectionID)
        {
            if (!m_MIKSCCM.m_bIsConnected) //SCCM server NOT connected
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return ReturnType.FAILURE;
            }
            ConnectionManagerBase conn = m_MIKSCCM.GetConnectionObject();

            log.Info(string.Format("Deploying custom client settings with name \"{0}\" on collection id \"{1}\"", sClientSettingsName, sTargetCollectionID));

            IResultObject query;
            try
            {
                string sQuery = "select * from SMS_ClientSettings";
                // Any exception from the query becomes FAILURE, and nothing is logged.
                query = m_MIKSCCM.RunQuery(sQuery);             
            }
            catch (Exception)
            {
                return ReturnType.FAILURE;
            }

            // Zero marks "not found". The break keeps the first match if several settings share
            // the name.
            int iClientSettingsID = 0;

            foreach (IResultObject ro in query)
            {
                string name = ro["Name"].StringValue;
                if (name.Equals(sClientSettingsName))
                {
                    iClientSettingsID = ro["SettingsID"].IntegerValue;
                    break;
                }
            }
            // A matching entry whose SettingsID is 0 is also treated as not found.
            if (iClientSettingsID == 0)
            {
                log.Info("Please deploy the client settings after creating it");
                return ReturnType.FAILURE;
            }

            // This creation and the Put below run outside any try block, so their exceptions reach
            // the caller instead of becoming FAILURE.
            IResultObject settingsAssignment = conn.CreateInstance("SMS_ClientSettingsAssignment");
            settingsAssignment["ClientSettingsID"].IntegerValue = iClientSettingsID;
            settingsAssignment["CollectionID"].StringValue = sTargetCollectionID;
            settingsAssignment.Put();

            return ReturnType.SUCCESS;
        }
    }
}
