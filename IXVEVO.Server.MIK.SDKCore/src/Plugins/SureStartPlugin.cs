/*
 * Turns a Sure Start policy's property dictionary into configuration-item settings, each pairing a
 * PowerShell discovery script and a remediation script with an equality compliance rule. The
 * constructor registers the single WMI provider class and the embedded script template names;
 * InitializeCISettingsDictionary then walks every property and builds scripts through a lazily
 * created PSGenerator. It also adds each property's put XML to a per-provider map. When P21 keys
 * are present, each mapped BIOS setting name is signed through BEAMKeyManager to build a rollback
 * put XML for remediation. After the loop, the combined provider XML and the unmanage properties
 * are produced.
 */
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDK;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules;
using System;
using System.Collections.Generic;

namespace IXVEVO.Server.MIK.SDKCore.Plugins
{
    /// <summary>
    /// Holds the BIOS setting names for one property; a new instance is made per property, so the
    /// list has at most one name.
    /// </summary>
    internal class SureStartSettingsProperties
    {
        public List<String> biosName = new List<string>();
    }
    internal class SureStartPlugin : MIKPlugin
    {
        /// <summary>
        /// Set only by the two-argument constructor and used to obtain the BEAMKeyManager instance;
        /// the parameterless constructor leaves it null.
        /// </summary>
        MIKSCCM miksccm;
        /// <summary>
        /// Registers provider info only; feature type, plugin name and script templates stay unset
        /// on this path.
        /// </summary>
        public SureStartPlugin() : base()
        {
            FillProviderInfo();
        }
        public SureStartPlugin(MIKSCCM mikSCCM, string sBaselineName = "") : base(mikSCCM, sBaselineName)
        {
            miksccm = mikSCCM;
            this.featureType = FeatureType.SURE_START_POLICY;
            // The feature type must be assigned before SetPluginName, which receives it.
            SetPluginName(featureType, sBaselineName);
            this.sPluginDescription = "MIK Sure Start Policy";
            this.sProgressMessageSubString = "Sure Start Policy";

            // The resource names are built from MIKPlugin's namespace, so the templates must be
            // embedded under that namespace's Scripts.Templates folder.
            this.sTemplateResourceNameDiscoveryScript = string.Format("{0}.Scripts.Templates.SureStart-Discovery.ps1", typeof(MIKPlugin).Namespace);
            this.sTemplateResourceNameRemediationScript = string.Format("{0}.Scripts.Templates.SureStart-Remediation.ps1", typeof(MIKPlugin).Namespace);
            FillProviderInfo();
            // Names the property key that, when present, supplies the password instead of the
            // baseline's stored one.
            this.sPasswordAttributeName = "withPassword";
            addOnPluginPropertiesStoreList.Add("FeatureType", 1);
        }
        public override void FillProviderInfo()
        {
            try
            {
                // Dictionary.Add throws on a duplicate key, so a repeat call on the same instance
                // ends in the catch below, where the error is logged and not rethrown.
                this.providerInfoDictionary.Add("HP_SureStartPolicy", new ProviderInfo("root\\IXVEVO\\InstrumentedServices\\v1", "HP_SureStartPolicy", "put"));
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
            }
        }

