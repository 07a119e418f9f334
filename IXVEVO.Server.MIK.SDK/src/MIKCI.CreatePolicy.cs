using IXVEVO.Server.MIK.iLO;
using HPSABIOSGenerationLib;
using Microsoft.ConfigurationManagement.AdminConsole.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules;
using System;
using System.Collections.Generic;
using System.Management;
using System.Reflection;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.Win32;
using com.hp.dfm.biosalias;

namespace IXVEVO.Server.MIK.SDK
{
    public partial class MIKCI : MIKClientSettings
    {
        #region Public Members

        #region Create Configuration Baselines and CI functions

        /// <summary>
        /// This is API Function to create a new configuration item
        /// </summary>
        /// <param name="configurationItemName">Name of the Configuration Item to be created</param>
        /// <param name="mikPlugin">MIKPlugin object containing properties required for creating a Configuration Item</param>
        /// <returns>returns the created configuration item as ConfigurationItem object</returns>
        public ConfigurationItem CreateConfigurationItem(string configurationItemName, MIKPlugin mikPlugin)
        {
            log.Info(string.Format("Inside {0} function", MethodBase.GetCurrentMethod().Name));
            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return null;
            }
            ConnectionManagerBase conn = m_MIKSCCM.GetConnectionObject();
            ConfigurationItem configurationItem = null;
            try
            {
                IDcmStoreConnection dcmStoreConnection = new ConsoleDcmConnection(conn, null);
                configurationItem = ConfigurationItem.CreateNew(dcmStoreConnection, ConfigurationItemType.DeclaredSetting);
                configurationItem.Name = configurationItemName;

                //Add setting and BIOS setting compliance rules
                foreach (KeyValuePair<string, object> pair in mikPlugin.ciPropertiesDictionary)
                {
                    // configurationItem is passed by ref, so CreateSettingAndComplianceRule may
                    // replace the instance; the name set above is only kept if the same object
                    // comes back.
                    CreateSettingAndComplianceRule(ref configurationItem, pair);
                }

                //Create and add platform applicablity
                PlatformApplicabilityConditionRule platformApplicabilityConditionRule = GeneratePlatformApplicabilityConditionRule();
                // The platform condition is set after every setting is added and before the item
                // is stored, so it is saved together with them in one StoreNewItem call.
                configurationItem.PlatformApplicabilityCondition = platformApplicabilityConditionRule;

                // The item is stored here on its own; callers that add it to a baseline save the
                // baseline in a separate call afterwards.
                dcmStoreConnection.StoreNewItem(configurationItem);
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                // Every failure returns null, whether the connection is missing or an exception
                // was thrown, so callers cannot tell the two apart.
                return null;
            }
            return configurationItem;
        }

