using System;
using System.Collections.Generic;

using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;

namespace IXVEVO.Server.MIK.UI.Templates.Interfaces
{
    /// <summary>
    /// Provides basic implementation for saving and retrieval of plugin information of a
    /// configuration baseline: one policy per supported feature, stored in the baseline through
    /// MIKCore. The task-sequence counterpart is TSCommonInformationManager.
    /// </summary>
    public class CommonInformationManager : IPluginInformationManager
    {
        protected Dictionary<FeatureType, Dictionary<string, object>> pluginDictionaryMap =
            new Dictionary<FeatureType, Dictionary<string, object>>();
        protected Dictionary<FeatureType, Dictionary<string, object>> defaultDictionaryMap;
        protected List<FeatureType> supportedFeatures = new List<FeatureType>();

        private BaselineConfigurationItem baseline;
        private MIKCore mikCore;

        public CommonInformationManager(FeatureType featureType, Dictionary<string, object> defaultDictionary)
            : this(new Dictionary<FeatureType, Dictionary<string, object>> { { featureType, defaultDictionary } })
        {
        }

        /// <summary>
        /// Supported features are the keys of the default map, in its order. As in
        /// TSCommonInformationManager, each feature starts out holding its default dictionary
        /// itself, so defaults a wizard registers later (GetDefaultDictionary(...).Add) are what
        /// GetDictionary returns until the feature is set or retrieved.
        /// </summary>
        public CommonInformationManager(Dictionary<FeatureType, Dictionary<string, object>> defaultDictionaryMap)
        {
            this.defaultDictionaryMap = defaultDictionaryMap;
            foreach (var feature in defaultDictionaryMap)
            {
                pluginDictionaryMap[feature.Key] = feature.Value;
                supportedFeatures.Add(feature.Key);
            }
        }

        public Dictionary<string, object> this[FeatureType index]
        {
            get => GetDictionary(index);
            set => SetDictionary(value, index);
        }

        /// <summary>
        /// Name of the baseline last saved to or retrieved from.
        /// </summary>
        public string PolicyName => baseline?.Name;

        public List<FeatureType> SupportedFeatureList => supportedFeatures;

        public virtual bool Unmanage { get; set; }

        public event DictionaryChangedHndler FeatureDictionaryChanged;

        public Dictionary<string, object> GetDefaultDictionary(FeatureType featureType)
        {
            return defaultDictionaryMap[featureType];
        }

        /// <summary>
        /// The feature's current dictionary; null for a feature that was never set.
        /// </summary>
        public Dictionary<string, object> GetDictionary(FeatureType featureType)
        {
            Dictionary<string, object> dictionary;
            pluginDictionaryMap.TryGetValue(featureType, out dictionary);
            return dictionary;
        }

        /// <summary>
        /// Replaces the feature's dictionary, then raises FeatureDictionaryChanged.
        /// </summary>
        public virtual void SetDictionary(Dictionary<string, object> pluginDictionary, FeatureType featureType)
        {
            pluginDictionaryMap[featureType] = pluginDictionary;
            FeatureDictionaryChanged?.Invoke(featureType, pluginDictionary);
        }

        /// <summary>
        /// The baseline is chosen by the wizard before the plugin loads; this gives its name.
        /// </summary>
        public string LoadPlugin(bool policyPresent)
        {
            return PolicyName;
        }

        /// <summary>
        /// Reads every supported feature's policy from the baseline. A feature that fails is named
        /// in failedPolicies and keeps its dictionary; the others are set (raising
        /// FeatureDictionaryChanged).
        /// </summary>
        public virtual bool RetrievePolicy(MIKCore mikCore, dynamic baselineConfigurationItem, out List<string> failedPolicies)
        {
            failedPolicies = new List<string>();
            this.mikCore = mikCore;
            baseline = baselineConfigurationItem as BaselineConfigurationItem;

            foreach (FeatureType feature in supportedFeatures.ToArray())
            {
                Dictionary<string, object> properties;
                if (mikCore.RetrievePluginProperties(feature, baseline, out properties) != MIKResult.SUCCESS || properties == null)
                {
                    LogService.GetInstance().Error(string.Format("Unable to retrieve {0} from {1}", feature, PolicyName));
                    failedPolicies.Add(MIKPlugin.GetPluginName(feature));
                }
                else
                {
                    this[feature] = properties;
                }
            }
            return failedPolicies.Count == 0;
        }

