// Stand-in for the management server's SDK (configuration item object model), written from the
// project's callers. The objects keep what the code puts in them; ConsoleDcmConnection stores
// them on the in-memory server as SMS_ConfigurationItem (and, for baselines,
// SMS_ConfigurationBaselineInfo) instances and gives the same objects back.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.ConfigurationManagement.AdminConsole.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules;

namespace Microsoft.ConfigurationManagement.DesiredConfigurationManagement
{
    /// <summary>Item types; the numbers are the CIType_ID the server stores (2 = baseline).</summary>
    public enum ConfigurationItemType
    {
        Application = 1,
        Baseline = 2,
        Setting = 3,
    }

    public enum ConfigurationItemSettingSourceType
    {
        WQL,
        Script,
        Registry,
    }

    public enum ConfigurationItemSettingMethodType
    {
        Value,
    }

    public enum ScriptingLanguage
    {
        PowerShell,
    }

    public enum RegistryRootKey
    {
        LocalMachine,
    }

    public interface IDcmStoreConnection
    {
        void StoreNewItem(ConfigurationItem item);
        ConfigurationItem GetConfigurationItem(string authoringScopeId, string logicalName, int version);
    }

    public class CustomCollection<T> : Collection<T>
    {
    }

    /// <summary>A configuration item: its settings, compliance rules and platform condition.</summary>
    public class ConfigurationItem
    {
        internal ConfigurationItem(ConfigurationItemType type, string authoringScopeId)
        {
            Type = type;
            AuthoringScopeId = authoringScopeId;
            LogicalName = (type == ConfigurationItemType.Baseline ? "Baseline_" : type + "_") + Guid.NewGuid().ToString("D");
            Settings = new SettingGroup();
            Rules = new CustomCollection<Rule>();
        }

        /// <summary>A new, not yet stored item in the authoring scope of the connection's server.</summary>
        public static ConfigurationItem CreateNew(IDcmStoreConnection connection, ConfigurationItemType type)
        {
            string scopeId = ((ConsoleDcmConnection)connection).Store.AuthoringScopeId;
            return type == ConfigurationItemType.Baseline ? new BaselineConfigurationItem(scopeId) : new ConfigurationItem(type, scopeId);
        }

        public ConfigurationItemType Type { get; private set; }
        public string AuthoringScopeId { get; private set; }
        public string LogicalName { get; private set; }
        public string Name { get; set; }
        public int Version { get; internal set; }
        public SettingGroup Settings { get; private set; }
        public CustomCollection<Rule> Rules { get; private set; }
        public PlatformApplicabilityConditionRule PlatformApplicabilityCondition { get; set; }
        /// <summary>
        /// This ID is the scope and logical name only, so UniqueID equals ModelName. The server's
        /// CI_UniqueID also ends in the version, so here every version of an item shares one ID.
        /// </summary>
        public string UniqueID => AuthoringScopeId + "/" + LogicalName;
        public string ModelName => UniqueID;
    }

    public class SettingGroup
    {
        public SettingGroup()
        {
            ChildSimpleSettings = new CustomCollection<SimpleSetting>();
        }

        public CustomCollection<SimpleSetting> ChildSimpleSettings { get; private set; }
    }

    /// <summary>A baseline: references to the items it requires, and its deployments on the server.</summary>
    public class BaselineConfigurationItem : ConfigurationItem
    {
        internal BaselineConfigurationItem(string authoringScopeId) : base(ConfigurationItemType.Baseline, authoringScopeId)
        {
            RequiredItems = new CustomCollection<ConfigurationItemReference>();
        }

        internal ConsoleDcmConnection Connection { get; set; }
        public CustomCollection<ConfigurationItemReference> RequiredItems { get; private set; }
        public IEnumerable<ConfigurationItemReference> ConfigurationItemReferences => RequiredItems;
        public bool ApplicableOnAllOperatingSystems { get; set; }

        /// <summary>The SMS_BaselineAssignment instances on the server that assign this baseline.</summary>
        public IEnumerable<BaselineAssignment> Assignments
        {
            get
            {
                if (Connection == null)
                {
                    return Enumerable.Empty<BaselineAssignment>();
                }
                return Connection.Store.Of("SMS_BaselineAssignment")
                    .FindAll(ServerStore.Having("AssignedCI_UniqueID", UniqueID))
                    .Select(a => new BaselineAssignment(a["CollectionName"].StringValue))
                    .ToList();
            }
        }
    }

