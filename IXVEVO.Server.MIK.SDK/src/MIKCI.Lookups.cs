/*
 * Looks up configuration items and baselines on a Configuration Manager site and reads rule values
 * out of them. The site-facing methods first check m_MIKSCCM.m_bIsConnected and take the
 * connection manager from m_MIKSCCM, then either run a WQL query or open a ConsoleDcmConnection to
 * the DCM store. A query row's CI_UniqueID and CIVersion are turned into the scope, logical name
 * and version triple that the store's GetConfigurationItem takes.
 * GetAllConfigurationItemsFromBaseline resolves each baseline reference through
 * GetConfigurationItem and tags it with its FeatureType rule value, while
 * CheckIfConfigurationBaselineExists scans the full baseline list by name. Caught failures come
 * back as null, FAILURE or FAILED rather than being rethrown.
 */
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.ConfigurationManagement.AdminConsole.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ExpressionOperators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;



namespace IXVEVO.Server.MIK.SDK
{
    public partial class MIKCI : MIKClientSettings
    {
        /// <summary>
        /// GeneratePlatformApplicabilityConditionRule will be creating the rule for configuration item
        /// </summary>
        private PlatformApplicabilityConditionRule GeneratePlatformApplicabilityConditionRule()
        {
            log.Info(string.Format("Inside {0} function", MethodBase.GetCurrentMethod().Name),"GeneratePlatformApplicabilityConditionRule","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",601);
            // OneOf with a single operand makes the condition match only the one platform entry
            // named below; adding more RuleExpression entries to operandList widens the match to
            // any of them.
            ExpressionOperator @operator = ExpressionOperator.OneOf;
            CustomCollection<RuleExpression> operandList = new CustomCollection<RuleExpression>();
            RuleExpression operand = new RuleExpression("Windows/All_Windows_Client_Server");
            operandList.Add(operand);
            OperatingSystemExpression osExpression = new OperatingSystemExpression(@operator, operandList);
            return new PlatformApplicabilityConditionRule(osExpression);
        }

        /// <summary>
        /// GetAllConfigurationItems will retrieve all configuration items from scconfigurationmanager
        /// </summary>
        public IResultObject GetAllConfigurationItems()
        {
            log.Info(string.Format("Inside {0} function", MethodBase.GetCurrentMethod().Name),"GetAllConfigurationItems","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",618);
            // Not being connected and a query exception both produce null, so a caller cannot tell
            // the two cases apart from the return value alone.
            if(!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server","GetAllConfigurationItems","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",622);
                return null;
            }
            try
            {
                string query = "select * from SMS_ConfigurationItem";
                // The result is handed back as returned by RunQuery; callers enumerate it row by
                // row as IResultObject entries.
                return m_MIKSCCM.RunQuery(query);
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e,"GetAllConfigurationItems","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",635);
                return null;
            }
        }

