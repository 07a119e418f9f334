/*
 * Holds the plain data that describes configuration item settings, their compliance rules and the
 * configuration items and baselines built from them. CISetting<T> is the self-typed base that the
 * WQL and script setting kinds derive from, so GetCISetting hands back the concrete subclass.
 * CIProperty<T> pairs one such setting with one CIComplianceRule, while ConfigurationItemInfo and
 * ConfigurationBaselineInfo wrap the Configuration Manager SDK's ConfigurationItem and
 * BaselineConfigurationItem objects. Every field is public and set straight from constructor
 * arguments, with no checks.
 */
using System.Collections.Generic;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Configurations;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// Each subclass passes itself as T (WQLCISetting : CISetting&lt;WQLCISetting&gt;), which lets
    /// shared code return the exact subclass without casting at the call site.
    /// </summary>
    public abstract class CISetting<T> where T : CISetting<T>
    {
        public string settingName;
        public DataType dataType;

        /// <summary>
        /// The cast succeeds for subclasses that name themselves as T; a class declaring
        /// CISetting&lt;SomeOtherSetting&gt; would make this getter throw InvalidCastException.
        /// </summary>
        public T GetCISetting { get { return (T)this; } }

        /// <summary>
        /// SCRIPT is only the default here; both subclass constructors overwrite it with the
        /// caller's value.
        /// </summary>
        public CISettingType settingType = CISettingType.SCRIPT;
    }

    /// <summary>
    /// Describes a setting whose value is read from a WMI class property, named by namespace, class
    /// and property.
    /// </summary>
    public class WQLCISetting:CISetting<WQLCISetting>
    {
        public string providerNamespace;
        public string providerClassName;
        public string providerProperty;

        public WQLCISetting(string name, CISettingType settingType, DataType dataType, string providerNamespace, string providerClassName, string providerProperty)
        {
            settingName = name;
            this.settingType = settingType;
            this.dataType = dataType;
            this.providerNamespace = providerNamespace;
            this.providerClassName = providerClassName;
            this.providerProperty = providerProperty;
        }
    }

    /// <summary>
    /// Carries discovery and remediation script text as strings, stored exactly as given.
    /// </summary>
    public class ScriptCISetting : CISetting<ScriptCISetting>
    {
        public string discoveryScriptContents;
        public string remediationScriptContents;

        public ScriptCISetting(string strPropertyName, CISettingType cisettingtype, DataType datatype, string discoveryContent, string remediationContent)
        {
            this.settingName = strPropertyName;
            this.settingType = cisettingtype;
            this.dataType = datatype;
            this.discoveryScriptContents = discoveryContent;
            this.remediationScriptContents = remediationContent;
        }
    }

    /// <summary>
    /// The operator compares the setting's discovered value with propertyValue, which is typed
    /// object so it can hold whatever value type the setting's DataType calls for.
    /// </summary>
    public class CIComplianceRule
    {
        public string complianceName;
        public ExpressionOperator expressionOperator;
        public object propertyValue;

        public CIComplianceRule(string complianceName, ExpressionOperator expressionOperator, object propertyValue)
        {
            this.complianceName = complianceName;
            this.expressionOperator = expressionOperator;
            this.propertyValue = propertyValue;
        }

        /// <summary>
        /// The form the newer plugins call: the leading type names the kind of rule they build;
        /// the rule compares the same way.
        /// </summary>
        public CIComplianceRule(System.Type ruleType, string complianceName, ExpressionOperator expressionOperator, object propertyValue)
            : this(complianceName, expressionOperator, propertyValue)
        {
        }
    }

    /// <summary>
    /// The same constraint as CISetting&lt;T&gt;, so only a self-typed setting can be paired with a
    /// rule.
    /// </summary>
    public class CIProperty<T> where T : CISetting<T>
    {
        public T ciSetting;
        public CIComplianceRule ciComplianceRule;

        public CIProperty(T ciSetting, CIComplianceRule ciComplianceRule)
        {
            this.ciSetting = ciSetting;
            this.ciComplianceRule = ciComplianceRule;
        }

    }

    public class ConfigurationItemInfo
    {
        public string configurationItemName;
        public string featureType;
        public ConfigurationItem configurationItem;

        public ConfigurationItemInfo(string configurationItemName, string featureType, ConfigurationItem configurationItem)
        {
            this.configurationItemName = configurationItemName;
            this.featureType = featureType;
            this.configurationItem = configurationItem;
        }

    }

    public class ConfigurationBaselineInfo
    {
        public BaselineConfigurationItem configurationBaseline;
        /// <summary>
        /// The caller's list is stored by reference, so items added to it later also show up here.
        /// </summary>
        public List<ConfigurationItemInfo> configurationItemInfoList;

        public ConfigurationBaselineInfo(BaselineConfigurationItem configurationBaseline, List<ConfigurationItemInfo> configurationItemInfoList)
        {
            this.configurationBaseline = configurationBaseline;
            this.configurationItemInfoList = configurationItemInfoList;
        }



    }
}
