/*
 * Generates configuration settings for plugins whose every property maps to one value of one
 * provider class in root\IXVEVO\InstrumentedServices\v1, reached through its put method. The
 * constructor registers that provider and the script template names.
 * InitializeCISettingsDictionary then turns each property into a discovery script that reads it
 * and a remediation script that puts the requested value. It also collects one combined put
 * document for the provider and hands the settings to the base. VelocityPlugin and AudioPlugin
 * only supply their feature, description, provider class and template name.
 */
using System;
using System.Collections.Generic;
using IXVEVO.Server.MIK.Common;

namespace IXVEVO.Server.MIK.SDKCore.Plugins
{
    /// <summary>
    /// A plugin whose every property is one value of one client provider class: discovery reads
    /// the property through the provider, remediation puts the requested value. The feature,
    /// its provider class and its script templates come from the derived plugin.
    /// </summary>
    internal abstract class ProviderPutPlugin : MIKPlugin
    {
        /// <summary>
        /// Key into providerInfoDictionary; FillProviderInfo and InitializeCISettingsDictionary
        /// both look the provider up by this name.
        /// </summary>
        private readonly string sProviderClassName;

        protected ProviderPutPlugin(MIKSCCM mikSCCM, string sBaselineName, FeatureType pluginFeatureType, string sDescription, string sProviderClassName, string sTemplateName)
            : base(mikSCCM, sBaselineName)
        {
            // Assigned before FillProviderInfo below, which uses it as the dictionary key.
            this.sProviderClassName = sProviderClassName;
            featureType = pluginFeatureType;
            SetPluginName(featureType, sBaselineName);
            sPluginDescription = string.Format("MIK {0} Policy", sDescription);
            sProgressMessageSubString = string.Format("{0} Policy", sDescription);
            // For VelocityPlugin the template name Velocity gives <MIKPlugin
            // namespace>.Scripts.Templates.Velocity-Discovery.ps1, and the next line gives the
            // matching -Remediation.ps1.
            sTemplateResourceNameDiscoveryScript = string.Format("{0}.Scripts.Templates.{1}-Discovery.ps1", typeof(MIKPlugin).Namespace, sTemplateName);
            sTemplateResourceNameRemediationScript = string.Format("{0}.Scripts.Templates.{1}-Remediation.ps1", typeof(MIKPlugin).Namespace, sTemplateName);
            FillProviderInfo();
            addOnPluginPropertiesStoreList.Add("FeatureType", 1);
        }

        public override void FillProviderInfo()
        {
            // The check keeps a repeated call from throwing on Dictionary.Add for a class already
            // registered.
            if (!providerInfoDictionary.ContainsKey(sProviderClassName))
            {
                providerInfoDictionary.Add(sProviderClassName, new ProviderInfo(@"root\IXVEVO\InstrumentedServices\v1", sProviderClassName, "put"));
            }
        }

        /// <summary>
        /// One setting per property. The feature marker, the unmanage flag and every property of
        /// an unmanaged policy only echo their value and never remediate.
        /// </summary>
        public override ReturnType InitializeCISettingsDictionary(Dictionary<string, object> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
        {
            if (psGenerator == null)
            {
                psGenerator = new PSGenerator(this);
                // A result above zero counts as failure, and no settings are built then.
                if (psGenerator.InitializePSGenerator() > 0)
                {
                    log.Error("Unable to Initialize PS Generator");
                    return ReturnType.FAILURE;
                }
            }
            if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
            {
                // Adds the marker to the caller's dictionary, so the loop below emits a
                // FeatureType setting even when the caller left it out.
                pluginPropertiesDictionary.Add("FeatureType", GetPluginName(featureType));
            }
            bool isPluginUnmanaged = IsPluginUnmanaged(pluginPropertiesDictionary);
            ProviderInfo providerInfo = providerInfoDictionary[sProviderClassName];
            MIKSiamXml providerSiamXml = new MIKSiamXml();
            Dictionary<string, PluginComplianceData> complianceDictionary = new Dictionary<string, PluginComplianceData>();
            foreach (KeyValuePair<string, object> pair in pluginPropertiesDictionary)
            {
                string key = pair.Key;
                // Convert.ToString turns a null value into an empty string, so the script text
                // below never sees null.
                string value = Convert.ToString(pair.Value);
                if (pluginPropertiesIgnoreList.ContainsKey(key))
                {
                    continue;
                }
                // These settings get a discovery script that just prints the value and a
                // remediation script that writes 0 and exits with code 0.
                if (key.Equals("FeatureType") || key.Equals("Unmanage") || isPluginUnmanaged)
                {
                    complianceDictionary.Add(key, new PluginComplianceData(key, value, string.Format("Write-Host \"{0}\"", value), "Write-Output \"0\"\r\n[System.Environment]::Exit(0)"));
                    continue;
                }
                MIKSiamXml getXml = new MIKSiamXml();
                getXml.CreateSiamGetXml(key);
                string discoveryXml = FormatXMLString(getXml.GetXMLString());
                MIKSiamXml putXml = new MIKSiamXml();
                putXml.CreateSiamPutXml(key, value);
                // Each managed property is also added to the one combined document for the
                // provider, alongside its own per-property put document.
                providerSiamXml.CreateSiamPutXml(key, value);
                string remediationXml = FormatXMLString(putXml.GetXMLString()).Replace('\'', '"');
                // Backtick is PowerShell's escape character inside double quotes, so a value 4"K
                // becomes 4`"K.
                string escapedValue = value.Replace("\"", "`\"");
                string discoveryScript = psGenerator.GeneratePSDiscoveryContent(featureType, sPluginName, providerInfo, key, escapedValue, discoveryXml);
                string remediationScript = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, providerInfo, discoveryXml, remediationXml, key, escapedValue);
                // If either script is missing, the whole call stops before any settings or the
                // combined document are stored.
                if (discoveryScript == null || remediationScript == null)
                {
                    return ReturnType.FAILURE;
                }
                complianceDictionary.Add(key, new PluginComplianceData(key, value, discoveryScript, remediationScript));
            }
            GenerateCompleteXMLString(new Dictionary<string, MIKSiamXml> { { sProviderClassName, providerSiamXml } });
            AddUnmanageProperties(pluginPropertiesDictionary, this);
            return AddDataToCIPropertiesDictionary(complianceDictionary);
        }
    }

    /// <summary>The Velocity (network acceleration) policy.</summary>
    internal class VelocityPlugin : ProviderPutPlugin
    {
        public VelocityPlugin(MIKSCCM mikSCCM, string sBaselineName = "")
            : base(mikSCCM, sBaselineName, FeatureType.VELOCITY_POLICY, "Velocity", "HP_VelocityPolicy", "Velocity")
        {
        }
    }

    /// <summary>The audio policy.</summary>
    internal class AudioPlugin : ProviderPutPlugin
    {
        public AudioPlugin(MIKSCCM mikSCCM, string sBaselineName = "")
            : base(mikSCCM, sBaselineName, FeatureType.AUDIO_POLICY, "Audio", "HP_AudioPolicy", "Audio")
        {
        }
    }
}
