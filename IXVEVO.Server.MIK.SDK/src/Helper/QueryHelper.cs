/*
 * Runs a WQL query for one package ID through mikSCCM.RunQuery and copies each returned object
 * into a new list. The three public methods differ only in the queried class: advertisement info,
 * classic deployment status, or classic deployment asset details. Each one escapes the ID with
 * EscapeWqlValue before placing it inside single quotes, walks the query result, then disposes the
 * result and returns the list.
 */
using System;
using System.Collections.Generic;
using Microsoft.ConfigurationManagement.AdminConsole.SrvRpt;
using IXVEVO.Server.MIK.Common;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.AdminConsole.Administration.Sites;
using Microsoft.ConfigurationManagement.AdminConsole.Administration.Sites.Subscriptions;
using Microsoft.ConfigurationManagement.AdminConsole;
using Microsoft.ConfigurationManagement.ApplicationManagement.Serialization;
using Microsoft.ConfigurationManagement.AdminConsole.Applications;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using System.Windows.Controls;
using Microsoft.ConfigurationManagement.AdminConsole.DeepLinks;
using Microsoft.ConfigurationManagement.AdminConsole.Properties;
using Microsoft.ConfigurationManagement.AdminConsole.TaskSequence.Common;
using System.Windows.Forms;
using Microsoft.ConfigurationManagement.AdminConsole.TaskSequence.Wizards;
using Microsoft.ConfigurationManagement.AdminConsole.OSD;

namespace IXVEVO.Server.MIK.SDKCore.Helper
{
    public partial class QueryHelper
    {
        /// <summary>
        /// Returns deployment details for the package or collection
        /// </summary>
        public static List<IResultObject> GetDeploymentInfo(MIKSCCM mikSCCM, string PackageID)
        {
            IResultObject queryResult;
            List<IResultObject> resultObjectList = new List<IResultObject>();
            // The ID is escaped so that a quote or backslash in it cannot end the quoted WQL
            // literal early. A null ID formats as an empty literal, PackageID=''.
            string sQuery = string.Format("SELECT * FROM SMS_AdvertisementInfo WHERE PackageID='{0}'", EscapeWqlValue(PackageID));
            queryResult = mikSCCM.RunQuery(sQuery);

            // The list is filled completely before the query result is disposed below. A query
            // with no matches gives an empty list, not null.
            foreach (IResultObject resultObj in queryResult)
            {
                resultObjectList.Add(resultObj);
            }

            queryResult.Dispose();

            return resultObjectList;
        }

        /// <summary>
        /// Returns the deployment status
        /// </summary>
        public static List<IResultObject> GetDeploymentStatus(MIKSCCM mikSCCM, string PackageID)
        {
            IResultObject queryResult;
            List<IResultObject> resultObjectList = new List<IResultObject>();
            string sQuery = string.Format("SELECT * FROM SMS_ClassicDeploymentStatus WHERE PackageID='{0}'", EscapeWqlValue(PackageID));
            queryResult = mikSCCM.RunQuery(sQuery);

            foreach (IResultObject resultObj in queryResult)
            {
                resultObjectList.Add(resultObj);
            }

            queryResult.Dispose();

            return resultObjectList;
        }

        /// <summary>
        /// Returns devises deployed in case of a package and collection
        /// </summary>
        public static List<IResultObject> GetDeployedTSAssetDetails(MIKSCCM mikSCCM, string PackageID)
        {
            IResultObject queryResult;
            List<IResultObject> resultObjectList = new List<IResultObject>();

            string sQuery = string.Format("SELECT * FROM SMS_ClassicDeploymentAssetDetails WHERE PackageID='{0}'", EscapeWqlValue(PackageID));
            queryResult = mikSCCM.RunQuery(sQuery);

            foreach (IResultObject resultObj in queryResult)
            {
                resultObjectList.Add(resultObj);
            }

            queryResult.Dispose();

            return resultObjectList;
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped. In the other order, the backslash
        /// added in front of each quote would itself be doubled. For example, ab'c\d becomes
        /// ab\'c\\d. A null value comes back unchanged.
        /// </summary>
        private static string EscapeWqlValue(string value)
        {
            if (value == null)
                return value;

            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
