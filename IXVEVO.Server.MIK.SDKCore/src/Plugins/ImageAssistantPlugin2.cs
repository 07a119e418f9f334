/*
 * Builds a Configuration Manager task sequence that drives an image assistant tool, and stores the
 * settings behind it as JSON on the task sequence package. InitializeTSSettings must run first: it
 * copies the properties, then builds either one analyze command from the automated driver settings
 * or one install command per selected machine (with a SoftPaq list file on the site server share),
 * and then appends download, run and cleanup steps to tsObject. CreateTSPackage and
 * ModifyTSPackage save tsObject and write the settings into the package's ISVString;
 * TSRetrieveSettings reads them back under the same dictionary keys. The methods share state
 * through instance fields: the built command line, the per-machine command list and the run-as
 * account.
 */
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.SDK;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVEVO.Server.MIK.SDKCore.Helper;
using System.Management;
using System.Xml.Linq;
using System.Collections.Specialized;

namespace IXVEVO.Server.MIK.SDKCore.Plugins
{
    /// <summary>
    /// Plugin for one task sequence. Its methods share the connection, tsObject, PluginID and the
    /// fields below, so one instance serves one build.
    /// </summary>
    public class ImageAssistantPlugin2 : MIKTSPlugin
    {
        private const string GALRIREXDescription = "IXVEVO Image Assistant";
        /// <summary>
        /// Folder on the client where the package is copied and where the tool runs. The run steps
        /// use it as their working directory, and the cleanup step deletes it.
        /// </summary>
        private const string WORKING_DIR = @"C:\SWSetup\sp91856";
        /// <summary>
        /// Passed to the tool as its SoftpaqDownloadFolder. It is also the folder whose condition
        /// gates the "Remove Junks" step.
        /// </summary>
        private const string softPaqDownloadFolder = @"C:\SWSetup\GALRIREXSoftpaqs";
        private const string RECOMMENDATION_PATH = @"C:\SWSetup\GALRIREX_Analysis\GALRIREX_Recommendation";
        private const string COMPLIANCE_PATH = @"C:\SWSetup\GALRIREX_Analysis\GALRIREX_ComplianceReport";
        /// <summary>
        /// The value carries its own double quotes, so the path with spaces stays one argument
        /// inside the xcopy and rmdir command lines built from it.
        /// </summary>
        private const string DEFAULT_REPORT_PATH = @"""C:\ProgramData\IXVEVO\IXVEVO Image Assistant""";
        private const string AUTOMATED_UPDATES_MANAGEMENT_TITLE = "Automated Updates Management (IXVEVO Recommended Updates)";
        private const string AUTOMATED_UPDATES_MANAGEMENT_DESCRIPTION = "It will install the latest drivers for a system.";
        private const string SET_STANDARD_TITLE = "Set Standard Configuration (Custom Updates)";
        private const string SET_STANDARD_DESCRIPTION = "It will install softpaqs selected from recommendation list.";
        /// <summary>
        /// Run-as account for every generated step. generateTaskSequenceSteps overwrites it from
        /// the "UserAccount" property, and a step runs as this user only when both it and USERPWD
        /// are non-empty.
        /// </summary>
        private string USERACCOUNT = "LABDOMAIN\\Administrator";
        private string USERPWD = "";
        /// <summary>
        /// Base command for the automated path. generateGALRIREXCommadLine appends one " /Key" or "
        /// /Key:Value" switch per setting to this same string.
        /// </summary>
        private string galrirexCommandLine = "cmd.exe /c start /wait C:\\SWSetup\\sp91856\\HPImageAssistant.exe";
        private string SiteCode;
        private string SiteServerName;
        /// <summary>
        /// UNC folder for the SoftPaq list files. createSPListFile sets it on each call.
        /// </summary>
        private string softpaqListFilePath = null;
        /// <summary>
        /// One install command line per machine that has a MachineID, in list order. It is filled
        /// through the out parameter of generateBaselineDriverConfigurationCommandLines, and
        /// generateSetStandardConfigurationSteps reads it by position.
        /// </summary>
        private List<string> bdcCommandLineList = null;
        /// <summary>
        /// Set only when the properties contain "BaselineDriverConfiguration". Otherwise it keeps
        /// whatever value it already held on this instance.
        /// </summary>
        private BaselineDriverManagementSetting baselineDriverManagement;
        #region Constructor

        /// <summary>
        /// Caches the provider connection and the site code and server name. createSPListFile uses
        /// the code and name to build the site server share path.
        /// </summary>
        public ImageAssistantPlugin2(MIKSCCM mikSCCM, string taskSequenceName)
            : base(mikSCCM, taskSequenceName)
        {
            this.connection = mikSCCM.GetConnectionObject();
            base.sPluginDescription = GALRIREXDescription;
            this.SiteCode = mikSCCM.GetSiteServerCode();
            this.SiteServerName = mikSCCM.GetSiteServerName();
        }
        #endregion Constructor

