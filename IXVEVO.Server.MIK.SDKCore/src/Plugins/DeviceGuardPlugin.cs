using System;
using System.Collections.Generic;
using IXVEVO.Server.MIK.Common;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;

namespace IXVEVO.Server.MIK.SDKCore.Plugins
{
    /// <summary>
    /// Builds the configuration item for the Device Guard feature. Each accepted input property
    /// becomes a script-based CI setting with a string equality compliance rule, stored in
    /// ciPropertiesDictionary under its unique ID.
    /// </summary>
    internal class DeviceGuardPlugin : MIKPlugin
    {
        private MIKSCCM miksccm;

        // Constructor which calls FillProviderInfo() to intialize providerInfoDictionary with default values
        // This will get used when MIKPlugin class is instantiated without any params
        public DeviceGuardPlugin()
        {
            // The parameterless constructor only fills in the provider information. The feature
            // type, plugin name and script templates are set by the other constructor only.
            FillProviderInfo();
        }
        
        // Actual constructor with params
        public DeviceGuardPlugin(MIKSCCM mikSCCM, string sBaselineName = "") : base(mikSCCM, sBaselineName)
        {
            miksccm = mikSCCM;
            featureType = FeatureType.DEVICE_GUARD_POLICY;
            SetPluginName(featureType,sBaselineName);
            sPluginDescription = "MIK Device Guard Policy";
            sProgressMessageSubString = "Device Guard Policy";
            sTemplateResourceNameDiscoveryScript = string.Format("{0}.Scripts.Templates.DeviceGuard-Discovery.ps1", typeof(MIKPlugin).Namespace);
            sTemplateResourceNameRemediationScript = string.Format("{0}.Scripts.Templates.DeviceGuard-Remediation.ps1", typeof(MIKPlugin).Namespace);
            FillProviderInfo();
            sPasswordAttributeName = "withPassword";
            // Registers "FeatureType" as an add-on plugin property stored with the value 1.
            addOnPluginPropertiesStoreList.Add("FeatureType", 1);
        }

        // Method to retrieve necessary information about the different nodes (providers) to be added to the SIAM xml
        public override void FillProviderInfo()
        {
            try
            {
                // A second call adds the same key again, which makes Add throw. The exception is
                // logged here rather than passed on to the caller.
                providerInfoDictionary.Add("HP_DeviceGuardPolicy", new ProviderInfo(sProviderNamespace: "root\\IXVEVO\\InstrumentedServices\\v1", sProviderClassName: "HP_DeviceGuardPolicy", sProviderMethodName: "put"));
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
            }
        }


