/*
 * Works out which Windows logon credentials a policy UI may offer as primary and auxiliary
 * choices, using two catalogues of names that differ by whether IntelAuthenticateEnabled is set.
 * Each query except ResetAvailableCredentials first rebuilds both catalogues from that flag, so
 * its answer follows the flag's current value. ResetAvailableCredentials reads the primary
 * catalogue as it was last built. GetDisabledCredentials walks the selected primary credentials in
 * order and merges a candidate list for each one. validateEntryToAdd is the shared rule that stops
 * a name from pairing with itself or with its plain/Intel counterpart.
 */
namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    public class WinLogonCredentialVisibility : CredentialVisibility
    {
        #region Initialize Windows Credentials
        /// <summary>
        /// Replaces the auxiliary catalogue with a new list on each call, so repeated calls never
        /// duplicate entries. With the flag off it holds 10 names ending in Bluetooth and PIN; with
        /// the flag on it holds 12 names ending in the four Intel entries.
        /// </summary>
        public override void InitializeLogonCredentials()
        {
            winLoginPolicyAuxiliaryCredentialsList = new List<string>();
            winLoginPolicyAuxiliaryCredentialsList.Add("No credential at all");
            winLoginPolicyAuxiliaryCredentialsList.Add("Password");
            winLoginPolicyAuxiliaryCredentialsList.Add("Fingerprint");
            winLoginPolicyAuxiliaryCredentialsList.Add("Smart Card");
            winLoginPolicyAuxiliaryCredentialsList.Add("Contactless Card");
            winLoginPolicyAuxiliaryCredentialsList.Add("Proximity Card");
            winLoginPolicyAuxiliaryCredentialsList.Add("Virtual Smart Card");
            winLoginPolicyAuxiliaryCredentialsList.Add("Face");

            if (IntelAuthenticateEnabled)
            {
                winLoginPolicyAuxiliaryCredentialsList.Add("Intel Bluetooth");
                winLoginPolicyAuxiliaryCredentialsList.Add("Intel Fingerprint");
                winLoginPolicyAuxiliaryCredentialsList.Add("Intel PIN");
                winLoginPolicyAuxiliaryCredentialsList.Add("Intel Face");
            }
            else
            {
                winLoginPolicyAuxiliaryCredentialsList.Add("Bluetooth");
                winLoginPolicyAuxiliaryCredentialsList.Add("PIN");
            }
        }

        /// <summary>
        /// Replaces the primary catalogue: 8 names with the flag off, ending in Bluetooth, or 12
        /// with it on, which adds Proximity Card and the four Intel names. Unlike the auxiliary
        /// catalogue it holds Spare Key, and it never holds "No credential at all" or a plain PIN.
        /// </summary>
        public void InitializePrimaryCredentials()
        {
            winLoginPolicyPrimaryCredentialsList = new List<string>();
            winLoginPolicyPrimaryCredentialsList.Add("Password");
            winLoginPolicyPrimaryCredentialsList.Add("Fingerprint");
            winLoginPolicyPrimaryCredentialsList.Add("Smart Card");
            winLoginPolicyPrimaryCredentialsList.Add("Contactless Card");
            winLoginPolicyPrimaryCredentialsList.Add("Spare Key");
            winLoginPolicyPrimaryCredentialsList.Add("Virtual Smart Card");
            winLoginPolicyPrimaryCredentialsList.Add("Face");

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
        }
        #endregion

        #region Get auxiliary credentials by restricting primary ones
        /// <summary>
        /// Builds the auxiliary names allowed for the selected primary credentials and returns
        /// them, deduplicated, in newlyAddedCreds. Each selection's candidates pile up in one list
        /// across iterations. The out value is finally replaced by a distinct copy, so an empty
        /// selection yields an empty list.
        /// </summary>
        public override void GetDisabledCredentials(List<string> selectedCredntialLst, out List<string> newlyAddedCreds)
        {
            // Both catalogues are rebuilt first so the branches below match the current Intel
            // flag.
            InitializeLogonCredentials();
            InitializePrimaryCredentials();
            List<string> updateLoginPolicyAuxiliaryCredentialsList = new List<string>();

            foreach (string selectedCredentialName in selectedCredntialLst)
            {
                newlyAddedCreds = new List<string>();

                // Plain Bluetooth admits only PIN. PIN is in the auxiliary catalogue only when the
                // flag is off, so with it on this branch adds nothing.
                if ("Bluetooth" == selectedCredentialName)
                {
                    foreach (string auxiliaryCredential in winLoginPolicyAuxiliaryCredentialsList)
                    {
                        if (validateEntryToAdd(auxiliaryCredential, selectedCredentialName))
                        {
                            if ("PIN" == auxiliaryCredential)
                                updateLoginPolicyAuxiliaryCredentialsList.Add(auxiliaryCredential);
                        }
                    }
                    // Leaving the loop here also skips the PIN/Proximity Card step below. A
                    // non-Intel selection that starts with Bluetooth therefore returns just
                    // ["PIN"], and later selections are ignored.
                    if (selectedCredntialLst[0] == "Bluetooth")
                    {
                        break;
                    }
                }
                else if ("Intel Bluetooth" == selectedCredentialName)
                {
                    // Takes every auxiliary name, "No credential at all" included, except Intel
                    // Bluetooth itself and plain Bluetooth.
                    foreach (string auxiliaryCredential in winLoginPolicyAuxiliaryCredentialsList)
                    {
                        if (validateEntryToAdd(auxiliaryCredential, selectedCredentialName))
                        {
                            updateLoginPolicyAuxiliaryCredentialsList.Add(auxiliaryCredential);
                        }
                    }
                }
                else if ("Spare Key" == selectedCredentialName)
                {
                    // Spare Key adds only "No credential at all", the one branch that passes that
                    // name on without going through validateEntryToAdd.
                    foreach (string auxiliaryCredential in winLoginPolicyAuxiliaryCredentialsList)
                    {
                        if ("No credential at all" == auxiliaryCredential)
                            updateLoginPolicyAuxiliaryCredentialsList.Add(auxiliaryCredential);
                    }
                    // As with Bluetooth, when Spare Key comes first the remaining selections are
                    // not examined.
                    if (selectedCredntialLst[0] == "Spare Key")
                    {
                        break;
                    }
                }
                else if ("Intel Face" == selectedCredentialName)
                {
                    // Takes every auxiliary name except Face and Intel Face.
                    foreach (string auxiliaryCredential in winLoginPolicyAuxiliaryCredentialsList)
                    {
                        if (validateEntryToAdd(auxiliaryCredential, selectedCredentialName))
                        {
                            updateLoginPolicyAuxiliaryCredentialsList.Add(auxiliaryCredential);
                        }
                    }
                }
                else
                {
                    /* Primary Cred except Spare Key does not puts "NCAA" in Auxiliary Cred list */
                    foreach (string primaryCredential in winLoginPolicyPrimaryCredentialsList)
                    {
                        // Other selections draw from the primary catalogue minus Spare Key, the
                        // selected name and its plain/Intel counterpart. Example, flag off and
                        // ["Password"]: Fingerprint, Smart Card, Contactless Card, Virtual Smart
                        // Card, Face and Bluetooth, then PIN and Proximity Card from the step
                        // below, eight names in all.
                        if ("Spare Key" != primaryCredential)
                        {
                            if (validateEntryToAdd(primaryCredential, selectedCredentialName))
                                updateLoginPolicyAuxiliaryCredentialsList.Add(primaryCredential);
                        }
                    }
                }
                // Without Intel support, PIN and Proximity Card exist only as auxiliary names.
                // They are added once each to the result of every selection other than Spare Key.
                if (!IntelAuthenticateEnabled)
                {
                    // Spare Key at any position stops processing here. Its result then lacks PIN
                    // and Proximity Card unless an earlier selection added them, and later
                    // selections are ignored.
                    if ("Spare Key" == selectedCredentialName)
                    {
                        break;
                    }
                    if (!updateLoginPolicyAuxiliaryCredentialsList.Contains("PIN"))
                        updateLoginPolicyAuxiliaryCredentialsList.Add("PIN");
                    if (!updateLoginPolicyAuxiliaryCredentialsList.Contains("Proximity Card"))
                        updateLoginPolicyAuxiliaryCredentialsList.Add("Proximity Card");
                }
                else if (IntelAuthenticateEnabled)
                {
                    // With Intel support, a selected Fingerprint or Face removes its Intel
                    // counterpart from the merged result, and otherwise a selected Intel variant
                    // removes the plain one. If both variants are selected, only the Intel one is
                    // removed.
                    if (selectedCredntialLst.Contains("Fingerprint") && updateLoginPolicyAuxiliaryCredentialsList.Contains("Intel Fingerprint"))
                    {
                        updateLoginPolicyAuxiliaryCredentialsList.RemoveAll(item => item == "Intel Fingerprint");
                    }
                    else if (selectedCredntialLst.Contains("Intel Fingerprint") && updateLoginPolicyAuxiliaryCredentialsList.Contains("Fingerprint"))
                    {
                        updateLoginPolicyAuxiliaryCredentialsList.RemoveAll(item => item == "Fingerprint");
                    }
                    if (selectedCredntialLst.Contains("Face") && updateLoginPolicyAuxiliaryCredentialsList.Contains("Intel Face"))
                    {
                        updateLoginPolicyAuxiliaryCredentialsList.RemoveAll(item => item == "Intel Face");
                    }
                    else if (selectedCredntialLst.Contains("Intel Face") && updateLoginPolicyAuxiliaryCredentialsList.Contains("Face"))
                    {
                        updateLoginPolicyAuxiliaryCredentialsList.RemoveAll(item => item == "Face");
                    }
                }
                // The out value now points to the working list; the copy made after the loop
                // replaces it.
                newlyAddedCreds = updateLoginPolicyAuxiliaryCredentialsList;
            }
            // Duplicates appear when several selections admit the same name; Distinct keeps each
            // name at its first position.
            newlyAddedCreds = updateLoginPolicyAuxiliaryCredentialsList.Distinct().ToList();
        }
        #endregion

        #region Get primary credentials that has been removed from auxiliary list in each select
        /// <summary>
        /// Lists auxiliary names that are missing from the primary catalogue, leaving out "No
        /// credential at all". With the flag off this gives ["Proximity Card", "PIN"]. With the
        /// flag on, every other auxiliary name is also primary, so the list is empty.
        /// </summary>
        public override void GetRemovedCredentials(string selectedCredntial, out List<string> newlyAddedCreds)
        {
            InitializeLogonCredentials();
            InitializePrimaryCredentials();
            newlyAddedCreds = new List<string>();

            foreach (string auxiliaryCredential in winLoginPolicyAuxiliaryCredentialsList)
            {
                if (!winLoginPolicyPrimaryCredentialsList.Contains(auxiliaryCredential) && ("No credential at all" != auxiliaryCredential))
                {
                    newlyAddedCreds.Add(auxiliaryCredential);
                }
            }
        }
        #endregion

        #region Reset available Auxiliary credential list when selected is PIN or Proximity
        /// <summary>
        /// Returns true with a copy of the primary catalogue only when the flag is off and PIN or
        /// Proximity Card is chosen; otherwise it returns false with an empty list. It does not
        /// rebuild the catalogue, so an earlier call must have built
        /// winLoginPolicyPrimaryCredentialsList under the current flag.
        /// </summary>
        public override bool ResetAvailableCredentials(string selectedCred, out List<string> lstofCredentials)
        {
            lstofCredentials = new List<string>();
            if (!IntelAuthenticateEnabled)
            {
                if (selectedCred == "PIN" || selectedCred == "Proximity Card")
                {
                    foreach (string prim in winLoginPolicyPrimaryCredentialsList)
                    {
                        lstofCredentials.Add(prim);
                    }
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Credential Entries Validation
        /// <summary>
        /// Returns false when the two names match exactly or form a plain/Intel pair of
        /// Fingerprint, Bluetooth or Face, in either order; PIN and Intel PIN are not treated as a
        /// pair. Comparisons are ordinal and case-sensitive, and alreadySelectedEntry must not be
        /// null because Equals is called on it. Example: ("Face", "Intel Face") gives false and
        /// ("Face", "Password") gives true.
        /// </summary>
        public override bool validateEntryToAdd(string alreadySelectedEntry, string newEntry)
        {
            if ("Fingerprint" == alreadySelectedEntry)
            {
                if (newEntry.Equals("Intel Fingerprint"))
                {
                    return false;
                }
            }
            else if ("Intel Fingerprint" == alreadySelectedEntry)
            {
                if (newEntry.Equals("Fingerprint"))
                {
                    return false;
                }
            }

            if ("Bluetooth" == alreadySelectedEntry)
            {
                if (newEntry.Equals("Intel Bluetooth"))
                {
                    return false;
                }
            }
            else if ("Intel Bluetooth" == alreadySelectedEntry)
            {
                if (newEntry.Equals("Bluetooth"))
                {
                    return false;
                }
            }
            if ("Face" == alreadySelectedEntry)
            {
                if (newEntry.Equals("Intel Face"))
                {
                    return false;
                }
            }
            else if ("Intel Face" == alreadySelectedEntry)
            {
                if (newEntry.Equals("Face"))
                {
                    return false;
                }
            }

            // Reached when no counterpart rule applied. Identical names are rejected so a
            // credential is never offered alongside itself.
            if (true == alreadySelectedEntry.Equals(newEntry))
            {
                return false;
            }
            else
                return true;
        }
        #endregion
    }
}
