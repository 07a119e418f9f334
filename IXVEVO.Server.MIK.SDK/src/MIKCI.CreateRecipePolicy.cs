/*
 * Creates a compliance policy on the configuration manager site from a recipe plugin: a
 * configuration item with one setting and compliance rule per plugin dictionary entry, referenced
 * from a baseline. CreatePolicy is the entry point; its dynamic baseline argument may be a
 * baseline name, a baseline object, or a properties object that is first resolved to a baseline.
 * It then either builds a new baseline or extends the given one, and both paths first call
 * CreateConfigurationItem, which stores the item before the baseline reference to it is added and
 * the baseline is stored. Each method rechecks the shared m_MIKSCCM connection flag and opens its
 * own ConsoleDcmConnection from that object's connection, turning exceptions into logged FAILED
 * results.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using Microsoft.ConfigurationManagement.AdminConsole.AppManFoundation;
using Microsoft.ConfigurationManagement.AdminConsole.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.AdminConsole.DesiredConfigurationManagement.Rules;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.ApplicationManagement.Extender;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ConfigurationItemSettings;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ConfigurationItemSettings.DataTypes;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Rules;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.SystemsManagementServer.AdminUI.DcmObjectWrapper;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.ConfigurationItemSettings;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules;
using IXVEVO.Server.MIK.Logger;
using Microsoft.ConfigurationManagement.AdminConsole.AppManFoundation.Settings.DefinitionModel;
using Microsoft.ConfigurationManagement.AdminConsole.AppManFoundation.Settings.DefinitionModel.Rules;
using System.Security.AccessControl;
using IXVEVO.Server.MIK.SDK.Plugins;

namespace IXVEVO.Server.MIK.SDKCore
{
    public partial class MIKCI : MIKClientSettings
    {
        // implements Create Policy functionality of MIK Client
        internal MIKResult CreatePolicy(dynamic configurationBaseline, string configurationItemName, RecipePlugin recipePlugin)
        {

	        log.Info(string.Format("Inside {0} function",System.Reflection.MethodBase.GetCurrentMethod().Name));
            // Starts as SUCCESS, but every branch of the dispatch below overwrites it.
            MIKResult mikResult = MIKResult.SUCCESS;

            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }

            // A properties object is swapped for the real baseline so the type checks that follow
            // see a BaselineConfigurationItem. Its UniqueID is split on '/' and the first two
            // parts are passed with revision 0, so an ID of the form "ScopeA/BaselineB" yields
            // objectID[0] = "ScopeA" and objectID[1] = "BaselineB".
            if (configurationBaseline.GetType().Name.Equals("ConfigurationBaselineProperties"))
            {
                String[] objectID = configurationBaseline.UniqueID.Split('/');
                configurationBaseline = GetConfigurationItem(objectID[0], objectID[1], 0);
            }

            // check if an existing Configuration Baseline is passed
            if (configurationBaseline.GetType().Name.Equals("BaselineConfigurationItem"))
            {
                // check if a CI with same feature type is already added to this baseline
                ConfigurationItemInfo ci;
                // A baseline may hold only one item of the plugin's feature type; the out
                // parameter is null when no matching item is found.
                GetSpecificConfigurationItemFromBaseline(recipePlugin, configurationBaseline as BaselineConfigurationItem, out ci);

                // Rejecting here happens before anything is created, so nothing needs undoing.
                if (ci != null)
                {
                    log.Error(string.Format("A configuration item with feature type '{0}' is already added to the baseline. Please choose a different baseline", recipePlugin.GetRecipeType()));
                    return MIKResult.SAME_FEATURE_TYPE_POLICY_ALREADY_EXISTS;
                }
            }

            // check the type of object passed in 'configurationBaseline' parameter
            if (configurationBaseline.GetType().Name.Equals("String"))
            {
                // user has provided the name for a configuration baseline
                mikResult = CreateConfigurationBaselineAndConfigurationItem(configurationBaseline, configurationItemName, recipePlugin);
            }
            else if (configurationBaseline.GetType().Name.Equals("BaselineConfigurationItem"))
            {
               // user has provided an existing configuration baseline
               mikResult = GetConfigurationBaselineAndCreateConfigurationItem(configurationBaseline, configurationItemName, recipePlugin);
            }
            else
            {
                // Any runtime type other than String or BaselineConfigurationItem ends here,
                // including whatever the properties lookup above may have returned.
                log.Error("Invalid Configuration Baseline passed as a parameter");
                mikResult = MIKResult.INVALID_BASELINE_NAME;
            }

            return mikResult;
        }

        // takes the provided configuration baseline CI and adds Configuration CI for IXVEVO feature to this baseline
        private MIKResult GetConfigurationBaselineAndCreateConfigurationItem(BaselineConfigurationItem configurationBaseline, 
            string configurationItemName, RecipePlugin recipePlugin)
        {
             // Adds a new item to an existing baseline; the duplicate feature type check is done
             // by CreatePolicy before this is called.
             log.Info(string.Format("Inside {0} function",System.Reflection.MethodBase.GetCurrentMethod().Name));

            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }

            ConnectionManagerBase connectionManager = m_MIKSCCM.GetConnectionObject();

            try
            {
                ConsoleDcmConnection consoleConnection = new ConsoleDcmConnection(connectionManager, null);

                // The item is created and stored on its own connection before the baseline is
                // touched, so the reference below points at an item already in the store.
                ConfigurationItem configurationItem = CreateConfigurationItem(configurationItemName, recipePlugin);

                // The reference uses the new item's authoring scope and logical name with revision
                // 0, and is typed Application to match the type CreateConfigurationItem creates.
                ConfigurationItemReference configItemRef = new ConfigurationItemReference(configurationItem.AuthoringScopeId, configurationItem.LogicalName, 0, ConfigurationItemType.Application);
                // Adding the reference to RequiredItems makes the item a mandatory member of the
                // baseline.
                configurationBaseline.RequiredItems.Add(configItemRef);

                (consoleConnection as IDcmStoreConnection).StoreNewItem(configurationBaseline);
            }
            catch(Exception ex)
            {
                // Any exception from item creation, reference building or storing is reduced to
                // FAILED, with the details only in the log.
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED;
            }

            return MIKResult.SUCCESS;
        }

        // creates the Configuration CI for IXVEVO feature
        private ConfigurationItem CreateConfigurationItem(string configurationItemName, RecipePlugin recipePlugin)
        {
            // Returns null instead of a result code, both when there is no connection and when any
            // step throws; both callers read AuthoringScopeId from the returned item at once.
            log.Info(string.Format("Inside {0} function",System.Reflection.MethodBase.GetCurrentMethod().Name));

            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return null;
            }

            ConnectionManagerBase connectionManager = m_MIKSCCM.GetConnectionObject();
            ConfigurationItem configurationItem = null;

            try
            {
                // This connection is separate from the one the caller opened, though both are
                // built from the same connection object.
                IDcmStoreConnection consoleConnection = new ConsoleDcmConnection(connectionManager, null);

                // Create the Configuration item
                configurationItem = ConfigurationItem.CreateNew(consoleConnection, ConfigurationItemType.Application);
                configurationItem.Name = configurationItemName;

                // Each dictionary entry becomes one setting with its compliance rule; with an
                // empty dictionary the item is stored with no settings, only the platform
                // condition.
                foreach (KeyValuePair<string, object> item in recipePlugin.GetCIPluginDictionary())
                {
                    // The item is passed by ref, so CreateSettingAndComplianceRule can change or
                    // replace the instance that is later stored and returned.
                    CreateSettingAndComplianceRule(ref configurationItem, item);
                }

                // Generate the platform applicability conditions
                PlatformApplicabilityConditionRule platformApplicabilityCondition = GeneratePlatformApplicabilityConditionRule();

                // Assign the platform applicability condition on the CI.
                configurationItem.PlatformApplicabilityCondition = platformApplicabilityCondition;

                // Store the CI
                consoleConnection.StoreNewItem(configurationItem);
            }
            catch (Exception ex)
            {
                // Nothing is returned from a partly built item; the caller gets null whether the
                // failure came from creation, a setting, the platform rule or the store.
                log.Error("Exception occurred", ex);
                return null;
            }

            return configurationItem;
        }

        // creates a new configuration baseline CI with the name provided by user and adds the Configuration CI for IXVEVO feature to this baseline
        private MIKResult CreateConfigurationBaselineAndConfigurationItem (string configurationBaselineName, string configurationItemName, RecipePlugin recipePlugin)
        {
            // Builds a new baseline named by the caller, then creates the item and links it in,
            // storing the baseline last.
            log.Info(string.Format("Inside {0} function",System.Reflection.MethodBase.GetCurrentMethod().Name));

            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }

            ConnectionManagerBase connectionManager = m_MIKSCCM.GetConnectionObject();

            try
            {
                ConsoleDcmConnection consoleConnection = new ConsoleDcmConnection(connectionManager, null);

                // CreateNew is asked for the Baseline type, and the result is cast so
                // RequiredItems and the baseline flags are available.
                BaselineConfigurationItem newConfigurationBaseline = ConfigurationItem.CreateNew(consoleConnection, ConfigurationItemType.Baseline) as BaselineConfigurationItem;
                newConfigurationBaseline.Name = configurationBaselineName;
                // Only baselines created here are marked applicable on every operating system;
                // existing baselines passed to CreatePolicy keep their own setting.
                newConfigurationBaseline.ApplicableOnAllOperatingSystems = true;

                // The item is stored here, before the baseline; if storing the baseline later
                // throws, this method does not remove the stored item.
                ConfigurationItem configurationItem = CreateConfigurationItem(configurationItemName, recipePlugin);

                // Built the same way as in the existing-baseline path: authoring scope, logical
                // name, revision 0, Application type.
                ConfigurationItemReference configItemRef = new ConfigurationItemReference(configurationItem.AuthoringScopeId, configurationItem.LogicalName, 0, ConfigurationItemType.Application);
                newConfigurationBaseline.RequiredItems.Add(configItemRef);

                (consoleConnection as IDcmStoreConnection).StoreNewItem(newConfigurationBaseline);
            }
            catch (Exception ex)
            {
                // As in the other paths, any failure in this block becomes FAILED, and the
                // exception is kept only in the log.
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED;
            }

            return MIKResult.SUCCESS;
        }
    }
}
