/*
 * Holds constants shared by the SDK (integer message counts, a registry key path with value names,
 * and label strings). It also maps each policy feature type to the hardware inventory log types
 * that belong to it. GetHardwareInventoryFeatureType is the only logic; everything else is a
 * compile-time constant.
 */
using System.Collections.Generic;

namespace IXVEVO.Server.MIK.SDK
{
    /*
     * Contains Global definitions used in MIK SDK. 
     */
    public static class MIKSDKGlobals
    {
        /// <summary>
        /// These are const fields, so their values are copied into each assembly that uses them,
        /// and changing one requires rebuilding those assemblies.
        /// </summary>
        public const int savePolicyMsgCountForProgressBar = 2;
        public const int deployPolicyMsgCountForProgressBar = 1;

        public const int saveHardwareInventoryMsgCountForProgressBar = 1;
        public const int deployHardwareInventoryMsgCountForProgressBar = 1;

        /*
         * Registry path to manager client core
         */
        public const string sPathKey = @"SOFTWARE\IXVEVO\MIK\Paths";
        public const string sTemplatePathValue = "TemplatePath";
        public const string sSharedPathValue = "SharedPath";
        public const string sPluginLogPathValue = "ClientPluginLogPath";
        public const string sHardwareInventoryMOFPathValue = "HardwareInventoryMOFPath";
        public const string sHardwareInventoryInboxPathValue = "HardwareInventoryInboxPath";
        public const string sBaselinePrefixName = "IXVEVO MIK";
        public const string sIACertificateKey = "IACertificate";
        public const string sIAPolicyVersionKey = "IAPolicyVersion";
        public const string tsWinPE = "WinPE";
        public const string tsFullOS = "FullOS";
        public const string tsWinPEandFullOS = "WinPEandFullOS";
        public const string tsHD = "HD";

        /*
         * returns all the plugins ids corresponding to the specified Feature type
         */
        public static List<HardwareInventoryFeatureType> GetHardwareInventoryFeatureType(FeatureType featureType)
        {
            // A new list is built on every call, so callers may change it without affecting later
            // results.
            List<HardwareInventoryFeatureType> lstHardwareInventoryFeatureType = new List<HardwareInventoryFeatureType>();
            // Each case adds one or two log types in a fixed order. For example, POWER_MGMT_POLICY
            // yields POWER_MGMT_PLUGIN_LOG then IPM_PLUS_LOG, and SURE_START_POLICY yields
            // SURE_START_PLUGIN_LOG then SS_AUDIT_LOG, while each other listed policy yields a
            // single entry.
            switch (featureType)
            {
                case FeatureType.SURE_START_POLICY:
                    lstHardwareInventoryFeatureType.Add(HardwareInventoryFeatureType.SURE_START_PLUGIN_LOG);
                    lstHardwareInventoryFeatureType.Add(HardwareInventoryFeatureType.SS_AUDIT_LOG);
                    break;
                case FeatureType.DEVICE_GUARD_POLICY:
                    lstHardwareInventoryFeatureType.Add(HardwareInventoryFeatureType.DEVICE_GUARD_PLUGIN_LOG);
                    break;
                case FeatureType.POWER_MGMT_POLICY:
                    lstHardwareInventoryFeatureType.Add(HardwareInventoryFeatureType.POWER_MGMT_PLUGIN_LOG);
                    lstHardwareInventoryFeatureType.Add(HardwareInventoryFeatureType.IPM_PLUS_LOG);
                    break;
                case FeatureType.CLIENT_SECURITY_POLICY:
                    lstHardwareInventoryFeatureType.Add(HardwareInventoryFeatureType.CLIENT_SECURITY_PLUGIN_LOG);
                    break;

                case FeatureType.DEVICE_ACCESS_MANAGER_POLICY:
                    lstHardwareInventoryFeatureType.Add(HardwareInventoryFeatureType.DEVICE_ACCESS_MANAGER_PLUGIN_LOG);
                    break;

                case FeatureType.TPM_FIRMWARE_UPDATE_POLICY:
                    lstHardwareInventoryFeatureType.Add(HardwareInventoryFeatureType.TPM_FIRMWARE_UPDATE_PLUGIN_LOG);
                    break;

                case FeatureType.WORK_WISE_POLICY:
                    lstHardwareInventoryFeatureType.Add(HardwareInventoryFeatureType.WORK_WISE_PLUGIN_LOG);
                    break;

                case FeatureType.BCU_POLICY:
                    lstHardwareInventoryFeatureType.Add(HardwareInventoryFeatureType.BCU_PLUGIN_LOG);
                    break;

                case FeatureType.SURE_VIEW_POLICY:
                    lstHardwareInventoryFeatureType.Add(HardwareInventoryFeatureType.SURE_VIEW_PLUGIN_LOG);
                    break;
            }

            // There is no default branch, so a feature type without a case returns an empty list
            // rather than null; callers should read empty as no inventory logs.
            return lstHardwareInventoryFeatureType;
        }
    }
}
