using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace WPFUserControls
{
    /// <summary>
    /// The frame of a policy wizard: the navigation tree of the controller's nodes, the selected
    /// node's page, and Next, Save and Close. The controller and the plugin belong to the wizard
    /// framework (IXVEVO.Server.MIK.UI.Templates.Interfaces), which builds on this library, so they
    /// are held late-bound: the controller by its Nodes, SelectedNode and GetNextNode members, the
    /// plugin by SummaryPageData and IsRevoked.
    /// </summary>
    public partial class WizardTemplateControl : System.Windows.Controls.UserControl
    {
        public delegate void SavePolicyHandler();
        public delegate void ClosePolicyWindowHandler();

        public event SavePolicyHandler SavePolicy;
        public event ClosePolicyWindowHandler ClosePolicy;

        private dynamic navigationController;
        private PolicyState policyState;
        private bool createPolicy;

        public WizardTemplateControl()
        {
            InitializeComponent();
        }

        public StatusPanel StatusPanel => statusPanel;

        /// <summary>
        /// The plugin UI whose pages are shown.
        /// </summary>
        public object PolicyUI { get; set; }

        public dynamic NavigationController
        {
            get { return navigationController; }
            set
            {
                if (navigationController is INotifyPropertyChanged old)
                {
                    old.PropertyChanged -= NavigationController_PropertyChanged;
                }
                navigationController = value;
                if (navigationController is INotifyPropertyChanged current)
                {
                    current.PropertyChanged += NavigationController_PropertyChanged;
                }
                navigationTree.ItemsSource = value?.Nodes;
                ShowSelectedPage();
            }
        }

        public PolicyState PolicyState
        {
            get { return policyState; }
            set
            {
                policyState = value;
                policyStateText.Text = value.ToString();
                saveButton.IsEnabled = value != PolicyState.Saving;
            }
        }

        public bool ShowBottomPanel
        {
            get { return bottomPanel.Visibility == Visibility.Visible; }
            set { bottomPanel.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// A new policy is created by Save; an existing one is updated.
        /// </summary>
        public bool CreatePolicy
        {
            get { return createPolicy; }
            set
            {
                createPolicy = value;
                saveButton.Content = value ? "Save" : "Update";
            }
        }

        public string PolicyName
        {
            get { return policyName.Text; }
            set { policyName.Text = value; }
        }

        public System.Drawing.Image PolicyIcon
        {
            set
            {
                if (value == null)
                {
                    policyIcon.Source = null;
                    return;
                }
                MemoryStream stream = new MemoryStream();
                value.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                policyIcon.Source = image;
            }
        }

        public bool RevokeSupported
        {
            get { return unmanageBox.Visibility == Visibility.Visible; }
            set { unmanageBox.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool Unmange
        {
            get { return unmanageBox.IsChecked == true; }
            set { unmanageBox.IsChecked = value; }
        }

        private void NavigationController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedNode")
            {
                ShowSelectedPage();
            }
        }

        /// <summary>
        /// Shows the selected node's page. The wizard's own summary page (one without buttons of its
        /// own) is filled from the plugin each time it is shown, so it lists the current settings.
        /// </summary>
        private void ShowSelectedPage()
        {
            dynamic node = navigationController?.SelectedNode;
            object page = node?.PageControl;
            if (page is PluginSummaryView summary && !summary.ShowNavigationButtons && PolicyUI != null)
            {
                summary.SummaryDataList = ((dynamic)PolicyUI).SummaryPageData;
            }
            pageHost.Content = page;
        }

        private void navigationTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (navigationController != null && e.NewValue != null && !ReferenceEquals(e.NewValue, (object)navigationController.SelectedNode))
            {
                navigationController.SelectedNode = (dynamic)e.NewValue;
            }
        }

        private void nextButton_Click(object sender, RoutedEventArgs e)
        {
            dynamic next = navigationController?.GetNextNode();
            if (next != null)
            {
                navigationController.SelectedNode = next;
            }
        }

        /// <summary>
        /// The plugins copy their pages into their dictionaries when SummaryPageData is read, so it
        /// is read before the save takes the dictionaries.
        /// </summary>
        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            if (PolicyUI != null)
            {
                _ = ((dynamic)PolicyUI).SummaryPageData;
            }
            SavePolicy?.Invoke();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            ClosePolicy?.Invoke();
        }

        private void unmanageBox_Click(object sender, RoutedEventArgs e)
        {
            if (PolicyUI != null)
            {
                ((dynamic)PolicyUI).IsRevoked = unmanageBox.IsChecked == true;
            }
        }
    }
}
