/*
 * Turns a dictionary of policy properties into script-based configuration settings, each holding a
 * PowerShell discovery script, a remediation script and a rule that the discovered value must
 * equal the configured one. The constructors register one provider entry.
 * InitializeCISettingsDictionary then walks every property, picks the script text by property
 * name, and adds the result to the inherited ciPropertiesDictionary. An "_invoker" property builds
 * its remediation from its paired base property, read from the same dictionary. Path and process
 * exclusion lists go through ProcessPropertyValue, which also replaces the list in the dictionary
 * with its XML serialization.
 */
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.SDK;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace IXVEVO.Server.MIK.SDKCore.Plugins
{
    internal class SureShieldPlugin : MIKPlugin
    {
        /// <summary>
        /// This constructor only registers the provider entry; it leaves featureType, the plugin
        /// name and the descriptions unset.
        /// </summary>
        public SureShieldPlugin()
        {
            FillProviderInfo();
        }

        public SureShieldPlugin(MIKSCCM mikSCCM, string sBaselineName = "")
            : base(mikSCCM, sBaselineName)
        {
            // featureType must be set before SetPluginName and before
            // InitializeCISettingsDictionary, which uses it for the FeatureType value and for
            // every script it generates.
            featureType = FeatureType.SURE_SHIELD_POLICY;
            SetPluginName(featureType, sBaselineName);
            sPluginDescription = "MIK Sure Sense Policy";
            sProgressMessageSubString = "Sure Sense Policy";
            FillProviderInfo();
            sPasswordAttributeName = "withPassword";
            addOnPluginPropertiesStoreList.Add("FeatureType", 1);
        }

        public override void FillProviderInfo()
        {
            try
            {
                // The entry is keyed by the provider class name, so a second call on the same
                // instance makes Add throw; the catch below logs that and leaves the first entry
                // in place.
                providerInfoDictionary.Add("SW_SureSenseCore", new ProviderInfo(@"root\IXVEVO\InstrumentedServices\v1", "SW_SureSenseCore", "put"));
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
            }
        }

        /// <summary>
        /// Returns ERROR_FAILED as soon as the script generator cannot start, no provider entry
        /// exists, or a property name has no handling. In those cases settings already added stay
        /// in ciPropertiesDictionary, and the XML and unmanage steps at the end are skipped.
        /// </summary>
        public override ReturnType InitializeCISettingsDictionary(Dictionary<string, dynamic> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
        {
            // The generator is created once per plugin instance and reused by later calls. Only a
            // return code above zero counts as failure, so zero or a negative code lets processing
            // go on.
            if (psGenerator == null)
            {
                psGenerator = new PSGenerator(this);
                int iReturnCode = psGenerator.InitializePSGenerator();
                if (iReturnCode > 0)
                {
                    log.Error("Unable to Initialize PS Generator");
                    return ReturnType.ERROR_FAILED; //failed fast
                }
            }
            // FeatureType is added before the count is taken below, so it gets its own setting
            // like any other property.
            if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
            {
                pluginPropertiesDictionary.Add("FeatureType", MIKPlugin.GetPluginName(featureType));
            }

            // When this is true, every property goes through the echo branch below, whatever its
            // name.
            bool isUnManaged = IsPluginUnmanaged(pluginPropertiesDictionary);
            string isUnmanageStr = "";
            // Holds one accumulating XML document per provider class name. Put entries for every
            // managed property are appended to it, and it is emitted once after the loop.
            Dictionary<string, MIKSiamXml> SiamXmlDictionary = new Dictionary<string, MIKSiamXml>();
            // The count is fixed here. The loop later assigns to existing keys through the
            // indexer, which changes values but not the count, so every original entry is still
            // visited.
            int length = pluginPropertiesDictionary.Count;
            for (int i = 0; i < length; i++)
            {
                // ElementAt enumerates the dictionary again from the start on each pass, so a
                // property that an invoker case has already rewritten is seen here with its
                // rewritten value.
                KeyValuePair<string, dynamic> pluginPropertiesDictionaryItem = pluginPropertiesDictionary.ElementAt(i);
                string prop = pluginPropertiesDictionaryItem.Key;
                dynamic value = pluginPropertiesDictionaryItem.Value;
                if (pluginPropertiesIgnoreList.ContainsKey(prop))
                {
                    continue;
                }
                ProviderInfo providerinfo = null;
                // Only the first provider entry is used, because of the break. providerinfo stays
                // null only when no provider was registered.
                foreach (KeyValuePair<string, ProviderInfo> keyValuePair in providerInfoDictionary)
                {
                    providerinfo = keyValuePair.Value;
                    if (!SiamXmlDictionary.ContainsKey(providerinfo.sProviderClassName))
                    {
                        SiamXmlDictionary.Add(providerinfo.sProviderClassName, new MIKSiamXml());
                    }
                    break;
                }

                if (providerinfo == null)
                {
                    log.Error("Unable to retrieve the provider information");
                    return ReturnType.ERROR_FAILED; //failed fast
                }
                MIKSiamXml SiamXml;
                SiamXmlDictionary.TryGetValue(providerinfo.sProviderClassName, out SiamXml);
                MIKSiamXml SiamGetXml = new MIKSiamXml();
                SiamGetXml.CreateSiamGetXml(prop);
                string powerShellContent = null;
                string powerShellRemediationContent = null;
                // Echo branch: the discovery script writes the configured value itself, and
                // remediation just exits with 0.
                if (prop.Equals("FeatureType") || prop.Equals("Unmanage") || isUnManaged)
                {
                    powerShellContent = $"Write-Host \"{value}\"";
                    powerShellRemediationContent = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                }
                else
                {
                    MIKSiamXml SiamPutXml = new MIKSiamXml();
                    SiamPutXml.CreateSiamPutXmlWithPassword(prop, value, isUnmanageStr);
                    // Appends this property's put entry to the shared per-provider XML.
                    // isUnmanageStr is always the empty string at this point.
                    SiamXml.CreateSiamPutXmlWithPassword(prop, value, isUnmanageStr);

                    string powerShellDiscoveryContent = "";
                    string payload = "";
                    switch (prop)
                    {
                        // Discovery calls the status function named in powerShellDiscoveryContent
                        // and is checked against payload. Only the exact string "enable" maps to
                        // "enabled"; "disable" or any other value maps to "disabled".
                        case "protection":
                            var powerShellDiscoveryTemplateName = string.Format("{0}.Scripts.Templates.SureShield-Discovery.ps1", typeof(MIKPlugin).Namespace);
                            var powerShellRemediationTemplateName = string.Format("{0}.Scripts.Templates.SureShield-Remediation.ps1", typeof(MIKPlugin).Namespace);
                            powerShellDiscoveryContent = "get_protection_status";
                            if (value == "enable")
                                payload = "enabled";
                            else
                                payload = "disabled";
                            powerShellContent = psGenerator.GeneratePSDiscoveryContentSansPayload(featureType, sPluginName, providerinfo, powerShellDiscoveryContent, payload, powerShellDiscoveryTemplateName);
                            powerShellRemediationContent = psGenerator.GeneratePSRemediationContentSansPayload(featureType, sPluginName, providerinfo, prop, value, powerShellDiscoveryContent, payload, powerShellRemediationTemplateName);
                            break;
                        // These base settings only report their value. The change on the device is
                        // made by the matching "_invoker" entry, whose remediation reads this
                        // value.
                        case "cloud":
                        case "auto_updates":
                        case "debug_logs":
                        case "notifications":
                        case "opt_in":
                            powerShellContent = $"Write-Host \"{value}\"";
                            powerShellRemediationContent = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                            break;
                        // Reads the paired "cloud" value with the indexer, which throws if that
                        // key is absent. Discovery always reports Non-Compliant here, so
                        // remediation is passed the base key, its value, and an empty discovery
                        // name and payload.
                        case "cloud_invoker":
                            var cloud = "cloud";

                            dynamic cloud_blade_keyvalue;
                            cloud_blade_keyvalue = pluginPropertiesDictionary[cloud];

                            powerShellRemediationTemplateName = string.Format("{0}.Scripts.Templates.SureShield-Remediation.ps1", typeof(MIKPlugin).Namespace);
                            powerShellContent = powerShellContent = "Write-Host \"Non-Compliant\"";
                            powerShellRemediationContent = psGenerator.GeneratePSRemediationContentSansPayload(featureType, sPluginName, providerinfo, cloud, cloud_blade_keyvalue, powerShellDiscoveryContent, payload, powerShellRemediationTemplateName);
                            break;
                        // Same pattern as cloud_invoker, but it reads and applies the
                        // "auto_updates" value.
                        case "auto_updates_invoker":
                            var auto_updates = "auto_updates";

                            dynamic net_blade_keyvalue;
                            net_blade_keyvalue = pluginPropertiesDictionary[auto_updates];

                            powerShellRemediationTemplateName = string.Format("{0}.Scripts.Templates.SureShield-Remediation.ps1", typeof(MIKPlugin).Namespace);
                            powerShellContent = powerShellContent = "Write-Host \"Non-Compliant\"";
                            powerShellRemediationContent = psGenerator.GeneratePSRemediationContentSansPayload(featureType, sPluginName, providerinfo, auto_updates, net_blade_keyvalue, powerShellDiscoveryContent, payload, powerShellRemediationTemplateName);
                            break;
                        // Same pattern as cloud_invoker, but it reads and applies the "debug_logs"
                        // value.
                        case "debug_logs_invoker":
                            var debug_logs = "debug_logs";

                            dynamic des_blade_keyvalue;
                            des_blade_keyvalue = pluginPropertiesDictionary[debug_logs];

                            powerShellRemediationTemplateName = string.Format("{0}.Scripts.Templates.SureShield-Remediation.ps1", typeof(MIKPlugin).Namespace);
                            powerShellContent = powerShellContent = "Write-Host \"Non-Compliant\"";
                            powerShellRemediationContent = psGenerator.GeneratePSRemediationContentSansPayload(featureType, sPluginName, providerinfo, debug_logs, des_blade_keyvalue, powerShellDiscoveryContent, payload, powerShellRemediationTemplateName);
                            break;
                        // Same pattern as cloud_invoker, but it reads and applies the
                        // "notifications" value.
                        case "notifications_invoker":
                            var notifications = "notifications";

                            dynamic notifications_blade_keyvalue;
                            notifications_blade_keyvalue = pluginPropertiesDictionary[notifications];

                            powerShellRemediationTemplateName = string.Format("{0}.Scripts.Templates.SureShield-Remediation.ps1", typeof(MIKPlugin).Namespace);
                            powerShellContent = powerShellContent = "Write-Host \"Non-Compliant\"";
                            powerShellRemediationContent = psGenerator.GeneratePSRemediationContentSansPayload(featureType, sPluginName, providerinfo, notifications, notifications_blade_keyvalue, powerShellDiscoveryContent, payload, powerShellRemediationTemplateName);
                            break;
                        // Same pattern as cloud_invoker, but it reads and applies the "opt_in"
                        // value.
                        case "opt_in_invoker":
                            var opt_in = "opt_in";

                            dynamic opt_in_blade_keyvalue;
                            opt_in_blade_keyvalue = pluginPropertiesDictionary[opt_in];

                            powerShellRemediationTemplateName = string.Format("{0}.Scripts.Templates.SureShield-Remediation.ps1", typeof(MIKPlugin).Namespace);
                            powerShellContent = powerShellContent = "Write-Host \"Non-Compliant\"";
                            powerShellRemediationContent = psGenerator.GeneratePSRemediationContentSansPayload(featureType, sPluginName, providerinfo, opt_in, opt_in_blade_keyvalue, powerShellDiscoveryContent, payload, powerShellRemediationTemplateName);
                            break;
                        // Same flow as "protection", but with the ransom service status function.
                        // For example, "enable" gives payload "enabled".
                        case "ransom_service":
                            powerShellDiscoveryTemplateName = string.Format("{0}.Scripts.Templates.SureShield-Discovery.ps1", typeof(MIKPlugin).Namespace);
                            powerShellRemediationTemplateName = string.Format("{0}.Scripts.Templates.SureShield-Remediation.ps1", typeof(MIKPlugin).Namespace);
                            powerShellDiscoveryContent = "get_ransom_service_status";
                            if (value == "enable")
                                payload = "enabled";
                            else
                                payload = "disabled";
                            powerShellContent = psGenerator.GeneratePSDiscoveryContentSansPayload(featureType, sPluginName, providerinfo, powerShellDiscoveryContent, payload, powerShellDiscoveryTemplateName);
                            powerShellRemediationContent = psGenerator.GeneratePSRemediationContentSansPayload(featureType, sPluginName, providerinfo, prop, value, powerShellDiscoveryContent, payload, powerShellRemediationTemplateName);
                            break;
                        // Uses the put-only template, so no status is read back. Discovery is
                        // fixed at Non-Compliant, and remediation writes the value on every run.
                        case "brain_protection": //write only name
                            powerShellRemediationTemplateName = string.Format("{0}.Scripts.Templates.SureShield-PutOnly-Remediation.ps1", typeof(MIKPlugin).Namespace);
                            powerShellContent = "Write-Host \"Non-Compliant\"";
                            powerShellRemediationContent = psGenerator.GeneratePSRemediationContentOnlyPut(featureType, sPluginName, providerinfo, prop, value, powerShellRemediationTemplateName);
                            break;
                        // The paired list goes through ProcessPropertyValue. That call sets both
                        // scripts and swaps the list for its XML text, which is then written back
                        // under the base key.
                        case "add_path_exclusion_invoker":
                            var add_path_exclusion = "add_path_exclusion";

                            var add_path_exclusion_keyvalue = pluginPropertiesDictionary[add_path_exclusion];

                            ProcessPropertyValue(providerinfo, add_path_exclusion, ref add_path_exclusion_keyvalue, out powerShellContent, out powerShellRemediationContent);

                            pluginPropertiesDictionary[add_path_exclusion] = add_path_exclusion_keyvalue;
                            break;
                        // Same as the path exclusion invoker, but it applies the static path
                        // deletions from "delete_static_path_exclusion".
                        case "delete_static_path_exclusion_invoker":
                            var delete_static_path_exclusion = "delete_static_path_exclusion";

                            var delete_static_path_exclusion_keyvalue = pluginPropertiesDictionary[delete_static_path_exclusion];

                            ProcessPropertyValue(providerinfo, delete_static_path_exclusion, ref delete_static_path_exclusion_keyvalue, out powerShellContent, out powerShellRemediationContent);

                            pluginPropertiesDictionary[delete_static_path_exclusion] = delete_static_path_exclusion_keyvalue;
                            break;
                        // Same as the path exclusion invoker, but it applies the process exclusion
                        // list from "add_process_exclusion".
                        case "add_process_exclusion_invoker":
                            var add_process_exclusion = "add_process_exclusion";

                            var add_process_exclusion_keyvalue = pluginPropertiesDictionary[add_process_exclusion];

                            ProcessPropertyValue(providerinfo, add_process_exclusion, ref add_process_exclusion_keyvalue, out powerShellContent, out powerShellRemediationContent);

                            pluginPropertiesDictionary[add_process_exclusion] = add_process_exclusion_keyvalue;
                            break;
                        // Same as the path exclusion invoker, but it applies the static process
                        // deletions from "delete_static_process_exclusion".
                        case "delete_static_process_exclusion_invoker":
                            var delete_static_process_exclusion = "delete_static_process_exclusion";

                            var delete_static_process_exclusion_keyvalue = pluginPropertiesDictionary[delete_static_process_exclusion];

                            ProcessPropertyValue(providerinfo, delete_static_process_exclusion, ref delete_static_process_exclusion_keyvalue, out powerShellContent, out powerShellRemediationContent);

                            pluginPropertiesDictionary[delete_static_process_exclusion] = delete_static_process_exclusion_keyvalue;
                            break;
                        case "add_path_exclusion":
                        case "delete_static_path_exclusion":
                        case "add_process_exclusion":
                        case "delete_static_process_exclusion":
                            // The base exclusion value is stored as Base64 of its UTF-8 bytes; for
                            // example, "C:\a" becomes "QzpcYQ==". If the invoker ran earlier in
                            // the loop, the text encoded here is the XML list it wrote back.
                            value = Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
                            pluginPropertiesDictionary[prop] = value;
                            // value now holds the encoded text, so both the echo script and the
                            // compliance rule below use the Base64 form.
                            value = pluginPropertiesDictionary[prop];
                            powerShellContent = $"Write-Host \"{value}\"";
                            powerShellRemediationContent = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                            break;
                    }
                }
                // A name that matches no case leaves both scripts null. That fails the whole call,
                // so every property must be known, ignored, or unmanaged.
                if (powerShellContent == null || powerShellRemediationContent == null)
                {
                    return ReturnType.ERROR_FAILED;
                }
                ScriptCISetting scriptCISetting = new ScriptCISetting(prop, CISettingType.SCRIPT, DataType.String, powerShellContent, powerShellRemediationContent);
                // Compliance means the discovery output equals this property's value, which is the
                // original or Base64-encoded value, not the invoker's paired value.
                CIComplianceRule ciComplianceRule = new CIComplianceRule(prop, ExpressionOperator.IsEquals, value);
                CIProperty<ScriptCISetting> value2 = new CIProperty<ScriptCISetting>(scriptCISetting, ciComplianceRule);
                ciPropertiesDictionary.Add(prop, value2);
            }
            // Runs only after every property has succeeded, so the XML covers the full set of put
            // entries.
            GenerateCompleteXMLString(SiamXmlDictionary);
            AddUnmanageProperties(pluginPropertiesDictionary, this);
            return ReturnType.SUCCESS;
        }

        /// <summary>
        /// Discovery is always Non-Compliant, so remediation runs every time. A missing, empty or
        /// non-list value gets a remediation that only exits with 0. A non-empty list goes to the
        /// files-list template, which receives the list before serialization.
        /// </summary>
        private void ProcessPropertyValue(ProviderInfo providerInfo, string propertyName, ref dynamic propertyValue, out string powerShellDiscoveryContent, out string powerShellRemediationContent)
        {
            powerShellDiscoveryContent = "Write-Host \"Non-Compliant\"";

            List<string> paths = propertyValue as List<string>;
            if (paths == null || paths.Count == 0)
            {
                powerShellRemediationContent = "Write - Output \"0\"\r\n[System.Environment]::Exit(0)";
            }
            else
            {
                var powerShellRemediationTemplateName = string.Format("{0}.Scripts.Templates.SureShield-FilesList-Remediation.ps1", typeof(MIKPlugin).Namespace);
                powerShellRemediationContent = psGenerator.GeneratePSRemediationContentForFilesList(featureType, sPluginName, providerInfo, propertyName, propertyValue, powerShellRemediationTemplateName);
            }
            // An empty list is still replaced by its XML form; a value that is not a List<string>
            // is left unchanged.
            if (paths != null)
            {
                propertyValue = SerializePathsList(paths);
            }
        }

        /// <summary>
        /// Serializes through a StringWriter, so the XML declaration names UTF-16. For example, one
        /// path "C:\a" yields an ArrayOfString element with a single string child holding "C:\a".
        /// </summary>
        private string SerializePathsList(List<string> paths)
        {
            StringWriter stringwriter = new StringWriter();
            var serializer = new XmlSerializer(paths.GetType());
            serializer.Serialize(stringwriter, paths);

            return stringwriter.ToString();
        }
    }
}
