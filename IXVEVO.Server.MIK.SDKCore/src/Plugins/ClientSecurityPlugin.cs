/*
 * Turns client security policy settings into configuration item settings, one script setting with
 * an equality compliance rule per policy property. The full constructor sets the plugin's name and
 * texts, then fills three lookup tables: provider classes, property to provider class, and
 * property to put type. InitializeCISettingsDictionary uses those tables to route each property.
 * Managed baselines get discovery and remediation scripts from PSGenerator, built around exec XML
 * that enters managed mode. Unmanaged baselines get fixed echo/exit-0 scripts, and their put XML
 * is collected per provider class and handed to GenerateCompleteXMLString. The IA property is
 * compiled and signed with a certificate from site control, then written as four put values.
 */
namespace IXVEVO.Server.MIK.SDKCore.Plugins
{
    using System;
    using System.Collections.Generic;
    using IXVEVO.Server.MIK.Common;

    /// <summary>
    /// Reads and fills base-class state (providerInfoDictionary, ciPropertiesDictionary,
    /// psGenerator, log) rather than keeping its own.
    /// </summary>
    internal class ClientSecurityPlugin : MIKPlugin
    {
        /// <summary>
        /// Only registers provider classes; the property mapper tables that
        /// InitializeCISettingsDictionary reads are built by the other constructor.
        /// </summary>
        public ClientSecurityPlugin()
        {
            FillProviderInfo();
        }

        /// <summary>
        /// Order matters here: FillProviderInfo runs before FillPropertyProviderMapperDictionary so
        /// the mapper reuses the same ProviderInfo instances, and each mapper dictionary is created
        /// before its fill method calls Add on it.
        /// </summary>
        public ClientSecurityPlugin(MIKSCCM mikSCCM, string sBaselineName = "")
            : base(mikSCCM, sBaselineName)
        {
            featureType = FeatureType.CLIENT_SECURITY_POLICY;
            // Depends on featureType being set on the line above.
            SetPluginName(featureType, sBaselineName);

            sPluginDescription = "MIK Client Security Policy";
            sProgressMessageSubString = "Client Security Policy";
            // Resource names are built from MIKPlugin's namespace, giving "<that
            // namespace>.Scripts.Templates.ClientSecurity-Discovery.ps1" and the matching
            // Remediation name.
            sTemplateResourceNameDiscoveryScript = string.Format("{0}.Scripts.Templates.ClientSecurity-Discovery.ps1", typeof(MIKPlugin).Namespace);
            sTemplateResourceNameRemediationScript = string.Format("{0}.Scripts.Templates.ClientSecurity-Remediation.ps1", typeof(MIKPlugin).Namespace);

            FillProviderInfo();

            propertyProviderMapperDictionary = new Dictionary<string, ProviderInfo>();
            FillPropertyProviderMapperDictionary();

            propertyTypeMapperDictionary = new Dictionary<string, string>();
            FillPropertyTypeMapperDictionary();

            // FeatureType is marked for CM_LOGICAL_STORE; InitializeCISettingsDictionary also
            // injects FeatureType when the caller leaves it out.
            addOnPluginPropertiesStoreList.Add("FeatureType", (int)StorageType.CM_LOGICAL_STORE);
        }

        /// <summary>
        /// Registers the three provider classes under one namespace path with "exec".
        /// Dictionary.Add throws on a key that is already present; the catch logs it, keeps earlier
        /// adds and skips the rest of the try, so if CM_Policies already exists,
        /// CM_IntelAuthenticatePolicies is not added here.
        /// </summary>
        public override void FillProviderInfo()
        {
            try
            {
                providerInfoDictionary.Add("CM_AuthenticationPolicies", new ProviderInfo("root\\IXVEVO\\InstrumentedServices\\v1", "CM_AuthenticationPolicies", "exec"));
                providerInfoDictionary.Add("CM_Policies", new ProviderInfo("root\\IXVEVO\\InstrumentedServices\\v1", "CM_Policies", "exec"));
                providerInfoDictionary.Add("CM_IntelAuthenticatePolicies", new ProviderInfo("root\\IXVEVO\\InstrumentedServices\\v1", "CM_IntelAuthenticatePolicies", "exec"));
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
            }
        }

