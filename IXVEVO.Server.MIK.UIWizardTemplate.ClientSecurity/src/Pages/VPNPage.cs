/*
 * Edits the credentials an Intel Authenticate VPN connection allows: available factors on the
 * left, an Add button, the allowed credential list on the right, and a CopySettings box above that
 * mirrors the Windows logon policy. The policy travels as a string that VPNPolicy converts to and
 * from the credential list; WinLogonPolicy caches the logon string and applies it while copying.
 * IntelAuthenticateEnabled changes the factors shown and, unless copying, resets the list to the
 * defaults of the new setting. AddCredential builds a credential from up to three selected
 * factors, validates it against the list and adds it or shows a message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Pages;
using MessageBox = System.Windows.Forms.MessageBox;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    /// <summary>
    /// The credentials an Intel Authenticate VPN connection allows, or (CopySettings) the logon policy's.
    /// </summary>
    public class VPNPage : UserControl
    {
        public readonly CheckBox CopySettings = new CheckBox { Content = "Use the Windows logon policy", Margin = new Thickness(5) };
        private readonly FactorContainer availableFactors = new FactorContainer { Margin = new Thickness(5) };
        private readonly AllowedCredentialContainer allowedCredentials = new AllowedCredentialContainer { Margin = new Thickness(5) };
        private readonly VPNCredeVisibility visibility = new VPNCredeVisibility();
        /// <summary>
        /// Starts true, so a first assignment of true counts as no change and keeps the current
        /// list.
        /// </summary>
        private bool intelAuthEnabled = true;
        /// <summary>
        /// Null until WinLogonPolicy is set; VPNPolicy ignores null or blank text, so copying
        /// before then keeps the list as it is.
        /// </summary>
        private string winLogonPolicy;

        public VPNPage()
        {
            Button add = new Button { Content = "Add", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5), MinWidth = 75 };
            add.Click += (s, e) => AddCredential();
            Grid grid = new Grid();
            for (int i = 0; i < 3; i++)
            {
                // The middle column fits the Add button; the outer two share the remaining width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = i == 1 ? GridLength.Auto : new GridLength(1, GridUnitType.Star) });
            }
            foreach (UIElement element in new UIElement[] { availableFactors, add, allowedCredentials })
            {
                // The child count before each add gives the column: factors 0, Add 1, credentials
                // 2.
                Grid.SetColumn(element, grid.Children.Count);
                grid.Children.Add(element);
            }
            DockPanel page = new DockPanel();
            // Docked at the top; the grid, added last, fills the remaining space.
            DockPanel.SetDock(CopySettings, Dock.Top);
            page.Children.Add(CopySettings);
            page.Children.Add(grid);
            Content = page;
            // Copying shows the logon policy, which is then edited on the logon page only.
            CopySettings.Checked += (s, e) => { VPNPolicy = winLogonPolicy; grid.IsEnabled = false; };
            // Unchecking keeps the copied list as the start for editing.
            CopySettings.Unchecked += (s, e) => grid.IsEnabled = true;
            // Assigned on the FactorContainer type rather than an instance, each time this page is
            // loaded.
            Loaded += (s, e) => FactorContainer.CredeVisibility = visibility;
            ShowFactors();
        }

        public string VPNPolicy
        {
            get { return CredentialConverter2.ConvertCredentialListToString(allowedCredentials.CredentialList); }
            set
            {
                if (!String.IsNullOrWhiteSpace(value))
                {
                    // The conversion depends on intelAuthEnabled, so IntelAuthenticateEnabled must
                    // be set before the policy string for it to be read correctly.
                    allowedCredentials.CredentialList = CredentialConverter2.ConvertStringToCredentialList2(value, intelAuthEnabled);
                }
            }
        }

        public bool UseLogonPolicyInVPN
        {
            get { return CopySettings.IsChecked == true; }
            set { CopySettings.IsChecked = value; }
        }

        public string WinLogonPolicy
        {
            set
            {
                winLogonPolicy = value;
                if (UseLogonPolicyInVPN)
                {
                    VPNPolicy = value;
                }
            }
        }

        public string LogonSettingSumaryString
        {
            get { return CredentialConverter2.ConvertCredentialListToPropertyString(allowedCredentials.CredentialList); }
        }

        /// <summary>A change gives the defaults of the new setting, unless the logon policy is copied.</summary>
        public bool IntelAuthenticateEnabled
        {
            get { return intelAuthEnabled; }
            set
            {
                // Decided before the field changes, e.g. true then false with copying off loads
                // VPNPolicyStringIADisbled; true then true keeps the list.
                bool changed = value != intelAuthEnabled;
                // Assigned before VPNPolicy below, so the new string is converted for the new
                // setting.
                intelAuthEnabled = value;
                if (UseLogonPolicyInVPN)
                {
                    VPNPolicy = winLogonPolicy;
                }
                else if (changed)
                {
                    VPNPolicy = value ? DefaultCredentialString.VPNPolicyString : DefaultCredentialString.VPNPolicyStringIADisbled;
                }
                // Set before ShowFactors, which rebuilds the shown factors from the visibility
                // rules.
                CredentialVisibility.IntelAuthenticateEnabled = value;
                ShowFactors();
            }
        }

        public void ClearCredentials()
        {
            // Clears only the selection among available factors, not the allowed list.
            availableFactors.availableCredentialOptions.SelectedCredentials.Clear();
        }

        private void ShowFactors()
        {
            visibility.InitializePrimaryCredentials();
            // A new collection each time, replacing the previous factor list.
            availableFactors.FactorList = new ObservableCollection<string>(visibility.winLoginPolicyPrimaryCredentialsList);
        }

        private void AddCredential()
        {
            // A copy of the selection, whose order gives primary, secondary and tertiary.
            List<string> selected = availableFactors.availableCredentialOptions.SelectedCredentials.ToList();
            if (selected.Count == 0)
            {
                // Nothing selected adds nothing and shows no message.
                return;
            }
            CredentialTuple credential = new CredentialTuple();
            credential.Primary = selected[0];
            // Slots without a selected factor keep the CredentialTuple's own defaults.
            credential.Secondary = selected.Count > 1 ? selected[1] : credential.Secondary;
            credential.Tertiary = selected.Count > 2 ? selected[2] : credential.Tertiary;
            List<string> conflicts;
            // Checked against a copy of the current list; conflicts names the clashing entries
            // when the result is neither SUCCESS nor INVALID.
            CredentialValidationResult result = CredentialValidator2.IsAddAllowed(allowedCredentials.CredentialList.ToList(), credential, out conflicts);
            if (result == CredentialValidationResult.SUCCESS)
            {
                allowedCredentials.CredentialList.Add(credential);
                // The selection is cleared only after a successful add, so a rejected one can be
                // corrected.
                ClearCredentials();
            }
            else if (result == CredentialValidationResult.DUPLICATE)
            {
                MessageBox.Show(String.Format(Properties.Resources.Cred_Error_Msg8, credential.Primary, credential.Secondary, credential.Tertiary), "IXVEVO Client Security");
            }
            else
            {
                // INVALID gets a fixed message; any other failure lists the conflicting entries
                // joined with ", ".
                MessageBox.Show(result == CredentialValidationResult.INVALID ? Properties.Resources.Cred_Error_Msg1
                    : Properties.Resources.Cred_Error_Msg3 + String.Join(", ", conflicts) + " " + Properties.Resources.Cred_Error_msg4, "IXVEVO Client Security");
            }
        }
    }
}
