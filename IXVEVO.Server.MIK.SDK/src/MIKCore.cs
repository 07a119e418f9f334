using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.ConfigurationManagement.AdminConsole.AppManFoundation;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.ApplicationManagement.Serialization;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules;
using Microsoft.ConfigurationManagement.ManagementProvider;
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDK.Plugins;

namespace IXVEVO.Server.MIK.SDK
{
    public partial class MIKCore
    {
        /// <summary>
        /// The wrapper and factory are static, so every instance of MIKCore shares them, and each
        /// save reuses the same wrapper.
        /// </summary>
        private static AppManWrapper appWrapper;
        private static ApplicationFactory appFactory;
        private static bool isLogInitialized;
        public MIKSCCM mikSCCM;
        public EventHandler<MsgEventArgs> msgEvent;
        /// <summary>
        /// log is static and must be assigned before any of these methods run, since each one logs.
        /// </summary>
        private static ILogger log;
        public RecipePlugin recipePlugin;

        /// get an application through its visible name in the SCCM console (ie: MyApplicationName)
        private Application GetApplicationFromName(string sApplicationName)
        {
            // A null row here means no latest revision carries this display name.
            WqlResultObject application = GetApplicationWQLFromName(sApplicationName);

            // Make sure an application exists. 

            if (application != null)
            {
                // Rows from a WQL query are partial, so lazy properties are not filled in. Get()
                // loads the full object before it is wrapped into an Application.
                application.Get();

                ApplicationFactory _factory = new ApplicationFactory();
                AppManWrapper wrapper = AppManWrapper.WrapExisting(application, _factory) as AppManWrapper;

                // The as cast gives null when the wrapped object is not an Application.
                return wrapper.InnerAppManObject as Application;
            }

            return null;
        }

        private WqlResultObject GetApplicationWQLFromName(string sApplicationName)
        {
            // https://msdn.microsoft.com/en-us/library/hh948196.aspx
            //
            // when you want to retrieve the latest revision of an application, you need to include the following filter clause: 
            // select * from SMS_Application where SMS_Application.IsLatest = 1
            string sEscapedName = sApplicationName.Trim().Replace("\\", "\\\\").Replace("'", "\\'");
            // Backslashes are doubled before quotes are escaped, so the backslash added in front
            // of a quote is not doubled again. For example, O'Neil\Tools becomes O\'Neil\\Tools.
            // Leading and trailing spaces are trimmed, so " App " matches "App".
            string sWqlQuery = string.Format("SELECT * FROM SMS_Application WHERE SMS_APPLICATION.IsLatest = 1 AND LocalizedDisplayName='{0}'", sEscapedName);

            // The query runs on the connection held by mikSCCM, so that connection must be open
            // before any lookup by name.
            WqlQueryResultsObject queryResults = mikSCCM.GetConnectionObject().QueryProcessor.ExecuteQuery(sWqlQuery) as WqlQueryResultsObject;

            // Only the first row is returned. IsLatest = 1 limits rows to the newest revision, but
            // several applications with the same display name would still all match. An empty
            // result gives null.
            foreach (WqlResultObject queryObj in queryResults)
            {
                return queryObj;
            }

            return null;
        }

        /// /////////////////////////////////////
        /// AUTOMATIC APPLICATION IMPORTATION ///
        /// /////////////////////////////////////

        private void InitializeAppCreation()
        {
            try
            {
                appFactory = new ApplicationFactory();
                // When this fails, the error is only logged and appWrapper stays null, so later
                // saves throw instead.
                appWrapper = AppManWrapper.Create(mikSCCM.GetConnectionObject(), appFactory) as AppManWrapper;

            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
            }
        }

        /// create an application entry
        private Application CreateApplication(string sAppTitle, string sAppDescription, string sLanguage)
        {
            log.Info(String.Format("Creating application with name \"{0}\"", sAppTitle));


            /// create a new application
            Application oApplication = new Application();
            oApplication.Title = sAppTitle;
            // Content for this application is sent to distribution points automatically.
            oApplication.AutoDistribute = true;

            /// set it's language and display infos
            oApplication.DisplayInfo.DefaultLanguage = sLanguage;
            oApplication.DisplayInfo.Add(new AppDisplayInfo()
            {
                Title = sAppTitle,
                Description = sAppDescription,
                Language = sLanguage
            });

            /// try to save the future application entry
            try
            {
                // The entry is saved straight away, because the deployment type methods find the
                // application by title on the server and return null when it is absent.
                SaveApplication(oApplication);
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred while saving application", ex);
                // The failure is logged here and still passed to the caller, so a caller never
                // gets an unsaved application back.
                throw ex;
            }

            return oApplication;
        }

