/*
 * Converts a dictionary of BIOS password policy properties into script-based configuration
 * settings, each with a PowerShell discovery script, a remediation script and an equality
 * compliance rule, and later converts that dictionary back. InitializeCISettingsDictionary assigns
 * a policy GUID and version and picks the BIOS password. It records each property's enforcement
 * flag and access mode as two comma-joined key=value strings stored in the same dictionary, then
 * builds one setting per property. PackagePluginProperties parses those two strings and wraps each
 * remaining property back into BCUData. The two methods therefore share the dictionary's layout,
 * and the strings written by the first are what the second reads.
 */
using System;
using System.Collections.Generic;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;
using IXVEVO.Server.MIK.SDKCore;

namespace IXVEVO.Server.MIK.SDK.Plugins
{
    class BIOSPasswordPlugin : MIKPlugin
    {
        /// <summary>
        /// The parameterless constructor only registers the provider; feature type, script template
        /// names and the password attribute name are left unset.
        /// </summary>
        public BIOSPasswordPlugin()
        {
            FillProviderInfo();
        }
        /// <summary>
        /// The template resource names are built from MIKPlugin's namespace, so the templates are
        /// embedded resources of that assembly.
        /// </summary>
        public BIOSPasswordPlugin(MIKSCCM mikSCCM, string sBaselineName = "") : base(mikSCCM, sBaselineName)
        {
            featureType = FeatureType.BIOS_PASSWORD_POLICY;
            SetPluginName(featureType, sBaselineName);

            sPluginDescription = "MIK BIOS Password Policy";
            sProgressMessageSubString = "BIOS Password Policy";
            sTemplateResourceNameDiscoveryScript = string.Format(@"{0}.Scripts.Templates.BIOSPassword-Discovery.ps1", typeof(MIKPlugin).Namespace);
            sTemplateResourceNameRemediationScript = string.Format(@"{0}.Scripts.Templates.BIOSPassword-Remediation.ps1", typeof(MIKPlugin).Namespace);

            // Runs after the base constructor, so the provider dictionary exists before any
            // settings are built.
            FillProviderInfo();

            // The dictionary key under which InitializeCISettingsDictionary looks for the BIOS
            // password as a plain string.
            sPasswordAttributeName = "withPassword";

            // Only the keys matter here; the shown code checks them with ContainsKey and never
            // reads the value 1. These bookkeeping keys get placeholder scripts instead of BIOS
            // reads or writes, and packaging can strip them.
            addOnPluginPropertiesStoreList.Add("FeatureType", 1);
            addOnPluginPropertiesStoreList.Add("PolicyGUID", 1);
            addOnPluginPropertiesStoreList.Add("PolicyVersion", 1);
            addOnPluginPropertiesStoreList.Add("EnforcementKeyValueString", 1);
            addOnPluginPropertiesStoreList.Add("AccessModeKeyValueString", 1);
        }

        /// <summary>
        /// Registers the single provider class whose namespace and class name the generated scripts
        /// target; the shown code uses only the first registered provider.
        /// </summary>
        public override void FillProviderInfo()
        {
            try
            {
                providerInfoDictionary.Add("HP_BIOSConfig", new ProviderInfo(@"root\IXVEVO\InstrumentedServices\v1", "HP_BIOSConfig", "put"));
            }
            catch (Exception ex)
            {
                // A failed registration, for example a key that is already present, is logged and
                // swallowed so construction still completes.
                log.Error("Exception occurred", ex);
            }
        }

