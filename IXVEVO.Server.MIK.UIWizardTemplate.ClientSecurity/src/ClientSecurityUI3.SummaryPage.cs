/*
 * Builds the rows of the client security settings summary, where each row carries an ID, a group
 * name, a setting name and a display value. The getter first pushes the current UI state into the
 * per-feature dictionaries held by pluginInfoManager. It then reads five of those dictionaries,
 * together with the page objects and flags of this partial class. Rows are appended to one list in
 * a fixed order, and some groups are added only under conditions such as Intel Authenticate,
 * device access management or provisioning state. The IXVEVO Sure Run manifest is parsed as XML
 * inside a try block, and when p21Deprovisioned is true, all the Sure Run and Sure Recover rows
 * are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using WPFUserControls;
using WPFUserControls.Helper;
using System.Xml;


using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI.Controls;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Controls;

using DcmObjectModel;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    public partial class ClientSecurityUI3 : TabbedPluginUIBase2, ITabPageNavigationNotifier, ISummaryViewEditHandler
    {
        /// <summary>
        /// Each read builds a new list from scratch. Row order is the order of the Add calls, not
        /// the order of SettingID values, and several rows share one ID, such as "HEPApplication".
        /// </summary>
        public override List<PluginSummaryData> SummaryPageData
        {
            get
            {
                // This must run before the dictionary reads below; otherwise the rows would
                // reflect what the dictionaries held before this call rather than what is
                // currently on the pages.
                this.PopulatePluginDictionaryFromUI();

                // Every lookup below uses the Dictionary indexer, so a key missing from one of
                // these dictionaries throws KeyNotFoundException out of the getter. Only HPSFSInfo
                // and P21Info are checked for null before use.
                Dictionary<String, dynamic> HPSSOInfo = pluginInfoManager[FeatureType.LogonSettings];
                // HPSFSInfo feeds only the device access rows, and P21Info feeds only the security
                // provisioning rows.
                Dictionary<String, dynamic> HPSFSInfo = pluginInfoManager[FeatureType.SecuritySettings];
                // HPSureRunInfo and HPSureRecoverInfo are read only inside the p21Deprovisioned
                // check further down.
                Dictionary<String, dynamic> HPSureRunInfo = pluginInfoManager[FeatureType.HPSureRun];
                Dictionary<String, dynamic> P21Info = pluginInfoManager[FeatureType.P21Commands];
                Dictionary<String, dynamic> HPSureRecoverInfo = pluginInfoManager[FeatureType.HPSureRecover];


                #region Authentication

                // This list becomes the single result list, because every later group is appended
                // to it, either through AddRange or through the advanced alias below. The Password
                // Manager row reads a "Disabled" flag, so its mapping is inverted: "True" gives
                // DISABLED.
                List<PluginSummaryData> authentication = new List<PluginSummaryData>
                {
                    new PluginSummaryData{
                        // Stored values are compared with the text "True". When they are strings,
                        // the match is case sensitive, so "true" or any other text shows DISABLED.
                        SettingID = "1",
                        SettingGroupName = "Authentication",
                        SettingName = "Windows Logon",
                        SettingValue = (HPSSOInfo["MFAWindowsLogonEnabled"] == "True")? ENABLED: DISABLED
                    },
                    new PluginSummaryData{
                        SettingID = "2",
                        SettingGroupName = "Authentication",
                        SettingName = "Power On Authentication",
                        SettingValue = (HPSSOInfo["MFAPreBootLogonEnabled"] == "True")? ENABLED: DISABLED
                    },
                    new PluginSummaryData{
                        SettingID = "3",
                        SettingGroupName = "Authentication",
                        SettingName = "One Step Logon",
                        SettingValue = (HPSSOInfo["MFAOneStepLogonEnabled"] == "True")? ENABLED: DISABLED
                    },
                    new PluginSummaryData{
                        SettingID = "4",
                        SettingGroupName = "Authentication",
                        SettingName = "Password Manager",
                        SettingValue = (HPSSOInfo["PasswordManagerDisabled"] == "True")? DISABLED : ENABLED
                    }
                };

                // Spare Key (ID 5) and the VPN policy row (ID 9) depend on the same flag in
                // opposite ways, so exactly one of the two appears in any result.
                if (iaPage.IntelAuthenticateEnabled == false)
                {
                    authentication.Add(new PluginSummaryData
                    {
                        SettingID = "5",
                        SettingGroupName = "Authentication",
                        SettingName = "Spare Key",
                        SettingValue = (HPSSOInfo["SpareKeyEnabled"] == "True") ? ENABLED : DISABLED
                    });
                }
                #endregion

                #region Intel Authenticate (TM)
                // ID 6 is added in every case and reports the Intel Authenticate page flag
                // directly.
                List<PluginSummaryData> intelAuthSettings = new List<PluginSummaryData>
                {
                    new PluginSummaryData{
                        SettingID = "6",
                        SettingGroupName = "Intel Authenticate (TM)",
                        SettingName = "Enable Intel Authenticate",
                        SettingValue = (iaPage.IntelAuthenticateEnabled == true)? ENABLED: DISABLED
                    }
                };
                // AddRange copies the one-element group into the authentication list, after the
                // Spare Key row when that row exists.
                authentication.AddRange(intelAuthSettings);
                #endregion

                #region Windows Logon

                // The value is the text summary produced by the Windows logon page object, shown
                // as is.
                List<PluginSummaryData> windowsLogon = new List<PluginSummaryData>
                {
                    new PluginSummaryData{
                        SettingID = "7",
                        SettingGroupName = "Windows Logon Policy",
                        SettingName = "Logon Policy Credentials",
                        SettingValue = wlPage.LogonSettingSumaryString
                    }
                };
                authentication.AddRange(windowsLogon);

                #endregion

                #region Windows Session

                // This uses the same summary property, but on the session page object, so logon
                // and session credentials come from two separate page instances.
                List<PluginSummaryData> windowsSession = new List<PluginSummaryData>
                {
                    new PluginSummaryData{
                        SettingID = "8",
                        SettingGroupName = "Windows Session Policy",
                        SettingName = "Session Policy Credentials",
                        SettingValue = wsPage.LogonSettingSumaryString
                    }
                };
                authentication.AddRange(windowsSession);

                #endregion

                #region Intel Authenticate VPN
                //Intel Authenticate Policy
                if (iaPage.IntelAuthenticateEnabled == true)
                {

                    // Because this row is added after the logon and session rows, the order with
                    // Intel Authenticate on is 1 to 4, then 6, 7, 8, 9; with it off, the order is
                    // 1 to 8.
                    authentication.Add(new PluginSummaryData
                    {
                        SettingID = "9",
                        SettingGroupName = "Intel Authenticate VPN Policy",
                        SettingName = "VPN Policy Credentials",
                        SettingValue = vpnPage.LogonSettingSumaryString
                    });
                }
                #endregion

                #region Advanced

                // advanced is not a copy. It refers to the same list object as authentication, so
                // every Add below extends the list that is finally returned.
                List<PluginSummaryData> advanced = authentication;

                // Forced fingerprint enrollment counts as enabled only when the stored value is
                // exactly "1". The same test decides below whether rows 11 and 12 follow.
                advanced.Add(new PluginSummaryData{
                    SettingID = "10",
                    SettingGroupName = "Advanced Options",
                    SettingName = "Number of fingerprints allowed",
                    SettingValue = (HPSSOInfo["ForceFingerPrintEnrolled"] == "1")? ENABLED: DISABLED
                });

                // Example: with ForceFingerPrintEnrolled "1", the rows run 10, 11, 12, 13; with
                // "0", they run 10, 13.
                if (HPSSOInfo["ForceFingerPrintEnrolled"] == "1")
                {
                    // The minimum and maximum fingerprint counts go into SettingValue unchanged,
                    // without conversion or range checks.
                    advanced.Add(new PluginSummaryData{
                    SettingID = "11",
                    SettingGroupName = "Advanced Options",
                    SettingName = "Minimum number of fingerprints",
                    SettingValue = HPSSOInfo["FingerprintsMinFingers"]
                    });
                    advanced.Add(new PluginSummaryData{
                    SettingID = "12",
                    SettingGroupName = "Advanced Options",
                    SettingName = "Maximum number of fingerprints",
                    SettingValue = HPSSOInfo["FingerprintsMaxFingers"]
                    });
                }

                // This row is shown whether or not enrollment is forced, unlike the minimum and
                // maximum rows.
                advanced.Add(new PluginSummaryData
                {
                    SettingID = "13",
                    SettingGroupName = "Advanced Options",
                    SettingName = "Fingerprint recognition accuracy",
                    SettingValue = HPSSOInfo["FingerprintsFalseAcceptRate"]
                });

                // This toggle uses the "1" test, like the fingerprint flag, rather than the "True"
                // test used by the authentication rows.
                advanced.Add(new PluginSummaryData
                {
                    SettingID = "14",
                    SettingGroupName = "Advanced Options",
                    SettingName = "Lock PC when smart card is removed",
                    SettingValue = (HPSSOInfo["SmartcardLockUponRemoval"] == "1") ? ENABLED : DISABLED
                });

                // The minimum and maximum PIN lengths are each copied from their own key as
                // stored; no check is made here that the minimum does not exceed the maximum.
                advanced.Add(new PluginSummaryData
                {
                    SettingID = "15",
                    SettingGroupName = "Advanced Options",
                    SettingName = "Set minimum allowed PIN length",
                    SettingValue = HPSSOInfo["PinMinLength"]
                });

                advanced.Add(new PluginSummaryData
                {
                    SettingID = "16",
                    SettingGroupName = "Advanced Options",
                    SettingName = "Set maximum allowed PIN length",
                    SettingValue = HPSSOInfo["PinMaxLength"]
                });
                // ToString is called on the dynamic value, so a numeric count is rendered in its
                // default string form.
                advanced.Add(new PluginSummaryData
                {
                    SettingID = "MaxAttempt",
                    SettingGroupName = "Advanced Options",
                    SettingName = "Password Bypass Count",
                    SettingValue = HPSSOInfo["PasswordBypassMaxAttempts"].ToString()
                });
                // The bypass group text comes from the advanced page object rather than from a
                // dictionary.
                advanced.Add(new PluginSummaryData
                {
                    SettingID = "BypassGroup",
                    SettingGroupName = "Advanced Options",
                    SettingName = "Bypass Groups",
                    SettingValue = advPage.BypassGroupSIDName
                }); 
                #endregion Advanced

                #region Hardware

                #region DAM

                // Device access rows need both the damEnabled flag and a non-null security
                // settings dictionary; if either check fails, IDs 19 to 36 are all omitted.
                if (damEnabled && HPSFSInfo != null)
                {
                    // The ten hardware rows, IDs 19 to 28, cover five device classes twice,
                    // Administrator first and then Standard User. Each raw value goes through
                    // TranslateEnableDisable.
                    advanced.Add(new PluginSummaryData
                    {
                        SettingID = "19",
                        SettingGroupName = "Hardware",
                        SettingName = "Biometric Devices (Administrator)",
                        SettingValue = TranslateEnableDisable(HPSFSInfo["BiometricAccessAdmin"])
                    });
                    advanced.Add(new PluginSummaryData
                    {
                        SettingID = "20",
                        SettingGroupName = "Hardware",
                        SettingName = "Bluetooth (Administrator)",
                        SettingValue = TranslateEnableDisable(HPSFSInfo["BluetoothAccessAdmin"])
                    });
                    advanced.Add(new PluginSummaryData
                    {
                        SettingID = "21",
                        SettingGroupName = "Hardware",
                        SettingName = "Imaging devices (Administrator)",
                        SettingValue = TranslateEnableDisable(HPSFSInfo["ImagingDevicesAccessAdmin"])
                    });
                    advanced.Add(new PluginSummaryData
                    {
                        SettingID = "22",
                        SettingGroupName = "Hardware",
                        SettingName = "Network adapters (Administrator)",
                        SettingValue = TranslateEnableDisable(HPSFSInfo["NetworkAccessAdmin"])
                    });
                    advanced.Add(new PluginSummaryData
                    {
                        SettingID = "23",
                        SettingGroupName = "Hardware",
                        SettingName = "Ports (COM & LPT) (Administrator)",
                        SettingValue = TranslateEnableDisable(HPSFSInfo["PortsAccessAdmin"])
                    });
                    advanced.Add(new PluginSummaryData
                    {
                        SettingID = "24",
                        SettingGroupName = "Hardware",
                        SettingName = "Biometric Devices (Standard User)",
                        SettingValue = TranslateEnableDisable(HPSFSInfo["BiometricAccessUser"])
                    });
                    advanced.Add(new PluginSummaryData
                    {
                        SettingID = "25",
                        SettingGroupName = "Hardware",
                        SettingName = "Bluetooth (Standard User)",
                        SettingValue = TranslateEnableDisable(HPSFSInfo["BluetoothAccessUser"])
                    });
                    advanced.Add(new PluginSummaryData
                    {
                        SettingID = "26",
                        SettingGroupName = "Hardware",
                        SettingName = "Imaging devices (Standard User)",
                        SettingValue = TranslateEnableDisable(HPSFSInfo["ImagingDevicesAccessUser"])
                    });
                    advanced.Add(new PluginSummaryData
                    {
                        SettingID = "27",
                        SettingGroupName = "Hardware",
                        SettingName = "Network adapters (Standard User)",
                        SettingValue = TranslateEnableDisable(HPSFSInfo["NetworkAccessUser"])
                    });
                    advanced.Add(new PluginSummaryData
                    {
                        SettingID = "28",
                        SettingGroupName = "Hardware",
                        SettingName = "Ports (COM & LPT) (Standard User)",
                        SettingValue = TranslateEnableDisable(HPSFSInfo["PortsAccessUser"])
                    });
                    #region Removable Storage: USB Drive

                    // The stored access value is parsed as an integer and cast to JITAccess. Text
                    // that is not an integer makes int.Parse throw FormatException, which nothing
                    // in this getter catches. The enum cast itself accepts any integer, even one
                    // with no named member.
                    JITAccess tempRemovableStorageAdminValue = (JITAccess)int.Parse(HPSFSInfo["RemovableStorageAccessAdmin"]);

                    advanced.Add(new PluginSummaryData
                    {
                        SettingID = "29",
                        SettingGroupName = "Removable Media",
                        SettingName = "Removable Storage (e.g. USB drive) (Administrator)",
                        SettingValue = tempRemovableStorageAdminValue.GetDescriptionString()
                    });
                    // Only the JITA_RW level adds a duration row. The stored minutes get the
                    // suffix " Min", so a stored "30" shows as "30 Min".
                    if (tempRemovableStorageAdminValue == JITAccess.JITA_RW)
                    {
                        advanced.Add(new PluginSummaryData
                        {
                            SettingID = "30",
                            SettingGroupName = "Removable Media",
                            SettingName = "Set Removable Storage (e.g. USB drive) JITA duration for Admin",
                            SettingValue = HPSFSInfo["RemovableStorageJitaDurationAdmin"] + " Min"
                        });
                    }
                    #endregion

                    #region CD/DVD-ROM Drive
                    // This follows the removable storage pattern: parse the value, show its
                    // description, then add the duration row, ID 32, only for JITA_RW.
                    JITAccess tempCDDVDDriveAdminValue = (JITAccess)int.Parse(HPSFSInfo["CdDvdAccessAdmin"]);

                    advanced.Add(new PluginSummaryData
                    {
                        SettingID = "31",
                        SettingGroupName = "Removable Media",
                        SettingName = "CD/DVD-ROM Drive (Administrator)",
                        SettingValue = tempCDDVDDriveAdminValue.GetDescriptionString()
                    });
                    if (tempCDDVDDriveAdminValue == JITAccess.JITA_RW)
                    {
                        advanced.Add(new PluginSummaryData
                        {
                            SettingID = "32",
                            SettingGroupName = "Removable Media",
                            SettingName = "Set CD/DVD-ROM Drive JITA duration for Admin",
                            SettingValue = HPSFSInfo["CdDvdJitaDurationAdmin"] + " Min"
                        });
                    }
                    #endregion

                    #region Removable Storage: USB Drive

                    // The Standard User variant repeats the administrator logic with its own keys
                    // and produces IDs 33 and 34.
                    JITAccess tempRemovableStorageUserValue = (JITAccess)int.Parse(HPSFSInfo["RemovableStorageAccessUser"]);
                    advanced.Add(new PluginSummaryData
                    {
                        SettingID = "33",
                        SettingGroupName = "Removable Media",
                        SettingName = "Removable Storage (e.g. USB drive) (Standard User)",
                        SettingValue = tempRemovableStorageUserValue.GetDescriptionString()
                    });
                    if (tempRemovableStorageUserValue == JITAccess.JITA_RW)
                    {
                        advanced.Add(new PluginSummaryData
                        {
                            SettingID = "34",
                            SettingGroupName = "Removable Media",
                            SettingName = "Set Removable Storage (e.g. USB drive) JITA duration for User",
                            SettingValue = HPSFSInfo["RemovableStorageJitaDurationUser"] + " Min"
                        });
                    }
                    #endregion

                    #region CD/DVD-ROM Drive
                    // IDs 35 and 36, for the standard user optical drive, complete the device
                    // access group.
                    JITAccess tempCDDVDDriveUserValue = (JITAccess)int.Parse(HPSFSInfo["CdDvdAccessUser"]);

                    advanced.Add(new PluginSummaryData
                    {
                        SettingID = "35",
                        SettingGroupName = "Removable Media",
                        SettingName = "CD/DVD-ROM Drive (Standard User)",
                        SettingValue = tempCDDVDDriveUserValue.GetDescriptionString()
                    });
                    if (tempCDDVDDriveUserValue == JITAccess.JITA_RW)
                    {
                        advanced.Add(new PluginSummaryData
                        {
                            SettingID = "36",
                            SettingGroupName = "Removable Media",
                            SettingName ="Set CD/DVD-ROM Drive JITA duration for User",
                            SettingValue = HPSFSInfo["CdDvdJitaDurationUser"] + " Min"
                        });
                    }
                    #endregion
                }
                #endregion

                #region Security Provisioning

                // Provisioning rows are appended after the device rows, so IDs 17 and 18 appear
                // later in the list than IDs 19 to 36.
                if (P21Info != null)
                {
                    // A CREATE command shows both the signing key path and the key endorsement
                    // certificate path, a FULL command shows only the signing key, and any other
                    // command type adds no row.
                    if (P21Info["P21CommandType"] == P21Commands.CREATE)
                    {
                        advanced.Add(new PluginSummaryData
                        {
                            SettingID = "17",
                            SettingGroupName = "Security Provisioning",
                            SettingName = "Signing Key",
                            SettingValue = P21Info["SigningKeyPath"]
                        });
                        advanced.Add(new PluginSummaryData
                        {
                            SettingID = "18",
                            SettingGroupName = "Security Provisioning",
                            SettingName = "Key Endorsement Certificate",
                            SettingValue = P21Info["KEKeyCertificatePath"]
                        });

                    }
                    else if (P21Info["P21CommandType"] == P21Commands.FULL)
                    {
                        // FULL reuses ID 17 for the same signing key row, so that ID names one
                        // setting under both command types.
                        advanced.Add(new PluginSummaryData
                        {
                            SettingID = "17",
                            SettingGroupName = "Security Provisioning",
                            SettingName = "Signing Key",
                            SettingValue = P21Info["SigningKeyPath"]
                        });
                    }
                }
                #endregion

                #endregion

                #region IXVEVO Sure Run
                // This block's closing brace comes after the Sure Recover region, so when
                // p21Deprovisioned is true, neither the Sure Run nor the Sure Recover rows are
                // produced.
                if (p21Deprovisioned == false)
                {
                    // HEPEnabled is copied raw, not mapped to ENABLED or DISABLED as the other
                    // toggles are.
                    advanced.Add(new PluginSummaryData
                    {
                        SettingID = "HEPApplication",
                        SettingGroupName = "IXVEVO Sure Run",
                        SettingName = "Enable protection of critical applications",
                        SettingValue = HPSureRunInfo["HEPEnabled"],
                    });

                    #region Manifest parsing related settings
                    // Any failure while reading the manifest, from malformed XML to a missing
                    // element or attribute, is caught and logged. Rows added before the failure
                    // stay in the list, and the Sure Recover rows still follow.
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        // With no resolver, LoadXml does not fetch external DTDs or entities
                        // referenced in the manifest text.
                        doc.XmlResolver = null;

                        // The manifest is held as XML text in the dictionary and is parsed
                        // directly from that string.
                        doc.LoadXml(HPSureRunInfo["Manifest"]);                       

                        XmlNodeList updateNodes = doc.GetElementsByTagName("update");
                        // Only the first update element is used. If there is none, updateNode is
                        // null, and the next line throws into the catch block.
                        XmlNode updateNode = updateNodes[0];
                        // Automatic updates count as enabled only when the frequency is exactly
                        // "24"; any other number of hours, such as "12", shows DISABLED.
                        string updateFrequencyInHours = updateNode.Attributes.GetNamedItem("updateFrequencyInHours").Value;
                        advanced.Add(new PluginSummaryData
                        {
                            SettingID = "HEPApplication",
                            SettingGroupName = "IXVEVO Sure Run",
                            SettingName = "Enable automatic updates",
                            SettingValue = updateFrequencyInHours == "24" ? ENABLED : DISABLED,
                        });

                        // The operation mode follows the same first-element rule as the update
                        // element above.
                        XmlNodeList operationModeNodes = doc.GetElementsByTagName("operationMode");
                        XmlNode operationModeNode = operationModeNodes[0];
                        // Network isolation maps to the "medium" operation mode; any other
                        // selected value shows DISABLED.
                        string operationMode = operationModeNode.Attributes.GetNamedItem("selected").Value;
                        advanced.Add(new PluginSummaryData
                        {
                            SettingID = "HEPApplication",
                            SettingGroupName = "IXVEVO Sure Run",
                            SettingName = "Enable network isolation",
                            SettingValue = operationMode == "medium" ? ENABLED : DISABLED,
                        });

                        //Add Audited items
                        XmlNodeList watchedItems = doc.GetElementsByTagName("watchedItem");
                        // The loop adds one row per watched item outside the mandatory list. Each
                        // row uses the item's description attribute as the setting name and shows
                        // ENABLED only when watchStatus is "1".
                        foreach (XmlNode watchedItem in watchedItems)
                        {
                            //Skip the Mandatory applicaiton rows
                            if (watchedItem.ParentNode.Name ==  "mandatoryWatchedItems")
                                continue;

                            // All these rows share the SettingID "HEPApplication", so the ID does
                            // not tell them apart. A watched item lacking description or
                            // watchStatus ends the loop through the catch block.
                            advanced.Add(new PluginSummaryData
                            {
                                SettingID = "HEPApplication",
                                SettingGroupName = "IXVEVO Sure Run",
                                SettingName = watchedItem.Attributes.GetNamedItem("description").Value,
                                SettingValue = watchedItem.Attributes.GetNamedItem("watchStatus").Value == "1" ? ENABLED : DISABLED,
                            });
                        }
                    }
                    catch (Exception)
                    {
                        // The exception is discarded after logging, so the summary is still
                        // returned, without the manifest rows that were not reached.
                        LogService.GetInstance().Error("Manifest file is not proper.");
                    }
                    #endregion
                #endregion //IXVEVO Sure Run            

                #region IXVEVO Sure Recover

                // The recovery toggles here compare against "Enable", not "True" or "1".
                advanced.Add(new PluginSummaryData
                {
                    SettingID = "PlatformRecovery",
                    SettingGroupName = "IXVEVO Sure Recover",
                    SettingName = "Enable IXVEVO Sure Recover",
                    SettingValue = HPSureRecoverInfo["PlatformRecovery"] == "Enable" ? ENABLED : DISABLED,
                });

                // When scheduling is on, the value becomes a multi-line string of days and times;
                // otherwise, a single DISABLED row is added.
                string scheduleHPSureRecoverSetting = HPSureRecoverInfo["SchedulePlatformRecovery"];
                if (scheduleHPSureRecoverSetting.Equals("Enable"))
                {
                    string str_ScheduelHSR = "Every";
                    str_ScheduelHSR = str_ScheduelHSR + Environment.NewLine;

                    // DayOfTheWeek is a bit mask with one bit per day, from 0x01 for Sunday to
                    // 0x40 for Saturday, and higher bits are ignored. Example: 0x22 gives "Every"
                    // and a newline, then "Monday H:M" and "Friday H:M", each followed by a
                    // newline. A value above 65535 makes Convert.ToUInt16 throw OverflowException.
                    ushort dayOfTheWeek = Convert.ToUInt16(HPSureRecoverInfo["DayOfTheWeek"]);
                    // A value of zero replaces the "Every" header with "None", and since no bit is
                    // set, nothing is appended after it.
                    if (dayOfTheWeek == (ushort)0)
                    {
                        str_ScheduelHSR = "None";
                    }
                    // Hour and Minute are appended as stored, without padding, so stored values
                    // "9" and "5" show as "9:5".
                    if ((dayOfTheWeek & 0x01) != 0)
                    {
                        str_ScheduelHSR += "Sunday ";
                        str_ScheduelHSR += HPSureRecoverInfo["Hour"]; str_ScheduelHSR += ":";
                        str_ScheduelHSR += HPSureRecoverInfo["Minute"];
                        str_ScheduelHSR += Environment.NewLine;
                    }
                    if ((dayOfTheWeek & 0x02) != 0)
                    {
                        str_ScheduelHSR += "Monday ";
                        str_ScheduelHSR += HPSureRecoverInfo["Hour"]; str_ScheduelHSR += ":";
                        str_ScheduelHSR += HPSureRecoverInfo["Minute"];
                        str_ScheduelHSR += Environment.NewLine;
                    }
                    if ((dayOfTheWeek & 0x04) != 0)
                    {
                        str_ScheduelHSR += "Tuesday ";
                        str_ScheduelHSR += HPSureRecoverInfo["Hour"]; str_ScheduelHSR += ":";
                        str_ScheduelHSR += HPSureRecoverInfo["Minute"];
                        str_ScheduelHSR += Environment.NewLine;
                    }
                    if ((dayOfTheWeek & 0x08) != 0)
                    {
                        str_ScheduelHSR += "Wednesday ";
                        str_ScheduelHSR += HPSureRecoverInfo["Hour"]; str_ScheduelHSR += ":";
                        str_ScheduelHSR += HPSureRecoverInfo["Minute"];
                        str_ScheduelHSR += Environment.NewLine;
                    }
                    if ((dayOfTheWeek & 0x10) != 0)
                    {
                        str_ScheduelHSR += "Thursday ";
                        str_ScheduelHSR += HPSureRecoverInfo["Hour"]; str_ScheduelHSR += ":";
                        str_ScheduelHSR += HPSureRecoverInfo["Minute"];
                        str_ScheduelHSR += Environment.NewLine;
                    }
                    if ((dayOfTheWeek & 0x20) != 0)
                    {
                        str_ScheduelHSR += "Friday ";
                        str_ScheduelHSR += HPSureRecoverInfo["Hour"]; str_ScheduelHSR += ":";
                        str_ScheduelHSR += HPSureRecoverInfo["Minute"];
                        str_ScheduelHSR += Environment.NewLine;
                    }
                    if ((dayOfTheWeek & 0x40) != 0)
                    {
                        str_ScheduelHSR += "Saturday ";
                        str_ScheduelHSR += HPSureRecoverInfo["Hour"]; str_ScheduelHSR += ":";
                        str_ScheduelHSR += HPSureRecoverInfo["Minute"];
                        str_ScheduelHSR += Environment.NewLine;
                    }

                    // The text keeps a trailing newline after the last day line.
                    advanced.Add(new PluginSummaryData
                    {
                        SettingID = "SchedulePlatformRecovery",
                        SettingGroupName = "IXVEVO Sure Recover",
                        SettingName = "Scheduled IXVEVO Sure Recover frequency",
                        SettingValue = str_ScheduelHSR
                    });
                }
                else
                {
                    // The setting name here lacks the word "frequency", so the row label differs
                    // between the two branches.
                    advanced.Add(new PluginSummaryData
                    {
                        SettingID = "SchedulePlatformRecovery",
                        SettingGroupName = "IXVEVO Sure Recover",
                        SettingName = "Scheduled IXVEVO Sure Recover",
                        SettingValue = DISABLED
                    });
                }

                // Secure Erase uses the same "Enable" test as the platform recovery toggle.
                advanced.Add(new PluginSummaryData
                {
                    SettingID = "SecureErase",
                    SettingGroupName = "IXVEVO Sure Recover",
                    SettingName = "Secure Erase",
                    SettingValue = HPSureRecoverInfo["SecureErase"] == "Enable" ? ENABLED : DISABLED,
                });

                // Any location value other than IMAGELOCATION_URL, including unexpected ones, is
                // reported as "Custom Selections".
                string str_imageLocation = "";
                if (HPSureRecoverInfo["RecoveryImageLocation"] == PRRecoveryImageLocation.IMAGELOCATION_URL)
                {
                    str_imageLocation = "Images from IXVEVO";
                }
                else
                {
                    str_imageLocation = "Custom Selections";
                }

                advanced.Add(new PluginSummaryData
                {
                    SettingID = "RecoveryImageLocation",
                    SettingGroupName = "IXVEVO Sure Recover",
                    SettingName = "Recovery image URL location",
                    SettingValue = str_imageLocation
                });

                string str_agentLocation = "";
                // The agent location follows the same two-way mapping, with its own constant.
                if (HPSureRecoverInfo["RecoveryAgentImageLocation"] == PRAgentRecoveryImageLocation.AGENTLOCATION_URL)
                {
                    str_agentLocation = "Images from IXVEVO";
                }
                else
                {
                    str_agentLocation = "Custom Selections";
                }

                advanced.Add(new PluginSummaryData
                {
                    SettingID = "RecoveryAgentImageLocation",
                    SettingGroupName = "IXVEVO Sure Recover",
                    SettingName = "Agent URL location",
                    SettingValue = str_agentLocation
                });

                #region Image Download Schedule
                // As with the recovery schedule, a disabled download schedule gives a single
                // DISABLED row.
                string ScheduleImageDownload = HPSureRecoverInfo["ScheduleImageDownload"];
                if (ScheduleImageDownload.Equals("Enable"))
                {
                    string imageDownloadDates = string.Empty;

                    // Days are stored as a comma-separated string. RemoveEmptyEntries drops
                    // zero-length pieces, so "Monday,,Friday" gives two entries, but pieces made
                    // only of spaces are kept.
                    string[] imageDownloadDateList = ((string)HPSureRecoverInfo["ImageDownloadDays"]).Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                    imageDownloadDateList = imageDownloadDateList.Where(day => string.IsNullOrEmpty(day)==false).ToArray();

                    // An empty day list gives "None" in place of the "Every" header, and the loop
                    // below then adds nothing to it.
                    if(imageDownloadDateList.ToList().Count != 0)
                    {
                        imageDownloadDates = "Every";
                        imageDownloadDates = imageDownloadDates + Environment.NewLine;
                    }
                    else
                    {
                        imageDownloadDates = "None";
                    }
                    // Every day gets the same ImageDownloadTime. Example: days "Monday,Friday"
                    // with time "02:00" give "Every", then "Monday 02:00" and "Friday 02:00", each
                    // on its own line, ending with a newline.
                    foreach (var day in imageDownloadDateList)
                    {
                        if (day == string.Empty)
                        {
                            continue;
                        }
                        imageDownloadDates += day;
                        imageDownloadDates += " ";
                        imageDownloadDates += HPSureRecoverInfo["ImageDownloadTime"] ;
                        imageDownloadDates += Environment.NewLine;
                    }

                    advanced.Add(new PluginSummaryData
                    {
                        SettingID = "ScheduleImageDownload",
                        SettingGroupName = "IXVEVO Sure Recover",
                        SettingName = "Image Download",
                        SettingValue = imageDownloadDates
                    });
                }
                else
                {
                    // This row uses the same ID and name as the enabled branch; only the value
                    // differs.
                    advanced.Add(new PluginSummaryData
                    {
                        SettingID = "ScheduleImageDownload",
                        SettingGroupName = "IXVEVO Sure Recover",
                        SettingName = "Image Download",
                        SettingValue = DISABLED
                    });
                }
                #endregion

                #endregion
                }

                // This returns the list created as authentication, since advanced refers to the
                // same object.
                return advanced;
            }
        }
    }
}
