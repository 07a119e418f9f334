/*
 * Finds the first configuration item referenced by a baseline whose "RecipeType" property equals
 * the recipe plugin's recipe type. The dynamic input is sorted by its runtime type name: a
 * ConfigurationBaselineProperties value is resolved to a baseline item through
 * GetConfigurationItem, while a BaselineConfigurationItem is used as passed. Each reference of the
 * checked baseline is then loaded with its own package version and its RecipeType is read through
 * RetrieveConfigurationItemProperty.
 */
using System;
using System.Linq;
using Microsoft.ConfigurationManagement.AdminConsole;
using Microsoft.ConfigurationManagement.Cmdlets.CI.Client;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using IXVEVO.Server.MIK.SDK.Plugins;
using System.Reflection;
using IXVEVO.Server.MIK.Logger;
using System.Xml.Serialization;
using System.Security.Cryptography;
using IXVEVO.Server.MIK.Common;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using MfaPolicySignerLib;
using Microsoft.ConfigurationManagement.ApplicationManagement.Serialization;
using System.Collections.Concurrent;
using com.hp.dfm.biosalias;


namespace IXVEVO.Server.MIK.SDKCore
{
    public partial class MIKCI : MIKClientSettings
    {
        /// <summary>
        /// Gets the Specific Configuration Item from the Baseline.
        /// </summary>
        /// <param name="recipePlugin"> Recipe object.</param>
        /// <param name="configurationBaseline">Contains the baseline reference.</param>
        /// <param name="configurationItemInfo"> The configuration item required, or null if none matches.</param>
        /// <returns> Returns ReturnType.Success if the baseline is valid else returns ReturnType.Failure.</returns>
        public ReturnType GetSpecificConfigurationItemFromBaseline(RecipePlugin recipePlugin, dynamic configurationBaseline, out ConfigurationItemInfo configurationItemInfo)
        {
            log.Info(String.Format("Inside {0} function", MethodBase.GetCurrentMethod().Name));
            // Only the simple type name is compared, so the namespace plays no part in choosing a
            // branch.
            Type type = configurationBaseline.GetType();

            configurationItemInfo = null;
            string authoringScopeId, logicalName;

            if (type.Name.Equals("BaselineConfigurationItem"))
            {
                string configItemLogicalName = configurationBaseline.Name;
            }
            else if (type.Name.Equals("ConfigurationBaselineProperties"))
            {
                string configItemLogicalName = configurationBaseline.Name;
                string uniqueID = configurationBaseline.UniqueID;
                // UniqueID is split as "scope/name", so "A/B" gives scope "A" and logical name
                // "B"; a value with no slash throws an IndexOutOfRangeException when index 1 is
                // read.
                var uniqueArray = uniqueID.Split('/');

                authoringScopeId = uniqueArray[0];
                logicalName = uniqueArray[1];

                // This reassigns the parameter, so the null and Baseline checks below apply to the
                // fetched item rather than to the properties object.
                configurationBaseline = GetConfigurationItem(authoringScopeId, logicalName, 0);
            }
            else
            {
                log.Error("Invalid Configuration Baseline passed as a parameter");
                return ReturnType.Failure;
            }

            // A failed lookup or a non-baseline item ends the call with Failure, leaving the out
            // value null.
            if (configurationBaseline == null || ((configurationBaseline.Type != (ConfigurationItemType.Baseline))))
            {
                log.Error("Invalid Configuration Baseline Received");
                return ReturnType.Failure;
            }

            // References are checked in order and the loop breaks on the first match, so later
            // matching items are never returned.
            foreach (var configItemReference in configurationBaseline.ConfigurationItemReferences)
            {
                ConfigurationItem configurationItem = GetConfigurationItem(configItemReference.AuthoringScopeId, configItemReference.LogicalName, configItemReference.PackageVersion);
                if (configurationItem != null)
                {
                    dynamic recipeType;
                    RetrieveConfigurationItemProperty(configurationItem, "RecipeType", out recipeType);

                    if ((recipeType.Equals(recipePlugin.GetRecipeType())))
                    {
                        configurationItemInfo = new ConfigurationItemInfo(configurationItem.Name, recipeType, configurationItem);

                        break;
                    }
                }
            }

            // Success is returned even when nothing matched, so callers must test the out value
            // for null.
            return ReturnType.Success;
        }

    }
}