        /// create an application Deployment Type based on an MSI file
        private DeploymentType CreateApplicationDt(string sAppTitle, string sAppDescription, string sInstallCommandLine, string sContentPath)
        {
            log.Info(String.Format("Creating script deployment type for application \"{0}\" with content path \"{1}\"", sAppTitle, sContentPath));

            Application sccmApplication = GetApplicationFromName(sAppTitle);

            // A null or non-Application lookup result ends the method with null, and no installer
            // is built.
            if (!(sccmApplication is Application))
            {
                return null;
            }

            // create an installer object
            MsiInstaller installer = new Microsoft.ConfigurationManagement.ApplicationManagement.MsiInstaller();

            // setup installation parameters
            installer.RequiresElevatedRights = true;
            installer.InstallCommandLine = sInstallCommandLine;
            // Enhanced detection means the rule built below decides whether the application is
            // installed, rather than a product code.
            installer.DetectionMethod = DetectionMethod.Enhanced; // setup runtime detection mode

            ///
            /// generate detection method
            /// 

            EnhancedDetectionMethod enhancedDetectionMethod = new Microsoft.ConfigurationManagement.ApplicationManagement.EnhancedDetectionMethod();

            // create the Registry Key value to trigger on the IXVEVO Custom setting
            RegistrySetting registrySetting = new RegistrySetting(null);

            registrySetting.RootKey = Microsoft.ConfigurationManagement.DesiredConfigurationManagement.RegistryRootKey.LocalMachine;
            // The key is built per application title, so each title gets its own flag. A title
            // containing a backslash adds deeper subkeys. For example, "A\B" checks
            // ...\Applications\A\B.
            registrySetting.Key = "SOFTWARE\\IXVEVO\\MIK\\Applications\\" + sAppTitle;
            registrySetting.ValueName = "IsInstalled";
            // The 64-bit registry view is read, not the 32-bit redirected view.
            registrySetting.Is64Bit = true;
            registrySetting.CreateMissingPath = false;

            // The setting type and the constant's type are both Int64. The rule compares them, so
            // they must stay the same.
            registrySetting.SettingDataType = Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.DataType.Int64;
            enhancedDetectionMethod.Settings.Add(registrySetting);

            // The application counts as installed only when IsInstalled equals 1. Any other value
            // or a missing value means not installed.
            ConstantValue constantValue = new ConstantValue("1", Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.DataType.Int64);

            // The reference points at the saved application's scope, name and version, so the
            // application must already exist on the server. A missing version is passed as 0.
            // LogicalName and SettingDataType are read from registrySetting, so that setting must
            // be fully configured before this line.
            SettingReference settingReference = new SettingReference(sccmApplication.Scope, sccmApplication.Name, sccmApplication.Version.GetValueOrDefault(), registrySetting.LogicalName, registrySetting.SettingDataType, registrySetting.SourceType, false);
            settingReference.MethodType = Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ConfigurationItemSettingMethodType.Value;

            // there can be more than one expression, but for this example a single expression will suffice.
            CustomCollection<ExpressionBase> operands = new CustomCollection<ExpressionBase>();

            // even in the case of a single expression, it needs to be a contained in a collection
            operands.Add(settingReference);
            // The setting reference is added first and the constant second, so the value read from
            // the registry is the left side of the equality.
            operands.Add(constantValue);

            // create the expression that will define this rule
            Expression expression = new Expression(ExpressionOperator.IsEquals, operands);
            // Every variant uses the same rule id and no noncompliance severity, because this rule
            // only decides detection.
            Rule rule = new Rule("MyRuleId", NoncomplianceSeverity.None, null, expression);

            // let's finally merge all of this in an enhanced detection method
            enhancedDetectionMethod.Rule = rule;

            // merge this enhanced detection method in our Msi Installer instance
            installer.EnhancedDetectionMethod = enhancedDetectionMethod;

            // forces the silent UI
            installer.UserInteractionMode = Microsoft.ConfigurationManagement.ApplicationManagement.UserInteractionMode.Hidden;

            // forces to run with SYSTEM privileges
            installer.ExecutionContext = ExecutionContext.System;

            // This is the estimated run time reported to clients, in minutes.
            installer.ExecuteTime = 1;

            ///
            /// get the content of the files to deploy
            /// 

            String sFilename = Path.GetFileName(sContentPath);
            // Only the folder part is used, so every file next to the installer is imported, not
            // just the named file.
            String sFolder = Path.GetDirectoryName(sContentPath);

            // A missing folder returns null. The application entry saved earlier by
            // CreateApplication is left on the server.
            if (Directory.Exists(sFolder))
            {
                Content installerContent = new Content();
                installerContent.Location = sFolder;

                // The object returned by the importer replaces the one built above, and it is the
                // one configured and attached below.
                installerContent = ContentImporter.CreateContentFromFolder(sFolder);

                // create a content reference
                ContentRef contentRef = new ContentRef(installerContent);

                // Some global parameters for the content
                installerContent.OnFastNetwork = ContentHandlingMode.Download;
                // Clients download the content whether the network is fast or slow.
                installerContent.OnSlowNetwork = ContentHandlingMode.Download;
                // Clients will not fall back to distribution points that are not protected for
                // their boundary.
                installerContent.FallbackToUnprotectedDP = false;

                // now let's add this installer content to our installer instance...
                installer.Contents.Add(installerContent);

                // ...and set it as the install content//!\ Carefull: Install content needs to be added before this line !!!
                installer.InstallContent = contentRef;
            }
            else
            {
                log.Error(String.Format("The content folder \"{0}\" doesn't exist", sFolder));
                return null;
            }

            /// 
            /// generate a deployment type named after the application
            /// 
            DeploymentType adeploymentType = new DeploymentType(installer, "MSI", "Native");

            adeploymentType.Title = sAppTitle;
            adeploymentType.Description = sAppDescription;
            log.Info("Successfully created the deployment type");
            return adeploymentType;

        }

