/*
 * Hosts a wizard page where the user turns an authentication mode on or off, picks one of three
 * key export types, and creates a key saved as a QR image. The key image goes either to a local
 * folder or, after upload, to a OneDrive location tied to a chosen group.
 * PopulateUIFromPluginDictionary loads two plugin dictionaries into the controls and snapshots
 * them into TempBEAMKeysPair; PopulatePluginDictionaryFromUI writes the controls back into those
 * same dictionaries. Creating a key runs ValidateInputControls, then SaveTolocalDrive or
 * SaveToOneDriveAsync, both of which set the shared _modulus stored later as "LocalAccessKey". The
 * OneDrive and revocation paths read the group picked from the list that GetAzureGroup fills.
 */
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.SDKCore.Helper.Azure;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Threading.Tasks;
using System.Text;
using IXVEVO.Server.MIK.SDKCore.Helper;
using System.Text.RegularExpressions;

namespace IXVEVO.Server.MIK.UIWizardTemplate.BiosPasswordPlugin
{
    /// <summary>
    /// Interaction logic for EnhancedBIOSAuthMode.xaml
    /// </summary>
    public partial class EnhancedBIOSAuthMode : UserControl, ITabbedPluginPage, ITabPageNavigationNotifier
    {
        /// <summary>
        /// Created by GetAzureGroup on its first run, or after a failed initialization, and reused
        /// for later refreshes and for the upload in SaveToOneDriveAsync; it stays null until then.
        /// </summary>
        private ActiveDirectory activeDirectory = null;
        /// <summary>
        /// Export type the last successful key was created for. It is INVALID_TYPE before any
        /// attempt and after a failure; since GetExportType never returns INVALID_TYPE,
        /// ApplyKeyGenStatus then hides the status for every radio selection.
        /// </summary>
        private EXPORT_TYPE keyGeneratedType = EXPORT_TYPE.INVALID_TYPE;
        /// <summary>
        /// Outcome of the last key creation, set by SetCreateKeyStatus; ApplyKeyGenStatus uses it
        /// to decide whether the backup label appears with the status.
        /// </summary>
        private bool isKeyGenSuccess = false;
        /// <summary>
        /// True once the ActiveDirectory instance was created and its tokens initialized. Only a
        /// throw from creation or InitTokens resets it, so the next click builds a fresh instance.
        /// </summary>
        private bool isReferesh = false;
        /// <summary>
        /// Group entries bound to cmbGroupName; the code reads their "Name", "Mail" and "ID"
        /// entries.
        /// </summary>
        private List<Dictionary<string, string>> groupPair = null;
        /// <summary>
        /// Base64 modulus of the last generated key, or the value loaded from the p21 dictionary.
        /// On the OneDrive path it also carries the appended enrollment data.
        /// </summary>
        private string _modulus = string.Empty;
        private Dictionary<string, dynamic> p21PluginDict = new Dictionary<string, dynamic>();
        private Dictionary<string, dynamic> biosPwdPluginDict = new Dictionary<string, dynamic>();
        /// <summary>
        /// Merged into biosPwdPluginDict when that dictionary has no "DoEnableBEAM" entry, so
        /// PopulateUI finds all four keys it reads: disabled, export type "0", and empty name and
        /// path.
        /// </summary>
        private Dictionary<string, string> defaultDictionary = new Dictionary<string, string>()
        {
            { "DoEnableBEAM", "Disable" },
            { "ExportType", "0" },
            { "KeyName", "" },
            { "ExportPath", "" }
        };
        /// <summary>
        /// Longest local export folder accepted; ValidateDirectoryPath rejects longer text before
        /// touching the disk.
        /// </summary>
        const ushort MAX_DIR_PATH = 200;
        const ushort MAX_FULLFILE_PATH = 255;
        /// <summary>
        /// Longest key name accepted by ValidateKeyName.
        /// </summary>
        const ushort MAX_KEY_NAME = 40;
        private static ILogger log = null;

        public string SelectedExportType { get; set; }
        /// <summary>
        /// Backed directly by the path text box, so the browse dialog, the saved settings and
        /// SaveTolocalDrive all see the same text.
        /// </summary>
        public string ExportKeyPath
        {
            get { return txtBoxExportPath.Text; }
            set { txtBoxExportPath.Text = value; }
        }

        public bool IsBeamEnabled
        {
            get { return chkEnableAuthMode.IsChecked.Value; }
        }

