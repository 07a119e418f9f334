/*
 * Shows a check box per column. The caller sets RecommendationColumnSelections, shows the window,
 * then reads Ok and the list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX
{
    /// <summary>
    /// The Edit Columns window's content: a check box per column; Ok tells whether OK closed it.
    /// </summary>
    public partial class SelectRecommendationColums : UserControl
    {
        public SelectRecommendationColums()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Ok stays false if the window is closed by Cancel or any other way.
        /// </summary>
        public bool Ok { get; private set; }

        public List<RecommendationColumnSelection> RecommendationColumnSelections
        {
            // The cast fails if ItemsSource was set to anything but a List.
            get { return (List<RecommendationColumnSelection>)columnList.ItemsSource; }
            set { columnList.ItemsSource = value; }
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            Ok = true;
            // Ok is set before closing, so a Closed handler already sees true.
            Window.GetWindow(this)?.Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
        }
    }
}
