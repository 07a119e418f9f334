//
// RecipePlugin handles the BIOS security policy recipe       
// creation in Microsoft SCCM.
//
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.ConfigurationManagement.AdminConsole.AppManFoundation;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.ApplicationManagement.Serialization;
using Microsoft.ConfigurationManagement.ApplicationManagement.Extender;
using Microsoft.ConfigurationManagement.AdminConsole.DcmObjectModel;
using Microsoft.ConfigurationManagement.AdminConsole.DcmObjectWrapper;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.SDK.Plugins;
using IXVEVO.Server.MIK.SDKCore;


namespace IXVEVO.Server.MIK.SDK.Plugins
{
    /// <summary>
    /// Holds the state needed to turn a dictionary of plugin properties into one script
    /// configuration item setting per property. Callers set the name and type with the Set methods,
    /// then call InitializeCISettingsDictionary, and finally read the settings back through
    /// GetCIPluginDictionary.
    /// </summary>
    public class RecipePlugin
    {
        #region Protected Variables

        /// <summary>
        /// Static, so every instance shares one logger; each constructor call assigns it again from
        /// LogService.GetInstance().
        /// </summary>
        protected static ILogger log;

        #endregion

        #region Private Variables

        /// <summary>
        /// Stays null until SetConfigurationItemName runs. The IsManaged "0" branch of
        /// InitializeCISettingsDictionary also overwrites it with the folder-safe form returned by
        /// ConfirmToFolderNameConventions, and that change persists.
        /// </summary>
        private string configurationItemName;
        /// <summary>
        /// Built by SetRecipeType. If InitializeCISettingsDictionary has to add RecipeType itself,
        /// this value is what gets added, and it is later read with ToString, so SetRecipeType must
        /// be called first.
        /// </summary>
        private string recipeType;
        /// <summary>
        /// Captured once at construction, so every timestamped name that SetConfigurationItemName
        /// builds on the same instance carries the same time.
        /// </summary>
        private DateTime sCurrentDateTime;
        private MIKSCCM m_MIKSCCM;
        /// <summary>
        /// Both script contents start as null, and their setters ignore null or empty input, so
        /// once a value is set it cannot be cleared through them.
        /// </summary>
        private string sDiscoveryScriptContent;
        private string sRemediationScriptContent;
        /// <summary>
        /// Keyed by provider property name and filled only by InitializeCISettingsDictionary
        /// through Add, so a second run with the same property names throws ArgumentException.
        /// </summary>
        private Dictionary<string, object> ciSettingsDictionary;
        /// <summary>
        /// Created lazily on the first InitializeCISettingsDictionary call and then reused; it
        /// receives this instance.
        /// </summary>
        private PSGenerator psGenerator;
        /// <summary>
        /// Maps a provider class name to its formatted aggregate XML. It is filled with Add, so the
        /// same class name arriving twice throws.
        /// </summary>
        private Dictionary<string, string> providerCompleteXMLStringDictionary;
        /// <summary>
        /// Recomputed at the start of every InitializeCISettingsDictionary call from
        /// ProviderInfo["ProviderVersion"].
        /// </summary>
        private bool isSiamV2;
        #endregion

        #region Public Members

        public string BaselineName;
        public string RecipeName;
        public string RecipeID;
        public string Description;
        public string MessageSubstring;
        public string DiscoveryScriptPath;
        public string RemediationScriptPath;
        /// <summary>
        /// Key under which the password is looked up in the plugin properties dictionary.
        /// </summary>
        public string PasswordAttribute;
        public Dictionary<string, string> ProviderInfo;
        public Dictionary<string, object> RecipeProperties;
        /// <summary>
        /// Only the keys matter here (lookups use ContainsKey). Properties listed here never become
        /// CI settings.
        /// </summary>
        public Dictionary<string, int> pluginPropertiesIgnoreList;
        /// <summary>
        /// Keys that PackagePluginProperties strips out. Only the full constructor adds an entry,
        /// so after the parameterless constructor this is empty and nothing is stripped.
        /// </summary>
        public Dictionary<string, int> addOnPluginPropertiesStoreList;

