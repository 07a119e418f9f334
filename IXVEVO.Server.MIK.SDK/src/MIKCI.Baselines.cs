/*
 * Manages configuration baselines on an SCCM site through its management provider: it creates
 * baselines, looks up configuration items by display name, and deploys a baseline to a collection
 * by creating an SMS_BaselineAssignment. DeployPolicy is the main entry point. It reduces its
 * dynamic argument to a name or a BaselineConfigurationItem, returns early if an assignment with
 * that name already targets the collection, and otherwise calls AssignConfigurationBaseline, which
 * gets the CI_ID from GetConfigurationItemID. Every public method first checks
 * m_MIKSCCM.m_bIsConnected and reports a missing connection through its return value (MIKResult, 0
 * or null). Text placed into WQL queries passes through EscapeWql first.
 */
using IXVEVO.Server.MIK.Logger;
using io = System.IO;
using reflection = System.Reflection;

using System;
using System.Management;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.ConfigurationManagement.AdminConsole.DesiredConfigurationManagement;

namespace IXVEVO.Server.MIK.SDK
{
    public partial class MIKCI : MIKClientSettings
    {
        #region Public Members

        /// <summary>
        /// This method is used to assign Configuration Baseline to a new collection.
        /// </summary>
        /// <param name="configurationBaseline">Either the configuration baseline's name as string or configuration baseline's configurationItem as BaselineConfigurationItem class</param>
        /// <param name="sCollectionID">Collection ID of the Collection in which the configuration baseline should be assigned</param>
        /// <returns>MIKResult</returns>
        public MIKResult AssignConfigurationBaseline(dynamic configurationBaseline, string sCollectionID)
        {
            log.Info(String.Format("Inside {0} function", reflection.MethodBase.GetCurrentMethod().Name));

            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }

            ConnectionManagerBase connectionManager = m_MIKSCCM.GetConnectionObject();
            string configurationBaselineName = null;
            int configurationBaselineID = 0;

            // The argument is dispatched on the runtime type's short Name only, without the
            // namespace. Any other type falls through to INVALID_BASELINE_NAME.
            if (configurationBaseline.GetType().Name.Equals("String"))
            {
                configurationBaselineName = configurationBaseline;
                // A bare name is looked up without a model name, so the CI_ID is that of the first
                // configuration item of any type the query returns with that display name.
                configurationBaselineID = GetConfigurationItemID(configurationBaselineName);
            }
            else if (configurationBaseline.GetType().Name.Equals("BaselineConfigurationItem"))
            {
                configurationBaselineName = configurationBaseline.Name;
                // Passing the model name narrows the lookup to this exact item when several items
                // share a display name.
                configurationBaselineID = GetConfigurationItemID(configurationBaselineName, configurationBaseline.ModelName);
            }
            else
            {
                log.Error("Invalid Configuration Baseline passed as a parameter");
                return MIKResult.INVALID_BASELINE_NAME;
            }

            // GetConfigurationItemID returns 0 for every failure: not connected, a query
            // exception, or no match. So 0 here covers all three cases.
            if (configurationBaselineID == 0)
            {
                log.Error("Unable to retrieve the configuration baseline's ID");
                return MIKResult.FAILED;
            }

            // AssignedCIs is an integer array property, so the single ID is wrapped in a
            // one-element array.
            int[] assginCIIDTemp = { configurationBaselineID };

            try
            {
                IResultObject newAssignment = connectionManager.CreateInstance("SMS_BaselineAssignment");
                newAssignment["ApplyToSubTargets"].BooleanValue = false;
                newAssignment["AssignmentAction"].IntegerValue = 2;//Install
                // The assignment is named after the baseline. DeployPolicy relies on this name
                // together with TargetCollectionID to detect an existing assignment, so changing
                // it breaks that duplicate check.
                newAssignment["AssignmentName"].StringValue = configurationBaselineName;
                newAssignment["AssignmentDescription"].StringValue = "MIK CI Deployment";
                newAssignment["DesiredConfigType"].IntegerValue = 1;
                newAssignment["DPLocality"].IntegerValue = 80;
                newAssignment["EvaluationSchedule"].StringValue = "0001200000100008";
                newAssignment["LogComplianceToWinEvent"].BooleanValue = true;
                newAssignment["NotifyUser"].BooleanValue = true;
                newAssignment["SendDetailedNonComplianceStatus"].BooleanValue = true;
                // StartTime is the current local time in DMTF format, which matches UseGMTTimes
                // being false below.
                newAssignment["StartTime"].StringValue = ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Now);
                newAssignment["SuppressReboot"].IntegerValue = 0;
                newAssignment["TargetCollectionID"].StringValue = sCollectionID;
                newAssignment["AssignedCIs"].IntegerArrayValue = assginCIIDTemp;
                newAssignment["UseGMTTimes"].BooleanValue = false;
                newAssignment["EnforcementEnabled"].BooleanValue = true;
                newAssignment["Enabled"].BooleanValue = true;
                newAssignment["OverrideServiceWindows"].BooleanValue = true;
                // Put commits the new instance to the site. If Put throws, nothing was stored, and
                // the catch below turns the error into FAILED.
                newAssignment.Put();
            }
            catch (SmsException e)
            {
                log.Error("Failed to create new assignment", e);
                return MIKResult.FAILED;
            }

            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Ths method creates Configuration Baseline
        /// </summary>
        /// <param name="configurationBaselineName">Name for the new configuration baseline</param>
        /// <param name="baselineConfigurationItem">Return reference of newly created configuration baseline</param>
        public MIKResult CreateConfigurationBaseline(string configurationBaselineName, ref BaselineConfigurationItem baselineConfigurationItem)
        {
            log.Info(String.Format("Inside {0} function", reflection.MethodBase.GetCurrentMethod().Name));

            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }

