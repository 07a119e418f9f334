/*
 * Creates, modifies, retrieves and deploys task sequences for a named baseline through an MIKCore
 * instance, using plugin settings held under the HPIAOS feature key. SavePolicyHandler either
 * modifies the task sequence for an existing baseline or creates a new one, and records the
 * package ID of each successful save in a per-instance map. DeployPlugin later passes that map,
 * together with the MIKCore from the most recent save, to PluginHelper. RetrievePolicy loads
 * stored settings back into this manager's HPIAOS dictionary.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using IXVEVO.Server.MIK.SDK;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using IXVEVO.Server.MIK.UI;
using Microsoft.Win32;

namespace IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX
{
    /// <summary>
    /// Class that defines the business logic for retreiving policies and dictionary information
    /// </summary>
    public class GALRIREXInformationManager : CommonInformationManager
    {
        private bool admPolicyRetrieved = false;

        public bool ADMPolicyRetrieved
        {
            get { return admPolicyRetrieved; }
            set { admPolicyRetrieved = value; }
        }

        bool saveADMPolicy = true;

        public bool SaveADMPolicy
        {
            get { return saveADMPolicy; }
            set { saveADMPolicy = value; }
        }

        /// <summary>
        /// Maps each baseline name to its task-sequence package ID. It is filled only by successful
        /// saves and read by DeployPlugin.
        /// </summary>
        private Dictionary<string, string> taskSequencePackageList;

        /// <summary>
        /// Constructor that initializes information in member attributes
        /// </summary>
        public GALRIREXInformationManager(System.Collections.Generic.Dictionary<FeatureType, System.Collections.Generic.Dictionary<string, object>> defaultDictionaryMap)
            : base(defaultDictionaryMap)
        {
            taskSequencePackageList = new Dictionary<string, string>();
        }


        public override void SetDictionary(Dictionary<string, object> pluginDictionary, FeatureType featureType)
        {
            base.SetDictionary(pluginDictionary, featureType);
        }


        public override PolicySaveHandler SavePolicy
        {
            get
            {
                // The returned delegate is bound to this instance, so saves made through it update
                // this manager's package map and core reference.
                return SavePolicyHandler;
            }
        }

        /// <summary>
        /// Assigned on every SavePolicyHandler call, and DeployPlugin uses whichever core the
        /// latest save received.
        /// </summary>
        MIKCore mikCore;

        /// <summary>
        /// Method to save a policy.
        /// </summary>
        public bool SavePolicyHandler(MIKCore mikCore, dynamic configurationBaseline, Dictionary<FeatureType, Dictionary<string, dynamic>> dictionaryMap, out List<string> failedPolicies, bool editFlag)
        {
            failedPolicies = new List<string>();

            string baseline = null;
            string tsPackageId = null;

            SDKCore.MIKResult result = SDKCore.MIKResult.Failure;
            this.mikCore = mikCore;

            LogService.GetInstance().Info("Saving {0} Feature  =", MIKPlugin.GetPluginName(FeatureType.HPIAOS));


            foreach (var keyValuePair in dictionaryMap[FeatureType.HPIAOS])
            {
                LogService.GetInstance().Info(String.Format("\t{0} => {1}", keyValuePair.Key, keyValuePair.Value));
            }
            // In edit mode the package ID is looked up before the call because ModifyTS returns
            // none. The looked-up ID is the one recorded on success.
            if (editFlag)
            {
                baseline = configurationBaseline.Name;
                tsPackageId = mikCore.GetTSPackageID(baseline);
                result = mikCore.ModifyTS(SDKCore.FeatureType.DLTS, baseline, dictionaryMap[FeatureType.HPIAOS]);
            }
            else
            {
                baseline = configurationBaseline.Name;

                // A non-empty package ID means a task sequence already exists under this name. The
                // user is told, and the save counts as failed.
                if (!string.IsNullOrEmpty(mikCore.GetTSPackageID(baseline)))
                {
                    result = SDKCore.MIKResult.TSAlreadyExists;
                    MessageBox.Show(String.Format("{0} already exists! Close Window and select a new baseline.", baseline));
                }
                else
                {
                    // Settings come from the inherited pluginDictionaryMap here, whereas the edit
                    // path passes the dictionaryMap argument. The new package ID comes back
                    // through tsPackageId.
                    result = mikCore.CreateTSPolicy(SDKCore.FeatureType.DLTS, baseline, pluginDictionaryMap[FeatureType.HPIAOS], out tsPackageId);
                }
            }
            // Recorded only on success; saving the same baseline again on one manager instance
            // replaces its package ID.
            if (result == SDKCore.MIKResult.Success)
                taskSequencePackageList[baseline] = tsPackageId;
            // Any non-success result, including TSAlreadyExists, adds the baseline name, so the
            // method returns false. With a single baseline per call, failedPolicies holds at most
            // one entry.
            if (result != SDKCore.MIKResult.Success)
                failedPolicies.Add(configurationBaseline.Name);

            if (failedPolicies.Count == 0)
                return true;
            return false;
        }

        /// <summary>
        /// Method to retrieve information for the policy
        /// </summary>
        public override bool RetrievePolicy(MIKCore mikCore, dynamic baselineConfigurationItem, out List<string> failedPolicies)
        {
            string baseline = baselineConfigurationItem.Name;

            Dictionary<string, dynamic> returnedPDictionary;
            failedPolicies = new List<string>();
            // If retrieval fails, the manager's HPIAOS dictionary is left as it was.
            if (mikCore.RetrievePluginSettings(SDKCore.FeatureType.DLTS, baseline, out returnedPDictionary) !=
                SDKCore.MIKResult.Success)
            {
                failedPolicies.Add(baseline);
                return false;
            }


            LogService.GetInstance()
                .Info("Retrived Plugin dictonary for Plugin {0} =", MIKPlugin.GetPluginName(FeatureType.HPIAOS));

            foreach (var keyValuePair in returnedPDictionary)
            {
                LogService.GetInstance().Info(String.Format("\t{0} => {1}", keyValuePair.Key, keyValuePair.Value));
            }

            // Replaces the whole HPIAOS entry through the inherited indexer instead of merging
            // keys.
            this[FeatureType.HPIAOS] = returnedPDictionary;

            

            return true;
        }

        public override bool DeployPlugin()
        {
            // Hands over every recorded package at once. True is returned whatever the handler
            // does.
            PluginHelper.TSDeployHandler(taskSequencePackageList, mikCore);
            return true;
        }
    }


}
