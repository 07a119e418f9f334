using System.Collections.Generic;
using IXVEVO.Server.MIK.Logger;
using Microsoft.ConfigurationManagement.AdminConsole.AppModelEx;
using Microsoft.ConfigurationManagement.ManagementProvider;
using IXVEVO.Server.MIK.SDKCore.Helper;
using IXVEVO.Server.MIK.SDKCore;

namespace IXVEVO.Server.MIK.SDK
{
   /// <summary>
   /// Reads task sequence deployment data through the shared MIKSCCM held by the MIKCore instance
   /// for a connection.
   /// </summary>
   public class MIKTaskSequenceCompliance
    {
        MIKSCCM mikSCCM = null;
        MIKCore mikCore = null;

        /// <summary>
        /// This constructor leaves mikSCCM null, and every query method below passes that null on
        /// to QueryHelper.
        /// </summary>
        public MIKTaskSequenceCompliance()
        {

        }
        public MIKTaskSequenceCompliance(ConnectionManagerBase connection)
        {
            // MIKCore.GetInstance supplies the core object, so mikSCCM has to be read from it
            // after this call.
            mikCore = MIKCore.GetInstance(connection);           
            mikSCCM = mikCore.mikSCCM;
            connection = mikSCCM.GetConnectionObject();
        }

        /// <summary>
        /// Get Task Sequence Deployment Information 
        /// </summary>
        /// <returns></returns>
        public List<IResultObject> GetTSDeploymentInfo(string PackageID)
        {
            // The PackageID is passed to QueryHelper unchanged and without any checks.
            return QueryHelper.GetDeploymentInfo(mikSCCM, PackageID);
        }

        /// <summary>
        /// Get the deployment status of the specified Task Sequence 
        /// </summary>
        /// <param name="PackageID"></param>
        /// <returns></returns>
        public List<IResultObject> GetTSDeploymentStatus(string PackageID)
        {         
            return QueryHelper.GetDeploymentStatus(mikSCCM, PackageID);
        }

        /// <summary>
        /// Get The Asset Status of a Task Sequence Deployment Status 
        /// </summary>
        /// <param name="PackageID"></param>
        /// <returns></returns>
        public List<IResultObject> GetTSDeploymentAssetStatus(string PackageID)
        {
            return QueryHelper.GetDeployedTSAssetDetails(mikSCCM, PackageID);
        }


    }
}
