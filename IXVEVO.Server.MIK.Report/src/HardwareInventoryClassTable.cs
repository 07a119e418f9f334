/*
 * Loads, once per process, the set of hardware inventory classes and their reportable properties
 * from a Configuration Manager site, and turns them into typed class descriptions. The first phase
 * runs a PowerShell CIM pipeline and fills a static dictionary that maps each class id to its
 * property names, retrying until it is non-empty. The second phase queries SMS_InventoryClass
 * through the connection's query processor and keeps only the classes and properties found in the
 * first phase. Each kept property gets a data type from its Type value. Callers read the result
 * through a copied list.
 */
using IXVEVO.Server.MIK.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Windows;

namespace IXVEVO.Server.MIK.Report
{
    using System.Collections.ObjectModel;

    using CimInstance = Microsoft.Management.Infrastructure.CimInstance;
    using CimProperty = Microsoft.Management.Infrastructure.CimProperty;
    using CimReadOnlyKeyedCollection = Microsoft.Management.Infrastructure.Generic.CimReadOnlyKeyedCollection<Microsoft.Management.Infrastructure.CimProperty>;
    using ConnectionManagerBase = Microsoft.ConfigurationManagement.ManagementProvider.ConnectionManagerBase;
    using IResultObject = Microsoft.ConfigurationManagement.ManagementProvider.IResultObject;

    /// <summary>
    /// Helper class to maintain the SMS hardware inventory table
    /// </summary>
    public static class HardwareInventoryClassTable
    {
        #region Members

        /// <summary>
        /// Dictionary of Hardware Inventory classes and filterable properties <HWInv Class Name, List<Property Name>
        /// </summary>
        private static Dictionary<string, List<string>> hardwareInventoryDictionary = null;

        /// <summary>
        /// Report friendly Hardware Inventory classes.
        /// </summary>
        private static List<HardwareInventoryClass> hardwareInventoryClasses = new List<HardwareInventoryClass>();

        /// <summary>
        /// ConnectionManager to the SCCM Server
        /// </summary>
        private static ConnectionManagerBase _connectionManager;
        #endregion

        #region HardwareInventoryClassTable

