using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ConfigurationManagement.AdminConsole.AppManFoundation;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using System.IO;
using static Microsoft.ConfigurationManagement.ApplicationManagement.MsiInstaller;

namespace IXVEVO.Server.MIK.SDKCore
{
    public partial class MIKCore
    {
        // local variable(s) to store objects that represents an application.
        static private Microsoft.ConfigurationManagement.AdminConsole.AppManFoundation.AppManWrapper appWrapper;
        /// <summary>
        /// Shared by InitializeAppCreation and SaveApplication, so every save on any instance goes
        /// through the factory and wrapper set up by the most recent GetInstance call.
        /// </summary>
        static private Microsoft.ConfigurationManagement.AdminConsole.AppManFoundation.ApplicationFactory appFactory;


        /// <summary>
        ///  Prepare to create or modify an application.
        /// </summary>
        /// <returns></returns>
        void InitializeAppCreation()
        {
            // On failure the error is only logged and both fields keep their previous values,
            // which may still be null, so a later SaveApplication can fail with a null reference
            // instead of this exception.
            try
            {
                // This object is used to create/modify an application.
                // Reference: https://docs.microsoft.com/en-us/sccm/develop/reference/core/servers/manage/accessing-application-management
                appFactory = new ApplicationFactory();

                // Create an AppManWrapper around newly created application using applicationFactory.
                appWrapper = AppManWrapper.Create(mikSCCM.GetConnectionObject(), appFactory) as AppManWrapper;
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                return;
            }
        }


        /// <summary>
        ///  This function is used to get application instances associated with given name.
        /// </summary>
        /// <returns></returns>
        Application GetApplicationFromName(string sApplicationName)
        {
            // The name is trimmed and escaped inside the lookup, so surrounding spaces in the
            // argument do not affect the match.
            WqlResultObject wqlResultObject = GetApplicationWQLFromName(sApplicationName);

            if (wqlResultObject != null)
            {
                // Get() loads the full instance, including lazy properties; wrapping the query
                // result without it would leave the application definition unloaded.
                wqlResultObject.Get();

                // A local factory and wrapper are used here so that reading an application never
                // replaces the static wrapper that SaveApplication writes through.
                ApplicationFactory appFactory = new ApplicationFactory();
                AppManWrapper appWrapper = AppManWrapper.WrapExisting(wqlResultObject as IResultObject, appFactory) as AppManWrapper;

                return appWrapper.InnerAppManObject as Application;
            }

            return null;

            // Reference: https://docs.microsoft.com/en-us/mem/configmgr/develop/core/understand/object-models
        }


        /// <summary>
        ///  This function is used to get application instances associated with given name.
        /// </summary>
        /// <returns></returns>
        WqlResultObject GetApplicationWQLFromName(string sApplicationName)
        {
            // IsLatest = 1 limits the query to the current revision, so older revisions of the
            // same name are never returned. Backslashes and quotes are escaped so a name such as
            // O'Neil stays inside the literal.
            string sQuery = string.Format("SELECT * FROM SMS_Application WHERE SMS_APPLICATION.IsLatest = 1 AND LocalizedDisplayName='{0}'", EscapeWql(sApplicationName.Trim()));
            WqlQueryResultsObject wqlQueryResultsObject = mikSCCM.GetConnectionObject().QueryProcessor.ExecuteQuery(sQuery) as WqlQueryResultsObject;

            // Only the first match is returned; if several applications share the display name,
            // which one comes back depends on the provider's order.
            foreach (WqlResultObject wqlResultObject in wqlQueryResultsObject)
            {
                return wqlResultObject;
            }

            return null;

            // Reference: https://docs.microsoft.com/en-us/mem/configmgr/develop/core/understand/object-models
        }


        /// <summary>
        ///  This function is used to create an application.
        /// </summary>
        /// <returns></returns>
        Application CreateApplication(string sAppTitle,  string sAppDescription, string sLanguage)
        {
            // Nothing checks for an existing application with this title, so calling this twice
            // can save two applications that share a display name.
            log.Info(string.Format("Creating application with name \"{0}\"", sAppTitle));

            Application application = new Application
            {
                Title = sAppTitle
            };

            // Prepare the basic required information for the new application object.
            application.DisplayInfo.DefaultLanguage = sLanguage;
            // DefaultLanguage must match the Language of an entry in DisplayInfo; both are set
            // from the same sLanguage value.
            application.DisplayInfo.Add(new AppDisplayInfo()
            {
                Language = sLanguage,
                Title = sAppTitle,
                Description = sAppDescription
            });

            // Save the new application.
            try
            {
                // The application is saved before any deployment type exists, so CreateScriptDt
                // can later find it by name.
                SaveApplication(application);
            }
            catch (Exception e)
            {
                log.Error("Exception occurred while saving application", e);

                throw e;
            }

            return application;

            // Reference: https://docs.microsoft.com/en-us/sccm/develop/core/understand/create-an-application-by-using-sdk
        }


