using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.ConfigurationManagement.AdminConsole.DesiredConfigurationManagement;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.DataTypes;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using System.Management;

using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using IXVEVO.Server.MIK.Common;

namespace IXVEVO.Server.MIK.SDKCore
{
    public partial class MIKCI : MIKClientSettings
    {
        /// <summary>
        /// Static, so every instance shares it, and each constructor assigns it again; it is null
        /// until the first MIKCI is built, and the instance methods log through it without checking
        /// for null.
        /// </summary>
        private static IXVEVO.Server.MIK.Logger.ILogger log = null;

        /// <summary>
        /// Source of the connection flag m_bIsConnected, the WMI connection from
        /// GetConnectionObject and the query runner RunQuery; the same object is also handed to the
        /// base class.
        /// </summary>
        private MIKSCCM m_MIKSCCM = null;

        /// <summary>
        /// The MIKSCCM object is held as given; whether it is connected is checked on each call,
        /// not here.
        /// </summary>
        public MIKCI(MIKSCCM mikSCCM)
            : base(mikSCCM)
        {
            log = IXVEVO.Server.MIK.Logger.LogService.GetInstance();
            m_MIKSCCM = mikSCCM;
        }

        /// <summary>
        /// Prepares a value for a single-quoted WQL string literal. Backslashes are doubled before
        /// quotes are escaped, because the other order would double the backslash just added in
        /// front of each quote. Example: a\b'c becomes a\\b\'c. Null comes back as null, and
        /// String.Format then inserts it as an empty string.
        /// </summary>
        private static string EscapeWqlString(string value)
        {
            if (value == null)
            {
                return null;
            }
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Writes one Flags value to the compliance settings client agent component of the given
        /// site. Both a missing connection and an SmsException give MIK_ERROR_BAD_INPUT; exceptions
        /// of other types are not caught here and reach the caller.
        /// </summary>
        public IXVEVO.Server.MIK.Common.ReturnType EnableDisableDCMClientAgent(string sSiteCode, ComplianceSettingStatus enableDisableFlag)
        {
            if (!this.m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return ReturnType.MIK_ERROR_BAD_INPUT;
            }

            ConnectionManagerBase connectionObject = this.m_MIKSCCM.GetConnectionObject();

            if (enableDisableFlag == ComplianceSettingStatus.DISABLE)
            {
                log.Info("Disabling the Compliance Settings Client Agent");
            }
            else
            {
                log.Info("Enabling the Compliance Settings Client Agent");
            }

            try
            {
                // The same Flags value goes to the two instances whose keys differ only in
                // FileType (1 and 2). Each Put is a separate write, so if the second one fails the
                // first change stays on the server.
                for (int fileType = 1; fileType <= 2; ++fileType)
                {
                    // The object path names the instance by all four of its key properties;
                    // sSiteCode is placed between the quotes as given.
                    string sClientAgent = String.Format("SMS_SCI_ClientComp.FileType={0},ItemType='Client Component',SiteCode='{1}',ItemName='Configuration Management Agent'", fileType, sSiteCode);
                    IResultObject resultObject = connectionObject.GetInstance(sClientAgent);
                    ComplianceSettingStatus complianceSettingEnabled = enableDisableFlag;
                    // The enum is cast to int and formatted with "D", so Flags gets the plain
                    // decimal digits of that member's value and nothing else.
                    resultObject["Flags"].StringValue = ((int)enableDisableFlag).ToString("D");
                    resultObject.Put();
                }
                return ReturnType.SUCCESS;
            }
            catch (SmsException ex)
            {
                log.Error("Exception occurred while enabling/disabling configuration management hardware inventory client agent", ex);
                return ReturnType.MIK_ERROR_BAD_INPUT;
            }
        }

        /// <summary>
        /// Builds a new Setting-type configuration item with one setting and one rule for each
        /// plugin entry, limits it to the platform rule from
        /// GeneratePlatformApplicabilityConditionRule and stores it. It returns the stored item, or
        /// null when there is no connection or any step throws; in that case nothing has been
        /// stored, since storing is the last step.
        /// </summary>
        public ConfigurationItem CreateConfigurationItem(String configurationItemName, MIKPlugin mikPlugin)
        {
            log.Info(String.Format("Inside {0} function", System.Reflection.MethodBase.GetCurrentMethod().Name));

            if (!this.m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return null;
            }

            var conn = this.m_MIKSCCM.GetConnectionObject();
            ConfigurationItem cpCITest = null;
            try
            {
                // Wraps the WMI connection in a compliance store connection; the item below is
                // created against it and stored through it.
                IDcmStoreConnection consoleDcmConnection = new Microsoft.ConfigurationManagement.AdminConsole.DesiredConfigurationManagement.ConsoleDcmConnection(conn, null);
                // CreateNew only builds the item in memory; it reaches the server at StoreNewItem
                // below.
                cpCITest = ConfigurationItem.CreateNew(consoleDcmConnection, ConfigurationItemType.Setting);
                cpCITest.Name = configurationItemName;

                // Each entry adds one setting and, when the rule can be built, one compliance
                // rule. An entry that fails throws to the catch below, so nothing is stored.
                foreach (var x in mikPlugin.ciPropertiesDictionary)
                {
                    this.CreateSettingAndComplianceRule(ref cpCITest,x);
                }

                // Every item built here gets the same applicability rule, whatever the plugin.
                Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules.PlatformApplicabilityConditionRule platformApplicabilityConditionRule = GeneratePlatformApplicabilityConditionRule();
                cpCITest.PlatformApplicabilityCondition = platformApplicabilityConditionRule;

                // Reached only when every entry and the platform rule have been added without an
                // exception.
                consoleDcmConnection.StoreNewItem(cpCITest);
            }
            catch (Exception ex)
            {
                // Callers that read members of the result without checking for null get a
                // NullReferenceException; both baseline methods below then fall into their own
                // catch blocks.
                log.Error("Exception occurred", ex);
                return null;
            }
            return cpCITest;
        }

        /// <summary>
        /// Chooses the setting kind from the runtime type name of settingPair.Value.ciSetting.
        /// Types other than WQLCISetting and ScriptCISetting add nothing. settingPair is dynamic,
        /// so member names are resolved only at run time, and a missing member throws here; the
        /// exception is logged below and thrown again to the caller.
        /// </summary>
        private void CreateSettingAndComplianceRule(ref ConfigurationItem configurationItem, dynamic settingPair)
        {
            try
            {
                // Stays null if the runtime type name matches neither branch, and the method then
                // adds nothing.
                Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules.Rule settingRule = null;
                // The kind is chosen by the simple type name, so only the namespace-free class
                // name decides which branch runs.
                if (settingPair.Value.ciSetting.GetType().Name.Equals("WQLCISetting"))
                {
                    // The cast needs settingPair.Value to be exactly CIProperty<WQLCISetting>;
                    // anything else throws InvalidCastException, which the catch below logs and
                    // throws again.
                    CIProperty<WQLCISetting> ciProperty = (CIProperty<WQLCISetting>)settingPair.Value;
                    // The setting is created with its parent item, and its LogicalName is what
                    // CreateComplianceRule later puts into the setting reference.
                    Microsoft.ConfigurationManagement.DesiredConfigurationManagement.WqlQuerySetting wqlQuerySetting1 = new Microsoft.ConfigurationManagement.DesiredConfigurationManagement.WqlQuerySetting(configurationItem);
                    wqlQuerySetting1.SettingDataType = ciProperty.ciSetting.dataType;
                    wqlQuerySetting1.WqlClass = ciProperty.ciSetting.providerClassName;
                    wqlQuerySetting1.WqlNamespace = ciProperty.ciSetting.providerNamespace;
                    wqlQuerySetting1.WqlProperty = ciProperty.ciSetting.providerProperty;
                    wqlQuerySetting1.Name = ciProperty.ciSetting.settingName;
                    // The setting is added before its rule is built, so if no rule comes back the
                    // item still keeps this setting, just without a rule for it.
                    configurationItem.Settings.ChildSimpleSettings.Add((Microsoft.ConfigurationManagement.DesiredConfigurationManagement.SimpleSetting)wqlQuerySetting1);
                    // CreateComplianceRule repeats the same type-name test on the same object, so
                    // it takes the WQL branch there too.
                    settingRule = CreateComplianceRule(configurationItem, wqlQuerySetting1, ciProperty);
                    if (settingRule == null)
                    {
                        log.Error("Unable to create compliance rule");
                        return;
                    }
                    // Rules are added in the order of the plugin dictionary, one per entry.
                    configurationItem.Rules.Add(settingRule);
                }
                else if(settingPair.Value.ciSetting.GetType().Name.Equals("ScriptCISetting"))
                {
                    // As in the WQL branch, the cast needs exactly CIProperty<ScriptCISetting>, or
                    // it throws.
                    CIProperty<ScriptCISetting> ciProperty = (CIProperty<ScriptCISetting>)settingPair.Value;
                    Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ScriptSetting scriptSetting1 = new Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ScriptSetting(configurationItem);
                    scriptSetting1.SettingDataType = ciProperty.ciSetting.dataType;
                    scriptSetting1.Name = ciProperty.ciSetting.settingName;
                    Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ScriptDefinition scriptDefinitionDiscovery = new Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ScriptDefinition();
                    // Both the discovery and the remediation script are marked as PowerShell
                    // whatever their text holds.
                    scriptDefinitionDiscovery.ScriptLanguage = Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ScriptingLanguage.PowerShell;
                    // The discovery script text is taken as given from the plugin setting.
                    scriptDefinitionDiscovery.Script = ciProperty.ciSetting.discoveryScriptContents;
                    scriptSetting1.DiscoveryScript = scriptDefinitionDiscovery;
                    Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ScriptDefinition scriptDefinitionRemediation = new Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ScriptDefinition();
                    scriptDefinitionRemediation.ScriptLanguage = Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ScriptingLanguage.PowerShell;
                    // A remediation script definition is always attached, with whatever text the
                    // plugin holds.
                    scriptDefinitionRemediation.Script = ciProperty.ciSetting.remediationScriptContents;
                    scriptSetting1.RemediationScript = scriptDefinitionRemediation;
                    configurationItem.Settings.ChildSimpleSettings.Add((Microsoft.ConfigurationManagement.DesiredConfigurationManagement.SimpleSetting)scriptSetting1);
                    // The rule produced here compares against this script setting with the Script
                    // source type.
                    settingRule = this.CreateComplianceRule(configurationItem, scriptSetting1, ciProperty);
                    if (settingRule == null)
                    {
                        log.Error("Unable to create compliance rule");
                        return;
                    }
                    configurationItem.Rules.Add(settingRule);
                }
            }
            catch(Exception ex)
            {
                log.Error("Exception occurred", ex);
                // A bare throw rethrows with the stack trace kept, so CreateConfigurationItem and
                // ModifyPolicy see the exception and skip their store step.
                throw;
            }
        }

        /// <summary>
        /// Builds one rule that compares the given setting, read as a String, with the plugin's
        /// expected value, using the plugin's operator. It returns null only when the runtime type
        /// name of ciProperty.ciSetting is neither WQLCISetting nor ScriptCISetting. The rule Name
        /// becomes complianceName, which is how the read methods at the bottom find stored values
        /// again.
        /// </summary>
        private Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules.Rule CreateComplianceRule(ConfigurationItem configurationItem, Microsoft.ConfigurationManagement.DesiredConfigurationManagement.SimpleSetting setting, dynamic ciProperty)
        {
            Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules.Annotation annotation = null;
            CIComplianceRule ciComplianceRule = null;
            Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.SettingReference settingReference = null;

            // ciProperty is dynamic, so the member lookups and the casts below are resolved at run
            // time and throw there if they do not fit.
            if (ciProperty.ciSetting.GetType().Name.Equals("WQLCISetting"))
            {
                CIProperty<WQLCISetting> ciWQLCISetting = (CIProperty<WQLCISetting>)ciProperty;
                WQLCISetting wqlCISetting = (WQLCISetting)ciProperty.ciSetting;
                // The annotation uses the setting name and a fresh "ID-" plus GUID text, so two
                // calls never produce the same annotation text.
                annotation = new Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules.Annotation(wqlCISetting.settingName, String.Format("ID-{0}", Guid.NewGuid().ToString()), null, null);
                ciComplianceRule = ciWQLCISetting.ciComplianceRule;
                // The reference points at the new setting inside this item by authoring scope,
                // logical name, version and setting logical name, and always uses DataType.String
                // whatever SettingDataType was set on the setting.
                settingReference = new Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.SettingReference(configurationItem.AuthoringScopeId, configurationItem.LogicalName, configurationItem.Version, setting.LogicalName, Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.DataType.String, Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ConfigurationItemSettingSourceType.WQL, true);
            }
            else if (ciProperty.ciSetting.GetType().Name.Equals("ScriptCISetting"))
            {
                CIProperty<ScriptCISetting> ciScriptCISetting = (CIProperty<ScriptCISetting>)ciProperty;
                ScriptCISetting scriptCISetting = (ScriptCISetting)ciProperty.ciSetting;
                annotation = new Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules.Annotation(scriptCISetting.settingName, String.Format("ID-{0}", Guid.NewGuid().ToString()), null, null);
                ciComplianceRule = ciScriptCISetting.ciComplianceRule;
                // Same reference as in the WQL branch except that the source type is Script.
                settingReference = new Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.SettingReference(configurationItem.AuthoringScopeId, configurationItem.LogicalName, configurationItem.Version, setting.LogicalName, Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.DataType.String, Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ConfigurationItemSettingSourceType.Script, true);
            }
            else
            {
                return null;
            }

            // String.Format turns a null propertyValue into an empty string and formats numbers
            // with the current culture, so 1.5 becomes "1,5" under a culture that uses a decimal
            // comma.
            string strValue = String.Format("{0}", ciComplianceRule.propertyValue);
            // The constant is typed String to match the String setting reference, so the
            // comparison is made between two strings.
            Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.ConstantValue constantValue = new Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.ConstantValue(Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.DataType.String);
            constantValue.Value = strValue;
            // The operator comes unchanged from the plugin's compliance rule; it is applied with
            // the setting first and the constant second.
            Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators.ExpressionOperator expressionOperator = ciComplianceRule.expressionOperator;

            Microsoft.ConfigurationManagement.DesiredConfigurationManagement.CustomCollection<ExpressionBase> operands = new Microsoft.ConfigurationManagement.DesiredConfigurationManagement.CustomCollection<ExpressionBase>();
            // The setting reference must stay the first operand:
            // RetrieveConfigurationItemProperties and RetrieveConfigurationItemProperty read the
            // stored value back from SecondOperand.
            operands.Add(settingReference);
            operands.Add(constantValue);

            Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.Expression expressionRule =
                new Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.Expression(expressionOperator, operands);

            // A fresh GUID makes each rule's first constructor argument different from every other
            // rule's.
            string strRuleName = String.Format("Rule_{0}", Guid.NewGuid().ToString());
            // Every rule gets Warning severity; the plugin has no way to change it here.
            Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules.Rule structuredValueRule = new Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules.Rule(strRuleName, Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules.NoncomplianceSeverity.Warning, annotation, expressionRule);
            {
                // The braces around this and the next line form an ordinary statement block that
                // runs right after construction. Name is replaced with complianceName, and rule
                // lookups by name in this class use this value, so two entries with the same
                // complianceName make RetrieveConfigurationItemProperties fail on a duplicate key.
                structuredValueRule.Name = ciComplianceRule.complianceName;
                // A device where the setting cannot be found is reported as not compliant instead
                // of being skipped.
                structuredValueRule.MarkRuleNonCompliantWhenSettingIsMissing = true;
            };

            return structuredValueRule;
        }

        /// <summary>
        /// Builds a new baseline in memory, creates and stores the configuration item through
        /// CreateConfigurationItem, adds a reference to that item and then stores the baseline. The
        /// item is stored before the baseline, so if storing the baseline fails the item stays on
        /// the server with no baseline pointing at it.
        /// </summary>
        private MIKResult CreateConfigurationBaselineAndConfigurationItem(string configurationBaselineName, String configurationItemName, MIKPlugin mikPlugin)
        {
            log.Info(String.Format("Inside {0} function", System.Reflection.MethodBase.GetCurrentMethod().Name));

            if (!this.m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }

            var conn = this.m_MIKSCCM.GetConnectionObject();
            try
            {
                IDcmStoreConnection consoleDcmConnection = new Microsoft.ConfigurationManagement.AdminConsole.DesiredConfigurationManagement.ConsoleDcmConnection(conn, null);
                // CreateNew with ConfigurationItemType.Baseline is cast to
                // BaselineConfigurationItem; the baseline is not stored until the end of the
                // method.
                BaselineConfigurationItem cpCIBaseline = (BaselineConfigurationItem)ConfigurationItem.CreateNew(consoleDcmConnection, ConfigurationItemType.Baseline);
                cpCIBaseline.Name = configurationBaselineName;
                cpCIBaseline.ApplicableOnAllOperatingSystems = true;

                ConfigurationItem cpCITest = CreateConfigurationItem(configurationItemName, mikPlugin);

                // If CreateConfigurationItem returned null, reading AuthoringScopeId throws a
                // NullReferenceException and the catch below returns FAILED before the baseline is
                // stored. The reference is written with package version 0.
                ConfigurationItemReference configurationItemReference = new ConfigurationItemReference(cpCITest.AuthoringScopeId, cpCITest.LogicalName, 0, ConfigurationItemType.Setting);
                cpCIBaseline.RequiredItems.Add(configurationItemReference);
                consoleDcmConnection.StoreNewItem(cpCIBaseline);
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED;
            }
            return MIKResult.SUCCESS;
        }

        // when baseline already exists
        private MIKResult GetConfigurationBaselineAndCreateConfigurationItem(BaselineConfigurationItem configurationBaseline, string configurationItemName, MIKPlugin mikPlugin)
        {
            log.Info(String.Format("Inside {0} function", System.Reflection.MethodBase.GetCurrentMethod().Name));

            if (!this.m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }

            var conn = this.m_MIKSCCM.GetConnectionObject();
            try
            {
                IDcmStoreConnection consoleDcmConnection = new Microsoft.ConfigurationManagement.AdminConsole.DesiredConfigurationManagement.ConsoleDcmConnection(conn, null);

                // The item is stored by CreateConfigurationItem before the baseline changes, so a
                // later failure leaves it stored but unreferenced.
                ConfigurationItem cpCITest = CreateConfigurationItem(configurationItemName, mikPlugin);
                ConfigurationItemReference configurationItemReference = new ConfigurationItemReference(cpCITest.AuthoringScopeId, cpCITest.LogicalName, 0, ConfigurationItemType.Setting);
                configurationBaseline.RequiredItems.Add(configurationItemReference);

                // The in-memory baseline keeps the added reference even when this store throws.
                consoleDcmConnection.StoreNewItem(configurationBaseline);
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED;
            }
            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Creates an SMS_BaselineAssignment that deploys one baseline to the collection
        /// sCollectionID. configurationBaseline can be a String name or a
        /// BaselineConfigurationItem; its CI_ID is looked up by query, and 0 from the lookup means
        /// it was not found. AssignmentName is set to the baseline name, which is also what
        /// DeployPolicy searches on to detect an existing deployment.
        /// </summary>
        public MIKResult AssignConfigurationBaseline(dynamic configurationBaseline,String sCollectionID)
        {
            log.Info(String.Format("Inside {0} function", System.Reflection.MethodBase.GetCurrentMethod().Name));

            if (!this.m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }


            var conn = this.m_MIKSCCM.GetConnectionObject();

            String configurationBaselineName = null;

            int configurationItemID = 0;

            // A null argument is not handled here and throws from the dynamic GetType call instead
            // of returning INVALID_BASELINE_NAME.
            if (configurationBaseline.GetType() == typeof(String))
            {
                configurationBaselineName = configurationBaseline;
                // The name-only lookup matches any configuration item with that display name, not
                // only baselines, and takes the first row returned.
                configurationItemID = GetConfigurationItemID(configurationBaselineName);
            }
            else if (configurationBaseline.GetType() == typeof(BaselineConfigurationItem))
            {
                configurationBaselineName = configurationBaseline.Name;
                // With a baseline object the lookup is narrowed by its ModelName as well as its
                // name.
                configurationItemID = GetConfigurationItemID(configurationBaselineName, configurationBaseline.ModelName);
            }
            else
            {
                log.Error("Invalid Configuration Baseline passed as a parameter");
                return MIKResult.INVALID_BASELINE_NAME;
            }


            if (configurationItemID == 0)
            {
                log.Error("Unable to retrieve the configuration baseline's ID");
                return MIKResult.FAILED;
            }
            // The assignment carries exactly one item ID, the baseline's.
            int[] assignedCIs = { configurationItemID };
            try
            {
                IResultObject configurationBaselineAssignmentInstance = conn.CreateInstance("SMS_BaselineAssignment");
                configurationBaselineAssignmentInstance["ApplyToSubTargets"].BooleanValue = false;
                // These numeric codes and the schedule text below are written as they stand; none
                // of them comes from the caller.
                configurationBaselineAssignmentInstance["AssignmentAction"].IntegerValue = 2;
                configurationBaselineAssignmentInstance["AssignmentName"].StringValue = configurationBaselineName;
                configurationBaselineAssignmentInstance["AssignmentDescription"].StringValue = "MIK CI Deployment";
                configurationBaselineAssignmentInstance["DesiredConfigType"].IntegerValue = 1;
                configurationBaselineAssignmentInstance["DPLocality"].IntegerValue = 80;
                configurationBaselineAssignmentInstance["EvaluationSchedule"].StringValue = "0001200000100008";
                configurationBaselineAssignmentInstance["LogComplianceToWinEvent"].BooleanValue = true;
                configurationBaselineAssignmentInstance["NotifyUser"].BooleanValue = true;
                configurationBaselineAssignmentInstance["SendDetailedNonComplianceStatus"].BooleanValue = true;
                // The start time is the local current time in DMTF form, which carries the local
                // UTC offset, and UseGMTTimes is set to false below.
                configurationBaselineAssignmentInstance["StartTime"].StringValue = ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Now);
                configurationBaselineAssignmentInstance["SuppressReboot"].IntegerValue = 0;
                // The collection ID is written as given; it is not checked to exist before the
                // Put.
                configurationBaselineAssignmentInstance["TargetCollectionID"].StringValue = sCollectionID;
                configurationBaselineAssignmentInstance["AssignedCIs"].IntegerArrayValue = assignedCIs;
                configurationBaselineAssignmentInstance["UseGMTTimes"].BooleanValue = false;
                configurationBaselineAssignmentInstance["EnforcementEnabled"].BooleanValue = true;
                configurationBaselineAssignmentInstance["Enabled"].BooleanValue = true;
                configurationBaselineAssignmentInstance["OverrideServiceWindows"].BooleanValue = true;
                // Put creates the assignment on the server. Only SmsException is caught, so other
                // exception types reach the caller.
                configurationBaselineAssignmentInstance.Put();
            }
            catch (SmsException ex)
            {
                log.Error("Failed to create new assignment", ex);
                return MIKResult.FAILED;
            }
            return MIKResult.SUCCESS;
        }
        /// <summary>
        /// Creates and stores an empty baseline that applies to all operating systems. The ref
        /// argument is set only after StoreNewItem succeeds, so on FAILED or a missing connection
        /// it keeps whatever the caller passed in.
        /// </summary>
        public MIKResult CreateConfigurationBaseline(string configurationBaselineName, ref BaselineConfigurationItem baselineConfigurationItem)
        {
            log.Info(String.Format("Inside {0} function", System.Reflection.MethodBase.GetCurrentMethod().Name));


            if (!this.m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }

            var conn = this.m_MIKSCCM.GetConnectionObject();
            try
            {
                IDcmStoreConnection consoleDcmConnection = new Microsoft.ConfigurationManagement.AdminConsole.DesiredConfigurationManagement.ConsoleDcmConnection(conn, null);
                BaselineConfigurationItem cpCIBaseline = (BaselineConfigurationItem)ConfigurationItem.CreateNew(consoleDcmConnection, ConfigurationItemType.Baseline);
                cpCIBaseline.Name = configurationBaselineName;
                cpCIBaseline.ApplicableOnAllOperatingSystems = true;
                consoleDcmConnection.StoreNewItem(cpCIBaseline);
                baselineConfigurationItem =   cpCIBaseline;
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED;
            }
            return MIKResult.SUCCESS;
        }
       
        /// <summary>
        /// Adds one configuration item for mikPlugin to a baseline. configurationBaseline can be a
        /// String, for a new baseline with that name, a BaselineConfigurationItem, or a
        /// ConfigurationBaselineProperties, which is first turned into a BaselineConfigurationItem.
        /// An existing baseline that already holds an item of the same feature type gives
        /// SAME_FEATURE_TYPE_POLICY_ALREADY_EXISTS and is left unchanged.
        /// </summary>
        public MIKResult CreatePolicy(dynamic configurationBaseline, String configurationItemName, MIKPlugin mikPlugin)
        {
            log.Info(String.Format("Inside {0} function", System.Reflection.MethodBase.GetCurrentMethod().Name));

            MIKResult ret = MIKResult.SUCCESS;
            if (!this.m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }
            if (configurationBaseline.GetType() == typeof(ConfigurationBaselineProperties))
            {
                // UniqueID is split on '/' into authoring scope and logical name: "A/B" gives
                // scope "A" and name "B", and "A/B/3" drops the third part. A UniqueID without '/'
                // throws IndexOutOfRangeException, which is not caught here.
                String[] splits = configurationBaseline.UniqueID.Split('/');
                String authoringScopeId = splits[0];
                String baselineName = splits[1];
                // The baseline is fetched with version 0. If the fetch fails, GetConfigurationItem
                // returns null and the GetType call on the next test throws.
                configurationBaseline = GetConfigurationItem(authoringScopeId, baselineName, 0);
            }

            if (configurationBaseline.GetType() == typeof(BaselineConfigurationItem))
            {
                /* if baseline already exists
                 * check if plugin for this feature type already exists
                 * if yes return
                 * if no continue create the ci and add it to the baseline
                 */
                ConfigurationItemInfo configurationItemInfo = null;
                // Only the out value is used; its return code is ignored, so an invalid baseline
                // simply leaves configurationItemInfo null and the method carries on.
                GetSpecificConfigurationItemFromBaseline(mikPlugin, configurationBaseline, out configurationItemInfo);
                if (configurationItemInfo != null)
                {
                    log.Error(String.Format("A configuration item with feature type '{0}' is already added to the baseline. Please choose a different baseline", mikPlugin.featureType.ToString()));
                    return MIKResult.SAME_FEATURE_TYPE_POLICY_ALREADY_EXISTS;
                }
            }

            // A String always leads to a brand new baseline; no search is made here for an
            // existing baseline with that name.
            if (configurationBaseline.GetType() == typeof(String))
            {
                ret = this.CreateConfigurationBaselineAndConfigurationItem(configurationBaseline, configurationItemName, mikPlugin);
            }
            else if (configurationBaseline.GetType() == typeof(BaselineConfigurationItem))
            {
                ret = this.GetConfigurationBaselineAndCreateConfigurationItem(configurationBaseline, configurationItemName, mikPlugin);
            }
            else
            {
                log.Error("Invalid Configuration Baseline passed as a parameter");
                ret = MIKResult.INVALID_BASELINE_NAME;
            }

            return ret;
        }

        /// <summary>
        /// Rebuilds the settings and rules of the existing item in configurationItemInfo from
        /// mikPlugin.ciPropertiesDictionary and stores it again. A ConfigurationBaselineProperties
        /// argument is converted as in CreatePolicy, but the change is made only to the item in
        /// configurationItemInfo.
        /// </summary>
        public MIKResult ModifyPolicy(dynamic configurationBaseline, ConfigurationItemInfo configurationItemInfo, Dictionary<string, dynamic> pluginPropertiesDictionary, MIKPlugin mikPlugin)
        {
            log.Info(String.Format("Inside {0} function", System.Reflection.MethodBase.GetCurrentMethod().Name));

            ReturnType ret = ReturnType.SUCCESS;
            if (!this.m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }
            if (configurationBaseline.GetType() == typeof(ConfigurationBaselineProperties))
            {
                String[] splits = configurationBaseline.UniqueID.Split('/');
                String authoringScopeId = splits[0];
                String baselineName = splits[1];
                configurationBaseline = GetConfigurationItem(authoringScopeId, baselineName, 0);
            }

            ConnectionManagerBase conn = this.m_MIKSCCM.GetConnectionObject();
            IDcmStoreConnection consoleDcmConnection = null;
            try
            {
                // Only building the store connection is guarded; the steps that follow have no
                // catch, so their exceptions reach the caller.
                consoleDcmConnection = new Microsoft.ConfigurationManagement.AdminConsole.DesiredConfigurationManagement.ConsoleDcmConnection(conn, null);
            }
            catch (Exception)
            {
                log.Error("Unable to create DCM Connection");
                return MIKResult.FAILED;
            }
            // A null configurationItemInfo throws a NullReferenceException here.
            var ci = configurationItemInfo.configurationItem;
            var collectionSettings = ci.Settings.ChildSimpleSettings;
            var collectionRules = ci.Rules;
            // Both collections are emptied so the item ends up with only what the plugin now
            // lists. This changes only the in-memory object; if an entry then throws, the object
            // is left partly rebuilt and nothing is stored.
            collectionRules.Clear();
            collectionSettings.Clear();
            foreach (var x in mikPlugin.ciPropertiesDictionary)
            {                
                // A failure for a single entry is logged inside the helper and thrown to the
                // caller, so the store below does not run.
                this.CreateSettingAndComplianceRule(ref ci, x);                
            }
            // The changed item is written back through StoreNewItem, the same call used for new
            // items.
            consoleDcmConnection.StoreNewItem(ci);

            if (ret == ReturnType.MIK_ERROR_BAD_INPUT)
            {
                log.Error("Error occurred while creating Configuration Baseline/Configuration Item");
                return MIKResult.FAILED_TO_MODIFY_POLICY;
            }

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Makes sure the baseline is assigned to the collection sCollectionID.
        /// configurationBaseline can be a String, a BaselineConfigurationItem or a
        /// ConfigurationBaselineProperties. If an assignment with the baseline's name and that
        /// collection already exists it returns SUCCESS without creating another, so calling it
        /// twice creates at most one assignment.
        /// </summary>
        public MIKResult DeployPolicy(dynamic configurationBaseline, string sCollectionID)
        {
            log.Info(String.Format("Inside {0} function", System.Reflection.MethodBase.GetCurrentMethod().Name));

            if (!this.m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }

            String configurationBaselineName = null;
            if (configurationBaseline.GetType() == typeof(ConfigurationBaselineProperties))
            {
                String[] splits = configurationBaseline.UniqueID.Split('/');
                String authoringScopeId = splits[0];
                String baselineName = splits[1];
                // The converted BaselineConfigurationItem is what gets passed on to
                // AssignConfigurationBaseline below.
                configurationBaseline = GetConfigurationItem(authoringScopeId, baselineName, 0);
            }
            if (configurationBaseline.GetType() == typeof(String))
            {
                configurationBaselineName = configurationBaseline;
            }
            else if (configurationBaseline.GetType() == typeof(BaselineConfigurationItem))
            {
                configurationBaselineName = configurationBaseline.Name;
            }
            else
            {
                log.Error("Invalid Configuration Baseline passed as a parameter");
                return MIKResult.INVALID_BASELINE_NAME;
            }

            // check if already deployed
            try
            {
                // Both values are escaped for single-quoted WQL literals; a baseline named Bob's
                // gives AssignmentName = 'Bob\'s'.
                String wqlQuery = String.Format("select * from SMS_BaselineAssignment where AssignmentName = '{0}' and TargetCollectionID = '{1}'", EscapeWqlString(configurationBaselineName), EscapeWqlString(sCollectionID));
                IResultObject resObj = this.m_MIKSCCM.RunQuery(wqlQuery);
                // The loop is only a test for existence: the first row returned ends the method.
                foreach (IResultObject result in resObj)
                {
                    return MIKResult.SUCCESS;
                }
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                return MIKResult.FAILED;
            }

            // AssignConfigurationBaseline accepts the same String or BaselineConfigurationItem
            // value and looks up the baseline's ID itself.
            MIKResult ret = this.AssignConfigurationBaseline(configurationBaseline, sCollectionID);
            if (ret != MIKResult.SUCCESS)
            {
                log.Error("Error occurred while assigning Configuration Baseline");
                return ret;
            }

            return ret;
        }

        /// <summary>
        /// Returns the CI_ID of the first configuration item whose LocalizedDisplayName equals the
        /// given name, of any item type. 0 stands for no connection, a failed query or no match,
        /// and the three cases cannot be told apart by the caller.
        /// </summary>
        public int GetConfigurationItemID(String configurationItemName)
        {
            log.Info(String.Format("Inside {0} function", System.Reflection.MethodBase.GetCurrentMethod().Name));

            if (!this.m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return 0;
            }

            IResultObject resObj;
            try
            {
                // Escaping keeps a name such as Don't from ending the literal early: it is sent as
                // 'Don\'t'.
                String wqlQuery = String.Format("select * from SMS_ConfigurationItem where LocalizedDisplayName = '{0}'", EscapeWqlString(configurationItemName));
                resObj = this.m_MIKSCCM.RunQuery(wqlQuery);
            }
            catch (Exception)
            {                
                // A failed query returns 0 without logging.
                return 0;
            }
            foreach (IResultObject result in resObj)
            {
                // When several items share the display name, only the first row's ID is returned.
                return result["CI_ID"].IntegerValue;
            }
            return 0;
        }

        /// <summary>
        /// Same as the name-only overload, but the match must also have the given ModelName, which
        /// narrows it to one stored item.
        /// </summary>
        public int GetConfigurationItemID(String configurationItemName, String modelName)
        {
            log.Info(String.Format("Inside {0} function", System.Reflection.MethodBase.GetCurrentMethod().Name));

            if (!this.m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return 0;
            }

            IResultObject resObj;
            try
            {
                String wqlQuery = String.Format("select * from SMS_ConfigurationItem where LocalizedDisplayName = '{0}' and ModelName = '{1}'", EscapeWqlString(configurationItemName), EscapeWqlString(modelName));
                resObj = this.m_MIKSCCM.RunQuery(wqlQuery);
            }
            catch (Exception)
            {
                return 0;
            }
            foreach (IResultObject result in resObj)
            {
                return result["CI_ID"].IntegerValue;
            }
            return 0;
        }

        /// <summary>
        /// Returns the first SMS_ConfigurationItem row with the given display name, or null. With
        /// isBaseline set, the query adds CIType_ID = 2, the same filter
        /// GetAllConfigurationBaselines uses to list baselines.
        /// </summary>
        public IResultObject GetConfigurationItemByName(String configurationItemName, bool isBaseline = false)
        {
            log.Info(String.Format("Inside {0} function", System.Reflection.MethodBase.GetCurrentMethod().Name));

            if (!this.m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return null;
            }

            String wqlQuery = null;
            if (!isBaseline)
            {
                wqlQuery = String.Format("select * from SMS_ConfigurationItem where LocalizedDisplayName = '{0}'", EscapeWqlString(configurationItemName));
            }
            else
            {
                wqlQuery = String.Format("select * from SMS_ConfigurationItem where LocalizedDisplayName = '{0}' and CIType_ID = 2", EscapeWqlString(configurationItemName));
            }
            IResultObject resObj;
            try
            {
                resObj = this.m_MIKSCCM.RunQuery(wqlQuery);
            }
            catch (Exception)
            {                
                // A failed query returns null without logging, unlike the no-match case below.
                return null;
            }
            // Reading rows is wrapped on its own, so an error while enumerating is logged and
            // gives null.
            try
            {
                foreach (IResultObject result in resObj)
                {
                    // Only the first row is returned; any further rows with the same name are
                    // ignored.
                    return result;
                }
            }
            catch (Exception)
            {
                log.Error(String.Format("Unable to retrieve the configuration item with name = '{0}]", configurationItemName));
                return null;
            }
            log.Error(String.Format("Unable to retrieve the configuration item with name = '{0}]", configurationItemName));
            return null;
        }
        /// <summary>
        /// Builds the applicability rule that every item from CreateConfigurationItem gets: a OneOf
        /// operating-system expression over a single platform entry,
        /// "Windows/All_Windows_Client_Server".
        /// </summary>
        private PlatformApplicabilityConditionRule GeneratePlatformApplicabilityConditionRule()
        {
            log.Info(String.Format("Inside {0} function", System.Reflection.MethodBase.GetCurrentMethod().Name));

            Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators.ExpressionOperator expressionOperator = Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators.ExpressionOperator.OneOf;
            Microsoft.ConfigurationManagement.DesiredConfigurationManagement.CustomCollection<Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.RuleExpression> ruleExpressions = new Microsoft.ConfigurationManagement.DesiredConfigurationManagement.CustomCollection<Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.RuleExpression>();
            Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.RuleExpression allWindowsPlatform = new Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.RuleExpression("Windows/All_Windows_Client_Server");
            ruleExpressions.Add(allWindowsPlatform);
            Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.OperatingSystemExpression operatingSystemExpression = new Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.OperatingSystemExpression(expressionOperator, ruleExpressions);
            return new Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules.PlatformApplicabilityConditionRule(operatingSystemExpression);
        }


        /// <summary>
        /// Returns the query result for every configuration item without reading it; rows are read
        /// when the caller enumerates it. Null means no connection or a failed query.
        /// </summary>
        public IResultObject GetAllConfigurationItems()
        {
            log.Info(String.Format("Inside {0} function", System.Reflection.MethodBase.GetCurrentMethod().Name));

            if (!this.m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return null;
            }

            try
            {
                String wqlQuery = String.Format("select * from SMS_ConfigurationItem");
                return this.m_MIKSCCM.RunQuery(wqlQuery);
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return null;
            }
        }

        /// <summary>
        /// Fills the out list with every baseline from the store. The query lists CIType_ID = 2
        /// rows, and each row's CI_UniqueID and CIVersion are used to load the full item. The list
        /// is assigned first, so the caller always gets a non-null list, empty when the method
        /// fails before the loop.
        /// </summary>
        public IXVEVO.Server.MIK.Common.ReturnType GetAllConfigurationBaselines(out List<BaselineConfigurationItem> configurationBaselineList)
        {
            log.Info(String.Format("Inside {0} function", System.Reflection.MethodBase.GetCurrentMethod().Name));

            configurationBaselineList = new List<BaselineConfigurationItem>();
            if (!this.m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return ReturnType.MIK_ERROR_BAD_INPUT;
            }

            ConnectionManagerBase connectionObject = this.m_MIKSCCM.GetConnectionObject();
            IDcmStoreConnection consoleDcmConnection = null;
            try
            {
                consoleDcmConnection = new Microsoft.ConfigurationManagement.AdminConsole.DesiredConfigurationManagement.ConsoleDcmConnection(connectionObject, null);
            }
            catch (Exception)
            {
                log.Error("Unable to open connection to DCM");
                return ReturnType.MIK_ERROR_BAD_INPUT;
            }

            IResultObject retBaselines;
            try
            {
                // Rows with CIType_ID = 2 are taken as baselines; the exact type test further down
                // drops any that do not load as BaselineConfigurationItem.
                string wqlQuery = "select * from SMS_ConfigurationItem where CIType_ID = 2";
                retBaselines = this.m_MIKSCCM.RunQuery(wqlQuery);
            }
            catch (Exception)
            {             
                return ReturnType.MIK_ERROR_BAD_INPUT;
            }

            log.Info(String.Format("Retrieved ConfigurationItem wmi objects"));

            // Exceptions inside this loop are not caught here, so the caller receives them with
            // the out list holding only the baselines added so far.
            foreach (IResultObject ro in retBaselines)
            {
                log.Info(String.Format("Parsing configuration item wmi object "));                

                string ciUniqueID = ro["CI_UniqueID"].StringValue;
                // CI_UniqueID is split as "scope/logicalName"; a value without '/' throws
                // IndexOutOfRangeException.
                string[] s = ciUniqueID.Split('/');
                string authoringScope = s[0];
                string logicalName = s[1];
                int packageVersion = ro["CIVersion"].IntegerValue;

                log.Info(String.Format("{0}: Getting configuration item - authoringScope = {1}, Name = {2}, Version = {3}", System.Reflection.MethodBase.GetCurrentMethod().Name, authoringScope, logicalName, packageVersion));                

                // Each baseline is loaded at the version from its own row, not with version 0.
                ConfigurationItem configItem = consoleDcmConnection.GetConfigurationItem(authoringScope, logicalName, packageVersion);
                log.Info(String.Format("Retrieved ConfigurationItem: Id= {0} Name = {1} Type={2} ", configItem.LogicalName,configItem.Name,configItem.Type.ToString()));


                BaselineConfigurationItem baselineCI = null;
                // The test is an exact type match, so an object of a derived type is logged as a
                // mismatch and left out.
                if (configItem.GetType() == typeof(BaselineConfigurationItem))
                    baselineCI = (BaselineConfigurationItem)configItem;
                else
                {
                    log.Error(String.Format("Configuration item type mismatch"));                
                }

                if (baselineCI != null)
                {
                    configurationBaselineList.Add(baselineCI);
                    log.Info(String.Format("Added CI to CI list "));                                    
                }
                else
                {
                    log.Info(String.Format("{0}: Unable to get a valid configuration item ", System.Reflection.MethodBase.GetCurrentMethod().Name));                
                }
            }

            // The count shows only baselines that passed the type test, which can be fewer than
            // the rows returned.
            log.Info(String.Format("{0}: Succcess ({1} items added)", System.Reflection.MethodBase.GetCurrentMethod().Name, configurationBaselineList.Count));
            return ReturnType.SUCCESS;
        }

        /// <summary>
        /// Turns a baseline into a ConfigurationBaselineInfo that lists each referenced item with
        /// its name and FeatureType value. A reference whose item cannot be loaded is skipped
        /// without logging; since GetConfigurationItem returns null when there is no connection,
        /// the result is then an empty list with SUCCESS.
        /// </summary>
        public IXVEVO.Server.MIK.Common.ReturnType GetAllConfigurationItemsFromBaseline(BaselineConfigurationItem configurationBaseline, out ConfigurationBaselineInfo configurationBaselineInfo)
        {
            log.Info(String.Format("Inside {0} function", System.Reflection.MethodBase.GetCurrentMethod().Name));

            List<ConfigurationItemInfo> configurationItemList = new List<ConfigurationItemInfo>();

            if (configurationBaseline == null || configurationBaseline.Type != Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ConfigurationItemType.Baseline)
            {
                configurationBaselineInfo = null;
                log.Error("Invalid Configuration Baseline Received");
                return ReturnType.MIK_ERROR_BAD_INPUT;
            }
            foreach (Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ConfigurationItemReference configurationItemReference in configurationBaseline.ConfigurationItemReferences)
            {
                // Each referenced item is loaded at the package version stored in the reference.
                Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ConfigurationItem referenceConfigurationItem = GetConfigurationItem(configurationItemReference.AuthoringScopeId, configurationItemReference.LogicalName, configurationItemReference.PackageVersion);
                if (referenceConfigurationItem != null)
                {
                    dynamic inNameStr;
                    // An item with no rule named "FeatureType" gives an empty string, the default
                    // that RetrieveConfigurationItemProperty sets.
                    RetrieveConfigurationItemProperty(referenceConfigurationItem, "FeatureType", out inNameStr);
                    ConfigurationItemInfo configurationItemInfo = new ConfigurationItemInfo(referenceConfigurationItem.Name, inNameStr, referenceConfigurationItem);
                    configurationItemList.Add(configurationItemInfo);
                }
            }

            configurationBaselineInfo = new ConfigurationBaselineInfo(configurationBaseline, configurationItemList);
            return ReturnType.SUCCESS;
        }

        /// <summary>
        /// Searches the baseline's referenced items for the first one whose FeatureType rule maps,
        /// through MIKPlugin.GetPluginType, to mikPlugin.featureType. SUCCESS is returned both when
        /// a match is found and when none is, so callers must check whether the out value is null,
        /// as CreatePolicy does.
        /// </summary>
        public IXVEVO.Server.MIK.Common.ReturnType GetSpecificConfigurationItemFromBaseline(MIKPlugin mikPlugin, dynamic configurationBaseline, out ConfigurationItemInfo configurationItemInfo)
        {
            log.Info(String.Format("Inside {0} function", System.Reflection.MethodBase.GetCurrentMethod().Name));

            String configurationBaselineName = null;

            configurationItemInfo = null;

            if (configurationBaseline.GetType() == typeof(BaselineConfigurationItem))
            {
                configurationBaselineName = configurationBaseline.Name;
            }
            else if (configurationBaseline.GetType() == typeof(ConfigurationBaselineProperties))
            {
                configurationBaselineName = configurationBaseline.Name;
                String[] splits = configurationBaseline.UniqueID.Split('/');
                String authoringScopeId = splits[0];
                String baselineName = splits[1];
                // The String-typed baseline argument is replaced by the loaded item, fetched with
                // version 0; a failed fetch gives null, which the next check turns into
                // MIK_ERROR_BAD_INPUT.
                configurationBaseline = GetConfigurationItem(authoringScopeId, baselineName, 0);
            }
            else
            {
                log.Error("Invalid Configuration Baseline passed as a parameter");
                return ReturnType.MIK_ERROR_BAD_INPUT;
            }

            if (configurationBaseline == null || configurationBaseline.Type != Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ConfigurationItemType.Baseline)
            {
                log.Error("Invalid Configuration Baseline Received");
                return ReturnType.MIK_ERROR_BAD_INPUT;
            }

            // References are visited in the baseline's order, so the first matching item wins and
            // any later ones of the same feature type are not reported.
            foreach (var configurationItemReference in configurationBaseline.ConfigurationItemReferences)
            {
                Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ConfigurationItem requiredConfig = this.GetConfigurationItem(configurationItemReference.AuthoringScopeId, configurationItemReference.LogicalName, configurationItemReference.PackageVersion);
                if (requiredConfig != null)
                {
                    dynamic value;
                    RetrieveConfigurationItemProperty(requiredConfig, "FeatureType", out value);
                    if (MIKPlugin.GetPluginType(value) == mikPlugin.featureType)
                    {
                        configurationItemInfo = new ConfigurationItemInfo(requiredConfig.Name, value, requiredConfig);
                        // The break keeps the first match; later references are not loaded.
                        break;
                    }
                }
            }

            return ReturnType.SUCCESS;

        }

        /// <summary>
        /// Loads one item from the store by authoring scope, logical name and package version. The
        /// default of 0 is passed through to the store as is. Null means no connection or an
        /// exception, which is logged.
        /// </summary>
        public Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ConfigurationItem GetConfigurationItem(String authoringScopeID, String logicalName, int packageVersion = 0)
        {
            log.Info(String.Format("Inside {0} function", System.Reflection.MethodBase.GetCurrentMethod().Name));

            if (!this.m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return null;
            }

            ConnectionManagerBase connectionObject = this.m_MIKSCCM.GetConnectionObject();
            Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ConfigurationItem configItem = null;
            try
            {
                Microsoft.ConfigurationManagement.DesiredConfigurationManagement.IDcmStoreConnection consoleDcmConnection = new Microsoft.ConfigurationManagement.AdminConsole.DesiredConfigurationManagement.ConsoleDcmConnection(connectionObject, null);
                configItem = consoleDcmConnection.GetConfigurationItem(authoringScopeID, logicalName, packageVersion);
                return configItem;
            }
            catch (Exception e)
            {
                log.Error("Unable to retrieve configuration item", e);
                return null;
            }
        }


        /// <summary>
        /// Finds an item by display name through GetConfigurationItemByName, of any item type, then
        /// loads the full object by the scope and logical name from CI_UniqueID and the row's
        /// CIVersion.
        /// </summary>
        public Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ConfigurationItem GetConfigurationItem(String configurationItemName)
        {
            log.Info(String.Format("Inside {0} function", System.Reflection.MethodBase.GetCurrentMethod().Name));

            if (!this.m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return null;
            }

            ConnectionManagerBase connectionObject = this.m_MIKSCCM.GetConnectionObject();
            Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ConfigurationItem configItem = null;
            try
            {
                Microsoft.ConfigurationManagement.DesiredConfigurationManagement.IDcmStoreConnection consoleDcmConnection = new Microsoft.ConfigurationManagement.AdminConsole.DesiredConfigurationManagement.ConsoleDcmConnection(connectionObject, null);
                IResultObject resObj = GetConfigurationItemByName(configurationItemName);
                // No row for the name gives null here; GetConfigurationItemByName has already
                // logged it.
                if (resObj == null)
                {
                    return null;
                }
                string ciUniqueID = resObj["CI_UniqueID"].StringValue;
                // CI_UniqueID has the form "scope/logicalName", as in
                // GetAllConfigurationBaselines; a value without '/' throws and the catch returns
                // null.
                string[] s = ciUniqueID.Split('/');
                string authoringScope = s[0];
                string logicalName = s[1];
                Int32 packageVersion = resObj["CIVersion"].IntegerValue;
                configItem = consoleDcmConnection.GetConfigurationItem(authoringScope, logicalName, packageVersion);
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return null;
            }
            return configItem;
        }

        /// <summary>
        /// Rebuilds a name-to-value dictionary from the item's rules: each rule's Name is a key,
        /// and the Value of its second operand is the value when that operand is a ConstantValue,
        /// or null otherwise. Rules built by CreateComplianceRule hold String constants, so a rule
        /// named Timeout with constant "30" gives the entry Timeout = "30".
        /// </summary>
        public MIKResult RetrieveConfigurationItemProperties(ConfigurationItemInfo configurationItemInfo, out Dictionary<string, dynamic> pluginPropertiesDictionary)
        {
            log.Info(String.Format("Inside {0} function", System.Reflection.MethodBase.GetCurrentMethod().Name));

            pluginPropertiesDictionary = null;

            try
            {
                if (configurationItemInfo == null)
                {
                    log.Error("Invalid ConfigurationItemInfo received");
                    // The out dictionary stays null in this case; it is created only once the
                    // input has been checked.
                    return MIKResult.INVALID_POLICY_NAME;
                }

                pluginPropertiesDictionary = new Dictionary<string, dynamic>();

                Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ConfigurationItem configurationItem = configurationItemInfo.configurationItem;
                Microsoft.ConfigurationManagement.DesiredConfigurationManagement.CustomCollection<Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules.Rule> configurationRules = configurationItem.Rules;
                foreach (Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules.Rule configurationRule in configurationRules)
                {
                    string structuredStringName = configurationRule.Name;
                    // SecondOperand is read because CreateComplianceRule places the constant after
                    // the setting reference; a null operand throws on GetType and the method
                    // returns FAILED.
                    object structuredStringValue = configurationRule.SecondOperand;

                    object value = null;
                    // Only the simple type name is compared before the cast; a different type that
                    // merely shares the name makes the cast throw and leads to FAILED.
                    if (structuredStringValue.GetType().Name.Equals("ConstantValue"))
                    {
                        Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.ConstantValue systemsManagementConstantValue = (Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.ConstantValue)structuredStringValue;
                        value = systemsManagementConstantValue.Value;
                    }

                    // Add throws ArgumentException on a repeated rule name, so two rules with the
                    // same complianceName make the method return FAILED with the dictionary partly
                    // filled.
                    pluginPropertiesDictionary.Add(structuredStringName, value);
                }
                return MIKResult.SUCCESS;
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED;
            }
        }

        /// <summary>
        /// Reads one property: the constant second operand of the rule whose Name equals
        /// propertyName exactly, compared case-sensitively. The loop does not stop at a match, so
        /// with repeated names the last matching rule wins. No match, or a matching rule without a
        /// ConstantValue operand, leaves an empty string in the out value.
        /// </summary>
        public ReturnType RetrieveConfigurationItemProperty(Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ConfigurationItem configurationItem, String propertyName, out dynamic propertyValue)
        {
            log.Info(String.Format("Inside {0} function", System.Reflection.MethodBase.GetCurrentMethod().Name));


            // The empty-string default is what callers such as
            // GetAllConfigurationItemsFromBaseline receive when the item has no such rule or is
            // null.
            propertyValue = "";
            try
            {
                if (configurationItem == null)
                {
                    log.Error("Invalid ConfigurationItem received");
                    return ReturnType.MIK_ERROR_BAD_INPUT;
                }

                Microsoft.ConfigurationManagement.DesiredConfigurationManagement.CustomCollection<Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules.Rule> configurationRules = configurationItem.Rules;
                foreach (Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules.Rule configurationRule in configurationRules)
                {
                    string structuredStringName = configurationRule.Name;
                    if (!structuredStringName.Equals(propertyName))
                    {
                        continue;
                    }
                    object structuredStringValue = configurationRule.SecondOperand;

                    // Starts as an empty string, so a matching rule whose operand is not a
                    // ConstantValue overwrites any earlier match with "".
                    object value = "";
                    if (structuredStringValue.GetType().Name.Equals("ConstantValue"))
                    {
                        Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.ConstantValue systemsManagementConstantValue = (Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions.ConstantValue)structuredStringValue;
                        value = systemsManagementConstantValue.Value;
                    }

                    propertyValue = value;
                }

                return ReturnType.SUCCESS;
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return ReturnType.MIK_ERROR_BAD_INPUT;
            }
        }

        /// <summary>
        /// Loads every baseline through GetAllConfigurationBaselines and compares names exactly and
        /// case-sensitively. Only the argument is trimmed, so a stored name with leading or
        /// trailing spaces never matches. A null argument throws at Trim. If loading fails the list
        /// is empty, since GetAllConfigurationBaselines always sets it, and the result is false.
        /// </summary>
        public bool CheckIfConfigurationBaselineExists(string configurationBaselineName)
        {
            log.Info(String.Format("Inside {0} function", System.Reflection.MethodBase.GetCurrentMethod().Name));

            configurationBaselineName = configurationBaselineName.Trim();
            List<BaselineConfigurationItem> configurationBaselineList = null;
            // The return code is ignored; an empty list on failure makes the result false instead
            // of an error.
            this.GetAllConfigurationBaselines(out configurationBaselineList);
            foreach (BaselineConfigurationItem configurationBaseline in configurationBaselineList)
            {
                if (configurationBaseline.Name.Equals(configurationBaselineName))
                {
                    return true;
                }
            }
            return false;
        }
        
    }
}
