using System;
using System.Collections.Generic;

using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;
using System.Management;
using IXVEVO.Server.MIK.SDKCore;

/// <summary>
/// This namespace consists of all the IXVEVO plugin implementations.
/// </summary>
namespace IXVEVO.Server.MIK.SDK.Plugins
{
	/// <summary>
	/// This class holds all the information related to IXVEVO PhoneWise Plugin.
	/// </summary>
	class PhoneWisePlugin : MIKPlugin
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PhoneWisePlugin"/> class.
		/// </summary>
		public PhoneWisePlugin()
		{
			FillProviderInfo();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PhoneWisePlugin" /> class.
		/// </summary>
		/// <param name="mikSCCM">The MIK SCCM.</param>
		/// <param name="sBaselineName">The baseline name.</param>
		public PhoneWisePlugin(MIKSCCM mikSCCM, String sBaselineName = "")
			: base(mikSCCM, sBaselineName)
		{
			this.featureType = FeatureType.PHONE_WISE_POLICY;
			SetPluginName(this.featureType, sBaselineName);
			sPluginDescription = "MIK PhoneWise Policy";
			sProgressMessageSubString = "PhoneWise Policy";
			sTemplateResourceNameDiscoveryScript = String.Format("{0}.Scripts.Templates.PhoneWise-Discovery.ps1", typeof(MIKPlugin).Namespace);
			sTemplateResourceNameRemediationScript = String.Format("{0}.Scripts.Templates.PhoneWise-Remediation.ps1", typeof(MIKPlugin).Namespace);

			FillProviderInfo();

			this.addOnPluginPropertiesStoreList.Add("FeatureType", 1);
		}

		/// <summary>
		/// Fills the provider info.
		/// </summary>
		override public void FillProviderInfo()
		{
			try
			{
				// Add throws if FillProviderInfo runs twice on one instance. The exception is only
				// logged, so the existing entry is kept.
				providerInfoDictionary.Add("SW_ManagedPhoneWise",
					new ProviderInfo("root\\IXVEVO\\InstrumentedServices\\v1", "SW_ManagedPhoneWise", "put"));

			}
			catch (Exception ex)
			{
				log.Error("Exception caught while filling Provider Info.", ex);
			}

		}

		/// <summary>
		/// Initializes the phone wise CI Settings dictionary.
		/// It creates the CI Settings for policies, policy version, FMK version and so on by preparing the Scripts.
		/// </summary>
		/// <param name="pluginPropertiesDictionary">The plugin properties.</param>
		/// <param name="policyGUID">The policy GUID.</param>
		/// <param name="policyVersion">The policy version.</param>
		/// <returns></returns>
		override public ReturnType InitializeCISettingsDictionary(Dictionary<String, object> pluginPropertiesDictionary, String policyGUID = "", String policyVersion = "")
		{
			try
			{
				// The generator is built once per plugin and reused on later calls. A positive
				// result from its initialisation means failure.
				if (psGenerator == null)
				{
					// Create a new PS script generator.
                    psGenerator = new PSGenerator(this);

					// Initialize the PSGenerator.
					if (psGenerator.InitializePSGenerator() > 0)
					{
						log.Error("Unable to Initialize PS Generator", "InitializeCISettingsDictionary");
						return ReturnType.FAILURE;
					}
				}

				// This must happen before the foreach, because adding to the dictionary while
				// enumerating it throws. It also changes the caller's dictionary, so a FeatureType
				// setting is always emitted.
				if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
				{
					pluginPropertiesDictionary.Add("FeatureType", GetPluginName(featureType));
				}

				// Check whether this plugin should be unmanaged or not.
				Boolean bIsPluginUnmanaged = IsPluginUnmanaged(pluginPropertiesDictionary);

				Dictionary<String, MIKSiamXml> providerInstanceDictionary = new Dictionary<String, MIKSiamXml>();
				foreach (KeyValuePair<String, object> pluginPropertyKeyValuePair in pluginPropertiesDictionary)
				{
					String sPropertyKey = pluginPropertyKeyValuePair.Key;
					dynamic objPluginPropertyValue = pluginPropertyKeyValuePair.Value;

					if (!pluginPropertiesIgnoreList.ContainsKey(sPropertyKey))                // Process only if it is not present in the plugin properties ignore list
					{
						ProviderInfo providerInfo = null;
						// Both branches break, so only the first entry of providerInfoDictionary
						// is ever used. Its instance is created once and then shared by every
						// property.
						foreach (KeyValuePair<String, ProviderInfo> tempProvider in providerInfoDictionary)
						{
							providerInfo = tempProvider.Value;

							// Check whether this provider is already added to CI Properties Dictionary or not
							if (providerInstanceDictionary.ContainsKey(providerInfo.sProviderClassName))
							{
								break;
							}

							providerInstanceDictionary.Add(providerInfo.sProviderClassName, new MIKSiamXml());
							break;
						}

						// This is reached only when providerInfoDictionary is empty.
						if (providerInfo == null)
						{
							log.Error("Unable to retrieve the provider information");
							return ReturnType.FAILURE;
						}

						MIKSiamXml providerInstance = null;
						providerInstanceDictionary.TryGetValue(providerInfo.sProviderClassName, out providerInstance);

						// Setup the Get SIAM SOAP XML String
						MIKSiamXml providerInstanceGetXml = new MIKSiamXml();
						providerInstanceGetXml.CreateSiamGetXml(sPropertyKey);
						String sGetXMLString = FormatXMLString(providerInstanceGetXml.GetXMLString());

						String sDiscoveryScript = "";
						String sRemediationScript = null;
						// Check whether the property key is equal to Feature Type or its Value is equal to Unmanage
						if ((sPropertyKey.Equals("FeatureType") || sPropertyKey.Equals("Unmanage")) || bIsPluginUnmanaged)
						{
							// Create Discovery Script
							sDiscoveryScript = String.Format("Write-Host \"{0}\"", EscapePowerShellString(Convert.ToString((object)objPluginPropertyValue)));

							// Create Remediation Script
							sRemediationScript = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
						}
						else     // Other case, it could either be Version, SET or SW feature
						{
							// Setup the Put SIAM SOAP XML String using Temp object for Discovery script
							MIKSiamXml providerInstanceTempPutXml = new MIKSiamXml();
							// The temporary object holds only this property, so the
							// discovery/remediation comparison XML covers a single setting.
							// providerInstance below accumulates every property and feeds
							// GenerateCompleteXMLString.
							providerInstanceTempPutXml.CreateSiamPutXml(sPropertyKey, objPluginPropertyValue);

							// Setup the Put SIAM SOAP XML String using add up object for Remediation script
							providerInstance.CreateSiamPutXml(sPropertyKey, objPluginPropertyValue);

							String sPutXMLString = FormatXMLString(providerInstanceTempPutXml.GetXMLString());

							// Create the Discovery Script
							sDiscoveryScript = psGenerator.GeneratePSDiscoveryContent(featureType, sPluginName, providerInfo, sPropertyKey, objPluginPropertyValue, sGetXMLString);

							// Create the Remediation Script
							sRemediationScript = psGenerator.GeneratePSRemediationContent(featureType, sPluginName, providerInfo, sGetXMLString, sPutXMLString, sPropertyKey, objPluginPropertyValue);
						}

						// A null from either generator aborts the whole call. Settings added for
						// earlier properties are kept.
						if (sDiscoveryScript == null || sRemediationScript == null)
						{
							return ReturnType.FAILURE;
						}
						// Create New HealthSettingType object
						ScriptCISetting healthSettingType = new ScriptCISetting(sPropertyKey, CISettingType.SCRIPT, DataType.String, sDiscoveryScript, sRemediationScript);

						// Create Compliance Rule LHS.IsEquals('sPropertyValue')
						CIComplianceRule CIRule = new CIComplianceRule(sPropertyKey, ExpressionOperator.IsEquals, objPluginPropertyValue);

						// Create CI Settings Property for this setting
						CIProperty<ScriptCISetting> ciProperty = new CIProperty<ScriptCISetting>(healthSettingType, CIRule);

						// Dictionary.Add throws on a key that already exists, for example if this
						// runs twice on the same instance. The catch below then turns that into
						// FAILURE, and any settings already added stay in place.
						ciPropertiesDictionary.Add(sPropertyKey, ciProperty);
					}
				}

				// Generates the complete CI Setting XML string.
				GenerateCompleteXMLString(providerInstanceDictionary);

				// Update the CI Document with Unmanage Properties
				AddUnmanageProperties(pluginPropertiesDictionary, this);

				return ReturnType.SUCCESS;
			}
			catch (Exception ex)
			{
				log.Error("Exception caught while initializing CI Setting dictionary", ex);
			}

			return ReturnType.FAILURE;
		}

		/// <summary>
		/// Escapes a value so that it can be placed inside a double-quoted PowerShell string literal.
		/// </summary>
		/// <param name="value">The value to escape.</param>
		/// <returns>The escaped value.</returns>
		internal static String EscapePowerShellString(String value)
		{
			// A null value becomes an empty string, so the format call never receives null.
			if (String.IsNullOrEmpty(value))
			{
				return value ?? String.Empty;
			}

			// Backticks are doubled first so that the escape backticks added for quotes and "$"
			// are not doubled again. PowerShell also treats the typographic quotes U+201C, U+201D
			// and U+201E as string delimiters, so they need escaping just like the ASCII quote.
			// "$" is escaped so that variables are not expanded. For example, a"$x becomes a`"`$x.
			return value.Replace("`", "``").Replace("\"", "`\"").Replace("\u201C", "`\u201C").Replace("\u201D", "`\u201D").Replace("\u201E", "`\u201E").Replace("$", "`$");
		}
	}
}
