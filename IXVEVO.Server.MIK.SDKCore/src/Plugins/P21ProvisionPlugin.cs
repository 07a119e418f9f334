/*
 * Builds the configuration-item settings for a plugin that provisions, updates or removes P21 keys
 * on managed clients, turning a property dictionary into PowerShell discovery and remediation
 * content. InitializeCISettingsDictionary walks the properties. Most become a script that just
 * echoes the value, but a P21CommandType property selects one of three handlers. Each handler
 * builds a signed data blob through GenerateP21DataBlob and wraps it, with its signature, in a
 * SIAM exec XML. That XML is handed to the PSGenerator together with a SIAM get for "Provisioned",
 * optional signed BEAM put XMLs and a local-access-key put XML, and the resulting entries go to
 * the base class.
 */
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDK;
using Microsoft.ConfigurationManagement.ManagementProvider;
using System;
using System.Collections.Generic;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using com.hp.dfm.biosalias;
using IXVEVO.Server.MIK.Common;

namespace IXVEVO.Server.MIK.SDKCore.Plugins
{
    /// <summary>
    /// Only the two-argument constructor sets the feature type, script templates, password
    /// attribute and BEAM name map; the parameterless one registers just the provider entry.
    /// </summary>
    class P21ProvisionPlugin : MIKPlugin
    {
        /// <summary>
        /// Maps the property keys DoEnableBEAM and LocalAccessKey to the BIOS setting names used in
        /// the SIAM put XML; InitializeCISettingsDictionary indexes it directly, so a missing key
        /// throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> BEAMSuppoertedPropertyPair;

		public P21ProvisionPlugin() : base()
		{
            FillProviderInfo();

            // Left empty here, so the BEAM branch of InitializeCISettingsDictionary cannot find
            // its setting names on an instance built this way.
            BEAMSuppoertedPropertyPair = new Dictionary<string, string>();

        }

        public P21ProvisionPlugin(MIKSCCM mikSCCM, string sBaselineName = "") : base(mikSCCM, sBaselineName)
		{
			featureType = FeatureType.P21_PROVISION_POLICY;
            SetPluginName(featureType, sBaselineName);
			sPluginDescription = "MIK P21 Provision Policy";
			sProgressMessageSubString = "P21 Provision Policy";
            
            // Resource names are built from the namespace of MIKPlugin rather than this class, so
            // both templates must sit under its Scripts.Templates path.
            sTemplateResourceNameDiscoveryScript = String.Format("{0}.Scripts.Templates.P21Provision-Discovery.ps1", typeof(MIKPlugin).Namespace);
            sTemplateResourceNameRemediationScript = String.Format("{0}.Scripts.Templates.P21Provision-Remediation.ps1", typeof(MIKPlugin).Namespace);

            FillProviderInfo();

            InitializeBEAMSupportedPropertyPair();

            // Name of the property that InitializeCISettingsDictionary reads the provisioning
            // password from before it falls back to the baseline password.
            sPasswordAttributeName = "withPasswordPlainText";

            // These four keys are the ones InitializeCISettingsDictionary adds to the properties
            // or to the compliance data, and each is registered with storeOptions.Both.
            addOnPluginPropertiesStoreList.Add("FeatureType", (int)storeOptions.Both);
            addOnPluginPropertiesStoreList.Add("PolicyGUID", (int)storeOptions.Both);
            addOnPluginPropertiesStoreList.Add("PolicyVersion", (int)storeOptions.Both);
            addOnPluginPropertiesStoreList.Add("P21MethodInvoker", (int)storeOptions.Both);
		}

        /// <summary>
        /// Replaces the map with a fresh one holding the two BEAM entries; the values are the BIOS
        /// setting names used when building the signed put XMLs.
        /// </summary>
        private void InitializeBEAMSupportedPropertyPair()
        {
            //Key Name, Baseline property
            BEAMSuppoertedPropertyPair = new Dictionary<string, string>();
            BEAMSuppoertedPropertyPair.Add("DoEnableBEAM", "Enhanced BIOS Authentication Mode");
            BEAMSuppoertedPropertyPair.Add("LocalAccessKey", "Enhanced BIOS Authentication Mode Local Access Key 1");
        }