        /// <summary>
        /// Returns MIK_INVALID_CONFIG for an empty dictionary. Otherwise it runs the command line
        /// builder before the step builder, because the builder's out values pick the step name and
        /// branch and it fills bdcCommandLineList. Either failure returns BIOS_ADD_UPDATE_FIELD.
        /// </summary>
        public override MIKResult InitializeTSSettings(Dictionary<string, object> pluginPropertiesDictionary, string policyVersion = "", string policyGUID = "")
        {
            if (pluginPropertiesDictionary.Count == 0)
            {
                return MIKResult.MIK_INVALID_CONFIG;
            }

            // CreateTSPackage and ModifyTSPackage read this stored copy later, not the caller's
            // dictionary.
            this.sPluginPropertiesDictionary = Utils.CloneDictionary(pluginPropertiesDictionary);

            // A fresh sequence object. generateTaskSequenceSteps appends its steps to it, and
            // CreateTSPackage and ModifyTSPackage save it.
            tsObject = this.taskSequence.CreateTaskSequence();

            string stepName = null;
            string stepDescription = null;

            // stepName comes back as either AUTOMATED_UPDATES_MANAGEMENT_TITLE or
            // SET_STANDARD_TITLE, and generateTaskSequenceSteps branches on that exact string.
            bool createCommandLine = generateGALRIREXCommadLine(pluginPropertiesDictionary, out stepName, out stepDescription);

            if (!createCommandLine)
            {
                log.Error(MIKResult.BIOS_ADD_UPDATE_FIELD.ToString());
                log.Info("Failed to complete InitializeTSSettings()");
                return MIKResult.BIOS_ADD_UPDATE_FIELD;
            }

            log.Info("Successfully created commandLine: {0}", galrirexCommandLine);

            bool generateSteps = generateTaskSequenceSteps(pluginPropertiesDictionary, stepName, stepDescription);

            if (!generateSteps)
            {
                log.Error(MIKResult.BIOS_ADD_UPDATE_FIELD.ToString());
                log.Info("Failed to complete InitializeTSSettings()");
                return MIKResult.BIOS_ADD_UPDATE_FIELD;
            }

            log.Info("Successfully created steps for GALRIREX.");

            log.Info("Successfully completed InitializeTSSettings()");

            return MIKResult.MIK_OK;
        }

        /// <summary>
        /// Saves tsObject as a new package and records its ID in PluginID, then writes the settings
        /// JSON into the package's ISVString. The tsPackageObject argument is not read. Any
        /// exception, including a missing "DriverManagementJson" key, is caught and returns
        /// TASK_CREATION_FAILED.
        /// </summary>
        public override MIKResult CreateTSPackage(IResultObject tsPackageObject)
        {
            try
            {
                this.PluginID = this.taskSequence.CreateTaskSequencePackage(this.sPluginName, this.sPluginDescription, GALRIREXDescription, this.tsObject);

                if (string.IsNullOrEmpty(this.PluginID))
                {
                    log.Error("Unable to create the task sequence package for {0}", this.sPluginName);
                    return MIKResult.TASK_CREATION_FAILED;
                }

                // This check runs after the package is created, so the package exists even when
                // this branch returns the failure.
                if (this.sPluginPropertiesDictionary.Count == 0)
                {
                    log.Error("Unable to save policy as no settings present");
                    return MIKResult.TASK_CREATION_FAILED;
                }

                BaselineDriverManagementSetting bdmSettings = new BaselineDriverManagementSetting();
                if (this.sPluginPropertiesDictionary.ContainsKey("BaselineDriverConfiguration"))
                {
                    bdmSettings = this.sPluginPropertiesDictionary["BaselineDriverConfiguration"];
                }

                // Only the user name goes into the stored settings. TSRetrieveSettings reads it
                // back under the same "UserAccount" key.
                UserAccountSettings uas = new UserAccountSettings();
                if (this.sPluginPropertiesDictionary.ContainsKey("UserAccount"))
                {
                    uas.UserName = this.sPluginPropertiesDictionary["UserAccount"];
                }

                ImageAssistantSettings hpSettings = new ImageAssistantSettings();
                // This key is indexed without a ContainsKey check. If it is absent, the lookup
                // throws and the catch below returns TASK_CREATION_FAILED.
                hpSettings.AutomatedDriverManagement = this.sPluginPropertiesDictionary["DriverManagementJson"];
                hpSettings.BaselineDriverManagement = bdmSettings;
                hpSettings.UserAccount = uas;

                string jsonHP = JsonConvert.SerializeObject(hpSettings);
                IResultObject resultObject = this.getPackageObjectFromPackageID(this.PluginID);
                // The object is reloaded before ISVString is set, and Put writes the change back
                // to the provider.
                resultObject.Get();
                resultObject["ISVString"].StringValue = jsonHP;
                resultObject.Put();

                log.Info("Successfully saved the Task Sequence: {0}", this.sPluginName);
            }
            catch (Exception ex)
            {
                log.Error("Unable to save the task Seqeuence package.");
                return MIKResult.TASK_CREATION_FAILED;
            }
            return MIKResult.MIK_OK;
        }

