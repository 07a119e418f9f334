using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.XPath;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Security.Principal;
using IXVEVO.Server.MIK.Common;
using Microsoft.ConfigurationManagement.ManagementProvider;
using IXVEVO.Server.MIK.SDK;


namespace IXVEVO.Server.MIK.SDK.Plugins
{
    internal class P21ProvisionPlugin : MIKPlugin
    {
        // Default constructor
        public P21ProvisionPlugin() : base()
        {
            // fill the provider info for the CI
            FillProviderInfo();
        }

        // Parameterized Constructor
        public P21ProvisionPlugin(MIKSCCM mikSCCM, string sBaselineName = "") : base(mikSCCM, sBaselineName)
        {
            // Set the Plugin name
            featureType = FeatureType.P21_PROVISION_POLICY;
            // The baseline name passed in is part of the plugin name.
            SetPluginName(featureType, sBaselineName);

            // Set the plugin description
            sPluginDescription = "MIK P21 Provision Policy";
            sProgressMessageSubString = "P21 Provision Policy";

            // Set the Discovery and Remediation Scripts
            sTemplateResourceNameDiscoveryScript = string.Format("{0}.Scripts.Templates.P21Provision-Discovery.ps1", typeof(MIKPlugin).Namespace);
            sTemplateResourceNameRemediationScript = string.Format("{0}.Scripts.Templates.P21Provision-Remediation.ps1", typeof(MIKPlugin).Namespace);

            // fill the provider info for the CI
            FillProviderInfo();

            // Set the password attribute name
            sPasswordAttributeName = "withPasswordPlainText";

            // Add the Plugin specific info to add on attributes dictionary
            addOnPluginPropertiesStoreList.Add("FeatureType", 1);
            // These keys are stored as add-on attributes alongside the settings.
            // "P21MethodInvoker" is the key under which the command item is reported.
            addOnPluginPropertiesStoreList.Add("PolicyGUID", 1);
            addOnPluginPropertiesStoreList.Add("PolicyVersion", 1);
            addOnPluginPropertiesStoreList.Add("P21MethodInvoker", 1); // Manage or Unmanage
        }

        /// <summary>
        /// Registers the single provider entry that InitializeCISettingsDictionary takes as its
        /// first dictionary value. The catch also absorbs the ArgumentException from a second Add
        /// of the same key, for example when both constructors' paths run it.
        /// </summary>
        public override void FillProviderInfo()
        
{            try
            {
             // Set ProviderInfo class with appropriate values
                providerInfoDictionary.Add("SW_HPHEPCore", new ProviderInfo("root\\IXVEVO\\InstrumentedServices\\v1", "SW_HPHEPCore", "exec"));
            }
            catch (Exception ex)
            {
                // The exception is only logged, so construction continues even if the provider
                // entry could not be added.
                MIKPlugin.log.Error("Exception occurred", ex);
            }
        }