        /// <summary>
        /// Maps each policy property to the provider class that owns it. Each TryGetValue fallback
        /// recreates and registers a class that FillProviderInfo did not add, so every mapped
        /// property ends up with a non-null ProviderInfo. Properties of one class share one
        /// ProviderInfo instance.
        /// </summary>
        private void FillPropertyProviderMapperDictionary()
        {
            ProviderInfo providerInfo;

            if (!providerInfoDictionary.TryGetValue("CM_AuthenticationPolicies", out providerInfo))
            {
                providerInfo = new ProviderInfo("root\\IXVEVO\\InstrumentedServices\\v1", "CM_AuthenticationPolicies", "exec");
                providerInfoDictionary.Add("CM_AuthenticationPolicies", providerInfo);
            }
            // FeatureType and Unmanage route to CM_AuthenticationPolicies, so that class always
            // gets an entry in providerClassXmlMap once FeatureType is injected.
            propertyProviderMapperDictionary.Add("FeatureType", providerInfo);
            propertyProviderMapperDictionary.Add("Unmanage", providerInfo);
            propertyProviderMapperDictionary.Add("UseLogonPolicy", providerInfo);
            propertyProviderMapperDictionary.Add("UseLogonPolicyInVPN", providerInfo);
            propertyProviderMapperDictionary.Add("ForceFingerPrintEnrolled", providerInfo);
            propertyProviderMapperDictionary.Add("LogonPolicyAdmin", providerInfo);
            propertyProviderMapperDictionary.Add("LogonPolicyUser", providerInfo);
            propertyProviderMapperDictionary.Add("RuntimePolicyAdmin", providerInfo);
            propertyProviderMapperDictionary.Add("RuntimePolicyUser", providerInfo);
            propertyProviderMapperDictionary.Add("VPNPolicyAdmin", providerInfo);
            propertyProviderMapperDictionary.Add("VPNPolicyUser", providerInfo);

            if (!providerInfoDictionary.TryGetValue("CM_Policies", out providerInfo))
            {
                providerInfo = new ProviderInfo("root\\IXVEVO\\InstrumentedServices\\v1", "CM_Policies", "exec");
                providerInfoDictionary.Add("CM_Policies", providerInfo);
            }
            propertyProviderMapperDictionary.Add("PasswordBypassGroups", providerInfo);
            propertyProviderMapperDictionary.Add("PasswordBypassMaxAttempts", providerInfo);
            propertyProviderMapperDictionary.Add("MFAWindowsLogonEnabled", providerInfo);
            propertyProviderMapperDictionary.Add("MFAOneStepLogonEnabled", providerInfo);
            propertyProviderMapperDictionary.Add("MFAPreBootLogonEnabled", providerInfo);
            propertyProviderMapperDictionary.Add("PasswordManagerDisabled", providerInfo);
            propertyProviderMapperDictionary.Add("SpareKeyEnabled", providerInfo);
            propertyProviderMapperDictionary.Add("FingerprintsMinFingers", providerInfo);
            propertyProviderMapperDictionary.Add("FingerprintsMaxFingers", providerInfo);
            propertyProviderMapperDictionary.Add("FingerprintsFalseAcceptRate", providerInfo);
            propertyProviderMapperDictionary.Add("SmartcardLockUponRemoval", providerInfo);
            propertyProviderMapperDictionary.Add("PinMinLength", providerInfo);
            propertyProviderMapperDictionary.Add("PinMaxLength", providerInfo);

            if (!providerInfoDictionary.TryGetValue("CM_IntelAuthenticatePolicies", out providerInfo))
            {
                providerInfo = new ProviderInfo("root\\IXVEVO\\InstrumentedServices\\v1", "CM_IntelAuthenticatePolicies", "exec");
                providerInfoDictionary.Add("CM_IntelAuthenticatePolicies", providerInfo);
            }
            // Only "IA" is routed. IAPK, IATP and IA_RAW are derived from it during
            // initialization, and caller-supplied IAPK or IATP keys are skipped because they have
            // no provider entry.
            propertyProviderMapperDictionary.Add("IA", providerInfo);
        }

