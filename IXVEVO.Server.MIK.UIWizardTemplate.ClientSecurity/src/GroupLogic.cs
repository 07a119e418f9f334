/*
 * Builds the factor-name lists offered for VPN credential selection, and filters them for what may
 * be combined with an already chosen factor. CredentialVisibility is the base: it holds two public
 * lists and a static IntelAuthenticateEnabled flag shared by every instance, and its virtual
 * methods return empty or default results. VPNCredeVisibility rebuilds both lists from the current
 * flag on each query, so a change to the flag takes effect on the next call. With Intel enabled,
 * the Intel Bluetooth, Fingerprint and PIN entries replace plain Bluetooth and PIN, and the
 * primary list also gains Intel Face.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    public class VPNCredeVisibility : CredentialVisibility
    {
        /// <summary>
        /// Seven common factors, plus three Intel or two plain ones, give ten names with Intel and
        /// nine without. Intel Face is never in this list.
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
        /// Same as the auxiliary list, except that the Intel branch also adds Intel Face, giving
        /// eleven names with Intel and nine without.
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
        /// Returns each primary factor that may accompany the first selected entry.
        /// selectedCredntialLst must have at least one element, or the index below throws. Only
        /// element 0 is checked through validateEntryToAdd, while the Intel pruning below looks at
        /// the whole list.
        /// </summary>
        public override void GetDisabledCredentials(List<string> selectedCredntialLst, out List<string> newlyAddedCreds)
        {
            InitializeLogonCredentials();
            InitializePrimaryCredentials();
            newlyAddedCreds = new List<string>();
            //check if Primary Factors selected and add to a list
            List<string> listToBeAdded = new List<string>();
            string enteredString = selectedCredntialLst[0];

            foreach(string logonValue in winLoginPolicyPrimaryCredentialsList)
            {
                // Each candidate goes in as the first argument and the selection as the second.
                // The Fingerprint and Bluetooth twin rules are checked in both directions, so this
                // order does not change the result.
                if (validateEntryToAdd(logonValue,enteredString))
                {
                    listToBeAdded.Add(logonValue);
                }
            }

            //logic for intel authentication,if primary string is same between intel and normal,only normal will be added to the list.
            if (IntelAuthenticateEnabled)
            {
                // validateEntryToAdd has no Face rule. For example, with Intel enabled and
                // ["Face"] selected, Intel Face passes the loop and is removed only here.
                if (selectedCredntialLst.Contains("Fingerprint") && listToBeAdded.Contains("Intel Fingerprint"))
                {
                    listToBeAdded.Remove("Intel Fingerprint");
                }
                else if (selectedCredntialLst.Contains("Intel Fingerprint") && listToBeAdded.Contains("Fingerprint"))
                {
                    listToBeAdded.Remove("Fingerprint");
                }
                if (selectedCredntialLst.Contains("Face") && listToBeAdded.Contains("Intel Face"))
                {
                    listToBeAdded.Remove("Intel Face");
                }
                else if (selectedCredntialLst.Contains("Intel Face") && listToBeAdded.Contains("Face"))
                {
                    listToBeAdded.Remove("Face");
                }

            }
            newlyAddedCreds = listToBeAdded;
        }
        /// <summary>
        /// Ignores selectedCredntial and returns auxiliary names missing from the primary list.
        /// With the lists built above, every auxiliary name is also a primary name, so the result
        /// is empty in both modes.
        /// </summary>
        public override void GetRemovedCredentials(string selectedCredntial, out List<string> newlyAddedCreds)
        {
            InitializeLogonCredentials();
            InitializePrimaryCredentials();
            newlyAddedCreds = new List<string>();

            foreach (string logonValue in winLoginPolicyAuxiliaryCredentialsList)
            {
                if(!winLoginPolicyPrimaryCredentialsList.Contains(logonValue))
                {
                    newlyAddedCreds.Add(logonValue);
                }
            }
            
            
        }

        /// <summary>
        /// Returns false when the two names are equal, or are Fingerprint and Intel Fingerprint, or
        /// Bluetooth and Intel Bluetooth, in either order. PIN and Intel PIN, and Face and Intel
        /// Face, get no special case and count as different.
        /// </summary>
        public override bool validateEntryToAdd(string alreadySelectedEntry, string newEntry)
        {
            //The below logic is only reqired due to intel sting matching.
            //Fingerprint - Intel FingerPrint,PIN-Intel PIN,Bluetooth-Intel Bluetooth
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

            //Normal validation.
            if (alreadySelectedEntry.Equals(newEntry))
            {
                return false;
            }
            else
                return true;
        }
    }

 /// <summary>
 /// Base with no-op defaults. The lists stay null until a subclass's initializers run.
 /// </summary>
 public abstract class CredentialVisibility
    {
     /// <summary>
     /// Static, so it is shared by every instance and subclass. It must be set before the
     /// list-building methods are called.
     /// </summary>
     public static bool IntelAuthenticateEnabled
     {
         get;
         set;
     }
     public List<string> winLoginPolicyAuxiliaryCredentialsList;
     public List<string> winLoginPolicyPrimaryCredentialsList;

     public virtual void InitializeLogonCredentials()
     {
     }

     public virtual void GetDisabledCredentials(List<string> selectedCredntialLst, out List<string> newlyAddedCreds)
     {
         newlyAddedCreds = new List<string>();
     }

     public virtual void GetRemovedCredentials(string selectedCredntial, out List<string> newlyAddedCreds)
     {
         newlyAddedCreds = new List<string>();
     }
     //alreadySelectedEntry will always be primary string,where as new entry will be either primary or single string.
     public virtual bool validateEntryToAdd(string alreadySelectedEntry, string newEntry)
     {
            return true;
     }
     /// <summary>
     /// Default result is an empty list and false. VPNCredeVisibility does not override it.
     /// </summary>
     public virtual bool ResetAvailableCredentials(string selectedCred, out List<string> lstofCredentials)
     {
            lstofCredentials = new List<string>();
            return false;
     }
    }
}
