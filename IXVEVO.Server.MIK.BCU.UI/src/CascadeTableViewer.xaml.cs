/*
 * Window hosting a CascadeTable; assigning CascadeSetting hands the definition straight to the
 * table, which builds its grid at once.
 */
using System.Windows;
using com.hp.dfm.biosalias;

namespace IXVEVO.Server.MIK.BCU.UI
{
    /// <summary>
    /// Interaction logic for CascadeTableViewer.xaml
    /// </summary>
    public partial class CascadeTableViewer : Window
    {
        #region PROPERTIES

        /// <summary>
        /// Write-only pass-through to the embedded table's CascadeSource.
        /// </summary>
        public AliasSetting.SettingDefinition CascadeSetting
        {
            set
            {
                cascadeTable.CascadeSource = value;
            }
        }
        #endregion

        #region CONSTRUCTORS

        public CascadeTableViewer()
        {
            InitializeComponent();
        }
        #endregion

        #region PRIVATE METHODS
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }
        #endregion
    }
}
