/*
 * Holds a setting's name and value as strings and exposes both as UTF-16 little-endian byte
 * arrays, encoded again on every read; ToString returns only the name.
 */
using System.Text;


namespace IXVEVO.Server.MIK.SDKCore
{
    class BCUSetting
    {
        private string settingName;
        private string settingValue;
        public byte[] SettingName
        {
            get => Encoding.Unicode.GetBytes(settingName);
        }
        public byte[] SettingValue
        {
            get => Encoding.Unicode.GetBytes(settingValue);
        }

        public BCUSetting(string SettingName, string SettingValue)
        {
           settingName = SettingName;
           settingValue = SettingValue;
        }

        public override string ToString()
        {
            return settingName;
        }
    }
}