		/// <summary>
		/// Registers the WMI provider (namespace, class and method name) used for the exec calls.
		/// Dictionary.Add throws if the key already exists, for example when this runs twice on the
		/// same dictionary; that exception is logged and not rethrown, and the existing entry
		/// stays.
		/// </summary>
		public override void FillProviderInfo()
		{
			try
			{
                providerInfoDictionary.Add("SW_HPHEPCore", new ProviderInfo("root\\IXVEVO\\InstrumentedServices\\v1", "SW_HPHEPCore", "exec"));
			}
			catch (Exception ex)
			{
				log.Error("Exception occurred", ex);
			}
		}


		/// <summary>
		/// Turns the plugin properties into PluginComplianceData entries and passes them to the
		/// base class. Returns FAILURE if the PSGenerator cannot start, no provider is registered,
		/// the command value is unknown or a P21 handler fails; a MIKCertificateFetchException from
		/// de-provisioning propagates. The supplied dictionary is modified: FeatureType, PolicyGUID
		/// and PolicyVersion are added or updated.
		/// </summary>
		public override ReturnType InitializeCISettingsDictionary(Dictionary<string, dynamic> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
		{
			// The generator is created on the first call and reused afterwards; a positive return
			// from InitializePSGenerator counts as failure.
			if (psGenerator == null)
			{
				psGenerator = new PSGenerator(this);
				int retVal = psGenerator.InitializePSGenerator();

				if (retVal > 0)
				{

					log.Error("Unable to Initialize PS Generator");
					return ReturnType.FAILURE;
				}
			}


			if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
			{
				pluginPropertiesDictionary.Add("FeatureType", GetPluginName(featureType));
			}

			// When the plugin is unmanaged, every property, including P21CommandType, takes the
			// simple echo branch below, so no provisioning XML is produced.
			bool isUnManage = IsPluginUnmanaged(pluginPropertiesDictionary);


			// The GUID is stored only if the dictionary has no PolicyGUID yet, but this local
			// value is what the script generator receives either way.
			if (policyGUID == "")
			{
				policyGUID = Guid.NewGuid().ToString();
			}

			// The version is bumped whenever one is supplied: empty gives "1", while "3" gives
			// "4". int.Parse throws on a non-numeric value, and PolicyVersion in the dictionary is
			// always overwritten with the result.
			if (policyVersion == "")
			{
				policyVersion = "1";
			}
			else
			{
				int ver = int.Parse(policyVersion);
				ver++;
				policyVersion = ver.ToString();
			}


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


			// An explicit password property takes precedence over the baseline password stored for
			// P21_PROVISION_POLICY; the chosen value goes into the exec XML built by the handlers.
			string BCUProvisionPassword = "";
			if (pluginPropertiesDictionary.ContainsKey(sPasswordAttributeName))
				BCUProvisionPassword = pluginPropertiesDictionary[sPasswordAttributeName];
			else
				BCUProvisionPassword = BaselineHelper.GetBaselinePassword(BaselineHelper.SelectedBaselineConfigurationItem, FeatureType.P21_PROVISION_POLICY);



			Dictionary<string, PluginComplianceData> pluginComplianceDataDictionary = new Dictionary<string, PluginComplianceData>();


			foreach (KeyValuePair<string, dynamic> property in pluginPropertiesDictionary)
			{
				string propertyName = property.Key;
				dynamic propertyValue = property.Value;
                // Passed to the script generator as the data item type; it is the string "False"
                // for every property.
                string dataItemType = false.ToString();

                if (true == pluginPropertiesIgnoreList.ContainsKey(propertyName))
                {
                    continue;
                }

				// Takes whichever entry the provider dictionary enumerates first, and the whole
				// call fails if there are none. The lookup repeats for each property but gives the
				// same result.
				ProviderInfo pi = null;
				foreach (KeyValuePair<string, ProviderInfo> pr in providerInfoDictionary)
				{
					pi = pr.Value;
					break;
				}

				if (pi == null)
				{
					log.Error("Unable to retrieve the provider information");
					return ReturnType.FAILURE;
				}

				string expression = "";
                string policyComplianceDiscovery = "";
                // FeatureType and Unmanage, and every property when unmanaged, get a discovery
                // expression that echoes the value and a remediation that writes 0 and exits with
                // code 0.
                if ((propertyName.Equals("FeatureType") || propertyName.Equals("Unmanage")) || isUnManage)
                {
                    expression = string.Format("Write-Host \"{0}\"", propertyValue);
					string policyRemediationContent = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
					pluginComplianceDataDictionary.Add(propertyName, new PluginComplianceData(propertyName, propertyValue, expression, policyRemediationContent));
				}
                else if (propertyName.Equals("P21CommandType")) //Determine actual command to be carried out and prepare the SIAM XML for Discovery and Remediation scriptlets
				{
					expression = string.Format("Write-Host \"{0}\"", propertyValue);
					string policyRemediationContent = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
					pluginComplianceDataDictionary.Add(propertyName, new PluginComplianceData(propertyName, propertyValue, expression, policyRemediationContent));


					P21Commands command;
					// The value may arrive as the enum itself or as its name string, with types
					// matched by Name; an unknown string or any other type fails the call.
					if (typeof(P21Commands).Name.Equals(propertyValue.GetType().Name))
						command = (P21Commands)propertyValue;
					else if (typeof(String).Name.Equals(propertyValue.GetType().Name))
					{
						switch (propertyValue as String)
						{
							case "INITIAL_PROVISION": command = P21Commands.INITIAL_PROVISION; break;
							case "UPDATE_PROVISION": command = P21Commands.UPDATE_PROVISION; break;
							case "DE_PROVISION": command = P21Commands.DE_PROVISION; break;
							default:
								log.Error("Invalid command");
								return ReturnType.FAILURE;
						}
					}
					else
					{
						log.Error("Invalid command");
						return ReturnType.FAILURE; ;
					}

					string authForP21Provision;
                    MIKSiamXml mikSiamXmlExec;
					// On success each handler fills mikSiamXmlExec and the entry is renamed to
					// P21MethodInvoker with a readable label. The generated script is therefore
					// stored under that key, because P21CommandType already holds the echo entry.
					switch (command)
					{
						case P21Commands.INITIAL_PROVISION:
							mikSiamXmlExec = null;
							MIKResult res1 = HandleInitialP21Provision(BCUProvisionPassword, out mikSiamXmlExec);
							if (res1 != MIKResult.SUCCESS)
                                return ReturnType.FAILURE;

							propertyName = "P21MethodInvoker";
							propertyValue = "Initial Provision";
							authForP21Provision = FormatXMLString(mikSiamXmlExec.GetXMLString());
                            break;

						case P21Commands.UPDATE_PROVISION:
							mikSiamXmlExec = null;
							 res1 = HandleUpdateP21Provision(BCUProvisionPassword, out mikSiamXmlExec);
							if (res1 != MIKResult.SUCCESS)
                                return ReturnType.FAILURE;

							propertyName = "P21MethodInvoker";
							propertyValue = "Update Provision";
							authForP21Provision = FormatXMLString(mikSiamXmlExec.GetXMLString());
							break;

						case P21Commands.DE_PROVISION:
							mikSiamXmlExec = null;
                            try
                            {
                                res1 = HandleP21Deprovision(BCUProvisionPassword, out mikSiamXmlExec);
                                if (res1 != MIKResult.SUCCESS)
                                    return ReturnType.FAILURE;
                            }
                            catch(MIKCertificateFetchException ex)
                            {
                                throw ex;
                            }

							propertyName = "P21MethodInvoker";
							propertyValue = "De-Provision";
							authForP21Provision = FormatXMLString(mikSiamXmlExec.GetXMLString());
							break;

						default:
							continue;
					}

					// Discovery reads the Provisioned attribute through a SIAM get, while the
					// expression itself always prints Non-Compliant.
					MIKSiamXml mikSiamXmlGet = new MIKSiamXml();
					string attributeNameGet = "Provisioned";
					mikSiamXmlGet.CreateSiamGetXml(attributeNameGet);
					policyComplianceDiscovery = FormatXMLString(mikSiamXmlGet.GetXMLString());

					expression = string.Format("Write-Host \"Non-Compliant\"");
					// Emptied here because it seeds the signature dictionaries below, and it is
					// replaced by the generated script afterwards.
					policyRemediationContent = "";

					Dictionary<string, List<authStringProperties>> mikBIOSSettingsBEAMEnable = new Dictionary<string, List<authStringProperties>>();
					Dictionary<string, List<authStringProperties>> mikBIOSSettingsBEAMDisable = new Dictionary<string, List<authStringProperties>>();
					Dictionary<string, List<authStringProperties>> mikBIOSSettingsLocalAccessKey = new Dictionary<string, List<authStringProperties>>();

					string BinarySupported = "binary";
					string isfound = isfoundFalse;

					MIKCore mikCore = MIKCore.GetInstance(null);
					MIKSiamXml mikSiamXml = new MIKSiamXml();
					// The local access key put always targets key 1 with an empty value and
					// carries the BCU_POLICY baseline password only when one is set. This XML goes
					// to the generator in both branches below.
					string sPasswordLocalAccessKey = BaselineHelper.GetBaselinePassword(
						   BaselineHelper.SelectedBaselineConfigurationItem, FeatureType.BCU_POLICY);
					if (sPasswordLocalAccessKey == "")
					{
						mikSiamXml.CreateSiamPutXml("Enhanced BIOS Authentication Mode Local Access Key 1", "");
					}
					else
						mikSiamXml.CreateSiamPutXmlWithPassword("Enhanced BIOS Authentication Mode Local Access Key 1", "", sPasswordLocalAccessKey);
					string authForLocalAccessKey = FormatXMLString(mikSiamXml.GetXMLString());

					P21Utils p21Utils = new P21Utils(m_MIKSCCM);

					string p21CommandCounter = "";
					// Read after the handler has run GenerateP21DataBlob, which went through
					// UpdateP21CommandCounter, so this is the counter value as it stands after
					// that update.
					p21Utils.RetrieveP21CommandCounter(out p21CommandCounter);

					byte[] p21PublicKeyModulus;
					// The SK modulus is reversed in place before Base64 encoding, so the script
					// receives it in the opposite byte order to GetPublicKeyModulus, whereas
					// GenerateP21DataBlob stores it unreversed.
					p21Utils.GetPublicKeyModulus(P21Data.sP21CertificateSKKey, out p21PublicKeyModulus);
					Array.Reverse(p21PublicKeyModulus);

					string p21KeyModulus = Convert.ToBase64String(p21PublicKeyModulus);

					// BEAM XML is built only when DoEnableBEAM is present and the P21 key check
					// succeeds; otherwise both isfound flags are false and the three BEAM XML
					// strings are empty.
					if (pluginPropertiesDictionary.ContainsKey("DoEnableBEAM") && mikCore.CheckForP21Keys() == MIKResult.SUCCESS)
					{
						BCUSetting bCUSetting;
						List<authStringProperties> auths;

						// Build CreateSiamPutXMLWithRollBack props for BACU enable and disable
						MIKSiamXml mikSiamXmlBACUEnableDisable = new MIKSiamXml();
                        // Only the exact value "Enable" sets isfound to true, and any other value
                        // leaves it false. Signed XML is still built for both Enable and Disable,
                        // and the generator receives both.
                        isfound = pluginPropertiesDictionary["DoEnableBEAM"] == "Enable" ? isfoundTrue : isfoundFalse;

						string bCUSettingName1 = BEAMSuppoertedPropertyPair["DoEnableBEAM"];
                        BEAMKeyManager bEAMKeyManager = BEAMKeyManager.Instance(m_MIKSCCM);
						bCUSetting = new BCUSetting(bCUSettingName1, "Enable");
						auths = new List<authStringProperties>();
                        Dictionary<BCUSetting, string> dictionary = new Dictionary<BCUSetting, string>();
                        authStringProperties item = new authStringProperties();
                        item.actualBIOSName = bCUSettingName1;
                        item.actualBIOSValue = "Enable";

						dictionary.Add(bCUSetting, policyRemediationContent);

						// The auth string is whatever the dictionary holds for this setting after
						// GenerateBEAMSignature runs. Before the call it holds
						// policyRemediationContent, which is empty here, and the lookup uses the
						// same BCUSetting instance that was added.
						bEAMKeyManager.GenerateBEAMSignature(dictionary);
						item.authString = dictionary[bCUSetting];
						auths.Add(item);

						mikBIOSSettingsBEAMEnable.Add(bCUSettingName1, auths);
						// The same "binary" argument is passed to all three rollback put XMLs.
						mikSiamXmlBACUEnableDisable.CreateSiamPutXMLWithRollBack(mikBIOSSettingsBEAMEnable, bCUSettingName1, "Enable", BinarySupported);
						string authForEnableBACU = FormatXMLString(mikSiamXmlBACUEnableDisable.GetXMLString());


						MIKSiamXml mikSiamXmlBACUEnableDisable2 = new MIKSiamXml();

						bCUSetting = new BCUSetting(bCUSettingName1, "Disable");
						auths = new List<authStringProperties>();
                        Dictionary<BCUSetting, string> dictionary2 = new Dictionary<BCUSetting, string>();
						item = new authStringProperties();
						item.actualBIOSName = bCUSettingName1;
						item.actualBIOSValue = "Disable";

						dictionary2.Add(bCUSetting, policyRemediationContent);

						// Repeats the Enable steps with a fresh dictionary and auth list, so the
						// two signatures stay separate.
						bEAMKeyManager.GenerateBEAMSignature(dictionary2);
						item.authString = dictionary2[bCUSetting];
						auths.Add(item);

						mikBIOSSettingsBEAMDisable.Add(bCUSettingName1, auths);
						mikSiamXmlBACUEnableDisable2.CreateSiamPutXMLWithRollBack(mikBIOSSettingsBEAMDisable, bCUSettingName1, "Disable", BinarySupported);
						string authForDisableBACU = FormatXMLString(mikSiamXmlBACUEnableDisable2.GetXMLString());


                        string attributeNamePut2 = string.Empty;
                        // The local access key put is optional, and without the property the
                        // generator gets an empty string. Despite its name, attributeNamePut2
                        // holds the formatted XML.
                        if (pluginPropertiesDictionary.ContainsKey("LocalAccessKey"))
						{
							MIKSiamXml mikSiamXmlBACULocalAccessKey = new MIKSiamXml();

							string bCUSettingName2 = BEAMSuppoertedPropertyPair["LocalAccessKey"];

							string bCUSettingValue = "";
							// The value is used exactly as given; it is both signed and written as
							// the key's value.
							bCUSettingValue = pluginPropertiesDictionary["LocalAccessKey"];

							bCUSetting = new BCUSetting(bCUSettingName2, bCUSettingValue);
							auths = new List<authStringProperties>();
							Dictionary<BCUSetting, string> dictionary3 = new Dictionary<BCUSetting, string>();
							item = new authStringProperties();
							item.actualBIOSName = bCUSettingName2;
							item.actualBIOSValue = bCUSettingValue;

							dictionary3.Add(bCUSetting, policyRemediationContent);

							bEAMKeyManager.GenerateBEAMSignature(dictionary3);
							item.authString = dictionary3[bCUSetting];
							auths.Add(item);
							mikBIOSSettingsLocalAccessKey.Add(bCUSettingName2, auths);

							mikSiamXmlBACULocalAccessKey.CreateSiamPutXMLWithRollBack(mikBIOSSettingsLocalAccessKey, bCUSettingName2, bCUSettingValue, BinarySupported);
							attributeNamePut2 = FormatXMLString(mikSiamXmlBACULocalAccessKey.GetXMLString());
						}


						// isfoundTrue is passed as a fixed argument next to the computed isfound
						// flag.
						policyRemediationContent = psGenerator.GeneratePSRemediationContent(
						   featureType, sPluginName, pi, policyComplianceDiscovery, authForP21Provision, propertyName, propertyValue, dataItemType,
						   policyGUID, policyVersion, isfoundTrue, isfound, authForEnableBACU, authForDisableBACU, attributeNamePut2, authForLocalAccessKey, p21CommandCounter, p21KeyModulus);
					}
					else
					{
						policyRemediationContent = psGenerator.GeneratePSRemediationContent(
						   featureType, sPluginName, pi, policyComplianceDiscovery, authForP21Provision, propertyName, propertyValue, dataItemType,
						   policyGUID, policyVersion, isfoundFalse, isfoundFalse, "", "", "", authForLocalAccessKey, p21CommandCounter, p21KeyModulus);
					}

					// Stored under P21MethodInvoker with the readable label as its value; Add
					// throws ArgumentException if that key is already in this dictionary.
					pluginComplianceDataDictionary.Add(propertyName,
							  new PluginComplianceData(
								 propertyName, propertyValue,
								 expression, policyRemediationContent));
				}
				else
				{

					// An empty value is replaced so the discovery expression prints NULL instead
					// of an empty string.
					if (propertyValue.Equals("")) { propertyValue = "NULL"; }
					expression = string.Format("Write-Host \"{0}\"", propertyValue);
					string policyRemediationContent = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
					pluginComplianceDataDictionary.Add(propertyName, new PluginComplianceData(propertyName, propertyValue, expression, policyRemediationContent));

				}
			}

			// The collected entries, including the P21MethodInvoker script, go to the base class,
			// and its result is returned.
			return base.AddDataToCIPropertiesDictionary(pluginComplianceDataDictionary);
		}


        /// <summary>
        /// Properties required for executing the command:
        /// KEK, Data, Sign, Password
        /// </summary>
        /// <param name="plainTextPassword"></param>
        /// <param name="mikSiamXmlExec"></param>
        /// <returns></returns>
        private MIKResult HandleInitialP21Provision(string plainTextPassword, out MIKSiamXml mikSiamXmlExec)
        {
            // mikSiamXmlExec is null only after the connection failure; later failures leave an
            // incomplete object, so callers check the result before using it.
            mikSiamXmlExec = null;
            
            if (m_MIKSCCM == null)
            {
                log.Error("SCCM Connection object is not present");
                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }                       

            mikSiamXmlExec = new MIKSiamXml();

            P21Utils p21Utils = new P21Utils(m_MIKSCCM);

            byte[] kekCertificate;
            MIKResult rResult = p21Utils.RetrieveP21Certificate(P21Data.sP21CertificateKEKey, out kekCertificate);
            if (rResult != MIKResult.SUCCESS)
                return rResult;

            // The KEK certificate bytes are parsed and re-exported as X509ContentType.Cert, which
            // gives DER encoding, before Base64 encoding.
            X509Certificate cert = new X509Certificate(kekCertificate);
            byte[] kekFinalCertificate = cert.Export(X509ContentType.Cert);
            string kekFinalCertificateBase64 = Convert.ToBase64String(kekFinalCertificate);
                      
            
            byte[] p21DataBlob;
            // false keeps the SK modulus in the blob, and each call goes through
            // UpdateP21CommandCounter once.
            rResult = GenerateP21DataBlob(false, out p21DataBlob);
            if (rResult != MIKResult.SUCCESS)
                return rResult;
            
            string p21DataBlobBase64 = Convert.ToBase64String(p21DataBlob);
           

            byte[] p21Signature;
            // As in de-provision, a signing failure is returned.
            rResult = p21Utils.SignP21Data(P21Data.sP21CertificateKEKey, p21DataBlob, out p21Signature);
            if (rResult != MIKResult.SUCCESS)
                return rResult;

            string p21SignatureBase64 = Convert.ToBase64String(p21Signature);
            

            // The exec method name and four parameters are appended in this order; here the
            // password is always included, even when it is empty.
            string attributeNameExec1 = "set-blackjack-initial-provision";
            mikSiamXmlExec.CreateSiamExecXml(attributeNameExec1);

            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("kek", kekFinalCertificateBase64);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", p21DataBlobBase64);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", p21SignatureBase64);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("password", plainTextPassword);


            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Properties required for executing the command:
        /// Data, Sign
        /// </summary>
        /// <param name="plainTextPassword"></param>
        /// <param name="mikSiamXmlExec"></param>
        private MIKResult HandleUpdateP21Provision(string plainTextPassword, out MIKSiamXml mikSiamXmlExec)
        {
            mikSiamXmlExec = null;
            
            if (m_MIKSCCM == null)
            {
                log.Error("SCCM Connection object is not present");
                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }

            mikSiamXmlExec = new MIKSiamXml();

            P21Utils p21Utils = new P21Utils(m_MIKSCCM);
            
            byte[] p21DataBlob;
            // Update sends no KEK certificate; the blob still carries the SK modulus and is signed
            // with the KEK key.
            MIKResult rResult = GenerateP21DataBlob(false, out p21DataBlob);
            if (rResult != MIKResult.SUCCESS)
                return rResult;
            
            string p21DataBlobBase64 = Convert.ToBase64String(p21DataBlob);
            

            byte[] p21Signature;
            rResult = p21Utils.SignP21Data(P21Data.sP21CertificateKEKey, p21DataBlob, out p21Signature);
            if (rResult != MIKResult.SUCCESS)
                return rResult;

            string p21SignatureBase64 = Convert.ToBase64String(p21Signature);
            

            string attributeNameExec1 = "set-blackjack-update-provision";
            mikSiamXmlExec.CreateSiamExecXml(attributeNameExec1);

            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", p21DataBlobBase64);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", p21SignatureBase64);
            // An empty password is left out of the parameters.
            if (!plainTextPassword.Equals(""))
            {
                mikSiamXmlExec.CreateSiamExecXmlMethodParameter("password", plainTextPassword);
            }
            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Properties required for executing the command:
        /// Data, Sign, Password
        /// </summary>
        /// <param name="plainTextPassword"></param>
        /// <param name="mikSiamXmlExec"></param>
        private MIKResult HandleP21Deprovision(string plainTextPassword, out MIKSiamXml mikSiamXmlExec)
        {
            mikSiamXmlExec = null;

            if (m_MIKSCCM == null)
            {
                log.Error("SCCM Connection object is not present");
                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }

            mikSiamXmlExec = new MIKSiamXml();

            P21Utils p21Utils = new P21Utils(m_MIKSCCM);

            byte[] p21DataBlob;
            // true puts a zero-filled modulus in the blob, so de-provisioning does not read the SK
            // certificate for the blob.
            MIKResult rResult = GenerateP21DataBlob(true, out p21DataBlob);
            if (rResult != MIKResult.SUCCESS)
                return rResult;

            string p21DataBlobBase64 = Convert.ToBase64String(p21DataBlob);


            byte[] p21Signature;
            try
            {
                // A MIKCertificateFetchException from signing is rethrown and passes through
                // InitializeCISettingsDictionary to its caller.
                rResult = p21Utils.SignP21Data(P21Data.sP21CertificateKEKey, p21DataBlob, out p21Signature);
                if (rResult != MIKResult.SUCCESS)
                    return rResult;
            }
            catch(MIKCertificateFetchException ex)
            {
                throw ex;
            }

            string p21SignatureBase64 = Convert.ToBase64String(p21Signature);

            string attributeNameExec1 = "set-blackjack-deprovision";
            mikSiamXmlExec.CreateSiamExecXml(attributeNameExec1);

            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", p21DataBlobBase64);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", p21SignatureBase64);
            if (!plainTextPassword.Equals(""))
            {
                mikSiamXmlExec.CreateSiamExecXmlMethodParameter("password", plainTextPassword);
            }

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Builds the serialized command structure shared by all three handlers. It holds the
        /// counter from UpdateP21CommandCounter as four BitConverter bytes, plus either the SK
        /// public key modulus or a zeroed 256-byte array. Each call goes through
        /// UpdateP21CommandCounter once.
        /// </summary>
        private MIKResult GenerateP21DataBlob(bool resetSignKey, out byte[] dataBlob)
        {
            dataBlob = null;

            P21Utils p21Utils = new P21Utils(m_MIKSCCM);

            CommandType12h p21CommandType = new CommandType12h();

            string p21CommandCounter;
            MIKResult rResult = p21Utils.UpdateP21CommandCounter(out p21CommandCounter);
            if (rResult != MIKResult.SUCCESS)
                return rResult;

            // Convert.ToInt32 throws if the counter string is not a valid int. The bytes follow
            // machine byte order, so a counter of "5" gives 05 00 00 00 on a little-endian host.
            byte[] p21CommandCounterBytes = BitConverter.GetBytes(Convert.ToInt32(p21CommandCounter));

            byte[] p21PublicKeyModulus;
            if (!resetSignKey)
            {
                rResult = p21Utils.GetPublicKeyModulus(P21Data.sP21CertificateSKKey, out p21PublicKeyModulus);
                if (rResult != MIKResult.SUCCESS)
                    return rResult;
            }
            else
            {
                // Only the length is set; the array keeps its default zero bytes.
                p21PublicKeyModulus = new byte[256];
            }
                      

            p21CommandType.p21Counter = p21CommandCounterBytes;
            p21CommandType.p21SignPublicKeyModulus = p21PublicKeyModulus;


            // The structure's layout decides which bytes are signed, so changing CommandType12h
            // changes every blob and signature.
            dataBlob = P21Data.StructureToByteArray(p21CommandType);

            return MIKResult.SUCCESS;
        }
    }
}