        // Function to convert the XML string containing data into a Plugin property store
        public override IXVEVO.Server.MIK.Common.ReturnType InitializeCISettingsDictionary(Dictionary<string, dynamic> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
        {
            // Initialize the PS Generator
            if (psGenerator == null)
            {
                psGenerator = new PSGenerator(this);

                if (psGenerator.InitializePSGenerator() > 0)
                {
                    MIKPlugin.log.Error("Unable to Initialize PS Generator");
                    return IXVEVO.Server.MIK.Common.ReturnType.FAILURE;
                }
            }

            // Add the Feature type into the plugin properites store
            if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
            {
                // The FeatureType entry is added only when absent, so a caller-supplied value is
                // kept.
                pluginPropertiesDictionary.Add("FeatureType", MIKPlugin.GetPluginName(featureType));
            }

            // Is plugin running in unmanage mode
            Boolean isPluginUnmanaged = IsPluginUnmanaged(pluginPropertiesDictionary);

            // generate the policy GUID only if not already present
            if (policyGUID == "")
            {
                policyGUID = Guid.NewGuid().ToString();
            }

            // initialize and increment the policy version
            if (policyVersion == "")
            {
                policyVersion = "1";
            }
            else
            {
                // int.Parse throws on a non-numeric version string and overflows at int.MaxValue.
                // For example, "3" becomes "4".
                int iPolicyVersion = int.Parse(policyVersion);
                iPolicyVersion++;

                policyVersion = iPolicyVersion.ToString();
            }

            // set the policy GUID and version in the plugin properties store
            if (!pluginPropertiesDictionary.ContainsKey("PolicyGUID"))
            {
                // An existing PolicyGUID in the dictionary wins over the parameter, so a stored
                // policy keeps its identity.
                pluginPropertiesDictionary.Add("PolicyGUID", policyGUID);
            }
            if (!pluginPropertiesDictionary.ContainsKey("PolicyVersion"))
            {
                pluginPropertiesDictionary.Add("PolicyVersion", policyVersion);
            }
            else
            {
                // update the policy version to the incremented version
                pluginPropertiesDictionary["PolicyVersion"] = policyVersion;
            }


            // This will be required to calculate the compliance for password items
            string sPasswordValue = "";
            // The password must be present under the key "withPasswordPlainText", even if it is
            // empty. Its absence fails the whole build before any item is processed.
            if (pluginPropertiesDictionary.ContainsKey(sPasswordAttributeName))
            {
                sPasswordValue = pluginPropertiesDictionary[sPasswordAttributeName];
            }
            else
            {
                MIKPlugin.log.Error("BIOS Password missing from plugin dictionary");
                return IXVEVO.Server.MIK.Common.ReturnType.FAILURE;
            }

            Dictionary<string, PluginComplianceData> ciPropertiesDictionary = new Dictionary<string, PluginComplianceData>();

            // Iterate through every element in the dictionary and call the appropriate function
            foreach (KeyValuePair<string, dynamic> item in pluginPropertiesDictionary)
            {
                string key = item.Key;
                dynamic value = item.Value;
                string pluginEnabled = false.ToString(); ;

                // should this attribute be saved in the CI
                if (pluginPropertiesIgnoreList.ContainsKey(key))
                {
                    continue;
                }

                ProviderInfo providerInfo = null;
                // Only the first provider entry is used. With FillProviderInfo adding exactly one,
                // that is the SW_HPHEPCore entry.
                foreach (KeyValuePair<string, ProviderInfo> pair in providerInfoDictionary)
                {
                    providerInfo = pair.Value;
                    break;
                }


                // This is reached only when providerInfoDictionary is empty, and it fails the
                // whole settings build.
                if (providerInfo == null)
                {
                    MIKPlugin.log.Error("Unable to retrieve the provider information");
                    return IXVEVO.Server.MIK.Common.ReturnType.FAILURE;
                }

                // Placeholder for the discovery script passed to the remediation generator
                string nonComplianceWMIDiscoveryScript = "";

                // Placeholder for Raw WMI XML
                string rawWMIXML = "";

                // Handle the Plugin Enabled node
                if ((key.Equals("FeatureType") || key.Equals("Unmanage")) || isPluginUnmanaged == true)
                {
                    string nonComplianceWMIDiscoveryScriptCompliance = string.Format("Write-Host \"{0}\"", value);
                    string complianceWMIDiscoveryScript = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";

                    // This is reported only for compliance
                    ciPropertiesDictionary.Add(key, new PluginComplianceData(
                        key,
                        value,
                        nonComplianceWMIDiscoveryScriptCompliance,
                        complianceWMIDiscoveryScript));

                }                                                                                           // End of if condition checking if key is the plugin enabled node
                else if (key.Equals("P21CommandType"))
                {
                    string nonComplianceWMIDiscoveryScriptCompliance = string.Format("Write-Host \"{0}\"", value);
                    string complianceWMIDiscoveryScript = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";

                    // Report the requested command type
                    ciPropertiesDictionary.Add(key, new PluginComplianceData(
                        key,
                        value,
                        nonComplianceWMIDiscoveryScriptCompliance,
                        complianceWMIDiscoveryScript));

                    // The value must be of the P21Commands type by name. Anything else fails the
                    // whole build instead of skipping the item.
                    Type valueType = value.GetType();
                    if (valueType.Name.Equals("P21Commands") == false)
                    {
                        MIKPlugin.log.Error("Invalid command");
                        return IXVEVO.Server.MIK.Common.ReturnType.FAILURE;
                    }

                    P21Commands command = (P21Commands)value;
                    MIKSiamXml mikSiamXmlExec;

                    // invoke WMI to set P21 provision
                    switch (command)
                    {
                        case P21Commands.INITIAL_PROVISION:
                            if (HandleInitialP21Provision(sPasswordValue, out mikSiamXmlExec) != MIKResult.SUCCESS)
                            {
                                return IXVEVO.Server.MIK.Common.ReturnType.FAILURE;
                            }
                            // The command item is reported a second time under "P21MethodInvoker"
                            // with a readable label. Because Dictionary.Add throws on duplicates,
                            // the properties dictionary must not also contain a P21MethodInvoker
                            // key that reaches the final else branch.
                            key = "P21MethodInvoker";
                            value = "Initial Provision";
                            rawWMIXML = FormatXMLString(mikSiamXmlExec.GetXMLString());
                            break;

                        case P21Commands.UPDATE_PROVISION:
                            if (HandleUpdateP21Provision(sPasswordValue, out mikSiamXmlExec) != MIKResult.SUCCESS)
                            {
                                return IXVEVO.Server.MIK.Common.ReturnType.FAILURE;
                            }
                            key = "P21MethodInvoker";
                            value = "Update Provision";
                            rawWMIXML = FormatXMLString(mikSiamXmlExec.GetXMLString());
                            break;

                        case P21Commands.DE_PROVISION:
                            try
                            {
                                if (HandleP21Deprovision(sPasswordValue, out mikSiamXmlExec) != MIKResult.SUCCESS)
                                {
                                    return IXVEVO.Server.MIK.Common.ReturnType.FAILURE;
                                }
                            }
                            catch(MIKCertificateFetchException ex)
                            {
                                throw ex;
                            }
                            key = "P21MethodInvoker";
                            value = "De-Provision";
                            rawWMIXML = FormatXMLString(mikSiamXmlExec.GetXMLString());
                            break;

                        default:
                            // Unknown command values skip the remediation entry for this item, but
                            // the P21CommandType report added above stays.
                            continue;
                    }

                    MIKSiamXml mikSiamXmlGet = new MIKSiamXml();
                    // The discovery side queries the "Provisioned" state, and its XML is passed to
                    // the remediation generator alongside the exec XML.
                    mikSiamXmlGet.CreateSiamGetXml("Provisioned");
                    nonComplianceWMIDiscoveryScript = FormatXMLString(mikSiamXmlGet.GetXMLString());
                    
                    // The compliance result for this item is always reported as Non-Compliant, so
                    // the remediation script is what drives the change on the device.
                    nonComplianceWMIDiscoveryScriptCompliance = string.Format("Write-Host \"Non-Compliant\"");

                    // generate the remediation script
                    complianceWMIDiscoveryScript = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, providerInfo, nonComplianceWMIDiscoveryScript, rawWMIXML, key, value, pluginEnabled, policyGUID, policyVersion);

                    // Add the wmi execution info into CIInfoDictionary
                    ciPropertiesDictionary.Add(key, new PluginComplianceData(
                        key,
                        value,
                        nonComplianceWMIDiscoveryScriptCompliance,
                        complianceWMIDiscoveryScript));
                }          // End of else if part of if condition checking if key is for P21CommandType in question
                else
                {
                    // An empty value is shown as the text NULL, so the Write-Host line never
                    // prints an empty string.
                    if (value.Equals(""))
                    {
                        value = "NULL";
                    }

                    string nonComplianceWMIDiscoveryScriptCompliance = string.Format("Write-Host \"{0}\"", value);

                    // const maxResultPropertyLength = 2200
                    string complianceWMIDiscoveryScript = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";

                    // Add the wmi execution info into CIInfoDictionary
                    ciPropertiesDictionary.Add(key, new PluginComplianceData(
                        key,
                        value,
                        nonComplianceWMIDiscoveryScriptCompliance,
                        complianceWMIDiscoveryScript));
                }              // End of else part of if condition checking if key is for P21CommandType
            }
            // All collected entries are handed over in one call. Any earlier failure returns
            // before anything is added.
            return this.AddDataToCIPropertiesDictionary(ciPropertiesDictionary);
        }

