using IXVEVO.Server.MIK.Common;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;

namespace IXVEVO.Server.MIK.SDK.Plugins
{
    class BCUPlugin : MIKPlugin
    {
        public BCUPlugin() : base()
        {
            FillProviderInfo();
        }

        /// <summary>
        /// MIK BCU Plugin class
        /// </summary>
        public BCUPlugin(MIKSCCM mikSCCM, string sBaselineName = "")
            : base(mikSCCM, sBaselineName)
        {
            // BCU feature type
            featureType = FeatureType.BCU_POLICY;

            // set the plugin name
            SetPluginName(featureType, sBaselineName);

            // set the plugin description
            sPluginDescription = "MIK BCU Policy";

            // Set the substring that identifies this plugin's discovery script's success or failure messages
            sProgressMessageSubString = "BCU Policy";

            // set the script template names as embedded resources in this namespace
            sTemplateResourceNameDiscoveryScript = string.Format("{0}.Scripts.Templates.BCU-Discovery.ps1", typeof(MIKPlugin).Namespace);
            sTemplateResourceNameRemediationScript = string.Format("{0}.Scripts.Templates.BCU-Remediation.ps1", typeof(MIKPlugin).Namespace);

            // set the wmi provider name and class
            FillProviderInfo();

            // set password attribute name
            sPasswordAttributeName = "withPassword";

            // insert additional properties to store in the plugin properties dictionary
            addOnPluginPropertiesStoreList.Add("FeatureType", 1);
            addOnPluginPropertiesStoreList.Add("PolicyGUID", 1);
            addOnPluginPropertiesStoreList.Add("PolicyVersion", 1);
            addOnPluginPropertiesStoreList.Add("EnforcementKeyValueString", 1);
            addOnPluginPropertiesStoreList.Add("AccessModeKeyValueString", 1);
        }

        /// <summary>
        ///  Function to fill wmi provider info
        /// </summary>
        public override void FillProviderInfo()
        {
            try
            {
                // add the BCU provider info
                providerInfoDictionary.Add("HP_BIOSConfig", new ProviderInfo(@"root\IXVEVO\InstrumentedServices\v1", "HP_BIOSConfig", "put"));
            }
            catch (Exception ex)
            {
                MIKPlugin.log.Error("Exception occurred", ex);
            }
        }

