/*
 * Wraps configuration baseline and configuration item lookups, a site-level script execution
 * timeout setting, counter persistence for the BEAM key manager, and creation, modification and
 * retrieval of task sequence policies. Most lookups build a fresh MIKCI over the shared mikSCCM
 * connection and delegate to it. Task sequence operations get a plugin from MIKPluginFactory using
 * mikSCCM2, bind it to a package ID where one exists, and let it build, save, modify or read
 * settings. Failures are logged and reported as MIKResult codes, null or false.
 */
using System;
using System.Collections.Generic;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using IXVEVO.Server.MIK.SDK;

namespace IXVEVO.Server.MIK.SDKCore
{
    public partial class MIKCore
    {
        /// <summary>
        /// Gets the plugin for the feature type with an empty plugin name, then lets MIKCI fill the
        /// item from the baseline through its out parameter. Returns null when no plugin is
        /// available; otherwise it returns whatever that call leaves in the out value.
        /// </summary>
        private ConfigurationItemInfo GetSpecificConfigurationItemFromBaselineInternalCall(FeatureType featureType, dynamic configurationBaseline)
        {
            ConfigurationItemInfo configurationItem = null;
            MIKPlugin mikPlugin = MIKPluginFactory.GetPlugin(this.mikSCCM, featureType, "");
            if (mikPlugin == null)
            {
                log.Error(string.Format("Unable to instantiate plugin class for feature type \"{0}\"", featureType.ToString()));
                return configurationItem;
            }

            MIKCI mikCI = new MIKCI(this.mikSCCM);
            if(mikCI == null)
            {
                log.Error("Unable to create instance of MIKCI");
                return null;
            }


            mikCI.GetSpecificConfigurationItemFromBaseline(mikPlugin, configurationBaseline, out configurationItem);
            return configurationItem;
            
        }

        /// <summary>
        /// Accepts only the two baseline types, matched by the simple runtime type name because the
        /// argument is dynamic. Both branches behave the same, and the name is used only in log
        /// messages. Any other object, a string for example, yields INVALID_BASELINE_NAME with
        /// configurationItemInfo left null.
        /// </summary>
        private MIKResult GetConfigurationItemInfoFromBaseline(FeatureType featureType, dynamic configurationBaseline, out ConfigurationItemInfo configurationItemInfo)
        {
            configurationItemInfo = null;
            string configurationBaselineName = "";
            if (configurationBaseline.GetType().Name.Equals("BaselineConfigurationItem"))
            {
                configurationBaselineName = configurationBaseline.Name;
                log.Info(string.Format("Configuration Baseline Name = {0}", configurationBaseline.Name));
            }
            else if (configurationBaseline.GetType().Name.Equals("ConfigurationBaselineProperties"))
            {
                configurationBaselineName = configurationBaseline.Name;
                log.Info(string.Format("Configuration Baseline Name = {0}", configurationBaseline.Name));
            }
            else
            {
                log.Error("Invalid Configuration Baseline passed as a parameter");
                return MIKResult.INVALID_BASELINE_NAME;
            }
            

            // A null item becomes FAILED_TO_RETRIEVE_POLICY. The out value is already null in that
            // case.
            configurationItemInfo = GetSpecificConfigurationItemFromBaseline(featureType, configurationBaseline);
            if (configurationItemInfo == null)
            {
                log.Error(string.Format("Unable to fetch the plugin \"{0}\" from baseline \"{1}\"", featureType.ToString(), configurationBaselineName));
                return MIKResult.FAILED_TO_RETRIEVE_POLICY;
            }
            return MIKResult.SUCCESS;
        }

        public bool CheckIfConfigurationBaselineExists(string configurationBaselineName)
        {
            MIKCI mikCI = new MIKCI(this.mikSCCM);
            if (mikCI == null)
            {
                log.Error("Unable to create instance of MIKCI");
                return false;
            }
            return mikCI.CheckIfConfigurationBaselineExists(configurationBaselineName);
        }

        public BaselineConfigurationItem GetConfigurationBaseline(ConfigurationBaselineProperties configurationBaselineProperties)
        {
            // UniqueID must have the form "scope/logicalName": "A/B" gives scope "A" and logical
            // name "B". Any segments after the second are ignored. With no slash, reading
            // idSplit[1] throws IndexOutOfRangeException.
            string[] idSplit = configurationBaselineProperties.UniqueID.Split('/');
            string authoringScope = idSplit[0];
            string logicalName = idSplit[1];
            // Asks for packageVersion 0. The cast throws InvalidCastException if the returned item
            // is a different ConfigurationItem type, while null passes through as null.
            return (BaselineConfigurationItem)this.GetConfigurationItem(authoringScope, logicalName, 0);
        }

