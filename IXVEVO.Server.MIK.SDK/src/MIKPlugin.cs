using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management;
using System.Xml;
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;
using System.Reflection;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;
using System.IO;

namespace IXVEVO.Server.MIK.SDKCore
{
    public abstract partial class MIKPlugin
    {
        /// <summary>
        /// INTERNAL PROPERTIES/VARIABLES
        /// </summary>
        protected static ILogger log;

        /// <summary>
        /// This retrieves the feature type of the policy or plugin
        /// Example: HEP_POLICY, D3_POLICY, PLATFORM_RECOVERY_POLICY, etc...
        /// This property is also used as a filter to help match the correct content provider and XML with a specific plugin
        /// Therefore, the FeatureType property is referenced in both the content provider (*.dll) and plugin XML.
        /// NOTE: Both of these properties need to be kept in sync with one another.  If one is updated, the other needs to be updated as well.
        /// </summary>
        public FeatureType featureType = new FeatureType();

        /// <summary>
        /// This is the name that is appended to the front of each Configuration Item (CI) created.
        /// This will be used as the prefix for the CI name.
        /// </summary>
        public string sBaselineName;

        /// <summary>
        /// This is the prefix that prepends the name of each Configuration Item (CI) that the SDK creates.
        /// </summary>
        public string sPluginPrefixName;

        /// <summary>
        /// This retrieves the name of the plugin.
        /// Note: This is the name of the CI created in SCCM
        /// </summary>
        public string sPluginName;

        /// <summary>
        /// This retrieves the description of the plugin (Ex: Hp SureClick helps to protect users against malware)
        /// Note: This is the description of the CI created in SCCM.
        /// </summary>
        public string sPluginDescription;

        /// <summary>
        /// This retrieves the string to match the progress bar value
        /// Ex: "Securing your PC against boot attack"
        /// Every dynamic script setting will have the same progress message, so this makes sure the only one also the progress bar is updated.
        /// </summary>
        public string sProgressMessageSubString;

        /// <summary>
        /// This retrieves the current date and time.
        /// </summary>
        public DateTime sCurrentDateTime = DateTime.Now;

        /// <summary>
        /// This is the name of the discovery template script.
        /// </summary>
        public string sTemplateResourceNameDiscoveryScript;

        /// <summary>
        /// This is the name of the remediation template script.
        /// </summary>
        public string sTemplateResourceNameRemediationScript;

        /// <summary>
        /// This is the attribute name that the dynamic script uses to store and retrieve the password (Sets the password for the logged in user.)
        /// </summary>
        public string sPasswordAttributeName;

        /// <summary>
        /// This is an ordered list (Dictionary) that is used to create the Configuration Item (CI) in SCCM.
        /// </summary>
        public Dictionary<string, object> ciPropertiesDictionary = new Dictionary<string, object>();

        /// <summary>
        /// This is the list of properties that are ignored by the plugin (Ex: withPassword, withPasswordPlainText)
        /// </summary>
        public Dictionary<string, int> pluginPropertiesIgnoreList = new Dictionary<string, int>();

        /// <summary>
        /// This retrieves a list of properties specified for only the plugin (Ex: withPassword, withPasswordPlainText, unmanage)
        /// </summary>
        public Dictionary<string, int> addOnPluginPropertiesStoreList = new Dictionary<string, int>();

        /// <summary>
        /// This retrieves the discovery XML template from the embedded resources
        /// </summary>
        public string sDiscoveryXMLTemplate;

        /// <summary>
        /// This retrieves the remediation XML template from the embedded resources
        /// </summary>
        public string sRemediationXMLTemplate;

        /// <summary>
        /// This is the powershell generator that creates the required powershell script that runs in the CI.
        /// </summary>
        public PSGenerator psGenerator;

        /// <summary>
        /// Connection to the MIKSCCM parent referencing the parent connection to SCCM
        /// </summary>
        public MIKSCCM m_MIKSCCM = null;

        /// <summary>
        /// This dictionary contains the association between the property to the provider (1 to 1 relationship)
        /// </summary>
        public Dictionary<string, ProviderInfo> propertyProviderMapperDictionary = null;

        /// <summary>
        /// This dictionary contains the association between the property to the property type
        /// </summary>
        public Dictionary<string, string> propertyTypeMapperDictionary = null;

        /// <summary>
        /// This dictionary contains the Feature / Plugin type
        /// </summary>
        public static Dictionary<FeatureType, string> featureTypeNameDictionary;

