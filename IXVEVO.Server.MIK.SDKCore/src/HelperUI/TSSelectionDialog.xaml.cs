/*
 * Picker that lists the task sequence packages whose Description or Category equals the GALRIREX
 * text. When the list view loads, it runs the WQL query on a worker thread and waits for it. It
 * then shows the package names in the same order as tsList, so a list index also indexes tsList.
 * Select stores the chosen result object in selectedTSPackage and raises ClosePolicy.
 */
using IXVEVO.Server.MIK.SDK;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace IXVEVO.Server.MIK.SDKCore.HelperUI
{
    /// <summary>
    /// Interaction logic for TSSelectionDialog.xaml
    /// </summary>
    public partial class TSSelectionDialog : UserControl
    {  
        private MIKCore mikCoreObj;
        private ConnectionManagerBase connection;
        private MIKSCCM mikSCCM;
        /// <summary>
        /// The query matches this text against both the Description and the Category columns.
        /// </summary>
        private const string GALRIREX = "IXVEVO Image Assistant";

        private MIKTaskSequence mikTaskSequence = null;
        /// <summary>
        /// Filled by the query, in the same order as the names shown, so the selected index maps
        /// straight into it.
        /// </summary>
        private List<IResultObject> tsList = null;
        private List<string> tsNameList;

        /// <summary>
        /// Set only when Select is pressed with a row chosen. The host reads it after ClosePolicy
        /// fires.
        /// </summary>
        public IResultObject selectedTSPackage = null;

        // match will call this event every time
        public event CloseSelectTSWindowHandler ClosePolicy;
        // declare a delegate method
        public delegate void CloseSelectTSWindowHandler();

        public TSSelectionDialog()
        {
            InitializeComponent();
            mikCoreObj = MIKCore.GetInstance();
            mikSCCM = mikCoreObj.mikSCCM;
            connection = mikCoreObj.mikSCCM.GetConnectionObject();
        }
        public TSSelectionDialog(ConnectionManagerBase connection)
        {
            InitializeComponent();
            mikCoreObj = MIKCore.GetInstance();
            mikSCCM = mikCoreObj.mikSCCM;
            connection = mikCoreObj.mikSCCM.GetConnectionObject();
            mikTaskSequence = new MIKTaskSequence(connection);
        }

        private void RetrieveTaskSequence(ConnectionManagerBase connection)
        {
            tsList = new List<IResultObject>();
            // The out argument replaces the list made on the line above; the return value is not
            // used.
            getGALRIREXTaskSequencePackages(out tsList);
        }

        private void buttonSelect_Click(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, so the click then does nothing.
            if (listViewSelectTS.SelectedIndex >= 0)
            {
                selectedTSPackage = tsList.ElementAt(listViewSelectTS.SelectedIndex);
                if (ClosePolicy != null) ClosePolicy();
            }
        }

        private void listViewSelectTS_Loaded(object sender, RoutedEventArgs e)
        {
            // Wait blocks the UI thread until the query has filled tsList.
            var fetchTSList = Task.Run(() => RetrieveTaskSequence(connection));
            fetchTSList.Wait();
            // No matching packages leaves the list empty and Select disabled.
            if(tsList.Count == 0)
            {
                buttonSelect.IsEnabled = false;
            }
            else
            {
                tsNameList = new List<string>();
                foreach (IResultObject tsPackage in tsList)
                {
                    // The names are added in tsList order to keep the index mapping used by
                    // buttonSelect_Click.
                    tsNameList.Add(tsPackage["Name"].StringValue);
                }
                listViewSelectTS.ItemsSource = tsNameList;
                buttonSelect.IsEnabled = true;
            }
        }

        private List<IResultObject> getGALRIREXTaskSequencePackages(out List<IResultObject> listTS)
        {
            listTS = new List<IResultObject>();
            // The constant is inserted directly; the same {0} fills both conditions.
            string wqlQuery = String.Format("SELECT * FROM SMS_TaskSequencePackage WHERE Description='{0}' OR Category='{0}'", GALRIREX);
            var resultQuery = mikSCCM.RunQuery(wqlQuery);
            foreach (IResultObject obj in resultQuery)
            {
                listTS.Add(obj);
            }
            return listTS;
        }

    }
}
