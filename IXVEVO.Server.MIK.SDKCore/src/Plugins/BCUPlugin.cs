/*
 * Turns a dictionary of BIOS policy properties into script-based configuration-item settings, and
 * later turns those settings back into per-property BCUData objects. The constructor sets the
 * feature type, the embedded script template names, the password attribute and the bookkeeping
 * keys. InitializeCISettingsDictionary stamps a policy GUID and version and flattens each
 * property's enforcement flag and access mode into two comma-joined "name=value" strings. It then
 * builds discovery and remediation scripts plus an equality rule per property into the inherited
 * ciPropertiesDictionary, and accumulates put XML per provider class for
 * GenerateCompleteXMLString. AuthKeyGeneration signs BIOS setting/value pairs for rollback XML,
 * and PackagePluginProperties parses the two strings back to rewrap each ordinary property.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using com.hp.dfm.biosalias;
using IXVEVO.Server.MIK.Common;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;



namespace IXVEVO.Server.MIK.SDKCore.Plugins
{
  class BCUPlugin : MIKPlugin
  {
    /// <summary>
    /// Kept so AuthKeyGeneration can obtain the BEAMKeyManager instance; the parameterless
    /// constructor never assigns it.
    /// </summary>
    MIKSCCM miksccm;

    /// <summary>
    ///   Default constructor for BCUPlugin class
    /// </summary>
    public BCUPlugin()
    { FillProviderInfo(); }

    /// <summary>
    ///   Constructor for BCUPlugin class
    /// </summary>
    /// <param name="mikSCCM">MIKSCCM class instance pointer</param>
    /// <param name="sBaselineName">[Optional] Name of the Baseline Configuration Item, if exists. If this is defined, then any properties that are not defined will have default values</param>
    public BCUPlugin(MIKSCCM mikSCCM, string sBaselineName = "")
      : base(mikSCCM, sBaselineName)
    {
      // Assign MIKSCCM
      miksccm = mikSCCM;



      // Set FeatureType for this plugin
      featureType = FeatureType.BCU_POLICY;

      // Set plugin name
      SetPluginName(featureType, sBaselineName);

      // Set plugin description
      sPluginDescription = "MIK BCU Policy";

      // Set class specific strings
      sProgressMessageSubString = "BCU Policy";
      // Template resource names are built from MIKPlugin's namespace, so the two scripts must be
      // embedded under that namespace's Scripts.Templates folder.
      sTemplateResourceNameDiscoveryScript = $"{typeof(MIKPlugin).Namespace}.Scripts.Templates.BCU-Discovery.ps1";
      sTemplateResourceNameRemediationScript = $"{typeof(MIKPlugin).Namespace}.Scripts.Templates.BCU-Remediation.ps1";

      // Fill provider info
      FillProviderInfo();

      // Set password attribute
      sPasswordAttributeName = "withPassword";

      // Set Plugin Properties dictionary
      addOnPluginPropertiesStoreList.Add("FeatureType", 1);
      // Keys in this list are bookkeeping values rather than BIOS settings.
      // InitializeCISettingsDictionary gives them echo-only scripts, and PackagePluginProperties
      // removes them instead of wrapping them in BCUData; the stored value 1 is not read here.
      addOnPluginPropertiesStoreList.Add("PolicyGUID", 1);
      addOnPluginPropertiesStoreList.Add("PolicyVersion", 1);
      addOnPluginPropertiesStoreList.Add("EnforcementKeyValueString", 1);
      addOnPluginPropertiesStoreList.Add("AccessModeKeyValueString", 1);
    }

    /// <summary>
    ///   Fills provider info for the plugin
    /// </summary>
    public override void FillProviderInfo()
    {
      // Dictionary.Add throws on a duplicate key, so a second call on the same instance lands in
      // the catch and is only logged, leaving the existing entry in place.
      try
      {
        // The one provider registered here is the one every property in
        // InitializeCISettingsDictionary uses.
        providerInfoDictionary.Add("HP_BIOSConfig", new ProviderInfo(@"root\IXVEVO\InstrumentedServices\v1", "HP_BIOSConfig", "put"));
      }
      catch (Exception exception)
      {
        log.Error("Exception occurred", exception);
      }
    }

    /// <summary>
    ///   Initializes a BCUPlugin object
    /// </summary>
    /// <param name="pluginPropertiesDictionary">Plugin Properties dictionary</param>
    /// <param name="policyGUID">[Optional] policyGUID to use, Default: a new guid will be generated</param>
    /// <param name="policyVersion">[Optional] Version of the policy</param>
    /// <returns>
    ///   Return:
    ///     0 - Success
    ///     any other value - Failure
    /// </returns>
    public override ReturnType InitializeCISettingsDictionary(Dictionary<string, object> pluginPropertiesDictionary, string policyGUID = "", string policyVersion = "")
    {
      // The generator is created once per instance; any positive InitializePSGenerator result
      // aborts before the dictionary is touched.
      if (psGenerator == null)
      {
        psGenerator = new PSGenerator(this);
        int result = psGenerator.InitializePSGenerator();
        if (result > (int)ReturnType.SUCCESS)
        {
          log.Error("Unable to Initialize PS Generator");
          return ReturnType.FAILURE;
        }
      }

      // FeatureType is added before IsPluginUnmanaged runs and before both loops, where it is a
      // string value that takes the bookkeeping branch.
      if (!pluginPropertiesDictionary.ContainsKey("FeatureType"))
      {
        pluginPropertiesDictionary.Add("FeatureType", GetPluginName(featureType));
      }

      bool isUnmanaged = IsPluginUnmanaged(pluginPropertiesDictionary);

      // An empty GUID means a new policy and gets a fresh one; passing an existing GUID keeps the
      // policy identity stable across re-initialisation.
      if (policyGUID == "")
      {
        policyGUID = System.Guid.NewGuid().ToString();
      }

      // An empty version starts at "1"; otherwise the given version is bumped, e.g. "3" becomes
      // "4". Int32.Parse throws on non-numeric text.
      if (policyVersion == "")
      {
        policyVersion = "1";
      }
      else
      {
        int temp = Int32.Parse(policyVersion);
        temp = temp + 1;
        policyVersion = temp.ToString();
      }

      // A PolicyGUID already in the dictionary is kept, whereas PolicyVersion is always
      // overwritten with the newly computed value.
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

      string password = "";
      // The password comes from the "withPassword" entry when present, otherwise from the selected
      // baseline configuration item for this feature.
      if (pluginPropertiesDictionary.ContainsKey(sPasswordAttributeName))
      {
        password = (string)pluginPropertiesDictionary[sPasswordAttributeName];
      }
      else
      {
        password = BaselineHelper.GetBaselinePassword(BaselineHelper.SelectedBaselineConfigurationItem, FeatureType.BCU_POLICY);
      }
      string enforcementKeyValue = "";
      string accessModeKeyValue = "";
      
      Dictionary<string, MIKSiamXml> compliancedictionary = new Dictionary<string, MIKSiamXml>();

      // Collect enforcement and access mode values of every property
      foreach (KeyValuePair<string, object> kvp in pluginPropertiesDictionary)
      {
        string generalKey = kvp.Key;
        dynamic generalValue = kvp.Value;
        // Values are classified by simple runtime type name through dynamic, so only types named
        // exactly BCUData or String are handled below.
        string generalPropKeyType = generalValue.GetType().Name;
        string propertyEnforcement = true.ToString();
        PropertyAccessMode propertyAccessMode = PropertyAccessMode.RD_WR;

        if (generalPropKeyType.Equals("BCUData"))
        {
          propertyEnforcement = generalValue.propertyEnforcement.ToString();
          propertyAccessMode = generalValue.propertyAccessMode;

          if (enforcementKeyValue.Equals(""))
          {
            enforcementKeyValue = string.Format("{0}={1}", generalKey, propertyEnforcement);
          }
          else
          {
            enforcementKeyValue = enforcementKeyValue + "," + string.Format("{0}={1}", generalKey, propertyEnforcement);
          }

          if (accessModeKeyValue.Equals(""))
          {
            accessModeKeyValue = string.Format("{0}={1}", generalKey, propertyAccessMode);
          }
          else
          {
            accessModeKeyValue = accessModeKeyValue + "," + string.Format("{0}={1}", generalKey, propertyAccessMode);
          }
        }
      }

      // Both strings are stored before the second pass, which also visits them as string values
      // and so gives them echo-only settings.
      if (pluginPropertiesDictionary.ContainsKey("EnforcementKeyValueString"))
      {
        pluginPropertiesDictionary["EnforcementKeyValueString"] = enforcementKeyValue;
      }
      else
      {
        pluginPropertiesDictionary.Add("EnforcementKeyValueString", enforcementKeyValue);
      }

      if (pluginPropertiesDictionary.ContainsKey("AccessModeKeyValueString"))
      {
        pluginPropertiesDictionary["AccessModeKeyValueString"] = accessModeKeyValue;
      }
      else
      {
        pluginPropertiesDictionary.Add("AccessModeKeyValueString", accessModeKeyValue);
      }
      
      // The second pass builds one CI property per key. Values that are neither BCUData nor String
      // are skipped, and plain strings use enforcement "True" and RD_WR.
      foreach (KeyValuePair<string, object> kvp in pluginPropertiesDictionary)
      {
        string generalKey = kvp.Key;
        dynamic generalValue = kvp.Value;
        string generalPropKeyType = generalValue.GetType().Name;
        string propertyEnforcement = true.ToString();
        PropertyAccessMode propertyAccessMode = PropertyAccessMode.RD_WR;

        dynamic propertyValue;
        List<AliasSetting.SettingDefinition> propertyBIOSName = null;
        if (generalPropKeyType.Equals("BCUData"))
        {
          propertyEnforcement = generalValue.propertyEnforcement.ToString();
          propertyAccessMode = generalValue.propertyAccessMode;
          propertyValue = generalValue.propertyValue;
          propertyBIOSName = generalValue.propertyBIOSName;

          // Look up the BIOS setting names from the embedded alias file
          if (propertyBIOSName == null)
          {
            // The embedded alias file is parsed afresh for each property whose BIOS names are
            // missing; the first alias whose Name equals the key wins, and with no match the list
            // stays null.
            Builder aliasBuilder = new Builder(string.Empty);
            List<AliasSetting> aliasSettings = aliasBuilder.FromEmbeddedAliasFile(true);
            foreach (AliasSetting aliasSetting in aliasSettings)
            {
              if (aliasSetting.Name == generalKey)
              {
                propertyBIOSName = aliasSetting.Settings;
                break;
              }
            }
          }
        }
        else if (generalPropKeyType.Equals("String"))
        {
          propertyValue = generalValue;
          // Same exact-name lookup for plain string values; the null-conditional operators leave
          // propertyBIOSName null when nothing matches.
          propertyBIOSName = new Builder(string.Empty).FromEmbeddedAliasFile(true)?.FirstOrDefault(a => a.Name == generalKey)?.Settings;
        }
        else
        {
          continue;
        }

        // The ignore list is checked after the value is extracted, so ignored keys still appear in
        // the enforcement and access mode strings.
        if (pluginPropertiesIgnoreList.ContainsKey(generalKey))
        {
          continue;
        }

        // Only the first provider entry is used because of the break; its class name keys the
        // compliance XML, created on first use.
        ProviderInfo providerInfo = null;
        foreach(KeyValuePair<string, ProviderInfo> pkvp in providerInfoDictionary)
        {
          providerInfo = pkvp.Value;

          if (!compliancedictionary.ContainsKey(providerInfo.sProviderClassName))
          {
            compliancedictionary.Add(providerInfo.sProviderClassName, new MIKSiamXml());
          }
          break;
        }
        // Reached only when providerInfoDictionary is empty.
        if (providerInfo == null)
        {
          log.Error("Unable to retrieve the provider information");
          return ReturnType.FAILURE;
        }

        compliancedictionary.TryGetValue(providerInfo.sProviderClassName, out MIKSiamXml complianceXML);

        // The get-request XML for the property is shared by every branch below as the discovery
        // payload.
        MIKSiamXml getXml = new MIKSiamXml();
        getXml.CreateSiamGetXml(generalKey);
        string authString = "binary";
        string rollbackString = "";
        string discoveryXMLString = FormatXMLString(getXml.GetXMLString());
        string remediationXMLString;
        string rollbackXMLString = string.Empty;
        string discoveryScript = null;
        string remediationScript = null;

        // Bookkeeping keys, "Unmanage", and every property of an unmanaged plugin get a discovery
        // script that echoes the expected value itself, so the IsEquals rule matches and
        // remediation just exits 0.
        if ((addOnPluginPropertiesStoreList.ContainsKey(generalKey) || (generalKey.Equals("Unmanage"))) || isUnmanaged)
        {
          discoveryScript = string.Format("Write-Host \"{0}\"", propertyValue);
          remediationScript = "Write-Output \"0\"\r\n[System.Environment]::Exit(0)";
        }
        else
        {
          // Case where the property is read only
          if (propertyAccessMode == PropertyAccessMode.RD_ONLY)
          {
            discoveryScript = psGenerator.GeneratePSDiscoveryContent(featureType, sPluginName, providerInfo, generalKey, propertyValue, discoveryXMLString, propertyEnforcement, propertyAccessMode.ToString(), policyGUID, policyVersion);

            remediationScript = "Write-Output \"1\"\r\n[System.Environment]::Exit(1)";
          }
          else 
          { 
            // Case where the property is write only
            if (propertyAccessMode == PropertyAccessMode.WR_ONLY)
            {
              // Discovery never reports the actual value here, so unless the expected value is
              // literally "Non-Compliant" the rule fails and remediation runs on each evaluation.
              discoveryScript = "Write-Output \"Non-Compliant\"";
              MIKSiamXml putXmlWithPassword = new MIKSiamXml();
              MIKSiamXml putXML = new MIKSiamXml();
              putXmlWithPassword.CreateSiamPutXmlWithPassword(generalKey, propertyValue, password);
              // complianceXML accumulates a password put for every writable property under its
              // provider class; GenerateCompleteXMLString combines them after the loop.
              complianceXML.CreateSiamPutXmlWithPassword(generalKey, propertyValue, password);
              remediationXMLString = FormatXMLString(putXmlWithPassword.GetXMLString());
              Dictionary<string, List<authStringProperties>> propertyAuthString = new Dictionary<string, List<authStringProperties>>();


              // Rollback XML is produced only when CheckForP21Keys succeeds; otherwise
              // rollbackXMLString stays empty for the remediation generator.
              if (MIKCore.GetInstance().CheckForP21Keys() == MIKResult.SUCCESS)
              {
                // The signatures are delivered by filling propertyAuthString, a fresh dictionary
                // per property, so its Add of the property name cannot collide.
                AuthKeyGeneration(propertyBIOSName, generalKey, propertyValue.ToString(), rollbackString, propertyAuthString);
                putXML.CreateSiamPutXMLWithRollBack(propertyAuthString, generalKey, propertyValue, authString);
                rollbackXMLString = FormatXMLString(putXML.GetXMLString());
              }

              remediationScript = psGenerator.GenerateBEAMPSRemediationContent(featureType, sPluginName, providerInfo, discoveryXMLString, remediationXMLString, rollbackXMLString, generalKey, propertyValue, propertyEnforcement, propertyAccessMode.ToString(), policyGUID, policyVersion);
            }
            // Case where the property is read and write
            else
            {
              // Read-write properties get the same password put and optional signed rollback as
              // write-only ones, but also a real discovery script.
              MIKSiamXml putXmlWithPassword = new MIKSiamXml();
              MIKSiamXml putXML = new MIKSiamXml();
              putXmlWithPassword.CreateSiamPutXmlWithPassword(generalKey, propertyValue, password);
              complianceXML.CreateSiamPutXmlWithPassword(generalKey, propertyValue, password);
              remediationXMLString = FormatXMLString(putXmlWithPassword.GetXMLString());

              Dictionary<string, List<authStringProperties>> propertyAuthString = new Dictionary<string, List<authStringProperties>>();

              if (MIKCore.GetInstance().CheckForP21Keys() == MIKResult.SUCCESS)
              {
                AuthKeyGeneration(propertyBIOSName, generalKey, propertyValue.ToString(), rollbackString, propertyAuthString);
                putXML.CreateSiamPutXMLWithRollBack(propertyAuthString, generalKey, propertyValue, authString);
                rollbackXMLString = FormatXMLString(putXML.GetXMLString());
              }

              discoveryScript = psGenerator.GeneratePSDiscoveryContent(featureType, sPluginName, providerInfo, generalKey, propertyValue, discoveryXMLString, propertyEnforcement, propertyAccessMode.ToString(), policyGUID, policyVersion);
              remediationScript = psGenerator.GenerateBEAMPSRemediationContent(featureType, sPluginName, providerInfo, discoveryXMLString, remediationXMLString, rollbackXMLString, generalKey, propertyValue, propertyEnforcement, propertyAccessMode.ToString(), policyGUID, policyVersion);
            }
          }
        }
        // Any branch that leaves a script unset aborts the whole initialisation, leaving earlier
        // properties already in ciPropertiesDictionary.
        if (discoveryScript == null || remediationScript == null)
        {
          return ReturnType.FAILURE;
        }
        // Each setting is a string-typed script setting named after the property, and the rule
        // compares the discovery output to the expected value.
        ScriptCISetting ciSetting = new ScriptCISetting(generalKey, CISettingType.SCRIPT, DataType.String, discoveryScript, remediationScript);
        CIComplianceRule ciRule = new CIComplianceRule(generalKey, ExpressionOperator.IsEquals, propertyValue);
        CIProperty <ScriptCISetting> ciProperty = new CIProperty<ScriptCISetting>(ciSetting, ciRule);

        ciPropertiesDictionary.Add(generalKey, ciProperty);
      }
      // Runs only after every property is processed, so the combined XML covers all writable
      // properties.
      GenerateCompleteXMLString(compliancedictionary);
      AddUnmanageProperties(pluginPropertiesDictionary, this);
      return ReturnType.SUCCESS;
    }

    /// <summary>
    /// Signs BIOS setting/value pairs. For each setting definition, the property value is mapped to
    /// its actual BIOS values and each (setting name, value) pair gets a BEAM signature. The list
    /// is stored under propertyName in the caller's dictionary, which is also returned; a
    /// propertyName already present makes Add throw.
    /// </summary>
    public Dictionary<string, List<authStringProperties>> AuthKeyGeneration(List<AliasSetting.SettingDefinition> propertyBIOSName, 
                                                                            string propertyName, 
                                                                            string propertyValue,
                                                                            string authString,
                                                                            Dictionary<string, List<authStringProperties>> propertyAuthString)
    {
      authStringProperties authPropertyList;
      List<string> actualSettingValue;
      BEAMKeyManager BEAMKM = BEAMKeyManager.Instance(miksccm);
      List<authStringProperties> authPropertiesList = new List<authStringProperties>();
      // With two setting definitions and a value that maps to three actual values, six signed
      // entries are produced; the value list is recomputed for each definition with the same
      // arguments.
      foreach (AliasSetting.SettingDefinition authValue in propertyBIOSName)
      {
        actualSettingValue = AliasUtils.GetActualSettingValueList(propertyName, propertyValue);
        foreach (string actualValue in actualSettingValue)
        {
          authPropertyList = new authStringProperties();
          authPropertyList.actualBIOSName = authValue.Name;
          authPropertyList.actualBIOSValue = actualValue;
          BCUSetting MySetting =
                    new BCUSetting(authValue.Name, actualValue);
          // GenerateBEAMSignature fills in the signature for the one-entry dictionary, and it is
          // read back by the same key; the seeded value is whatever the new object starts with.
          Dictionary<BCUSetting, string> bcucert = new Dictionary<BCUSetting, string>();
          bcucert.Add(MySetting, authPropertyList.authString);
          BEAMKM.GenerateBEAMSignature(bcucert);
          authPropertyList.authString = bcucert[MySetting];
          authPropertiesList.Add(authPropertyList);
        }
      }
      propertyAuthString.Add(propertyName, authPropertiesList);
      return propertyAuthString;
    }

    /// <summary>
    ///   Package the CIProperties and Plugin Properties dictionaries to be used by the SDK
    /// </summary>
    /// <param name="pluginPropertiesDictionary">Plugin properties dictionary</param>
    /// <param name="removeNonPluginProperties">[Optional] Remove non-plugin properties from Plugin Property dictionary (Default: true)</param>
    /// <returns>
    ///   Return:
    ///     0 - Success
    ///     any other value - Failure
    /// </returns>
    public override ReturnType PackagePluginProperties(Dictionary<string, object> pluginPropertiesDictionary, bool removeNonPluginProperties = true)
    {
      // Check and parse enforcement string
      if (!pluginPropertiesDictionary.TryGetValue("EnforcementKeyValueString", out dynamic enforcementKeyValue))
      {
        // A missing string is logged and treated as empty, so every property later gets the
        // defaults true and RD_WR.
        log.Error("Unable to retrieve EnforcementKeyValueString parameter");
        enforcementKeyValue = "";
      }

      // Check and parse AccessMode string
      if (!pluginPropertiesDictionary.TryGetValue("AccessModeKeyValueString", out dynamic accessModeKeyValue))
      {
        log.Error("Unable to retrieve AccessModeKeyValueString parameter");
        accessModeKeyValue = "";
      }

      Dictionary<string, bool> enforcementDictionary = new Dictionary<string, bool>();
      if (!enforcementKeyValue.Equals(""))
      {
        // Expects "name=value" pairs joined by commas; names must not contain ',' or '='. A pair
        // without '=' throws on index 1, a repeated name throws in Add, and Convert.ToBoolean
        // accepts "True"/"False" in any case.
        string[] enforcementValues = ((string)enforcementKeyValue).Split(',');
        foreach (string temp in enforcementValues)
        {
          string[] enforcementKeyValuePairs = temp.Split('=');
          enforcementDictionary.Add(enforcementKeyValuePairs[0], System.Convert.ToBoolean(enforcementKeyValuePairs[1]));
        }
      }

      Dictionary<string, PropertyAccessMode> accessModeDictionary = new Dictionary<string, PropertyAccessMode>();
      if (!accessModeKeyValue.Equals(""))
      {
        string[] accessModeValues = ((string)accessModeKeyValue).Split(',');
        foreach (string temp in accessModeValues)
        {
          string[] accessModeKeyValuePairs = temp.Split('=');
          // An unparseable access mode falls back to RD_WR rather than failing.
          bool accessModeParsed = Enum.TryParse<PropertyAccessMode>(accessModeKeyValuePairs[1], out PropertyAccessMode accessModeParameterValue);
          if (!accessModeParsed)
          {
            accessModeParameterValue = PropertyAccessMode.RD_WR;
          }
          accessModeDictionary.Add(accessModeKeyValuePairs[0], accessModeParameterValue);
        }
      }

      // The keys are copied because entries are removed or replaced in the loop, which would break
      // enumeration of the dictionary itself.
      List<String> pluginPropertiesKeys = new List<string>(pluginPropertiesDictionary.Keys);

      foreach (string pluginKey in pluginPropertiesKeys)
      {
        // With removeNonPluginProperties false the bookkeeping entries are kept as they are,
        // unwrapped.
        if (addOnPluginPropertiesStoreList.ContainsKey(pluginKey))
        {
          if (removeNonPluginProperties)
          {
            pluginPropertiesDictionary.Remove(pluginKey);
          }
        }
        else
        {
          // Keys missing from the parsed strings, such as plain string values from initialisation,
          // are logged and default to enforced.
          if (!enforcementDictionary.TryGetValue(pluginKey, out bool propertyEnforcement))
          {
            log.Error("Unable to retrieve enforcement parameter from enforcement dictionary");
            propertyEnforcement = true;
          }

          if (!accessModeDictionary.TryGetValue(pluginKey, out PropertyAccessMode propertyAccessMode))
          {
            log.Error("Unable to retrieve Access Mode parameter from Access Mode dictionary");
            propertyAccessMode = PropertyAccessMode.RD_WR;
          }

          // The raw stored value becomes the BCUData value, restoring the shape
          // InitializeCISettingsDictionary expects on its next call.
          BCUData accessor = new BCUData(propertyEnforcement, propertyAccessMode, pluginPropertiesDictionary[pluginKey]);
          pluginPropertiesDictionary[pluginKey] = accessor;
        }
      }

      // Unmanage entries are stripped only after wrapping, so they are also wrapped before
      // removal.
      RemoveUnmanageProperties(pluginPropertiesDictionary);
      return ReturnType.SUCCESS;
    }
  }
}