        /// <summary>
        /// This dictionary reverses the key of the featureTypeNameDictionary
        /// </summary>
        public static Dictionary<string, FeatureType> featureNameTypeDictionary;

        /// <summary>
        /// This dictionary contains the provider info objects of the plugin.
        /// </summary>
        protected Dictionary<string, ProviderInfo> providerInfoDictionary = new Dictionary<string, ProviderInfo>();

        /// <summary>
        /// This dictionary contains the list of reference FMIs that pertains to the plugin/policy
        /// </summary>
        public Dictionary<string, string> providerCompleteXMLStringDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Initializes the logger and the list of ignored plugin properties
        /// </summary>
        public MIKPlugin()
        {
            // The logger is static, so every plugin instance shares it, and each construction
            // reassigns it.
            log = LogService.GetInstance();
            // These password flags are listed so plugins can skip them when building settings.
            pluginPropertiesIgnoreList.Add("withPassword", 1);
            pluginPropertiesIgnoreList.Add("withPasswordPlainText", 1);
        }

        /// <summary>
        /// Sets up the Configuration Item settings of the plugin.
        /// </summary>
        public abstract ReturnType InitializeCISettingsDictionary(Dictionary<string, object> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "");

        /// <summary>
        /// Constructor method that initializes the MIKPlugin (Handles setting up the Configuration Item for a specific feature type)
        /// </summary>
        /// <param name="mikSCCM">Parent SCCM Object</param>
        /// <param name="sBaselineName">Specific name of the baseline</param>
        public MIKPlugin(MIKSCCM mikSCCM, string sBaselineName)
            : this()
        {
            // This object must be set before RetrieveBiosPassword or the unmanage helpers are
            // used, because they pass it on.
            m_MIKSCCM = mikSCCM;
            this.sBaselineName = sBaselineName;
        }

        /// <summary>
        /// Initializes the Feature type to feature name dictionary
        /// </summary>
        private static void InitializeFeatureTypeNameDictionary()
        {
            // Each display name here must match its entry in InitializeFeatureNameTypeDictionary
            // exactly, or GetPluginType will not round-trip the name. Add throws on a duplicate
            // key.
            featureTypeNameDictionary = new Dictionary<FeatureType, string>();
            featureTypeNameDictionary.Add(FeatureType.SURE_START_POLICY, "Sure Start");
            featureTypeNameDictionary.Add(FeatureType.DEVICE_GUARD_POLICY, "Device Guard");
            featureTypeNameDictionary.Add(FeatureType.POWER_MGMT_POLICY, "Power Management");
            featureTypeNameDictionary.Add(FeatureType.CLIENT_SECURITY_POLICY, "Client Security");
            featureTypeNameDictionary.Add(FeatureType.DEVICE_ACCESS_MANAGER_POLICY, "Device Access Manager");
            featureTypeNameDictionary.Add(FeatureType.TPM_FIRMWARE_UPDATE_POLICY, "Trusted Platform Module");
            featureTypeNameDictionary.Add(FeatureType.WORK_WISE_POLICY, "Work Wise");
            featureTypeNameDictionary.Add(FeatureType.BCU_POLICY, "BIOS Configuration");
            featureTypeNameDictionary.Add(FeatureType.BIOS_PASSWORD_POLICY, "BIOS Password");
            featureTypeNameDictionary.Add(FeatureType.SURE_VIEW_POLICY, "Sure View");
            featureTypeNameDictionary.Add(FeatureType.VELOCITY_POLICY, "Velocity");
            featureTypeNameDictionary.Add(FeatureType.CONFERENCING_KEYBOARD_POLICY, "Conferencing Keyboard");
            featureTypeNameDictionary.Add(FeatureType.AUDIO_POLICY, "Audio");
            featureTypeNameDictionary.Add(FeatureType.P21_PROVISION_POLICY, "Security Provisioning");
            featureTypeNameDictionary.Add(FeatureType.HEP_POLICY, "IXVEVO Sure Run");
            featureTypeNameDictionary.Add(FeatureType.PLATFORM_RECOVERY_POLICY, "IXVEVO Sure Recover");
            featureTypeNameDictionary.Add(FeatureType.PHONE_WISE_POLICY, "PhoneWise");
            featureTypeNameDictionary.Add(FeatureType.SURE_CLICK_POLICY, "Sure Click");
            featureTypeNameDictionary.Add(FeatureType.SURE_SHIELD_POLICY, "Sure Shield");
            featureTypeNameDictionary.Add(FeatureType.IMAGE_ASSISTANT_CUSTOM_ACTION, "IXVEVO Image Assistant");
        }

