/*
 * Builds the SCCM configuration-item data for a HEP policy plugin on top of MIKPlugin.
 * InitializeCISettingsDictionary walks the plugin's property dictionary and turns each property
 * into a PluginComplianceData entry with a PowerShell discovery script and remediation script. For
 * the HEPEnabled property it also builds a signed SIAM execute request, either provisioning plus
 * configuration or deprovisioning, and adds it under the extra name HEPMethodInvoker with a
 * remediation script from PSGenerator. The packet builders fill fixed structures and serialize
 * them with P21Data.StructureToByteArray; the handlers sign them through P21Utils and attach data
 * and signature in Base64 as method parameters. State inherited from the base class, such as
 * providerInfoDictionary, psGenerator and m_MIKSCCM, is shared by all of these steps.
 */
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.SDK;
using System;
using System.Collections.Generic;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace IXVEVO.Server.MIK.SDKCore.Plugins {
    internal class HEPPlugin : MIKPlugin {
        /// <summary>
        /// The parameterless constructor only registers the provider, leaving feature type, names
        /// and script template names unset.
        /// </summary>
        public HEPPlugin() {
            FillProviderInfo();
        }

        /// <summary>
        /// The feature type is set before SetPluginName, because the plugin name is derived from
        /// it.
        /// </summary>
        public HEPPlugin(MIKSCCM mikSCCM, string sBaselineName = "") : base(mikSCCM, sBaselineName) {
            featureType = FeatureType.HEP_POLICY;

            SetPluginName(featureType, sBaselineName);

            sPluginDescription = "MIK HEP Policy";
            sProgressMessageSubString = "HEP Policy";

            #region Get the script template resource names
            // Resource names are rooted in the namespace of MIKPlugin, not of this class, so the
            // embedded PowerShell templates are looked up under that namespace plus
            // .Scripts.Templates.
            sTemplateResourceNameDiscoveryScript = string.Format("{0}.Scripts.Templates.HEP-Discovery.ps1", typeof(MIKPlugin).Namespace);
            sTemplateResourceNameRemediationScript = string.Format("{0}.Scripts.Templates.HEP-Remediation.ps1", typeof(MIKPlugin).Namespace);
            #endregion

            FillProviderInfo();

            // This is the key Generate03hPacket looks up in the property dictionary to decide the
            // password flag.
            sPasswordAttributeName = "withPasswordPlainText";

            #region Populate the add-on property ignore store
            // These are the keys this plugin itself adds to the property dictionary: FeatureType,
            // the policy identity and the invoker entry. Each is added once with a value of 1, and
            // a second Add of the same key would throw.
            addOnPluginPropertiesStoreList.Add("FeatureType", 1);
            addOnPluginPropertiesStoreList.Add("PolicyGUID", 1);
            addOnPluginPropertiesStoreList.Add("PolicyVersion", 1);// Set during the save so it will only show up when reopened
            addOnPluginPropertiesStoreList.Add("HEPMethodInvoker", 1);
            #endregion
        }

        /// <summary>
        /// Registers the WMI provider, by namespace, class and "exec", that
        /// InitializeCISettingsDictionary later reads as the first dictionary entry. A second call
        /// on the same instance makes Dictionary.Add throw ArgumentException for the duplicate key;
        /// it is caught and logged, so the existing entry stays and construction goes on.
        /// </summary>
        public override void FillProviderInfo() {
            try {
                providerInfoDictionary.Add("SW_HPHepAgent", new ProviderInfo(@"root\IXVEVO\InstrumentedServices\v1", "SW_HPHepAgent", "exec"));
            } catch (Exception ex) {
                log.Error("Exception occurred", ex);
            }
        }

        #region Initialize CI Settings Dictionary
        /// <summary>
        /// Returns FAILURE as soon as the PS generator cannot start, no provider is registered, or
        /// a HEP handler fails; otherwise it returns the result of AddDataToCIPropertiesDictionary.
        /// The properties dictionary is changed in place. FeatureType, PolicyGUID and PolicyVersion
        /// are added before the loop, since adding to a Dictionary while it is being enumerated
        /// would throw.
        /// </summary>
        public override ReturnType InitializeCISettingsDictionary(Dictionary<string, object> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "") {
            #region Initialize the PSGenerator and check for errors
            // The generator is built lazily once per plugin instance and reused on later calls; a
            // non-zero result from InitializePSGenerator counts as failure.
            if (psGenerator == null) {
                psGenerator = new PSGenerator(this);
                if (psGenerator.InitializePSGenerator() > 0) {
                    log.Error("Unable to Initialize PS Generator");
                    return ReturnType.FAILURE;
                }
            }
            #endregion

            // Plugin properties
            if (!pluginPropertiesDictionary.ContainsKey("FeatureType")) {
                // Added before IsPluginUnmanaged runs and before the loop, so FeatureType itself
                // becomes a CI entry.
                pluginPropertiesDictionary.Add("FeatureType", GetPluginName(featureType));
            }

            var isPluginUnmanaged = IsPluginUnmanaged(pluginPropertiesDictionary);

            #region Handle the initialization of the policy GUID and version
            // An empty GUID means a new policy, so a fresh one is made; a non-empty one is kept as
            // given.
            if (policyGUID == "") {
                policyGUID = Guid.NewGuid().ToString();
            }

            // A given version is bumped by one, so "3" becomes "4", and an empty one starts at
            // "1". int.Parse throws FormatException out of this method for a non-numeric version.
            if (policyVersion == "") {
                policyVersion = "1";
            } else {
                int policyVersionNum = int.Parse(policyVersion);
                policyVersionNum++;
                policyVersion = policyVersionNum.ToString();
            }

            // An existing PolicyGUID entry wins over the parameter here, but it is the parameter
            // value, not the entry, that goes to the remediation script.
            if (!pluginPropertiesDictionary.ContainsKey("PolicyGUID")) {
                pluginPropertiesDictionary.Add("PolicyGUID", policyGUID);
            }

            // Unlike the GUID, the version is always overwritten with the bumped value, so each
            // call advances the stored version.
            if (!pluginPropertiesDictionary.ContainsKey("PolicyVersion")) {
                pluginPropertiesDictionary.Add("PolicyVersion", policyVersion);
            } else {
                // Should only happen on a save
                pluginPropertiesDictionary["PolicyVersion"] = policyVersion;
            }
            #endregion

            var ciPropertiesDictionary = new Dictionary<string, PluginComplianceData>();
            #region Loop through and fill in CI properties
            // Each property gets one entry keyed by its name, so a name can be added only once;
            // HEPEnabled yields a second entry under HEPMethodInvoker.
            foreach (KeyValuePair<string, object> pair in pluginPropertiesDictionary) {
                var ciPropertyName = pair.Key;
                dynamic ciPropertyValue = pair.Value;
                var ciPropertyIsArray = false.ToString();
                // The Manifest entry is encoded again on every pass and must exist. Without it the
                // indexer throws KeyNotFoundException on the first property, before the ignore
                // check.
                string manifestStringBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(pluginPropertiesDictionary["Manifest"].ToString()));

                #region Handle ignoring non-CI configurable properties
                if (pluginPropertiesIgnoreList.ContainsKey(ciPropertyName)) {
                    continue;
                }
                #endregion

                #region Retrieve the provider info
                ProviderInfo providerInfo = null;
                #region Get the one and only provider in the dictionary
                // Only the first entry is used; FillProviderInfo in this class adds one. With an
                // empty dictionary providerInfo stays null, and the check below fails the whole
                // call.
                foreach (KeyValuePair<string, ProviderInfo> pair2 in providerInfoDictionary) {
                    providerInfo = pair2.Value;
                    break;
                }
                #endregion

                if (providerInfo == null) {
                    #region Log the error and set the error message
                    log.Error("Unable to retrieve the provider information");
                    #endregion

                    return ReturnType.FAILURE;
                }
                #endregion

                // Loop through each property

                // Generate the Execute Method XML for property
                MIKSiamXml rsalSiamXml = new MIKSiamXml();
                // The get-request XML is built from the original property name, before HEPEnabled
                // is renamed below, and is passed to the remediation generator as the init-exec
                // value.
                rsalSiamXml.CreateSiamGetXml(ciPropertyName);
                var ciPropertyInitExec = FormatXMLString(rsalSiamXml.GetXMLString());

                var ciPropertyInitData = "";

                #region Handle the remediation step for the plugin properties
                // FeatureType, Unmanage and every property of an unmanaged plugin get a static
                // entry: discovery echoes the value, and remediation writes 0 and exits with code
                // 0. Because this test comes first, an unmanaged plugin takes this branch even for
                // HEPEnabled and Manifest, so no HEP packets are built and the manifest value is
                // stored unencoded.
                if ((ciPropertyName.Equals("FeatureType")) || (ciPropertyName.Equals("Unmanage")) || (isPluginUnmanaged)) {
                    #region Remediation script - return error intentionally since SIAM will handle this directly
                    string ciPropertyDiscovery = string.Format("Write-Host \"{0}\"", ciPropertyValue);
                    var ciPropertyRmdtion = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                    ciPropertiesDictionary.Add(ciPropertyName, new PluginComplianceData(ciPropertyName, ciPropertyValue, ciPropertyDiscovery, ciPropertyRmdtion));
                    #endregion
                } else if (ciPropertyName.Equals("HEPEnabled")) {
                    #region Handle the remediation script
                    #region Remediation script - return error intentionally since SIAM will handle this directly
                    string ciPropertyDiscovery = string.Format("Write-Host \"{0}\"", ciPropertyValue);
                    var ciPropertyRmdtion = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                    ciPropertiesDictionary.Add(ciPropertyName, new PluginComplianceData(ciPropertyName, ciPropertyValue, ciPropertyDiscovery, ciPropertyRmdtion));
                    #endregion
                    #endregion

                    // Casting to object makes this an ordinary string.Equals(object) call, so only
                    // a value equal to the string "Enabled" provisions. Any other value, including
                    // null or a non-string, takes the deprovision branch.
                    if ("Enabled".Equals((object)ciPropertyValue)) {
                        // HEP Provisioning
                        MIKSiamXml execMikSiamXml = new MIKSiamXml();
                        // Provisioning and then configuration write into the same MIKSiamXml
                        // object, and its XML is read only after both succeed. A failure in either
                        // returns FAILURE before AddDataToCIPropertiesDictionary is reached,
                        // though the property dictionary keeps the entries added above.
                        MIKResult mikResult = HandleHEPProvision(pluginPropertiesDictionary, ref execMikSiamXml);
                        if (mikResult != MIKResult.SUCCESS) {
                            return ReturnType.FAILURE;
                        }

                        // HEP Configuration
                        mikResult = HandleHEPConfigure(pluginPropertiesDictionary, ref execMikSiamXml);
                        if (mikResult != MIKResult.SUCCESS) {
                            return ReturnType.FAILURE;
                        }

                        // Admin command counter
                        P21Utils p21Utils = new P21Utils(m_MIKSCCM);
                        String counter = "0";
                        // Read after the packet builders have run, so the counter handed to the
                        // remediation script is taken after their UpdateP21CommandCounter calls.
                        // The initial "0" is always replaced, since an out argument must be
                        // assigned by the callee.
                        p21Utils.RetrieveP21CommandCounter(out counter);

                        // Renaming makes the second entry for HEPEnabled land under
                        // HEPMethodInvoker. It keeps the same HEPEnabled value, a discovery that
                        // always prints Non-Compliant, and a generated remediation script carrying
                        // the signed exec XML, policy identity, counter and Base64 manifest.
                        ciPropertyName = "HEPMethodInvoker";

                        // Generate the Execute Method XML for property
                        ciPropertyInitData = FormatXMLString(execMikSiamXml.GetXMLString());

                        // Discovery
                        ciPropertyDiscovery = string.Format("Write-Host \"Non-Compliant\"");

                        // Remediation
                        ciPropertyRmdtion = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, providerInfo, ciPropertyInitExec, ciPropertyInitData, ciPropertyName, ciPropertyValue, ciPropertyIsArray, policyGUID, policyVersion, counter, manifestStringBase64);

                        // This goes after the HEPEnabled entry already added above; if the
                        // properties also held a HEPMethodInvoker key that was not ignored, this
                        // Add would throw ArgumentException.
                        ciPropertiesDictionary.Add(ciPropertyName, new PluginComplianceData(ciPropertyName, ciPropertyValue, ciPropertyDiscovery, ciPropertyRmdtion));
                    } else {
                        // HEP Deprovisioning
                        MIKSiamXml execMikSiamXml = new MIKSiamXml();
                        // Deprovisioning builds one signed 04h command instead of the two
                        // provisioning packets; the rest of this branch mirrors the enabled one.
                        MIKResult mikResult = HandleHEPDeprovision(pluginPropertiesDictionary, ref execMikSiamXml);
                        if (mikResult != MIKResult.SUCCESS) {
                            return ReturnType.FAILURE;
                        }

                        // Admin command counter
                        P21Utils p21Utils = new P21Utils(m_MIKSCCM);
                        String counter = "0";
                        p21Utils.RetrieveP21CommandCounter(out counter);

                        // Same rename as in the enabled branch, so both outcomes of HEPEnabled
                        // share the HEPMethodInvoker entry name and the remediation generator
                        // call.
                        ciPropertyName = "HEPMethodInvoker";

                        // Generate the Execute Method XML for property
                        ciPropertyInitData = FormatXMLString(execMikSiamXml.GetXMLString());

                        // Discovery
                        ciPropertyDiscovery = string.Format("Write-Host \"Non-Compliant\"");

                        // Remediation
                        ciPropertyRmdtion = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, providerInfo, ciPropertyInitExec, ciPropertyInitData, ciPropertyName, ciPropertyValue, ciPropertyIsArray, policyGUID, policyVersion, counter, manifestStringBase64);

                        ciPropertiesDictionary.Add(ciPropertyName, new PluginComplianceData(ciPropertyName, ciPropertyValue, ciPropertyDiscovery, ciPropertyRmdtion));
                    }
                } else if (ciPropertyName.Equals("Manifest")) {
                    // Encoding.UTF8.GetBytes is bound at run time through dynamic, so a non-string
                    // Manifest value throws a runtime binding exception here.
                    byte[] bytesToEncode = Encoding.UTF8.GetBytes(ciPropertyValue);
                    string manifestStringEncoded = Convert.ToBase64String(bytesToEncode);
                    var ciPropertyDiscovery = string.Format("Write-Host \"{0}\"", manifestStringEncoded);

                    // Remediation script - return error intentionally since SIAM will handle this directly
                    var ciPropertyRmdtion = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                    // Unlike other properties, the stored CI value is the Base64 form, matching
                    // what discovery prints and the manifestStringBase64 handed to the remediation
                    // generator.
                    ciPropertiesDictionary.Add(ciPropertyName, new PluginComplianceData(ciPropertyName, manifestStringEncoded, ciPropertyDiscovery, ciPropertyRmdtion));
                } else {
                    #region Handle the remediation script
                    #region Remediation script - return error intentionally since SIAM will handle this directly
                    string ciPropertyDiscovery = string.Format("Write-Host \"{0}\"", ciPropertyValue);
                    var ciPropertyRmdtion = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                    ciPropertiesDictionary.Add(ciPropertyName, new PluginComplianceData(ciPropertyName, ciPropertyValue, ciPropertyDiscovery, ciPropertyRmdtion));
                    #endregion
                    #endregion
                }
                #endregion
            }
            #endregion

            // Reached only when every property was handled; its result becomes the method's
            // result.
            return AddDataToCIPropertiesDictionary(ciPropertiesDictionary);
        }
        #endregion

        /// <summary>
        /// Builds the set-hep-provision exec call: the 03h packet goes out as data and its
        /// signature as sign, both in Base64. It returns FAILED when m_MIKSCCM is null, or whatever
        /// Generate03hPacket returned if packet building failed, without touching the XML.
        /// </summary>
        private MIKResult HandleHEPProvision(Dictionary<string, object> pluginPropertiesDictionary, ref MIKSiamXml mikSiamXmlExec) {
            if (m_MIKSCCM == null) {
                return MIKResult.FAILED;
            }

            #region Generate the Provisioning Information Packet
            byte[] dataBlob;
            MIKResult mikResult = Generate03hPacket(pluginPropertiesDictionary, out dataBlob);
            if (mikResult != MIKResult.SUCCESS) {
                return mikResult;
            }
            #endregion

            // Dev note: Stored in Base64 format...can be changed if needed
            var dataHexString = Convert.ToBase64String(dataBlob);


            #region Sign the Provisioning Information Block
            // Sign the CommandType03h packet
            byte[] signedDataBlob;
            P21Utils p21Utils = new P21Utils(m_MIKSCCM);
            // The raw packet bytes are signed, not their Base64 text, using the key named by
            // P21Data.sP21CertificateSKKey.
            p21Utils.SignP21Data(P21Data.sP21CertificateSKKey, dataBlob, out signedDataBlob);
            #endregion

            // Dev note: Stored in Base64 format...can be changed if needed
            var signHexString = Convert.ToBase64String(signedDataBlob);

            #region Create SIAM XML and sign the provision method parameter
            var methodName = "set-hep-provision";
            // The exec element for the method is created first, then the data and sign parameters
            // are attached in that order.
            mikSiamXmlExec.CreateSiamExecXml(methodName);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", dataHexString);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", signHexString);
            #endregion

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Builds the set-hep-configure call with three parameters: the 07h info block, the
        /// compressed manifest, and a signature of the info block only. The manifest is covered
        /// indirectly, because the info block holds its SHA-256 digest and size.
        /// </summary>
        private MIKResult HandleHEPConfigure(Dictionary<string, object> pluginPropertiesDictionary, ref MIKSiamXml mikSiamXmlExec) {
            if (m_MIKSCCM == null) {
                return MIKResult.FAILED;
            }

            #region Generate the Configuration Information Packet
            byte[] infoBlob, manifestBlob;
            MIKResult mikResult = Generate07hPacket(pluginPropertiesDictionary, out infoBlob, out manifestBlob);
            if (mikResult != MIKResult.SUCCESS) {
                return mikResult;
            }
            #endregion

            // Dev note: Stored in Base64 format...can be changed if needed
            var infoStringEncoded = Convert.ToBase64String(infoBlob);
            var manifestStringEncoded = Convert.ToBase64String(manifestBlob);


            #region Sign the Configuration Information Packet
            // Sign the CommandType07h packet
            byte[] signedInfoBlob;
            P21Utils p21Utils = new P21Utils(m_MIKSCCM);
            p21Utils.SignP21Data(P21Data.sP21CertificateSKKey, infoBlob, out signedInfoBlob);
            #endregion

            // Dev note: Stored in Base64 format...can be changed if needed
            var signStringEncoded = Convert.ToBase64String(signedInfoBlob);

            #region Create SIAM XML and sign the provision method parameter
            var methodName = "set-hep-configure";
            mikSiamXmlExec.CreateSiamExecXml(methodName);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("info", infoStringEncoded);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", manifestStringEncoded);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", signStringEncoded);
            #endregion

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Builds the hep-deprovision call around a signed 04h packet. It fails the same way as
        /// provisioning when m_MIKSCCM is null or packet building fails.
        /// </summary>
        private MIKResult HandleHEPDeprovision(Dictionary<string, object> pluginPropertiesDictionary, ref MIKSiamXml mikSiamXmlExec) {
            if (m_MIKSCCM == null) {
                return MIKResult.FAILED;
            }

            #region Set-up the Method Name
            string methodName = "hep-deprovision";
            #endregion


            #region Generate the Configuration Information Packet
            byte[] dataBlob;
            HEPCommand cmd = HEPCommand.DEACTIVATE_HEP;
            // The command is fixed here, so this path only ever sends DEACTIVATE_HEP.
            MIKResult mikResult = Generate04hPacket(cmd, out dataBlob);
            if (mikResult != MIKResult.SUCCESS) {
                return mikResult;
            }
            #endregion

            // Dev note: Stored in Base64 format...can be changed if needed
            var dataHexString = Convert.ToBase64String(dataBlob);


            #region Sign the Provisioning Information Block
            // Sign the CommandType04h packet
            byte[] signedDataBlob;
            P21Utils p21Utils = new P21Utils(m_MIKSCCM);
            p21Utils.SignP21Data(P21Data.sP21CertificateSKKey, dataBlob, out signedDataBlob);
            #endregion

            // Dev note: Stored in Base64 format...can be changed if needed
            var signHexString = Convert.ToBase64String(signedDataBlob);

            #region Create SIAM XML and sign the provision method parameter
            mikSiamXmlExec.CreateSiamExecXml(methodName);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", dataHexString);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", signHexString);
            #endregion

            return MIKResult.SUCCESS;
        }

        #region Generate the Provisioning Information Packet
        /// <summary>
        /// Serializes a 03h provisioning structure. It holds the command counter, heartbeat
        /// timeouts, restart limit, forced shutdown timeout and flags, all taken from P21Data
        /// settings apart from the counter. Any exception, including a counter string that does not
        /// parse as a UInt32, is logged and turned into FAILED with dataBlob left null.
        /// </summary>
        private MIKResult Generate03hPacket(Dictionary<string, object> pluginPropertiesDictionary, out byte[] dataBlob) {
            // Assigned first so that every return path, including the catch, leaves a defined null
            // when no packet was built.
            dataBlob = null;

            try {
                P21Utils p21Utils = new P21Utils(m_MIKSCCM);


                #region Initialize the data structure
                CommandType03h cmd = default(CommandType03h);
                #endregion

                var sWithPasswordPlainText = "";
                // The plaintext password is read only to test for emptiness; it is not put into
                // the packet. A non-string value makes this cast throw InvalidCastException, which
                // is caught below.
                if (pluginPropertiesDictionary.ContainsKey(sPasswordAttributeName)) {
                    sWithPasswordPlainText = (string)pluginPropertiesDictionary[sPasswordAttributeName];
                }

                #region Get the next HEP command counter
                var commandCounter = "";
                // A failed counter update returns its own result, not FAILED, before any structure
                // field is filled.
                var mikResult = p21Utils.UpdateP21CommandCounter(out commandCounter);

                if (mikResult != MIKResult.SUCCESS) {
                    return mikResult;
                }
                #endregion

                // Each numeric field becomes a byte array sized to its type, in the machine's byte
                // order: 4 bytes for the counter and timeouts, 2 for the restart limit. Convert
                // throws OverflowException when a setting does not fit, for example a restart
                // limit of 40000 in Int16.
                var hepCommandCounterBytes = BitConverter.GetBytes(Convert.ToUInt32(commandCounter));
                var hep1stHeartbeatTimeoutBytes = BitConverter.GetBytes(Convert.ToInt32(P21Data.hep1stHeartbeatTimeout));
                var hepHeartbeatTimeoutBytes = BitConverter.GetBytes(Convert.ToInt32(P21Data.hepHeartbeatTimeout));
                var hepRestartMaxBytes = BitConverter.GetBytes(Convert.ToInt16(P21Data.hepRestartMax));
                var forcedShutdownTimeoutBytes = BitConverter.GetBytes(Convert.ToInt32(P21Data.hepForcedShutdownTimeout));

                cmd.hepCommandCounter = hepCommandCounterBytes;
                cmd.hep1stHeartbeatTimeout = hep1stHeartbeatTimeoutBytes;
                cmd.hepHeartbeatTimeout = hepHeartbeatTimeoutBytes;
                cmd.hepRestartMax = hepRestartMaxBytes;

                #region Set the flags
                byte flags = P21Data.hepFlags;

                // Any non-empty password sets bit 0x10 on top of the configured flags, so flags of
                // 0x03 become 0x13; an empty or absent password leaves the flags as configured.
                if (!sWithPasswordPlainText.Equals("")) {
                    cmd.flags = (byte)(flags | 0x10);
                } else {
                    cmd.flags = flags;
                }
                #endregion

                cmd.forcedShutdownTimeout = forcedShutdownTimeoutBytes;

                dataBlob = P21Data.StructureToByteArray(cmd);


                return MIKResult.SUCCESS;
            } catch (Exception ex) {
                #region Log the error, write it to the console
                log.Error("Unable to generate CommandType03h packet", ex);
                #endregion

                return MIKResult.FAILED;
            }
        }
        #endregion

        #region Generate the Configuration Information Packet
        /// <summary>
        /// Produces the 07h info block (counter, compressed size and SHA-256 digest) and the
        /// compressed manifest itself as two separate arrays. Both out values stay null on any
        /// failure.
        /// </summary>
        private MIKResult Generate07hPacket(Dictionary<string, object> pluginPropertiesDictionary, out byte[] infoBlob, out byte[] manifestBlob) {
            infoBlob = null;
            manifestBlob = null;

            try {
                P21Utils p21Utils = new P21Utils(m_MIKSCCM);


                #region Initialize the data structure
                CommandType07h cmd = default(CommandType07h);
                #endregion

                #region Set up the info block
                #region Get the next HEP command counter
                var commandCounter = "";
                var mikResult = p21Utils.UpdateP21CommandCounter(out commandCounter);

                if (mikResult != MIKResult.SUCCESS) {
                    return mikResult;
                }
                #endregion

                var hepManifestCounterBytes = BitConverter.GetBytes(Convert.ToUInt32(commandCounter));

                var manifestString = "";
                // A missing Manifest fails with FAILED here, after the counter update above has
                // already run.
                if (pluginPropertiesDictionary.ContainsKey("Manifest")) {
                    manifestString = (string)pluginPropertiesDictionary["Manifest"];
                } else {
                    log.Error("HEP Manifest Data Missing");
                    return MIKResult.FAILED;
                }

                #region Compress
                // Compression happens before hashing and sizing, so the digest and size describe
                // the bytes actually sent as manifestBlob, not the UTF-8 text.
                byte[] compressedManifestBytes = ManifestHelper.CompressManifest(Encoding.UTF8.GetBytes(manifestString), true);
                #endregion
                #region SHA256 Hashing
                // The size field is two bytes, so a compressed manifest over 65535 bytes makes
                // Convert.ToUInt16 throw OverflowException, which the catch turns into FAILED.
                var hepTotalManifestSizeBytes = BitConverter.GetBytes(Convert.ToUInt16(compressedManifestBytes.Length));
                SHA256 shaHasher = SHA256.Create();
                // SHA-256 always yields a 32-byte digest, whatever the manifest length.
                var hepSHA256ManifestDigestBytes = shaHasher.ComputeHash(compressedManifestBytes);
                #endregion

                cmd.hepManifestCounter = hepManifestCounterBytes;
                cmd.hepTotalManifestSize = hepTotalManifestSizeBytes;
                cmd.hepSHA256ManifestDigest = hepSHA256ManifestDigestBytes;

                infoBlob = P21Data.StructureToByteArray(cmd);
                #endregion

                #region Set up the manifest block
                // The same array that was hashed is returned, so the digest in infoBlob matches
                // manifestBlob byte for byte.
                manifestBlob = compressedManifestBytes;
                #endregion


                return MIKResult.SUCCESS;
            } catch (Exception ex) {
                #region Log the error, write it to the console
                log.Error("Unable to generate CommandType21h packet", ex);
                #endregion

                return MIKResult.FAILED;
            }
        }
        #endregion

        #region Generate the HEP Command Packet
        /// <summary>
        /// Builds a 04h packet from the next command counter and a command code; the only caller in
        /// this class passes DEACTIVATE_HEP.
        /// </summary>
        private MIKResult Generate04hPacket(HEPCommand command, out byte[] dataBlob) {
            dataBlob = null;

            try {
                P21Utils p21Utils = new P21Utils(m_MIKSCCM);


                #region Initialize the data structure
                CommandType04h cmd = default(CommandType04h);
                #endregion

                #region Get the next HEP command counter
                var commandCounter = "";
                var mikResult = p21Utils.UpdateP21CommandCounter(out commandCounter);

                if (mikResult != MIKResult.SUCCESS) {
                    return mikResult;
                }
                #endregion

                var hepCommandCounterBytes = BitConverter.GetBytes(Convert.ToUInt32(commandCounter));

                #region Convert HEP command to little endian bytes
                // Convert.ToUInt16 takes the enum's underlying value, so the command field is two
                // bytes. A negative value, or one above 65535, would throw OverflowException and
                // end in FAILED.
                var cmdBytes = BitConverter.GetBytes(Convert.ToUInt16(command));
                #endregion

                cmd.hepCommandCounter = hepCommandCounterBytes;
                cmd.hepCommand = cmdBytes;

                dataBlob = P21Data.StructureToByteArray(cmd);


                return MIKResult.SUCCESS;
            } catch (Exception ex) {
                #region Log the error, write it to the console
                log.Error("Unable to generate CommandType03h packet", ex);
                #endregion

                return MIKResult.FAILED;
            }
        }
        #endregion
    }
}