        /// create an application Deploym
        /// ent Type based on a script file
        private DeploymentType CreateScriptDt(string sAppTitle, string sAppDescription, string sInstallCommandLine, string sContentPath)
        {
            log.Info(String.Format("Creating script deployment type for application \"{0}\" with content path \"{1}\"", sAppTitle, sContentPath));

            Application sccmApplication = GetApplicationFromName(sAppTitle);

            // A null or non-Application lookup result ends the method with null, and no installer
            // is built.
            if (!(sccmApplication is Application))
            {
                return null;
            }

            // create an installer object
            ScriptInstaller installer = new Microsoft.ConfigurationManagement.ApplicationManagement.ScriptInstaller();

            // setup installation parameters
            installer.RequiresElevatedRights = true;
            installer.InstallCommandLine = sInstallCommandLine;
            // Enhanced detection means the rule built below decides whether the application is
            // installed, rather than a product code.
            installer.DetectionMethod = DetectionMethod.Enhanced; // setup runtime detection mode

            ///
            /// generate detection method
            /// 

            EnhancedDetectionMethod enhancedDetectionMethod = new Microsoft.ConfigurationManagement.ApplicationManagement.EnhancedDetectionMethod();

            // create the Registry Key value to trigger on the IXVEVO Custom setting
            RegistrySetting registrySetting = new RegistrySetting(null);

            registrySetting.RootKey = Microsoft.ConfigurationManagement.DesiredConfigurationManagement.RegistryRootKey.LocalMachine;
            registrySetting.Key = "SOFTWARE\\IXVEVO\\MIK\\Applications\\" + sAppTitle;
            registrySetting.ValueName = "IsInstalled";
            registrySetting.Is64Bit = true;
            registrySetting.CreateMissingPath = false;

            registrySetting.SettingDataType = Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.DataType.Int64;
            enhancedDetectionMethod.Settings.Add(registrySetting);

            ConstantValue constantValue = new ConstantValue("1", Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.DataType.Int64);

            // Same rule as the MSI variant: the registry setting must be configured before its
            // logical name and type are read here.
            SettingReference settingReference = new SettingReference(sccmApplication.Scope, sccmApplication.Name, sccmApplication.Version.GetValueOrDefault(), registrySetting.LogicalName, registrySetting.SettingDataType, registrySetting.SourceType, false);
            settingReference.MethodType = Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ConfigurationItemSettingMethodType.Value;

            // there can be more than one expression, but for this example a single expression will suffice.
            CustomCollection<ExpressionBase> operands = new CustomCollection<ExpressionBase>();

            // even in the case of a single expression, it needs to be a contained in a collection
            operands.Add(settingReference);
            operands.Add(constantValue);

            // create the expression that will define this rule
            Expression expression = new Expression(ExpressionOperator.IsEquals, operands);
            Rule rule = new Rule("MyRuleId", NoncomplianceSeverity.None, null, expression);

            // let's finally merge all of this in an enhanced detection method
            DeploymentType adeploymentTypeScript = new DeploymentType(installer, "Script", "Native");

            // This title carries an " Installer" suffix, which sets it apart from the deployment
            // type titled with the bare application name.
            adeploymentTypeScript.Title = sAppTitle + " Installer";
            adeploymentTypeScript.Description = sAppDescription;
            enhancedDetectionMethod.Rule = rule;

            // merge this enhanced detection method in our Script Installer instance
            installer.EnhancedDetectionMethod = enhancedDetectionMethod;

            // forces the silent UI
            installer.UserInteractionMode = Microsoft.ConfigurationManagement.ApplicationManagement.UserInteractionMode.Hidden;

            // forces to run with SYSTEM privileges
            installer.ExecutionContext = ExecutionContext.System;

            installer.ExecuteTime = 1;

            ///
            /// get the content of the files to deploy
            /// 

            String sFilename = Path.GetFileName(sContentPath);
            String sFolder = Path.GetDirectoryName(sContentPath);

            if (Directory.Exists(sFolder))
            {
                Content installerContent = new Content();
                installerContent.Location = sFolder;

                installerContent = ContentImporter.CreateContentFromFolder(sFolder);

                // create a content reference
                ContentRef contentRef = new ContentRef(installerContent);

                // Some global parameters for the content
                installerContent.OnFastNetwork = ContentHandlingMode.Download;
                // In this variant, clients on a slow network do not download the content.
                installerContent.OnSlowNetwork = ContentHandlingMode.DoNothing;
                installerContent.FallbackToUnprotectedDP = false;

                // now let's add this installer content to our installer instance...
                installer.Contents.Add(installerContent);

                // ...and set it as the install content
                installer.InstallContent = contentRef;
            }
            else
            {
                log.Error(String.Format("The content folder \"{0}\" doesn't exist", sFolder));
                return null;
            }

            /// 
            /// generate a deployment type named after the application
            /// 
            DeploymentType adeploymentType = new DeploymentType(installer, "MSI", "Native");

            adeploymentType.Title = sAppTitle;
            adeploymentType.Description = sAppDescription;
            log.Info("Successfully created the deployment type");
            return adeploymentTypeScript;
        }

