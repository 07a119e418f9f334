/*
 * Deploys task sequences and looks them up by name or package ID. DeployTSPackage reads the name
 * of the task sequence with the given package ID, then passes that name and the feature type to
 * MIKPluginFactory, which returns the plugin that performs the deployment. Lookups use mikSCCM,
 * while the plugin gets mikSCCM2. Exceptions are logged and turned into FAILED or null.
 */
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDK;
using IXVEVO.Server.MIK.SDKCore.Helper;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider;
using System;

namespace IXVEVO.Server.MIK.SDKCore
{
    public partial class MIKCore
    {

        #region Deploy Task Sequence

        /// <summary>
        /// Deploys tasksequence.
        /// </summary>
        /// <param name="featureType">Feature Type to be deployed.</param>
        /// <param name="pluginID">TaskSequence ID</param>
        /// <param name="collectionName">Collection Name.</param>
        /// <returns>(MIKResult)Returns MIKResult.SUCCESS/FAILED</returns>
        public IXVEVO.Server.MIK.SDKCore.MIKResult DeployTSPackage(IXVEVO.Server.MIK.SDKCore.FeatureType featureType, string pluginID, string collectionName, string distributionPoint)
        {
            try
            {
                // Any exception from this lookup or from reading Name, such as for an unknown ID,
                // is caught below and reported as FAILED.
                IResultObject pObject = GetTSPackageFromPackageID(pluginID);
                string pluginName = pObject["Name"].StringValue;
                pObject.Dispose();

                // The plugin is chosen from both the feature type and the task sequence name read
                // above.
                IXVEVO.Server.MIK.SDK.IPluginBase plugin = MIKPluginFactory.GetTSPlugin(mikSCCM2, featureType, pluginName);
                IXVEVO.Server.MIK.SDKCore.MIKResult returnResult = plugin.DeployPlugin(pluginID, collectionName, distributionPoint);

                // Any result other than SUCCESS from the plugin is reported as plain FAILED, so
                // the plugin's specific code does not reach the caller.
                if (returnResult == IXVEVO.Server.MIK.SDKCore.MIKResult.SUCCESS)
                {
                    log.Info(string.Format("Task Sequence {0} deployed successfully!", pluginName));
                    return IXVEVO.Server.MIK.SDKCore.MIKResult.SUCCESS;
                }
                else
                {
                    log.Error(string.Format("Task Sequence {0} could not be deployed.", pluginName));
                    return IXVEVO.Server.MIK.SDKCore.MIKResult.FAILED;
                }
            }
            catch (Exception e)
            {
                // Logs the ID rather than the name, because the name may not have been read when
                // the exception was thrown.
                log.Error(string.Format("Task Sequence {0} failed to deploy due to {1}", pluginID, e.Message));
                return IXVEVO.Server.MIK.SDKCore.MIKResult.FAILED;
            }
        }

        public string GetTSPackageID(string pluginName)
        {
            return QueryHelper.GetTaskSequenceID(mikSCCM, pluginName);
        }

        public IResultObject GetTSPackageObject(string pluginName)
        {
            try
            {
                // Backslashes are doubled before quotes are escaped, so the backslashes added for
                // quotes are not doubled again; e.g. O'Brien\x becomes O\'Brien\\x. A null name
                // becomes an empty one.
                string safeName = (pluginName ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
                string custom_query = string.Format("SELECT * FROM SMS_TaskSequencePackage WHERE Name='{0}'", safeName);

                IResultObject result = mikSCCM.RunQuery(custom_query);

                IResultObject result2 = null;
                // Keeps the last match; with no match result2 stays null, yet the success message
                // below is still logged.
                foreach (IResultObject baselineResult in result)
                {                    
                    result2 = baselineResult;                    
                }
                result.Dispose();
               
                log.Info(string.Format("Task Sequence Object for {0} retrieved successfully.", pluginName));
                return result2;               
            }
            catch (Exception)
            {
                // Any exception ends here, not only a missing task sequence.
                log.Error(string.Format("{0} doesn't exist.", pluginName));
                return null;
            }

        }

        /// <summary>
        /// Gets the IResultObject for TaskSequence.
        /// </summary>
        /// <param name="PackageID">Package ID.</param>
        /// <returns>IResultObject.</returns>
        public IResultObject GetTSPackageFromPackageID(string PackageID)
        {
            return QueryHelper.GetTSPackageObjectfromID(mikSCCM, PackageID);
        }

        #endregion
    }
}
