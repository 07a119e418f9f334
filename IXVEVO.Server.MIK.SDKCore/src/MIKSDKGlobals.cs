using System;
using System.Collections.Generic;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// MIK SDK Global class
    /// </summary>
    public static class MIKSDKGlobals
    {
        // This count is the number of time the Messages.Progress method is expected to be called 
        // by the MIK SDK API SaveBIOSPolicy to track the amount of work completed by the method.
        public const int savePolicyMsgCountForProgressBar = 2;

        // This count is the number of time the Messages.Progress method is expected to be called 
        // by the MIK SDK API DeployPolicy to track the amount of work completed by the method.
        public const int deployPolicyMsgCountForProgressBar = 1;

        // This count is the number of time the Messages.Progress method is expected to be called 
        // by the MIK SDK API SaveHardwareInventoryPolicy to track the amount of work completed by the method.
        public const int saveHardwareInventoryMsgCountForProgressBar = 1;

        // This count is the number of time the Messages.Progress method is expected to be called 
        // by the MIK SDK API DeployHardwareInventoryPolicy to track the amount of work completed by the method.
        public const int deployHardwareInventoryMsgCountForProgressBar = 1;

        // MIK Path Registry Node
        public const string sPathKey = @"SOFTWARE\IXVEVO\MIK\Paths";

        // MIK Template Path Registry Node
        public const string sTemplatePathValue = "TemplatePath";

        // MIK Shared Path Registry Node
        public const string sSharedPathValue = "SharedPath";

        // MIK Plugin Log Path Registry Node
        public const string sPluginLogPathValue = "ClientPluginLogPath";

        // MIK Hardware Inventory MOF Path Registry Node
        public const string sHardwareInventoryMOFPathValue = "HardwareInventoryMOFPath";

        // MIK Hardware Inventory Inbox Path Registry Node
        public const string sHardwareInventoryInboxPathValue = "HardwareInventoryInboxPath";

        // MIK baseline prefix name
        public const string sBaselinePrefixName = "IXVEVO MIK";

        // IXVEVO Manageability Integration Kit (MIK) Certificate
        public const string sIACertificateKey = "IACertificate";

        // IXVEVO Manageability Integration Kit (MIK) Policy Version
        public const string sIAPolicyVersionKey = "IAPolicyVersion";

        /// <summary>
        /// returns list of related hardware inventory for the given feature type
        /// </summary>
        /// <param name="featureType">feature type</param>
        /// <returns>
        /// list of related HardwareInventoryFeatureType
        /// </returns>
        public static List<HardwareInventoryFeatureType> GetHardwareInventoryFeatureType(FeatureType featureType)
        {
            // Each policy feature maps to the hardware inventory logs that report on it.
            List<HardwareInventoryFeatureType> hardwareInventoryFeatureTypes = new List<HardwareInventoryFeatureType>();
            switch (featureType)
            {
                // Sure Start maps to both its plugin log and its audit log.
                case FeatureType.SURE_START_POLICY:
                    hardwareInventoryFeatureTypes.Add(HardwareInventoryFeatureType.SURE_START_PLUGIN_LOG);
                    hardwareInventoryFeatureTypes.Add(HardwareInventoryFeatureType.SS_AUDIT_LOG);
                    break;
                case FeatureType.DEVICE_GUARD_POLICY:
                    hardwareInventoryFeatureTypes.Add(HardwareInventoryFeatureType.DEVICE_GUARD_PLUGIN_LOG);
                    break;
                // Power management maps to its plugin log and the IPM plus log.
                case FeatureType.POWER_MGMT_POLICY:
                    hardwareInventoryFeatureTypes.Add(HardwareInventoryFeatureType.POWER_MGMT_PLUGIN_LOG);
                    hardwareInventoryFeatureTypes.Add(HardwareInventoryFeatureType.IPM_PLUS_LOG);
                    break;
                case FeatureType.CLIENT_SECURITY_POLICY:
                    hardwareInventoryFeatureTypes.Add(HardwareInventoryFeatureType.CLIENT_SECURITY_PLUGIN_LOG);
                    break;
                case FeatureType.DEVICE_ACCESS_MANAGER_POLICY:
                    hardwareInventoryFeatureTypes.Add(HardwareInventoryFeatureType.DEVICE_ACCESS_MANAGER_PLUGIN_LOG);
                    break;
                case FeatureType.TPM_FIRMWARE_UPDATE_POLICY:
                    hardwareInventoryFeatureTypes.Add(HardwareInventoryFeatureType.TPM_FIRMWARE_UPDATE_PLUGIN_LOG);
                    break;
                case FeatureType.WORK_WISE_POLICY:
                    hardwareInventoryFeatureTypes.Add(HardwareInventoryFeatureType.WORK_WISE_PLUGIN_LOG);
                    break;
                case FeatureType.BCU_POLICY:
                    hardwareInventoryFeatureTypes.Add(HardwareInventoryFeatureType.BCU_PLUGIN_LOG);
                    break;
                case FeatureType.SURE_VIEW_POLICY:
                    hardwareInventoryFeatureTypes.Add(HardwareInventoryFeatureType.SURE_VIEW_PLUGIN_LOG);
                    break;
                // Feature types without an inventory mapping yield an empty list, never null.
                default:
                    break;
            }
            return hardwareInventoryFeatureTypes;
        }
    }
}
