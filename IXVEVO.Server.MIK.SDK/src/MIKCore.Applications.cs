/*
 * Wraps Configuration Manager SDK calls that create applications with one deployment type (MSI,
 * PowerShell script or EXE), send their content to a distribution point and deploy them to a
 * collection, plus baseline and policy creation that hands off to other helpers. GetInstance
 * builds the object, opens its MIKSCCM connection and prepares application creation; the instance
 * methods depend on the static log and the mikSCCM connection set there, so GetInstance must be
 * called first. Each create method runs in a fixed order: CreateApplication, build the deployment
 * type, add it, SaveApplication, take the first distribution point from GetAllDistributionPoints,
 * then DistributeApplication. Collections and distribution points are found through WQL queries
 * whose user-supplied names pass through EscapeWqlString. The int methods return 0 on success and
 * a nonzero code on failure, while the policy methods return MIKResult codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.Common;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using System.IO;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using System.Globalization;
using System.Management;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Exposes all the APIs required for IXVEVO MIK SDK feature
    /// </summary>
    public partial class MIKCore
    {
        /// <summary>
        /// Distributes application
        /// </summary>
        /// <param name="sApplicationName">Application Name</param>
        /// <param name="sDistributionPointName">Distribution Point Name</param>
        /// <returns>Returns Success/Error</returns>
        public int DistributeApplication(string sApplicationName, string sDistributionPointName)
        {
            IResultObject distributionPoint;
            // Finds the application's content package through SMS_ObjectContentInfo, keyed by the
            // application's ModelName. It then builds an SMS_DistributionPoint instance that ties
            // that package to the named server's NAL path and site code, and saves it with Put.
            // Returns 0 on success and 1 at any failed lookup.
            ConnectionManagerBase conManager = mikSCCM.GetConnectionObject();
            string sPackageID = null;
            string sQuery;
            log.Info("Distributing application \"" + sApplicationName + "\" to distribution point \"" + sDistributionPointName + "\""); /*INFO LOGS*/

            // A null result ends the method with 1, and no further log entry is written here.
            WqlResultObject getResultObject = GetApplicationWQLFromName(sApplicationName);
            if (getResultObject == null)
            {
                return 1;
            }
            sQuery = "SELECT PackageID FROM SMS_ObjectContentInfo WHERE ObjectID='" + getResultObject.PropertyList["ModelName"] + "'";
            IResultObject contentInfoResults = mikSCCM.GetConnectionObject().QueryProcessor.ExecuteQuery(sQuery);
            if (contentInfoResults == null)
            {
                log.Error("Error occurred while executing query \"" + sQuery + "\""); /*ERROR LOGS */
                return 1;
            }
            // Only the first row's PackageID is used. An empty result leaves sPackageID null,
            // which the next check turns into 1.
            foreach (IResultObject instance in contentInfoResults)
            {
                sPackageID = instance.PropertyList["PackageID"];
                break;
            }
            if (sPackageID == null)
            {
                log.Error("Retrieved PackageID is null"); /* ERROR LOGS */
                return 1;
            }
            // The new instance is only saved by the Put call further down, so each early return
            // below leaves nothing half-written.
            distributionPoint = conManager.CreateInstance("SMS_DistributionPoint");
            distributionPoint["PackageID"].StringValue = sPackageID;
            // The server name is escaped so that a quote or backslash in it cannot end the WQL
            // literal early. For example, a'b becomes a\'b.
            string sSmsDistroQuery = "SELECT * FROM SMS_SystemResourceList WHERE RoleName='SMS Distribution Point' AND ServerName='" + EscapeWqlString(sDistributionPointName) + "'";
            var result = conManager.QueryProcessor.ExecuteQuery(sSmsDistroQuery);
            // Every matching row overwrites the NAL path and site code, so the last row wins. With
            // no match, the method returns 1 without saving.
            bool bServerFound = false;
            foreach (IResultObject oSystemRes in result)
            {
                distributionPoint["ServerNALPath"].StringValue = oSystemRes["NALPath"].StringValue;
                distributionPoint["SiteCode"].StringValue = oSystemRes["SiteCode"].StringValue;
                bServerFound = true;
            }
            if (!bServerFound)
            {
                log.Error("Unable to retrieve the distribution point \"" + sDistributionPointName + "\""); /*ERROR LOGS*/
                return 1;
            }

            // Put runs only after a package ID and a matching server have both been found.
            distributionPoint.Put();
            log.Info("Successfully distributed the application"); /* INFO LOGS  */
            return 0;
        }

        /// <summary>
        /// Deploys application
        /// </summary>
        /// <param name="sApplicationName">Application Name</param>
        /// <param name="sCollectionName">Collection Name</param>
        /// <returns>Returns Success/Error</returns>
        public int DeployApplication(string sApplicationName, string sCollectionName)
        {
            // Builds one SMS_ApplicationAssignment that links the application's CI to the named
            // collection, then saves it. Returns 0 on success and 1 when either the application or
            // the collection cannot be found.
            ConnectionManagerBase conManager = mikSCCM.GetConnectionObject();
            log.Info("Deploying application \"" + sApplicationName + "\" to collection \"" + sCollectionName + "\""); /*INFO LOGS*/

            WqlResultObject wqlApplicationObject = GetApplicationWQLFromName(sApplicationName);

            if (wqlApplicationObject == null)
            {
                return 1;
            }
            string sQuery = "SELECT * FROM SMS_Collection Where Name = '" + EscapeWqlString(sCollectionName) + "'";
            WqlQueryResultsObject oCollectionList = conManager.QueryProcessor.ExecuteQuery(sQuery) as WqlQueryResultsObject;
            WqlResultObject wqlCollectionObject = null;
            // When several collections share the name, the loop keeps the last row returned. An
            // empty result leaves the object null, which is handled below.
            foreach (WqlResultObject sCollection in oCollectionList)
            {
                wqlCollectionObject = sCollection;
            }
            if (wqlCollectionObject == null)
            {
                log.Error("Unable to retrieve the collection \"" + sCollectionName + "\""); /*ERROR LOGS*/
                return 1;
            }
            IResultObject appAssignmentObj = conManager.CreateInstance("SMS_ApplicationAssignment");
            // One timestamp feeds both StartTime and EnforcementDeadline, so the deployment starts
            // and falls due at the moment it is created. The time is local, since UseGMTTimes is
            // set to false.
            DateTime time = System.DateTime.Now;

            appAssignmentObj["ApplicationName"].StringValue = wqlApplicationObject.PropertyList["LocalizedDisplayName"];
            appAssignmentObj["AssignedCI_UniqueID"].StringValue = wqlApplicationObject.PropertyList["CI_UniqueID"];
            // CI_ID comes back as a string and is parsed here. A non-numeric value makes int.Parse
            // throw, and nothing in this method catches that.
            appAssignmentObj["AssignedCIs"].IntegerArrayValue = new int[] { int.Parse(wqlApplicationObject.PropertyList["CI_ID"]) };
            // For example, application Foo and collection Bar give the assignment name
            // Foo_Bar_Deployment.
            appAssignmentObj["AssignmentName"].StringValue = sApplicationName + "_" + sCollectionName + "_Deployment";
            appAssignmentObj["CollectionName"].StringValue = wqlCollectionObject.PropertyList["Name"];

            appAssignmentObj["DisableMomAlerts"].BooleanValue = true;
            appAssignmentObj["AssignmentDescription"].StringValue = "Created by IXVEVO MIK SDK";
            appAssignmentObj["EnforcementDeadline"].DateTimeValue = time;
            appAssignmentObj["NotifyUser"].BooleanValue = true;
            appAssignmentObj["OfferFlags"].LongValue = 0;
            appAssignmentObj["DesiredConfigType"].LongValue = 1;
            appAssignmentObj["OverrideServiceWindows"].BooleanValue = false;
            appAssignmentObj["RebootOutsideOfServiceWindows"].BooleanValue = false;
            appAssignmentObj["RequireApproval"].BooleanValue = false;
            appAssignmentObj["StartTime"].DateTimeValue = time;
            appAssignmentObj["SuppressReboot"].LongValue = 0;
            appAssignmentObj["TargetCollectionID"].StringValue = wqlCollectionObject.PropertyList["CollectionID"];
            appAssignmentObj["UseGMTTimes"].BooleanValue = false;
            appAssignmentObj["UserUIExperience"].BooleanValue = true;
            appAssignmentObj["WoLEnabled"].BooleanValue = false;
            appAssignmentObj["LocaleID"].LongValue = 1033;
            // Nothing is saved before this Put, so the lookup failures above leave no assignment
            // behind.
            appAssignmentObj.Put();
            log.Info("Successfully deployed the application"); /* INFO LOGS  */
            return 0;
        }

        /// <summary>
        /// Keeps construction private, so callers must go through GetInstance, which also opens the
        /// connection.
        /// </summary>
        private MIKCore()
        {
        }

        /// <summary>
        /// Gets singleton instance
        /// </summary>
        /// <returns>Returns Instance</returns>
        public static MIKCore GetInstance(ConnectionManagerBase connectionManager = null)
        {
            // Each call creates a new instance with its own MIKSCCM and connection, and no
            // instance is cached here. The static log is also reassigned on each call. Null is
            // returned only for the two logged failures below.
            try
            {
                log = LogService.GetInstance();
                if (!isLogInitialized)
                {
                    isLogInitialized = true;
                }
                MIKCore instance = new MIKCore();
                log.Info("Creating MIKSCCM instance"); /*INFO LOGS*/
                // connectionManager defaults to null and is handed to MIKSCCM unchanged.
                instance.mikSCCM = new MIKSCCM(connectionManager);
                if (instance.mikSCCM == null)
                {
                    log.Error("Unable to create/retrieve MIKSCCM instance"); /*ERROR LOGS*/
                    return null;
                }
                // AdjustScriptExecutionTimeout is given the live connection object, so it runs
                // only after OpenConnection reports SUCCESS.
                if (instance.mikSCCM.OpenConnection() != ReturnType.SUCCESS)
                {
                    log.Error("Unable to connect to \"" + instance.mikSCCM.GetSiteServerName() + "\" SCCM Server"); /*ERROR LOGS*/
                    return null;
                }
                instance.InitializeAppCreation();
                // Passes 600 as the timeout value for the connection just opened.
                AdjustScriptExecutionTimeout(instance.mikSCCM.GetConnectionObject(), instance.mikSCCM, 600);
                return instance;
            }
            catch (Exception e)
            {
                // Exceptions from logging setup, connecting or initialization reach the caller
                // rather than being turned into a null return.
                throw e;

            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~MIKCore()
        {
            // Runs when the garbage collector finalizes the object, so the connection stays open
            // until then, and that moment is not predictable.
            mikSCCM.CloseConnection();
        }

        /// <summary>
        /// Retrieves the list of all distribution points
        /// </summary>
        /// <returns>Returns query results</returns>
        public IResultObject GetAllDistributionPoints()
        {
            // Returns the raw result of the SMS_DistributionPointInfo query. Any exception from
            // RunQuery is swallowed and turned into null without a log entry, and the create
            // methods treat null as having no distribution points.
            log.Info("Querying for the set of all distribution points"); /* INFO LOGS */
            IResultObject oResult = null;
            try
            {
                string sQuery = "select * from SMS_DistributionPointInfo";
                oResult = mikSCCM.RunQuery(sQuery);
            }
            catch (Exception e)
            {
                return null;
            }
            return oResult;
        }

        /// <summary>
        /// Gets distribution points ID
        /// </summary>
        /// <param name="sDPName">Distribution Point Name</param>
        /// <returns>Returns ID</returns>
        public string GetDistributionPointID(string sDPName)
        {
            string sID = null;
            return sID;
        }

        /// <summary>
        /// Gets the list of all collection pools
        /// </summary>
        /// <returns>Returns query results</returns>
        public IResultObject GetAllCollections()
        {
            // Works like GetAllDistributionPoints but queries SMS_Collection, again returning null
            // on any exception.
            log.Info("Querying for the set of all collection pools"); /* INFO LOGS */
            IResultObject oResult = null;
            try
            {
                string sQuery = "select * from SMS_Collection";
                oResult = mikSCCM.RunQuery(sQuery);
            }
            catch (Exception e)
            {
                return null;
            }
            return oResult;
        }

        /// <summary>
        /// Gets collection ID
        /// </summary>
        /// <param name="sCollectionName">Collection Name</param>
        /// <returns>Returns ID</returns>
        public string GetCollectionID(string sCollectionName)
        {
            // Returns the CollectionID of the first row whose Name matches. Both an exception and
            // an empty result end at the same logged null return.
            string sID = null;
            try
            {
                string sQuery = String.Format("select * from SMS_Collection where Name = '{0}'", EscapeWqlString(sCollectionName));
                foreach (IResultObject oRes in mikSCCM.RunQuery(sQuery))
                {
                    sID = oRes["CollectionID"].StringValue;
                    break;
                }
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                sID = null;
            }
            if (sID == null)
            {
                log.Error("Invalid collection pool"); /* ERROR LOGS */
                return null;
            }
            return sID;
        }

        /// <summary>
        /// Creates MSI application
        /// </summary>
        /// <param name="sAppTitle">Application Title</param>
        /// <param name="sAppDescription">Application Description</param>
        /// <param name="sMsiPath">MSI Path</param>
        /// <returns>Returns Success/Error</returns>
        public int CreateMsiApplicationandDeploymentType(string sAppTitle, string sAppDescription, string sMsiPath)
        {
            // Return codes are 1 when the application object cannot be built, 2 when the
            // deployment type cannot be built, and the code from DistributeApplication when
            // distribution fails. Exceptions from saving or distributing are rethrown.
            log.Info("Creating application & deployment type"); /* INFO LOGS */
            string sFileName = Path.GetFileName(sMsiPath);
            string sFilePath = Path.GetDirectoryName(sMsiPath);
            log.Info("sScriptPath = " + sMsiPath); /* DEBUG LOGS */
            // For C:\pkgs\setup.msi the command becomes msiexec /i "setup.msi" /q. The full path
            // goes to CreateApplicationDt as a separate argument.
            string sInstallCommandLine = string.Format("msiexec /i \"{0}\" /q", sFileName);
            log.Info("sInstallCommandLine = " + sInstallCommandLine); /* DEBUG LOGS */
            // The language comes from the process's current culture, so a thread running as en-US
            // passes en.
            Application oApp = CreateApplication(sAppTitle, sAppDescription, CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
            if (oApp == null)
            {
                return 1;
            }
            DeploymentType oDT = CreateApplicationDt(sAppTitle, sAppDescription, sInstallCommandLine, sMsiPath);
            if (oDT == null)
            {
                return 2;
            }
            try
            {
                // The deployment type is added before SaveApplication so that it is stored
                // together with the application in a single save.
                oApp.DeploymentTypes.Add(oDT);
                SaveApplication(oApp);
            }
            catch (Exception e)
            {
                throw e;
            }
            try
            {
                // DistributeApplication looks the application up by its title, so this step comes
                // only after SaveApplication.
                var dps = GetAllDistributionPoints();
                // If no distribution point is found, dpName stays empty. DistributeApplication
                // then matches no server and returns 1.
                var dpName = "";

                if (dps != null)
                {
                    // Only the first distribution point returned is used, and content is sent to
                    // no other.
                    foreach (IResultObject dp in dps)
                    {
                        dpName = dp["Name"].StringValue;
                        break;
                    }
                }

                // A failure code from DistributeApplication is returned to the caller.
                int iDistResult = DistributeApplication(sAppTitle, dpName);
                if (iDistResult != 0)
                {
                    return iDistResult;
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return 0;
        }

        /// <summary>
        /// Creates application and deployment type
        /// </summary>
        /// <param name="sAppTitle">Application Title</param>
        /// <param name="sAppDescription">Application Description</param>
        /// <param name="sScriptPath">Script Path</param>
        /// <returns>Returns Success/Error</returns>
        public int CreateApplicationAndDeploymentType(string sAppTitle, string sAppDescription, string sScriptPath)
        {
            // Follows the same order and return codes as the MSI variant, using CreateScriptDt
            // instead. Here the save and the distribution share one try block.
            log.Info("Creating application & deployment type"); /* INFO LOGS */
            string sFileName = Path.GetFileName(sScriptPath);
            var sFilePath = Path.GetDirectoryName(sScriptPath);

            log.Info("sScriptPath = " + sScriptPath); /* DEBUG LOGS */
            // ExecutionPolicy Bypass lets the script run whatever policy the client has. Only the
            // file name is quoted into the command, as in the MSI and EXE variants.
            string sInstallCommandLine = "powershell.exe -ExecutionPolicy Bypass -file \"" + sFileName + "\"";
            log.Info("sInstallCommandLine = " + sInstallCommandLine); /* DEBUG LOGS */
            Application oApp = CreateApplication(sAppTitle, sAppDescription, CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
            if (oApp == null)
            {
                return 1;
            }
            DeploymentType oDT = CreateScriptDt(sAppTitle, sAppDescription, sInstallCommandLine, sScriptPath);
            if (oDT == null)
            {
                return 2;
            }
            try
            {
                oApp.DeploymentTypes.Add(oDT);
                // Saving happens before the distribution point lookup, because
                // DistributeApplication finds the application by its title.
                SaveApplication(oApp);
                var dps = GetAllDistributionPoints();
                var dpName = "";
                if (dps != null)
                {
                    foreach (IResultObject dp in dps)
                    {
                        dpName = dp["Name"].StringValue;
                        break;
                    }
                }

                // A failure code from DistributeApplication is returned to the caller.
                int iDistResult = DistributeApplication(sAppTitle, dpName);
                if (iDistResult != 0)
                {
                    return iDistResult;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return 0;
        }

        /// <summary>
        /// Follows the same flow and return codes as the script variant, using CreateExeDt instead.
        /// </summary>
        public int CreateExeAndDeploymentType(string sAppTitle, string sAppDescription, string softpaqPath, string destinationPath)
        {
            log.Info("Creating application & deployment type"); /* INFO LOGS */
            string sFileName = Path.GetFileName(softpaqPath);
            var sFilePath = Path.GetDirectoryName(softpaqPath);

            log.Info("sScriptPath = " + softpaqPath); /* DEBUG LOGS */
            // For C:\sp\sp123.exe the command becomes "sp123.exe" /S. The quotes keep a file name
            // with spaces together as one token.
            string sInstallCommandLine = "\"" + sFileName + "\" /S";

            log.Info("sInstallCommandLine = " + sInstallCommandLine); /* DEBUG LOGS */
            Application oApp = CreateApplication(sAppTitle, sAppDescription, CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
            if (oApp == null)
            {
                return 1;
            }
            DeploymentType oDT = CreateExeDt(sAppTitle, sAppDescription, sInstallCommandLine, softpaqPath);
            if (oDT == null)
            {
                return 2;
            }
            try
            {
                oApp.DeploymentTypes.Add(oDT);
                SaveApplication(oApp);
                var dps = GetAllDistributionPoints();
                var dpName = "";
                if (dps != null)
                {
                    foreach (IResultObject dp in dps)
                    {
                        dpName = dp["Name"].StringValue;
                        break;
                    }
                }

                // A failure code from DistributeApplication is returned to the caller.
                int iDistResult = DistributeApplication(sAppTitle, dpName);
                if (iDistResult != 0)
                {
                    return iDistResult;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return 0;
        }

        public MIKResult CreateEmptyBaseline(string configurationBaselineName, out BaselineConfigurationItem baselineConfigurationItem)
        {
            // The out parameter is set to null first so it has a value on every return path. After
            // an exception it holds whatever CreateConfigurationBaseline had already stored.
            baselineConfigurationItem = null;
            try
            {
                MIKCI miklPolicy = new MIKCI(this.mikSCCM);
                if (miklPolicy == null)
                {
                    log.Error("Unable to create MIKCI Object");
                    return MIKResult.FAILED;
                }

                // A configuration item that already exists under this name stops the method before
                // anything is created.
                if (miklPolicy.GetConfigurationItemByName(configurationBaselineName, true) != null)
                {
                    log.Error("Same baseline already exists. Please try with another baseline name");
                    return MIKResult.SAME_BASELINE_ALREADY_EXISTS;
                }

                // The ref argument lets CreateConfigurationBaseline fill in the new item. A
                // non-SUCCESS code from it is passed back to the caller unchanged.
                MIKResult result = miklPolicy.CreateConfigurationBaseline(configurationBaselineName,
                                                                          ref baselineConfigurationItem);

                if (result != MIKResult.SUCCESS)
                {
                    log.Error("Failed to create baseline");
                    return result;
                }
            }
            catch (Exception)
            {
                log.Error("Failed to create policy");
                return MIKResult.FAILED_TO_CREATE_BASELINE;
            }

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// The three CreatePolicy overloads differ only in how the baseline is given: by name, by
        /// item or by properties. Each one delegates to CreatePolicyInternalCall and turns any
        /// exception into a logged FAILED_TO_CREATE_POLICY.
        /// </summary>
        public MIKResult CreatePolicy(FeatureType featureType, string configurationBaselineName, Dictionary<string, object> pluginPropertiesDictionary)
        {
            try
            {
                return CreatePolicyInternalCall(featureType, configurationBaselineName, pluginPropertiesDictionary);

            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                return MIKResult.FAILED_TO_CREATE_POLICY;
            }
        }

        public MIKResult CreatePolicy(FeatureType featureType, BaselineConfigurationItem configurationBaseline, Dictionary<string, object> pluginPropertiesDictionary)
        {
            try
            {
                return CreatePolicyInternalCall(featureType, configurationBaseline, pluginPropertiesDictionary);

            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                return MIKResult.FAILED_TO_CREATE_POLICY;
            }
        }

        public MIKResult CreatePolicy(FeatureType featureType, ConfigurationBaselineProperties configurationBaselineProperties, Dictionary<string, object> pluginPropertiesDictionary)
        {
            try
            {
                // The cast to object steers overload resolution to a CreatePolicyInternalCall that
                // accepts object for the baseline argument.
                return CreatePolicyInternalCall(featureType, (object)configurationBaselineProperties, pluginPropertiesDictionary);

            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                return MIKResult.FAILED_TO_CREATE_POLICY;
            }
        }

        /// <summary>
        /// Escapes a value for use inside a quoted WQL string literal
        /// </summary>
        /// <param name="value">Value to escape</param>
        /// <returns>Returns escaped value</returns>
        private static string EscapeWqlString(string value)
        {
            // A null value is returned as null, so the caller's string concatenation gets an empty
            // literal.
            if (value == null)
            {
                return null;
            }
            // Backslashes are doubled before quotes are prefixed, and the order matters. For
            // example, C:\x'y becomes C:\\x\'y. Doing the quotes first would turn a'b into a\\'b,
            // leaving the quote unescaped.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