        /// <summary>
        /// Builds ciPropertiesDictionary from the plugin properties and returns ERROR on the first
        /// failure, which can leave the dictionary partly filled.
        /// </summary>
        public override Common.ReturnType InitializeCISettingsDictionary(Dictionary<string, dynamic> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
        {
            // The generator is created once and reused; a nonzero result from
            // InitializePSGenerator is treated as failure, and the field stays set even then.
            if (psGenerator == null)
            {
                psGenerator = new PSGenerator(this);
                if (psGenerator.InitializePSGenerator() > 0)
                {
                    log.Error("Unable to Initialize PS Generator");
                    return Common.ReturnType.ERROR;
                }
            }

            // An existing FeatureType value is kept; one is added only when absent.
            if (pluginPropertiesDictionary.ContainsKey("FeatureType") == false)
            {
                pluginPropertiesDictionary.Add("FeatureType", GetPluginName(featureType));
            }

            // Obtain the information if the plugin is unmanaged or not 
            bool isUnmanagedPlugin = IsPluginUnmanaged(pluginPropertiesDictionary);

            // An empty GUID means a new policy, so a fresh GUID is generated; a passed-in GUID is
            // used only when the dictionary has no PolicyGUID yet.
            if (policyGUID == "")
            {
                System.Guid guid = System.Guid.NewGuid();
                policyGUID = guid.ToString();
            }

            // Version is bumped on each call: empty gives "1", "3" gives "4". A non-numeric
            // version makes int.Parse throw.
            if (policyVersion == "")
            {
                policyVersion = "1";
            }
            else
            {
                int iPolicyVersion = int.Parse(policyVersion);
                iPolicyVersion++;
                policyVersion = iPolicyVersion.ToString();
            }

            if (pluginPropertiesDictionary.ContainsKey("PolicyGUID") == false)
            {
                pluginPropertiesDictionary.Add("PolicyGUID", policyGUID);
            }

            // Unlike PolicyGUID, PolicyVersion is always overwritten with the newly computed
            // value.
            if (pluginPropertiesDictionary.ContainsKey("PolicyVersion") == false)
            {
                pluginPropertiesDictionary.Add("PolicyVersion", policyVersion);
            }
            else
            {
                pluginPropertiesDictionary["PolicyVersion"] = policyVersion;
            }

            string sPassword = "";

            // Password priority: a plain string under "withPassword", else the propertyValue of a
            // BCUData under "CurrentPassword", else the method fails before any setting is built.
            if (pluginPropertiesDictionary.ContainsKey(sPasswordAttributeName))
            {
                sPassword = pluginPropertiesDictionary[sPasswordAttributeName];
            }
            else if (pluginPropertiesDictionary.ContainsKey("CurrentPassword"))
            {
                BCUData bcuData = pluginPropertiesDictionary["CurrentPassword"];
                sPassword = bcuData.propertyValue;
            }
            else
            {
                log.Error("BIOS Password missing from plugin dictionary");
                return Common.ReturnType.ERROR;
            }

            string sEnforcementKeyValueString = "";
            string sAccessModeKeyValueString = "";

            // First pass: only BCUData values contribute. Two entries, Setup (enforced, RD_WR) and
            // Power (not enforced, WR_ONLY), yield "Setup=True,Power=False" and
            // "Setup=RD_WR,Power=WR_ONLY". Property names must contain neither ',' nor '=' or
            // PackagePluginProperties cannot split them back.
            foreach (KeyValuePair<string, dynamic> pluginProperty in pluginPropertiesDictionary)
            {
                string strPropertyName = pluginProperty.Key;
                dynamic pluginPropertyValue = pluginProperty.Value;
                string strPropertyEnforcement = true.ToString();
                PropertyAccessMode propertyAccessMode = PropertyAccessMode.RD_WR;

                // Dispatches on the runtime type name of the dynamic value, so a derived type with
                // another name falls to the default branch.
                switch (((Type)pluginPropertyValue.GetType()).Name)
                {
                    case "BCUData":
                        strPropertyEnforcement = pluginPropertyValue.propertyEnforcement.ToString();
                        propertyAccessMode = pluginPropertyValue.propertyAccessMode;

                        string strPropertyEnforcementValue = String.Format("{0}={1}", strPropertyName, strPropertyEnforcement);
                        if (sEnforcementKeyValueString.Equals(""))
                            sEnforcementKeyValueString = strPropertyEnforcementValue;
                        else
                            sEnforcementKeyValueString += "," + strPropertyEnforcementValue;

                        string sPropertyAccessModeValue = String.Format("{0}={1}", strPropertyName, propertyAccessMode);
                        if (sAccessModeKeyValueString.Equals(""))
                            sAccessModeKeyValueString = sPropertyAccessModeValue;
                        else
                            sAccessModeKeyValueString += "," + sPropertyAccessModeValue;
                        break;
                    case "String":
                    default:
                        break;
                }
            }

            // Stored back into the dictionary so PackagePluginProperties can restore enforcement
            // and access mode; these keys are in the add-on list and get placeholder scripts
            // below.
            if (pluginPropertiesDictionary.ContainsKey("EnforcementKeyValueString"))
            {
                pluginPropertiesDictionary["EnforcementKeyValueString"] = sEnforcementKeyValueString;
            }
            else
            {
                pluginPropertiesDictionary.Add("EnforcementKeyValueString", sEnforcementKeyValueString);
            }

            if (pluginPropertiesDictionary.ContainsKey("AccessModeKeyValueString"))
            {
                pluginPropertiesDictionary["AccessModeKeyValueString"] = sAccessModeKeyValueString;
            }
            else
            {
                pluginPropertiesDictionary.Add("AccessModeKeyValueString", sAccessModeKeyValueString);
            }

            Dictionary<string, MIKSiamXml> providerClassNameToMIKSiamXml = new Dictionary<string, MIKSiamXml>();

            // Second pass: this also visits the keys added above, which are strings. The loop does
            // not change pluginPropertiesDictionary, so enumeration stays valid.
            foreach (KeyValuePair<string, dynamic> pluginProperty in pluginPropertiesDictionary)
            {
                string strPropertyName = pluginProperty.Key;
                dynamic pluginPropertyValue = pluginProperty.Value;

                dynamic scriptPropertyValue;

                string strMIKXmlStringForThisPropertyValue;
                string strPropertyEnforcement = true.ToString();
                PropertyAccessMode propertyAccessMode = PropertyAccessMode.RD_WR;

                // Plain strings keep the defaults "True" and RD_WR; values of any other type are
                // skipped without a setting.
                switch (((Type)pluginPropertyValue.GetType()).Name)
                {
                    case "BCUData":
                        strPropertyEnforcement = pluginPropertyValue.propertyEnforcement.ToString();
                        propertyAccessMode = pluginPropertyValue.propertyAccessMode;
                        scriptPropertyValue = pluginPropertyValue.propertyValue;
                        break;
                    case "String":
                        scriptPropertyValue = pluginPropertyValue;
                        break;
                    default:
                        continue;
                }

                // Properties in the ignore list get no setting at all.
                if (pluginPropertiesIgnoreList.ContainsKey(strPropertyName) == false)
                {
                    ProviderInfo providerInfo = null;

                    // Both branches break, so only the first provider entry is used; the loop only
                    // makes sure that provider's class has an accumulating XML document.
                    foreach (KeyValuePair<string, ProviderInfo> provider in providerInfoDictionary)
                    {
                        providerInfo = provider.Value;
                        if (providerClassNameToMIKSiamXml.ContainsKey(providerInfo.sProviderClassName))
                        {
                            break;
                        }
                        else
                        {
                            providerClassNameToMIKSiamXml.Add(providerInfo.sProviderClassName, new MIKSiamXml());
                            break;
                        }
                    }

                    // providerInfo stays null only when no provider was registered.
                    if (providerInfo == null)
                    {
                        log.Error("Unable to retrieve the provider information");
                        return Common.ReturnType.ERROR;
                    }

                    MIKSiamXml mikXmlForTheProviderClass;
                    providerClassNameToMIKSiamXml.TryGetValue(providerInfo.sProviderClassName, out mikXmlForTheProviderClass);

                    // Builds the per-property get request that the generated scripts use to read
                    // the current value.
                    MIKSiamXml mikXmlForThisPropertyValue = new MIKSiamXml();
                    mikXmlForThisPropertyValue.CreateSiamGetXml(strPropertyName);
                    strMIKXmlStringForThisPropertyValue = FormatXMLString(mikXmlForThisPropertyValue.GetXMLString());

                    string strDiscoveryScriptContent, strRemediationScriptContent;
                    strDiscoveryScriptContent = null;
                    strRemediationScriptContent = null;

                    // Bookkeeping keys, the Unmanage property, or a wholly unmanaged plugin:
                    // discovery echoes the expected value so it always matches the compliance
                    // rule, and remediation reports 0 and exits with 0.
                    if (addOnPluginPropertiesStoreList.ContainsKey(strPropertyName) || (strPropertyName.Equals("Unmanage")) || isUnmanagedPlugin)
                    {
                        strDiscoveryScriptContent = string.Format("Write-Host \"{0}\"", scriptPropertyValue);
                        strRemediationScriptContent = "Write-Output \"0\"\r\n" + "[System.Environment]::Exit(0)";
                    }
                    else if (propertyAccessMode == PropertyAccessMode.STORE_ONLY)
                    {
                        // STORE_ONLY values are never read from or written to the BIOS; an empty
                        // value reports "Non-Compliant", otherwise the value is echoed so it
                        // matches the rule.
                        if (scriptPropertyValue.Equals(""))
                        {
                            strDiscoveryScriptContent = string.Format("Write-Host \"Non-Compliant\"");
                        }
                        else
                        {
                            strDiscoveryScriptContent = string.Format("Write-Host \"{0}\"", scriptPropertyValue);
                        }
                        strRemediationScriptContent = "Write-Output \"0\"\r\n" + "[System.Environment]::Exit(0)";
                    }
                    else if (propertyAccessMode == PropertyAccessMode.RD_ONLY)
                    {
                        // RD_ONLY: discovery reads the real value; remediation always outputs 1
                        // and exits with 1, so nothing is written.
                        strDiscoveryScriptContent = psGenerator.GeneratePSDiscoveryContent(featureType, sPluginName, providerInfo, strPropertyName, scriptPropertyValue, strMIKXmlStringForThisPropertyValue, strPropertyEnforcement, propertyAccessMode.ToString(), policyGUID, policyVersion);
                        strRemediationScriptContent = "Write-Output \"1\"\r\n" + "[System.Environment]::Exit(1)";
                    }
                    else if (propertyAccessMode == PropertyAccessMode.WR_ONLY)
                    {
                        // WR_ONLY: discovery is fixed to "Non-Compliant" so remediation runs every
                        // time. The password-bearing put request is built twice, once alone for
                        // this script and once appended to the provider-class document.
                        strDiscoveryScriptContent = "Write-Output \"Non-Compliant\"";
                        MIKSiamXml mikXmlForThisPropertyValueWithPassword = new MIKSiamXml();
                        mikXmlForThisPropertyValueWithPassword.CreateSiamPutXmlWithPassword(strPropertyName, scriptPropertyValue, sPassword);
                        mikXmlForTheProviderClass.CreateSiamPutXmlWithPassword(strPropertyName, scriptPropertyValue, sPassword);
                        string strMIKXml4RemediationWithPassword = mikXmlForThisPropertyValueWithPassword.GetXMLString();
                        strRemediationScriptContent = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, providerInfo, strMIKXmlStringForThisPropertyValue, strMIKXml4RemediationWithPassword, strPropertyName, scriptPropertyValue, strPropertyEnforcement, propertyAccessMode.ToString(), policyGUID, policyVersion);
                    }
                    else
                    {
                        // Covers RD_WR and any other mode: reads through the generated discovery
                        // script and writes with the password in remediation.
                        MIKSiamXml mikXmlForThisPropertyValueWithPassword = new MIKSiamXml();
                        mikXmlForThisPropertyValueWithPassword.CreateSiamPutXmlWithPassword(strPropertyName, scriptPropertyValue, sPassword);
                        mikXmlForTheProviderClass.CreateSiamPutXmlWithPassword(strPropertyName, scriptPropertyValue, sPassword);
                        string strMIKXml4RemediationWithPassword = mikXmlForThisPropertyValueWithPassword.GetXMLString();
                        strDiscoveryScriptContent = psGenerator.GeneratePSDiscoveryContent(featureType, sPluginName, providerInfo, strPropertyName, scriptPropertyValue, strMIKXmlStringForThisPropertyValue, strPropertyEnforcement, propertyAccessMode.ToString(), policyGUID, policyVersion);
                        strRemediationScriptContent = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, providerInfo, strMIKXmlStringForThisPropertyValue, strMIKXml4RemediationWithPassword, strPropertyName, scriptPropertyValue, strPropertyEnforcement, propertyAccessMode.ToString(), policyGUID, policyVersion);
                    }

                    // With the branches above, a null can only come from the PSGenerator calls.
                    if (strDiscoveryScriptContent == null || strRemediationScriptContent == null)
                    {
                        return Common.ReturnType.ERROR;
                    }

                    ScriptCISetting sSetting = new ScriptCISetting(strPropertyName: strPropertyName,
                                                                                cisettingtype: CISettingType.SCRIPT,
                                                                                datatype: Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.DataType.String,
                                                                                discoveryContent: strDiscoveryScriptContent,
                                                                                remediationContent: strRemediationScriptContent);

                    // The rule compares discovery output with the configured value, which is why
                    // placeholder discovery scripts echo that same value.
                    CIComplianceRule sCompliance = new CIComplianceRule(strPropertyName, ExpressionOperator.IsEquals, scriptPropertyValue);
                    CIProperty<ScriptCISetting> sCIProperty = new CIProperty<ScriptCISetting>(sSetting, sCompliance);
                    ciPropertiesDictionary.Add(strPropertyName, sCIProperty);
                }
            }

