using IXVEVO.Server.MIK.SDKCore;
namespace IXVEVO.Server.MIK.SDK.Plugins
{
    using System;
    using System.Collections.Generic;

    using Microsoft.SystemsManagementServer.DesiredConfigurationManagement;
    using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
    using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;

    class SureClickPlugin : MIKPlugin
    {
        public SureClickPlugin()
        {
            FillProviderInfo();
        }

        /// <summary>
        /// Settings are built per policy by InitializeCISettingsDictionary; this constructor only
        /// sets names, templates and the provider.
        /// </summary>
        public SureClickPlugin(MIKSCCM mikSCCM, string sBaselineName = ""): base(mikSCCM, sBaselineName)
        {
            featureType = SDKCore.FeatureType.SURE_CLICK_POLICY;
            SetPluginName(featureType, sBaselineName);
            sPluginDescription = "MIK Sure Click Policy";
            sProgressMessageSubString = "Sure Click Policy";
            sTemplateResourceNameDiscoveryScript = string.Format("{0}.Scripts.Templates.SureClick-Discovery.ps1", typeof(MIKPlugin).Namespace);
            sTemplateResourceNameRemediationScript = string.Format("{0}.Scripts.Templates.SureClick-Remediation.ps1", typeof(MIKPlugin).Namespace);
            FillProviderInfo();
            sPasswordAttributeName = "withPassword";
            // Listed here, presumably, so FeatureType is treated as a plugin-added property rather
            // than one supplied by the caller.
            addOnPluginPropertiesStoreList.Add("FeatureType", 1);
        }

        public override void FillProviderInfo()
        {
            try
            {
                // Add throws if the key already exists, which happens when both constructors'
                // calls run, since the base constructor may also call this override; the catch
                // only logs it.
                providerInfoDictionary.Add("SW_ManagedSureClickService", new ProviderInfo("root\\IXVEVO\\InstrumentedServices\\v1", "SW_ManagedSureClickService", "put"));
            }
            catch (Exception exception)
            {
                log.Error("Exception occurred", exception);
            }

        }

