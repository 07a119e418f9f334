/*
 * A WPF user control that lets the user pick a distribution point and a device collection, then
 * deploys the task sequence named by TSName to that pair. Each combo box fills its list on Loaded
 * by running a mikCore query on the thread pool, waiting for it to finish, binding the list and
 * selecting the first entry. The Deploy click packs TSName and both selected names into an object
 * array for a BackgroundWorker. The worker's DoWork calls PluginHelper.GALRIREXDeployHandler, and
 * its progress and completion handlers update statusPanel and the Deploy button on the UI thread.
 * Cancel asks the worker to stop and raises CloseDeploymentTab.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Microsoft.ConfigurationManagement.ManagementProvider;
using IXVEVO.Server.MIK.SDK;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI;
using WPFUserControls;
using System.Windows.Markup; 

namespace IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX
{
    /// <summary>
    /// Interaction logic for DeploymentPage.xaml
    /// </summary>
    public partial class DeploymentPage : UserControl, IComponentConnector
    {
        /// <summary>
        /// Obtained once in the constructor and shared by both list loaders and the deploy call.
        /// </summary>
        private MIKCore mikCore = null;
        internal delegate void CloseDeployTab();
        /// <summary>
        /// Raised by the Cancel button; nothing happens when no handler is attached.
        /// </summary>
        internal event CloseDeployTab CloseDeploymentTab;
        /// <summary>
        /// Registered as a dependency property so TSName can be bound; its value when Deploy is
        /// clicked becomes the task sequence passed to the worker.
        /// </summary>
        public static readonly DependencyProperty TSNameProperty =
            DependencyProperty.Register("TSName", typeof(string), typeof(DeploymentPage));

        public string TSName
        {
            get { return (string)GetValue(TSNameProperty); }
            set { SetValue(TSNameProperty, value); }
        }

        private Dictionary<string, string> taskSequencePackages;
        private List<string> distributionPointsList;
        /// <summary>
        /// Replaced outright by GetAllDeviceCollection, so this empty list only serves until the
        /// collection box loads.
        /// </summary>
        private List<string> collectionList;
        public DeploymentPage()
        {
            this.InitializeComponent();
            mikCore = MIKCore.GetInstance(null);
            taskSequencePackages = new Dictionary<string, string>();
            distributionPointsList = new List<string>();
            collectionList = new List<string>();

            // Both flags are required: ReportProgress throws InvalidOperationException without
            // progress support, and CancelAsync throws without cancellation support.
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;

             //Doworkmethod assigned to worker
             worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            worker.ProgressChanged += new ProgressChangedEventHandler(Worker_ReportProgress);
            //RUnWorkerCompletedEvent 
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);


        }
        /// <summary>
        /// Field initializers run before the constructor body, so the worker already exists when
        /// its handlers are attached above.
        /// </summary>
        readonly BackgroundWorker worker = new BackgroundWorker();
        private void Worker_ReportProgress(object sender, ProgressChangedEventArgs e)
        {
            // Only the value 1, reported just before the deploy call, shows the busy prompt; the
            // later report of 100 is ignored here and the completion handler sets the final text.
            if (e.ProgressPercentage == 1)
            {
                statusPanel.Prompt = "Deploying Policy..";
                statusPanel.Animate = true;
            }

        }
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The short-circuit order matters: e.Result throws when the worker was cancelled or
            // failed, so it is read only when neither happened. An exception from the deploy
            // handler therefore lands in the failure branch.
            var result = !e.Cancelled && e.Error == null && (bool)e.Result;
            statusPanel.Animate = false;
            var Reason = string.Empty;

            if (e.Cancelled)
            {
                statusPanel.Prompt = string.Empty;
                statusPanel.Animate = false;
                buttonDeploy.IsEnabled = true;
                buttonDeploy.Visibility = System.Windows.Visibility.Visible;

            }
            else if (result)
            {
                statusPanel.Prompt = "Deployed Successfully!";
                // After success Deploy stays disabled until a combo box selection changes.
                buttonDeploy.IsEnabled = false;
            }
            else
            {
                statusPanel.Prompt = "Failed to deploy policy!";
                buttonDeploy.IsEnabled = true;
                buttonDeploy.Visibility = System.Windows.Visibility.Visible;

            }
        }

        //DoWork Function
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Element order matches the array built in buttonDeployPolicy_Click: task sequence,
            // distribution point, collection.
            object[] arguments = e.Argument as object[];
            var taskSequence = arguments[0] as string;
            var selectedDP = arguments[1] as string;
            var selectedCollection = arguments[2] as string;
            bool deployResult = false;
            // Cancellation is checked only once, before the call; a cancel requested while
            // GALRIREXDeployHandler runs does not stop it.
            if (!worker.CancellationPending)
            {
                worker.ReportProgress(1);
                deployResult = PluginHelper.GALRIREXDeployHandler(mikCore, taskSequence, selectedDP, selectedCollection);
                worker.ReportProgress(100);
            }
            else
            {
                // Setting e.Cancel makes e.Cancelled true in Worker_RunWorkerCompleted, which then
                // clears the prompt and re-enables Deploy.
                e.Cancel = true;
                deployResult = false;
                return;
            }

            e.Result = deployResult;

        }

        private void buttonDeployPolicy_Click(object sender, RoutedEventArgs e)
        {

            // The combo boxes use these same lists as ItemsSource, so SelectedIndex is a position
            // in the matching list. Without a selection in both boxes nothing is deployed.
            if (dpComboBox.SelectedIndex < 0 || collectionComboBox.SelectedIndex < 0)
                return;
            var selectedDP = distributionPointsList.ElementAt(dpComboBox.SelectedIndex);
            var selectedCollection = collectionList.ElementAt(collectionComboBox.SelectedIndex);
            // disable deploy button 
            buttonDeploy.IsEnabled = false;

            statusPanel.Visibility = Visibility.Visible;
            // Positions must match the indexes read in Worker_DoWork.
            var load = new object[] { TSName, selectedDP, selectedCollection };

            // start background worker for GALRIREX Deploy
            worker.RunWorkerAsync(load);

        }
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // CancelAsync only sets CancellationPending; the tab-close event fires at once without
            // waiting for the worker.
            worker.CancelAsync();

            if (CloseDeploymentTab != null)
            {
                CloseDeploymentTab();
            }

        }
        /// <summary>
        /// The query runs on a thread-pool thread, but Wait blocks the UI thread until it ends, so
        /// the list is filled before it is bound.
        /// </summary>
        private void collectionComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            //Get all device collection
            Task.Run(() => { GetAllDeviceCollection(); }).Wait();
            // With an empty list the box stays unbound with SelectedIndex -1, so a Deploy click
            // returns without deploying.
            if (collectionList.Count > 0)
            {
                var comboBox = sender as ComboBox;
                comboBox.ItemsSource = collectionList;
                comboBox.SelectedIndex = 0;
                comboBox.SelectedValue = collectionList.ElementAt(comboBox.SelectedIndex);
            }
        }
        /// <summary>
        /// Both combo boxes share this handler. Any change of distribution point or collection,
        /// made while no deployment is running, clears the status and re-enables Deploy, so a new
        /// deployment can follow a successful one.
        /// </summary>
        private void collectionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (worker.IsBusy)
            {
                return;
            }
            buttonDeploy.IsEnabled = true;
            statusPanel.Prompt = string.Empty;
            statusPanel.Animate = false;
            buttonDeploy.Visibility = System.Windows.Visibility.Visible;

        }
        /// <summary>
        /// OnLoad event for Distribution point comboBox, gets all the DP's 
        /// </summary>
        private void dpComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            //Get all dp's
            Task.Run(() => { GenerateDpList(); }).Wait();
            if (distributionPointsList.Count > 0)
            {
                var comboBox = sender as ComboBox;
                comboBox.ItemsSource = distributionPointsList;
                comboBox.SelectedIndex = 0;
                comboBox.SelectedValue = distributionPointsList.ElementAt(comboBox.SelectedIndex);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread and appends the Name property of each result object to the
        /// existing list.
        /// </summary>
        private void GenerateDpList()
        {
            var dpList = mikCore.GetAllDistributionPoints();

            foreach (IResultObject dp in dpList)
            {
                distributionPointsList.Add(dp["Name"].StringValue);
            }
        }

        private void GetAllDeviceCollection()
        {
            // Replaces the list reference instead of appending, so a repeat load does not add
            // duplicates.
            collectionList = mikCore.GetAllCollectionNames();
        }

        private void DeployAsync(string tsName, string dpName, string collectionName,ref bool deployFlag)
        {

            if (PluginHelper.GALRIREXDeployHandler(mikCore, tsName, dpName, collectionName))
            {
                deployFlag = true;
                return;
            }

            deployFlag = false;
            return;
        }

    }
}