        /// <summary>
        /// Needs PluginID from CreateTSPackage or from the caller; without it, returns BAD_SITE. It
        /// deserializes ISVString and puts each value back under the key CreateTSPackage read it
        /// from. Any failure, such as missing JSON or a null UserAccount, returns
        /// TASK_UPDATE_FAILED.
        /// </summary>
        public override MIKResult TSRetrieveSettings(FeatureType featureType, object pluginName, out Dictionary<string, object> pluginDictionary)
        {
            pluginDictionary = new Dictionary<string, object>();
            if (string.IsNullOrEmpty(this.PluginID))
                return MIKResult.BAD_SITE;

            try
            {
                IResultObject resultObj = this.getPackageObjectFromPackageID(this.PluginID);
                resultObj.Get();
                string result = resultObj["ISVString"].StringValue;
                ImageAssistantSettings hpSettings = JsonConvert.DeserializeObject<ImageAssistantSettings>(result);
                pluginDictionary["DriverManagementJson"] = hpSettings.AutomatedDriverManagement;
                pluginDictionary["BaselineDriverConfiguration"] = hpSettings.BaselineDriverManagement;
                // The password is not stored in the JSON, so an empty value is always handed back.
                pluginDictionary["UserPassword"] = string.Empty;

                pluginDictionary["UserAccount"] = hpSettings.UserAccount.UserName;
                log.Info("Successfully retrieved the data of {0}", (dynamic)pluginName);
                resultObj.Dispose();
            }
            catch (Exception ex)
            {
                log.Error("Unable to retrieve data.");
                return MIKResult.TASK_UPDATE_FAILED;
            }

            return MIKResult.MIK_OK;
        }

        /// <summary>
        /// Saves tsObject into the given package with the SetSequence method. It checks that the
        /// saved package is the one this plugin owns, then rewrites ISVString the same way
        /// CreateTSPackage does.
        /// </summary>
        public override MIKResult ModifyTSPackage(IResultObject taskSequencePackage)
        {
            if (taskSequencePackage == null)
                return MIKResult.TASK_NOT_FOUND;
            {
                Dictionary<string, object> calledTSDict = new Dictionary<string, object>();
                calledTSDict.Add("TaskSequence", this.tsObject);
                calledTSDict.Add("TaskSequencePackage", taskSequencePackage);

                IResultObject calledTSResult = connection.ExecuteMethod("SMS_TaskSequencePackage", "SetSequence", calledTSDict);

                // The result is an object path such as
                // SMS_TaskSequencePackage.PackageID="ABC00012". Splitting on '=' gives "ABC00012"
                // with its quotes, and splitting that on '"' yields ["", ABC00012, ""], so index 1
                // is the bare ID.
                string path = calledTSResult["SavedTaskSequencePackagePath"].StringValue;
                var parts = path.Split(new[] { '=' }); var value = parts[1].Split(new[] { '"' })[1];

                // If the saved ID is not PluginID, the package just written is deleted and
                // TASK_NOT_FOUND is returned, before any settings are touched.
                if (!string.Equals(value, this.PluginID))
                {
                    QueryHelper.DeleteSingleTaskSequence(mikSCCM, value);
                    return MIKResult.TASK_NOT_FOUND;
                }

                BaselineDriverManagementSetting bdmSettings = new BaselineDriverManagementSetting();
                if (this.sPluginPropertiesDictionary.ContainsKey("BaselineDriverConfiguration"))
                {
                    bdmSettings = this.sPluginPropertiesDictionary["BaselineDriverConfiguration"];
                }

                UserAccountSettings uas = new UserAccountSettings();
                if (this.sPluginPropertiesDictionary.ContainsKey("UserAccount"))
                {
                    uas.UserName = this.sPluginPropertiesDictionary["UserAccount"];
                }
                if (this.sPluginPropertiesDictionary.ContainsKey("UserPassword"))
                {
                    // As in CreateTSPackage, the password is not written into the ISV string
                    // stored on the package.
                    uas.UserPassword = string.Empty;
                }

                ImageAssistantSettings hpSettings = new ImageAssistantSettings();
                // As in CreateTSPackage, this key must be present. Here no try block surrounds the
                // lookup, so a missing key throws out of the method.
                hpSettings.AutomatedDriverManagement = this.sPluginPropertiesDictionary["DriverManagementJson"];
                hpSettings.BaselineDriverManagement = bdmSettings;
                hpSettings.UserAccount = uas;

                string jsonSettings = JsonConvert.SerializeObject(hpSettings);
                taskSequencePackage.Get();
                taskSequencePackage["ISVString"].StringValue = jsonSettings;
                log.Info("Successfully modified the Task Sequence: {0}", sPluginName);
                taskSequencePackage.Put();
                
            }
            return MIKResult.MIK_OK;
        }

