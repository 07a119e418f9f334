/*
 * Decides whether a new credential combination may join an existing list. It returns a
 * CredentialValidationResult and, for the presence conflicts, the names of the entries that clash.
 * The checks run in a fixed order and the first failure wins: identical slots, an equal
 * combination, a pair whose parts already exist alone, then a single credential already used in a
 * pair. Only Primary and Secondary take part in the presence checks.
 */
using System;
using System.Collections.Generic;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    internal static class CredentialValidator
    {
        /// <summary>
        /// Each presence check replaces credentialStrings. It is therefore empty for INVALID,
        /// DUPLICATE and SUCCESS, and holds the clashing names only for the two PRESENT results.
        /// </summary>
        public static CredentialValidationResult IsAddAllowed(List<CredentialTuple> credentialList, CredentialTuple input,out List<string> credentialStrings)
        {
            credentialStrings = new List<string>();
            //(fingerprint,fingerprint) is not allowed
            if (!bothUniqueCredential(input))
            {
                return CredentialValidationResult.INVALID;
            }
            //the same combination in any order is not added twice
            if(isDuplicateCombination(credentialList,input))
            {
                return CredentialValidationResult.DUPLICATE;
            }
            //if combination to be added is (fingerprint,password), then fingerprint or password must not be present alone
            bool presenceValidator=isPrimaryPresentAlone(credentialList, input,out credentialStrings);
            if (presenceValidator)
                return CredentialValidationResult.PRIMARY_PRESENT_ALONE;

            //if a single credential is to be added, it must not be present in any combination
            //[fingerprint,anytype] and [anytype,fingerprint] are just variations
            presenceValidator=isSinglePrimaryPresentInCombination(credentialList, input,out credentialStrings);
            if (presenceValidator)
                return CredentialValidationResult.PRIMARY_PRESENT_IN_COMBINATION;

            return CredentialValidationResult.SUCCESS;
        }

        /// <summary>
        /// Uses CredentialTuple.Equals, so a reordered combination also counts as a duplicate.
        /// </summary>
        private static bool isDuplicateCombination(List<CredentialTuple> credentialList, CredentialTuple input)
        {
            foreach (CredentialTuple c in credentialList)
            {
                if (c.Equals(input))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Fails when both slots hold the same text, which also rejects an input with both slots
        /// set to the marker.
        /// </summary>
        private static bool bothUniqueCredential(CredentialTuple input)
        {
            if (input.Primary.Equals(input.Secondary))
                return false;
            return true;
        }

        /// <summary>
        /// Applies only when input is a pair. Collects every existing single entry whose name
        /// equals either half. For example, with (Password) in the list, adding (Fingerprint,
        /// Password) returns true and lists "Password".
        /// </summary>
        private static bool isPrimaryPresentAlone(List<CredentialTuple> credentialList,CredentialTuple input, out List<string> credentialStrings)
        {
            credentialStrings = new List<string>();
            bool isValid = false;

            if (!input.Secondary.Equals("No credential at all"))
            {
                foreach (CredentialTuple ct in credentialList)
                {
                    if (ct.Primary.Equals(input.Primary) && ct.Secondary.Equals("No credential at all"))
                    {
                        isValid = true;
                        credentialStrings.Add(ct.Primary);
                    }
                }
                foreach (CredentialTuple ct in credentialList)
                {
                    if (ct.Primary.Equals(input.Secondary) && ct.Secondary.Equals("No credential at all"))
                    {
                        isValid = true;
                        credentialStrings.Add(ct.Primary);
                    }
                }
            }
            return isValid;
        }

        /// <summary>
        /// Applies only when input is a single credential. Flags each existing entry that holds
        /// that name in either slot and adds both its names. With (PIN, Fingerprint) in the list,
        /// adding (Fingerprint) returns true with "PIN" and "Fingerprint". An existing single entry
        /// of the same name has already been caught as a duplicate.
        /// </summary>
        private static bool isSinglePrimaryPresentInCombination(List<CredentialTuple> credentialList, CredentialTuple input, out List<string> credentialStrings)
        {
            bool isValid = false;
            credentialStrings = new List<string>();
            if (input.Secondary.Equals("No credential at all"))
            {
                foreach (CredentialTuple credentialTuple in credentialList)
                {
                    if (credentialTuple.Primary.Equals(input.Primary) || credentialTuple.Secondary.Equals(input.Primary))
                    {
                        isValid = true;
                        credentialStrings.Add(credentialTuple.Primary);
                        credentialStrings.Add(credentialTuple.Secondary);
                    }
                }
            }
            return isValid;
        }
    }
}
