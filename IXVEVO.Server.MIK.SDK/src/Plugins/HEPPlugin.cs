/*
 * Turns a plugin-properties dictionary into per-setting compliance items for a HEP policy, where
 * each item holds an expected discovery-script output and a remediation script.
 * InitializeCISettingsDictionary drives the work: it fills in the feature type, policy GUID and
 * policy version, then builds one item for each property not on the ignore list. When it reaches
 * the HEPEnabled property in the managed state, it also builds a signed exec request and wraps it
 * in a generated PowerShell remediation stored as an extra HEPMethodInvoker item. That request is
 * either provision plus configure, or deprovision. Each packet builder first obtains a command
 * counter from P21Utils, and each signed blob is Base64-encoded into a parameter of the exec XML.
 */
using System;
using System.Collections.Generic;
using IXVEVO.Server.MIK.Common;
using System.Text;
using System.Security.Cryptography;

namespace IXVEVO.Server.MIK.SDK.Plugins
{
     /// <summary>
     /// Relies on inherited state such as providerInfoDictionary, psGenerator, m_MIKSCCM, log and
     /// the property lists; the methods below read and fill these rather than keeping their own
     /// fields.
     /// </summary>
     class HEPPlugin : MIKPlugin
    {
        /// <summary>
        /// Only registers the provider; feature type, plugin name, script template names and the
        /// password attribute name are not assigned by this constructor.
        /// </summary>
        public HEPPlugin()
        {
            FillProviderInfo();
        }

        public HEPPlugin(MIKSCCM mikSCCM, string sBaselineName = "")
            : base(mikSCCM, sBaselineName)
        {
            featureType = FeatureType.HEP_POLICY;
            SetPluginName(featureType, sBaselineName);
            sPluginDescription = "MIK HEP Policy";
            sProgressMessageSubString = "HEP Policy";

            // The resource names are built from MIKPlugin's namespace, so for a namespace N the
            // discovery template is looked up as "N.Scripts.Templates.HEP-Discovery.ps1".
            sTemplateResourceNameDiscoveryScript = string.Format("{0}.Scripts.Templates.HEP-Discovery.ps1", typeof(MIKPlugin).Namespace);
            sTemplateResourceNameRemediationScript = string.Format("{0}.Scripts.Templates.HEP-Remediation.ps1", typeof(MIKPlugin).Namespace);

            FillProviderInfo();
            // Generate03hPacket looks up the password under this key, and a non-empty value
            // changes the flags byte it writes.
            sPasswordAttributeName = "withPasswordPlainText";

            // Registers the four properties this plugin adds, all as GLOBAL:
            // InitializeCISettingsDictionary inserts the first three into the properties
            // dictionary and creates HEPMethodInvoker as an extra compliance item.
            addOnPluginPropertiesStoreList.Add("FeatureType", (int)PluginPropertyType.GLOBAL);
            addOnPluginPropertiesStoreList.Add("PolicyGUID", (int)PluginPropertyType.GLOBAL);
            addOnPluginPropertiesStoreList.Add("PolicyVersion", (int)PluginPropertyType.GLOBAL);
            addOnPluginPropertiesStoreList.Add("HEPMethodInvoker", (int)PluginPropertyType.GLOBAL);
        }

        /// <summary>
        /// Adds the SW_HPHepAgent provider entry that InitializeCISettingsDictionary picks up when
        /// it takes the first registered provider.
        /// </summary>
        public override void FillProviderInfo()
        {
            try
            {
                // Dictionary.Add throws ArgumentException when the key is already present, for
                // example if this runs twice on the same dictionary; the catch logs it and the
                // earlier entry stays.
                providerInfoDictionary.Add("SW_HPHepAgent", new ProviderInfo(@"root\IXVEVO\InstrumentedServices\v1", "SW_HPHepAgent", "exec"));
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
            }
        }

