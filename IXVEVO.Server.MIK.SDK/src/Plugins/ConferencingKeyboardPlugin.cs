/*
 * Turns a dictionary of collaboration keyboard policy properties into script-based configuration
 * item settings. For each property not in pluginPropertiesIgnoreList it builds a SIAM get XML and
 * then picks the scripts: simple echo scripts for the feature type, the Unmanage flag or an
 * unmanaged plugin, and otherwise PowerShell discovery and remediation scripts from psGenerator.
 * The values of the other properties are also gathered into one packet per provider class. The
 * constructor that takes MIKSCCM sets the feature type, names, template resources and provider
 * info that InitializeCISettingsDictionary then reads.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.SDKCore;

namespace IXVEVO.Server.MIK.SDK.Plugins
{
    class ConferencingKeyboardPlugin : MIKPlugin
    {
        /// <summary>
        /// Fills only the provider info. It does not set featureType, the plugin name or the script
        /// template names.
        /// </summary>
        public ConferencingKeyboardPlugin() : base()
        {
            FillProviderInfo();
        }

        public ConferencingKeyboardPlugin(MIKSCCM mikSCCM, string sBaselineName= "") : base(mikSCCM, sBaselineName)
        {
            featureType = FeatureType.CONFERENCING_KEYBOARD_POLICY;
            SetPluginName(featureType, sBaselineName);
            sPluginDescription = "MIK Collaboration Keyboard Policy";
            sProgressMessageSubString = "Collaboration Keyboard Policy";

            // The names are built from MIKPlugin's namespace, not this class's, so the two
            // templates must be embedded under that namespace.
            sTemplateResourceNameDiscoveryScript = string.Format("{0}.Scripts.Templates.ConferencingKeyboard-Discovery.ps1", typeof(MIKPlugin).Namespace);
            sTemplateResourceNameRemediationScript = string.Format("{0}.Scripts.Templates.ConferencingKeyboard-Remediation.ps1", typeof(MIKPlugin).Namespace);

            FillProviderInfo();

            sPasswordAttributeName = "withPassword";
            addOnPluginPropertiesStoreList.Add("FeatureType", 1);
        }

        public override void FillProviderInfo()
        {
            try
            {
                // Dictionary.Add throws if the key is already present. The catch logs the error
                // and keeps the existing entry, so a repeated call does not stop construction.
                providerInfoDictionary.Add("SW_HPCKProvider", new ProviderInfo(@"root\IXVEVO\InstrumentedServices\v1", "SW_HPCKProvider", "put"));
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
            }
        }

        public override ReturnType InitializeCISettingsDictionary(Dictionary<string, object> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
        {
            // The generator is created once and reused on later calls. A positive result from
            // InitializePSGenerator counts as failure.
            if (null == psGenerator)
            {
                psGenerator = new PSGenerator(this);
                if (psGenerator.InitializePSGenerator() > 0)
                {
                    log.Error("Unable to Initialize PS Generator");
                    return ReturnType.ERROR;
                }
            }

            // Without a caller-supplied FeatureType, the plugin name is added, so a FeatureType
            // setting is produced unless that key is in the ignore list.
            if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
            {
                pluginPropertiesDictionary.Add("FeatureType", GetPluginName(featureType));
            }

            // When this is true, every property falls into the echo-script branch below.
            bool isPluginUnmanaged = IsPluginUnmanaged(pluginPropertiesDictionary);

            Dictionary<string, MIKSiamXml> featureSpecificPacketDictionary = new Dictionary<string, MIKSiamXml>();

            foreach (KeyValuePair<string, object> argPair in pluginPropertiesDictionary)
            {
                string argName = argPair.Key;
                dynamic argValue = argPair.Value;
                if (!pluginPropertiesIgnoreList.ContainsKey(argName))
                {
                    ProviderInfo providerInfo = null;
                    // Both paths through this body break on the first pass, so only the first
                    // provider entry is used. Its packet is created the first time a property
                    // reaches this loop.
                    foreach (KeyValuePair<string, ProviderInfo> entry in providerInfoDictionary)
                    {
                        providerInfo = entry.Value;
                        if (featureSpecificPacketDictionary.ContainsKey(providerInfo.sProviderClassName))
                        {
                            break;
                        }

                        featureSpecificPacketDictionary.Add(providerInfo.sProviderClassName, new MIKSiamXml());
                        break;
                    }
                    // This stays null only when providerInfoDictionary is empty.
                    if (null == providerInfo)
                    {
                        log.Error("Unable to retrieve the provider information");
                        return ReturnType.ERROR;
                    }

                    MIKSiamXml siamDocument;
                    // siamDocument collects put elements for every managed property, while
                    // getXMLContent and putXMLContent hold only the current one.
                    featureSpecificPacketDictionary.TryGetValue(providerInfo.sProviderClassName, out siamDocument);

                    MIKSiamXml getXMLContent = new MIKSiamXml();
                    getXMLContent.CreateSiamGetXml(argName);
                    string getXMLString = FormatXMLString(getXMLContent.GetXMLString());

                    string discoveryScriptContent;
                    string remediationScriptContent;
                    // Discovery just prints the given value, so the IsEquals rule below always
                    // matches. Remediation prints 0 and exits with 0. These properties are not
                    // added to siamDocument.
                    if (argName.Equals("FeatureType") || argName.Equals("Unmanage") || isPluginUnmanaged)
                    {
                        discoveryScriptContent = String.Format("Write-Host \"{0}\"", argValue);
                        remediationScriptContent = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                    }
                    else
                    {
                        MIKSiamXml putXMLContent = new MIKSiamXml();
                        putXMLContent.CreateSiamPutXml(argName, argValue);
                        siamDocument.CreateSiamPutXml(argName, argValue);
                        string putXMLString = FormatXMLString(putXMLContent.GetXMLString());

                        discoveryScriptContent = psGenerator.GeneratePSDiscoveryContent(featureType, sPluginName, providerInfo, argName, argValue, getXMLString);

                        remediationScriptContent = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, providerInfo, getXMLString, putXMLString, argName, argValue);
                    }

                    // A null script aborts the whole call. Settings already added to
                    // ciPropertiesDictionary for earlier properties stay there.
                    if (null == discoveryScriptContent || null == remediationScriptContent)
                    {
                        return ReturnType.ERROR;
                    }


                    ScriptCISetting ciMaxBrightnessSettingInstance = new ScriptCISetting(argName, CISettingType.SCRIPT, DataType.String, discoveryScriptContent, remediationScriptContent);
                    CIComplianceRule ciComplianceRuleForMaxBrightnessSettingInstance =
                            new CIComplianceRule(typeof(CIComplianceRule), argName, ExpressionOperator.IsEquals, argValue);
                    CIProperty<ScriptCISetting> ciPropertyForMaxBrightnessSettingInstance =
                        new CIProperty<ScriptCISetting>(ciMaxBrightnessSettingInstance, ciComplianceRuleForMaxBrightnessSettingInstance);

                    // Add throws if argName is already a key, for example on a second call that
                    // finds ciPropertiesDictionary not cleared.
                    ciPropertiesDictionary.Add(argName, ciPropertyForMaxBrightnessSettingInstance);
                    continue;
                }
            }
            // Runs only after every property has been added, so the packet carries all put
            // elements.
            GenerateCompleteXMLString(featureSpecificPacketDictionary);

            AddUnmanageProperties(pluginPropertiesDictionary, this);

            return ReturnType.SUCCESS;
        }



    }



}