        /// <summary>
        /// Snapshot of the key settings as BCUData values, rebuilt by FillTempBEAMKeysPair after a
        /// successful creation and after loading. It stays null until one of those runs, and
        /// RetainBEAMSettings and IsBeamKeysChanged then do nothing.
        /// </summary>
        public Dictionary<string, dynamic> TempBEAMKeysPair { get; set; }

        /// <summary>
        /// Write-only. False shows the warning, unchecks the checkbox and disables it. True hides
        /// the warning and enables the checkbox but leaves its checked state as it was.
        /// </summary>
        public bool IsSecurityProvisioned
        {
            set
            {
                if (value)
                    txtBeamWarning.Visibility = Visibility.Collapsed;
                else
                {
                    txtBeamWarning.Visibility = Visibility.Visible;
                    chkEnableAuthMode.IsChecked = value;
                }
                chkEnableAuthMode.IsEnabled = value;
            }
        }

        /// <summary>
        /// KeyPass modulus value
        /// </summary>
        public string Modulus
        {
            get { return _modulus; }
            set { _modulus = value; }
        }

        public EnhancedBIOSAuthMode(MIKCore mikCore, bool isCreateFlow)
        {

            InitializeComponent();
            // Stores the shared logger in a static field, so every instance writes through the
            // same logger; each new instance reassigns it.
            log = LogService.GetInstance();
        }

        #region UIEvents

        /// <summary>
        /// Export type Create Export
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radioBtnCreateExport_Checked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
           
