/*
 * Rebuilds an SCCM configuration item's settings and compliance rules from a recipe plugin's
 * dictionary, then saves the item through a desired configuration management store connection.
 * ModifyPolicy first requires an open SCCM connection. It resolves a baseline-properties object to
 * its configuration item and opens a console DCM connection over the shared connection manager. It
 * then wipes the item's existing rules and simple settings, adds a setting and rule for each
 * dictionary entry, and stores the item.
 */
#region Imported namespaces
using System;
using System.Collections.Generic;

using DcmObjectModel;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.StatusReporting;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.AdminConsole.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.AdminConsole.ApplicationManagement;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement;
using DesiredConfigurationManagement = Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using System.Collections.ObjectModel;
using System.Reflection;

using System.Management;
using Microsoft.ConfigurationManagement.ApplicationManagement.Serialization;
using Microsoft.ConfigurationManagement.Messaging.Framework;
using Microsoft.ConfigurationManagement.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Microsoft.ConfigurationManagement.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.SDK.Plugins;

using System.Xml.Serialization;
using System.Security.AccessControl;

using System.Security.Policy;

#endregion Imported namespaces
namespace IXVEVO.Server.MIK.SDKCore
{
    public partial class MIKCI : MIKClientSettings
    {

        internal MIKResult ModifyPolicy(dynamic configurationBaseline, ConfigurationItemInfo configurationItemInfo, Dictionary<string, Object> pluginPropertiesDictionary, RecipePlugin recipePlugin)
        {
            log.Info("Inside " + MethodBase.GetCurrentMethod().Name + " function");


            ReturnType returnValue = ReturnType.SUCCESS;


            // m_MIKSCCM holds the shared connection state; checking it before building any DCM
            // objects lets a missing connection return early without side effects.
            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }

            Type baselineType = configurationBaseline.GetType();
            // The match is on the runtime type name because the parameter is dynamic; an object of
            // any other type is kept as passed.
            if(baselineType.Name.Equals("ConfigurationBaselineProperties")) //If config baseline name then get config item
            {
                // UniqueID is split on '/' into the baseline ID and then the item ID, so "A/B"
                // gives blUID "A" and ciUID "B"; a value with no '/' makes index 1 throw
                // IndexOutOfRangeException.
                String[] configStrSplit = configurationBaseline.UniqueID.Split('/');
                String blUID = configStrSplit[0];
                String ciUID = configStrSplit[1];
                configurationBaseline = GetConfigurationItem(blUID, ciUID);
            }
           
                        
            ConnectionManagerBase cmb = m_MIKSCCM.GetConnectionObject();
            IDcmStoreConnection idc = null;
            try
            {
                // Any exception while building the connection is logged and turned into a generic
                // FAILED result instead of being propagated.
                idc = new ConsoleDcmConnection(cmb, null);
            }
            catch (Exception)
            {
                log.Error("Unable to create DCM Connection");
                return MIKResult.FAILED;
            }

        
            ConfigurationItem ci = configurationItemInfo.configurationItem;

            Collection<SimpleSetting> simpleSettingsCollection = ci.Settings.ChildSimpleSettings;
            //Clear out Setting And rules
            ci.Rules.Clear();
            simpleSettingsCollection.Clear();
                // Because the old entries were cleared, the item ends up holding only what the
                // plugin dictionary describes; ci is passed by ref so the helper works on this
                // same item.
                foreach (KeyValuePair<String, object> kv in recipePlugin.GetCIPluginDictionary())
                {
                    CreateSettingAndComplianceRule(ref ci, kv);
                }

                // The store call runs only after every entry has been added, so the saved item
                // carries the whole rebuilt set; exceptions from it are not caught here.
                idc.StoreNewItem(ci);       
         


            if(returnValue == ReturnType.FAILED)
            {
                log.Error("Error occurred while creating Configuration Baseline/Configuration Item");
                return MIKResult.FAILED_TO_MODIFY_POLICY;
            }
           
            return MIKResult.SUCCESS;
        }

    }
}
