/*
 * Reads alias setting definitions and answers lookup questions about them for the cascade views:
 * localized setting labels, visibility, value labels, and the targets and values that a source
 * setting cascades to. Lookups by setting name call GetAliasSettings, which asks a new Builder for
 * the collection from aliases.xml beside the executable and falls back to the embedded copy, so
 * each such call loads it afresh and nothing is cached. Every public method catches exceptions,
 * logs them, and returns an empty string, false or the list gathered so far instead of throwing.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using com.hp.dfm.biosalias;
using System.Collections.Generic;
using System.Threading;
using IXVEVO.Server.MIK.Logger;

namespace IXVEVO.Server.MIK.BCU.UI
{
    #region PUBLIC API
    public static class CascadeHelper
    {
        #region PRIVATE VARIABLES

        private const string ALIAS_FILE_NAME = "aliases.xml";
       
        #region PRIVATE METHODS

        /// <summary>
        /// The file next to the executable is tried first, and a null result falls back to the
        /// embedded alias file. On an exception the error is logged and null is returned; callers
        /// iterate the result inside their own try blocks, so they then log too and return their
        /// defaults.
        /// </summary>
        private static CollectionOf<AliasSetting> GetAliasSettings()
        {
            dynamic aliasSettings = null;
            try
            {
                Builder cBuilder = new Builder(string.Empty);
                aliasSettings = cBuilder.FromAliasFile(
                    AppDomain.CurrentDomain.BaseDirectory + ALIAS_FILE_NAME,
                    true
                    );
                if (aliasSettings == null)
                {
                    aliasSettings = cBuilder.FromEmbeddedAliasFile(true);
                }
            }
            catch (Exception e)
            {
               LogService.GetInstance().Error("Exception caught while getting collection of AliasSettings from Aliases.xml file", e);
            }
            return aliasSettings;
        }

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Linear search for the first value whose Name equals valueName, using ordinal,
        /// case-sensitive comparison. Returns its Label, or an empty string when nothing matches or
        /// Values cannot be enumerated.
        /// </summary>
        public static string GetValueLabelString(AliasSetting.SettingDefinition settingDef, string valueName)
        {
            try
            {
                foreach (SettingValue value in settingDef.Values)
                {
                    if (value.Name == valueName)
                        return value.Label;
                }
            }
            catch (Exception e)
            {
                LogService.GetInstance().Error("Exception caught while label string for a particular value", e);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns only the first match of regEx within completeValue: "ABC123" with \d+ gives
        /// "123". No match gives an empty Match.Value. An invalid pattern or null input throws, is
        /// logged, and also gives an empty string.
        /// </summary>
        public static string ComputeValueFromRegex(string completeValue, string regEx)
        {
            try
            {
                Regex regular = new Regex(regEx);
                return regular.Match(completeValue).Value;
            }
            catch (Exception e)
            {
                LogService.GetInstance().Error("Exception caught while calculating a string value using a regular expression", e);
                return string.Empty;
            }
        }

        /// <summary>
        /// The loop keeps going after a match, so if several settings share settingName, the label
        /// of the last one wins.
        /// </summary>
        public static string GetSettingLabelString(string settingName)
        {
            string settingLabel = string.Empty;
            try
            {
                var aliasSettings = GetAliasSettings();
                foreach (AliasSetting setting in aliasSettings)
                {
                    if(setting.Name == settingName)
                    {
                        var myLabels = setting.Labels;
                        
                        // Only the neutral part of the current thread culture is used: "fr-FR"
                        // becomes "fr" and "de" stays "de". A missing language falls back to "en",
                        // and if that is absent too the result stays an empty string.
                        string lang = Thread.CurrentThread.CurrentCulture.Name;
                        int dashIndex = lang.IndexOf('-');
                        string cultureString = dashIndex < 0 ? lang : lang.Substring(0, dashIndex);
                        if (myLabels.ContainsKey(cultureString))
                        {
                            settingLabel = myLabels[cultureString];
                        }
                        else if (myLabels.ContainsKey("en"))
                        {
                            settingLabel = myLabels["en"];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogService.GetInstance().Error("Exception caught while retrieving locale specific label for a settingName", e);
            }
            return settingLabel;
        }

        /// <summary>
        /// Returns true as soon as any setting with this name has Visible set. Unmatched names and
        /// load failures give false.
        /// </summary>
        public static bool IsSettingVisible(string settingName)
        {
            try
            {
                var aliasSettings = GetAliasSettings();
                foreach (AliasSetting setting in aliasSettings)
                {
                    if (setting.Name == settingName)
                    {
                        if(setting.Visible)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogService.GetInstance().Error("Exception caught while checking if a particular setting is visible or not.", e);
            }
            return false;
        }

        /// <summary>
        /// Collects the distinct cascade target names (Item1 of each tuple) across all values, in
        /// order of first appearance. For value A cascading to X and Y and value B cascading to X,
        /// the result is [X, Y]. A null settingDef gives an empty list.
        /// </summary>
        public static List<string> GetCascadeSettingList(AliasSetting.SettingDefinition settingDef)
        {
            var aliasSettingList = new List<string>();
            try
            {
               
                if (settingDef != null)
                {
                    foreach (SettingValue value in settingDef.Values)
                    {
                        if (value.Cascade.Count > 0)
                        {
                            foreach (var triple in value.Cascade)
                            {
                                var settingName = triple.Item1;
                                if (!aliasSettingList.Contains(settingName))
                                {
                                    aliasSettingList.Add(settingName);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogService.GetInstance().Error("Exception caught while retrieving list of labels for target for a cascade SettingDefinition", e);
            }
            return aliasSettingList;
        }

        /// <summary>
        /// Takes the first tuple in sourceValue.Cascade whose target name matches and returns Item2
        /// unless it is null, otherwise Item3. No match gives an empty string, which CascadeTable
        /// shows as a blank cell.
        /// </summary>
        public static string GetCascadeTargetValueForSourceValue(AliasSetting.SettingDefinition settingDef, string targetSetting,
            SettingValue sourceValue)
        {
            try
            {
                foreach (Tuple<string, string, string> cascadeTriple in sourceValue.Cascade)
                {

                    if (cascadeTriple.Item1 == targetSetting)
                    {
                        if (cascadeTriple.Item2 != null)
                            return cascadeTriple.Item2;
                        else
                            return cascadeTriple.Item3;
                    }
                }
            }
            catch (Exception e)
            {
                LogService.GetInstance().Error("Exception caught while retrieving TargetValue for a specific SourceValue.", e);
            }
            return string.Empty;
        }

        #endregion
         #endregion
     }
    #endregion
}
