/*
 * Builds device, compliance and hardware inventory reports from a Configuration Manager site,
 * using the shared connectionManager that Initialise must set before any of these methods run. The
 * collection reports share one path: resolve the collection name to an ID, list its client
 * members, find the baseline model names for the report's feature type, judge each device, and
 * build its DeviceInformation with GetDeviceInfo. The hardware inventory methods take class and
 * property definitions from HardwareInventoryClassTable and run one WQL query per device, or per
 * property, against the matching SMS_G_System_ view. Other methods create a direct-membership
 * collection, import MOF inventory definitions, and read single BIOS or configuration item values.
 * Many methods log failures through LogService and then return null, an empty value or Unknown
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;

namespace IXVEVO.Server.MIK.Report
{
    public static partial class ReportUtils
    {

        /// <summary>
        /// Returns the members of the named collection that count as compliant for reportType. For
        /// ReportType.Simple every member is included without any compliance check. It returns
        /// null, not an empty list, when the name matches no collection or the collection has no
        /// client members, so callers must test for null before using the result.
        /// </summary>
        public static List<DeviceInformation> GetCompliantDevicesList(string collectionName, ReportType reportType)
        {
            // GetCollectionIDFromName gives null when no SMS_Collection has this name, and the
            // check below turns that into a null report.
            var collectionID = GetCollectionIDFromName(collectionName);

            if (string.IsNullOrEmpty(collectionID))
            {
                return null;
            }

            //Get all collection members in that collection ID
            List<string> members = GetCollectionMembers(collectionID);

            //If no members in the collection, return report with only the headings
            if (members.Count == 0) { return null; }

            //Find baselines assigned to that collection
            List<string> baselineAssigments = GetBaselineAssignments(collectionID, reportType.ToFeatureType());

            // Only members judged compliant are added, so this list can be shorter than members
            // but keeps their order.
            List<DeviceInformation> deviceListForCompliantDevices = new List<DeviceInformation>();

            //For each device ID, determine whether it is compliant
            foreach (var deviceId in members)
            {
                LogService.GetInstance().Info(string.Format("Checking deviceid: {0}", deviceId));
                //Get the compliance data for each baseline assignment
                var compliance = false;

                // Simple reports skip the per-device history queries. Other types compare each
                // device against the baseline model names found above. If that list is empty,
                // IsDeviceCompliantWithPolicy finds no history row and returns false, so no device
                // is reported.
                if (reportType != ReportType.Simple)
                {
                    compliance = IsDeviceCompliantWithPolicy(deviceId, baselineAssigments);
                }
                else
                {
                    compliance = true;
                }

                LogService.GetInstance().Info(string.Format("Policy compliance = {0} ", compliance));
                if (compliance)
                {
                    // GetDeviceInfo does not return null in the code shown: when its query fails
                    // or finds no row it returns an object holding only DeviceId, so such a device
                    // is still listed, with blank details.
                    var deviceInfo = GetDeviceInfo(deviceId);
                 
                    deviceListForCompliantDevices.Add(deviceInfo);

                    LogService.GetInstance().Info(string.Format("Device ID {0} included in report", deviceId));
                }
            }
            return deviceListForCompliantDevices;
        }

        /// <summary>
        /// Works like GetCompliantDevicesList but keeps every member and attaches a status instead
        /// of filtering. For an unknown or empty collection it returns an empty list rather than
        /// null.
        /// </summary>
        public static List<DeviceComplianceInformation> GetComplianceInformationList(string collectionName, ReportType reportType)
        {

            var collectionID = GetCollectionIDFromName(collectionName);

            if (string.IsNullOrEmpty(collectionID))
            {
                return new List<DeviceComplianceInformation>();
            }

            //Get all collection members in that collection ID
            List<string> members = GetCollectionMembers(collectionID);

            //If no members in the collection, return report with only the headings
            if (members.Count == 0) { return new List<DeviceComplianceInformation>();} ;

            //Find baselines assigned to that collection
            List<string> baselineAssigments = GetBaselineAssignments(collectionID, reportType.ToFeatureType());

            List<DeviceComplianceInformation> devCompInfoList = new List<DeviceComplianceInformation>();

            //For each device ID, determine whether it is compliant
            foreach (var deviceId in members)
            {
                LogService.GetInstance().Info(string.Format("Checking deviceid: {0}", deviceId));
                //Get the compliance data for each baseline assignment
                DeviceComplianceStatus deviceComplianceStatus = null;

                // For ReportType.Simple no status is computed, so ComplianceStatus stays null on
                // every entry and consumers have to handle that.
                if (reportType != ReportType.Simple)
                {
                    deviceComplianceStatus = GetDeviceComplianceStatus(deviceId, baselineAssigments);
                }

                // string.Format writes a null argument as an empty string, so Simple reports log
                // an empty status here.
                LogService.GetInstance().Info(string.Format("Policy compliance = {0} ", deviceComplianceStatus));
               
                // Every member gets an entry, even when GetDeviceInfo falls back to an object that
                // holds only DeviceId.
                var deviceInfo = GetDeviceInfo(deviceId);
                var devCompInfo = new DeviceComplianceInformation();
                devCompInfo.ComplianceStatus = deviceComplianceStatus;
                devCompInfo.DeviceInfo = deviceInfo;
                devCompInfoList.Add(devCompInfo);

                LogService.GetInstance().Info(string.Format("Device ID {0} : Status = {1}", deviceId, deviceComplianceStatus));
                
            }
            return devCompInfoList;
        }

        /// <summary>
        /// Reads the HP BIOS password inventory row named 'Setup Password' for the resource. The
        /// result is Set when IsSet is "1", NotSet for any other value in the first row, and
        /// Unknown when the query returns null, yields no rows or throws.
        /// </summary>
        public static BiosPasswordResultStatus IsBiosPasswordSet(string deviceID)
        {

            try
            {
                String query = string.Format("SELECT * FROM SMS_G_System_HPBIOS_BIOSPASSWORD where ResourceID = {0} and Name = 'Setup Password'", deviceID);
                IResultObject biosPasswordObject = connectionManager.QueryProcessor.ExecuteQuery(query);
                LogService.GetInstance().Info(string.Format("Executed query {0}: ", query));
                if (biosPasswordObject == null)
                {
                    LogService.GetInstance().Error(string.Format("Query did not return any object."));
                    return BiosPasswordResultStatus.Unknown;
                }

                // Only the first row matters, because both branches below return on the first
                // pass.
                foreach (IResultObject obj in biosPasswordObject)
                {
                    string isSet = obj.PropertyList["IsSet"];
                    LogService.GetInstance().Info(string.Format("DeviceID: {0} IsSet: {1}", obj.PropertyList["ResourceID"], obj.PropertyList["IsSet"]));

                    // The test is an exact string comparison, so "1" maps to Set and "0", an empty
                    // string or null all map to NotSet.
                    if (isSet == "1")
                    {
                        return BiosPasswordResultStatus.Set;
                    }
                    else
                    {
                        return BiosPasswordResultStatus.NotSet;
                    }

                }

            }
            catch (Exception e)
            {
                LogService.GetInstance().Error("Exception encountered: ", e);
            }


            return BiosPasswordResultStatus.Unknown;
        }

        /// <summary>
        /// Returns SMBIOSBIOSVersion from the first SMS_G_System_PC_BIOS row for the device. It
        /// returns "" when the query result is null, has no rows or throws.
        /// </summary>
        public static string GetBiosVersion(string deviceID)
        {
            
            try
            {
                String query = string.Format("SELECT * FROM SMS_G_System_PC_BIOS  where ResourceID = {0}", deviceID);
                IResultObject biosVersionObject = connectionManager.QueryProcessor.ExecuteQuery(query);
                LogService.GetInstance().Info(string.Format("Executed query {0}: ", query));
                if (biosVersionObject == null)
                {
                    LogService.GetInstance().Error(string.Format("Query did not return any object."));
                    return "";
                }

                // The return inside the loop means only the first row is read.
                foreach (IResultObject obj in biosVersionObject)
                {
                    string biosVersion = obj.PropertyList["SMBIOSBIOSVersion"];
                    LogService.GetInstance().Info(string.Format("DeviceID: {0} SMBIOSBIOSVersion: {1}", obj.PropertyList["ResourceID"], obj.PropertyList["SMBIOSBIOSVersion"]));
                    return biosVersion;
                }

            }
            catch (Exception e)
            {
                LogService.GetInstance().Error("Exception encountered: ", e);
            }


            return "";
        }

        /// <summary>
        /// Counts devices per Model, then replaces each count with its whole-number percentage of
        /// devices.Count. Example: models A, A, A, B give A=3 and B=1, which become A=300/4=75 and
        /// B=100/4=25. With a 2/1 split over 3 devices the values are 66 and 33, because integer
        /// division truncates, so the total can be less than 100.
        /// </summary>
        public static Dictionary<string, int> ComputePlatformDistribution(List<DeviceInformation> devices)
        {
            // For an empty device list neither loop runs and no division happens, so an empty
            // dictionary comes back.
            var platforms = new Dictionary<string, int>();

            foreach (DeviceInformation info in devices)
            {
                var key = info.Model;
                if (!platforms.ContainsKey(key))
                {
                    platforms.Add(key, 1);
                }
                else
                {
                    platforms[key]++;
                }
            }

            //Convert to percentage
            for (var index = 0; index < platforms.Count; index++)
            {
                // Each key keeps its entry and only its value is replaced with a percentage.
                var p = platforms.Keys.ElementAt(index);
                // Multiplying by 100 before dividing keeps whole percents: 1*100/3 gives 33,
                // whereas 1/3*100 in integer arithmetic would give 0.
                var proportion  = platforms.Values.ElementAt(index) *100;
                var percentage =  proportion/ devices.Count ;
                platforms[p] = percentage;
                
            }

            return platforms;
        }

        /// <summary>
        /// Collects the Name of every SMS_Collection. Any exception is swallowed, including the one
        /// raised by enumerating a null result from GetAllCollections. In that case the caller gets
        /// whatever names were gathered so far, which may be none.
        /// </summary>
        public static List<string> GetAllCollectionNames()
        {
            var retList = new List<string>();

            try
            {
                foreach (IResultObject collection in GetAllCollections())
                {
                    retList.Add(collection.PropertyList["Name"]);
                }
            }
            catch
            {
            }

            return retList;
        }

        /// <summary>
        /// Does an exact, case-sensitive match against a freshly queried list of names, so each
        /// call costs a full SMS_Collection query.
        /// </summary>
        public static bool IsCollectionPresent(string collectionName)
        {
            foreach (string cName in GetAllCollectionNames())
            {
                if (cName == collectionName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Creates a direct-membership device collection limited to All Systems, adds one direct
        /// rule per resource ID, and then requests a membership refresh. It returns false for an
        /// empty name, for a name already in use, or on any exception. It returns true once the
        /// refresh has been requested.
        /// </summary>
        public static bool CreateCollection(List<string> deviceIdList, string collectionName)
        {

            try
            {

                //Create the device pool
                var wqlConn = connectionManager as WqlConnectionManager;

                // The early returns below come before Put, so the instance created here is not
                // stored when they are taken.
                IResultObject devicePool = wqlConn.CreateInstance("SMS_Collection");

                if (string.IsNullOrEmpty(collectionName))
                {
                    return false;
                }
                if (IsCollectionPresent(collectionName))
                {
                    return false;
                }
                devicePool["Name"].StringValue = collectionName;
                devicePool["CollectionType"].IntegerValue = 2; //Device pool
                devicePool["LimitToCollectionID"].StringValue = "SMS00001"; //All systems
                devicePool["LimitToCollectionName"].StringValue = "All Systems";
                // Put stores the collection. Get then reloads it from the provider, so that the
                // membership methods below run on the stored instance.
                devicePool.Put();

                //Add the device IDs to the device pool
                devicePool.Get();

                // Each ID goes through int.Parse. A non-numeric ID throws, the catch below returns
                // false, and by then the collection already exists and may hold some of its rules.
                foreach (var id in deviceIdList)
                {
                    IResultObject collectionRule = wqlConn.CreateInstance("SMS_CollectionRuleDirect");
                    collectionRule["ResourceClassName"].StringValue = "SMS_R_System";
                    collectionRule["ResourceID"].IntegerValue = int.Parse(id);

                    var parms = new Dictionary<string, object>();
                    parms.Add("collectionRule", collectionRule);
                    // AddMembershipRule is called once per device, so n IDs cost n provider round
                    // trips.
                    devicePool.ExecuteMethod("AddMembershipRule", parms);
                }
                var refreshParams = new Dictionary<string, object>();
                refreshParams.Add("IncludeSubCollections", false);
                // With IncludeSubCollections set to false, the refresh request covers this
                // collection alone.
                devicePool.ExecuteMethod("RequestRefresh", refreshParams);
                return true;
            }
            catch (Exception e)
            {
                LogService.GetInstance().Error(e);
                return false;
            }
        }

        /// <summary>
        /// Returns the names of the classes in HardwareInventoryClassTable in table order. The
        /// table is filled by Initialise.
        /// </summary>
        public static List<string> GetHardwareInventoryClasses()
        {
            List<string> ret = new List<string>();

            foreach (var classItem in Report.HardwareInventoryClassTable.HardwareInventoryClasses)
            {
                ret.Add(classItem.Name);
            }

            return ret;
        }

        /// <summary>
        /// "HPEC" is answered from a fixed property list instead of the table. Any other name
        /// returns the properties of the first class whose Name matches exactly. An unknown name
        /// returns an empty list.
        /// </summary>
        public static List<HardwareInventoryProperty> GetHardwareInventoryProperties(string inventoryClassName)
        {
            LogService.GetInstance().Info(string.Format("Getting properties for {0} class", inventoryClassName));

            if (inventoryClassName == "HPEC")
            {
                return GetEasyCleanPropertyList();
            }

            foreach (var classItem in Report.HardwareInventoryClassTable.HardwareInventoryClasses)
            {
                if (classItem.Name == inventoryClassName)
                {
                    foreach (var propertyItem in classItem.Properties)
                    {
                        LogService.GetInstance().Info(string.Format("Property name: {0}", propertyItem.Name));
                    }
                    return classItem.Properties.ToList();
                }
            }
            return new List<HardwareInventoryProperty>();
        }

        /// <summary>
        /// Returns the Model of every SMS_G_System_COMPUTER_SYSTEM row for each client member,
        /// using one query per device. Duplicates are kept, so the list has one entry per row
        /// rather than one per distinct model.
        /// </summary>
        public static List<string> GetPlatforms(string collectionName)
        {
            var retList = new List<string>();

            List<string> idList = GetCollectionMembers(GetCollectionIDFromName(collectionName));

            foreach (var id in idList)
            {
                String qry = string.Format("SELECT Model FROM SMS_G_System_COMPUTER_SYSTEM WHERE  ResourceID={0}", id);
                IResultObject obj = connectionManager.QueryProcessor.ExecuteQuery(qry);

                foreach (IResultObject returnValue in obj)
                {
                    retList.Add(returnValue["Model"].StringValue);
                }
            }

            return retList;
        }

        /// <summary>
        /// Reads one field of one inventory class for a device and returns the first row's
        /// StringValue. It returns "" when there is no row or when the query or read throws. The
        /// field and class names are placed into the WQL text as given.
        /// </summary>
        public static string GetHardwareInventoryPropertyValue(string hardwareInventoryClassName, string fieldName, string deviceID)
        {
            string qry = string.Format("SELECT {0}  FROM {1} where  ResourceID= {2}", fieldName, hardwareInventoryClassName, deviceID);

            string fieldValue = "";

            try
            {
                foreach (IResultObject value in connectionManager.QueryProcessor.ExecuteQuery(qry))
                {
                    fieldValue = value[fieldName].StringValue;
                    // The break keeps only the first row.
                    break;
                }
            }
            catch (Exception e)
            {
                LogService.GetInstance().Error(e);
            }

            return fieldValue;
        }

        /// <summary>
        /// Builds a map from "Class.Property" to a value for one device, running one query per
        /// property of the class. The name passed in is used for the property lookup and for the
        /// keys. GetHardareInventoryClassName maps it to the SMS_G_System_ view that is actually
        /// queried.
        /// </summary>
        public static Dictionary<string, HardwareInventoryProperty> GetSingleHardwareInventoryPropertyValuesForClass(string hardwareInventoryClassName,
         string deviceID)
        {
            var retDictionary = new Dictionary<string, HardwareInventoryProperty>();

            var propertyListForClass = GetHardwareInventoryProperties(hardwareInventoryClassName);
            // GetHardareInventoryClassName returns "" when no SMS_InventoryClass has this group
            // name.
            var hardareInventoryClassName = GetHardareInventoryClassName(hardwareInventoryClassName);

            foreach (var propertyItem in propertyListForClass)
            {
                var propertyName = propertyItem.Name;
                string qry = string.Format("SELECT {0}  FROM {1} where  ResourceID= {2}", propertyName, hardareInventoryClassName, deviceID);
                LogService.GetInstance().Info(qry);
                try
                {
                    // Value is cleared before the query, so a device with no row gets "" rather
                    // than whatever Value the property object already held.
                    propertyItem.Value = "";
                    foreach (IResultObject value in connectionManager.QueryProcessor.ExecuteQuery(qry))
                    {
                        string fieldValue = "";
                        if (propertyItem.DataType == HardwareInventoryPropertyDataType.DateTime)
                        {
                            fieldValue = value[propertyName].DateTimeValue.ToString();
                        }
                        else if (propertyItem.DataType == HardwareInventoryPropertyDataType.Number)
                        {
                            // A Number property that cannot be read as an integer is read again as
                            // a string, so it still gets a value instead of falling through to
                            // "Not found".
                            try
                            {
                                fieldValue = value[propertyName].IntegerValue.ToString();
                            }
                            catch (Exception e)
                            {
                                LogService.GetInstance().Error(e);
                                var prop = string.Format("{0}.{1}", hardwareInventoryClassName, propertyName);
                                LogService.GetInstance().Error(string.Format("Trying to read {0} as a string\n",prop));
                                fieldValue = value[propertyName].StringValue;
                            }
                            

                        }
                        else
                        {
                            fieldValue = value[propertyName].StringValue;
                        }
                        propertyItem.Value = fieldValue;
                        break;
                    }

                    // The key joins the name passed in and the property name, for example
                    // "HPEC.Host_Name" for the fixed list.
                    var key = string.Format("{0}.{1}", hardwareInventoryClassName, propertyName);

                    retDictionary.Add(key, new HardwareInventoryProperty(propertyItem));

                }
                catch (Exception e)
                {
                    // Any failure in the query or in reading a value stores "Not found" under the
                    // same key form, so a failing property still appears in the map.
                    LogService.GetInstance().Error(e);
                    var fieldValue = "Not found";
                    propertyItem.Value = fieldValue;
                    var prop = string.Format("{0}.{1}", hardwareInventoryClassName, propertyName);
                    LogService.GetInstance().Error(string.Format("Value of {0} not found\n", prop));
                    retDictionary.Add(prop, new HardwareInventoryProperty(propertyItem));
                }
            }

            return retDictionary;
        }

        /// <summary>
        /// Runs the caller's criteria.Query restricted to the device and returns one map per row,
        /// so a class with several instances per device keeps all of them. Unlike the single-row
        /// version, a Number value that fails to read as an integer becomes "Not found", with no
        /// retry as a string.
        /// </summary>
        public static List<Dictionary<string, HardwareInventoryProperty>> GetAllHardwareInventoryPropertyValuesForClass(
         HardwareInventoryConditionStatement criteria, string deviceID)
        {
            string hardwareInventoryClassName = criteria.ClassName;

            var retList = new List<Dictionary<string, HardwareInventoryProperty>>();

            var propertyListForClass = GetHardwareInventoryProperties(hardwareInventoryClassName);
            var hardareInventoryClassName = GetHardareInventoryClassName(hardwareInventoryClassName);

            // criteria.Query must already end in a WHERE condition, because " and ResourceId=" is
            // appended to it. Example: "SELECT * FROM X WHERE A=1" becomes "SELECT * FROM X WHERE
            // A=1 and ResourceId=42".
            string query = string.Format("{0} and ResourceId={1}", criteria.Query, deviceID);

            // This query runs outside any try, so if it throws the exception reaches the caller.
            foreach (IResultObject item in connectionManager.QueryProcessor.ExecuteQuery(query))
            {
                var retDictionary = new Dictionary<string, HardwareInventoryProperty>();
                foreach (var propertyItem in propertyListForClass)
                {
                    var propertyName = propertyItem.Name;
                    try
                    {
                        string fieldValue = "";
                        if (propertyItem.DataType == HardwareInventoryPropertyDataType.DateTime)
                        {
                            fieldValue = item[propertyName].DateTimeValue.ToString();
                        }
                        else if (propertyItem.DataType == HardwareInventoryPropertyDataType.Number)
                        {
                            fieldValue = item[propertyName].IntegerValue.ToString();
                        }
                        else
                        {
                            fieldValue = item[propertyName].StringValue;
                        }
                        // The same property objects are reused for every row, so Value is
                        // overwritten on each row before the copy below is stored.
                        propertyItem.Value = fieldValue;

                        var key = string.Format("{0}.{1}", hardwareInventoryClassName, propertyName);

                        retDictionary.Add(key, new HardwareInventoryProperty(propertyItem));

                    }
                    catch (Exception e)
                    {
                        LogService.GetInstance().Error(e);
                        var fieldValue = "Not found";
                        propertyItem.Value = fieldValue;
                        var key = string.Format("{0}.{1}", hardwareInventoryClassName, propertyName);

                        retDictionary.Add(key, new HardwareInventoryProperty(propertyItem));
                    }
                }
                retList.Add(retDictionary);
            }
              
            

            return retList;
        }

        /// <summary>
        /// Maps a collected-object group name to its SMS_G_System_ view name. It finds the
        /// SMS_InventoryClass rows with that SMSGroupName, splits SMSClassID on '|' and uses the
        /// second part. Example: "A|B|C" gives "SMS_G_System_B". If several rows match, the last
        /// one wins. No match or an exception gives "".
        /// </summary>
        public static string GetHardareInventoryClassName(string collectedObjectGroupName)
        {
            string hardwareInventoryClassName = "";
            try
            {
                string query = string.Format("SELECT * FROM SMS_InventoryClass where SMSGroupName  = '{0}'", EscapeWqlString(collectedObjectGroupName));
                IResultObject compliantObjects = connectionManager.QueryProcessor.ExecuteQuery(query);
                LogService.GetInstance().Info(string.Format("Executed query {0}: ", query));
                if (compliantObjects == null)
                {
                    LogService.GetInstance().Error(string.Format("Query did not return any object."));
                    return hardwareInventoryClassName;
                }

                foreach (IResultObject obj in compliantObjects)
                {
                    string[] id = obj["SMSClassID"].StringValue.Split('|');
                    hardwareInventoryClassName = string.Format("SMS_G_System_{0}", id[1]);
                    LogService.GetInstance().Info(string.Format("Hardware inventory class name: {0}", hardwareInventoryClassName));
                }

            }
            catch (Exception e)
            {
                LogService.GetInstance().Error("Exception encountered: ", e);
            }
            return hardwareInventoryClassName;
        }

        /// <summary>
        /// Returns DeviceInformation for each member for which queryString, narrowed to that
        /// device, returns a row with the same ResourceID. It returns null for an empty name, an
        /// unknown collection or a collection with no client members.
        /// </summary>
        public static List<DeviceInformation> GenerateHardwareInventoryReport(string queryString, string collectionName)
        {
            if (string.IsNullOrEmpty(collectionName))
            {
                return null;
            }

            var collectionID = GetCollectionIDFromName(collectionName);

            if (string.IsNullOrEmpty(collectionID))
            {
                return null;
            }

            //Get all collection members in that collection ID
            List<string> members = GetCollectionMembers(collectionID);

            //If no members in the collection, return report with only the headings
            if (members.Count == 0) { return null; };

            List<DeviceInformation> deviceListForQuery = new List<DeviceInformation>();
            try
            {

                //For each device ID, determine whether it is compliant
                foreach (var deviceId in members)
                {
                    try
                    {
                        LogService.GetInstance().Info(string.Format("Checking deviceid: {0}", deviceId));
                      
                        // queryString must end in a WHERE condition that can take " AND ResourceID
                        // = n". A failure for one device is logged and that device is skipped, so
                        // the rest of the report still runs.
                        string qry = string.Format("{0} AND ResourceID = {1}", queryString,deviceId);

                        foreach (IResultObject obj in connectionManager.QueryProcessor.ExecuteQuery(qry))
                        {
                            // A device is added once for each matching row, so a query that
                            // returns several rows for one device lists it several times.
                            if (obj["ResourceID"].StringValue == deviceId)
                            {
                                var deviceInfo = GetDeviceInfo(deviceId);

                                deviceListForQuery.Add(deviceInfo);

                                LogService.GetInstance().Info(string.Format("Device ID {0} included in report", deviceId));
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        LogService.GetInstance().Info(string.Format("Exception \n{1}\n encountered while processing Device ID {0} included in report", deviceId, e));
                    }
                }
            }
            catch (Exception e)
            {
                LogService.GetInstance().Error(e);
            }

            return deviceListForQuery;
        }

        /// <summary>
        /// Imports MOF text into the site's hardware inventory through
        /// SMS_InventoryReport.ImportInventoryReport. It returns true only when the method reports
        /// StatusCode 0. Any exception, or a nonzero status, gives false.
        /// </summary>
        public static bool ImportHardwareInventoryFromFile(string sFilePath)
        {
            try
            {
                var wqlConn = connectionManager as WqlConnectionManager;

                IResultObject inventoryReport = wqlConn.GetClassObject("SMS_InventoryReport");

                Dictionary<string, object> parms = new Dictionary<string, object>();

                string strFileText = "";

                try
                {
                    // When no file exists at this path, the same string is treated as an embedded
                    // resource name. Initialise passes dotted resource names, which are read this
                    // way. Only FileNotFoundException is handled here; other read errors reach the
                    // outer catch and return false.
                    strFileText = System.IO.File.ReadAllText(sFilePath);
                }
                catch (FileNotFoundException)
                {
                    strFileText = IXVEVO.Server.MIK.SDKCore.Resource.GetEmbeddedResourceStreamData(sFilePath);

                }
              

                // Every import uses this same fixed InventoryReportID.
                parms.Add("InventoryReportID", "{00000000-0000-0000-0000-000000000001}");
                parms.Add("ImportType", 3); // 3 means merge
                parms.Add("MofBuffer", strFileText);

                // And call the method that does it
                IResultObject obj = inventoryReport.ExecuteMethod("ImportInventoryReport", parms);

                bool bResult = (obj["StatusCode"].IntegerValue == 0);

                if (bResult)
                {
                    LogService.GetInstance().Info(string.Format("Successfully imported hardware inventory class from {0}", sFilePath));
                    return true;
                }
                else
                {
                    LogService.GetInstance().Info(string.Format("Unable to import hardware inventory class from {0}", sFilePath));
                }
            }
            catch (Exception e)
            {
                LogService.GetInstance().Error(e);
            }
            return false;
        }

        /// <summary>
        /// Returns the LocalizedDisplayName of the first SMS_ConfigurationItem with the given
        /// ModelName. It returns "" when there is no match, the result is null, or the query
        /// throws.
        /// </summary>
        public static string GetCINameFromModelName(string modelName)
        {

            try
            {
                String query = string.Format("SELECT * FROM SMS_ConfigurationItem WHERE ModelName='{0}'", EscapeWqlString(modelName));
                IResultObject complianceInformationObjects = connectionManager.QueryProcessor.ExecuteQuery(query);
                LogService.GetInstance().Info(string.Format("Executed query {0}: ", query));

                if (complianceInformationObjects == null)
                {
                    LogService.GetInstance().Error(string.Format("Query did not return any object."));
                    return "";
                }

                foreach (IResultObject obj in complianceInformationObjects)
                {
                    var ciName = obj.PropertyList["LocalizedDisplayName"];
                    LogService.GetInstance().Info(string.Format("LocalizedDisplayName: {0}", ciName));
                        
                    return ciName;

                }

            }
            catch (Exception e)
            {
                LogService.GetInstance().Error("Exception encountered: ", e);
            }


            return "";
        }

        /// <summary>
        /// Collects distinct (Product, Model) pairs across the collection's client members. A
        /// device whose baseboard Product is missing or empty adds nothing. List.Contains compares
        /// entries using ComputerProduct's Equals.
        /// </summary>
        public static List<ComputerProduct> GetComputerProductsFromDeviceCollection(string collectionName)
        {
            var computerProducts = new List<ComputerProduct>();

            List<string> idList = GetCollectionMembers(GetCollectionIDFromName(collectionName));

            foreach (var id in idList)
            {
                //Get the model name
                String qry = string.Format("SELECT Model FROM SMS_G_System_COMPUTER_SYSTEM WHERE  ResourceID={0}", id);
                foreach (IResultObject obj in connectionManager.QueryProcessor.ExecuteQuery(qry))
                {
                    var modelName = obj["Model"].StringValue;
                   
                    var product = "";
                    var baseboardQry = string.Format("SELECT Product FROM SMS_G_System_BASEBOARD WHERE  ResourceID='{0}'", id);
                    var baseboardObj = connectionManager.QueryProcessor.ExecuteQuery(baseboardQry);
                    try
                    {
                        foreach (IResultObject baseBoard in baseboardObj)
                        {
                            product = baseBoard["Product"].StringValue;
                            //There should be only one baseboard object
                            break;
                        }
                    }
                    catch(Exception)
                    {
                        // This break leaves the Model loop for the current device, so a failed
                        // baseboard read skips that device and the loop moves on to the next ID.
                        break;
                    }
                    
                    // An empty product means no baseboard row was read, so the pair is skipped.
                    if (product == "")
                        continue;

                    var ctp = new ComputerProduct(product, modelName);
                    if (!computerProducts.Contains(ctp))
                    {
                        computerProducts.Add(ctp);
                    }
                    
                }
            }
            return computerProducts;
        }
    }
}
