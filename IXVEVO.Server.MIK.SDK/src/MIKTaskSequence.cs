using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Collections.ObjectModel;
using System.Text;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;


namespace IXVEVO.Server.MIK.SDK
{
    public class MIKTaskSequence
    {
        static ILogger log;
        ConnectionManagerBase connection;
        IResultObject taskSequence;

        MIKCore mikCore;
        string recipeDownloadPath = @"\SMS_SITE\Recipe";

        /// <summary>
        /// Task Squence action classes
        /// </summary>
        Dictionary<string, string> taskSequenceActionClass = new Dictionary<string, string> {
                    {"New Group","SMS_TaskSequence_Group"},
                    {"Run Command Line","SMS_TaskSequence_RunCommandLineAction"},
                    {"Join Domain Or Workgroup","SMS_TaskSequence_JoinDomainWorkgroupAction"},
                    {"Connect To Network Folder","SMS_TaskSequence_ConnectNetworkFolderAction"},
                    {"Restart Computer","SMS_TaskSequence_RebootAction"},
                    {"Set TaskSequence Variable","SMS_TaskSequence_SetVariableAction"},
                    {"Install Application","SMS_TaskSequence_InstallApplicationAction"},
                    {"Install Package","SMS_TaskSequence_InstallSoftwareAction"},
                    {"Install Software Updates","SMS_TaskSequence_InstallUpdateAction"},
                    {"Format And Partition Disk","SMS_TaskSequence_PartitionDiskAction"},
                    {"Convert Disk To Dynamic","SMS_TaskSequence_ConvertDiskAction"},
                    {"Enable BitLocker","SMS_TaskSequence_EnableBitLockerAction"},
                    {"Disable BitLocker","SMS_TaskSequence_DisableBitLockerAction"},
                    {"PreProvision BitLocker","SMS_TaskSequence_OfflineEnableBitLockerAction"},
                    {"Request State Store","SMS_TaskSequence_RequestStateStoreAction"},
                    {"Capture User State","SMS_TaskSequence_CaptureUserStateAction"},
                    {"Restore User State","SMS_TaskSequence_RestoreUserStateAction"},
                    {"Release State Store","SMS_TaskSequence_ReleaseStateStoreAction"},
                    {"Apply Operating System Image","SMS_TaskSequence_ApplyOperatingSystemAction"},
                    {"Apply Data Image","SMS_TaskSequence_ApplyDataImageAction"},
                    {"Setup Windows And ConfigMgr","SMS_TaskSequence_SetupWindowsAndSMSAction"},
                    {"Install Deployment Tools","SMS_TaskSequence_InstallDeployToolsAction"},
                    {"Prepare ConfigMgr Client For Capture","SMS_TaskSequence_PrepareSMSClientAction"},
                    {"Prepare Windows For Capture","SMS_TaskSequence_PrepareOSAction"},
                    {"Capture Operating System Image","SMS_TaskSequence_CaptureSystemImageAction"},
                    {"Auto Apply Driver","SMS_TaskSequence_AutoApplyAction"},
                    {"Apply Driver Package","SMS_TaskSequence_ApplyDriverPackageAction"},
                    {"Capture Network Settings","SMS_TaskSequence_CaptureNetworkSettingsAction"},
                    {"Capture Windows Settings","SMS_TaskSequence_CaptureWindowsSettingsAction"},
                    {"Apply Windows Settings","SMS_TaskSequence_ApplyWindowsSettingsAction"},
                    {"Apply Network Settings","SMS_TaskSequence_ApplyNetworkSettingsAction"},
                    {"Run PowerShell Script","SMS_TaskSequence_RunPowerShellScriptAction"}};

        /// <summary>
        /// This constructur should be used only by this DLL internal classes
        /// </summary>
        /// <param name="connection"></param>
        public MIKTaskSequence(ConnectionManagerBase connection)
        {
            // The logger is a static field shared by all instances, and every constructor call
            // reassigns it.
            log = LogService.GetInstance();
            // With a null connection, nothing is set up apart from the logger. Later calls on this
            // instance will then fail on connection or mikCore.
            if (connection != null)
            {
                this.connection = connection;
                mikCore = MIKCore.GetInstance(connection);
            }
            else
                log.Error("Connection refrence is null in<AddPath>");
        }

        /// <summary>
        /// This method returns List of SMS_TaskSequence actions
        /// </summary>
        /// <returns>List of all TaskSequence actions</returns>
        public Array GetTaskList()
        {
            // The display names come back as an array in the dictionary's enumeration order.
            return taskSequenceActionClass.Keys.ToArray();
        }

        /// <summary>
        /// This method creates a Task Sequence object
        /// </summary>
        /// <returns>Returns Task Sequence object or null</returns>
        public IResultObject CreateTaskSequence()
        {
            try
            {
                taskSequence = connection.CreateInstance("SMS_TaskSequence");
            }
            catch (Exception)
            {
            }
            // Any failure from CreateInstance is swallowed, so this returns whatever taskSequence
            // held before the call. That is null on first use, or an older sequence if one was
            // created earlier.
            return taskSequence;
        }