        /// <summary>
        /// This function is used to create a configuration baseline and configuration item. This is used only when a new Configuration Baseline is to be created
        /// </summary>
        /// <param name="configurationBaselineName">Name of the configuration baseline to be created</param>
        /// <param name="configurationItemName">Name of the Configuration Item to be created</param>
        /// <param name="mikPlugin">MIKPlugin object containing properties required for creating a Configuration Item</param>
        /// <returns>returns MIKResult object which gives the status of the function - SUCCESS/FAILED_TO_CONNECT_WITH_SCCM_SERVER/FAILED</returns>
        private MIKResult CreateConfigurationBaselineAndConfigurationItem(string configurationBaselineName, string configurationItemName, MIKPlugin mikPlugin)
        {
            log.Info(string.Format("Inside {0} function", MethodBase.GetCurrentMethod().Name));
            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }
            ConnectionManagerBase conn = m_MIKSCCM.GetConnectionObject();
            try
            {
                ConsoleDcmConnection dcmStoreConnection = new ConsoleDcmConnection(conn, null);
                // The cast holds because CreateNew is asked for the Baseline type.
                BaselineConfigurationItem newBaselineItem = (BaselineConfigurationItem)ConfigurationItem.CreateNew(dcmStoreConnection, ConfigurationItemType.Baseline);
                newBaselineItem.Name = configurationBaselineName;
                // The baseline is made applicable to all operating systems, and platform limits
                // are set only on each child item through its PlatformApplicabilityCondition.
                newBaselineItem.ApplicableOnAllOperatingSystems = true;

                //Create configuration item to be added to above baseline
                ConfigurationItem configurationItem = CreateConfigurationItem(configurationItemName, mikPlugin);
                // CreateConfigurationItem returns null both when it loses the connection and when
                // it fails to store, so the member access here then throws, and the catch below
                // turns that into FAILED.
                ConfigurationItemReference configurationItemRef = new ConfigurationItemReference(configurationItem.AuthoringScopeId, configurationItem.LogicalName, 0, ConfigurationItemType.DeclaredSetting);
                newBaselineItem.RequiredItems.Add(configurationItemRef);

                // The baseline is stored after its child item, so the reference it holds points to
                // an item that already exists in the store.
                dcmStoreConnection.StoreNewItem(newBaselineItem);
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                return MIKResult.FAILED;
            }
            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// This function is used to create a configuration item and add it to an existing configuration baseline. This is used only when an existing Configuration Baseline is to be used
        /// </summary>
        /// <param name="configurationBaseline">Configuration Baseline to which the newly created ConfigurationItem has to be added to</param>
        /// <param name="configurationItemName">Name of the Configuration Item to be created</param>
        /// <param name="mikPlugin">MIKPlugin object containing properties required for creating a Configuration Item</param>
        /// <returns>returns MIKResult object which gives the status of the function - SUCCESS/FAILED_TO_CONNECT_WITH_SCCM_SERVER/FAILED</returns>
        private MIKResult GetConfigurationBaselineAndCreateConfigurationItem(BaselineConfigurationItem configurationBaseline, string configurationItemName, MIKPlugin mikPlugin)
        {
            log.Info(string.Format("Inside {0} function", MethodBase.GetCurrentMethod().Name));
            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }
            ConnectionManagerBase conn = m_MIKSCCM.GetConnectionObject();
            try
            {
                ConsoleDcmConnection dcmStoreConnection = new ConsoleDcmConnection(conn, null);

                //Create configuration item to be added to above baseline
                ConfigurationItem configurationItem = CreateConfigurationItem(configurationItemName, mikPlugin);
                // The configuration item is stored before the baseline is saved, so if storing the
                // baseline fails, the item remains on the site without being part of any baseline.
                ConfigurationItemReference configurationItemRef = new ConfigurationItemReference(configurationItem.AuthoringScopeId, configurationItem.LogicalName, 0, ConfigurationItemType.DeclaredSetting);
                configurationBaseline.RequiredItems.Add(configurationItemRef);

                // The existing baseline object is passed to StoreNewItem after its RequiredItems
                // have been changed in place; the caller's object keeps the added reference even
                // when the store call throws.
                dcmStoreConnection.StoreNewItem(configurationBaseline);
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                return MIKResult.FAILED;
            }
            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// This is the API function used to create a configuration policy
        /// </summary>
        /// <param name="configurationBaseline">Name or Configuration Baseline object depending on whether an existing Configuration Baseline is to be used or a new one has to be created</param>
        /// <param name="configurationItemName">Name of the Configuration Item to be created</param>
        /// <param name="mikPlugin">MIKPlugin object containing properties required for creating a Configuration Item</param>
        /// <returns>returns MIKResult object which gives the status of the function - SUCCESS/FAILED_TO_CONNECT_WITH_SCCM_SERVER/FAILED</returns>
        public MIKResult CreatePolicy(dynamic configurationBaseline, string configurationItemName, MIKPlugin mikPlugin)
        {
            log.Info(string.Format("Inside {0} function", MethodBase.GetCurrentMethod().Name));
            MIKResult mikResult = MIKResult.SUCCESS;
            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }

            // A null configurationBaseline fails here with a runtime binder exception, since
            // GetType is bound dynamically and there is no try around it.
            Type configurationBaselineType = configurationBaseline.GetType();
            if (configurationBaselineType.Name.Equals("ConfigurationBaselineProperties"))
            {
                // UniqueID is split on '/' into scope id and logical name, so it must hold at
                // least one '/', otherwise strCIName[1] throws IndexOutOfRangeException; this sits
                // outside any try, so the exception reaches the caller instead of becoming FAILED.
                string[] strCIName = configurationBaseline.UniqueID.Split('/');
                string authoringScopeId = strCIName[0];
                string logicalName = strCIName[1];
                // configurationBaseline is reassigned to the fetched item, and its type is read
                // again so that the checks below route it as a BaselineConfigurationItem rather
                // than as properties.
                configurationBaseline = GetConfigurationItem(authoringScopeId, logicalName, 0);
                configurationBaselineType = configurationBaseline.GetType();
            }

            // The duplicate feature type check runs before any item is created, so a conflicting
            // baseline is left untouched and no orphan configuration item is stored.
            if (configurationBaselineType.Name.Equals("BaselineConfigurationItem"))
            {
                ConfigurationItemInfo conflictingChildConfigurationItemInfo = null;
                GetSpecificConfigurationItemFromBaseline(mikPlugin, configurationBaseline, out conflictingChildConfigurationItemInfo);
                if (conflictingChildConfigurationItemInfo != null)
                {
                    log.Error(string.Format("A configuration item with feature type '{0}' is already added to the baseline. Please choose a different baseline", mikPlugin.featureType.ToString()));
                    return MIKResult.SAME_FEATURE_TYPE_POLICY_ALREADY_EXISTS;
                }
            }
            
            // The branch is chosen by the runtime type name of the dynamic argument: a String
            // means a new baseline by that name, a BaselineConfigurationItem means an existing
            // one, and anything else, including properties whose lookup returned another type,
            // gives INVALID_BASELINE_NAME.
            if (configurationBaselineType.Name.Equals("String"))
            {
                mikResult = CreateConfigurationBaselineAndConfigurationItem(configurationBaseline, configurationItemName, mikPlugin);
            }
            else if (configurationBaselineType.Name.Equals("BaselineConfigurationItem"))
            {
                mikResult = GetConfigurationBaselineAndCreateConfigurationItem(configurationBaseline, configurationItemName, mikPlugin);
            }
            else
            {
                log.Error("Invalid Configuration Baseline passed as a parameter");
                mikResult = MIKResult.INVALID_BASELINE_NAME;
            }
            return mikResult;
        }
 
        #endregion

        #endregion
    }
}