        /// <summary>
        /// GetAllConfigurationBaselines will retrieve all configuration baselines from scconfigurationmanager
        /// </summary>
        public ReturnType GetAllConfigurationBaselines(out List<BaselineConfigurationItem> configurationBaselineList)
        {
            log.Info(string.Format("Inside {0} function", MethodBase.GetCurrentMethod().Name),"GetAllConfigurationBaselines","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",642);
            // The out list is assigned before any return, so on every FAILURE return the caller
            // gets an empty list rather than null.
            configurationBaselineList = new List<BaselineConfigurationItem>();
            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server","GetAllConfigurationBaselines","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",648);
                return ReturnType.FAILURE;
            }
            ConnectionManagerBase connectionMgr = m_MIKSCCM.GetConnectionObject();
            IDcmStoreConnection dcmConnection = null;
            try
            {
                // One DCM connection is opened here and reused for every row in the loop below;
                // opening it before the query means a DCM failure returns before the site is
                // queried.
                dcmConnection = new ConsoleDcmConnection(connectionMgr);
            }
            catch (Exception)
            {
                log.Error("Unable to open connection to DCM","GetAllConfigurationBaselines","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",661);
                return ReturnType.FAILURE;
            }
            IResultObject resultList;
            try
            {
                // The loop casts each store result straight to BaselineConfigurationItem, so it
                // relies on this CIType_ID filter returning only baseline rows.
                string query = "select * from SMS_ConfigurationItem where CIType_ID = 2";
                resultList = m_MIKSCCM.RunQuery(query);
            }
            catch (Exception)
            {
                // A query failure returns FAILURE without logging, leaving the out list empty.
                return ReturnType.FAILURE;
            }
            foreach (IResultObject resObject in resultList)
            {
                // CI_UniqueID holds the authoring scope and logical name joined by '/': for
                // example "ScopeA/Baseline_1" gives scope "ScopeA" and name "Baseline_1", and any
                // segment past the second is ignored. With CIVersion this picks one revision in
                // the DCM store.
                string[] fields = resObject["CI_UniqueID"].StringValue.Split('/');
                string configurationItemScopeID = fields[0];
                string configurationItemLogicalName = fields[1];
                int configurationItemPackageVersion = resObject["CIVersion"].IntegerValue;
                BaselineConfigurationItem configurationBaseline = (BaselineConfigurationItem)dcmConnection.GetConfigurationItem(configurationItemScopeID, configurationItemLogicalName, configurationItemPackageVersion);
                // Rows the store cannot resolve are skipped, so the list can be shorter than the
                // query result.
                if (configurationBaseline != null)
                {
                    configurationBaselineList.Add(configurationBaseline);
                }
            }
            return ReturnType.SUCCESS;
        }

        /// <summary>
        /// GetAllConfigurationItemsFromBaseline will extract all the configuration item from configurationBaseline and will return list of configuration item
        /// </summary>
        public ReturnType GetAllConfigurationItemsFromBaseline(BaselineConfigurationItem configurationBaseline, out ConfigurationBaselineInfo configurationBaselineInfo)
        {
            log.Info(string.Format("Inside {0} function", MethodBase.GetCurrentMethod().Name),"GetAllConfigurationItemsFromBaseline","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",702);
            List<ConfigurationItemInfo> listConfigurationItem = new List<ConfigurationItemInfo>();
            // Both a null baseline and an object whose Type is not BaselineConfigurationItem are
            // rejected, with the out value set to null.
            if (configurationBaseline == null || configurationBaseline.Type != ConfigurationItemType.BaselineConfigurationItem)
            {
                configurationBaselineInfo = null;
                log.Error("Invalid Configuration Baseline Received","GetAllConfigurationItemsFromBaseline","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",710);
                return ReturnType.FAILURE;
            }
            // Each reference already carries scope, logical name and package version, so no query
            // row is needed; note that GetConfigurationItem opens a new DCM connection for every
            // reference.
            foreach (ConfigurationItemReference configurationItemReference in configurationBaseline.ConfigurationItemReferences)
            {
                ConfigurationItem configurationItem = GetConfigurationItem(configurationItemReference.AuthoringScopeId, configurationItemReference.LogicalName, configurationItemReference.PackageVersion);
                // References that do not resolve (not connected or a store error, both logged
                // inside GetConfigurationItem) are left out, so the info can list fewer items than
                // the baseline references.
                if (configurationItem != null)
                {
                    dynamic featureType;
                    // featureType ends up as the constant value of the rule named "FeatureType";
                    // when no rule has that name or its second operand is not a ConstantValue it
                    // stays an empty string. The return code is not checked because
                    // configurationItem is known to be non-null here.
                    RetrieveConfigurationItemProperty(configurationItem, "FeatureType", out featureType);
                    ConfigurationItemInfo configurationItemInfo = new ConfigurationItemInfo(configurationItem.Name, featureType, configurationItem);
                    listConfigurationItem.Add(configurationItemInfo);
                }
            }
            // The info is built even when no reference resolved, in which case it carries an empty
            // item list.
            configurationBaselineInfo = new ConfigurationBaselineInfo(configurationBaseline, listConfigurationItem);
            return ReturnType.SUCCESS;
        }

        /// <summary>
        /// GetConfigurationItem will retrieve configurationitem from DCM matching given criteria
        /// </summary>
        public ConfigurationItem GetConfigurationItem(string authoringScopeID, string logicalName, int packageVersion)
        {
            log.Info(string.Format("Inside {0} function", MethodBase.GetCurrentMethod().Name),"GetConfigurationItem","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",737);
            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server","GetConfigurationItem","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",741);
                return null;
            }
            ConnectionManagerBase connectionMgr = m_MIKSCCM.GetConnectionObject();
            try
            {
                // A fresh ConsoleDcmConnection is created on every call; any failure opening it or
                // fetching the item is logged and turned into null.
                IDcmStoreConnection dcmStoreConnection = new ConsoleDcmConnection(connectionMgr);
                ConfigurationItem configurationItem = dcmStoreConnection.GetConfigurationItem(authoringScopeID, logicalName, packageVersion);
                return configurationItem;
            }
            catch (Exception e)
            {
                log.Error("Unable to retrieve configuration item", e,"GetConfigurationItem","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",757);
                return null;
            }
        }

        /// <summary>
        /// GetConfigurationItem will retrieve configurationitem from DCM matching given name
        /// </summary>
        /// <param name="configurationItemName"></param>
        public ConfigurationItem GetConfigurationItem(string configurationItemName)
        {
            log.Info(string.Format("Inside {0} function", MethodBase.GetCurrentMethod().Name),"GetConfigurationItem","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",764);
            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server","GetConfigurationItem","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",768);
                return null;
            }
            ConnectionManagerBase connectionMgr = m_MIKSCCM.GetConnectionObject();
            ConfigurationItem configurationItem = null;
            try
            {
                IDcmStoreConnection dcmStoreConnection = new ConsoleDcmConnection(connectionMgr);
                // The by-name lookup yields the query row, whose CI_UniqueID and CIVersion are
                // split into the store triple the same way as in GetAllConfigurationBaselines. A
                // null row returns null without logging here.
                IResultObject configurationRes = GetConfigurationItemByName(configurationItemName, false);
                if (configurationRes == null)
                {
                    return null;
                }
                string[] fields = configurationRes["CI_UniqueID"].StringValue.Split('/');
                string authoringScopeID = fields[0];
                string logicalName = fields[1];
                int packageVersion = configurationRes["CIVersion"].IntegerValue;
                configurationItem = dcmStoreConnection.GetConfigurationItem(authoringScopeID, logicalName, packageVersion);
            }
            catch (Exception e)
            {
                log.Error("Exception occurred",e,"GetConfigurationItem","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",798);
                return null;
            }
            return configurationItem;
        }
        /// <summary>
        /// RetrieveConfigurationItemProperties retrieves configuration item rules and puts the rule names with their values into a dictionary
        /// </summary>
        public MIKResult RetrieveConfigurationItemProperties(ConfigurationItemInfo configurationItemInfo, out Dictionary<string, Object> pluginPropertiesDictionary)
        {
            log.Info(string.Format("Inside {0} function", MethodBase.GetCurrentMethod().Name),"RetrieveConfigurationItemProperties","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",808);
            pluginPropertiesDictionary = null;
            try
            {
                // A null info returns INVALID_POLICY_NAME with the dictionary left null.
                if (configurationItemInfo == null)
                {
                    log.Error("Invalid ConfigurationItemInfo received","RetrieveConfigurationItemProperties","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",816);
                    return MIKResult.INVALID_POLICY_NAME;
                }
                pluginPropertiesDictionary = new Dictionary<string, object>();
                // Keys are rule names; Dictionary.Add throws on a repeated name, which lands in
                // the catch and returns FAILED, and by then the out dictionary already holds the
                // rules read before the repeat.
                foreach (Rule rule in configurationItemInfo.configurationItem.Rules)
                {
                    string propertyName = rule.Name;
                    object propertyValue = rule.SecondOperand;
                    object value = null;
                    // The runtime type name must equal "ConstantValue" exactly, so only constant
                    // operands yield a value; any other operand kind is still added, with null.
                    // For example a rule "Port" with constant 8080 becomes the entry "Port" =
                    // 8080.
                    if (propertyValue.GetType().Name.Equals("ConstantValue"))
                    {
                        value = ((ConstantValue)propertyValue).Value;
                    }
                    pluginPropertiesDictionary.Add(propertyName, value);
                }
                return MIKResult.SUCCESS;
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e,"RetrieveConfigurationItemProperties","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",846);
                return MIKResult.FAILED;
            }
        }

        /// <summary>
        /// RetrieveConfigurationItemProperty retrieves the single rule value from given configuration item
        /// </summary>
        public ReturnType RetrieveConfigurationItemProperty(ConfigurationItem configurationItem, string propertyName, out object propertyValue)
        {
            log.Info(string.Format("Inside {0} function", MethodBase.GetCurrentMethod().Name),"RetrieveConfigurationItemProperty","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",854);
            // The default empty string is what the caller gets when the item is null (FAILURE) or
            // when no rule has the given name (still SUCCESS).
            propertyValue = "";
            try
            {
                if (configurationItem == null)
                {
                    log.Error("Invalid ConfigurationItem received","RetrieveConfigurationItemProperty","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",862);
                    return ReturnType.FAILURE;
                }
                // The loop does not stop at the first match, so when several rules share the name
                // the last one wins; the name comparison is ordinal and case-sensitive.
                foreach (Rule rule in configurationItem.Rules)
                {
                    if (rule.Name.Equals(propertyName))
                    {
                        object secondOperand = rule.SecondOperand;
                        // A non-constant operand yields an empty string here, whereas
                        // RetrieveConfigurationItemProperties stores null for the same case.
                        object value = "";
                        if (secondOperand.GetType().Name.Equals("ConstantValue"))
                        {
                            value = ((ConstantValue)secondOperand).Value;
                        }
                        propertyValue = value;
                    }
                }
                return ReturnType.SUCCESS;
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e,"RetrieveConfigurationItemProperty","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",896);
                return ReturnType.FAILURE;
            }
        }

        /// <summary>
        /// CheckIfConfigurationBaselineExists will check if any given configuration baseline is present in DCM
        /// </summary>
        public bool CheckIfConfigurationBaselineExists(string configurationBaselineName)
        {
            log.Info(string.Format("Inside {0} function", MethodBase.GetCurrentMethod().Name),"CheckIfConfigurationBaselineExists","C:\\PROG\\SCCM-SDK\\IXVEVO.Server.MIK.SDK\\MIKCI.cs",903);
            // Only the argument is trimmed; store names are compared as they are, exact and
            // case-sensitive, so " Base1 " matches "Base1" but not "base1".
            configurationBaselineName = configurationBaselineName.Trim();
            List<BaselineConfigurationItem> dcmConfigurationBaselineList = null;
            // Every baseline is fetched in full from the DCM store on each check. The return code
            // is ignored, but on FAILURE the list is empty, so a missing connection simply yields
            // false.
            GetAllConfigurationBaselines(out dcmConfigurationBaselineList);
            foreach (BaselineConfigurationItem configurationBaseline in dcmConfigurationBaselineList)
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