        // This method initializes the ciPropertiesDictionary with all the info necessary to create the SCCM CI
        public override ReturnType InitializeCISettingsDictionary(Dictionary<string, dynamic> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
        {
            // The PowerShell generator is created lazily and reused on later calls. Any positive
            // code from InitializePSGenerator aborts the method before any setting is added.
            if (null == psGenerator)
            {
                psGenerator = new PSGenerator(this);
                int nInitializeScript = psGenerator.InitializePSGenerator();
                if (nInitializeScript > 0)
                {

                    log.Error("Unable to Initialize PS Generator");
                    return ReturnType.FAILURE;
                }
            }
            // Makes sure the FeatureType entry is always present, so the loop below emits a
            // FeatureType write-back setting even when the caller did not supply one.
            if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
            {
                pluginPropertiesDictionary.Add("FeatureType", GetPluginName(featureType));
            }
            bool isUnmanage = this.IsPluginUnmanaged(pluginPropertiesDictionary);
            string password = "";
            // A password passed in the properties takes precedence. Otherwise the password comes
            // from the selected baseline for the Device Guard feature.
            if (pluginPropertiesDictionary.ContainsKey(sPasswordAttributeName))
            {
                password = pluginPropertiesDictionary[sPasswordAttributeName];
            }
            else
                password = BaselineHelper.GetBaselinePassword(BaselineHelper.SelectedBaselineConfigurationItem, FeatureType.DEVICE_GUARD_POLICY, null);

            // Create a Dictionary to hold all the SIAM xml documents that are going to be created
            // on a per class name basis. That is why we have a
            // dictionary of siam xml documents indexed by the classname.
            Dictionary<string, MIKSiamXml> dSIAMDocs = new Dictionary<string, MIKSiamXml>();

            // For each key/value pair in the input dictionary, add a CI setting
            // and a COmpliance Rule for comparing that setting.
            foreach (KeyValuePair<string, dynamic> pluginProperty in pluginPropertiesDictionary)
            {
                // A new settings object is created for each property, so firmware values are only
                // collected for "ActivateDeviceGuard". For "Vtx" or "HyperV" the signing loop
                // below runs over an empty collection.
                DeviceGuardSettings deviceGuardSettings = new DeviceGuardSettings();
                string settingName = pluginProperty.Key;
                dynamic settingValue = pluginProperty.Value;

                switch (settingName)
                {
                    case "ActivateDeviceGuard":
                        deviceGuardSettings.ProviderNameValue.Add("SVM CPU Virtualization", "Enable");
                        deviceGuardSettings.ProviderNameValue.Add("Virtualization Technology (AMD-V)", "Enable");
                        deviceGuardSettings.ProviderNameValue.Add("Virtualization Technology (VTx)", "Enable");
                        deviceGuardSettings.ProviderNameValue.Add("Virtualization Technology for Directed I/O (VTd)", "Enable");
                        // Both spellings of the VTd name are kept as separate keys, so each is
                        // added, signed and sent. Dictionary.Add throws on a duplicate key, so
                        // every name in this list must stay unique.
                        deviceGuardSettings.ProviderNameValue.Add("Virtualization Technology for Directed I/ O(VTd)", "Enable");
                        deviceGuardSettings.ProviderNameValue.Add("TPM Device", "Available");
                        deviceGuardSettings.ProviderNameValue.Add("TPM State", "Enable");
                        deviceGuardSettings.ProviderNameValue.Add("USB Storage Boot", "Disable");
                        deviceGuardSettings.ProviderNameValue.Add("USB device boot", "Disable");
                        deviceGuardSettings.ProviderNameValue.Add("Floppy boot", "Disable");
                        deviceGuardSettings.ProviderNameValue.Add("CD-ROM Boot", "Disable");
                        deviceGuardSettings.ProviderNameValue.Add("Network (PXE) Boot", "Disable");
                        deviceGuardSettings.ProviderNameValue.Add("PXE Internal NIC boot", "Disable");
                        deviceGuardSettings.ProviderNameValue.Add("Legacy Boot Options", "Disable");
                        deviceGuardSettings.ProviderNameValue.Add("UEFI Boot Options", "Enable");
                        deviceGuardSettings.ProviderNameValue.Add("Configure Legacy Support and Secure Boot", "Legacy Support Disable and Secure Boot Enable");
                        break;

                    default:
                        break;
                }

                // For each key/value pair in the dictionary, create the CISetting and ComplianceRule objects
                // just like they are expected by the SCCM CI objects

                // Loop through each ProviderInfo object in the provider dictionary, we only are interested
                // in grabbing one of the providerInfo to use to generate the SIAM document with, it does not
                // matter which entry we get the info from, as the classname will be the same for all the entries.
                ProviderInfo providerInfo = null;
                // The loop only takes the first provider and exits at once. If
                // providerInfoDictionary is empty, providerInfo stays null and the whole method
                // fails.
                foreach (KeyValuePair<string, ProviderInfo> providerKeyPair in providerInfoDictionary)
                {
                    providerInfo = providerKeyPair.Value;

                    // Create the siam doc for this provider class (if we need to)
                    if (!dSIAMDocs.ContainsKey(providerInfo.sProviderClassName))
                    {
                        dSIAMDocs.Add(providerInfo.sProviderClassName, new MIKSiamXml());
                    }
                    break;
                }

                // We should always find a ProviderInfo object with a valid Classname before we
                // generate the scripts
                if (null == providerInfo)
                {
                    log.Error("Unable to retrieve the provider information");
                    return ReturnType.FAILURE;
                }

                MIKSiamXml mikSIAMDoc;
                dSIAMDocs.TryGetValue(providerInfo.sProviderClassName, out mikSIAMDoc);


                // Only these three names get firmware get/put scripts. "FeatureType", "Unmanage"
                // and every setting of an unmanaged plugin but the password entries get write-back
                // scripts instead. Any other name is skipped without producing a setting.
                if (settingName.Equals("ActivateDeviceGuard") || settingName.Equals("Vtx") || settingName.Equals("HyperV"))// Special cases where propertyname and code name diffrent
                {
                    string get_put_uniqueID = string.Empty;
                    string get_put_instructionID;
                    if (settingName.Equals("ActivateDeviceGuard")) //Exceptional case where publicname and code differ
                    {
                        // The read instruction and the put ID differ only for this setting.
                        // Discovery queries "DeviceGuardStatus", while the CI setting and the
                        // compliance rule stay keyed by "ActivateDeviceGuard".
                        get_put_instructionID = "DeviceGuardStatus";
                        get_put_uniqueID = "ActivateDeviceGuard";
                    }
                    else
                    {
                        get_put_instructionID = settingName;
                        get_put_uniqueID = settingName;
                    }
                    MIKSiamXml mikNewSiamDoc = new MIKSiamXml();
                    mikNewSiamDoc.CreateSiamGetXml(get_put_instructionID);
                    string siamGetDoc = FormatXMLString(mikNewSiamDoc.GetXMLString());

                    string siamPutDoc;
                    string rollback_siamPutDoc = string.Empty;
                    string get_put_dataType = "binary";
                    string get_put_uniqueInstance = "";
                    MIKSiamXml mikSiamXml = new MIKSiamXml();
                    MIKSiamXml mikSiam_rollback_Xml = new MIKSiamXml();
                    mikSiamXml.CreateSiamPutXmlWithPassword(get_put_uniqueID, settingValue, password);

                    // The same put is written twice. Once into the shared per-class document that
                    // GenerateCompleteXMLString emits after the loop, and once into a standalone
                    // document that is embedded in the remediation script.
                    mikSIAMDoc.CreateSiamPutXmlWithPassword(get_put_uniqueID, settingValue, password);

                    siamPutDoc = FormatXMLString(mikSiamXml.GetXMLString());
                    // Signed rollback XML is only built when the signing keys are present.
                    // Otherwise rollback_siamPutDoc stays empty and the remediation script gets an
                    // empty rollback document.
                    if (MIKCore.GetInstance().CheckForP21Keys() == MIKResult.SUCCESS)
                    {
                        BEAMKeyManager beamKeyManager = BEAMKeyManager.Instance(miksccm);

                        List<authStringProperties> authString = new List<authStringProperties>();
                        Dictionary<string, List<authStringProperties>> rollBackAuthString = new Dictionary<string, List<authStringProperties>>();

                        foreach (KeyValuePair<string, string> kvp in deviceGuardSettings.ProviderNameValue)
                        {
                            authStringProperties authStr = new authStringProperties();
                            authStr.actualBIOSName = kvp.Key;
                            authStr.actualBIOSValue = kvp.Value;

                            BCUSetting setting = new BCUSetting(kvp.Key, kvp.Value);

                            Dictionary<BCUSetting, string> bcuSettingInformation = new Dictionary<BCUSetting, string>();
                            bcuSettingInformation.Add(setting, get_put_uniqueInstance);
                            // GenerateBEAMSignature replaces the dictionary value with the
                            // signature, which is why it is read back under the same key. Each
                            // setting is signed on its own, with an empty unique instance.
                            beamKeyManager.GenerateBEAMSignature(bcuSettingInformation);
                            authStr.authString = bcuSettingInformation[setting];
                            authString.Add(authStr);
                        }
                            // There is one rollback entry per setting name, holding the signed
                            // authorization string for every firmware value collected above.
                            rollBackAuthString.Add(settingName, authString);                     
                        
                        mikSiam_rollback_Xml.CreateSiamPutXMLWithRollBack(rollBackAuthString, settingName, settingValue, get_put_dataType);
                        rollback_siamPutDoc = FormatXMLString(mikSiam_rollback_Xml.GetXMLString());
                    }

                    String discoveryScript = psGenerator.GeneratePSDiscoveryContent(featureType, sPluginName, providerInfo, get_put_instructionID, settingValue, siamGetDoc);

                    String remediationScript = psGenerator.GenerateBEAMPSRemediationContent(featureType, sPluginName, providerInfo, siamGetDoc, siamPutDoc, rollback_siamPutDoc, get_put_uniqueID, settingValue, get_put_instructionID);

                    // A null from either script generator aborts the whole CI, including any
                    // settings already added earlier in this call.
                    if (null == discoveryScript || null == remediationScript)
                    {
                        return ReturnType.FAILURE;
                    }

                    // The CI setting reports a string. The compliance rule below compares that
                    // string with IsEquals against the requested setting value.
                    ScriptCISetting scriptCISetting = new ScriptCISetting(get_put_uniqueID,
                                            CISettingType.SCRIPT,
                                            DataType.String,
                                            discoveryScript,
                                            remediationScript
                                            );

                    //
                    // Create the compliance rule (not sure if the strings must be exactly matched
                    // if they are case sensitive, it could be an issue in the future.
                    //
                    CIComplianceRule complianceRule = new CIComplianceRule(typeof(string),
                                                                            get_put_uniqueID.ToString(),
                                                                            ExpressionOperator.IsEquals,
                                                                            settingValue);

                    //
                    // Create a property object (CIProperty) that caontains both the compliance rule
                    // and the CI setting
                    //
                    CIProperty<ScriptCISetting> property = new CIProperty<ScriptCISetting>(scriptCISetting, complianceRule);

                    //
                    // Add the property object to the dictionary, keyed by the unique ID
                    //
                    ciPropertiesDictionary.Add(get_put_uniqueID, property);
                }
                else if ((settingName.Equals("FeatureType") || settingName.Equals("Unmanage")) || (isUnmanage && !pluginPropertiesIgnoreList.ContainsKey(settingName)))
                {
                    // Unmanage Use Case, this is a wierd as it passes code to remediate and comapre string value in the script file its a writeback of current value, 
                    //there is a limitation in the CI SDK that does not allow a ConstantValue as a disocvery script or a remediation script. 
                    //We have to send in as a 'script' to get around that limitation.
                    //so don't bother discovering/remediating this value. However, we need to get it to the 
                    //final xml file via the compliance rule, so we do not want it in the instrumented services 
                    //document we generate.
                    string get_put_uniqueID, get_put_instructionID;
                    // For write-back settings, the setting name is used as both the unique ID and
                    // the instruction ID.
                    get_put_uniqueID = get_put_instructionID = settingName;

                    // Discovery echoes the stored value back, so the equality rule always matches
                    // it. Remediation writes "0" and exits with code 0, leaving the device
                    // unchanged.
                    String discoveryScript = String.Format("Write-Host \"{0}\"", settingValue);
                    String remediationScript = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";

                    // Both strings are assigned just above, so this check never triggers here.
                    if (null == discoveryScript || null == remediationScript)
                    {
                        return ReturnType.FAILURE;
                    }

                    ScriptCISetting scriptCISetting = new ScriptCISetting(get_put_uniqueID,
                                           CISettingType.SCRIPT,
                                           DataType.String,
                                           discoveryScript,
                                           remediationScript
                                           );
                    //
                    // Create the compliance rule (not sure if the strings must be exactly matched
                    // if they are case sensitive, it could be an issue in the future.
                    //
                    CIComplianceRule complianceRule = new CIComplianceRule(typeof(string),
                                                                            get_put_uniqueID.ToString(),
                                                                            ExpressionOperator.IsEquals,
                                                                            settingValue);

                    //
                    // Create a property object (CIProperty) that caontains both the compliance rule
                    // and the CI setting
                    //
                    CIProperty<ScriptCISetting> property = new CIProperty<ScriptCISetting>(scriptCISetting, complianceRule);

                    //
                    // Add the property object to the dictionary, keyed by the unique ID
                    //
                    ciPropertiesDictionary.Add(get_put_uniqueID, property);
                }
                else
                {
                    continue;
                }
            }
           
            // Emits the SIAM documents gathered across all settings. Only the first provider's
            // class name is ever used as a key, so at most one document is produced.
            GenerateCompleteXMLString(dSIAMDocs);

            
            // Runs after all settings are built, so the unmanage properties are appended on top of
            // the CI settings created in the loop.
            AddUnmanageProperties(pluginPropertiesDictionary, this);
           
            return ReturnType.SUCCESS;
        }

    }

}