            // Combines the put requests accumulated per provider class; only WR_ONLY and
            // read-write properties add to them.
            GenerateCompleteXMLString(providerClassNameToMIKSiamXml);

            // Runs after the settings are built, so the unmanage additions do not pass through the
            // loops above.
            AddUnmanageProperties(pluginPropertiesDictionary, this);

            return Common.ReturnType.SUCCESS;
        }

        /// <summary>
        /// Reverses InitializeCISettingsDictionary's flattening. Missing key=value strings are
        /// logged, and every property then gets enforcement true and RD_WR.
        /// </summary>
        public override Common.ReturnType PackagePluginProperties(Dictionary<string, dynamic> pluginPropertiesDictionary, bool removeNonPluginProperties = true)
        {
            dynamic sPropertyEnforcement;

            if (pluginPropertiesDictionary.TryGetValue("EnforcementKeyValueString", out sPropertyEnforcement) == false)
            {
                log.Error("Unable to retrieve EnforcementKeyValueString parameter");
                sPropertyEnforcement = "";
            }

            dynamic sPropertyAccessModeString;

            if (pluginPropertiesDictionary.TryGetValue("AccessModeKeyValueString", out sPropertyAccessModeString) == false)
            {
                log.Error("Unable to retrieve AccessModeKeyValueString parameter");
                sPropertyAccessModeString = "";
            }

            Dictionary<string, bool> sPropertyEnforcementDictionary = new Dictionary<string, bool>();

            if (!sPropertyEnforcement.Equals(""))
            {
                // Example: "Setup=True,Power=False" becomes {Setup: true, Power: false}. A pair
                // without '=' throws IndexOutOfRangeException, a value other than True or False
                // makes Convert.ToBoolean throw, and a repeated name makes Add throw.
                string[] sPropertyEnforcementKeyValuePairsArray = sPropertyEnforcement.Split(',');
                foreach (string sKeyValue in sPropertyEnforcementKeyValuePairsArray)
                {
                    string[] KeyValueArray = sKeyValue.Split('=');
                    sPropertyEnforcementDictionary.Add(KeyValueArray[0], Convert.ToBoolean(KeyValueArray[1]));
                }
            }
            
            Dictionary<string, PropertyAccessMode> sPropertyAccessModeDictionary = new Dictionary<string, PropertyAccessMode>();

            if (!sPropertyAccessModeString.Equals(""))
            {
                string[] sPropertyAccessModeKeyValuePairsArray = sPropertyAccessModeString.Split(',');
                foreach (string sKeyValue in sPropertyAccessModeKeyValuePairsArray)
                {
                    string[] KeyValueArray = sKeyValue.Split('=');
                    PropertyAccessMode propertyAccessMode;
                    // An unrecognised mode name falls back to RD_WR rather than failing.
                    if (!Enum.TryParse(KeyValueArray[1], out propertyAccessMode))
                    {
                        propertyAccessMode = PropertyAccessMode.RD_WR;
                    }
                    sPropertyAccessModeDictionary.Add(KeyValueArray[0], propertyAccessMode);
                }
            }

            // Iterates over a copy of the keys because entries are removed or replaced inside the
            // loop.
            foreach (string strPropertyKey in new List<string>(pluginPropertiesDictionary.Keys))
            {
                // Bookkeeping keys are never wrapped; they are dropped only when
                // removeNonPluginProperties is true.
                if (addOnPluginPropertiesStoreList.ContainsKey(strPropertyKey))
                {
                    if (removeNonPluginProperties == true)
                    {
                        pluginPropertiesDictionary.Remove(strPropertyKey);
                    }
                    continue;
                }

                bool bPropertyEnforcementValue;
                // A property with no recorded enforcement, such as one that was a plain string,
                // defaults to enforced.
                if (sPropertyEnforcementDictionary.TryGetValue(strPropertyKey, out bPropertyEnforcementValue) == false)
                {
                    log.Error("Unable to retrieve enforcement parameter from enforcement dictionary");
                    bPropertyEnforcementValue = true;
                }
                PropertyAccessMode propertyAccessMode;
                if (!sPropertyAccessModeDictionary.TryGetValue(strPropertyKey, out propertyAccessMode))
                {
                    log.Error("Unable to retrieve Access Mode parameter from Access Mode dictionary");
                    propertyAccessMode = PropertyAccessMode.RD_WR;
                }

                // Wraps whatever value is currently stored, replacing it under the same key.
                BCUData bcuData = new BCUData(bPropertyEnforcementValue, propertyAccessMode, pluginPropertiesDictionary[strPropertyKey]);
                pluginPropertiesDictionary[strPropertyKey] = bcuData;
            }

            // Runs after wrapping, so unmanage entries were wrapped like any other key before
            // being removed.
            RemoveUnmanageProperties(pluginPropertiesDictionary);

            return Common.ReturnType.SUCCESS;
        }

    }
}