        /// <summary>
        /// Initialize CISetting Dictionary
        /// </summary>
        /// <param name="pluginPropertiesDictionary"></param>
        /// <returns></returns>
        public override ReturnType InitializeCISettingsDictionary(Dictionary<string, dynamic> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
        {
            /// make sure the PS Generator is good to go
            if (psGenerator == null)
            {
                psGenerator = new PSGenerator(this);
                if (psGenerator.InitializePSGenerator() > 0)
                {
                    MIKPlugin.log.Error("Unable to Initialize PS Generator");
                    return ReturnType.ERROR;
                }
            }

            /// if feature type is not in the plugin properties dictionary then add it now
            if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
            {
                pluginPropertiesDictionary.Add("FeatureType", GetPluginName(featureType));
            }

            /// check to see if this is unmanage
            bool isPluginUnmanaged = IsPluginUnmanaged(pluginPropertiesDictionary);
                        
            // if policyGUID is not defined then create a new policy GUID
            if (policyGUID == "")
            {
                // A fresh GUID is made only when the caller passes none, so re-initializing an
                // existing policy must pass its stored GUID to keep the same identity.
                Guid g = Guid.NewGuid();
                policyGUID = g.ToString();
            }

            // if policyVersion is empty then version policy as 1 first time otherwise increment policyVersion for every update of Policy settings
            if (policyVersion == "")
            {
                policyVersion = "1";
            }
            else
            {
                // int.Parse throws on a non-numeric or out-of-range version string rather than
                // returning an error; a stored "3" becomes "4", so every call with an existing
                // version bumps it by one.
                int iPolicyVersion = int.Parse(policyVersion);
                iPolicyVersion++;
                policyVersion = iPolicyVersion.ToString();
            }

            // if policy GUID is not in the pluginPropertiesDictionary then add it
            if (!pluginPropertiesDictionary.ContainsKey("PolicyGUID"))
            {
                // An existing PolicyGUID entry is never overwritten, so a GUID already in the
                // dictionary wins over the policyGUID argument, yet the scripts below are
                // generated with the argument.
                pluginPropertiesDictionary.Add("PolicyGUID", policyGUID);
            }

            // if policy version is not in the pluginPropertiesDictionary then add it, otherwise update it
            if (!pluginPropertiesDictionary.ContainsKey("PolicyVersion"))
            {
                pluginPropertiesDictionary.Add("PolicyVersion", policyVersion);
            }
            else
            {
                // Unlike the GUID, the version is always overwritten so the stored value tracks
                // the increment above.
                pluginPropertiesDictionary["PolicyVersion"] = policyVersion;
            }

            /// check if the password is in the pluginPropertyDictionary and extract it otherwise return an error
            string sPassword = "";
            // The password is required even when no setting will be written; without it the whole
            // policy fails before any CI is built.
            if (pluginPropertiesDictionary.ContainsKey(sPasswordAttributeName))
            {
                sPassword = pluginPropertiesDictionary[sPasswordAttributeName];
            }
            else
            {
                MIKPlugin.log.Error("BIOS Password missing from plugin dictionary");
                return ReturnType.ERROR;
            }

            /// holds the two key kv pairs that hold metadata information
            ///  - key 1: holds the settings that were enforced and those that were not and the current value of the settings
            ///  - key 2: holds the setting name and its associated PA (Property Access) rights
            string sEnforcementKeyValueString = "";
            string sAccessModeKeyValueString = "";

            /// holds the SIAM information
            Dictionary<string, MIKSiamXml> providerNamesVsCompleteSiamXmlDictionary = new Dictionary<string, MIKSiamXml>();

            /// construct the two metadata key value kvpair strings
            foreach (KeyValuePair<string, dynamic> pluginDictionaryKeyValuePair in pluginPropertiesDictionary)
            {
                // get the key
                string key = pluginDictionaryKeyValuePair.Key;

                /// default the essential information
                string valueString = true.ToString();
                PropertyAccessMode propertyAccessMode = PropertyAccessMode.RD_WR;

                // check if the value part of the kvpair is of BCUData type
                dynamic valueObject = pluginDictionaryKeyValuePair.Value;
                // The type is matched by simple name, so any class named BCUData from any
                // namespace passes; only these entries feed the enforcement and access-mode
                // strings, while string entries are skipped here.
                if (valueObject.GetType().Name.Equals("BCUData"))
                {
                    // determine if the setting is to be enforced
                    valueString = valueObject.propertyEnforcement.ToString();

                    // determine the access mode ie RD-WR, WR-ONLY, RD-ONLY
                    propertyAccessMode = valueObject.propertyAccessMode;

                    // form the piece(s) to put into the enforce key string where segments are comma separated
                    if (sEnforcementKeyValueString.Equals(""))
                    {
                        // Segments are "name=value" joined by commas, e.g. "Setting A=True,Setting
                        // B=False"; PackagePluginProperties splits on ',' then '=', so a setting
                        // name containing either character would not round-trip.
                        sEnforcementKeyValueString = string.Format("{0}={1}", key, valueString);
                    }
                    else
                    {
                        sEnforcementKeyValueString += "," + string.Format("{0}={1}", key, valueString);
                    }

                    // form the piece(s) to put into the PA mode string where segments are comma separated
                    if (sAccessModeKeyValueString.Equals(""))
                    {
                        // The access mode is written by enum name, e.g. "Setting A=RD_ONLY", which
                        // is what Enum.TryParse reads back on restore.
                        sAccessModeKeyValueString = string.Format("{0}={1}", key, propertyAccessMode);
                    }
                    else
                    {
                        sAccessModeKeyValueString += "," + string.Format("{0}={1}", key, propertyAccessMode);
                    }
                }
            }

            /// update the enforcementKeyValueString & accessModeKeyValueString in the pluginPropertiesDictionary with the appropriate strings
            if (pluginPropertiesDictionary.ContainsKey("EnforcementKeyValueString"))
            {
                // Both strings are stored before the second loop so they become plugin properties
                // themselves and are emitted as add-on entries with a Write-Host discovery script.
                pluginPropertiesDictionary["EnforcementKeyValueString"] = sEnforcementKeyValueString;
            }
            else
            {
                // the key string hasnt been set in the plugin properties dictionary. set it.
                pluginPropertiesDictionary.Add("EnforcementKeyValueString", sEnforcementKeyValueString);
            }

            if (pluginPropertiesDictionary.ContainsKey("AccessModeKeyValueString"))
            {
                pluginPropertiesDictionary["AccessModeKeyValueString"] = sAccessModeKeyValueString;
            }
            else
            {
                // the key string hasnt been set in the plugin properties dictionary. set it.
                pluginPropertiesDictionary.Add("AccessModeKeyValueString", sAccessModeKeyValueString);
            }

            /// populate the individual SIAM entries that go into the SIAM xml document
            /// and construct the CIProperty dictionary and its associated CISettings and CIComplianceRules that go into each CIProperty
            foreach (KeyValuePair<string, dynamic> pluginDictionaryKeyValuePair in pluginPropertiesDictionary)
            {
                // get the key value string
                string key = pluginDictionaryKeyValuePair.Key;
                // get the value
                dynamic valueObject = pluginDictionaryKeyValuePair.Value;
                dynamic value;
                
                /// default the essential information
                string valueString = true.ToString();
                PropertyAccessMode propertyAccessMode = PropertyAccessMode.RD_WR;

                // Only BCUData and plain string values become CI properties; any other value type
                // is skipped without an error.
                if (valueObject.GetType().Name.Equals("BCUData"))
                {
                    // determine if the setting is to be enforced
                    valueString = valueObject.propertyEnforcement.ToString();

                    // determine the access mode ie RD-WR, WR-ONLY, RD-ONLY
                    propertyAccessMode = valueObject.propertyAccessMode;

                    // extract the value out
                    value = valueObject.propertyValue;
                }
                else if (valueObject.GetType().Name.Equals("String"))
                {
                    // A plain string keeps the defaults set above: enforced ("True") and
                    // read-write.
                    value = valueObject;
                }
                else
                {
                    continue;
                }

                // let dyname know that each of the keys to be inserted into the SIAM xml is a valid WMI attribute in the BIOS Config class 
                // if its not found within the list.
                if (!pluginPropertiesIgnoreList.ContainsKey(key))
                {
                    /// determine what provider to go to in order to set this BIOS attribute
                    ProviderInfo providerInfo = null;
                    // Only the first provider in the dictionary is used; with a single
                    // HP_BIOSConfig entry every setting goes to it.
                    foreach (KeyValuePair<string, ProviderInfo> providerInfoKeyValuePair in providerInfoDictionary)
                    {
                        providerInfo = providerInfoKeyValuePair.Value;
                        /// check if the provider is already in the complete Siam xml dictionary
                        if (!providerNamesVsCompleteSiamXmlDictionary.ContainsKey(providerInfo.sProviderClassName))
                        {
                            providerNamesVsCompleteSiamXmlDictionary.Add(providerInfo.sProviderClassName, new MIKSiamXml());
                        }

                        /// only need to retrieve the default provider from here
                        break;
                    }
                        
                    // Reached only when providerInfoDictionary is empty, since the loop breaks
                    // after its first entry.
                    if (providerInfo == null)
                    {
                        MIKPlugin.log.Error("Unable to retrieve the provider information");
                        return ReturnType.ERROR;
                    }

                    // retrieve the SIAM xml corresponding to this provider to use to construct the xml element
                    MIKSiamXml providerSiamXml;
                    // The entry was added in the loop above, so TryGetValue here always finds it.
                    providerNamesVsCompleteSiamXmlDictionary.TryGetValue(providerInfo.sProviderClassName, out providerSiamXml);
                    
                    // create the Get SIAM tag that is to be used in the discovery script
                    MIKSiamXml getSiamXml = new MIKSiamXml();
                    getSiamXml.CreateSiamGetXml(key);
                    // prepend the namespace heading in <Namespace></Namespace> format
                    string sGetParamSiamNameSpace = FormatXMLString(getSiamXml.GetXMLString());

                    /// create the individual scripts
                    // create the ci settings ie discovery and remediation scripts for each of the setting here and insert it into the cisettingsdictinary 
                    // along with the CI rule for the setting as well
                    string sDiscoveryScript, sRemediationScript;

                    /// generate the discovery and remediation scripts here
                    ///  a) if property is added onto the plugin specifically then indicate so in the console right
                    if (addOnPluginPropertiesStoreList.ContainsKey(key) || key.Equals("Unmanage") || isPluginUnmanaged)
                    {
                        // Add-on metadata and unmanaged settings only echo their stored value, so
                        // discovery matches the IsEquals rule and remediation always exits 0
                        // without touching the firmware.
                        sDiscoveryScript = string.Format("Write-Host \"{0}\"", value);
                        sRemediationScript = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                    }
                    ///  b) else if property is a read only then run the full discovery script - remediation script will be just an error msg
                    else if (propertyAccessMode == PropertyAccessMode.RD_ONLY)
                    {
                        sDiscoveryScript = psGenerator.GeneratePSDiscoveryContent(featureType, sPluginName, providerInfo, key, value, sGetParamSiamNameSpace, valueString, propertyAccessMode.ToString(), policyGUID, policyVersion);
                        // Read-only settings can be checked but not set, so remediation always
                        // reports failure with exit code 1.
                        sRemediationScript = "Write-Output \"1\"\r\n[System.Environment]::Exit(1)";
                    }
                    ///  c) else if property is a write only then Discovery script is to return 'Non-Compliant' as default
                    else if (propertyAccessMode == PropertyAccessMode.WR_ONLY)
                    {
                        // Write-only settings cannot be read back, so discovery always reports a
                        // value that can never equal the rule's value, and remediation always
                        // runs.
                        sDiscoveryScript = "Write-Output \"Non-Compliant\"";

                        // The per-setting XML holds only this setting for its own remediation
                        // script, while providerSiamXml collects every writable setting for the
                        // combined document.
                        MIKSiamXml remediationSiamXml = new MIKSiamXml();
                        /// (1) insert value into remediation xml data entry
                        remediationSiamXml.CreateSiamPutXmlWithPassword(key, value, sPassword);

                        //(2) insert value into provider Siam xml
                        providerSiamXml.CreateSiamPutXmlWithPassword(key, value, sPassword);

                        // format (1) and prepend the namespace heading and trailer to the xml string
                        string sProviderPutMethodXMLWithNameSpace = FormatXMLString(remediationSiamXml.GetXMLString());
                        
                        /// (3) generate the remediation script
                        sRemediationScript = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, providerInfo, sGetParamSiamNameSpace, sProviderPutMethodXMLWithNameSpace, key, value, valueString, propertyAccessMode.ToString(), policyGUID, policyVersion);
                    }
                    // d) else if no special indicators are to be obeyed then this is a straight BIOS setting conf set item that must be addressed
                    else
                    {
                        MIKSiamXml remediationSiamXml = new MIKSiamXml();
                        /// (1) insert value into remediation xml data entry
                        remediationSiamXml.CreateSiamPutXmlWithPassword(key, value, sPassword);
                        
                        //(2) insert value into provider Siam xml
                        providerSiamXml.CreateSiamPutXmlWithPassword(key, value, sPassword);
                        
                        // format (1) and prepend the namespace heading and trailer to the xml string
                        string sProviderPutMethodXMLWithNameSpace = FormatXMLString(remediationSiamXml.GetXMLString());

                        // change plugin type to this plugin and insert Access Mode to obey
                        sDiscoveryScript = psGenerator.GeneratePSDiscoveryContent(featureType, sPluginName, providerInfo, key, value, sGetParamSiamNameSpace, valueString, propertyAccessMode.ToString(), policyGUID, policyVersion);
                        
                        /// (3) generate the remediation script
                        sRemediationScript = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, providerInfo, sGetParamSiamNameSpace, sProviderPutMethodXMLWithNameSpace, key, value, valueString, propertyAccessMode.ToString(), policyGUID, policyVersion);
                    }

                    /// something went badly wrong. Did not create the scripts correctly
                    if (sDiscoveryScript == null || sRemediationScript == null)
                    {
                        return ReturnType.ERROR;
                    }
                    
                    /// Create SCCM Configuration-Item entities - Setting and computer rules
                    // Create CI seeting
                    ScriptCISetting ciSetting = new ScriptCISetting(key, CISettingType.SCRIPT, DataType.String, sDiscoveryScript, sRemediationScript);
                    // Create CI Computer rule
                    CIComplianceRule ciComplianceRule = new CIComplianceRule(key, ExpressionOperator.IsEquals, value);
                    // Create CI Property
                    CIProperty<ScriptCISetting> ciProperty = new CIProperty<ScriptCISetting>(ciSetting, ciComplianceRule);

                    // Add CI Property into list    
                    ciPropertiesDictionary.Add(key, ciProperty);
                }
            }

