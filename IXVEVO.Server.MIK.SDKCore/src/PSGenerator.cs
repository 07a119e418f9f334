/*
 * Turns embedded PowerShell script templates into client-ready discovery and remediation scripts
 * by filling their numbered placeholders through string.Format. Each Generate method follows the
 * same path: it returns null until InitializePSGenerator has run or while no plugin is set, loads
 * the template text via Resource, sanitizes the configuration item name, and derives a PowerShell
 * log-folder expression from it. It then places a fixed set of arguments first and any
 * plugin-specific strings after them. The log-folder base is instance state that starts as a $Env:
 * expression and may be replaced from the registry during initialization. Every failure inside a
 * method's try block ends in a null return, so callers must treat null as no script.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using IXVEVO.Server.MIK.Common;
using System.Text.RegularExpressions;
using System.Linq;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// Generator creates the powershell scripts uzing the input templates.
    /// </summary>
    public partial class PSGenerator
    {
        /// <summary>
        /// Static, so all instances share one logger; each constructor reassigns it from
        /// LogService.GetInstance().
        /// </summary>
        private static IXVEVO.Server.MIK.Logger.ILogger log = null;  

        MIKPlugin m_MIKPlugin = null;
        /// <summary>
        /// Not a file path but a PowerShell expression: $Env:ProgramData followed by a
        /// single-quoted suffix. GetClientLogFolder recognizes this form by the "$Env:" marker and
        /// extends it with + '...'.
        /// </summary>
        private string m_sPluginLogFolder = "$Env:ProgramData + '\\IXVEVO\\IXVEVO MIK\\Logs'";

        /// <summary>
        /// Every Generate method checks this and returns null while it is false; only
        /// InitializePSGenerator sets it, so that call must come after construction and before any
        /// generation.
        /// </summary>
        private bool bIsInstanceInitialized = false;

        /// <summary>
        /// holds the MIK plugin
        /// </summary>
        /// <param name="mikPlugin">MIK plugin</param>
        public PSGenerator(MIKPlugin mikPlugin)
        {
            log = IXVEVO.Server.MIK.Logger.LogService.GetInstance();

            m_MIKPlugin = mikPlugin;
            bIsInstanceInitialized = false;
        }

        /// <summary>
        /// Initializes the PSGenerator
        /// </summary>
        /// <returns>0 - Sucess; others fail</returns>
        public int InitializePSGenerator()
        {
            log.Info("Initializing the PSGenerator Object", "InitializePSGenerator", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 37);
            
            // When present, the registry value replaces the default base entirely; when it is
            // absent (null) the $Env: default stays. A value without "$Env:" is later treated as a
            // plain path by GetClientLogFolder.
            string sValue = WinRegistry.Read(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\IXVEVO\MIK\Paths", "ClientPluginLogPath");
            if (sValue != null)
            {
                this.m_sPluginLogFolder = sValue;
            }

            log.Info(string.Format("Plugin Log Folder = {0}", this.m_sPluginLogFolder), "InitializePSGenerator", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 47);

            bIsInstanceInitialized = true;
            // No failure path exists here, so the result is always 0.
            return 0;
        }


        /// <summary>
        /// This function create powershell discovery script based on the feature(bios, sureadmin, tpm) to be run on the client 
        /// from the template and the inputs given
        /// </summary>
        /// <param name="featureType">Feature Type</param>
        /// <param name="configurationItemName">Application Name</param>
        /// <param name="providerInfo">Provider Namespace+Class+Name</param>
        /// <param name="propertyName">Name of the Property</param>
        /// <param name="propertyValue">Value of the Property</param>
        /// <param name="pluginSpecificData">Plugin Specific data</param>
        /// <returns>"PowershellContent for discovery"</returns>
        public string GeneratePSDiscoveryContent(FeatureType featureType, string sConfigurationItemName, ProviderInfo providerInfo, string sPropertyName, Object sPropertyValue, string sXMLPayload, params string[] pluginSpecificData)
        {
            log.Info(string.Format("Creating the Discovery PowerShell Script for feature \"{0}\" & application name \"{1}\"", featureType.ToString(), sConfigurationItemName), "GeneratePSDiscoveryContent", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 56);
            // Returns null rather than throwing; callers cannot tell this case from a missing
            // template or a formatting error except through the log.
            if (!bIsInstanceInitialized)
            {
                log.Error("Instance is not initialized", "GeneratePSDiscoveryContent", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 60);
                return null;
            }

            string sTemplateResourceName = null;

            // The plugin supplies the template resource name below, so without it there is nothing
            // to load.
            if (m_MIKPlugin == null)
            {
                log.Error("Policy undefined in MIK SDK", "GeneratePSDiscoveryContent", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 67);
                return null;
            }

            sTemplateResourceName = m_MIKPlugin.sTemplateResourceNameDiscoveryScript;

            string psContent = null;
            try
            {
                // Looks the name up among the manifest resources of the calling assembly; an
                // unknown name raises an exception inside Resource, which the catch below turns
                // into null.
                string templateScript = Resource.GetEmbeddedResourceStreamData(sTemplateResourceName);

                if (templateScript == null)
                {
                    log.Error(string.Format("Unable to retrieve embedded resource discovery script \"{0}\"", sTemplateResourceName), "GeneratePSDiscoveryContent", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 77);
                    return null;
                }

                // The sanitized name is used both for the log folder and as placeholder {1}, so
                // the script sees the same name the folder was built from; a null name throws in
                // Regex.Replace and ends in null.
                sConfigurationItemName = ConfirmToFolderNameConventions(sConfigurationItemName);
                string sLogFolder = GetClientLogFolder(sConfigurationItemName);

                // for the common properties
                object[] objRowValues = new object[] { sLogFolder, sConfigurationItemName, providerInfo.sProviderNamespace, providerInfo.sProviderClassName, sPropertyName, sPropertyValue, sXMLPayload };
                // Marks where plugin data starts; the common values above fill {0} log folder, {1}
                // item name, {2} provider namespace, {3} provider class, {4} property name, {5}
                // property value, {6} XML payload, so plugin data begins at {7}.
                int nResizedArraySize = objRowValues.Length;

                // Here for custom parameters
                if (pluginSpecificData.Length != 0)
                {
                    // Plugin strings keep their order after the common values: with two plugin
                    // strings, pluginSpecificData[0] fills {7} and [1] fills {8}.
                    Array.Resize<object>(ref objRowValues, objRowValues.Length + pluginSpecificData.Length);
                    for (int i = 0; i < pluginSpecificData.Length; i++)
                    {
                        objRowValues[nResizedArraySize + i] = pluginSpecificData[i];
                    }
                }

                // Because string.Format does the substitution, every literal brace in the
                // PowerShell template must be doubled ({{ or }}), and a placeholder index beyond
                // the argument count raises FormatException, which the catch turns into null.
                psContent = string.Format(templateScript, objRowValues);
            }
            catch (Exception exception)
            {
                // Unlike the remediation methods, this catch writes nothing to the log.
                return null;
            }

            return psContent;
        }



        /// <summary>
        /// This function create powershell discovery script based on the feature(bios, sureadmin, tpm) to be run on the client 
        /// from the template and the inputs given
        /// </summary>
        /// <param name="featureType">Feature Type</param>
        /// <param name="configurationItemName">Application Name</param>
        /// <param name="providerInfo">Provider Namespace+Class+Name</param>
        /// <param name="propertyName">Name of the Property</param>
        /// <param name="propertyValue">Value of the Property</param>
        /// <param name="pluginSpecificData">Plugin Specific data</param>
        /// <returns>"PowershellContent for discovery"</returns>
        public string GeneratePSDiscoveryContentSansPayload(FeatureType featureType, string sConfigurationItemName, ProviderInfo providerInfo, string sPropertyName, Object sPropertyValue, string sTemplateResourceName, params string[] pluginSpecificData)
        {
            log.Info(string.Format("Creating the Discovery PowerShell Script for feature \"{0}\" & application name \"{1}\"", featureType.ToString(), sConfigurationItemName), "GeneratePSDiscoveryContentSansPayload", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 110);
            if (!bIsInstanceInitialized)
            {
                log.Error("Instance is not initialized", "GeneratePSDiscoveryContentSansPayload", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 115);
                return null;
            }

            if (m_MIKPlugin == null)
            {
                log.Error("Policy undefined in MIK SDK", "GeneratePSDiscoveryContentSansPayload", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 123);
                return null;
            }


            string psContent = null;
            try
            {
                // The template name comes from the caller here, not from the plugin, although a
                // null plugin still stops generation above.
                string templateScript = Resource.GetEmbeddedResourceStreamData(sTemplateResourceName);

                if (templateScript == null)
                {
                    log.Error(string.Format("Unable to retrieve embedded resource discovery script \"{0}\"", sTemplateResourceName), "GeneratePSDiscoveryContentSansPayload", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 135);
                    return null;
                }

                sConfigurationItemName = ConfirmToFolderNameConventions(sConfigurationItemName);
                string sLogFolder = GetClientLogFolder(sConfigurationItemName);

                // for the common properties
                object[] objRowValues = new object[] { sLogFolder, sConfigurationItemName, providerInfo.sProviderNamespace, providerInfo.sProviderClassName, sPropertyName, sPropertyValue };
                // Same layout as the payload variant minus the XML payload: {0} to {5} are common,
                // so plugin data starts at {6}.
                int nResizedArraySize = objRowValues.Length;

                // Here for custom parameters
                if (pluginSpecificData.Length != 0)
                {
                    Array.Resize<object>(ref objRowValues, objRowValues.Length + pluginSpecificData.Length);
                    for (int i = 0; i < pluginSpecificData.Length; i++)
                    {
                        objRowValues[nResizedArraySize + i] = pluginSpecificData[i];
                    }
                }

                psContent = string.Format(templateScript, objRowValues);
            }
            catch (Exception exception)
            {
                // Also returns null without logging the exception.
                return null;
            }

            return psContent;
        }
        /// <summary>
        /// This function create powershell remediation script based on the feature(bios, sureadmin, tpm) to be run on the client 
        /// from the template and the inputs given
        /// </summary>
        /// <param name="featureType">Feature Type</param>
        /// <param name="configurationItemName">Application Name</param>
        /// <param name="providerInfo">Provider Namespace+Class+Name</param>
        /// <param name="discoveryPayload">Compliant payload</param>
        /// <param name="remediationPayload">Remediate payload</param>
        /// <param name="beampsRemediationPayload">Remediate compliant payload of BEAM</param>
        /// <param name="propertyName">Name of the Property</param>
        /// <param name="propertyValue">Value of the Property</param>
        /// <param name="pluginSpecificData">Plugin Specific data</param>
        /// <returns>"PowershellContent for remeadiation"</returns>
        public string GenerateBEAMPSRemediationContent(FeatureType featureType, string sConfigurationItemName, ProviderInfo providerInfo, string sXMLDiscoveryPayload, string sXMLRemediationPayload, string sXMLRemediationBEAMPayload, string sPropertyName, Object sPropertyValue, params string[] pluginSpecificData)
        {
            log.Info(string.Format("Creating the Remediation PowerShell Script for feature \"{0}\" & application name \"{1}\"", featureType.ToString(), sConfigurationItemName), "GenerateBEAMPSRemediationContent", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 173);
            
            if (!bIsInstanceInitialized)
            {
                log.Error("Instance is not initialized", "GenerateBEAMPSRemediationContent", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 178);
                return null;
            }

            string sTemplateResourceName = null;

            if (m_MIKPlugin == null)
            {
                log.Error("Policy undefined in MIK SDK", "GenerateBEAMPSRemediationContent", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 186);
                return null;
            }

            // Shares the plugin's remediation template with GeneratePSRemediationContent; the two
            // differ only in the extra argument appended at the end.
            sTemplateResourceName = m_MIKPlugin.sTemplateResourceNameRemediationScript;

            string psContent = null;
            try
            {
                string templateScript = Resource.GetEmbeddedResourceStreamData(sTemplateResourceName);

                if (templateScript == null)
                {
                    log.Error(string.Format("Unable to retrieve embedded resource remediation script \"{0}\"", sTemplateResourceName), "GenerateBEAMPSRemediationContent", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 198);
                    return null;
                }

                sConfigurationItemName = ConfirmToFolderNameConventions(sConfigurationItemName);
                string sLogFolder = GetClientLogFolder(sConfigurationItemName);

                // for the common properties
                object[] objRowValues = new object[] { sLogFolder, sConfigurationItemName, providerInfo.sProviderNamespace, providerInfo.sProviderClassName, providerInfo.sProviderMethodName, sXMLDiscoveryPayload, sXMLRemediationPayload, sPropertyName, sPropertyValue };
                // Common values: {0} log folder, {1} item name, {2} namespace, {3} class, {4}
                // provider method, {5} discovery XML, {6} remediation XML, {7} property name, {8}
                // property value; plugin data starts at {9}.
                int nResizedArraySize = objRowValues.Length;

                // Here for custom parameters
                if (pluginSpecificData.Length != 0)
                {
                    Array.Resize<object>(ref objRowValues, objRowValues.Length + pluginSpecificData.Length);
                    for (int i = 0; i < pluginSpecificData.Length; i++)
                    {
                        objRowValues[nResizedArraySize + i] = pluginSpecificData[i];
                    }
                }

                // The BEAM payload always goes after the plugin strings, so its placeholder index
                // moves with their count: no plugin strings puts it at {9}, two put it at {11}.
                Array.Resize<object>(ref objRowValues, objRowValues.Length + 1);
                objRowValues[objRowValues.Length - 1] = sXMLRemediationBEAMPayload;


                psContent = string.Format(templateScript, objRowValues);
            }
            catch (Exception exception)
            {
                // Only the exception message is logged; the caller just sees null.
                IXVEVO.Server.MIK.Logger.LogService.GetInstance().Error(exception.Message, "GenerateBEAMPSRemediationContent", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 231);
                return null;
            }

            return psContent;
        }


        /// <summary>
        /// This function create powershell remediation script based on the feature(bios, sureadmin, tpm) to be run on the client 
        /// from the template and the inputs given
        /// </summary>
        /// <param name="featureType">Feature Type</param>
        /// <param name="configurationItemName">Application Name</param>
        /// <param name="providerInfo">Provider Namespace+Class+Name</param>
        /// <param name="discoveryPayload">Compliant payload</param>
        /// <param name="remediationPayload">Remediate payload</param>
        /// <param name="propertyName">Name of the Property</param>
        /// <param name="propertyValue">Value of the Property</param>
        /// <param name="pluginSpecificData">Plugin Specific data</param>
        /// <returns>"PowershellContent for remeadiation"</returns>
        public string GeneratePSRemediationContent(FeatureType featureType, string sConfigurationItemName, ProviderInfo providerInfo, string sXMLDiscoveryPayload, string sXMLRemediationPayload, string sPropertyName, Object sPropertyValue, params string[] pluginSpecificData)
        {
            log.Info(string.Format("Creating the Remediation PowerShell Script for feature \"{0}\" & application name \"{1}\"", featureType.ToString(), sConfigurationItemName), "GeneratePSRemediationContent", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 242);
            if (!bIsInstanceInitialized)
            {
                log.Error("Instance is not initialized", "GeneratePSRemediationContent", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 246);
                return null;
            }

            string sTemplateResourceName = null;

            if (m_MIKPlugin == null)
            {
                log.Error("Policy undefined in MIK SDK", "GeneratePSRemediationContent", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 253);
                return null;
            }

            sTemplateResourceName = m_MIKPlugin.sTemplateResourceNameRemediationScript;

            string psContent = null;
            try
            {
                string templateScript = Resource.GetEmbeddedResourceStreamData(sTemplateResourceName);

                if (templateScript == null)
                {
                    log.Error(string.Format("Unable to retrieve embedded resource remediation script \"{0}\"", sTemplateResourceName), "GeneratePSRemediationContent", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 263);
                    return null;
                }

                sConfigurationItemName = ConfirmToFolderNameConventions(sConfigurationItemName);
                string sLogFolder = GetClientLogFolder(sConfigurationItemName);

                // for the common properties
                object[] objRowValues = new object[] { sLogFolder, sConfigurationItemName, providerInfo.sProviderNamespace, providerInfo.sProviderClassName, providerInfo.sProviderMethodName, sXMLDiscoveryPayload, sXMLRemediationPayload, sPropertyName, sPropertyValue };
                // Same nine common values and order as GenerateBEAMPSRemediationContent, without
                // the trailing BEAM payload; plugin data starts at {9}.
                int nResizedArraySize = objRowValues.Length;

                // Here for custom parameters
                if (pluginSpecificData.Length != 0)
                {
                    Array.Resize<object>(ref objRowValues, objRowValues.Length + pluginSpecificData.Length);
                    for (int i = 0; i < pluginSpecificData.Length; i++)
                    {
                        objRowValues[nResizedArraySize + i] = pluginSpecificData[i];
                    }
                }

                psContent = string.Format(templateScript, objRowValues);
            }
            catch (Exception exception)
            {
                IXVEVO.Server.MIK.Logger.LogService.GetInstance().Error(exception.Message, "GeneratePSRemediationContent", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 288);
                return null;
            }

            return psContent;
        }

        /// <summary>
        /// This function create powershell remediation script based on the feature(bios, sureadmin, tpm) to be run on the client 
        /// from the template and the inputs given
        /// </summary>
        /// <param name="featureType">Feature Type</param>
        /// <param name="configurationItemName">Application Name</param>
        /// <param name="providerInfo">Provider Namespace+Class+Name</param>
        /// <param name="propertyName">Name of the Property</param>
        /// <param name="propertyValue">Value of the Property</param>
        /// <param name="pluginSpecificData">Plugin Specific data</param>
        /// <returns>"PowershellContent for remediation"</returns>
        public string GeneratePSRemediationContentSansPayload(FeatureType featureType, string sConfigurationItemName, ProviderInfo providerInfo , string sPropertyName, Object sPropertyValue, string sDiscoveryPropertyName, string sDiscoveryPropertyValue , string sTemplateResourceName, params string[] pluginSpecificData)
        {
            log.Info(string.Format("Creating the Remediation PowerShell Script for feature \"{0}\" & application name \"{1}\"", featureType.ToString(), sConfigurationItemName), "GeneratePSRemediationContentSansPayload", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 300);
            if (!bIsInstanceInitialized)
            {
                log.Error("Instance is not initialized", "GeneratePSRemediationContentSansPayload", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 305);
                return null;
            }

            if (m_MIKPlugin == null)
            {
                log.Error("Policy undefined in MIK SDK", "GeneratePSRemediationContentSansPayload", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 313);
                return null;
            }


            string psContent = null;
            try
            {
                string templateScript = Resource.GetEmbeddedResourceStreamData(sTemplateResourceName);

                if (templateScript == null)
                {
                    log.Error(string.Format("Unable to retrieve embedded resource remediation script \"{0}\"", sTemplateResourceName), "GeneratePSRemediationContentSansPayload", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 325);
                    return null;
                }

                sConfigurationItemName = ConfirmToFolderNameConventions(sConfigurationItemName);
                string sLogFolder = GetClientLogFolder(sConfigurationItemName);

                // for the common properties
                object[] objRowValues = new object[] { sLogFolder, sConfigurationItemName, providerInfo.sProviderNamespace, providerInfo.sProviderClassName, providerInfo.sProviderMethodName, sPropertyName, sPropertyValue,  sDiscoveryPropertyName, sDiscoveryPropertyValue};
                // Here {5} and {6} are the property name and value and {7} and {8} the discovery
                // property name and value, after namespace, class and method at {2} to {4}; plugin
                // data starts at {9}.
                int nResizedArraySize = objRowValues.Length;

                // Here for custom parameters
                if (pluginSpecificData.Length != 0)
                {
                    Array.Resize<object>(ref objRowValues, objRowValues.Length + pluginSpecificData.Length);
                    for (int i = 0; i < pluginSpecificData.Length; i++)
                    {
                        objRowValues[nResizedArraySize + i] = pluginSpecificData[i];
                    }
                }

                psContent = string.Format(templateScript, objRowValues);
            }
            catch (Exception exception)
            {
                IXVEVO.Server.MIK.Logger.LogService.GetInstance().Error(exception.Message, "GeneratePSRemediationContentSansPayload", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 353);
                return null;
            }

            return psContent;
        }
        /// <summary>
        /// This function create powershell remediation script based on the feature(bios, sureadmin, tpm) to be run on the client 
        /// from the template and the inputs given
        /// </summary>
        /// <param name="featureType">Feature Type</param>
        /// <param name="configurationItemName">Application Name</param>
        /// <param name="providerInfo">Provider Namespace+Class+Name</param>
        /// <param name="propertyName">Name of the Property</param>
        /// <param name="propertyValue">Value of the Property</param>
        /// <param name="pluginSpecificData">Plugin Specific data</param>
        /// <returns>"PowershellContent for remediation"</returns>
        public string GeneratePSRemediationContentOnlyPut(FeatureType featureType, string sConfigurationItemName, ProviderInfo providerInfo, string sPropertyName, Object sPropertyValue, string sTemplateResourceName, params string[] pluginSpecificData)
        {
            log.Info(string.Format("Creating the Remediation PowerShell Script for feature \"{0}\" & application name \"{1}\"", featureType.ToString(), sConfigurationItemName), "GeneratePSRemediationContentOnlyPut", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 364);
            if (!bIsInstanceInitialized)
            {
                log.Error("Instance is not initialized", "GeneratePSRemediationContentOnlyPut", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 369);
                return null;
            }

            if (m_MIKPlugin == null)
            {
                log.Error("Policy undefined in MIK SDK", "GeneratePSRemediationContentOnlyPut", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 377);
                return null;
            }


            string psContent = null;
            try
            {
                string templateScript = Resource.GetEmbeddedResourceStreamData(sTemplateResourceName);

                if (templateScript == null)
                {
                    log.Error(string.Format("Unable to retrieve embedded resource remediation script \"{0}\"", sTemplateResourceName), "GeneratePSRemediationContentOnlyPut", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 389);
                    return null;
                }

                sConfigurationItemName = ConfirmToFolderNameConventions(sConfigurationItemName);
                string sLogFolder = GetClientLogFolder(sConfigurationItemName);

                // for the common properties
                object[] objRowValues = new object[] { sLogFolder, sConfigurationItemName, providerInfo.sProviderNamespace, providerInfo.sProviderClassName, providerInfo.sProviderMethodName, sPropertyName, sPropertyValue };
                // Seven common values ending with property name {5} and property value {6}; plugin
                // data starts at {7}.
                int nResizedArraySize = objRowValues.Length;

                // Here for custom parameters
                if (pluginSpecificData.Length != 0)
                {
                    Array.Resize<object>(ref objRowValues, objRowValues.Length + pluginSpecificData.Length);
                    for (int i = 0; i < pluginSpecificData.Length; i++)
                    {
                        objRowValues[nResizedArraySize + i] = pluginSpecificData[i];
                    }
                }

                psContent = string.Format(templateScript, objRowValues);
            }
            catch (Exception exception)
            {
                IXVEVO.Server.MIK.Logger.LogService.GetInstance().Error(exception.Message, "GeneratePSRemediationContentOnlyPut", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 417);
                return null;
            }

            return psContent;
        }

        /// <summary>
        /// Builds a remediation script for a list of paths: sPropertyValue must be a
        /// List&lt;string&gt;, and each path becomes a numbered PowerShell variable, a line
        /// computing its Base64 encoding, and one put_value element named after sPropertyName;
        /// these three generated blocks fill template placeholders {6}, {7} and {8}.
        /// </summary>
        public string GeneratePSRemediationContentForFilesList(FeatureType featureType, string sConfigurationItemName, ProviderInfo providerInfo, string sPropertyName, Object sPropertyValue, string sTemplateResourceName, params string[] pluginSpecificData)
        {
            log.Info(string.Format("Creating the Remediation PowerShell Script for feature \"{0}\" & application name \"{1}\"", featureType.ToString(), sConfigurationItemName), "GeneratePSRemediationContentForFilesList", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 428);
            if (!bIsInstanceInitialized)
            {
                log.Error("Instance is not initialized", "GeneratePSRemediationContentForFilesList", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 433);
                return null;
            }

            if (m_MIKPlugin == null)
            {
                log.Error("Policy undefined in MIK SDK", "GeneratePSRemediationContentForFilesList", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 441);
                return null;
            }


            string psContent = null;
            try
            {
                string templateScript = Resource.GetEmbeddedResourceStreamData(sTemplateResourceName);

                if (templateScript == null)
                {
                    log.Error(string.Format("Unable to retrieve embedded resource remediation script \"{0}\"", sTemplateResourceName), "GeneratePSRemediationContentForFilesList", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 453);
                    return null;
                }

                sConfigurationItemName = ConfirmToFolderNameConventions(sConfigurationItemName);
                string sLogFolder = GetClientLogFolder(sConfigurationItemName);

                // A value of any other type throws InvalidCastException, which ends in the catch
                // and a null result; a null value casts to null.
                List<string> pathsToCheck = (List<string>)sPropertyValue;

                // A null or empty list bypasses the template entirely and returns a fixed two-line
                // script that exits with code 0; the log folder computed above is then unused.
                if(pathsToCheck == null) return "Write - Output \"0\"\r\n[System.Environment]::Exit(0)";
                if(pathsToCheck.Count == 0)
                {
                    return "Write - Output \"0\"\r\n[System.Environment]::Exit(0)";
                }

                StringBuilder sbPathList = new StringBuilder();
                StringBuilder sbPathEncodeList = new StringBuilder();
                StringBuilder sbSureAdminOutput = new StringBuilder();


                // adding all empty strings to avoid crashes while we do later concatenation of strings
                int count = 1;
                // Log header line of the path block; each path below adds an assignment plus an
                // echo of that variable.
                sbPathList.Append("echo \" ====================== Paths list ====================== \" | Out-File $logFile -Append");
                sbPathList.AppendLine();
                sbPathEncodeList.Append("\r");
                sbSureAdminOutput.Append("\r");
                // to build the paths string
                foreach (string p in pathsToCheck)
                {
                    string path = p;
                    // One trailing backslash is dropped, so 'C:\Temp\' becomes 'C:\Temp' and 'C:\'
                    // becomes 'C:'. An empty string makes Last() throw InvalidOperationException
                    // and a null entry throws too, both ending in a null result.
                    if (path.Last() == '\\')
                    {
                        path = path.Remove(path.Length-1);
                    }
                    // The path is escaped for a single-quoted literal, so a first path D:\A'B
                    // becomes $filePath1 = 'D:\A''B'.
                    sbPathList.Append(string.Format("$filePath{0} = '{1}'", count, EscapeSingleQuotedLiteral(path)));
                    sbPathList.AppendLine();
                    sbPathList.Append(string.Format("echo \"Path = $filePath{0}\" | Out-File $logFile -Append", count, path));
                    // The client computes the encoding at run time from $filePath{n}: the UTF-16LE
                    // bytes ([Text.Encoding]::Unicode) of the path, then Base64.
                    sbPathEncodeList.Append(string.Format("$encodedPath{0} = [Convert]::ToBase64String([Text.Encoding]::Unicode.GetBytes($filePath{0}))", count));
                    // Every path produces one put_value element with the same name attribute,
                    // sPropertyName, differing only in which $encodedPath variable it expands.
                    sbSureAdminOutput.Append(string.Format("<si:put_value name='{1}' interpretAs='string'>$encodedPath{0}</si:put_value>",count, sPropertyName));
                    sbPathList.Append("\r\n");
                    sbPathEncodeList.Append("\r\n");
                    sbSureAdminOutput.Append("\r\n");
                    // Numbering starts at 1, so two paths yield $filePath1/$encodedPath1 and
                    // $filePath2/$encodedPath2.
                    count++;
                }

                // for the common properties
                object[] objRowValues = new object[] { sLogFolder, sConfigurationItemName, providerInfo.sProviderNamespace, providerInfo.sProviderClassName, providerInfo.sProviderMethodName, sPropertyName, sbPathList.ToString(), sbPathEncodeList.ToString(), sbSureAdminOutput.ToString()};
                // Placeholders: {0} to {4} common values through provider method, {5} property
                // name, {6} path assignments, {7} encoding lines, {8} put_value elements; the raw
                // list itself is not passed. Plugin data starts at {9}.
                int nResizedArraySize = objRowValues.Length;

                // Here for custom parameters
                if (pluginSpecificData.Length != 0)
                {
                    Array.Resize<object>(ref objRowValues, objRowValues.Length + pluginSpecificData.Length);
                    for (int i = 0; i < pluginSpecificData.Length; i++)
                    {
                        objRowValues[nResizedArraySize + i] = pluginSpecificData[i];
                    }
                }

                psContent = string.Format(templateScript, objRowValues);
            }
            catch (Exception exception)
            {
                IXVEVO.Server.MIK.Logger.LogService.GetInstance().Error(exception.Message, "GeneratePSRemediationContentForFilesList", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 525);
                return null;
            }

            return psContent;
        }
        
        /// <summary>
        /// Builds a remediation script from a caller-named template with scheduling inputs;
        /// scheduleTime and scheduleDays are passed as objects, so string.Format renders them
        /// through their own formatting when substituted.
        /// </summary>
        public string GenerateScheduleImageDownloadRemediationContent(FeatureType featureType, string sConfigurationItemName, ProviderInfo providerInfo, Object sPropertyValue, object scheduleTime, object scheduleDays, string sTemplateResourceNameRemediationScript,params string[] pluginSpecificData)
        {
            log.Info(string.Format("Creating the Remediation PowerShell Script for feature \"{0}\" & application name \"{1}\"", featureType.ToString(), sConfigurationItemName), "GenerateScheduleImageDownloadRemediationContent", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 535);

            if (!bIsInstanceInitialized)
            {
                log.Error("Instance is not initialized", "GenerateScheduleImageDownloadRemediationContent", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 540);
                return null;
            }
            string sTemplateResourceName = null;
            if (m_MIKPlugin == null)
            {
                log.Error("Policy undefined in MIK SDK", "GenerateScheduleImageDownloadRemediationContent", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 548);
                return null;
            }

            // The template name parameter is used directly; m_MIKPlugin is only required to be
            // non-null.
            sTemplateResourceName = sTemplateResourceNameRemediationScript;

            string psContent = null;
            try
            {
                string templateScript = Resource.GetEmbeddedResourceStreamData(sTemplateResourceName);

                if (templateScript == null)
                {
                    log.Error(string.Format("Unable to retrieve embedded resource remediation script \"{0}\"", sTemplateResourceName), "GenerateScheduleImageDownloadRemediationContent", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 560);
                    return null;
                }

                sConfigurationItemName = ConfirmToFolderNameConventions(sConfigurationItemName);
                string sLogFolder = GetClientLogFolder(sConfigurationItemName);

                // for the common properties
                object[] objRowValues = new object[] { sLogFolder, sConfigurationItemName, providerInfo.sProviderNamespace, providerInfo.sProviderClassName,  sPropertyValue, scheduleTime, scheduleDays };
                // No property name here: {4} value, {5} schedule time, {6} schedule days; plugin
                // data starts at {7}.
                int nResizedArraySize = objRowValues.Length;

                // Here for custom parameters
                if (pluginSpecificData.Length != 0)
                {
                    Array.Resize<object>(ref objRowValues, objRowValues.Length + pluginSpecificData.Length);
                    for (int i = 0; i < pluginSpecificData.Length; i++)
                    {
                        objRowValues[nResizedArraySize + i] = pluginSpecificData[i];
                    }
                }

                psContent = string.Format(templateScript, objRowValues);
            }
            catch (Exception exception)
            {
                IXVEVO.Server.MIK.Logger.LogService.GetInstance().Error(exception.Message, "GenerateScheduleImageDownloadRemediationContent", @"C:\PROG\MIK\IXVEVO.Server.MIK.SDKCore\PSGenerator.cs", 587);
                return null;
            }

            return psContent;
        }

        /// <summary>
        /// Remove all wildcards within the Log Folder directory name, if exists, and replace with dash
        /// </summary>
        public string ConfirmToFolderNameConventions(string sLogFolder)
        {
            // Inside a character class | is literal, so this replaces each backslash, pipe, *, /,
            // :, ?, double quote, < and > with a dash; e.g. "BIOS: A/B" becomes "BIOS- A-B".
            // Single quotes are left for EscapeSingleQuotedLiteral.
            return Regex.Replace(sLogFolder, @"[\\|*|/|:|?|""|<|>|]", "-");
        }

        /// <summary>
        /// Returns a PowerShell expression for the client log folder, not a ready path: the item
        /// name is quote-escaped and joined to the base in one of two ways, depending on whether
        /// the base is a $Env: expression. The result fills placeholder {0} in every template.
        /// </summary>
        public string GetClientLogFolder(string sConfigurationItemName)
        {
            string sInputFolder = null;
            string sQuotedName = EscapeSingleQuotedLiteral(sConfigurationItemName);
            if(this.m_sPluginLogFolder.Contains("$Env:"))
            {
                // For the default base this gives $Env:ProgramData + '\IXVEVO\IXVEVO MIK\Logs' +
                // '\Item', which PowerShell evaluates as one string.
                sInputFolder = this.m_sPluginLogFolder + " + '\\" + sQuotedName + "'";
            }
            else
            {
                // For a plain base only a closing quote is added, so the literal balances only
                // when the configured base starts with its own opening quote; e.g. base 'D:\Logs
                // with item App yields 'D:\Logs\App'.
                sInputFolder = this.m_sPluginLogFolder + "\\" + sQuotedName + "'";
            }
            return sInputFolder;
        }

        /// <summary>
        /// Doubles every quote character that PowerShell treats as a single quote,
        /// so the value can be placed inside a single-quoted string literal.
        /// </summary>
        private static string EscapeSingleQuotedLiteral(string sValue)
        {
            // A null value throws NullReferenceException here. Example: A'B becomes A''B, and a
            // typographic right quote is doubled the same way.
            StringBuilder sb = new StringBuilder(sValue.Length);
            foreach (char c in sValue)
            {
                // Besides the ASCII apostrophe, PowerShell accepts U+2018, U+2019, U+201A and
                // U+201B as single quotes, so each must be doubled too or it would end the literal
                // early.
                if (c == '\'' || c == '\u2018' || c == '\u2019' || c == '\u201A' || c == '\u201B')
                {
                    sb.Append(c);
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Resource
    /// </summary>
    public class Resource
    {
        /// <summary>
        /// Gets the embedded resource stream data.
        /// </summary>
        /// <param name="resourceName"></param>
        public static string GetEmbeddedResourceStreamData(string resourceName)
        {
            string resourceStringData = null;
            // GetCallingAssembly resolves to the assembly of the method that called this one, so
            // resource names are looked up in the caller's assembly, not necessarily in this
            // class's.
            using (Stream resourceStream = System.Reflection.Assembly.GetCallingAssembly().GetManifestResourceStream(resourceName))
            {
                // An unknown resource name makes GetManifestResourceStream return null and this
                // StreamReader constructor throw ArgumentNullException, so the method throws
                // rather than returning null.
                using (StreamReader reader = new StreamReader(resourceStream))
                {
                    resourceStringData = reader.ReadToEnd();
                    reader.Close();
                }
            }

            return resourceStringData;
        }

        /// <summary>
        /// Gets the embedded resource names.
        /// </summary>
        public static string[] GetEmbeddedResourceNames()
        {
            // Lists the resources of the caller's assembly, matching where
            // GetEmbeddedResourceStreamData looks.
            return System.Reflection.Assembly.GetCallingAssembly().GetManifestResourceNames();
        }
    }
}
