/*
 * Creates and distributes Configuration Manager software packages and programs through the SMS
 * Provider, using a ConnectionManagerBase handed in at construction. A typical flow runs
 * CreatePackage, which reuses an existing package found by CheckPackageExists through its
 * ISVString hash, then CreateProgram on the returned PackageID, then DistributePackage or
 * DistributePackageToSelectedPoint. Each distribution method looks up the server's NALPath and
 * SiteCode in SMS_SystemResourceList before saving an SMS_DistributionPoint. Some queries go
 * through the MIKCore singleton's mikSCCM instead of the stored connection. Failures are logged
 * and turned into null, false or 1 rather than thrown, but several methods catch only
 * SmsException.
 */
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using System;
using System.Collections.Generic;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;
namespace IXVEVO.Server.MIK.SDK
{
    public class MIKAppManagement
    {
        public string PackageID { get; set; }
        public string PackageName { get; set; }
        public string PackageDescription { get; set; }
        public string ProgramID { get; set; }
        public string ProgramName { get; set; }

        /// <summary>
        /// Static, so every instance shares one logger; each constructor simply fetches it again
        /// from LogService.
        /// </summary>
        private static ILogger log;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connection"></param>
        public MIKAppManagement(ConnectionManagerBase connection)
        {
            // The logger is set before the null check so that a null connection can still be
            // reported.
            log = LogService.GetInstance();

            if (connection != null)
            {
                this.connection = connection;
            }
            else
            {
                log.Error("Connection refrence is null in<AddPath>");
            }
        }

        private ConnectionManagerBase connection;