            /// insert the script head and tail with the new data in the discoveryScript and in the remediationScript
            GenerateCompleteXMLString(providerNamesVsCompleteSiamXmlDictionary);

            /// if this is an unmanage plugn then activate the last UnmanagePluginTemplateCISetting that enables this feature on this setting
            AddUnmanageProperties(pluginPropertiesDictionary, this);

            return ReturnType.SUCCESS;
        }

        /// <summary>
        /// Function to fill the bios reg definition plugin properties dictionary 
        /// to be followed by a call to the package function to create the data out of the dictionary
        /// </summary>
        /// <param name="pluginPropertiesDictionary"></param>
        /// <param name="removeNonPluginProperties"></param>
        /// <returns></returns>
        public override ReturnType PackagePluginProperties(Dictionary<string, dynamic> pluginPropertiesDictionary, bool removeNonPluginProperties = true)
        {
            /// retrieve the enforcement dictionary string and access mode dictionary
            dynamic enforcements;
            // A missing metadata string is logged but not fatal; every setting then falls back to
            // enforced and read-write below.
            if (!pluginPropertiesDictionary.TryGetValue("EnforcementKeyValueString", out enforcements))
            {
                MIKPlugin.log.Error("Unable to retrieve EnforcementKeyValueString parameter");
                enforcements = "";
            }
            dynamic accessModes;
            if (!pluginPropertiesDictionary.TryGetValue("AccessModeKeyValueString", out accessModes))
            {
                MIKPlugin.log.Error("Unable to retrieve AccessModeKeyValueString parameter");
                accessModes = "";
            }

            /// create the enforcements dictionary from the enforcements string
            Dictionary<string, bool> enforcementsDict = new Dictionary<string,bool>();
            if (!enforcements.Equals(""))
            {
                foreach (string pair in enforcements.Split(','))
                {
                    string[] keyValuePair = pair.Split('=');
                    // Convert.ToBoolean accepts only "True"/"False" (any case) and throws on
                    // anything else; a segment without '=' throws IndexOutOfRangeException, and a
                    // repeated name throws on Add.
                    enforcementsDict.Add(keyValuePair[0], Convert.ToBoolean(keyValuePair[1]));
                }
            }

            /// create the access modes dictionary from the access modes string
            Dictionary<string, PropertyAccessMode> accessModesDict = new Dictionary<string, PropertyAccessMode>();
            if (!accessModes.Equals(""))
            {
                foreach (string pair in accessModes.Split(','))
                {
                    string[] keyValuePair = pair.Split('=');
                    // convert the string value back to an enum value and if something invalid happening (not sure what it could be)
                    // then assume the defaul Read-Write (for want of better alternative indication)
                    PropertyAccessMode accessMode;
                    // Enum.TryParse also accepts numeric strings, so "5" parses even if it names
                    // no defined member.
                    if (!Enum.TryParse(keyValuePair[1], out accessMode))
                    {
                        accessMode = PropertyAccessMode.RD_WR;
                    }
                    accessModesDict.Add(keyValuePair[0], accessMode);
                }
            }

            /// go through the plugin dictionary and grab all pertinent bios attributes in their BCUData type objects and return them back
            /// as such
            List<string> keyList = new List<string>(pluginPropertiesDictionary.Keys);
            foreach (string key in keyList)
            {
                /// extract the addon properties only if specified to do so - 
                /// which is important for those values that need to be spilled out into the regDef file later on
                ///  in order to correctly reconstitute the plugin that the regdef file was originated from, hence 
                ///  removeNonPluginProperties default being true - only turn it off if you only need 
                ///  to extract the main plugin properties from the parsing of the reg def file without any other metadata info
                if (addOnPluginPropertiesStoreList.ContainsKey(key))
                {
                    if (removeNonPluginProperties)
                    {
                        pluginPropertiesDictionary.Remove(key);
                    }
                    continue;
                }

                /// get the enforcement setting value - reset it to true if not found
                bool propEnforcement;
                if (!enforcementsDict.TryGetValue(key, out propEnforcement))
                {
                    MIKPlugin.log.Error("Unable to retrieve enforcement parameter from enforcement dictionary");
                    // Defaults match InitializeCISettingsDictionary, where a plain string value is
                    // treated as enforced and read-write.
                    propEnforcement = true;
                }
                /// same deal with the access mode
                PropertyAccessMode propertyAccessMode;
                if (!accessModesDict.TryGetValue(key, out propertyAccessMode))
                {
                    MIKPlugin.log.Error("Unable to retrieve Access Mode parameter from Access Mode dictionary");
                    propertyAccessMode = PropertyAccessMode.RD_WR;
                }

                /// populate the new BCU Data object and set it back into the plugin dictionary
                BCUData obj = new BCUData(propEnforcement, propertyAccessMode, pluginPropertiesDictionary[key]);
                pluginPropertiesDictionary[key] = obj;
            }

            // Runs last so that unmanage entries, already wrapped above, are stripped from the
            // returned settings.
            RemoveUnmanageProperties(pluginPropertiesDictionary);

            return ReturnType.SUCCESS;
        }
    }
}