        /// <summary>
        /// Initializes the feature name to feature type dictionary
        /// </summary>
        private static void InitializeFeatureNameTypeDictionary()
        {
            // This is the reverse of featureTypeNameDictionary; names are matched exactly and
            // case-sensitively.
            featureNameTypeDictionary = new Dictionary<string, FeatureType>();
            featureNameTypeDictionary.Add("Sure Start", FeatureType.SURE_START_POLICY);
            featureNameTypeDictionary.Add("Device Guard", FeatureType.DEVICE_GUARD_POLICY);
            featureNameTypeDictionary.Add("Power Management", FeatureType.POWER_MGMT_POLICY);
            featureNameTypeDictionary.Add("Client Security", FeatureType.CLIENT_SECURITY_POLICY);
            featureNameTypeDictionary.Add("Device Access Manager", FeatureType.DEVICE_ACCESS_MANAGER_POLICY);
            featureNameTypeDictionary.Add("Trusted Platform Module", FeatureType.TPM_FIRMWARE_UPDATE_POLICY);
            featureNameTypeDictionary.Add("Work Wise", FeatureType.WORK_WISE_POLICY);
            featureNameTypeDictionary.Add("BIOS Configuration", FeatureType.BCU_POLICY);
            featureNameTypeDictionary.Add("BIOS Password", FeatureType.BIOS_PASSWORD_POLICY);
            featureNameTypeDictionary.Add("Sure View", FeatureType.SURE_VIEW_POLICY);
            featureNameTypeDictionary.Add("Velocity", FeatureType.VELOCITY_POLICY);
            featureNameTypeDictionary.Add("Conferencing Keyboard", FeatureType.CONFERENCING_KEYBOARD_POLICY);
            featureNameTypeDictionary.Add("Audio", FeatureType.AUDIO_POLICY);
            featureNameTypeDictionary.Add("Security Provisioning", FeatureType.P21_PROVISION_POLICY);
            featureNameTypeDictionary.Add("IXVEVO Sure Run", FeatureType.HEP_POLICY);
            featureNameTypeDictionary.Add("IXVEVO Sure Recover", FeatureType.PLATFORM_RECOVERY_POLICY);
            featureNameTypeDictionary.Add("PhoneWise", FeatureType.PHONE_WISE_POLICY);
            featureNameTypeDictionary.Add("Sure Click", FeatureType.SURE_CLICK_POLICY);
            featureNameTypeDictionary.Add("Sure Shield", FeatureType.SURE_SHIELD_POLICY);
            featureNameTypeDictionary.Add("IXVEVO Image Assistant", FeatureType.IMAGE_ASSISTANT_CUSTOM_ACTION);
        }

        /// <summary>
        /// Gets the feature name based on the feature type
        /// </summary>
        /// <param name="featureType">Feature type</param>
        /// <returns>Feature name or Empty string if the name was not found</returns>
        public static string GetPluginName(FeatureType featureType)
        {
            // The table is built lazily on first use. The check-then-create is not locked, so
            // concurrent first calls may each build it.
            if (featureTypeNameDictionary == null)
            {
                InitializeFeatureTypeNameDictionary();
            }
            string name = string.Empty;
            if (!featureTypeNameDictionary.TryGetValue(featureType, out name))
            {
                // An unknown feature type returns an empty string, not null.
                return "";
            }
            else
            {
                return name;
            }
        }

        /// <summary>
        /// Sets the plugin name.
        /// </summary>
        /// <param name="featureType">Feature type</param>
        /// <param name="sBaselineName">Baseline name optionally passed in</param>
        public void SetPluginName(FeatureType featureType, string sBaselineName)
        {
            // This will set the plugin name to include the policy name and the current date and time to be unique.
            string baselineName = GetPolicyName(featureType, sBaselineName);
            // sBaselineName must not be null, because Equals is called on it. An empty name gets a
            // timestamp suffix so that repeated runs create distinct CI names.
            if (sBaselineName.Equals(""))
            {
                // The "o" round-trip format puts colons in the time part. They are replaced with
                // periods, so "12:30:05" becomes "12.30.05", giving a name like "Sure
                // Start-…T12.30.05…".
                string sDateAndTime = sCurrentDateTime.ToString("o");
                sDateAndTime = sDateAndTime.Replace(':', '.');
                sPluginName = baselineName + "-" + sDateAndTime;
            }
            else
            {
                // A named baseline is used as given without a timestamp, so creating the same
                // baseline twice produces the same CI name.
                sPluginName = baselineName;
                log.Info(string.Format("Configuration Item Name = {0}", sPluginName));
            }
        }

