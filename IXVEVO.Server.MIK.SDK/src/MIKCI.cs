using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules;
using System;

namespace IXVEVO.Server.MIK.SDK
{
    public partial class MIKCI : MIKClientSettings
    {
        private static ILogger log;

        private MIKSCCM m_MIKSCCM;

        /// <summary>
        /// MIKCI class constructor
        /// </summary>
        /// <param name="mikSCCM">MIKSCCM object</param>
        public MIKCI(MIKSCCM mikSCCM)
            : base(mikSCCM)
        {
            log = LogService.GetInstance();
            m_MIKSCCM = mikSCCM;
        } // End of Constructor MIKCI

        /// <summary>
        ///Method EnableDisableDCMClientAgent use WMI to enable or disable DCM client agent
        /// </summary>
        /// <param name="sSiteCode">Site code (e.g. P01)</param>
        /// <param name="enableDisableFlag">Enable or disable flag. ('ComplianceSettingStatus.Disable' for disable and 'ComplianceSettingStatus.Enable' for enable)</param>
        /// <returns> ReturnType value</returns>
        public ReturnType EnableDisableDCMClientAgent(string sSiteCode, ComplianceSettingStatus enableDisableFlag)
        {
            // Without a live connection nothing is read or written and the call fails fast with
            // UNEXPECTED_ERROR_MIK.
            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return ReturnType.UNEXPECTED_ERROR_MIK;
            }
            ConnectionManagerBase connection = m_MIKSCCM.GetConnectionObject();
            if (enableDisableFlag == ComplianceSettingStatus.Disable)
            {
                log.Info("Disabling the Compliance Settings Client Agent");
            }
            else
            {
                log.Info("Enabling the Compliance Settings Client Agent");
            }
            try
            {
                // The same Configuration Management Agent item is written for FileType 1 and 2;
                // both must be updated or the two copies disagree. Any failing GetInstance or Put
                // stops the loop, so lane 1 may already be saved when an error is returned.
                for (int lane = 1; lane <= 2; lane++)
                {
                    // The site code is placed into the WMI object path unescaped; a value with a
                    // quote breaks the path and surfaces as an SmsException.
                    IResultObject ciClientAgent = connection.GetInstance("SMS_SCI_ClientComp.FileType=" + lane + ",ItemType='Client Component',SiteCode='" + sSiteCode + "',ItemName='Configuration Management Agent'");
                    // Flags takes the enum's numeric value ("D" format), not its name, so the
                    // ComplianceSettingStatus members must carry the numbers the site control file
                    // expects.
                    ciClientAgent["Flags"].StringValue = enableDisableFlag.ToString("D");
                    ciClientAgent.Put();
                }
                return ReturnType.SUCCESS;
            }
            catch (SmsException ex)
            {
                log.Error("Exception occurred while enabling/disabling configuration management hardware inventory client agent", ex);
                return ReturnType.UNEXPECTED_ERROR_MIK;
            }
        } // End of method EnableDisableDCMClientAgent