        /// <summary>
        /// Type names passed to CreateSiamPutXml. When a lookup misses, ordinary properties fall
        /// back to "UInt32" and IA-derived items to "String".
        /// </summary>
        private void FillPropertyTypeMapperDictionary()
        {
            propertyTypeMapperDictionary.Add("LogonPolicyAdmin", "UInt64[]");
            propertyTypeMapperDictionary.Add("LogonPolicyUser", "UInt64[]");
            propertyTypeMapperDictionary.Add("RuntimePolicyAdmin", "UInt64[]");
            propertyTypeMapperDictionary.Add("RuntimePolicyUser", "UInt64[]");
            propertyTypeMapperDictionary.Add("VPNPolicyAdmin", "UInt64[]");
            propertyTypeMapperDictionary.Add("VPNPolicyUser", "UInt64[]");
            propertyTypeMapperDictionary.Add("MFAWindowsLogonEnabled", "Boolean");
            propertyTypeMapperDictionary.Add("MFAOneStepLogonEnabled", "Boolean");
            propertyTypeMapperDictionary.Add("MFAPreBootLogonEnabled", "Boolean");
            propertyTypeMapperDictionary.Add("PasswordManagerDisabled", "Boolean");
            propertyTypeMapperDictionary.Add("SpareKeyEnabled", "Boolean");
            propertyTypeMapperDictionary.Add("FingerprintsMinFingers", "UInt32");
            propertyTypeMapperDictionary.Add("FingerprintsMaxFingers", "UInt32");
            propertyTypeMapperDictionary.Add("FingerprintsFalseAcceptRate", "UInt32");
            propertyTypeMapperDictionary.Add("SmartcardLockUponRemoval", "Boolean");
            propertyTypeMapperDictionary.Add("PinMinLength", "UInt32");
            propertyTypeMapperDictionary.Add("PinMaxLength", "UInt32");
            propertyTypeMapperDictionary.Add("IA", "String");
            propertyTypeMapperDictionary.Add("IAPK", "String");
            propertyTypeMapperDictionary.Add("IATP", "String");
            propertyTypeMapperDictionary.Add("PasswordBypassMaxAttempts", "UInt32");
            propertyTypeMapperDictionary.Add("PasswordBypassGroups", "String");
        }

