/*
 * Turns a dictionary of Work Wise policy properties into script-based configuration item settings.
 * Construction records the feature type, names, template script resources and a single WMI
 * provider entry. InitializeCISettingsDictionary then builds, for each property not in the ignore
 * list, a discovery script, a remediation script and an equality compliance rule. It also collects
 * all put values for the provider into one XML document, which is passed to
 * GenerateCompleteXMLString. Unmanaged plugins, and the FeatureType and Unmanage keys, get fixed
 * echo scripts instead of generated ones.
 */
using System;
using System.Collections.Generic;
using IXVEVO.Server.MIK.Common;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.CustomSettings.Discovery;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.CustomSettings;
using Microsoft.ConfigurationManagement.ManagementProvider;
using System.Management;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using IXVEVO.Server.MIK.SDKCore;

namespace IXVEVO.Server.MIK.SDK.Plugins
{
    class WorkWisePlugin : MIKPlugin
    {
        /// <summary>
        /// This constructor only registers the provider. The names, description and template
        /// resources are set only by the other constructor.
        /// </summary>
        public WorkWisePlugin()
        {
            FillProviderInfo();
        }
        /// <summary>
        /// Parameterized Constructor for MIK Plugin for Work Wise Policy
        /// </summary>
        public WorkWisePlugin(MIKSCCM mikSCCM, string sBaselineName = "")
            : base(mikSCCM, sBaselineName)
        {
            featureType = FeatureType.WORK_WISE_POLICY;
            SetPluginName(featureType, sBaselineName);
            sPluginDescription = "MIK Work Wise Policy";
            sProgressMessageSubString = "Work Wise Policy";
            // Template resource names are built from the namespace of MIKPlugin, so they depend on
            // where that base type lives, not on this class.
            sTemplateResourceNameDiscoveryScript = string.Format("{0}.Scripts.Templates.WorkWise-Discovery.ps1", typeof(MIKPlugin).Namespace);
            sTemplateResourceNameRemediationScript = string.Format("{0}.Scripts.Templates.WorkWise-Remediation.ps1", typeof(MIKPlugin).Namespace);
            FillProviderInfo();
            addOnPluginPropertiesStoreList.Add("FeatureType", 1);
        }

        public override void FillProviderInfo()
        {
            try
            {
                // Registers one provider: the HP_WorkWiseManagedFeatures class in the given WMI
                // namespace, with the put method. An exception from the add is logged and
                // swallowed, so the caller continues.
                providerInfoDictionary.Add("HP_WorkWiseManagedFeatures",
                                        new ProviderInfo("root\\IXVEVO\\InstrumentedServices\\v1",
                                                        "HP_WorkWiseManagedFeatures",
                                                        "put"));
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred",ex,"FillProviderInfo");
            }
        }

