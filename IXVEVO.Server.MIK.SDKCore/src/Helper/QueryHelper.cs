/*
 * Finds task sequence packages and advertisement info through queries run by MIKSCCM, and deletes
 * a task sequence by its package ID. Each lookup escapes its value for WQL and returns null
 * instead of throwing when the query fails. The delete reports its result as 0 or 1.
 */
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDK;
using Microsoft.ConfigurationManagement.ManagementProvider;
using System;
namespace IXVEVO.Server.MIK.SDKCore.Helper
{
    public partial class QueryHelper
    {
        internal static String EscapeWql(String value)
        {
            // Backslashes are doubled before quotes are escaped, so the backslash added in front
            // of a quote is not doubled again; O'Brien becomes O\'Brien.
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        internal static String GetTaskSequenceID(MIKSCCM mikSCCM, String pluginName)
        {
            var logger = LogService.GetInstance();
            try
            {
                var query = string.Format("SELECT PackageID FROM SMS_TaskSequencePackage WHERE Name='{0}'", EscapeWql(pluginName));

                var querycollection = mikSCCM.RunQuery(query);
                String packageID = null;
                // If several packages share the name, the PackageID of the last row is kept. With
                // no rows, null is returned and success is still logged.
                foreach (var obj in querycollection)
                {
                    packageID = obj["PackageID"].StringValue;
                }
                querycollection.Dispose();
                logger.Info("Package ID: {0} for Task Sequence:{1} retireved successfully.", packageID, pluginName);
                return packageID;
            }
            catch (Exception)
            {
                // Any exception, including a failed query, is logged as the package not existing.
                logger.Error("{0} doesn't exist.", pluginName);
                return null;
            }
        }

        internal static IResultObject GetTSPackageObjectfromID(MIKSCCM mikSCCM, String pluginID)
        {
            var logger = LogService.GetInstance();
            try
            {
                var query = string.Format("SELECT * FROM SMS_TaskSequencePackage WHERE PackageID='{0}'", EscapeWql(pluginID));
                var querycollection = mikSCCM.RunQuery(query);
                IResultObject resultObject = null;
                // As with the name lookup, the last matching row is the one returned.
                foreach (var obj in querycollection)
                {
                    resultObject = obj;
                }
                querycollection.Dispose();
                logger.Info("Task Sequence Object for {0} retrieved successfully.", pluginID);
                return resultObject;

            }
            catch (Exception)
            {
                logger.Error("{0} doesn't exist.", pluginID);
                return null;
            }
        }

        internal static IResultObject GetAdvertisementInfoObjects(MIKSCCM mikSCCM)
        {
            var logger = LogService.GetInstance();
            try
            {
                // The number 4 is written into the query as quoted text, '4'.
                var query = string.Format("SELECT * FROM SMS_AdvertisementInfo WHERE PackageType='{0}'", 4);
                var instances = mikSCCM.RunQuery(query);
                if (instances != null)
                    logger.Info("Successfully feteched instances!");
                else throw new Exception();
                // The collection is returned without being disposed, so the caller owns it.
                return instances;
            }
            catch (Exception)
            {
                logger.Error("Failed to fetch the instances.");
                return null;
            }
        }

       
        //Delete Plugin
        public static int DeleteSingleTaskSequence(MIKSCCM mikSCCM, string  PackageID)
        {
           
            try
            {
                // Only SmsException is caught, and it makes the method return 1. Any other
                // exception type reaches the caller.
                IResultObject c1 =  mikSCCM.GetConnectionObject().GetInstance("SMS_TaskSequencePackage.PackageID='" + EscapeWql(PackageID) + "'");
                c1.Delete();
            }
            catch (SmsException smsException)
            {
                LogService.GetInstance().Error(smsException.Message);
                return 1;
            }

            return 0;

        }
    }
}