        public ConfigurationItem GetConfigurationItem(string configurationItemName)
        {
           
            MIKCI mikCI = new MIKCI(this.mikSCCM);
            if (mikCI == null)
            {
                log.Error("Unable to create instance of MIKCI");
                return null;
            }
            return mikCI.GetConfigurationItem(configurationItemName);
        }

        public ConfigurationItem GetConfigurationItem(string authoringScopeID, string logicalName, int packageVersion)
        {
            MIKCI mikCI = new MIKCI(this.mikSCCM);
            if (mikCI == null)
            {
                log.Error("Unable to create instance of MIKCI");
                return null;
            }
            return mikCI.GetConfigurationItem(authoringScopeID, logicalName, packageVersion);
        }


        //Used for changing the script execution timeout key.
        public static bool AdjustScriptExecutionTimeout(ConnectionManagerBase connection, MIKSCCM mikSCCM, int timeout)
        {

            // The site code limits the WQL query to the Configuration Management Agent client
            // component of this site only.
            string siteCode = mikSCCM.GetSiteServerCode();
            try
            {
                // The site code is placed inside single quotes in the WHERE clause, so the query
                // matches it as a literal string.
                string baselineQuery = string.Format("SELECT * FROM SMS_SCI_ClientComp WHERE ClientComponentName = 'Configuration Management Agent' AND SiteCode = '{0}'", siteCode);
                WqlQueryResultsObject baselineSettings = connection.QueryProcessor.ExecuteQuery(baselineQuery) as WqlQueryResultsObject;
                string key = "ScriptExecutionTimeout";

                // Only the first returned row is handled, because both paths inside the loop
                // return. When the query yields no rows, the loop is skipped and the method still
                // returns true.
                foreach (IResultObject resultObject in baselineSettings)
                {
                    //Update Value
                    bool result = mikSCCM.WriteScfEmbeddedProperty(resultObject, key, timeout, "REG_DWORD", "");
                    // A failed write returns false before Put, so nothing is saved to the site.
                    if (!result)
                    {
                        return false;
                    }
                    // Put sends the changed embedded property back through the provider. Without
                    // it, the new timeout would exist only on the local result object.
                    resultObject.Put();
                    return true;
                }
            }
            catch (MIKInSufficientPrivilegesException e)
            {
                // Both catch blocks rethrow, so callers get exceptions rather than a false result
                // for query or privilege failures.
                throw e;
            }
            catch (System.Exception e)
            {
                throw e;
            }
            return true;
        }

        public void SaveCounters()
        {
            // Gets the manager through its Instance accessor with this object's mikSCCM and asks
            // it to persist its counters.
            BEAMKeyManager beamManager = BEAMKeyManager.Instance(this.mikSCCM);
            beamManager.SaveCounters();
        }

        public void ResetBeamManager()
        {
            // Static call, so resetting needs no manager instance.
            BEAMKeyManager.Reset();
        }

        /// <summary>
        /// Returns SUCCESS when a task sequence package was created; when CreatePluginSettings
        /// fails, its result is returned and tsID stays null.
        /// </summary>
        public IXVEVO.Server.MIK.SDKCore.MIKResult CreateTSPolicy(IXVEVO.Server.MIK.SDKCore.FeatureType featureType, string pluginName, Dictionary<string, object> recievedPropertiesDictionary, out string tsID)
        {
            //Clone Dictionary, this is required to make sure the user data in the dictionary is not changed.
            tsID = null;
            // The clone is what the plugin receives, so changes the plugin makes never reach the
            // caller's dictionary. An empty dictionary is rejected as FAILED_TO_CREATE_POLICY
            // before any plugin is looked up.
            Dictionary<string, object> cloneReceivedProperties = IXVEVO.Server.MIK.Common.Utils.CloneDictionary(recievedPropertiesDictionary);
            if (cloneReceivedProperties.Count == 0)
                return IXVEVO.Server.MIK.SDKCore.MIKResult.FAILED_TO_CREATE_POLICY;


            log.Info("Plugin Properties =");
            // Every key and value is written to the info log, using each value's ToString.
            foreach (KeyValuePair<string, dynamic> entry in cloneReceivedProperties)
            {
                log.Info(string.Format("\t{0} => {1}", entry.Key, entry.Value));
            }
            IXVEVO.Server.MIK.SDKCore.MIKResult result = IXVEVO.Server.MIK.SDKCore.MIKResult.SUCCESS;


            // Task sequence plugins use mikSCCM2, not the mikSCCM connection used by the lookups
            // above.
            IXVEVO.Server.MIK.SDK.IPluginBase iPluginBase = MIKPluginFactory.GetTSPlugin(this.mikSCCM2, featureType, pluginName);
            if (iPluginBase == null)
            {

                log.Error(string.Format("Unable to instantiate plugin class for feature type \"{0}\"", featureType.ToString()));
                return IXVEVO.Server.MIK.SDKCore.MIKResult.UNABLE_TO_INSTANTIATE_CLASS;
            }

            result = iPluginBase.CreatePluginSettings(cloneReceivedProperties, "", "");
            if (result == IXVEVO.Server.MIK.SDKCore.MIKResult.SUCCESS)
            {
                // PluginID is read only after saving. If it is then empty, tsID is already set to
                // that empty or null value and FAILED_TO_CREATE_POLICY is returned even though
                // CreatePluginSettings succeeded.
                iPluginBase.SavePluginSettings();
                tsID = iPluginBase.PluginID;
                if (string.IsNullOrEmpty(iPluginBase.PluginID))
                {
                    log.Error(string.Format("Unable to create task sequence package for {0}", pluginName));
                    return IXVEVO.Server.MIK.SDKCore.MIKResult.FAILED_TO_CREATE_POLICY;
                }
                log.Info(string.Format("Successfully created task sequence package for {0}", pluginName));
            }
            // A non-success result from CreatePluginSettings is returned unchanged, and
            // SavePluginSettings is not called.
            return result;

        }