        /// <summary>
        ///  This function is used to create the script deployment type for an application.
        /// </summary>
        /// <returns></returns>
        DeploymentType CreateScriptDt(string sAppTitle, string sAppDescription, string sInstallCommandLine, string sContentPath)
        {
            log.Info(string.Format("Creating script deployment type for application \"{0}\" with content path \"{1}\"", sAppTitle, sContentPath));   

            // The application is read back from the site rather than taken from the caller,
            // because the SettingReference below needs its Scope, Name and Version as stored on
            // the server.
            Application application = GetApplicationFromName(sAppTitle);
            if (application == null)
                return null;

            // Create the installer.
            ScriptInstaller installer = new ScriptInstaller();
            // The script runs with elevated rights in the system context and with a hidden UI, so
            // it never waits for a user to respond.
            installer.RequiresElevatedRights = true;
            installer.InstallCommandLine = sInstallCommandLine;

            // For the group detection clause.
            installer.DetectionMethod = DetectionMethod.Enhanced;
            EnhancedDetectionMethod detection = new EnhancedDetectionMethod();
            RegistrySetting rs = new RegistrySetting(null);
            rs.RootKey = RegistryRootKey.LocalMachine;
            // Detection reads HKLM\SOFTWARE\IXVEVO\MIK\Applications\<title>, value IsInstalled,
            // in the 64-bit view. The script is expected to create this value, because nothing
            // here creates it.
            rs.Key = "SOFTWARE\\IXVEVO\\MIK\\Applications\\" + sAppTitle;
            rs.Is64Bit = true;
            rs.ValueName = "IsInstalled";
            rs.CreateMissingPath = false;
            // Int64 here has to match the data type of the ConstantValue and of the
            // SettingReference, or the IsEquals expression mixes types.
            rs.SettingDataType = Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.DataType.Int64;

            detection.Settings.Add(rs);

            // Set the rule on the detection method.
            ConstantValue cv = new ConstantValue("1", Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.DataType.Int64);
            // The final argument is false; the reference points at the registry setting above
            // through its LogicalName.
            SettingReference sr = new SettingReference(
                application.Scope,
                application.Name,
                application.Version.GetValueOrDefault(),
                rs.LogicalName,
                rs.SettingDataType,
                rs.SourceType,
                false);
            // Value compares the setting's actual value, so the application counts as installed
            // only when IsInstalled equals 1.
            sr.MethodType = ConfigurationItemSettingMethodType.Value;

            CustomCollection<Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.ExpressionBase> operands =
                new CustomCollection<Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.ExpressionBase>();

            operands.Add(sr);
            operands.Add(cv);

            Expression expressions = new Expression(ExpressionOperator.IsEquals, operands);
            // The rule id is a fixed string, so every deployment type built here carries the same
            // rule id.
            Rule rule = new Rule("MyRuleId", NoncomplianceSeverity.None, null, expressions);

            // This "Script" deployment type is never returned or added to anything. Only dt1 below
            // is used.
            DeploymentType dt = new DeploymentType(installer, "Script", "Native");
            dt.Title = sAppTitle + " Installer";
            detection.Rule = rule;

            installer.EnhancedDetectionMethod = detection; // Set the detection clause on the deployment type.

            // VERY IMPORTANT: Set the Installer.UserInteractionMode = Hidden for noninteractive operation.
            installer.UserInteractionMode = UserInteractionMode.Hidden;

            // Run the script in the system context.
            installer.ExecutionContext = ExecutionContext.System;

            // ExecuteTime is in minutes, so 1 is the run time the site expects.
            installer.ExecuteTime = 1;

            string fileName = Path.GetFileName(sContentPath);
            // Content is the whole folder that contains the script, and the install command runs
            // the file by its relative name from that folder.
            string folderName = Path.GetDirectoryName(sContentPath);

            if (Directory.Exists(folderName))
            {
                // Add a content file to the deployment type.
                Content content = new Content();
                content.Location = folderName;
                // CreateContentFromFolder returns a new object, so the Location set on the earlier
                // instance is discarded.
                content = ContentImporter.CreateContentFromFolder(folderName);

                ContentRef cr = new ContentRef(content);

                // Clients on a fast network download the content and run it locally. On a slow
                // network they do nothing, and they never fall back to an unprotected distribution
                // point.
                content.OnFastNetwork = ContentHandlingMode.Download;
                content.OnSlowNetwork = ContentHandlingMode.DoNothing;
                content.FallbackToUnprotectedDP = false;

                installer.Contents.Add(content);

                // The same ContentRef wraps the content that was just added to Contents, so
                // InstallContent resolves to that folder.
                installer.InstallContent = cr; // The content deployed for the installation, resolved when the relationship is established.
            }
            else
            {
                log.Error(string.Format("The content folder \"{0}\" doesn't exist", folderName));

                return null;
            }

            DeploymentType dt1 = new DeploymentType(installer, "Script", "Native");
            dt1.Title = sAppTitle;
            dt1.Description = sAppDescription;

            log.Info("Successfully created the deployment type");

            return dt1;

            // Reference: https://docs.microsoft.com/en-us/sccm/develop/core/understand/create-additional-deployment-types
        }


