using System;
using IXVEVO.Server.MIK.SDKCore;

namespace IXVEVO.Server.MIK.UI.Templates
{
    /// <summary>
    /// What the console asks the wizard to do with a policy.
    /// </summary>
    public enum PluginActionType
    {
        CREATE,
        EDIT
    }

    /// <summary>
    /// Reads the console's custom form data "&lt;feature display name&gt;,&lt;Create|Edit&gt;". No data
    /// (null) or data of another shape throws, so the wizard turns to the data it was given.
    /// </summary>
    public static class SCCMCustomDataHelper
    {
        /// <summary>
        /// The feature of the display name; Unknown for a name no feature has.
        /// </summary>
        public static FeatureType GetFeatureType(string customData)
        {
            FeatureType featureType = MIKPlugin.GetPluginType(Split(customData)[0]);
            return featureType == FeatureType.INVALID_POLICY ? FeatureType.Unknown : featureType;
        }

        public static PluginActionType GetActionType(string customData)
        {
            string action = Split(customData)[1];
            foreach (PluginActionType actionType in Enum.GetValues(typeof(PluginActionType)))
            {
                if (string.Equals(actionType.ToString(), action, StringComparison.OrdinalIgnoreCase))
                {
                    return actionType;
                }
            }
            throw new FormatException("Custom data action must be Create or Edit: " + customData);
        }

        private static string[] Split(string customData)
        {
            if (customData == null)
            {
                throw new ArgumentNullException("customData");
            }
            string[] parts = customData.Split(',');
            if (parts.Length != 2)
            {
                throw new FormatException("Custom data is not \"<feature>,<Create|Edit>\": " + customData);
            }
            return new[] { parts[0].Trim(), parts[1].Trim() };
        }
    }
}
