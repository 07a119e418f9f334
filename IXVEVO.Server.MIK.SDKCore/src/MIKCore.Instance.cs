using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.ConfigurationManagement.AdminConsole.AppManFoundation;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using System.IO;
using System.Drawing.Imaging;
using IXVEVO.Server.MIK.Common;
using System.Globalization;

namespace IXVEVO.Server.MIK.SDKCore
{
    public partial class MIKCore
    {
        /// <summary>
        ///  Object used in logging.
        /// </summary>
        static private IXVEVO.Server.MIK.Logger.ILogger log;

        /// <summary>
        /// This flag is set but nothing else in these files reads it.
        /// </summary>
        static private bool isLogInitialized = false;

        // This is used to call our own 'SDK' to connect to SCCM.
        public MIKSCCM mikSCCM = null;
        /// <summary>
        /// Two separate wrappers are built on the same connection manager. Queries use either one,
        /// but only mikSCCM is closed by the finalizer.
        /// </summary>
        public MIKSCCM mikSCCM2 = null;

        // Event to communicate our progress back to the calling program.
        public EventHandler<MsgEventArgs> msgEvent = null;

        private MIKCore()
        {
            // No-op
        }

        /// <summary>
        /// This is the constructor which creates SCCM connection.
        /// 
        /// Note: Should be used to create an instance. Direct usage of default constructor should be avoided as it will not create a conneciton to 'mikSCCM'. 
        /// <param name="connectionManager"> SCCM connection manager object. </param>
        public static MIKCore GetInstance(ConnectionManagerBase connectionManager = null)
        {
            try
            {
                // Logging (required)
                log = IXVEVO.Server.MIK.Logger.LogService.GetInstance();
                if (!isLogInitialized)
                {
                    isLogInitialized = true;
                }

                // Create the core instance
                MIKCore core = new MIKCore();

                log.Info("Creating MIKSCCM instance");

                // Create a SCCM instance;  should be an existing/authenticated connection
                core.mikSCCM = new MIKSCCM(connectionManager);
                core.mikSCCM2 = new MIKSCCM(connectionManager);

                // A constructor never returns null, so this check cannot fail; real connection
                // failures show up in OpenConnection below.
                if (core.mikSCCM == null || core.mikSCCM2 == null)
                {
                    log.Error("Unable to create/retrieve MIKSCCM instance");
                    return null;
                }

                // Both connections must open; if either fails the instance is dropped and null is
                // returned.
                if ((core.mikSCCM.OpenConnection() != ReturnType.MIK_SUCCESS) || (core.mikSCCM2.OpenConnection() != ReturnType.SDK_SUCCESS))
                {
                    log.Error(String.Format("Unable to connect to \"{0}\" SCCM Server", core.mikSCCM.GetSiteServerName()));
                    return null;
                }

                // This must run after the connection opens, because AppManWrapper.Create needs a
                // live connection object.
                core.InitializeAppCreation();

                ConnectionManagerBase connection = core.mikSCCM.GetConnectionObject();
                // Raises the script execution timeout to 600 seconds on the site.
                AdjustScriptExecutionTimeout(connection, core.mikSCCM, 600);

                return core;
            }
            catch (MIKInSufficientPrivilegesException iex)
            {
                log.Error(iex.Message.ToString());
                throw iex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Cleanup code in the destructor
        /// </summary>
        ~MIKCore()
        {
            // The finalizer runs on the GC thread at an unspecified time, so the connection stays
            // open until this object is collected.
            mikSCCM?.CloseConnection();
        }

        /// <summary>
        /// Escapes a value for use inside a quoted WQL string literal.
        /// </summary>
        static private string EscapeWql(string value)
        {
            // The backslash is doubled first, so the backslashes added for quotes are not doubled
            // again. For example, a\'b becomes a\\\'b.
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// This method return the SMS_DistributionPointInfo object, which is a set of distribution points.
        /// </summary>
        /// <returns>Null or set of distribution points</returns>
        public IResultObject GetAllDistributionPoints()
        {
            log.Info("Querying for the set of all distribution points");

            IResultObject iResultObject;
            try
            {
                string sQuery = @"select * from SMS_DistributionPointInfo";
                iResultObject = mikSCCM.RunQuery(sQuery);
            }
            catch (Exception)
            {
                // Query failures are returned as null with nothing logged, so a null result does
                // not tell you why it failed.
                return null;
            }

            return iResultObject;
        }

        /// <summary>
        /// This method return the SMS_Collection object, which is a set of collection pools.
        /// </summary>
        /// <returns>Null or set of collection pools</returns>
        public IResultObject GetAllCollections()
        {
            log.Info("Querying for the set of all collection pools");

            IResultObject iResultObject;
            try
            {
                string sQuery = @"select * from SMS_Collection";
                iResultObject = mikSCCM.RunQuery(sQuery);
            }
            catch (Exception)
            {
                return null;
            }

            return iResultObject;
        }

        /// <summary>
        /// This method returns list of collection names.
        /// </summary>
        /// <returns></returns>
        public List<string> GetAllCollectionNames()
        {
            List<string> sCollectionNames = new List<string>();

            try
            {
                IResultObject iResultObject = GetAllCollections();
                // If GetAllCollections returns null the loop throws, and the catch returns an
                // empty list, so a failed query looks like no collections.
                foreach (IResultObject obj in iResultObject)
                {
                    sCollectionNames.Add(obj.PropertyList["Name"]);
                }
            }
            catch
            {
                // No-op
            }

            return sCollectionNames;
        }

        /// <summary>
        /// This method returns the property 'CollectionID' of SMS_Collection object instance.
        /// <param name="sCollectionName">Name of the collection</param>
        /// </summary>
        /// <returns>Null or collection ID</returns>
        public string GetCollectionID(string sCollectionName)
        {
            string CollectionID = null;
            try
            {
                string sQuery = String.Format(@"select * from SMS_Collection where Name = '{0}'", EscapeWql(sCollectionName));
                IResultObject iResultObject = mikSCCM.RunQuery(sQuery);
                // Only the first matching collection is used, and its "CollectionID" value is
                // returned.
                foreach (IResultObject obj in iResultObject)
                {
                    CollectionID = obj["CollectionID"].StringValue;
                    break;
                }

            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                CollectionID = null;
            }
            if(CollectionID == null)
            {
                log.Error("Invalid collection pool");
                return null;
            }
            return CollectionID;
        }

        /// <summary>
        /// This method returns the property 'AssignedCI_UniqueID' of SMS_BaselineAssignment object instance.
        /// <param name="sCollectionId">Id of the collection</param>
        /// </summary>
        /// <returns>Null or unique ID</returns>
        public string GetUniqueID(string sCollectionID)
        {
            string AssignedCI_UniqueID = null;
            try
            {
                string sQuery = String.Format(@"select * from SMS_BaselineAssignment where TargetCollectionID = '{0}'", EscapeWql(sCollectionID));
                IResultObject iResultObject = mikSCCM.RunQuery(sQuery);
                // Only the first baseline assignment for the collection is read; any others are
                // ignored.
                foreach (IResultObject obj in iResultObject)
                {
                    AssignedCI_UniqueID = obj["AssignedCI_UniqueID"].StringValue;
                    break;
                }

            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                AssignedCI_UniqueID = null;
            }
            if (AssignedCI_UniqueID == null)
            {
                log.Error("Invalid collection pool");
                return null;
            }
            return AssignedCI_UniqueID;
        }

        /// <summary>
        /// This method returns the property 'ModelName' of SMS_DeploymentSummary object instance.
        /// <param name="sCollectionId">Id of the collection</param>
        /// </summary>
        /// <returns>Null or model name</returns>
        public string GetModelName(string sCollectionID)
        {
            string ModelName = null;
            try
            {
                string sQuery = String.Format(@"select * from SMS_DeploymentSummary where CollectionID = '{0}'", EscapeWql(sCollectionID));
                IResultObject iResultObject = mikSCCM.RunQuery(sQuery);
                // Only the first deployment summary row for the collection gives the model name.
                foreach (IResultObject obj in iResultObject)
                {
                    ModelName = obj["ModelName"].StringValue;
                    break;
                }

            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                ModelName = null;
            }
            if (ModelName == null)
            {
                log.Error("Invalid collection pool");
                return null;
            }
            return ModelName;
        }

        // This is a convenience method that performs the following:
        // * Create a new Application
        // * Add a script based deployment type to the application
        // * Save the application
        public int CreateApplicationAndDeploymentType(string sAppTitle,  string sAppDescription, string sScriptPath)
        {
            log.Info("Creating application & deployment type");

            // Get the file name and folder
            string sFileName = Path.GetFileName(sScriptPath);
            string sFolderName = Path.GetDirectoryName(sScriptPath);
            log.Info(String.Format("sScriptPath = {0}", sScriptPath));

            // Install Command Line
           string sInstallCommandLine = "powershell.exe -ExecutionPolicy Bypass -file \".\\" + sFileName + "\"";
           log.Info(String.Format("sInstallCommandLine = {0}", sInstallCommandLine));

            // Create the new application
            Application application = CreateApplication(sAppTitle, sAppDescription, CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
            // CreateApplication throws on failure rather than returning null, so code 1 is only a
            // guard.
            if (application == null)
            {
                return 1;
            }

            // Create the new script deployment type
            DeploymentType dt = CreateScriptDt(sAppTitle, sAppDescription, sInstallCommandLine, sScriptPath);
            if (dt == null)
            {
                return 2;
            }

            // Add the deployment type to our application
            // Save the application
            try
            {
                application.DeploymentTypes.Add(dt);
                // This second save adds the deployment type to the application that was already
                // saved once.
                SaveApplication(application);
            }
            catch (Exception e)
            {
                throw e;
            }

            return 0;
        }

        public MIKResult CreateEmptyBaseline(string configurationBaselineName, out BaselineConfigurationItem baselineConfigurationItem)
        {
            baselineConfigurationItem = null;
            try
            {
                MIKCI ciContext = new MIKCI(mikSCCM);

                // A constructor never returns null, so this branch never runs.
                if (ciContext == null)
                {
                    log.Error("Unable to create MIKCI Object");
                    return MIKResult.FAILED;
                }

                // Names are checked before creating, so an existing baseline is reported as
                // SAME_BASELINE_ALREADY_EXISTS instead of being duplicated.
                IResultObject iResultObject = ciContext.GetConfigurationItemByName(configurationBaselineName, true);

                if (iResultObject != null)
                {
                    log.Error("Same baseline already exists. Please try with another baseline name");
                    return MIKResult.SAME_BASELINE_ALREADY_EXISTS;
                }
                MIKResult opResult;

                opResult = ciContext.CreateConfigurationBaseline(configurationBaselineName, ref baselineConfigurationItem);

                if (opResult != MIKResult.SUCCESS)
                {
                    log.Error("Failed to create baseline");
                    return opResult;
                }
            }
            catch (Exception)
            {
                // The exception is dropped without being logged, and every failure is reported as
                // FAILED_TO_CREATE_BASELINE.
                log.Error("Failed to create policy");
                return MIKResult.FAILED_TO_CREATE_BASELINE;
            }

            return MIKResult.SUCCESS;
        }
    }
}