        /// <summary>
        /// Read the hardware inventory table and build the dictionary
        /// </summary>
        /// <param name="connectionManager">Connection to the server</param>
        public static void InitializeHardwareInventoryTable(ConnectionManagerBase connectionManager)
        {
            // Once the dictionary is non-null, later calls skip all work. This includes a call
            // that ended at the null-result return below, which leaves an empty but non-null
            // dictionary.
            if (hardwareInventoryDictionary != null)
            {
                LogService.GetInstance().Info(string.Format("Hardware inventory table already initialised."));
                return;
            }

            _connectionManager = connectionManager;

            // The site code forms the namespace, so a site code of ABC queries ROOT\SMS\site_ABC.
            // The casts throw if either value is not a string.
            string siteCode = (string)connectionManager.NamedValueDictionary["ConnectedSiteCode"];
            string serverName = (string)connectionManager.NamedValueDictionary["ServerName"];

            // Only the first label of a dotted name is used, so "srv1.corp.local" becomes "srv1";
            // a name with no dots stays unchanged.
            var servertokenArray = serverName.Split('.');
            string serverShortName = serverName;
            if (servertokenArray.Count() > 0)
            {
                serverShortName = servertokenArray[0];                
            }
           
            // Created before the query so that the loop below can add to it and the early-return
            // guard sees it on later calls.
            hardwareInventoryDictionary = new Dictionary<string, List<string>>();

            PowerShell powerSell = PowerShell.Create();

            // This text is only logged, to record the equivalent command line; the pipeline that
            // runs is built with AddCommand below.
            string script = string.Format(@"Get-CimInstance -ComputerName {1} -NameSpace ROOT\SMS\site_{0}  -ClassName SMS_InventoryReport -Filter ('Description = ""Hardware""') | Get-CimInstance", siteCode, serverShortName);
            LogService.GetInstance().Info(string.Format(script));
            // The second Get-CimInstance receives each SMS_InventoryReport instance from the
            // pipeline and reads it again from the server before ReportClasses is accessed.
            powerSell.AddCommand("Get-CimInstance")
                     .AddParameter("ComputerName", serverShortName)
                     .AddParameter("Namespace", string.Format(@"ROOT\SMS\site_{0}", siteCode))
                     .AddParameter("ClassName", "SMS_InventoryReport")
                     .AddParameter("Filter", "Description = \"Hardware\"")
                     .AddCommand("Get-CimInstance");

            // The table takes some time to populate after the server is connected for the first time.
            // While loop is used to ensure that the table is initialised.
            try
            {
            while (true)
            {
                // The same pipeline is invoked again on each retry, and the call blocks until it
                // finishes.
                Collection<PSObject> result = powerSell.Invoke();       // synchronously invoke
                if (result != null)
                {
                    //  Build the dictionary. 
                    CimInstance[] reportInstances = result.Count > 0 ? result[0].Properties["ReportClasses"].Value as CimInstance[] : new CimInstance[0];
                    foreach (CimInstance inst in reportInstances)
                    {
                        string className = (inst.CimInstanceProperties["SMSClassID"].Value) as string;
                        LogService.GetInstance().Info(string.Format("Retrieve hardware inventory class {0}", className));
                        string[] reportProperties = (inst.CimInstanceProperties["ReportProperties"].Value) as string[];
                        // Add throws on a repeated class id, and ToList throws if ReportProperties
                        // is null; both reach the catch below.
                        hardwareInventoryDictionary.Add(className, reportProperties.ToList());
                    }
                }
                else
                {
                    // Returning here skips the second phase, so HardwareInventoryClasses stays
                    // empty.
                    LogService.GetInstance().Error(string.Format("Script did not return valid result."));
                    return;
                }

                // There is no attempt limit: while no class has been added, the pipeline is re-run
                // every 500 ms.
                if (hardwareInventoryDictionary.Count != 0)
                {
                    break;
                }
                else
                {
                    LogService.GetInstance().Error(string.Format("Hardware inventory table not initialised, retrying ...."));
                    System.Threading.Thread.Sleep(500);
                }
            }
            }
            catch
            {
                // Resetting to null before rethrowing lets the next call pass the guard and run
                // the whole query again; hardwareInventoryClasses is untouched because the second
                // phase was not reached.
                hardwareInventoryDictionary = null;
                throw;
            }


            try
            {
                // Now set up a friendly name and type for all the classes and properties.

                string queryString = string.Format("SELECT * FROM SMS_InventoryClass");

                // Returns every inventory class on the site; the filtering against the first phase
                // happens in the loop below.
                IResultObject queryResult = connectionManager.QueryProcessor.ExecuteQuery(queryString);
                LogService.GetInstance().Info(string.Format("Executed query {0}: ", queryString));

                if (queryResult != null)
                {
                    foreach (IResultObject ro in queryResult)
                    {
                        string classId = ro.PropertyList["SMSClassID"];

                        // Classes that are not in the first-phase dictionary are skipped entirely.
                        if (IsClassPresent(classId))
                        {
                            string groupName = ro.PropertyList["SMSGroupName"];
                            LogService.GetInstance().Info(string.Format("ClassName: {0}", groupName));
                            // Each element of Properties is treated as a ManagementBaseObject that
                            // describes one property of the class.
                            Object[] properties = ro["Properties"].ObjectArrayValue;

                            List<HardwareInventoryProperty> hardwareInventoryPropertyList = new List<HardwareInventoryProperty>();
                            foreach (Object property in properties)
                            {
                                var prop = property as System.Management.ManagementBaseObject;
                                string propertyName = prop["PropertyName"].ToString();

                                // A property is kept only if it appears in that class's
                                // ReportProperties list.
                                if (IsPropertyPresent(classId, propertyName))
                                {
                                    string typeAsString = prop["Type"].ToString();
                                    // A Type of "8" or "8200" maps to String and "101" maps to
                                    // DateTime; any other value, such as "3", stays Number.
                                    HardwareInventoryPropertyDataType propertyDataType = HardwareInventoryPropertyDataType.Number;
                                    if (typeAsString == "8" || typeAsString == "8200")      // string
                                    {
                                        propertyDataType = HardwareInventoryPropertyDataType.String;
                                    }
                                    else if (typeAsString == "101")                         // date
                                    {
                                        propertyDataType = HardwareInventoryPropertyDataType.DateTime;
                                    }

                                    LogService.GetInstance().Info(string.Format("PropertyName: {0} Type: {1} DataType: {2}", propertyName, typeAsString, propertyDataType.ToString()));
                                    hardwareInventoryPropertyList.Add(new HardwareInventoryProperty(propertyName, propertyDataType));
                                }
                            }

                            // Added once per matching class. The list is never cleared, which is
                            // consistent with this code running only once thanks to the guard.
                            hardwareInventoryClasses.Add(new HardwareInventoryClass(classId, groupName, hardwareInventoryPropertyList));
                        }
                    }
                }
                else
                {
                    LogService.GetInstance().Error(string.Format("Query did not return any object."));
                }
            }
            catch (Exception e)
            {
                // Errors here are logged, not rethrown. The dictionary stays set, so later calls
                // do not rebuild the class list, which keeps any classes added before the failure.
                LogService.GetInstance().Error("Exception encountered: ", e);
            }
        }

        /// <summary>
        /// Check if the class is present in the table
        /// </summary>
        /// <param name="classId">Class to be checked</param>
        /// <returns>true if the class is present in the table, else false</returns>
        private static bool IsClassPresent(string classId)
        {
            // This requires the dictionary to be built, which holds because it is called only from
            // the second phase.
            return hardwareInventoryDictionary.Keys.Contains(classId);
        }

        /// <summary>
        /// Check if the property is present in the table
        /// </summary>
        /// <param name="classId">Class to be checked</param>
        /// <param name="propertyName">Property to be checked</param>
        /// <returns>true if the property is present in the table, else false</returns>
        private static bool IsPropertyPresent(string classId, string propertyName)
        {
            // Checking the key first avoids the KeyNotFoundException that the indexer would throw
            // for an unknown class.
            return (hardwareInventoryDictionary.Keys.Contains(classId) && hardwareInventoryDictionary[classId].Contains(propertyName));
        }

        /// <summary>
        /// Accessor to obtain a list of all available hardware inventory classes.
        /// </summary>
        public static List<HardwareInventoryClass> HardwareInventoryClasses
        {
            get
            {
                // ToList returns a new list, so callers cannot add or remove entries in the static
                // list, though the HardwareInventoryClass objects themselves are shared.
                return hardwareInventoryClasses.ToList();
            }
        }
        #endregion

    }
}