            ConnectionManagerBase connectionManager = m_MIKSCCM.GetConnectionObject();
          
            try
            {
                // The DCM connection adapter wraps the existing SCCM connection so the
                // DesiredConfigurationManagement object model can create and store items through
                // it.
                var adapter = new ConsoleDcmConnection(connectionManager, null);
                // CreateNew is asked for a ConfigurationBaseline, so the result is cast to
                // BaselineConfigurationItem; any exception, including a failed cast, is caught
                // below.
                var item = (BaselineConfigurationItem)ConfigurationItem.CreateNew(adapter, ConfigurationItemType.ConfigurationBaseline);
                item.Name = configurationBaselineName;
                item.ApplicableOnAllOperatingSystems = true;
                adapter.StoreNewItem(item); //Go ahead and commit BaselineConfigurationItem to Database
                // The ref parameter is assigned only after StoreNewItem succeeds. On any failure
                // the caller's reference keeps its previous value and FAILED is returned.
                baselineConfigurationItem = item;
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                return MIKResult.FAILED;
            }
            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// This method is used to deploy CI. (Assignment + Configuration Baseline Deployment)
        /// </summary>
        /// <param name="configurationBaseline">Either the configuration baseline's name as string, its BaselineConfigurationItem or its ConfigurationBaselineProperties</param>
        /// <param name="sCollectionID">Collection ID of the Collection in which the configuration baseline should be assigned</param>
        public MIKResult DeployPolicy(dynamic configurationBaseline, string sCollectionID)
        {
            log.Info(String.Format("Inside {0} function", reflection.MethodBase.GetCurrentMethod().Name));

            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return MIKResult.FAILED_TO_CONNECT_WITH_SCCM_SERVER;
            }

            string configurationBaselineName = null;

            // A ConfigurationBaselineProperties is first turned into a lookup through
            // GetConfigurationItem, with UniqueID split on '/': a UniqueID of "A/B" gives name "A"
            // and model name "B". A UniqueID without '/' makes splitResult[1] throw, and that
            // exception is outside any try block. The value returned by GetConfigurationItem must
            // pass the checks below, or INVALID_BASELINE_NAME is returned.
            if (configurationBaseline.GetType().Name.Equals("ConfigurationBaselineProperties"))
            {
                string[] splitResult = configurationBaseline.UniqueID.Split('/');
                string cbName = splitResult[0];
                string cbModelName = splitResult[1];
                configurationBaseline = GetConfigurationItem(cbName, cbModelName);
            }

            if (configurationBaseline.GetType().Name.Equals("String"))
            {
                configurationBaselineName = configurationBaseline;
            }
            else if (configurationBaseline.GetType().Name.Equals("BaselineConfigurationItem"))
            {
                configurationBaselineName = configurationBaseline.Name;
            }
            else
            {
                log.Error("Invalid Configuration Baseline passed as a parameter");
                return MIKResult.INVALID_BASELINE_NAME;
            }

            try
            {
                // Both values are escaped because they are quoted inside the WQL string.
                string query = string.Format("select * from SMS_BaselineAssignment where AssignmentName = '{0}' and TargetCollectionID = '{1}'", EscapeWql(configurationBaselineName), EscapeWql(sCollectionID));
                IResultObject results = m_MIKSCCM.RunQuery(query);

                // Any returned row means this baseline is already assigned to this collection. The
                // method then returns SUCCESS without creating a second assignment, so calling
                // DeployPolicy repeatedly is harmless.
                foreach (IResultObject result in results)
                {
                    // If this loop runs that means already assignment exists
                    // result do nothing continue
                    return MIKResult.SUCCESS;
                }

            }catch(Exception e)
            {
                log.Error("Exception occurred", e);
                return MIKResult.FAILED;
            }

