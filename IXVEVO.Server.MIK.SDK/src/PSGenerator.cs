using System;
using System.Linq;
using IXVEVO.Server.MIK.Logger;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.IO;

using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.SDK.Plugins;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Class to generate discovery and remediation scripts
    /// </summary>
    public class PSGenerator
    {
        private static ILogger log;
        private bool bIsInstanceInitialized;
        /// <summary>
        /// This default is a PowerShell expression, not a literal path, and is pasted into the
        /// generated script as is; GetClientLogFolder relies on the "$Env:" marker to join onto it.
        /// </summary>
        private String m_sPluginLogFolder = @"$Env:ProgramData + '\IXVEVO\IXVEVO MIK\Logs'";

        //Application Member
        private MIKPlugin m_MIKPlugin;
        private RecipePlugin m_RecipePlugin;

        public PSGenerator(MIKPlugin mikPlugin)
        {
            log = LogService.GetInstance();
            this.m_MIKPlugin = mikPlugin;
            this.bIsInstanceInitialized = false;
        }

        public PSGenerator(RecipePlugin recipePlugin)
        {
            log = LogService.GetInstance();
            this.m_RecipePlugin = recipePlugin;
            this.bIsInstanceInitialized = false;
        }

        /// <summary>
        /// Must be called before any Generate method, which otherwise log an error and return null.
        /// </summary>
        public int InitializePSGenerator()
        {
            log.Info("Initializing the PSGenerator Object");

            //Retrieving PluginLogPath from the registry
            string strPluginLogFolder = WinRegistry.Read(Microsoft.Win32.RegistryHive.LocalMachine,
                                    "SOFTWARE\\IXVEVO\\MIK\\Paths",
                                    "ClientPluginLogPath");

            // A registry value replaces the default expression and is treated as a literal path
            // by GetClientLogFolder, which wraps it in single quotes.
            if (strPluginLogFolder != null)
                m_sPluginLogFolder = strPluginLogFolder;

            log.Info(String.Format("Plugin Log Folder = {0}", m_sPluginLogFolder));
            bIsInstanceInitialized = true;
            return (int)MIKResult.SUCCESS;
        }
        
        /// <summary>
        /// Generates the discovery script for the given configuration item
        /// </summary>
        /// <param name="featureType"> Type of bios setting (EDITABLE, READ_ONLY, ABSENT) being applied </param>
        /// <param name="sConfigurationItemName"> Name of the Configuration Item </param>
        /// <param name="providerInfo"> Provider Info </param>
        /// <param name="sPropertyName"> PropertyName of the Configuration Item </param>
        /// <param name="sPropertyValue"> PropertyValue of the Configuration Item </param>
        /// <param name="sXMLPayload"> XMLPayload for editable feature settings </param>
        /// <param name="pluginSpecificData"> plugin specific data to be added to ps script generation </param>
        /// <returns>DISCOVERY Script Content</returns>
        public String GeneratePSDiscoveryContent(FeatureType featureType, string sConfigurationItemName, ProviderInfo providerInfo, string sPropertyName, Object sPropertyValue, String sXMLPayload, params String[] pluginSpecificData)
        {
            // Discovery template placeholders are {0} log folder, {1} item name, {2} provider
            // namespace, {3} provider class, {4} property name, {5} property value, {6} XML
            // payload, with plugin data from {7} onward.
            log.Info(String.Format("Creating the Discovery PowerShell Script for feature \"{0}\" & application name \"{1}\"", featureType.ToString(), sConfigurationItemName));

            if (!bIsInstanceInitialized)
            {
                log.Error("Instance is not initialized");
                return null;
            }

            String sResourceName = null;

            // Only the MIKPlugin constructor sets this field; an instance built from a
            // RecipePlugin always returns null here.
            if (m_MIKPlugin == null)
            {
                log.Error("Policy undefined in MIK SDK");
                return null;
            }

            sResourceName = m_MIKPlugin.sTemplateResourceNameDiscoveryScript;

            String sPSDiscoveryScriptData = null;

            try
            {
                //Retrieving embedded resource psDiscoveryScriptTemplate.ps1
                String psDiscoveryScriptTemplate = Resource.GetEmbeddedResourceStreamData(sResourceName);
                if (psDiscoveryScriptTemplate == null)
                {
                    log.Error(String.Format("Unable to retrieve embedded resource discovery script \"{0}\"", sResourceName));
                    return null;
                }

                //confirm to folder name convention
                sConfigurationItemName = ConfirmToFolderNameConventions(sConfigurationItemName);

                String sClientLogFolder = GetClientLogFolder(sConfigurationItemName);

                //Replacing placeholders with actual data
                object[] constArgs = new object[] { sClientLogFolder , sConfigurationItemName, 
                providerInfo.sProviderNamespace, providerInfo.sProviderClassName, sPropertyName, sPropertyValue, sXMLPayload};

                int sizeArgs = constArgs.Length;
                // Plugin values are appended after the fixed arguments, so their placeholder
                // numbers start right after the last fixed index.
                if (pluginSpecificData.Length > 0)
                {
                    //Expanding the array and adding the data
                    System.Array.Resize<object>(ref constArgs, constArgs.Length + pluginSpecificData.Length);
                    for (int pluginDataCount = 0; pluginDataCount < pluginSpecificData.Length; pluginDataCount++)
                    {
                        constArgs[sizeArgs + pluginDataCount] = pluginSpecificData[pluginDataCount];
                    }
                }

                // String.Format treats braces in the template as placeholders, so literal
                // PowerShell braces must be doubled as {{ and }}, and any index past the argument
                // count throws and yields null.
                sPSDiscoveryScriptData = String.Format(psDiscoveryScriptTemplate, constArgs);
             
            }
            catch (Exception) { return null; }

            return sPSDiscoveryScriptData;
        }

        /// <summary>
        /// Generates the remediation script for the given configuration item
        /// </summary>
        /// <param name="featureType"> Type of bios setting (EDITABLE, READ_ONLY, ABSENT) being applied </param>
        /// <param name="sConfigurationItemName"> Name of the Configuration Item </param>
        /// <param name="providerInfo"> Provider Info </param>
        /// <param name="sXMLDiscoveryPayload"> Discovery XML Parse data </param>
        /// <param name="sXMLRemediationPayload"> XMLPayload for Remediation </param>
        /// <param name="sPropertyName"> PropertyName of the Configuration Item </param>
        /// <param name="sPropertyValue"> PropertyValue of the Configuration Item </param>
        /// <param name="pluginSpecificData"> plugin specific data to be added to ps script generation </param>
        /// <returns>REMEDIATION Script Content</returns>
        public String GeneratePSRemediationContent(FeatureType featureType, string sConfigurationItemName, ProviderInfo providerInfo, String sXMLDiscoveryPayload, String sXMLRemediationPayload, string sPropertyName, Object sPropertyValue, params String[] pluginSpecificData)
        {
            log.Info(String.Format("Creating the Remediation PowerShell Script for feature \"{0}\" & application name \"{1}\"", featureType.ToString(), sConfigurationItemName));

            if (!bIsInstanceInitialized)
            {
                log.Error("Instance is not initialized");
                return null;
            }

            String sResourceName = null;

            if (m_MIKPlugin == null)
            {
                log.Error("Policy undefined in MIK SDK");
                return null;
            }

            sResourceName = m_MIKPlugin.sTemplateResourceNameRemediationScript;

            String sPSRemediationScriptData = null;            

            try
            {
                //Retrieving embedded resource psRemediationScriptTemplate.ps1
                String psRemediationScriptTemplate = Resource.GetEmbeddedResourceStreamData(sResourceName);
                if (psRemediationScriptTemplate == null)
                {
                    log.Error(String.Format("Unable to retrieve embedded resource remediation script \"{0}\"", sResourceName));
                    return null;
                }

                //confirm to folder name convention
                sConfigurationItemName = ConfirmToFolderNameConventions(sConfigurationItemName);

                String sClientLogFolder = GetClientLogFolder(sConfigurationItemName);

                    //Replacing placeholders with actual data
                    object[] constArgs = new object[]{ sClientLogFolder ,sConfigurationItemName,
                        providerInfo.sProviderNamespace, providerInfo.sProviderClassName, providerInfo.sProviderMethodName,
                        sXMLDiscoveryPayload, sXMLRemediationPayload, sPropertyName,
                        sPropertyValue};

                    int sizeArgs = constArgs.Length;
                    if (pluginSpecificData.Length > 0)
                    {
                        //Expanding the array and adding the data
                        System.Array.Resize<object>(ref constArgs, constArgs.Length + pluginSpecificData.Length);
                        for (int pluginDataCount = 0; pluginDataCount < pluginSpecificData.Length; pluginDataCount++)
                        {
                            constArgs[sizeArgs + pluginDataCount] = pluginSpecificData[pluginDataCount];
                        }
                    }

                sPSRemediationScriptData = String.Format(psRemediationScriptTemplate, constArgs);
            }
            catch (Exception) { return null; }

            return sPSRemediationScriptData;
        }

        /// <summary>
        /// Recipe variant that reads its template from a file path instead of an embedded resource;
        /// its argument order matches GeneratePSDiscoveryContent.
        /// </summary>
        public String GenerateDiscoveryScriptContent(String sXMLDiscoveryPayload, string sPropertyName, string sPropertyValue, params String[] pluginSpecificData)
        {

            if (m_RecipePlugin == null)
            {
                log.Error("Recipe Policy undefined in MIK SDK");
                return null;
            }

            String sFeatureType = m_RecipePlugin.GetRecipeType();
            String sConfigurationItemName = m_RecipePlugin.GetConfigurationItemName();
                
            log.Info(String.Format("Creating the Discovery PowerShell Script for feature \"{0}\" & application name \"{1}\"", sFeatureType, sConfigurationItemName));

            // The check comes after the recipe getters are called, so those run even on an
            // uninitialized instance.
            if (!bIsInstanceInitialized)
            {
                log.Error("Instance is not initialized");
                return null;
            }

            String sPSDiscoveryScriptData = null;

            try
            {
                //Reading the recipe discovery script template
                string psDiscoveryScriptTemplate = File.ReadAllText(m_RecipePlugin.DiscoveryScriptPath);
                // File.ReadAllText throws rather than returning null, so a missing file ends in
                // the catch below.
                if (psDiscoveryScriptTemplate == null)
                {
                    log.Error(String.Format("Unable to retrieve {0} discovery script from \"{0}\"", m_RecipePlugin.RecipeName, m_RecipePlugin.DiscoveryScriptPath));
                    return null;
                }

                //confirm to folder name convention
                sConfigurationItemName = ConfirmToFolderNameConventions(sConfigurationItemName);

                String sClientLogFolder = GetClientLogFolder(sConfigurationItemName);

                //Replacing placeholders with actual data
                object[] constArgs = new object[] { sClientLogFolder , sConfigurationItemName, 
                m_RecipePlugin.ProviderInfo["ProviderNameSpace"], m_RecipePlugin.ProviderInfo["ProviderClassName"], sPropertyName, sPropertyValue, sXMLDiscoveryPayload};

                int sizeArgs = constArgs.Length;
                if (pluginSpecificData.Length > 0)
                {
                    //Expanding the array and adding the data
                    System.Array.Resize<object>(ref constArgs, constArgs.Length + pluginSpecificData.Length);
                    for (int pluginDataCount = 0; pluginDataCount < pluginSpecificData.Length; pluginDataCount++)
                    {
                        constArgs[sizeArgs + pluginDataCount] = pluginSpecificData[pluginDataCount];
                    }
                }

                sPSDiscoveryScriptData = String.Format(psDiscoveryScriptTemplate, constArgs);
             
            }
            catch (Exception ex) { log.Error(ex.Message); return null; }

            return sPSDiscoveryScriptData;
        }

        public String GenerateRemediationScriptContent( String sXMLDiscoveryPayload, String sXMLRemediationPayload, string sPropertyName, Object sPropertyValue, params String[] pluginSpecificData)
        {
            if (m_RecipePlugin == null)
            {
                log.Error("Recipe Policy undefined in MIK SDK");
                return null;
            }

            String sFeatureType = m_RecipePlugin.GetRecipeType();
            String sConfigurationItemName = m_RecipePlugin.GetConfigurationItemName();

            log.Info(String.Format("Creating the Discovery PowerShell Script for feature \"{0}\" & application name \"{1}\"", sFeatureType, sConfigurationItemName));

            if (!bIsInstanceInitialized)
            {
                log.Error("Instance is not initialized");
                return null;
            }

            String sPSRemediationScriptData = null;

            try
            {
                //Reading the recipe remediation script template
                string psRemediationScriptTemplate = File.ReadAllText(m_RecipePlugin.RemediationScriptPath);

                //confirm to folder name convention
                sConfigurationItemName = ConfirmToFolderNameConventions(sConfigurationItemName);

                String sClientLogFolder = GetClientLogFolder(sConfigurationItemName);

                //Replacing placeholders with actual data
                object[] constArgs = new object[]{ sClientLogFolder ,sConfigurationItemName,
                    m_RecipePlugin.ProviderInfo["ProviderNameSpace"], m_RecipePlugin.ProviderInfo["ProviderClassName"], m_RecipePlugin.ProviderInfo["ProviderMethod"],
                    sXMLDiscoveryPayload, sXMLRemediationPayload, sPropertyName,
                    sPropertyValue};

                if (psRemediationScriptTemplate == null)
                {
                    log.Error(String.Format("Unable to retrieve {0} discovery script from \"{0}\"", m_RecipePlugin.RecipeName, m_RecipePlugin.DiscoveryScriptPath));
                    return null;
                }

                int sizeArgs = constArgs.Length;
                if (pluginSpecificData.Length > 0)
                {
                    //Expanding the array and adding the data
                    System.Array.Resize<object>(ref constArgs, constArgs.Length + pluginSpecificData.Length);
                    for (int pluginDataCount = 0; pluginDataCount < pluginSpecificData.Length; pluginDataCount++)
                    {
                        constArgs[sizeArgs + pluginDataCount] = pluginSpecificData[pluginDataCount];
                    }
                }

                sPSRemediationScriptData = String.Format(psRemediationScriptTemplate, constArgs);

            }
            catch (Exception ex) { log.Error(ex.Message); return null; }

            return sPSRemediationScriptData;
        }

        public String ConfirmToFolderNameConventions(String sLogFolder)
        {
            // Replaces path separators, wildcard and reserved characters with "-", so "A/B:C"
            // becomes "A-B-C"; the "|" in the class also matches a literal pipe.
            return Regex.Replace(sLogFolder, @"[\\|*|/|:|?|""|<|>|||]", "-");
        }

        /// <summary>
        /// Builds a PowerShell string expression for the per-item log folder rather than a resolved
        /// path.
        /// </summary>
        public String GetClientLogFolder(string sConfigurationItemName)
        {
            string sFolderPath;
            if (m_sPluginLogFolder.Contains("$Env:"))
            {
                // With the default value this yields $Env:ProgramData + '\IXVEVO\IXVEVO
                // MIK\Logs' + '\Item', which PowerShell concatenates at run time.
                sFolderPath = m_sPluginLogFolder + " + '\\" + sConfigurationItemName + "'";
            }
            else
            {
                // A registry path is wrapped in a single quoted literal with the item name appended,
                // so "'C:\Logs" or "C:\Logs" becomes "'C:\Logs\Item'".
                sFolderPath = "'" + m_sPluginLogFolder.Trim('\'') + "\\" + sConfigurationItemName + "'";
            }
            return sFolderPath;
        }
    }
}
