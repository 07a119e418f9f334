/*
 * Translates between credential combinations and comma-separated numeric codes, and builds a
 * readable summary of a combination list. Each credential name maps to a single-bit code. A pair
 * is encoded as the sum of its two codes, and decoding splits a sum back into at most two names by
 * taking the largest code below it and looking up the remainder. Encoding always uses the table
 * with the Intel entries, while decoding picks a table by a flag, so both directions rely on the
 * same key-to-name tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    internal static class CredentialConverter
    {
        /// <summary>
        /// Name for each bit code when Intel authentication is on. The keys are distinct powers of
        /// two, so the sum of two different codes never equals a single code or another pair's sum.
        /// </summary>
        private static Dictionary<uint, string> factorPairListIAEnabled = new Dictionary<uint, string>()
        {
            {1,"Password"},
            {2,"Fingerprint"},
            {4,"Smart Card"},
            {8,"Spare Key"},
            {32,"Contactless Card"},
            {128,"PIN"},
            {256,"Proximity Card"},
            {512,"Bluetooth"},
            {2048,"RSA SecureID"},
            {4096,"Virtual Smart Card"},
            {8192,"Intel PIN"},
            {16384,"Intel Bluetooth"},
            {32768,"Intel Fingerprint"}
        };

        /// <summary>
        /// The same table without the three Intel entries, so codes 8192, 16384 and 32768 have no
        /// name here.
        /// </summary>
        private static Dictionary<uint, string> factorPairListIADisabled = new Dictionary<uint, string>()
        {
            {1,"Password"},
            {2,"Fingerprint"},
            {4,"Smart Card"},
            {8,"Spare Key"},
            {32,"Contactless Card"},
            {128,"PIN"},
            {256,"Proximity Card"},
            {512,"Bluetooth"},
            {2048,"RSA SecureID"},
            {4096,"Virtual Smart Card"}
        };

        /// <summary>
        /// Encodes each pair with the Intel-enabled table and joins the non-zero codes with commas.
        /// A pair whose names match no entry yields 0 and is left out. Example: (Password) and
        /// (PIN, Fingerprint) give "1,130".
        /// </summary>
        public static string ConvertCredentialListToString(List<CredentialTuple> authPairs)
        {
            string outputString = "";
            foreach (CredentialTuple pair in authPairs)
            {
                uint policyNum = ConvertCredentialPairToInt(pair,factorPairListIAEnabled);
                if (policyNum != 0)
                {
                    outputString = outputString + policyNum.ToString() + ",";
                }
            }
            // Removes the comma left after the last code, so an empty or fully unmatched list
            // gives an empty string.
            outputString = outputString.Trim(new char[] { ',' });
            return outputString;
        }

        /// <summary>
        /// The same encoding as the List overload, applied to an ObservableCollection.
        /// </summary>
        public static string ConvertCredentialListToString(System.Collections.ObjectModel.ObservableCollection<CredentialTuple> authPairs)
        {
            string outputString = "";
            foreach (CredentialTuple pair in authPairs)
            {
                uint policyNum = ConvertCredentialPairToInt(pair, factorPairListIAEnabled);
                if (policyNum != 0)
                {
                    outputString = outputString + policyNum.ToString() + ",";
                }
            }
            outputString = outputString.Trim(new char[] { ',' });
            return outputString;
        }

        /// <summary>
        /// Decodes a code string into an ObservableCollection, with the same parsing and table
        /// choice as ConvertStringToCredentialList.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<CredentialTuple> ConvertStringToCredentialList2(string credString, bool isIntelAuthEnabled)
        {
            System.Collections.ObjectModel.ObservableCollection<CredentialTuple> authTuples = new System.Collections.ObjectModel.ObservableCollection<CredentialTuple>();
            char[] delimiterChars = { ' ', ',' };
            // Every piece must parse as uint. The empty pieces that an empty string or adjacent
            // delimiters such as ", " produce are dropped.
            string[] credStrings = credString.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
            // With the flag off, the Intel codes 8192 and above have no direct entry, so they take
            // the splitting path in ConvertIntToCredentialTuple.
            Dictionary<uint, string> factorPairList = isIntelAuthEnabled ? factorPairListIAEnabled : factorPairListIADisabled;

            foreach (string txt in credStrings)
            {
                // uint.Parse throws on any piece that is not a whole number in the uint range, so
                // one bad piece aborts the whole decode.
                uint id = uint.Parse(txt);
                CredentialTuple ct = ConvertIntToCredentialTuple(id, factorPairList);
                authTuples.Add(ct);
            }
            return authTuples;
        }

        /// <summary>
        /// Decodes a string split on commas or spaces into one tuple per piece, in input order. For
        /// example, "1, 130" gives (Password) and (PIN, Fingerprint) with either table.
        /// </summary>
        public static List<CredentialTuple> ConvertStringToCredentialList(string credString, bool isIntelAuthEnabled)
        {
            List<CredentialTuple> authTuples = new List<CredentialTuple>();
            char[] delimiterChars = { ' ', ',' };
            string[] credStrings = credString.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<uint, string> factorPairList = isIntelAuthEnabled ? factorPairListIAEnabled : factorPairListIADisabled;

            foreach (string txt in credStrings)
            {
                // uint.Parse throws on a non-numeric or out-of-range piece, ending the decode with
                // no partial result returned.
                uint id = uint.Parse(txt);
                CredentialTuple ct = ConvertIntToCredentialTuple(id, factorPairList);
                authTuples.Add(ct);
            }
            return authTuples;
        }

        /// <summary>
        /// Finds each name by scanning the table values and adds the two keys. A name not in the
        /// table, including the "No credential at all" marker, contributes 0. Example: (PIN,
        /// Fingerprint) gives 128 + 2 = 130. Tertiary is not encoded.
        /// </summary>
        public static uint ConvertCredentialPairToInt(CredentialTuple pair, Dictionary<uint, string> factorPairList)
        {
            uint primaryIntVal = 0;
            foreach (var entry in factorPairList)
            {
                if (entry.Value == pair.Primary)
                {
                    primaryIntVal = entry.Key;
                }
            }

            uint secondaryIntVal = 0x00;
            foreach (var entry in factorPairList)
            {
                if (entry.Value == pair.Secondary)
                {
                    secondaryIntVal = entry.Key;
                }
            }
            return primaryIntVal + secondaryIntVal;
        }

        /// <summary>
        /// A code that is itself a key gives a single credential. Otherwise the largest key
        /// strictly below the code becomes Primary and the remainder is looked up as Secondary. For
        /// 130, 128 is the first key below it, so PIN is Primary and the remainder 2 gives
        /// Fingerprint. Tertiary stays the marker.
        /// </summary>
        public static CredentialTuple ConvertIntToCredentialTuple(uint policyNum, Dictionary<uint, string> factorPairList)
        {
            if (factorPairList.ContainsKey(policyNum))
            {
                return new CredentialTuple() { Primary = factorPairList[policyNum], Secondary = "No credential at all" };
            }
            else
            {
                uint secPolicyNum = 0x00;
                string primCred = "No credential at all";
                string secCred = "No credential at all";
                string tertCred = "No credential at all";

                // Any exception raised while splitting the code is swallowed, and the names set up
                // to that point are returned.
                try
                {
                    // Walking the keys from largest to smallest makes the first key below
                    // policyNum the largest such key.
                    foreach (KeyValuePair<uint, string> entry in factorPairList.OrderByDescending(x => x.Key))
                    {
                        if (policyNum > entry.Key)
                        {
                            primCred = entry.Value;
                            secPolicyNum = policyNum - entry.Key;
                            break;
                        }
                    }

                    // A remainder with no entry leaves Secondary as the marker. This includes 0,
                    // which results when no key is below the code, and in that case Primary stays
                    // the marker too.
                    if (factorPairList.ContainsKey(secPolicyNum))
                    {
                        secCred = factorPairList[secPolicyNum];
                    }
                }
                catch
                {
                }

                return new CredentialTuple() { Primary = primCred, Secondary = secCred, Tertiary = tertCred };
            }
        }

        /// <summary>
        /// Joins each tuple's display text with the localized word from Properties.Resources.or,
        /// for example "Password or PIN+Fingerprint". An empty list gives an empty string.
        /// </summary>
        public static string ConvertCredentialListToPropertyString(List<CredentialTuple> authPairs)
        {
            if (authPairs.Count == 0)
                return "";
            System.Text.StringBuilder propertyString = new System.Text.StringBuilder();
            propertyString.Append(authPairs[0].ToString());
            if (authPairs.Count > 1)
            {
                for (int i = 1; i < authPairs.Count; ++i)
                {
                    propertyString.Append(" " + Properties.Resources.or + " ");
                    propertyString.Append(authPairs[i].ToString());
                }
            }
            return propertyString.ToString();
        }

        /// <summary>
        /// The ObservableCollection version of the same joining.
        /// </summary>
        public static string ConvertCredentialListToPropertyString(System.Collections.ObjectModel.ObservableCollection<CredentialTuple> authPairs)
        {
            if (authPairs.Count == 0)
                return "";
            System.Text.StringBuilder propertyString = new System.Text.StringBuilder();
            propertyString.Append(authPairs[0].ToString());
            if (authPairs.Count > 1)
            {
                for (int i = 1; i < authPairs.Count; ++i)
                {
                    propertyString.Append(" " + Properties.Resources.or + " ");
                    propertyString.Append(authPairs[i].ToString());
                }
            }
            return propertyString.ToString();
        }
    }
}
