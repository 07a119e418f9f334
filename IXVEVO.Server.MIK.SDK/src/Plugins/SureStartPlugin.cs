/*
 * Turns a dictionary of BIOS Sure Start policy properties into script-based configuration-item
 * settings, each with a compliance rule requiring the discovered value to equal the requested one.
 * The main constructor sets the feature type, name, script template resources and password
 * attribute, then registers one provider. InitializeCISettingsDictionary lazily creates a
 * PSGenerator and requires the password entry. For each property not in the ignore list, it builds
 * a get XML for discovery and a password-bearing put XML for remediation and hands both to the
 * generator. Bookkeeping properties, or every property when the plugin is unmanaged, get
 * placeholder scripts instead; the collected put XML is then merged and unmanage properties are
 * added.
 */
using System;
using System.Collections.Generic;
using IXVEVO.Server.MIK.Common;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions; 
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK.Plugins
{
    class SureStartPlugin : MIKPlugin
    {
        /// <summary>
        /// Only registers provider info; it leaves the feature type, name, description and script
        /// templates unset, unlike the constructor below.
        /// </summary>
        public SureStartPlugin()
        {
          FillProviderInfo();      
        }


         /// <summary>
        /// Initializes the Surestart BIOS feature properties
        /// </summary>
        /// <param name="mikSCCM"> MIKSCCM Instance</param>        
        /// <param name="sBaselineName">Specifify the Suffix name to plugin</param>
        public SureStartPlugin(MIKSCCM mikSCCM, string sBaselineName = "") : base(mikSCCM, sBaselineName)
        {
            featureType = FeatureType.SURE_START_POLICY;
            SetPluginName(featureType, sBaselineName);
            sPluginDescription = "MIK Sure Start Policy";
            sProgressMessageSubString = "Sure Start Policy";
            // Both resource names are built from MIKPlugin's namespace, so the templates must be
            // embedded under that namespace's Scripts.Templates path regardless of this class's
            // own namespace.
            sTemplateResourceNameDiscoveryScript = String.Format("{0}.Scripts.Templates.SureStart-Discovery.ps1", typeof(MIKPlugin).Namespace);
            sTemplateResourceNameRemediationScript = String.Format("{0}.Scripts.Templates.SureStart-Remediation.ps1", typeof(MIKPlugin).Namespace);
            FillProviderInfo();
            // This key names the dictionary entry that InitializeCISettingsDictionary reads the
            // BIOS password from.
            sPasswordAttributeName = "withPassword";
            addOnPluginPropertiesStoreList.Add("FeatureType", 1);
        }

        public override void FillProviderInfo()
        {
            try
            {
                //Dictionary of InstrumentedName vs Associated CSP Name, Namespace and InstanceMethod Name
                this.providerInfoDictionary.Add("HP_SureStartPolicy", new ProviderInfo("root\\IXVEVO\\InstrumentedServices\\v1", "HP_SureStartPolicy", "put"));
            }
            catch (Exception Ex)
            {
                log.Error("Exception occurred", Ex);
            }
        }

        /// <summary>
        /// Populate the provider CI dictionary for Surestart
        /// </summary>
        /// <param name="pluginPropertiesDictionary"> Plugin properties dictionary</param>
        /// <param name="policyGUID"> policyGUID </param>
        /// <param name="policyVersion"> version </param>
        /// <returns></returns>
        public override ReturnType InitializeCISettingsDictionary(Dictionary<string, dynamic> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
        {          
            //Instantiate PSGenerator for scripts in subsequent function calls
            if (this.psGenerator == null)
            {
                // Created once per instance and reused on later calls; a nonzero result from
                // InitializePSGenerator is treated as failure.
                this.psGenerator = new PSGenerator(this);
                if (this.psGenerator.InitializePSGenerator() > 0)
                {
                    this.log.Error("Unable to Initialize PS Generator");
                    return ReturnType.FAILURE;
                }
            }

            //Add FeatureType to pluginPropertiesDictionary, so that it will be detected / remediated by MIKPluginHandler / MIKPS.dll
            if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
            {
                // Added only when absent, so a caller-supplied value wins; either way this entry
                // later takes the placeholder-script path.
                pluginPropertiesDictionary.Add("FeatureType", GetPluginName(this.featureType));
            }

            bool isPluginUnmanaged = IsPluginUnmanaged(pluginPropertiesDictionary);

            string sPassword = string.Empty;

            // Checked before the loop, so a missing password fails the call before any CI setting
            // is added.
            if (pluginPropertiesDictionary.ContainsKey(this.sPasswordAttributeName))
            {
                sPassword = pluginPropertiesDictionary[this.sPasswordAttributeName];
            }
            else
            {
                this.log.Error("BIOS Password missing from plugin dictionary");
                return ReturnType.FAILURE;
            }

            MIKSiamXml mikSiamXmlString;
            ProviderInfo providerInfo=null;
            
            Dictionary<String, MIKSiamXml> mikSiamXMLDictionary = new Dictionary<String,MIKSiamXml>();

            // enumerate properties in plugin properties dictionary and construct the siam xml used for actual work
            foreach (var pluginProperty in pluginPropertiesDictionary)
            {
                var sPropertyName = pluginProperty.Key;
                var sPropertyValue = pluginProperty.Value;

                if (this.pluginPropertiesIgnoreList.ContainsKey(sPropertyName))
                {
                    continue;
                }
                else
                {                   
                    //Make sure the provider is in provider dictionary. 
                    foreach (KeyValuePair<string, ProviderInfo> provider in this.providerInfoDictionary)
                    {
                        providerInfo = provider.Value;
                        if (!mikSiamXMLDictionary.ContainsKey(providerInfo.sProviderClassName))
                        {
                            mikSiamXMLDictionary.Add(providerInfo.sProviderClassName, new MIKSiamXml());
                        }
                        break;
                    }

                    // providerInfo stays null only when providerInfoDictionary is empty.
                    if(providerInfo==null)
                    {
                        log.Error("Unable to retrieve the provider information");
                        return ReturnType.FAILURE;
                    }              

                    // This accumulator is the one filled at the second put call below and merged
                    // after the loop.
                    mikSiamXMLDictionary.TryGetValue(providerInfo.sProviderClassName, out mikSiamXmlString);

                    #region Generate two XML Strings, One for GET (CALLING/RETRIEVING) and another for SET (PUTTING/STORING)
                    // Get Sure Start properties
                    MIKSiamXml mikSiamXmlGetSureStart = new MIKSiamXml();
                    mikSiamXmlGetSureStart.CreateSiamGetXml(sPropertyName);
                    string sSIAMInputXMLForDiscovery = FormatXMLString(mikSiamXmlGetSureStart.GetXMLString());

                    // An unmanaged plugin sends every property here. The placeholder discovery
                    // echoes the expected value, so the rule always matches: AuditLog = "Enabled"
                    // gives Write-Host "Enabled" against IsEquals "Enabled". Remediation prints 0
                    // and exits 0, and nothing is added to the accumulator.
                    if (sPropertyName.Equals("AuditLog") || sPropertyName.Equals("FeatureType") || sPropertyName.Equals("Unmanage") || isPluginUnmanaged)
                    {


                        //Generate dummy PS Discovery and Remediation scripts at SiamOutPut MIKOutput property
                        String dummyPsScript = String.Format("Write-Host \"{0}\"", sPropertyValue);                        
                        string dummyRemediationScript = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";

                        if (dummyPsScript == null || dummyRemediationScript == null)
                        {
                            return ReturnType.FAILURE;
                        }
                        //Add to Desired Configuration object
                        ScriptCISetting dummyScriptCISetting = new ScriptCISetting(sPropertyName, CISettingType.SCRIPT, DataType.String, dummyPsScript, dummyRemediationScript);
                        CIComplianceRule dummyComplianceRule = new CIComplianceRule(sPropertyName, ExpressionOperator.IsEquals, sPropertyValue);

                        CIProperty<ScriptCISetting> dummyCiProperty = new CIProperty<ScriptCISetting>(dummyScriptCISetting, dummyComplianceRule);
                        ciPropertiesDictionary.Add(sPropertyName, dummyCiProperty);

                        continue;
                    }

                    // Set Sure Start properties
                    MIKSiamXml mikSiamXmlPutSureStart = new MIKSiamXml();
                    // The put XML is built twice: once standalone for this property's remediation
                    // script, and once into the shared accumulator that gathers all managed
                    // properties for the merged XML.
                    mikSiamXmlPutSureStart.CreateSiamPutXmlWithPassword(sPropertyName, sPropertyValue, sPassword);
                    mikSiamXmlString.CreateSiamPutXmlWithPassword(sPropertyName, sPropertyValue, sPassword);
                    
                    string sSIAMInputXMLForRemediation = FormatXMLString(mikSiamXmlPutSureStart.GetXMLString());
                    #endregion

                    #region Generate PS Discovery and Remediation Scripts and add to CI setting
                    String psDiscoveryScript = psGenerator.GeneratePSDiscoveryContent(featureType, this.sPluginName, providerInfo, sPropertyName, sPropertyValue, sSIAMInputXMLForDiscovery);
                    // Remediation receives both the get and put XML, so the generated script can
                    // read the current value as well as set it.
                    String psRemediationScript = psGenerator.GeneratePSRemediationContent(featureType, this.sPluginName, providerInfo, sSIAMInputXMLForDiscovery, sSIAMInputXMLForRemediation, sPropertyName, sPropertyValue);

                    // A null script aborts the whole call, but CI settings added for earlier
                    // properties stay in ciPropertiesDictionary.
                    if (psDiscoveryScript == null || psRemediationScript == null)
                    {
                        return ReturnType.FAILURE;
                    }
                    //Add to Desired Configuration object
                    ScriptCISetting scriptCISetting = new ScriptCISetting(sPropertyName, CISettingType.SCRIPT, DataType.String, psDiscoveryScript, psRemediationScript);
                    CIComplianceRule complianceRule = new CIComplianceRule(sPropertyName, ExpressionOperator.IsEquals, sPropertyValue);

                    CIProperty<ScriptCISetting> ciProperty = new CIProperty<ScriptCISetting>(scriptCISetting, complianceRule);
                    ciPropertiesDictionary.Add(sPropertyName, ciProperty);

                    #endregion                    
                }
            }   
                // Reached only when every property succeeded, so the merged XML covers all
                // non-placeholder properties.
                GenerateCompleteXMLString(mikSiamXMLDictionary);
                // Receives the same dictionary, including the FeatureType entry this method may
                // have added.
                AddUnmanageProperties(pluginPropertiesDictionary,this);
                return ReturnType.SUCCESS;            
        }
    }
}