        public static FeatureType GetPluginType(string featureTypeString)
        {
            if (featureNameTypeDictionary == null)
            {
                InitializeFeatureNameTypeDictionary();
            }
            FeatureType featureType = new FeatureType();
            if (!featureNameTypeDictionary.TryGetValue(featureTypeString, out featureType))
            {
                // An unrecognised or differently-cased name maps to INVALID_POLICY instead of
                // throwing.
                featureType = FeatureType.INVALID_POLICY;
            }
            return featureType;
        }

        /// <summary>
        /// Get the Policy name based on the feature type and the baseline name
        /// </summary>
        /// <param name="featureType">Feature type enum value</param>
        /// <param name="baselineName">Optional paramater to specify a baseline name</param>
        /// <returns>Policy name result from featureTypeNameDictionary</returns>
        public static string GetPolicyName(FeatureType featureType, string baselineName)
        {
            if (featureTypeNameDictionary == null)
            {
                InitializeFeatureTypeNameDictionary();
            }
            string name = string.Empty;
            if (!featureTypeNameDictionary.TryGetValue(featureType, out name))
            {
                // An unknown feature type yields "" even when a baseline name was given.
                return "";
            }
            else
            {
                // baselineName must not be null. For example, "Finance" with SURE_START_POLICY
                // gives "Finance - Sure Start"; an empty name gives just "Sure Start".
                if (baselineName.Equals(""))
                {
                    return name;
                }
                else
                {
                    return baselineName + " - " + name;
                }
            }
        }

        /// <summary>
        /// Handles the any type of plugin initialization specific to a plugin
        /// </summary>
        public abstract void FillProviderInfo();

        /// <summary>
        /// Gets the provider info object for a specific plugin
        /// </summary>
        /// <returns>Provider info object</returns>
        public virtual Dictionary<string, ProviderInfo> GetProviderInfo()
        {
            return this.providerInfoDictionary;
        }

        /// <summary>
        /// This function loads the content of the dynamic powershell scripts into the CI properties dictionary.
        /// </summary>
        /// <param name="pluginComplianceDictionary"></param>
        /// <returns></returns>
        public ReturnType AddDataToCIPropertiesDictionary(Dictionary<string, PluginComplianceData> pluginComplianceDictionary)
        {
            foreach (var kvp in pluginComplianceDictionary)
            {
                string propertyName = kvp.Key;
                PluginComplianceData plugComplianceData = kvp.Value;

                // The method stops at the first entry missing either script. Entries processed
                // before it stay in ciPropertiesDictionary.
                if ((plugComplianceData.discoveryContent == null) || (plugComplianceData.remediationContent == null))
                {
                    return ReturnType.FAILURE;
                }

                ScriptCISetting scriptCISetting = new ScriptCISetting(propertyName, CISettingType.SCRIPT,
                    DataType.String, plugComplianceData.discoveryContent, plugComplianceData.remediationContent);

                // The setting is compliant only when the discovery script's output equals
                // propertyValue.
                CIComplianceRule ciComplianceRuleResult = new CIComplianceRule(propertyName, ExpressionOperator.IsEquals, plugComplianceData.propertyValue);

                CIProperty<ScriptCISetting> ciPropertyResult = new CIProperty<ScriptCISetting>(scriptCISetting, ciComplianceRuleResult);

                // Add throws if a property of the same name is already in ciPropertiesDictionary,
                // including one added by an earlier call.
                ciPropertiesDictionary.Add(propertyName, ciPropertyResult);
            }

            return ReturnType.SUCCESS;
        }

