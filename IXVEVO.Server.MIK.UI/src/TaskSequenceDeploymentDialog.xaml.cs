/*
 * Lets the user deploy a chosen task sequence to a device collection through a chosen distribution
 * point. Each combo box fills itself on Loaded: it runs a fetch through mikCOre on a worker task,
 * blocks until it finishes, then binds the resulting list and selects the first entry. On deploy,
 * the selected indices are mapped back into those same lists and the task sequence name is looked
 * up to get its ID. DeployAsync then reports success through a ref flag, which drives the progress
 * panel text and the deploy button's visibility.
 */
using IXVEVO.Server.MIK.SDK;
using IXVEVO.Server.MIK.SDKCore;
using Microsoft.ConfigurationManagement.ManagementProvider;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using WPFUserControls;
namespace IXVEVO.Server.MIK.UI
{
    /// <summary>
    /// Interaction logic for TaskSequenceDeploymentDialog.xaml
    /// </summary>
    public partial class TaskSequenceDeploymentDialog : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set only by the two-argument constructor; both Loaded handlers and the deploy call go
        /// through it.
        /// </summary>
        MIKCore mikCOre = null;
        /// <summary>
        /// Maps the name shown in tsComboBox to the task sequence ID that is passed to
        /// DeployTSPackage.
        /// </summary>
        Dictionary<string, string> taskSequencePackages;
        List<string> distributionPointsList;
        List<string> collectionList;
        public TaskSequenceDeploymentDialog()
        {
            InitializeComponent();
            taskSequencePackages = new Dictionary<string, string>();
            distributionPointsList = new List<string>();
            collectionList = new List<string>();
        }

        /// <summary>
        /// The dictionary must hold at least one entry, because First throws
        /// InvalidOperationException on an empty one; its first key becomes the initial combo text.
        /// </summary>
        public TaskSequenceDeploymentDialog(Dictionary<string, string> taskSequencePackages, MIKCore mikCOre)
        {
            InitializeComponent();
            this.taskSequencePackages = taskSequencePackages;
            distributionPointsList = new List<string>();
            collectionList = new List<string>();
            this.mikCOre = mikCOre;
            this.tsComboBox.Text = taskSequencePackages.Keys.First();
        }
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Window.GetWindow(this).Close();
        }
        private void dpComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Wait ensures the list is fully filled before the count check below.
            Task.Run(() => GenerateDpList()).Wait();
            if (distributionPointsList.Count > 0)
            {
                System.Windows.Controls.ComboBox dpComboBox = sender as System.Windows.Controls.ComboBox;
                dpComboBox.ItemsSource = distributionPointsList;
                dpComboBox.SelectedIndex = 0;
                dpComboBox.SelectedValue = distributionPointsList.ElementAt(dpComboBox.SelectedIndex);
            }
        }
        private void GenerateDpList()
        {
            IResultObject distrutionList = mikCOre.GetAllDistributionPoints();
            foreach (IResultObject iResultObject in distrutionList)
            {
                // Appends the Name property of each distribution point returned.
                distributionPointsList.Add(iResultObject["Name"].StringValue);
            }
        }
        private void collectionComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            Task.Run(() => GetAllDeviceCollection()).Wait();
            if (collectionList.Count > 0)
            {
                System.Windows.Controls.ComboBox collectionCombo = sender as System.Windows.Controls.ComboBox;
                collectionCombo.ItemsSource = collectionList;
                collectionCombo.SelectedIndex = 0;
                collectionCombo.SelectedValue = collectionList.ElementAt(collectionCombo.SelectedIndex);
            }

        }
        private void GetAllDeviceCollection()
        {
            // Replaces the list rather than appending to it, so the ItemsSource bound afterwards
            // is exactly the list returned here.
            collectionList = mikCOre.GetAllCollectionNames();
        }

        private void buttonDeploy_Click(object sender, RoutedEventArgs e)
        {
            // The combo text must match a dictionary key exactly, or the indexer throws
            // KeyNotFoundException.
            var taskSequecnceID = taskSequencePackages[this.tsComboBox.Text];
            if (this.dpComboBox.SelectedIndex < 0 || this.collectionComboBox.SelectedIndex < 0)
                return;
            // The combo boxes are bound to these same lists, so a selected index points at the
            // matching entry; for example, index 2 in dpComboBox yields distributionPointsList[2].
            var distributionPointSelection = distributionPointsList.ElementAt(this.dpComboBox.SelectedIndex);
            var deviceCollection = collectionList.ElementAt(this.collectionComboBox.SelectedIndex);
            bool DeployStatus = false;

            progressPanel.Visibility = Visibility.Visible;
            progressPanel.Prompt = "Deploying Task Sequence";
            progressPanel.Animate = true;
            buttonDeploy.Visibility = Visibility.Collapsed;

            if (!string.IsNullOrEmpty(taskSequecnceID) && !string.IsNullOrEmpty(distributionPointSelection) && !string.IsNullOrEmpty(deviceCollection))
            {
                // The ref flag is written inside the worker and read only after Wait returns.
                var task = Task.Run(() => DeployAsync(taskSequecnceID, distributionPointSelection, deviceCollection, ref DeployStatus));
                task.Wait();

                // On success the deploy button stays hidden; on failure it is shown again so the
                // user can retry.
                if (task.IsCompleted && DeployStatus)
                {
                    progressPanel.Prompt = String.Format("Deployed {0}", tsComboBox.Text);
                    progressPanel.Animate = false;
                }
                else
                {
                    progressPanel.Prompt = String.Format("Failed to deploy {0}", tsComboBox.Text);
                    buttonDeploy.Visibility = Visibility.Visible;
                    progressPanel.Animate = false;
                }
            }

        }

        /// <summary>
        /// deployFlag is true only when DeployTSPackage returns MIKResult.OK; note that the
        /// collection is passed before the distribution point.
        /// </summary>
        private void DeployAsync(string taskSequecnceID, string distributionPointSelection, string deviceCollection, ref bool deployFlag)
        {
            if (mikCOre.DeployTSPackage(FeatureType.MIK, taskSequecnceID, deviceCollection, distributionPointSelection) == MIKResult.OK)
                deployFlag = true;
            else
                deployFlag = false;
        }

        /// <summary>
        /// Picking another collection clears the last status and shows the deploy button again, so
        /// a new deployment can start.
        /// </summary>
        private void collectionComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            progressPanel.Prompt = "";
            progressPanel.Animate = false;
            buttonDeploy.Visibility = Visibility.Visible;
        }
    }
}
