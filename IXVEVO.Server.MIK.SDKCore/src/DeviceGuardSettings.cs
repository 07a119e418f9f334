using System.Collections.Generic;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// The BIOS settings, by BIOS name, and the values a device guard property needs; each pair
    /// is signed and sent as it is.
    /// </summary>
    public class DeviceGuardSettings
    {
        public Dictionary<string, string> ProviderNameValue { get; } = new Dictionary<string, string>();
    }
}
