/*
 * Turns a plugin's unmanaged flag into script-based configuration settings, one per provider of
 * the plugin's feature type. The constructor loads provider info through the plugin factory.
 * InitializeCISettingsDictionary creates a PowerShell generator if none exists yet and picks exit
 * or enter managed mode from the incoming properties. It then adds a "__Manage-<provider>"
 * property for each provider and builds a script setting with an equality compliance rule for each
 * property it has mapped to a provider. Use the overload that takes a MIKPlugin, because the
 * "__Manage" branch reads provider XML from that stored plugin.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.ExpressionOperators;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.SDK;
using IXVEVO.Server.MIK.SDKCore;

namespace IXVEVO.Server.MIK.SDKCore
{
    internal class MIKPluginUnmanage : MIKPlugin
    {
        /// <summary>
        /// Set only by the two-argument InitializeCISettingsDictionary overload; the "__Manage"
        /// branch reads its providerCompleteXMLStringDictionary.
        /// </summary>
        private MIKPlugin mikPlugin = null;

        public MIKPluginUnmanage(MIKSCCM mikSCCM, FeatureType featureType, string sBaselineName) :base(mikSCCM, sBaselineName)
        {
            this.featureType = featureType;
            this.sPluginName = sBaselineName;
            // Resource names are built from MIKPlugin's namespace, so the templates are resolved
            // as embedded resources under its Scripts.Templates path.
            this.sTemplateResourceNameDiscoveryScript = string.Format("{0}.Scripts.Templates.PluginMgmt-Discovery.ps1", typeof(MIKPlugin).Namespace);
            this.sTemplateResourceNameRemediationScript = string.Format("{0}.Scripts.Templates.PluginMgmt-Remediation.ps1", typeof(MIKPlugin).Namespace);

            // Runs before propertyProviderMapperDictionary is created; it only fills
            // providerInfoDictionary.
            this.FillProviderInfo();

            propertyProviderMapperDictionary = new Dictionary<string, ProviderInfo>();
            sPasswordAttributeName = "withPassword"; /* For XML */
        }

        public override void FillProviderInfo()
        {
            // This local shadows the field; when the factory returns null, providerInfoDictionary
            // is left unchanged.
            MIKPlugin mikPlugin = MIKPluginFactory.GetPlugin(this.m_MIKSCCM, this.featureType);
            if (null != mikPlugin)
            {
                this.providerInfoDictionary = mikPlugin.GetProviderInfo();
            }
        }

        /// <summary>
        /// For provider class "Foo" this writes "__Manage-Foo" with isfoundFalse when the plugin is
        /// unmanaged, otherwise isfoundTrue, and maps that name back to Foo's ProviderInfo.
        /// </summary>
        public void AddUnmanagePropertiesInPluginDictionary(ref Dictionary<string, object> pluginPropertiesDictionary)
        {
            // Evaluated on the dictionary as passed in, before the "Unmanage" entry is removed
            // below.
            bool isPluginUnmanaged = this.IsPluginUnmanaged(pluginPropertiesDictionary);
            foreach (KeyValuePair<string, ProviderInfo> keyValuePair in this.providerInfoDictionary)
            {
                string providerClassName = keyValuePair.Key;
                ProviderInfo providerInfo = keyValuePair.Value;
                string propertyName = string.Format("__Manage-{0}", providerClassName);
                // Dictionary.Add throws on a duplicate key, so this method can run only once per
                // instance for a given provider set.
                this.propertyProviderMapperDictionary.Add(propertyName, providerInfo);
                string isFoundPropertyValue = (isPluginUnmanaged ? isfoundFalse : isfoundTrue);
                // An existing entry is overwritten, so a caller-supplied value never survives.
                if (pluginPropertiesDictionary.ContainsKey(propertyName))
                {
                    pluginPropertiesDictionary[propertyName] = isFoundPropertyValue;
                }
                else
                {
                    pluginPropertiesDictionary.Add(propertyName, isFoundPropertyValue);
                }
                this.addOnPluginPropertiesStoreList.Add(propertyName,1);
            }

            try
            {
                // The source flag is dropped once it has been expanded into per-provider entries;
                // a missing key simply returns false.
                pluginPropertiesDictionary.Remove("Unmanage");
            }
            catch (Exception)
            {
                // Nothing to do
            }
        }

        /// <summary>
        /// Reverses the added "__Manage-" entries in the caller's dictionary, but leaves
        /// propertyProviderMapperDictionary and the removed "Unmanage" entry as they are.
        /// </summary>
        public void RemoveUnmanagePropertiesInPluginDictionary(ref Dictionary<string, object> pluginPropertiesDictionary)
        {
            bool isPluginUnmanaged = this.IsPluginUnmanaged(pluginPropertiesDictionary);
            foreach (KeyValuePair<string, ProviderInfo> keyValuePair in this.providerInfoDictionary)
            {
                string providerClassName = keyValuePair.Key;
                ProviderInfo providerInfo = keyValuePair.Value;
                string propertyName = string.Format("__Manage-{0}", providerClassName);
                if (pluginPropertiesDictionary.ContainsKey(propertyName))
                {
                    pluginPropertiesDictionary.Remove(propertyName);
                }
            }
        }

        public ReturnType InitializeCISettingsDictionary(Dictionary<string, object> pluginPropertiesDictionary, MIKPlugin mikPlugin)
        {
            this.mikPlugin = mikPlugin;
            // Runs without a policy GUID or version.
            return this.InitializeCISettingsDictionary(pluginPropertiesDictionary, "", "");
        }
        public override ReturnType InitializeCISettingsDictionary(Dictionary<string, object> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
        {
            // The generator is created once and reused; a positive status from
            // InitializePSGenerator counts as failure and returns before the dictionary is
            // touched.
            if (null == this.psGenerator)
            {
                psGenerator = new PSGenerator(this);
                int psGeneratorInitializeStatus = psGenerator.InitializePSGenerator();
                if (psGeneratorInitializeStatus > 0)
                {
                    log.Error("Unable to Initialize PS Generator");
                    return ReturnType.INITIALIZE_POLICY_FAILED;
                }
            }

            bool isPluginUnmanaged = this.IsPluginUnmanaged(pluginPropertiesDictionary);
            // The mode is chosen before AddUnmanagePropertiesInPluginDictionary removes the
            // "Unmanage" entry; for example, an unmanaged plugin gives "@exit-managed-mode".
            string mode = (isPluginUnmanaged ? "@exit-managed-mode" : "@enter-managed-mode");
            // This adds and removes keys on the caller's own dictionary object, so the changes are
            // visible after return.
            this.AddUnmanagePropertiesInPluginDictionary(ref pluginPropertiesDictionary);

            
            foreach ( var pluginProperty in pluginPropertiesDictionary)
            {
                string propertyName = pluginProperty.Key;
                dynamic objValue = pluginProperty.Value;
            
                if (this.pluginPropertiesIgnoreList.ContainsKey(propertyName))
                {
                    continue;
                }
                ProviderInfo providerInfo;
                // In the code shown, only AddUnmanagePropertiesInPluginDictionary fills this
                // mapper, so only "__Manage-" properties get past this check.
                if (this.propertyProviderMapperDictionary.TryGetValue(propertyName, out providerInfo) == false)
                {
                    continue;
                }

                string complianceRuleValue; // Used to determine compliance state of the setting
                string propertySetScript;

                if (propertyName.StartsWith("__Manage"))
                {
                    string xmlString = "";
                    // If the provider has no XML entry, TryGetValue sets xmlString to null.
                    mikPlugin.providerCompleteXMLStringDictionary.TryGetValue(providerInfo.sProviderClassName, out xmlString);
                    string providerName = "Manage";
                    providerInfo.sProviderMethodName = "exec";


                    /* Create SIAM based XML */
                    MIKSiamXml mikSiamXml = new MIKSiamXml();
                    // The exec XML carries the mode and passes the provider's full XML as the
                    // "@put" parameter, so remediation restores the provider's settings.
                    mikSiamXml.CreateSiamExecXml(mode);
                    mikSiamXml.CreateSiamExecXmlMethodParameter("@put", xmlString);
                    string restoreSettingsClassScript = FormatXMLString(mikSiamXml.GetXMLString());

                    // The discovery script always reports "Non-Compliant", which the equality rule
                    // below compares with the property's value.
                    complianceRuleValue = "Write-Output \"Non-Compliant\"";
                    propertySetScript = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, providerInfo, "", restoreSettingsClassScript, providerName, objValue);
                }
                else
                {
                    // The script echoes the value itself, so the rule always matches, and
                    // remediation only writes 0 and exits with code 0.
                    complianceRuleValue = string.Format("Write-Output \"{0}\"", objValue);
                    propertySetScript = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                }
                // Only the generator call above can supply a null here; such a property gets no
                // setting.
                if (null == complianceRuleValue || null == propertySetScript)
                {
                    continue;
                }

                ScriptCISetting psScriptCISetting = new ScriptCISetting(propertyName,
                                                                   CISettingType.SCRIPT,
                                                                   Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.DataType.String,
                                                                   complianceRuleValue,
                                                                   propertySetScript);

                // Compliance holds when the script's output equals objValue.
                CIComplianceRule psCIComplianceRule = new CIComplianceRule(propertyName,
                                                         Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators.ExpressionOperator.IsEquals,
                                                         objValue);
                CIProperty<ScriptCISetting> objCIProperty = new CIProperty<ScriptCISetting>(psScriptCISetting, psCIComplianceRule);
                this.ciPropertiesDictionary.Add(propertyName, objCIProperty);
            }
            // Returns SUCCESS even when no property produced a setting.
            return ReturnType.SUCCESS;
        }
    }
}
