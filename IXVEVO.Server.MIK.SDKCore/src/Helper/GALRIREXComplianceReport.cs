/*
 * Builds compliance reports for task sequence deployments by querying Configuration Manager WMI
 * classes through the MIKSCCM connection. GetAllTaskSequencesReport reads the task sequence
 * advertisements (PackageType=4) and keeps only packages whose Category or Description equals the
 * fixed description. For each one it computes a success percentage and a relative age of the
 * present time. The percentage divides a count of StatusType=1 asset rows by the count from
 * QueryHelper.GetDeployedTSAssetDetails. Results are stored in the public list properties, which
 * callers read after the report method returns. Failures inside the report loops are logged rather
 * than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.Server.MIK.SDK;
using System.Management;
using Microsoft.ConfigurationManagement.ManagementProvider;
using IXVEVO.Server.MIK.Logger;
using System.Runtime.Serialization.Json;
using IXVEVO.Server.MIK.SDK.Helper;

namespace IXVEVO.Server.MIK.SDKCore.Helper
{
    public class GALRIREXComplianceReport
    {
        private MIKSCCM mikSCCM;
        private ILogger log;
        /// <summary>
        /// Compared with String.Equals, which is ordinal and case-sensitive, against both the
        /// package Category and the package Description.
        /// </summary>
        private const string GALRIREXDescription = "IXVEVO Image Assistant";

        /// <summary>
        /// Set only by GetAllTaskSequencesReport after a successful loop, so it stays null, or
        /// keeps its earlier value, until then.
        /// </summary>
        public List<TaskSequenceCompliance> DeployedTaskSequenceList { get; set; }
        /// <summary>
        /// Replaced with a new list at the start of every GetTaskSequenceDevicesReport call.
        /// </summary>
        public List<DeviceDetailsCompliance> DeviceComplianceList { get; set; }
        /// <summary>
        /// Neither this list nor CompliancePercentList is created in this class; the private
        /// helpers append to them, so a caller must assign them first.
        /// </summary>
        public List<TaskSequencePresentTime> PresentTimeList { get; set; }
        public List<TaskSequenceCompliancePercent> CompliancePercentList { get; set; }

        public GALRIREXComplianceReport(MIKSCCM mikSCCM)
        {
            this.mikSCCM = mikSCCM;
            this.log = LogService.GetInstance();

        }
        /// <summary>
        /// Each matching advertisement costs one package lookup plus two asset queries for the
        /// percentage.
        /// </summary>
        public void GetAllTaskSequencesReport()
        {
            List<TaskSequenceCompliance> tslist = new List<TaskSequenceCompliance>();
            var query = "SELECT * FROM SMS_AdvertisementInfo WHERE PackageType=4";
            // This call sits outside the try, so an exception from RunQuery reaches the caller
            // instead of the log.
            var querycollection = mikSCCM.RunQuery(query);
            try
            {
                foreach (var obj in querycollection)
                {
                    // Does a separate GetInstance lookup per row; rows whose package can't be read
                    // are skipped, not reported.
                    if (!isGALRIREXTaskSequence(obj["PackageID"].StringValue))
                        continue;
                    TaskSequenceCompliance ts = new TaskSequenceCompliance();
                    ts.PackageID = obj["PackageID"].StringValue;
                    ts.Name = obj["PackageName"].StringValue;
                    int percent = getCompliancePercentage(ts.PackageID);
                    // Stored as text, e.g. 66 becomes "66%".
                    ts.CompliancePercent = percent + "%";
                    ts.DateDeployed = GetDate(obj["PresentTime"].DateTimeValue);
                    ts.CollectionName = obj["CollectionName"].StringValue;
                    tslist.Add(ts);
                }
                // Keeps one entry per package name, the first in query order. A task sequence
                // advertised to two collections therefore appears once, carrying the first row's
                // CollectionName.
                this.DeployedTaskSequenceList = tslist.GroupBy(u => u.Name).Select(g => g.FirstOrDefault()).ToList();
            }
            catch (Exception)
            {
                // The exception is dropped and DeployedTaskSequenceList is not assigned, so it
                // keeps whatever value it had before.
                log.Error("Failed to Retrieve the Advertisement Info.");
            }
        }
        private bool isGALRIREXTaskSequence(string PackageID)
        {
            try
            {
                // The package ID is escaped by QueryHelper.EscapeWql before it is placed inside
                // the quoted object path key.
                IResultObject result = mikSCCM.GetConnectionObject().GetInstance("SMS_TaskSequencePackage.PackageID='" + QueryHelper.EscapeWql(PackageID) + "'");
                if (String.Equals(result["Category"].StringValue, GALRIREXDescription) || String.Equals(result["Description"].StringValue, GALRIREXDescription))
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                // Any failure, such as a missing package or a null Category, counts as "not a
                // match".
                return false;
            }
        }

        /// <summary>
        /// Lists the devices for one package from the same asset-detail source that getTotalAssets
        /// counts. On failure the list keeps the rows added before the error.
        /// </summary>
        public void GetTaskSequenceDevicesReport(string PackageID)
        {
            this.DeviceComplianceList = new List<DeviceDetailsCompliance>();
            try
            {
                var detailsCollection = QueryHelper.GetDeployedTSAssetDetails(mikSCCM, PackageID);	
                foreach (var obj in detailsCollection)
                {
                    DeviceDetailsCompliance device = new DeviceDetailsCompliance();
                    device.CollectionID = obj["CollectionID"].StringValue;
                    device.CollectionName = obj["CollectionName"].StringValue;
                    device.DeviceName = obj["DeviceName"].StringValue;
                    device.Status = obj["StatusDescription"].StringValue;
                    DeviceComplianceList.Add(device);
                }

            }
            catch (Exception)
            {
                log.Error("Failed to retrieve the device list.");
            }

        }

        //Delete the Task Sequence
        public bool DeleteTaskSequence(string PackageID)
        {
            // Reports success when QueryHelper returns 0. Convert.ToBoolean(0) is false, so the
            // method returns true; any nonzero code returns false.
            int returnValue = QueryHelper.DeleteSingleTaskSequence(this.mikSCCM, PackageID);
            return !Convert.ToBoolean(returnValue);
        }

        /// <summary>
        /// Rebuilds one package's entry the same way GetAllTaskSequencesReport does. It returns
        /// null when no row matches, when the package fails the description check, or on any
        /// exception.
        /// </summary>
        public TaskSequenceCompliance RefreshTaskSequence(string packageID)
        {
            TaskSequenceCompliance ts = null;
            try
            {
                var query = string.Format("SELECT * FROM SMS_AdvertisementInfo WHERE PackageType=4 AND PackageID='{0}'", QueryHelper.EscapeWql(packageID));
                var querycollection = mikSCCM.RunQuery(query);
                foreach (var obj in querycollection)
                {
                    // The check uses the parameter, not the row, and gives the same answer for
                    // every row.
                    if (!isGALRIREXTaskSequence(packageID))
                        continue;
                    // A new object is made per row, so with several advertisements of the package
                    // the last row wins.
                    ts = new TaskSequenceCompliance();
                    log.Info("Task Sequence {0} data:- ", obj["PackageName"].StringValue);
                    ts.PackageID = obj["PackageID"].StringValue;
                    log.Info("Task Sequence {0} data:- ", obj["PackageID"].StringValue);
                    ts.Name = obj["PackageName"].StringValue;
                    int percent = getCompliancePercentage(ts.PackageID);
                    ts.CompliancePercent = percent + "%";
                    ts.DateDeployed = GetDate(obj["PresentTime"].DateTimeValue);
                    log.Info("Task Sequence {0} data:- ", obj["PresentTime"].DateTimeValue.ToString());
                    ts.CollectionName = obj["CollectionName"].StringValue;
                }
                // Reached only when the loop finishes; an exception in the loop skips this call.
                querycollection.Dispose();

            }
            catch (Exception ex)
            {
                log.Error(ex.Message);

                ts = null;
            }
            return ts;

        }
        /// <summary>
        /// Projects each deployed entry into an Id/Name pair, with Name holding the age text, e.g.
        /// "3 days ago".
        /// </summary>
        private void getAllTSPresentTime()
        {  
            foreach (TaskSequenceCompliance ts in DeployedTaskSequenceList)
            {
                TaskSequencePresentTime tp = new TaskSequencePresentTime();
                tp.Id = ts.PackageID;
                tp.Name = ts.DateDeployed;
                this.PresentTimeList.Add(tp);
            }
        }
        /// <summary>
        /// Same projection, with Name holding the percent text, e.g. "66%".
        /// </summary>
        private void getAllTSCompliancePercent()
        {
            foreach (TaskSequenceCompliance ts in DeployedTaskSequenceList)
            {
                TaskSequenceCompliancePercent tp = new TaskSequenceCompliancePercent();
                tp.Id = ts.PackageID;
                tp.Name = ts.CompliancePercent;
                this.CompliancePercentList.Add(tp);
            }
        }
        /// <summary>
        /// Integer division truncates. For example, 2 successes out of 3 assets gives 200 / 3 = 66.
        /// Zero assets returns 0 rather than dividing by zero.
        /// </summary>
        private int getCompliancePercentage(string packageID)
        {
            int totalAssets = getTotalAssets(packageID),
                 totalSuccess = getTSDeployedAssets(packageID);
            var percentComplete = 0;
            if (totalAssets > 0)
                percentComplete = (totalSuccess * 100) / totalAssets;
            return percentComplete;
        }

        /// <summary>
        /// Counts the asset rows with StatusType=1 by enumerating the whole result, since the
        /// collection is only walked, not indexed.
        /// </summary>
        private int getTSDeployedAssets(string packageID)
        {
            var query = String.Format("SELECT * FROM SMS_ClassicDeploymentAssetDetails WHERE PackageID='{0}' AND StatusType=1", QueryHelper.EscapeWql(packageID));

            var querycollection = mikSCCM.RunQuery(query);

            int count = 0;

            foreach (var obj in querycollection)
            {
                count++;
            }

            querycollection.Dispose();

            return count;
        }

        /// <summary>
        /// Uses the Count of the collection from QueryHelper as the denominator of the percentage.
        /// </summary>
        private int getTotalAssets(string packageID)
        {
            var detailsCollection = QueryHelper.GetDeployedTSAssetDetails(this.mikSCCM, packageID);
            int assetCount = detailsCollection.Count;
            return assetCount;
        }

        public String GetDate(DateTime tsDateTime)
        {
            string date = count(tsDateTime);
            return date;
        }
        /// <summary>
        /// Picks the first band that the elapsed time fits. For example, 90 minutes passes the
        /// 60-minute test and lands in the hours band with Hours = 1, giving "an hour ago". 26
        /// hours gives Days = 1 and "yesterday"; 2 days 5 hours gives "2 days ago".
        /// </summary>
        private string count(DateTime dateTime)
        {
            string r = string.Empty;

            // Measured against local DateTime.Now, so the input is treated as local time.
            TimeSpan span = DateTime.Now.Subtract(dateTime);
            if (span <= TimeSpan.FromSeconds(60))
            {
                r = string.Format("{0} seconds ago", span.Seconds);
            }
            else if (span <= TimeSpan.FromMinutes(60))
            {
                r = span.Minutes > 1 ? string.Format("{0} minutes ago", span.Minutes) : "a minute ago";
            }
            else if (span <= TimeSpan.FromHours(24))
            {
                r = span.Hours > 1 ? string.Format("{0} hours ago", span.Hours) : "an hour ago";
            }
            else if (span <= TimeSpan.FromDays(30))
            {
                r = span.Days > 1 ? string.Format("{0} days ago", span.Days) : "yesterday";
            }
            else if (span <= TimeSpan.FromDays(365))
            {
                // Months are Days / 30, truncated: 45 days gives "1 months ago". A span just over
                // 30 days, with Days = 30, gives "a month ago".
                r = span.Days > 30 ? string.Format("{0} months ago", span.Days / 30) : "a month ago";
            }
            else
            {
                // Years are Days / 365, truncated: 400 days gives "1 years ago".
                r = (span.Days > 365 ? string.Format("{0} years ago", span.Days / 365) : "a year ago");
            }

            return r;
        }
    }
}