        /// <summary>
        /// Provides the policy save delegate: it writes each feature's dictionary to the baseline.
        /// </summary>
        public virtual PolicySaveHandler SavePolicy
        {
            get => new PolicySaveHandler(SavePolicyHandler);
        }

        /// <summary>
        /// A new policy is created, an edited one modified; a create that finds the policy modifies
        /// it and a modify that finds none creates it. A failure does not stop the other features;
        /// each failing feature's plugin name is added to failedPolicies.
        /// </summary>
        bool SavePolicyHandler(MIKCore mikCore, object item, Dictionary<FeatureType, Dictionary<string, object>> dictionaryMap,
            out List<string> failedPolicies, bool editFlag)
        {
            failedPolicies = new List<string>();
            this.mikCore = mikCore;
            baseline = item as BaselineConfigurationItem;

            foreach (var eachFeature in dictionaryMap)
            {
                LogService.GetInstance().Info(string.Format("Saving {0} in {1}", eachFeature.Key, PolicyName));
                MIKResult ret = editFlag ? mikCore.ModifyPolicy(eachFeature.Key, baseline, eachFeature.Value)
                                         : mikCore.CreatePolicy(eachFeature.Key, baseline, eachFeature.Value);
                if (editFlag && ret == MIKResult.FAILED_TO_RETRIEVE_POLICY)
                {
                    ret = mikCore.CreatePolicy(eachFeature.Key, baseline, eachFeature.Value);
                }
                else if (!editFlag && ret == MIKResult.SAME_FEATURE_TYPE_POLICY_ALREADY_EXISTS)
                {
                    ret = mikCore.ModifyPolicy(eachFeature.Key, baseline, eachFeature.Value);
                }
                if (ret != MIKResult.SUCCESS)
                {
                    failedPolicies.Add(MIKPlugin.GetPluginName(eachFeature.Key));
                }
            }
            return failedPolicies.Count == 0;
        }

        /// <summary>
        /// Deploys the baseline last saved or retrieved.
        /// </summary>
        public virtual bool DeployPlugin()
        {
            PluginHelper.DeployHandler2(baseline, mikCore);
            return true;
        }

        /// <summary>
        /// The policies that sign their firmware settings with the P21 keys (BEAM) follow the
        /// provisioning: after changedFeature is saved, each of them the selected baseline holds is
        /// written again from its stored settings, signed with the keys and counters now in force.
        /// </summary>
        protected void UpdateBEAMDependentPolicies(FeatureType changedFeature, MIKCore mikCore)
        {
            BaselineConfigurationItem selected = BaselineHelper.SelectedBaselineConfigurationItem;
            foreach (FeatureType feature in new[] { FeatureType.SURE_START_POLICY, FeatureType.DEVICE_GUARD_POLICY, FeatureType.BCU_POLICY })
            {
                Dictionary<string, object> properties;
                if (feature == changedFeature || selected == null || !BaselineHelper.IsPolicyPresent(feature, selected, mikCore))
                {
                    continue;
                }
                if (mikCore.RetrievePluginProperties(feature, selected, out properties) != MIKResult.SUCCESS
                    || mikCore.ModifyPolicy(feature, selected, properties) != MIKResult.SUCCESS)
                {
                    LogService.GetInstance().Error(string.Format("Unable to update {0} in {1} after {2} changed", feature, selected.Name, changedFeature));
                }
            }
        }
    }
}