        /// <summary>
        /// This method auto generates the unmanaged properties and adds it to the standard properties dictionary
        /// </summary>
        /// <param name="pluginPropertiesDictionary">Standard plugin properties dictionary to use when adding the unmanaged properties</param>
        public virtual void AddUnmanageProperties(Dictionary<string, object> pluginPropertiesDictionary, MIKPlugin mikPlugin)
        {
            Dictionary<string, object> unmanagedPluginPropertiesDictionary = new Dictionary<string, object>();
            // Nothing is generated unless an Unmanage key is present; its value is passed through
            // whatever its state.
            if (pluginPropertiesDictionary.ContainsKey("Unmanage"))
            {
                unmanagedPluginPropertiesDictionary.Add("Unmanage", pluginPropertiesDictionary["Unmanage"]);
            }
            else
            {
                return;
            }

            // The unmanage helper is built from the current sPluginName, so SetPluginName should
            // run before this.
            MIKPluginUnmanage mikPluginUnmanage = new MIKPluginUnmanage(m_MIKSCCM, featureType, sPluginName);
            mikPluginUnmanage.InitializeCISettingsDictionary(unmanagedPluginPropertiesDictionary, mikPlugin);
            foreach (KeyValuePair<string, Object> childKVP in mikPluginUnmanage.ciPropertiesDictionary)
            {
                // The child's settings are merged into this plugin's dictionary; a key already
                // present throws.
                this.ciPropertiesDictionary.Add(childKVP.Key, childKVP.Value);
            }
        }

        /// <summary>
        /// This method removes the unmanaged properties from the properties dictionary
        /// </summary>
        /// <param name="pluginPropertiesDictionary">Standard plugin properties dictionary to use when removing the unmanaged properties</param>
        public void RemoveUnmanageProperties(Dictionary<string, object> pluginPropertiesDictionary)
        {
            // The helper receives the dictionary by reference and edits the caller's instance in
            // place.
            MIKPluginUnmanage mikPluginUnmanage = new MIKPluginUnmanage(m_MIKSCCM, featureType, sPluginName);
            mikPluginUnmanage.RemoveUnmanagePropertiesInPluginDictionary(ref pluginPropertiesDictionary);
        }

