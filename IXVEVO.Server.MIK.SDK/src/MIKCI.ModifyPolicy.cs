/*
 * Rebuilds an existing SCCM configuration item from a plugin's property dictionary and saves it
 * through a desired-configuration-management store connection. ModifyPolicy needs a live SCCM
 * connection and opens a console DCM connection over it. It clears the item's rules and simple
 * settings, then recreates a setting and compliance rule for each plugin property through
 * CreateSettingAndComplianceRule, and stores the item. Connection problems come back as MIKResult
 * codes.
 */
using Microsoft.ConfigurationManagement.AdminConsole.AppManFoundation;
using Microsoft.ConfigurationManagement.AdminConsole.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.ApplicationManagement.Deployment;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Deployment;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Rules;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Settings;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using mfaPolicyCompilerLib;
using mfaPolicySignerLib;
using IXVEVO.Server.MIK.Logger;

namespace IXVEVO.Server.MIK.SDK
{
    using IXVEVO.Server.MIK.Common;

    /// <summary>
    /// SDK for Managing Configuration Items and baselines 
    /// </summary>
    public partial class MIKCI : MIKClientSettings
    {
        #region ModifyPolicy

        /**************************************************************************
         * Member 		: ModifyPolicy
         * Description 	: Wrapper function to modify configuration item
         * Inputs 		: configuration baseline, configuration item info,
         *                plugin properties, plugin
         * Outputs 		: MIKResult
         **************************************************************************/
        public MIKResult ModifyPolicy(object configurationBaseline, ConfigurationItemInfo configurationItemInfo, Dictionary<string, object> pluginPropertiesDictionary, MIKPlugin mikPlugin)
        {
            log.Info(string.Format("Inside {0} function", MethodBase.GetCurrentMethod().Name));

            ReturnType result = ReturnType.SUCCESS;

            // The connected flag is checked first, so no DCM connection is attempted while the
            // SCCM server is disconnected.
            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }

            // Matching is on the runtime type name. A UniqueID of "ScopeA/Item1" splits into
            // category "ScopeA" and name "Item1"; a UniqueID without '/' gives one element, so
            // reading index 1 throws.
            if (configurationBaseline.GetType().Name.Equals("ConfigurationBaselineProperties"))
            {
                //Revert to ConfigurationBaseline Object
                string[] splitName = ((dynamic)configurationBaseline).UniqueID.Split(new char[] { '/' });
                string category = splitName[0];
                string name = splitName[1];

                configurationBaseline = GetConfigurationItem(category, name, 0);
            }

            //Create connection to SCCM-SQL
            ConnectionManagerBase conn =  m_MIKSCCM.GetConnectionObject();
            IDcmStoreConnection dcmConnection = null;
            try
            {
                // Any exception while building the DCM connection is logged and reported as
                // FAILED, and its details are discarded.
                dcmConnection = new ConsoleDcmConnection(conn, null);
            }
            catch (Exception)
            {
                log.Error("Unable to create DCM Connection");
                return MIKResult.FAILED;
            }

            ConfigurationItem cbaseline = configurationItemInfo.configurationItem;
            
            Collection<SimpleSetting> settingCollection = cbaseline.Settings.ChildSimpleSettings;

            // The rules and the settings collection read from the item are cleared before the
            // rebuild, so the new entries do not sit beside the old ones.
            cbaseline.Rules.Clear();
            settingCollection.Clear();
            // Each entry in the plugin's ciPropertiesDictionary is handled once. The item is
            // passed by ref, so the helper may replace it.
            foreach (KeyValuePair<string, object> pluginProperty in mikPlugin.ciPropertiesDictionary)
            {
                CreateSettingAndComplianceRule(ref cbaseline, pluginProperty);
            }

            // Saves the rebuilt item through the DCM connection. This method does not catch
            // exceptions thrown here.
            dcmConnection.StoreNewItem(cbaseline);

            if (result == ReturnType.FAILURE)
            {
                log.Error("Error occurred while creating Configuration Baseline/Configuration Item");
                return MIKResult.FAILED_TO_MODIFY_POLICY;
            }
            return MIKResult.SUCCESS;
        }

        #endregion

    }
}
