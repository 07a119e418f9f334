/*
 * Builds PowerShell discovery and remediation scripts for a recipe plugin. It reads a template
 * file from the plugin's script path and fills its numbered placeholders with String.Format. An
 * instance built this way must have InitializePSGenerator called before either method, or the
 * methods log an error and return null. Both methods pass the item name through
 * ConfirmToFolderNameConventions and turn it into a log folder expression with GetClientLogFolder.
 * They then place it in a fixed value array with provider details, and plugin-specific strings
 * extend that array; any exception is logged and gives null.
 */
using System;
using System.IO;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDK.Plugins;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// The recipe members of the older SDK's PSGenerator (007 PSGenerator.cs), carried verbatim:
    /// RecipePlugin builds its scripts through them.
    /// </summary>
    public partial class PSGenerator
    {
        /// <summary>
        /// Only the RecipePlugin constructor sets this field. The MIK plugin field stays null on
        /// such instances, so the embedded-resource Generate methods return null for them, while
        /// the two methods below work.
        /// </summary>
        private RecipePlugin m_RecipePlugin;

        public PSGenerator(RecipePlugin recipePlugin)
        {
            // The logger is static and shared by every instance, so each constructor simply
            // reassigns it.
            log = LogService.GetInstance();
            this.m_RecipePlugin = recipePlugin;
            // InitializePSGenerator has to run next; it reads the log folder base and then sets
            // this flag.
            this.bIsInstanceInitialized = false;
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

                // With the default base and an item named "A/B", the name first becomes "A-B", and
                // this returns $Env:ProgramData + '\IXVEVO\IXVEVO MIK\Logs' + '\A-B' as the value
                // for {0}.
                String sClientLogFolder = GetClientLogFolder(sConfigurationItemName);

                //Replacing placeholders with actual data
                object[] constArgs = new object[] { sClientLogFolder , sConfigurationItemName, 
                m_RecipePlugin.ProviderInfo["ProviderNameSpace"], m_RecipePlugin.ProviderInfo["ProviderClassName"], sPropertyName, sPropertyValue, sXMLDiscoveryPayload};

                // Seven common values fill {0} to {6}: log folder, item name, provider namespace,
                // provider class, property name, property value and discovery payload. Plugin
                // values follow from {7}, so two extras become {7} and {8}.
                int sizeArgs = constArgs.Length;
                // An explicit null passed in place of the params array throws here, inside the
                // try, and so ends as a logged null result.
                if (pluginSpecificData.Length > 0)
                {
                    //Expanding the array and adding the data
                    System.Array.Resize<object>(ref constArgs, constArgs.Length + pluginSpecificData.Length);
                    for (int pluginDataCount = 0; pluginDataCount < pluginSpecificData.Length; pluginDataCount++)
                    {
                        constArgs[sizeArgs + pluginDataCount] = pluginSpecificData[pluginDataCount];
                    }
                }

                // A placeholder number beyond the value count, or a literal brace in the template
                // that is not doubled, makes Format throw; the catch then logs the message and
                // returns null.
                sPSDiscoveryScriptData = String.Format(psDiscoveryScriptTemplate, constArgs);
             
            }
            catch (Exception ex) { log.Error(ex.Message); return null; }

            return sPSDiscoveryScriptData;
        }

        /// <summary>
        /// Reads RemediationScriptPath and adds the provider method and remediation payload to the
        /// values; the property value may be any object, and Format renders it with ToString.
        /// </summary>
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

                // Nine common values fill {0} to {8}: log folder, item name, namespace, class,
                // provider method, discovery payload, remediation payload, property name and
                // property value. Plugin values start at {9}.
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

                // Remediation templates must follow this numbering, which differs from the
                // discovery one; for example, the property name is {7} here but {4} there.
                sPSRemediationScriptData = String.Format(psRemediationScriptTemplate, constArgs);

            }
            catch (Exception ex) { log.Error(ex.Message); return null; }

            return sPSRemediationScriptData;
        }
    }
}
