/*
 * Holds up to three credential names, with the text "No credential at all" marking an unused slot.
 * The slots are read and written through Primary, Secondary and Tertiary. Equality ignores slot
 * order, and the display text skips unused slots.
 */
using System;
using System.Linq.Expressions;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    public class CredentialTuple
    {
        /// <summary>
        /// Every slot starts as the marker, so slots that are never set compare and display as
        /// empty. ToString and the validator both test against this exact text.
        /// </summary>
        private string first = "No credential at all";
        private string second = "No credential at all";
        private string third = "No credential at all";

        public CredentialTuple()
        {
            first = "No credential at all";
            second ="No credential at all";
            third = "No credential at all";
        }

        /// <summary>
        /// Constructor for two tuple
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        public CredentialTuple(string first, string second)
        {
            this.first = first;
            this.second = second;
            this.third = "No credential at all";
        }

        /// <summary>
        /// Constructor for three tuple
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <param name="third"></param>
        public CredentialTuple(string first, string second, string third)
        {
            this.first = first;
            this.second = second;
            this.third = third;
        }

        public string Primary { set { first = value; } get { return first; } }
        public string Secondary { set { second = value; } get { return second; } }

        public string Tertiary { set { third = value; } get { return third; } }

        /// <summary>
        /// Compares the three names as an unordered set by trying all six permutations of other's
        /// slots, so (PIN, Fingerprint) equals (Fingerprint, PIN). A null other or a null slot
        /// throws.
        /// </summary>
        public bool Equals(CredentialTuple other)
        {
            if (true==(first.Equals(other.first) && second.Equals(other.second) && third.Equals(other.third)) ||
                true==(first.Equals(other.first) && second.Equals(other.third) && third.Equals(other.second)) ||
                true==(first.Equals(other.second) && second.Equals(other.first) && third.Equals(other.third)) ||
                true==(first.Equals(other.second) && second.Equals(other.third) && third.Equals(other.first)) ||
                true==(first.Equals(other.third) && second.Equals(other.first) && third.Equals(other.second)) ||
                true==(first.Equals(other.third) && second.Equals(other.second) && third.Equals(other.first))
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Joins the used slots with "+": (PIN, Fingerprint) gives "PIN+Fingerprint", and a single
        /// credential gives its name alone. When only Secondary is the marker, first and third are
        /// joined with no separator.
        /// </summary>
        public override string ToString()
        {
            if (second == "No credential at all")
            {
                if (third == "No credential at all")
                {
                    return first ;
                }
                else
                {
                    return first + third;
                }
            }
            else
            {
                if (third == "No credential at all")
                    return first + "+" + second ;
                else
                    return first + "+" + second + "+" + third;
            }
        }
    }
}