        // Function to set the P21 provision
        private MIKResult HandleInitialP21Provision(string plainTextPassword, out MIKSiamXml mikSiamXmlExec)
        {
            // The out parameter is assigned null before the connection check, so callers must not
            // read it unless SUCCESS is returned.
            mikSiamXmlExec = null;

            if (m_MIKSCCM == null)
            {
                MIKPlugin.log.Error("SCCM Connection object is not present");

                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }

            // allocate memory for this object only we are done with error checking
            mikSiamXmlExec = new MIKSiamXml();

            P21Utils p21Util = new P21Utils(m_MIKSCCM);


            // Retrieve the P21 KEK certificate and export it in X509 certificate format
            byte[] certificateKEKBlob;
            MIKResult result = p21Util.RetrieveP21Certificate(P21Data.sP21CertificateKEKey, out certificateKEKBlob);
            if (result != MIKResult.SUCCESS)
            {
                return result;
            }

            // The certificate is re-exported as DER (X509ContentType.Cert), so only the public
            // certificate is sent as "kek", with no private key material.
            string p21KEKCertificateBase64 = Convert.ToBase64String(new X509Certificate(certificateKEKBlob).Export(X509ContentType.Cert));

            byte[] p21DataBlob;
            result = GenerateP21DataBlob(false, out p21DataBlob);
            if (result != MIKResult.SUCCESS)
            {
                return result;
            }


            string p21DataBase64 = Convert.ToBase64String(p21DataBlob);

            // Sign the data
            byte[] p21SignatureBlob;
            result = p21Util.SignP21Data(P21Data.sP21CertificateKEKey, p21DataBlob, out p21SignatureBlob);
            if (result != MIKResult.SUCCESS)
            {
                return result;
            }

            string p21SignatureBase64 = Convert.ToBase64String(p21SignatureBlob);


            // p21provisioninitial
            string methodToExcecute = "set-blackjack-initial-provision";

            // create siam full xml string buffer
            mikSiamXmlExec.CreateSiamExecXml(methodToExcecute);
            // The parameters are appended in this order: kek, data, sign and then password.
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("kek", p21KEKCertificateBase64);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", p21DataBase64);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", p21SignatureBase64);
            // The initial provision always adds the password, even when it is empty. The update
            // and deprovision paths instead omit it when it is empty.
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("password", plainTextPassword);