        /// <summary>
        /// This method creates Task Sequence package for given Name, Description, and Category. 
        /// </summary>
        /// <param name="name">Name of Task Sequence Package</param>
        /// <param name="description">Description of Task Sequence Package</param>
        /// <param name="category">Category of Task Sequence Package</param>
        /// <param name="taskSeq">The actual "SMS_TaskSequence" object </param>
        /// <returns>Returns Package ID if successfully created. Null otherwise</returns>
        public string CreateTaskSequencePackage(string name, string description, string category, IResultObject taskSeq = null)
        {
            try
            {
                Dictionary<string, object> inParams = new Dictionary<string, object>();
                IResultObject taskSequencePackage = connection.CreateInstance("SMS_TaskSequencePackage");
                taskSequencePackage["Name"].StringValue = name;
                taskSequencePackage["Description"].StringValue = description;
                taskSequencePackage["Category"].StringValue = category;
                // When no sequence is passed in, the one held by this instance is used. If
                // CreateTaskSequence was never called or failed, that value is null.
                if (taskSeq == null)
                    inParams.Add("TaskSequence", taskSequence);
                else
                    inParams.Add("TaskSequence", taskSeq);
                inParams.Add("TaskSequencePackage", taskSequencePackage);
                // SetSequence reports the saved package as a WMI object path. The package ID is
                // taken from the text after the first '=' and between the first pair of double
                // quotes. For example, SMS_TaskSequencePackage.PackageID="ABC00012" gives
                // ABC00012. If the path has no '=' or no quotes, the indexing throws, the error is
                // logged, and null is returned.
                return (connection.ExecuteMethod("SMS_TaskSequencePackage", "SetSequence", inParams))["SavedTaskSequencePackagePath"].StringValue.Split('=')[1].Split('"')[1];
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// This method creates an advertisement for the given packageID
        /// </summary>
        /// <param name="collection">Name of the collection where this package needs to be advertised</param>
        /// <param name="existingPackageID">Task sequence package ID</param>
        /// <param name="newAdvertisementName">Advertisement Name</param>
        /// <param name="newAdvertisementComment">Advertisement description</param>
        /// <param name="newAdvertisementFlags">Dfevault value of 12189696 - Keep downloading if disconnected, Run mandatorily even if user is not logged in</param>
        /// <param name="existingProgramName">Valid or default name of the EXE file to run</param>
        /// <returns>Returns true on success, false otherwise</returns>
        public bool CreateSWDAdvertisement(string collection, string existingPackageID, string newAdvertisementName, string newAdvertisementComment, int newAdvertisementFlags = 12189696
            , string existingProgramName = "*")
        {
            try
            {
                IResultObject Query, Collection;
                Query = connection.CreateInstance("SMS_Query");
                // The collection name is escaped before it goes into the quoted WQL literal, so a
                // quote or backslash in the name cannot end the literal early.
                Query["Expression"].StringValue = string.Format("SELECT SMS_Collection.CollectionID FROM SMS_Collection WHERE Name= '{0}'", EscapeWqlValue(collection));
                // The query object is saved and read back before its expression is executed. Only
                // the expression text is used afterwards, so that is all the round trip feeds into
                // the query.
                Query.Put();
                Query.Get();
                IResultObject advQueryResult = connection.QueryProcessor.ExecuteQuery(Query["Expression"].StringValue);
                string collectionID = null;

                // If several collections share the name, the last row wins. If none match,
                // collectionID stays null and the advertisement is still saved with an empty
                // collection.
                foreach (IResultObject item in advQueryResult)
                {
                    collectionID = item["CollectionID"].StringValue;
                }

                IResultObject advertisement = connection.CreateInstance("SMS_Advertisement");
                advertisement["CollectionID"].StringValue = collectionID;
                advertisement["PackageID"].StringValue = existingPackageID;
                advertisement["ProgramName"].StringValue = existingProgramName;
                advertisement["AdvertisementName"].StringValue = newAdvertisementName;
                advertisement["Comment"].StringValue = newAdvertisementComment;
                // The default flag value of 12189696 comes from the parameter declaration. The
                // documentation above describes it as download-on-disconnect plus mandatory run
                // without a logged-on user.
                advertisement["AdvertFlags"].IntegerValue = newAdvertisementFlags;
                advertisement["PresentTimeEnabled"].BooleanValue = true;
                // PresentTimeEnabled is set, so availability starts at the local time the
                // advertisement is saved.
                advertisement["PresentTime"].DateTimeValue = DateTime.Now;
                advertisement["RemoteClientFlags"].IntegerValue = 35104;
                advertisement.Put();
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Advertisement Error" + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// This method populates assigned schedule.
        /// </summary>
        /// <param name="advertisement"></param>
        private void PopulateSchedule(IResultObject advertisement)
        {
            List<IResultObject> assignedSchedules = advertisement.GetArrayItems("AssignedSchedule");
            IResultObject scheduleStartAdvariement = null;
            // The switch value is the constant 0, so only the recurring-interval schedule is ever
            // built. The other cases are unreachable as written.
            switch (0)
            {
                case 0:
                    // Get the recurInterval Schedule Class 
                    scheduleStartAdvariement = PopulateRecurIntervalSchedlueDetails();
                    break;
                case 1:
                    // Get the recurMonthlyByDate Schedule Class
                    scheduleStartAdvariement = PopulateRecurMonthlyByDateSchedlueDetails();
                    break;
                case 2:
                    // Get the recurMonthlyByWeekday Schedule Class
                    scheduleStartAdvariement = PopulateRecurMonthlyByWeekdaySchedlueDetails();
                    break;
                case 3:
                    // Get the recurWeekly Schedule Class
                    scheduleStartAdvariement = PopulateRecurWeeklySchedlueDetails();
                    break;
            }
            // The new schedule is appended to any schedules already on the advertisement, so
            // calling this twice leaves two entries.
            assignedSchedules.Add(scheduleStartAdvariement);
            advertisement.SetArrayItems("AssignedSchedule", assignedSchedules);
        }

        /// <summary>
        /// This method retrns the IntervalSchedlue class instance
        /// </summary>
        /// <returns></returns>
        private IResultObject PopulateRecurIntervalSchedlueDetails()
        {
            IResultObject obj = connection.CreateEmbeddedObjectInstance("SMS_ST_RecurInterval");
            // This sets a one-day recurrence that starts one minute after the object is built, in
            // local time.
            obj["DaySpan"].IntegerValue = 1;
            obj["StartTime"].DateTimeValue = DateTime.Now.AddMinutes(1);
            return obj;
        }

        /// <summary>
        /// This method retrns the IRecurMonthlyByDate class instance
        /// </summary>
        /// <returns></returns>
        private IResultObject PopulateRecurMonthlyByDateSchedlueDetails()
        {
            IResultObject obj = connection.CreateEmbeddedObjectInstance("SMS_ST_RecurMonthlyByDate");
            obj["DayDuration"].IntegerValue = 1;
            obj["ForNumberOfMonths"].IntegerValue = 1;
            obj["HourDuration"].IntegerValue = 1;
            obj["IsGMT"].IntegerValue = 1;
            obj["MinuteDuration"].IntegerValue = 1;
            obj["MonthDay"].IntegerValue = 1;
            obj["StartTime"].DateTimeValue = DateTime.Now.AddMinutes(1);
            return obj;
        }

        /// <summary>
        /// This method retrns the IRecurMonthlyByWeekday class instance
        /// </summary>
        /// <returns></returns>
        private IResultObject PopulateRecurMonthlyByWeekdaySchedlueDetails()
        {
            IResultObject obj = connection.CreateEmbeddedObjectInstance("SMS_ST_RecurMonthlyByWeekday");
            obj["Day"].IntegerValue = 1;
            obj["DayDuration"].IntegerValue = 1;
            obj["ForNumberOfMonths"].IntegerValue = 1;
            obj["HourDuration"].IntegerValue = 1;
            obj["IsGMT"].IntegerValue = 1;
            obj["MinuteDuration"].IntegerValue = 1;
            obj["StartTime"].DateTimeValue = DateTime.Now.AddMinutes(1);
            obj["WeekOrder"].IntegerValue = 1;
            return obj;
        }

        /// <summary>
        /// This method retrns the IRecurWeekly class instance
        /// </summary>
        /// <returns></returns>
        private IResultObject PopulateRecurWeeklySchedlueDetails()
        {
            IResultObject obj = connection.CreateEmbeddedObjectInstance("SMS_ST_RecurWeekly");
            obj["Day"].IntegerValue = 1;
            obj["DayDuration"].IntegerValue = 1;
            obj["ForNumberOfMonths"].IntegerValue = 1;
            obj["HourDuration"].IntegerValue = 1;
            obj["IsGMT"].IntegerValue = 1;
            obj["MinuteDuration"].IntegerValue = 1;
            obj["StartTime"].DateTimeValue = DateTime.Now.AddMinutes(1);
            return obj;
        }

        /// <summary>
        /// This method distributes Taskequence package to give SMS server
        /// </summary>
        /// <param name="dpName">SMS server name to where Task sequence package needs to be distributed.</param>
        /// <param name="taskSequencepackageID">Task sequence package ID that needs to be destributed</param>
        /// <returns>Returns true if successfully distirbuted. False otherwise.</returns>
        public bool DistributeTaskSequencePackage(string dpName, string taskSequencepackageID)
        {
            // Each reference package of the task sequence is distributed separately. A sequence
            // with no references returns false without touching any distribution point.
            string queryStr = string.Format("SELECT * FROM SMS_TaskSequencePackageReference WHERE PackageID='{0}'", EscapeWqlValue(taskSequencepackageID));
            IResultObject results = mikCore.mikSCCM.RunQuery(queryStr);
            int count = 0;
            foreach (IResultObject item in results)
            {
                string refPkgID = item["RefPackageID"].StringValue;
                try
                {
                    IResultObject distrPointObj = connection.CreateInstance("SMS_DistributionPoint");
                    distrPointObj["PackageID"].StringValue = refPkgID;
                    // The result of this call is not used anywhere in the method.
                    MIKCore ms = MIKCore.GetInstance(null);

                    string queryExprStr = "SELECT * FROM SMS_SystemResourceList WHERE RoleName='SMS Distribution Point' AND ServerName='" + EscapeWqlValue(dpName) + "'";
                    IResultObject queryResults = connection.QueryProcessor.ExecuteQuery(queryExprStr);
                    // If several rows match the server name, the last one supplies the NAL path
                    // and site code. If none match, the distribution point object is saved with
                    // those fields unset.
                    foreach (IResultObject dpInfo in queryResults)
                    {
                        distrPointObj["ServerNALPath"].StringValue = dpInfo["NALPath"].StringValue;
                        distrPointObj["SiteCode"].StringValue = dpInfo["SiteCode"].StringValue;
                    }

                    distrPointObj.Put();
                    log.Info("Assigned package: " + distrPointObj["PackageID"].StringValue);
                    count++;
                }
                catch (SmsException smsEx)
                {
                    log.Error("Failed to create package. Error: " + smsEx.Message);
                    // A failure on any reference resets the count. The method therefore reports
                    // true only if at least one reference succeeded after the last failure. Only
                    // SmsException is caught here, so other exceptions propagate to the caller.
                    count = 0;
                }
            }
            if (count > 0)
                return true;
            return false;
        }

        /// <summary>
        /// This method retrieves all of the task sequence packages
        /// </summary>
        /// <returns>List of taks sequence packages</returns>
        public List<IResultObject> GetAllTaskSequencePackages()
        {
            // Every row of the query result is copied into a list, so callers can enumerate it
            // more than once and count it.
            List<IResultObject> lstPackages = new List<IResultObject>();
            string queryStr = "SELECT * FROM SMS_TaskSequencePackage";
            IResultObject results = mikCore.mikSCCM.RunQuery(queryStr);
            foreach (IResultObject item in results)
            {
                lstPackages.Add(item);
            }
            return lstPackages;
        }

        /// <summary>
        /// This method creates RunBCU All-in-One task sequence step.
        /// </summary>
        /// <param name="name">Name of the Task Sequence step</param>
        /// <param name="description">Description of the Task Sequence step</param>
        /// <param name="biosPassword">BIOS Password</param>
        /// <param name="propertyName">Property name to change. eg, StepSNADominoSize</param>
        /// <param name="PropertyValue">The value to be set for the property</param>
        /// <param name="conditions">Step conditions if any</param>
        /// <param name="stepEnabled">Default should be true</param>
        /// <returns>The Task Sequence RCL steps object</returns>
        [Obsolete("This method is depricated. Use the BIOSConfigUtilityAction.CreateBIOSConfigUtilityAction() to create BCU related steps.", false)]
        public IResultObject CreateRunBCUStep(string name, string description, string biosPassword, string propertyName, string PropertyValue,
            IResultObject conditions = null, bool stepEnabled = true)
        {
            try
            {
                string SERVER_NAME = mikCore.mikSCCM.GetSiteServerName();
                string @namespace = @"root\IXVEVO\InstrumentedServices\v1";
                string className = "HP_BIOSConfig";
                string methodName = "put";
                string source = string.Format("{0}.Scripts.Templates.TaskSequence-WMICall.ps1", typeof(MIKTaskSequence).Namespace);
                string password = null;
                string relative_path = null;
                // With no password given, password stays null and the XML is built without a
                // current password.
                if (biosPassword != null)
                {
                    mikCore.CreateBiosPassword(biosPassword, ref password);
                }
                MIKSiamXml siamObj = new MIKSiamXml();
                siamObj.CreateSiamPutXmlWithPassword(propertyName, PropertyValue, password);
                // FormatXMLString turns double quotes into single quotes. This is presumably so
                // the XML can sit inside a double-quoted string in the script template.
                string siamXmlStr = FormatXMLString(siamObj.GetXMLString());

                string fileContent = null;

                // Read the powershell script file from resources folder
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(source))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        relative_path = reader.ReadToEnd();
                    }
                }
                if (relative_path == null)
                    return null;

                // The template's placeholders are filled in this order: {0} property name, {1}
                // value, {2} XML, {3} WMI namespace, {4} class, {5} method. Literal braces in the
                // template must be doubled, or string.Format throws.
                object[] objects = new object[] { propertyName, PropertyValue, siamXmlStr, @namespace, className, methodName };
                fileContent = string.Format(relative_path, objects);

                // A fresh GUID name keeps each generated script separate. The GUID without its
                // extension is also used as the package name.
                string tmpName = Guid.NewGuid().ToString() + ".ps1";
                // The share root uses only the host part of the site server name. For example,
                // site.corp.local becomes \\site\SMS_SITE\Recipe.
                string root = @"\\" + SERVER_NAME.Split('.')[0] + recipeDownloadPath;
                if (!Directory.Exists(root))
                    Directory.CreateDirectory(root);
                string fileName = root + @"\" + tmpName;

                // if content is not empty create a file at the specified path
                if (!string.IsNullOrEmpty(fileContent))
                {
                    FileStream fs = null;
                    // Both branches end by overwriting the file with the script text. The empty
                    // FileStream step only makes sure the file exists first.
                    if (!File.Exists(fileName))
                    {
                        using (fs = new FileStream(fileName, FileMode.Create))
                        {
                            if (fs.CanWrite)
                                fs.Flush();
                        }

                        using (StreamWriter sw = new StreamWriter(fileName))
                        {
                            sw.Write(fileContent);
                        }
                    }
                    else
                    {
                        using (StreamWriter sw = new StreamWriter(fileName))
                        {
                            sw.Write(fileContent);
                        }
                    }
                }

                MIKAppManagement app = new MIKAppManagement(connection);
                // The package is built from the whole recipe folder, so it contains every script
                // already stored there, not just this one.
                IResultObject package = app.CreatePackageInternalCall(connection, tmpName.Split('.')[0], "", root);
                app.DistributePackage(mikCore.mikSCCM.GetSiteServerName(), package["PackageID"].StringValue);

                // Create a RCL step
                string command = @"Powershell.exe -ExecutionPolicy Bypass -file " + tmpName;
                RunCommandLineAction rclObj = new RunCommandLineAction(connection, name, description, command);

                // Set the task enabled flag
                rclObj.Enabled = stepEnabled;

                // Set the PackageID
                rclObj.PackageID = package["PackageID"].StringValue;

                // Set the conditions
                if (conditions != null)
                    rclObj.Conditions = conditions;

                // Create the step and return
                return CreateRunCommandLineStep(rclObj);
            }
            catch (Exception ex)
            {
                log.Error("Unable to create the Stepdue to {0}", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// This method creates RunBCU All-in-One task sequence step.
        /// </summary>
        /// <param name="currentPassword">BIOS current password</param>
        /// <param name="newPassword">BIOS new password</param>
        /// <param name="mode">Mode for this task is of type Set, Modify, or Remove</param>
        /// <param name="conditions">Step conditions if any</param>
        /// <param name="stepEnabled">Default should be true</param>
        /// <returns>The Task Sequence RCL steps object</returns>
        [Obsolete("This method is depricated.", false)]
        public IResultObject CreateBIOSPasswordStep(string currentPassword, string newPassword, string mode, IResultObject conditions = null, bool stepEnabled = true)
        {
            try
            {
                string namespaceValue = @"root\IXVEVO\InstrumentedServices\v1";
                string className = "HP_BIOSConfig";
                string methodName = "put";
                string propertyName = "_SetupPassword";
                string source = string.Format("{0}.Scripts.Templates.TaskSequence-WMICall.ps1", typeof(MIKTaskSequence).Namespace);
                string password = null;
                string newPasswordHex = null;
                string relative_path = null;
                if (currentPassword != null)
                {
                    mikCore.CreateBiosPassword(currentPassword, ref password);
                }

                if (newPassword != null)
                {
                    mikCore.CreateBiosPassword(newPassword, ref newPasswordHex);
                }

                MIKSiamXml siamObj = new MIKSiamXml();
                // Modify and Remove both send the new value together with the current password.
                // Remove is expected to pass a null new password. Set sends only the new value.
                // Any other mode leaves the XML with no put request.
                if (mode.Equals("Modify") || mode.Equals("Remove"))
                {
                    siamObj.CreateSiamPutXmlWithPassword(propertyName, newPasswordHex, password);
                }
                else if (mode.Equals("Set"))
                {
                    siamObj.CreateSiamPutXml("_SetupPassword", newPasswordHex);
                }
                string siamXmlStr = FormatXMLString(siamObj.GetXMLString());
                string fileContent = null;
                // Read the powershell script file from resources folder
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(source))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        relative_path = reader.ReadToEnd();
                    }
                }
                if (relative_path == null)
                    return null;
                // The password step reuses the same WMI-call template. {1} receives the hex form
                // of the new password rather than a property value.
                object[] objects = new object[] { propertyName, newPasswordHex, siamXmlStr, namespaceValue, className, methodName };
                string SERVER_NAME = mikCore.mikSCCM.GetSiteServerName();
                fileContent = string.Format(relative_path, objects);
                string tmpName = Guid.NewGuid().ToString() + ".ps1";
                string root = @"\\" + SERVER_NAME.Split('.')[0] + recipeDownloadPath;
                if (!Directory.Exists(root))
                    Directory.CreateDirectory(root);
                string fileName = root + @"\" + tmpName;

                // if content is not empty create a file at the specified path
                if (!string.IsNullOrEmpty(fileContent))
                {
                    FileStream fs = null;
                    if (!File.Exists(fileName))
                    {
                        using (fs = new FileStream(fileName, FileMode.Create))
                        {
                            if (fs.CanWrite)
                                fs.Flush();
                        }

                        using (StreamWriter sw = new StreamWriter(fileName))
                        {
                            sw.Write(fileContent);
                        }
                    }
                    else
                    {
                        using (StreamWriter sw = new StreamWriter(fileName))
                        {
                            sw.Write(fileContent);
                        }
                    }
                }

                MIKAppManagement app = new MIKAppManagement(connection);
                IResultObject package = app.CreatePackageInternalCall(connection, tmpName.Split('.')[0], "", root);
                app.DistributePackage(SERVER_NAME, package["PackageID"].StringValue);

                // Create a RCL step
                string varName = "IXVEVO BIOS Password Step";
                string varDesc = "IXVEVO BIOS Password Step Description";
                string command = @"Powershell.exe -ExecutionPolicy Bypass -file " + tmpName;
                // The step name and description are fixed here, so every password step gets the
                // same labels regardless of the caller.
                RunCommandLineAction rclObj = new RunCommandLineAction(connection, varName, varDesc, command);
                // Set the task enabled flag
                rclObj.Enabled = stepEnabled;

                // Set the PackageID
                rclObj.PackageID = package["PackageID"].StringValue;

                // Set the conditions
                if (conditions != null)
                    rclObj.Conditions = conditions;

                // Create the step and return
                return CreateRunCommandLineStep(rclObj);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// This method creates Task Sequence Group
        /// </summary>
        /// <param name="groupName">Name of the Task Sequence group</param>
        /// <param name="groupDescription">Description of the Task Sequnce</param>
        /// <param name="conditions">Step conditions if any</param>
        /// <param name="stepEnabled">Default should be true</param>
        /// <returns>Returns Task sequence group object type</returns>
        [Obsolete("This method is depricated. User the TaskSequenceGroup class Methods for all Task Sequence Group Steps.", false)]
        public IResultObject CreateTaskSequenceGroup(string groupName, string groupDescription, IResultObject conditions, bool stepEnabled = true)
        {
            try
            {
                IResultObject taskSequenceGroupObj = connection.CreateEmbeddedObjectInstance("SMS_TaskSequence_Group");
                taskSequenceGroupObj["Name"].StringValue = groupName;
                taskSequenceGroupObj["Description"].StringValue = groupDescription;
                // conditions is set as given, even when null. Unlike the other step builders, it
                // has no default value.
                taskSequenceGroupObj.SetSingleItem("Condition", conditions);
                taskSequenceGroupObj["ContinueOnError"].BooleanValue = false;
                taskSequenceGroupObj["Enabled"].BooleanValue = stepEnabled;
                return taskSequenceGroupObj;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// This method runs the Command line (RCL)
        /// </summary>
        /// <param name="runCommandLine">RCL class object</param>
        /// <returns>The Task Sequence RCL step object</returns>
        public IResultObject CreateRunCommandLineStep(RunCommandLineAction runCommandLine)
        {
            try
            {
                // The object's state is loaded before the step is built from it. Callers should
                // not skip this order.
                runCommandLine.GetCommandLineStep();
                return runCommandLine.SetCommandLineStep();
            }
            catch (Exception ex)
            {
                // This message says Restart even though it comes from the command-line step. The
                // text is shared with the restart method below.
                log.Error("Could not create Restart Task" + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Create recipe or task sequnce action to restart the computer
        /// </summary>
        /// <param name="restartComputerAction">Restart computer class object</param>
        /// <returns>Returns restart computer step</returns>
        public IResultObject CreateRestartComputerStep(RestartComputerAction restartComputerAction)
        {
            try
            {
                restartComputerAction.GetRestartComputerActionStep();
                return restartComputerAction.SetRestartComputerActionStep();
            }
            catch (Exception ex)
            {
                log.Error("Could not create Restart Task" + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// This method creates Join Domain Or Workgroup step
        /// </summary>
        /// <param name="stepName">Step name</param>
        /// <param name="stepDescription">Step description</param>
        /// <param name="workgroupName">Name of the workgroup</param>
        /// <param name="enableStep">Default value should be true</param>
        /// <param name="continueOnError">Default value should be false</param>
        /// <param name="timeout">Process timeout in minutes</param>
        /// <param name="supportedEnvironment">OS environment, Default should be WinPEandFullOS</param>
        /// <param name="skipReboot">Skip the reboot flag, default should be false</param>
        /// <param name="condition">Step conditions if any</param>
        /// <returns>Returns true on successful creation of this step. False otherwise</returns>
        public bool CreateJoinDomainOrWorkgroupStep(string stepName, string stepDescription, string workgroupName,
            bool enableStep = true, bool continueOnError = false, int timeout = 180, string supportedEnvironment = "WinPEandFullOS",
            bool skipReboot = false, object condition = null)
        {
            try
            {
                IResultObject joinDomainOrWorkgroup = connection.CreateEmbeddedObjectInstance("SMS_TaskSequence_JoinDomainWorkgroupAction");
                joinDomainOrWorkgroup["Name"].StringValue = stepName;
                joinDomainOrWorkgroup["Description"].StringValue = stepDescription;
                joinDomainOrWorkgroup["WorkgroupName"].StringValue = workgroupName;
                joinDomainOrWorkgroup["Enabled"].BooleanValue = enableStep;
                joinDomainOrWorkgroup["ContinueOnError"].BooleanValue = continueOnError;
                joinDomainOrWorkgroup["Timeout"].IntegerValue = timeout;
                joinDomainOrWorkgroup["SupportedEnvironment"].StringValue = supportedEnvironment;
                joinDomainOrWorkgroup["SkipReboot"].BooleanValue = skipReboot;
                // The condition is assigned as a raw object value, without being wrapped as a
                // single embedded item the way CreateTaskSequenceGroup does it.
                joinDomainOrWorkgroup["Condition"].ObjectValue = condition;

                // The step is added to the sequence held by this instance. CreateTaskSequence must
                // have succeeded first. Otherwise taskSequence is null, the exception is caught,
                // and false is returned.
                List<IResultObject> obj = taskSequence.GetArrayItems("Steps");
                obj.Add(joinDomainOrWorkgroup);
                taskSequence.SetArrayItems("Steps", obj);
            }
            catch (Exception exception)
            {

                log.Error("Could not create Join Domain Or Workgroup Exception: " + exception.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method creates Join Domain Or Workgroup step
        /// </summary>
        /// <param name="stepName">Step name</param>
        /// <param name="stepDescription">Step description</param>
        /// <param name="domainName">Name of the domain</param>
        /// <param name="domainOUName">Name of the domain OU</param>
        /// <param name="Password">Domain password (Plain text)</param>
        /// <param name="domainUserName">Domain user name</param>
        /// <param name="enableStep">Default value should be true</param>
        /// <param name="continueOnError">Default value should be false</param>
        /// <param name="timeout">Process timeout in minutes</param>
        /// <param name="supportedEnvironment">OS environment</param>
        /// <param name="skipReboot">Skip the reboot flag, default should be false</param>
        /// <param name="condition">Task sequence conditions if any</param>
        /// <returns>Returns true on successful creation of this step. False otherwise</returns>
        public bool CreateJoinDomainOrWorkgroupStep(string stepName, string stepDescription, string domainName, string domainOUName, string
            Password, string domainUserName, bool enableStep = true, bool continueOnError = false, int timeout = 120, string supportedEnvironment = "WinPEandFullOS",
            bool skipReboot = false, object condition = null)
        {
            try
            {
                IResultObject joinDomainOrWorkgroup = connection.CreateEmbeddedObjectInstance("SMS_TaskSequence_JoinDomainWorkgroupAction");
                joinDomainOrWorkgroup["Name"].StringValue = stepName;
                joinDomainOrWorkgroup["Description"].StringValue = stepDescription;
                joinDomainOrWorkgroup["DomainName"].StringValue = domainName;
                joinDomainOrWorkgroup["DomainOUName"].StringValue = domainOUName;
                // The domain password is stored on the step exactly as given, in plain text.
                joinDomainOrWorkgroup["DomainPassword"].StringValue = Password;
                joinDomainOrWorkgroup["DomainUsername"].StringValue = domainUserName;
                joinDomainOrWorkgroup["Enabled"].BooleanValue = enableStep;
                joinDomainOrWorkgroup["ContinueOnError"].BooleanValue = continueOnError;
                joinDomainOrWorkgroup["Timeout"].IntegerValue = timeout;
                joinDomainOrWorkgroup["SupportedEnvironment"].StringValue = supportedEnvironment;
                joinDomainOrWorkgroup["SkipReboot"].BooleanValue = skipReboot;
                joinDomainOrWorkgroup["Condition"].ObjectValue = condition;

                List<IResultObject> obj = taskSequence.GetArrayItems("Steps");
                obj.Add(joinDomainOrWorkgroup);
                taskSequence.SetArrayItems("Steps", obj);
            }
            catch (Exception exception)
            {

                log.Error("Could not create Join Domain Or Workgroup Exception: " + exception.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method map a network share and assign drive letter for the given path
        /// </summary>
        /// <param name="stepName">Step name</param>
        /// <param name="stepDescription">Step description</param>
        /// <param name="stepPath">Network Path</param>
        /// <param name="username"> Username for network share</param>
        /// <param name="password">Password for network share</param>
        /// <param name="driveLetter">Drive letter to assign for the network path</param>
        /// <param name="stepEnabled">Default should be true</param>
        /// <param name="continueOnError">Default should be false</param>
        /// <param name="supportedEnv">OS Environment</param>
        /// <param name="timeout">Timeout for this step</param>
        /// <param name="conditions">SMS_Conditions for this step</param>
        /// <returns>Returns true if successful creation of this step.False otherwise.</returns>
        public bool CreateConnectToNetworkFolderStep(string stepName, string stepDescription, string stepPath,
                string username, string password, string driveLetter, bool stepEnabled = true,
                bool continueOnError = false, string supportedEnv = "WinPEandFullOS", int timeout = 180, object conditions = null)
        {
            try
            {
                IResultObject connectNetworkStep = connection.CreateEmbeddedObjectInstance("SMS_TaskSequence_ConnectNetworkFolderAction");
                connectNetworkStep["Name"].StringValue = stepName;
                connectNetworkStep["Description"].StringValue = stepDescription;
                connectNetworkStep["Path"].StringValue = stepPath;
                connectNetworkStep["Username"].StringValue = username;
                connectNetworkStep["Password"].StringValue = password;
                connectNetworkStep["DriveLetter"].StringValue = driveLetter;
                connectNetworkStep["Enabled"].BooleanValue = stepEnabled;
                connectNetworkStep["ContinueOnError"].BooleanValue = continueOnError;
                connectNetworkStep["SupportedEnvironment"].StringValue = supportedEnv;
                connectNetworkStep["Timeout"].IntegerValue = timeout;
                connectNetworkStep["Condition"].ObjectValue = conditions;

                // As with the join steps, this appends to the sequence held by this instance and
                // fails with false if no sequence was created.
                List<IResultObject> obj = taskSequence.GetArrayItems("Steps");
                obj.Add(connectNetworkStep);
                taskSequence.SetArrayItems("Steps", obj);
            }
            catch (Exception exception)
            {
                // The log message names the join step even though this method creates the network
                // folder step.
                log.Error("Could not create Join Domain Or Workgroup Exception: " + exception.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method creates Set Taks Sequence Variable step. This variable can be used by the WMI condition steps
        /// </summary>
        /// <param name="setTSV">Setaks sequence variable object</param>
        /// <returns>SMS_TaskSequence_SetVariableAction class instance</returns>
        public IResultObject SetTaskSequenceVariableStep(SetTaskSequenceVariable setTSV)
        {
            try
            {
                setTSV.GetTaskSequenceVariableStep();
                // Create the step and return
                return setTSV.SetTaskSequenceVariableStep();
            }
            catch (Exception exception)
            {
                log.Error("Could not create Set Task Sequence Variable Exception: " + exception.ToString());
            }
            return null;
        }

        /// <summary>
        /// This method creates Install Package step.
        /// </summary>
        /// <param name="installPackage">Install package class instance</param>
        /// <returns>SMS_TaskSequence_InstallSoftwareAction class instance</returns>
        [Obsolete("CreateInstallPackageStep is depricated. Use InstallPackage class.", true)]
        public IResultObject CreateInstallPackageStep(InstallPackage installPackage)
        {
            try
            {
                // Set the Install Package
                installPackage.SetInstallPackage();
                return installPackage.GetInstallPackage();
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// This method creates installation steps for MSI, Script (VBS,PS,CMD/Exe) and applications
        /// </summary>
        /// <param name="installApplication">Install application class instance</param>
        /// <returns>SMS_TaskSequence_InstallApplicationAction (installed application class) class instance</returns>
        [Obsolete("CreateInstallApplicationStep() is obsolete. Use InstallApplication.CreateObject()", false)]
        public IResultObject CreateInstallApplicationStep(InstallApplication installApplication)
        {
            try
            {
                // If the deployment type matches none of the three types, no application is
                // created, but the step is still read and set.
                if (installApplication.DeployementType.Equals(InstalltionType.MsiInstaller))
                {
                    installApplication.CreateMsiApplication();
                }
                else if (installApplication.DeployementType.Equals(InstalltionType.ScriptInstaller))
                {
                    installApplication.CreateScriptApplication();
                }
                else if (installApplication.DeployementType.Equals(InstalltionType.ExeInstaller))
                {
                    installApplication.CreateExeApplication();
                }

                installApplication.GetInstalledApplication();
                // Set the install application and return
                return installApplication.SetInstallApplication();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// This is marked obsolete as an error, so calls to it do not compile. The body does
        /// nothing and returns true.
        /// </summary>
        [Obsolete("This method is depricated.", true)]
        public bool CreateInstallSoftwareUpdateStep(string packageTitle, string packageDescription, string packagePath)
        {

            return true;
        }

        /// <summary>
        /// This method formats and partition the disk
        /// </summary>
        /// <param name="partitionDisk">partition Disk class instance</param>
        /// <returns>SMS_TaskSequence_PartitionDiskAction class instance</returns>
        public IResultObject CreatePartitionProperties(PartitionDiskAction partitionDisk)
        {
            try
            {
                partitionDisk.GetPartitionDiskAction();
                return partitionDisk.SetPartitionDiskAction();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// This method crates Enebale BitLoker step
        /// </summary>
        /// <param name="enableBitlocker">Enebale Bitlocker class instance</param>
        /// <returns>SMS_TaskSequence_EnableBitLockerAction class instance</returns>
        public IResultObject CreateEnableBitlockerStep(EnableBitlocker enableBitlocker)
        {
            try
            {
                enableBitlocker.GetEnableBitlocker();
                return enableBitlocker.SetEnableBitlocker();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// This method creates Disable BitLoker step
        /// </summary>
        /// <param name="disableBitlocker">Disable Bitlocker class instance</param>
        /// <returns>SMS_TaskSequence_DisableBitLockerAction class instance</returns>
        public IResultObject CreateDisableBitlockerStep(DisableBitlocker disableBitlocker)
        {
            try
            {
                disableBitlocker.GetDisableBitlocker();
                return disableBitlocker.SetDisableBitlocker();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// This method creates Convert Domain to Dynamic step
        /// </summary>
        /// <param name="convertDiskAction">Convert Disk class instance</param>
        /// <returns>SMS_TaskSequence_ConvertDiskAction class instance</returns>
        public IResultObject CreateConvertDiskActionStep(ConvertDiskToDynamic convertDiskAction)
        {
            try
            {
                convertDiskAction.GetConvertDiskToDynamic();
                return convertDiskAction.SetConvertDiskToDynamic();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Prep Provision Bitlocker Create the PreProvision Bitlocker Step
        /// </summary>
        /// <param name="preProvisionBitlocker">PreProvision Bitlocker class instance</param>
        /// <returns>SMS_TaskSequence_OfflineEnableBitLockerAction class instance</returns>
        public IResultObject CreatePreProvisionBitlockerStep(PreProvisionBitlocker preProvisionBitlocker)
        {
            try
            {
                preProvisionBitlocker.GetPreProvisionBitlocker();
                return preProvisionBitlocker.SetPreProvisionBitlocker();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// This method creates Task Sequence variable objects
        /// </summary>
        /// <param name="tsVariable">Task sequence variable (SMS_TaskSequence_VariableConditionExpression) object</param>
        /// <returns>SMS_Condition class instance</returns>
        public IResultObject CreateTaskSequenceVariableCondition(TaskSequenceVariable tsVariable)
        {
            // Unlike the step builders, the condition builders do not catch exceptions. Errors
            // from these calls reach the caller.
            tsVariable.GetTaskSequenceVariable();
            return tsVariable.SetTaskSequenceVariable();
        }

        /// <summary>
        /// This method creates WMIquery class
        /// </summary>
        /// <param name="wmiQueryExpression">WMI Query class instance</param>
        /// <returns>SMS_TaskSequence_WMIConditionExpression class instance</returns>
        public IResultObject CreateWMIQueryCondition(TaskSequenceWMIQueryExpression wmiQueryExpression)
        {
            wmiQueryExpression.GetTaskSequenceWMIQueryExpression();
            return wmiQueryExpression.SetTaskSequenceWMIQueryExpression();
        }

        /// <summary>
        /// This method retrieves the Registry Expresssion
        /// </summary>
        /// <param name="registryExpression">Registry expression class instance</param>
        /// <returns>SMS_TaskSequence_RegistryConditionExpression class object</returns>
        public IResultObject CreateRegistryCondition(TaskSequenceRegistryExpression registryExpression)
        {
            registryExpression.GetRegistryExpression();
            return registryExpression.SetRegistryExpression();
        }

        /// <summary>
        /// This method creates File Properties Condition
        /// </summary>
        /// <param name="fileProperties">File Properties class instance</param>
        /// <returns>SMS_TaskSequence_FilePropertiesConditionExpression class object</returns>
        public IResultObject CreateFilePropertiesCondition(TaskSequenceFileProperties fileProperties)
        {
            fileProperties.GetFileProperties();
            return fileProperties.SetFileProperties();
        }

        /// <summary>
        /// This method creates Folder Condition Expression
        /// </summary>
        /// <param name="folderCondition">Folder Condition Expression class instance</param>
        /// <returns>SMS_TaskSequence_FolderConditionExpression class instance</returns>
        public IResultObject CreateFolderCondition(TaskSequenceFolderConditionExpression folderCondition)
        {
            folderCondition.GetFolderConditionExpression();
            return folderCondition.SetFolderConditionExpression();
        }

        /// <summary>
        /// This method creates Installed Software condition expression
        /// </summary>
        /// <param name="softwareCondition">Installed Software class instance</param>
        /// <returns>SMS_TaskSequence_SoftwareConditionExpression class instance</returns>
        public IResultObject CreateInstalledSoftwareCondition(TaskSequenceSoftwareConditionExpression softwareCondition)
        {
            // Set the software condition
            softwareCondition.GetSoftwareCondition();
            return softwareCondition.SetSoftwareCondition();
        }

        /// <summary>
        /// This method formats the xml string
        /// </summary>
        /// <param name="xmlString">Raw XML string</param>
        /// <returns>Properly formatted XML string</returns>
        protected string FormatXMLString(String xmlString)
        {
            MemoryStream memStream = new MemoryStream();
            // The writer encodes as UTF-16, and the reader detects that from the byte-order mark.
            // The result is a .NET string, so the encoding does not leak out.
            XmlTextWriter xmlWriter = new XmlTextWriter(memStream, Encoding.Unicode);
            XmlDocument xDoc = new XmlDocument();

            try
            {
                xDoc.LoadXml(xmlString);

                // turn on formatting; fix indenting
                xmlWriter.Formatting = Formatting.Indented;
                xDoc.WriteContentTo(xmlWriter);
                xmlWriter.Flush();
                memStream.Flush();

                // Have to rewind the MemoryStream in order to read
                // its contents.
                memStream.Position = 0;

                // Read MemoryStream contents into a StreamReader.
                StreamReader sReader = new StreamReader(memStream);

                // Double quotes are swapped for single quotes after indenting. Attribute values
                // that themselves contain a single quote would then collide with the new
                // delimiters.
                return sReader.ReadToEnd().Replace('\"', '\'');
            }
            catch (Exception)
            {
                // If the input is not valid XML, it is returned unchanged, and its double quotes
                // are not replaced.
                return xmlString;
            }
        }

        /// <summary>
        /// Escapes a value for use inside a quoted WQL string literal
        /// </summary>
        private static string EscapeWqlValue(string value)
        {
            // A null value passes through as null, and string.Format then inserts it as an empty
            // string.
            if (value == null)
                return null;
            // Backslashes are escaped before quotes. Reversing the order would double the
            // backslash added for each quote. For example, O'Neil becomes O\'Neil and a\b becomes
            // a\\b.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
