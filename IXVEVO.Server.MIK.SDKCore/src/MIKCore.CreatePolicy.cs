/*
 * Creates a policy from a baseline given in one of three forms: a name, a
 * BaselineConfigurationItem or ConfigurationBaselineProperties. Each public overload passes its
 * arguments unchanged to the CreatePolicyInternalCall overload for the same argument types. Any
 * exception from that call is logged through the class's log member and becomes
 * MIKResult.FAILED_TO_CREATE_POLICY, so callers get a result code instead of an exception.
 */
using IXVEVO.Server.MIK.Logger;
using System;
using System.Collections.Generic;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// Class
    /// </summary>
    public partial class MIKCore
    {
        #region Methods

        /// <summary>
        /// Create policy
        /// </summary>
        /// <param name="featureType">FeatureType</param>
        /// <param name="configurationBaselineName">Configuration baseline Name</param>
        /// <param name="pluginPropertiesDictionary">Plugin properties</param>
        /// <returns>MIKResult</returns>
        public MIKResult CreatePolicy(FeatureType featureType, String configurationBaselineName, Dictionary<string, Object> pluginPropertiesDictionary)
        {
            try
            {
                // The baseline name goes on as given, with no null or empty check here; the
                // internal call's result, success or not, is returned directly.
                return CreatePolicyInternalCall(featureType, configurationBaselineName, pluginPropertiesDictionary);
            }
            catch (Exception e)
            {
                // Logging the exception object keeps its details, because the returned code alone
                // cannot say which step failed.
                log.Error("Exception occurred", e);
                return MIKResult.FAILED_TO_CREATE_POLICY;
            }
        }

        /// <summary>
        /// CreatePolicy
        /// </summary>
        /// <param name="featureType">FeatureType</param>
        /// <param name="configurationBaseline">Configuration baseline</param>
        /// <param name="pluginPropertiesDictionary">Plugin properties</param>
        /// <returns>MIKResult</returns>
        public MIKResult CreatePolicy(FeatureType featureType, BaselineConfigurationItem configurationBaseline, Dictionary<string, Object> pluginPropertiesDictionary)
        {
            try
            {
                // A null BaselineConfigurationItem is not checked here and is handed to the
                // internal call as is.
                return CreatePolicyInternalCall(featureType, configurationBaseline, pluginPropertiesDictionary);
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                return MIKResult.FAILED_TO_CREATE_POLICY;
            }
        }

        /// <summary>
        /// CreatePolicy
        /// </summary>
        /// <param name="featureType">FeatureType</param>
        /// <param name="configurationBaselineProperties">configurationBaselineProperties</param>
        /// <param name="pluginPropertiesDictionary">Plugin properties</param>
        /// <returns>MIKResult</returns>
        public MIKResult CreatePolicy(FeatureType featureType, ConfigurationBaselineProperties configurationBaselineProperties, Dictionary<string, Object> pluginPropertiesDictionary)
        {
            try
            {
                // Overload resolution picks the internal call taking
                // ConfigurationBaselineProperties, so all three entry points share the same error
                // handling.
                return CreatePolicyInternalCall(featureType, configurationBaselineProperties, pluginPropertiesDictionary);
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                return MIKResult.FAILED_TO_CREATE_POLICY;
            }
        }

        #endregion Methods
    }
}