            return MIKResult.SUCCESS;
        }


        // Function to update the P21 provision
        private MIKResult HandleUpdateP21Provision(string plainTextPassword, out MIKSiamXml mikSiamXmlExec)
        {
            mikSiamXmlExec = null;

            if (m_MIKSCCM == null)
            {
                MIKPlugin.log.Error("SCCM Connection object is not present");

                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }

            // allocate memory for this object only we are done with error checking
            mikSiamXmlExec = new MIKSiamXml();

            // This path sends no "kek" parameter and only sends a new signed data block.
            P21Utils p21Util = new P21Utils(m_MIKSCCM);


            byte[] p21DataBlob;
            MIKResult result = GenerateP21DataBlob(false, out p21DataBlob);
            if (result != MIKResult.SUCCESS)
            {
                return result;
            }

            string p21DataBase64 = Convert.ToBase64String(p21DataBlob);

            // Sign the data
            byte[] p21SignatureBlob;
            result = p21Util.SignP21Data(P21Data.sP21CertificateKEKey, p21DataBlob, out p21SignatureBlob);
            if (result != MIKResult.SUCCESS)
            {
                return result;
            }

            string p21SignatureBase64 = Convert.ToBase64String(p21SignatureBlob);


            // p21provisionupdate
            string methodToExcecute = "set-blackjack-update-provision";

            // create siam full xml string buffer
            mikSiamXmlExec.CreateSiamExecXml(methodToExcecute);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", p21DataBase64);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", p21SignatureBase64);