        /// <summary>
        /// Backslashes are doubled before quotes are escaped; reversing the order would double the
        /// backslash added for each quote. Example: O'Neil\A becomes O\'Neil\\A. A null value stays
        /// null, and string concatenation then inserts nothing.
        /// </summary>
        private static string EscapeWql(string value)
        {
            return value == null ? value : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        [Obsolete("GetAssignedSchedule is depricated.", false)]
        private IResultObject GetAssignedSchedule(ConnectionManagerBase connection, DateTime now)
        {
            // An embedded instance is part of its parent object, not a saved WMI instance of its
            // own, and only StartTime is filled in.
            IResultObject scheduleToken = connection.CreateEmbeddedObjectInstance("SMS_ScheduleToken");
            scheduleToken["StartTime"].DateTimeValue = now;

            return scheduleToken;
        }

        [Obsolete("CreatePackageInternalCall is depricated.", false)]
        public IResultObject CreatePackageInternalCall(ConnectionManagerBase connection, String packageName, String packageDescription, String packageSourcePath)
        {
            try
            {
                // The Put/Get pair below first saves the package, then reloads it so that
                // server-assigned fields such as PackageID can be read from the returned object.
                IResultObject package = connection.CreateInstance("SMS_Package");		
		
                package["Name"].StringValue = packageName;
                package["Description"].StringValue = packageDescription;
                package["PkgSourceFlag"].IntegerValue = 2;
                package["PkgFlags"].IntegerValue = 16777216;
                package["PkgSourcePath"].StringValue = packageSourcePath;
                
                package.Put();
                package.Get();
                return package;
	     }
             catch (SmsException e)
             {    
                 // Only SmsException is turned into a null result; any other exception reaches the
                 // caller.
                 log.Error(e.Message);
                 return null;           
            }         
        }

        /// <summary>
        /// The one SMS_DistributionPoint instance is reused for every distribution point that
        /// MIKCore returns. Each pass overwrites ServerNALPath and SiteCode, and Put saves that
        /// pass's target. Returns 0 when every Put succeeds and 1 on an SmsException.
        /// </summary>
        public int DistributePackage(String siteCode, String existingPackageID)
        {
            try
            {
                IResultObject packageDistribution = connection.CreateInstance("SMS_DistributionPoint");
                packageDistribution["PackageID"].StringValue = existingPackageID;
                var dpList = MIKCore.GetInstance(null).GetAllDistributionPoints();
                foreach (IResultObject dp in dpList)
                {
                    string dpName = dp["Name"].StringValue;
                    string query = "SELECT * FROM SMS_SystemResourceList WHERE RoleName='SMS Distribution Point' AND ServerName='" + EscapeWql(dpName) + "'";

                    // When several rows match, the last row's NALPath and SiteCode win.
                    IResultObject systemObjects = connection.QueryProcessor.ExecuteQuery(query);
                    foreach (IResultObject systemObj in systemObjects)
                    {
                        packageDistribution["ServerNALPath"].StringValue = systemObj["NALPath"].StringValue;
                        packageDistribution["SiteCode"].StringValue = systemObj["SiteCode"].StringValue;
                    }

                    packageDistribution.Put();
                }

                log.Info("Assigned package: " + packageDistribution["PackageID"].StringValue);
                return 0;
            }
            catch (SmsException e)
            {
                log.Error("Failed to create package. Error: " + e.Message);
                return 1;
            }
        }

        /// <summary>
        /// Resolves the program name to a PackageID and the collection name to a CollectionID, then
        /// creates an SMS_Advertisement with a schedule starting now. Each SMS_Query object is
        /// saved with Put and read back with Get before its Expression text is run.
        /// </summary>
        [Obsolete("DeployPackage() is deprocated.", false)]
        public int DeployPackage(String collection, String existingProgramName, String distributionPointName)
        {
            try
            {
                IResultObject advertisement = connection.CreateInstance("SMS_Advertisement");
                IResultObject queryObject = connection.CreateInstance("SMS_Query");
                queryObject["Expression"].StringValue = String.Format("SELECT SMS_Program.PackageID FROM SMS_Program WHERE ProgramName= '{0}'", EscapeWql(existingProgramName));
                queryObject.Put();
                queryObject.Get();

                IResultObject packageObjects = connection.QueryProcessor.ExecuteQuery(queryObject["Expression"].StringValue);
                string existingPackageID = null;
                // The last matching row wins; when no row matches, existingPackageID stays null
                // and is written to the advertisement as null.
                foreach (IResultObject programObj in packageObjects)
                {
                    existingPackageID = programObj["PackageID"].StringValue;
                }

                IResultObject collectionIdQuery = connection.CreateInstance("SMS_Query");
                collectionIdQuery["Expression"].StringValue = String.Format("SELECT SMS_Collection.CollectionID FROM SMS_Collection WHERE Name= '{0}'", EscapeWql(collection));
                collectionIdQuery.Put();
                collectionIdQuery.Get();

                IResultObject collectionObjects = connection.QueryProcessor.ExecuteQuery(collectionIdQuery["Expression"].StringValue);
                string collectionID = null;
                foreach (IResultObject collectionObj in collectionObjects)
                {
                    collectionID = collectionObj["CollectionID"].StringValue;
                }
                // Example: program "Install", package "ABC00012" and collection "Workstations"
                // give "Install_ABC00012_Workstations", the name that DeploymentName is matched
                // against further down.
                string advertisementName = existingProgramName + "_" + existingPackageID + "_" + collection;
                advertisement["CollectionID"].StringValue = collectionID;
                advertisement["PackageID"].StringValue = existingPackageID;
                advertisement["ProgramName"].StringValue = existingProgramName;
                advertisement["AdvertisementName"].StringValue = advertisementName;
                advertisement["Comment"].StringValue = null;
                advertisement["AdvertFlags"].IntegerValue = 0x04000020;
                advertisement["PresentTime"].DateTimeValue = DateTime.Now;
                advertisement["PresentTimeEnabled"].BooleanValue = true;

                IResultObject schedule = GetAssignedSchedule(connection, DateTime.Now);
                List<IResultObject> scheduleObjects = new List<IResultObject>();
                scheduleObjects.Add(schedule);
                advertisement["AssignedScheduleEnabled"].BooleanValue = true;
                // The assigned schedule is an array property, so even one token has to be wrapped
                // in a list.
                advertisement.SetArrayItems("AssignedSchedule", scheduleObjects);
                advertisement.Put();

                IResultObject deploymentIdQuery = connection.CreateInstance("SMS_Query");
                queryObject["Expression"].StringValue = String.Format("SELECT SMS_DeploymentInfo.DeploymentID FROM SMS_DeploymentInfo WHERE DeploymentName= '{0}'", EscapeWql(advertisementName));
                queryObject.Put();
                queryObject.Get();

                IResultObject deploymentObjects = connection.QueryProcessor.ExecuteQuery(queryObject["Expression"].StringValue);
                string deploymentID = null;
                foreach (IResultObject deploymentObj in deploymentObjects)
                {
                    deploymentID = deploymentObj["DeploymentID"].StringValue;
                }

                return 0;
            }
            catch (SmsException e)
            {
                // Unlike the other methods, this one writes its error to the console, not to the
                // log.
                Console.WriteLine("Failed to assign advertisement. Error: " + e.Message);
                return 1;
            }
        }

        /// <summary>
        /// Goes through the MIKCore singleton rather than the connection passed to this instance.
        /// Returns null when the query throws.
        /// </summary>
        public IResultObject GetAllPackages()
        {
            MIKCore mikCore = MIKCore.GetInstance(null);
            IResultObject packages = null;

            try
            {
                string query = "SELECT * FROM SMS_Package WHERE Manufacturer != 'Microsoft Corporation'";
                packages = mikCore.mikSCCM.RunQuery(query);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return packages;
        }

        /// <summary>
        /// Returns either an existing package that has the same source-path hash or a newly saved
        /// one, so two calls with the same packageSourcePath but different names both return the
        /// first package. Any exception is logged with its inner exception, and the method returns
        /// null.
        /// </summary>
        public IResultObject CreatePackage(String packageName, String packageDescription, String packageSourcePath)
        {
            IResultObject package = null;
            try
            {
                // The hash is stored in ISVString and is the only key that CheckPackageExists
                // matches on.
                string hash = Common.Utils.GetMD5Hash(packageSourcePath);

                //Check if package with given hash and name already exists
                package = CheckPackageExists(packageName, hash);
                if (package == null)
                {
                    //If not, create new package and return it
                    package = connection.CreateInstance("SMS_Package");

                    package["Name"].StringValue = packageName;
                    package["Description"].StringValue = packageDescription;
                    package["PkgSourceFlag"].IntegerValue = 3;
                    package["PkgSourcePath"].StringValue = packageSourcePath;
                    package["ISVString"].StringValue= hash;

                    package.Put();
                    package.Get();
                }
                // A new package has had Put then Get, so its PackageID is filled in; an existing
                // one comes back as the query returned it.
                return package;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                log.Error(ex.InnerException);
                return null;
            }
        }

        /// <summary>
        /// Duration and ProgramFlags are written as fixed values. Put saves the program and Get
        /// reloads its server-side state. On any exception the error is logged with the program
        /// name and null is returned.
        /// </summary>
        public IResultObject CreateProgram(string packageID, String programName, string comment, string commandLine)
        {
            try
            {
                IResultObject program = connection.CreateInstance("SMS_Program");
                program["PackageID"].StringValue = packageID;
                program["ProgramName"].StringValue = programName;
                program["Comment"].StringValue = comment;
                program["CommandLine"].StringValue = commandLine;
                program["Duration"].IntegerValue = 120;
                program["ProgramFlags"].IntegerValue = 0x0810A000;
                program.Put();
                program.Get();

                return program;
            }
            catch(Exception ex)
            {
                log.Error("{0} Could Not Create Program {1}", ex.Message, programName);
                return null;
            }
        }

        /// <summary>
        /// Single-server form of DistributePackage. When no SMS_SystemResourceList row matches
        /// dpName, Put still runs with only PackageID set. Only SmsException turns into false.
        /// </summary>
        public bool DistributePackageToSelectedPoint(string dpName, String existingPackageID)
        {
            try
            {
                IResultObject packageDistribution = connection.CreateInstance("SMS_DistributionPoint");
                packageDistribution["PackageID"].StringValue = existingPackageID;
                MIKCore mikCore = MIKCore.GetInstance(null);
                
                string query = "SELECT * FROM SMS_SystemResourceList WHERE RoleName='SMS Distribution Point' AND ServerName='" + EscapeWql(dpName) + "'";
                
                    IResultObject systemObjects = connection.QueryProcessor.ExecuteQuery(query);
                    foreach (IResultObject systemObj in systemObjects)
                    {
                        packageDistribution["ServerNALPath"].StringValue = systemObj["NALPath"].StringValue;
                        packageDistribution["SiteCode"].StringValue = systemObj["SiteCode"].StringValue;
                    }

                    packageDistribution.Put();
                
                log.Info("Assigned package: " + packageDistribution["PackageID"].StringValue);
                return true;
            }
            catch (SmsException e)
            {
                log.Error("Failed to create package. Error: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Get refreshes the object first so that the current PkgSourcePath is hashed, the same way
        /// CreatePackage derived ISVString. Comparing the two tells whether the source path has
        /// changed since creation.
        /// </summary>
        public string GetPackageHash(IResultObject packageObject)
        {
            if (packageObject != null)
            {
                packageObject.Get();
                return Common.Utils.GetMD5Hash(packageObject["PkgSourcePath"].StringValue); 
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Matches on ISVString alone and returns the first non-null row; null rows are logged and
        /// skipped. Returns null when nothing matches or when the query throws.
        /// </summary>
        public IResultObject CheckPackageExists(string packageName, string packageHash)
        {
            MIKCore mikCore = MIKCore.GetInstance(null);

            try
            {
                string query = "SELECT * FROM SMS_Package WHERE ISVString='" + EscapeWql(packageHash) + "'";
                IResultObject packages = mikCore.mikSCCM.RunQuery(query);

                foreach (IResultObject package in packages)
                {
                    if (package != null)
                    {
                        log.Info("Package: {0} fetched Successfully", package["PackageID"].StringValue);
                        return package;
                    }
                    else
                    {
                        log.Error("Failed to Fetch Package.");
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }

            return null;
        }
    }
}