        /// create an application Deployment Type based on an EXE file
        private DeploymentType CreateExeDt(string sAppTitle, string sAppDescription, string sInstallCommandLine, string sContentPath)
        {
            log.Info(String.Format("Creating script deployment type for application \"{0}\" with content path \"{1}\"", sAppTitle, sContentPath));

            Application sccmApplication = GetApplicationFromName(sAppTitle);

            // A null or non-Application lookup result ends the method with null, and no installer
            // is built.
            if (!(sccmApplication is Application))
            {
                return null;
            }

            // create an installer object
            ScriptInstaller installer = new Microsoft.ConfigurationManagement.ApplicationManagement.ScriptInstaller();

            // setup installation parameters
            installer.RequiresElevatedRights = true;
            installer.InstallCommandLine = sInstallCommandLine;
            // Enhanced detection means the rule built below decides whether the application is
            // installed, rather than a product code.
            installer.DetectionMethod = DetectionMethod.Enhanced; // setup runtime detection mode

            ///
            /// generate detection method
            /// 

            EnhancedDetectionMethod enhancedDetectionMethod = new Microsoft.ConfigurationManagement.ApplicationManagement.EnhancedDetectionMethod();

            // create the Registry Key value to trigger on the IXVEVO Custom setting
            RegistrySetting registrySetting = new RegistrySetting(null);

            registrySetting.RootKey = Microsoft.ConfigurationManagement.DesiredConfigurationManagement.RegistryRootKey.LocalMachine;
            registrySetting.Key = "SOFTWARE\\IXVEVO\\MIK\\Applications\\" + sAppTitle;
            registrySetting.ValueName = "IsInstalled";
            registrySetting.Is64Bit = true;
            // In this variant, CreateMissingPath is true for the detection key, while the MSI and
            // script variants set it to false.
            registrySetting.CreateMissingPath = true;

            registrySetting.SettingDataType = Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.DataType.Int64;
            enhancedDetectionMethod.Settings.Add(registrySetting);

            ConstantValue constantValue = new ConstantValue("1", Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.DataType.Int64);

            // Same rule as the MSI variant: the registry setting must be configured before its
            // logical name and type are read here.
            SettingReference settingReference = new SettingReference(sccmApplication.Scope, sccmApplication.Name, sccmApplication.Version.GetValueOrDefault(), registrySetting.LogicalName, registrySetting.SettingDataType, registrySetting.SourceType, false);
            settingReference.MethodType = Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ConfigurationItemSettingMethodType.Value;

            // there can be more than one expression, but for this example a single expression will suffice.
            CustomCollection<ExpressionBase> operands = new CustomCollection<ExpressionBase>();

            // even in the case of a single expression, it needs to be a contained in a collection
            operands.Add(settingReference);
            operands.Add(constantValue);

            // create the expression that will define this rule
            Expression expression = new Expression(ExpressionOperator.IsEquals, operands);
            Rule rule = new Rule("MyRuleId", NoncomplianceSeverity.None, null, expression);

            // let's finally merge all of this in an enhanced detection method
            DeploymentType adeploymentTypeScript = new DeploymentType(installer, "Script", "Native");

            // This title carries an " Installer" suffix, which sets it apart from the deployment
            // type titled with the bare application name.
            adeploymentTypeScript.Title = sAppTitle + " Installer";
            adeploymentTypeScript.Description = sAppDescription;

            enhancedDetectionMethod.Rule = rule;

            // merge this enhanced detection method in our Msi Installer instance
            installer.EnhancedDetectionMethod = enhancedDetectionMethod;

            // forces the silent UI
            installer.UserInteractionMode = Microsoft.ConfigurationManagement.ApplicationManagement.UserInteractionMode.Hidden;

            // forces to run with SYSTEM privileges
            installer.ExecutionContext = ExecutionContext.System;

            installer.ExecuteTime = 1;

            ///
            /// get the content of the files to deploy
            /// 

            String sFilename = Path.GetFileName(sContentPath);
            String sFolder = Path.GetDirectoryName(sContentPath);

            if (Directory.Exists(sFolder))
            {
                Content installerContent = new Content();
                installerContent.Location = sFolder;

                installerContent = ContentImporter.CreateContentFromFolder(sFolder);

                // create a content reference
                ContentRef contentRef = new ContentRef(installerContent);

                // Some global parameters for the content
                installerContent.OnFastNetwork = ContentHandlingMode.Download;
                // Clients download the content whether the network is fast or slow.
                installerContent.OnSlowNetwork = ContentHandlingMode.Download;
                installerContent.FallbackToUnprotectedDP = false;

                // now let's add this installer content to our installer instance...
                installer.Contents.Add(installerContent);

                // ...and set it as the install content
                installer.InstallContent = contentRef;
            }
            else
            {
                log.Error(String.Format("The content folder \"{0}\" doesn't exist", sFolder));
                return null;
            }

            /// 
            /// generate a deployment type named after the application
            /// 
            DeploymentType adeploymentType = new DeploymentType(installer, "MSI", "Native");

            adeploymentType.Title = sAppTitle;
            adeploymentType.Description = sAppDescription;
            log.Info("Successfully created the deployment type");
            // The object returned is the script deployment type titled with the " Installer"
            // suffix and carrying the description.
            return adeploymentTypeScript;

        }


        /// internal methods

        private void SaveApplication(Application application)
        {
            // Either kind of failure is kept and thrown after the try block, so nothing after the
            // Put runs on failure, including the success log line.
            System.Exception exception = null;
            log.Info("Saving application");

            try
            {
                // These three steps are ordered. The application is attached to the wrapper, then
                // turned into the WMI result object, then committed by Put. Put without the
                // preparation step would commit the previous contents.
                appWrapper.InnerAppManObject = application;
                appFactory.PrepareResultObject(appWrapper);
                appWrapper.InnerResultObject.Put();// commit the change or creation
            }
            catch (SmsException ex)
            {
                exception = ex;
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            if (exception != null)
            {
                throw exception;
            }

            log.Info("Application saved");
        }
    }
}