        public IXVEVO.Server.MIK.SDKCore.MIKResult ModifyTS(IXVEVO.Server.MIK.SDKCore.FeatureType featureType, string pluginName, Dictionary<string, object> recievedPropertiesDictionary)
        {
            // An empty dictionary gives INVALID_INPUT here, unlike the FAILED_TO_CREATE_POLICY
            // code used by CreateTSPolicy.
            if (recievedPropertiesDictionary.Count == 0)
                return IXVEVO.Server.MIK.SDKCore.MIKResult.INVALID_INPUT;
            // The existing package is looked up by plugin name before the plugin is created; its
            // PackageID later tells the plugin which package to change.
            IResultObject tsPackageObject = this.GetTSPackageObject(pluginName);

            IXVEVO.Server.MIK.SDK.IPluginBase iPluginBase =  MIKPluginFactory.GetTSPlugin(this.mikSCCM2, featureType, pluginName);
            if (iPluginBase == null)
            {
                log.Error(string.Format("Unable to instantiate plugin class for feature type \"{0}\"", featureType.ToString()));
                return IXVEVO.Server.MIK.SDKCore.MIKResult.UNABLE_TO_INSTANTIATE_CLASS;
            }
            // Binding the plugin to the existing package ID makes the modify step target that
            // package rather than a new one.
            iPluginBase.PluginID = tsPackageObject["PackageID"].StringValue;

            //Clone Dictionary, this is required to make sure the user data in the dictionary is not changed.
            iPluginBase.sPluginPropertiesDictionary = IXVEVO.Server.MIK.Common.Utils.CloneDictionary(recievedPropertiesDictionary);

            // Settings are rebuilt from the clone stored on the plugin. Any non-success is
            // reported as FAILED_TO_MODIFY_POLICY, and ModifyPluginSettings is then skipped.
            if (iPluginBase.CreatePluginSettings(iPluginBase.sPluginPropertiesDictionary, "", "") != IXVEVO.Server.MIK.SDKCore.MIKResult.SUCCESS)
            {
                log.Error("Failed to modify the task sequence steps.");
                return IXVEVO.Server.MIK.SDKCore.MIKResult.FAILED_TO_MODIFY_POLICY;
            }
            // The result of ModifyPluginSettings is returned as is.
            return iPluginBase.ModifyPluginSettings();

        }


        public IXVEVO.Server.MIK.SDKCore.MIKResult RetrievePluginSettings(IXVEVO.Server.MIK.SDKCore.FeatureType featureType, string pluginName, out Dictionary<string, object> pluginPropertiesDictionary)
        {
            // The out dictionary starts empty, so callers get an empty dictionary rather than null
            // on the early returns.
            pluginPropertiesDictionary = new Dictionary<string, object>();
            // Both the package ID and the plugin are obtained before either is checked. If both
            // are missing, INVALID_PACKAGE_ID is returned because that check comes first.
            string tsPackageID = GetTSPackageID(pluginName);
            IXVEVO.Server.MIK.SDK.IPluginBase iPluginBase = MIKPluginFactory.GetTSPlugin(this.mikSCCM2, featureType, pluginName);
            if (string.IsNullOrEmpty(tsPackageID))
                return IXVEVO.Server.MIK.SDKCore.MIKResult.INVALID_PACKAGE_ID;
            if (iPluginBase == null)
            {
                log.Error(string.Format("Unable to instantiate plugin class for feature type \"{0}\"", featureType.ToString()));
                return IXVEVO.Server.MIK.SDKCore.MIKResult.UNABLE_TO_INSTANTIATE_CLASS;
            }
            iPluginBase.PluginID = tsPackageID;

            // The plugin's own out dictionary replaces the empty one created above.
            return iPluginBase.RetrievePluginSettings(featureType, pluginName, out pluginPropertiesDictionary);
        }
    }

}