            try
            {
                // Order matters: errors are cleared and the visible controls switched first, so
                // ApplyKeyGenStatus compares against the radio button that was just checked.
                ClearInvalidFlags();
                OnCreateExportChecked();
                ApplyKeyGenStatus();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Export type Create Export and Reovc
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radioBtnCreateExportRevoc_Checked(object sender, RoutedEventArgs e)
        {
            // Same sequence as the other export type handlers, for the revocation type.
            ClearInvalidFlags();
            OnCreateExportRevocChecked();
            ApplyKeyGenStatus();
        }
        /// <summary>
        /// Export type Create and upload on One Drive
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radioBtnCreateOneDrive_Checked(object sender, RoutedEventArgs e)
        {
            ClearInvalidFlags();
            OnCreateOneDriveChecked();
            ApplyKeyGenStatus();
        }

        /// <summary>
        /// Shows the key creation status only when it belongs to the selected export type.
        /// </summary>
        private void ApplyKeyGenStatus()
        {
            // Example: a key made with CREATE_EXPORT, then switching to the OneDrive type hides
            // both labels; switching back shows them again, because keyGeneratedType still holds
            // CREATE_EXPORT.
            bool isSameType = keyGeneratedType == GetExportType();
            if (isSameType)
            {
                labSuccess.Visibility = Visibility.Visible;
                if (isKeyGenSuccess)
                    labBackup.Visibility = Visibility.Visible;
                else
                    labBackup.Visibility = Visibility.Collapsed;
            }
            else
            {
                labSuccess.Visibility = Visibility.Collapsed;
                labBackup.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// buttonBrowse_Click method will create open file dialog for the user to enter the destination folder or drive for storing BEAM keys.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonBrowse_Click(object sender, RoutedEventArgs e)
        {
            // A WinForms folder dialog used from WPF. The path text is replaced only on OK, so
            // Cancel keeps the current value.
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                ExportKeyPath = dialog.SelectedPath;
            }
        }

        private async void btnAzureLogin_Click(object sender, RoutedEventArgs e)
        {
            // Awaiting here returns to the UI thread's context, so GetAzureGroup can update the
            // combo box and labels after its network calls.
            await GetAzureGroup();
        }
        
        /// <summary>
        /// Retrieve the Azure AD groups
        /// </summary>
        private async Task GetAzureGroup()
        {
            bool isGroupRetrieveSuccess = true;
            // A new empty list is created on every call, so a failed fetch binds an empty list
            // instead of keeping the groups from an earlier fetch.
            groupPair = new List<Dictionary<string, string>>();

            try
            {
                // The first call, or the first call after a failed initialization, creates the
                // instance and tokens; later calls reuse them and only refetch groups.
                if (isReferesh == false)
                {
                    activeDirectory = ActiveDirectory.CreateInstance();
                    await activeDirectory.InitTokens();
                    isReferesh = true;
                }
                //if member groups can't be fetched, fetch org groups
                try
                {
                    // Member-of groups are tried first. Any exception falls back to the
                    // organization groups, and the fetch counts as failed only when both throw;
                    // those inner failures leave isReferesh set.
                    groupPair = await activeDirectory.GetADGroupsMemberOfAsync();
                }
                catch (Exception)
                {
                    try
                    {
                        groupPair = await activeDirectory.GetOrgADGroupsAsync();
                    }
                    catch (Exception exc)
                    {
                        isGroupRetrieveSuccess = false;
                        log.Error("Exception occurred", exc);
                    }
                }
            }
            catch (Exception ex)
            {
                isReferesh = false;
                isGroupRetrieveSuccess = false;
                log.Error("InitTokens failed. {0}", ex.Message);
            }

            //Making the Group members as drop down visible
            cmbGroupName.ItemsSource = groupPair;
            // The indexer path shows each dictionary's "Name" entry as the item text.
            cmbGroupName.DisplayMemberPath = "[Name]";

            if (groupPair != null && isGroupRetrieveSuccess == true)
            {
                cmbGroupName.SelectedIndex = 0;
                // Stamped with the local time at which the groups were fetched.
                lblLastCashedDate.Text = Properties.Resources.lastCachedDate + " " + DateTime.Now.ToString();
                btnAzureLogin.Content = Properties.Resources.RefreshADGroup;

            }
            else
            {
                //UI
                ShowADRetriveFailureStatus();
            }
        }

        private void ShowADRetriveFailureStatus()
        {
            // Reports the failure in a modal message box; the method ends the same way whichever
            // button is pressed.
            MessageBoxResult result = MessageBox.Show(Properties.Resources.beam_network_error,
                                            Properties.Resources.BAMstartPage,
                                            MessageBoxButton.OKCancel,
                                            MessageBoxImage.Exclamation);
        }


        /// <summary>
        /// CreateKey click event validates the control and calls Create Key method internally.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private async void btnCreateKey_Click(object sender, RoutedEventArgs e)
        {
            bool success = true;
            string msg = "";

            //If a validation failed, stop here.
            if (!ValidateInputControls())
            {
                // A failed validation only hides the labels; keyGeneratedType and isKeyGenSuccess
                // keep their earlier values, so a later radio switch can show the earlier status
                // again.
                labSuccess.Visibility = Visibility.Collapsed;
                labBackup.Visibility = Visibility.Collapsed;
                return;
            }

            //Proceed to key creation.
            var keyConfig = new LocalAccessKeyConfig();
            try
            {
                keyConfig.KeyName = txtBoxKeyName.Text;

                // Only an empty passphrase sets KeyAlgo; otherwise the config keeps whatever
                // default LocalAccessKeyConfig has.
                if (string.IsNullOrEmpty(txtBoxPassphrase.Text))
                    keyConfig.KeyAlgo = "00";

                if (radioBtnCreateExport.IsChecked == true)
                {
                    keyConfig.Type = "001";
                    SaveTolocalDrive(keyConfig);
                }
                else if (radioBtnCreateExportRevoc.IsChecked == true)
                {
                    // Code to fetch the Azure AD Id for revocation
                    var selectedItem = cmbGroupName.SelectedItem as Dictionary<string, string>;
                    // With no group selected or no "Mail" entry, AADRevocation is left unset and
                    // the key is still saved locally.
                    if (selectedItem != null)
                    {
                        string mailID = "";
                        if (selectedItem.TryGetValue("Mail", out mailID))
                            keyConfig.AADRevocation = mailID;
                    }
                    SaveTolocalDrive(keyConfig);
                }
                else if (radioBtnCreateOneDrive.IsChecked == true)
                {
                    keyConfig.Type = "003";
                    // Awaited inside the try, so upload failures and missing-group errors land in
                    // the catch blocks below.
                    await SaveToOneDriveAsync(keyConfig);
                }
                // Reached only when saving did not throw. The snapshot then becomes the baseline
                // that IsBeamKeysChanged compares against.
                msg = Properties.Resources.keyCreated;
                FillTempBEAMKeysPair();
            }
            catch (System.IO.DirectoryNotFoundException dirEx)
            {
                log.Error("Exception occurred", dirEx);
                msg = Properties.Resources.UnableToAccessPath;
                success = false;
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                msg = Properties.Resources.keyCreationFailed;
                success = false;
            }

            // Runs for both outcomes and records which export type the result belongs to.
            SetCreateKeyStatus(msg, success);
        }

        private void SaveTolocalDrive(LocalAccessKeyConfig keyConfig)
        {
            LocalAccessKey accessKey = LocalAccessKey.GenerateKey(keyConfig, txtBoxPassphrase.Text);
            // The Base64 modulus replaces _modulus, which PopulatePluginDictionaryFromUI later
            // writes as "LocalAccessKey" while the checkbox is checked.
            _modulus = Convert.ToBase64String(accessKey.GetModulusByte());
            // SaveQRFile returns the written file's path, which SaveToOneDriveAsync uses; here
            // only the target folder matters.
            accessKey.SaveQRFile(ExportKeyPath);
        }

        private  async Task SaveToOneDriveAsync(LocalAccessKeyConfig keyConfig)
        {
            // If no group is selected, selected is null and indexing it below throws;
            // btnCreateKey_Click reports that as a failed creation.
            var selected = cmbGroupName.SelectedItem as Dictionary<string, string>;
            string filePath = "";

            // Example: OneDrive folder "Keys" and key name "K1" give "Keys/K1.jpg"; an empty
            // folder gives "K1.jpg".
            if (!string.IsNullOrEmpty(txtBoxOneDrive.Text))
                filePath = txtBoxOneDrive.Text + "/" + txtBoxKeyName.Text + ".jpg";
            else
                filePath = txtBoxKeyName.Text + ".jpg";

            LocalAccessKey accessKey = LocalAccessKey.GenerateKey(keyConfig, txtBoxPassphrase.Text);
            string modulus = Convert.ToBase64String(accessKey.GetModulusByte());
            // Two Base64 strings are joined: the key modulus followed by the encoded path and
            // group name.
            modulus += GetKeyEnrollmentData(filePath, selected["Name"]);

            string path = Path.GetTempPath();
            // The QR image is written to the temp folder first; the returned path is then opened
            // for the upload.
            path = accessKey.SaveQRFile(path);

            var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
            // Uploaded under the relative OneDrive path, for the selected group's "ID" entry.
            bool result = await activeDirectory.UploadFileAsync(filePath, fileStream, selected["ID"]);
            // A false result becomes an exception, so the caller shows the generic creation
            // failure.
            if (!result)
                throw new IOException("Upload to OneDrive failed");
            // _modulus changes only after the upload succeeded, so a failed upload keeps the
            // previous value.
            _modulus = modulus;
        }

        /// <summary>
        /// Method is useful to create feature registration values under the Q-Code
        /// </summary>
        /// <param name="fullFilePath"></param>
        /// <param name="groupName"></param>
        /// <returns></returns>
        private string GetKeyEnrollmentData(string fullFilePath, string groupName)
        {
            // Example: "Keys/K1.jpg" and group "Admins" give "1?Keys/K1.jpg?Admins". The ASCII
            // encoder writes one byte per character, replacing non-ASCII characters with '?', and
            // the result is then Base64-encoded.
            var keyMetaData = "1?" + fullFilePath + "?" + groupName;
            byte[] asciiBytes = ASCIIEncoding.ASCII.GetBytes(keyMetaData);
            // Text longer than 300 bytes throws; btnCreateKey_Click reports this as a failed
            // creation.
            if (asciiBytes.Length > 300)
            {
                throw new ArgumentException("String too long");
            }
            return Convert.ToBase64String(asciiBytes);
        }

        /// <summary>
        /// This method validates the field input and gives OK status to procceed create key or shows error.
        /// </summary>
        /// <returns></returns>
        private bool ValidateInputControls()
        {
            // Checks run in order and stop at the first failure. Only that check's error marker is
            // shown; markers of the checks after it are left as they were.
            if (!ValidateKeyName())
            {
                txtKeyNameErr.Visibility = Visibility.Visible;
                return false;
            }
            else
                txtKeyNameErr.Visibility = Visibility.Collapsed;

            if (!ValidatePassphrase())
            {
                txtPassphraseErr.Visibility = Visibility.Visible;
                return false;
            }
            else
                txtPassphraseErr.Visibility = Visibility.Collapsed;

            //For OneDrive export types, don't check directory -1 and 3
            if (!ValidateDirectoryPath())
            {
                txtExportPathErr.Visibility = Visibility.Visible;
                return false;
            }
            else
                txtExportPathErr.Visibility = Visibility.Collapsed;

            // Passes when the OneDrive folder box is hidden or empty.
            if (!VaidateOnDrivePath())
            {
                txtOneDriveErr.Visibility = Visibility.Visible;
                return false;
            }
            else
                txtOneDriveErr.Visibility = Visibility.Collapsed;

            return true;
        }
        /// <summary>
        /// Code to clear invalid flags
        /// </summary>
        private void ClearInvalidFlags()
        {
            txtKeyNameErr.Visibility = Visibility.Collapsed;
            txtPassphraseErr.Visibility = Visibility.Collapsed;
            txtExportPathErr.Visibility = Visibility.Collapsed;
            txtOneDriveErr.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// This method takes keyname as input and validates and 
        /// returns valid or not.
        /// </summary>
        /// <returns></returns>
        private bool ValidateKeyName()
        {
            // Length is checked first, then the pattern. The + means an empty name fails.
            if (txtBoxKeyName.Text.Length > MAX_KEY_NAME)
                return false;
            else
            {
                // Allows word characters and the listed symbols only, with no spaces, dots or
                // slashes. Example: "My-Key_1" passes; "my key" and "key.jpg" fail.
                Regex regex = new Regex(@"^[\w\!@#$%^&()_+=[{\]};,-]+$");
                if (regex.IsMatch(txtBoxKeyName.Text))
                {
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// This method takes passphrase as input and performs validation and 
        /// returns valid or not.
        /// </summary>
        /// <returns></returns>
        private bool ValidatePassphrase()
        {
            string output = string.Empty;

            //If passphrase is empty, then no validation for passphrase.
            if (string.IsNullOrWhiteSpace(txtBoxPassphrase.Text))
                return true;

            //Validation regular expressions
            Regex hasNumber = new Regex(@"[0-9]+");
            Regex hasUpperChar = new Regex(@"[A-Z]+");
            Regex hasMinMaxChars = new Regex(@".{8,15}");
            Regex hasLowerchar = new Regex(@"[a-z]+");
            // The patterns are unanchored, so each looks for a match anywhere in the text.
            // Example: "Abcdefg1!" has a lower-case letter, an upper-case letter, 9 characters, a
            // digit and '!', and passes.
            Regex hasSymbols = new Regex(@"[!@#$%^&*()_+=\[{\]};:|./?,-]");

            //All validation
            if (hasLowerchar.IsMatch(txtBoxPassphrase.Text) == false)
            {
                output = "Passphrase should contain At least one lower case letter";
                return false;
            }
            else if (hasUpperChar.IsMatch(txtBoxPassphrase.Text) == false)
            {

                output = "Passphrase should contain At least one upper case letter";
                return false;
            }
            else if (hasMinMaxChars.IsMatch(txtBoxPassphrase.Text) == false)
            {

                output = "Passphrase should not be less than or greater than 12 characters";
                return false;
            }
            else if (hasNumber.IsMatch(txtBoxPassphrase.Text) == false)
            {

                output = "Passphrase should contain At least one numeric value";
                return false;
            }
            else if (hasSymbols.IsMatch(txtBoxPassphrase.Text) == false)
            {
                output = "Passphrase should contain At least one special case characters";
                return false;
            }
            //Can't contain space
            else if (txtBoxPassphrase.Text.Contains(" "))
            {
                output = "Passphrase should not contain SPACE";
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method takes export path as input (valid or not) and performs validation.
        /// If the path is not valid the input value is considered as filepath
        /// </summary>
        /// <returns></returns>
        private bool ValidateDirectoryPath()
        {
            // IsVisible is false while the box is collapsed, as for the OneDrive type, and also
            // while the page itself is not shown; in both cases the check passes.
            if (txtBoxExportPath.IsVisible)
            {
                // Example: a 201-character path is rejected without a disk lookup.
                if (txtBoxExportPath.Text.Length > MAX_DIR_PATH)
                    return false;
                // Directory.Exists returns false for missing folders and for empty or invalid
                // paths, so those fail too.
                return Directory.Exists(txtBoxExportPath.Text);
            }
            return true;
        }

        private bool VaidateOnDrivePath()
        {
            if (txtBoxOneDrive.IsVisible)
            {
                if (txtBoxOneDrive.Text.Length == 0)
                    return true;

                // Same pattern as key names, so only a single folder name is accepted; "Keys/Sub"
                // is rejected.
                Regex regex = new Regex(@"^[\w\!@#$%^&()_+=[{\]};,-]+$");
                if (!regex.IsMatch(txtBoxOneDrive.Text))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// It renders controls on UI status post create key button click.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="isSuccess"></param>
        private void SetCreateKeyStatus(string msg, bool isSuccess)
        {
            // Records the outcome for ApplyKeyGenStatus. A success ties the status to the export
            // type selected now; a failure resets it to INVALID_TYPE.
            isKeyGenSuccess = isSuccess;
            labSuccess.ImageText = msg;
            labSuccess.Visibility = Visibility.Visible;
            if (isSuccess)
            {
                keyGeneratedType = GetExportType();
                labBackup.Visibility = Visibility.Visible;
            }
            else
            {
                keyGeneratedType = EXPORT_TYPE.INVALID_TYPE;
                labBackup.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fetch current UI control status and update temp variable BEAM settings
        /// </summary>
        public void FillTempBEAMKeysPair()
        {
            // A new dictionary replaces the previous snapshot. The export type is stored as its
            // integer value formatted as text, the same form SetExportType parses and
            // IsBeamKeysChanged compares.
            TempBEAMKeysPair = new Dictionary<string, dynamic>();
            TempBEAMKeysPair.Add("ExportType", new BCUData { propertyValue = ((int)GetExportType()).ToString(), propertyAccessMode = PropertyAccessMode.Modify });
            TempBEAMKeysPair.Add("KeyName", new BCUData { propertyValue = txtBoxKeyName.Text, propertyAccessMode = PropertyAccessMode.Modify });
            TempBEAMKeysPair.Add("Passphrase", new BCUData { propertyValue = txtBoxPassphrase.Text, propertyAccessMode = PropertyAccessMode.Modify });
            TempBEAMKeysPair.Add("ExportPath", new BCUData { propertyValue = txtBoxExportPath.Text, propertyAccessMode = PropertyAccessMode.Modify });
        }


        /// <summary>
        /// Retain temporary BEAM settings into current UI
        /// </summary>
        public void RetainBEAMSettings()
        {
            if (TempBEAMKeysPair == null)
                return;

            try
            {

                // Checking a radio button in code raises its Checked handler, which updates
                // control visibility; the label is then set from the same selection.
                SetExportType(((BCUData)TempBEAMKeysPair["ExportType"]).propertyValue);
                labSelectedType.Text = GetExportTypeName();
                // A missing key throws KeyNotFoundException, which is logged; fields assigned
                // before the failure keep their new values.
                txtBoxKeyName.Text = ((BCUData)TempBEAMKeysPair["KeyName"]).propertyValue;
                txtBoxPassphrase.Text = ((BCUData)TempBEAMKeysPair["Passphrase"]).propertyValue;
                txtBoxExportPath.Text = ((BCUData)TempBEAMKeysPair["ExportPath"]).propertyValue;
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error(ex.Message, "RetainBEAMSettings");
            }
        }

        /// <summary>
        /// Returns true at the first snapshot entry that differs from the current controls; keys
        /// other than the four handled are ignored.
        /// </summary>
        public bool IsBeamKeysChanged()
        {
            if (TempBEAMKeysPair == null)
                return false;

            foreach (KeyValuePair<string, dynamic> de in TempBEAMKeysPair)
            {
                var v1 = ((BCUData)de.Value).propertyValue;
                switch (de.Key)
                {
                    case "KeyName":
                        if (txtBoxKeyName.Text != v1)
                            return true;
                        break;
                    case "Passphrase":
                        if (txtBoxPassphrase.Text != v1)
                            return true;
                        break;
                    case "ExportPath":
                        if (txtBoxExportPath.Text != v1)
                            return true;
                        break;
                    case "ExportType":
                        // The current export type is formatted the same way as in
                        // FillTempBEAMKeysPair so the strings compare equal when unchanged.
                        if (((int)GetExportType()).ToString() != v1)
                            return true;
                        break;
                }
            }
            return false;
        }

        #endregion UIEvents

        #region ExportTypeChecked
        /// <summary>
        /// Each handler sets the full set of toggled controls, so the result does not depend on the
        /// previous type. The validators rely on this visibility through IsVisible.
        /// </summary>
        private void OnCreateExportChecked()
        {
            labGroupName.Visibility = Visibility.Collapsed;
            cmbGroupName.Visibility = Visibility.Collapsed;
            btnAzureLogin.Visibility = Visibility.Collapsed;
            labOneDrive.Visibility = Visibility.Collapsed;
            txtBoxOneDrive.Visibility = Visibility.Collapsed;
            labExportPath.Visibility = Visibility.Visible;
            txtBoxExportPath.Visibility = Visibility.Visible;
            btnBrowse.Visibility = Visibility.Visible;
            labSelectedType.Text = Properties.Resources.CreateExportKey;
        }
        private void OnCreateExportRevocChecked()
        {
            labGroupName.Visibility = Visibility.Visible;
            cmbGroupName.Visibility = Visibility.Visible;
            btnAzureLogin.Visibility = Visibility.Visible;
            labOneDrive.Visibility = Visibility.Collapsed;
            txtBoxOneDrive.Visibility = Visibility.Collapsed;
            labExportPath.Visibility = Visibility.Visible;
            txtBoxExportPath.Visibility = Visibility.Visible;
            btnBrowse.Visibility = Visibility.Visible;
            labSelectedType.Text = Properties.Resources.CreateExportKeyADRevoc;
        }
        private void OnCreateOneDriveChecked()
        {
            labGroupName.Visibility = Visibility.Visible;
            cmbGroupName.Visibility = Visibility.Visible;
            btnAzureLogin.Visibility = Visibility.Visible;
            labOneDrive.Visibility = Visibility.Visible;
            txtBoxOneDrive.Visibility = Visibility.Visible;
            labExportPath.Visibility = Visibility.Collapsed;
            txtBoxExportPath.Visibility = Visibility.Collapsed;
            btnBrowse.Visibility = Visibility.Collapsed;
            labSelectedType.Text = Properties.Resources.CreateKeyOneDrive;
        }
        /// <summary>
        /// Applies the visibility for whichever radio is checked; with none checked, nothing
        /// changes.
        /// </summary>
        private void InitControls()
        {
            if (radioBtnCreateExport.IsChecked == true)
            {
                OnCreateExportChecked();
            }
            else if (radioBtnCreateExportRevoc.IsChecked == true)
            {
                OnCreateExportRevocChecked();
            }
            else if (radioBtnCreateOneDrive.IsChecked == true)
            {
                OnCreateOneDriveChecked();
            }
        }
        #endregion ExportTypeChecked

        /// <summary>
        /// It populates the UI Using MIKCore object from input PluginInformationManager instance
        /// </summary>
        /// <param name="pluginInformationManager"></param>
        public void PopulateUIFromPluginDictionary(IPluginInformationManager pluginInformationManager)
        {
            // Replaces the empty dictionaries set at construction with the manager's dictionaries
            // for the two features; later reads and writes go through these.
            p21PluginDict = pluginInformationManager[FeatureType.Enhanced_BIOS_Auth_Mode];
            biosPwdPluginDict = pluginInformationManager[FeatureType.Bios_Password_Manager];

            // A missing "DoEnableBEAM" entry is treated as no saved settings, and all four
            // defaults are added.
            if(!biosPwdPluginDict.ContainsKey("DoEnableBEAM"))
            {
                foreach(var keys in defaultDictionary.Keys)
                {
                    biosPwdPluginDict.Add(keys, defaultDictionary[keys]);
                }
            }

            // PopulateUI runs first so the radio button chosen by SetExportType decides which
            // controls InitControls shows.
            PopulateUI();
            InitControls();
        }

        private void PopulateUI()
        {

            try
            {
                string beamState = biosPwdPluginDict["DoEnableBEAM"];
                // The match is case-sensitive, so "Enable" checks the box and "Disable" does not.
                chkEnableAuthMode.IsChecked = beamState.Contains("Enable");
                SetExportType(biosPwdPluginDict["ExportType"]);
                labSelectedType.Text = GetExportTypeName();
                txtBoxKeyName.Text = biosPwdPluginDict["KeyName"];
                // The passphrase is never loaded, so the snapshot taken next holds an empty
                // passphrase.
                txtBoxPassphrase.Text = "";
                txtBoxExportPath.Text = biosPwdPluginDict["ExportPath"];
                // The snapshot is taken before the modulus is read, so it exists even if the
                // "LocalAccessKey" lookup below throws.
                FillTempBEAMKeysPair();

                //p21 plugin dict has Modulus value
                Modulus = p21PluginDict["LocalAccessKey"];
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error(ex, "PopulateUI");
            }
        }

        /// <summary>
        /// Getter method for export type based on key export radio button.
        /// </summary>
        /// <returns></returns>
        public EXPORT_TYPE GetExportType()
        {


            // Falls through to the OneDrive type when neither of the first two is checked, so
            // INVALID_TYPE is never returned.
            if (radioBtnCreateExport.IsChecked == true)
                return EXPORT_TYPE.CREATE_EXPORT;
            else if (radioBtnCreateExportRevoc.IsChecked == true)
                return EXPORT_TYPE.CREATE_EXPORT_REVOCE;
            else  return EXPORT_TYPE.CREATE_EXPORT_ONE_DRIVE;
        }

        /// <summary>
        /// Get export type name based on selection
        /// </summary>
        public string GetExportTypeName()
        {
            string typeName = "";

            // Uses the same precedence as GetExportType, so the name always matches the returned
            // type.
            if (radioBtnCreateExport.IsChecked == true)
                typeName = Properties.Resources.CreateExportKey;
            else if (radioBtnCreateExportRevoc.IsChecked == true)
                typeName = Properties.Resources.CreateExportKeyADRevoc;
            else
                typeName = Properties.Resources.CreateKeyOneDrive;
            return typeName;
        }

        /// <summary>
        /// Setter method for radio buttons  based on export type.
        /// </summary>
        private void SetExportType(string settingVal)
        {
            // Convert.ToInt32 returns 0 for null and throws on non-numeric text. A number matching
            // no case leaves the radio buttons unchanged.
            switch ((EXPORT_TYPE)Convert.ToInt32(settingVal))
            {
                case EXPORT_TYPE.CREATE_EXPORT:
                    radioBtnCreateExport.IsChecked = true;
                    break;
                case EXPORT_TYPE.CREATE_EXPORT_REVOCE:
                    radioBtnCreateExportRevoc.IsChecked = true;
                    break;
                case EXPORT_TYPE.CREATE_EXPORT_ONE_DRIVE:
                    radioBtnCreateOneDrive.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// This method needs to update the passed PluginInformationManager instance with the collected UI values.
        /// </summary>
        /// <param name="pluginInformationManager"></param>
        public void PopulatePluginDictionaryFromUI(IPluginInformationManager pluginInformationManager)
        {
            //Reset both EBAM and BIOS plugin dictionay UIs
            if (chkEnableAuthMode.IsChecked == false)
            {
                biosPwdPluginDict["DoEnableBEAM"] = new BCUData { propertyValue = "Disable",propertyAccessMode = PropertyAccessMode.Modify };
                // The p21 dictionary receives a plain string while the BIOS dictionary receives
                // BCUData wrappers.
                p21PluginDict["DoEnableBEAM"] = "Disable";
                biosPwdPluginDict["ExportType"] = new BCUData { propertyValue = ((int)GetExportType()).ToString(), propertyAccessMode = PropertyAccessMode.Modify };
                biosPwdPluginDict["KeyName"] = new BCUData {propertyValue = "" , propertyAccessMode = PropertyAccessMode.Modify };
                biosPwdPluginDict["ExportPath"] = new BCUData{ propertyValue = "", propertyAccessMode = PropertyAccessMode.Modify };
            }
            else
            {
                //Update both EBAM plugin dictionary and BIOS dictionary, since 
                //EBAM and BIOS passwords tie-together
                biosPwdPluginDict["DoEnableBEAM"] = new BCUData { propertyValue = "Enable", propertyAccessMode = PropertyAccessMode.Modify }; ;
                p21PluginDict["DoEnableBEAM"] = "Enable";
                biosPwdPluginDict["ExportType"] = new BCUData { propertyValue = ((int)GetExportType()).ToString(), propertyAccessMode = PropertyAccessMode.Modify };
                biosPwdPluginDict["KeyName"] = new BCUData {  propertyValue = txtBoxKeyName.Text, propertyAccessMode = PropertyAccessMode.Modify };
                biosPwdPluginDict["ExportPath"] = new BCUData{propertyValue = txtBoxExportPath.Text, propertyAccessMode = PropertyAccessMode.Modify };

                // Writes the modulus from the last successful creation, or the value loaded in
                // PopulateUI if no key was created.
                p21PluginDict["LocalAccessKey"] = Modulus;                
            }
            //Wiz page does not write to device. It shall be responsibility of MIK.
        }

    }

}
