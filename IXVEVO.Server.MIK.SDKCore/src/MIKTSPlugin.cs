/*
 * Manages a task sequence package as a plugin: settings are validated, a package is saved, an
 * existing package is updated, and the package is deployed to a collection. Saving sends tsObject
 * through MIKTaskSequence to create a package and stores the returned ID in PluginID. Modifying
 * looks that ID up with a WMI query and calls SetSequence on the connection. Deploying first
 * distributes the package to a distribution point and then creates an advertisement. tsObject must
 * be assigned before saving or modifying. The connection and taskSequence are only set by the
 * two-argument constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;

using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Configurations;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Rules;
using Microsoft.ConfigurationManagement.ManagementProvider;

using IXVEVO.Server.MIK.SDK;


namespace IXVEVO.Server.MIK.SDKCore
{
    public class MIKTSPlugin : PluginBase
    {
        public DateTime CurrentDateTime;
        public MIKTaskSequence taskSequence = null;
        /// <summary>
        /// The task sequence content that gets saved; it is passed to CreateTaskSequencePackage and
        /// sent as the "TaskSequence" argument of SetSequence, and stays null until a caller or
        /// subclass assigns it.
        /// </summary>
        public IResultObject tsObject = null;
        protected ConnectionManagerBase connection = null;

        public string DistributionPointName = "";

        public MIKTSPlugin() : base()
        {
            CurrentDateTime = DateTime.Now;

        }

        /// <summary>
        /// CurrentDateTime is not set here, so it keeps its default value of DateTime.MinValue;
        /// only the parameterless constructor records the current time.
        /// </summary>
        public MIKTSPlugin(MIKSCCM mikSCCM, string tsName):
            base(mikSCCM, tsName)
        { 
            connection = mikSCCM.GetConnectionObject();
            taskSequence = new MIKTaskSequence(connection);
        }

        public override MIKResult CreatePluginSettings(Dictionary<string, object> pluginDictionary, string policyVersion = "", string policyGUID = "")
        {
            MIKResult res =  InitializeTSSettings(pluginDictionary, policyVersion, policyGUID);
            if (res != MIKResult.SUCCESS)
            {
                log.Error ("Unable to create steps. Due to {0}", res.ToString());
            }
            else
            {
                log.Info (res.ToString());
            }

            return res;
        }

        /// <summary>
        /// Overridable hook; this version only checks that the dictionary has at least one entry
        /// and ignores policyVersion and policyGUID.
        /// </summary>
        public virtual MIKResult InitializeTSSettings(Dictionary<string, object> pluginDictionary, string policyVersion = "", string policyGUID = "")
        {
            MIKResult res;
            if (pluginDictionary.Count > 0)
            {
                res = MIKResult.Success;
            }
            else
            {
                res = MIKResult.MIKSDK_INVALID_DEPLOYMENT_SETTINGS;
            }

            return res;
        }
    
        /// <summary>
        /// Always returns true whatever the distribution call does, so deployment goes on to the
        /// advertisement step either way.
        /// </summary>
        bool DistributeTaskSequencePackage(string dpName, string packageID)
        {
            taskSequence.DistributeTaskSequencePackage(dpName, packageID);
            return true;
        }

        public override MIKResult DeployPlugin(dynamic pluginName, string collectionName, string distributionPoint="")
        {
            DistributionPointName = distributionPoint;
            return DeployPluginInternal(pluginName, collectionName, DistributionPointName);
        }

        /// <summary>
        /// pluginName is used as the package ID for both distribution and the advertisement, and
        /// any exception from either step is turned into MIKSDK_OPERATION_FAILED.
        /// </summary>
        private MIKResult DeployPluginInternal(dynamic pluginName, string collectionName, string dpName)
        {
            try
            {
                // Distribute the Task Sequence package to distribution point
                DistributeTaskSequencePackage(dpName, pluginName);

                if (taskSequence.CreateSWDAdvertisement(collectionName, pluginName, null, null))
                {
                    log.Info ("Successfully Deployed: {0}",pluginName);
                    return MIKResult.Success;
                }
                else
                {
                    log.Error ("Failed to deploy {0}",pluginName);
                    return MIKResult.MIKSDK_OPERATION_FAILED;
                }
            }
            catch (Exception)
            {
                log.Error ("Failed to deploy {0}",pluginName);
                return MIKResult.MIKSDK_OPERATION_FAILED;
            }
        }

        public override MIKResult RetrievePluginSettings(FeatureType featureType, dynamic pluginName,
                                                         out   Dictionary<string, object> pluginDictionary)
        {
                return TSRetrieveSettings(featureType, pluginName, out pluginDictionary);
        }


        /// <summary>
        /// Default returns an empty dictionary with Success; subclasses fill it.
        /// </summary>
        public virtual MIKResult TSRetrieveSettings(FeatureType featureType, dynamic pluginName,
                                                         out Dictionary<string, object> pluginDictionary)
        {
                pluginDictionary = new Dictionary<string, object>();
            return MIKResult.Success;
        }

        public virtual MIKResult CreateTSPackage(IResultObject tsPackageObject)
        {
            // A null or empty ID from the call means the package was not created.
            PluginID = taskSequence.CreateTaskSequencePackage(this.sPluginName, this.sPluginDescription, null, tsPackageObject);
            if (string.IsNullOrEmpty(PluginID))
            {
                log.Error("Unable to Save Task Sequence Package: {0}", this.sPluginName);
                return MIKResult.MIKSDK_SCCM_OBJECT_CREATION_FAILED;
            }
            log.Info ("Successfully saved task sequence package: {0}", this.sPluginName);
            return MIKResult.Success;
        }

        public override MIKResult SavePluginSettings()
        {
            // The result of CreateTSPackage is returned, so a failed save is reported;
            // PluginID stays empty in that case.
            return CreateTSPackage(tsObject);
        }
        public override MIKResult ModifyPluginSettings()
        {
            // If no package matches PluginID, the lookup yields null and ModifyTSPackage returns
            // MIKSDK_INVALID_PLUGIN_APP_ID.
            IResultObject pkObject = getPackageObjectFromPackageID(PluginID);
            return ModifyTSPackage(pkObject);
        }

        protected IResultObject getPackageObjectFromPackageID(string packageID)
        {
            IResultObject packageObject = null;
         
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again; ab'c becomes ab\'c.
            string safePackageID = packageID == null ? null : packageID.Replace("\\", "\\\\").Replace("'", "\\'");
            string strQuery = string.Format("SELECT * FROM SMS_TaskSequencePackage WHERE PackageID = '{0}'", safePackageID);
            
            using (IResultObject resultObjectCollection = mikSCCM.RunQuery(strQuery))
            {
                // When several rows match, the last one wins; no rows leaves null.
                foreach (IResultObject wmiObj in resultObjectCollection)
                {
                    packageObject = wmiObj;
                }
            }

            return packageObject;
        }
        public virtual MIKResult ModifyTSPackage(IResultObject taskSequencePackage)
        {
            if (taskSequencePackage == null)
                return MIKResult.MIKSDK_INVALID_PLUGIN_APP_ID;

            // Reloads the package from the provider so its full property set is sent to
            // SetSequence.
            taskSequencePackage.Get();

            Dictionary<string, object> methodInparams = new Dictionary<string, object>();

            methodInparams.Add("TaskSequence", tsObject);
            methodInparams.Add("TaskSequencePackage", taskSequencePackage);

            IResultObject setSequenceOutParams = connection.ExecuteMethod("SMS_TaskSequencePackage", "SetSequence", methodInparams );
            // The saved path is parsed to get the package ID; for a path ending
            // PackageID="ABC00012", splitting on '=' gives "ABC00012" with its quotes as the
            // second part, and splitting that on '"' puts ABC00012 at index 1.
            string savedTSPackagePath = setSequenceOutParams["SavedTaskSequencePackagePath"].StringValue;
            string[] temparr = savedTSPackagePath.Split('=');
            string packageID = temparr[1].Split('"')[1];
            // A different ID means SetSequence saved a package other than the one this plugin
            // owns.
            if (!string.Equals(packageID, PluginID))
            {
                    return MIKResult.MIKSDK_INVALID_PLUGIN_APP_ID;
            }

            return MIKResult.Success;
        }

        /// <summary>
        /// No loading is done; the arguments are ignored.
        /// </summary>
        public override MIKResult LoadPlugin(ConnectionManagerBase connection, FeatureType featureType, bool policyPresent)
        {
            return MIKResult.Success;
        }
    }

}
