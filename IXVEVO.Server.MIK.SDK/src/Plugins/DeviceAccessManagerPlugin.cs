/*
 * Builds script-based configuration item settings for a device access manager policy from a
 * dictionary of policy properties. Each constructor calls FillProviderInfo, which registers the
 * single HP_DeviceAccessManager provider that InitializeCISettingsDictionary later needs.
 * InitializeCISettingsDictionary creates the PowerShell generator on first use and picks the enter
 * or exit managed-mode exec method. For each property not in the ignore list, it builds SIAM get,
 * put and exec XML, produces discovery and remediation scripts, and stores a setting with an
 * equality compliance rule in ciPropertiesDictionary under the property name.
 */
#region Using Directives
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.Common;

using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;

using System;
using System.Collections.Generic;
using IXVEVO.Server.MIK.SDKCore;

#endregion

namespace IXVEVO.Server.MIK.SDK.Plugins
{
    internal class DeviceAccessManagerPlugin : MIKPlugin
    {
        #region Constructors
        public DeviceAccessManagerPlugin() : base()
        {
            FillProviderInfo();
        }

        public DeviceAccessManagerPlugin(MIKSCCM mikSCCM, string sBaselineName = "") : base(mikSCCM, sBaselineName)
        {
            featureType = FeatureType.DEVICE_ACCESS_MANAGER_POLICY;

            SetPluginName(featureType, sBaselineName);
            sPluginDescription = "MIK Device Access Manager Policy";
            sProgressMessageSubString = "Device Access Manager Policy";
            // Template resource names are built from MIKPlugin's namespace, not this class's, so
            // the scripts must be embedded under that namespace's Scripts.Templates path.
            sTemplateResourceNameDiscoveryScript = string.Format("{0}.Scripts.Templates.DeviceAccessManager-Discovery.ps1", typeof(MIKPlugin).Namespace);
            sTemplateResourceNameRemediationScript = string.Format("{0}.Scripts.Templates.DeviceAccessManager-Remediation.ps1", typeof(MIKPlugin).Namespace);
            FillProviderInfo();
            addOnPluginPropertiesStoreList.Add("FeatureType", 1);
        }
        #endregion

        #region Public
        /**
         * Fills ProviderName as Key with ProviderInfo (namespace,classname, method-name to call including parameters) as Value
         */
        public override void FillProviderInfo()
        {
            // If registration throws, for instance on a provider name already present, the
            // exception is only logged and the constructor still completes.
            try
            {
                providerInfoDictionary.Add("HP_DeviceAccessManager", new ProviderInfo(
                    "root\\IXVEVO\\InstrumentedServices\\v1", 
                    "HP_DeviceAccessManager", 
                    "exec"
                ));
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
            }
        }

        /**
         * Initialize Ci Setting dictionary
         */
        public override ReturnType InitializeCISettingsDictionary(Dictionary<string, object> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
        {
           // The generator is created once per plugin instance; a return value greater than zero
           // from InitializePSGenerator counts as failure and aborts before any setting is built.
           if (psGenerator == null)
            {
                psGenerator = new PSGenerator(this);
                if (psGenerator.InitializePSGenerator() > 0)
                {
                    log.Error("Unable to Initialize PS Generator");
                    return ReturnType.ERROR;
                }
            }

            // FeatureType is added before the loop so it is processed like any other property,
            // with the plugin name as its desired value.
            if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
            {
                pluginPropertiesDictionary.Add("FeatureType", GetPluginName(featureType));
            }

            bool isUnmanageEnabled = IsPluginUnmanaged(pluginPropertiesDictionary);

            string execNamespace;
            // When the properties mark the plugin as unmanaged, every exec XML calls
            // exit-managed-mode instead of enter-managed-mode.
            if (isUnmanageEnabled)
            {
                execNamespace = "@exit-managed-mode";
            }
            else
            {
                execNamespace = "@enter-managed-mode";
            }

            Dictionary<string, MIKSiamXml> providerSiamXmlDictionary = new Dictionary<string, MIKSiamXml>();
            foreach (KeyValuePair<string, object> pluginProperty in pluginPropertiesDictionary)
            {
                string cisetting = pluginProperty.Key;
                dynamic cisettingValue = pluginProperty.Value;
                ProviderInfo provider = null;

                if (pluginPropertiesIgnoreList.ContainsKey(cisetting))
                {
                    continue;
                }

                // Only the first provider entry is examined because both branches break; with the
                // one registered provider, every setting uses HP_DeviceAccessManager.
                foreach (KeyValuePair<string, ProviderInfo> pair in providerInfoDictionary)
                {
                    provider = pair.Value;
                    if (providerSiamXmlDictionary.ContainsKey(provider.sProviderClassName))
                    {
                        break;
                    }
                    providerSiamXmlDictionary.Add(provider.sProviderClassName, new MIKSiamXml());
                    break;
                }

                // Provider stays null only when providerInfoDictionary is empty, for example if
                // registration failed in the constructor.
                if (provider == null)
                {
                    log.Error("Unable to retrieve the provider information");
                    return ReturnType.ERROR;
                }

                MIKSiamXml siamExecXml = new MIKSiamXml();
                siamExecXml.CreateSiamExecXml(execNamespace);

                MIKSiamXml siamGet = new MIKSiamXml();
                siamGet.CreateSiamGetXml(cisetting);
                string siamGetXmlString = FormatXMLString(siamGet.GetXMLString());

                // The put XML always types the value as "int" and is nested inside the exec XML as
                // its "@put" parameter, so remediation writes the value through the managed-mode
                // exec call.
                MIKSiamXml siamPutXml = new MIKSiamXml();
                siamPutXml.CreateSiamPutXml(cisetting, cisettingValue, "int");
                siamExecXml.CreateSiamExecXmlMethodParameter("@put", FormatXMLString(siamPutXml.GetXMLString()));
                string siamExecXmlString = FormatXMLString(siamExecXml.GetXMLString());

                string discoveryScript;
                string remediationScript;
                // For these cases discovery just prints the desired value and remediation exits
                // with 0, so no device query runs; for example FeatureType prints the plugin name,
                // which then matches the IsEquals rule below.
                if (cisetting.Equals("FeatureType") || cisetting.Equals("Unmanage") || isUnmanageEnabled)
                {
                   discoveryScript = string.Format("Write-Host \"{0}\"", cisettingValue);
                   remediationScript = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                }
                else
                {
                   discoveryScript = psGenerator.GeneratePSDiscoveryContent(featureType, sPluginName, provider, cisetting, cisettingValue, siamGetXmlString);
                   remediationScript = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, provider, siamGetXmlString, siamExecXmlString, cisetting, cisettingValue);
                }

                // A null script stops the whole call with ERROR, while settings already added for
                // earlier properties stay in ciPropertiesDictionary.
                if (discoveryScript == null || remediationScript == null)
                {
                    return ReturnType.ERROR;
                }

                ScriptCISetting ciSetting = new ScriptCISetting(
                    cisetting, CISettingType.SCRIPT, Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.DataType.String,
                    discoveryScript, remediationScript
                );

                // Compliance compares the discovery script's string output with the desired value
                // using equality.
                CIComplianceRule ruleStateValue = new CIComplianceRule(cisetting, ExpressionOperator.IsEquals, cisettingValue);

                CIProperty<ScriptCISetting> ciProperty = new CIProperty<ScriptCISetting>(ciSetting, ruleStateValue);
                ciPropertiesDictionary.Add(cisetting, ciProperty);
            }
            return ReturnType.SUCCESS;
        }

        #endregion Public
        
    }
}
