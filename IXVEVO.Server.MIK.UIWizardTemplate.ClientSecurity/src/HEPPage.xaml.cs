/*
 * Runs a settings page where the user turns the feature on, sets automatic update and network
 * isolation, and picks application categories shown in a tree. At construction the category list
 * comes from HEPManifest.xml in the application base directory. PopulateUIFromPluginDictionary
 * later replaces it with the manifest XML stored in the Client_Security section. HepApplications
 * is the view model that gets serialized, and Applications is the bound list; both hold the same
 * Category objects, so checkbox changes made through Applications reach the manifest written by
 * PopulatePluginDictionaryFromUI. Saving serializes whatever HepApplications holds at that moment,
 * which is the file defaults until a load has run.
 */
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    /// <summary>
    /// Interaction logic for HEPPage.xaml
    /// </summary>
    public partial class HEPPage : UserControl, ITabbedPluginPage
    {

        /// <summary>
        /// View model built from a manifest. PopulatePluginDictionaryFromUI turns it back into a
        /// ManifestObject, so it is replaced each time Applications is refilled.
        /// </summary>
        private HEPApplications HepApplications { get; set; }

        public HEPPage()
        {
            // If the file is missing, construction fails with an exception, so the page cannot be
            // created without the manifest in the base directory.
            string file = AppDomain.CurrentDomain.BaseDirectory + "HEPManifest.xml";
            if (!File.Exists(file))
                throw new Exception("Unable to initialze plugin. HP Sure Run Missing Manifest File.");

            ManifestObject manifestObject = XMLHelper.LoadObjectFromFile(file);
            this.HepApplications = ManifestViewModelResolver.ToViewModel(manifestObject);
            // Applications starts out as the very collection held in HepApplications.Children, not
            // a copy.
            this.Applications = HepApplications.Children;
            // Set before InitializeComponent, so anything bound to ExpandAllCategories reads true
            // on first load.
            this.ExpandAllCategories = true;
            this.InitializeComponent();
            this.ExpandAll(this.tvCategories, ExpandAllCategories);
        }

        #region ITabbedPluginPageMembers
        void ITabbedPluginPage.PopulateUIFromPluginDictionary(IPluginInformationManager pluginInformationManager)
        {
            // The section values are dynamic, so this comparison runs at runtime, and any value
            // other than "Enabled" switches the feature off.
            Dictionary<string, dynamic> HEPSection = pluginInformationManager[FeatureType.Client_Security];
            this.EnableHEP = HEPSection["HEPEnabled"] == "Enabled";

            // The Manifest entry must hold an XML string; the cast from dynamic fails at runtime
            // if it holds another type.
            string xml = (string)HEPSection["Manifest"];
            ManifestObject manifestObject = XMLHelper.LoadObjectFromXML(xml);
            this.HepApplications = ManifestViewModelResolver.ToViewModel(manifestObject);
            // Both flags come from the stored manifest, not from separate keys in the section.
            this.EnableAutomaticUpdate = manifestObject.EnableAutomaticUpdate;
            this.EnableNetworkIsolation = manifestObject.EnableNetworkIsolation;
            // The bound collection object is kept and refilled with the new view model's
            // categories instead of being replaced, and NotifyCollectionChanged is called once
            // after all the Adds.
            Applications.Clear();

            foreach (Category cat in HepApplications.Children)
            {
                Applications.Add(cat);
            }
            Applications.NotifyCollectionChanged();
            this.ExpandAll(this.tvCategories, ExpandAllCategories);

        }

        /// <summary>
        /// Writes the UI state to the pluginInformationManager.
        /// </summary>
        void ITabbedPluginPage.PopulatePluginDictionaryFromUI(IPluginInformationManager pluginInformationManager)
        {

            Dictionary<string, object> HEPSection = pluginInformationManager[FeatureType.Client_Security];
            // Stored as "Enabled" or "Disabled", the same strings PopulateUIFromPluginDictionary
            // compares against.
            HEPSection["HEPEnabled"] = EnableHEP ? "Enabled" : "Disabled";
            // When the feature is off, every category is deselected before serializing, so the
            // saved manifest has no selected category and the page's checkboxes are cleared as
            // well.
            if (!EnableHEP)
                selectAllCB(false);

            // Selections reach the manifest through HepApplications because its categories are the
            // same objects as the ones in Applications.
            ManifestObject manifestObject = ManifestViewModelResolver.ToObject(HepApplications);
            manifestObject.EnableAutomaticUpdate = EnableAutomaticUpdate;
            manifestObject.EnableNetworkIsolation = EnableNetworkIsolation;
            // Written back as a string, which the load side parses with
            // XMLHelper.LoadObjectFromXML.
            HEPSection["Manifest"] = manifestObject.ToString();
        }

        #endregion

        #region UIEventsForCheckAndExpandOrCollapse

        /// <summary>
        /// If header checbox is checked or Unchecked, Check or uncheck child items checkboxes 
        /// </summary>
        private void HeaderCheckbox_Click(object sender, RoutedEventArgs e)
        {
            // Precondition: sender is a CheckBox in a group header whose DataContext is a
            // CollectionViewGroup, and IsChecked is not null.
            CheckBox header = sender as CheckBox;
            bool isChecked = header.IsChecked.Value;

            var data = header.DataContext as System.Windows.Data.CollectionViewGroup;
            string groupName = data.Name as string;

            // Every category whose Name equals the group name takes the header's state. For
            // example, checking a header named X sets IsSelected to true on each category named X
            // and leaves all others as they were.
            foreach (Category app in Applications)
            {
                if (app.Name == groupName)
                    app.IsSelected = isChecked;
            }
        }

        /// <summary>
        /// If select all check box changed, select all/Unselect all categories checkboxes.
        /// </summary>
        private void chkSelectAll_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // Value throws if the checkbox is in its indeterminate state.
            bool selected = chkSelectAll.IsChecked.Value;
            selectAllCB(selected);

        }

        /// <summary>
        /// Select All/Deselect 
        /// </summary>
        private void selectAllCB(bool select)
        {
            foreach (Category app in Applications)
            {
                app.IsSelected = select;
            }
        }



        /// <summary>
        /// Expand/Collapse All event
        /// </summary>
        private void expandAll_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The flag is flipped first, so the branch applies the new state and the link text
            // names the opposite action.
            ExpandAllCategories = !ExpandAllCategories;
            if (ExpandAllCategories)
            {
                this.ExpandAll(this.tvCategories, true);
                btnExpandAll.Content = "Collapse All";
                imgExpand.Source = new BitmapImage(new Uri("../Images/Collapse.png", UriKind.Relative));
            }
            else
            {
                this.ExpandAll(this.tvCategories, false);
                btnExpandAll.Content = "Expand All";
                imgExpand.Source = new BitmapImage(new Uri("../Images/Expand.png", UriKind.Relative));
            }
        }

        /// <summary>
        /// recursively Expand/Collapse
        /// </summary>
        private void ExpandAll(ItemsControl items, bool expand)
        {
            // Walks every item and recurses into its container before setting IsExpanded on it.
            // Containers the tree has not generated yet come back null from ContainerFromItem and
            // are skipped, together with their subtrees.
            foreach (object obj in items.Items)
            {
                // I'm sure there's a better way to do this, but this works fine
                ItemsControl childControl = items.ItemContainerGenerator.ContainerFromItem(obj) as ItemsControl;
                if (childControl != null)
                {
                    this.ExpandAll(childControl, expand);
                }

                // this may be a tree node, so expand it
                TreeViewItem item = childControl as TreeViewItem;
                if (item != null) item.IsExpanded = expand;
            }
        }

        private void btnExpandAll_Click(object sender, RoutedEventArgs e)
        {


            // Same toggle as expandAll_RequestNavigate, except the image is set before the tree is
            // walked.
            ExpandAllCategories = !ExpandAllCategories;
            if (ExpandAllCategories)
            {
                btnExpandAll.Content = "Collapse All";
                BitmapImage b1 = new BitmapImage(new Uri("Images/Collapse.png", UriKind.Relative));
                imgExpand.Source = b1;
                this.ExpandAll(this.tvCategories, true);
            }
            else
            {
                btnExpandAll.Content = "Expand All";
                BitmapImage b1 = new BitmapImage(new Uri("Images/Expand.png", UriKind.Relative));
                imgExpand.Source = b1;
                this.ExpandAll(this.tvCategories, false);
            }
        }
        #endregion





        #region UIReset
        /// <summary>
        /// Restore to default manifest
        /// </summary>
        private void btnRestoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The list is cleared before loading, so if reading the manifest throws, the error
                // is only logged and the list stays empty.
                Applications.Clear();
                ManifestObject manifestObject = XMLHelper.LoadObjectFromFile(LoadApplicationFromManifest());
                // Only the categories are reset; EnableAutomaticUpdate and EnableNetworkIsolation
                // keep their current values.
                this.HepApplications = ManifestViewModelResolver.ToViewModel(manifestObject);
                foreach (Category cat in HepApplications.Children)
                {
                    Applications.Add(cat);
                }
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error(ex.Message.ToString());
            }
        }
        private void application_CheckChanged(object sender, RoutedEventArgs e)
        {

        }



        private void HEPEnable_Unchecked(object sender, RoutedEventArgs e)
        {
            // Turning the feature off also clears both option flags, so the next save writes them
            // as false.
            EnableAutoUpdate.IsEnabled = false;
            chkEnableNetworkIsolation.IsEnabled = false;
            EnableAutomaticUpdate = false;
            EnableNetworkIsolation = false;
            enablenwisolationtext.Visibility = Visibility.Hidden;
            selectcategoriesboarder.Visibility = Visibility.Hidden;
            imgExpand.Visibility = Visibility.Hidden;
            btnExpandAll.Visibility = Visibility.Hidden;
        }
        private void HEPEnable_Checked(object sender, RoutedEventArgs e)
        {
            // Only enables and shows controls; the flags cleared by HEPEnable_Unchecked stay false
            // until the user checks them again.
            EnableAutoUpdate.IsEnabled = true;
            chkEnableNetworkIsolation.IsEnabled = true;
            enablenwisolationtext.Visibility = Visibility.Visible;
            selectcategoriesboarder.Visibility = Visibility.Visible;
            imgExpand.Visibility = Visibility.Visible;
            btnExpandAll.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Returns the manifest path when the file exists, otherwise null.
        /// </summary>
        private string LoadApplicationFromManifest()
        {
            string file = AppDomain.CurrentDomain.BaseDirectory + "HEPManifest.xml";
            if (File.Exists(file)) return file;
            return null;
        }

        #endregion


        #region DependencyProperties
        /// <summary>
        /// Registered without metadata, so like the other bool properties here it is false until
        /// set.
        /// </summary>
        public static readonly DependencyProperty EnableHEPProperty = DependencyProperty.Register("EnableHEP", typeof(bool), typeof(HEPPage));
        public bool EnableHEP
        {
            get { return (bool)GetValue(EnableHEPProperty); }
            set { SetValue(EnableHEPProperty, value); }
        }

        public static readonly DependencyProperty EnableAutomaticUpdateProperty = DependencyProperty.Register("EnableAutomaticUpdate", typeof(bool), typeof(HEPPage));
        public bool EnableAutomaticUpdate
        {
            get { return (bool)GetValue(EnableAutomaticUpdateProperty); }
            set { SetValue(EnableAutomaticUpdateProperty, value); }
        }

        public static readonly DependencyProperty EnableNetworkIsolationProperty = DependencyProperty.Register("EnableNetworkIsolation", typeof(bool), typeof(HEPPage));
        public bool EnableNetworkIsolation
        {
            get { return (bool)GetValue(EnableNetworkIsolationProperty); }
            set { SetValue(EnableNetworkIsolationProperty, value); }
        }


        /// <summary>
        /// Has no default metadata, so it is null until the constructor assigns
        /// HepApplications.Children.
        /// </summary>
        public static readonly DependencyProperty ApplicationsProperty = DependencyProperty.Register("Applications", typeof(ActualObservableCollection<Category>), typeof(HEPPage));
        public ActualObservableCollection<Category> Applications
        {
            get { return (ActualObservableCollection<Category>)GetValue(ApplicationsProperty); }
            set { SetValue(ApplicationsProperty, value); }
        }

        public ObservableCollection<string> ThresholdValues { get; set; }

        /// <summary>
        /// Returns the position of the first item in threshold equal to the manifest's
        /// SelectedThresholdValue. With items A, B, C and value B it returns 1; with no match it
        /// returns the item count, 3. Each item is cast to string, so a non-string item throws.
        /// </summary>
        private int GetThresholdIndex(ManifestObject manifestObject)
        {
            int index = 0;
            foreach (string v in threshold.Items)
            {
                if (v == manifestObject.SelectedThresholdValue)
                {
                    break;
                }
                index++;
            }
            return index;
        }
        public static readonly DependencyProperty ExpandAllCategoriesProperty =
            DependencyProperty.Register("ExpandAllCategories", typeof(bool), typeof(HEPPage));

        public bool ExpandAllCategories
        {
            get { return (bool)GetValue(ExpandAllCategoriesProperty); }
            set { SetValue(ExpandAllCategoriesProperty, value); }
        }



        private void chkEnableNetworkIsolation_Checked(object sender, RoutedEventArgs e)
        {
            // The threshold control is usable only while network isolation is checked.
            threshold.IsEnabled = true;
        }

        private void chkEnableNetworkIsolation_Unchecked(object sender, RoutedEventArgs e)
        {
            threshold.IsEnabled = false;
        }

        #endregion
    }
}