        /// <summary>
        /// Mutates the caller's dictionary before building items, and returns FAILURE on a
        /// generator initialization failure, a missing provider or any failed packet step;
        /// otherwise the result comes from AddDataToCIPropertiesDictionary.
        /// </summary>
        public override ReturnType InitializeCISettingsDictionary(Dictionary<string, object> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
        {
            if (psGenerator == null)
            {
                // The generator is assigned before it is initialized, so a later call finds it
                // non-null and skips initialization even if this attempt returned FAILURE.
                psGenerator = new PSGenerator(this);

                // A return value greater than zero is treated as an initialization failure.
                if (psGenerator.InitializePSGenerator() > 0)
                {
                    log.Error("Unable to Initialize PS Generator");
                    return ReturnType.FAILURE;
                }
            }

            if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
            {
                pluginPropertiesDictionary.Add("FeatureType", GetPluginName(featureType));
            }

            // Computed once before the loop; when true, every non-ignored property, HEPEnabled and
            // Manifest included, takes the first branch, so no exec request is built.
            bool bUnmanagedState = IsPluginUnmanaged(pluginPropertiesDictionary);

            if (policyGUID == "")
            {
                policyGUID = Guid.NewGuid().ToString();
            }

            // An empty version starts at "1"; otherwise the value is parsed and bumped, so "3"
            // becomes "4". A non-numeric value such as "v2" makes Int32.Parse throw, and this
            // method does not catch it.
            if (policyVersion == "")
            {
                policyVersion = "1";
            }
            else
            {
                int policyVersionValue = Int32.Parse(policyVersion);
                policyVersionValue++;

                policyVersion = policyVersionValue.ToString();
            }

            // An existing PolicyGUID entry is kept, while the local policyGUID (the argument or a
            // new GUID) is what reaches the remediation script; PolicyVersion is always
            // overwritten so the dictionary holds the bumped value.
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

            Dictionary<string, PluginComplianceData> ciSettingsDictionary = new Dictionary<string, PluginComplianceData>();

            foreach (KeyValuePair<string, object> kvp in pluginPropertiesDictionary)
            {
                string sPluginPropertyName = kvp.Key;
                dynamic sPluginPropertyValue = kvp.Value;

                // Always "False" in this method; it is passed to the remediation generator as the
                // unmanaged flag.
                string bUnmanaged = false.ToString();

                if (!pluginPropertiesIgnoreList.ContainsKey(sPluginPropertyName))
                {
                   // Use the first registered provider
                   ProviderInfo providerInfo = null;
                   // Takes whatever entry enumeration yields first and stops; an empty provider
                   // dictionary leaves providerInfo null and fails the whole call.
                   foreach (KeyValuePair<string, ProviderInfo> kvpProvider in providerInfoDictionary)
                   {
                       providerInfo = kvpProvider.Value;
                        break;
                   }

                   if (providerInfo == null)
                   {
                       log.Error("Unable to retrieve the provider information");
                       return ReturnType.FAILURE;
                   }

                    MIKSiamXml mikSiamXml = new MIKSiamXml();
                    mikSiamXml.CreateSiamGetXml(sPluginPropertyName);

                    // This get-XML for the current property is only used later, by the
                    // HEPMethodInvoker remediation built from the HEPEnabled entry.
                    string sDiscoverInstanceXmlProvider = FormatXMLString(mikSiamXml.GetXMLString());

                    string sExpectedDiscoveryScriptResult = "";
                    if ((sPluginPropertyName.Equals("FeatureType") || sPluginPropertyName.Equals("Unmanage")) || bUnmanagedState)
                    {
                        // The expected output echoes the value, so "Enabled" gives Write-Host
                        // "Enabled"; the paired remediation only writes 0 and exits with code 0.
                        sExpectedDiscoveryScriptResult = string.Format("Write-Host \"{0}\"", sPluginPropertyValue);

                    string sRemediateInstanceScript = "Write-Output \"0\"\r\n" + "[System.Environment]::Exit(0)";

                    ciSettingsDictionary.Add(sPluginPropertyName, new PluginComplianceData(sPluginPropertyName, sPluginPropertyValue, sExpectedDiscoveryScriptResult, sRemediateInstanceScript));
                }
                    else if (sPluginPropertyName.Equals("HEPEnabled"))
                    {
                        sExpectedDiscoveryScriptResult = string.Format("Write-Host \"{0}\"", sPluginPropertyValue);

                        string sRemediateInstanceScript = "Write-Output \"0\"\r\n" + "[System.Environment]::Exit(0)";

                        ciSettingsDictionary.Add(sPluginPropertyName, new PluginComplianceData(sPluginPropertyName, sPluginPropertyValue, sExpectedDiscoveryScriptResult, sRemediateInstanceScript));

                        // Any value not equal to the string "Enabled", such as "Disabled", takes
                        // the deprovision path.
                        if (sPluginPropertyValue.Equals("Enabled"))
                        {
                            // First provision HEP
                            MIKSiamXml mikSiamXmlExec = new MIKSiamXml();
                            // Provisioning must succeed before configuring; both calls write into
                            // the same mikSiamXmlExec, whose XML is read once afterwards. Any
                            // failure returns FAILURE and discards every item built so far.
                            MIKResult mikResult = HandleHEPProvision(pluginPropertiesDictionary, ref mikSiamXmlExec);
                            if (mikResult != MIKResult.SUCCESS)
                            {
                                return ReturnType.FAILURE;
                            }

                            // Second configure HEP
                            mikResult = HandleHEPConfigure(pluginPropertiesDictionary, ref mikSiamXmlExec);
                            if (mikResult != MIKResult.SUCCESS)
                            {
                                return ReturnType.FAILURE;
                            }

                            // The counter is read after the packet builders have called
                            // UpdateP21CommandCounter, so the script receives the value left by
                            // those updates; the retrieve call's result is not checked.
                            P21Utils p21Utils = new P21Utils(m_MIKSCCM);
                            string sP21CommandCounter = "0";
                            p21Utils.RetrieveP21CommandCounter(out sP21CommandCounter);


                            // Renaming the property creates a second item under HEPMethodInvoker,
                            // while its value stays the HEPEnabled value.
                            sPluginPropertyName = "HEPMethodInvoker";
                            string sMethodInvokerXml = FormatXMLString(mikSiamXmlExec.GetXMLString());
                            // Unlike the other items, the expected output is fixed to
                            // "Non-Compliant" instead of echoing the property value.
                            sExpectedDiscoveryScriptResult = string.Format("Write-Host \"{0}\"", "Non-Compliant");

                            sRemediateInstanceScript = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, providerInfo, sDiscoverInstanceXmlProvider, sMethodInvokerXml, sPluginPropertyName, sPluginPropertyValue, bUnmanaged, policyGUID, policyVersion, sP21CommandCounter);

                            ciSettingsDictionary.Add(sPluginPropertyName, new PluginComplianceData(sPluginPropertyName, sPluginPropertyValue, sExpectedDiscoveryScriptResult, sRemediateInstanceScript));
                        }
                        else
                        {
                            // Deprovision HEP
                            MIKSiamXml mikSiamXmlExec = new MIKSiamXml();
                            // Deprovisioning builds a single DEACTIVATE_HEP packet and skips both
                            // provision and configure.
                            MIKResult mikResult = HandleHEPDeprovision(pluginPropertiesDictionary, ref mikSiamXmlExec);
                            if (mikResult != MIKResult.SUCCESS)
                            {
                                return ReturnType.FAILURE;
                            }

                            P21Utils p21Utils = new P21Utils(m_MIKSCCM);
                            string sP21CommandCounter = "0";
                            p21Utils.RetrieveP21CommandCounter(out sP21CommandCounter);

                            sPluginPropertyName = "HEPMethodInvoker";
                            string sMethodInvokerXml = FormatXMLString(mikSiamXmlExec.GetXMLString());
                            sExpectedDiscoveryScriptResult = string.Format("Write-Host \"{0}\"", "Non-Compliant");

                            sRemediateInstanceScript = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, providerInfo, sDiscoverInstanceXmlProvider, sMethodInvokerXml, sPluginPropertyName, sPluginPropertyValue, bUnmanaged, policyGUID, policyVersion, sP21CommandCounter);

                            ciSettingsDictionary.Add(sPluginPropertyName, new PluginComplianceData(sPluginPropertyName, sPluginPropertyValue, sExpectedDiscoveryScriptResult, sRemediateInstanceScript));
                        }

                    

                    }
                    else if (sPluginPropertyName.Equals("Manifest"))
                    {
                        // The value is UTF-8 encoded and Base64-encoded, so "ab" gives bytes 0x61
                        // 0x62 and then "YWI="; the item stores this Base64 text instead of the
                        // raw manifest.
                        dynamic manifestBytes = System.Text.Encoding.UTF8.GetBytes(sPluginPropertyValue);
                        string sManifestBase64 = Convert.ToBase64String(manifestBytes);

                        sExpectedDiscoveryScriptResult = string.Format("Write-Host \"{0}\"", sManifestBase64);

                        string sRemediateInstanceScript = "Write-Output \"0\"\r\n" + "[System.Environment]::Exit(0)";

                        ciSettingsDictionary.Add(sPluginPropertyName, new PluginComplianceData(sPluginPropertyName, sManifestBase64, sExpectedDiscoveryScriptResult, sRemediateInstanceScript));

                    }
                    else
                    {
                        sExpectedDiscoveryScriptResult = string.Format("Write-Host \"{0}\"", sPluginPropertyValue);

                        string sRemediateInstanceScript = "Write-Output \"0\"\r\n" + "[System.Environment]::Exit(0)";
                      
                        ciSettingsDictionary.Add(sPluginPropertyName, new PluginComplianceData(sPluginPropertyName, sPluginPropertyValue, sExpectedDiscoveryScriptResult, sRemediateInstanceScript));

                    }
                }
            }
            // Items are handed over only after the whole loop succeeds, so an early return adds
            // nothing.
            return AddDataToCIPropertiesDictionary(ciSettingsDictionary);
            
        }
        

