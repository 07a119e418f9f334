/*
 * Shows the existing task sequences and their compliance in a filterable grid, keeping slow calls
 * off the UI thread through three BackgroundWorker instances. The load worker runs a full
 * compliance report and returns its lists, from which the completed handler builds ExistingTSList
 * and attaches the name filter. The load starts when the grid loads, when the refresh action
 * fires, or when GenerateDataAsync is set to true. Each row's update and delete buttons start
 * their own worker with that row's TaskSequenceCompliance, and the completed handlers replace or
 * remove only that row. Controls are locked while work runs and unlocked again in the completed
 * handlers, including their catch blocks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using IXVEVO.Server.MIK.SDK;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.SDKCore.Helper;
using IXVEVO.Server.MIK.Logger;
using System.Collections.ObjectModel;


namespace IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX
{
    /// <summary>
    /// Interaction logic for GALRIREXExistingTaskSequence.xaml
    /// </summary>
    public partial class GALRIREXExistingTaskSequence : UserControl
    {
        MIKCore mikCore;
        MIKSCCM mikSCCM;
        /// <summary>
        /// Shared by all three workers; Worker_DoWork reads its three lists after
        /// GetAllTaskSequencesReport returns.
        /// </summary>
        GALRIREXComplianceReport galrirexCompliance;
        /// <summary>
        /// Default view of the grid, kept after each successful load so the name filter stays
        /// attached to it.
        /// </summary>
        CollectionView view;
        /// <summary>
        /// Backing value for GenerateDataAsync.
        /// </summary>
        bool isWorkerInvoked;

        #region Dependency Properties

        /// <summary>
        /// Rows shown in the grid: replaced by a new collection after each full load, then changed
        /// one row at a time by the refresh and delete handlers.
        /// </summary>
        public static readonly DependencyProperty ExistingTSListProperty
            = DependencyProperty.Register("ExistingTSList", typeof(ObservableCollection<TaskSequenceCompliance>), typeof(GALRIREXExistingTaskSequence));
        public ObservableCollection<TaskSequenceCompliance> ExistingTSList
        {
            get { return (ObservableCollection<TaskSequenceCompliance>)GetValue(ExistingTSListProperty); }
            set { SetValue(ExistingTSListProperty, value); }
        }

        public static readonly DependencyProperty CompliancePercentListProperty
            = DependencyProperty.Register("CompliancePercentList", typeof(ObservableCollection<TaskSequenceCompliancePercent>), typeof(GALRIREXExistingTaskSequence));
        public ObservableCollection<TaskSequenceCompliancePercent> CompliancePercentList
        {
            get { return (ObservableCollection<TaskSequenceCompliancePercent>)GetValue(CompliancePercentListProperty); }
            set { SetValue(CompliancePercentListProperty, value); }
        }

        public static readonly DependencyProperty DateDeployedListProperty
            = DependencyProperty.Register("DateDeployedList", typeof(ObservableCollection<TaskSequencePresentTime>), typeof(GALRIREXExistingTaskSequence));
        public ObservableCollection<TaskSequencePresentTime> DateDeployedList
        {
            get { return (ObservableCollection<TaskSequencePresentTime>)GetValue(DateDeployedListProperty); }
            set { SetValue(DateDeployedListProperty, value); }
        }

        /// <summary>
        /// Setting true starts the full load at once, and RunWorkerAsync throws
        /// InvalidOperationException if the load worker is already busy, for example while a load
        /// started by the grid's Loaded event still runs. Setting false only stores the flag.
        /// </summary>
        public bool GenerateDataAsync
        {
            get { return isWorkerInvoked; }
            set
            {
                isWorkerInvoked = value;
                if (isWorkerInvoked)
                    worker.RunWorkerAsync();
            }
        }

        #endregion Dependency Properties

        #region Private Members

        /// <summary>
        /// Runs the full load of every task sequence.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Per-row workers: each gets one TaskSequenceCompliance, and its completed handler changes
        /// only that row.
        /// </summary>
        private readonly BackgroundWorker deleteTSWorker = new BackgroundWorker();
        private readonly BackgroundWorker refreshTSWorker = new BackgroundWorker();

        #endregion Private Members


        #region Constructor

        public GALRIREXExistingTaskSequence()
        {
            InitializeComponent();
            mikCore = MIKCore.GetInstance(null);
            mikSCCM = mikCore.mikSCCM2;
            galrirexCompliance = new GALRIREXComplianceReport(mikSCCM);
            // Handlers must be attached here, before dgExistingTS_Loaded or GenerateDataAsync can
            // start a worker.
            subscribeBackgroundEvents();
        }

        #endregion Constructor

        #region Background Events

        private void subscribeBackgroundEvents()
        {
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += Worker_DoWork;
            worker.ProgressChanged += Worker_ProgressChanged;
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;

            deleteTSWorker.WorkerReportsProgress = true;
            deleteTSWorker.WorkerSupportsCancellation = true;
            deleteTSWorker.DoWork += DeleteTSWorker_DoWork;
            // Both row workers share ListRow_ProgressChanged, so any progress they report drives
            // the same progress-bar states.
            deleteTSWorker.ProgressChanged += ListRow_ProgressChanged;
            deleteTSWorker.RunWorkerCompleted += DeleteTSWorker_RunWorkerCompleted;

            refreshTSWorker.WorkerReportsProgress = true;
            refreshTSWorker.WorkerSupportsCancellation = true;
            refreshTSWorker.DoWork += RefreshTSWorker_DoWork;
            refreshTSWorker.ProgressChanged += ListRow_ProgressChanged;
            refreshTSWorker.RunWorkerCompleted += RefreshTSWorker_RunWorkerCompleted;
        }

        #endregion Background Events

        #region Private Methods

        /// <summary>
        /// Treats 1 as the start of work (busy prompt, refresh link and filter off) and any other
        /// value as the end. In both cases the filter box is left disabled.
        /// </summary>
        private void ListRow_ProgressChanged(object sender,ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 1)
            {
                progressBar.Animate = true;
                progressBar.Prompt = "Loading...";
                refreshHyperlink.IsEnabled = false;
                txtNameFilter.IsEnabled = false;
            }
            else
            {
                progressBar.Prompt = string.Empty;
                txtNameFilter.IsEnabled = false;
                refreshHyperlink.IsEnabled = true;
                progressBar.Animate = false;
            }
        }

        /// <summary>
        /// Worker_DoWork reports 1 before the report call and 100 after it, so this switches to
        /// busy and then back. The 100 case runs before Worker_RunWorkerCompleted, so the controls
        /// are enabled just before the rows are replaced.
        /// </summary>
        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 1)
            {
                progressBar.Animate = true;
                progressBar.Prompt = "Loading...";
                refreshHyperlink.IsEnabled = false;
                txtNameFilter.IsEnabled = false;
            }
            else
            {
                dgExistingTS.IsEnabled = true;
                progressBar.Prompt = string.Empty;
                txtNameFilter.IsEnabled = true;
                refreshHyperlink.IsEnabled = true;
                progressBar.Animate = false;
            }
        }

        /// <summary>
        /// The filter does a case-insensitive substring match. For example, "win" keeps "IXVEVO
        /// Win10 Drivers". Empty filter text keeps every row.
        /// </summary>
        private bool TSFilter(object sender)
        {
            if (string.IsNullOrEmpty(txtNameFilter.Text))
                return true;
            else
                return (sender as TaskSequenceCompliance).Name.IndexOf(txtNameFilter.Text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Refreshing the default view reruns TSFilter over every row. This is skipped while no
        /// rows are loaded, for example before the first load finishes.
        /// </summary>
        private void txtNameFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            if ((ExistingTSList != null) && (ExistingTSList.Count > 0))
                CollectionViewSource.GetDefaultView(dgExistingTS.ItemsSource).Refresh();
        }

        private void imageButtonTSUpdate_Click(object sender, RoutedEventArgs e)
        {
            if ((ExistingTSList != null) && (ExistingTSList.Count > 0))
            {
                // The button's DataContext is the row item it sits in, so tsc is the clicked row.
                TaskSequenceCompliance tsc = (sender as System.Windows.Controls.Button).DataContext as TaskSequenceCompliance;
                int tscIndex = ExistingTSList.IndexOf(tsc);
                // Packed as index, then item. RefreshTSWorker_DoWork returns them in the reverse
                // order (item, then index), which is the order RefreshTSWorker_RunWorkerCompleted
                // reads.
                object[] arg = new object[] { tscIndex, tsc };

                progressBar.Animate = true;
                dgExistingTS.IsEnabled = false;
                // RunWorkerAsync throws InvalidOperationException if a refresh is already running,
                // and the grid is disabled above so a second click cannot start one.
                refreshTSWorker.RunWorkerAsync(arg);
            }
        }

        private void RefreshTSWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Reading e.Result rethrows any exception raised in RefreshTSWorker_DoWork, and it
                // also throws when the run was cancelled, so failures end in the catch block.
                object[] args = (object[])e.Result;
                TaskSequenceCompliance tsc = (TaskSequenceCompliance)args[0];

                if (e.Cancelled)
                {
                    progressBar.Animate = false;
                    progressBar.Prompt = "Aborted refresh action!";
                    dgExistingTS.IsEnabled = true;
                }
                else
                {
                    progressBar.Animate = false;
                    dgExistingTS.IsEnabled = true;
                    int idx = (int)args[1];
                    // Replacing at the same index keeps the row in place. For example, refreshing
                    // item 3 removes item 3 and inserts the new object as item 3.
                    ExistingTSList.RemoveAt(idx);
                    ExistingTSList.Insert(idx, tsc);
                    CollectionViewSource.GetDefaultView(dgExistingTS.ItemsSource).Refresh();
                }
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error(ex.Message);
                progressBar.Animate = false;
                dgExistingTS.IsEnabled = true;
                progressBar.Prompt = "Loading failed!";
                refreshHyperlink.IsEnabled = true;
            }
        }

        private void RefreshTSWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            object[] arg = (object[])e.Argument;
            TaskSequenceCompliance tsc = (TaskSequenceCompliance)arg[1];
            TaskSequenceCompliance newTSC = null;

            if (!worker.CancellationPending)
            {
                // Fetches the task sequence again by its PackageID, and the returned object
                // replaces the old row on completion.
                newTSC = galrirexCompliance.RefreshTaskSequence(tsc.PackageID);
                e.Result = new object[] { newTSC, (int)arg[0] };
            }
            else
                e.Cancel = true;

        }

        private void imageButtonTSDelete_Click(object sender, RoutedEventArgs e)
        {
            if ((ExistingTSList != null) && (ExistingTSList.Count > 0))
            {
                TaskSequenceCompliance tsc = (sender as System.Windows.Controls.Button).DataContext as TaskSequenceCompliance;
                int tscIndex = ExistingTSList.IndexOf(tsc);
                progressBar.Animate = true;
                dgExistingTS.IsEnabled = false;
                // Only the item is passed, because removal later uses ExistingTSList.Remove(tsc)
                // and not an index.
                deleteTSWorker.RunWorkerAsync(tsc);
            }
        }

        private void DeleteTSWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // As in the refresh handler, reading e.Result rethrows errors from
                // DeleteTSWorker_DoWork into the catch block.
                object[] res = (object[])e.Result;
                bool bDeleted = (bool)res[0];
                TaskSequenceCompliance tsc = (TaskSequenceCompliance)res[1];

                if (e.Cancelled)
                {
                    progressBar.Animate = false;
                    progressBar.Prompt = "Aborted Delete Action.";
                    dgExistingTS.IsEnabled = true;
                }
                // The row is removed only when DeleteTaskSequence reported success; otherwise the
                // list is left as it was. The list is enabled again in both cases.
                progressBar.Animate = false;
                dgExistingTS.IsEnabled = true;
                if (bDeleted)
                {
                    ExistingTSList.Remove(tsc);
                }
                CollectionViewSource.GetDefaultView(dgExistingTS.ItemsSource).Refresh();
            }
            catch (Exception ex)
            {
                // Logs only the message and shows a general failure prompt. The grid and refresh
                // link are enabled again so the action can be retried.
                LogService.GetInstance().Error(ex.Message);
                progressBar.Animate = false;
                dgExistingTS.IsEnabled = true;
                progressBar.Prompt = "Loading failed!";
                refreshHyperlink.IsEnabled = true;
            }
        }

        private void DeleteTSWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            TaskSequenceCompliance tsc = (TaskSequenceCompliance)e.Argument;

            if (!worker.CancellationPending)
            {
                // The result is packed as [success flag, item], the order
                // DeleteTSWorker_RunWorkerCompleted reads.
                bool bDeleted = galrirexCompliance.DeleteTaskSequence(tsc.PackageID);
                e.Result = new object[] { bDeleted, tsc };
            }
            else
                e.Cancel = true;
        }

        private void imageButtonTSEdit_Click(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// Starts the full load whenever the grid raises Loaded, which WPF can raise more than
        /// once, for example when the control is added to the visual tree again.
        /// </summary>
        private void dgExistingTS_Loaded(object sender, RoutedEventArgs e)
        {
            worker.RunWorkerAsync();
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // The first entry holds the deployed task sequences from Worker_DoWork, and it is
                // copied into a new observable collection.
                object[] arg = (object[])e.Result;
                List<TaskSequenceCompliance> TSCList = (List<TaskSequenceCompliance>)arg[0];
                ExistingTSList = new ObservableCollection<TaskSequenceCompliance>(TSCList);

                if (e.Cancelled)
                {
                    progressBar.Animate = false;
                    dgExistingTS.IsEnabled = true;
                    progressBar.Prompt = "Loading aborted!";
                    refreshHyperlink.IsEnabled = true;
                }
                else
                {
                    dgExistingTS.IsEnabled = true;
                    // With no rows, the filter is not attached, and txtNameFilter_TextChanged also
                    // does nothing then.
                    if (ExistingTSList.Count > 0)
                    {
                        progressBar.Animate = false;
                        progressBar.Prompt = string.Empty;
                        refreshHyperlink.IsEnabled = true;
                        // The view is fetched again because the list was just replaced. Setting
                        // Filter afterwards makes the view run TSFilter over the rows by itself.
                        view = (CollectionView)CollectionViewSource.GetDefaultView(dgExistingTS.ItemsSource);
                        view.Refresh();
                        view.Filter = TSFilter;
                    }
                }
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error(ex.Message);
                progressBar.Animate = false;
                dgExistingTS.IsEnabled = true;
                progressBar.Prompt = "Loading failed!";
                refreshHyperlink.IsEnabled = true;
            }
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {

            if (!worker.CancellationPending)
            {
                // Progress values 1 and 100 bracket the report call, so Worker_ProgressChanged
                // shows the busy state only while it runs.
                worker.ReportProgress(1);
                galrirexCompliance.GetAllTaskSequencesReport();
                worker.ReportProgress(100);
            }
            else
            {
                e.Cancel = true;
                return;
            }
            // The three lists are read from the report object after the call.
            // Worker_RunWorkerCompleted indexes them in this order: deployed, percent, present
            // time.
            object[] result = new object[] { galrirexCompliance.DeployedTaskSequenceList,
                                             galrirexCompliance.CompliancePercentList,
                                             galrirexCompliance.PresentTimeList};
            e.Result = result;
        }

        /// <summary>
        /// Reloads every row. The grid is disabled here and enabled again by Worker_ProgressChanged
        /// and Worker_RunWorkerCompleted.
        /// </summary>
        private void Edit_Refresh(object sender,RoutedEventArgs e)
        {
            progressBar.Animate = true;
            dgExistingTS.IsEnabled = false;
            worker.RunWorkerAsync();
        }
        #endregion Private Methods
    }
}
