/*
 * WPF page where the user builds the Windows logon credential policy. The policy is a list of
 * credential tuples (a primary and an optional secondary and tertiary) kept in
 * allowedCredentials.CredentialList and turned to and from a string by CredentialConverter2. The
 * Add button turns the factors picked in availableFactors into a tuple and asks
 * CredentialValidator2.IsAddAllowed whether it fits. On a conflict it offers to replace the
 * clashing entries through the two AddCredentialForPrimaryPresent helpers. The intelAuthEnabled
 * flag decides which factor names are offered, how policy strings are parsed and which fixed
 * default string is applied. Each accepted change is pushed to the parent under the key
 * "LogonPolicyAdmin" through KeyValueChanged.
 */
using IXVEVO.Server.MIK.UI;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using DialogResult = System.Windows.Forms.DialogResult;
using IXVEVO.Server.MIK.UI.Controls;
using System.Collections.ObjectModel;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Pages;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
	/// <summary>
	/// Interaction logic for WindowsLogonPage2.xaml
	/// </summary>
	public partial class WindowsLogonPage2 : UserControl, IPluginDictionaryChangeNotifier
	{
		/// <summary>
		/// Explicit interface event whose subscribers are stored in the private notifyParent
		/// delegate, which the page invokes after each policy change.
		/// </summary>
		event NotifyHandler IPluginDictionaryChangeNotifier.KeyValueChanged
		{
			add { notifyParent += value; }
			remove { notifyParent -= value; }
		}

		/// <summary>
		/// Invoked directly with the key "LogonPolicyAdmin" and the serialized policy string
		/// whenever the credential list is replaced or extended.
		/// </summary>
		NotifyHandler notifyParent;
		// Credentials added to the Windows Logon Policy
		public string WinLogonPolicy
		{
			get
			{
				return CredentialConverter2.ConvertCredentialListToString(allowedCredentials.CredentialList);
			}
			set
			{
				// Parsing depends on the current intelAuthEnabled value, so the flag must hold its
				// final value before a policy string is assigned here.
				ObservableCollection<CredentialTuple> returnValue = CredentialConverter2.ConvertStringToCredentialList2(value, intelAuthEnabled);
				allowedCredentials.CredentialList = returnValue;
			}
		} // WinLogonPolicy

		public string LogonSettingSumaryString
		{
			get
			{
				// Read-only summary built from the same list that WinLogonPolicy serializes, so it
				// always reflects the current entries.
				return CredentialConverter2.ConvertCredentialListToPropertyString(allowedCredentials.CredentialList);
			}
		}// LogonSettingSumaryString

		// Stores the Intel Authentication enabled flag.
		private bool intelAuthEnabled = true;

		// List of all the Credentials that can be added in the Windows Login Policy
		List<string> winLoginPolicyPrimaryCredentialsList = new List<string>();

		// List of all the Credentials that can be added in the Windows Login Policy.
		List<string> winLoginPolicyAuxiliaryCredentialsList = new List<string>();

		public WindowsLogonPage2()
		{
			// The list build below reads IntelAuthenticateEnabled, which at construction still
			// returns the field default of true.
			InitializeComponent();

			// Hooking up specific credential visibility rules to the factorContainer
			FactorContainer.CredeVisibility = new WinLogonCredentialVisibility();

			// Add factors to be shown to the user
			InitializeCredentialsLists();

		}// WindowsLogonPage2()

		private void InitializeCredentialsLists()
		{
			winLoginPolicyPrimaryCredentialsList.Clear();
			winLoginPolicyAuxiliaryCredentialsList.Clear();
			// The factor list is reset to an empty collection first, then replaced below by a
			// fresh copy of the primary list.
			availableFactors.FactorList = new ObservableCollection<string>();

			winLoginPolicyPrimaryCredentialsList.Add("Password");
			winLoginPolicyPrimaryCredentialsList.Add("Fingerprint");
			winLoginPolicyPrimaryCredentialsList.Add("Smart Card");
			winLoginPolicyPrimaryCredentialsList.Add("Contactless Card");
			winLoginPolicyPrimaryCredentialsList.Add("Spare Key");
			winLoginPolicyPrimaryCredentialsList.Add("Virtual Smart Card");
			winLoginPolicyPrimaryCredentialsList.Add("Face");

			// With the flag on, the primary list ends with 12 entries (7 shared plus 5); with it
			// off, 8 (7 plus 1).
			if (IntelAuthenticateEnabled)
			{
				winLoginPolicyPrimaryCredentialsList.Add("Proximity Card");
				winLoginPolicyPrimaryCredentialsList.Add("Intel Bluetooth");
				winLoginPolicyPrimaryCredentialsList.Add("Intel Fingerprint");
				winLoginPolicyPrimaryCredentialsList.Add("Intel PIN");
				winLoginPolicyPrimaryCredentialsList.Add("Intel Face");
			}
			else
			{
				winLoginPolicyPrimaryCredentialsList.Add("Bluetooth");
			}

			// The auxiliary list holds 7 shared entries plus 3 when the flag is on, or 2 when off,
			// giving 10 or 9; unlike the primary list it always offers "Proximity Card".
			winLoginPolicyAuxiliaryCredentialsList.Add("No credential at all");
			winLoginPolicyAuxiliaryCredentialsList.Add("Password");
			winLoginPolicyAuxiliaryCredentialsList.Add("Fingerprint");
			winLoginPolicyAuxiliaryCredentialsList.Add("Smart Card");
			winLoginPolicyAuxiliaryCredentialsList.Add("Contactless Card");
			winLoginPolicyAuxiliaryCredentialsList.Add("Proximity Card");
			winLoginPolicyAuxiliaryCredentialsList.Add("Virtual Smart Card");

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

			// Only the primary names are copied into availableFactors; the copy means later edits
			// to the source list do not change what is shown.
			availableFactors.FactorList = new ObservableCollection<string>(winLoginPolicyPrimaryCredentialsList);
		}

		// Framework trigger the Add button event
		private void btnAddCredential_Click(object sender, RoutedEventArgs e)
		{
			// An empty selection is ignored silently, with no message and no change to the policy.
			if (availableFactors.availableCredentialOptions.SelectedCredentials.Count == 0)
				return;

			List<string> errorStrings;
			CredentialTuple newUserCredential = new CredentialTuple();
			// The first selected factor is the primary; for two or three selections the next ones
			// fill Secondary and Tertiary, and for any other count only Primary is set.
			newUserCredential.Primary = availableFactors.availableCredentialOptions.SelectedCredentials[0];
			if (availableFactors.availableCredentialOptions.SelectedCredentials.Count == 2)
				newUserCredential.Secondary = availableFactors.availableCredentialOptions.SelectedCredentials[1];
			else if (availableFactors.availableCredentialOptions.SelectedCredentials.Count == 3)
			{
				newUserCredential.Secondary = availableFactors.availableCredentialOptions.SelectedCredentials[1];
				newUserCredential.Tertiary = availableFactors.availableCredentialOptions.SelectedCredentials[2];
			}

			// On SUCCESS AddCredential has already appended the tuple, so control falls through to
			// clearing, rebuilding and notifying at the end of this method.
			CredentialValidationResult validationResult = AddCredential(newUserCredential, out errorStrings);
			if (validationResult == CredentialValidationResult.INVALID)
			{
				// An invalid tuple returns early and keeps the current selection so the user can
				// adjust it.
				MessageBox.Show(Properties.Resources.Cred_Error_Msg1, "IXVEVO Client Security", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			else if (validationResult == CredentialValidationResult.DUPLICATE)
			{
				// The message names only the primary by default and is upgraded to the two- or
				// three-factor text only when no extra slot holds "No credential at all".
				string message = String.Format(Properties.Resources.Cred_Error_Msg7, newUserCredential.Primary);

				if (availableFactors.availableCredentialOptions.SelectedCredentials.Count == 2)
				{
					if (!newUserCredential.Secondary.Equals("No credential at all"))
					{
						message = String.Format(Properties.Resources.Cred_Error_Msg2, newUserCredential.Primary, newUserCredential.Secondary);
					}
				}
				else if (availableFactors.availableCredentialOptions.SelectedCredentials.Count == 3)
				{
					if (!newUserCredential.Secondary.Equals("No credential at all") && !newUserCredential.Tertiary.Equals("No credential at all"))
					{
						message = String.Format(Properties.Resources.Cred_Error_Msg8, newUserCredential.Primary, newUserCredential.Secondary, newUserCredential.Tertiary);
					}
				}
				System.Windows.Forms.MessageBox.Show(message, "IXVEVO Client Security", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);

				// A duplicate clears the selection and rebuilds the lists but returns before
				// notifying the parent, because the policy is unchanged.
				availableFactors.availableCredentialOptions.SelectedCredentials.Clear();
				InitializeCredentialsLists();
				return;
			}
			else if (validationResult == CredentialValidationResult.PRIMARY_PRESENT_ALONE)
			{
				// Display a message saying you can only select one credential with <primary credential>
				string message = Properties.Resources.Cred_Error_Msg3;
				message += Environment.NewLine;
				message += Properties.Resources.Cred_Error_msg4;
				message += Environment.NewLine;
				message += Environment.NewLine;
				message += Environment.NewLine;

				DialogResult userInput;
				// Each string returned by the validator is listed on its own line under the
				// warning text.
				foreach (string credential in errorStrings)
				{
					message += credential;
					message += Environment.NewLine;
				}

				userInput = System.Windows.Forms.MessageBox.Show(message, "IXVEVO Client Security", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
				if (userInput == DialogResult.Yes)
				{
					// Yes replaces entries using a tuple rebuilt from the selection; the helper's
					// result is ignored, and control then falls through to clear, rebuild and
					// notify.
					if (availableFactors.availableCredentialOptions.SelectedCredentials.Count == 2)
						AddCredentialForPrimaryPresentAlone(new CredentialTuple()
						{
							Primary = availableFactors.availableCredentialOptions.SelectedCredentials[0],
							Secondary = availableFactors.availableCredentialOptions.SelectedCredentials[1]
						});
					else if (availableFactors.availableCredentialOptions.SelectedCredentials.Count == 3)
					{
						AddCredentialForPrimaryPresentAlone(new CredentialTuple()
						{
							Primary = availableFactors.availableCredentialOptions.SelectedCredentials[0],
							Secondary = availableFactors.availableCredentialOptions.SelectedCredentials[1],
							Tertiary = availableFactors.availableCredentialOptions.SelectedCredentials[2]
						});
					}
				}
				else
					return;

			}
			else if (validationResult == CredentialValidationResult.PRIMARY_PRESENT_IN_COMBINATION)
			{
				// Display a message saying you can only add <primary credential> with <the required second credential> of (<second cred1>, <second cred2)
				string message = Properties.Resources.Cred_Error_Msg3;
				message += Environment.NewLine;
				message += Properties.Resources.Cred_Error_msg4;
				message += Environment.NewLine;
				message += Environment.NewLine;
				message += Environment.NewLine;

				// j steps by 2, and the three-string branches add 1 more, so three strings are
				// joined once: j=0 joins [0], [1] and [2], j becomes 3 and the loop ends; two
				// strings with two selections join [0] and [1] once.
				for (int j = 0; j < errorStrings.Count; j += 2)
				{
					if (availableFactors.availableCredentialOptions.SelectedCredentials.Count == 2 && errorStrings.Count == 2)
					{
						var tempstring = errorStrings[j] + " " + Properties.Resources.And_String + " " + errorStrings[j + 1];
						message += tempstring;

					}
					else if (availableFactors.availableCredentialOptions.SelectedCredentials.Count == 2 && errorStrings.Count == 3)
					{
						var tempstring = errorStrings[j] + " " + Properties.Resources.And_String + " " + errorStrings[j + 1] + " " + Properties.Resources.And_String + " " + errorStrings[j + 2];
						j++;
						message += tempstring;
					}
					else if (availableFactors.availableCredentialOptions.SelectedCredentials.Count == 3 && errorStrings.Count == 3)
					{
						var tempstring = errorStrings[j] + " " + Properties.Resources.And_String + " " + errorStrings[j + 1] + " " + Properties.Resources.And_String + " " + errorStrings[j + 2];
						j++;
						message += tempstring;
					}
				}
				DialogResult userInput;
				userInput = System.Windows.Forms.MessageBox.Show(message, "IXVEVO Client Security", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

				// Choosing No returns with the selection and policy untouched; Yes falls through
				// to the shared clear, rebuild and notify steps.
				if (userInput == System.Windows.Forms.DialogResult.Yes)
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
					return;
			}
			availableFactors.availableCredentialOptions.SelectedCredentials.Clear();
			InitializeCredentialsLists();

			// The parent receives the freshly serialized list, so every path that reaches here
			// includes any replacement made above.
			notifyParent("LogonPolicyAdmin", CredentialConverter2.ConvertCredentialListToString(allowedCredentials.CredentialList));
		}

		/// <summary>
		/// Function that adds a Primary credential with a secondary credential : Primary + Secondary
		/// </summary>
		/// <param name="obj">Primary + Secondary credential tuple</param>
		/// <returns>SUCCESS if added, INVALID otherwise</returns>
		public CredentialValidationResult AddCredentialForPrimaryPresentInCombination(CredentialTuple obj)
		{
			List<string> errorStrings;
			// Works on a copy so the loop below can remove from the bound collection while
			// indexing a list it controls.
			List<CredentialTuple> allowedCredentials = this.allowedCredentials.CredentialList.ToList();
			// The validation is run again so the removal only happens when the conflict kind still
			// matches what the user confirmed.
			CredentialValidationResult result = CredentialValidator2.IsAddAllowed(allowedCredentials, obj, out errorStrings);
			if (result == CredentialValidationResult.PRIMARY_PRESENT_IN_COMBINATION)
			{
				for (int i = 0; i < allowedCredentials.Count; i++)
				{
					// When the validator returned a count of strings not divisible by 3 (for
					// example 2), every entry whose primary or secondary equals the new primary is
					// dropped. Otherwise (0, 3, 6…) only entries holding both the new primary and
					// the new secondary in any slot are dropped.
					if (errorStrings.Count % 3 != 0)
					{
						if (allowedCredentials[i].Primary.Equals(obj.Primary) || allowedCredentials[i].Secondary.Equals(obj.Primary))
						{
							// Removing from both the bound list and the copy, then stepping i
							// back, keeps the index on the element that shifted into slot i.
							this.allowedCredentials.CredentialList.Remove(allowedCredentials[i]);
							allowedCredentials.RemoveAt(i);
							i--;
						}
					}
					else
					{
						if ((allowedCredentials[i].Primary.Equals(obj.Primary) || allowedCredentials[i].Secondary.Equals(obj.Primary) || allowedCredentials[i].Tertiary.Equals(obj.Primary)) &&
							(((allowedCredentials[i].Primary.Equals(obj.Secondary) || allowedCredentials[i].Secondary.Equals(obj.Secondary) || allowedCredentials[i].Tertiary.Equals(obj.Secondary)))))
						{
							this.allowedCredentials.CredentialList.Remove(allowedCredentials[i]);
							allowedCredentials.RemoveAt(i);
							i--;
						}
					}
				}
				// The new tuple is appended after all conflicting entries are gone; any other
				// validation result leaves the list unchanged.
				this.allowedCredentials.CredentialList.Add(obj);
				return CredentialValidationResult.SUCCESS;
			}
			else
				return CredentialValidationResult.INVALID;
		}//AddCredentialForPrimaryPresentInCombination(CredentialTuple obj)

		/// <summary>
		/// Function that adds a Primary cred + "No credential at all" : Primary + No Cred
		/// </summary>
		/// <param name="obj">Primary + Secondary credential tuple</param>
		/// <returns>SUCCESS if added, INVALID otherwise</returns>
		public CredentialValidationResult AddCredentialForPrimaryPresentAlone(CredentialTuple obj)
		{
			List<string> errorStrings;
			//After selecting Primary Credential + select "No Credential at all" from added options
			List<CredentialTuple> allowedCredentials = this.allowedCredentials.CredentialList.ToList();
			CredentialValidationResult result = CredentialValidator2.IsAddAllowed(allowedCredentials, obj, out errorStrings);
			if (result == CredentialValidationResult.PRIMARY_PRESENT_ALONE)
			{
				foreach (CredentialTuple ctuple in allowedCredentials)
				{
					// Only the first standalone entry for the new primary is removed, then the
					// loop stops.
					if (ctuple.Primary.Equals(obj.Primary) && ctuple.Secondary.Equals("No credential at all"))
					{
						this.allowedCredentials.CredentialList.Remove(ctuple);
						break;
					}
				}

				foreach (CredentialTuple ctuple in allowedCredentials)
				{
					// Same removal for the factor in the new tuple's secondary slot.
					if (ctuple.Primary.Equals(obj.Secondary) && ctuple.Secondary.Equals("No credential at all"))
					{
						this.allowedCredentials.CredentialList.Remove(ctuple);
						break;
					}
				}

				// Like the two loops above, this loop removes the standalone entry, whose
				// secondary slot is "No credential at all".
				foreach (CredentialTuple ctuple in allowedCredentials)
				{
					if (ctuple.Primary.Equals(obj.Tertiary) && ctuple.Secondary.Equals("No credential at all"))
					{
						this.allowedCredentials.CredentialList.Remove(ctuple);
						break;
					}
				}

				// Drops every existing entry ending in "No credential at all" whose primary is one
				// of the new tuple's factors and whose secondary or tertiary matches another of
				// them, across all six slot pairings.
				foreach (CredentialTuple ctuple in allowedCredentials)
				{
					if (((ctuple.Primary.Equals(obj.Primary) && (ctuple.Secondary.Equals(obj.Secondary) || ctuple.Tertiary.Equals(obj.Tertiary))) ||
						(ctuple.Primary.Equals(obj.Primary) && (ctuple.Secondary.Equals(obj.Tertiary) || ctuple.Tertiary.Equals(obj.Secondary))) ||	
						(ctuple.Primary.Equals(obj.Secondary) && (ctuple.Secondary.Equals(obj.Tertiary) || ctuple.Tertiary.Equals(obj.Primary))) ||
						(ctuple.Primary.Equals(obj.Secondary) && (ctuple.Secondary.Equals(obj.Primary) || ctuple.Tertiary.Equals(obj.Tertiary))) ||
						(ctuple.Primary.Equals(obj.Tertiary) && (ctuple.Secondary.Equals(obj.Primary) || ctuple.Tertiary.Equals(obj.Secondary))) ||
						 (ctuple.Primary.Equals(obj.Tertiary) && (ctuple.Secondary.Equals(obj.Secondary) || ctuple.Tertiary.Equals(obj.Primary))))
										&& ctuple.Tertiary.Equals("No credential at all"))
					{
						this.allowedCredentials.CredentialList.Remove(ctuple);
					}
				}
				// Appended after the removals; results other than PRIMARY_PRESENT_ALONE return
				// INVALID and change nothing.
				this.allowedCredentials.CredentialList.Add(obj);
				return CredentialValidationResult.SUCCESS;
			}
			else
				return CredentialValidationResult.INVALID;
		} // AddCredentialForPrimaryPresentAlone(CredentialTuple obj)

		public CredentialValidationResult AddCredential(CredentialTuple obj, out List<string> credentialStrings)
		{
			credentialStrings = new List<string>();
			// The validator gets a copy of the list and replaces credentialStrings with its own
			// list, which the caller uses to build warning text.
			CredentialValidationResult result = CredentialValidator2.IsAddAllowed(allowedCredentials.CredentialList.ToList(), obj, out credentialStrings);

			if (result == CredentialValidationResult.SUCCESS)
			{
				// Only SUCCESS appends; every other result leaves the list unchanged for the
				// caller to handle.
				allowedCredentials.CredentialList.Add(obj);
			}
			return result;
		} // AddCredential(CredentialTuple obj, out List<string> credentialStrings)

		private void RestoreDefaults_Click(object sender, RoutedEventArgs e)
		{
			// The two fixed strings here must match the defaults in the IntelAuthenticateEnabled
			// setter, since both paths reset the policy to them.
			if (intelAuthEnabled)
				WinLogonPolicy = "1,4,16,32,256,4096,2,8,32768,8192,16384,65536";
			else
				WinLogonPolicy = "1,4,16,32,2,640,4096";

			// Clearing the selection and rebuilding the factor lists keeps the picker consistent
			// with the reset policy.
			availableFactors.availableCredentialOptions.SelectedCredentials.Clear();
			InitializeCredentialsLists();
			notifyParent("LogonPolicyAdmin", CredentialConverter2.ConvertCredentialListToString(allowedCredentials.CredentialList));
		} // RestoreDefaults_Click

		/// <summary>
		/// Function used by the framework to clear all the credentials if any selected.
		/// Used for clearing the credentials on navigating away from this page if any selected.
		/// </summary>
		public void ClearCredentials()
		{
			// Only the current selection is cleared; the stored policy entries stay.
			availableFactors.availableCredentialOptions.SelectedCredentials.Clear();
		}

		/// <summary>
		/// Runs on every Loaded event and assigns a new visibility rule set to FactorContainer, as
		/// the constructor does.
		/// </summary>
		private void WinLogonPage_Loaded(object sender, RoutedEventArgs e)
		{
			// Hooking up specific credential visibility rules to the factorContainer
			FactorContainer.CredeVisibility = new WinLogonCredentialVisibility();

		} // WinLogonPage_Loaded

		public bool IntelAuthenticateEnabled
		{
			get
			{
				return intelAuthEnabled;
			}//get

			set
			{
				bool regenerateDefaultPolicy = false;
				// The policy is reset only on an actual change; assigning the same value keeps the
				// current policy but still refreshes visibility and lists below.
				if ((value != intelAuthEnabled))
				{
					regenerateDefaultPolicy = true;
				}

				// The field is set before the policy string is assigned so the WinLogonPolicy
				// setter parses it with the new flag value.
				intelAuthEnabled = value;

				if (regenerateDefaultPolicy)
				{
					// Reset the policy to the default for the new setting
					WinLogonPolicy = intelAuthEnabled ? "1,4,16,32,256,4096,2,8,32768,8192,16384,65536" : "1,4,16,32,2,640,4096";
					notifyParent("LogonPolicyAdmin", WinLogonPolicy);
				}

				// The shared visibility rules and the factor lists are refreshed on every
				// assignment, whether or not the value changed.
				CredentialVisibility.IntelAuthenticateEnabled = value;

				InitializeCredentialsLists();
			}//set
		}//IntelAuthenticateEnabled

	}//WindowsLogonPage2
}
