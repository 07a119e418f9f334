/*
 * Serves the stored BIOS settings for the wizard. It keeps them in the base class's per-feature
 * dictionary under its single supported feature, BIOS. Unmanage reads an "Unmanage" entry, held
 * either as a plain string or as a BCUData. ClearAllBCUData strips every BCUData entry from the
 * BIOS dictionary and leaves entries of other types in place.
 */
using System.Collections.Generic;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using IXVEVO.Server.MIK.SDKCore;

namespace IXVEVO.Server.MIK.UIWizardTemplate.BCU
{
    class BCUInformationManager : CommonInformationManager
    {
        public BCUInformationManager(FeatureType featureType) 
            : base(featureType, null)
        {
            // Unmanage reads index 0 of this one-entry list, so it always looks up BIOS whatever
            // featureType the constructor received.
            supportedFeatures = new List<FeatureType> { FeatureType.BIOS };
        }

        public override bool Unmanage
        {
            get
            {
                // Any exception during the lookup makes the property report false instead of
                // propagating.
                try
                {
                    var feature = supportedFeatures[0];
                    var bcuDataDictionary = pluginDictionaryMap[feature];
                    if (bcuDataDictionary.ContainsKey("Unmanage"))
                    {
                        var dataObject = bcuDataDictionary["Unmanage"];
                        if (dataObject is string)
                        {
                            // The comparison is case-sensitive, so "true" or "TRUE" yield false.
                            return (string)dataObject == "True";
                        }
                        else
                        {
                            var unmanageBCUData = dataObject as BCUData;
                            if (unmanageBCUData != null)
                            {
                                return unmanageBCUData.propertyValue == "True";
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }

        internal void ClearAllBCUData()
        {
            // Keys are collected first and removed in a second loop because removing from a
            // dictionary while enumerating it throws.
            List<string> keysToRemove = new List<string>();
            foreach (KeyValuePair<string, object> biosData in pluginDictionaryMap[FeatureType.BIOS])
            {
                if (biosData.Value is BCUData)
                {
                    keysToRemove.Add(biosData.Key);
                }
            }

            foreach (var key in keysToRemove)
            {
                pluginDictionaryMap[FeatureType.BIOS].Remove(key);
            }
        }
    }
}
