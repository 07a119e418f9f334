using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;
using IXVEVO.Server.MIK.Common;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.ConfigurationManagement.ManagementProvider;
using System.Management;
using System.Windows;
using IXVEVO.Server.MIK.SDKCore;
using AdminUI.AppManFoundation;


namespace IXVEVO.Server.MIK.SDKCore.Plugins
{
    class SureViewPlugin : MIKPlugin
    {


        // Default Constructor
        public SureViewPlugin() : base()
        {
            FillProviderInfo();
        }

        // Constructor
        public SureViewPlugin(MIKSCCM mikSCCM, string sBaselineName = "") : base(mikSCCM, sBaselineName)
        {
            featureType = FeatureType.SURE_VIEW_POLICY;
            SetPluginName(featureType, sBaselineName);
            sPluginDescription = "MIK Sure View Policy";
            sProgressMessageSubString = "Sure View Policy";
            sTemplateResourceNameDiscoveryScript = String.Format("{0}.Scripts.Templates.SureView-Discovery.ps1", typeof(MIKPlugin).Namespace);
            sTemplateResourceNameRemediationScript = String.Format("{0}.Scripts.Templates.SureView-Remediation.ps1", typeof(MIKPlugin).Namespace);
            FillProviderInfo();
            sPasswordAttributeName = "withPassword";
            // This marks FeatureType as an extra plugin property to be stored alongside the
            // policy's own values.
            addOnPluginPropertiesStoreList.Add("FeatureType", 1);
        }

        /// <summary>
        /// This function is used to initialize the provider information
        /// for the plugin
        /// </summary>
        /// <returns>None</returns>
        public override void FillProviderInfo()
        {
            try
            {
                // Dictionary.Add throws if this key already exists. Because the base constructor
                // may also call FillProviderInfo, the exception is caught and only logged.
                providerInfoDictionary.Add("HP_SureView", new ProviderInfo(@"root\IXVEVO\InstrumentedServices\v1",
                                                                              "HP_SureView",
                                                                              "put"));
            }
            catch (Exception e)
            {
                MIKPlugin.log.Error("Exception occurred", e);
            }
        }

