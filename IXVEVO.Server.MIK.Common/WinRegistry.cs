using Microsoft.Win32;

namespace IXVEVO.Server.MIK.Common
{
    public static class WinRegistry
    {
        /// <summary>
        /// The value's text under the hive's key, or null where the key or value is not there.
        /// </summary>
        public static string Read(RegistryHive hive, string keyPath, string valueName)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (RegistryKey key = baseKey.OpenSubKey(keyPath))
            {
                object value = key?.GetValue(valueName);
                return value?.ToString();
            }
        }
    }
}
