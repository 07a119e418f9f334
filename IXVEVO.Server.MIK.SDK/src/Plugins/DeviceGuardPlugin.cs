/*
 * Turns a set of Device Guard policy properties into Configuration Manager configuration item
 * settings, each pairing a PowerShell discovery script, a remediation script and an equality
 * compliance rule. The constructor fixes the feature type, the script template resources and the
 * name of the password property, and registers the WMI provider the settings target.
 * InitializeCISettingsDictionary then takes the property dictionary: it lazily prepares a
 * PSGenerator, requires the password entry, builds one script setting per recognised key into
 * ciPropertiesDictionary, and collects live put XML per provider class, which
 * GenerateCompleteXMLString combines once the loop ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Operations;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Expressions.Expression;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Expressions.Nodes;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.ExpressionOperators;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.CustomRuleCapability;

using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;
namespace IXVEVO.Server.MIK.SDK.Plugins
{
    class DeviceGuardPlugin : MIKPlugin
    {

        /// <summary>
        /// Parameterless construction only registers provider information; feature type, password
        /// attribute name and script templates stay at whatever the base class leaves them.
        /// </summary>
        public DeviceGuardPlugin()
            : base()
        {
            FillProviderInfo();
        }

        public DeviceGuardPlugin( MIKSCCM mikSCCM, string sBaselineName = "")
            : base(mikSCCM, sBaselineName)
        {
            this.featureType = FeatureType.DEVICE_GUARD_POLICY;
            this.SetPluginName(featureType, sBaselineName);
            this.sPluginDescription = "MIK Device Guard Policy";
            this.sProgressMessageSubString = "Device Guard Policy";
            this.sTemplateResourceNameDiscoveryScript = String.Format("{0}.Scripts.Templates.DeviceGuard-Discovery.ps1", typeof(MIKPlugin).Namespace);
            this.sTemplateResourceNameRemediationScript = String.Format("{0}.Scripts.Templates.DeviceGuard-Remediation.ps1", typeof(MIKPlugin).Namespace);
            FillProviderInfo();
            this.sPasswordAttributeName = "withPassword";
            this.addOnPluginPropertiesStoreList.Add("FeatureType", 1);
        }

        public override void FillProviderInfo()
        {
            try
            {
                // Keyed by provider class name; Dictionary.Add throws on a repeated key, so a
                // second call logs the exception instead of replacing or duplicating the entry.
                providerInfoDictionary.Add("HP_DeviceGuardPolicy", new ProviderInfo("root\\IXVEVO\\InstrumentedServices\\v1", "HP_DeviceGuardPolicy", "put"));
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
            }
        }

        public override ReturnType InitializeCISettingsDictionary(Dictionary<string, dynamic> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
        {
            // The generator is created once per plugin instance and reused by later calls; a
            // positive return from InitializePSGenerator counts as failure.
            if (this.psGenerator == null)
            {
                this.psGenerator = new PSGenerator(this);
                int iRetVal = this.psGenerator.InitializePSGenerator();
                if (iRetVal > 0)
                {
                    log.Error("Unable to Initialize PS Generator");
                    return ReturnType.FAILURE;
                }
            }

            // Add FeatureType
            if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
            {
                // Inserted before the loop so FeatureType itself becomes one of the CI settings; a
                // value already supplied by the caller is kept.
                pluginPropertiesDictionary.Add("FeatureType", MIKPlugin.GetPluginName(featureType));
            }

            // When true, every key outside pluginPropertiesIgnoreList falls into the echo branch
            // below instead of being skipped.
            bool bUnmanagedAttribs = IsPluginUnmanaged(pluginPropertiesDictionary);

            string sPasswordStringFormatted = "";
            // A missing password entry ends the call before any CI setting is built.
            if (pluginPropertiesDictionary.ContainsKey(this.sPasswordAttributeName))
            {
                sPasswordStringFormatted = pluginPropertiesDictionary[this.sPasswordAttributeName];
            }
            else
            {
                log.Error("BIOS Password missing from plugin dictionary");
                return ReturnType.FAILURE;
            }          

            // CI settings are grouped by the provider classname
            Dictionary<string, MIKSiamXml> SiamXmlDictionary = new Dictionary<string, MIKSiamXml>();

            ProviderInfo tempProviderInfo;
            ProviderInfo providerInfo = null;

            string strScriptDiscovery;
            string strScriptRemediation;
            string strRegistryPropertyName;

            // Iterate through dictionary and build Configuration Item settings
            foreach (KeyValuePair<string, dynamic> idKeyValPair in pluginPropertiesDictionary)
            {
                string key = idKeyValPair.Key;
                dynamic value = idKeyValPair.Value;

                // Blanket a MIKSIAMXml per provider classname
                // Popluate providerInfo object for execution of specific Set method when remediating
                foreach (KeyValuePair<string, ProviderInfo> kvp in this.providerInfoDictionary)
                {
                    // The break means only the first provider entry in enumeration order is used;
                    // its MIKSiamXml is created on the first pass and reused for every later key.
                    tempProviderInfo = kvp.Value;
                    if (!SiamXmlDictionary.ContainsKey(tempProviderInfo.sProviderClassName))
                    {
                        SiamXmlDictionary.Add(tempProviderInfo.sProviderClassName, new MIKSiamXml());
                    }
                    providerInfo = tempProviderInfo;
                    break;
                }

                // Null here only when providerInfoDictionary is empty, because providerInfo keeps
                // its value across iterations once set.
                if (providerInfo == null)
                {
                    log.Error("Unable to retrieve the provider information");
                    return ReturnType.FAILURE;
                }

                MIKSiamXml miksiamxmlObj;
                SiamXmlDictionary.TryGetValue(providerInfo.sProviderClassName, out miksiamxmlObj);

                if (key.Equals("ActivateDeviceGuard"))
                {
                    // Discovery reads state through the DeviceGuardStatus get method, while the
                    // setting and its compliance rule are named ActivateDeviceGuard.
                    string strGetMethodName = "DeviceGuardStatus";
                    strRegistryPropertyName = "ActivateDeviceGuard";

                    // Get XML formatted string to show registry key access
                    MIKSiamXml siamGetObj = new MIKSiamXml();
                    siamGetObj.CreateSiamGetXml(strGetMethodName);
                    string siamGetXmlString = this.FormatXMLString(siamGetObj.GetXMLString());

                    string siamSetXmlString;
                    MIKSiamXml siamSetObj = new MIKSiamXml();
                    // The put XML is built twice: this standalone copy is formatted into the
                    // remediation script, while the call on miksiamxmlObj appends to the
                    // provider-wide XML that GenerateCompleteXMLString later combines.
                    siamSetObj.CreateSiamPutXmlWithPassword("ActivateDeviceGuard", value, sPasswordStringFormatted);
                    // Create live XML to perform set operation
                    miksiamxmlObj.CreateSiamPutXmlWithPassword("ActivateDeviceGuard", value, sPasswordStringFormatted);
                    siamSetXmlString = this.FormatXMLString(siamSetObj.GetXMLString());

                    // Generate the Powershell scripts for CI settings
                    strScriptDiscovery = psGenerator.GeneratePSDiscoveryContent(this.featureType, this.sPluginName, providerInfo, strGetMethodName, value, siamGetXmlString);

                    // Run after XML format string is extracted to clean the XML for later use with set methods
                    // Replace the placeholder with actual 'Set' method that is executed via MIK
                    strScriptRemediation = psGenerator.GeneratePSRemediationContent(this.featureType, this.sPluginName, providerInfo, siamGetXmlString, siamSetXmlString, strRegistryPropertyName, value, strGetMethodName);
                }
                else if (key.Equals("FeatureType") || key.Equals("Unmanage") || (bUnmanagedAttribs && !pluginPropertiesIgnoreList.ContainsKey(key)))
                {
                    // For these keys discovery prints the configured value itself and remediation
                    // writes 0 and exits with code 0, so the IsEquals rule against that same value
                    // is met by the script output and no change is attempted.
                    strRegistryPropertyName = key;
                    strScriptDiscovery = String.Format("Write-Host \"{0}\"", value);
                    strScriptRemediation = "Write-Output \"0\"" + "\r\n" + "[System.Environment]::Exit(0)";
                }
                else
                {
                    // Unrecognised keys, including the password entries, whether managed or not,
                    // produce no CI setting.
                    continue;
                }

                // Only the generator calls in the ActivateDeviceGuard branch can yield null here,
                // since the echo branch always assigns literal strings.
                if (strScriptDiscovery == null || strScriptRemediation == null)
                {
                    return ReturnType.FAILURE;
                }

                // Profile setting state
                ScriptCISetting scriptCISettingObj = new ScriptCISetting(
                    strRegistryPropertyName, CISettingType.SCRIPT,
                    Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.DataType.String,
                    strScriptDiscovery, strScriptRemediation);

                // The rule compares the discovery output, read as a string, with the configured
                // value; for example, a dictionary holding ActivateDeviceGuard and withPassword,
                // with FeatureType added above and attributes managed, yields two entries,
                // ActivateDeviceGuard and FeatureType, while withPassword is skipped.
                CIComplianceRule ciComplianceRuleElementObj = new CIComplianceRule(typeof(CIComplianceRule), strRegistryPropertyName, Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators.ExpressionOperator.IsEquals, value);
                CIProperty<ScriptCISetting> ciPropertyObj = new CIProperty<ScriptCISetting>(scriptCISettingObj, ciComplianceRuleElementObj);

                // Keyed by property name; Add throws if that name is already present in
                // ciPropertiesDictionary.
                this.ciPropertiesDictionary.Add(strRegistryPropertyName, ciPropertyObj);
            }

            // Runs once after all keys so that every put appended to the per-provider MIKSiamXml
            // objects is included.
            GenerateCompleteXMLString(SiamXmlDictionary);

            // Receives the full property dictionary, including the FeatureType entry added before
            // the loop.
            AddUnmanageProperties(pluginPropertiesDictionary, this);

            return ReturnType.SUCCESS;
        }
    }
}
