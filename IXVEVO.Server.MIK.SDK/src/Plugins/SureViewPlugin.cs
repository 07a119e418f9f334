/*
 * Builds SCCM configuration-item settings for a Sure View policy on IXVEVO devices. Each entry in
 * the plugin's property dictionary that is not on the ignore list becomes a script setting with a
 * discovery script, a remediation script and an equality compliance rule. Managed settings carry
 * password-protected put XML under the first registered provider, and that XML is also collected
 * per provider class for a combined document. The PS generator is created on first use, so
 * InitializeCISettingsDictionary needs no earlier setup call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Server.MIK.SDK;
using IXVEVO.Server.MIK.Common;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement;
using System.Security;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using System.Security.Cryptography.X509Certificates;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ApplicationManagement.MsiInstaller;

namespace IXVEVO.Server.MIK.SDK.Plugins
{
    /// <summary>
    /// Plugin for the SURE_VIEW_POLICY feature type, with a single "HP_SureView" provider entry.
    /// </summary>
    class SureViewPlugin: MIKPlugin
    {
        /// <summary>
        /// Registers only the provider entry; the feature type, name, description and script
        /// templates stay at their base-class values.
        /// </summary>
        public SureViewPlugin()
        {
            FillProviderInfo();
        }
        public SureViewPlugin(MIKSCCM mikSCCM, string sBaselineName = "")
            : base(mikSCCM, sBaselineName)
        {
            featureType = FeatureType.SURE_VIEW_POLICY;
            SetPluginName(featureType, sBaselineName);
            sPluginDescription = "MIK Sure View Policy";
            sProgressMessageSubString = "Sure View Policy";
            // Resource names are built from MIKPlugin's namespace, so the templates must be
            // embedded under "<namespace>.Scripts.Templates".
            sTemplateResourceNameDiscoveryScript
                = string.Format("{0}.Scripts.Templates.SureView-Discovery.ps1", typeof(MIKPlugin).Namespace);
            sTemplateResourceNameRemediationScript
                = string.Format("{0}.Scripts.Templates.SureView-Remediation.ps1", typeof(MIKPlugin).Namespace);

            FillProviderInfo();
            // Key whose value InitializeCISettingsDictionary reads as the BIOS password; without
            // it that method fails.
            sPasswordAttributeName = "withPassword";
            addOnPluginPropertiesStoreList.Add("FeatureType", 1);
        }
        /// <summary>
        /// Adds the provider under the key "HP_SureView"; if that key already exists,
        /// Dictionary.Add throws and the exception is only logged.
        /// </summary>
        public override void FillProviderInfo()
        {
            try
            {
                providerInfoDictionary.Add("HP_SureView", new ProviderInfo(@"root\IXVEVO\InstrumentedServices\v1", "HP_SureView", "put"));
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
            }
        }
        public override ReturnType InitializeCISettingsDictionary(Dictionary<string, dynamic> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
        {
            if (psGenerator == null)
            {
                psGenerator = new PSGenerator(this);
                // Any result above zero counts as failure, so zero or a negative value lets
                // generation continue.
                if (psGenerator.InitializePSGenerator() > 0)
                {
                    log.Error("Unable to Initialize PS Generator");
                    return ReturnType.FAILURE;
                }
            }

            // A missing FeatureType entry is filled with the plugin name, so it still gets its own
            // bypass setting below.
            if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
            {
                pluginPropertiesDictionary.Add("FeatureType", GetPluginName(featureType));
            }
            Boolean bUnmanage = IsPluginUnmanaged(pluginPropertiesDictionary);

            string sBIOSPasswordString = "";
            if (pluginPropertiesDictionary.ContainsKey(sPasswordAttributeName))
            {
                sBIOSPasswordString = pluginPropertiesDictionary[sPasswordAttributeName];
            }
            else
            {
                log.Error("BIOS Password missing from plugin dictionary");
                return ReturnType.FAILURE;
            }

            Dictionary<string, MIKSiamXml> providerClassNameSiamXMLDictionary = new Dictionary<string, MIKSiamXml>();
            // Each non-ignored property becomes one CI setting keyed by its name.
            foreach (KeyValuePair<string, object> kvp in pluginPropertiesDictionary)
            {
                string propertyName = kvp.Key;
                dynamic objectValue = kvp.Value;
                if (!pluginPropertiesIgnoreList.ContainsKey(propertyName))
                {
                    ProviderInfo providerInfo = null;
                    // Only the first provider entry is used, because the loop breaks after one
                    // pass; its class gets one shared put-XML builder, created the first time it
                    // is needed.
                    foreach (KeyValuePair<string, ProviderInfo> kvpProvider in providerInfoDictionary)
                    {
                        providerInfo = kvpProvider.Value;
                        if (!providerClassNameSiamXMLDictionary.ContainsKey(providerInfo.sProviderClassName))
                        {
                            providerClassNameSiamXMLDictionary.Add(providerInfo.sProviderClassName, new MIKSiamXml());
                        }
                        break;
                    }
                    // This is reached only when providerInfoDictionary is empty, for example when
                    // FillProviderInfo failed to add its entry.
                    if (providerInfo == null)
                    {
                        log.Error("Unable to retrieve the provider information");
                        return ReturnType.FAILURE;
                    }

                    MIKSiamXml clientSiamXML;
                    providerClassNameSiamXMLDictionary.TryGetValue(providerInfo.sProviderClassName, out clientSiamXML);

                    // The get XML is used by both discovery and remediation for the generated
                    // scripts.
                    MIKSiamXml discoverySiamGetXML = new MIKSiamXml();
                    discoverySiamGetXML.CreateSiamGetXml(propertyName);
                    string sSiamGetXMLString = FormatXMLString(discoverySiamGetXML.GetXMLString());
                    string sDiscoveryScriptContent;
                    string sRemediationScriptContent;

                    // FeatureType and Unmanage are bookkeeping entries, and an unmanaged policy
                    // must not touch the device, so these settings get a discovery script that
                    // only echoes the requested value and a remediation script that always reports "0".
                    if ((propertyName.Equals("FeatureType") || propertyName.Equals("Unmanage")) || bUnmanage)
                    {
                        sDiscoveryScriptContent = String.Format("Write-Host \"{0}\"", objectValue);
                        sRemediationScriptContent = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                    }
                    else
                    {
                        // The per-setting put XML goes into this setting's remediation script,
                        // while clientSiamXML gathers the same put for every managed property for
                        // GenerateCompleteXMLString.
                        MIKSiamXml remediationSiamXML = new MIKSiamXml();
                        remediationSiamXML.CreateSiamPutXmlWithPassword(propertyName, objectValue, sBIOSPasswordString);
                        clientSiamXML.CreateSiamPutXmlWithPassword(propertyName, objectValue, sBIOSPasswordString);
                        string sSiamPutXMLString = FormatXMLString(remediationSiamXML.GetXMLString());

                        sDiscoveryScriptContent = psGenerator.GeneratePSDiscoveryContent(
                            featureType, sPluginName, providerInfo, propertyName, objectValue, sSiamGetXMLString);

                        sRemediationScriptContent = psGenerator.GeneratePSRemediationContent(
                            featureType, sPluginName, providerInfo, sSiamGetXMLString, sSiamPutXMLString, propertyName, objectValue);
                    }
                    // A null script stops the whole run with FAILURE, but settings added on
                    // earlier passes stay in ciPropertiesDictionary.
                    if (sDiscoveryScriptContent == null || sRemediationScriptContent == null)
                    {
                        return ReturnType.FAILURE;
                    }
                    ScriptCISetting scriptCISetting
                        = new ScriptCISetting(propertyName, CISettingType.SCRIPT, DataType.String, sDiscoveryScriptContent, sRemediationScriptContent);
                    // Compliance means the discovery output equals the requested value; bypassed
                    // settings echo that value, so they always comply.
                    CIComplianceRule ciComplianceRule = new CIComplianceRule(propertyName, ExpressionOperators.ExpressionOperator.IsEquals, objectValue);
                    CIProperty<ScriptCISetting> ciProperty = new CIProperty<ScriptCISetting>(scriptCISetting, ciComplianceRule);
                    // Keys are property names, so each name can be added only once per instance; a
                    // repeat makes Dictionary.Add throw.
                    ciPropertiesDictionary.Add(propertyName, ciProperty);
                }
            }

            // Runs after the loop, so the combined XML holds puts for every managed property.
            GenerateCompleteXMLString(providerClassNameSiamXMLDictionary);
            // Runs last, after every setting has been added to ciPropertiesDictionary.
            AddUnmanageProperties(pluginPropertiesDictionary, this);
            return ReturnType.SUCCESS;
        }
    }
}
