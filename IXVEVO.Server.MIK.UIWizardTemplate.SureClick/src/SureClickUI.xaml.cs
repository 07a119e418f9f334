/*
 * A WPF control for editing a list of URLs in lvUrls and three checkboxes, with each value exposed
 * as a string property for saving and restoring. Checkbox states are read and written as the
 * strings "True" and "False", and the URL list crosses the property boundary as one comma-joined
 * string through TrustedSites. listOfUrls is shared state: the add and delete handlers change it
 * in place and then call Items.Refresh, while the TrustedSites setter replaces it and rebinds
 * lvUrls to the new list.
 */
using IXVEVO.Server.MIK.UIWizardTemplate.SureClick.Properties;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IXVEVO.Server.MIK.UIWizardTemplate.SureClick
{
    /// <summary>
    /// Interaction logic for SureClickUI.xaml
    /// </summary>
    public partial class SureClickUI : UserControl
    {
        /// <summary>
        /// The same list instance is edited by the click handlers and swapped out wholesale by the
        /// TrustedSites setter.
        /// </summary>
        public List<String> listOfUrls { get; set; }

        public SureClickUI()
        {
            InitializeComponent();

            // Add default entry in the trusted sites table
            listOfUrls = new List<String>
            {
                "https://www.vendor.example"
            };

            // Setting DataContext to the control itself lets the XAML bindings resolve against
            // this control's public properties.
            DataContext = this;
        }

        /// <summary>
        /// Click event for the delete button in the list
        /// </summary>
        private void urlButton_Click(object sender, RoutedEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            // Walks up the visual tree from the clicked element to the ListViewItem that contains
            // it, which is the row whose entry should be deleted.
            while ((dep != null) && !(dep is ListViewItem))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            // A click that did not land inside a row leaves the list unchanged.
            if (dep == null)
            {
                return;
            }

            // IndexFromContainer gives the row's position in lvUrls, and that position matches
            // listOfUrls only while lvUrls shows that list in the same order.
            int index = lvUrls.ItemContainerGenerator.IndexFromContainer(dep);
            listOfUrls.RemoveAt(index);
            // List<T> raises no change notifications, so the view must be refreshed by hand after
            // every edit.
            lvUrls.Items.Refresh();
        }

        /// <summary>
        /// Click event for the Add Hostname button
        /// </summary>
        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            String urlText = urlTB.Text;

            // Only an empty string is rejected here, so whitespace-only text goes on to the URI
            // check.
            if (urlText.Length == 0)
            {
                MessageBox.Show(Properties.Resources.errorStr1, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Comma resrved to show multiple entires in itrag file and PolicyTool UI
            else if (urlText.Contains(","))
            {
                // A comma is the separator in TrustedSites, so an entry containing one would come
                // back as several entries after a save and reload.
                MessageBox.Show(Properties.Resources.errorStr2, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            else if (Uri.IsWellFormedUriString(urlText, UriKind.RelativeOrAbsolute))
            {
                foreach (String str in listOfUrls)
                {
                    // Duplicates are found by exact ordinal comparison, so entries that differ
                    // only in letter case or a trailing slash are both kept.
                    if (Object.Equals(urlText, str))
                    {
                        MessageBox.Show(Properties.Resources.errorStr3, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }

                listOfUrls.Add(urlTB.Text);
                lvUrls.Items.Refresh();
                // The text box is cleared only after a successful add, so rejected text stays in
                // place for the user to correct.
                urlTB.Text = String.Empty;
                return;
            }

            // Show error if string does not match URI format 
            else
            {
                MessageBox.Show(Properties.Resources.errorStr4, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }
        private void chkForceEnablement_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            checkBox.Content = Properties.Resources.chkBox_Enabled;
        }

        private void chkForceEnablement_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            checkBox.Content = Properties.Resources.chkBox_Disabled;
        }

        private void chkPreventDisable_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            checkBox.Content = Properties.Resources.chkBox_Enabled;
        }

        private void chkPreventDisable_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            checkBox.Content = Properties.Resources.chkBox_Disabled;
        }

        /// <summary>
        /// Var to store state of Force Enablement after css save
        /// </summary>
        public String ForceEnablementHPSureClick
        {
            get
            {
                // IsChecked is a nullable bool, and the != false test reports the indeterminate
                // state (null) as "True".
                return this.chkForceEnablement.IsChecked != false ? "True" : "False";
            }

            set
            {
                var enableForceEnablement = value;

                // Any string other than exactly "True" or "False", including "true", leaves the
                // checkbox unchanged.
                if (enableForceEnablement.Equals("True"))
                {
                    this.chkForceEnablement.IsChecked = true;
                }
                else if (enableForceEnablement.Equals("False"))
                {
                    this.chkForceEnablement.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Var to store state of Prevent Disable after css save
        /// </summary>
        public String PreventDisableHPSureClick
        {
            get
            {
                return this.chkPreventDisable.IsChecked != false ? "True" : "False";
            }

            set
            {
                var enablePreventDisable = value;

                if (enablePreventDisable.Equals("True"))
                {
                    this.chkPreventDisable.IsChecked = true;
                }
                else if (enablePreventDisable.Equals("False"))
                {
                    this.chkPreventDisable.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Get and Set the list of trusted sites
        /// </summary>
        public string TrustedSites
        {
            get
            {
                // Each entry gets a trailing comma, and TrimEnd strips the last one. For example,
                // ["a","b"] becomes "a,b," and then "a,b", while an empty list gives "".
                string temp = String.Empty;
                foreach (String str in listOfUrls)
                {
                    temp += str;
                    temp += ",";
                }
                temp = temp.ToString().TrimEnd(',');
                return temp;
            }
            set
            {
                // A null value keeps the current list, whereas an empty string replaces it with an
                // empty list.
                if (value == null)
                    return;
                // For example, "a,,b," splits into ["a","","b",""] and filters down to ["a","b"].
                // Entries are neither trimmed nor checked for duplicates.
                string[] tempList = value.Split(',');
                List<String> filteredList = new List<String>();
                for (int i = 0; i < tempList.Length; i++)
                {
                    if (tempList[i].Length > 0)
                    {
                        filteredList.Add(tempList[i]);
                    }
                }
                // The new list is assigned both to the field and to ItemsSource, so that later add
                // and delete edits change the same list the view displays.
                listOfUrls = filteredList;
                lvUrls.ItemsSource = filteredList;
                lvUrls.Items.Refresh();
            }
        }

        /// <summary>
        /// Whether enable activate checkbox
        /// </summary>
        public bool EnableActivateSureClick
        {
            get
            {
                // This controls only whether the user can change the activation checkbox. Its
                // checked state is read and written through ActivateSureClick.
                return this.chkActivation.IsEnabled;
            }

            set
            {
                this.chkActivation.IsEnabled = value;
            }
        }

        /// <summary>
        /// store the state of activation checkbox after CSS save
        /// </summary>
        public string ActivateSureClick
        {
            get
            {
                return this.chkActivation.IsChecked != false ? "True" : "False";
            }

            set
            {
                var enableActivateSureClick = value;

                if (enableActivateSureClick.Equals("True"))
                {
                    this.chkActivation.IsChecked = true;
                }
                else if (enableActivateSureClick.Equals("False"))
                {
                    this.chkActivation.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Each Checked and Unchecked handler in this control only swaps the checkbox caption
        /// between the enabled and disabled resource strings. Each one casts its sender to
        /// CheckBox, so it should be attached only to checkbox events.
        /// </summary>
        private void chkActivation_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            checkBox.Content = Properties.Resources.chkBox_Enabled;
        }

        private void chkActivation_UnChecked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            checkBox.Content = Properties.Resources.chkBox_Disabled;
        }
    }

    namespace Properties
    {
        internal sealed class Settings : System.Configuration.ApplicationSettingsBase
        {
            /// <summary>
            /// One shared instance, exposed through Default, is wrapped by
            /// SettingsBase.Synchronized so that access to its settings is synchronized across
            /// threads.
            /// </summary>
            private static Settings defaultInstance = (Settings)System.Configuration.SettingsBase.Synchronized(new Settings());

            public static Settings Default
            {
                get
                {
                    return defaultInstance;
                }
            }

            public Settings()
            {
            }
        }
    }
}
