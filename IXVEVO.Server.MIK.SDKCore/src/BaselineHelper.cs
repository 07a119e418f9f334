/*
 * Helpers for configuration baselines: a static slot for the baseline currently selected in the
 * UI, lookup of the baseline remembered in the current user's registry, checks for whether a
 * baseline holds a policy or is deployed to a collection, and extraction of a BIOS password from a
 * baseline's plugin properties. Most methods are static and read data through a MIKCore instance
 * supplied by the caller; GetBaselinePassword falls back to MIKCore.GetInstance(null) when none is
 * given. Registry values are looked up under the path and value names held in the public static
 * fields.
 */
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDK;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;


namespace IXVEVO.Server.MIK.SDKCore
{
    public class BaselineHelper
    {
        /// <summary>
        /// Read under HKEY_CURRENT_USER by GetRememberedBaseline; the two value names below must
        /// both hold non-empty strings for a baseline to be found.
        /// </summary>
        public static string BaselineRegistryPath = @"SOFTWARE\IXVEVO\MIKUI\CurentBaseline";
        public static string BaselineName = "BaselineName";
        public static string BaselineUniqueName = "BaselineUniqueName";

        // Used to track which baseline is selected in the main UI
        private static BaselineConfigurationItem currentBaseline = null;

        // Returns which baseline is currently selected in the main UI
        public static BaselineConfigurationItem SelectedBaselineConfigurationItem
        {
            get
            {
                return currentBaseline;
            }
            set
            {
                currentBaseline = value;
            }
        }

