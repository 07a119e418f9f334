/*
 * Turns a client security policy, given as name/value properties, into configuration-item
 * settings: each property is routed to a provider class and a value type, wrapped into SIAM
 * get/put/exec XML, and given a discovery script, a remediation script and an equality compliance
 * rule in ciPropertiesDictionary. The constructor must fill providerInfoDictionary first so the
 * property map can reuse its ProviderInfo objects. In managed mode each property gets scripts from
 * psGenerator that call the provider. In unmanaged mode the scripts only echo the value, and the
 * puts are merged per provider class and passed to GenerateCompleteXMLString. The IA property is
 * compiled and signed with a stored certificate before its XML is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;
using IXVEVO.Server.MIK.Common;

namespace IXVEVO.Server.MIK.SDK.Plugins
{
    class ClientSecurityPlugin : MIKPlugin
    {
        /// <summary>
        /// Registers only the three provider classes; the property and type maps are built only by
        /// the other constructor.
        /// </summary>
        public ClientSecurityPlugin()
        {
            FillProviderInfo();
        }

        /// <summary>
        /// Sets the feature identity and script template resource names, then builds the provider,
        /// property-to-provider and property-to-type tables in that order.
        /// </summary>
        public ClientSecurityPlugin(MIKSCCM mikSCCM, string sBaselineName = "") : base(mikSCCM, sBaselineName)
        {
            this.featureType = FeatureType.CLIENT_SECURITY_POLICY;
            SetPluginName(featureType, sBaselineName);
            this.sPluginDescription = "MIK Client Security Policy";
            this.sProgressMessageSubString = "Client Security Policy";
            // Template names are rooted at the namespace of MIKPlugin, not this class, so the
            // embedded scripts must sit under that namespace.
            this.sTemplateResourceNameDiscoveryScript = string.Format("{0}.Scripts.Templates.ClientSecurity-Discovery.ps1", typeof(MIKPlugin).Namespace);
            this.sTemplateResourceNameRemediationScript = string.Format("{0}.Scripts.Templates.ClientSecurity-Remediation.ps1", typeof(MIKPlugin).Namespace);

            // Runs before FillPropertyProviderMapperDictionary so its TryGetValue lookups find
            // these entries and share the same ProviderInfo instances.
            FillProviderInfo();
            propertyProviderMapperDictionary = new Dictionary<string, ProviderInfo>();
            FillPropertyProviderMapperDictionary();
            propertyTypeMapperDictionary = new Dictionary<string, string>();
            FillPropertyTypeMapperDictionary();
            // FeatureType is stored with the value 1 in addOnPluginPropertiesStoreList.
            addOnPluginPropertiesStoreList.Add("FeatureType", 1);
        }

        public override void FillProviderInfo()
        {
            //CM_AuthenticationPolicies
            try
            {
                // Each provider is the namespace, class name and "exec" triple; Dictionary.Add
                // throws on a repeated key, so a second call on the same instance lands in the
                // catch and skips the remaining adds.
                this.providerInfoDictionary.Add("CM_AuthenticationPolicies", new ProviderInfo("root\\IXVEVO\\InstrumentedServices\\v1", "CM_AuthenticationPolicies", "exec"));
                //CM_Policies
                this.providerInfoDictionary.Add("CM_Policies", new ProviderInfo("root\\IXVEVO\\InstrumentedServices\\v1", "CM_Policies", "exec"));
                //CM_IntelAuthenticatePolicies
                this.providerInfoDictionary.Add("CM_IntelAuthenticatePolicies", new ProviderInfo("root\\IXVEVO\\InstrumentedServices\\v1", "CM_IntelAuthenticatePolicies", "exec"));
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
            }
        }

        /// <summary>
        /// Decides which provider class each property is written through; a property missing here
        /// is skipped entirely by InitializeCISettingsDictionary, so new policy properties need an
        /// entry.
        /// </summary>
        private void FillPropertyProviderMapperDictionary()
        {
            //Common Policy properties to CM_AuthenticationPolicies
            ProviderInfo providerInfo;
            // Falls back to creating and registering the provider if FillProviderInfo did not add
            // it, so the map never holds a missing provider.
            if (!this.providerInfoDictionary.TryGetValue("CM_AuthenticationPolicies", out providerInfo))
            {
                providerInfo = new ProviderInfo("root\\IXVEVO\\InstrumentedServices\\v1", "CM_AuthenticationPolicies", "exec");
                this.providerInfoDictionary.Add("CM_AuthenticationPolicies", providerInfo);
            }
            this.propertyProviderMapperDictionary.Add("FeatureType", providerInfo);
            this.propertyProviderMapperDictionary.Add("Unmanage", providerInfo);
            this.propertyProviderMapperDictionary.Add("UseLogonPolicy", providerInfo);
            this.propertyProviderMapperDictionary.Add("UseLogonPolicyInVPN", providerInfo);
            this.propertyProviderMapperDictionary.Add("ForceFingerPrintEnrolled", providerInfo);
            this.propertyProviderMapperDictionary.Add("LogonPolicyAdmin", providerInfo);
            this.propertyProviderMapperDictionary.Add("LogonPolicyUser", providerInfo);
            this.propertyProviderMapperDictionary.Add("RuntimePolicyAdmin", providerInfo);
            this.propertyProviderMapperDictionary.Add("RuntimePolicyUser", providerInfo);
            this.propertyProviderMapperDictionary.Add("VPNPolicyAdmin", providerInfo);
            this.propertyProviderMapperDictionary.Add("VPNPolicyUser", providerInfo);

            //Remaining policy properties to CM_Policies
            //CM_Policies
            if (!this.providerInfoDictionary.TryGetValue("CM_Policies", out providerInfo))
            {
                providerInfo = new ProviderInfo("root\\IXVEVO\\InstrumentedServices\\v1", "CM_Policies", "exec");
                this.providerInfoDictionary.Add("CM_Policies", providerInfo);
            }
            this.propertyProviderMapperDictionary.Add("MFAWindowsLogonEnabled", providerInfo);
            this.propertyProviderMapperDictionary.Add("MFAOneStepLogonEnabled", providerInfo);
            this.propertyProviderMapperDictionary.Add("MFAPreBootLogonEnabled", providerInfo);
            this.propertyProviderMapperDictionary.Add("PasswordManagerDisabled", providerInfo);
            this.propertyProviderMapperDictionary.Add("SpareKeyEnabled", providerInfo);
            this.propertyProviderMapperDictionary.Add("FingerprintsMinFingers", providerInfo);
            this.propertyProviderMapperDictionary.Add("FingerprintsMaxFingers", providerInfo);
            this.propertyProviderMapperDictionary.Add("FingerprintsFalseAcceptRate", providerInfo);
            this.propertyProviderMapperDictionary.Add("SmartcardLockUponRemoval", providerInfo);
            this.propertyProviderMapperDictionary.Add("PinMinLength", providerInfo);
            this.propertyProviderMapperDictionary.Add("PinMaxLength", providerInfo);

            //Intel Authenticate policy to CM_IntelAuthenticatePolicies
            if (!this.providerInfoDictionary.TryGetValue("CM_IntelAuthenticatePolicies", out providerInfo))
            {
                providerInfo = new ProviderInfo("root\\IXVEVO\\InstrumentedServices\\v1", "CM_IntelAuthenticatePolicies", "exec");
                this.providerInfoDictionary.Add("CM_IntelAuthenticatePolicies", providerInfo);
            }
            // Only IA is mapped here; IAPK and IATP have types but no provider, so they are
            // written only as companions of IA and never as properties of their own.
            this.propertyProviderMapperDictionary.Add("IA", providerInfo);
        }
        
        /// <summary>
        /// Gives the SIAM put type for each property; a name missing here defaults to UInt32 for
        /// ordinary properties and to String inside the IA branch, e.g. UseLogonPolicy would be
        /// UInt32 and IA_RAW String.
        /// </summary>
        private void FillPropertyTypeMapperDictionary()
        {
            this.propertyTypeMapperDictionary.Add("LogonPolicyAdmin", "UInt64[]");
            this.propertyTypeMapperDictionary.Add("LogonPolicyUser", "UInt64[]");
            this.propertyTypeMapperDictionary.Add("RuntimePolicyAdmin", "UInt64[]");
            this.propertyTypeMapperDictionary.Add("RuntimePolicyUser", "UInt64[]");
            this.propertyTypeMapperDictionary.Add("VPNPolicyAdmin", "UInt64[]");
            this.propertyTypeMapperDictionary.Add("VPNPolicyUser", "UInt64[]");

            this.propertyTypeMapperDictionary.Add("MFAWindowsLogonEnabled", "Boolean");
            this.propertyTypeMapperDictionary.Add("MFAOneStepLogonEnabled", "Boolean");
            this.propertyTypeMapperDictionary.Add("MFAPreBootLogonEnabled", "Boolean");
            this.propertyTypeMapperDictionary.Add("PasswordManagerDisabled", "Boolean");
            this.propertyTypeMapperDictionary.Add("SpareKeyEnabled", "Boolean");
            this.propertyTypeMapperDictionary.Add("FingerprintsMinFingers", "UInt32");
            this.propertyTypeMapperDictionary.Add("FingerprintsMaxFingers", "UInt32");
            this.propertyTypeMapperDictionary.Add("FingerprintsFalseAcceptRate", "UInt32");
            this.propertyTypeMapperDictionary.Add("SmartcardLockUponRemoval", "Boolean");
            this.propertyTypeMapperDictionary.Add("PinMinLength", "UInt32");
            this.propertyTypeMapperDictionary.Add("PinMaxLength", "UInt32");

            this.propertyTypeMapperDictionary.Add("IA", "String");
            this.propertyTypeMapperDictionary.Add("IAPK", "String");
            this.propertyTypeMapperDictionary.Add("IATP", "String");
        }

        /// <summary>
        /// Builds one CI setting per mapped property and returns FAILURE on the first property that
        /// cannot produce both scripts, leaving the settings already added in
        /// ciPropertiesDictionary.
        /// </summary>
        public override ReturnType InitializeCISettingsDictionary(Dictionary<string, object> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
        {
            // The PowerShell generator is created lazily once and reused; a nonzero result from
            // InitializePSGenerator counts as failure.
            if (psGenerator == null)
            {
                psGenerator = new PSGenerator(this);
                if (psGenerator.InitializePSGenerator() > 0)
                {
                    log.Error("Unable to Initialize PS Generator");
                    return ReturnType.FAILURE;
                }
            }

            // Adds FeatureType when the caller omits it, so that property is processed with the
            // other mapped properties unless the ignore list excludes it.
            if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
                pluginPropertiesDictionary.Add("FeatureType", GetPluginName(this.featureType));
            bool isUnmanaged = IsPluginUnmanaged(pluginPropertiesDictionary);

            // The exec XML carries this mode, so every property in one call uses the same managed
            // or unmanaged direction.
            string discReverseMode;
            if (isUnmanaged)
                discReverseMode = "@exit-managed-mode";
            else
                discReverseMode = "@enter-managed-mode";

            // Keyed by provider class name, so unmanaged puts for properties on the same provider
            // are merged into one XML document.
            Dictionary<string, MIKSiamXml> combinedMIKSiam = new Dictionary<string, MIKSiamXml>();

            foreach (KeyValuePair<string, object> pluginProperty in pluginPropertiesDictionary)
            {
                string sPropertyName = pluginProperty.Key;
                dynamic oPropertyValue = pluginProperty.Value;
                ProviderInfo providerInfo;
                // Skips ignored properties and those without a provider mapping; the providerInfo
                // found here is used for the rest of the iteration.
                if (pluginPropertiesIgnoreList.ContainsKey(sPropertyName) || !this.propertyProviderMapperDictionary.TryGetValue(sPropertyName, out providerInfo))
                    continue;

                if (!combinedMIKSiam.ContainsKey(providerInfo.sProviderClassName))
                    combinedMIKSiam.Add(providerInfo.sProviderClassName, new MIKSiamXml());

                MIKSiamXml combinedMIKSiamXml;
                combinedMIKSiam.TryGetValue(providerInfo.sProviderClassName, out combinedMIKSiamXml);

                MIKSiamXml execXml = new MIKSiamXml();
                execXml.CreateSiamExecXml(discReverseMode);
                
                MIKSiamXml getXml = new MIKSiamXml();
                // The get XML for this property is passed to both generated scripts in managed
                // mode.
                getXml.CreateSiamGetXml(sPropertyName);
                string getXMLString = FormatXMLString(getXml.GetXMLString());

                string discScript = "";
                string discRemScript = "";
                string remScript = "";
                ScriptCISetting sCISettingEntry;
                CIComplianceRule rule;
                CIProperty<ScriptCISetting> ciPropertyEntry;

                // These seven properties get echo scripts in either mode: discovery prints the
                // configured value, so the IsEquals rule always matches, and remediation reports 0
                // and exits with 0; they add no put to the merged unmanaged XML.
                if (sPropertyName.Equals("FeatureType") || sPropertyName.Equals("UseLogonPolicy") || sPropertyName.Equals("UseLogonPolicyInVPN")
                    || sPropertyName.Equals("VPNPolicyAdmin") || sPropertyName.Equals("VPNPolicyUser")
                    || sPropertyName.Equals("ForceFingerPrintEnrolled") || sPropertyName.Equals("Unmanage"))
                {
                    // With a value of true this prints True, which the rule compares against the
                    // same value.
                    discRemScript = String.Format("Write-Host \"{0}\"", oPropertyValue);
                    remScript = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                }
                else
                {
                    if (sPropertyName.Equals("IA"))
                    {
                        // IA signing needs the m_MIKSCCM instance to fetch the certificate, so IA
                        // fails without it.
                        if (m_MIKSCCM == null)
                            return ReturnType.FAILURE;

                        IAData iaData = new IAData();
                        if (!GenerateIAProperties(oPropertyValue, ref iaData))
                            return ReturnType.FAILURE;

                        MIKSiamXml putXml = new MIKSiamXml();
                        // Writes four puts for IA; IA_RAW is wrapped in CDATA so the raw policy
                        // XML is carried as text rather than parsed as child elements.
                        foreach (var iaProperty in new string[] { "IA", "IAPK", "IATP", "IA_RAW" })
                        {
                            string propertyName = iaProperty;
                            string propertyType;
                            if (!propertyTypeMapperDictionary.TryGetValue(propertyName, out propertyType))
                                propertyType = "String";
                            string stringValue = null;
                            if (propertyName.Equals("IA"))
                                stringValue = iaData.iaBlob;
                            else if (propertyName.Equals("IAPK"))
                                stringValue = iaData.iaPublicKey;
                            else if (propertyName.Equals("IATP"))
                                stringValue = iaData.iaThumbPrint;
                            else if (propertyName.Equals("IA_RAW"))
                                stringValue = String.Format("<![CDATA[{0}]]>", iaData.iaRawPolicyXML);
                            else
                                continue;
                            putXml.CreateSiamPutXml(iaProperty, stringValue, propertyType);
                            if (isUnmanaged)
                                combinedMIKSiamXml.CreateSiamPutXml(iaProperty, stringValue, propertyType);
                        }
                        if (isUnmanaged)
                        {
                            discRemScript = String.Format("Write-Host \"{0}\"", oPropertyValue);
                            remScript = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                        }
                        else
                        {
                            // The put XML becomes the @put parameter of the exec call, and the
                            // serialized exec becomes discScript, which the remediation generator
                            // receives.
                            execXml.CreateSiamExecXmlMethodParameter("@put", FormatXMLString(putXml.GetXMLString()));
                            discScript = FormatXMLString(execXml.GetXMLString());
                            // From here on the expected value is the signed blob, not the input
                            // policy XML, so the generated scripts and the compliance rule compare
                            // against the blob.
                            oPropertyValue = iaData.iaBlob;
                        }
                    }
                    else
                    {
                        string propertyType;
                        if (!this.propertyTypeMapperDictionary.TryGetValue(sPropertyName, out propertyType))
                            propertyType = "UInt32";

                        MIKSiamXml putXml = new MIKSiamXml();
                        putXml.CreateSiamPutXml(sPropertyName, oPropertyValue, propertyType);

                        // In unmanaged mode the same put also goes into the provider's merged XML,
                        // which is emitted after the loop.
                        if (isUnmanaged)
                            combinedMIKSiamXml.CreateSiamPutXml(sPropertyName, oPropertyValue, propertyType);

                        if (isUnmanaged)
                        {
                            discRemScript = String.Format("Write-Host \"{0}\"", oPropertyValue);
                            remScript = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                        }
                        else
                        {
                            execXml.CreateSiamExecXmlMethodParameter("@put", FormatXMLString(putXml.GetXMLString()));
                            discScript = FormatXMLString(execXml.GetXMLString());
                        }
                    }

                    // Managed mode replaces the placeholder scripts with generated ones built from
                    // the provider, the get XML and, for remediation, the exec XML.
                    if (!isUnmanaged)
                    {
                        discRemScript = this.psGenerator.GeneratePSDiscoveryContent(featureType, this.sPluginName, providerInfo, sPropertyName, oPropertyValue, getXMLString);
                        remScript = this.psGenerator.GeneratePSRemediationContent(featureType, this.sPluginName, providerInfo, getXMLString, discScript, sPropertyName, oPropertyValue);
                    }
                }

                // Either script being empty, e.g. a generator returning nothing, aborts the whole
                // call.
                if (discRemScript == "" || remScript == "")
                    return ReturnType.FAILURE;

                sCISettingEntry = new ScriptCISetting(sPropertyName, CISettingType.SCRIPT, DataType.String, discRemScript, remScript);
                // The rule expects the setting to equal oPropertyValue, which for IA is the signed
                // blob set above.
                rule = new CIComplianceRule(typeof(CIComplianceRule), sPropertyName, ExpressionOperator.IsEquals, oPropertyValue);
                ciPropertyEntry = new CIProperty<ScriptCISetting>(sCISettingEntry, rule);
                // Add throws if the property name is already present, e.g. when this method runs
                // twice on one plugin without clearing the dictionary.
                ciPropertiesDictionary.Add(sPropertyName, ciPropertyEntry);
            }

            // Only in unmanaged mode are the merged per-provider puts turned into the final XML
            // and the unmanage properties added.
            if (isUnmanaged)
            {
                GenerateCompleteXMLString(combinedMIKSiam);
                AddUnmanageProperties(pluginPropertiesDictionary, this);
            }
            return ReturnType.SUCCESS;
        }

        /// <summary>
        /// Compiles the policy XML, signs it with the stored certificate and fills iaData with the
        /// base64 signed blob, base64 public key, thumbprint and original XML; the fields are
        /// written only after every step succeeds, and any exception is logged and returned as
        /// false.
        /// </summary>
        public bool GenerateIAProperties(string intelPolicyXML, ref IAData iaData)
        {
            try
            {
                // The compiled policy bytes are what gets signed, not the XML text itself.
                var reqPolicyRawBytes = new MfaPolicyCompilerLib.MfaPolicyCompiler().CompileXmlPolicy(intelPolicyXML);

                MIKSiteControlFile mikSCF = new MIKSiteControlFile(m_MIKSCCM);
                byte[] iaCertInBytes;
                // The certificate bytes come back through the out parameter and are loaded into an
                // X509Certificate2 for signing.
                mikSCF.RetrievePfxCertificateFromSCCM("IACertificate", out iaCertInBytes);
                var iaCert = new System.Security.Cryptography.X509Certificates.X509Certificate2(iaCertInBytes);
                var iaApi = new MfaPolicySignerLib.PolicySignerApi();

                // Base64 keeps the signed bytes as text so they can be written as a String
                // property and compared in the compliance rule.
                string iaSignedBlob = Convert.ToBase64String(iaApi.SignPolicy(reqPolicyRawBytes, iaCert));
                string iaPublicKey = Convert.ToBase64String(iaApi.GetPublicKeyFromCertificate(iaCert));
                // Thumbprint is the certificate's SHA-1 hash as a hex string.
                string iaThumbPrint = iaCert.Thumbprint;

                iaData.iaBlob = iaSignedBlob;
                iaData.iaPublicKey = iaPublicKey;
                iaData.iaThumbPrint = iaThumbPrint;
                iaData.iaRawPolicyXML = intelPolicyXML;
                return true;
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred while generating the IA signed data from Intel's Policy XML", ex);
                return false;
            }
        }
    }
}