        /// <summary>
        /// Adds one setting and its compliance rule to the configuration item, choosing WQL or
        /// script by the runtime type name of settingPair.Value.ciSetting. A type with any other
        /// name adds nothing and logs nothing. Every exception is logged and thrown again, so the
        /// caller does not store an item that is missing the setting or its rule.
        /// </summary>
        private void CreateSettingAndComplianceRule(ref ConfigurationItem configurationItem, dynamic settingPair)
        {
            try
            {
                // The match is on the simple type name, so a subclass of WQLCISetting would fall
                // through to neither branch.
                if (((Type)settingPair.Value.ciSetting.GetType()).Name.Equals("WQLCISetting"))
                {
                    CIProperty<WQLCISetting> setting = settingPair.Value;
                    WQLCISetting ciSetting = (WQLCISetting)setting.ciSetting;
                    CIComplianceRule ciComplianceRule = setting.ciComplianceRule;

                    // Create a WQL query setting.
                    WqlQuerySetting wqlSetting = new WqlQuerySetting(configurationItem);
                    wqlSetting.SettingDataType = ciSetting.dataType;
                    wqlSetting.WqlClass = ciSetting.providerClassName;
                    wqlSetting.WqlNamespace = ciSetting.providerNamespace;
                    wqlSetting.WqlProperty = ciSetting.providerProperty;
                    wqlSetting.Name = ciSetting.settingName;

                    // Add the WQL setting to the configuration item.
                    configurationItem.Settings.ChildSimpleSettings.Add(wqlSetting);

                    // Create a CI rule that checks the results of the setting.
                    Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules.Rule rule = CreateComplianceRule(configurationItem, wqlSetting, setting);

                    // The setting has already been added at this point, so a missing rule leaves
                    // the item with a setting that nothing checks.
                    if (rule == null)
                    {
                        log.Error("Unable to create compliance rule");
                        return;
                    }

                    // Add the rule to the configuration item.
                    configurationItem.Rules.Add(rule);
                }
                else if (((Type)settingPair.Value.ciSetting.GetType()).Name.Equals("ScriptCISetting"))
                {
                    CIProperty<ScriptCISetting> setting = settingPair.Value;
                    ScriptCISetting ciSetting = (ScriptCISetting)setting.ciSetting;
                    CIComplianceRule ciComplianceRule = setting.ciComplianceRule;

                    // Create a script setting.
                    ScriptSetting scriptSetting = new ScriptSetting(configurationItem);
                    scriptSetting.SettingDataType = ciSetting.dataType;
                    scriptSetting.Name = ciSetting.settingName;
                    // Both discovery and remediation scripts are always created as VBScript,
                    // whatever language the script text is written in; a null remediation script
                    // still yields a definition object.
                    ScriptDefinition discoveryScript = new ScriptDefinition();
                    discoveryScript.ScriptLanguage = ScriptingLanguage.VBScript;
                    discoveryScript.Script = ciSetting.discoveryScriptContents;

                    scriptSetting.DiscoveryScript = discoveryScript;

                    ScriptDefinition remediationScript = new ScriptDefinition();
                    remediationScript.ScriptLanguage = ScriptingLanguage.VBScript;
                    remediationScript.Script = ciSetting.remediationScriptContents;

                    scriptSetting.RemediationScript = remediationScript;

                    // Add the script setting to the configuration item.
                    configurationItem.Settings.ChildSimpleSettings.Add(scriptSetting);

                    // Create a CI rule that checks the results of the setting.
                    Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules.Rule rule = CreateComplianceRule(configurationItem, scriptSetting, setting);

                    // As in the WQL branch, the script setting stays on the item even when no rule
                    // is made.
                    if (rule == null)
                    {
                        log.Error("Unable to create compliance rule");
                        return;
                    }

                    // Add the rule to the configuration item.
                    configurationItem.Rules.Add(rule);
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                throw;
            }
        }

        /// <summary>
        /// Builds a rule comparing the setting's found value, read as a string, with the expected
        /// value from the CIComplianceRule. Returns null only when the setting type is neither
        /// WQLCISetting nor ScriptCISetting. The annotation and rule id get fresh GUIDs, so calling
        /// this twice for one setting gives two distinct rules.
        /// </summary>
        private Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules.Rule CreateComplianceRule(ConfigurationItem configurationItem, SimpleSetting setting, dynamic ciProperty)
        {
            Annotation annotation;
            CIComplianceRule ciComplianceRule = null;
            SettingReference settingRefer = null;
            Type settingType = ciProperty.ciSetting.GetType();
            if (settingType.Name.Equals("WQLCISetting"))
            {
                CIProperty<WQLCISetting> property = ciProperty;
                WQLCISetting ciSetting = (WQLCISetting)property.ciSetting;
                ciComplianceRule = property.ciComplianceRule;

                annotation = new Annotation(ciSetting.settingName,
                                            string.Format("ID-{0}", Guid.NewGuid().ToString()));

                // Create a setting reference.
                settingRefer = new SettingReference(
                                                    configurationItem.AuthoringScopeId,
                                                    configurationItem.LogicalName,
                                                    configurationItem.Version,
                                                    setting.LogicalName,
                                                    DataType.String,
                                                    ConfigurationItemSettingSourceType.CIM,
                                                    true);
            }
            else if (settingType.Name.Equals("ScriptCISetting"))
            {
                CIProperty<ScriptCISetting> property = ciProperty;
                ScriptCISetting ciSetting = (ScriptCISetting)property.ciSetting;
                ciComplianceRule = property.ciComplianceRule;
                annotation = new Annotation(ciSetting.settingName,
                                            string.Format("ID-{0}", Guid.NewGuid().ToString()));

                // Create a setting reference.
                settingRefer = new SettingReference(
                                                    configurationItem.AuthoringScopeId,
                                                    configurationItem.LogicalName,
                                                    configurationItem.Version,
                                                    setting.LogicalName,
                                                    DataType.String,
                                                    ConfigurationItemSettingSourceType.Script,
                                                    true);
            }
            else
            {
                return null;
            }
            // The expected value for the operand.
            string expectedValue = string.Format("{0}", ciComplianceRule.propertyValue);

            // Create a constant value to which to compare the setting reference.
            ConstantValue cv = new ConstantValue(DataType.String);
            cv.Value = expectedValue;

            // The operator.
            ExpressionOperator adempOperator = ciComplianceRule.expressionOperator;
            // Operand order matters for ordered operators: the found value comes first and the
            // expected constant second.
            CustomCollection<ExpressionBase> operands = new CustomCollection<ExpressionBase>();
            operands.Add(settingRefer);
            operands.Add(cv);

            // Build the expression. 
            Expression expression = new Expression(adempOperator, operands);

            // Create the rule.
            return new Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules.Rule(
                                                    string.Format("Rule_{0}", Guid.NewGuid().ToString()),
                                                    NoncomplianceSeverity.Warning,
                                                    annotation,
                                                    expression)
            {
                // A missing setting on the client counts as noncompliant rather than being
                // skipped.
                Name = ciComplianceRule.complianceName,
                MarkRuleNonCompliantWhenSettingIsMissing = true
            };
        }
    } // End of class MIKCI
} // End of namespace IXVEVO.Server.MIK.SDK
