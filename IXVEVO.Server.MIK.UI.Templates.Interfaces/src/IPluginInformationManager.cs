using System;
using System.Collections.Generic;
using System.Linq;

using IXVEVO.Server.MIK.SDKCore;

namespace IXVEVO.Server.MIK.UI.Templates.Interfaces
{
    /// <summary>
    /// Save callback; reports names of policies that failed, and editFlag marks an edit of an
    /// existing policy.
    /// </summary>
    public delegate bool PolicySaveHandler(MIKCore mikCore,
                                           object item,
                                           Dictionary<FeatureType, Dictionary<String, Object>> dictionaryMap,
										   out List<String> failedPolicies,
                                           bool editFlag);

    /// <summary>
    /// Same contract as PolicySaveHandler but takes a task sequence package result object.
    /// </summary>
    public delegate bool TaskSequenceSaveHandler(MIKCore mikCore,
                                           Microsoft.ConfigurationManagement.ManagementProvider.IResultObject tsPackage,
                                           Dictionary<FeatureType, Dictionary<String, Object>> dictionaryMap,
										   out List<String> failedPolicies,
                                           bool editFlag);

   /// <summary>
   /// Raised with the feature type and its whole replacement dictionary.
   /// </summary>
   public delegate void DictionaryChangedHndler (FeatureType featureType, Dictionary<String, Object> featureDictionary);
    // Interface defined for maintaining common settings being stored/retrieval for each and every plugin
    public interface IPluginInformationManager
    {
        // Policy Name
        String PolicyName { get; }

	    /// <summary>
	    /// Gets the specified dictionary.
	    /// </summary>
	    /// <param name="featureType">Type of the feature.</param>
	    /// <returns>Dictionary object</returns>
	    Dictionary<String, Object> GetDictionary(FeatureType featureType);

        /// <summary>
        /// Sets the specified dictionary. It replaces existing dictionary.
        /// </summary>
        /// <param name="pluginDictionary">plugin dictionary.</param>
        /// <param name="featureType">Type of the feature.</param>
        void SetDictionary(Dictionary<String, Object> pluginDictionary, FeatureType featureType);

	    /// <summary>
	    /// Gets the default dictionary.
	    /// </summary>
	    /// <param name="featureType">Type of the feature.</param>
	    /// <returns>Dictionary object</returns>
	    Dictionary<String, Object> GetDefaultDictionary(FeatureType featureType);

        // This indexer assumes that for the same feature type, there would be only one dictionary stored
        Dictionary<String, Object> this[FeatureType index]{get; set;}

        // This returns list of supported feature types in the same order as they are being returned fo retrieved
        List<FeatureType> SupportedFeatureList
        {
            // Order matters: callers rely on it for storage and retrieval.
            get;
        }

        // This property enables the disabling / enabling of manage/unmanage features in plugins
        bool Unmanage
        {
            // Toggles whether manage and unmanage features are offered in plugins.
            get;
            set;
        }

        // These properties are to get/set data (different forms of data- from UI/To UI)
        // Please follow the approach specified as otherwise the retrieval will fail

        /// <summary>
        /// Retrieve policy stored on a device
        /// </summary>
        /// <param name="mikCore">The mik core.</param>
        /// <param name="baselineConfigurationItem">The baseline configuration item.</param>
        /// <param name="failedPolicies">The failed policies.</param>
        /// <returns>bool</returns>
        // This covers all major features
        bool RetrievePolicy(MIKCore mikCore,
                            Object baselineConfigurationItem,
                            out List<String> failedPolicies);

       

        // Deploy Plugin policies
	    /// <summary>
	    /// Deploys the plugin.
	    /// </summary>
	    /// <returns>bool</returns>
	    bool DeployPlugin();

		// Loads Plugin 
		/// <summary>
		/// Loads the plugin.
		/// </summary>
		/// <param name="policyPresent">if set to <c>true</c> [policy present].</param>
		/// <returns>string</returns>
		string LoadPlugin(bool policyPresent);

        // Policy Save delegate
        PolicySaveHandler SavePolicy{get;}

        /// <summary>
        /// Raised when a feature dictionary is replaced so listeners can resync.
        /// </summary>
        event DictionaryChangedHndler FeatureDictionaryChanged;




    }
}