        /// <summary>
        /// Appends four steps to tsObject in execution order: copy the package from the site share,
        /// run the tool, delete the working folder, and delete the download folder under a
        /// condition. Every step gets run-as fields only when both credentials are non-empty.
        /// Returns false and logs on any exception; steps added before the exception stay in local
        /// lists, because Steps is written only at the end.
        /// </summary>
        private bool generateTaskSequenceSteps(Dictionary<string, dynamic> pluginPropertiesDictionary, string stepName, string stepDescription)
        {
            try
            {
                if (pluginPropertiesDictionary.ContainsKey("UserAccount"))
                {
                    // The properties overwrite the field defaults here, so later helpers such as
                    // generateCommandLineStep see the same account.
                    USERACCOUNT = pluginPropertiesDictionary["UserAccount"];
                }
                if (pluginPropertiesDictionary.ContainsKey("UserPassword"))
                {
                    USERPWD = pluginPropertiesDictionary["UserPassword"];
                }

                #region Copy Package to Local System
                
                // For example, server SRV01 and site ABC give a source of
                // \\SRV01\SMS_ABC\...\sp91856. The xcopy switches copy subfolders including empty
                // ones (/E), hidden files (/H), attributes (/K), ownership and audit data (/O /X),
                // overwrite without prompting (/Y), and treat the target as a folder (/I).
                string downloadCommandLine = string.Format(@"cmd.exe /c  xcopy \\{0}\SMS_{1}\IXVEVO\MIK\sp91856 C:\SWSetup\sp91856 /O /X /E /H /K /Y /I", mikSCCM.GetSiteServerName(), mikSCCM.GetSiteServerCode());


                // Downloads the IXVEVO Image Assisatnt package from SCCM Server.
                RunCommandLineAction ra = new RunCommandLineAction(this.connection, "Download GALRIREX Package", "Downloads GALRIREX from server.", downloadCommandLine);
                ra.GetCommandLineStep();
                IResultObject raResult = ra.SetCommandLineStep();
                if (!string.IsNullOrEmpty(USERACCOUNT) && !string.IsNullOrEmpty(USERPWD))
                {
                    raResult["RunAsUser"].BooleanValue = true;
                    raResult["UserName"].StringValue = USERACCOUNT;
                    raResult["UserPassword"].StringValue = USERPWD;
                }
                #endregion

                #region Run GALRIREX Command
                IResultObject galrirexResult = null;

                // SET_STANDARD_TITLE is the name generateGALRIREXCommadLine returns when machines
                // were selected. That case builds a group with one conditioned step per machine
                // instead of a single command.
                if(string.Equals(stepName, SET_STANDARD_TITLE))
                {
                    if (pluginPropertiesDictionary.ContainsKey("BaselineDriverConfiguration"))
                    {
                        BaselineDriverManagementSetting bdmSettings = new BaselineDriverManagementSetting();
                        bdmSettings = pluginPropertiesDictionary["BaselineDriverConfiguration"];
                        // Uses bdcCommandLineList, which generateGALRIREXCommadLine filled from
                        // the same SelectedMachines in the same order.
                        generateSetStandardConfigurationSteps(bdmSettings.SelectedMachines, out galrirexResult);
                    }
                }
                else
                {
                    RunCommandLineAction galrirexCommand = new RunCommandLineAction(this.connection, stepName, stepDescription, this.galrirexCommandLine);
                    galrirexCommand.GetCommandLineStep();
                    galrirexResult = galrirexCommand.SetCommandLineStep();
                    // The tool is run from the folder the download step copied it into.
                    galrirexResult["WorkingDirectory"].StringValue = @WORKING_DIR;
                    if (!string.IsNullOrEmpty(USERACCOUNT) && !string.IsNullOrEmpty(USERPWD))
                    {
                        galrirexResult["RunAsUser"].BooleanValue = true;
                        galrirexResult["UserName"].StringValue = USERACCOUNT;
                        galrirexResult["UserPassword"].StringValue = USERPWD;
                    }
                }
                
                #endregion

                #region Step to Clean up GALRIREX Package

                // Command to clean extracted GALRIREX 
                string removeCommandLine = string.Format(@"cmd.exe /c rmdir {0} /s /q", WORKING_DIR);

                // Creates the Task Sequence Step
                RunCommandLineAction removeHP = new RunCommandLineAction(this.connection, "Remove GALRIREX Package", "Cleans GALRIREX junk", removeCommandLine);
                removeHP.GetCommandLineStep();
                IResultObject removeResult = removeHP.SetCommandLineStep();
                if (!string.IsNullOrEmpty(USERACCOUNT) && !string.IsNullOrEmpty(USERPWD))
                {
                    removeResult["RunAsUser"].BooleanValue = true;
                    removeResult["UserName"].StringValue = USERACCOUNT;
                    removeResult["UserPassword"].StringValue = USERPWD;
                }
                #endregion

                #region Clean GALRIREX Junks
                // The condition pairs the download folder with the UTC time at which the sequence
                // is generated, compared with the Greater operator.
                DateTime currentDate = DateTime.UtcNow;
                // Condition Folder.
                TaskSequenceFolderConditionExpression tsFolder = new TaskSequenceFolderConditionExpression(connection, currentDate, ConditionOperators.Greater, @softPaqDownloadFolder);
                tsFolder.GetFolderConditionExpression();

                TaskSequenceCondition tsCondition = new TaskSequenceCondition(connection);
                tsCondition.AddExpression(tsFolder.SetFolderConditionExpression());
                tsCondition.GetConditions();

                string hpRemoveJunkCommandLine = string.Format(@"cmd.exe /c rmdir {0} /s /q", softPaqDownloadFolder);

                // Creates Command line step for cleanup process.
                RunCommandLineAction removeJunks = new RunCommandLineAction(this.connection, "Remove Junks", "Cleans GALRIREX junk", hpRemoveJunkCommandLine);
                // The condition is attached before the step object is built, the same order
                // generateCommandLineStep uses.
                removeJunks.Conditions = tsCondition.SetConditions();
                removeJunks.GetCommandLineStep();

                IResultObject removeJunkResult = removeJunks.SetCommandLineStep();
                if (!string.IsNullOrEmpty(USERACCOUNT) && !string.IsNullOrEmpty(USERPWD))
                {
                    removeJunkResult["RunAsUser"].BooleanValue = true;
                    removeJunkResult["UserName"].StringValue = USERACCOUNT;
                    removeJunkResult["UserPassword"].StringValue = USERPWD;
                }

                #endregion

                // The existing Steps array is read, extended and written back, so these four steps
                // follow any steps already in tsObject, in the order added.
                List<IResultObject> groupSteps = this.tsObject.GetArrayItems("Steps");
                groupSteps.Add(raResult);
                groupSteps.Add(galrirexResult);
                groupSteps.Add(removeResult);
                groupSteps.Add(removeJunkResult);

                this.tsObject.SetArrayItems("Steps", groupSteps);

            }
            catch (Exception ex)
            {
                log.Error(ex.Message, "generateTaskSequenceSteps");
                log.Error("Unable to Create Step: {0}", stepName);
                return false;
            }

            log.Info("Successfully created Step: {0}", stepName);

            return true;
        }