        /// <summary>
        /// A null m_MIKSCCM fails before any command counter is touched.
        /// </summary>
        private MIKResult HandleHEPProvision(Dictionary<string, object> pluginPropertiesDictionary, ref MIKSiamXml mikSiamXmlExec)
        {
            if (m_MIKSCCM == null)
            {
                return MIKResult.FAILED;
            }

            // Generate the assoc. 03h packet
            byte[] dataBlob;
            MIKResult mikResult = Generate03hPacket(pluginPropertiesDictionary, out dataBlob);
            if (mikResult != MIKResult.SUCCESS)
            {
                return mikResult;
            }


            // base64 encode the data blob
            string sDataBlobBase64 = Convert.ToBase64String(dataBlob);

             //Retrieve the signature
            P21Utils p21Utils = new P21Utils(m_MIKSCCM);

            byte[] signature;
            // The signature covers the raw packet bytes, not their Base64 form; the return value
            // of SignP21Data is not checked.
            p21Utils.SignP21Data(P21Data.sP21CertificateSKKey, dataBlob, out signature);

            // base64 encode the signature
            string sDataBlobSigBase64 = Convert.ToBase64String(signature);

            // Wrap the base64 string into a MIK SIAM EXEC packet
            string sCimMethod = "set-hep-provision";

            // The exec request carries the packet as "data" and its signature as "sign".
            mikSiamXmlExec.CreateSiamExecXml(sCimMethod);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", sDataBlobBase64);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", sDataBlobSigBase64);

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Builds the configure request from the Manifest property. A null m_MIKSCCM or a missing
        /// manifest yields FAILED.
        /// </summary>
        private MIKResult HandleHEPConfigure(Dictionary<string, object> pluginPropertiesDictionary, ref MIKSiamXml mikSiamXmlExec)
        {
            if (m_MIKSCCM == null)
            {
                return MIKResult.FAILED;
            }
            
            // Generate the assoc. 07h packets
            byte[] infoBlob, manifestBlob;
            MIKResult mikResult = Generate07hPacket(pluginPropertiesDictionary, out infoBlob, out manifestBlob);
            if (mikResult != MIKResult.SUCCESS)
            {
                return mikResult;
            }


            // base64 encode the info data
            string sManifestBase64 = Convert.ToBase64String(infoBlob);

            // base64 encode the manifest data
            string sManifestDataBlobBase64 = Convert.ToBase64String(manifestBlob);

            // Retrieve the signature
            P21Utils p21Utils = new P21Utils(m_MIKSCCM);

            byte[] signature;
            // Only the info block is signed; the manifest bytes reach the signature only through
            // the size and SHA-256 digest that the info block holds.
            p21Utils.SignP21Data(P21Data.sP21CertificateSKKey, infoBlob, out signature);

            // base64 encode the signature
            string sInfoDataBlobSigBase64 = Convert.ToBase64String(signature);

            // Wrap the base64 string into a MIK SIAM EXEC packet
            string sCimMethod = "set-hep-configure";

            mikSiamXmlExec.CreateSiamExecXml(sCimMethod);
            // sManifestBase64 holds the info blob's Base64 and is sent as "info", while the
            // compressed manifest goes out as "data".
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("info", sManifestBase64);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", sManifestDataBlobBase64);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", sInfoDataBlobSigBase64);

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Ignores the properties dictionary and builds a fixed DEACTIVATE_HEP command.
        /// </summary>
        private MIKResult HandleHEPDeprovision(Dictionary<string, object> pluginPropertiesDictionary, ref MIKSiamXml mikSiamXmlExec)
        {
            if (m_MIKSCCM == null)
            {
                return MIKResult.FAILED;
            }
            // Wrap the base64 string into a MIK SIAM EXEC packet
           string sCimMethod = "hep-deprovision";
            byte[] dataBlob;
            HEPCommand command = HEPCommand.DEACTIVATE_HEP;
            MIKResult mikResult = Generate04hPacket(command, out dataBlob);
            if (mikResult != MIKResult.SUCCESS)
            {
                return mikResult;
            }


            // base64 encode the data blob
            string sDataBlobBase64 = Convert.ToBase64String(dataBlob);

            //Retrieve the signature
            P21Utils p21Utils = new P21Utils(m_MIKSCCM);

            byte[] signature;
            p21Utils.SignP21Data(P21Data.sP21CertificateSKKey, dataBlob, out signature);

            // base64 encode the signature
            string sDataBlobSigBase64 = Convert.ToBase64String(signature);

           

            mikSiamXmlExec.CreateSiamExecXml(sCimMethod);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", sDataBlobBase64);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", sDataBlobSigBase64);

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Serializes the activation settings from P21Data together with a fresh command counter;
        /// every exception is logged and turned into FAILED, leaving dataBlob null.
        /// </summary>
        private MIKResult Generate03hPacket(Dictionary<string, dynamic> pluginPropertiesDictionary, out byte[] dataBlob)
        {
                dataBlob = null;
            

            try
            {
                P21Utils p21Utils = new P21Utils(m_MIKSCCM);
                CommandType03h commandType = new CommandType03h();

                string withPasswordPlainText = "";
                if (pluginPropertiesDictionary.ContainsKey(sPasswordAttributeName))
                {
                    // The value comes from a dynamic dictionary entry, so a non-string value fails
                    // at run time and is caught below.
                    withPasswordPlainText = pluginPropertiesDictionary[sPasswordAttributeName];
                }

                string sP21CommandCounter;
                // A counter failure returns before any bytes are built.
                MIKResult mikResult = p21Utils.UpdateP21CommandCounter(out sP21CommandCounter);
                if (mikResult != MIKResult.SUCCESS)
                {
                    return mikResult;
                }

                // BitConverter uses the machine's byte order, little-endian on x86 and x64.
                // Convert.ToUInt32 throws for "-1" or values above 4294967295, which the catch
                // turns into FAILED.
                byte[] uiHEPCommandCounter = BitConverter.GetBytes(Convert.ToUInt32(sP21CommandCounter));
                byte[] uiHEP1stHeartbeatTimeout = BitConverter.GetBytes(Convert.ToInt32(P21Data.hep1stHeartbeatTimeout));
                byte[] uiHEPHeartbeatTimeout = BitConverter.GetBytes(Convert.ToInt32(P21Data.hepHeartbeatTimeout));
                // The restart maximum is stored in two bytes; values outside -32768 to 32767
                // overflow and are caught.
                byte[] usHEPRestartMax = BitConverter.GetBytes(Convert.ToInt16(P21Data.hepRestartMax));
                byte[] uiHEPForcedShutdownTimeout = BitConverter.GetBytes(Convert.ToInt32(P21Data.hepForcedShutdownTimeout));

                commandType.hepCommandCounter = uiHEPCommandCounter;
                commandType.hep1stHeartbeatTimeout = uiHEP1stHeartbeatTimeout;
                commandType.hepHeartbeatTimeout = uiHEPHeartbeatTimeout;
                commandType.hepRestartMax = usHEPRestartMax;

                byte bFlags = P21Data.hepFlags;
                // A non-empty password ORs 16 into the configured flags, so 0x01 becomes 0x11; a
                // flags value that already has that bit is unchanged.
                if (!withPasswordPlainText.Equals(""))
                {
                    commandType.flags = (byte)(bFlags | 16);
                }
                else
                {
                    commandType.flags = bFlags;
                }

                commandType.forcedShutdownTimeout = uiHEPForcedShutdownTimeout;

                // The byte layout follows the CommandType03h definition used by
                // StructureToByteArray.
                dataBlob = P21Data.StructureToByteArray(commandType);

                return MIKResult.SUCCESS;
            }
            catch (Exception ex)
            {
                log.Error("Unable to generate CommandType03h packet", ex);
                return MIKResult.FAILED;
            }

            
        }