        /// <summary>
        ///  This function is used to save an application.
        /// </summary>
        /// <returns></returns>
        void SaveApplication(Application application)
        {
            Exception exception = null;

            log.Info("Saving application");

            try
            {
                // This step needs InitializeAppCreation to have succeeded; otherwise appWrapper or
                // appFactory is null.
                appWrapper.InnerAppManObject = application as NamedObject;
                // PrepareResultObject turns the model into the WMI instance, and Put() then writes
                // it to the site.
                appFactory.PrepareResultObject(appWrapper);
                appWrapper.InnerResultObject.Put();
            }
            catch (SmsException e)
            {
                exception = e;
            }
            catch (Exception e)
            {
                exception = e;
            }

            // Raise any exception that we caught.

            if (exception != null)
            {
                // Rethrowing the stored exception with "throw exception" resets its stack trace to
                // this line.
                throw exception;
            }

            log.Info("Application saved");

            // Reference: https://docs.microsoft.com/en-us/sccm/develop/core/understand/create-an-application-by-using-sdk
        }


        /// <summary>
        /// This function is used to distribute an application to the specified distribution point.
        /// </summary>
        /// <param name="sApplicationName">Name of the newly created application. (Eg: SecureState_Baseline_..._Package)</param>
        /// <param name="sDistributionPointName">Full name of the distribution point. (Eg: <machine_name>.<domain_name>.net)</param>
        /// Return value: <0> on success; <1> on failure.
        public int DistributeApplication(string sApplicationName, string sDistributionPointName)
        {
            ConnectionManagerBase connection = mikSCCM.GetConnectionObject();

            log.Info(string.Format("Distributing application \"{0}\" to distribution point \"{1}\"", sApplicationName, sDistributionPointName));

            // A missing application returns 1 without any log entry.
            WqlResultObject wqlResultObject = GetApplicationWQLFromName(sApplicationName);
            if (wqlResultObject == null)
                return 1;

            // Reference: https://docs.microsoft.com/en-us/sccm/develop/reference/sum/lifecycle-propagation
            string sQuery = "SELECT PackageID FROM SMS_ObjectContentInfo WHERE ObjectID='" + EscapeWql(wqlResultObject.PropertyList["ModelName"]) + "'";

            IResultObject iResultObjectByQuery = mikSCCM.GetConnectionObject().QueryProcessor.ExecuteQuery(sQuery);

            // Error occurred while retrieving the package ID 
            if (iResultObjectByQuery == null)
            {
                log.Error(string.Format("Error occurred while executing query \"{0}\"", sQuery));

                return 1;
            }

            // Create package ID from query result.
            string PackageID = null;

            foreach (IResultObject iResultObject in iResultObjectByQuery)
            {
                PackageID = iResultObject.PropertyList["PackageID"];

                break;
            }

            if (PackageID == null)
            {
                log.Error("Retrieved PackageID is null");

                return 1;
            }

            // One SMS_DistributionPoint instance links a package to a single server; creating it
            // is what starts the distribution.
            IResultObject wqlResultObjectDp = connection.CreateInstance("SMS_DistributionPoint");
            wqlResultObjectDp["PackageID"].StringValue = PackageID;

            string query = "SELECT * FROM SMS_SystemResourceList WHERE RoleName='SMS Distribution Point' AND ServerName='" + EscapeWql(sDistributionPointName) + "'";

            IResultObject distributionPoints = connection.QueryProcessor.ExecuteQuery(query);

            // If no distribution point matches, nothing is saved and 1 is returned. If several
            // match, the last one wins.
            bool bServerFound = false;
            foreach (IResultObject distributionPoint in distributionPoints)
            {
                wqlResultObjectDp["ServerNALPath"].StringValue = distributionPoint["NALPath"].StringValue;
                wqlResultObjectDp["SiteCode"].StringValue = distributionPoint["SiteCode"].StringValue;
                bServerFound = true;
            }
            if (!bServerFound)
            {
                log.Error(string.Format("Unable to retrieve the distribution point \"{0}\"", sDistributionPointName));
                return 1;
            }

            wqlResultObjectDp.Put();

            log.Info("Successfully distributed the application");

            // Success
            return 0;
        }


