/*
 * Builds the configuration-item settings for the TPM firmware update policy. Each incoming plugin
 * property becomes a script setting whose discovery and remediation PowerShell are generated by
 * PSGenerator from SIAM get, put or exec XML against the HP_TPMFirmware provider. The constructor
 * sets the feature type, script templates and provider entry that InitializeCISettingsDictionary
 * later reads. targetVersion is turned into a read of CurrentTPMVersion plus an UpdateTPMFirmware
 * exec call that also carries the reboot property, while FeatureType, Unmanage and every property
 * of an unmanaged plugin get placeholder scripts.
 */
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using IXVEVO.Server.MIK.SDKCore;

namespace IXVEVO.Server.MIK.SDK.Plugins
{
    using System;
    using System.Collections.Generic;

    class TPMFirmwareUpdatePlugin : MIKPlugin
    {
        /// <summary>
        /// Registers only the provider entry; feature type, names and script templates stay unset
        /// on this path.
        /// </summary>
        public TPMFirmwareUpdatePlugin() { FillProviderInfo(); }
        public TPMFirmwareUpdatePlugin(MIKSCCM mikSCCM, string sBaselineName = "") : base(mikSCCM, sBaselineName)
        {
            featureType = FeatureType.TPM_FIRMWARE_UPDATE_POLICY;
            SetPluginName(featureType, sBaselineName);
            sPluginDescription = "MIK TPM Firmware Update Policy";
            sProgressMessageSubString = "TPM Firmware Update Policy";
            // Template resource names are built from the MIKPlugin namespace, so the scripts must
            // be embedded under that namespace's Scripts.Templates folder.
            sTemplateResourceNameDiscoveryScript = string.Format("{0}.Scripts.Templates.TPMFirmware-Discovery.ps1", typeof(MIKPlugin).Namespace);
            sTemplateResourceNameRemediationScript = string.Format("{0}.Scripts.Templates.TPMFirmware-Remediation.ps1", typeof(MIKPlugin).Namespace);
            // Must run before InitializeCISettingsDictionary, which fails when no provider entry
            // exists.
            FillProviderInfo();

            addOnPluginPropertiesStoreList.Add("FeatureType",1 );
            sPasswordAttributeName = "withPassword";
        }

