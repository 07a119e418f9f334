/*
 * Shows the task sequence create and select dialogs as modal, non-resizable windows centred on
 * screen, and hands back what the user picked. Each method wraps its dialog in a new window stored
 * in the shared static tsDialogWindow. It subscribes to the dialog's ClosePolicy event so the
 * dialog can close that window, then blocks in ShowDialog. The result property is read only after
 * the window has closed.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.ConfigurationManagement.ManagementProvider;
using IXVEVO.Server.MIK.SDKCore.HelperUI;
using static IXVEVO.Server.MIK.SDKCore.HelperUI.TSCreateDialog;
using static IXVEVO.Server.MIK.SDKCore.HelperUI.TSSelectionDialog;
namespace IXVEVO.Server.MIK.UI
{
    public class TaskSequenceHelper
    {
        /// <summary>
        /// Holds the most recently opened window; each call replaces it, and both close handlers
        /// close whichever window it currently holds.
        /// </summary>
        protected static System.Windows.Window tsDialogWindow;



        public static string CreateTaskSequenceWindow(ConnectionManagerBase connection, bool isEditPolicy)
        {
            TSCreateDialog TsDlg = new TSCreateDialog(connection);
            tsDialogWindow = new System.Windows.Window
            {

                Title = "Task Sequece",
                Content = TsDlg,
                SnapsToDevicePixels = true,
                MinWidth = 300,
                MinHeight = 300,
                MaxHeight = 350,
                MaxWidth = 350,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
            };
            tsDialogWindow.VerticalAlignment = VerticalAlignment.Center;
            tsDialogWindow.HorizontalAlignment = HorizontalAlignment.Center;
            tsDialogWindow.ShowInTaskbar = false;
            // Lets the dialog's ClosePolicy event close the host window.
            TsDlg.ClosePolicy += ClosePolicyByTemplateDlg;
            tsDialogWindow.ShowDialog();
            // ShowDialog blocks until the window closes, so the name read here reflects the
            // dialog's final state.
            return TsDlg.TaskSequenceName;
        }

        public static IResultObject SelectTaskSequenceWindow(ConnectionManagerBase connection)
        {
            TSSelectionDialog tsSelection = new TSSelectionDialog(connection);
            tsDialogWindow = new System.Windows.Window
            {

                Title = "Select Task Sequece",
                Content = tsSelection,
                SnapsToDevicePixels = true,
                MinWidth = 300,
                MinHeight = 300,
                MaxHeight = 350,
                MaxWidth = 350,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen
            };
            tsDialogWindow.VerticalAlignment = VerticalAlignment.Center;
            tsDialogWindow.HorizontalAlignment = HorizontalAlignment.Center;
            tsDialogWindow.ShowInTaskbar = false;
            tsSelection.ClosePolicy += ClosePolicyOfSelectDlg;
            tsDialogWindow.ShowDialog();
            // Read once the window has closed, giving whatever package the dialog holds at that
            // point.
            return tsSelection.selectedTSPackage;
        }

        static void ClosePolicyByTemplateDlg()
        {
            tsDialogWindow.Close();
        }

       static void ClosePolicyOfSelectDlg()
        {
            tsDialogWindow.Close();
        }
    }
}