            // The original dynamic object is passed on rather than its name, so a
            // BaselineConfigurationItem keeps its model-name-specific ID lookup in
            // AssignConfigurationBaseline.
            MIKResult ret = AssignConfigurationBaseline(configurationBaseline, sCollectionID);
            // Both branches return ret unchanged; the condition only adds an error log entry on
            // failure.
            if(ret != MIKResult.SUCCESS)
            {
                log.Error("Error occurred while assigning Configuration Baseline");
                return ret;
            }
            return ret;
        }

        /// <summary>
        /// This method is used to get the Configuration Item ID of given Configuration Item
        /// </summary>
        /// <param name="configurationItemName">Name of the Configuration item</param>
        /// <returns>Configuration Item ID</returns>
        public int GetConfigurationItemID(string configurationItemName)
        {
            log.Info(String.Format("Inside {0} function", reflection.MethodBase.GetCurrentMethod().Name));

            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return 0;
            }

            IResultObject oCI; 
            try
            {
                // Matches on display name only, so several items with the same name can be
                // returned.
                string query = String.Format("select * from SMS_ConfigurationItem where LocalizedDisplayName = '{0}'", EscapeWql(configurationItemName));
                oCI = m_MIKSCCM.RunQuery(query);
            }
            catch (Exception) { return 0; }
            // The first row enumerated decides the result; any other rows are ignored. Enumeration
            // is outside the try block, so errors raised while iterating propagate to the caller.
            foreach (IResultObject oCIr in oCI)
            {
                return oCIr["CI_ID"].IntegerValue;
            }
            return 0;
        }

        /// <summary>
        /// This method is used to get the Configuration Item ID of given Configuration Item
        /// </summary>
        /// <param name="configurationItemName">Name of the Configuration item</param>
        /// <param name="modelName">Model name of the Configuration item</param>
        /// <returns>Configuration Item ID</returns>
        public int GetConfigurationItemID(string configurationItemName, string modelName)
        {
            log.Info(String.Format("Inside {0} function", reflection.MethodBase.GetCurrentMethod().Name));

            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return 0;
            }

            IResultObject oCI = null;
            try
            {
                // Adding ModelName makes the match specific to one configuration item instead of
                // every item sharing the display name.
                string query = String.Format("select * from SMS_ConfigurationItem where LocalizedDisplayName = '{0}' and ModelName = '{1}'", EscapeWql(configurationItemName), EscapeWql(modelName));
                oCI = m_MIKSCCM.RunQuery(query);
            }
            catch (Exception) { return 0; }
            foreach (IResultObject oCIr in oCI)
            {
                return oCIr["CI_ID"].IntegerValue;
            }
            return 0;
        }

        /// <summary>
        /// This method is used to get the Configuration ITem for the given Configuration Item name
        /// </summary>
        /// <param name="configurationItemName">Name of the configuration item</param>
        /// <param name="isBaseline">True if Configuration Item is Configuration Baseline else false</param>
        /// <returns>IResultObject which represents the configuration item</returns>
        public IResultObject GetConfigurationItemByName(string configurationItemName, bool isBaseline = false)
        {
            log.Info(String.Format("Inside {0} function", reflection.MethodBase.GetCurrentMethod().Name));

            if (!m_MIKSCCM.m_bIsConnected)
            {
                log.Error("Unable to perform action because no connection found to SCCM server");
                return null;
            }

            string query;
            // For baselines, the extra CIType_ID filter keeps items of other types with the same
            // display name from being returned.
            if (!isBaseline)
            {
                query = String.Format("select * from SMS_ConfigurationItem where LocalizedDisplayName = '{0}'", EscapeWql(configurationItemName));
            }
            else
            {
                query = String.Format("select * from SMS_ConfigurationItem where LocalizedDisplayName = '{0}' and CIType_ID = 2", EscapeWql(configurationItemName));
            }

            IResultObject oCI;
            try
            {
                oCI = m_MIKSCCM.RunQuery(query);
            }
            catch (Exception) { return null; }
            // Unlike GetConfigurationItemID, enumeration here is wrapped in a try block, so a
            // failure while reading results also yields null rather than an exception.
            try
            {
                foreach (IResultObject oCIr in oCI)
                {
                    return oCIr;
                }
            }
            catch(Exception)
            {
                log.Error("Unable to retrieve the configuration item with name = '" + configurationItemName + "]");
                return null;
            }
            log.Error("Unable to retrieve the configuration item with name = '" + configurationItemName + "]");
            // Reached when the query succeeded but returned no rows, so null means either not
            // connected, a query error, or not found.
            return null;
        }
        #endregion

        /// <summary>
        /// Escapes a value for use inside a single-quoted WQL string literal. A null input is
        /// returned as null, and String.Format then renders it as an empty string, so the query
        /// compares against ''.
        /// </summary>
        private static string EscapeWql(string value)
        {
            if (value == null)
            {
                return null;
            }
            // Backslashes are doubled before quotes are escaped. If quotes were escaped first, the
            // backslash added before each quote would itself be doubled again. For example,
            // O'Brien becomes O\'Brien and a\b becomes a\\b.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
