/*
 * Converts between a comma-separated string of numeric credential codes and lists of
 * CredentialTuple (up to three factor names, empty slots holding "No credential at all"), and
 * joins tuple lists into display text. Every factor name maps to a power-of-two value, so a
 * tuple's code is the sum of its factors' values. Decoding takes that sum apart again, largest
 * value first. Encoding always uses the table with the Intel factors, while decoding picks the
 * table from the caller's flag. The display-text methods join each tuple's ToString with the
 * localized Resources.or word.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties;
using System.Collections.ObjectModel;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    internal static class CredentialConverter2
    {
       /// <summary>
       /// Factor names keyed by their bit value, including the Intel-specific factors; used for
       /// every encoding and for decoding when Intel authentication is enabled.
       /// </summary>
       private static Dictionary<UInt32, string> factorPairListIAEnabled = new Dictionary<UInt32, string>()
                {
                    {1,"Password"},
                    {2,"Fingerprint"},
                    {4,"Smart Card"},
                    {8,"Spare Key"},
                    {16,"Face"},
                    {32,"Contactless Card"},
                    {128,"PIN"},
                    {256,"Proximity Card"},
                    {512,"Bluetooth"},
                    {2048,"RSA SecureID"},
                    {4096,"Virtual Smart Card"},
                    {8192,"Intel PIN"},
                    {16384,"Intel Bluetooth"},
                    {32768,"Intel Fingerprint"},
                    {65536,"Intel Face"}
                };
       /// <summary>
       /// The same first eleven entries without the Intel factors; decoding with this table cannot
       /// produce an Intel name.
       /// </summary>
       private static Dictionary<UInt32, string> factorPairListIADisabled = new Dictionary<UInt32, string>()
                {
                    {1,"Password"},
                    {2,"Fingerprint"},
                    {4,"Smart Card"},
                    {8,"Spare Key"},
                    {16,"Face"},
                    {32,"Contactless Card"},
                    {128,"PIN"},
                    {256,"Proximity Card"},
                    {512,"Bluetooth"},
                    {2048,"RSA SecureID"},
                    {4096,"Virtual Smart Card"}
                }; 
              
        /// <summary>
        /// Encodes each tuple to its summed code and joins the codes with commas. Tuples whose
        /// names are all missing from the table give 0 and are skipped. For example,
        /// Password+Fingerprint and PIN alone give "3,128". An empty list gives "".
        /// </summary>
        public static string ConvertCredentialListToString(List<CredentialTuple> authPairs)
        {
            string outputString = "";

            foreach (CredentialTuple pair in authPairs)
            {
                UInt32 val = ConvertCredentialPairToInt(pair,factorPairListIAEnabled);
                if (val != 0)
                    outputString += val.ToString() + ",";
            }
            // Only the trailing comma is left to remove, because every appended code is followed
            // by one.
            outputString = outputString.Trim(',');
            return outputString;
        }
        /// <summary>
        /// Same encoding as the List overload, for the collection type the UI binds to.
        /// </summary>
        public static string ConvertCredentialListToString(ObservableCollection<CredentialTuple> authPairs)
        {
            string outputString = "";

            foreach (CredentialTuple pair in authPairs)
            {
                UInt32 val = ConvertCredentialPairToInt(pair, factorPairListIAEnabled);
                if (val != 0)
                    outputString += val.ToString() + ",";
            }
            outputString = outputString.Trim(',');
            return outputString;
        }


        /// <summary>
        /// Each field must parse as a UInt32. A non-numeric, negative or too large field makes
        /// UInt32.Parse throw, and nothing is returned.
        /// </summary>
        public static ObservableCollection<CredentialTuple> ConvertStringToCredentialList2(string credString, bool isIntelAuthEnabled)
        {
            ObservableCollection<CredentialTuple> credList = new ObservableCollection<CredentialTuple>();

            char[] separator = { ' ', ',' };
            // Splitting on both space and comma means "3, 5" yields an empty field; empty fields,
            // including the one from an empty input string, are dropped.
            string[] credArray = credString.Split(separator, StringSplitOptions.RemoveEmptyEntries);

            // Fields have been separated
            Dictionary<UInt32, string> currentFactorList = isIntelAuthEnabled ? factorPairListIAEnabled : factorPairListIADisabled; 

             foreach (string cred in credArray)
            {
                // Parse throws FormatException or OverflowException here, which stops the whole
                // conversion.
                UInt32 id = UInt32.Parse(cred);
                CredentialTuple pair = ConvertIntToCredentialTuple(id, currentFactorList);
                credList.Add(pair);
            }

            return credList;
        }

        /// <summary>
        /// Same decoding as ConvertStringToCredentialList2, but returns a List; the same parse
        /// rules and exceptions apply.
        /// </summary>
        public static List<CredentialTuple> ConvertStringToCredentialList(string credString, bool isIntelAuthEnabled)
        {
            List<CredentialTuple> credList = new List<CredentialTuple>();

            char[] separator = { ' ', ','};
            string[] credArray = credString.Split(separator, StringSplitOptions.RemoveEmptyEntries);

            // Fields have been separated
            Dictionary<UInt32, string> currentFactorList = isIntelAuthEnabled ? factorPairListIAEnabled : factorPairListIADisabled; 

             foreach (string cred in credArray)
            {
                UInt32 id= UInt32.Parse(cred);
                CredentialTuple pair = ConvertIntToCredentialTuple(id, currentFactorList );
                credList.Add(pair);
            }

            return credList;
        }


        /// <summary>
        /// Each of the three slots is looked up by scanning the table's values. A name that is not
        /// in the table, including the "No credential at all" placeholder, contributes 0.
        /// </summary>
        public static UInt32 ConvertCredentialPairToInt(CredentialTuple pair,Dictionary<UInt32, string> factorPairList)
        {
            UInt32 firstNum=0;
           foreach (KeyValuePair<UInt32, string> factor in factorPairList)
           {
               if(factor.Value == pair.Primary)
               {
                   firstNum = factor.Key;
               }
           }

           UInt32 secondNum = 0;
           foreach (KeyValuePair<UInt32, string> factor in factorPairList)
           {
               if(factor.Value == pair.Secondary)
               {
                   secondNum = factor.Key;
               }
           }
           UInt32 thirdNum = 0;
           foreach (KeyValuePair<UInt32, string> factor in factorPairList)
           {
               if(factor.Value == pair.Tertiary)
               {
                   thirdNum = factor.Key;
               }
           }

            // With three different names the sum sets one bit per factor. For example, Password
            // (1) + Smart Card (4) + PIN (128) gives 133.
            return firstNum + secondNum + thirdNum;
        }

        /// <summary>
        /// A code that is itself a key decodes to a single factor. Any other code is split greedily
        /// into at most three names, highest value first, so slot order follows bit value rather
        /// than the order used when encoding.
        /// </summary>
        public static CredentialTuple ConvertIntToCredentialTuple(UInt32 policyNum,Dictionary<UInt32, string> factorPairList)
        {
            CredentialTuple pair;
            if (factorPairList.ContainsKey(policyNum))
            {
                 pair = new CredentialTuple()
                     {
                        Primary = factorPairList[policyNum],Secondary = "No credential at all",Tertiary = "No credential at all"
                     };
            }
            else
            {
                UInt32 secondNum = 0, thirdNum = 0;
                string firstCredential = "No credential at all", secondCredential = "No credential at all", thirdCredential = "No credential at all";
                try
                {
                    foreach (KeyValuePair<UInt32, string> factor in factorPairList.OrderByDescending(x => x.Key))
                    {
                        // The comparison is strict because a code equal to a key was handled
                        // above. For 133, the first key below it is 128, so Primary becomes PIN
                        // and 5 remains.
                        if (policyNum > factor.Key)
                        {
                            firstCredential = factor.Value;
                            secondNum = policyNum - factor.Key;
                            break;
                        }
                    }

                    foreach (KeyValuePair<UInt32, string> factor in factorPairList.OrderByDescending(x => x.Key))
                    {
                        // Uses >= so the remainder can match a key exactly. For 5, the key 4 gives
                        // Smart Card and leaves 1.
                        if (secondNum >= factor.Key)
                        {
                            secondCredential = factor.Value;
                            thirdNum = secondNum - factor.Key;
                            break;
                        }
                    }

                    // For 1, Tertiary becomes Password, so 133 decodes to PIN, Smart Card,
                    // Password. A remainder of 0, or one holding more than one bit, leaves the
                    // placeholder. A code of 0 decodes to three placeholders.
                    if (factorPairList.ContainsKey(thirdNum))
                    {
                        thirdCredential = factorPairList[thirdNum];
                    }
                }
                catch
                {
                }
                pair = new CredentialTuple()
                     {
                        Primary = firstCredential,
                        Secondary = secondCredential,
                        Tertiary = thirdCredential
                     };
            }

            return pair;
                }

        /// <summary>
        /// Builds "first &lt;or&gt; second &lt;or&gt; third" from each tuple's ToString, with
        /// spaces around the localized Resources.or text. An empty list gives "".
        /// </summary>
        public static string ConvertCredentialListToPropertyString(List<CredentialTuple> authPairs)
        {
            if (authPairs.Count == 0)
                return "";
            StringBuilder sb = new StringBuilder();

            sb.Append(authPairs[0].ToString());
            if (authPairs.Count > 1)
            {
                for (int cred = 1; cred < authPairs.Count; cred++)
                {
                    sb.Append(" " + Resources.or + " ");
                    sb.Append(authPairs[cred].ToString());
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Same joining as the List overload, for the bound collection type.
        /// </summary>
        public static string ConvertCredentialListToPropertyString(ObservableCollection<CredentialTuple> authPairs)
        {
            if (authPairs.Count == 0)
                return "";
            StringBuilder sb = new StringBuilder();

            sb.Append(authPairs[0].ToString());
            if (authPairs.Count > 1)
            {
                for (int cred = 1; cred < authPairs.Count; cred++)
                {
                    sb.Append(" " + Resources.or + " ");
                    sb.Append(authPairs[cred].ToString());
                }
            }

            return sb.ToString();
        }




    }
}