        public override ReturnType InitializeCISettingsDictionary(Dictionary<string, object> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
        {
            // The PowerShell generator is created once and then reused. A positive return from
            // InitializePSGenerator counts as failure, and psGenerator stays set for the next
            // call.
            if (psGenerator == null)
            {
                psGenerator = new PSGenerator(this);
                if (psGenerator.InitializePSGenerator() > 0)
                {
                    log.Error("Unable to Initialize PS Generator", "InitializeCISettingsDictionary");
                    return ReturnType.DCM_FAILURE;
                }
            }

            // The caller's dictionary is changed here, before the loop, so FeatureType is also
            // processed as a property below.
            if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
            {
                pluginPropertiesDictionary.Add("FeatureType", GetPluginName(featureType));
            }

            bool bUnmanage = IsPluginUnmanaged(pluginPropertiesDictionary);

            Dictionary<string, MIKSiamXml> sccmXmlDictionary = new Dictionary<string, MIKSiamXml>();
            
            foreach (KeyValuePair<string, object> pluginPropertiesEntry in pluginPropertiesDictionary)
            {
                string sKey = pluginPropertiesEntry.Key;
                dynamic oValue = pluginPropertiesEntry.Value;

                //Check for properties that needs to be ignored in the ignore list
                if (pluginPropertiesIgnoreList.ContainsKey(sKey))
                    continue;

                // Only the first provider entry is ever used, since both branches of the inner
                // loop break. Its class name gets one shared put XML, created for the first
                // property.
                ProviderInfo providerInfo = null;

                //We are currently processing properties that belong to only one provider
                foreach (KeyValuePair<string, ProviderInfo> providerEntry in providerInfoDictionary)
                {
                    providerInfo = providerEntry.Value;

                    if (sccmXmlDictionary.ContainsKey(providerInfo.sProviderClassName))
                        break;
                    else
                        sccmXmlDictionary.Add(providerInfo.sProviderClassName, new MIKSiamXml());

                    break;
                }
                
                // An empty provider dictionary leaves providerInfo null and fails the whole call.
                if (providerInfo == null)
                {
                    log.Error("Unable to retrieve the provider information", "InitializeCISettingsDictionary");
                    return ReturnType.DCM_FAILURE;
                }

                MIKSiamXml siamSccmPutXml;
                sccmXmlDictionary.TryGetValue(providerInfo.sProviderClassName, out siamSccmPutXml);

                MIKSiamXml siamGetXml = new MIKSiamXml();
                siamGetXml.CreateSiamGetXml(sKey);
                string sGetPropertyContent = FormatXMLString(siamGetXml.GetXMLString());

                string sDiscoveryScript, sRemediationScript;

                // For example, with the plugin unmanaged and a value of 5, discovery is Write-Host
                // "5", and remediation writes 0 and exits with code 0.
                if (sKey.Equals("FeatureType") || sKey.Equals("Unmanage") || bUnmanage)
                {
                    sDiscoveryScript = string.Format("Write-Host \"{0}\"", oValue);
                    sRemediationScript = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                }
                else
                {
                    MIKSiamXml siamPutXml = new MIKSiamXml();
                    siamPutXml.CreateSiamPutXml(sKey, oValue);
                    // The per-key put XML goes into this setting's remediation script. The same
                    // key and value are also appended to the shared provider XML.
                    siamSccmPutXml.CreateSiamPutXml(sKey, oValue);

                    string sSccmPutContent = FormatXMLString(siamPutXml.GetXMLString());

                    sDiscoveryScript = psGenerator.GeneratePSDiscoveryContent(featureType,
                                                                    sPluginName,
                                                                    providerInfo,
                                                                    sKey,
                                                                    oValue,
                                                                    sGetPropertyContent);

                    sRemediationScript = psGenerator.GeneratePSRemediationContent(featureType,
                                                                    sPluginName,
                                                                    providerInfo,
                                                                    sGetPropertyContent,
                                                                    sSccmPutContent,
                                                                    sKey,
                                                                    oValue);

                }

                // Returning here, like the failure returns above, leaves the settings already
                // added for earlier keys in ciPropertiesDictionary.
                if (sDiscoveryScript == null || sRemediationScript == null)
                    return ReturnType.DCM_FAILURE;

                ScriptCISetting ciSetting = new ScriptCISetting(sKey, CISettingType.SCRIPT, Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.DataType.String, sDiscoveryScript, sRemediationScript);
                // Each setting reports a string and is compliant when that string equals the
                // property value.
                CIComplianceRule ciComplianceRule = new CIComplianceRule(sKey, ExpressionOperator.IsEquals, oValue);

                CIProperty<ScriptCISetting> ciProperty = new CIProperty<ScriptCISetting>(ciSetting, ciComplianceRule);

                ciPropertiesDictionary.Add(sKey, ciProperty);
            }

            // This runs only after every property succeeded, with the shared XML holding the put
            // values of all managed keys.
            GenerateCompleteXMLString(sccmXmlDictionary);

            AddUnmanageProperties(pluginPropertiesDictionary, this);

            return ReturnType.SUCCESS;
        }
    }
}
