/*
 * Turns a power-management policy's property dictionary into per-setting compliance entries, each
 * a pair of detection and remediation PowerShell scripts. The constructor sets the feature type,
 * the script template resource names and the provider entry. InitializeCISettingsDictionary then
 * walks the properties. Bookkeeping keys, and every key of an unmanaged plugin, get a fixed echo
 * script. All other keys get scripts generated from SIAM get and put XML. After the loop, the
 * accumulated put XML is combined, unmanage properties are added, and the entries are passed on.
 */
using System;
using System.Collections.Generic;
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.SDKCore;

namespace IXVEVO.Server.MIK.SDK.Plugins
{
    class PowerMgmtPlugin : MIKPlugin
    {
        /// <summary>
        /// Only registers provider info; feature type, names and script templates stay unset on
        /// this path.
        /// </summary>
        public PowerMgmtPlugin()
        {
            FillProviderInfo();
        }

        public PowerMgmtPlugin(MIKSCCM mikSCCM, string sBaselineName = "") : base(mikSCCM, sBaselineName)
        {
            featureType = FeatureType.POWER_MGMT_POLICY;
            SetPluginName(featureType, sBaselineName);

            sPluginDescription = "MIK Power Management Policy";
            sProgressMessageSubString = "Power Management Policy";

            // Resource names are built from the MIKPlugin base class namespace, not this class's
            // namespace.
            sTemplateResourceNameDiscoveryScript = string.Format("{0}.Scripts.Templates.PowerMgmt-Discovery.ps1", typeof(MIKPlugin).Namespace);
            sTemplateResourceNameRemediationScript = string.Format("{0}.Scripts.Templates.PowerMgmt-Remediation.ps1", typeof(MIKPlugin).Namespace);

            FillProviderInfo();

            // Both keys are ones this plugin produces itself: FeatureType is inserted into the
            // properties when missing, and PeakPowerSetter is the compliance key created for
            // PeakPower.
            addOnPluginPropertiesStoreList.Add("FeatureType", 1);
            addOnPluginPropertiesStoreList.Add("PeakPowerSetter", 1);
        }

        public override void FillProviderInfo()
        {
            try
            {
                // Dictionary.Add throws on a duplicate key; the catch logs it instead of letting
                // the constructor fail.
                providerInfoDictionary.Add(@"SW_PeakShift", new ProviderInfo(@"root\IXVEVO\InstrumentedServices\v1", "SW_PeakShift", "put"));
            }
            catch(Exception ex)
            {
                log.Error("Exception occurred", ex);
            }
        }