        /// <summary>
        /// Returns FAILURE if the script generator cannot start, no provider is registered, or a
        /// script cannot be generated; entries already added to ciPropertiesDictionary stay in
        /// place in that case.
        /// </summary>
        public override ReturnType InitializeCISettingsDictionary(Dictionary<string, dynamic> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
        {

            #region Initialize PS Generator
            // The generator is created once per plugin and reused; a positive return from its
            // initialization means failure.
            if (psGenerator == null)
            {
                psGenerator = new PSGenerator(this);
                int retVal = psGenerator.InitializePSGenerator();
                if (retVal > 0)
                {
                    log.Error("Unable to Initialize PS Generator");
                    return ReturnType.FAILURE;
                }
            }
            #endregion
            // FeatureType is added before the loop so it also becomes a setting, handled by the
            // echo branch below.
            if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
            {
                pluginPropertiesDictionary.Add("FeatureType", GetPluginName(featureType));
            }
            // When the plugin is unmanaged, every property takes the echo branch and nothing is
            // written to the device.
            bool isPluginUnmanaged = IsPluginUnmanaged(pluginPropertiesDictionary);

            string password = "";
            if (pluginPropertiesDictionary.ContainsKey(sPasswordAttributeName))
            {
                password = pluginPropertiesDictionary[sPasswordAttributeName];
            }
            else
            {
                password = BaselineHelper.GetBaselinePassword(BaselineHelper.SelectedBaselineConfigurationItem, FeatureType.SURE_START_POLICY);
            }
            // Maps provider class name to the put XML accumulated across all properties, passed to
            // GenerateCompleteXMLString at the end.
            Dictionary<string, MIKSiamXml> providerSiamXMLMap = new Dictionary<string, MIKSiamXml>();

            foreach (KeyValuePair<string, dynamic> pluginProperty in pluginPropertiesDictionary)
            {
                
                SureStartSettingsProperties actSureStartSettingsProperties = new SureStartSettingsProperties();
                string sPropertyName = pluginProperty.Key;
                dynamic propertyValue = pluginProperty.Value;
                switch (sPropertyName)
                {
                    // Maps the policy property key to the BIOS setting name used for signing;
                    // unmapped keys leave the list empty, so no signatures are made for them.
                    case "BootImagePreBootVerification":
                        actSureStartSettingsProperties.biosName.Add("Verify Boot Block on every boot");
                        break;

                    case "BootImageRuntimeVerification":
                        actSureStartSettingsProperties.biosName.Add("Dynamic Runtime Scanning of Boot Block");
                        break;

                    case "LockBIOSVersion":
                        actSureStartSettingsProperties.biosName.Add("Lock BIOS Version");
                        break;

                    case "SureStartBIOSSettingsProtection":
                        actSureStartSettingsProperties.biosName.Add("Sure Start BIOS Settings Protection");
                        break;

                    case "RuntimeFWIntrusionPreventionAndOrDetection":
                        actSureStartSettingsProperties.biosName.Add("Enhanced IXVEVO Firmware Runtime Intrusion Prevention and Detection");
                        break;

                    case "SureStartSecurityEventPolicy":
                        actSureStartSettingsProperties.biosName.Add("Sure Start Security Event Policy");
                        break;

                    case "SureStartRecoveryPolicy":
                        actSureStartSettingsProperties.biosName.Add("BIOS Data Recovery Policy");
                        break;

                    case "PromptOnNetworkControllerConfigChange":
                        actSureStartSettingsProperties.biosName.Add("Prompt on Network Controller Configuration Change");
                        break;

                    case "SaveRestoreSystemHardDrivePartitionTable":
                        actSureStartSettingsProperties.biosName.Add("Save/Restore MBR of System Hard Drive");
                        break;

                    case "AuditLog":
                        actSureStartSettingsProperties.biosName.Add("Gather event logs");
                        break;
                    case "SaveRestoreSystemHardDriveGPT":
                        actSureStartSettingsProperties.biosName.Add("Save/Restore GPT of System Hard Drive");
                        break;
                    default:
                        break;
                }

                // Properties in the ignore list get no CI setting and add nothing to the provider
                // XML.
                if (!this.pluginPropertiesIgnoreList.ContainsKey(sPropertyName))
                {
                    ProviderInfo providerInfo = null;
                    // The break keeps only the first provider entry; with the single provider
                    // registered by FillProviderInfo, this is always HP_SureStartPolicy.
                    foreach (KeyValuePair<string, ProviderInfo> parentProviderDictionaryEntry in this.providerInfoDictionary)
                    {
                        providerInfo = parentProviderDictionaryEntry.Value;
                        if (!providerSiamXMLMap.ContainsKey(providerInfo.sProviderClassName))
                        {
                            providerSiamXMLMap.Add(providerInfo.sProviderClassName, new MIKSiamXml());
                        }

                        break;
                    }
                    // Null here only when providerInfoDictionary is empty, which stops the whole
                    // method.
                    if (providerInfo == null)
                    {
                        log.Error("Unable to retrieve the provider information");
                        return ReturnType.FAILURE;
                    }
                    MIKSiamXml newValueSiamXml;
                    providerSiamXMLMap.TryGetValue(providerInfo.sProviderClassName, out newValueSiamXml);

                    // The get XML for this property is shared by the discovery script and the
                    // remediation script.
                    MIKSiamXml valueSiamXml = new MIKSiamXml();
                    valueSiamXml.CreateSiamGetXml(sPropertyName);
                    String readSiamXml = FormatXMLString(valueSiamXml.GetXMLString());
                    String newValueXml = String.Empty;
                    String hasValueData = "binary";

                    String authStringData = "";
                    String scriptDetect;
                    String scriptCheck;
                    // The echo branch makes discovery print the desired value, so the IsEquals
                    // rule is met at once; for example, AuditLog set to "Enable" prints Enable and
                    // matches. Remediation just writes 0 and exits with code 0.
                    if (sPropertyName.Equals("AuditLog") || sPropertyName.Equals("FeatureType") || sPropertyName.Equals("Unmanage") || isPluginUnmanaged)
                    {
                        scriptDetect = string.Format("Write-Host \"{0}\"", propertyValue);
                        scriptCheck = "Write-Output \"0\"" + "\r\n" + "[System.Environment]::Exit(0)";
                    }
                    else
                    {
                        MIKSiamXml scriptDetectPutXML = new MIKSiamXml();
                        MIKSiamXml scriptCheckPutXML = new MIKSiamXml();
                        // Two put XMLs are built: a standalone one for this property's remediation
                        // script, and one added into the provider's accumulating XML.
                        scriptDetectPutXML.CreateSiamPutXmlWithPassword(sPropertyName, propertyValue, password);
                        newValueSiamXml.CreateSiamPutXmlWithPassword(sPropertyName, propertyValue, password);
                        String putValueXml = FormatXMLString(scriptDetectPutXML.GetXMLString());
                        // Signed rollback XML is built only when P21 keys are found; otherwise
                        // newValueXml stays String.Empty when passed to the remediation generator.
                        if (MIKCore.GetInstance(null).CheckForP21Keys() == MIKResult.SUCCESS)
                        {
                            BEAMKeyManager beamKeyManager = BEAMKeyManager.Instance(this.miksccm);
                            List<authStringProperties> authList = new List<authStringProperties>();
                            Dictionary<string, List<authStringProperties>> settingAuthStringDictionary = new Dictionary<string, List<authStringProperties>>();

                            // Will use 'actSureStartSettingsProperties.biosName' for creation of 'settingAuthStringDictionary'
                            foreach (string actual_bios_name in actSureStartSettingsProperties.biosName)
                            {
                                // Each entry pairs the BIOS name and desired value with the
                                // signature produced for that pair.
                                authStringProperties authStringEntry = new authStringProperties
                                {
                                    actualBIOSName = actual_bios_name,
                                    actualBIOSValue = propertyValue
                                };

                                // New Portion for rollback in SUreStart
                                BCUSetting setting = new BCUSetting(actual_bios_name, propertyValue);
                                // A one-entry dictionary is used per setting because
                                // GenerateBEAMSignature works on a dictionary; the signature is
                                // read back from that same entry afterwards.
                                Dictionary<BCUSetting, string> authStringDict = new Dictionary<BCUSetting, string>();
                                authStringDict.Add(setting, authStringData);
                                beamKeyManager.GenerateBEAMSignature(authStringDict);
                                authStringEntry.authString = authStringDict[setting];
                                authList.Add(authStringEntry);
                            }

                            // Add only one feature per authList.
                            settingAuthStringDictionary.Add(sPropertyName, authList);

                            // Create XML With authValue
                            scriptCheckPutXML.CreateSiamPutXMLWithRollBack(settingAuthStringDictionary, sPropertyName, propertyValue, hasValueData);
                            // This signed XML becomes the remediation script's new-value payload.
                            newValueXml = FormatXMLString(scriptCheckPutXML.GetXMLString());
                        }
                        // Discovery reads the current value through the get XML; remediation
                        // receives the get XML, the unsigned put XML and the signed put XML.
                        scriptDetect = psGenerator.GeneratePSDiscoveryContent(featureType, sPluginName, providerInfo, sPropertyName, propertyValue, readSiamXml);
                        scriptCheck = psGenerator.GenerateBEAMPSRemediationContent(featureType, sPluginName, providerInfo, readSiamXml, putValueXml, newValueXml, sPropertyName, propertyValue);
                    }
                    // A null script from either generator stops processing; later properties are
                    // not handled.
                    if (scriptDetect == null || scriptCheck == null)
                    {
                        return ReturnType.FAILURE;
                    }

                    //create CIsetting
                    ScriptCISetting setting3 = new ScriptCISetting(sPropertyName,
                                                                    CISettingType.SCRIPT,
                                                                    DataType.String,
                                                                    scriptDetect,
                                                                    scriptCheck);

                    // Compliance holds when the discovery script's output equals the requested
                    // property value.
                    CIComplianceRule rule = new CIComplianceRule(sPropertyName,
                                                                       Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators.ExpressionOperator.IsEquals,
                                                                       propertyValue);

                    CIProperty<ScriptCISetting> ciProperty = new CIProperty<ScriptCISetting>(setting3,
                                                                                             rule);
                    // Keyed by property name, giving one CI setting per property handled.
                    ciPropertiesDictionary.Add(sPropertyName, ciProperty);

                }
            }

            // Runs once after all properties, so the provider XML includes every non-echo
            // property's put request.
            GenerateCompleteXMLString(providerSiamXMLMap);
            AddUnmanageProperties(pluginPropertiesDictionary, this);
            return ReturnType.SUCCESS;
        }
    }
}
