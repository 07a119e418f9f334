/*
 * Dialog control for naming a new task sequence. On the create click it rejects a blank name, then
 * looks up SMS_TaskSequencePackage through mikSCCM for a package with the same name. It raises
 * ClosePolicy only when no such package is found. The lookup runs on a worker thread but writes
 * its result into the shared tsPackageObj field, which the click handler reads once the lookup has
 * finished.
 */
using IXVEVO.Server.MIK.SDK;
using Microsoft.ConfigurationManagement.ManagementProvider;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace IXVEVO.Server.MIK.SDKCore.HelperUI
{
    /// <summary>
    /// Interaction logic for TSCreateDialog.xaml
    /// </summary>
    public partial class TSCreateDialog : UserControl
    {
        private MIKCore mikCore;
        private MIKTaskSequence taskSequence = null;
        /// <summary>
        /// Holds the entered name only after it has been accepted. It is reset to empty whenever a
        /// name is rejected, so a host reading it in its ClosePolicy handler gets the accepted
        /// name.
        /// </summary>
        public string TaskSequenceName { get; set; }
        /// <summary>
        /// Written by getTaskSequenceObject: the last package found with the name, or null.
        /// </summary>
        public IResultObject tsPackageObj = null;
        public MIKSCCM mikSCCM = null;
        // match will call this event every time
        public event CloseCreateTSWindowHandler ClosePolicy;
        // declare a delegate method
        public delegate void CloseCreateTSWindowHandler();

        public TSCreateDialog()
        {
            mikCore = MIKCore.GetInstance();
            taskSequence = new MIKTaskSequence(null);
            mikSCCM = mikCore.mikSCCM;
            InitializeComponent();
        }
        public TSCreateDialog(Microsoft.ConfigurationManagement.ManagementProvider.ConnectionManagerBase connection)
        {
            mikCore = MIKCore.GetInstance();
            taskSequence = new MIKTaskSequence(connection);
            mikSCCM = mikCore.mikSCCM;
            InitializeComponent();
        }

        private void buttonCreateTS_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            TaskSequenceName = textBoxTSName.Text;
            if (string.IsNullOrWhiteSpace(TaskSequenceName))
            {
                txtBlockProgress.Visibility = Visibility.Visible;
                txtBlockProgress.Text = "Task Sequence name cannot be blank or whitespace.";
                TaskSequenceName = string.Empty;
                return;
            }
            else
            {
                txtBlockProgress.Visibility = Visibility.Visible;
                // Wait blocks the UI thread until the query ends, so tsPackageObj is set before
                // the check below.
                var fetchObj = Task.Run(() => getTaskSequenceObject(TaskSequenceName));
                fetchObj.Wait();
                if (tsPackageObj != null)
                {
                    txtBlockProgress.Text = string.Format("Task Sequence already present.", textBoxTSName.Text);
                    TaskSequenceName = string.Empty;
                    return;
                }
                else
                {
                    // Reached only for a non-blank name with no existing package.
                    if (ClosePolicy != null) ClosePolicy();
                }
            }
        }

        private void textBoxTSName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clears the previous error as soon as the user edits the name.
            txtBlockProgress.Visibility = Visibility.Collapsed;
            txtBlockProgress.Text = null;
        }

        private void getTaskSequenceObject(string tsName)
        {
            try
            {
                // Backslashes are doubled before quotes are escaped, so the backslash added for a
                // quote is not doubled again. For example, O'Brien becomes O\'Brien.
                string wqlQuery = String.Format("SELECT * FROM SMS_TaskSequencePackage WHERE Name='{0}'", tsName.Replace("\\", "\\\\").Replace("'", "\\'"));
                var resultQuery = mikSCCM.RunQuery(wqlQuery);
                IResultObject rawObj = null;
                // Keeps the last row returned; with no rows, rawObj stays null.
                foreach (IResultObject obj in resultQuery)
                {
                    rawObj = obj;
                }
                resultQuery.Dispose();
                tsPackageObj = rawObj;
                
            }
            catch (Exception)
            {
                // A failed query leaves null, which the click handler treats the same as no
                // existing package.
                tsPackageObj = null;
            }
        }
    }
}
