/*
 * Turns a feature type into the plugin object that serves it, using two separate maps: one for
 * policy plugins and one for task sequence plugins. Both static methods build a new plugin on each
 * call and pass the caller's MIKSCCM instance and name straight to its constructor. The class
 * itself holds no fields, so nothing is shared between calls. An unmapped type gives null rather
 * than an exception.
 */
using IXVEVO.Server.MIK.SDK;
using IXVEVO.Server.MIK.SDKCore.Plugins;
using IXVEVO.Server.MIK.SDK.Plugins;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// Maps each feature type to the plugin that handles it, so callers never construct plugins
    /// directly.
    /// </summary>
    internal class MIKPluginFactory
    {
        /// <summary>
        /// Returns null for any feature type without a case here, including the task sequence
        /// custom action, so callers must check the result.
        /// </summary>
        public static MIKPlugin GetPlugin(MIKSCCM mikSCCM, FeatureType featureType, string sPolicyName = "")
        {
            // Every case passes the same mikSCCM and sPolicyName, so each call yields a separate
            // instance; an omitted name arrives as an empty string. For example, GetPlugin(sccm,
            // FeatureType.AUDIO_POLICY, "X") returns an AudioPlugin built from sccm and "X".
            switch (featureType)
            {
                case FeatureType.SURE_START_POLICY:
                    return new SureStartPlugin(mikSCCM, sPolicyName);
                case FeatureType.DEVICE_GUARD_POLICY:
                    return new DeviceGuardPlugin(mikSCCM, sPolicyName);
                case FeatureType.POWER_MGMT_POLICY:
                    return new PowerMgmtPlugin(mikSCCM, sPolicyName);
                case FeatureType.CLIENT_SECURITY_POLICY:
                    return new ClientSecurityPlugin(mikSCCM, sPolicyName);
                case FeatureType.TPM_FIRMWARE_UPDATE_POLICY:
                    return new TPMFirmwareUpdatePlugin(mikSCCM, sPolicyName);
                case FeatureType.DEVICE_ACCESS_MANAGER_POLICY:
                    return new DeviceAccessManagerPlugin(mikSCCM, sPolicyName);
                case FeatureType.WORK_WISE_POLICY:
                    return new WorkWisePlugin(mikSCCM, sPolicyName);
                case FeatureType.BCU_POLICY:
                    return new BCUPlugin(mikSCCM, sPolicyName);
                case FeatureType.BIOS_PASSWORD_POLICY:
                    return new BIOSPasswordPlugin(mikSCCM, sPolicyName);
                case FeatureType.SURE_VIEW_POLICY:
                    return new SureViewPlugin(mikSCCM, sPolicyName);
                case FeatureType.VELOCITY_POLICY:
                    return new VelocityPlugin(mikSCCM, sPolicyName);
                case FeatureType.CONFERENCING_KEYBOARD_POLICY:
                    return new ConferencingKeyboardPlugin(mikSCCM, sPolicyName);
                case FeatureType.AUDIO_POLICY:
                    return new AudioPlugin(mikSCCM, sPolicyName);
                case FeatureType.P21_PROVISION_POLICY:
                    return new P21ProvisionPlugin(mikSCCM, sPolicyName);
                case FeatureType.HEP_POLICY:
                    return new HEPPlugin(mikSCCM, sPolicyName);
                case FeatureType.PLATFORM_RECOVERY_POLICY:
                    return new PlatformRecoveryPlugin(mikSCCM, sPolicyName);
                case FeatureType.PHONE_WISE_POLICY:
                    return new PhoneWisePlugin(mikSCCM, sPolicyName);
                case FeatureType.SURE_CLICK_POLICY:
                    return new SureClickPlugin(mikSCCM, sPolicyName);
                case FeatureType.SURE_SHIELD_POLICY:
                    return new SureShieldPlugin(mikSCCM, sPolicyName);
                // Any FeatureType value without a case falls through here. Supporting a new policy
                // feature therefore needs both a plugin class and a matching case in this switch.
                default:
                    return null;
            }

        }

        /// <summary>
        /// Only the image assistant custom action has a task sequence plugin; every other feature
        /// type yields null.
        /// </summary>
        public static IPluginBase GetTSPlugin(MIKSCCM mikSCCM, FeatureType featureType, string pluginName = "")
        {
            // The name here is pluginName rather than a policy name, and it reaches
            // ImageAssistantPlugin2's constructor unchanged.
            switch (featureType)
            {
                case FeatureType.IMAGE_ASSISTANT_CUSTOM_ACTION:
                    return new ImageAssistantPlugin2(mikSCCM, pluginName);
                default:
                    // Breaking out instead of returning here sends every unmatched type to the
                    // single null return below.
                    break;
            }
            // Callers must check for null before using the result as an IPluginBase.
            return null;
        }
    }
}
