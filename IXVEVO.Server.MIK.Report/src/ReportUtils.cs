/*
 * Holds the shared connection and the private query helpers behind the public report methods.
 * connectionManager is set by Initialise, and every helper sends its WQL through it. The helpers
 * resolve a collection name to an ID and its client members, turn baseline assignments into
 * configuration item model names for a feature type, and pick each device's latest compliance
 * history row to judge it. They also gather device details from several inventory views.
 * Initialise also fills the hardware inventory class table and imports two embedded MOF
 * definitions, so it has to run before any other method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;

namespace IXVEVO.Server.MIK.Report
{
    public static partial class ReportUtils
    {
        /// <summary>
        /// Set only by Initialise, which keeps the first non-null connection it is given and
        /// ignores any passed afterwards.
        /// </summary>
        private static ConnectionManagerBase connectionManager;

        /// <summary>
        /// Prepares a value for a single-quoted WQL literal by doubling backslashes first and then
        /// escaping quotes: it's becomes it\'s, and a\b becomes a\\b. Backslashes are handled first
        /// so that the ones added before quotes are not doubled again. Null is returned unchanged.
        /// </summary>
        internal static string EscapeWqlString(string value)
        {
            return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Returns the CollectionID of the first collection with exactly this name, or null when
        /// none matches.
        /// </summary>
        private static string GetCollectionIDFromName(string collectionName)
        {
            string qry = string.Format("SELECT * FROM SMS_Collection WHERE Name ='{0}'", EscapeWqlString(collectionName));
            IResultObject tmp = connectionManager.QueryProcessor.ExecuteQuery(qry);
            string collectionID = null;
            foreach (IResultObject obj in tmp)
            {
                collectionID = obj.PropertyList["CollectionID"];
                break;
            }

            return collectionID;
        }

        /// <summary>
        /// Returns member ResourceIDs as strings, only for rows with IsClient = 1, so members
        /// without the client are left out. A null result or an empty collection gives an empty
        /// list.
        /// </summary>
        private static List<string> GetCollectionMembers(string collectionID)
        {
            List<string> members = new List<string>();

            //Get all collection members in that collection ID
            string query = string.Format("SELECT * FROM SMS_FullCollectionMembership WHERE CollectionID='{0}' and IsClient = 1", collectionID);
            IResultObject resultObject = connectionManager.QueryProcessor.ExecuteQuery(query);

            if (resultObject != null)
            {
                foreach (IResultObject obj in resultObject)
                {
                    members.Add(obj.PropertyList["ResourceID"]);
                }
            }

            return members;
        }

        /// <summary>
        /// Loads each baseline assigned to the collection and asks MIKCore for its configuration
        /// item of featureType. It returns the ModelName of every item found. The compliance
        /// helpers below match these names against SMS_CI_ComplianceHistory.ModelName. Baselines
        /// without that feature add nothing, so the list may be empty.
        /// </summary>
        private static List<string> GetBaselineAssignments(string collectionID, FeatureType featureType)
        {
            //Find baselines assigned to that collection
            List<string> baselineAssigments = new List<string>();

            string query = string.Format("SELECT * FROM SMS_BaselineAssignment where TargetCollectionID = '{0}'", collectionID);
            IResultObject resultObject = connectionManager.QueryProcessor.ExecuteQuery(query);
            LogService.GetInstance().Info(string.Format("Executed query {0}", query));

            if (resultObject == null)
            {
                LogService.GetInstance().Error(string.Format("Query did not return any object."));
                return baselineAssigments;
            }

            foreach (IResultObject baseline in resultObject)
            {
                string baselineUniqueId = baseline.PropertyList["AssignedCI_UniqueID"];
                LogService.GetInstance().Info(string.Format("Checking baseline {0} for featuretype {1}", baselineUniqueId, featureType.ToString()));

                var baselineItem = (BaselineConfigurationItem)GetBaseline(baselineUniqueId);

                var configurationItemInfo = MIKCore.GetInstance(connectionManager).GetSpecificConfigurationItemFromBaseline(featureType, baselineItem);
                if (configurationItemInfo != null)
                {
                    baselineAssigments.Add(configurationItemInfo.configurationItem.ModelName);
                    LogService.GetInstance().Info(string.Format("Baseline contains featuretype {0}", featureType.ToString()));
                }
                else
                {
                    LogService.GetInstance().Info(string.Format("Baseline does not contain featuretype {0}", featureType.ToString()));
                }
            }

            return baselineAssigments;
        }


        /// <summary>
        /// Splits the unique ID at '/' into scope ID and logical name, takes CIVersion from the
        /// first SMS_ConfigurationBaselineInfo row, and loads that version from the DCM store.
        /// Example: "ScopeX/BaselineY" gives scope "ScopeX" and logical name "BaselineY". With no
        /// row it returns null.
        /// </summary>
        private static ConfigurationItem GetBaseline(string baselineUniqueId)
        {
            string query = string.Format("SELECT * FROM SMS_ConfigurationBaselineInfo WHERE CI_UniqueID = '{0}'", baselineUniqueId);

            IDcmStoreConnection iDcmStoreConnection = new Microsoft.ConfigurationManagement.AdminConsole.DesiredConfigurationManagement.ConsoleDcmConnection(connectionManager, null);

            IResultObject resultObject = connectionManager.QueryProcessor.ExecuteQuery(query);

            ConfigurationItem configurationItem = null;
            foreach (IResultObject baseline in resultObject)
            {
                String[] ids = baselineUniqueId.Split(new Char[] { '/' });
                string scopeID = ids[0];
                string logicalName = ids[1];
                int CIVersion = baseline["CIVersion"].IntegerValue;
                configurationItem = iDcmStoreConnection.GetConfigurationItem(scopeID, logicalName, CIVersion);
                break;
            }
            return configurationItem;
        }
        /// <summary>
        /// Looks across all assignments for the history row with the latest ComplianceStartDate and
        /// returns true only if that row's IsCompliant is "True". For example, if assignment B's
        /// row started later than A's, B alone decides, even when A is non-compliant. An empty
        /// list, no rows or an exception all give false.
        /// </summary>
        private static bool IsDeviceCompliantWithPolicy(string deviceId, List<string>baseLineAssignmentList)
        {

            try
            {
                LogService.GetInstance().Info(string.Format("Determining compliance for device {0}", deviceId));
                //Get the compliance data for each baseline assignment

                DateTime complianceStartDate = new DateTime(1900, 1, 1);
                // Only dates later than the floor set just above can be picked, and a later
                // assignment replaces an earlier pick only when its date is strictly greater.
                IResultObject latestComplianceInformationObject = null;
                foreach (string baselineAssignmentId in baseLineAssignmentList)
                {
                    LogService.GetInstance().Info(string.Format("Checking baseline assignment id  {0}", baselineAssignmentId));
                    String query = string.Format("SELECT * FROM SMS_CI_ComplianceHistory where ModelName= '{0}' and ResourceID={1}", baselineAssignmentId, deviceId);
                    IResultObject complianceInformationObjects = connectionManager.QueryProcessor.ExecuteQuery(query);
                    LogService.GetInstance().Info(string.Format("Executed query: {0}", query));
               
                    if (complianceInformationObjects == null)
                    {
                        LogService.GetInstance().Error(string.Format("Query did not return any object."));
                        // A null result for any one assignment returns false at once, without
                        // checking the rest.
                        return false;
                    }

                    IEnumerator itr = complianceInformationObjects.GetEnumerator();
                    IResultObject complianceInformation = null;
                    // The loop keeps the last row the enumerator yields for this assignment, so
                    // the chosen row depends on the provider's order.
                    while (itr.MoveNext())
                    {
                        complianceInformation = itr.Current as IResultObject;
                    }

                    if (complianceInformation != null)
                    {
                        DateTime genDate = Convert.ToDateTime(complianceInformation.PropertyList["ComplianceStartDate"]);
                        if (genDate > complianceStartDate)
                        {
                            complianceStartDate = genDate;
                            latestComplianceInformationObject = complianceInformation;
                        }
                    }
                    else
                    {
                        LogService.GetInstance().Error(string.Format("Latest compliance history data is invalid"));
                    }

                }
                var compliance = "False";
                if (latestComplianceInformationObject != null)
                {
                    compliance = latestComplianceInformationObject.PropertyList["IsCompliant"];
                    LogService.GetInstance().Info(string.Format("Compliance status = {0}", compliance));
                }
                else
                {
                    LogService.GetInstance().Info("Unable to determine compliance status");
                }

                // This is an exact, case-sensitive match, so any value other than "True" counts as
                // non-compliant.
                if (compliance == "True")
                    return true;

                return false;
            }
            catch (Exception e)
            {
                LogService.GetInstance().Error(string.Format("Exception encountered : {0}", e));
                return false;
            }
        }

        /// <summary>
        /// Chooses the latest history row the same way as IsDeviceCompliantWithPolicy but returns a
        /// status object. Status comes from that row's IsCompliant, and ComplianceStartTime and
        /// CI_ModelName come from the row itself. Those two fields stay unset when no row is
        /// chosen. After an exception, Status is false and any fields already set are kept.
        /// </summary>
        private static DeviceComplianceStatus GetDeviceComplianceStatus(string deviceId, List<string> baseLineAssignmentList)
        {
            DeviceComplianceStatus deviceComplianceStatus = new DeviceComplianceStatus { Status = false };
            try
            {
                LogService.GetInstance().Info(string.Format("Determining compliance for device {0}", deviceId));
                //Get the compliance data for each baseline assignment

                DateTime complianceStartDate = new DateTime(1900, 1, 1);
                IResultObject latestComplianceInformationObject = null;
                foreach (string baselineAssignmentId in baseLineAssignmentList)
                {
                    LogService.GetInstance().Info(string.Format("Checking baseline assignment id  {0}", baselineAssignmentId));
                    String query = string.Format("SELECT * FROM SMS_CI_ComplianceHistory where ModelName= '{0}' and ResourceID={1}", baselineAssignmentId, deviceId);
                    IResultObject complianceInformationObjects = connectionManager.QueryProcessor.ExecuteQuery(query);
                    LogService.GetInstance().Info(string.Format("Executed query: {0}", query));

                    if (complianceInformationObjects == null)
                    {
                        LogService.GetInstance().Error(string.Format("Query did not return any object."));
                        
                    }

                    IEnumerator itr = complianceInformationObjects.GetEnumerator();
                    IResultObject complianceInformation = null;
                    while (itr.MoveNext())
                    {
                        complianceInformation = itr.Current as IResultObject;
                    }

                    if (complianceInformation != null)
                    {
                        DateTime genDate = Convert.ToDateTime(complianceInformation.PropertyList["ComplianceStartDate"]);
                        if (genDate > complianceStartDate)
                        {
                            complianceStartDate = genDate;
                            deviceComplianceStatus.ComplianceStartTime = genDate;
                            latestComplianceInformationObject = complianceInformation;
                            deviceComplianceStatus.CI_ModelName = complianceInformation.PropertyList["ModelName"];
                        }
                    }
                    else
                    {
                        LogService.GetInstance().Error(string.Format("Latest compliance history data is invalid"));
                    }

                }
                var compliance = "False";
                if (latestComplianceInformationObject != null)
                {
                    compliance = latestComplianceInformationObject.PropertyList["IsCompliant"];
                    LogService.GetInstance().Info(string.Format("Compliance status = {0}", compliance));
                }
                else
                {
                    LogService.GetInstance().Info("Unable to determine compliance status");
                }

                if (compliance == "True")
                {
                    deviceComplianceStatus.Status = true;
                }
                else
                {
                    deviceComplianceStatus.Status = false;
                }

               
            }
            catch (Exception e)
            {
                LogService.GetInstance().Error(string.Format("Exception encountered : {0}", e));
                deviceComplianceStatus.Status = false;
            }
            return deviceComplianceStatus;
        }

        /// <summary>
        /// Returns the Model of the first SMS_G_System_COMPUTER_SYSTEM row for the device, or ""
        /// when the result is null, has no rows or the query throws.
        /// </summary>
        private static string GetDeviceModel(string deviceId)
        {
            try
            {
                string qry = string.Format("SELECT * FROM SMS_G_System_COMPUTER_SYSTEM WHERE ResourceID={0}", deviceId);
                IResultObject resultObject = connectionManager.QueryProcessor.ExecuteQuery(qry);
                LogService.GetInstance().Info(string.Format("Executed query: {0}", qry));

                if (resultObject == null)
                {
                    LogService.GetInstance().Error(string.Format("Query did not return any object."));
                    return "";
                }

                foreach (IResultObject obj in resultObject)
                {
                    return obj.PropertyList["Model"];
                }
            }
            catch (Exception e)
            {
                LogService.GetInstance().Error(string.Format("Exception encountered : {0}", e));
            }

            return "";
        }

        /// <summary>
        /// Reads model, name, OS, BIOS serial and processor for the device in one joined query,
        /// using the first joined row, and gets memory from GetMemorySize. A device with several
        /// processors produces several joined rows, and only the first is used. When nothing is
        /// found or anything throws, the result holds only DeviceId.
        /// </summary>
        private static DeviceInformation GetDeviceInfo(string deviceId)
        {
            try
            {
                string qry = string.Format(@"
                SELECT 	SMS_G_System_COMPUTER_SYSTEM.Model, 
		                SMS_G_System_COMPUTER_SYSTEM.Name,
                        SMS_G_System_OPERATING_SYSTEM.Caption,
                        SMS_G_System_OPERATING_SYSTEM.Version,
                        SMS_G_System_PC_BIOS.SerialNumber,
		                SMS_G_System_PROCESSOR.Name                                       
                FROM SMS_G_System_COMPUTER_SYSTEM  
		                join SMS_G_System_PROCESSOR  on SMS_G_System_COMPUTER_SYSTEM.ResourceID =  SMS_G_System_PROCESSOR.ResourceID
		                join SMS_G_System_PC_BIOS  on SMS_G_System_COMPUTER_SYSTEM.ResourceID =  SMS_G_System_PC_BIOS.ResourceID
                        join SMS_G_System_OPERATING_SYSTEM  on SMS_G_System_COMPUTER_SYSTEM.ResourceID =  SMS_G_System_OPERATING_SYSTEM.ResourceID
                WHERE 	SMS_G_System_COMPUTER_SYSTEM.ResourceID={0} 
                ", deviceId);
                IResultObject resultObject = connectionManager.QueryProcessor.ExecuteQuery(qry);
                LogService.GetInstance().Info(string.Format("Executed query: {0}", qry));

                if (resultObject == null)
                {
                    LogService.GetInstance().Error(string.Format("Query did not return any object."));
                }

                foreach (IResultObject obj in resultObject)
                {
                    // The code reads computer system fields from index 0, OS from 1, BIOS from 2
                    // and processor from 3, which matches the order of the classes in the SELECT
                    // list. Reordering that list changes which object each index reads.
                    return new DeviceInformation
                    {
                        DeviceId = deviceId,
                        Model = obj.GenericsArray[0].Properties["Model"].StringValue,
                        DeviceName = obj.GenericsArray[0].Properties["Name"].StringValue,
                        Processor = obj.GenericsArray[3].Properties["Name"].StringValue,
                        SerialNumber = obj.GenericsArray[2].Properties["SerialNumber"].StringValue,
                        OSName = obj.GenericsArray[1].Properties["Caption"].StringValue,
                        OSVersion = obj.GenericsArray[1].Properties["Version"].StringValue,
                        PhysicalMemorySize = GetMemorySize(deviceId).ToString()
                        
                    };
                  
                }
            }
            catch (Exception e)
            {
                LogService.GetInstance().Error(string.Format("Exception encountered : {0}", e));
            }

            return new DeviceInformation { DeviceId = deviceId };
        }
        /// <summary>
        /// Adds up Capacity across all physical memory rows for the device. For example, two
        /// modules of 8192 give 16384, in whatever unit Capacity carries. No rows give 0, and an
        /// exception returns the sum reached so far.
        /// </summary>
        private static long GetMemorySize(string deviceId)
        {
            var qry = string.Format("SELECT * FROM SMS_G_System_PHYSICAL_MEMORY WHERE ResourceID='{0}'", deviceId);
            LogService.GetInstance().Info(qry);
            long total = 0;
            try
            {
                IResultObject resultObject = connectionManager.QueryProcessor.ExecuteQuery(qry);

                if (resultObject != null)
                {
                    foreach (IResultObject obj in resultObject)
                    {
                        LogService.GetInstance().Error(string.Format("Data type = {0}", obj["Capacity"].DataType));
                        long capacity = obj["Capacity"].LongValue;

                        total += capacity;
                    }
                }
            }
            catch (Exception e)
            {
                LogService.GetInstance().Error(e);
            }
            return total;

        }

        /// <summary>
        /// Returns the query result for every SMS_Collection, or null if ExecuteQuery throws.
        /// Callers that enumerate it must handle null, as GetAllCollectionNames does through its
        /// catch.
        /// </summary>
        public static IResultObject GetAllCollections()
        {
            LogService.GetInstance().Info("Querying for the set of all collection pools");
            IResultObject collectionsQueryResult;

            try
            {
                string query = "select * from SMS_Collection";

                collectionsQueryResult = connectionManager.QueryProcessor.ExecuteQuery(query);
            }

            catch (Exception)
            {
                return null;
            }

            return collectionsQueryResult;
        }

        /// <summary>
        /// Fixed property list used for "HPEC". Every entry is typed String, so the dates, times
        /// and duration are read as strings. Each call builds a new list.
        /// </summary>
        private static List<HardwareInventoryProperty> GetEasyCleanPropertyList()
        {
            var propertyList = new List<HardwareInventoryProperty>
            {
                new HardwareInventoryProperty("Host_Name", HardwareInventoryPropertyDataType.String),
                new HardwareInventoryProperty("Sanitization_Invocation_Method", HardwareInventoryPropertyDataType.String),
                new HardwareInventoryProperty("Sanitization_Invoked_By_User_Name", HardwareInventoryPropertyDataType.String),
                new HardwareInventoryProperty("Sanitization_Start_Date", HardwareInventoryPropertyDataType.String),
                new HardwareInventoryProperty("Sanitization_Start_Time", HardwareInventoryPropertyDataType.String),
                new HardwareInventoryProperty("Sanitization_End_Date", HardwareInventoryPropertyDataType.String),
                new HardwareInventoryProperty("Sanitization_End_Time", HardwareInventoryPropertyDataType.String),
                new HardwareInventoryProperty("Sanitization_Duration_In_Seconds", HardwareInventoryPropertyDataType.String),
                new HardwareInventoryProperty("Sanitization_Termination_Method", HardwareInventoryPropertyDataType.String),
                new HardwareInventoryProperty("Easy_Clean_Report_Data_ID", HardwareInventoryPropertyDataType.String)
            };

            return propertyList;
       }
        /// <summary>
        /// Stores the connection if none is held yet, then builds the inventory class table and
        /// imports two embedded MOFs, in that order. Both the table and the imports use
        /// connectionManager, so it must be set first. Every call reruns the table build and both
        /// imports.
        /// </summary>
        public static void Initialise(ConnectionManagerBase connection)
        {
            if (connectionManager == null)
            {
                connectionManager = connection;
            }
            // The table is built from connectionManager, not from the connection argument, so
            // after the first call a different connection passed here is not used.
            Report.HardwareInventoryClassTable.InitializeHardwareInventoryTable(connectionManager);

            //Import the MOF with the Custom Hardware Inventory class
            ImportHardwareInventoryFromFile("IXVEVO.Server.MIK.Report.MOFs.EasyCleanReportingData.mof");

            //Import for baseboard infomation
            ImportHardwareInventoryFromFile("IXVEVO.Server.MIK.Report.MOFs.Win32Baseboard.mof");
        }
    }
}
