/*
 * Provides a WPF page that edits the allowed credential combinations for a Windows session policy,
 * held in allowedCredentials.CredentialList and exposed as a comma-separated string through
 * WinSessionPolicy via CredentialConverter2. The user picks one to three factors in
 * availableFactors and presses add. CredentialValidator2 classifies the combination, and the page
 * then appends it, reports an error or duplicate, or asks before replacing the entries it
 * overlaps. While CopySettings is checked the page mirrors the stored logon policy string and
 * disables editing. Restoring defaults, or a real change of the Intel flag while not mirroring,
 * pushes the new list to the parent under the key "RuntimePolicyAdmin". WinSessionCredeVisibility
 * is installed on FactorContainer and supplies the factor lists and pairing rules used to filter
 * factors against a selection.
 */
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Pages;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.Server.MIK.Logger;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Collections.ObjectModel;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    /// <summary>
    /// Interaction logic for WindowsSessionPage2.xaml
    /// </summary>
    public partial class WindowsSessionPage2 : System.Windows.Controls.UserControl,IPluginDictionaryChangeNotifier
    {
        /// <summary>
        /// Selects between the Intel and plain factor sets; the WinSessionPolicy setter passes it
        /// to the parser, so it must be updated before any policy string is re-parsed.
        /// </summary>
        bool intelAuthEnabled = true;
        /// <summary>
        /// Last logon policy string received through WinLogonPolicy, reapplied whenever the page
        /// mirrors the logon policy; it stays null until that setter runs.
        /// </summary>
        string winLogonPolicyString;
        /// <summary>
        /// Reading serializes the current allowed list. Writing parses the string under the current
        /// intelAuthEnabled value and replaces the whole collection. Null, empty or whitespace
        /// input is ignored and leaves the list unchanged.
        /// </summary>
        public string WinSessionPolicy
        {
            get
            {
                return CredentialConverter2.ConvertCredentialListToString(allowedCredentials.CredentialList);
            }
            set
            {
                if (!String.IsNullOrWhiteSpace(value))
                {
                    ObservableCollection<CredentialTuple> obsAllowedCredentialsList = CredentialConverter2.ConvertStringToCredentialList2(value,intelAuthEnabled);
                    allowedCredentials.CredentialList = obsAllowedCredentialsList;
                }
            }
        }

        /// <summary>
        /// Mirrors the CopySettings check box; writing it sets the box, and WPF raises the box's
        /// Checked or Unchecked event when the state actually changes.
        /// </summary>
        public bool UseLogonPolicy
        {
            get
            {
                // An indeterminate (null) check state counts as mirroring the logon policy.
                return CopySettings.IsChecked ?? true;
            }
            set
            {
                CopySettings.IsChecked = value;
            }
        }
        /// <summary>
        /// Changing the flag re-derives the allowed list. While mirroring, the stored logon string
        /// is re-parsed under the new flag. Otherwise only a real change swaps in the default
        /// string for the new mode and reports it to the parent, so setting the same value keeps a
        /// custom list. The flag is then passed to CredentialVisibility and the picker is rebuilt.
        /// </summary>
        public bool IntelAuthenticateEnabled
        {
            get { return intelAuthEnabled; }
            set
            {
                bool authTypeChanged = false;
                if (value != intelAuthEnabled)
                {
                    authTypeChanged = true;
                }

                // Assigned before any WinSessionPolicy write below, because that setter reads
                // intelAuthEnabled to decide how to parse.
                intelAuthEnabled = value;
                if (UseLogonPolicy)
                {
                    WinSessionPolicy = winLogonPolicyString;
                }
                else
                {
                    
                    if (authTypeChanged)
                    {
                        WinSessionPolicy=(intelAuthEnabled) ?"1,4,16,32,256,4096,2,32768,8192,16384,65536": "1,4,16,32,256,4096,2,640";
                        // Reading WinSessionPolicy here sends the re-serialized list rather than
                        // the literal above.
                        notifyParent("RuntimePolicyAdmin", WinSessionPolicy);
                    }
                }

                CredentialVisibility.IntelAuthenticateEnabled = value;
                InitializeCredentialsLists();
            }
        }

        /// <summary>
        /// Factor names rebuilt by InitializeCredentialsLists; only the primary list is handed to
        /// the picker.
        /// </summary>
        List<string> sessionPolicyPrimaryCredentialsList = new List<string>();
        List<string> sessionPolicyAuxiliaryCredentialsList = new List<string>();
        /// <summary>
        /// Delegate behind the explicit KeyValueChanged event; invoked with a key and a value
        /// whenever the page pushes a policy change.
        /// </summary>
        NotifyHandler notifyParent;
        public WindowsSessionPage2()
        {
            InitializeComponent();
            // Installs the session-specific factor rules before the first list rebuild.
            FactorContainer.CredeVisibility = new WinSessionCredeVisibility();
            InitializeCredentialsLists();
        }
        /// <summary>
        /// Turns the picker selection into a CredentialTuple and adds it, branching on the
        /// validator result. INVALID shows an error and keeps the selection. DUPLICATE reports the
        /// combination and resets the picker. The two overlap results ask the user before a
        /// replacing add. Any other result, SUCCESS included, falls through to the common reset at
        /// the end.
        /// </summary>
        private void btnAddCredential_Click(object sender, RoutedEventArgs e)
        {
            if(availableFactors.availableCredentialOptions.SelectedCredentials.Count == 0)
            {
                return;
            }

            List<string> newlyAddedCredentials;
            CredentialTuple credential = new CredentialTuple();
            credential.Primary = availableFactors.availableCredentialOptions.SelectedCredentials[0];
            // A selection count other than two or three fills only Primary, so a fourth selected
            // factor is dropped.
            if (availableFactors.availableCredentialOptions.SelectedCredentials.Count == 2)
                credential.Secondary = availableFactors.availableCredentialOptions.SelectedCredentials[1];
            else if (availableFactors.availableCredentialOptions.SelectedCredentials.Count == 3)
            {
                credential.Secondary = availableFactors.availableCredentialOptions.SelectedCredentials[1];
                credential.Tertiary = availableFactors.availableCredentialOptions.SelectedCredentials[2];
            }

           // AddCredential appends only on SUCCESS; newlyAddedCredentials receives the factor
           // names the validator reports, used below for the warning text.
           CredentialValidationResult result = AddCredential(credential, out newlyAddedCredentials);
            if (result == CredentialValidationResult.INVALID)
            {
                System.Windows.Forms.MessageBox.Show(Properties.Resources.Cred_Error_Msg1, "IXVEVO Client Security", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                string message;

                // The message starts in the single-factor form and switches to the two- or
                // three-factor form only when every extra selected factor is a real credential
                // rather than the none placeholder.
                if (result == CredentialValidationResult.DUPLICATE)
                {
                    message = String.Format(Properties.Resources.Cred_Error_Msg7, credential.Primary);
                    if (availableFactors.availableCredentialOptions.SelectedCredentials.Count == 2)
                    {
                        if (!credential.Secondary.Equals("No credential at all"))
                        {
                            message = String.Format(Properties.Resources.Cred_Error_Msg2, credential.Primary, credential.Secondary);
                        }
                    }
                    else if (availableFactors.availableCredentialOptions.SelectedCredentials.Count == 3)
                    {
                        if (!credential.Secondary.Equals("No credential at all") && !credential.Tertiary.Equals("No credential at all"))
                        {
                            message = String.Format(Properties.Resources.Cred_Error_Msg8, credential.Primary, credential.Secondary, credential.Tertiary);
                        }
                    }
                    System.Windows.Forms.MessageBox.Show(message, "IXVEVO Client Security", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Clearing the selection and rebuilding the lists returns the picker to its
                    // starting state after the duplicate is reported.
                    availableFactors.availableCredentialOptions.SelectedCredentials.Clear();
                    InitializeCredentialsLists();
                }
                else
                {
                    if (result == CredentialValidationResult.PRIMARY_PRESENT_ALONE)
                    {
                        message = Properties.Resources.Cred_Error_Msg3;
                        message += Environment.NewLine;
                        message += Properties.Resources.Cred_Error_msg4;
                        message += Environment.NewLine;
                        message += Environment.NewLine;
                        message += Environment.NewLine;
                        // Each name the validator returned goes on its own line beneath the two
                        // resource messages and the blank lines.
                        foreach (string str in newlyAddedCredentials)
                        {
                            message += str;
                            message += Environment.NewLine;
                        }

                        DialogResult ret = System.Windows.Forms.MessageBox.Show(message, "IXVEVO Client Security", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                        if (ret == System.Windows.Forms.DialogResult.Yes)
                        {
                            // The tuple is rebuilt from the live selection. With a single selected
                            // factor nothing is added even after Yes, and the page still resets
                            // below.
                            if (availableFactors.availableCredentialOptions.SelectedCredentials.Count == 2)
                                AddCredentialForPrimaryPresentAlone(new CredentialTuple()
                                {
                                    Primary = availableFactors.availableCredentialOptions.SelectedCredentials[0],
                                    Secondary = availableFactors.availableCredentialOptions.SelectedCredentials[1],

                                });
                            else if (availableFactors.availableCredentialOptions.SelectedCredentials.Count == 3)
                            {
                                AddCredentialForPrimaryPresentAlone(new CredentialTuple()
                                {
                                    Primary = availableFactors.availableCredentialOptions.SelectedCredentials[0],
                                    Secondary = availableFactors.availableCredentialOptions.SelectedCredentials[1],
                                    Tertiary = availableFactors.availableCredentialOptions.SelectedCredentials[2],
                                });
                            }
                        }
                        else
                        {
                            // Declining leaves both the allowed list and the picker selection
                            // untouched.
                            return;
                        }
                    }
                    else if (result == CredentialValidationResult.PRIMARY_PRESENT_IN_COMBINATION)
                    {
                        message = Properties.Resources.Cred_Error_Msg3;
                        message += Environment.NewLine;
                        message += Properties.Resources.Cred_Error_msg4;
                        message += Environment.NewLine;
                        message += Environment.NewLine;
                        message += Environment.NewLine;
                        // Joins the returned names with the localized And string. Trace: two
                        // selected and two names give "a And b" once, and i moves to 2. With three
                        // names i is bumped to 1, and the loop step then makes it 3, so one
                        // three-factor line is produced. Other count pairings add no line.
                        for (int i = 0; i < newlyAddedCredentials.Count; i += 2)
                        {
                            if (availableFactors.availableCredentialOptions.SelectedCredentials.Count == 2 && newlyAddedCredentials.Count == 2)
                            {
                                string tempInd = newlyAddedCredentials[i] + " " + Properties.Resources.And_String + " " + newlyAddedCredentials[i + 1];
                                message += tempInd;
                            }
                            else if (availableFactors.availableCredentialOptions.SelectedCredentials.Count == 2 && newlyAddedCredentials.Count == 3)
                            {
                                string tempInd = newlyAddedCredentials[i] + " " + Properties.Resources.And_String + " " + newlyAddedCredentials[i + 1] + " "
                                    + Properties.Resources.And_String + " " + newlyAddedCredentials[i + 2];
                                i = i + 1;
                                message += tempInd;
                            }
                            else if (availableFactors.availableCredentialOptions.SelectedCredentials.Count == 3 && newlyAddedCredentials.Count == 3)
                            {
                                string tempInd = newlyAddedCredentials[i] + " " + Properties.Resources.And_String + " " + newlyAddedCredentials[i + 1] + " "
                                    + Properties.Resources.And_String + " " + newlyAddedCredentials[i + 2];
                                i = i + 1;
                                message += tempInd;
                            }

                        }
                        DialogResult ret = System.Windows.Forms.MessageBox.Show(message, "IXVEVO Client Security", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                        if (ret == System.Windows.Forms.DialogResult.Yes)
                        {
                            if (availableFactors.availableCredentialOptions.SelectedCredentials.Count == 2)
                            {
                                AddCredentialForPrimaryPresentInCombination(new CredentialTuple()
                                {
                                    Primary = availableFactors.availableCredentialOptions.SelectedCredentials[0],
                                    Secondary = availableFactors.availableCredentialOptions.SelectedCredentials[1]
                                });
                            }
                            else if (availableFactors.availableCredentialOptions.SelectedCredentials.Count == 3)
                            {
                                AddCredentialForPrimaryPresentInCombination(new CredentialTuple()
                                {
                                    Primary = availableFactors.availableCredentialOptions.SelectedCredentials[0],
                                    Secondary = availableFactors.availableCredentialOptions.SelectedCredentials[1],
                                    Tertiary = availableFactors.availableCredentialOptions.SelectedCredentials[2]
                                });
                            }
                        }
                        else
                        {
                            return;
                        }

                    }



                    // Reached on SUCCESS and after a confirmed replacement; resets the picker so
                    // the next add starts from an empty selection.
                    availableFactors.availableCredentialOptions.SelectedCredentials.Clear();
                    InitializeCredentialsLists();
                }
            }
        }

        /// <summary>
        /// Replaces the allowed list with the default string for the current Intel mode, resets the
        /// picker and sends the list to the parent. The WinSessionPolicy setter replaces the
        /// collection, so the serialization on the last line reads the new list.
        /// </summary>
        private void RestoreDefaults_Click(object sender, RoutedEventArgs e)
        {
            if (intelAuthEnabled)
                WinSessionPolicy = "1,4,16,32,256,4096,2,32768,8192,16384,65536";
            else
                WinSessionPolicy = "1,4,16,32,256,4096,2,640";

            availableFactors.availableCredentialOptions.SelectedCredentials.Clear();
            InitializeCredentialsLists();
            notifyParent("RuntimePolicyAdmin", CredentialConverter2.ConvertCredentialListToString(allowedCredentials.CredentialList));
        }

        /// <summary>
        /// Validates against a separate List copy and appends obj only on SUCCESS. Every other
        /// result leaves the list as it was and is returned for the caller to act on.
        /// credentialStrings receives the names the validator reports.
        /// </summary>
        public CredentialValidationResult AddCredential(CredentialTuple obj, out List<string> credentialStrings)
        {
            credentialStrings = new List<string>();
            CredentialValidationResult ret = CredentialValidator2.IsAddAllowed(allowedCredentials.CredentialList.ToList(), obj, out credentialStrings);

            if (ret == CredentialValidationResult.SUCCESS)
            {
                allowedCredentials.CredentialList.Add(obj);
            }

            return ret;
        }

        /// <summary>
        /// Re-runs validation and, only if the result is still PRIMARY_PRESENT_ALONE, removes the
        /// entries obj supersedes before appending it. Any other result returns INVALID with the
        /// list unchanged.
        /// </summary>
        public CredentialValidationResult AddCredentialForPrimaryPresentAlone(CredentialTuple obj)
        {
            List<string> credentialStrings;
            // The loops enumerate this copy while removing from the live collection; enumerating
            // the live collection while removing from it would throw.
            List<CredentialTuple> credentialSnapshot = allowedCredentials.CredentialList.ToList();
            CredentialValidationResult ret = CredentialValidator2.IsAddAllowed(credentialSnapshot, obj, out credentialStrings);

            if (ret == CredentialValidationResult.PRIMARY_PRESENT_ALONE)
            {
                // This loop and the next two each drop at most the first single-factor entry
                // (second slot is the none placeholder) whose factor matches obj's first, second
                // or third factor. Example: with Password alone in the list and obj Password plus
                // Fingerprint, this loop removes the Password-only entry.
                foreach (CredentialTuple item in credentialSnapshot)
                {
                    if (item.Primary.Equals(obj.Primary))
                    {
                        if (item.Secondary.Equals("No credential at all"))
                        {
                            allowedCredentials.CredentialList.Remove(item);
                            break;
                        }
                    }
                }
                foreach (CredentialTuple item in credentialSnapshot)
                {
                    if (item.Primary.Equals(obj.Secondary))
                    {
                        if (item.Secondary.Equals("No credential at all"))
                        {
                            allowedCredentials.CredentialList.Remove(item);
                            break;
                        }
                    }
                }
                foreach (CredentialTuple item in credentialSnapshot)
                {
                    if (item.Primary.Equals(obj.Tertiary))
                    {
                        if (item.Secondary.Equals("No credential at all"))
                        {
                            allowedCredentials.CredentialList.Remove(item);
                            break;
                        }
                    }
                }
                // Then drops every two-factor entry (third slot is the none placeholder) whose
                // first factor is one of obj's factors and whose second or third slot matches
                // another of obj's factors in one of the listed pairings. Entries removed above
                // are still in the snapshot; removing them again from the live list finds nothing.
                foreach (CredentialTuple item in credentialSnapshot)
                {
                    if ((item.Primary.Equals(obj.Primary) && (item.Secondary.Equals(obj.Secondary) || item.Tertiary.Equals(obj.Tertiary))) ||
                        (item.Primary.Equals(obj.Primary) && (item.Secondary.Equals(obj.Tertiary) || item.Tertiary.Equals(obj.Secondary))) ||
                        (item.Primary.Equals(obj.Secondary) && (item.Secondary.Equals(obj.Tertiary) || item.Tertiary.Equals(obj.Primary))) ||
                        (item.Primary.Equals(obj.Secondary) && (item.Secondary.Equals(obj.Primary) || item.Tertiary.Equals(obj.Tertiary))) ||
                        (item.Primary.Equals(obj.Tertiary) && (item.Secondary.Equals(obj.Primary) || item.Tertiary.Equals(obj.Secondary))) ||
                        (item.Primary.Equals(obj.Tertiary) && (item.Secondary.Equals(obj.Secondary) || item.Tertiary.Equals(obj.Primary))))
                    {
                        if (item.Tertiary.Equals("No credential at all"))
                        {
                            allowedCredentials.CredentialList.Remove(item);
                        }
                    }
                }
                // obj goes in last, after the entries it replaces are gone.
                allowedCredentials.CredentialList.Add(obj);
                return CredentialValidationResult.SUCCESS;
            }

            return CredentialValidationResult.INVALID;
        }

        /// <summary>
        /// Re-runs validation and, only if it still reports PRIMARY_PRESENT_IN_COMBINATION, removes
        /// the overlapping entries and appends obj; otherwise it returns INVALID with no changes.
        /// Which entries go depends on how many names the validator returned.
        /// </summary>
        public CredentialValidationResult AddCredentialForPrimaryPresentInCombination(CredentialTuple obj)
        {
            List<string> credentialStrings;
            List<CredentialTuple> credentialSnapshot = allowedCredentials.CredentialList.ToList();
            CredentialValidationResult ret = CredentialValidator2.IsAddAllowed(credentialSnapshot, obj, out credentialStrings);
            if (ret == CredentialValidationResult.PRIMARY_PRESENT_IN_COMBINATION)
            {
                // Removing from both the live list and the snapshot and then decrementing i keeps
                // the index on the element that slid into position i.
                for (int i = 0; i < credentialSnapshot.Count; i++)
                {
                    // A name count that is not a multiple of three (two, for example) removes
                    // every entry with obj's first factor in its first or second slot. A multiple
                    // of three, zero included, removes only entries holding both obj's first and
                    // second factors in any slot. Example: obj Password plus PIN with three names
                    // removes Password+PIN+Face but keeps Password+Smart Card.
                    if (credentialStrings.Count % 3 != 0)
                    {
                        if (credentialSnapshot[i].Primary.Equals(obj.Primary) || credentialSnapshot[i].Secondary.Equals(obj.Primary))
                        {
                            allowedCredentials.CredentialList.Remove(credentialSnapshot[i]);
                            credentialSnapshot.RemoveAt(i);
                            i--;
                        }
                    }
                    else if ((credentialSnapshot[i].Primary.Equals(obj.Primary) || credentialSnapshot[i].Secondary.Equals(obj.Primary) || credentialSnapshot[i].Tertiary.Equals(obj.Primary))
                        && (credentialSnapshot[i].Primary.Equals(obj.Secondary) || credentialSnapshot[i].Secondary.Equals(obj.Secondary) || credentialSnapshot[i].Tertiary.Equals(obj.Secondary)))
                    {
                        allowedCredentials.CredentialList.Remove(credentialSnapshot[i]);
                        credentialSnapshot.RemoveAt(i);
                        i--;
                    }
                }
                allowedCredentials.CredentialList.Add(obj);
                return CredentialValidationResult.SUCCESS;
            }

            return CredentialValidationResult.INVALID;
        }
        /// <summary>
        /// Enters mirroring mode. The editing controls are disabled and the stored logon string
        /// replaces the list. If that string is null or blank the setter ignores it and the current
        /// list stays.
        /// </summary>
        private void CopySettings_Checked(object sender, RoutedEventArgs e)
        {

            allowedCredentials.IsEnabled = false;
            btnAddCredential.IsEnabled = false;
            RestoreDefaults.IsEnabled = false;
            UseLogonPolicy = true;
            WinSessionPolicy = winLogonPolicyString;
        }

        /// <summary>
        /// Leaves mirroring mode and re-enables editing; the list mirrored from the logon policy
        /// stays as the starting point for edits.
        /// </summary>
        private void CopySettings_Unchecked(object sender, RoutedEventArgs e)
        {
            allowedCredentials.IsEnabled = true;
            btnAddCredential.IsEnabled = true;
            RestoreDefaults.IsEnabled = true;
            UseLogonPolicy = false;
        }
        /// <summary>
        /// Write-only input for the logon policy string. It is stored for the later Checked, Loaded
        /// and IntelAuthenticateEnabled handling, and applied at once only while mirroring.
        /// </summary>
        public string WinLogonPolicy
        {

            set
            {
                winLogonPolicyString = value;
                if (UseLogonPolicy) WinSessionPolicy = winLogonPolicyString;
            }
        }

        /// <summary>
        /// Clears only the picker selection; the allowed list is not touched.
        /// </summary>
        public void ClearCredentials()
        {
            availableFactors.availableCredentialOptions.SelectedCredentials.Clear();
        }

        /// <summary>
        /// Summary form of the allowed list, produced by a different converter method than the one
        /// WinSessionPolicy uses.
        /// </summary>
        public string LogonSettingSumaryString
        {
            get { return CredentialConverter2.ConvertCredentialListToPropertyString(allowedCredentials.CredentialList); }
        }

        /// <summary>
        /// Rebuilds both factor name lists for the current Intel mode and gives the picker a fresh
        /// primary list. Primary names are seven shared entries plus four Intel or two plain ones.
        /// Auxiliary names start with the none placeholder and omit Face and Intel Face.
        /// </summary>
        private void InitializeCredentialsLists()
        {
            sessionPolicyPrimaryCredentialsList.Clear();
            sessionPolicyAuxiliaryCredentialsList.Clear();
            // FactorList is first set to an empty collection and later to a new copy, so each call
            // hands the picker a new instance rather than the previous one.
            availableFactors.FactorList = new ObservableCollection<string>();

            sessionPolicyPrimaryCredentialsList.Add("Password");
            sessionPolicyPrimaryCredentialsList.Add("Fingerprint");
            sessionPolicyPrimaryCredentialsList.Add("Smart Card");
            sessionPolicyPrimaryCredentialsList.Add("Virtual Smart Card");
            sessionPolicyPrimaryCredentialsList.Add("Contactless Card");
            sessionPolicyPrimaryCredentialsList.Add("Proximity Card");
            sessionPolicyPrimaryCredentialsList.Add("Face");
            if (intelAuthEnabled)
            {
                sessionPolicyPrimaryCredentialsList.Add("Intel Bluetooth");
                sessionPolicyPrimaryCredentialsList.Add("Intel Fingerprint");
                sessionPolicyPrimaryCredentialsList.Add("Intel PIN");
                sessionPolicyPrimaryCredentialsList.Add("Intel Face");
            }
            else
            {
                sessionPolicyPrimaryCredentialsList.Add("Bluetooth");
                sessionPolicyPrimaryCredentialsList.Add("PIN");
            }

            // The none placeholder is the same string the add handler and the replacement methods
            // compare against to recognize an empty slot.
            sessionPolicyAuxiliaryCredentialsList.Add("No credential at all");
            sessionPolicyAuxiliaryCredentialsList.Add("Password");
            sessionPolicyAuxiliaryCredentialsList.Add("Fingerprint");
            sessionPolicyAuxiliaryCredentialsList.Add("Smart Card");
            sessionPolicyAuxiliaryCredentialsList.Add("Virtual Smart Card");
            sessionPolicyAuxiliaryCredentialsList.Add("Contactless Card");
            sessionPolicyAuxiliaryCredentialsList.Add("Proximity Card");
            if (intelAuthEnabled)
            {
                sessionPolicyAuxiliaryCredentialsList.Add("Intel Bluetooth");
                sessionPolicyAuxiliaryCredentialsList.Add("Intel Fingerprint");
                sessionPolicyAuxiliaryCredentialsList.Add("Intel PIN");
            }
            else
            {
                sessionPolicyAuxiliaryCredentialsList.Add("Bluetooth");
                sessionPolicyAuxiliaryCredentialsList.Add("PIN");
            }
            availableFactors.FactorList = new ObservableCollection<string>(sessionPolicyPrimaryCredentialsList);
        }

        /// <summary>
        /// Reinstalls the factor rules each time the control loads and reapplies the logon string
        /// when mirroring. Unlike UseLogonPolicy, this test treats an indeterminate check state as
        /// not mirroring.
        /// </summary>
        private void WinSessionPage_Loaded(object sender, RoutedEventArgs e)
        {
            FactorContainer.CredeVisibility = new WinSessionCredeVisibility();
            if (CopySettings.IsChecked == true) WinSessionPolicy = winLogonPolicyString;
        }

        /// <summary>
        /// The explicit implementation routes subscriptions into notifyParent, so handlers can be
        /// attached only through the interface.
        /// </summary>
        event NotifyHandler IPluginDictionaryChangeNotifier.KeyValueChanged
        {
            add { notifyParent += value; }
            remove { notifyParent -= value; }
        }
    }

    /// <summary>
    /// Factor rules for the session page. It rebuilds the inherited factor lists from the inherited
    /// IntelAuthenticateEnabled flag and decides which factor pairs may be combined.
    /// </summary>
    public class WinSessionCredeVisibility : CredentialVisibility
    {
        /// <summary>
        /// Auxiliary names here have no none placeholder and no Intel Face entry; otherwise they
        /// match the primary list below.
        /// </summary>
        public override void InitializeLogonCredentials()
        {
            winLoginPolicyAuxiliaryCredentialsList = new List<string>();
            winLoginPolicyAuxiliaryCredentialsList.Add("Password");
            winLoginPolicyAuxiliaryCredentialsList.Add("Fingerprint");
            winLoginPolicyAuxiliaryCredentialsList.Add("Smart Card");
            winLoginPolicyAuxiliaryCredentialsList.Add("Virtual Smart Card");
            winLoginPolicyAuxiliaryCredentialsList.Add("Contactless Card");
            winLoginPolicyAuxiliaryCredentialsList.Add("Proximity Card");
            winLoginPolicyAuxiliaryCredentialsList.Add("Face");
            if (IntelAuthenticateEnabled)
            {
                winLoginPolicyAuxiliaryCredentialsList.Add("Intel Bluetooth");
                winLoginPolicyAuxiliaryCredentialsList.Add("Intel Fingerprint");
                winLoginPolicyAuxiliaryCredentialsList.Add("Intel PIN");
            }
            else
            {
                winLoginPolicyAuxiliaryCredentialsList.Add("Bluetooth");
                winLoginPolicyAuxiliaryCredentialsList.Add("PIN");
            }
        }

        /// <summary>
        /// Same shared entries as the auxiliary list, plus Intel Face in Intel mode.
        /// </summary>
        public void InitializePrimaryCredentials()
        {
            winLoginPolicyPrimaryCredentialsList = new List<string>();
            winLoginPolicyPrimaryCredentialsList.Add("Password");
            winLoginPolicyPrimaryCredentialsList.Add("Fingerprint");
            winLoginPolicyPrimaryCredentialsList.Add("Smart Card");
            winLoginPolicyPrimaryCredentialsList.Add("Virtual Smart Card");
            winLoginPolicyPrimaryCredentialsList.Add("Contactless Card");
            winLoginPolicyPrimaryCredentialsList.Add("Proximity Card");
            winLoginPolicyPrimaryCredentialsList.Add("Face");
            if (IntelAuthenticateEnabled)
            {
                winLoginPolicyPrimaryCredentialsList.Add("Intel Bluetooth");
                winLoginPolicyPrimaryCredentialsList.Add("Intel Fingerprint");
                winLoginPolicyPrimaryCredentialsList.Add("Intel PIN");
                winLoginPolicyPrimaryCredentialsList.Add("Intel Face");
            }
            else
            {
                winLoginPolicyPrimaryCredentialsList.Add("Bluetooth");
                winLoginPolicyPrimaryCredentialsList.Add("PIN");
            }
        }

        /// <summary>
        /// Returns, in newlyAddedCreds, the primary factors that validateEntryToAdd accepts next to
        /// the first selected factor. In Intel mode it then prunes the plain or Intel fingerprint
        /// and face counterparts of any selected factor. The selection list must not be empty.
        /// Example: Password and Face selected with Intel on gives every primary factor except
        /// Password, and Intel Face is then dropped because Face is selected.
        /// </summary>
        public override void GetDisabledCredentials(List<string> selectedCredntialLst, out List<string> newlyAddedCreds)
        {
            InitializeLogonCredentials();
            InitializePrimaryCredentials();
            newlyAddedCreds = new List<string>();
            List<string> toDisableCredentialLst = new List<string>();

            string alreadypresentCred = selectedCredntialLst[0];
            foreach (string str in winLoginPolicyPrimaryCredentialsList)
            {
                // The candidate is passed first and the selected factor second; the rule is
                // symmetric, so this order does not change the result.
                if (validateEntryToAdd(str, alreadypresentCred))
                {
                    toDisableCredentialLst.Add(str);
                }


            }
            // validateEntryToAdd has no face rule and sees only the first selection. This block
            // covers the face pair and the remaining selections, removing at most one member of
            // each pair.
            if (IntelAuthenticateEnabled)
            {
                if (selectedCredntialLst.Contains("Fingerprint") && toDisableCredentialLst.Contains("Intel Fingerprint"))
                {
                    toDisableCredentialLst.Remove("Intel Fingerprint");
                }
                else if (selectedCredntialLst.Contains("Intel Fingerprint") && toDisableCredentialLst.Contains("Fingerprint"))
                {
                    toDisableCredentialLst.Remove("Fingerprint");
                }
                if (selectedCredntialLst.Contains("Face") && toDisableCredentialLst.Contains("Intel Face"))
                {
                    toDisableCredentialLst.Remove("Intel Face");
                }
                else if (selectedCredntialLst.Contains("Intel Face") && toDisableCredentialLst.Contains("Face"))
                {
                    toDisableCredentialLst.Remove("Face");
                }
            }
            newlyAddedCreds = toDisableCredentialLst;
        }

        /// <summary>
        /// Rebuilds both lists for the current mode and returns the auxiliary names that are absent
        /// from the primary list.
        /// </summary>
        public override void GetRemovedCredentials(string selectedCredntial, out List<string> newlyAddedCreds)
        {
            InitializeLogonCredentials();
            InitializePrimaryCredentials();
            newlyAddedCreds = new List<string>();
            List<string> toAddCredentialLst = new List<string>();

            foreach (string str in winLoginPolicyAuxiliaryCredentialsList)
            {
                if (!winLoginPolicyPrimaryCredentialsList.Contains(str))
                {
                    newlyAddedCreds.Add(str);
                }
            }
        }

        /// <summary>
        /// Returns false when the two names are equal or form a plain and Intel fingerprint or
        /// Bluetooth pair, in either order, and true otherwise. Example: Bluetooth with Intel
        /// Bluetooth gives false, and Password with PIN gives true. Face and PIN variants are not
        /// paired here.
        /// </summary>
        public override bool validateEntryToAdd(string alreadySelectedEntry, string newEntry)
        {
            if (alreadySelectedEntry == "Fingerprint")
            {
                if (newEntry.Equals("Intel Fingerprint"))
                {
                    return false;
                }
            }
            else if (alreadySelectedEntry == "Intel Fingerprint")
            {
                if (newEntry.Equals("Fingerprint"))
                {
                    return false;
                }
            }

            if (alreadySelectedEntry == "Bluetooth")
            {
                if (newEntry.Equals("Intel Bluetooth"))
                {
                    return false;
                }
            }
            else if (alreadySelectedEntry == "Intel Bluetooth")
            {
                if (newEntry.Equals("Bluetooth"))
                {
                    return false;
                }
            }

            // Validate and return
            if (alreadySelectedEntry.Equals(newEntry))
            {
                return false;
            }
            return true;
        }
    }
}