        /// <summary>
        /// Walks the caller's properties once and adds a CIProperty per routed property to
        /// ciPropertiesDictionary. It returns ERROR at the first failure, and entries already added
        /// for earlier properties stay in place.
        /// </summary>
        public override ReturnType InitializeCISettingsDictionary(Dictionary<string, object> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
        {
            bool bIsBaselineUnmanaged;
            string sGetPutType;
            Dictionary<string, MIKSiamXml> providerClassXmlMap;

            // The generator is created once per instance and reused; a positive return from
            // InitializePSGenerator counts as failure.
            if (psGenerator == null)
            {
                psGenerator = new PSGenerator(this);
                int retValue = psGenerator.InitializePSGenerator();
                if (retValue > 0)
                {
                    log.Error("Unable to Initialize PS Generator");
                    return ReturnType.ERROR;
                }
            }

            // Mutates the caller's dictionary so every run emits a FeatureType setting whose value
            // is the plugin name.
            if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
            {
                pluginPropertiesDictionary.Add("FeatureType", GetPluginName(featureType));
            }

            // One mode for the whole run; it picks the exec verb used in every property's
            // remediation XML.
            bIsBaselineUnmanaged = IsPluginUnmanaged(pluginPropertiesDictionary);

            if (bIsBaselineUnmanaged)
            {
                sGetPutType = "@exit-managed-mode";
            }
            else
            {
                sGetPutType = "@enter-managed-mode";
            }

            // One MIKSiamXml per provider class name; put entries are added to it only in
            // unmanaged mode.
            providerClassXmlMap = new Dictionary<string, MIKSiamXml>();

            foreach (KeyValuePair<string, object> currentPluginProperty in pluginPropertiesDictionary)
            {
                var property = currentPluginProperty.Key;
                // Declared dynamic so the caller's value passes through to put XML, the generator
                // and the rule as stored. For IA it must be a string at run time, since
                // GenerateIAProperties takes a string.
                dynamic value = currentPluginProperty.Value;

                if (pluginPropertiesIgnoreList.ContainsKey(property))
                {
                    continue;
                }

                ProviderInfo providerInfo;
                // A property with no provider mapping is skipped silently rather than failing the
                // run.
                if (propertyProviderMapperDictionary.TryGetValue(property, out providerInfo))
                {
                    if (!providerClassXmlMap.ContainsKey(providerInfo.sProviderClassName))
                    {
                        providerClassXmlMap.Add(providerInfo.sProviderClassName, new MIKSiamXml());
                    }
                }
                else
                {
                    continue;
                }

                MIKSiamXml providerXmlMapObject;
                // Cannot miss, because the entry was ensured just above.
                providerClassXmlMap.TryGetValue(providerInfo.sProviderClassName, out providerXmlMapObject);

                // The exec XML carries the managed-mode verb. The get XML reads the property back,
                // and its formatted text goes to PSGenerator for both scripts.
                MIKSiamXml innerExecXml = new MIKSiamXml();
                innerExecXml.CreateSiamExecXml(sGetPutType);
                MIKSiamXml innerGetXml = new MIKSiamXml();
                innerGetXml.CreateSiamGetXml(property);
                var dscGetXmlString = FormatXMLString(innerGetXml.GetXMLString());

                // Both script strings must end up non-empty, or the check after the branches
                // returns ERROR.
                string sScriptContent = "";
                string sRemediationContent = "";
                string iaBlob = "";

                // WriteScriptData
                if (property.Equals("FeatureType") || property.Equals("UseLogonPolicy") || property.Equals("UseLogonPolicyInVPN") ||
                    property.Equals("VPNPolicyAdmin") || property.Equals("VPNPolicyUser") || property.Equals("ForceFingerPrintEnrolled") || property.Equals("Unmanage"))
                {
                    // These properties bypass PSGenerator and put XML in both modes. Discovery
                    // echoes the value, and the remediation outputs "0" and exits 0. For example,
                    // UseLogonPolicy = true yields Write-Host "True", which the rule compares with
                    // true.
                    sScriptContent = $"Write-Host \"{value}\"";
                    iaBlob = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                }
                else
                {
                    if (property.Equals("IA"))
                    {
                        // GenerateIAProperties reads the signing certificate through m_MIKSCCM, so
                        // it is checked first.
                        if (m_MIKSCCM == null)
                        {
                            return ReturnType.ERROR;
                        }

                        IAData iaData = new IAData();
                        bool iaStatus = GenerateIAProperties(value, ref iaData);

                        if (!iaStatus)
                        {
                            return ReturnType.ERROR;
                        }

                        // MAP IA Properties

                        MIKSiamXml innerPutXmlIA = new MIKSiamXml();

                        // Expands the single IA input into four put entries: the signed blob, the
                        // public key, the thumbprint, and the raw policy XML inside a CDATA
                        // section.
                        foreach (string iaPropertyItem in new string[] { "IA", "IAPK", "IATP", "IA_RAW" })
                        {
                            string iPropertyType;
                            if (!propertyTypeMapperDictionary.TryGetValue(iaPropertyItem, out iPropertyType))
                            {
                                // IA_RAW has no type entry, so it is written as "String".
                                iPropertyType = "String";
                            }

                            String iaValue = null;

                            if (iaPropertyItem.Equals("IA"))
                            {
                                iaValue = iaData.iaBlob;
                            }
                            else if (iaPropertyItem.Equals("IAPK"))
                            {
                                iaValue = iaData.iaPublicKey;
                            }
                            else if (iaPropertyItem.Equals("IATP"))
                            {
                                iaValue = iaData.iaThumbPrint;
                            }
                            else if (iaPropertyItem.Equals("IA_RAW"))
                            {
                                iaValue = $"<![CDATA[{iaData.iaRawPolicyXML}]]>";
                            }
                            else
                            {
                                continue;
                            }

                            innerPutXmlIA.CreateSiamPutXml(iaPropertyItem, iaValue, iPropertyType);

                            if (bIsBaselineUnmanaged)
                            {
                                // In unmanaged mode, the IA items also accumulate in the provider
                                // class's XML for GenerateCompleteXMLString.
                                providerXmlMapObject.CreateSiamPutXml(iaPropertyItem, iaValue, iPropertyType);
                            }
                        }

                        if (bIsBaselineUnmanaged)
                        {
                            // In unmanaged mode, discovery echoes the raw policy XML through
                            // PhoneWisePlugin.EscapePowerShellString, and the rule compares
                            // against that same raw value.
                            sScriptContent = $"Write-Host \"{IXVEVO.Server.MIK.SDK.Plugins.PhoneWisePlugin.EscapePowerShellString((string)value)}\"";
                            iaBlob = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                        }
                        else
                        {
                            innerExecXml.CreateSiamExecXmlMethodParameter("@put", FormatXMLString(innerPutXmlIA.GetXMLString()));
                            sRemediationContent = FormatXMLString(innerExecXml.GetXMLString());
                            // In managed mode, value becomes the base64 signed blob, so the
                            // generated scripts and the compliance rule work with the blob, not
                            // the XML.
                            value = iaData.iaBlob;
                        }
                    }
                    // Not IA Property
                    else
                    {
                        string sPropertyType;
                        if (!propertyTypeMapperDictionary.TryGetValue(property, out sPropertyType))
                        {
                            // Fallback type for a routed property missing from the type table.
                            sPropertyType = "UInt32";
                        }

                        MIKSiamXml innerPutXml = new MIKSiamXml();
                        innerPutXml.CreateSiamPutXml(property, value, sPropertyType);

                        if (bIsBaselineUnmanaged)
                        {
                            providerXmlMapObject.CreateSiamPutXml(property, value, sPropertyType);
                        }

                        if (bIsBaselineUnmanaged)
                        {
                            sScriptContent = $"Write-Host \"{value}\"";
                            iaBlob = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                        }
                        else
                        {
                            // The put XML is nested as the "@put" parameter of the exec XML, and
                            // the formatted result is the remediation content handed to
                            // PSGenerator.
                            innerExecXml.CreateSiamExecXmlMethodParameter("@put", FormatXMLString(innerPutXml.GetXMLString()));
                            sRemediationContent = FormatXMLString(innerExecXml.GetXMLString());
                        }
                    }

                    // WriteRemediationData
                    if (!bIsBaselineUnmanaged)
                    {
                        // Reached only in managed mode for non-echo properties, whose script
                        // strings are still empty here. For PinMinLength = 6 this builds a
                        // CM_Policies UInt32 put of 6 inside "@enter-managed-mode" exec XML.
                        sScriptContent = psGenerator.GeneratePSDiscoveryContent(featureType, sPluginName, providerInfo, property, value, dscGetXmlString);
                        iaBlob = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, providerInfo, dscGetXmlString, sRemediationContent, property, value);
                    }
                }

                if (sScriptContent == "" || iaBlob == "")
                {
                    return ReturnType.ERROR;
                }

                // Every setting is a string-typed script setting keyed by property name, and its
                // rule checks equality with value.
                ScriptCISetting ciSetting = new ScriptCISetting(property, CISettingType.SCRIPT, Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.DataType.String, sScriptContent, iaBlob);
                CIComplianceRule ciComplianceRule = new CIComplianceRule(property, Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators.ExpressionOperator.IsEquals, value);
                CIProperty<ScriptCISetting> ciProperty = new CIProperty<ScriptCISetting>(ciSetting, ciComplianceRule);
                ciPropertiesDictionary.Add(property, ciProperty);
            }

            // After the loop, unmanaged mode combines the per-class put XML and registers the
            // unmanage properties using the caller's dictionary.
            if (bIsBaselineUnmanaged)
            {
                GenerateCompleteXMLString(providerClassXmlMap);
                AddUnmanageProperties(pluginPropertiesDictionary, this);
            }

            return ReturnType.SUCCESS;
        }

