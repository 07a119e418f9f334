/*
 * Decides whether a new credential combination may be added to an existing list, returning a
 * CredentialValidationResult and, on a conflict, the names involved. The checks run in a fixed
 * order: a first slot equal to the second slot gives INVALID, and an equal existing entry gives
 * DUPLICATE. Next, a new pair or triple is tested against existing single factors and pairs inside
 * it. Then a new single or pair is tested against existing combinations that already contain it.
 * Empty slots hold the "No credential at all" placeholder, and each check starts a new name list,
 * so the out list only carries names from the check that fired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    internal static class CredentialValidator2
    {
        /// <summary>
        /// credentialStrings is never null on return. It stays empty for INVALID, DUPLICATE and
        /// SUCCESS, because each check adds names only when it returns true.
        /// </summary>
        public static CredentialValidationResult IsAddAllowed(List<CredentialTuple> credentialList, CredentialTuple input, out List<string> credentialStrings)
        {
            credentialStrings = new List<string>();

            // Only the first two slots are compared here. A single factor passes, since its
            // Secondary is the placeholder.
            if (!bothUniqueCredential(input))
            {
                return CredentialValidationResult.INVALID;
            }
            else if (isDuplicateCombination(credentialList, input))
            {
                return CredentialValidationResult.DUPLICATE;
            }
            else
            {
                bool retVal = false;

                // This check runs first, so when both checks would match, PRIMARY_PRESENT_ALONE is
                // reported.
                retVal = isPrimaryPresentAlone(credentialList, input, ref credentialStrings);
                if (retVal)
                    return CredentialValidationResult.PRIMARY_PRESENT_ALONE;

                // The callee replaces the list, discarding anything left by the previous check.
                retVal = isSinglePrimaryPresentInCombination(credentialList, input, ref credentialStrings);
                if (retVal)
                    return CredentialValidationResult.PRIMARY_PRESENT_IN_COMBINATION;

                return CredentialValidationResult.SUCCESS;
            }
        }


        /// <summary>
        /// Compares the input with each entry through CredentialTuple.Equals and returns true at
        /// the first match.
        /// </summary>
        private static bool isDuplicateCombination(List<CredentialTuple> credentialList, CredentialTuple input)
        {
            foreach (CredentialTuple cred in credentialList)
            {
                if (cred.Equals(input))
                    return true;
            }

            return false;
        }


        private static bool bothUniqueCredential(CredentialTuple input)
        {
            if (input.Primary.Equals(input.Secondary))
                return false;

            return true;
        }


        /// <summary>
        /// For a triple input, flags existing single entries naming any of its three factors, and
        /// existing pairs made only of those factors. For a pair input, flags existing single
        /// entries for either factor. A single input always returns false. Example: an existing
        /// Password alone and a new Password+PIN+Face give true with ["Password"].
        /// </summary>
        private static bool isPrimaryPresentAlone(List<CredentialTuple> credentialList, CredentialTuple input, ref List<string> credentialStrings)
        {
            credentialStrings = new List<string>();
            bool retVal = false;
            //3 creds
            if (!input.Tertiary.Equals("No credential at all"))
            {
                //input new combo A+B+C Tertiary cred exists
                //primary alone A or B or C exists
                foreach (CredentialTuple cred in credentialList)
                {
                    if (cred.Primary.Equals(input.Primary) && cred.Secondary.Equals("No credential at all"))
                    {
                        retVal = true;
                        // Names are deduplicated in the triple branch, because the same single
                        // factor can match several slots.
                        if (!credentialStrings.Contains(cred.Primary))
                            credentialStrings.Add(cred.Primary);
                    }
                }

                foreach (CredentialTuple cred in credentialList)
                {
                    if (cred.Primary.Equals(input.Secondary) && cred.Secondary.Equals("No credential at all"))
                    {
                        retVal = true;
                        if (!credentialStrings.Contains(cred.Primary))
                            credentialStrings.Add(cred.Primary);
                    }
                }
                foreach (CredentialTuple cred in credentialList)
                {
                    if (cred.Primary.Equals(input.Tertiary) && cred.Secondary.Equals("No credential at all"))
                    {
                        retVal = true;
                        if (!credentialStrings.Contains(cred.Primary))
                            credentialStrings.Add(cred.Primary);
                    }
                }

                //input new combo A+B+C Tertiary cred exists
                //duo combo A + B exists
                foreach (CredentialTuple cred in credentialList)
                {
                    // A matching pair is reported by its ToString text rather than by factor
                    // names.
                    if (cred.Primary.Equals(input.Primary) && cred.Secondary.Equals(input.Secondary) && cred.Tertiary.Equals("No credential at all"))
                    {
                        retVal = true;
                        if (!credentialStrings.Contains(cred.ToString()))
                        {
                            credentialStrings.Add(cred.ToString());
                        }
                    }
                }
                //input new combo  A+B+C Tertiary cred exists
                //duo combo A+D or B+D or A+C or B+C or C+D exists
                foreach (CredentialTuple cred in credentialList)
                {
                    // Either slot of the existing pair may hold any of the three new factors, in
                    // any order. For example, an existing Face+Password matches a new
                    // Password+PIN+Face.
                    if ((cred.Primary.Equals(input.Primary) || cred.Primary.Equals(input.Secondary) || cred.Primary.Equals(input.Tertiary)) &&
                        (cred.Secondary.Equals(input.Primary) || cred.Secondary.Equals(input.Secondary) || cred.Secondary.Equals(input.Tertiary)) && cred.Tertiary.Equals("No credential at all"))
                    {
                        retVal = true;
                        if (!credentialStrings.Contains(cred.ToString()))
                        {
                            credentialStrings.Add(cred.ToString());
                        }
                    }
                }
            }
            else if (!input.Secondary.Equals("No credential at all"))
            {
                //input new combo A+B Secondary cred exists
                //primary alone A or B exists
                foreach (CredentialTuple cred in credentialList)
                {
                    if (cred.Primary.Equals(input.Primary) && cred.Secondary.Equals("No credential at all"))
                    {
                        retVal = true;
                        // This branch adds names without deduplication.
                        credentialStrings.Add(cred.Primary);
                    }
                }

                foreach (CredentialTuple cred in credentialList)
                {
                    if (cred.Primary.Equals(input.Secondary) && cred.Secondary.Equals("No credential at all"))
                    {
                        retVal = true;
                        credentialStrings.Add(cred.Primary);
                    }
                }
            }
            return retVal;
        }


        /// <summary>
        /// For a single input, any existing entry holding that factor in any slot matches. For a
        /// pair input, an existing pair with both factors in either order matches, as does a triple
        /// containing both. A triple input always returns false. Example: an existing
        /// Password+PIN+Face and a new PIN+Face give true with Password, PIN, Face.
        /// </summary>
        private static bool isSinglePrimaryPresentInCombination(List<CredentialTuple> credentialList, CredentialTuple input, ref List<string> credentialStrings)
        {
            bool retVal = false;
            credentialStrings = new List<string>();

            //new entry is a single cred and exisiting entries are combo for the same cred
            if (input.Secondary.Equals("No credential at all"))
            {
                foreach (CredentialTuple cred in credentialList)
                {
                    // Any existing entry holding the factor in any position counts, including
                    // another single entry of the same factor.
                    if (cred.Primary.Equals(input.Primary) || (cred.Secondary.Equals(input.Primary)) || cred.Tertiary.Equals(input.Primary))
                    {
                        retVal = true;
                        // Primary and Secondary are both added, so when the matched entry is a
                        // single factor the placeholder text appears in the result.
                        credentialStrings.Add(cred.Primary);
                        credentialStrings.Add(cred.Secondary);
                    }
                }
            }
            //new entry is a combo and exiting entries are combo or other single cred
            else if (input.Tertiary.Equals("No credential at all"))
            {
                foreach (CredentialTuple cred in credentialList)
                {
                    //if exisitng entry is a duo combo
                    if (cred.Tertiary.Equals("No credential at all"))
                    {
                        //if new combo and exisitng entry combo has matching pair
                        if ((cred.Primary.Equals(input.Primary) || cred.Secondary.Equals(input.Primary)) && (cred.Primary.Equals(input.Secondary) || cred.Secondary.Equals(input.Secondary)))
                        {
                            retVal = true;
                            credentialStrings.Add(cred.Primary);
                            credentialStrings.Add(cred.Secondary);
                        }
                    }
                    //if exisitng entry is a tri combo
                    else if (!cred.Tertiary.Equals("No credential at all"))
                    {
                        //if new duo combo exisits in tri
                        if ((cred.Primary.Equals(input.Primary) || cred.Secondary.Equals(input.Primary) || cred.Tertiary.Equals(input.Primary)) &&
                            ((cred.Primary.Equals(input.Secondary) || cred.Secondary.Equals(input.Secondary) || cred.Tertiary.Equals(input.Secondary))))
                        {
                            retVal = true;
                            credentialStrings.Add(cred.Primary);
                            credentialStrings.Add(cred.Secondary);
                            if (!cred.Tertiary.Equals("No credential at all"))
                                credentialStrings.Add(cred.Tertiary);

                        }
                    }
                }
            }
            return retVal;
        }
    }
}
