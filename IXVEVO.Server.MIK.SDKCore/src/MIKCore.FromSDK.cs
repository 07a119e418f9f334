using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules;
using IXVEVO.Server.MIK.SDK.Plugins;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// The recipe members of the older SDK's MIKCore (007 MIKCore.cs and MIKCore.BaselineLookups.cs) and its MSI
    /// and EXE application members (007 MIKCore.Applications.cs and MIKCore.cs), carried verbatim so that
    /// callers reach them on the one MIKCore.
    /// </summary>
    public partial class MIKCore
    {
        public RecipePlugin recipePlugin;

        /// <summary>
        /// This Method will retrieve the Configuration Baseline from the SCCM Server
        /// given the name of the configuration baseline.
        /// </summary>
        /// <param name="configurationBaselineName">You will need to pass the ConfigurationBaselineName which you need to retrieve.</param>
        /// <returns>BaselineConfigurationItem of the configurationBaselineName passed.</returns>
        public BaselineConfigurationItem GetSpecificConfigurationBaseline(String configurationBaselineName)
        {
            if (String.IsNullOrEmpty(configurationBaselineName))
                return null;

            // The existence check runs before the full scan, so an unknown name returns null
            // without fetching every baseline.
            if (!CheckIfConfigurationBaselineExists(configurationBaselineName))
                return null;

            BaselineConfigurationItem configurationBaseline = null;
            List<BaselineConfigurationItem> configurationBaselines = GetAllConfigurationBaselines();
            foreach (BaselineConfigurationItem baselineConfigurationItem in configurationBaselines)
            {
                // The first baseline whose name matches exactly wins, and any later duplicates are
                // ignored.
                if (baselineConfigurationItem.Name.Equals(configurationBaselineName))
                {
                    configurationBaseline = baselineConfigurationItem;
                    break;
                }
            }

            return configurationBaseline;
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
            log.Info("Creating application & deployment type"); /* INFO LOGS */
            string sFileName = Path.GetFileName(sMsiPath);
            string sFilePath = Path.GetDirectoryName(sMsiPath);
            log.Info("sScriptPath = " + sMsiPath); /* DEBUG LOGS */
            // The command line uses only the file name, so msiexec has to run from the folder that
            // holds the content.
            string sInstallCommandLine = string.Format("msiexec /i \"{0}\" /q", sFileName);
            log.Info("sInstallCommandLine = " + sInstallCommandLine); /* DEBUG LOGS */
            // The application is created with the current culture's two-letter language code, for
            // example "en".
            Application oApp = CreateApplication(sAppTitle, sAppDescription, CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
            if (oApp == null)
            {
                return 1;
            }
            // The full MSI path is passed along with the file-name-only command line.
            DeploymentType oDT = CreateApplicationDt(sAppTitle, sAppDescription, sInstallCommandLine, sMsiPath);
            if (oDT == null)
            {
                return 2;
            }
            // The deployment type must be added before SaveApplication, otherwise it is not saved
            // with the application.
            try
            {
                oApp.DeploymentTypes.Add(oDT);
                SaveApplication(oApp);
            }
            catch (Exception e)
            {
                throw e;
            }
            try
            {
                var dps = GetAllDistributionPoints();
                // If no distribution point is found, dpName stays empty. DistributeApplication
                // then matches no server and returns 1.
                var dpName = "";

                if (dps != null)
                {
                    // Only the first distribution point returned is used.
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

        public int CreateExeAndDeploymentType(string sAppTitle, string sAppDescription, string softpaqPath, string destinationPath)
        {
            log.Info("Creating application & deployment type"); /* INFO LOGS */
            string sFileName = Path.GetFileName(softpaqPath);
            var sFilePath = Path.GetDirectoryName(softpaqPath);

            log.Info("sScriptPath = " + softpaqPath); /* DEBUG LOGS */
            // /S is passed as the silent switch, and the file name is quoted so that names with
            // spaces still work.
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
    }
}