    public class BaselineAssignment
    {
        internal BaselineAssignment(string collectionName)
        {
            CollectionName = collectionName;
        }

        public string CollectionName { get; private set; }
    }

    public class ConfigurationItemReference
    {
        public ConfigurationItemReference(string authoringScopeId, string logicalName, int packageVersion, ConfigurationItemType type)
        {
            AuthoringScopeId = authoringScopeId;
            LogicalName = logicalName;
            PackageVersion = packageVersion;
            Type = type;
        }

        public string AuthoringScopeId { get; private set; }
        public string LogicalName { get; private set; }
        public int PackageVersion { get; private set; }
        public ConfigurationItemType Type { get; private set; }
    }

    /// <summary>A setting of an item; each kind says where the client reads the value.</summary>
    public abstract class SimpleSetting
    {
        protected SimpleSetting(ConfigurationItemSettingSourceType sourceType)
        {
            SourceType = sourceType;
            LogicalName = sourceType + "Setting_" + Guid.NewGuid().ToString("D");
        }

        public string LogicalName { get; private set; }
        public string Name { get; set; }
        public DataType SettingDataType { get; set; }
        public ConfigurationItemSettingSourceType SourceType { get; private set; }
    }

    public class ScriptDefinition
    {
        public ScriptingLanguage ScriptLanguage { get; set; }
        public string Script { get; set; }
    }

    public class ScriptSetting : SimpleSetting
    {
        public ScriptSetting(ConfigurationItem owner) : base(ConfigurationItemSettingSourceType.Script)
        {
        }

        public ScriptDefinition DiscoveryScript { get; set; }
        public ScriptDefinition RemediationScript { get; set; }
    }

    public class WqlQuerySetting : SimpleSetting
    {
        public WqlQuerySetting(ConfigurationItem owner) : base(ConfigurationItemSettingSourceType.WQL)
        {
        }

        public string WqlClass { get; set; }
        public string WqlNamespace { get; set; }
        public string WqlProperty { get; set; }
    }

    public class RegistrySetting : SimpleSetting
    {
        public RegistrySetting(ConfigurationItem owner) : base(ConfigurationItemSettingSourceType.Registry)
        {
        }

        public RegistryRootKey RootKey { get; set; }
        public string Key { get; set; }
        public string ValueName { get; set; }
        public bool Is64Bit { get; set; }
        public bool CreateMissingPath { get; set; }
    }
}

namespace Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators
{
    public enum ExpressionOperator
    {
        IsEquals,
        OneOf,
    }
}

namespace Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions
{
    using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;

    public enum DataType
    {
        String,
        Int64,
    }

    public abstract class ExpressionBase
    {
    }

    /// <summary>An operator applied to its operands (setting reference first, constant second).</summary>
    public class Expression : ExpressionBase
    {
        public Expression(ExpressionOperator op, CustomCollection<ExpressionBase> operands)
        {
            Operator = op;
            Operands = operands;
        }

        public ExpressionOperator Operator { get; private set; }
        public CustomCollection<ExpressionBase> Operands { get; private set; }
    }

    public class ConstantValue : ExpressionBase
    {
        public ConstantValue(DataType dataType)
        {
            DataType = dataType;
        }

        public ConstantValue(string value, DataType dataType) : this(dataType)
        {
            Value = value;
        }

        public DataType DataType { get; private set; }
        public string Value { get; set; }
    }

    /// <summary>Points at a setting of an item by scope, item, version and setting logical name.</summary>
    public class SettingReference : ExpressionBase
    {
        public SettingReference(string authoringScopeId, string logicalName, int version, string settingLogicalName, DataType dataType, ConfigurationItemSettingSourceType sourceType, bool isPlatformSetting)
        {
            AuthoringScopeId = authoringScopeId;
            LogicalName = logicalName;
            Version = version;
            SettingLogicalName = settingLogicalName;
            SettingDataType = dataType;
        }

        public string AuthoringScopeId { get; private set; }
        public string LogicalName { get; private set; }
        public int Version { get; private set; }
        public string SettingLogicalName { get; private set; }
        public DataType SettingDataType { get; private set; }
        public ConfigurationItemSettingMethodType MethodType { get; set; }
    }