        public override ReturnType InitializeCISettingsDictionary(Dictionary<string, object> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
        {
            // The generator is created once and reused. It stays assigned even when initialization
            // returns a positive (failure) value, so a later call skips this block.
            if (psGenerator == null)
            {
                psGenerator = new PSGenerator(this);

                if (psGenerator.InitializePSGenerator() > 0)
                {
                    log.Error("Unable to Initialize PS Generator");
                    return ReturnType.SUCCESS_ERR;
                }
            }

            // Inserting FeatureType here gives it its own compliance entry through the loop below.
            if(!pluginPropertiesDictionary.ContainsKey("FeatureType"))
            {
                pluginPropertiesDictionary.Add("FeatureType", GetPluginName(featureType));
            }

            bool isPluginUnmanaged = IsPluginUnmanaged(pluginPropertiesDictionary);

            Dictionary<string, MIKSiamXml> mikSiamXmlDictionary = new Dictionary<string, MIKSiamXml>();

            Dictionary<string, PluginComplianceData> pluginComplianceSettingsDictionary = new Dictionary<string, PluginComplianceData>();

            foreach (KeyValuePair<string, object> pair in pluginPropertiesDictionary)
            {
                string key = pair.Key;
                dynamic value = pair.Value;

                if (!pluginPropertiesIgnoreList.ContainsKey(key))
                {
                    ProviderInfo providerInfo = null;

                    // Only the first provider entry is examined, since both paths break. The first
                    // time a class is seen, an empty MIKSiamXml is created for it. With the single
                    // SW_PeakShift entry, every property maps to that class.
                    foreach (KeyValuePair<string, ProviderInfo> providerInfoPair in providerInfoDictionary)
                    {
                        providerInfo = providerInfoPair.Value;
                        if (mikSiamXmlDictionary.ContainsKey(providerInfo.sProviderClassName))
                        {
                            break;
                        }
                        mikSiamXmlDictionary.Add(providerInfo.sProviderClassName, new MIKSiamXml());
                        break;
                    }

                    // Reached only when providerInfoDictionary is empty.
                    if (providerInfo == null)
                    {
                        log.Error("Unable to retrieve the provider information");
                        return ReturnType.SUCCESS_ERR;
                    }

                    MIKSiamXml mikSiamXml = null;
                    mikSiamXmlDictionary.TryGetValue(providerInfo.sProviderClassName, out mikSiamXml);

                    MIKSiamXml mikSiamXmlForCompliance = new MIKSiamXml();
                    mikSiamXmlForCompliance.CreateSiamGetXml(key);
                    string detectScriptInputForCompliance = FormatXMLString(mikSiamXmlForCompliance.GetXMLString());

                    // The detect script echoes the value, and the remediation writes 0 and exits
                    // with code 0.
                    if ((key.Equals("FeatureType") || key.Equals("Unmanage")) || isPluginUnmanaged)
                    {
                        string detectScript = String.Format("Write-Host \"{0}\"", value);
                        string remediateScript = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                        pluginComplianceSettingsDictionary.Add(key, new PluginComplianceData(key, value, detectScript, remediateScript));
                    }
                    else
                    {                        
                        // Values on this path must be strings, or the cast throws. Quotes are
                        // escaped with the PowerShell backtick, so a"b becomes a`"b.
                        string convertedValue = ((string)value).Replace("\"", "`\"");
                        // PeakPower ends up with two entries: this fixed one under its own key,
                        // and the generated scripts under PeakPowerSetter below.
                        if (key.Equals("PeakPower"))
                        {
                            string detectScript = String.Format("Write-Host \"{0}\"", convertedValue);
                            string remediateScript = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                           
                            pluginComplianceSettingsDictionary.Add(key, new PluginComplianceData(key, value, detectScript, remediateScript));
                        }

                        // This XML holds only the current key and feeds this key's remediation
                        // script. The line after it accumulates the key into the shared per-class
                        // XML.
                        MIKSiamXml siamXmlForAdd = new MIKSiamXml();
                        siamXmlForAdd.CreateSiamPutXml(key, value);

                        mikSiamXml.CreateSiamPutXml(key, value);
                        string sRemediationXML = FormatXMLString(siamXmlForAdd.GetXMLString());

                        // Single quotes in the remediation XML become double quotes before it is
                        // embedded in the script.
                        sRemediationXML = sRemediationXML.Replace('\'', '"');

                        string detectScript1 = psGenerator.GeneratePSDiscoveryContent(featureType, sPluginName, providerInfo, key, convertedValue, detectScriptInputForCompliance);
                        string remediateScript1 = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, providerInfo, detectScriptInputForCompliance, sRemediationXML, key, convertedValue);

                        if (key.Equals("PeakPower"))
                        {
                            // The stored value is a fixed placeholder string rather than the
                            // PeakPower value.
                            pluginComplianceSettingsDictionary.Add("PeakPowerSetter", new PluginComplianceData("PeakPowerSetter", "PeakPowerSetterValue", detectScript1, remediateScript1));
                        }
                        else
                        {
                            pluginComplianceSettingsDictionary.Add(key, new PluginComplianceData(key, value, detectScript1, remediateScript1));
                        }
                    }
                }
            }
            // Consumes the per-class XML built up by the loop, so it must run after every key has
            // been processed.
            GenerateCompleteXMLString(mikSiamXmlDictionary);
            AddUnmanageProperties(pluginPropertiesDictionary, this);
            return AddDataToCIPropertiesDictionary(pluginComplianceSettingsDictionary);
        }
    }
}