        /// <summary>
        /// This method determines if the unmanage property has been set to true in the plugin dictionary
        /// </summary>
        /// <param name="pluginPropertiesDictionary">Standard plugin properties dictionary to check agaisnt</param>
        /// <returns>True if set as Unmanaged, else False</returns>
        protected Boolean IsPluginUnmanaged(Dictionary<string, object> pluginPropertiesDictionary)
        {
            if (pluginPropertiesDictionary.ContainsKey("Unmanage"))
            {
                // The Unmanage value may be a BCUData object, whose propertyValue is read, or a
                // plain string. Any other type leaves the default "False".
                dynamic obj = pluginPropertiesDictionary["Unmanage"];
                string stringValue = "False";

                Type objType = obj.GetType();
                if (objType.Name.Equals("BCUData"))
                {
                    stringValue = (string)obj.propertyValue;
                }
                else

                if (objType.Name.Equals("String"))
                {
                    stringValue = obj;
                }

                // The comparison is exact and case-sensitive, so only "True" counts; "true" or
                // "TRUE" mean managed.
                if (stringValue.Equals("True"))
                {
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// This retrieves the XML string for the child CSPs (BCU Data XML, TPM XML, etc...)
        /// </summary>
        public virtual void GenerateCompleteXMLString(Dictionary<string, MIKSiamXml> providerXMLObjectDictionary)
        {
            // The dictionary is recreated if it was set to null, so repeated calls accumulate
            // entries.
            if (providerCompleteXMLStringDictionary == null)
            {
                providerCompleteXMLStringDictionary = new Dictionary<string, string>();
            }

            foreach (var kvp in providerXMLObjectDictionary)
            {
                string propertyName = kvp.Key;
                dynamic obj = kvp.Value;
                // Each value must expose GetXMLString at runtime; the call is bound dynamically,
                // so a missing method fails only when this line runs.
                string xmlString = this.FormatXMLString(obj.GetXMLString());
                // A property name seen in an earlier call throws here.
                providerCompleteXMLStringDictionary.Add(propertyName, xmlString);
            }
        }

        /// <summary>
        /// This method retrieves the BIOS Password
        /// </summary>
        protected string RetrieveBiosPassword()
        {
            string password = "";
            MIKBIOSPassword mikBIOSPassword = new MIKBIOSPassword(m_MIKSCCM);
            MIKResult retValue = mikBIOSPassword.RetrieveBiosPassword(ref password);
            // Any result other than MIK_PASS is logged and turned into an empty password, so
            // callers cannot tell failure from an empty password.
            if (retValue != MIKResult.MIK_PASS)
            {
                log.Info(string.Format("RetrieveBiosPassword retValue = {0}", retValue.ToString()));
                password = "";
            }
            return password;
        }

        /// <summary>
        /// Strips out the unwanted properties from the incoming propertyDictionary
        /// </summary>
        /// <param name="pluginPropertiesDictionary">Plugin properties dictionary to filter out any unwanted properties</param>
        /// <returns>Returns SUCCESS once the properties are packaged</returns>
        public virtual ReturnType PackagePluginProperties(Dictionary<string, object> pluginPropertiesDictionary, bool removeNonPluginProperties = true)
        {
            // The keys are copied first because removing entries while enumerating the live Keys
            // collection throws.
            foreach (string propertyName in new List<string>(pluginPropertiesDictionary.Keys))
            {
                if (addOnPluginPropertiesStoreList.ContainsKey(propertyName))
                {
                    // With removeNonPluginProperties false, add-on properties stay in the
                    // dictionary, but Unmanage entries are still stripped below.
                    if (removeNonPluginProperties)
                    {
                        pluginPropertiesDictionary.Remove(propertyName);
                    }
                    continue;
                }
            }
            // This runs for every call, so Unmanage properties never survive packaging.
            RemoveUnmanageProperties(pluginPropertiesDictionary);
            return ReturnType.SUCCESS;
        }

        /// <summary>
        /// Filters the PluginPropertiesDictionary, based on the providerInfo object
        /// </summary>
        /// <param name="providerInfo">ProviderInfo object to filter agaisnt</param>
        /// <param name="pluginPropertiesDictionary">Plugin properties to filter from</param>
        /// <returns>pluginPropertiesDictionary based on the providerInfo</returns>
        public Dictionary<string, object> GetProviderSpecificProperties(ProviderInfo providerInfo, Dictionary<string, object> pluginPropertiesDictionary)
        {
            if (this.propertyProviderMapperDictionary == null)
            {
                // With no mapper, the caller's own dictionary is returned, not a copy, so changes
                // to the result change the input.
                return pluginPropertiesDictionary;
            }
            Dictionary<string, object> providerSpecificPropertiesDictionary = new Dictionary<string, object>();

            foreach (var kvp in this.propertyProviderMapperDictionary)
            {
                string propertyName = kvp.Key;
                ProviderInfo childProviderInfo = kvp.Value;
                // Providers are matched by class name only, so two ProviderInfo objects with the
                // same sProviderClassName select the same properties.
                if (providerInfo.sProviderClassName.Equals(childProviderInfo.sProviderClassName))
                {
                    // A property mapped to the provider but absent from the input is skipped
                    // rather than added with a null value.
                    if (pluginPropertiesDictionary.ContainsKey(propertyName))
                    {
                        Object propertyValue;
                        pluginPropertiesDictionary.TryGetValue(propertyName, out propertyValue);
                        providerSpecificPropertiesDictionary.Add(propertyName, propertyValue);
                    }
                }
            }
            return providerSpecificPropertiesDictionary;
        }

        /// <summary>
        /// function used to format the xml string
        /// </summary>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        protected string FormatXMLString(string xmlString)
        {
            MemoryStream memoryStream = new MemoryStream();
            // The writer emits UTF-16 with a byte order mark, and the StreamReader below detects
            // that mark, so the text reads back correctly without naming an encoding.
            XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.Unicode);
            XmlDocument xmlDocument = new XmlDocument();

            // The output is indented and uses single quotes. For example, <a x="1"><b/></a> comes
            // back on separate indented lines as <a x='1'> and so on.
            try
            {
                // Load the XmlDocument with the XML.
                xmlDocument.LoadXml(xmlString);

                xmlTextWriter.Formatting = System.Xml.Formatting.Indented;

                // Write the XML into a formatting XmlTextWriter
                xmlDocument.WriteContentTo(xmlTextWriter);
                xmlTextWriter.Flush();
                memoryStream.Flush();

                // Have to rewind the MemoryStream in order to read its contents.
                memoryStream.Position = 0;

                // Read MemoryStream contents into a StreamReader.
                StreamReader streamReader = new StreamReader(memoryStream);

                // Extract the text from the StreamReader.
                string formattedXmlString = streamReader.ReadToEnd();

                // Replace the double quotes with single quotes.
                string finalXmlString = formattedXmlString.Replace("\"", "'");

                return finalXmlString;
            }
            catch (Exception)
            {
                return xmlString;
            }
        }
    }
}
