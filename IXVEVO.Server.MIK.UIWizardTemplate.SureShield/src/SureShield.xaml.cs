using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IXVEVO.Server.MIK.UIWizardTemplate.SureShield
{
    /// <summary>
    /// The Sure Sense page. Each setting is "enable" or "disable" as its check box shows. The two
    /// list boxes show the files, folders and processes to add to and to remove from the
    /// exclusions; an entry with a folder part is a path, a bare name (e.g. "b.exe") a process.
    /// Delete removes the selected entry.
    /// </summary>
    public partial class SureShield : UserControl
    {
        public SureShield()
        {
            InitializeComponent();
        }

        public string Protection { get { return Get(chkProtection); } set { Set(chkProtection, value); } }
        public string EnhancedThreatProtection { get { return Get(chkEnhancedThreatProtection); } set { Set(chkEnhancedThreatProtection, value); } }
        public string FileReputatioCloud { get { return Get(chkFileReputationCloud); } set { Set(chkFileReputationCloud, value); } }
        public string DebugLogs { get { return Get(chkDebugLogs); } set { Set(chkDebugLogs, value); } }
        public string AutomaticUpdates { get { return Get(chkAutomaticUpdates); } set { Set(chkAutomaticUpdates, value); } }
        public string Notification { get { return Get(chkNotification); } set { Set(chkNotification, value); } }
        public string CustomerExperienceImprovement { get { return Get(chkCustomerExperienceImprovement); } set { Set(chkCustomerExperienceImprovement, value); } }

        public List<string> WhiteListFiles { get; set; } = new List<string>();
        public List<string> RemoveWhiteListFiles { get; set; } = new List<string>();

        public List<string> AddPathExclusion => WhiteListFiles.Where(IsPath).ToList();
        public List<string> AddProcessExclusion => WhiteListFiles.Where(entry => !IsPath(entry)).ToList();
        public List<string> RemovePathExclusion => RemoveWhiteListFiles.Where(IsPath).ToList();
        public List<string> RemoveProcessExclusion => RemoveWhiteListFiles.Where(entry => !IsPath(entry)).ToList();

        /// <summary>
        /// One entry per line, for the summary page.
        /// </summary>
        public string AddedWhiteListFilesSummary => string.Join(Environment.NewLine, WhiteListFiles);
        public string RemoveWhiteListFilesSummary => string.Join(Environment.NewLine, RemoveWhiteListFiles);

        private static bool IsPath(string entry)
        {
            return entry.IndexOfAny(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }) >= 0;
        }

        private static string Get(CheckBox checkBox)
        {
            return checkBox.IsChecked == true ? "enable" : "disable";
        }

        private static void Set(CheckBox checkBox, string value)
        {
            checkBox.IsChecked = value == "enable";
        }

        private void AddWhiteFile_Click(object sender, RoutedEventArgs e)
        {
            AddEntry(tbWhiteFile, WhiteListFiles, lbWhiteFiles);
        }

        private void AddRemoveWhiteFile_Click(object sender, RoutedEventArgs e)
        {
            AddEntry(tbRemoveWhiteFile, RemoveWhiteListFiles, lbRemoveWhiteFiles);
        }

        /// <summary>
        /// Adds the typed entry unless it is empty, holds characters no path may hold, or is
        /// already listed; the text box is cleared only after a successful add.
        /// </summary>
        private void AddEntry(TextBox textBox, List<string> list, ListBox listBox)
        {
            string entry = textBox.Text.Trim();
            string error = entry.Length == 0 ? Properties.Resources.Path_Error_Msg
                : entry.IndexOfAny(Path.GetInvalidPathChars()) >= 0 ? Properties.Resources.Path_Invalid_Char_Error_Msg
                : list.Contains(entry, StringComparer.OrdinalIgnoreCase) ? Properties.Resources.Path_Exist_Error_Msg
                : null;
            if (error != null)
            {
                MessageBox.Show(error, Properties.Resources.Error_Text, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            list.Add(entry);
            listBox.ItemsSource = list;
            listBox.Items.Refresh();
            textBox.Text = string.Empty;
        }

        private void ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            ListBox listBox = (ListBox)sender;
            if (e.Key == Key.Delete && listBox.SelectedItem != null)
            {
                ((List<string>)listBox.ItemsSource).Remove((string)listBox.SelectedItem);
                listBox.Items.Refresh();
            }
        }
    }
}
