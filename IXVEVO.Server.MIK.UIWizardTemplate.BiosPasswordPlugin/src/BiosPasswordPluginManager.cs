using System.Collections.Generic;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;

namespace IXVEVO.Server.MIK.UIWizardTemplate.BiosPasswordPlugin
{
    /// <summary>
    /// Keeps the BIOS password policy and the security provisioning policy (with the Sure Admin
    /// settings) of one baseline. The password policy is saved first: provisioning reads the
    /// baseline's password from it. Signing Sure Admin settings moves the site's replay counters,
    /// which are stored once the policies are saved.
    /// </summary>
    public class BiosPasswordPluginManager : CommonInformationManager
    {
        public BiosPasswordPluginManager(Dictionary<FeatureType, Dictionary<string, object>> defaultDictionaryMap)
            : base(defaultDictionaryMap)
        {
        }

        /// <summary>
        /// The Sure Admin page reads its settings from the password policy as the strings it
        /// stored; the SDK gives them back as BCUData.
        /// </summary>
        public override bool RetrievePolicy(MIKCore mikCore, dynamic baselineConfigurationItem, out List<string> failedPolicies)
        {
            bool retrieved = base.RetrievePolicy(mikCore, (object)baselineConfigurationItem, out failedPolicies);
            Dictionary<string, object> biosPassword = this[FeatureType.Bios_Password_Manager];
            foreach (string key in new[] { "DoEnableBEAM", "ExportType", "KeyName", "ExportPath" })
            {
                if (biosPassword.TryGetValue(key, out object value) && value is BCUData data)
                {
                    biosPassword[key] = data.propertyValue;
                }
            }
            return retrieved;
        }

        public override PolicySaveHandler SavePolicy
        {
            get { return SaveBiosPasswordPolicy; }
        }

        private bool SaveBiosPasswordPolicy(MIKCore mikCore, object item, Dictionary<FeatureType, Dictionary<string, object>> dictionaryMap,
            out List<string> failedPolicies, bool editFlag)
        {
            bool saved = base.SavePolicy(mikCore, item, dictionaryMap, out failedPolicies, editFlag);
            mikCore.SaveCounters();
            LogService.GetInstance().Info(string.Format("BIOS password policies saved: {0}", saved));
            return saved;
        }
    }
}
