/*
 * Hosts a bulletin report editor and a result view, keeping one BulletinReport in step with the
 * condition statements the user edits. Before generating or saving, the editor's statements are
 * copied into the report, which drops any old result. Generation runs on a pool thread, after
 * which the page switches tabs. Saved reports are loaded by name into the same instance, either
 * into the editor only or straight into a new run. Two events pass the save and view-saved actions
 * on to listeners.
 */
using IXVEVO.Server.MIK.Report.Properties;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.UI.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace IXVEVO.Server.MIK.Report
{
    /// <summary>
    /// Interaction logic for BulletinReportPage.xaml
    /// </summary>
    public partial class BulletinReportPage : UserControl
    {
        /// <summary>
        /// The report this page edits, loads into and generates. Other methods change its contents;
        /// only the Report setter replaces the object.
        /// </summary>
        private BulletinReport bulletinReport = new BulletinReport();

        public BulletinReportPage()
        {
            InitializeComponent();

            // Four editor columns, each with its own template and a matching header in the same
            // order.
            reportEditor.PropertyTemplates = new PropertyDataTemplates(BulletinDataTemplateHelper.GetCollectionDataTemplate(),
                BulletinDataTemplateHelper.GetPlatformTemplate(), BulletinDataTemplateHelper.GetConditionTemplate(),
                BulletinDataTemplateHelper.GetTextValueTemplate());
            reportEditor.PropertyHeaders = new PropertyColumnHeaders( "Collection", "Platform", "Operator", "Text");
            // Seeds the editor with one blank statement: no collection, no platform, Contain and
            // empty text. IsValid fails until the user fills in the collection and platform.
            BulletinConditionStatement statement = new BulletinConditionStatement(ConditionSelectionGroup.None,
                LogicalOperator.And, "", null, BulletinCondition.Contain, "", false);
            reportEditor.ConditionStatements = new List<IReportConditionStatement>() { statement };
        }

        #region properties

        public IMIKReport Report
        {
            get
            {
                return this.bulletinReport;
            }
            // Only an exact BulletinReport is accepted, because GetType equality excludes
            // subclasses. Any other report is ignored and the editor keeps its statements.
            set
            {
                if (value.GetType() == typeof(BulletinReport))
                {
                    this.bulletinReport = value as BulletinReport;
                    reportEditor.ConditionStatements = this.bulletinReport.CriteriaList;
                }
            }
        }
        #endregion

        #region events
        /// <summary>
        /// Raised with the report name after a successful save.
        /// </summary>
        private event SaveReportEventHandler saveReportEvent;
        public event SaveReportEventHandler SaveReport
        {
            add
            {
                this.saveReportEvent += value;
            }
            remove
            {
                this.saveReportEvent -= value;
            }
        }
        /// <summary>
        /// Raised, with no arguments, when the view-saved-reports button is clicked.
        /// </summary>
        private event ViewSavedReportsHandler viewSavedReportEvent;
        internal event ViewSavedReportsHandler ViewSavedReport
        {
            add
            {
                this.viewSavedReportEvent += value;
            }
            remove
            {
                this.viewSavedReportEvent -= value;
            }
        }
        #endregion


        #region private methods
        /// <summary>
        /// This is async void, so exceptions must be caught here; the catch shows the message and
        /// re-enables the build button. The empty-editor check matters because Generate returns
        /// null when there are no statements, and the cast result below is then dereferenced.
        /// </summary>
        private async void GenerateReport()
        {
            LogService.GetInstance().Info("Retrieving bulletins");
            if (reportEditor.ConditionStatements == null || reportEditor.ConditionStatements.Count == 0)
            {
                return;
            }

            try
            {
                this.bulletinReport.CriteriaList = this.reportEditor.ConditionStatements;

                if (!this.bulletinReport.IsValid)
                {
                    System.Windows.MessageBox.Show(Properties.Resources.InvalidReportMessage, Properties.Resources.ErrorMessageTitle);
                    return;
                }

                btnBuildNewReport.IsEnabled = false;
                StatusMessageHelper.WriteMessage("Generating report ...");

                LogService.GetInstance().Info("Starting bulletin retrieval");
                // Generate blocks while it fetches bulletins, so it runs on a pool thread and the
                // UI stays responsive until the await resumes here.
                var result = (BulletinReportResult)await System.Threading.Tasks.Task.Run(() => this.bulletinReport.Generate());
                StatusMessageHelper.WriteMessage("");

                resultView.Report = this.bulletinReport;
                // An empty result shows the no-result text; any other result hides it.
                if (result.Data.Count == 0)
                {
                    txtNoResult.Visibility = Visibility.Visible;
                }
                else
                {
                    txtNoResult.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error(ex);
                StatusMessageHelper.WriteMessage("");
                System.Windows.MessageBox.Show(ex.Message, Properties.Resources.ErrorMessageTitle);
                btnBuildNewReport.IsEnabled = true;
                return;
            }
            StatusMessageHelper.WriteMessage("");
            tbcReportTab.SelectedIndex = 1;
            btnBuildNewReport.IsEnabled = true;

        }

        /// <summary>
        /// Loads the saved report by name into the existing instance, shows its statements and
        /// generates. GenerateReport copies the editor statements back into the report first.
        /// </summary>
        public void RunReport(IMIKReport report)
        {
            if (report.GetType() == typeof(BulletinReport))
            {
                this.bulletinReport.Load(report.Name);
                this.bulletinReport.CollectionName = "";
                this.reportEditor.ConditionStatements = this.bulletinReport.CriteriaList;
                GenerateReport();
            }
        }

        /// <summary>
        /// Same loading as RunReport, but it only opens the edit tab and hides the no-result text,
        /// without generating.
        /// </summary>
        public void EditReport(IMIKReport report)
        {
            if (report.GetType() == typeof(BulletinReport))
            {
                this.bulletinReport.Load(report.Name);
                this.bulletinReport.CollectionName = "";
                this.reportEditor.ConditionStatements = this.bulletinReport.CriteriaList;
                editTab.IsSelected = true;
                this.txtNoResult.Visibility = Visibility.Hidden;
            }
        }
        #endregion

        #region event handlers 

        private void btnGenerateReport_Click(object sender, RoutedEventArgs args)
        {
            GenerateReport();
        }

        private void btnCreateCollection_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Copies the editor statements in and validates them. If invalid, the inner block clears
        /// the collection name, copies again and stops with an error if the report is still
        /// invalid. An unnamed report prompts for a name, and an empty or cancelled prompt ends the
        /// save.
        /// </summary>
        private void btnSaveReport_Click(object sender, RoutedEventArgs e)
        {
            if (this.Report == null)
            {
                return;
            }
            this.bulletinReport.CriteriaList = this.reportEditor.ConditionStatements;
            if (!this.Report.IsValid)
            {
                this.bulletinReport.CollectionName = "";
                this.bulletinReport.CriteriaList = this.reportEditor.ConditionStatements;
                if (!bulletinReport.IsValid)
                {
                    System.Windows.MessageBox.Show(Properties.Resources.InvalidReportMessage, Properties.Resources.ErrorMessageTitle);
                    return;
                }
            }

            string reportName = this.Report.Name;
            if (string.IsNullOrEmpty(reportName))
            {
                reportName = Microsoft.VisualBasic.Interaction.InputBox("Enter report name\n\nReport name should not be empty", "Save Report", "");
            }

            if(string.IsNullOrEmpty(reportName))
            {
                return;
            }

            if (this.bulletinReport.Save(reportName))
            {
                System.Windows.MessageBox.Show(Properties.Resources.ReportSaveSuccessMessage, Properties.Resources.SuccessMessageTitle);
                if (this.saveReportEvent != null)
                {
                    this.saveReportEvent(reportName);
                }
            }
            else
            {
                System.Windows.MessageBox.Show(Properties.Resources.ReportSaveFailMessage, Properties.Resources.ErrorMessageTitle);
            }
        }

        private void btnViewSavedReports_Click(object sender, RoutedEventArgs e)
        {
            if (this.viewSavedReportEvent != null)
            {
                this.viewSavedReportEvent();
            }
        }

        /// <summary>
        /// Resetting also discards the previous result, so the result view is given a report with
        /// no data.
        /// </summary>
        private void btnBuildNewReport_Click(object sender, RoutedEventArgs e)
        {
            ResetReport();
            resultView.Report =bulletinReport;
            this.txtNoResult.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Copying the reset editor statements into the report clears its old result, and ResetName
        /// clears the stored name.
        /// </summary>
        private void ResetReport()
        {
            reportEditor.Reset();
            this.bulletinReport.CriteriaList = reportEditor.ConditionStatements;
            this.bulletinReport.ResetName();
            this.txtNoResult.Visibility = Visibility.Hidden;
        }

    }
    
}