        /* returns the baseline whose name and unique id were last remembered in the
         * current user's registry, or null if none is stored */
        public static BaselineConfigurationItem GetRememberedBaseline(MIKCore mikCore)
        {
            LogService.GetInstance().Info($"{System.Reflection.MethodBase.GetCurrentMethod().Name}", "GetRememberedBaseline");
            string lastBaselineName = WinRegistry.Read(Microsoft.Win32.RegistryHive.CurrentUser, BaselineRegistryPath, BaselineName);
            string lastBaselineUniqueName = WinRegistry.Read(Microsoft.Win32.RegistryHive.CurrentUser, BaselineRegistryPath, BaselineUniqueName);

            // Both the name and the unique ID must be present and non-empty; a null or empty value
            // for either gives null without querying MIKCore.
            if (lastBaselineName != null && lastBaselineUniqueName != null && lastBaselineName != "" && lastBaselineUniqueName != "")
            {
                return mikCore.GetConfigurationBaseline(new ConfigurationBaselineProperties { Name = lastBaselineName, UniqueID = lastBaselineUniqueName });
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Makes a shallow copy: a new dictionary with the same keys and the same value references,
        /// so changing an object held as a value is seen through both dictionaries.
        /// </summary>
        public Dictionary<string, object> ConvertDict(Dictionary<string, object> inputDict)
        {
            LogService.GetInstance().Info($"{System.Reflection.MethodBase.GetCurrentMethod().Name}", "ConvertDict");
            Dictionary<string, object> copydict = new Dictionary<string, object>();
            foreach (var p in inputDict)
            {
                copydict.Add(p.Key, p.Value);
            }
            return copydict;
        }

        public static bool IsPolicyPresent(FeatureType feature, BaselineConfigurationItem item, MIKCore mikCore)
        {
            ConfigurationItemInfo configurationItemInfMo = mikCore.GetSpecificConfigurationItemFromBaseline(feature, item);
            // A policy counts as present whenever the lookup for that feature in the baseline
            // returns any item.
            if(configurationItemInfMo != null) return true;
            return false;
        }
        /// <summary>
        /// Get the baseline password
        /// </summary>
        /// <param name="configurationBaseline"></param>
        /// <param name="featureType"></param>
        /// <param name="objMIKCore"></param>
        /// <returns>returns baseline password</returns>
        public static string GetBaselinePassword(BaselineConfigurationItem configurationBaseline, FeatureType featureType, MIKCore objMIKCore = null)
        {
            LogService.GetInstance().Info($"{System.Reflection.MethodBase.GetCurrentMethod().Name}", "GetBaselinePassword");
            // The result is null when retrieval fails or no password key is found, an empty string
            // when any exception is thrown, and otherwise the stored string.
            string baselinePassword = null;
            try
            {
                Dictionary<string, dynamic> pluginDictionary;
                // Declared without new and filled field by field, which compiles only because this
                // type is a struct.
                ConfigurationBaselineProperties configurationBaselineProperties;
                configurationBaselineProperties.Name = configurationBaseline.Name;
                configurationBaselineProperties.UniqueID = configurationBaseline.UniqueID;
                if(objMIKCore == null) objMIKCore = MIKCore.GetInstance(null);
                // The BIOS password policy plugin is always queried, whatever featureType is
                // passed; featureType only picks between the plain-text and the other form of each
                // password key.
                MIKResult ret = objMIKCore.RetrievePluginProperties(FeatureType.BIOS_PASSWORD_POLICY, configurationBaselineProperties, out pluginDictionary, true);
                if (ret == MIKResult.SUCCESS)
                {
                    LogService.GetInstance().Info($"{System.Reflection.MethodBase.GetCurrentMethod().Name}: Successfully retrieved baseline password.", "GetBaselinePassword");
                    bool baselinePasswordPresent;
                    if (pluginDictionary.ContainsKey("IsSetPassword"))
                    {
                        BCUData IsSetPassword = pluginDictionary["IsSetPassword"];
                        // Case-sensitive match: "True" selects the setup password keys, while
                        // "true" or any other text falls through to the current password keys.
                        baselinePasswordPresent = ((string)IsSetPassword.propertyValue).Equals("True");
                        BCUData setupPassword;
                        if (baselinePasswordPresent)
                        {
                            // Example: CLIENT_SECURITY_POLICY with IsSetPassword "True" reads
                            // _SetupPasswordPlainText; any feature outside these three reads
                            // _SetupPassword instead.
                            if ((featureType == FeatureType.CLIENT_SECURITY_POLICY) ||
                                (featureType == FeatureType.P21_PROVISION_POLICY) ||
                                (featureType == FeatureType.PLATFORM_RECOVERY_POLICY))
                            {
                                setupPassword = pluginDictionary["_SetupPasswordPlainText"];
                            }
                            else
                            {
                                setupPassword = pluginDictionary["_SetupPassword"];
                            }
                        }
                        else
                        {
                            if ((featureType == FeatureType.CLIENT_SECURITY_POLICY) ||
                                (featureType == FeatureType.P21_PROVISION_POLICY) ||
                                (featureType == FeatureType.PLATFORM_RECOVERY_POLICY))
                            {
                                setupPassword = pluginDictionary["CurrentPasswordPlainText"];
                            }
                            else
                            {
                                setupPassword = pluginDictionary["CurrentPassword"];
                            }
                        }
                        baselinePassword = (string)setupPassword.propertyValue;
                    }
                    else
                    {
                        // Without IsSetPassword, the CurrentPassword key must exist even when the
                        // plain-text key is the one read; a missing plain-text key throws
                        // KeyNotFoundException, which the catch turns into an empty string.
                        if (pluginDictionary.ContainsKey("CurrentPassword"))
                        {
                            BCUData currPassword;
                            if ((featureType == FeatureType.CLIENT_SECURITY_POLICY) ||
                                (featureType == FeatureType.P21_PROVISION_POLICY) ||
                                (featureType == FeatureType.PLATFORM_RECOVERY_POLICY))
                            {
                                currPassword = pluginDictionary["CurrentPasswordPlainText"];
                            }
                            else
                            {
                                currPassword = pluginDictionary["CurrentPassword"];
                            }
                            baselinePassword = (string)currPassword.propertyValue;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so callers get an empty string rather
                // than an error.
                LogService.GetInstance().Info($"{System.Reflection.MethodBase.GetCurrentMethod().Name}: Exception encountered {ex} ", "GetBaselinePassword");
                baselinePassword = "";
            }

            return baselinePassword;

        }
        public static bool IsBaselineDeployed(BaselineConfigurationItem baseline, string collectionName)
        {
            // Linear scan with ordinal, case-sensitive name comparison; a baseline with no
            // assignments gives false.
            foreach (BaselineAssignment assignments in baseline.Assignments)
            {
                if (assignments.CollectionName == collectionName)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