        /// <summary>
        /// This function is used to create the ci setting
        /// for the plugin
        /// </summary>
        /// <returns>In case of success 0 
        ///          In case of failure !0</returns>
        public override ReturnType InitializeCISettingsDictionary(Dictionary<string, dynamic> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
        {
            // The generator is created lazily and reused across calls. A positive return from
            // initialisation means failure, and psGenerator then stays set even though it failed.
            if (psGenerator == null)
            {
                psGenerator = new PSGenerator(this);
                int iRetVal = psGenerator.InitializePSGenerator();

                if (iRetVal > 0)
                {
                    log.Error("Unable to Initialize PS Generator");
                    return ReturnType.FAILURE;
                }
            }

            if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
            {
                // FeatureType must be present before the loop so it gets its own hard-coded
                // setting that reports the plugin name.
                pluginPropertiesDictionary.Add("FeatureType", GetPluginName(featureType));
            }

            bool isUnmanagedScript = IsPluginUnmanaged(pluginPropertiesDictionary);
            string sBIOSPassword = "";

            // The firmware password is required even when the plugin is unmanaged, and it is read
            // before any setting is built.
            if (pluginPropertiesDictionary.ContainsKey(sPasswordAttributeName))
            {
                sBIOSPassword = (string)pluginPropertiesDictionary[sPasswordAttributeName];
            }
            else
            {
                log.Error("BIOS Password missing from plugin dictionary");
                return ReturnType.FAILURE;
            }


            Dictionary<string, MIKSiamXml> providerClassToMIKSiamXmlMap = new Dictionary<string, MIKSiamXml>();


            foreach (KeyValuePair<String, dynamic> entry in pluginPropertiesDictionary)
            {
                string key = entry.Key;
                dynamic value = entry.Value;

                // Filter out Keys within plugin dictionary that do not have a CI setting
                
                if (pluginPropertiesIgnoreList.ContainsKey(key))
                {
                    continue;
                }

                ProviderInfo provider = null;

                // Initialize providerClassToMIKSiamXmlMap with ProviderInfo key 
                // and MIKSiamXml Value
                
                foreach (KeyValuePair<String, ProviderInfo> entry2 in providerInfoDictionary)
                {
                    provider = entry2.Value;
                    
                    if (!providerClassToMIKSiamXmlMap.ContainsKey(provider.sProviderClassName))
                    {
                        providerClassToMIKSiamXmlMap.Add(provider.sProviderClassName,
                                                       new MIKSiamXml());
                    }
                    
                    // Only the first entry of providerInfoDictionary is used, so every property
                    // maps to the same provider class. With the single HP_SureView entry filled in
                    // FillProviderInfo, that provider always wins.
                    break;
                }
                
                // This can only be null when providerInfoDictionary is empty, for instance if the
                // Add in FillProviderInfo threw and was logged.
                if (provider == null)
                {
                    log.Error("Unable to retrieve the provider information");
                    return ReturnType.FAILURE;
                }


                // Retrieve the MIKSiamXml object required for the Provider

                MIKSiamXml objMIKSiamXml = null;
                providerClassToMIKSiamXmlMap.TryGetValue(provider.sProviderClassName,
                                                   out objMIKSiamXml);

                MIKSiamXml objSiamXml = new MIKSiamXml();
                objSiamXml.CreateSiamGetXml(key);

                string siamGetXML = FormatXMLString(objSiamXml.GetXMLString());

                string discoveryScript;
                string remediationScript;

                // When the whole plugin is unmanaged, every property takes this branch, so no put
                // XML is added to the provider map and remediation never writes firmware.
                if (key.Equals("FeatureType") || key.Equals("Unmanage") || isUnmanagedScript)
                {
                    // When remediating the feature type(Unmanage=False), calling the CreateDiscoveryPS function again
                    // causes remediate_command_line string to reset to the discovery_command_line so both of these
                    // need to be hard-coded.  FeatureType is the only one that needs to be reset internally, other plugin 
                    // properties will be reset externally (e.g. by removing the CI package and redeploying the BIOS policy).
                    // The Unmanage property is also hard-coded in case the feature type is changed externally (i.e. via 
                    // removal of the package prior to unmanaging all features).

                    discoveryScript = String.Format("Write-Host \"{0}\"", value);
                    // Remediation reports success and exits with 0 without changing anything.
                    remediationScript = "Write-Output \"0\"" + Environment.NewLine + "[System.Environment]::Exit(0)";
                }
                else
                {
                    // get SiamPutXml 
                    MIKSiamXml objChildMIKSiamXml = new MIKSiamXml();
                    // A separate child object holds just this property's put request, which is
                    // embedded in this setting's remediation script.
                    objChildMIKSiamXml.CreateSiamPutXmlWithPassword(key, value, sBIOSPassword);

                    // add SiamPutXml to the provider xml
                    objMIKSiamXml.CreateSiamPutXmlWithPassword(key, value, sBIOSPassword);


                    string siamSetXML = FormatXMLString(objChildMIKSiamXml.GetXMLString());

                    discoveryScript = psGenerator.GeneratePSDiscoveryContent(featureType, sPluginName, provider, 
                                                                            key, value, siamGetXML);
                    remediationScript = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, provider, 
                                                                                siamGetXML, siamSetXML, key, value);
                }

                // A null from the PS generator aborts the whole baseline, and any settings already
                // added to ciPropertiesDictionary stay there.
                if (discoveryScript == null || remediationScript == null)
                {
                    return ReturnType.FAILURE;
                }

                // create ciSetting
                ScriptCISetting ciSetting = new ScriptCISetting(key, CISettingType.SCRIPT, Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.DataType.String, discoveryScript, remediationScript);

                // create ciRule
                CIComplianceRule ciRule = new CIComplianceRule(typeof (CIComplianceRule), key, ExpressionOperator.IsEquals, value);

                // create ciProperty
                CIProperty<ScriptCISetting> ciProperty = new CIProperty<ScriptCISetting>(ciSetting, ciRule);
                // Dictionary.Add throws on a duplicate key, so the same property must not be
                // present already from an earlier call.
                ciPropertiesDictionary.Add(key, ciProperty);
            }

            GenerateCompleteXMLString(providerClassToMIKSiamXmlMap);
            // This runs after all settings are built, so the unmanage properties are added on top
            // of the managed ones.
            AddUnmanageProperties(pluginPropertiesDictionary, this);

            return ReturnType.SUCCESS;
        }



    }
}
