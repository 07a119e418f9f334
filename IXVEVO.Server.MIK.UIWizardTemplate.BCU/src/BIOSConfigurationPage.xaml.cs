/*
 * Builds the BIOS settings page. It loads alias settings from aliases.xml in the application base
 * directory, falling back to the embedded alias file, then drops the "Internal" category, fills
 * defaults, sorts and hosts them in a BCUAdvancedView built on the same _aliasSettings collection.
 * GeneratePluginDictionaryFromUI turns each selected, visible setting into a BCUData keyed by
 * setting name. LoadUIFromPluginDictionary goes the other way and marks settings found in a
 * supplied dictionary as selected. Summary labels use the current culture's language code, with
 * English as the fallback.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using com.hp.dfm.biosalias;
using IXVEVO.Server.MIK.BCU.UI;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;
using System.Linq;

namespace IXVEVO.Server.MIK.UIWizardTemplate.BCU
{
    public partial class BIOSConfigurationPage : UserControl
    {
        #region Member Variables

        private BCUAdvancedView _bcuAdvancedView;
        /// <summary>
        /// The methods here treat Settings[0] of each alias setting as its single holder of value,
        /// selection flag and default.
        /// </summary>
        private CollectionOf<AliasSetting> _aliasSettings;
        /// <summary>
        /// Holds either the dictionary passed to LoadUIFromPluginDictionary or the one last built
        /// from the UI. It stays null until one of those runs and keeps its previous value if a
        /// rebuild fails.
        /// </summary>
        private Dictionary<string, object> _pluginPropertiesDictionary;
        /// <summary>
        /// Read once per instance from the thread culture, for example "de-DE";
        /// InitializeFormElements reduces it to "de" for _currentLanguage.
        /// </summary>
        string _currentCulture = Thread.CurrentThread.CurrentCulture.Name;
        string _currentLanguage = string.Empty;

        private const string ALIAS_FILE_NAME = "aliases.xml";
        /// <summary>
        /// Static and assigned only while null, so every later page instance reuses the categories
        /// of the first instance for label lookups.
        /// </summary>
        private static List<CategorySetting> _lstCategories;
        private ILogger _logger;

        #endregion Member Variables

        #region Constructor

        public BIOSConfigurationPage()
        {
            // InitializeComponent must run first so grdHostBIOSConfigurationAdvancedView exists
            // when InitializeFormElements adds the advanced view to it.
            InitializeComponent();
            InitializeFormElements();
        }

        #endregion Constructor

        #region Internal Methods

        /// <summary>
        /// Returns the field itself. If the rebuild fails, the caller gets the previous dictionary,
        /// or null if none was ever set.
        /// </summary>
        internal Dictionary<string, object> GeneratePluginDictionaryFromUI()
        {
            try
            {
                CreatePluginPropertiesDictionary();
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error("Exception caught while generating PluginDictionary.", ex);
            }

            return _pluginPropertiesDictionary;
        }

        /// <summary>
        /// Keeps the caller's dictionary by reference. Settings absent from it keep whatever
        /// selection and value they already had, since nothing is deselected.
        /// </summary>
        internal void LoadUIFromPluginDictionary(Dictionary<string, object> pluginDictionary)
        {
            try
            {
                _pluginPropertiesDictionary = pluginDictionary;
                PopulateSelectedValues(_aliasSettings);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while loading UI from PluginDictionary.", ex);
            }
        }

        /// <summary>
        /// Lists only settings that are selected, visible and labelled in the current language or
        /// English. SettingID counts only the added rows, 1, 2, 3 and so on, in collection order.
        /// </summary>
        internal List<WPFUserControls.PluginSummaryData> GetSummaryPageData()
        {
            List<WPFUserControls.PluginSummaryData> lstPluginSummaryData = new List<WPFUserControls.PluginSummaryData>();
            try
            {
                int index = 0;
                foreach (AliasSetting aliasSetting in _aliasSettings)
                {
                    if (aliasSetting.Settings[0].IsSelected && aliasSetting.Visible)
                    {
                        string settingName = string.Empty;
                        string settingGroup = string.Empty;

                        // The current language wins. If neither it nor "en" has a label,
                        // settingName stays empty and the setting is skipped below.
                        if (aliasSetting.Labels.ContainsKey(this._currentLanguage))
                        {
                            settingName = aliasSetting.Labels[this._currentLanguage];
                            settingGroup = RetrieveCategoryLabel(aliasSetting.Category, false);
                        }
                        else if (aliasSetting.Labels.ContainsKey("en") == true)
                        {
                            settingName = aliasSetting.Labels["en"];
                            settingGroup = RetrieveCategoryLabel(aliasSetting.Category, true);
                        }

                        if (!string.IsNullOrWhiteSpace(settingName))
                        {
                            string settingValue = string.Empty;

                            // When the setting has a value list, the label of the value whose Name
                            // equals SelectedValue is shown. When none matches, or the list is
                            // empty, the raw SelectedValue text is shown.
                            if (aliasSetting.Settings[0].Values.Count > 0)
                            {
                                foreach (var settingValueObject in aliasSetting.Settings[0].Values)
                                {
                                    // There is no break, so if several values share a name, the
                                    // last match supplies the label.
                                    if (settingValueObject.Name.Equals(aliasSetting.Settings[0].SelectedValue))
                                    {
                                        settingValue = settingValueObject.Label;
                                    }
                                }
                                if (string.IsNullOrEmpty(settingValue))
                                {
                                    settingValue = aliasSetting.Settings[0].SelectedValue.ToString();
                                }
                            }
                            else
                            {
                                settingValue = aliasSetting.Settings[0].SelectedValue.ToString();
                            }

                            lstPluginSummaryData.Add(new WPFUserControls.PluginSummaryData
                            {
                                SettingID = (++index).ToString(),
                                SettingGroupName = settingGroup,
                                SettingName = settingName,
                                SettingValue = settingValue
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while generating data for summary page.", ex);
            }

            return lstPluginSummaryData;
        }

        internal bool ValidateSettings()
        {
            // Reports false when the advanced view was never created, for example because
            // initialization threw.
            return _bcuAdvancedView != null ? _bcuAdvancedView.ValidateSettings() : false;
        }

        #endregion Internal Methods

        #region Private Methods

        private void InitializeFormElements()
        {
            try
            {
                _logger = LogService.GetInstance();

                // Keeps the neutral language part before the first hyphen, e.g. "en-US" gives
                // "en".
                _currentLanguage = _currentCulture.Split('-')[0];

                Builder aliasBuilder = new Builder(string.Empty);
                _aliasSettings = aliasBuilder.FromAliasFile(AppDomain.CurrentDomain.BaseDirectory + ALIAS_FILE_NAME, true);
                // A null result from the file on disk triggers the embedded alias file as the
                // source.
                if (_aliasSettings == null)
                {
                    _aliasSettings = aliasBuilder.FromEmbeddedAliasFile(true);
                }

                // Internal settings are removed before defaults and sorting so they never reach
                // the view, the summary or the generated dictionary.
                RemoveInternalSettings();
                PopulateDefaultValues();
                SortSettingsByOrdering();

                _bcuAdvancedView = new BCUAdvancedView(_aliasSettings);
                grdHostBIOSConfigurationAdvancedView.Children.Add(_bcuAdvancedView);

                if (_lstCategories == null)
                {
                    _lstCategories = _aliasSettings.Categories;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while initializing form elements.", ex);
            }
        }

        private void RemoveInternalSettings()
        {
            try
            {
                if (null != _aliasSettings)
                {
                    // Case-insensitive comparison, so "internal" or "INTERNAL" categories are
                    // removed as well.
                    _aliasSettings.RemoveAll(x => string.Compare(x.Category, "Internal", true) == 0);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while initializing form elements.", ex);
            }
        }

        private void PopulateDefaultValues()
        {
            try
            {
                foreach (AliasSetting aliasSetting in _aliasSettings)
                {
                    // A default Item1 is applied only when SelectedValue is blank. With a
                    // non-blank Item2 only STRING settings are defaulted, and with a blank Item2
                    // only DECIMAL settings are.
                    if (null != aliasSetting.Settings[0].Default && !string.IsNullOrWhiteSpace(aliasSetting.Settings[0].Default.Item2))
                    {
                        if (DatatypeEnumeration.STRING == aliasSetting.Settings[0].Type && string.IsNullOrWhiteSpace(aliasSetting.Settings[0].SelectedValue.ToString()))
                        {
                            aliasSetting.Settings[0].SelectedValue = aliasSetting.Settings[0].Default.Item1;
                        }
                    }
                    else if (null != aliasSetting.Settings[0].Default && DatatypeEnumeration.DECIMAL == aliasSetting.Settings[0].Type && string.IsNullOrWhiteSpace(aliasSetting.Settings[0].SelectedValue.ToString()))
                    {
                        aliasSetting.Settings[0].SelectedValue = aliasSetting.Settings[0].Default.Item1;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while populating default values.", ex);
            }
        }

        private void PopulateSelectedValues(CollectionOf<AliasSetting> aliasSettings)
        {
            try
            {
                if (_pluginPropertiesDictionary != null)
                {
                    foreach (AliasSetting aliasSetting in aliasSettings)
                    {
                        if (_pluginPropertiesDictionary.ContainsKey(aliasSetting.Name))
                        {
                            // Each matching entry is cast to BCUData. An entry of another type,
                            // such as a plain string, throws into the catch and leaves the
                            // remaining settings untouched.
                            BCUData bcuData = (BCUData)(_pluginPropertiesDictionary[aliasSetting.Name]);
                            aliasSetting.Settings[0].SelectedValue = bcuData.propertyValue;
                            aliasSetting.Settings[0].IsSelected = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while populating selected values.", ex);
            }
        }

        private void SortSettingsByOrdering()
        {
            try
            {
                // The comparison ignores Category, so settings from all categories are ordered by
                // InCategoryOrdering alone.
                _aliasSettings.Sort((aliasSetting1, aliasSetting2) => aliasSetting1.InCategoryOrdering.CompareTo(aliasSetting2.InCategoryOrdering));
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while sorting the settings by InCategoryOrdering", ex);
            }
        }

        private void CreatePluginPropertiesDictionary()
        {
            try
            {
                // A duplicate setting Name makes ToDictionary throw. The catch only logs, so the
                // field keeps its previous dictionary.
                _pluginPropertiesDictionary = (from setting in _aliasSettings
                                               where setting.Settings[0].IsSelected && setting.Visible == true
                                                               select new KeyValuePair<string, BCUData>(
                                                                   setting.Name,
                                                                   new BCUData
                                                                   {
                                                                       propertyEnforcement = setting.IsEnforceable,
                                                                       propertyAccessMode = MapAccessPermissionToAccessMode(setting.AccessPermissions),
                                                                       propertyValue = setting.Settings[0].SelectedValue,
                                                                       propertyBIOSName = setting.Settings
                                                                   }
                                                               )).ToDictionary(x => x.Key, x => (object)x.Value);

            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while creating PluginPropertiesDictionary.", ex);
            }
        }

        private PropertyAccessMode MapAccessPermissionToAccessMode(AccessEnumeration accessEnumeration)
        {
            // READ_WRITE is also the result for any AccessEnumeration value the switch does not
            // list.
            PropertyAccessMode propertyAccessMode = PropertyAccessMode.READ_WRITE;

            try
            {
                switch (accessEnumeration)
                {
                    case AccessEnumeration.ReadOnly:
                        propertyAccessMode = PropertyAccessMode.READ;
                        break;
                    case AccessEnumeration.ReadOnlyNotPreservedDuringSystemReset:
                        propertyAccessMode = PropertyAccessMode.READ_WRITE;
                        break;
                    case AccessEnumeration.ReadWrite:
                        propertyAccessMode = PropertyAccessMode.READ_WRITE;
                        break;
                    case AccessEnumeration.WriteOnly:
                        propertyAccessMode = PropertyAccessMode.WRITE;
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while mapping AccessPermission enum to corresponding AccessMode enum values.", ex);
            }

            return propertyAccessMode;
        }

        /// <summary>
        /// Returns the title of the named category in the current language or in English. If no
        /// category matches, First throws and the empty label is returned after logging.
        /// </summary>
        private string RetrieveCategoryLabel(string categoryName, bool defaultLanguage)
        {
            string categoryLabel = string.Empty;

            try
            {
                if (!defaultLanguage)
                {
                    categoryLabel = (from category in _lstCategories
                                     where category.Name == categoryName
                                     select category.Titles[_currentLanguage]).First();
                }
                else
                {
                    categoryLabel = (from category in _lstCategories
                                     where category.Name == categoryName
                                     select category.Titles["en"]).First();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while fetching category labels.", ex);
            }

            return categoryLabel;
        }
        #endregion Private Methods
    }
}