            // As in deprovision, an empty password leaves the password parameter out of the method
            // XML.
            if (plainTextPassword.Equals("") == false)
            {
                mikSiamXmlExec.CreateSiamExecXmlMethodParameter("password", plainTextPassword);
            }

            return MIKResult.SUCCESS;
        }



        // Function to remove the P21 provision
        private MIKResult HandleP21Deprovision(string plainTextPassword, out MIKSiamXml mikSiamXmlExec)
        {
            // The out parameter is set to null first, so every early return still leaves it
            // assigned, as C# requires.
            mikSiamXmlExec = null;

            if (m_MIKSCCM == null)
            {
                MIKPlugin.log.Error("SCCM Connection object is not present");

                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }

            // allocate memory for this object only we are done with error checking
            mikSiamXmlExec = new MIKSiamXml();

            P21Utils p21Util = new P21Utils(m_MIKSCCM);

            byte[] p21DataBlob;
            // True here selects the reset path in GenerateP21DataBlob instead of reading the
            // signing-key modulus.
            MIKResult result = GenerateP21DataBlob(true, out p21DataBlob);
            if (result != MIKResult.SUCCESS)
            {
                return result;
            }

            string p21DataBase64 = Convert.ToBase64String(p21DataBlob);

            // Sign the data
            byte[] p21SignatureBlob;
            try
            {
                // As in the initial and update paths, this path checks the result of SignP21Data
                // and returns early on failure.
                result = p21Util.SignP21Data(P21Data.sP21CertificateKEKey, p21DataBlob, out p21SignatureBlob);
                if (result != MIKResult.SUCCESS)
                {
                    return result;
                }
            }
            catch(MIKCertificateFetchException ex)
            {
                throw ex;
            }

            string p21SignatureBase64 = Convert.ToBase64String(p21SignatureBlob);


            // p21deprovision
            string methodToExcecute = "set-blackjack-deprovision";

            // create siam full xml string buffer
            mikSiamXmlExec.CreateSiamExecXml(methodToExcecute);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("data", p21DataBase64);
            mikSiamXmlExec.CreateSiamExecXmlMethodParameter("sign", p21SignatureBase64);

            // The password parameter is added only when a non-empty value is supplied. An empty
            // string means the XML carries no password node.
            if (plainTextPassword.Equals("") == false)
            {
                mikSiamXmlExec.CreateSiamExecXmlMethodParameter("password", plainTextPassword);
            }

            return MIKResult.SUCCESS;
        }

        // private helper methods
        private MIKResult GenerateP21DataBlob(bool resetSignKey, out byte[] dataBlob)
        {
            dataBlob = null;

            P21Utils p21Util = new P21Utils(m_MIKSCCM);

            // Create the P21 data blob that needs to be signed
            CommandType12h p21DataStructure = new CommandType12h();

            // Get BIOS counter
            string bios_counter;
            // Each call goes through UpdateP21CommandCounter, so every blob built here, whether
            // for initial, update or deprovision, takes its counter from that call and not from a
            // value held by this class.
            MIKResult result = p21Util.UpdateP21CommandCounter(out bios_counter);
            if (result != MIKResult.SUCCESS)
            {
                return result;
            }


            //Byte array for counter
            byte[] byteArrayBiosCounter = System.BitConverter.GetBytes(Convert.ToInt32(bios_counter));

            byte[] byteArraySignPublicKeyModulus;

            // Public key modulus to sign
            if (resetSignKey == false)
            {
                result = p21Util.GetPublicKeyModulus(P21Data.sP21CertificateSKKey, out byteArraySignPublicKeyModulus);
                if (result != MIKResult.SUCCESS)
                {
                    return result;
                }
            }
            else
            {
                // reset all zeros
                byteArraySignPublicKeyModulus = new byte[256];
            }

            // Assign to P21 data block
            p21DataStructure.p21Counter = byteArrayBiosCounter;
            p21DataStructure.p21SignPublicKeyModulus = byteArraySignPublicKeyModulus;

            // Dump the P21 blob to be signed
            dataBlob = P21Data.StructureToByteArray(p21DataStructure);

            // all good
            return MIKResult.SUCCESS;
        }
    }
}
