/*
 * Finds, inside a configuration baseline, the first referenced configuration item whose feature
 * type maps to the given plugin's feature type, and returns it wrapped in a ConfigurationItemInfo.
 * The baseline arrives as a dynamic object and is dispatched on its runtime type name. A
 * properties object is first resolved to the full baseline through GetConfigurationItem. Each
 * reference is then loaded the same way, and its FeatureType property is read through
 * RetrieveConfigurationItemProperty.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Management;
using System.Reflection;
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;
using Microsoft.ConfigurationManagement.AdminConsole.AppManFoundation;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.ApplicationManagement.Enums;
using Microsoft.ConfigurationManagement.ApplicationManagement.Extender;
using Microsoft.ConfigurationManagement.ApplicationManagement.MsiInstaller;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;

namespace IXVEVO.Server.MIK.SDK
{
// ReSharper disable once InconsistentNaming
	public partial class MIKCI : MIKClientSettings
	{
        /// <summary>
        /// Get specific configuration item from configuration baseline
        /// </summary>
        /// <param name="mikPlugin"></param>
        /// <param name="configurationBaseline"></param>
        /// <param name="configurationItemInfo"></param>
        public ReturnType GetSpecificConfigurationItemFromBaseline(MIKPlugin mikPlugin, dynamic configurationBaseline, out ConfigurationItemInfo configurationItemInfo)
		{
            log.Info(string.Format("Inside {0} function", MethodInfo.GetCurrentMethod().Name), "GetSpecificConfigurationItemFromBaseline");

            // Dispatch uses the runtime type's simple name, so any other object type is rejected
            // with CONFIGURATION_BASELINE_ERROR.
            Type cIObject = configurationBaseline.GetType();
            // The out parameter is cleared first, so it stays null on every error return and when
            // no item matches.
            configurationItemInfo = null;
            if (cIObject.Name.Equals("BaselineConfigurationItem"))
            {
                string configurationBaselineName = configurationBaseline.Name;
            } else if (cIObject.Name.Equals("ConfigurationBaselineProperties"))
            {
                string configurationBaselineName = (configurationBaseline.Name);
                // UniqueID is split on '/': "ScopeA/LogicalB" gives authoring scope "ScopeA" and
                // logical name "LogicalB". A value without a '/' throws IndexOutOfRangeException
                // on the next-but-one line.
                string[] nameString = (configurationBaseline.UniqueID.Split('/'));
                string authoringScope = nameString[0];
                string logicalName = nameString[1];
                configurationBaseline =this.GetConfigurationItem(authoringScope, logicalName, 0);
            }
            else
            {
                log.Error("Invalid Configuration Baseline passed as a parameter", "GetSpecificConfigurationItemFromBaseline");
                return ReturnType.CONFIGURATION_BASELINE_ERROR;
            }
            // This check covers both branches: a properties lookup that returned null, or an
            // object that is not of baseline type.
            if (configurationBaseline == null || configurationBaseline.Type != ConfigurationItemType.Baseline)
            {
                log.Error("Invalid Configuration Baseline Received", "GetSpecificConfigurationItemFromBaseline");
                return ReturnType.CONFIGURATION_BASELINE_ERROR;
            }

            // References whose item cannot be loaded are skipped. The loop stops at the first
            // match, so later matching items are ignored.
            foreach (dynamic configurationItemReference in configurationBaseline.ConfigurationItemReferences)
            {
                ConfigurationItem cI = GetConfigurationItem(configurationItemReference.AuthoringScopeId, configurationItemReference.LogicalName, configurationItemReference.PackageVersion);
                if (cI != null)
                {
                    dynamic featureType;
                    RetrieveConfigurationItemProperty(cI, "FeatureType", out featureType); 
                    if (MIKPlugin.GetPluginType(featureType) == mikPlugin.featureType)
                    {
                        configurationItemInfo = new ConfigurationItemInfo(typeof(ConfigurationItemInfo), cI.Name, featureType, cI);
                        break;
                    }
                }
            }
            // SUCCESS is also returned when nothing matched, so callers must check
            // configurationItemInfo for null.
            return ReturnType.SUCCESS;
		}
    }
}
