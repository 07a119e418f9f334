/*
 * Lets the user pick a folder of recommendation XML files, read each file's target system and
 * recommendations, and choose recommendations by system, component type and compliance category
 * before the selection is written into the plugin settings. Browsing only records the folder and
 * resets the view. The run click builds ProcutNameandFileNameMap from each file's SystemInfo node
 * and fills listOfRecommendation, keyed by product name. Selecting product names in
 * ComponentTypeCtrl copies their recommendations into the Recommendations collection, which is
 * grouped by Model and then ComponentType, and selecting categories in FilterCtrl checks the
 * matching items. Manual check box clicks keep the group boxes in step and clear the category
 * filter, and PopulatePluginDictionaryFromUI reads the checked items back for each machine.
 */
namespace IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using IXVEVO.Server.MIK.UI.Templates.Interfaces;
    using System.IO;
    using IXVEVO.Server.MIK.Logger;
    using System.Xml;
    using System.Xml.XPath;
    using System.Collections.ObjectModel;
    using WPFUserControls;
    using System.Windows.Media;
    using System.Diagnostics;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Data;
    using System.Windows.Navigation;
    using IXVEVO.Server.MIK.SDKCore;
    using MikPlugins = IXVEVO.Server.MIK.SDKCore.Plugins;
    using IXVEVO.Server.MIK.SDKCore.Plugins;
    using Microsoft.CSharp.RuntimeBinder;
    using IXVEVO.Server.MIK.UI;
    using Binder = Microsoft.CSharp.RuntimeBinder.Binder;

    /// <summary>
    /// Interaction logic for BaselineDriverUserControl.xaml
    /// </summary>
    public partial class BaselineDriverUserControl : UserControl, ITabbedPluginPage, INotifyPropertyChanged
    {
        #region EventDelcaration

        /// <summary>
        /// Argument-free callbacks raised by buttonCancel_Click and buttonSummary_Click; nothing
        /// happens when no handler is attached.
        /// </summary>
        internal delegate void CancelBDMControl();
        internal delegate void SaveBDMControl();

        /// <summary>
        /// Events for cancel and next buttons
        /// </summary>
        internal event CancelBDMControl BaselineDriverManagementCancelPolicy;

        /// <summary>
        /// Event for Summary
        /// </summary>
        internal event SaveBDMControl BaselineDriverManagementSavePolicy;

        /// <summary>
        /// Recommendations for each product name, filled by PopulateRecommendations. Its
        /// Recommendation objects are the same instances GetRecommendations puts on screen, so
        /// IsChecked set through the view is what GetDistinctSelectedSoftPaqs reads later.
        /// </summary>
        private Dictionary<string, IList<Recommendation>> listOfRecommendation = new Dictionary<string, IList<Recommendation>>();
        /// <summary>
        /// The constructor attaches the Model and ComponentType grouping to the default view of
        /// this instance, and GetRecommendations clears and refills it in place rather than
        /// replacing it.
        /// </summary>
        private ObservableCollection<Recommendation> recommendations = new ObservableCollection<Recommendation>();

        public ObservableCollection<Recommendation> Recommendations
        {
            get
            {
                return this.recommendations;
            }

            set
            {

                this.recommendations = value;
            }
        }
        #endregion

        #region Private member variables
        /// <summary>
        /// Static, so it is shared by every instance and reassigned from LogService each time the
        /// constructor runs.
        /// </summary>
        private static IXVEVO.Server.MIK.Logger.ILogger log;
        private List<string> _baselineCollections;
        private ObservableCollection<string> _complainceLst;
        private string _columnNames;
        private List<string> _components;

        /// <summary>
        /// Number of categories selected at the last non-empty filter change. EnforceCompliance
        /// uses it to tell a filter that was just cleared, which unchecks everything, from an empty
        /// selection that never had items.
        /// </summary>
        private int lastSelectedFilterCount = 0;

        public List<string> BaselineCollections
        {
            get { return _baselineCollections; }
            set
            {
                _baselineCollections = value;

            }
        }
        public ObservableCollection<string> ComplainceLst
        {
            get { return _complainceLst; }
            set
            {
                _complainceLst = value;
            }
        }
        /// <summary>
        /// Raises PropertyChanged so XAML bindings refresh; btnEditColumns_Click is the only code
        /// shown that sets it.
        /// </summary>
        public string ColumnNames
        {
            get
            {
                return _columnNames;
            }
            set
            {
                _columnNames = value;
                OnPropertyChanged("ColumnNames");
            }
        }
        public List<string> Components
        {
            get
            {
                return _components;
            }
            set
            {
                _components = value;
                OnPropertyChanged("Components");
            }
        }

        #endregion
        /// <summary>
        /// BaselineDriver user control Constructor
        /// </summary>
        public BaselineDriverUserControl()
        {

            MIKCore core = MIKCore.GetInstance(null);
            // Must run before FilterCtrl, lvRecommendations and ComponentTypeCtrl are touched
            // below, because those fields are created from the XAML here.
            this.InitializeComponent();
            log = IXVEVO.Server.MIK.Logger.LogService.GetInstance();
            // Filter initialization
            _complainceLst = new ObservableCollection<string>() { "BIOS", "Drivers", "Software", "Firmware" };
            // FilterCtrl receives a copy of the four categories; ClearEnforceForComplianceFilter
            // later assigns a fresh copy of the same list to reset it.
            FilterCtrl.Items = _complainceLst.ToList();
            // intializing the collections
            this._baselineCollections = core.GetAllCollectionNames();
            // Makes the control its own binding source, so XAML can bind to Recommendations,
            // ColumnNames, Components and the other properties.
            this.DataContext = this;
            lvRecommendations.Items.Clear();
            // Selection changes in the two multi-select controls drive the list refill and the
            // category checking.
            ComponentTypeCtrl.NotifyEvent += this.GetRecommendations;
            FilterCtrl.NotifyEvent += this.EnforceCompliance;
            PropertyGroupDescription propertyGroupDescription = new PropertyGroupDescription("Model");
            PropertyGroupDescription propertyGroupDescription1 = new PropertyGroupDescription("ComponentType");
            // The grouping gives a two-level tree, Model above ComponentType.
            // OnGroupCheckedUnchecked, UpdateGroupCheckBox and GetControl rely on bottom-level
            // group boxes whose Tag is the component type and whose items share one Model.
            CollectionView myFilteredCollectionView = (CollectionView)CollectionViewSource.GetDefaultView(Recommendations);
            myFilteredCollectionView.GroupDescriptions.Add(propertyGroupDescription);
            myFilteredCollectionView.GroupDescriptions.Add(propertyGroupDescription1);

        }
        // Called by the filter control to check the recommendations of the selected categories
        private void EnforceCompliance(Object sender, EventArgs e)
        {
            // Each recommendation is checked when its ComponentType equals any selected category,
            // and unchecked otherwise. The inner loop breaks on the first match, so an earlier
            // mismatch does not win. Example: with {"BIOS","Drivers"} selected, a "Drivers" item
            // is set false for "BIOS", then true for "Drivers", and stays true.
            if (FilterCtrl.SelectedItemsList.Count > 0)
            {
                this.lastSelectedFilterCount = FilterCtrl.SelectedItemsList.Count;
                foreach (Recommendation recommendation in recommendations)
                {
                    foreach (String categoryType in FilterCtrl.SelectedItemsList)
                    {
                        if (recommendation.ComponentType == categoryType)
                        {
                            recommendation.IsChecked = true;
                            break;
                        }
                        else
                        {
                            recommendation.IsChecked = false;
                        }
                    }
                }
            }
            else if (this.lastSelectedFilterCount > 0 && FilterCtrl.SelectedItemsList.Count == 0)
            {
                foreach (Recommendation recommendation in recommendations)
                {
                    recommendation.IsChecked = false;
                }
                this.lastSelectedFilterCount = 0;
            }
        }
        /// <summary>
        /// Rebuilds the visible list from the product names currently selected in
        /// ComponentTypeCtrl, then reapplies the category filter.
        /// </summary>
        private void GetRecommendations(Object sender, EventArgs e)
        {
            // Clearing first means an empty selection ends with an empty list.
            this.recommendations.Clear();
            if (ComponentTypeCtrl.SelectedItemsList.Count == 0)
            {
                return;
            }
            foreach (String item in ComponentTypeCtrl.SelectedItemsList)
            {
                if (this.listOfRecommendation.ContainsKey(item))
                {
                    // Lists are appended in selection order. Because the same objects are added,
                    // check states survive when a product is deselected and selected again.
                    this.listOfRecommendation[item].ToList().ForEach(this.recommendations.Add);
                }
            }
            this.EnforceCompliance(null, null);
            // Assigning ItemsSource here also reattaches the collection after buttonBrowse_Click
            // set it to null.
            this.lvRecommendations.ItemsSource = this.Recommendations;
        }

        /// <summary>
        /// Builds the recommendation list of every loaded recommendation file
        /// </summary>
        private void PopulateRecommendations()
        {
            // The map's keys are file paths, so each file listed by GetFileComponentsFromPath is
            // loaded again to read its recommendations.
            foreach (KeyValuePair<string, SystemInfo> kv in ProcutNameandFileNameMap)
            {
                // Assigning through the indexer replaces any earlier entry for the same product
                // name from a previous run.
                this.listOfRecommendation[kv.Value.ProductName] = this.GenerateRecommendationFromFile(kv.Key);
            }
        }
        /// <summary>
        /// Choosing a folder only records its path and resets the view; no files are read until
        /// btnRunTable_Click.
        /// </summary>
        private void buttonBrowse_Click(object sender, RoutedEventArgs e)
        {
            using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                // _components is reset even when the dialog is cancelled.
                this._components = new List<string>();
                System.Windows.Forms.DialogResult result = fbd.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath))
                {
                    this.txtBoxImport.Text = fbd.SelectedPath;
                    // Clears the list and the product choices so nothing from a previously loaded
                    // folder stays on screen.
                    this.lvRecommendations.ItemsSource = null;
                    this.ComponentTypeCtrl.Items = new List<string>();
                    ComponentTypeCtrl.Visibility = System.Windows.Visibility.Collapsed;
                    this.txtRunTable.Visibility = System.Windows.Visibility.Visible;
                    this.btnRunTable.Visibility = System.Windows.Visibility.Visible;
                }
                  
            }
        }
        /// <summary>
        /// Calls a function to load all the xml files and returns the list 
        /// of machine names
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns>list of machine names </returns>
        private List<string> GetFileComponentsFromPath(string folderPath)
        {
            // ProcutNameandFileNameMap is rebuilt from scratch before the empty-path check, so an
            // empty path also leaves it empty.
            List<string> listOfComponents = new List<string>();
            this.ProcutNameandFileNameMap = new Dictionary<string, SystemInfo>();
            if (string.IsNullOrEmpty(folderPath))
            {
                return new List<string>();
            }
            // Reads only the folder's own files, not its subfolders.
            var files = Directory.GetFiles(folderPath);
            foreach (var file in files)
            {
                // The comparison is exact and case-sensitive, so a file ending in ".XML" is
                // skipped.
                if (Path.GetExtension(file).Equals(".xml"))
                {
                    SystemInfo productName = this.GetProductName(file);
                    // A file whose product name has already been seen is left out of both the list
                    // and the map. Only whichever file GetFiles returns first for a product name
                    // is used, which keeps product names in the map unique.
                    if (productName != null && !listOfComponents.Contains(productName.ProductName))
                    {
                        listOfComponents.Add(productName.ProductName);
                        if (!this.ProcutNameandFileNameMap.ContainsKey(file))
                            this.ProcutNameandFileNameMap.Add(file, productName);
                    }
                }
            }
            return listOfComponents;

        }
        /// <summary>
        /// Gets the product name of the target system
        /// given the recommendation file name 
        /// </summary>
        /// <param name="filePath">FilePath</param>        
        /// <returns>Target System Product Name</returns>
        private SystemInfo GetProductName(string filePath)
        {
            // Returns null for an empty path or when loading fails with an XPathException,
            // XmlException or a missing SystemInfo node; other exceptions propagate to the caller.
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(filePath);
                return this.GenerateSystemInfo(xmlDoc);

            }
            catch (XPathException xmlPathEx)
            {
                log.Info("XML File is not valid ", xmlPathEx);
            }
            catch (XmlException xmlEx)
            {
                log.Info("XML File is not valid ", xmlEx);
            }
            catch (NullReferenceException nullRefEx)
            {
                log.Info("XML File is not valid ", nullRefEx);
            }
            return null;
        }

        /// <summary>
        /// Generates the recommendations of a recommendation file
        /// </summary>
        /// <param name="filePath">FilePath</param>
        /// <returns>list of Recommendation</returns>
        private List<Recommendation> GenerateRecommendationFromFile(string filePath)
        {
            // This local list hides the recommendations field; the field is not touched here.
            List<Recommendation> recommendations = new List<Recommendation>();
            if (string.IsNullOrEmpty(filePath))
            {
                // An empty path yields null rather than an empty list.
                return null;
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(filePath);

                // The product name from the file's own SystemInfo is stamped on every
                // recommendation as its Model, which the grouping and GetControl use.
                SystemInfo systemInfo = this.GenerateSystemInfo(xmlDoc);
                this.GenerateSolutionDetails(systemInfo.ProductName, xmlDoc, ref recommendations);
            }
            catch (XPathException ex)
            {
                // Only XPathException is caught here. XmlException, I/O errors and the
                // NullReferenceException from a missing node reach PopulateRecommendations,
                // although every file it passes in has already loaded once in GetProductName.
                log.Info("The Recommendation file parsing failed with an error", ex);
            }
            // After a caught failure, the recommendations added before it are still returned.
            return recommendations;
        }
        /// <summary>
        /// Generates the System Info object
        /// </summary>
        /// <param name="xmlDoc">XmlDocument</param>
        /// <returns>SystemInfo</returns>
        private SystemInfo GenerateSystemInfo(XmlDocument xmlDoc)
        {
            // ProductName and SystemID stay null when their child elements are absent.
            SystemInfo systemInfo = new SystemInfo();
            // Precondition: at least one //GALRIREX/SystemInfo/System element. Only the first is
            // read, and a repeated child name keeps its last value.
            XmlNodeList nodes = xmlDoc.SelectNodes("//GALRIREX/SystemInfo/System");
            foreach (XmlNode node in nodes[0].ChildNodes)
            {
                if (node != null)
                {
                    // Element names are matched case-sensitively, and other child elements are
                    // ignored.
                    switch (node.Name)
                    {
                        case "ProductName": systemInfo.ProductName = node.InnerText;
                            break;
                        case "SystemID": systemInfo.SystemID = node.InnerText;
                            break;
                    }
                }
            }
            return systemInfo;
        }
        /// <summary>
        /// Generates the Solution details for the target system
        /// </summary>
        /// <param name="productName">string</param>
        /// <param name="xmlDoc">XmlDocument</param>
        /// <param name="recommendationList">list the recommendations are added to</param>
        private void GenerateSolutionDetails(string productName, XmlDocument xmlDoc, ref List<Recommendation> recommendationList)
        {
            // Expects at least one Recommendations element and reads only the first. Each of its
            // direct children is a component-type element whose name becomes ComponentType.
            // EnforceCompliance compares these names with "BIOS", "Drivers", "Software" and
            // "Firmware", so any other element name is never checked by the category filter.
            var recommendationNodes = xmlDoc.SelectNodes("//GALRIREX/Recommendations");
            foreach (XmlNode componentTypeNode in recommendationNodes[0].ChildNodes)
            {
                // Only direct Recommendation children of the component-type element are read.
                var recommendationItems = componentTypeNode.SelectNodes("Recommendation");
                foreach (XmlNode recommendationItem in recommendationItems)
                {
                    var tempSummaryObj = new Recommendation() { Model = productName, ComponentType = componentTypeNode.Name };
                    this.GetAllRecommendationProperties(componentTypeNode.Name, recommendationItem, ref tempSummaryObj);

                    // Recommendations without an Id under Solution are dropped, so every kept item
                    // has a Softpaq value for GetDistinctSelectedSoftPaqs.
                    if (!string.IsNullOrEmpty(tempSummaryObj.Softpaq))
                    {
                        recommendationList.Add(tempSummaryObj);
                    }
                }

            }
        }

        /// <summary>
        ///  parses the recommendation item node and set is to Recommendation obj
        /// </summary>
        /// <param name="nodeName">string</param>
        /// <param name="recommendationItem">XmlNode</param>
        /// <param name="obj">Recommendation</param>
        private void GetAllRecommendationProperties(string nodeName, XmlNode recommendationItem, ref Recommendation obj)
        {
            foreach (XmlNode node in recommendationItem.ChildNodes)
            {

                if (node != null)
                {
                    switch (node.Name)
                    {
                        // Only the first child of Solution is parsed, so any later sibling under
                        // the same Solution is ignored.
                        case "Solution": this.GetSoftpaqDetails(node.FirstChild, ref obj);
                            break;
                        // If an element repeats, its last occurrence wins, because each match
                        // overwrites the property.
                        case "TargetComponent": obj.Component = node.InnerText;
                            break;
                        case "TargetVersion": obj.TargetImage = node.InnerText;
                            break;
                        case "ReferenceVersion": obj.ReferenceImage = node.InnerText;
                            break;
                        case "Comments": obj.Comments = node.InnerText;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// parses the softpaq node and set is to Recommendation obj
        /// </summary>
        /// <param name="softpaqNode">XmlNode</param>
        /// <param name="obj">Recommendation</param>
        private void GetSoftpaqDetails(XmlNode softpaqNode, ref Recommendation obj)
        {
            if (softpaqNode != null)
            {
                foreach (XmlNode node in softpaqNode.ChildNodes)
                {
                    if (node != null)
                    {
                        switch (node.Name)
                        {
                            case "Id": obj.Softpaq = node.InnerText;
                                break;
                            // A case-sensitive substring test: "True" gives true, while "true" or
                            // "False" give false.
                            case "SSMCompliant": obj.IsSSMCompliant = node.InnerText.Contains("True");
                                break;
                            case "DPBCompliant": obj.IsDPBCompliant = node.InnerText.Contains("True");
                                break;
                            case "Url": obj.SoftpaqUrl = node.InnerText;
                                break;
                            case "ReleaseNotesUrl": obj.ReleaseNotesUrl = node.InnerText;
                                break;
                            case "CvaUrl": obj.CvaUrl = node.InnerText;
                                break;

                        }
                    }
                }
            }
        }



        /// <summary>
        /// Maps each recommendation file path to the SystemInfo read from it.
        /// GetFileComponentsFromPath rebuilds it, and PopulateRecommendations,
        /// PopulatePluginDictionaryFromUI, RequestRecommendationNavigate and RequestDeleteModel
        /// read it.
        /// </summary>
        private Dictionary<string, SystemInfo> ProcutNameandFileNameMap = new Dictionary<string, SystemInfo>();
       



        /// <summary>
        /// PopulatePluginDictionaryFromUI for SSM
        /// implementation of this interface method declared in MIK.PluginTemplateInterface
        /// </summary>
        /// <param name="pluginInformationManager"></param>
        public void PopulatePluginDictionaryFromUI(IPluginInformationManager pluginInformationManager)
        {
            // Settings are written only after a product selection has set ItemsSource. After a
            // browse without a later selection it is null, and the dictionary is left unchanged.
            if (this.lvRecommendations.ItemsSource != null)
            {
                //MIK Needs the recommendation folder path and all the target system names
                string configurationFile = this.txtBoxImport.Text.ToString();
                MikPlugins.BaselineDriverManagementSetting bdmSettigs = new MikPlugins.BaselineDriverManagementSetting();
                bdmSettigs.RecommendationXMLPath = configurationFile;
                bdmSettigs.SelectedMachines = new List<MikPlugins.MachineDetails>();
                // Every loaded machine is written, including those not selected in
                // ComponentTypeCtrl, each with the softpaqs checked in its own list.
                foreach (KeyValuePair<String, SystemInfo> entry in this.ProcutNameandFileNameMap)
                {
                    MikPlugins.MachineDetails temp = new MikPlugins.MachineDetails();
                    temp.RecommendationFilePath = entry.Key;
                    temp.MachineName = entry.Value.ProductName;
                    temp.MachineID = entry.Value.SystemID;
                    // Looks the machine up by product name in listOfRecommendation, so
                    // PopulateRecommendations must have run for the current map.
                    temp.SelectedSoftPaqs = this.GetDistinctSelectedSoftPaqs(temp.MachineName);
                    bdmSettigs.SelectedMachines.Add(temp);
                }               
                // Stored under the BaselineBIOSUpdate feature with the key that
                // PopulateUIFromPluginDictionary reads back.
                pluginInformationManager[FeatureType.BaselineBIOSUpdate]["BaselineDriverConfiguration"] = bdmSettigs;
            }
            
        }

        private List<string> GetDistinctSelectedSoftPaqs(string MachineName)
        {
            // Takes the Softpaq of each item whose IsChecked is exactly true, which excludes both
            // false and null, and drops repeats. Example: checked items "A", "A" and "B" give "A"
            // and "B".
            return listOfRecommendation[MachineName].Where(x => x.IsChecked == true).Select(x => x.Softpaq).Distinct().ToList();
        }

        public void PopulateUIFromPluginDictionary(IPluginInformationManager pluginInformationManager)
        {
            MikPlugins.BaselineDriverManagementSetting bdmSettigs = new MikPlugins.BaselineDriverManagementSetting();
            // The stored value must be a BaselineDriverManagementSetting. The cast fails for any
            // other type, and a null value fails on the next line.
            bdmSettigs = (MikPlugins.BaselineDriverManagementSetting)pluginInformationManager[FeatureType.BaselineBIOSUpdate]["BaselineDriverConfiguration"];
            // Only the folder path is restored; the list and selections are rebuilt only when the
            // user runs the load again.
            this.txtBoxImport.Text = bdmSettigs.RecommendationXMLPath;

        }

        #region Events
        /// <summary>
        /// Click event of a group checkbox
        /// checks/unchecks all items of the group
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGroupCheckedUnchecked(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            string category = (string)checkBox.Tag;

            // When a click moves a three-state box to indeterminate, it is forced to false, so
            // clicking a group only ever checks or unchecks all of it.
            if (!checkBox.IsChecked.HasValue)
            {
                checkBox.IsChecked = false;
            }

            // A top-level Model group's items are subgroups rather than Recommendation objects, so
            // the type test skips them and only bottom-level group boxes change item states.
            var group = (CollectionViewGroup)checkBox.DataContext;
            foreach (var item in group.Items)
            {
                if (item is Recommendation)
                {
                    var recommendation = (Recommendation)item;
                    recommendation.IsChecked = checkBox.IsChecked;
                }
            }
            // Any manual change clears the category filter selection.
            ClearEnforceForComplianceFilter();
        }

        /// <summary>
        /// Click eventall checkboxes called when user checks/unchecks  one item
        /// it will update the group status also
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnItemCheckedUnchecked(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            if (!checkBox.IsChecked.HasValue)
            {
                checkBox.IsChecked = false;
            }

            var recommendation = (Recommendation)checkBox.DataContext;
            recommendation.IsChecked = checkBox.IsChecked;
            // After the item changes, its group box is recomputed from all items that share the
            // item's type and model.
            UpdateGroupCheckBox(recommendation.ComponentType, recommendation.Model);
            ClearEnforceForComplianceFilter();
        }

        private void ClearEnforceForComplianceFilter()
        {
            // Resets the filter's choices. lastSelectedFilterCount is zeroed so that a later empty
            // filter selection does not uncheck everything.
            if (FilterCtrl.SelectedItemsList.Count > 0)
            {
                FilterCtrl.SelectedItemsList.Clear();
                FilterCtrl.Items = this._complainceLst.ToList();
                this.lastSelectedFilterCount = 0;
            }
        }
        /// <summary>
        /// Update the top level group cascade to all children 
        /// </summary>
        /// <param name="categoryType">string</param>
        /// <param name="model">string</param>
        /// 
        protected void UpdateGroupCheckBox(string categoryType, string model)
        {
            // Counts only items currently shown in lvRecommendations with the same component type
            // and model.
            int total = 0;
            int isChecked = 0;
            for (int loop = 0; loop < this.lvRecommendations.Items.Count; loop++)
            {
                Recommendation obj = (Recommendation)lvRecommendations.Items[loop];
                if (obj.ComponentType == categoryType && obj.Model == model)
                {
                    total++;
                    if (obj.IsChecked == true)
                        isChecked++;
                }
            }

            // Finds the group box whose Tag is the component type and whose group belongs to this
            // model.
            CheckBox topCheck = GetControl<CheckBox>(this.lvRecommendations, model, categoryType);
            if (topCheck != null)
            {
                topCheck.IsChecked = false;
                // Example: 3 matching items with 3 checked give true, 1 checked gives null
                // (indeterminate), and 0 checked or no items give false.
                if (total > 0 && total == isChecked)
                    topCheck.IsChecked = true;
                else if (total > 0 && isChecked != 0)
                    topCheck.IsChecked = null;
            }
        }
        #endregion

        #region GetControl
        /// <summary>
        /// gets the control 
        /// </summary>
        /// <typeparam name="T">type of the control</typeparam>
        /// <param name="obj">DependencyObject</param>
        /// <param name="model">string</param>
        /// <param name="tag">null</param>
        /// <returns>T control</returns>
        /// 
        protected T GetControl<T>(DependencyObject obj, String model, String tag = null) where T : FrameworkElement
        {
            // Searches the visual tree depth-first. It returns the first T whose Tag equals tag,
            // or any T when tag is null, and whose group, when its DataContext is one, has a first
            // item with the given Model. It returns null when nothing matches.
            T control = default(T);
            if (obj == null)
                return control;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is T && (tag == null || (String)((T)child).Tag == tag))
                {
                    control = (T)child;
                    if (control.DataContext is CollectionViewGroup)
                    {
                        // Only the group's first item is compared, relying on every item in a
                        // bottom-level group sharing the same Model.
                        if ((((CollectionViewGroup)control.DataContext).Items[0] as Recommendation).Model != model)
                        {
                            // A mismatched candidate is discarded and its own children are not
                            // searched; the loop moves on to the next sibling.
                            control = default(T);
                            continue;
                        }
                    }
                }
                else
                {
                    // Non-matching children are searched recursively, and the break below stops at
                    // the first match found at any depth.
                    control = GetControl<T>(child, model, tag);
                }
                if (control != null)
                    break;
            }
            return control;
        }
        #endregion


        /// <summary>
        /// Raised when a property value changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name)
        {
            // If something is listening to the event PropertyChanged
            if (this.PropertyChanged != null)
            {

                // Handlers run synchronously on the calling thread.
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// cancel button action
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no handler is attached.
            BaselineDriverManagementCancelPolicy?.Invoke();
        }



        /// <summary>
        /// Summary button click -- Save external event here
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 

        public delegate void CheckedUncheckedEventHandler(Recommendation recommendation, Boolean isChecked);
        private void buttonSummary_Click(object sender, RoutedEventArgs e)
        {
            BaselineDriverManagementSavePolicy?.Invoke();
        }

        /// <summary>
        /// expTopGrid_Collapsed view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void expTopGrid_Collapsed(object sender, RoutedEventArgs e)
        {
            // Hidden run controls mark that a load has already been run. Collapsing or expanding
            // then leaves them hidden; otherwise they are shown or collapsed together with the
            // import controls.
            this.txtImport.Visibility = System.Windows.Visibility.Visible;
            this.txtBoxImport.Visibility = System.Windows.Visibility.Visible;
            this.buttonBrowse.Visibility = System.Windows.Visibility.Visible;
            if (this.txtRunTable.Visibility != Visibility.Hidden)
            {
                this.txtRunTable.Visibility = System.Windows.Visibility.Visible;
                this.btnRunTable.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// expTopGrid_Expanded view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void expTopGrid_Expanded(object sender, RoutedEventArgs e)
        {
            this.txtImport.Visibility = System.Windows.Visibility.Collapsed;
            this.txtBoxImport.Visibility = System.Windows.Visibility.Collapsed;
            this.buttonBrowse.Visibility = System.Windows.Visibility.Collapsed;
            if (this.txtRunTable.Visibility != Visibility.Hidden)
            {
                this.txtRunTable.Visibility = System.Windows.Visibility.Collapsed;
                this.btnRunTable.Visibility = System.Windows.Visibility.Collapsed;

            }
        }


        /// <summary>
        /// Run button click -- Loads the target systems and their recommendations
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRunTable_Click(object sender, RoutedEventArgs e)
        {
            // Order matters: the map and _components must be built before PopulateRecommendations
            // reads the map.
            this.ComponentTypeCtrl.Visibility = System.Windows.Visibility.Visible;
            this._components = this.GetFileComponentsFromPath(this.txtBoxImport.Text);
            this.ComponentTypeCtrl.Items = this._components;
            this.PopulateRecommendations();
            // Hidden, rather than Collapsed, is the marker the expander handlers test.
            this.btnRunTable.Visibility = Visibility.Hidden;
            this.txtRunTable.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Edit columns button click -- Allows users to select columns to display
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnEditColumns_Click(object sender, RoutedEventArgs e)
        {
            // Offers four column choices, all initially unchecked.
            List<RecommendationColumnSelection> list = new List<RecommendationColumnSelection>();
            list.Add(new RecommendationColumnSelection { ColumnName = "Softpaq", Category = "Name", IsChecked = false });
            list.Add(new RecommendationColumnSelection { ColumnName = "Reference Image", Category = "Name", IsChecked = false });
            list.Add(new RecommendationColumnSelection { ColumnName = "Recommendation", Category = "Name", IsChecked = false });
            list.Add(new RecommendationColumnSelection { ColumnName = "Comments", Category = "Name", IsChecked = false });

            SelectRecommendationColums selCol = new SelectRecommendationColums();
            selCol.RecommendationColumnSelections = list;

            Window window = new Window
            {
                Title = "Edit Columns",
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                WindowState = WindowState.Normal,
                WindowStyle = WindowStyle.ToolWindow,
                Content = selCol,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = System.Windows.ResizeMode.NoResize
            };

            // Blocks until the dialog window is closed.
            window.ShowDialog();
            if (selCol.Ok)
            {
                // Confirming the dialog sets the fixed value "0,1", which raises PropertyChanged
                // for bindings on ColumnNames.
                ColumnNames = "0,1";
            }
        }
        /// <summary>
        /// Opens a hyperlink's target with the shell. Only absolute http, https or ftp URIs are
        /// opened; anything else, or any exception, leaves the event unhandled for other handlers.
        /// </summary>
        protected void RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            bool navigateSuccessful = true;
            try
            {
                string uri = AddProtocolToURI(e.Uri.ToString(), true);
                Uri target;
                if (Uri.TryCreate(uri, UriKind.Absolute, out target) && IsWebUri(target))
                {
                    Process.Start(new System.Diagnostics.ProcessStartInfo(uri));
                }
                else
                {
                    navigateSuccessful = false;
                }
            }
            catch
            {
                navigateSuccessful = false;
            }
            e.Handled = navigateSuccessful;
        }

        private static bool IsWebUri(Uri uri)
        {
            return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFtp;
        }

        /// <summary>
        /// adds the https/ftp protocol to the url if not there      
        /// </summary>
        /// <param name="uri">string</param>
        /// <param name="useFTP">boolean</param>
        /// <returns>uri string</returns>
        /// 
        public string AddProtocolToURI(string uri, bool useFTP)
        {
            // A null or empty string is returned unchanged, as is any string containing "://"
            // anywhere.
            if (!String.IsNullOrEmpty(uri) && !uri.Contains("://"))
            {
                if (useFTP)
                {
                    uri = "ftp://" + uri;
                }
                else
                {
                    uri = "https://" + uri;
                }
            }

            return uri;
        
        }



        /// <summary>
        /// The link's URI carries a product name. It is matched against ProcutNameandFileNameMap to
        /// find that product's recommendation file, which is then opened with its default program;
        /// no match or any exception leaves the event unhandled.
        /// </summary>
        private void RequestRecommendationNavigate(object sender, RequestNavigateEventArgs e)
        {
            bool navigateSuccessful = true;
            try
            {
                string urlfilepath = e.Uri.ToString();
                bool fileFound = false;
                foreach (var item in this.ProcutNameandFileNameMap)
                {
                    if (item.Value.ProductName == urlfilepath)
                    {
                        urlfilepath = item.Key;
                        fileFound = true;
                        break;
                    }
                }
                if (fileFound)
                {
                    Process.Start(new System.Diagnostics.ProcessStartInfo(urlfilepath));
                }
                else
                {
                    navigateSuccessful = false;
                }
            }
            catch
            {
                navigateSuccessful = false;
            }
            e.Handled = navigateSuccessful;
        }
        /// <summary>
        /// Removes a product from every structure that holds it, then rebuilds the visible list
        /// from the remaining selection.
        /// </summary>
        private void RequestDeleteModel(object sender, RequestNavigateEventArgs e)
        {
            var product_id = e.Uri.ToString();
            this.listOfRecommendation.Remove(product_id);
            // When no entry matches, FirstOrDefault yields a default pair whose Key is null, hence
            // the check below.
            var fileKey = this.ProcutNameandFileNameMap.FirstOrDefault(kv => kv.Value.ProductName == product_id).Key;
            if (fileKey != null)
                this.ProcutNameandFileNameMap.Remove(fileKey);
            this.ComponentTypeCtrl.SelectedItemsList.Remove(product_id);

            // _components is the list handed to ComponentTypeCtrl.Items in btnRunTable_Click, so
            // the product is also removed from that list.
            this._components.Remove(product_id);
            this.ComponentTypeCtrl.DataContext = this;
            // Refills Recommendations from the remaining selected products and reapplies the
            // category filter.
            this.GetRecommendations(null,null);

        }
    }
}
