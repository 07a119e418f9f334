using System.Collections.Generic;
using com.hp.dfm.biosalias;

namespace IXVEVO.Server.MIK.SDKCore
{
    public static class AliasUtils
    {
        /// <summary>
        /// The BIOS values an alias setting's value stands for, as the embedded alias file lists
        /// them for each BIOS setting behind the alias (e.g. "Enable" and "Enabled"). The value is
        /// the alias value's name or its label (the BIOS settings view keeps the label). A value
        /// the file lists no BIOS values for stands for itself.
        /// </summary>
        public static List<string> GetActualSettingValueList(string aliasName, string aliasValue)
        {
            List<string> actualValues = new List<string>();
            List<AliasSetting> aliasSettings = new Builder(string.Empty).FromEmbeddedAliasFile(true);
            AliasSetting aliasSetting = aliasSettings?.Find(alias => alias.Name == aliasName);
            if (aliasSetting != null)
            {
                foreach (AliasSetting.SettingDefinition settingDefinition in aliasSetting.Settings)
                {
                    SettingValue settingValue = settingDefinition.Values.Find(value => value.Name == aliasValue || value.Label == aliasValue);
                    if (settingValue == null)
                    {
                        continue;
                    }
                    foreach (string actualValue in settingValue.Values)
                    {
                        if (!actualValues.Contains(actualValue))
                        {
                            actualValues.Add(actualValue);
                        }
                    }
                }
            }
            if (actualValues.Count == 0)
            {
                actualValues.Add(aliasValue);
            }
            return actualValues;
        }
    }
}
