using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using IXVEVO.Server.MIK.Logger;
using com.hp.dfm.biosalias;
using System.Threading;
using System.Windows.Media;
using WPFUserControls;
using System.Windows.Documents;

namespace IXVEVO.Server.MIK.BCU.UI
{
    public partial class BCUAdvancedView : UserControl
    {
        #region "Instance Variables"
        private GridViewColumnHeader    _listViewSortCol = null;
        private WPFUserControls.SortAdorner      _listViewSortAdorner = null;

        private CollectionOf<AliasSetting>  _aliasSettings = null;
        private AliasSetting                _tempAliasSetting = null;

        private ILogger _logger                   = null;
        /// <summary>
        /// The culture is captured once, when the view is constructed, from the thread that creates
        /// it.
        /// </summary>
        private string _currentCulture     = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
        private string _currentLanguage    = string.Empty;
        #endregion

        #region "Constructors"
        /// <summary>
        /// Parameterized constructor to create an instance of BCUAdvancedView class
        /// </summary>
        /// <param name="aliasSettings">CollectionOf AliasSetting object containing a list of AliasSetting objects</param>
        public BCUAdvancedView(CollectionOf<AliasSetting> aliasSettings)
        {
            try
            {
                _aliasSettings = aliasSettings;
                // The language key is the culture name up to its first hyphen, so "en-US" gives
                // "en". It is used as the key into the Labels and Descriptions dictionaries when
                // searching.
                int hyphenIndex = _currentCulture.IndexOf('-');
                _currentLanguage= hyphenIndex < 0 ? _currentCulture : _currentCulture.Substring(0,hyphenIndex);
                _logger                 = LogService.GetInstance();

                InitializeComponent();

                // Initialization waits for Loaded, because it sets properties on named controls
                // and their views.
                this.Loaded += BCUAdvancedView_Loaded;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught in constructor.", ex);
            }
        }
        #endregion

        #region "Public Functions"

        /// <summary>
        /// PUBLIC function to validate the settings
        /// </summary>
        /// <returns>true if all user selected settings are valid; false otherwise.</returns>
        public bool ValidateSettings()
        {
            bool isValid = true;
            foreach (AliasSetting aliasSetting in _aliasSettings)
            {
                // Only selected Textbox and Password settings are checked. All other types always
                // pass.
                if (aliasSetting.Settings[0].IsSelected)
                {
                    if (aliasSetting.Settings[0].Type == DatatypeEnumeration.Textbox )
                    {
                        // An empty or whitespace mask accepts any value. Otherwise the selected
                        // value's string form must match the pattern.
                        if (string.IsNullOrWhiteSpace(aliasSetting.DisplayMask) ||
                             new Regex(aliasSetting.DisplayMask).IsMatch(((object)aliasSetting.Settings[0].SelectedValue).ToString()))
                        {
                            continue;
                        }
                        else
                        {
                            isValid = false;
                            // The first selected setting that fails stops the scan, and the method
                            // returns false.
                            break;
                        }
                    }
                    else if (aliasSetting.Settings[0].Type == DatatypeEnumeration.Password)
                    {
                        if (string.IsNullOrWhiteSpace(aliasSetting.DisplayMask) ||
                            new Regex(aliasSetting.DisplayMask).IsMatch(((object)aliasSetting.Settings[0].SelectedValue).ToString()))
                        {
                            continue;
                        }
                        else
                        {
                            isValid = false;
                            break;
                        }
                    }
                }
            }
            return isValid;
        }
        #endregion

        #region "Event Handling Methods"

