/*
 * Turns a user's platform recovery settings into compliance data: each property gets a pair of
 * PowerShell statements, collected as PluginComplianceData and passed to
 * AddDataToCIPropertiesDictionary. When the PlatformRecovery property is reached, the private
 * Handle methods build binary command packets of types 20h, 21h, 23h, 24h and 26h. Each packet is
 * signed with the P21 key, and the packet and signature are base64-encoded and added as a method
 * call to one shared MIKSiamXml. That XML becomes the set content of a generated remediation
 * script. Every packet builder calls P21Utils.UpdateP21CommandCounter, and the script gets the
 * counter read afterwards with RetrieveP21CommandCounter, so all packets must be built before that
 * read. Settings are read by fixed key names from one dynamic dictionary, and
 * providerInfoDictionary must be filled by FillProviderInfo before InitializeCISettingsDictionary
 * runs.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDK;
using System.Runtime.InteropServices;


namespace IXVEVO.Server.MIK.SDKCore.Plugins
{
    /// <summary>
    /// Platform Recovery Plugin for handling features related to Platform Recovery
    /// </summary>
    class PlatformRecoveryPlugin : MIKPlugin
    {
        #region Constructor
        /// <summary>
        /// Only the provider entry is filled here; the feature type, plugin name, template resource
        /// names, password key and stored property keys are set only by the MIKSCCM constructor
        /// below.
        /// </summary>
        public PlatformRecoveryPlugin() : base()
        {
            FillProviderInfo();
        }
        /// <summary>
        /// Sets featureType before SetPluginName, which receives it, and points both script
        /// templates at embedded resources named from the MIKPlugin namespace plus a fixed suffix
        /// such as ".Scripts.Templates.PlatformRecovery-Discovery.ps1".
        /// </summary>
        public PlatformRecoveryPlugin(MIKSCCM mikSCCM, string sBaselineName = "") : base(mikSCCM, sBaselineName)
        {
            featureType = FeatureType.PLATFORM_RECOVERY_POLICY;
            SetPluginName(featureType, sBaselineName);
            sPluginDescription = "MIK Platform Recovery Policy";
            sProgressMessageSubString = "Platform Recovery Policy";
            sTemplateResourceNameDiscoveryScript = string.Format("{0}.Scripts.Templates.PlatformRecovery-Discovery.ps1", typeof(MIKPlugin).Namespace);
            sTemplateResourceNameRemediationScript = string.Format("{0}.Scripts.Templates.PlatformRecovery-Remediation.ps1", typeof(MIKPlugin).Namespace);
            // Registers the single WMI provider entry that InitializeCISettingsDictionary later
            // takes as its provider for every property.
            FillProviderInfo();
            // Key under which InitializeCISettingsDictionary looks for a password supplied with
            // the properties before falling back to the baseline.
            sPasswordAttributeName = "withPasswordPlainText";
            // Registers with the base class list the four keys that InitializeCISettingsDictionary
            // adds on its own: FeatureType, PolicyGUID, PolicyVersion and the invoker entry.
            addOnPluginPropertiesStoreList.Add("FeatureType", 1);
            addOnPluginPropertiesStoreList.Add("PolicyGUID", 1);
            addOnPluginPropertiesStoreList.Add("PolicyVersion", 1);
            addOnPluginPropertiesStoreList.Add("PlatformRecoveryMethodInvoker", 1);
        }

        #endregion

        #region Overridden functions

        /// <summary>
        /// Adds one WMI provider entry (namespace, class and the "exec" operation), keyed by its
        /// class name. A second call on the same instance makes Dictionary.Add throw on the
        /// duplicate key; the catch logs it and the first entry stays.
        /// </summary>
        public override void FillProviderInfo()
        {
            try
            {
                providerInfoDictionary.Add("SW_HPHEPCPR", new ProviderInfo("root\\HP\\InstrumentedServices\\v1", "SW_HPHEPCPR", "exec"));
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
            }
        }
        /// <summary>
        /// Initializes a dictionary with the contents to be used for PowerShell script generation
        /// </summary>
        /// <param name="pluginPropertiesDictionary">Dictionary with the name value pairs of the settings and contents provided by the user</param>
        /// <returns>ReturnType Success if it works; Fail on internal error </returns>
        public override ReturnType InitializeCISettingsDictionary(Dictionary<string, dynamic> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
        {
            // The generator is created on the first call and kept in the field for later calls; a
            // positive return from InitializePSGenerator counts as failure and ends the call with
            // FAIL.
            if (psGenerator == null)
            {
                psGenerator = new PSGenerator(this);
                int ret = psGenerator.InitializePSGenerator();
                if (ret > 0)
                {
                    log.Error("Unable to Initialize PS Generator");
                    return ReturnType.FAIL;
                }
            }

            // FeatureType, PolicyGUID and PolicyVersion are written into the caller's dictionary
            // before the loop below enumerates it, because adding to a Dictionary during foreach
            // throws InvalidOperationException. The caller sees these added entries afterwards.
            if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
            {
                pluginPropertiesDictionary.Add("FeatureType", GetPluginName(featureType));
            }

            // For an unmanaged plugin, every property falls into the first branch of the loop and
            // gets only a static Write-Host pair, so no packets or remediation scripts are built.
            bool isPluginUnmanaged = IsPluginUnmanaged(pluginPropertiesDictionary);

            // An empty GUID gets a new one. An empty version becomes "1", and any other version is
            // parsed and incremented, e.g. "4" becomes "5". A non-numeric version makes
            // Int32.Parse throw, and nothing in this method catches it.
            if (policyGUID == "")
            {
                policyGUID = Guid.NewGuid().ToString();
            }
            if (policyVersion == "")
            {
                policyVersion = "1";
            }
            else
            {
                int val = Int32.Parse(policyVersion);
                val++;
                policyVersion = val.ToString();
            }

            // An existing PolicyGUID entry is kept, while PolicyVersion is always overwritten with
            // the version computed above.
            if (!pluginPropertiesDictionary.ContainsKey("PolicyGUID"))
            {
                pluginPropertiesDictionary.Add("PolicyGUID", policyGUID);
            }

            if (!pluginPropertiesDictionary.ContainsKey("PolicyVersion"))
            {
                pluginPropertiesDictionary.Add("PolicyVersion", policyVersion);
            }
            else
            {
                pluginPropertiesDictionary["PolicyVersion"] = policyVersion;
            }

            string sPassword = "";

            // The password is taken from the supplied properties under sPasswordAttributeName, or
            // else from the password stored for the selected baseline configuration item.
            if (pluginPropertiesDictionary.ContainsKey(this.sPasswordAttributeName))
            {
                sPassword = pluginPropertiesDictionary[this.sPasswordAttributeName];
            }
            else
            {
                sPassword = BaselineHelper.GetBaselinePassword(BaselineHelper.SelectedBaselineConfigurationItem, FeatureType.PLATFORM_RECOVERY_POLICY);
            }

            // Keyed by output name and passed whole to AddDataToCIPropertiesDictionary at the end;
            // Dictionary.Add throws if the same key is produced twice.
            Dictionary<string, PluginComplianceData> pluginComplianceDataDictionary = new Dictionary<string, PluginComplianceData>();


            //Go through each property and create a xml to be passed to PS Generator
            foreach (KeyValuePair<string, dynamic> tempKVP in pluginPropertiesDictionary)
            {
                string propertyName = tempKVP.Key;
                dynamic propertyValue = tempKVP.Value;
                // Passed to the script generators as the string "False"; no branch in this method
                // changes it.
                string bIsRegExValue = false.ToString();

                // Properties in the base class ignore list produce no compliance data at all.
                if (pluginPropertiesIgnoreList.ContainsKey(propertyName) == false)
                {
                    // Takes the first provider entry. FillProviderInfo registers one, so the
                    // dictionary's enumeration order does not decide which provider is used.
                    ProviderInfo providerInfo = null;
                    foreach (KeyValuePair<string, ProviderInfo> tempProviderInfo in providerInfoDictionary)
                    {
                        providerInfo = tempProviderInfo.Value;
                        break;
                    }
                    // An empty provider dictionary ends the whole call with FAIL before anything
                    // is stored.
                    if (providerInfo == null)
                    {
                        log.Error("Unable to retrieve the provider information");
                        return ReturnType.FAIL;
                    }
                    // A WMI get request is built for the current property name on every pass, but
                    // only the PlatformRecovery branch hands it to the script generator.
                    MIKSiamXml siamXml = new MIKSiamXml();
                    siamXml.CreateSiamGetXml(propertyName);
                    string strGetXml = FormatXMLString(siamXml.GetXMLString());
                    string strSetXml = "";

                    // FeatureType, Unmanage and every property of an unmanaged plugin get a fixed
                    // pair: a Write-Host of the escaped value, and a statement that writes "0" and
                    // exits with code 0.
                    if (propertyName.Equals("FeatureType") ||
                        propertyName.Equals("Unmanage") ||
                        isPluginUnmanaged)
                    {
                        // The cast to object makes Convert.ToString take its object overload for
                        // the dynamic value, which returns an empty string for null. Escaping
                        // keeps quotes and $ in the value from ending the PowerShell string or
                        // expanding a variable.
                        string writeStatement = string.Format(@"Write-Host ""{0}""", EscapePowerShellString(Convert.ToString((object)propertyValue)));
                        string exitStatement = @"Write-Output ""0""
[System.Environment]::Exit(0)";
                        pluginComplianceDataDictionary.Add(propertyName, new PluginComplianceData(propertyName, propertyValue, writeStatement, exitStatement));
                    }
                    else if (propertyName.Equals("PlatformRecovery"))
                    {
                        string writeStatement = string.Format(@"Write-Host ""{0}""", EscapePowerShellString(Convert.ToString((object)propertyValue)));
                        string exitStatement = @"Write-Output ""0""
[System.Environment]::Exit(0)";
                        pluginComplianceDataDictionary.Add(propertyName, new PluginComplianceData(propertyName, propertyValue, writeStatement, exitStatement));

                        // The exact, case-sensitive "Enable" builds, in order: a deprovision
                        // packet, the agent and OS image packets (only when custom locations are
                        // set), the schedule packet and the configuration packet. The first
                        // failing step returns FAIL and none of the collected data is stored.
                        if (propertyValue.Equals("Enable"))
                        {
                            MIKSiamXml siamXmlExec = new MIKSiamXml();
                            // The same MIKSiamXml is passed by ref to each helper, so all of them
                            // write their exec methods into the one object that becomes strSetXml
                            // below.
                            MIKResult mikResult = HandlePlatformRecoveryDeprovision(pluginPropertiesDictionary, ref siamXmlExec);
                            if (mikResult != MIKResult.SUCCESS)
                            {
                                return ReturnType.FAIL;
                            }
                            mikResult = HandleAgentRecoveryConfigurationData(pluginPropertiesDictionary, ref siamXmlExec);
                            if (mikResult != MIKResult.SUCCESS)
                            {
                                return ReturnType.FAIL;
                            }
                            mikResult = HandleCustomOSRecoveryConfigurationData(pluginPropertiesDictionary, ref siamXmlExec);
                            if (mikResult != MIKResult.SUCCESS)
                            {
                                return ReturnType.FAIL;
                            }
                            mikResult = HandleScheduledPlatformRecoveryData(pluginPropertiesDictionary, ref siamXmlExec);
                            if (mikResult != MIKResult.SUCCESS)
                            {
                                return ReturnType.FAIL;
                            }
                            mikResult = HandlePlatformRecoveryConfiguration(pluginPropertiesDictionary, ref siamXmlExec);
                            if (mikResult != MIKResult.SUCCESS)
                            {
                                return ReturnType.FAIL;
                            }

                            // The counter is read only after every packet is built, because each
                            // packet builder calls UpdateP21CommandCounter. The initial "0" is
                            // replaced through the out argument.
                            P21Utils p21Utils = new P21Utils(m_MIKSCCM);
                            string commandCounter = "0";

                            p21Utils.RetrieveP21CommandCounter(out commandCounter);
                            // From here the entry is keyed PlatformRecoveryMethodInvoker, while
                            // the value stays the PlatformRecovery value. Its write part is the
                            // fixed text Non-Compliant, and its exit part is the remediation
                            // script built from the get XML, the set XML and the counter.
                            propertyName = "PlatformRecoveryMethodInvoker";
                            strSetXml = FormatXMLString(siamXmlExec.GetXMLString());
                            writeStatement = string.Format(@"Write-Host ""Non-Compliant""");
                            exitStatement = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, providerInfo, strGetXml, strSetXml, propertyName, propertyValue, bIsRegExValue, policyGUID, policyVersion, commandCounter);
                            pluginComplianceDataDictionary.Add(propertyName, new PluginComplianceData(propertyName, propertyValue, writeStatement, exitStatement));
                        }
                        else
                        {
                            // Any value other than "Enable" builds the schedule step, then the
                            // configuration packet with deprovision flags, then the deprovision
                            // packet, in that order; the custom image packets are not built.
                            MIKSiamXml siamXmlExec = new MIKSiamXml();
                            MIKResult mikResult = HandleScheduledPlatformRecoveryData(pluginPropertiesDictionary, ref siamXmlExec);
                            if (mikResult != MIKResult.SUCCESS)
                            {
                                return ReturnType.FAIL;
                            }
                            mikResult = HandlePlatformRecoveryConfiguration(pluginPropertiesDictionary, ref siamXmlExec, true);
                            if (mikResult != MIKResult.SUCCESS)
                            {
                                return ReturnType.FAIL;
                            }
                            mikResult = HandlePlatformRecoveryDeprovision(pluginPropertiesDictionary, ref siamXmlExec);
                            if (mikResult != MIKResult.SUCCESS)
                            {
                                return ReturnType.FAIL;
                            }

                            P21Utils p21Utils = new P21Utils(m_MIKSCCM);
                            string commandCounter = "0";

                            p21Utils.RetrieveP21CommandCounter(out commandCounter);
                            propertyName = "PlatformRecoveryMethodInvoker";
                            strSetXml = FormatXMLString(siamXmlExec.GetXMLString());
                            // Unlike the Enable path, the write part here is a generated discovery
                            // script rather than the fixed Non-Compliant text.
                            writeStatement = psGenerator.GeneratePSDiscoveryContent(featureType, sPluginName, providerInfo, propertyName, propertyValue, strGetXml, bIsRegExValue, policyGUID, policyVersion);
                            exitStatement = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, providerInfo, strGetXml, strSetXml, propertyName, propertyValue, bIsRegExValue, policyGUID, policyVersion, commandCounter);
                            pluginComplianceDataDictionary.Add(propertyName, new PluginComplianceData(propertyName, propertyValue, writeStatement, exitStatement));
                        }
                    }
                    else if (propertyName.Equals("ScheduleImageDownload"))
                    {
                        // ImageDownloadTime is read with the indexer, so a missing key throws
                        // KeyNotFoundException out of this method. ImageDownloadDays is optional:
                        // a missing key is logged and the days stay an empty string.
                        string imageDownloadTime = pluginPropertiesDictionary["ImageDownloadTime"];
                        string imageDownloadDays = "";
                        try
                        {
                            imageDownloadDays = pluginPropertiesDictionary["ImageDownloadDays"];
                        }
                        catch(Exception ex)
                        {
                            LogService.GetInstance().Error(ex);
                        }
                        // Turns the comma list into separately quoted items, e.g. Mon,Wed becomes
                        // Mon","Wed, so that wrapping it in one pair of quotes yields "Mon","Wed".
                        string propertyValues = imageDownloadDays.Replace(",", "\",\"");
                        string writeStatement = string.Format(@"Write-Host ""Non-Compliant""");
                        // This assigns the instance field, not a local, so the image download
                        // template name stays in the field after this call.
                        sTemplateResourceNameRemediationScript = string.Format("{0}.Scripts.Templates.ImageDownloadSchedule-Remediation.ps1", typeof(MIKPlugin).Namespace);
                        string exitStatement = psGenerator.GenerateScheduleImageDownloadRemediationContent(featureType, sPluginName, providerInfo, propertyValue, imageDownloadTime, propertyValues, sTemplateResourceNameRemediationScript, bIsRegExValue, policyGUID, policyVersion);
                        pluginComplianceDataDictionary.Add(propertyName, new PluginComplianceData(propertyName, propertyValue, writeStatement, exitStatement));
                    }
                    else
                    {
                        try
                        {
                            // Other properties with an empty-string value are dropped. A null
                            // value makes the dynamic Equals call throw a binder exception, which
                            // is logged, and that property is also dropped.
                            if (!propertyValue.Equals(""))
                            {
                                string writeStatement = string.Format(@"Write-Host ""{0}""", EscapePowerShellString(Convert.ToString((object)propertyValue)));
                                string exitStatement = @"Write-Output ""0""
[System.Environment]::Exit(0)";
                                pluginComplianceDataDictionary.Add(propertyName, new PluginComplianceData(propertyName, propertyValue, writeStatement, exitStatement));
                            }
                        }
                        catch(Exception ex)
                        {
                            log.Error("Exception occurred", ex);
                        }
                    }
                }
            }


            // Reached only when no step returned FAIL; all collected entries are handed over
            // together.
            return AddDataToCIPropertiesDictionary(pluginComplianceDataDictionary);
        }

        #endregion
        #region Private Functions
        /// <summary>
        /// Escapes a value for a double-quoted PowerShell string. The backtick is doubled first, so
        /// backticks added by the later replacements are not doubled again. Then straight and
        /// typographic double quotes, which PowerShell also accepts as delimiters, and $ each get a
        /// backtick. For example a"$b becomes a`"`$b; null and empty values come back unchanged.
        /// </summary>
        private static string EscapePowerShellString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            return value.Replace("`", "``")
                .Replace("\"", "`\"")
                .Replace("\u201C", "`\u201C")
                .Replace("\u201D", "`\u201D")
                .Replace("\u201E", "`\u201E")
                .Replace("$", "`$");
        }

        /// <summary>
        /// Builds a signed set-cpr-re-data exec from a 20h packet. It does nothing, and returns
        /// success, when no recovery environment location is set or the location is IXVEVO.
        /// </summary>
        private MIKResult HandleCustomRecoveryEnvironmentConfigurationData(
            Dictionary<string, dynamic> pluginPropertiesDictionary,
            ref MIKSiamXml mikSiamXmlExec)
        {

            // Without the MIKSCCM object no P21Utils can be made to sign the packet, so this fails
            // before reading any property.
            if (m_MIKSCCM == null)
            {
                return MIKResult.FAILED;
            }

            // This check expects the stored value to be a string equal to the enum name. The image
            // location helpers below instead compare the value with == against the enum itself.
            if ((!pluginPropertiesDictionary.ContainsKey("RecoveryEnvironmentLocation")) ||
                (pluginPropertiesDictionary.ContainsKey("RecoveryEnvironmentLocation") &&
                (pluginPropertiesDictionary["RecoveryEnvironmentLocation"].Equals(
                PRRecoveryEnvironmentLocation.HP.ToString()))))
            {
                return MIKResult.SUCCESS;
            }
            byte[] dataBlob;
            MIKResult mikResult = MIKResult.FAILED;
            // The 20h packet is built from the agent keys (RecoveryAgentImageLocation and the
            // Agent* and CustomAgent* keys), not from RecoveryEnvironmentLocation.
            mikResult = Generate20hPacket(pluginPropertiesDictionary, out dataBlob);
            if (mikResult != MIKResult.SUCCESS)
            {
                return mikResult;
            }

            // Data and signature are both sent base64-encoded. The signature is computed over the
            // raw packet bytes, not over the base64 text.
            string strData = System.Convert.ToBase64String(dataBlob);

            P21Utils p21Utils = new P21Utils(m_MIKSCCM);

            byte[] sign;

            p21Utils.SignP21Data(P21Data.sP21CertificateSKKey, dataBlob, out sign);
            string strSign = System.Convert.ToBase64String(sign);

            string methodName = "set-cpr-re-data";

            // Adds the method and its two parameters, data then sign, to the shared exec XML
            // passed in by the caller.
            mikSiamXmlExec.CreateSiamExecXml(methodName);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", strData);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", strSign);
            return MIKResult.SUCCESS;
        }
        /// <summary>
        /// Builds a signed set-cpr-os-data exec from a 21h packet. It is skipped, with success,
        /// when the image location is missing or IXVEVO.
        /// </summary>
        private MIKResult HandleCustomOSRecoveryConfigurationData(
            Dictionary<string, dynamic> pluginPropertiesDictionary,
            ref MIKSiamXml mikSiamXmlExec)
        {

            // As in each Handle method, a null MIKSCCM object means FAILED, since signing needs
            // it.
            if (m_MIKSCCM == null)
            {
                return MIKResult.FAILED;
            }

            // The value is compared with == against PRRecoveryImageLocation, so it must be that
            // enum or comparable to it. A missing key or the default location adds no OS packet
            // and still returns success.
            if ((!pluginPropertiesDictionary.ContainsKey("RecoveryImageLocation")) ||
                (pluginPropertiesDictionary.ContainsKey("RecoveryImageLocation") &&
                (pluginPropertiesDictionary["RecoveryImageLocation"] ==
                PRRecoveryImageLocation.HP)))
            {
                return MIKResult.SUCCESS;
            }
            byte[] dataBlob;
            MIKResult mikResult = MIKResult.FAILED;
            // The 21h packet takes its key, credentials and location from the non-agent keys:
            // CustomKeyForRecoveryPath, Username, Password and CustomRecoveryLocation.
            mikResult = Generate21hPacket(pluginPropertiesDictionary, out dataBlob);
            if (mikResult != MIKResult.SUCCESS)
            {
                return mikResult;
            }

            string strData = System.Convert.ToBase64String(dataBlob);

            P21Utils p21Utils = new P21Utils(m_MIKSCCM);

            byte[] sign;

            // As for every packet here, signing uses the fixed P21 certificate key, and the result
            // is base64-encoded for the sign parameter.
            p21Utils.SignP21Data(P21Data.sP21CertificateSKKey, dataBlob, out sign);
            string strSign = System.Convert.ToBase64String(sign);

            string methodName = "set-cpr-os-data";

            mikSiamXmlExec.CreateSiamExecXml(methodName);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", strData);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", strSign);
            return MIKResult.SUCCESS;
        }
        /// <summary>
        /// Builds a signed set-cpr-re-data exec from a 20h packet for the agent image. It is
        /// skipped, with success, when the agent location is missing or IXVEVO.
        /// </summary>
        private MIKResult HandleAgentRecoveryConfigurationData(
            Dictionary<string, dynamic> pluginPropertiesDictionary,
            ref MIKSiamXml mikSiamXmlExec)
        {

            if (m_MIKSCCM == null)
            {
                return MIKResult.FAILED;
            }

            // A missing RecoveryAgentImageLocation or the default location adds nothing to the
            // exec XML and still returns success, so the Enable path continues.
            if ((!pluginPropertiesDictionary.ContainsKey("RecoveryAgentImageLocation")) ||
                (pluginPropertiesDictionary.ContainsKey("RecoveryAgentImageLocation") && 
                (pluginPropertiesDictionary["RecoveryAgentImageLocation"] ==
                PRAgentRecoveryImageLocation.HP)))
            {
                return MIKResult.SUCCESS;
            }
            byte[] dataBlob;
            MIKResult mikResult = MIKResult.FAILED;
            // Failures from the packet builder, such as INVALID_CERTIFICATE when no modulus is
            // obtained from the key, are passed up unchanged.
            mikResult = Generate20hPacket(pluginPropertiesDictionary, out dataBlob);
            if (mikResult != MIKResult.SUCCESS)
            {
                return mikResult;
            }

            string strData = System.Convert.ToBase64String(dataBlob);

            P21Utils p21Utils = new P21Utils(m_MIKSCCM);

            byte[] sign;

            p21Utils.SignP21Data(P21Data.sP21CertificateSKKey, dataBlob, out sign);
            string strSign = System.Convert.ToBase64String(sign);

            string methodName = "set-cpr-re-data";

            mikSiamXmlExec.CreateSiamExecXml(methodName);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", strData);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", strSign);
            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Builds the 24h configuration packet and adds it as set-cpr-configuration. With
        /// isDeprovision true only the base flags are sent, and SecureErase and PlatformDriver are
        /// ignored.
        /// </summary>
        private MIKResult HandlePlatformRecoveryConfiguration(
            Dictionary<string, dynamic> pluginPropertiesDictionary,
            ref MIKSiamXml mikSiamXmlExec,
            bool isDeprovision = false)
        {
            if (m_MIKSCCM == null)
            {
                return MIKResult.FAILED;
            }

            String HPCRMethod = "set-cpr-configuration";

            byte[] dataBlob;
            MIKResult mikResult = Generate24hPacket(pluginPropertiesDictionary, out dataBlob, isDeprovision);
            if (mikResult != MIKResult.SUCCESS)
            {
                return mikResult;
            }

            string strData = System.Convert.ToBase64String(dataBlob);

            P21Utils p21 = new P21Utils(m_MIKSCCM);

            byte[] sign;

            p21.SignP21Data(P21Data.sP21CertificateSKKey, dataBlob, out sign);
            string strSign = System.Convert.ToBase64String(sign);

            mikSiamXmlExec.CreateSiamExecXml(HPCRMethod);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", strData);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", strSign);

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Chooses set-cpr-schedule with a 26h packet when SchedulePlatformRecovery is exactly
        /// "Enable". Otherwise, including when the key is missing, it uses remove-cpr-schedule with
        /// a 23h packet of provision type 16. The method name and the packet choice use the same
        /// test, so they always match.
        /// </summary>
        private MIKResult HandleScheduledPlatformRecoveryData(
            Dictionary<string, dynamic> pluginPropertiesDictionary,
            ref MIKSiamXml mikSiamXmlExec)
        {

            if (m_MIKSCCM == null)
            {
                return MIKResult.FAILED;
            }
            String HPCRMethod = pluginPropertiesDictionary.ContainsKey("SchedulePlatformRecovery")
                && pluginPropertiesDictionary["SchedulePlatformRecovery"].Equals("Enable") ?
                "set-cpr-schedule" : "remove-cpr-schedule";
            byte[] dataBlob;
            MIKResult mikResult;
            if (pluginPropertiesDictionary.ContainsKey("SchedulePlatformRecovery")
                && pluginPropertiesDictionary["SchedulePlatformRecovery"].Equals("Enable"))
            {
                mikResult = Generate26hPacket(pluginPropertiesDictionary, out dataBlob);
                if (mikResult != MIKResult.SUCCESS)
                {
                    return mikResult;
                }
            }
            else
            {
                // 16 is the provision type sent with remove-cpr-schedule; the deprovision helper
                // sends 31 instead.
                byte prProvisionType = 16;
                mikResult = Generate23hPacket(prProvisionType, out dataBlob);
                if (mikResult != MIKResult.SUCCESS)
                {
                    return mikResult;
                }

            }

            string strData = System.Convert.ToBase64String(dataBlob);

            P21Utils p21 = new P21Utils(m_MIKSCCM);

            byte[] sign;

            p21.SignP21Data(P21Data.sP21CertificateSKKey, dataBlob, out sign);
            string strSign = System.Convert.ToBase64String(sign);

            mikSiamXmlExec.CreateSiamExecXml(HPCRMethod);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", strData);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", strSign);

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Adds cpr-deprovision with a 23h packet of provision type 31. The Enable path sends it
        /// first, and the other path sends it last.
        /// </summary>
        private MIKResult HandlePlatformRecoveryDeprovision(
            Dictionary<string, dynamic> pluginPropertiesDictionary,
            ref MIKSiamXml mikSiamXmlExec)
        {
            if (m_MIKSCCM == null)
            {
                return MIKResult.FAILED;
            }

            string cprMethod = "cpr-deprovision";

            byte[] dataBlob;
            byte prProvisionType = 31; //0x1f
            MIKResult mikResult = Generate23hPacket(prProvisionType, out dataBlob);
            if (mikResult != MIKResult.SUCCESS)
            {
                return mikResult;
            }
            string strData = System.Convert.ToBase64String(dataBlob);

            P21Utils p21 = new P21Utils(m_MIKSCCM);

            byte[] sign;

            p21.SignP21Data(P21Data.sP21CertificateSKKey, dataBlob, out sign);
            string strSign = System.Convert.ToBase64String(sign);

            mikSiamXmlExec.CreateSiamExecXml(cprMethod);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", strData);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", strSign);

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Builds the same cpr-deprovision exec with a type 31 packet as
        /// HandlePlatformRecoveryDeprovision.
        /// </summary>
        private MIKResult HandleOSRecoveryConfiguration(
            Dictionary<string, dynamic> pluginPropertiesDictionary,
            ref MIKSiamXml mikSiamXmlExec)
        {
            if (m_MIKSCCM == null)
            {
                return MIKResult.FAILED;
            }

            string cprMethod = "cpr-deprovision";

            byte[] dataBlob;
            byte prProvisionType = 31; //0x1f
            MIKResult mikResult = Generate23hPacket(prProvisionType, out dataBlob);
            if (mikResult != MIKResult.SUCCESS)
            {
                return mikResult;
            }
            string strData = System.Convert.ToBase64String(dataBlob);

            P21Utils p21 = new P21Utils(m_MIKSCCM);

            byte[] sign;

            p21.SignP21Data(P21Data.sP21CertificateSKKey, dataBlob, out sign);
            string strSign = System.Convert.ToBase64String(sign);

            mikSiamXmlExec.CreateSiamExecXml(cprMethod);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", strData);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", strSign);

            return MIKResult.SUCCESS;
        }
        /// <summary>
        /// Builds the 20h packet by hand with BinaryWriter, in this order: a 4-byte counter, a
        /// 2-byte version, the key modulus, a one-byte username length and the username, a one-byte
        /// password length and the password, and last the location bytes. The location has no
        /// length prefix, so it runs to the end of the packet. Counter and version both come from
        /// the same command counter value.
        /// </summary>
        private MIKResult Generate20hPacket(Dictionary<string, dynamic> pluginPropertiesDictionary,
            out byte[] dataBlob)
        {
            // dataBlob stays null on every failure path, including exceptions caught below.
            dataBlob = null;
            try
            {
                P21Utils p21Utils = new P21Utils(m_MIKSCCM);
                CommandType20h commandType20h = new CommandType20h();
                PRAgentRecoveryImageLocation prAgentRecoveryImageLocation = PRAgentRecoveryImageLocation.HP;
                if (pluginPropertiesDictionary.ContainsKey("RecoveryAgentImageLocation"))
                {
                    // Assigning the dynamic value to the enum local needs a value convertible to
                    // PRAgentRecoveryImageLocation. Otherwise the runtime binder throws, and the
                    // catch returns FAILED.
                    prAgentRecoveryImageLocation = pluginPropertiesDictionary["RecoveryAgentImageLocation"];
                }
                string commandCounter;
                // Each packet builder calls UpdateP21CommandCounter once, so the Enable path
                // requests a new counter value for every packet it builds.
                MIKResult mikResult = p21Utils.UpdateP21CommandCounter(out commandCounter);
                if (mikResult != MIKResult.SUCCESS)
                {
                    return mikResult;
                }
                // BitConverter writes in the machine's byte order, which is little-endian on x86
                // and x64: a counter of 258 gives 02 01 00 00 here and 02 01 as the version.
                // Convert.ToUInt16 throws OverflowException above 65535, which the catch turns
                // into FAILED.
                byte[] arrOSRecCounter = System.BitConverter.GetBytes(Convert.ToUInt32(commandCounter));
                byte[] arrVersion = System.BitConverter.GetBytes(Convert.ToUInt16(commandCounter));
                byte[] arrModulusPublicKey = null;
                byte[] arrUsername = null;
                byte[] arrPassword = null;
                byte[] arrCustomRecoveryEnvironmentLocation = null;
                // With the IXVEVO location the modulus is 256 zero bytes and no credentials or
                // location are written, so the packet is always 4 + 2 + 256 + 1 + 1 = 264 bytes.
                if (prAgentRecoveryImageLocation == PRAgentRecoveryImageLocation.HP)
                {
                    arrModulusPublicKey = new byte[256];
                }
                else
                {
                    if (pluginPropertiesDictionary.ContainsKey("CustomAgentKeyForRecoveryPath"))
                    {
                        string sPem = pluginPropertiesDictionary["CustomAgentKeyForRecoveryPath"];
                        // The key text is turned into an IRsaKey by RsaKeyHelper.keyFactory. Its
                        // modulus bytes are then reversed and written at whatever length modulus()
                        // returns.
                        IRsaKey rsaKey = RsaKeyHelper.keyFactory(sPem);
                        arrModulusPublicKey = rsaKey.modulus();
                        if (arrModulusPublicKey == null)
                        {
                            log.Error("Unable to retrieve modulus from public key");
                            return MIKResult.INVALID_CERTIFICATE;
                        }
                        Array.Reverse(arrModulusPublicKey);
                    }
                    else
                    {
                        // With no custom key supplied, the same 256 zero bytes are sent as for the
                        // IXVEVO location.
                        arrModulusPublicKey = new byte[256];
                    }
                    // Credentials and location are read only for a custom location. Each missing
                    // key leaves its array null, so its length byte is written as zero.
                    if (pluginPropertiesDictionary.ContainsKey("AgentUsername"))
                    {
                        arrUsername = System.Text.Encoding.UTF8.GetBytes(pluginPropertiesDictionary["AgentUsername"]);
                        commandType20h.username = arrUsername;
                    }
                    if (pluginPropertiesDictionary.ContainsKey("AgentPassword"))
                    {
                        arrPassword = System.Text.Encoding.UTF8.GetBytes(pluginPropertiesDictionary["AgentPassword"]);
                        commandType20h.password = arrPassword;
                    }
                    if (pluginPropertiesDictionary.ContainsKey("CustomAgentRecoveryLocation"))
                    {
                        arrCustomRecoveryEnvironmentLocation = System.Text.Encoding.UTF8.GetBytes(pluginPropertiesDictionary["CustomAgentRecoveryLocation"]);
                        commandType20h.customRecoveryEnvironmentLocation = arrCustomRecoveryEnvironmentLocation;
                    }
                }

                commandType20h.osRecoveryCounter = arrOSRecCounter;
                commandType20h.version = arrVersion;
                commandType20h.modulusPublicKey = arrModulusPublicKey;
                if (arrUsername != null)
                {
                    // Each length byte limits its string to 255 UTF-8 bytes, which can be fewer
                    // characters: "é" takes 2 bytes. A longer value makes Convert.ToByte throw
                    // OverflowException, caught below as FAILED.
                    commandType20h.userNameSize = Convert.ToByte(arrUsername.Length);
                }
                else
                {
                    commandType20h.userNameSize = 0;
                }
                if (arrPassword != null)
                {
                    commandType20h.passwordSize = Convert.ToByte(arrPassword.Length);
                }
                else
                {
                    commandType20h.passwordSize = 0;
                }
                if (arrCustomRecoveryEnvironmentLocation != null)
                {
                    commandType20h.customRecoveryEnvironmentLocation = arrCustomRecoveryEnvironmentLocation;
                }


                // BinaryWriter.Write(byte[]) writes raw bytes with no length prefix, and
                // Write(byte) writes one byte. With no custom key, username "admin" and no
                // password or location, the packet is 4 + 2 + 256 + 1 + 5 + 1 = 269 bytes.
                BinaryWriter bw = new BinaryWriter(new MemoryStream());
                bw.Write(commandType20h.osRecoveryCounter);
                bw.Write(commandType20h.version);
                bw.Write(commandType20h.modulusPublicKey);
                bw.Write(commandType20h.userNameSize);
                if (commandType20h.userNameSize != 0)
                {
                    bw.Write(commandType20h.username);
                }
                bw.Write(commandType20h.passwordSize);
                if (commandType20h.passwordSize != 0)
                {
                    bw.Write(commandType20h.password);
                }
                // Have to check if customrecoveryenvironmentlocation is null 
                // as it is an optional member.
                if (commandType20h.customRecoveryEnvironmentLocation != null)
                {
                    bw.Write(commandType20h.customRecoveryEnvironmentLocation);
                }
                // Rewinding the same MemoryStream reads back everything written, giving a byte
                // array of the stream's full length.
                BinaryReader br = new BinaryReader(bw.BaseStream);
                br.BaseStream.Position = 0;
                dataBlob = br.ReadBytes((int)bw.BaseStream.Length);
                return MIKResult.SUCCESS;
            }
            catch (Exception e)
            {
                log.Error("Unable to generate CommandType20h packet", e);
                return MIKResult.FAILED;
            }
        }

        /// <summary>
        /// Lays out the 21h packet exactly like the 20h packet, but reads RecoveryImageLocation,
        /// CustomKeyForRecoveryPath, Username, Password and CustomRecoveryLocation instead of the
        /// agent keys.
        /// </summary>
        private MIKResult Generate21hPacket(Dictionary<string, dynamic> pluginPropertiesDictionary,
            out byte[] dataBlob)
        {
            dataBlob = null;
            try
            {
                P21Utils p21Utils = new P21Utils(m_MIKSCCM);
                CommandType21h commandType21h = new CommandType21h();
                PRRecoveryImageLocation prAgentRecoveryImageLocation = PRRecoveryImageLocation.HP;
                if (pluginPropertiesDictionary.ContainsKey("RecoveryImageLocation"))
                {
                    // As in the 20h builder, the dynamic value must convert to the enum, or the
                    // binder exception is caught and FAILED returned.
                    prAgentRecoveryImageLocation = pluginPropertiesDictionary["RecoveryImageLocation"];
                }
                string commandCounter;
                MIKResult mikResult = p21Utils.UpdateP21CommandCounter(out commandCounter);
                if (mikResult != MIKResult.SUCCESS)
                {
                    return mikResult;
                }
                byte[] arrOSRecCounter = System.BitConverter.GetBytes(Convert.ToUInt32(commandCounter));
                byte[] arrVersion = System.BitConverter.GetBytes(Convert.ToUInt16(commandCounter));
                byte[] arrModulusPublicKey = null;
                byte[] arrUsername = null;
                byte[] arrPassword = null;
                byte[] arrCustomRecoveryLocation = null;
                if (prAgentRecoveryImageLocation == PRRecoveryImageLocation.HP)
                {
                    arrModulusPublicKey = new byte[256];
                }
                else
                {
                    if (pluginPropertiesDictionary.ContainsKey("CustomKeyForRecoveryPath"))
                    {
                        string sPem = pluginPropertiesDictionary["CustomKeyForRecoveryPath"];
                        IRsaKey rsaKey = RsaKeyHelper.keyFactory(sPem);
                        arrModulusPublicKey = rsaKey.modulus();
                        if (arrModulusPublicKey == null)
                        {
                            log.Error("Unable to retrieve modulus from public key");
                            return MIKResult.INVALID_CERTIFICATE;
                        }
                        // The modulus is reversed here too, so both image packets carry the key in
                        // the same byte order.
                        Array.Reverse(arrModulusPublicKey);
                    }
                    else
                    {
                        arrModulusPublicKey = new byte[256];
                    }
                    if (pluginPropertiesDictionary.ContainsKey("Username"))
                    {
                        arrUsername = System.Text.Encoding.UTF8.GetBytes(pluginPropertiesDictionary["Username"]);
                    }
                    if (pluginPropertiesDictionary.ContainsKey("Password"))
                    {
                        arrPassword = System.Text.Encoding.UTF8.GetBytes(pluginPropertiesDictionary["Password"]);
                    }
                    if (pluginPropertiesDictionary.ContainsKey("CustomRecoveryLocation"))
                    {
                        arrCustomRecoveryLocation = System.Text.Encoding.UTF8.GetBytes(pluginPropertiesDictionary["CustomRecoveryLocation"]);
                    }
                }

                commandType21h.osRecoveryCounter = arrOSRecCounter;
                commandType21h.version = arrVersion;
                commandType21h.modulusPublicKey = arrModulusPublicKey;
                // Username and password are copied into the structure together with their size
                // bytes, so a non-zero size always has bytes to write below.
                if (arrUsername != null)
                {
                    commandType21h.userNameSize = Convert.ToByte(arrUsername.Length);
                    commandType21h.username = arrUsername;
                }
                else
                {
                    commandType21h.userNameSize = 0;
                }
                if (arrPassword != null)
                {
                    commandType21h.passwordSize = Convert.ToByte(arrPassword.Length);
                    commandType21h.password = arrPassword;
                }
                else
                {
                    commandType21h.passwordSize = 0;
                }
                if (arrCustomRecoveryLocation != null)
                {
                    commandType21h.customRecoveryLocation = arrCustomRecoveryLocation;
                }

                BinaryWriter bw = new BinaryWriter(new MemoryStream());
                bw.Write(commandType21h.osRecoveryCounter);
                bw.Write(commandType21h.version);
                bw.Write(commandType21h.modulusPublicKey);
                bw.Write(commandType21h.userNameSize);
                if (commandType21h.userNameSize != 0)
                {
                    bw.Write(commandType21h.username);
                }
                bw.Write(commandType21h.passwordSize);
                if (commandType21h.passwordSize != 0)
                {
                    bw.Write(commandType21h.password);
                }
                // Have to check if customrecoverylocation is null as it is
                // an optional member.
                if (commandType21h.customRecoveryLocation != null)
                {
                    bw.Write(commandType21h.customRecoveryLocation);
                }
                BinaryReader br = new BinaryReader(bw.BaseStream);
                br.BaseStream.Position = 0;
                dataBlob = br.ReadBytes((int)bw.BaseStream.Length);
                return MIKResult.SUCCESS;
            }
            catch (Exception e)
            {
                log.Error("Unable to generate CommandType21h packet", e);
                return MIKResult.FAILED;
            }
        }

        /// <summary>
        /// Starts from a fixed flag set: the BIOS flags always include secure recovery storage and
        /// rollback prevention, and the RE flags always include rollback prevention. The structure
        /// is turned into bytes by P21Data.StructureToByteArray, so its layout comes from the
        /// CommandType24h definition rather than explicit writes.
        /// </summary>
        private MIKResult Generate24hPacket(Dictionary<string, dynamic> pluginPropertiesDictionary,
            out byte[] dataBlob,
            bool isDeprovision)
        {
            dataBlob = null;
            try
            {
                P21Utils p21Utils = new P21Utils(m_MIKSCCM);
                CommandType24h commandType24h = new CommandType24h();
                PRBIOSConfigurationFlags prBIOSConfigurationFlags =
                    PRBIOSConfigurationFlags.ENABLE_RECOVERY_SECURE_STORAGE |
                    PRBIOSConfigurationFlags.ENFORCE_ROLLBACK_PREVENTION;
                PRREConfigurationFlags prReConfigurationFlags = PRREConfigurationFlags.ENFORCE_ROLLBACK_PREVENTION;
                string commandCounter;
                MIKResult mikResult = p21Utils.UpdateP21CommandCounter(out commandCounter);
                if (mikResult != MIKResult.SUCCESS)
                {
                    return mikResult;
                }
                // The counter is converted with Convert.ToInt32 here, so a value above
                // Int32.MaxValue throws and is returned as FAILED.
                byte[] arrOSRecCounter = System.BitConverter.GetBytes(Convert.ToInt32(commandCounter));

                // Only a non-deprovision build enables network-based recovery and honours
                // SecureErase and PlatformDriver, each only when it is exactly "Enable".
                if (!isDeprovision)
                {
                    prBIOSConfigurationFlags |= PRBIOSConfigurationFlags.ENABLE_NETWORK_BASED_RECOVERY;
                    if (pluginPropertiesDictionary.ContainsKey("SecureErase"))
                    {
                        if (pluginPropertiesDictionary["SecureErase"].Equals("Enable"))
                        {
                            prBIOSConfigurationFlags |= PRBIOSConfigurationFlags.SECURE_ERASE_UNIT;
                        }
                    }
                    if (pluginPropertiesDictionary.ContainsKey("PlatformDriver"))
                    {
                        if (pluginPropertiesDictionary["PlatformDriver"].Equals("Enable"))
                        {
                            // This adds INCLUDE_DRDVD to the RE flags, so enabling drivers keeps
                            // rollback prevention.
                            prReConfigurationFlags |= PRREConfigurationFlags.INCLUDE_DRDVD;
                        }
                    }
                }

                commandType24h.osRecoveryCounter = arrOSRecCounter;
                // Each flag set is widened to a 32-bit value and stored as four bytes in machine
                // byte order.
                commandType24h.biosConfigurationFlags =
                    System.BitConverter.GetBytes(Convert.ToUInt32(prBIOSConfigurationFlags));
                commandType24h.reConfigurationFlags =
                    System.BitConverter.GetBytes(Convert.ToUInt32(prReConfigurationFlags));
                dataBlob = P21Data.StructureToByteArray(commandType24h);
                return MIKResult.SUCCESS;
            }
            catch (Exception e)
            {
                log.Error("Unable to generate CommandType24h packet", e);
                return MIKResult.FAILED;
            }
        }

        /// <summary>
        /// Builds the schedule packet from the counter, day of week, hour and minute, plus a window
        /// size fixed at 60, serialized by P21Data.StructureToByteArray.
        /// </summary>
        private MIKResult Generate26hPacket(Dictionary<string, dynamic> pluginPropertiesDictionary, out byte[] dataBlob)
        {
            dataBlob = null;
            try
            {
                P21Utils p21Utils = new P21Utils(m_MIKSCCM);
                CommandType26h commandType26h = new CommandType26h();
                string commandCounter;
                MIKResult mikResult = p21Utils.UpdateP21CommandCounter(out commandCounter);
                if (mikResult != MIKResult.SUCCESS)
                {
                    return mikResult;
                }
                byte[] arrOSRecCounter = System.BitConverter.GetBytes(Convert.ToUInt32(commandCounter));

                // A missing DayOfTheWeek leaves INVALID_DAY. A supplied value is converted to a
                // byte and cast to the enum without checking that it is a defined member, e.g. "3"
                // becomes (PRDayOfTheWeek)3.
                PRDayOfTheWeek prDayOfTheWeek = PRDayOfTheWeek.INVALID_DAY;
                if (pluginPropertiesDictionary.ContainsKey("DayOfTheWeek"))
                {
                    prDayOfTheWeek = (PRDayOfTheWeek)Convert.ToByte(pluginPropertiesDictionary["DayOfTheWeek"]);
                }
                byte bDayOfTheWeek = (byte)prDayOfTheWeek;
                // Hour and Minute default to "0". A supplied value must be a string, since
                // assigning another dynamic type to the string local throws. A value outside 0 to
                // 255 makes Convert.ToByte throw, and the catch returns FAILED; no narrower hour
                // or minute range is checked here.
                string hour = "0";
                if (pluginPropertiesDictionary.ContainsKey("Hour"))
                {
                    hour = pluginPropertiesDictionary["Hour"];
                }
                byte nHour = Convert.ToByte(hour);
                string minute = "0";
                if (pluginPropertiesDictionary.ContainsKey("Minute"))
                {
                    minute = pluginPropertiesDictionary["Minute"];
                }
                byte nMinute = Convert.ToByte(minute);

                commandType26h.osRecoveryCounter = arrOSRecCounter;
                commandType26h.dayOfTheWeek = bDayOfTheWeek;
                commandType26h.hour = nHour;
                commandType26h.minute = nMinute;
                commandType26h.windowsSize = 60;
                dataBlob = P21Data.StructureToByteArray(commandType26h);
                return MIKResult.SUCCESS;
            }
            catch (Exception e)
            {
                log.Error("Unable to generate CommandType26h packet", e);
                return MIKResult.FAILED;
            }
        }

        /// <summary>
        /// Builds the smallest packet, holding only the counter and a provision type byte; the
        /// callers pass 16 to remove a schedule and 31 to deprovision.
        /// </summary>
        private MIKResult Generate23hPacket(byte prProvisionType,
                   out byte[] dataBlob)
        {
            dataBlob = null;
            try
            {
                P21Utils p21Utils = new P21Utils(m_MIKSCCM);
                CommandType23h commandType23h = new CommandType23h();
                string commandCounter;
                MIKResult mikResult = p21Utils.UpdateP21CommandCounter(out commandCounter);
                if (mikResult != MIKResult.SUCCESS)
                {
                    return mikResult;
                }
                byte[] arrOSRecCounter = System.BitConverter.GetBytes(Convert.ToUInt32(commandCounter));

                commandType23h.osRecoveryCounter = arrOSRecCounter;
                commandType23h.provisionType = Convert.ToByte(prProvisionType);

                dataBlob = P21Data.StructureToByteArray(commandType23h);
                return MIKResult.SUCCESS;
            }
            catch (Exception e)
            {
                log.Error("Unable to generate CommandType23h packet", e);
                return MIKResult.FAILED;
            }
        }
        #endregion
    }
}
