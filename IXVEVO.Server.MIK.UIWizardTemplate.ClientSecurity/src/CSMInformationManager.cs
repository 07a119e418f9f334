/*
 * Holds the per-feature key/value dictionaries for a client security wizard and moves them to and
 * from a configuration baseline through MIKCore. RetrievePolicy reads the AC, Attestation, PXE,
 * DAM and BIOSPwd properties, drops their FeatureType entries and puts them into the base map.
 * SavePolicyHandler, exposed through SavePolicy, writes AC, BIOSPwd, DAM when SaveDAMPolicy is
 * set, Attestation and PXE, and collects the plugin name of each failed write. Both methods cache
 * the baseline and core, and DeployPlugin needs one of them to have run first, because only they
 * set those fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.UI;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    public class CSMInformationManager : CommonInformationManager
    {
        /// <summary>
        /// Set by RetrievePolicy to whether the DAM properties could be read from the baseline.
        /// </summary>
        public bool DAMPolicyRetrieved
        {
            get
            {
                return damPolicyRetrieved;
            }
            set
            {
                damPolicyRetrieved = value;
            }
        }
        /// <summary>
        /// Gates the DAM write in SavePolicyHandler. It starts true, but RetrievePolicy resets it
        /// to DAMPolicyRetrieved, so a baseline read without DAM properties skips the DAM write
        /// unless a caller sets this back to true.
        /// </summary>
        public bool SaveDAMPolicy
        {
            get
            {
                return saveDAMPolicy;
            }
            set
            {
                saveDAMPolicy = value;
            }
        }
        private bool damPolicyRetrieved = false;
        private bool saveDAMPolicy = true;
        /// <summary>
        /// Baseline and core cached by the last SavePolicyHandler or RetrievePolicy call for
        /// DeployPlugin to use; both stay null until one of those calls runs.
        /// </summary>
        BaselineConfigurationItem bl;
        MIKCore mikCore;

        #region CommonInformationManager implementation

        public CSMInformationManager(Dictionary<FeatureType, Dictionary<string, object>> defaultDictionaryMap)
            : base(defaultDictionaryMap)
        {
        }

        public override void SetDictionary(Dictionary<string, object> pluginDictionary, FeatureType featureType)
        {
            //if IA key is absent from pluginDictionary then remove it from the default map, else make sure the default map holds it
            if (featureType == FeatureType.AC)
            {
                // Indexing defaultDictionaryMap with AC throws KeyNotFoundException if the default
                // map has no AC entry.
                if (!pluginDictionary.ContainsKey("IA"))
                    defaultDictionaryMap[featureType].Remove("IA");
                else
                {
                    // The ContainsKey check keeps Add from throwing on a duplicate key, and it
                    // leaves an existing default value unchanged.
                    if (!defaultDictionaryMap[featureType].ContainsKey("IA"))
                        defaultDictionaryMap[featureType].Add("IA", "");
                }

            }

            // The base call comes after the IA adjustment, so the merge sees the corrected
            // defaults.
            base.SetDictionary(pluginDictionary, featureType);
        }
        public override PolicySaveHandler SavePolicy
        {
            // Returns SavePolicyHandler as the delegate, so callers saving through this property
            // reach that method.
            get { return SavePolicyHandler; }
        }


        /// <summary>
        /// Each feature is written on its own. A failed write does not stop later ones and only
        /// adds that plugin's name to failedPolicies. The method returns true only when that list
        /// is empty. Looking up a feature missing from dictionaryMap throws; for DAM this only
        /// happens when SaveDAMPolicy is set.
        /// </summary>
        public bool SavePolicyHandler(MIKCore mikCore, dynamic configurationBaseline, Dictionary<FeatureType, Dictionary<string, object>> dictionaryMap, out List<String> failedPolicies, bool editFlag)
        {
            failedPolicies = new List<string>();

            bl = configurationBaseline;
            this.mikCore = mikCore;

            LogService.GetInstance().Info("Saving {0} Feature  =", MIKPlugin.GetPluginName(FeatureType.AC));

            foreach (KeyValuePair<string, dynamic> detail in dictionaryMap[FeatureType.AC])
            {
                LogService.GetInstance().Info(String.Format("\t{0} => {1}", detail.Key, detail.Value));
            }

            MIKResult ret;
            // For AC, editFlag alone picks modify or create, and a failure is not retried, unlike
            // Attestation and PXE.
            if (editFlag)
                ret = mikCore.ModifyPolicy((FeatureType.AC), configurationBaseline, dictionaryMap[FeatureType.AC]);
            else
                ret = mikCore.CreatePolicy((FeatureType.AC), configurationBaseline, dictionaryMap[FeatureType.AC]);

            if (ret != MIKResult.Success)     // Policies not matched as above
            {
                failedPolicies.Add(MIKPlugin.GetPluginName(FeatureType.AC));
            }

            MIKResult biosPwdOrDamResult;

            // BIOSPwd and DAM ignore editFlag and instead modify or create depending on whether
            // the baseline already holds that policy.
            if (BaselineHelper.IsPolicyPresent(FeatureType.BIOSPwd, configurationBaseline, mikCore))
                biosPwdOrDamResult = mikCore.ModifyPolicy((FeatureType.BIOSPwd), configurationBaseline, dictionaryMap[FeatureType.BIOSPwd]);
            else
                biosPwdOrDamResult = mikCore.CreatePolicy((FeatureType.BIOSPwd), configurationBaseline, dictionaryMap[FeatureType.BIOSPwd]);

            if (biosPwdOrDamResult != MIKResult.Success)     // Policies not matched as above
            {
                failedPolicies.Add(MIKPlugin.GetPluginName(FeatureType.BIOSPwd));
            }

            if (SaveDAMPolicy)
            {
                LogService.GetInstance().Info("Saving {0} Feature  =", MIKPlugin.GetPluginName(FeatureType.DAM));

                foreach (KeyValuePair<string, dynamic> detail in dictionaryMap[FeatureType.DAM])
                {
                    LogService.GetInstance().Info(String.Format("\t{0} => {1}", detail.Key, detail.Value));
                }


                if (BaselineHelper.IsPolicyPresent(FeatureType.DAM, configurationBaseline, mikCore))
                    biosPwdOrDamResult = mikCore.ModifyPolicy((FeatureType.DAM), configurationBaseline, dictionaryMap[FeatureType.DAM]);
                else
                    biosPwdOrDamResult = mikCore.CreatePolicy((FeatureType.DAM), configurationBaseline, dictionaryMap[FeatureType.DAM]);

                if (biosPwdOrDamResult != MIKResult.Success)     // Policies not matched as above
                {
                    failedPolicies.Add(MIKPlugin.GetPluginName(FeatureType.DAM));
                }
            }

            MIKResult attestationOrPxeResult;

            LogService.GetInstance().Info("Saving {0} Feature  =", MIKPlugin.GetPluginName(FeatureType.Attestation));

            foreach (KeyValuePair<string, dynamic> detail in dictionaryMap[FeatureType.Attestation])
            {
                LogService.GetInstance().Info(String.Format("\t{0} => {1}", detail.Key, detail.Value));
            }

            // Attestation first tries the call that editFlag implies and then falls back once. A
            // modify that returns Failure is retried as a create, and a create that returns
            // ExistingPolicyDetected is retried as a modify. Any other non-success result is
            // recorded with no retry.
            if (editFlag)
            {
                attestationOrPxeResult = mikCore.ModifyPolicy((FeatureType.Attestation), configurationBaseline, dictionaryMap[FeatureType.Attestation]);
                if (attestationOrPxeResult == MIKResult.Failure)
                {
                    attestationOrPxeResult = mikCore.CreatePolicy((FeatureType.Attestation), configurationBaseline, dictionaryMap[FeatureType.Attestation]);
                }
            }
            else
            {
                attestationOrPxeResult = mikCore.CreatePolicy((FeatureType.Attestation), configurationBaseline, dictionaryMap[FeatureType.Attestation]);
                if (attestationOrPxeResult == MIKResult.ExistingPolicyDetected)
                {
                    attestationOrPxeResult = mikCore.ModifyPolicy((FeatureType.Attestation), configurationBaseline, dictionaryMap[FeatureType.Attestation]);
                }
            }
            if (attestationOrPxeResult != MIKResult.Success)     // Policies not matched as above
            {
                failedPolicies.Add(MIKPlugin.GetPluginName(FeatureType.Attestation));
            }


            // PXE uses the same fallback pattern as Attestation, but its entries are not logged
            // before the write.
            if (editFlag)
            {
                attestationOrPxeResult = mikCore.ModifyPolicy((FeatureType.PXE), configurationBaseline, dictionaryMap[FeatureType.PXE]);
                if (attestationOrPxeResult == MIKResult.Failure)
                {
                    attestationOrPxeResult = mikCore.CreatePolicy((FeatureType.PXE), configurationBaseline, dictionaryMap[FeatureType.PXE]);
                }
            }
            else
            {
                attestationOrPxeResult = mikCore.CreatePolicy((FeatureType.PXE), configurationBaseline, dictionaryMap[FeatureType.PXE]);
                if (attestationOrPxeResult == MIKResult.ExistingPolicyDetected)
                {
                    attestationOrPxeResult = mikCore.ModifyPolicy((FeatureType.PXE), configurationBaseline, dictionaryMap[FeatureType.PXE]);
                }
            }
            if (attestationOrPxeResult != MIKResult.Success)     // Policies not matched as above
            {
                failedPolicies.Add(MIKPlugin.GetPluginName(FeatureType.PXE));
            }

            // Runs after every write, even when some of them failed, and is followed by saving the
            // core's counters.
            UpdateBEAMDependentPolicies(FeatureType.BIOSPwd, mikCore);

            mikCore.SaveCounters();

            if (failedPolicies.Count == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Reads all five features before checking any result, so DAMPolicyRetrieved and
        /// SaveDAMPolicy are updated even when AC fails. Only an AC failure makes the method return
        /// false, and in that case nothing is stored into the base map. Any other feature that
        /// fails to load keeps its existing base dictionary.
        /// </summary>
        public override bool RetrievePolicy(MIKCore mikCore, dynamic baselineConfigurationItem, out List<string> failedPolicies)
        {
            bl = baselineConfigurationItem;
            this.mikCore = mikCore;

            failedPolicies = new List<string>();

            Dictionary<string, object> pluginKeyVal;

            MIKResult ret = mikCore.RetrievePluginProperties(FeatureType.AC, baselineConfigurationItem, out pluginKeyVal);

            Dictionary<string, object> attestation;

            MIKResult attestationResult = mikCore.RetrievePluginProperties(FeatureType.Attestation, baselineConfigurationItem, out attestation);

            if (attestationResult == MIKResult.Success)
            {
                if (attestation.ContainsKey("Manifest"))
                {
                    try
                    {
                        // The stored Manifest is base64 text and is decoded back to UTF-8 for
                        // display. If the value is not a string (the cast yields null) or is not
                        // valid base64, the exception is swallowed and the encoded value is kept.
                        byte[] base64EncodedBytes = Convert.FromBase64String(attestation["Manifest"] as string);
                        string manifestvalue = Encoding.UTF8.GetString(base64EncodedBytes);
                        attestation["Manifest"] = manifestvalue;
                    }
                    catch { }
                }
            }

            Dictionary<string, object> PXE;

            MIKResult pxeResult = mikCore.RetrievePluginProperties(FeatureType.PXE, baselineConfigurationItem, out PXE);

            Dictionary<string, object> DAM;

            MIKResult damResult = mikCore.RetrievePluginProperties(FeatureType.DAM, baselineConfigurationItem, out DAM);

            Dictionary<string, object> BIOSPwd;

            MIKResult biosPwdResult = mikCore.RetrievePluginProperties(FeatureType.BIOSPwd, baselineConfigurationItem, out BIOSPwd);

            DAMPolicyRetrieved = (damResult == MIKResult.Success);
            // A baseline with no DAM properties turns off the DAM write in a later save.
            SaveDAMPolicy = DAMPolicyRetrieved;

            if (ret != MIKResult.Success)     // Policies not matched as above
            {
                failedPolicies.Add(MIKPlugin.GetPluginName(FeatureType.AC));
                return false;
            }

            // The FeatureType entry returned with the properties is removed before the dictionary
            // replaces the base AC entry.
            pluginKeyVal.Remove("FeatureType");
            base[FeatureType.AC] = pluginKeyVal;

            //IF present then set back to default or else default will be empty.
            if (damResult == MIKResult.Success)
            {
                DAM.Remove("FeatureType");
                base[FeatureType.DAM] = DAM;
            }

            if (attestationResult == MIKResult.Success)
            {
                attestation.Remove("FeatureType");
                base[FeatureType.Attestation] = attestation;
            }

            if (biosPwdResult == MIKResult.Success)
            {
                BIOSPwd.Remove("FeatureType");
                base[FeatureType.BIOSPwd] = BIOSPwd;
            }

            if (pxeResult == MIKResult.Success)
            {
                PXE.Remove("FeatureType");
                base[FeatureType.PXE] = PXE;
            }

            return true;
        }

        /// <summary>
        /// Passes the cached baseline and core to the deploy helper and returns true whatever the
        /// helper's outcome.
        /// </summary>
        public override bool DeployPlugin()
        {
            PluginHelper.DeployHandler2(bl, mikCore);
            return true;
        }
        #endregion

    }
}