         /// <summary>
         /// Produces two outputs: an info structure holding a counter, the compressed size and a
         /// digest, plus the compressed manifest itself.
         /// </summary>
         private MIKResult Generate07hPacket(Dictionary<string, dynamic> pluginPropertiesDictionary, out byte[] infoBlob, out byte[] manifestBlob)
        {
            infoBlob = null;
            manifestBlob = null;

            try
            {
                P21Utils p21Utils = new P21Utils(m_MIKSCCM);
                CommandType07h commandType = new CommandType07h();


                string sP21CommandCounter;
                MIKResult mikResult = p21Utils.UpdateP21CommandCounter(out sP21CommandCounter);
                if (mikResult != MIKResult.SUCCESS)
                {
                    return mikResult;
                }


                byte[] uiHepCommandCounter = BitConverter.GetBytes(Convert.ToUInt32(sP21CommandCounter));

                string manifestValue = "";
                if (pluginPropertiesDictionary.ContainsKey("Manifest"))
                {
                    // Reading through a dynamic value means a non-string Manifest fails at run
                    // time and is caught below.
                    manifestValue = pluginPropertiesDictionary["Manifest"];
                }
                else
                {
                  log.Error("HEP Manifest Data Missing");
                  return MIKResult.FAILED;
                }

               byte[] manifestXMLBytes = System.Text.Encoding.UTF8.GetBytes(manifestValue);
               byte[] compressedManifest  = ManifestHelper.CompressManifest(manifestXMLBytes, true);
                
               // The size field is two bytes, so a compressed manifest of 70,000 bytes exceeds
               // 65,535 and throws OverflowException, which is caught and returns FAILED.
               byte[] hepTotalManifestSize = BitConverter.GetBytes(Convert.ToUInt16(compressedManifest.Length));

               SHA256 sha256 = SHA256.Create();

               // The 32-byte digest is taken over the compressed bytes, the same array returned as
               // manifestBlob, so the digest matches the data the receiver gets.
               byte[] hepSHA256ManifestDigest = sha256.ComputeHash(compressedManifest);
               
                commandType.hepManifestCounter = uiHepCommandCounter;

                commandType.hepTotalManifestSize = hepTotalManifestSize;
                commandType.hepSHA256ManifestDigest = hepSHA256ManifestDigest;

                infoBlob = P21Data.StructureToByteArray(commandType);
                // Both outputs stay null on every failure path because they are only assigned
                // here.
                manifestBlob = compressedManifest;

                return MIKResult.SUCCESS;
            }
            catch (Exception ex)
            {
                log.Error("Unable to generate CommandType21h packet", ex);
                return MIKResult.FAILED;
            }


        }

