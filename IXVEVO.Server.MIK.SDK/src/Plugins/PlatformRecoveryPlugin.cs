/*
 * Turns a platform recovery policy's property dictionary into per-property compliance entries,
 * each holding a PowerShell discovery script and a remediation script. Most properties get a
 * script that echoes the value and a remediation that exits with 0. The PlatformRecovery property
 * instead collects several signed binary commands into one shared MIKSiamXml exec document, in a
 * fixed order that depends on whether the value is "Enable". The Generate*Packet methods build the
 * raw bytes for those commands, and each one takes its own value from the P21 command counter. The
 * Handle* methods sign the bytes and append them as exec entries with "data" and "sign"
 * parameters.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Text;
using IXVEVO.Server.MIK.Common;


namespace IXVEVO.Server.MIK.SDK.Plugins
{
    #region Class

    /// <summary>
    /// This class derived from <
    /// MIKPlugin
    /// > and represents the basic functionality for
    /// Platform Recovery policy.
    /// </summary>
    class PlatformRecoveryPlugin : MIKPlugin
    {
        #region Constructor

        /// <summary>
        /// Initiallization of PlatformRecoveryPlugin class.
        /// Invoke base class constructor.
        /// </summary>
        public PlatformRecoveryPlugin() : base()
        {
            // This constructor only registers the provider entry; the feature type, plugin name,
            // script templates and password key are set only by the other constructor.
            FillProviderInfo();
        }

        /// <summary>
        /// Initiallization of PlatformRecoveryPlugin class.
        /// Invoke base class constructor.
        /// </summary> 
        public PlatformRecoveryPlugin(MIKSCCM mikSCCM, string sBaselineName = "") : base(mikSCCM, sBaselineName)
        {
            // The feature type must be assigned before SetPluginName, which is given it to build
            // the name.
            featureType = FeatureType.PLATFORM_RECOVERY_POLICY;
            SetPluginName(featureType, sBaselineName);

            this.sPluginDescription = "MIK Platform Recovery Policy";
            this.sProgressMessageSubString = "Platform Recovery Policy";

            // The template names are built from MIKPlugin's namespace, so they resolve under that
            // namespace's Scripts.Templates path.
            this.sTemplateResourceNameDiscoveryScript = string.Format("{0}.Scripts.Templates.PlatformRecovery-Discovery.ps1",
                typeof(MIKPlugin).Namespace);
            this.sTemplateResourceNameRemediationScript = string.Format("{0}.Scripts.Templates.PlatformRecovery-Remediation.ps1",
                typeof(MIKPlugin).Namespace);
            FillProviderInfo();
            // This is the dictionary key that InitializeCISettingsDictionary requires; if it is
            // absent, the whole build fails.
            sPasswordAttributeName = "withPasswordPlainText";

            addOnPluginPropertiesStoreList.Add("FeatureType", (int)MIKPluginPropertyStoreType.ZTI); // Show as ZTI as hardcoded in each script
            addOnPluginPropertiesStoreList.Add("PolicyGUID", (int)MIKPluginPropertyStoreType.ZTI); // Show as ZTI as hardcoded in each script
            addOnPluginPropertiesStoreList.Add("PolicyVersion", (int)MIKPluginPropertyStoreType.ZTI); // Show as ZTI as hardcoded in each script
            addOnPluginPropertiesStoreList.Add("PlatformRecoveryMethodInvoker", (int)MIKPluginPropertyStoreType.ZTI); // Show as ZTI as hardcoded in each script
        }
        #endregion

        #region FillProvider

        /// <summary>
        /// Fill the provider information in dictionary.
        /// </summary>      
        public override void FillProviderInfo()
        {
            // Dictionary.Add throws on a duplicate key, so a second call on the same instance is
            // caught here and only logged.
            try
            {
                // InitializeCISettingsDictionary takes the first entry of this dictionary as the
                // provider for every property.
                providerInfoDictionary.Add("SW_HPHEPCPR", new ProviderInfo(@"root\HP\InstrumentedServices\v1", "SW_HPHEPCPR", "exec"));
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
            }
        }
        #endregion

        #region BuildDataAndProgramSteps

        /// <summary>
        /// Fill the CI settings dictionary for each plugin property.
        /// </summary>      
        /// <returns>ReturnType code</returns>
        public override ReturnType InitializeCISettingsDictionary(Dictionary<string, dynamic> pluginPropertiesDictionary,
            string policyGUID = "",
            string policyVersion = "")
        {
            // The generator is created and initialised once per instance; any positive value from
            // InitializePSGenerator counts as failure and stops the build before any entry is
            // made.
            if (psGenerator == null)
            {
                psGenerator = new PSGenerator(this);
                if (psGenerator.InitializePSGenerator() > 0)
                {
                    log.Error("Unable to Initialize PS Generator");
                    return ReturnType.FAILURE;
                }
            }

            // An existing FeatureType value is kept; otherwise the plugin name derived from
            // featureType is used.
            if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
            {
                pluginPropertiesDictionary.Add("FeatureType", GetPluginName(featureType));
            }

            // When the plugin is unmanaged, every non-ignored property, PlatformRecovery included,
            // takes the simple echo branch below, so no signed commands are generated.
            bool IsUnmanage = false;
            IsUnmanage = IsPluginUnmanaged(pluginPropertiesDictionary);

            // An empty GUID gets a fresh one. An empty version becomes "1", and any other version
            // is bumped by one, for example "3" becomes "4"; a non-numeric version makes int.Parse
            // throw, and nothing here catches it.
            if (policyGUID == "") policyGUID = System.Guid.NewGuid().ToString();
            if (policyVersion == "") policyVersion = "1";
            else
            {
                int iPolVersion = int.Parse(policyVersion);
                iPolVersion++;
                policyVersion = iPolVersion.ToString();
            }

            // An existing PolicyGUID is kept as is, but the script generators below receive the
            // local policyGUID, which can differ from the stored value.
            if (!pluginPropertiesDictionary.ContainsKey("PolicyGUID"))
            {
                pluginPropertiesDictionary.Add("PolicyGUID", policyGUID);
            }
            // Unlike the GUID, PolicyVersion is always overwritten with the computed version.
            if (!pluginPropertiesDictionary.ContainsKey("PolicyVersion"))
            {
                pluginPropertiesDictionary.Add("PolicyVersion", policyVersion);
            }
            else
                pluginPropertiesDictionary["PolicyVersion"] = policyVersion;

            // Only the presence of the password key is checked here; a missing key fails the whole
            // build.
            if (pluginPropertiesDictionary.ContainsKey(sPasswordAttributeName))
            {
                string sTmp = pluginPropertiesDictionary[sPasswordAttributeName];
            }
            else
            {
                log.Error("BIOS Password missing from plugin dictionary");
                return ReturnType.FAILURE;
            }

            // Entries are collected here and handed to AddDataToCIPropertiesDictionary only once
            // all properties have been processed, so an early FAILURE return adds nothing.
            Dictionary<string, PluginComplianceData> pluginCiSettingsDictionary = new Dictionary<string, PluginComplianceData>();

            foreach (KeyValuePair<string, dynamic> property in pluginPropertiesDictionary)
            {
                string propertyName = property.Key;
                dynamic propertyValue = property.Value;
                // This holds the text "False" and is passed unchanged to both script generators.
                string dscripcon = false.ToString();

                // Properties in the ignore list produce no entry at all.
                if (!pluginPropertiesIgnoreList.ContainsKey(propertyName))
                {
                    ProviderInfo pInfo = null;
                    // The loop stops after the first entry, so pInfo is simply the first
                    // registered provider, and it is null only when the dictionary is empty.
                    foreach (KeyValuePair<string, ProviderInfo> item in providerInfoDictionary)
                    {
                        pInfo = item.Value;
                        break;
                    }
                    if (pInfo == null)
                    {
                        log.Error("Unable to retrieve the provider information");
                        return ReturnType.FAILURE;
                    }

                    //SIAM XML tags for individual attributes
                    MIKSiamXml mikSiamXmlGET = new MIKSiamXml();
                    // A GET document is built for every property, but it is used only by the two
                    // PlatformRecovery branches, where it goes to the generators.
                    mikSiamXmlGET.CreateSiamGetXml(propertyName);

                    //Finalize and Format XML string
                    string sSiamXMLget = FormatXMLString(mikSiamXmlGET.GetXMLString());

                    // Only the PlatformRecovery branches fill this, with the exec document they
                    // have built.
                    string sSiamXMLset = ""; // Unless we are bulk writing, leave this blank
                    // In this branch, a value of "Enable" gives a discovery script of Write-Host
                    // "Enable", and a remediation that writes 0 and exits with code 0.
                    if (propertyName.Equals("FeatureType") || propertyName.Equals("Unmanage") || IsUnmanage)
                    {
                        string psDiscoveryResultContent = string.Format("Write-Host \"{0}\"", propertyValue);

                        string sPSRemediationResultContent = "Write-Output \"0\"" + Environment.NewLine +
                            "[System.Environment]::Exit(0)";

                        pluginCiSettingsDictionary.Add(propertyName, new PluginComplianceData(
                            propertyName, propertyValue, psDiscoveryResultContent, sPSRemediationResultContent));
                    }
                    else if (propertyName.Equals("PlatformRecovery"))
                    {
                        // The PlatformRecovery entry itself is echoed like the others; the real
                        // work is a second entry added under another key below.
                        string psDiscoveryResultContent = string.Format("Write-Host \"{0}\"", propertyValue);

                        string sPSRemediationResultContent = "Write-Output \"0\"" + Environment.NewLine +
                           "[System.Environment]::Exit(0)";

                        pluginCiSettingsDictionary.Add(propertyName, new PluginComplianceData(
                            propertyName, propertyValue, psDiscoveryResultContent, sPSRemediationResultContent));

                        // The dynamic value is compared with "Enable" by Equals, so for a string
                        // only that exact text, with its case, takes this path; any other value
                        // runs the disable sequence.
                        if (propertyValue.Equals("Enable"))
                        {
                            // All four Handle calls append to this one document, so the order of
                            // the calls is the order of the commands in the exec XML: deprovision,
                            // OS data, schedule, configuration.
                            MIKSiamXml mikSiamXml = new MIKSiamXml();
                            if (HandlePlatformRecoveryDeprovision(pluginPropertiesDictionary, ref mikSiamXml) != MIKResult.SUCCESS)
                            {
                                return ReturnType.FAILURE;
                            }

                            // If the recovery image location is the default member, this appends
                            // nothing and still succeeds.
                            if (HandleCustomOSRecoveryConfigurationData(pluginPropertiesDictionary, ref mikSiamXml) != MIKResult.SUCCESS)
                            {
                                return ReturnType.FAILURE;
                            }

                            if (HandleScheduledPlatformRecoveryData(pluginPropertiesDictionary, ref mikSiamXml) != MIKResult.SUCCESS)
                            {
                                return ReturnType.FAILURE;
                            }

                            // Commands must be final step before invoking methods
                            if (HandlePlatformRecoveryConfiguration(pluginPropertiesDictionary, ref mikSiamXml) != MIKResult.SUCCESS)
                            {
                                return ReturnType.FAILURE;
                            }

                            // The counter is read only after the Handle calls have run, and each
                            // packet generator inside them has already called
                            // UpdateP21CommandCounter.
                            P21Utils p21Utils = new P21Utils(m_MIKSCCM);
                            string sCounter = "0";
                            p21Utils.RetrieveP21CommandCounter(out sCounter);                         

                            // Renaming the key means that the dictionary ends up with both a
                            // PlatformRecovery entry and a PlatformRecoveryMethodInvoker entry,
                            // the latter carrying the signed commands; this key is also among the
                            // add-on properties registered in the constructor.
                            propertyName = "PlatformRecoveryMethodInvoker";
                            sSiamXMLset = FormatXMLString(mikSiamXml.GetXMLString());
                            
                            // On the enable path, discovery always prints the fixed text
                            // Non-Compliant and does not check device state the way the disable
                            // path's generated discovery script does.
                            psDiscoveryResultContent = string.Format("Write-Host \"Non-Compliant\"");           
                            sPSRemediationResultContent = psGenerator.GeneratePSRemediationContent(featureType,
                                 sPluginName,
                                 pInfo,
                                 sSiamXMLget,
                                 sSiamXMLset,
                                 propertyName,
                                 propertyValue,
                                 dscripcon,
                                 policyGUID,
                                 policyVersion,
                                 sCounter);

                            pluginCiSettingsDictionary.Add(propertyName, new PluginComplianceData(
                                propertyName, propertyValue, psDiscoveryResultContent, sPSRemediationResultContent));
                        }
                        else
                        {
                            // The disable sequence appends the commands in this order: the
                            // schedule command, the configuration command with the deprovision
                            // flag (both flag fields zero), and then the deprovision command.
                            MIKSiamXml mikSiamXml = new MIKSiamXml();
                            if (HandleScheduledPlatformRecoveryData(pluginPropertiesDictionary, ref mikSiamXml) != MIKResult.SUCCESS)
                            {
                                return ReturnType.FAILURE;
                            }

                            if (HandlePlatformRecoveryConfiguration(pluginPropertiesDictionary, ref mikSiamXml, true) != MIKResult.SUCCESS)
                            {
                                return ReturnType.FAILURE;
                            }

                            if (HandlePlatformRecoveryDeprovision(pluginPropertiesDictionary, ref mikSiamXml) != MIKResult.SUCCESS)
                            {
                                return ReturnType.FAILURE;
                            }

                            P21Utils p21Utils = new P21Utils(m_MIKSCCM);
                            string sCounter = "0";
                            p21Utils.RetrieveP21CommandCounter(out sCounter);

                            propertyName = "PlatformRecoveryMethodInvoker";
                            sSiamXMLset = FormatXMLString(mikSiamXml.GetXMLString());

                            // Only the disable path generates a real discovery script, from the
                            // GET document and the invoker key.
                            psDiscoveryResultContent = psGenerator.GeneratePSDiscoveryContent(featureType,
                                 sPluginName,
                                 pInfo,
                                 propertyName,
                                 propertyValue,
                                 sSiamXMLget,
                                 dscripcon,
                                 policyGUID,
                                 policyVersion);

                            sPSRemediationResultContent = psGenerator.GeneratePSRemediationContent(featureType,
                                  sPluginName,
                                 pInfo,
                                 sSiamXMLget,
                                 sSiamXMLset,
                                 propertyName,
                                 propertyValue,
                                 dscripcon,
                                 policyGUID,
                                 policyVersion,
                                 sCounter);

                            pluginCiSettingsDictionary.Add(propertyName, new PluginComplianceData(
                                propertyName, propertyValue, psDiscoveryResultContent, sPSRemediationResultContent));
                        }

                    }
                    else
                    {
                        try
                        {
                            // Empty string values are skipped. A null value makes the dynamic
                            // Equals call throw, and the catch logs it and moves on to the next
                            // property.
                            if (!propertyValue.Equals(""))
                            {
                                string psDiscoveryResultContent = string.Format("Write-Host \"{0}\"", propertyValue);

                                string sPSRemediationResultContent = "Write-Output \"0\"" + Environment.NewLine +
                                    "[System.Environment]::Exit(0)";
                                pluginCiSettingsDictionary.Add(propertyName, new PluginComplianceData(
                                    propertyName, propertyValue, psDiscoveryResultContent, sPSRemediationResultContent));
                            }
                        }
                        catch (Exception e)
                        {
                            log.Error("Exception occurred", e);
                        }
                    }
                }
            }

            // The return value of that call becomes this method's result.
            return AddDataToCIPropertiesDictionary(pluginCiSettingsDictionary);

        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds a signed "set-cpr-re-data" exec entry from a 20h packet. It returns FAILED
        /// without a MIKSCCM instance, and it returns SUCCESS without appending anything when the
        /// stored environment location equals the default member's name as a string.
        /// </summary>
        private MIKResult HandleCustomRecoveryEnvironmentConfigurationData(Dictionary<string, dynamic> pluginPropertiesDictionary, ref MIKSiamXml mikSiamXmlExec)
        {
            if (m_MIKSCCM == null) return MIKResult.FAILED;

            // This compares the stored value with the enum name as a string. A value equal to
            // "IXVEVO" means no custom environment packet is added.
            if (pluginPropertiesDictionary.ContainsKey("RecoveryEnvironmentLocation") &&
                pluginPropertiesDictionary["RecoveryEnvironmentLocation"].Equals(PRRecoveryEnvironmentLocation.HP.ToString()))
            {
                return MIKResult.SUCCESS;
            }

            byte[] commandPacket;
            MIKResult result = Generate20hPacket(pluginPropertiesDictionary, out commandPacket);
            if (result != MIKResult.SUCCESS)
            {
                return result;
            }

            // The signature is computed over the raw packet bytes, not over this Base64 text; both
            // values go into the exec entry as Base64.
            string sDataBlob = Convert.ToBase64String(commandPacket);
            byte[] outSignature;

            P21Utils p21utils = new P21Utils(m_MIKSCCM);
            p21utils.SignP21Data(P21Data.sP21CertificateSKKey, commandPacket, out outSignature);
            string sSignatureBlob = Convert.ToBase64String(outSignature);

            string strCommandName = "set-cpr-re-data";

            mikSiamXmlExec.CreateSiamExecXml(strCommandName);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", sDataBlob);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", sSignatureBlob);

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Builds a signed "set-cpr-os-data" exec entry from a 21h packet. Unlike the environment
        /// variant, the stored location is compared with the enum value itself, and a match with
        /// the default member skips the command while still succeeding.
        /// </summary>
        private MIKResult HandleCustomOSRecoveryConfigurationData(Dictionary<string, dynamic> pluginPropertiesDictionary, ref MIKSiamXml mikSiamXmlExec)
        {
            if (m_MIKSCCM == null) return MIKResult.FAILED;

            if (pluginPropertiesDictionary.ContainsKey("RecoveryImageLocation") &&
                pluginPropertiesDictionary["RecoveryImageLocation"] == PRRecoveryImageLocation.HP)
            {
                return MIKResult.SUCCESS;
            }

            byte[] commandPacket;
            // Any failure from the packet builder is passed back unchanged, and nothing is
            // appended to the document.
            MIKResult result = Generate21hPacket(pluginPropertiesDictionary, out commandPacket);
            if (result != MIKResult.SUCCESS)
            {
                return result;
            }

            string sDataBlob = Convert.ToBase64String(commandPacket);
            byte[] outSignature;

            P21Utils p21utils = new P21Utils(m_MIKSCCM);
            p21utils.SignP21Data(P21Data.sP21CertificateSKKey, commandPacket, out outSignature);
            string sSignatureBlob = Convert.ToBase64String(outSignature);
            
            string strCommandName = "set-cpr-os-data";

            mikSiamXmlExec.CreateSiamExecXml(strCommandName);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", sDataBlob);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", sSignatureBlob);

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Appends a signed "set-cpr-configuration" entry. isDeprovision is passed through to
        /// Generate24hPacket, where it decides whether both flag fields stay at zero.
        /// </summary>
        private MIKResult HandlePlatformRecoveryConfiguration(Dictionary<string, dynamic> pluginPropertiesDictionary, ref MIKSiamXml mikSiamXmlExec,
            bool isDeprovision = false)
        {
            if (m_MIKSCCM == null) return MIKResult.FAILED;

            string strCommandName = "set-cpr-configuration";

            byte[] commandPacket;
            MIKResult result = Generate24hPacket(pluginPropertiesDictionary, out commandPacket, isDeprovision);
            if (result != MIKResult.SUCCESS)
            {
                return result;
            }

            string sDataBlob = Convert.ToBase64String(commandPacket);
            byte[] outSignature;

            P21Utils p21utils = new P21Utils(m_MIKSCCM);
            p21utils.SignP21Data(P21Data.sP21CertificateSKKey, commandPacket, out outSignature);
            string sSignatureBlob = Convert.ToBase64String(outSignature);          

            mikSiamXmlExec.CreateSiamExecXml(strCommandName);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", sDataBlob);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", sSignatureBlob);

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Appends a "set-cpr-schedule" entry when SchedulePlatformRecovery is exactly "Enable".
        /// Otherwise it appends a "remove-cpr-schedule" entry, so one of the two schedule commands
        /// is always written on success.
        /// </summary>
        private MIKResult HandleScheduledPlatformRecoveryData(Dictionary<string, dynamic> pluginPropertiesDictionary, ref MIKSiamXml mikSiamXmlExec)
        {
            if (m_MIKSCCM == null) return MIKResult.FAILED;

            if (pluginPropertiesDictionary.ContainsKey("SchedulePlatformRecovery") && pluginPropertiesDictionary["SchedulePlatformRecovery"].Equals("Enable"))
            {
                string strCommandName = "set-cpr-schedule";

                byte[] commandPacket;
                // The day, hour and minute come from the dictionary; a malformed value makes the
                // generator return FAILED, and that result is passed back here.
                MIKResult result = Generate26hPacket(pluginPropertiesDictionary, out commandPacket);
                if (result != MIKResult.SUCCESS)
                {
                    return result;
                }

                string sDataBlob = Convert.ToBase64String(commandPacket);
                byte[] outSignature;

                P21Utils p21utils = new P21Utils(m_MIKSCCM);
                p21utils.SignP21Data(P21Data.sP21CertificateSKKey, commandPacket, out outSignature);
                string sSignatureBlob = Convert.ToBase64String(outSignature);                
                                
                mikSiamXmlExec.CreateSiamExecXml(strCommandName);
                mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", sDataBlob);
                mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", sSignatureBlob);
            }
            else
            {
                string strCommandName = "remove-cpr-schedule";

                byte[] commandPacket;
                // The remove command carries only the counter and this provision type.
                byte prProvision = (byte)PRProvisionType.PR_SCHEDULED_PLATFORM_RECOVERY;
                MIKResult result = Generate23hPacket(prProvision, out commandPacket);
                if (result != MIKResult.SUCCESS)
                {
                    return result;
                }

                string sDataBlob = Convert.ToBase64String(commandPacket);
                byte[] outSignature;

                P21Utils p21utils = new P21Utils(m_MIKSCCM);
                p21utils.SignP21Data(P21Data.sP21CertificateSKKey, commandPacket, out outSignature);
                string sSignatureBlob = Convert.ToBase64String(outSignature);                               
         
                mikSiamXmlExec.CreateSiamExecXml(strCommandName);
                mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", sDataBlob);
                mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", sSignatureBlob);
            }           

            return MIKResult.SUCCESS;
        }
    
        /// <summary>
        /// Appends a signed "cpr-deprovision" entry whose packet holds only a counter and the
        /// platform-recovery provision type; it reads nothing from the dictionary.
        /// </summary>
        private MIKResult HandlePlatformRecoveryDeprovision(Dictionary<string, dynamic> pluginPropertiesDictionary, ref MIKSiamXml mikSiamXmlExec)
        {
            if (m_MIKSCCM == null) return MIKResult.FAILED;

            string strCommandName = "cpr-deprovision";

            byte[] commandPacket;
            byte prProvision = (byte)PRProvisionType.PR_PLATFORM_RECOVERY;
            MIKResult result = Generate23hPacket(prProvision, out commandPacket);
            if (result != MIKResult.SUCCESS)
            {
                return result;
            }

            string sDataBlob = Convert.ToBase64String(commandPacket);
            byte[] outSignature;

            P21Utils p21utils = new P21Utils(m_MIKSCCM);
            p21utils.SignP21Data(P21Data.sP21CertificateSKKey, commandPacket, out outSignature);
            string sSignatureBlob = Convert.ToBase64String(outSignature);
            
            mikSiamXmlExec.CreateSiamExecXml(strCommandName);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", sDataBlob);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", sSignatureBlob);

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Builds the same "cpr-deprovision" entry with the same provision type as
        /// HandlePlatformRecoveryDeprovision; the dictionary is not read.
        /// </summary>
        private MIKResult HandleOSRecoveryConfiguration(Dictionary<string, dynamic> pluginPropertiesDictionary, ref MIKSiamXml mikSiamXmlExec)
        {
            if (m_MIKSCCM == null) return MIKResult.FAILED;

            string strCommandName = "cpr-deprovision";

            byte[] commandPacket;
            byte prProvision = (byte)PRProvisionType.PR_PLATFORM_RECOVERY;
            MIKResult result = Generate23hPacket(prProvision, out commandPacket);
            if (result != MIKResult.SUCCESS)
            {
                return result;
            }

            string sDataBlob = Convert.ToBase64String(commandPacket);
            byte[] outSignature;

            P21Utils p21utils = new P21Utils(m_MIKSCCM);
            p21utils.SignP21Data(P21Data.sP21CertificateSKKey, commandPacket, out outSignature);
            string sSignatureBlob = Convert.ToBase64String(outSignature);       

            mikSiamXmlExec.CreateSiamExecXml(strCommandName);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", sDataBlob);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", sSignatureBlob);

            return MIKResult.SUCCESS;
        }
        #endregion

        #region Generate Data Blobs
        /// <summary>
        /// Builds the variable-length 20h packet. All failures, including overflowing sizes and a
        /// null array written by BinaryWriter, are caught and reported as FAILED.
        /// </summary>
        private MIKResult Generate20hPacket(Dictionary<string, dynamic> pluginPropertiesDictionary,
            out byte[] dataBlob)
        {
            dataBlob = null;
            try
            {
                P21Utils p21Utils = new P21Utils(m_MIKSCCM);
                CommandType20h commandType20h = new CommandType20h();

                // Without a RecoveryEnvironmentLocation key, the default location is used, which
                // gives a zeroed key and no credentials.
                PRRecoveryEnvironmentLocation env = PRRecoveryEnvironmentLocation.HP;
                if (pluginPropertiesDictionary.ContainsKey("RecoveryEnvironmentLocation"))
                {
                    env = pluginPropertiesDictionary["RecoveryEnvironmentLocation"];
                }

                string sValue;
                // Each packet gets its own counter value here, so building several packets uses
                // one counter value per packet.
                MIKResult result = p21Utils.UpdateP21CommandCounter(out sValue);
                if (result != MIKResult.SUCCESS)
                {
                    return result;
                }

                // The same counter text is stored as 4 bytes and as 2 bytes, in the machine's byte
                // order. For example, "5" gives 05 00 00 00 and 05 00, while a value above 65535
                // makes ToUInt16 throw, and the packet fails.
                byte[] counterValueArray = BitConverter.GetBytes(Convert.ToUInt32(sValue));
                byte[] counterValueArray16Bit = BitConverter.GetBytes(Convert.ToUInt16(sValue));

                Byte[] publicKey = null;
                Byte[] userName = null;
                Byte[] password = null;
                Byte[] customRecoveryEnvironmentLocation = null;

                // Both this branch and a missing key path give a 256-byte all-zero modulus field.
                if (env == PRRecoveryEnvironmentLocation.HP)
                {
                    publicKey = new byte[256];
                }
                else
                {                   
                    if (pluginPropertiesDictionary.ContainsKey("CustomKeyForRecoveryEnvironmentPath"))
                    {
                        string pemFilePath = pluginPropertiesDictionary["CustomKeyForRecoveryEnvironmentPath"];
                        // The modulus is read from the PEM file at the given path, and its byte
                        // order is then reversed before it is written.
                        publicKey = IXVEVO.Server.MIK.SDK.Helper.Rsa.RsaKeyHelper.keyFactory(pemFilePath).modulus();
                        if (publicKey == null)
                        {
                            log.Error("Unable to retrieve modulus from public key");
                            return MIKResult.INVALID_CERTIFICATE;
                        }

                        Array.Reverse(publicKey);
                    }
                    else
                    {
                        publicKey = new byte[256];
                    }

                    if (pluginPropertiesDictionary.ContainsKey("Username"))
                    {
                        // UTF-8 length in bytes, not characters, determines the size byte below,
                        // so a name over 255 bytes makes Convert.ToByte throw.
                        userName = Encoding.UTF8.GetBytes(pluginPropertiesDictionary["Username"]);
                        commandType20h.username = userName;
                    }

                    if (pluginPropertiesDictionary.ContainsKey("Password"))
                    {
                        password = Encoding.UTF8.GetBytes(pluginPropertiesDictionary["Password"]);
                        commandType20h.password = password;
                    }

                    if (pluginPropertiesDictionary.ContainsKey("CustomRecoveryEnvironmentLocation"))
                    {
                        customRecoveryEnvironmentLocation = Encoding.UTF8.GetBytes(pluginPropertiesDictionary["CustomRecoveryEnvironmentLocation"]);
                        commandType20h.customRecoveryEnvironmentLocation = customRecoveryEnvironmentLocation;
                    }
                }

                commandType20h.osRecoveryCounter = counterValueArray;
                commandType20h.version = counterValueArray16Bit;
                commandType20h.modulusPublicKey = publicKey;
                

                if (userName != null)
                {
                    // Each size byte is written just before its data, and the data is written only
                    // when the size is non-zero.
                    commandType20h.userNameSize = Convert.ToByte(userName.Length);
                }
                else
                {
                    commandType20h.userNameSize = 0;
                }

                if (password != null)
                {
                    commandType20h.passwordSize = Convert.ToByte(password.Length);
                }
                else
                {
                    commandType20h.passwordSize = 0;
                }

                if (customRecoveryEnvironmentLocation != null)
                {
                    commandType20h.customRecoveryEnvironmentLocation = customRecoveryEnvironmentLocation;
                }
                
                // BinaryWriter writes byte arrays raw, with no length prefix. The location bytes
                // come last with no size, so they run to the end of the blob; with the default
                // location the blob is 4+2+256+1+1 = 264 bytes.
                BinaryWriter bw = new BinaryWriter(new MemoryStream());
                bw.Write(commandType20h.osRecoveryCounter);
                bw.Write(commandType20h.version);
                bw.Write(commandType20h.modulusPublicKey);
                bw.Write(commandType20h.userNameSize);
                if (commandType20h.userNameSize != 0) bw.Write(commandType20h.username);
                bw.Write(commandType20h.passwordSize);
                if (commandType20h.passwordSize != 0) bw.Write(commandType20h.password);
                if (commandType20h.customRecoveryEnvironmentLocation != null) bw.Write(commandType20h.customRecoveryEnvironmentLocation);

                // The writer's stream is rewound and read back whole, which gives exactly the
                // bytes written.
                BinaryReader br = new BinaryReader(bw.BaseStream);
                br.BaseStream.Position = 0;
                dataBlob = br.ReadBytes((int)bw.BaseStream.Length);

                return MIKResult.SUCCESS;
            }
            catch (Exception ex)
            {
                log.Error("Unable to generate CommandType21h packet", ex);
                return MIKResult.FAILED;
            }
        }

        /// <summary>
        /// Builds the 21h packet with the same layout and rules as the 20h packet, but it uses the
        /// recovery image keys RecoveryImageLocation, CustomKeyForRecoveryPath and
        /// CustomRecoveryLocation.
        /// </summary>
        private MIKResult Generate21hPacket(Dictionary<string, dynamic> pluginPropertiesDictionary,
            out byte[] dataBlob)
        {
            dataBlob = null;
            try
            {
                P21Utils p21Utils = new P21Utils(m_MIKSCCM);
                CommandType21h commandType21h = new CommandType21h();

                // The location from the dictionary is assigned through dynamic conversion, so the
                // stored value must convert to PRRecoveryImageLocation, or the catch returns
                // FAILED.
                PRRecoveryImageLocation loc = PRRecoveryImageLocation.HP;
                if (pluginPropertiesDictionary.ContainsKey("RecoveryImageLocation"))
                {
                    loc = pluginPropertiesDictionary["RecoveryImageLocation"];
                }

                string sValue;
                MIKResult result = p21Utils.UpdateP21CommandCounter(out sValue);
                if (result != MIKResult.SUCCESS)
                {
                    return result;
                }

                byte[] counterValueArray = BitConverter.GetBytes(Convert.ToUInt32(sValue));
                byte[] counterValueArray16Bit = BitConverter.GetBytes(Convert.ToUInt16(sValue));

                Byte[] publicKey = null;
                Byte[] userName = null;
                Byte[] password = null;
                Byte[] customRecoveryLocation = null;

                if (loc == PRRecoveryImageLocation.HP)
                {
                    publicKey = new byte[256];
                }
                else
                {
                    if (pluginPropertiesDictionary.ContainsKey("CustomKeyForRecoveryPath"))
                    {
                        string pemFilePath = pluginPropertiesDictionary["CustomKeyForRecoveryPath"];
                        publicKey = IXVEVO.Server.MIK.SDK.Helper.Rsa.RsaKeyHelper.keyFactory(pemFilePath).modulus();
                        if (publicKey == null)
                        {
                            log.Error("Unable to retrieve modulus from public key");
                            return MIKResult.INVALID_CERTIFICATE;
                        }

                        Array.Reverse(publicKey);
                    }
                    else
                    {
                        publicKey = new byte[256];
                    }

                    // Username and Password are shared keys, also read by the 20h packet, and they
                    // are used only for a non-default location.
                    if (pluginPropertiesDictionary.ContainsKey("Username"))
                    {
                        userName = Encoding.UTF8.GetBytes(pluginPropertiesDictionary["Username"]);
                    }

                    if (pluginPropertiesDictionary.ContainsKey("Password"))
                    {
                        password = Encoding.UTF8.GetBytes(pluginPropertiesDictionary["Password"]);
                    }

                    if (pluginPropertiesDictionary.ContainsKey("CustomRecoveryLocation"))
                    {
                        customRecoveryLocation = Encoding.UTF8.GetBytes(pluginPropertiesDictionary["CustomRecoveryLocation"]);
                    }
                }

                commandType21h.osRecoveryCounter = counterValueArray;
                commandType21h.version = counterValueArray16Bit;
                commandType21h.modulusPublicKey = publicKey;

                if (userName != null)
                {
                    commandType21h.userNameSize = Convert.ToByte(userName.Length);
                    commandType21h.username = userName;
                }
                else
                {
                    commandType21h.userNameSize = 0;
                }

                if (password != null)
                {
                    commandType21h.passwordSize = Convert.ToByte(password.Length);
                    commandType21h.password = password;
                }
                else
                {
                    commandType21h.passwordSize = 0;
                }
                if (customRecoveryLocation != null)
                {
                    commandType21h.customRecoveryLocation = customRecoveryLocation;
                }

                // Layout: 4-byte counter, 2-byte version, 256-byte modulus, name size and name,
                // password size and password, then location bytes with no size prefix.
                BinaryWriter bw = new BinaryWriter(new MemoryStream());
                bw.Write(commandType21h.osRecoveryCounter);
                bw.Write(commandType21h.version);
                bw.Write(commandType21h.modulusPublicKey);
                bw.Write(commandType21h.userNameSize);
                if (commandType21h.userNameSize != 0) bw.Write(commandType21h.username);
                bw.Write(commandType21h.passwordSize);
                if (commandType21h.passwordSize != 0) bw.Write(commandType21h.password);
                if (commandType21h.customRecoveryLocation != null) bw.Write(commandType21h.customRecoveryLocation);

                BinaryReader br = new BinaryReader(bw.BaseStream);
                br.BaseStream.Position = 0;
                dataBlob = br.ReadBytes((int)bw.BaseStream.Length);

                return MIKResult.SUCCESS;
            }
            catch (Exception ex)
            {
                log.Error("Unable to generate CommandType21h packet", ex);
                return MIKResult.FAILED;
            }
        }

        /// <summary>
        /// Builds the fixed-layout 24h configuration packet through StructureToByteArray. Unlike
        /// the other packets, its counter goes through a signed Int32 conversion.
        /// </summary>
        private MIKResult Generate24hPacket(Dictionary<string, dynamic> pluginPropertiesDictionary,
            out byte[] dataBlob, bool isDeprovision)
        {
            dataBlob = null;
            try
            {
                P21Utils p21Utils = new P21Utils(m_MIKSCCM);
                CommandType24h commandType24h = new CommandType24h();

                uint PRflags = 0u;
                uint PRExecFlags = 0u;

                string sValue;
                MIKResult result = p21Utils.UpdateP21CommandCounter(out sValue);
                if (result != MIKResult.SUCCESS)
                {
                    return result;
                }

                // Counter text above Int32.MaxValue throws, and the catch returns FAILED.
                byte[] counterValueArray = BitConverter.GetBytes(Convert.ToInt32(sValue));

                // With isDeprovision set, both flag fields stay 0.
                if (!isDeprovision)
                {
                    // A fixed flag value of 41 is used whenever the configuration is not a
                    // deprovision.
                    PRflags = 41u;
                    if (pluginPropertiesDictionary.ContainsKey("PlatformDriver"))
                    {
                        if (pluginPropertiesDictionary["PlatformDriver"].Equals("Enable"))
                        {
                            // The exec flag becomes 1 only when PlatformDriver is present and
                            // exactly "Enable"; otherwise it stays 0.
                            PRExecFlags = 1u;
                        }
                    }
                }

                commandType24h.osRecoveryCounter = counterValueArray;
                commandType24h.biosConfigurationFlags = BitConverter.GetBytes(Convert.ToUInt32(PRflags));
                commandType24h.reConfigurationFlags = BitConverter.GetBytes(Convert.ToUInt32(PRExecFlags));

                dataBlob = P21Data.StructureToByteArray(commandType24h);

                return MIKResult.SUCCESS;
            }
            catch (Exception ex)
            {
                log.Error("Unable to generate CommandType24h packet", ex);
                return MIKResult.FAILED;
            }
        }

        /// <summary>
        /// Builds the 26h schedule packet from DayOfTheWeek, Hour and Minute. A missing key falls
        /// back to INVALID_DAY or to 0, and a non-numeric value, or one above 255, makes the
        /// conversion throw and gives FAILED.
        /// </summary>
        private MIKResult Generate26hPacket(Dictionary<string, dynamic> pluginPropertiesDictionary,
            out byte[] dataBlob)
        {
            dataBlob = null;
            try
            {
                P21Utils p21Utils = new P21Utils(m_MIKSCCM);
                CommandType26h commandType26h = new CommandType26h();

                string sValue;
                MIKResult result = p21Utils.UpdateP21CommandCounter(out sValue);
                if (result != MIKResult.SUCCESS)
                {
                    return result;
                }

                byte[] counterValueArray = BitConverter.GetBytes(Convert.ToUInt32(sValue));

                // The day value is cast to the enum without a range check, so any byte is
                // accepted; for example, "3" gives day 3.
                PRDayOfTheWeek day = PRDayOfTheWeek.INVALID_DAY;
                if (pluginPropertiesDictionary.ContainsKey("DayOfTheWeek"))
                {
                    day = (PRDayOfTheWeek) Convert.ToByte(pluginPropertiesDictionary["DayOfTheWeek"]);
                }
                byte dayOfTheWeek = (byte)day;

                string sHour = "0";
                if (pluginPropertiesDictionary.ContainsKey("Hour"))
                {                    
                    sHour = pluginPropertiesDictionary["Hour"];
                }
                // Hour and Minute are read as strings and converted to bytes; for example, Hour
                // "23" and Minute "5" give 23 and 5.
                byte hour = Convert.ToByte(sHour);

                string sMinute = "0";
                if (pluginPropertiesDictionary.ContainsKey("Minute"))
                {
                    sMinute = pluginPropertiesDictionary["Minute"];
                }
                byte minute = Convert.ToByte(sMinute);

                commandType26h.osRecoveryCounter = counterValueArray;
                commandType26h.dayOfTheWeek = dayOfTheWeek;
                commandType26h.hour = hour;
                commandType26h.minute = minute;
                // The window size is always 60, whatever the dictionary holds.
                commandType26h.windowsSize = 60;

                dataBlob = P21Data.StructureToByteArray(commandType26h);

                return MIKResult.SUCCESS;
            }
            catch (Exception ex)
            {
                log.Error("Unable to generate CommandType26h packet", ex);
                return MIKResult.FAILED;
            }
        }

        /// <summary>
        /// Builds the smallest packet, holding just a counter and a provision type. It is shared by
        /// the deprovision and remove-schedule commands, which differ only in the type byte.
        /// </summary>
        private MIKResult Generate23hPacket(byte prProvisionType,
            out byte[] dataBlob)
        {
            dataBlob = null;
            try
            {
                P21Utils p21Utils = new P21Utils(m_MIKSCCM);
                CommandType23h commandType23h = new CommandType23h();

                string sValue;
                MIKResult result = p21Utils.UpdateP21CommandCounter(out sValue);
                if (result != MIKResult.SUCCESS)
                {
                    return result;
                }

                // The counter goes through an unsigned 32-bit conversion here, like the 20h, 21h
                // and 26h packets.
                byte[] counterValueArray = BitConverter.GetBytes(Convert.ToUInt32(sValue));
              
                commandType23h.osRecoveryCounter = counterValueArray;
                commandType23h.provisionType = Convert.ToByte(prProvisionType);

                dataBlob = P21Data.StructureToByteArray(commandType23h);

                return MIKResult.SUCCESS;
            }
            catch (Exception ex)
            {
                log.Error("Unable to generate CommandType23h packet", ex);
                return MIKResult.FAILED;
            }
        }
        #endregion
    }

    #endregion
}
