/*
 * Checks, without a server, the credential helpers the Client Security pages use. Tuple parses
 * "A+B+C" text into a CredentialTuple, which the validator theory and the policy test take as
 * input. The tests compare the two converters and the two validators side by side. They also cover
 * the visibility rules that disable factors once one is chosen, and the IA policy XML as
 * MfaPolicyCompiler accepts or refuses it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity;
using MfaPolicyCompilerLib;
using Xunit;

namespace Security.Tests.Wizards
{
    /// <summary>
    /// The rules the Client Security pages rest on: credential policy strings, which credentials
    /// may be added and combined, and the Intel Authenticate policy.
    /// </summary>
    public class ClientSecurityRuleTests
    {
        /// <summary>
        /// Missing factors become UIFactorName.NoCredential and any factor past the third is
        /// dropped. For example, "Password+PIN" gives ("Password", "PIN", NoCredential).
        /// </summary>
        private static CredentialTuple Tuple(string text)
        {
            string[] factors = text.Split('+');
            return new CredentialTuple(factors[0], factors.Length > 1 ? factors[1] : UIFactorName.NoCredential, factors.Length > 2 ? factors[2] : UIFactorName.NoCredential);
        }

        [Fact]
        public void PolicyStringsNameEachCredentialByTheSumOfItsFactorBits()
        {
            // A comma-separated list of numbers, one per credential; the assertions show 1 naming
            // Password alone and 8195 naming three factors.
            List<CredentialTuple> credentials = CredentialConverter2.ConvertStringToCredentialList("1,8195", true);

            Assert.Equal(new[] { "Password", "Intel PIN+Fingerprint+Password" }, credentials.Select(c => c.ToString()));
            // Converting back gives the identical text, so the list round-trips.
            Assert.Equal("1,8195", CredentialConverter2.ConvertCredentialListToString(credentials));
            // The property string joins credentials with " or ".
            Assert.Equal("Password or Intel PIN+Fingerprint+Password", CredentialConverter2.ConvertCredentialListToPropertyString(credentials));
            // A saved policy with a space after its commas, or with no credential at all, reads back.
            Assert.Equal(credentials.Select(c => c.ToString()), CredentialConverter2.ConvertStringToCredentialList2("1, 8195", true).Select(c => c.ToString()));
            Assert.Empty(CredentialConverter2.ConvertStringToCredentialList("", true));
            // The first converter knows two-factor credentials only: a third factor is lost.
            Assert.Equal("1,8193,8192", CredentialConverter.ConvertCredentialListToString(CredentialConverter.ConvertStringToCredentialList("1,8193,8195", true)));
        }

        [Theory]
        [InlineData("Password", "Password+Password", CredentialValidationResult.INVALID, CredentialValidationResult.INVALID)]
        [InlineData("Password+Fingerprint", "Fingerprint+Password", CredentialValidationResult.DUPLICATE, CredentialValidationResult.DUPLICATE)]
        [InlineData("Password", "Password+PIN", CredentialValidationResult.PRIMARY_PRESENT_ALONE, CredentialValidationResult.PRIMARY_PRESENT_ALONE)]
        [InlineData("Password+PIN", "PIN", CredentialValidationResult.PRIMARY_PRESENT_IN_COMBINATION, CredentialValidationResult.PRIMARY_PRESENT_IN_COMBINATION)]
        // Only the second validator knows three-factor credentials.
        [InlineData("Password+PIN+Fingerprint", "Password+PIN", CredentialValidationResult.SUCCESS, CredentialValidationResult.PRIMARY_PRESENT_IN_COMBINATION)]
        [InlineData("Password+PIN", "Password+PIN+Fingerprint", CredentialValidationResult.SUCCESS, CredentialValidationResult.PRIMARY_PRESENT_ALONE)]
        [InlineData("Password+PIN+Fingerprint", "Fingerprint", CredentialValidationResult.SUCCESS, CredentialValidationResult.PRIMARY_PRESENT_IN_COMBINATION)]
        [InlineData("Smart Card", "Password", CredentialValidationResult.SUCCESS, CredentialValidationResult.SUCCESS)]
        public void ACredentialIsAddedOnlyWhenNoAllowedCredentialCoversIt(string allowed, string added, CredentialValidationResult first, CredentialValidationResult second)
        {
            // Entries are split on ';', though every data row gives a single allowed credential.
            List<CredentialTuple> list = allowed.Split(';').Select(Tuple).ToList();

            Assert.Equal(first, CredentialValidator.IsAddAllowed(list, Tuple(added), out _));
            // conflicts is checked only for PRIMARY_PRESENT_IN_COMBINATION, where it names the
            // allowed credential's primary factor. For example, with "Password+PIN" allowed and
            // "PIN" added, conflicts[0] is "Password".
            Assert.Equal(second, CredentialValidator2.IsAddAllowed(list, Tuple(added), out List<string> conflicts));
            if (second == CredentialValidationResult.PRIMARY_PRESENT_IN_COMBINATION)
            {
                Assert.Equal(list[0].Primary, conflicts[0]);
            }
        }

        [Fact]
        public void FactorsCombineOnlyWithThoseTheLogonRulesAllow()
        {
            var logon = new WinLogonCredentialVisibility();
            // IntelAuthenticateEnabled is static: the first two queries run with it off and the
            // third with it on, and it stays on after the test.
            CredentialVisibility.IntelAuthenticateEnabled = false;
            logon.GetDisabledCredentials(new List<string> { "Spare Key" }, out List<string> withSpareKey);
            logon.GetDisabledCredentials(new List<string> { "Bluetooth" }, out List<string> withBluetooth);
            CredentialVisibility.IntelAuthenticateEnabled = true;
            logon.GetDisabledCredentials(new List<string> { "Intel Fingerprint" }, out List<string> withIntelFingerprint);

            // Choosing Spare Key disables only NoCredential.
            Assert.Equal(new[] { UIFactorName.NoCredential }, withSpareKey);
            // Choosing Bluetooth disables PIN alone.
            Assert.Equal(new[] { "PIN" }, withBluetooth);
            Assert.Contains("Password", withIntelFingerprint);
            Assert.DoesNotContain("Fingerprint", withIntelFingerprint);
            Assert.DoesNotContain("Intel Fingerprint", withIntelFingerprint);
            // The VPN rules refuse pairing these two Bluetooth factors.
            Assert.False(new VPNCredeVisibility().validateEntryToAdd("Intel Bluetooth", "Bluetooth"));
        }

        [Fact]
        public void IntelPolicyNeedsAllFactorsOfACredentialAndOnlyListsPoliciesWithCredentials()
        {
            var logon = new List<CredentialTuple> { Tuple("Password+Intel PIN"), Tuple("Intel Face") };
            // Only the logon list has credentials, so the empty session and VPN lists add no
            // PolicyInstance, which is why Single succeeds below; the PIN length is 5.
            string xml = IntelAuthenticate.GetIAPolicyString(logon, new List<CredentialTuple>(), new List<CredentialTuple>(), 5);

            XElement policy = XDocument.Parse(xml).Descendants("PolicyInstance").Single();
            Assert.Equal("2.25.1", policy.Attribute("PolicyId").Value);
            // Factor sets follow the logon list's order: two factor instances for the two-factor
            // credential, one for the single-factor one.
            Assert.Equal(new[] { 2, 1 }, policy.Descendants("FactorSet").Select(s => s.Descendants("FactorInstance").Count()));
            Assert.NotEmpty(new MfaPolicyCompiler().CompileXmlPolicy(xml));
            // The Intel PIN's length below the compiler's minimum of four is refused.
            var ex = Assert.Throws<MfaPolicyCompilerLibException>(() => new MfaPolicyCompiler().CompileXmlPolicy(IntelAuthenticate.GetIAPolicyString(logon, null, null, 3)));
            Assert.Contains("(pinMinLength) value (3) out of range", ex.Message);
        }
    }
}