        #endregion

        #region Constructor

        public RecipePlugin()
        {
            log = LogService.GetInstance();
            sCurrentDateTime = DateTime.Now;
            ciSettingsDictionary = new Dictionary<string, object>();
            sDiscoveryScriptContent = null;
            sRemediationScriptContent = null;
            PasswordAttribute = "withPassword";
            providerCompleteXMLStringDictionary = new Dictionary<string, string>();
            addOnPluginPropertiesStoreList = new Dictionary<string, int>();
            pluginPropertiesIgnoreList = new Dictionary<string, int>();
            // Both password keys are skipped so that a password never becomes a CI setting of its
            // own with the password as its compliance value.
            pluginPropertiesIgnoreList.Add("withPassword", 1);
            pluginPropertiesIgnoreList.Add("withPasswordPlainText", 1);
        }

        /// <summary>
        /// Chains to this() first so the logger and dictionaries already exist before the arguments
        /// are stored. The properties dictionary is kept by reference, not copied.
        /// </summary>
        public RecipePlugin
        (
            MIKSCCM mikSCCM
            , string ConfigurationBaselineName
            , string recipeName
            , string DiscoveryScriptPath
            , string RemediationScriptPath
            , Dictionary<string, string> ProviderInfo
            , Dictionary<string, object> pluginPropertiesDictionarys)
            : this()
        {
            m_MIKSCCM = mikSCCM;
            BaselineName = ConfigurationBaselineName;
            RecipeName = recipeName;
            this.DiscoveryScriptPath = DiscoveryScriptPath;
            this.RemediationScriptPath = RemediationScriptPath;
            this.ProviderInfo = ProviderInfo;
            RecipeProperties = pluginPropertiesDictionarys;
            // Safe only because the list was just created empty; adding the same key a second time
            // would throw.
            addOnPluginPropertiesStoreList.Add("RecipeType", 1);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Removes all the dictionary entries from pluginPropertiesDictionary that
        /// the plugin does not need to store in the CI settings
        /// </summary>
        public ReturnType PackagePluginProperties(Dictionary<string, object> pluginPropertiesDictionary, 
            bool removeNonPluginProperties = true)
        {
            // The keys are copied into a new list because removing entries while enumerating Keys
            // directly would throw InvalidOperationException.
            foreach (string key in new List<string>(pluginPropertiesDictionary.Keys))
            {
                if (addOnPluginPropertiesStoreList.ContainsKey(key) )
                {
                    // With removeNonPluginProperties false nothing is removed, and the method
                    // returns SUCCESS either way. Example: {RecipeType, X} becomes {X} when built
                    // by the full constructor.
                    if ( removeNonPluginProperties)
                    {
                        pluginPropertiesDictionary.Remove(key);
                    }
                }
            }
            return ReturnType.SUCCESS;
        }

        /// <summary>
        /// Validates the User Provided Path for Discovery and Remediation ps1 script
        /// to determine whether both scripts exist
        /// </summary>
        private ReturnType ValidateScriptPath(string discoveryScriptPath, string remediationScriptPath)
        {
            // Both files must exist. A null path or a missing file makes File.Exists false, which
            // gives FAILURE.
            if (File.Exists(discoveryScriptPath))
            {
                if (File.Exists(remediationScriptPath))
                {
                    return ReturnType.SUCCESS;
                }
                else
                {
                    return ReturnType.FAILURE;
                }
            }
            return ReturnType.FAILURE;
        }

        

        /// <summary>
        /// Set the settings type to be used in the CI
        /// </summary>
        public void SetRecipeType(string recipeName)
        {
            // For example, "Foo" becomes "RECIPE-Foo".
            recipeType = "RECIPE-" + recipeName;
        }

        /// <summary>
        /// Get the settings type used in the CI
        /// </summary>
        public string GetRecipeType()
        {
            return recipeType;
        }

        /// <summary>
        /// Set the configuration item name to be used in the CI
        /// </summary>
        public void SetConfigurationItemName(string baselineName = "", string recipeName = "")
        {
            // Equals is called on the arguments, so passing null explicitly throws; the defaults
            // are "". When both are empty the first branch runs, producing "-" followed by the
            // timestamp.
            if (baselineName.Equals(""))
            {
                string convertedDateTime = sCurrentDateTime.ToString("o");
                // The round-trip "o" format puts colons in the time part; swapping them for dots
                // keeps them out of the resulting name.
                convertedDateTime = convertedDateTime.Replace(":", ".");
                configurationItemName = recipeName + "-" + convertedDateTime;
            }
            else if (recipeName.Equals(""))
            {
                string convertedDateTime = sCurrentDateTime.ToString("o");
                convertedDateTime = convertedDateTime.Replace(":", ".");
                configurationItemName = baselineName + "-" + convertedDateTime;
            }
            else
            {
                // When both names are given, no timestamp is used, so the name depends only on the
                // inputs.
                configurationItemName = baselineName + "-" + recipeName;
            }
        }

        /// <summary>
        /// Get the configuration item name used in the CI
        /// </summary>
        public string GetConfigurationItemName()
        {
            return configurationItemName;
        }

        /// <summary>
        /// Set the OS compatible discovery script content
        /// </summary>
        public void SetDiscoveryContent(string discoveryContent)
        {
            // Null or empty input keeps whatever content was set before.
            if (!string.IsNullOrEmpty(discoveryContent))
            {
                sDiscoveryScriptContent = discoveryContent;
            }
        }

        /// <summary>
        /// Get the OS compatible discovery script content
        /// </summary>
        public string GetDiscoveryContent()
        {
            return sDiscoveryScriptContent;
        }

        /// <summary>
        /// Set the OS compatible remediation script content
        /// </summary>
        public void SetRemediationScriptContent(string remediationContent)
        {
            if (!string.IsNullOrEmpty(remediationContent))
            {
                sRemediationScriptContent = remediationContent;
            }
        }

        /// <summary>
        /// Get the OS compatible remediation script content
        /// </summary>
        public string GetRemediationScriptContent()
        {
            return sRemediationScriptContent;
        }

        /// <summary>
        /// Get the CI plugin settings
        /// </summary>
        public Dictionary<string, object> GetCIPluginDictionary()
        {
            return ciSettingsDictionary;
        }

        /// <summary>
        /// Creates the script CI settings in the CI settings dictionary attribute
        /// </summary>
        public ReturnType InitializeCISettingsDictionary(Dictionary<string, object> pluginPropertiesDictionary
            , string policyGUID = "", string policyVersion = "")
        {
            //Validate the Discovery Script Path for incorrect path
            ReturnType returnValue = ValidateScriptPath(DiscoveryScriptPath, RemediationScriptPath);
            // Returns before any other work, so neither the caller's dictionary nor the settings
            // dictionary is touched.
            if (returnValue == ReturnType.FAILURE)
            {
                return returnValue;
            }
            //Create Instance of PS Generator
            if (psGenerator == null)
            {
                psGenerator = new PSGenerator(this);
                // A result above zero from InitializePSGenerator counts as failure.
                if (psGenerator.InitializePSGenerator() > 0)
                {
                    log.Error("Unable to Initialize PS Generator");
                    return ReturnType.FAILURE;
                }
            }
            //Check for Recipe Type Setting and Set if erred
            if (!pluginPropertiesDictionary.ContainsKey("RecipeType"))
            {
                // This adds to the caller's dictionary itself, so the caller sees RecipeType
                // afterwards.
                pluginPropertiesDictionary.Add("RecipeType", recipeType);
            }
            //Retrieve BIOS Password Value
            string ciPasswordValue = "";
            // The value is cast to string, so a non-string password throws InvalidCastException. A
            // missing password stops the method before any setting is added.
            if (pluginPropertiesDictionary.ContainsKey(PasswordAttribute))
            {
                ciPasswordValue = (string)pluginPropertiesDictionary[PasswordAttribute];
            }
            else
            {
                log.Error("BIOS Password missing from plugin dictionary");
                return ReturnType.FAILURE;
            }
            //Plugin Properties Write for Discovery and Remediation
            Dictionary<string, MIKSiamXml> providerXMLObjectDictionary = new Dictionary<string, MIKSiamXml>();
            // Requires an exact string match with "2.0"; any other version string, or a missing
            // version, selects the SIAM 1.0 syntax.
            isSiamV2 = CheckSiamVersion("2.0");
            foreach (KeyValuePair<string, object> item in pluginPropertiesDictionary)
            {
                string providerName = item.Key;
                // ToString is called on each value, so a null value throws NullReferenceException.
                string providerValue = item.Value.ToString();
                if (!pluginPropertiesIgnoreList.ContainsKey(providerName))
                {
                    if (this.ProviderInfo == null)
                    {
                        log.Error("Unable to retrieve the provider information");
                        return ReturnType.FAILURE;
                    }
                    //Check if the Class is created before insertion logic:
                    MIKSiamXml siamXmlObject;
                    // Makes sure exactly one aggregate MIKSiamXml exists per provider class name,
                    // so the put operations for every property of the same class accumulate in one
                    // object that GenerateCompleteXMLString later formats.
                    foreach (KeyValuePair<string, string> y in this.ProviderInfo)
                    {
                        if (y.Key.Equals("ProviderClassName"))
                        {
                            if (!providerXMLObjectDictionary.ContainsKey(y.Value))
                            {
                                providerXMLObjectDictionary.Add(y.Value, new MIKSiamXml());
                            }
                            break;
                        }
                    }
                    // The indexer throws KeyNotFoundException when ProviderInfo has no
                    // ProviderClassName entry, because the loop above then adds nothing.
                    providerXMLObjectDictionary.TryGetValue(this.ProviderInfo["ProviderClassName"], out siamXmlObject);
                    MIKSiamXml siamXmlPasswordItem = new MIKSiamXml();
                    // The per-property get XML is passed to both generated scripts.
                    // FormatXMLString turns its double quotes into single quotes.
                    siamXmlPasswordItem.CreateSiamGetXml(providerName);
                    string passwordItemString = FormatXMLString(siamXmlPasswordItem.GetXMLString());

                    string discoveryScript = null;
                    string remediationScript = null;

                    // RecipeType gets a discovery script that just prints the stored value, so it
                    // always equals the compliance value, and a remediation script that outputs 0
                    // and exits with code 0.
                    if (providerName.Equals("RecipeType"))
                    {
                        discoveryScript = string.Format("Write-Host \"{0}\"", providerValue);
                        remediationScript = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                    }
                    else
                    {
                        object isManagedValue = "1";
                        // TryGetValue sets the out value to null when the key is absent, which
                        // overwrites the "1" above; the check below restores "1", so a missing
                        // IsManaged counts as managed.
                        pluginPropertiesDictionary.TryGetValue("IsManaged", out isManagedValue);
                        if (isManagedValue == null)
                        {
                            isManagedValue = "1";
                        }
                        //Case of SET operations
                        if (((isManagedValue != null)
                            && (isManagedValue.ToString().Equals("1")))
                            && (!providerName.Equals("IsManaged")))
                        {
                            if (!isSiamV2) //SIAM 1.0 Syntax
                            {
                                // A separate put object builds the text for this property's
                                // remediation script, while siamXmlObject also records the same
                                // put for the class-wide XML.
                                MIKSiamXml siamXmlPutWithPassword = new MIKSiamXml();
                                siamXmlPutWithPassword.CreateSiamPutXmlWithPassword(providerName,
                                     providerValue, ciPasswordValue);
                                siamXmlObject.CreateSiamPutXmlWithPassword(providerName, providerValue, ciPasswordValue);
                                string putWithPassword = FormatXMLString(siamXmlPutWithPassword.GetXMLString());
                                discoveryScript = psGenerator.GenerateDiscoveryScriptContent(passwordItemString, providerName, providerValue);
                                remediationScript = psGenerator.GenerateRemediationScriptContent(passwordItemString,
                                    putWithPassword,
                                    providerName, providerValue);
                            }
                            else //SIAM V2 Add Quotation Escape Seq
                            {
                                MIKSiamXml siamXmlPutWithPassword = new MIKSiamXml();
                                // For V2 every double quote in the value is escaped with a
                                // PowerShell backtick; for example a"b becomes a`"b. The
                                // compliance rule built later still compares against the unescaped
                                // value.
                                siamXmlPutWithPassword.CreateSiamPutXmlWithPassword(providerName,
                                     providerValue.Replace("\"", "`\""), ciPasswordValue);
                                siamXmlObject.CreateSiamPutXmlWithPassword(providerName, providerValue.Replace("\"", "`\""), ciPasswordValue);
                                // FormatXMLString turns every double quote into a single quote
                                // unless asked to keep them; for V2 the put XML must reach the
                                // remediation script with double quotes around its attribute
                                // values.
                                string putWithPassword = FormatXMLString(siamXmlPutWithPassword.GetXMLString(), true);
                                discoveryScript = psGenerator.GenerateDiscoveryScriptContent(passwordItemString,
                                    providerName, 
                                    providerValue.Replace("\"", "`\""));
                                remediationScript = psGenerator.GenerateRemediationScriptContent(passwordItemString, 
                                    putWithPassword,
                                    providerName, providerValue.Replace("\"", "`\""));
                            }
                        }
                        else if (providerName.Equals("IsManaged") && providerValue == "0")
                        {
                            // Runs only for IsManaged with value "0". The templates ismanaged.ps1
                            // and unmanage.ps1 are read from the folder that holds the discovery
                            // script, and each is filled with {0} as the client log folder and {1}
                            // as the CI name.
                            configurationItemName = psGenerator.ConfirmToFolderNameConventions(configurationItemName);
                            string clientFolder = psGenerator.GetClientLogFolder(configurationItemName);
                            string clientFolderPath = Path.GetDirectoryName(DiscoveryScriptPath);
                            // GetDirectoryName returns null for a root path. The scripts then stay
                            // null and the check after the branches returns FAILURE.
                            if (clientFolderPath != null)
                            {
                                string ismanagedp1 = clientFolderPath + @"\ismanaged.ps1";
                                string unmanagep1 = clientFolderPath + @"\unmanage.ps1";
                                if (File.Exists(ismanagedp1))
                                {
                                    discoveryScript = File.ReadAllText(ismanagedp1);
                                    // The template is used as a format string, so any literal
                                    // braces in it must be doubled, or string.Format throws
                                    // FormatException.
                                    discoveryScript = string.Format(discoveryScript, clientFolder, configurationItemName);
                                }
                                else
                                {
                                    log.Error("Unmanage script doesnot exist.");
                                    return ReturnType.FAILURE;
                                }
                                if (File.Exists(unmanagep1))
                                {
                                    remediationScript = File.ReadAllText(unmanagep1);
                                    remediationScript = string.Format(remediationScript, clientFolder, configurationItemName);
                                }
                                else
                                {
                                    log.Error("Unmanage script doesnot exist.");
                                    return ReturnType.FAILURE;
                                }
                            }
                        }
                        else //Case of GET operations
                        {
                            // This covers any property when IsManaged is not "1", and the
                            // IsManaged property itself when its value is not "0". The discovery
                            // script echoes the configured value, so such settings always report
                            // compliant and never change anything.
                            discoveryScript = string.Format("Write-Host \"{0}\"", providerValue);
                            remediationScript = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
                        }
                    }

                    // Guards the paths that leave a script unset. Settings added for earlier
                    // properties stay in ciSettingsDictionary when this returns.
                    if ((discoveryScript == null) || (remediationScript == null))
                    {
                        return ReturnType.FAILURE;
                    }

                    // Each property becomes a string-typed script setting. The compliance rule
                    // below compares the discovery output with providerValue using IsEquals.
                    ScriptCISetting providerScriptCISetting = new ScriptCISetting(providerName,
                    CISettingType.SCRIPT, DataType.String,
                    discoveryScript,
                    remediationScript);

                    CIComplianceRule providerCIComplianceRule = new CIComplianceRule(providerName,
                        ExpressionOperator.IsEquals, providerValue);

                    CIProperty<ScriptCISetting> providerCIProperty = new CIProperty<ScriptCISetting>(
                        providerScriptCISetting, providerCIComplianceRule);

                    // Add throws ArgumentException if an earlier call already stored this property
                    // name.
                    ciSettingsDictionary.Add(providerName, providerCIProperty);

                }
            }
            // Reached only when every property succeeded, so the class-wide XML is generated only
            // after a complete pass.
            GenerateCompleteXMLString(providerXMLObjectDictionary);
            return ReturnType.SUCCESS;
        }
        /// <summary>
        /// Returns whether the siam version of the MIK set is compatible with the supplied version
        /// </summary>
        private bool CheckSiamVersion(string version = "2.0")
        {
            // Dereferences ProviderInfo directly and compares ordinally, so "2" or "2.00" does not
            // match "2.0".
            if (this.ProviderInfo .ContainsKey("ProviderVersion"))
            {
                if (string.Equals(this.ProviderInfo["ProviderVersion"], version))
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// Retrieves the XML String for each of the Provider XML Object Instances passed
        /// and creates an Dictionary of providername and xmlstring for use by the plugin
        /// </summary>
        /// <param name="providerXMLObjectDictionary"></param>
        public void GenerateCompleteXMLString(Dictionary<string, MIKSiamXml> providerXMLObjectDictionary)
        {
            // The constructor already creates this dictionary, so the null branch only matters if
            // the field is later set to null.
            if (providerCompleteXMLStringDictionary == null)
            {
                providerCompleteXMLStringDictionary = new Dictionary<string, string>();
            }
            foreach (KeyValuePair<string, MIKSiamXml> item in providerXMLObjectDictionary)
            {
                string providerXMLObjectName = item.Key;
                // Declared dynamic, so GetXMLString is bound at run time rather than at compile
                // time.
                dynamic providerXMLObject = item.Value;
                string xmlString = FormatXMLString(providerXMLObject.GetXMLString());
                // Add throws if the same class name was stored by an earlier call on this
                // instance.
                providerCompleteXMLStringDictionary.Add(providerXMLObjectName, xmlString);
            }
        }

        /// <summary>
        /// Formats the System Xml to make it easier to read and treat as a script
        /// </summary>
        public string FormatXMLString(string xmlString, bool keepDoubleQuotes = false)
        {
            // Re-serializes the XML with indentation by writing it into a memory stream and
            // reading it back as text.
            MemoryStream memoryStream = new MemoryStream();
            XmlTextWriter xmlTextWritter = new XmlTextWriter(memoryStream, System.Text.Encoding.Unicode);
            XmlDocument xmlDocument = new XmlDocument();
            try
            {
                // If LoadXml throws on invalid XML, the catch returns the input unchanged, with
                // its double quotes kept whatever keepDoubleQuotes says.
                xmlDocument.LoadXml(xmlString);
                xmlTextWritter.Formatting = Formatting.Indented;
                xmlDocument.WriteContentTo(xmlTextWritter);
                xmlTextWritter.Flush();
                memoryStream.Flush();
                // The position is reset after writing; otherwise the reader would start at the end
                // and ReadToEnd would return an empty string.
                memoryStream.Position = 0;
                StreamReader sReader = new StreamReader(memoryStream);
                // Double quotes become single quotes so the XML can be put into the generated
                // PowerShell text. Code that needs double quotes keeps them, as the SIAM V2
                // branch does.
                return keepDoubleQuotes ? sReader.ReadToEnd() : sReader.ReadToEnd().Replace("\"", "'");
            }
            catch (Exception) { return xmlString; }
        }
        #endregion

    }
}