        private void BCUAdvancedView_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
        }
        /// <summary>
        /// Event handler for TextChanged event on txtSearchTerm
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void txtSearchTerm_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // A search term disables "show selected only", and that box disables the search
                // box when checked. This keeps the two filters from being wanted at the same time,
                // since only one can be assigned.
                if (!string.IsNullOrEmpty(txtSearchTerm.Text))
                {
                    chkShowSelectedSettingsOnly.IsEnabled = false;
                }
                else
                {
                    chkShowSelectedSettingsOnly.IsEnabled = true;
                }
                // Refresh re-runs whichever filter is currently assigned. The search filter reads
                // the search box text on each call.
                CollectionViewSource.GetDefaultView(lvSettings.ItemsSource).Refresh();
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while performing filter based search.", ex);
            }          
        }

        /// <summary>
        /// Event handler for Checked event of tbCategoryView
        /// Displays settings in Category view
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void tbCategoryView_Checked(object sender, RoutedEventArgs e)
        {
            // The two toggle buttons work as a pair. Checking one unchecks the other, and
            // unchecking one checks the other, so one view is always active.
            CreateGroup();
            tbListView.IsChecked = false;
        }

        /// <summary>
        /// Event handler for UnChecked event of tbCategoryView
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void tbCategoryView_UnChecked(object sender, RoutedEventArgs e)
        {
            tbListView.IsChecked = true;
        }

        /// <summary>
        /// Event handler for Checked event of tbListView
        /// Displays settings in list view
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void tbListView_Checked(object sender, RoutedEventArgs e)
        {
            RemoveGroup();
            tbCategoryView.IsChecked = false;
        }

        /// <summary>
        /// Event handler for Unchecked event of tbListView
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void tbListView_UnChecked(object sender, RoutedEventArgs e)
        {
            tbCategoryView.IsChecked = true;
        }

        /// <summary>
        /// Event handler for Checked event of chkShowSelectedSettingsOnly
        /// Displays settings for which IsSelected property is true
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void chkShowSelectedSettingsOnly_Checked(object sender, RoutedEventArgs e)
        {
            txtSearchTerm.IsEnabled = false;
            AssignFilterForShowOnlySelectedSettings();
        }

        /// <summary>
        /// Event handler for UnChecked event of chkShowSelectedSettingsOnly
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void chkShowSelectedSettingsOnly_Unchecked(object sender, RoutedEventArgs e)
        {
            txtSearchTerm.IsEnabled = true;
            // Going back to the search filter also re-applies the Visible rule, because
            // FilterSearchText checks it first.
            AssignFilterForSearchText();
        }

        /// <summary>
        /// Event handler for Checked event of chkSelectAll
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void chkSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (AliasSetting item in lvSettings.ItemsSource)
                {
                    item.Settings[0].IsSelected = true;
                }
                UpdateCountOfSelectedSettings();

                // The filter is re-assigned so that rows whose selection just changed appear or
                // disappear at once.
                if (chkShowSelectedSettingsOnly.IsChecked == true)
                {
                    AssignFilterForShowOnlySelectedSettings();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while selecting all settings.", ex);
            }
            
        }

        /// <summary>
        /// Event handler for Unchecked event of chkSelectAll
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void chkSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (AliasSetting item in lvSettings.ItemsSource)
                {
                    item.Settings[0].IsSelected = false;
                }
                UpdateCountOfSelectedSettings();

                if (chkShowSelectedSettingsOnly.IsChecked == true)
                {
                    AssignFilterForShowOnlySelectedSettings();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while unselecting all settings.", ex);
            }
        }

        /// <summary>
        /// Event handler for Checked event of chkSelectAllSettingsUnderCategory
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void chkSelectAllSettingsUnderCategory_Checked(object sender, RoutedEventArgs e)
        {
            string categoryName = string.Empty;
            try
            {
                CheckBox selectAllSettingsUnderCategory = sender as CheckBox;
                if (selectAllSettingsUnderCategory != null)
                {
                    categoryName = selectAllSettingsUnderCategory.Tag as String;
                    foreach (AliasSetting aliasSetting in lvSettings.ItemsSource)
                    {
                        // Category names are compared without regard to case. The Tag holds the
                        // group Name, which comes from the Category property used for grouping.
                        if (aliasSetting.Category.ToUpper().Equals(categoryName.ToUpper()))
                        {
                            aliasSetting.Settings[0].IsSelected = true;
                        }
                    }
                    UpdateCountOfSelectedSettings();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while selecting all settings under category <"+categoryName+">", ex);
            }          
        }

        /// <summary>
        /// Event handler for Unchecked event of chkSelectAllSettingsUnderCategory
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void chkSelectAllSettingsUnderCategory_Unchecked(object sender, RoutedEventArgs e)
        {
            string categoryName = string.Empty;
            try
            {
                CheckBox selectAllSettingsUnderCategory = sender as CheckBox;
                if (selectAllSettingsUnderCategory != null)
                {
                    categoryName = selectAllSettingsUnderCategory.Tag as String;
                    foreach (AliasSetting aliasSetting in lvSettings.ItemsSource)
                    {
                        if (aliasSetting.Category.ToUpper().Equals(categoryName.ToUpper()))
                        {
                            aliasSetting.Settings[0].IsSelected = false;
                        }
                    }
                    UpdateCountOfSelectedSettings();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while unselecting all settings under category <" + categoryName + ">", ex);
            }
        }

        /// <summary>
        /// Event handler for Checked event of chkSelectSetting
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void chkSelectSetting_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox checkBox = sender as CheckBox;
                AliasSetting aliasSetting = checkBox.DataContext as AliasSetting;
                // Selecting a setting also selects every setting named in its cascade list, so
                // dependent settings are applied together.
                List<string> cascadeSettingList = CascadeHelper.GetCascadeSettingList(aliasSetting.Settings[0]);
                foreach (AliasSetting item in _aliasSettings)
                {
                    if (cascadeSettingList.Contains(item.Name))
                    {
                        item.Settings[0].IsSelected = true;
                    }
                }
                UpdateCountOfSelectedSettings();

                if (chkShowSelectedSettingsOnly.IsChecked == true)
                {
                    AssignFilterForShowOnlySelectedSettings();
                } 
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while selecting a specific setting.", ex);
            }
        }

        /// <summary>
        /// Event handler for Unchecked event of chkSelectSetting
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void chkSelectSetting_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox checkBox = sender as CheckBox;
                AliasSetting aliasSetting = checkBox.DataContext as AliasSetting;
                // Unselecting a setting clears the selection on its cascade targets as well.
                List<string> cascadeSettingList = CascadeHelper.GetCascadeSettingList(aliasSetting.Settings[0]);
                foreach (AliasSetting item in _aliasSettings)
                {
                    if (cascadeSettingList.Contains(item.Name))
                    {
                        item.Settings[0].IsSelected = false;
                    }
                }

                UpdateCountOfSelectedSettings();

                if (chkShowSelectedSettingsOnly.IsChecked == true)
                {
                    AssignFilterForShowOnlySelectedSettings();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while unselecting a specific setting.", ex);
            }
        }

        /// <summary>
        /// Event handler for Click event of gvchSettingName
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void gvchSettingName_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GridViewColumnHeader column = (sender as GridViewColumnHeader);
                // The header's Tag names the property to sort by ("SettingName").
                string sortBy = column.Tag.ToString();
                if (_listViewSortCol != null)
                {
                    AdornerLayer.GetAdornerLayer(_listViewSortCol).Remove(_listViewSortAdorner);
                    // Clearing removes every sort description, including the category ordering set
                    // by CreateGroup, before the column sort is applied.
                    lvSettings.Items.SortDescriptions.Clear();
                }

                ListSortDirection newDir = ListSortDirection.Ascending;
                // A second click on the same column reverses an ascending sort. Every other click
                // sorts ascending.
                if (_listViewSortCol == column && _listViewSortAdorner.Direction == newDir)
                    newDir = ListSortDirection.Descending;

                _listViewSortCol = column;
                _listViewSortAdorner = new WPFUserControls.SortAdorner(_listViewSortCol, newDir);
                AdornerLayer.GetAdornerLayer(_listViewSortCol).Add(_listViewSortAdorner);
                lvSettings.Items.SortDescriptions.Add(new SortDescription(sortBy, newDir));
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while sorting the settings in ascending/descending order.", ex);
            }
        }

        /// <summary>
        /// Event handler for Click event of btnOrderedListValueTemplate
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void btnOrderedListValueTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The row is kept in a field because BootOrderUpdated passes only the device list,
                // and the handler needs to know which setting to write to. ShowDialog is modal, so
                // only one row is being edited at a time.
                _tempAliasSetting = (sender as Button).DataContext as AliasSetting;
                PopupBootOrder popup = new PopupBootOrder(CreateBootDevicesList(_tempAliasSetting));
                popup.BootOrderUpdated += PopupBootOrder_BootOrderUpdated;
                popup.ShowDialog();
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while popping the modal dialog for selecting the order of boot devices.", ex);
            }
        }
        /// <summary>
        /// Event handler to handle the BootOrderUpdated event
        /// </summary>
        /// <param name="orderedBootDevices">List of string with names of boot device in the ordered sequence</param>
        private void PopupBootOrder_BootOrderUpdated(List<String> orderedBootDevices)
        {
            try
            {
                // Writes the joined order back to the row's SelectedValue, which the button's
                // Content is bound to.
                _tempAliasSetting.Settings[0].SelectedValue = CreateBootOrderList(orderedBootDevices);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught in event handler for BootOrderUpdated event.", ex);
            }
        }

        /// <summary>
        /// Event handler for PreviewTextInput event on txtBoxDataTemplate
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void txtBoxDataTemplate_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                TextBox textBox = sender as TextBox;
                if (textBox != null)
                {
                    // PreviewTextInput fires before the typed text is inserted, so the new text is
                    // appended here to check what the box is about to contain.
                    ValidateUserTextInput(textBox, (textBox.Text + e.Text));
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught in event handler for PreviewTextInput event on txtBoxDataTemplate.", ex);
            }
        }

        /// <summary>
        /// Event handler for LostFocus event on txtBoxDataTemplate
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void txtBoxDataTemplate_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                TextBox textBox = sender as TextBox;
                if (textBox != null)
                {
                    ValidateUserTextInput(textBox, textBox.Text);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught in event handler for LostFocus event on txtBoxDataTemplate.", ex);
            }
        }

        /// <summary>
        /// Event handler for PreviewKeyUp event on txtBoxDataTemplate
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void txtBoxDataTemplate_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                TextBox textBox = sender as TextBox;
                if (textBox != null)
                {
                    // Backspace and Delete raise no text input, so the remaining text is checked
                    // when the key is released.
                    if ((e.Key == Key.Back) || (e.Key == Key.Delete))
                    {
                        ValidateUserTextInput(textBox, textBox.Text);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught in event handler for PreviewKeyUp event on txtBoxDataTemplate.", ex);
            }
        }

        /// <summary>
        /// Event handler for TextChanged event on txtBoxDataTemplate
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void txtBoxDataTemplate_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox txtBox = sender as TextBox;
                if (txtBox is null)
                {
                    return;
                }

                // For a text box, cascade rules are read from the first defined value, because
                // free text has no selected list item.
                SettingValue sv = (txtBox.DataContext as AliasSetting).Settings[0].Values[0];
                if (sv is null)
                {
                    return;
                }

                if (sv.Cascade is null)
                {
                    return;
                }
                // Each cascade tuple holds the target setting name, a fixed value name, and a
                // pattern. With no pattern the fixed value is applied; otherwise the target's
                // value is extracted from the text typed here.
                foreach (Tuple<string, string, string> cascade in sv.Cascade)
                {
                    var name = cascade.Item1;
                    var newValue = cascade.Item2;
                    var regex = cascade.Item3;

                    if (regex is null)
                    {
                        CascadeByValue(name, newValue);
                    }
                    else
                    {
                        CascadeByExtraction(name, txtBox.Text, regex);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught in event handler for TextChanged event on txtBoxDataTemplate.", ex);
            }
        }


        /// <summary>
        /// Event handler for PreviewTextInput event on passwordValueTemplate
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void passwordValueTemplate_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                PasswordBox passwordBox = sender as PasswordBox;
                if (passwordBox != null)
                {
                    ValidateUserPasswordInput(passwordBox, passwordBox.Password + e.Text);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught in event handler for PreviewTextInput event on passwordValueTemplate.", ex);
            }

        }

        /// <summary>
        /// Event handler for LostFocus event on passwordValueTemplate
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void passwordValueTemplate_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                PasswordBox passwordBox = sender as PasswordBox;
                if (passwordBox != null)
                {
                    ValidateUserPasswordInput(passwordBox, passwordBox.Password);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught in event handler for LostFocus event on passwordValueTemplate.", ex);
            }
        }

        /// <summary>
        /// Event handler for PreviewKeyUp event on passwordValueTemplate
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void passwordValueTemplate_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                PasswordBox passwordBox = sender as PasswordBox;
                if (passwordBox != null)
                {
                    if ((e.Key == Key.Back) || (e.Key == Key.Delete))
                    {
                        ValidateUserPasswordInput(passwordBox, passwordBox.Password);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught in event handler for PreviewKeyUp event on passwordValueTemplate.", ex);
            }
        }

        /// <summary>
        /// Event handler for SelectionChanged event on ComboBox
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox comboBox = sender as ComboBox;
                if (comboBox is null)
                {
                    return;
                }
                SettingValue sv = comboBox.SelectedItem as SettingValue;
                if (sv is null)
                {
                    return;
                }
                if (sv.Cascade is null)
                {
                    return;
                }
                foreach (Tuple<string, string, string> cascade in sv.Cascade)
                {
                    var name = cascade.Item1;
                    var newValue = cascade.Item2;
                    var regex = cascade.Item3;

                    if (regex is null)
                    {
                        CascadeByValue(name, newValue);
                    }
                    else
                    {
                        // Extraction runs on the chosen item's Label, which is also the combo
                        // box's SelectedValuePath.
                        CascadeByExtraction(name, sv.Label, regex);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught in event handler for SelectionChanged event on ComboBox.", ex);
            }
        }
        /// <summary>
        /// Event handler for MouseDown event on CascadeImage
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void CascadeImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CascadeTableViewer tableViewer = new CascadeTableViewer();
                AliasSetting aliasSetting = ((System.Windows.Controls.Image)sender).DataContext as AliasSetting;
                tableViewer.CascadeSetting = aliasSetting.Settings[0];
                // The title uses the setting's label as returned by CascadeHelper for this name.
                tableViewer.Title = "Cascade information for \"" + CascadeHelper.GetSettingLabelString(aliasSetting.Name )+ "\"";
                tableViewer.ShowDialog();
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught in event handler for MouseDown event on CascadeImage.", ex);
            }
        }
        #endregion

        #region "Private Utility Functions"

        /// <summary>
        /// Private function to initialize variables and controls
        /// </summary>
        private void Initialize()
        {
            try
            {
                tbCategoryView.IsChecked = true;
                tbListView.IsChecked = false;

                lvSettings.DataContext = _aliasSettings;
                // The view gets its own ObservableCollection wrapping the same AliasSetting
                // objects. Grouping, sorting and filtering act on this collection's default view
                // only.
                lvSettings.ItemsSource = new ObservableCollection<AliasSetting>(_aliasSettings);

                // View.Filter holds a single predicate, so the search filter assigned next
                // replaces this one. Both filters already hide settings that are not Visible.
                AssignFilterForShowOnlyVisibleSettings();
                // Replaces the filter assigned on the previous line.
                AssignFilterForSearchText();

                CreateGroup();
                UpdateCountOfSelectedSettings();

                _logger.Info("Initialization of BIOS Configuration plugin completed...");
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught during initialization of BIOS Configuration plugin.", ex);
            }
        }

        /// <summary>
        /// Private function to update number of selected settings
        /// </summary>
        private void UpdateCountOfSelectedSettings()
        {
            txtBlkNumberOfSelectedSettings.Text = "(" + CountNumberOfSelectedSettings() + ")";
        }
        /// <summary>
        /// Private function to create group based on settings category
        /// </summary>
        private void CreateGroup()
        {
            try
            {
                CollectionView View = (CollectionView)CollectionViewSource.GetDefaultView(lvSettings.ItemsSource);
                // Grouping is by Category. Within each group, items are ordered by
                // InCategoryOrdering.
                View.GroupDescriptions.Clear();
                PropertyGroupDescription groupDescription = new PropertyGroupDescription("Category");
                View.GroupDescriptions.Add(groupDescription);
                View.SortDescriptions.Add(new SortDescription("InCategoryOrdering", ListSortDirection.Ascending));
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while creating group.", ex);
            }         
        }

        /// <summary>
        /// Private function to remove group
        /// </summary>
        private void RemoveGroup()
        {
            try
            {
                CollectionView View = (CollectionView)CollectionViewSource.GetDefaultView(lvSettings.ItemsSource);
                View.GroupDescriptions.Clear();
                // The flat list drops the in-category ordering along with the grouping.
                View.SortDescriptions.Clear();
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while removing group.", ex);
            }           
        }

        /// <summary>
        /// Private function to sort settings in alphabetically ascending order
        /// </summary>
        private void SortSettingsAlphabeticallyAscending()
        {
            try
            {
                CollectionView View = (CollectionView)CollectionViewSource.GetDefaultView(lvSettings.ItemsSource);
                View.SortDescriptions.Clear();
                View.SortDescriptions.Add(new SortDescription("SettingName", ListSortDirection.Ascending));
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while sorting settings in alphabetical ascending order of Setting Name.", ex);
            }
        }


        /// <summary>
        /// Private function to sort settings in alphabetically descending order
        /// </summary>
        private void SortSettingsAlphabeticallyDescending()
        {
            try
            {
                CollectionView View = (CollectionView)CollectionViewSource.GetDefaultView(lvSettings.ItemsSource);
                View.SortDescriptions.Clear();
                View.SortDescriptions.Add(new SortDescription("SettingName", ListSortDirection.Descending));
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while sorting settings in alphabetical descending order of Setting Name.", ex);
            }
        }

        /// <summary>
        /// Private function to assign filter to filter settings which are selected
        /// </summary>
        private void AssignFilterForShowOnlySelectedSettings()
        {
            try
            {
                CollectionView View = (CollectionView)CollectionViewSource.GetDefaultView(lvSettings.ItemsSource);
                View.Filter = new Predicate<object>(FilterShowSelected);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while assigning filter for showing only selected settings.", ex);
            }
        }

        /// <summary>
        /// Private function to assign filter to filter settings which are visible
        /// </summary>
        private void AssignFilterForShowOnlyVisibleSettings()
        {
            try
            {
                CollectionView View = (CollectionView)CollectionViewSource.GetDefaultView(lvSettings.ItemsSource);
                View.Filter = new Predicate<object>(FilterShowVisible);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while assigning filter for showing only selected settings.", ex);
            }
        }

        /// <summary>
        /// Private function to filter visible settings, keeping only selected ones when requested
        /// </summary>
        /// <param name="item">Object instance to be displayed in collection</param>
        /// <returns>Boolean value</returns>
        private bool FilterShowSelected(object item)
        {
            bool display = true;
            try
            {
                display = (item as AliasSetting).Visible;
                // A setting that is not Visible is never shown, whatever its selection state.
                if (!display) return display;

                if (chkShowSelectedSettingsOnly.IsChecked == true)
                {
                    display = (item as AliasSetting).Settings[0].IsSelected;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while filtering only selected settings.", ex);
            }
            return display;
        }

        /// <summary>
        /// Private function to filter settings which are visible
        /// </summary>
        /// <param name="item">Object instance to be displayed in collection</param>
        /// <returns>Boolean value</returns>
        private bool FilterShowVisible(object item)
        {
            bool display = true;
            try
            {
                display = (item as AliasSetting).Visible;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while filtering only visible settings.", ex);
            }
            return display;
        }

        /// <summary>
        /// Private function to assign filter to filter settings on the basis of search text entered by user (fields: Labels, Descriptions)
        /// </summary>
        private void AssignFilterForSearchText()
        {
            try
            {
                CollectionView View = (CollectionView)CollectionViewSource.GetDefaultView(lvSettings.ItemsSource);
                View.Filter = new Predicate<object>(FilterSearchText);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while assigning filter for showing settings containing search text.", ex);
            }
        }

        /// <summary>
        /// Private function to filter settings on the basis of search text entered by the user
        /// </summary>
        /// <param name="item">Object instance to be displayed in collection</param>
        /// <returns>Boolean value</returns>
        private bool FilterSearchText(object item)
        {
            bool display = true;
            try
            {
                display = (item as AliasSetting).Visible;
                if (!display) return display;

                if (!String.IsNullOrEmpty(txtSearchTerm.Text))
                {
                   
                    AliasSetting aliasSetting = item as AliasSetting;
                    if (aliasSetting != null)
                    {
                        // Matching uses the current language only when that language has both a
                        // label and a description. Otherwise it falls back to "en". If neither is
                        // available, the setting stays shown.
                        if (aliasSetting.Labels.ContainsKey(_currentLanguage) && aliasSetting.Descriptions.ContainsKey(_currentLanguage))
                        {
                            // Matching is a case-insensitive substring search in either the label
                            // or the description.
                            display = (aliasSetting.Labels[_currentLanguage].IndexOf(txtSearchTerm.Text, StringComparison.OrdinalIgnoreCase) >= 0) ||
                                     (aliasSetting.Descriptions[_currentLanguage].IndexOf(txtSearchTerm.Text, StringComparison.OrdinalIgnoreCase) >= 0);
                        }
                        else if (aliasSetting.Labels.ContainsKey("en") && aliasSetting.Descriptions.ContainsKey("en"))
                        {
                            display= (aliasSetting.Labels["en"].IndexOf(txtSearchTerm.Text, StringComparison.OrdinalIgnoreCase) >= 0) ||
                                     (aliasSetting.Descriptions["en"].IndexOf(txtSearchTerm.Text, StringComparison.OrdinalIgnoreCase) >= 0);
                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while filtering settings containing search text.", ex);
            }

            return display;
        }

        /// <summary>
        /// Private function to count number of selected settings
        /// </summary>
        /// <returns>number of selected settings is returned as an integer value</returns>
        private int CountNumberOfSelectedSettings()
        {
            int numOfSelectedSettings = 0;
            try
            {
                if (_aliasSettings!=null)
                {
                    foreach (AliasSetting item in lvSettings.ItemsSource)
                    {
                        // Only visible settings are counted, so selected settings that are hidden
                        // are left out of the displayed total.
                        if (item.Visible && item.Settings[0].IsSelected)
                        {
                            numOfSelectedSettings++;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while counting number of selected settings.", ex);
            }
            return numOfSelectedSettings;
        }


        /// <summary>
        /// Private function to create list of boot devices from an instance of AliasSetting object
        /// </summary>
        /// <param name="_tempAliasSetting">AliasSetting object</param>
        /// <returns>List of string object containing names of boot devices</returns>
        private List<string> CreateBootDevicesList(AliasSetting _tempAliasSetting)
        {
            List<string> bootDevices = null;
            try
            {
                if (!String.IsNullOrWhiteSpace(((object)_tempAliasSetting.Settings[0].SelectedValue).ToString()))
                {

                    // Parses the current value as comma-separated device names and trims each one,
                    // so "HDD, USB" gives ["HDD", "USB"].
                    bootDevices = ((object)_tempAliasSetting.Settings[0].SelectedValue).ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
                }
                else if ( _tempAliasSetting.Settings[0].Values!=null && _tempAliasSetting.Settings[0].Values.Count>0)
                {
                    // When no order has been chosen yet, the names of the setting's defined values
                    // give the starting order. If neither source has entries, null is returned.
                    bootDevices = (from s in _tempAliasSetting.Settings[0].Values select s.Name).ToList();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while creating ordered list of boot devices.", ex);
            }
            return bootDevices;
        }

        /// <summary>
        /// Private function to create String object of ordered list of boot devices which gets assigned as selected value for setting
        /// </summary>
        /// <param name="orderedBootDevices">Ordered list of string with names of boot devices</param>
        /// <returns>String object</returns>
        private string CreateBootOrderList(List<string> orderedBootDevices)
        {
            // Joins the names with a comma and a space, so ["HDD", "USB", "CD"] gives "HDD, USB,
            // CD". CreateBootDevicesList splits this format back into names. Aggregate throws
            // InvalidOperationException on an empty list, and the caller's handler logs it.
            return orderedBootDevices.Aggregate((current, next) => current + ", " + next);
        }

        /// <summary>
        /// Private function to validate user input text
        /// </summary>
        /// <param name="textBox">TextBox object</param>
        /// <param name="text">string containing user input text</param>
        private void ValidateUserTextInput(TextBox textBox, string text)
        {
            try
            {
                // The Tag is bound to DisplayMask in the template, so the pattern comes from the
                // setting itself.
                Regex regex = new Regex(textBox.Tag.ToString());
                // Empty text is shown neutral (white) rather than as a failure. Matching text is
                // shown green and non-matching text salmon.
                if (string.IsNullOrEmpty(text))
                {
                    
                    textBox.Background = Brushes.White;
                }
                else if (regex.IsMatch(text))
                {
                    textBox.Background = Brushes.LightGreen;
                }
                else if (!regex.IsMatch(text))
                {
                    textBox.Background = Brushes.LightSalmon;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while validating user input with regular expressions.", ex);
            }
        }

        /// <summary>
        /// Private function to validate User password input
        /// </summary>
        /// <param name="passwordBox">PasswordBox object</param>
        /// <param name="text">string containing user input text</param>
        private void ValidateUserPasswordInput(PasswordBox passwordBox, string text)
        {
            try
            {
                // The PasswordBox Tag is bound to DisplayMask in the same way as for the TextBox.
                Regex regex = new Regex(passwordBox.Tag.ToString());
                if (string.IsNullOrEmpty(text))
                {
                    passwordBox.Background = Brushes.White;
                }
                else if (regex.IsMatch(text))
                {
                    passwordBox.Background = Brushes.LightGreen;
                }
                else if (!regex.IsMatch(text))
                {
                    passwordBox.Background = Brushes.LightSalmon;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while validating user input password with regular expressions.", ex);
            }
        }

        /// <summary>
        /// Private function to cascade by value
        /// </summary>
        /// <param name="settingName">String object representing setting name</param>
        /// <param name="valueName">String object representing setting value name</param>
        private void CascadeByValue(string settingName, string valueName)
        {
            try
            {
                // This loops over the original collection, not the ListView's copy. Both hold the
                // same AliasSetting objects, so the change shows in the list.
                foreach (AliasSetting obj in _aliasSettings)
                {
                    // Only the first setting with this exact, case-sensitive name is updated. An
                    // unknown name leaves everything unchanged.
                    if (obj.Name == settingName)
                    {
                        string resultString = CascadeHelper.GetValueLabelString(obj.Settings[0], valueName);
                        obj.Settings[0].SelectedValue = resultString;

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while doing cascade by value.", ex);
            }
        }

        /// <summary>
        /// Private function to cascade by extraction
        /// </summary>
        /// <param name="settingName">String object representing setting name</param>
        /// <param name="completeValue">String object representing whole setting value</param>
        /// <param name="regEx">String object representing setting reg-ex</param>
        private void CascadeByExtraction(string settingName, string completeValue, string regEx)
        {
            try
            {
                foreach (AliasSetting obj in _aliasSettings)
                {
                    if (obj.Name == settingName)
                    {
                        string resultString = CascadeHelper.ComputeValueFromRegex(completeValue, regEx);
                        obj.Settings[0].SelectedValue = resultString;

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught while doing cascade by extraction.", ex);
            }
        }

        /// <summary>
        /// Private function to get selected value from SettingDefinition object
        /// </summary>
        /// <param name="settingDefinition">SettingDefinition object</param>
        /// <returns>SettingValue object</returns>
        private SettingValue GetSelectedValue(AliasSetting.SettingDefinition settingDefinition)
        {
            foreach (SettingValue settingValue in settingDefinition.Values)
            {
                foreach (string value in settingValue.Values)
                {
                    // The comparison is between strings, so a SelectedValue that is not a string
                    // never matches.
                    if (value == settingDefinition.SelectedValue as string)
                    {
                        return settingValue;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Event handler for Click event on CheckBox
        /// </summary>
        /// <param name="sender">Object instance that raised the event</param>
        /// <param name="e">Associated data with the event</param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox checkBox = sender as CheckBox;
                if (checkBox is null)
                {
                    return;
                }
                AliasSetting aliasSetting = checkBox.DataContext as AliasSetting;
                // The check box's value is mapped back to its defined SettingValue by matching its
                // string against each value's Values. If nothing matches, no cascade runs.
                SettingValue sv = GetSelectedValue(aliasSetting.Settings[0]);
                if (sv is null)
                {
                    return;
                }
                if (sv.Cascade is null)
                {
                    return;
                }
                foreach (Tuple<string, string, string> cascade in sv.Cascade)
                {
                    var name = cascade.Item1;
                    var newValue = cascade.Item2;
                    var regex = cascade.Item3;

                    if (regex is null)
                    {
                        CascadeByValue(name, newValue);
                    }
                    else
                    {
                        CascadeByExtraction(name, sv.Label, regex);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception caught in event handler for SelectionChanged event on ComboBox.", ex);
            }
        }
        #endregion
    }
}
