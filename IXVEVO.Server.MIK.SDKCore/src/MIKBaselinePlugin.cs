/*
 * Forwards each retrieve and create call from the plugin base to a virtual baseline method,
 * passing every argument unchanged, so a subclass changes behavior by overriding the baseline
 * methods alone. The class also carries per-instance lookup tables and a generator for subclasses,
 * plus two feature-name tables shared across all instances.
 */
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDK;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Authoring;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules;
using System.Collections.Generic;
using System.Resources;


namespace IXVEVO.Server.MIK.SDKCore
{
#region BIOSPluginFactory

    /// <summary>
    /// Baseline plugin whose public retrieve and create calls forward to virtual Baseline methods
    /// that subclasses override.
    /// </summary>
    internal abstract class MIKBaselinePlugin : SDK.PluginBase
    {
        public Dictionary<string, ProviderInfo> propertyProviderMapperDictionary = null;
        public Dictionary<string, string> propertyTypeMapperDictionary = null;
        public Dictionary<string, string> providerCompleteXMLStringDictionary = null;
        /// <summary>
        /// These two maps are static, so one pair is shared by every subclass and instance, and
        /// both stay null until something assigns them.
        /// </summary>
        public static Dictionary<FeatureType, string> featureTypeNameDictionary = null;
        public static Dictionary<string, FeatureType> featureNameTypeDictionary = null;
        public PSGenerator psGenerator = null;

        public override MIKResult RetrievePluginSettings(FeatureType featureType, object pluginName, out Dictionary<string, object> pluginDictionary)
        {
            // The out dictionary comes straight from the virtual call, so the override decides
            // what the caller receives.
            return BaselineRetrieveSettings(featureType, pluginName, out pluginDictionary);
        }

        public override MIKResult CreatePluginSettings(Dictionary<string, object> pluginDictionary, string policyVersion = "",
                                    string policyGUID = "")
        {
            // The version and GUID are passed explicitly, so an override's own default values for
            // these parameters never apply through this path; only the empty-string defaults here
            // do.
            return BaselineSavePluginSettings(pluginDictionary, policyVersion, policyGUID);
        }

        #region sccm application specific
        /// <summary>
        /// Default implementation returns an empty dictionary with SUCCESS, so callers always get a
        /// non-null dictionary.
        /// </summary>
        public virtual MIKResult BaselineRetrieveSettings(FeatureType featureType, object pluginName, out Dictionary<string, object> pluginDictionary)
        {
            pluginDictionary = new Dictionary<string, object>();
            return MIKResult.SUCCESS;
        }
        #endregion //sccm application specific

        #region sccm application specific
        /// <summary>
        /// Default implementation stores nothing and reports SUCCESS; subclasses supply the actual
        /// save.
        /// </summary>
        public virtual MIKResult BaselineSavePluginSettings(Dictionary<string, object> pluginDictionary,
            string policyVersion = "",string policyGUID = "")
        {
            return MIKResult.SUCCESS;
        }
        #endregion //sccm application specific
    }
    #endregion
}