    /// <summary>A platform named by its rule ID, e.g. "Windows/All_Windows_Client_Server"; nothing reads it back.</summary>
    public class RuleExpression : ExpressionBase
    {
        public RuleExpression(string ruleId)
        {
        }
    }

    public class OperatingSystemExpression : ExpressionBase
    {
        public OperatingSystemExpression(ExpressionOperator op, CustomCollection<RuleExpression> operands)
        {
            Operator = op;
            Operands = operands;
        }

        public ExpressionOperator Operator { get; private set; }
        public CustomCollection<RuleExpression> Operands { get; private set; }
    }
}

namespace Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules
{
    using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;

    public enum NoncomplianceSeverity
    {
        None,
        Warning,
    }

    public class Annotation
    {
        public Annotation(string displayName, string description, params object[] details)
        {
            DisplayName = displayName;
            Description = description;
        }

        public string DisplayName { get; private set; }
        public string Description { get; private set; }
    }

    /// <summary>A compliance rule: a named expression (its severity and annotation are not read back).</summary>
    public class Rule
    {
        public Rule(string name, NoncomplianceSeverity severity, Annotation annotation, Expression expression)
        {
            Name = name;
            Expression = expression;
        }

        public string Name { get; set; }
        public Expression Expression { get; private set; }
        public bool MarkRuleNonCompliantWhenSettingIsMissing { get; set; }

        /// <summary>The second operand of the expression: the value the setting is compared with.</summary>
        public ExpressionBase SecondOperand => Expression.Operands.Count > 1 ? Expression.Operands[1] : null;
    }

    public class PlatformApplicabilityConditionRule
    {
        public PlatformApplicabilityConditionRule(OperatingSystemExpression expression)
        {
            Expression = expression;
        }

        public OperatingSystemExpression Expression { get; private set; }
    }
}

namespace Microsoft.ConfigurationManagement.AdminConsole.DesiredConfigurationManagement
{
    using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;

    /// <summary>Stores configuration items on the connection's server and reads them back.</summary>
    public class ConsoleDcmConnection : IDcmStoreConnection
    {
        private static readonly string[] StoredClasses = { "SMS_ConfigurationItem", "SMS_ConfigurationBaselineInfo" };
        private readonly ConnectionManagerBase connection;

        public ConsoleDcmConnection(ConnectionManagerBase connection, object owner)
        {
            this.connection = connection;
        }

        internal ServerStore Store => connection.Store;

        /// <summary>Stores the item as a new version; baselines are also listed as SMS_ConfigurationBaselineInfo.</summary>
        public void StoreNewItem(ConfigurationItem item)
        {
            item.Version++;
            Store.Models[item.UniqueID] = item;
            BaselineConfigurationItem baseline = item as BaselineConfigurationItem;
            if (baseline != null)
            {
                baseline.Connection = this;
            }
            foreach (string className in baseline != null ? StoredClasses : StoredClasses.Take(1))
            {
                WqlResultObject stored = Store.Of(className).Find(ServerStore.Having("CI_UniqueID", item.UniqueID));
                // The ID carries no version, so storing an item again finds its earlier row and
                // rewrites it with the new CIVersion. The server adds a row per version instead.
                IResultObject instance = stored != null ? stored.CopyFor(connection) : connection.CreateInstance(className);
                instance["CI_UniqueID"].StringValue = item.UniqueID;
                instance["ModelName"].StringValue = item.ModelName;
                instance["LocalizedDisplayName"].StringValue = item.Name;
                instance["CIType_ID"].IntegerValue = (int)item.Type;
                instance["CIVersion"].IntegerValue = item.Version;
                instance["IsLatest"].BooleanValue = true;
                instance.Put();
            }
        }

        /// <summary>The stored item (its latest version); null when the server has none.</summary>
        public ConfigurationItem GetConfigurationItem(string authoringScopeId, string logicalName, int version)
        {
            object item;
            // The version argument is not looked at. One object is kept per scope and logical
            // name, so any version asked for gives the newest, unlike the server, which keeps each
            // version.
            return Store.Models.TryGetValue(authoringScopeId + "/" + logicalName, out item) ? item as ConfigurationItem : null;
        }
    }
}