        /// <summary>
        /// Builds a counter-plus-command packet for the given HEP command.
        /// </summary>
        private MIKResult Generate04hPacket(HEPCommand command, out byte[] dataBlob)
        {
            dataBlob = null;

            try
            {
                P21Utils p21Utils = new P21Utils(m_MIKSCCM);
                CommandType04h commandType = new CommandType04h();

                string sP21CommandCounter;
                MIKResult mikResult = p21Utils.UpdateP21CommandCounter(out sP21CommandCounter);
                if (mikResult != MIKResult.SUCCESS)
                {
                    return mikResult;
                }

                byte[] uiHepCommandCounter = BitConverter.GetBytes(Convert.ToUInt32(sP21CommandCounter));
               
                // The enum value is converted to UInt16 and written as two bytes in the machine's
                // byte order.
                byte[] usCommand = BitConverter.GetBytes(Convert.ToUInt16(command));

                commandType.hepCommandCounter = uiHepCommandCounter;
                commandType.hepCommand = usCommand;

            
                // The layout follows the CommandType04h definition; any exception, including a bad
                // counter string, is logged and returns FAILED.
                dataBlob = P21Data.StructureToByteArray(commandType);
            
                return MIKResult.SUCCESS;
            }
            catch (Exception ex)
            {
                log.Error("Unable to generate CommandType03h packet", ex);
                return MIKResult.FAILED;
            }
        }

        
    }
    
}