        /// <summary>
        /// This function is used to create the deployment to the specified collection.
        /// </summary>
        /// <param name="sApplicationName">Name of the newly created application. (Eg: SecureState_Baseline_..._Package)</param>
        /// <param name="sCollectionName">e. (Eg: ExampleCollection)</param>
        /// Return value: <0> on success; <1> on failure.
        public int DeployApplication(string sApplicationName, string sCollectionName)
        {
            ConnectionManagerBase connection = mikSCCM.GetConnectionObject();
            
            log.Info(string.Format("Deploying application \"{0}\" to collection \"{1}\"", sApplicationName, sCollectionName));

            WqlResultObject wqlResultObjectApp = GetApplicationWQLFromName(sApplicationName);
            if (wqlResultObjectApp == null)
                return 1;


            // Get the specified collection instance object from the database.

            string sQuery = "SELECT * FROM SMS_Collection Where Name = '" + EscapeWql(sCollectionName) + "'";

            // When several collections share the name, the last result is used.
            WqlQueryResultsObject wqlQueryResultsObjectCollection = connection.QueryProcessor.ExecuteQuery(sQuery) as WqlQueryResultsObject;

            WqlResultObject wqlResultObjectCollection = null;
            foreach (WqlResultObject collectionResultObject in wqlQueryResultsObjectCollection)
            {
                wqlResultObjectCollection = collectionResultObject;
            }

            if (wqlResultObjectCollection == null)
            {
                log.Error(string.Format("Unable to retrieve the collection \"{0}\"", sCollectionName));

                return 1;
            }


            // Create the application assignment object.

            IResultObject wqlResultObject = connection.CreateInstance("SMS_ApplicationAssignment");

            // Sets the deadline to create the deployment to the collection immediately.

            DateTime dateTime = DateTime.Now;

            // Setup the required properties of the deployment object.

            wqlResultObject["ApplicationName"].StringValue = wqlResultObjectApp.PropertyList["LocalizedDisplayName"];
            wqlResultObject["AssignedCI_UniqueID"].StringValue = wqlResultObjectApp.PropertyList["CI_UniqueID"];
            // AssignedCIs holds only the latest revision's CI_ID, and int.Parse throws if the
            // property is missing or not numeric.
            wqlResultObject["AssignedCIs"].IntegerArrayValue = new int[] { int.Parse(wqlResultObjectApp.PropertyList["CI_ID"]) };
            wqlResultObject["AssignmentName"].StringValue = sApplicationName + "_" + sCollectionName + "_Deployment";
            wqlResultObject["CollectionName"].StringValue = wqlResultObjectCollection.PropertyList["Name"];
            wqlResultObject["DisableMomAlerts"].BooleanValue = true;
            wqlResultObject["AssignmentDescription"].StringValue = "Created by IXVEVO MIK SDK";
            wqlResultObject["EnforcementDeadline"].DateTimeValue = dateTime; // must be less than expiry time.
            wqlResultObject["NotifyUser"].BooleanValue = true;
            wqlResultObject["OfferFlags"].LongValue = 0;
            // DesiredConfigType 1 requests install rather than uninstall.
            wqlResultObject["DesiredConfigType"].LongValue = 1;
            wqlResultObject["OverrideServiceWindows"].BooleanValue = false;
            wqlResultObject["RebootOutsideOfServiceWindows"].BooleanValue = false;
            wqlResultObject["RequireApproval"].BooleanValue = false;
            wqlResultObject["StartTime"].DateTimeValue = dateTime;
            wqlResultObject["SuppressReboot"].LongValue = 0;
            wqlResultObject["TargetCollectionID"].StringValue = wqlResultObjectCollection.PropertyList["CollectionID"];
            wqlResultObject["UseGMTTimes"].BooleanValue = false;
            wqlResultObject["UserUIExperience"].BooleanValue = true;
            wqlResultObject["WoLEnabled"].BooleanValue = false;
            // 1033 is the LCID for English (United States).
            wqlResultObject["LocaleID"].LongValue = 1033;

            // Put() is not wrapped, so provider errors reach the caller as exceptions rather than
            // the return value 1.
            wqlResultObject.Put();

            log.Info("Successfully deployed the application");

            // Success
            return 0;
        }


        /// <summary>
        /// Returns the LogonName of the first SMS_Admin row the provider returns, or null if there
        /// is none or the query fails.
        /// </summary>
        public string GetLogonName()
        {
            try
            {
                string sQuery = "SELECT * FROM SMS_Admin";

                IResultObject iResultObjectByQuery = mikSCCM2.RunQuery(sQuery);

                string LogonName = null;

                foreach (IResultObject iResultObject in iResultObjectByQuery)
                {
                    LogonName = iResultObject["LogonName"].StringValue;
                    break;
                }

                // Dispose is skipped when the loop throws; the catch then returns null.
                iResultObjectByQuery.Dispose();

                return LogonName;
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                return null;
            }
        }

    }
}
