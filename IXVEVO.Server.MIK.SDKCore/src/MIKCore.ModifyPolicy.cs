using IXVEVO.Server.MIK.SDK;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using System;
using System.Collections.Generic;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// Main class of MIK SDK Core module
    /// </summary>
    public partial class MIKCore
    {
        /// <summary>
        /// Modify policy key/value requested by plugin.
        /// Plugin in involved to customized features based on input (inArgs) requirements. 
        /// </summary>
        /// <param name="featureType"></param>
        /// <param name="configurationBaseline"></param>
        /// <param name="pluginPropertiesDictionary"></param>
        /// <returns></returns>
        public MIKResult ModifyPolicy(FeatureType featureType, BaselineConfigurationItem configurationBaseline, Dictionary<string, object> pluginPropertiesDictionary)
        {
            // Every exception from the internal call is caught here, so callers never see a throw;
            // any failure becomes FAILED_TO_MODIFY_POLICY and the cause survives only in the log.
            try
            {
                return ModifyPolicyInternalCall(featureType, configurationBaseline, pluginPropertiesDictionary);
            }
            catch (Exception exception)
            {
                // Logging the exception object keeps the stack trace, which the returned result
                // code cannot carry.
                log.Error("Exception occurred", exception);
                return MIKResult.FAILED_TO_MODIFY_POLICY;
            }
        }


        /// <summary>
        /// Modify policy key/value requested by plugin.
        /// Plugin in involved to customized features based on input (inArgs) requirements. 
        /// </summary>
        /// <param name="featureType"></param>
        /// <param name="configurationBaselineProperties"></param>
        /// <param name="pluginPropertiesDictionary"></param>
        /// <returns></returns>
        public MIKResult ModifyPolicy(FeatureType featureType, ConfigurationBaselineProperties configurationBaselineProperties, Dictionary<string, object> pluginPropertiesDictionary)
        {
            // Same contract as the BaselineConfigurationItem overload, so plugins get one failure
            // code whichever baseline form they pass.
            try
            {
                return ModifyPolicyInternalCall(featureType, configurationBaselineProperties, pluginPropertiesDictionary);
            }
            catch (Exception exception)
            {
                log.Error("Exception occurred", exception);
                // Failures from this overload cannot be told apart from the other overload's by
                // result code alone.
                return MIKResult.FAILED_TO_MODIFY_POLICY;
            }
        }
    }
}