        public override Common.ReturnType InitializeCISettingsDictionary(Dictionary<string, dynamic> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
        {
            if (psGenerator == null)
            {
                psGenerator = new PSGenerator(this);
                // Any positive result from InitializePSGenerator is a failure; the generator is
                // created once and reused on later calls.
                if (psGenerator.InitializePSGenerator() > 0)
                {
                    log.Error("Unable to Initialize PS Generator");
                    return Common.ReturnType.FAIL;
                }
            }

            // Hardcode the FeatureType property in the dictionary
            if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
            {
                // FeatureType is added before the loop so it becomes a CI setting of its own; the
                // loop must not add to this dictionary while enumerating it.
                pluginPropertiesDictionary.Add("FeatureType", MIKPlugin.GetPluginName(featureType));
            }

            bool isUnmanagePolicy = IsPluginUnmanaged(pluginPropertiesDictionary);

            // Retreive the BIOS Password, so that it can be used for the entire policy
            string withPassword = "";
            // A password given in the properties comes first; otherwise the one stored with the
            // baseline is used (none: empty), as the Sure Start plugin does.
            if (pluginPropertiesDictionary.ContainsKey(sPasswordAttributeName))
            {
                withPassword = pluginPropertiesDictionary[sPasswordAttributeName];
            }
            else
            {
                withPassword = BaselineHelper.GetBaselinePassword(BaselineHelper.SelectedBaselineConfigurationItem, FeatureType.SURE_CLICK_POLICY) ?? "";
            }

            // Create a dictionary of provider and SiamXml to act as strorage. 
            // These will be used for the retrieve/get, and set/put actions on the client
            // The key will be the provider class name, and the value will be the SiamXml
            Dictionary<string, MIKSiamXml> siamXmlDictionary = new Dictionary<string, MIKSiamXml>();

            // Get all the relevant properties and build the individual CISettings first
            foreach (KeyValuePair<string, dynamic> item in pluginPropertiesDictionary)
            {
                string propertyName = item.Key;
                dynamic propertyValue = item.Value;

                // Do not add the read-only properties to the dictionary
                if (pluginPropertiesIgnoreList.ContainsKey(propertyName))
                {
                    continue;
                }

                // Capture the provider class name of the particular property/attribute of the helper from the database
                ProviderInfo currentProviderInfo = null;
                foreach (KeyValuePair<string, ProviderInfo> pair in providerInfoDictionary)
                {
                    currentProviderInfo = pair.Value;
                    if (!siamXmlDictionary.ContainsKey(currentProviderInfo.sProviderClassName))
                    {
                        siamXmlDictionary.Add(currentProviderInfo.sProviderClassName, new MIKSiamXml());
                    }
                    // Only the first provider entry is used; every property is assigned to that
                    // provider's class, whatever the dictionary holds.
                    break;
                }
                // Null here means providerInfoDictionary is empty, e.g. when FillProviderInfo
                // caught an exception while adding the provider.
                if (currentProviderInfo == null)
                {
                    log.Error("Unable to retrieve the provider information");
                    return Common.ReturnType.FAIL;
                }

                MIKSiamXml siamPutXml;
                siamXmlDictionary.TryGetValue(currentProviderInfo.sProviderClassName, out siamPutXml);

                // Generate the Get Xml
                MIKSiamXml siamGetXml = new MIKSiamXml();
                siamGetXml.CreateSiamGetXml(propertyName);
                string siamGetXmlString = FormatXMLString(siamGetXml.GetXMLString());

                string detectionScriptContent;
                string remediationScriptContent;

                // For FeatureType or Unmanage property, nothing to be done
                // The detection script will echo that property value
                // The remediation script will simply echo "0" and exit. (Refer code below)
                if (propertyName.Equals("FeatureType") || propertyName.Equals("Unmanage") || isUnmanagePolicy)
                {
                    detectionScriptContent = string.Format("Write-Host \"{0}\"", propertyValue);
                    // Remediation writes "0" and exits with code 0, so these settings never change
                    // the client.
                    remediationScriptContent = "Write-Output \"0\"" + "\r\n" + "[System.Environment]::Exit(0)";
                }
                else
                {
                    // Generate the Put xml with password
                    MIKSiamXml siamKeyTypeValueXml = new MIKSiamXml();
                    siamKeyTypeValueXml.CreateSiamPutXmlWithPassword(propertyName, propertyValue, withPassword);

                    // Add the Put Xml with password to the provider's complete xml
                    siamPutXml.CreateSiamPutXmlWithPassword(propertyName, propertyValue, withPassword);
                    string siamPutXmlString = FormatXMLString(siamKeyTypeValueXml.GetXMLString());

                    // Generate the detection and remediation scripts
                    detectionScriptContent = psGenerator.GeneratePSDiscoveryContent(featureType, sPluginName, currentProviderInfo, propertyName, propertyValue, siamGetXmlString);
                    remediationScriptContent = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, currentProviderInfo, siamGetXmlString, siamPutXmlString, propertyName, propertyValue);
                
                }

                // A null script from the generator stops the whole policy; settings already added
                // to ciPropertiesDictionary stay there.
                if (detectionScriptContent == null || remediationScriptContent == null)
                {
                    return Common.ReturnType.FAIL;
                }
             
                // Generate the CI Setting
                ScriptCISetting ciSettingTemp = new ScriptCISetting(propertyName, CISettingType.SCRIPT, DataType.String, detectionScriptContent, remediationScriptContent);
                // Generate the CI Rule
                CIComplianceRule ciRule = new CIComplianceRule(propertyName, ExpressionOperator.IsEquals, propertyValue);
                // Generate the CI property with the CI Setting and CI Rule
                CIProperty<ScriptCISetting> mikCIProperty = new CIProperty<ScriptCISetting>(ciSettingTemp, ciRule);

                // Add throws on a duplicate key, so calling this method twice on the same instance
                // without clearing ciPropertiesDictionary fails on the first property.
                ciPropertiesDictionary.Add(propertyName, mikCIProperty);

            }

            // Generate the Whole Complete Xml String and store it in the PluginXmlString
            GenerateCompleteXMLString(siamXmlDictionary);

            // Now that all the dictionaries are updated, the Unmanage Properties, values and appropriate methods can be added to the dictionaries
            // Please note this function HAS to be invoked after the above steps
            AddUnmanageProperties(pluginPropertiesDictionary, this);

            return Common.ReturnType.SUCCESS;
        }

    }
}
