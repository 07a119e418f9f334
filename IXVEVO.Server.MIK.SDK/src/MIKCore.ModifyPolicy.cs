/*
 * Exposes two public ModifyPolicy overloads that differ only in how the baseline is given. Each
 * forwards to ModifyPolicyInternalCall and converts any exception into a logged error and a
 * failure result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Management;
using System.Runtime.CompilerServices;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDK.Common.Helper;
using IXVEVO.Server.MIK.SDK.Utilities;

namespace IXVEVO.Server.MIK.SDK
{
    public partial class MIKCore
    {
        /// <summary>
        /// Overload taking a Configuration Manager baseline configuration item object.
        /// </summary>
        public MIKResult ModifyPolicy(FeatureType featureType,
            Microsoft.ConfigurationManagement.DesiredConfigurationManagement.BaselineConfigurationItem configurationBaseline,
            Dictionary<string, object> pluginPropertiesDictionary)
        {
            try
            {
                return ModifyPolicyInternalCall(featureType, configurationBaseline, pluginPropertiesDictionary);
            }
            catch (Exception e)
            {
                // Any exception from the internal call stops here, so callers never see it thrown
                // and must check the returned result instead.
                log.Error("Exception occurred", e);
                return MIKResult.FAILED_TO_MODIFY_POLICY;
            }
        }

        /// <summary>
        /// Overload taking a ConfigurationBaselineProperties value instead of a configuration item,
        /// with the same error handling as the first overload.
        /// </summary>
        public MIKResult ModifyPolicy(FeatureType featureType, ConfigurationBaselineProperties configurationBaselineProperties,
            Dictionary<string, object> pluginPropertiesDictionary)
        {
            try
            {
                return ModifyPolicyInternalCall(featureType, configurationBaselineProperties, pluginPropertiesDictionary);
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                return MIKResult.FAILED_TO_MODIFY_POLICY;
            }
        }
    }
}