        public override void FillProviderInfo()
        {
            try
            {
                // Any exception from this add, for example a key that is already present when both
                // a base path and this class fill the dictionary, is logged rather than rethrown.
                providerInfoDictionary.Add("HP_TPMFirmware", new ProviderInfo("root\\IXVEVO\\InstrumentedServices\\v1", "HP_TPMFirmware","exec"));
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
            }
        }

       
        /// <summary>
        /// Returns FAILURE on a generator init error, a missing provider, a targetVersion without
        /// reboot, or a null generated script. Settings added before such a return stay in
        /// ciPropertiesDictionary.
        /// </summary>
        public override ReturnType InitializeCISettingsDictionary(Dictionary<string, Object> pluginPropertiesDictionary,string policyGUID = "", string policyVersion = "")
        {
            // The generator is created lazily once and reused on later calls; a positive init
            // result counts as failure.
            if (psGenerator == null)
            {
                psGenerator = new PSGenerator(this);
                if (psGenerator.InitializePSGenerator() > 0)
                {
                    log.Error("Unable to Initialize PS Generator");
                    return ReturnType.FAILURE;
                }
            }
            // Writes into the caller's dictionary before the loop starts, so the collection is not
            // modified while it is being enumerated.
            if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
            {
                pluginPropertiesDictionary.Add("FeatureType", GetPluginName(featureType));
            }

            bool isPluginUnmanage = IsPluginUnmanaged(pluginPropertiesDictionary);
            
            Dictionary<string, MIKSiamXml> providerMIKSiamXmlDictionary = new Dictionary<string, MIKSiamXml>();

            foreach (KeyValuePair<string, object> pluginProperty in pluginPropertiesDictionary)
            {
                String pluginPropertyName = pluginProperty.Key;
                dynamic pluginPropertyValue = pluginProperty.Value;

                if (!pluginPropertiesIgnoreList.ContainsKey(pluginPropertyName))
                {
                    ProviderInfo providerInfo = null;
                    // Only the first provider entry is used; the break ends the loop after one
                    // pass, so every property maps to the same provider class.
                    foreach (KeyValuePair<string, ProviderInfo> entry in providerInfoDictionary)
                    {
                        providerInfo = entry.Value;
                        if (!providerMIKSiamXmlDictionary.ContainsKey(providerInfo.sProviderClassName))
                        {
                            providerMIKSiamXmlDictionary.Add(providerInfo.sProviderClassName, new MIKSiamXml());
                        }
                        break;
                    }
                    // Null here means providerInfoDictionary was empty.
                    if(providerInfo == null)
                    {
                        log.Error("Unable to retrieve the provider information");
                        return ReturnType.FAILURE;
                    }
                    MIKSiamXml siamXmlObj;
                    providerMIKSiamXmlDictionary.TryGetValue(providerInfo.sProviderClassName, out siamXmlObj);
                    string ciSettingName = pluginPropertyName;
                    string ciscript = "";
                    string remediationScript = "";

                    // reboot gets no setting of its own; its value is consumed only as an exec
                    // parameter of targetVersion.
                    if (!pluginPropertyName.Equals("reboot"))
                    {
                        if (pluginPropertyName.Equals("FeatureType") || pluginPropertyName.Equals("Unmanage") || isPluginUnmanage)
                        {
                            ciscript = string.Format("Write-Host \"{0}\"", pluginPropertyValue);
                            // Remediation just exits with 0, so these settings never change the
                            // device.
                            remediationScript = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                        }
                        else if(pluginPropertyName.Equals("targetVersion"))
                        {
                            string exemethod = "UpdateTPMFirmware";
                            dynamic value = pluginPropertyValue;
                            dynamic reboot_value;
                            // The lookup covers the whole dictionary, so it works whether reboot
                            // comes before or after targetVersion.
                            if(!pluginPropertiesDictionary.TryGetValue("reboot", out reboot_value))
                            {
                                log.Error("Unable to receive required parameter from UI");
                                return ReturnType.FAILURE;
                            }
                            // Discovery reads CurrentTPMVersion, while the compliance rule still
                            // compares against the requested version, e.g. discovery returning
                            // 7.61 against a target of 7.63 is non-compliant and triggers the
                            // exec.
                            pluginPropertyName = "CurrentTPMVersion";
                            MIKSiamXml getSiamXml = new MIKSiamXml();
                            getSiamXml.CreateSiamGetXml(pluginPropertyName);
                            string get = FormatXMLString(getSiamXml.GetXMLString());
                            MIKSiamXml execSiamXml = new MIKSiamXml();
                            execSiamXml.CreateSiamExecXml(exemethod);
                            // The exec call passes both the target version and the reboot flag to
                            // UpdateTPMFirmware.
                            execSiamXml.CreateSiamExecXmlMethodParameter("targetVersion", value);
                            execSiamXml.CreateSiamExecXmlMethodParameter("reboot", reboot_value);
                            string exe = FormatXMLString(execSiamXml.GetXMLString());
                            ciscript = psGenerator.GeneratePSDiscoveryContent(featureType, sPluginName, providerInfo, pluginPropertyName, value, get);
                            remediationScript = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, providerInfo, get, exe, pluginPropertyName, value);
                            // Restores the name so the setting, compliance rule and dictionary key
                            // are all targetVersion rather than CurrentTPMVersion.
                            pluginPropertyName = ciSettingName = "targetVersion";
                        }
                        else
                        {                                
                            MIKSiamXml getSiamXml = new MIKSiamXml();
                            getSiamXml.CreateSiamGetXml(pluginPropertyName);
                            string get = FormatXMLString(getSiamXml.GetXMLString());
                            MIKSiamXml putSiamXml = new MIKSiamXml();
                            putSiamXml.CreateSiamPutXml(pluginPropertyName, pluginPropertyValue);
                            // Besides the per-property put, the value is also accumulated in the
                            // shared provider XML that GenerateCompleteXMLString consumes;
                            // targetVersion is not added there.
                            siamXmlObj.CreateSiamPutXml(pluginPropertyName, pluginPropertyValue);
                            string put = FormatXMLString(putSiamXml.GetXMLString());
                            ciscript = psGenerator.GeneratePSDiscoveryContent(featureType, sPluginName, providerInfo, pluginPropertyName, pluginPropertyValue, get);
                            remediationScript = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, providerInfo, get, put, pluginPropertyName, pluginPropertyValue);
                        }
                        if (ciscript == null || remediationScript == null)
                        {
                            return ReturnType.FAILURE;
                        }
                        ScriptCISetting scriptCISetting = new ScriptCISetting(ciSettingName, CISettingType.SCRIPT, DataType.String, ciscript, remediationScript);                            
                        // Compliance means the discovery output equals the supplied value exactly.
                        CIComplianceRule cIComplianceRule = new CIComplianceRule(pluginPropertyName, ExpressionOperator.IsEquals, pluginPropertyValue);
                        CIProperty<ScriptCISetting> cIProperty = new CIProperty<ScriptCISetting>(scriptCISetting, cIComplianceRule);
                        ciPropertiesDictionary.Add(pluginPropertyName, cIProperty);
                    }                        
                }
                
            }
          

            // Runs once after all properties, using the accumulated put requests for each provider
            // class.
            GenerateCompleteXMLString(providerMIKSiamXmlDictionary);

            // Unmanage properties are added last, after the per-property settings have been built.
            AddUnmanageProperties(pluginPropertiesDictionary, this);

            return ReturnType.SUCCESS;
        }

        
    }

}