        /// <summary>
        /// Defaults to the automated title and description. A BaselineDriverConfiguration with at
        /// least one selected machine switches to the per-machine path, and that path's result is
        /// returned. Otherwise the settings are turned into switches on galrirexCommandLine.
        /// </summary>
        private bool generateGALRIREXCommadLine(Dictionary<string, dynamic> pluginPropertiesDictionary, out string stepName, out string stepDescription)
        {
            stepName = AUTOMATED_UPDATES_MANAGEMENT_TITLE;
            stepDescription = AUTOMATED_UPDATES_MANAGEMENT_DESCRIPTION;
            List<string> spList = new List<string>();
            List<MachineDetails> recommendationList = new List<MachineDetails>();
            if (pluginPropertiesDictionary.ContainsKey("BaselineDriverConfiguration"))
            {
                baselineDriverManagement = pluginPropertiesDictionary["BaselineDriverConfiguration"];
            }

            if (baselineDriverManagement != null && baselineDriverManagement.SelectedMachines.Count > 0)
            {
                recommendationList = baselineDriverManagement.SelectedMachines;
                stepName = SET_STANDARD_TITLE;
                stepDescription = SET_STANDARD_DESCRIPTION;
                // The out argument is the bdcCommandLineList field itself, so the list is stored
                // on the instance for generateSetStandardConfigurationSteps.
                return generateBaselineDriverConfigurationCommandLines(recommendationList, out bdcCommandLineList);
            }
            else
            {
                // For example, Operation=Analyze, Category=Drivers and Silent with an empty value
                // append " /Operation:Analyze /Category:Drivers /Silent" to the base command.
                NameValueCollection autoDriverSettings = getAutomatedDriverManagementSettings(pluginPropertiesDictionary["DriverManagementJson"]);
                if (autoDriverSettings.Keys.Count == 0)
                    return false;

                // NameValueCollection joins repeated keys with commas, so two Category entries
                // become /Category:Drivers,Firmware. Keys keep the order they were first added.
                // Each call appends to galrirexCommandLine, so a second call on one instance repeats
                // every switch.
                foreach (string key in autoDriverSettings.Keys)
                {

                    if (string.IsNullOrEmpty(autoDriverSettings[key]))
                    {
                        string appendCL = @" /" + key;
                        this.galrirexCommandLine += appendCL;

                    }
                    else
                    {
                        string appendCL = @" /" + key + ":" + autoDriverSettings[key];
                        this.galrirexCommandLine += appendCL;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Writes one SoftPaq ID per line to a file on the site server share and returns the file's
        /// UNC path. It returns null and writes nothing when the list is null or empty. An empty
        /// machine name gives RecommendedSoftPaq.txt; otherwise the name is the machine name with
        /// spaces removed.
        /// </summary>
        private string createSPListFile(List<string> softpaqList, string machineName = "")
        {
            string spFileName = null;
            machineName = (machineName != string.Empty) ? machineName.Replace(" ", string.Empty) : string.Empty;
            // Strips characters that cmd.exe treats as special, because the file path ends up
            // inside a command line. For example, "Elite Book 840 & G5" becomes "EliteBook840G5".
            machineName = new string(machineName.Where(c => "&|<>^\"%".IndexOf(c) < 0).ToArray());

            softpaqListFilePath = @"\\" + SiteServerName + @"\SMS_" + SiteCode + @"\IXVEVO\MIK\BaselineDriverConfiguration\";
            // The share folder is created on first use, so the caller needs write access to the
            // site server share.
            if (!Directory.Exists(softpaqListFilePath))
            {
                Directory.CreateDirectory(softpaqListFilePath);
            }

            if (softpaqList != null && softpaqList.Count > 0)
            {
                string fileName = (machineName == string.Empty) ? "RecommendedSoftPaq.txt" : machineName + ".txt";
                spFileName = softpaqListFilePath + fileName;
                // Existing list files are never overwritten. A name taken once gives Name(2).txt.
                // GetFiles with the plain file name as its pattern matches only that exact file,
                // so the number is then raised until a name not yet taken is found.
                if (!File.Exists(spFileName))
                {
                    File.WriteAllLines(spFileName, softpaqList.ToArray());
                }
                else
                {
                    int noOfFiles = Directory.GetFiles(@softpaqListFilePath, fileName).Count();
                    string onlyFileName = Path.GetFileNameWithoutExtension(spFileName);
                    do
                    {
                        fileName = string.Format("{0}({1}).txt", onlyFileName, ++noOfFiles);
                        spFileName = softpaqListFilePath + fileName;
                    } while (File.Exists(spFileName));
                    File.WriteAllLines(spFileName, softpaqList.ToArray());
                }

            }
            return spFileName;
        }

        /// <summary>
        /// Maps the settings object to tool switches in the order they are added, which is also
        /// their order on the command line. Operation=Analyze always comes first, and
        /// SoftpaqDownloadFolder, Silent and ReportFolder always come last. Each flag counts only
        /// when it equals "Enabled" exactly (ordinal, case-sensitive).
        /// </summary>
        private NameValueCollection getAutomatedDriverManagementSettings(AutomatedDriverManagementSetting admSettings)
        {
            NameValueCollection admCollection = new NameValueCollection();

            // Mandatory Operation Name and Value for GALRIREX Install.
            admCollection.Add("Operation", "Analyze");

            // When all four categories are enabled, the single value All replaces the list.
            // Otherwise one Category entry is added per enabled category in the order BIOS,
            // Drivers, Firmware, Software. For example, BIOS and Driver give
            // /Category:BIOS,Drivers. With none enabled, no Category switch is added.
            if (isAllCategoriesEnabled(admSettings.Categories.Driver, admSettings.Categories.Firmware, admSettings.Categories.Software, admSettings.Categories.BIOS))
            {
                admCollection.Add("Category", "All");
            }
            else
            {
                if (string.Equals(admSettings.Categories.BIOS, "Enabled"))
                {
                    admCollection.Add("Category", "BIOS");
                }

                if (string.Equals(admSettings.Categories.Driver, "Enabled"))
                {
                    admCollection.Add("Category", "Drivers");
                }

                if (string.Equals(admSettings.Categories.Firmware, "Enabled"))
                {
                    admCollection.Add("Category", "Firmware");
                }

                if (string.Equals(admSettings.Categories.Software, "Enabled"))
                {
                    admCollection.Add("Category", "Software");
                }
            }

            // Any one enabled SoftPaq type adds Selection=All; the individual types are not passed
            // on.
            if (string.Equals(admSettings.SoftpaqType.Critical, "Enabled") || string.Equals(admSettings.SoftpaqType.Routine, "Enabled") || string.Equals(admSettings.SoftpaqType.Recommend, "Enabled"))
            {
                admCollection.Add("Selection", "All");
            }

            if (string.Equals(admSettings.Action.UpdatesOnlyInstalled, "Enabled") || string.Equals(admSettings.Action.UpdateExistingMachine, "Enabled"))
            {
                admCollection.Add("Action", "Install");
            }

            // ResultFilePath and Debug exclude each other. A value of "" makes the caller append a
            // bare switch such as " /Debug".
            if (string.Equals(admSettings.Compliance.Measure, "Enabled"))
            {
                admCollection.Add("ResultFilePath", COMPLIANCE_PATH);
            }
            else
                admCollection.Add("Debug", "");

            admCollection.Add("SoftpaqDownloadFolder", softPaqDownloadFolder);

            admCollection.Add("Silent", "");

            admCollection.Add("ReportFolder", RECOMMENDATION_PATH);

            return admCollection;
        }

        /// <summary>
        /// True only when all four values equal "Enabled" exactly. A null or differently cased
        /// value counts as not enabled.
        /// </summary>
        private bool isAllCategoriesEnabled(string driver, string firmware, string software, string bIOS)
        {
            List<string> categoryList = new List<string>();
            categoryList.Add(driver);
            categoryList.Add(firmware);
            categoryList.Add(software);
            categoryList.Add(bIOS);
            if (categoryList.TrueForAll(category => string.Equals(category, "Enabled")))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a group of three steps: run the tool with /Action:List and /AutoReport, copy the
        /// report folder to COMPLIANCE_PATH, then delete the report folder. The copy and delete
        /// steps share one condition on SoftpaqReport.csv, built with the current UTC time and the
        /// Greater operator. The group object is returned through complianceStepObj.
        /// </summary>
        private void generateComplianceMeasureStep(out IResultObject complianceStepObj)
        {
            complianceStepObj = null;
            string stepName = "Generates Compliance Report";
            string stepDescription = "Creates Softpaq installation status SoftpaqReport.csv file.";
            string complianceStepCommand = @"cmd.exe /c start /wait C:\SWSetup\sp91856\HPImageAssistant.exe /Operation:Analyze /Action:List /Silent /Debug /AutoReport";

            // Creates the compliance measure command line step which generates the compliance report.
            RunCommandLineAction rcl = new RunCommandLineAction(this.connection, stepName, stepDescription, complianceStepCommand);
            rcl.GetCommandLineStep();
            IResultObject complianceStep = rcl.SetCommandLineStep();

            if (!string.IsNullOrEmpty(USERACCOUNT) && !string.IsNullOrEmpty(USERPWD))
            {
                complianceStep["RunAsUser"].BooleanValue = true;
                complianceStep["UserName"].StringValue = USERACCOUNT;
                complianceStep["UserPassword"].StringValue = USERPWD;
            }

            string saveStepName = "Saves the Compliance Report";
            string saveStepDescription = "Saves the Report in GALRIREX_Analysis Directory.";
            // DEFAULT_REPORT_PATH already carries quotes, so the path with spaces stays one xcopy
            // argument.
            string saveResultCommand = string.Format(@"cmd.exe /c  xcopy {0} {1} /O /X /E /H /K /Y /I", DEFAULT_REPORT_PATH, COMPLIANCE_PATH);

            // Creates a file properties step to check whether the compliance report was 
            TaskSequenceFileProperties fileProperties = new TaskSequenceFileProperties(this.connection, @"C:\ProgramData\IXVEVO\IXVEVO Image Assistant\SoftpaqReport.csv", null, null, DateTime.UtcNow, ConditionOperators.Greater);
            fileProperties.GetFileProperties();

            // Defines the condition for selected step.
            TaskSequenceCondition taskCondition = new TaskSequenceCondition(this.connection);
            taskCondition.AddExpression(fileProperties.SetFileProperties());
            taskCondition.GetConditions();
            IResultObject conditionResult = taskCondition.SetConditions();

            RunCommandLineAction saveComplianceReport = new RunCommandLineAction(this.connection, saveStepName, saveStepDescription, saveResultCommand);
            // The same condition object is attached to this step and to the delete step below.
            saveComplianceReport.Conditions = conditionResult;
            saveComplianceReport.GetCommandLineStep();
            IResultObject SaveComplianceReportResult = saveComplianceReport.SetCommandLineStep();

            if (!string.IsNullOrEmpty(USERACCOUNT) && !string.IsNullOrEmpty(USERPWD))
            {
                SaveComplianceReportResult["RunAsUser"].BooleanValue = true;
                SaveComplianceReportResult["UserName"].StringValue = USERACCOUNT;
                SaveComplianceReportResult["UserPassword"].StringValue = USERPWD;
            }

            string cleanStepName = "Clean the Compliance Report";
            string cleanStepDescription = "Saves the Report in GALRIREX_Analysis Directory.";
            string cleanResultCommand = string.Format(@"cmd.exe /c rmdir {0} /s /q", DEFAULT_REPORT_PATH);

            RunCommandLineAction removeComplianceReport = new RunCommandLineAction(this.connection, cleanStepName, cleanStepDescription, cleanResultCommand);
            removeComplianceReport.Conditions = conditionResult;
            removeComplianceReport.GetCommandLineStep();
            IResultObject removeComplianceReportResult = removeComplianceReport.SetCommandLineStep();

            if (!string.IsNullOrEmpty(USERACCOUNT) && !string.IsNullOrEmpty(USERPWD))
            {
                removeComplianceReportResult["RunAsUser"].BooleanValue = true;
                removeComplianceReportResult["UserName"].StringValue = USERACCOUNT;
                removeComplianceReportResult["UserPassword"].StringValue = USERPWD;
            }

            // Add commandLines to List
            List<IResultObject> commandLines = new List<IResultObject>();
            commandLines.Add(complianceStep);
            commandLines.Add(SaveComplianceReportResult);
            commandLines.Add(removeComplianceReportResult);

            // The local names are reused here for the group's own name and description.
            stepName = "Compliance Measure Step";
            stepDescription = "Provides a detailed report on the status of softpaqs.";

            // Create Task Sequence Group Task.
            TaskSequenceGroup tsGroup = new TaskSequenceGroup(this.connection, stepName, stepDescription, commandLines);

            complianceStepObj = tsGroup.CreateGroupStep();
        }

        /// <summary>
        /// Keeps only entries whose first two characters are "SP" (case-sensitive) and removes
        /// every "SP" in them. For example, SP12345 becomes 12345, and sp12345 is dropped. An entry
        /// shorter than two characters makes Substring throw;
        /// generateBaselineDriverConfigurationCommandLines catches that and returns false.
        /// </summary>
        private List<string> formatSoftpaqNames(List<string> spList)
        {
            List<string> softpaqList = new List<string>();
            foreach (string softpaq in spList)
            {
                if (softpaq.Substring(0, 2).Equals("SP"))
                {
                    softpaqList.Add(softpaq.Replace("SP", string.Empty));
                }
            }

            return softpaqList;
        }

        /**
         * Generates mutilple steps in Task Sequence based on the selected machine.
         **/
        private void generateSetStandardConfigurationSteps(List<MachineDetails> recommendationList, out IResultObject sscObject)
        {
            sscObject = null;
            if (recommendationList != null && recommendationList.Count > 0)
            {
                List<IResultObject> groupStepsList = new List<IResultObject>();
                int commandLineIndex = -1;
                foreach (MachineDetails machine in recommendationList)
                {
                    if (string.IsNullOrEmpty(machine.MachineID))
                    {
                        continue;
                    }
                    // The index rises before the SoftPaq count check, because the list builder
                    // adds a command line even for a machine with no SoftPaqs. For example, A (ID,
                    // 0 SoftPaqs) then B (ID, 3 SoftPaqs): A is skipped at index 0, and B uses
                    // entry 1.
                    commandLineIndex++;
                    string stepName = string.Format("{0} Custom Configuration", machine.MachineName);
                    string stepDescription = string.Format("This will set the standard confiuration for {0}", machine.MachineName);
                    if (machine.SelectedSoftPaqs.Count == 0)
                    {
                        continue;
                    }
                    else
                    {
                        // The step runs only on devices whose baseboard Product equals this
                        // MachineID.
                        IResultObject wmiQueryObject = this.generateWMIQueryCondition(machine.MachineID);
                        // The command line is picked by counting only machines with a MachineID,
                        // the same machines the list builder keeps, so each index lines up with
                        // that machine's entry in bdcCommandLineList.
                        IResultObject genericStepObject = this.generateCommandLineStep(stepName, stepDescription, wmiQueryObject, bdcCommandLineList.ElementAt(commandLineIndex));
                        groupStepsList.Add(genericStepObject);
                    }
                }
                sscObject = this.createGroupObject(groupStepsList);
            }
        }
        /// <summary>
        /// Wraps the per-machine steps in one group under the Set Standard title and description,
        /// and returns the group step.
        /// </summary>
        private IResultObject createGroupObject(List<IResultObject> groupStepsList)
        {
            // Create a group of the command line steps based on the condition
            TaskSequenceGroup tsGroup = new TaskSequenceGroup(this.connection, SET_STANDARD_TITLE, SET_STANDARD_DESCRIPTION, groupStepsList);
            return tsGroup.CreateGroupStep();
        }

        /// <summary>
        /// Builds a run-command step with the given condition, the working folder and the run-as
        /// fields when both credentials are set. It logs and returns null on any exception.
        /// </summary>
        private IResultObject generateCommandLineStep(string stepName, string stepDescription, IResultObject conditionObject, string commandLine)
        {
            try
            {
                RunCommandLineAction rcl = new RunCommandLineAction(this.connection, stepName, stepDescription, commandLine);
                rcl.Conditions = conditionObject;
                rcl.GetCommandLineStep();
                IResultObject genericStepObject = rcl.SetCommandLineStep();
                genericStepObject["WorkingDirectory"].StringValue = @WORKING_DIR;
                if (!string.IsNullOrEmpty(USERACCOUNT) && !string.IsNullOrEmpty(USERPWD))
                {
                    genericStepObject["RunAsUser"].BooleanValue = true;
                    genericStepObject["UserName"].StringValue = USERACCOUNT;
                    genericStepObject["UserPassword"].StringValue = USERPWD;
                }

                return genericStepObject;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, "generateCommandLineStep");
                return null;
            }
        }

        /// <summary>
        /// Escapes the ID for a single-quoted WQL string literal. Backslashes are doubled first, so
        /// the backslash added before each quote is not doubled again: A\B'C becomes A\\B\'C. A
        /// null ID becomes an empty string.
        /// </summary>
        private IResultObject generateWMIQueryCondition(string machineID)
        {
            // Creates a WMI Query Expression.
            string safeMachineID = (machineID ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            string wmiQuery = string.Format("SELECT Product FROM Win32_BaseBoard WHERE Product = '{0}'", safeMachineID);
            TaskSequenceWMIQueryExpression wmiExp = new TaskSequenceWMIQueryExpression(this.connection, wmiQuery, @"ROOT\CIMV2");
            wmiExp.GetTaskSequenceWMIQueryExpression();

            // Defines the condition for selected step.
            TaskSequenceCondition taskCondition = new TaskSequenceCondition(this.connection);
            taskCondition.AddExpression(wmiExp.SetTaskSequenceWMIQueryExpression());
            taskCondition.GetConditions();

            return taskCondition.SetConditions();
        }

        /// <summary>
        /// Builds one install command line per machine with a MachineID, in list order, writing
        /// that machine's SoftPaq list file along the way. Machines with no SoftPaqs still get an
        /// entry, which keeps positions aligned with generateSetStandardConfigurationSteps. On any
        /// exception the list becomes null and false is returned; list files already written stay
        /// on the share.
        /// </summary>
        private bool generateBaselineDriverConfigurationCommandLines(List<MachineDetails> systemList,out List<string> bdcCommandLineList)
        {
            bdcCommandLineList = new List<string>();
            try
            {
                foreach (MachineDetails machine in systemList)
                {
                    if (string.IsNullOrEmpty(machine.MachineID))
                    {
                        continue;
                    }
                    List<string> spList = new List<string>();
                    spList = this.formatSoftpaqNames(machine.SelectedSoftPaqs);
               
                    // Create the SoftPaq List Files for each machine.
                    string commandLineSoftpaqListFile = this.createSPListFile(spList, machine.MachineName);

                    // Construct the Command line for each machine
                    string spListFile = @"/SPList:" + commandLineSoftpaqListFile;
                    // For example, list file \\SRV01\SMS_ABC\...\EliteBook840.txt gives
                    // "/SPList:\\SRV01\SMS_ABC\...\EliteBook840.txt" in the command. The download
                    // and report folders are the same fixed paths the automated path uses.
                    string cl = string.Format(@"cmd.exe /c start /wait C:\SWSetup\sp91856\HPImageAssistant.exe /Operation:Analyze /Action:Install {0} /Debug /SoftpaqDownloadFolder:{1} /Silent /ReportFolder:{2}",
                                           spListFile , softPaqDownloadFolder,RECOMMENDATION_PATH);

                    bdcCommandLineList.Add(cl);

                }
                return true;
            }
            catch (Exception ex)
            {
                bdcCommandLineList = null;
                return false;
            }
        }
    }
}
