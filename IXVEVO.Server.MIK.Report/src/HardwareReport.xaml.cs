using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.Report.Properties;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace IXVEVO.Server.MIK.Report
{
    /// <summary>
    /// User control for GUI to build Hardware Inventory Report
    /// </summary>
    public partial class HardwareReport : UserControl
    {
        /// <summary>
        /// DependencyProperty for Device Collection List which binded with HardwareReport.xaml
        /// </summary> 
        public static readonly DependencyProperty CollectionListProperty = DependencyProperty.Register("CollectionList", typeof(ObservableCollection<string>), typeof(HardwareReport));
        
        /// <summary>
        /// Manage Hardware Inventory Report function
        /// </summary>        
        HardwareInventoryReport hinvReport = new HardwareInventoryReport();       

        /// <summary>
        /// Event to signal new collection created
        /// </summary>
        internal event CollectionAdded OnCollectionAdded = delegate { };
        /// <summary>
        /// Delegation for updating collection list 
        /// </summary>
        internal delegate void CollectionAdded();       

        /// <summary>
        /// Event to signal a new report to be saved
        /// </summary>
        event SaveReportEventHandler saveReportEvent = delegate { };

        /// <summary>
        /// Event to signal that the saved reports have to be shown
        /// </summary>
        event ViewSavedReportsHandler viewSavedReportEvent = delegate { };

        /// <summary>
        /// Collection list dependency property which will be used by the CollectionComboBox to get the list of device collection
        /// </summary>
        public ObservableCollection<string> CollectionList
        {
            get { return (ObservableCollection<string>)GetValue(CollectionListProperty); }
            set { SetValue(CollectionListProperty, value); }
        }        

        /// <summary>
        /// Constructor to initialize Hardware Inventory Report user control
        /// </summary>        
        public HardwareReport()
        {                        
            InitializeComponent();

            // The templates must be set before ConditionStatements so the editor has them when
            // rows are created; any helper that fails to parse returns null here.
            reportEditor.PropertyTemplates = new PropertyDataTemplates(HWIDataTemplateHelper.GetClassDataTemplate(),
                                                                        HWIDataTemplateHelper.GetFieldsDataTemplate(),
                                                                        HWIDataTemplateHelper.GetConditionTemplate(),
                                                                        HWIDataTemplateHelper.GetInputValueTemplate());

            reportEditor.PropertyHeaders = new PropertyColumnHeaders(property1: "Class", property2: "Field", property3: "Operator", property4: "Value");
            // Starts the editor with one blank criterion so the user always has a row to fill in.
            reportEditor.ConditionStatements = new List<IReportConditionStatement>() { new HardwareInventoryConditionStatement(ConditionSelectionGroup.None, LogicalOperator.And, "", null, HardwareInventoryCondition.Equal, "", false) };            
        }        

        /// <summary>
        /// Generate report based on criteria built
        /// </summary>
        async private void GenerateReport()
        {
            // Nothing to run without criteria; the tab switch and button re-enable at the end are
            // skipped too.
            if (reportEditor.ConditionStatements == null || reportEditor.ConditionStatements.Count == 0)
            {
                return;
            }

            try
            {                   
                // The selected collection name is passed through as the report's CollectionName.
                string collectionID = cboCollection.SelectedItem as string;
                hinvReport.CollectionName = collectionID;
                hinvReport.CriteriaList = reportEditor.ConditionStatements;        
                if (!hinvReport.IsValid)
                {
                    MessageBox.Show(Properties.Resources.InvalidReportMessage, Properties.Resources.ErrorMessageTitle);
                    return;
                }

                // Disabled while generation runs on a worker thread; re-enabled after the catch so
                // an exception cannot leave it disabled.
                btnBuildNewReport.IsEnabled = false;
                StatusMessageHelper.WriteMessage("Generating report ...");
                // Generate runs off the UI thread; everything after the await runs back on the UI
                // thread, where controls may be touched.
                object result = await Task.Run(() => { return hinvReport.Generate(); });

                // If Generate returns anything other than HardwareInventoryReportResult, output is
                // null and the count check throws into the catch below.
                HardwareInventoryReportResult output = result as HardwareInventoryReportResult;

                StatusMessageHelper.WriteMessage("");
                resultView.Report = hinvReport;
                if (output.DeviceInfoList.Count == 0)
                {                    
                    txtNoResult.Visibility = Visibility.Visible;
                }
                else
                {                    
                    txtNoResult.Visibility = Visibility.Collapsed;
                }               

                StatusMessageHelper.WriteMessage("");               
            }
            catch (Exception e)
            {
                LogService.GetInstance().Error(e);                     
                StatusMessageHelper.WriteMessage("");
                MessageBox.Show(e.Message, Properties.Resources.ErrorMessageTitle);
                btnBuildNewReport.IsEnabled = true;
                return;
            }
            
            // Switches to the Run tab after a successful run; an error returns above and stays
            // on the edit tab.
            tbcReportTab.SelectedIndex = 1;
            btnBuildNewReport.IsEnabled = true;
        }


        /// <summary>
        /// GenerateReport is async void; its exceptions are caught inside it, so the handler does
        /// not await it.
        /// </summary>
        private void btnGenerateReport_Click(object sender, RoutedEventArgs args)
        {
            GenerateReport();
        }

        /// <summary>
        /// Hardware Inventory Report
        /// </summary>
        public IMIKReport Report
        {
            get
            {
                return hinvReport;
            }
            set
            {
                // Only the exact type is accepted; subclasses and other IMIKReport implementations
                // are silently ignored.
                if (value.GetType() == typeof(HardwareInventoryReport))
                {
                    hinvReport = value as HardwareInventoryReport;
                    reportEditor.ConditionStatements = hinvReport.CriteriaList;
                    cboCollection.SelectedItem = hinvReport.CollectionName;
                }
            }
        }

        /// <summary>
        /// Execute the report selected and generate the result
        /// </summary>
        /// <param name="report"></param>
        public void RunReport(IMIKReport report)
        {
            if (report.GetType() == typeof(HardwareInventoryReport))
            {
                // The shared report object is reloaded in place by name rather than replaced with
                // the passed instance.
                hinvReport.Load(report.Name);
                reportEditor.ConditionStatements = hinvReport.CriteriaList;
                cboCollection.SelectedItem = hinvReport.CollectionName;
                GenerateReport();
            }
        }

        /// <summary>
        /// Make a saved report editable
        /// </summary>
        /// <param name="report"></param>
        public void EditReport(IMIKReport report)
        {
            if (report.GetType() == typeof(HardwareInventoryReport))
            {
                hinvReport.Load(report.Name);
                reportEditor.ConditionStatements = hinvReport.CriteriaList;                
                cboCollection.SelectedItem = hinvReport.CollectionName;
                editTab.IsSelected = true;
                txtNoResult.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Event handler to be called when a new report has to be saved.
        /// </summary>
        public event SaveReportEventHandler SaveReport
        { 
            add { saveReportEvent += value; }
            remove { saveReportEvent -= value; }
        }

        /// <summary>
        /// Event handler to be called when the saved reports have to be viewed.
        /// </summary>
        internal event ViewSavedReportsHandler ViewSavedReport
        {
            add { viewSavedReportEvent += value; }
            remove { viewSavedReportEvent -= value; }
        }        

        /// <summary>
        /// Create Device collection using current report result
        /// </summary>        
        private void btnCreateCollection_Click(object sender, RoutedEventArgs e)
        {   
            // Uses the data shown in the result view, so it reflects the last generated report,
            // not the editor's current criteria.
            DeviceInformationList output = resultView.Data;            
            if (output.DeviceInfoList.Count == 0)
                return;
            List<string> deviceIdList = new List<string>();
            foreach (DeviceInformation dv in output.DeviceInfoList)
            {
                deviceIdList.Add(dv.DeviceId);
            }

            string newCollectionName = "";
            // Repeats until the user gives a name that is not an existing collection; an empty
            // name or Cancel ends the whole action.
            do
            {
                newCollectionName = Microsoft.VisualBasic.Interaction.InputBox("Enter device collection name\n\nDevice collection name should not be empty"
                                                                                , "Create Device Collection", ""); // default text for input box                

                if (string.IsNullOrEmpty(newCollectionName))
                {
                    return;
                }                

                //check if the user had specified exisitng collection name
                if (!ReportUtils.IsCollectionPresent(newCollectionName))
                    break;

                MessageBox.Show(Properties.Resources.CollectionAlreadyExists, Properties.Resources.DeviceCollectionCreationFailMessage);
            } while (true);

            if (ReportUtils.CreateCollection(deviceIdList, newCollectionName))
            {                
                // Listeners refresh the collection list only after successful creation.
                OnCollectionAdded?.Invoke();
                MessageBox.Show(Properties.Resources.DeviceCollectionCreatedMessage, Properties.Resources.SuccessMessageTitle);
            }
            else
            {
                MessageBox.Show(Properties.Resources.DeviceCollectionCreationFailMessage, Properties.Resources.ErrorMessageTitle);
            }
        }

        /// <summary>
        /// Event handler for save report button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSaveReport_Click(object sender, RoutedEventArgs e)
        {            
            if (this.Report == null)
            {
                return;
            }

            // The collection is always taken from the combo box. An invalid report is also
            // refreshed from the editor, since the user may have edited criteria without generating.
            string collectionID = cboCollection.SelectedItem as string;
            hinvReport.CollectionName = collectionID;
            if (!this.Report.IsValid)
            {
                hinvReport.CriteriaList = reportEditor.ConditionStatements;
                if (!hinvReport.IsValid)
                {
                    MessageBox.Show(Properties.Resources.InvalidReportMessage, Properties.Resources.ErrorMessageTitle);
                    return;
                }
            }

            string name = this.Report.Name;
            // A report that already has a name is saved under it without prompting; only new
            // reports ask for a name.
            if (string.IsNullOrEmpty(name))
            {
                name = Microsoft.VisualBasic.Interaction.InputBox("Enter report name\n\nReport name should not be empty"
                                                                , "Save Report", ""); // default text for input box                
            }

            if (string.IsNullOrEmpty(name))
            {         
                return;
            }        
            if (this.Report.Save(name))
            {
                MessageBox.Show(Properties.Resources.ReportSaveSuccessMessage, Properties.Resources.SuccessMessageTitle);                
                // Listeners are told the saved name only when Save succeeds.
                this.saveReportEvent(name);                
            }
            else
            {
                MessageBox.Show(Properties.Resources.ReportSaveFailMessage, Properties.Resources.ErrorMessageTitle);
            }
        }
        
        /// <summary>
        /// Event handler for show saved reports button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnViewSavedReports_Click(object sender, RoutedEventArgs e)
        {
            this.viewSavedReportEvent();
        }

        /// <summary>
        /// Event handler for build new report button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBuildNewReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {                
                ResetReport();
                resultView.Report = hinvReport;
                txtNoResult.Visibility = Visibility.Collapsed;
            }
            catch (Exception exc)
            {
                LogService.GetInstance().Error(exc);
            }
        }

        /// <summary>
        /// Reponse to Build New Report
        /// </summary>
        private void ResetReport()
        {
            reportEditor.Reset();
            // The report keeps pointing at the editor's freshly reset list, and ResetName clears
            // the name so the next save prompts for one.
            hinvReport.CriteriaList = reportEditor.ConditionStatements;
            hinvReport.ResetName();
            txtNoResult.Visibility = Visibility.Collapsed;
        }
    }   
}