        /// <summary>
        /// Compiles the policy XML, signs it with the "IACertificate" PFX read from site control,
        /// and returns the base64 signed data, base64 public key, thumbprint and raw XML. iaData is
        /// written only after every step succeeds, so on false it keeps its earlier contents.
        /// </summary>
        public bool GenerateIAProperties(string intelPolicyXML, ref IAData iaData)
        {
            try
            {
                // Compile Xml Policy && Sign it
                MfaPolicyCompilerLib.MfaPolicyCompiler Compiler = new MfaPolicyCompilerLib.MfaPolicyCompiler();
                byte[] compiledXMLPolicy = Compiler.CompileXmlPolicy(intelPolicyXML);

                MIKSiteControlFile mikConfig = new MIKSiteControlFile(m_MIKSCCM);
                mikConfig.RetrievePfxCertificateFromSCCM("IACertificate", out byte[] pfxCertificateBytes);
                // The PFX bytes are loaded without a password.
                System.Security.Cryptography.X509Certificates.X509Certificate2 IAPfxCertificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(pfxCertificateBytes);

                MfaPolicySignerLib.IPolicySigner iaPolicySignerApi = new MfaPolicySignerLib.PolicySignerApi();
                byte[] iaSignedPolicyData = iaPolicySignerApi.SignPolicy(compiledXMLPolicy, IAPfxCertificate);
                string iaBlob = Convert.ToBase64String(iaSignedPolicyData);
                byte[] iaPublicKey = iaPolicySignerApi.GetPublicKeyFromCertificate(IAPfxCertificate);
                string iaPublicKeyStr = Convert.ToBase64String(iaPublicKey);
                // X509Certificate2.Thumbprint is the hex form of the certificate's SHA-1 hash.
                string iaThumbPrint = IAPfxCertificate.Thumbprint;

                iaData.iaBlob = iaBlob;
                iaData.iaPublicKey = iaPublicKeyStr;
                iaData.iaThumbPrint = iaThumbPrint;
                iaData.iaRawPolicyXML = intelPolicyXML;
                return true;
            }
            catch (Exception ex)
            {
                // Any compile, retrieval, load or signing exception is logged here, and the caller
                // turns the false result into ReturnType.ERROR.
                log.Error("Exception occurred while generating the IA signed data from Intel's Policy XML", ex);
                return false;
            }
        }
    }
}
