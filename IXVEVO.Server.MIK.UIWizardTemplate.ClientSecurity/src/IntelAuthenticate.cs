/*
 * Builds one XML policy string from three credential lists (logon, session, VPN) and a minimum PIN
 * length. GetIAPolicyString first gathers the distinct factor names the lists use. It then fills
 * an IAPolicyXML document in a fixed order: an action definition per list, a factor definition and
 * a factor declaration per used factor, and a policy instance per non-empty list holding one
 * factor set per credential. The static factors table gives the values written for each credential
 * name; names missing from the table are left out everywhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    /// <summary>
    /// Writes the Intel Authenticate policy of the logon, session and VPN credential lists: each list
    /// is one policy (action), each credential of a list one factor set, whose factors must all be
    /// given (the tuple's slots); the factors used are defined and declared once.
    /// </summary>
    public static class IntelAuthenticate
    {
        /// <summary>Factor of each credential name: declaration, definition, type, UI, continuous, hardened.</summary>
        private static readonly Dictionary<string, Tuple<string, string, IAFactorSecurityType, IAUISettingType, bool, bool>> factors =
            new Dictionary<string, Tuple<string, string, IAFactorSecurityType, IAUISettingType, bool, bool>>
            {
                { UIFactorName.Password, Factor(FactorDeclarationName.Password, FactorDefinitionName.Password, IAFactorSecurityType.SOFT, IAUISettingType.Yes, false, false) },
                { UIFactorName.FingerPrint, Factor(FactorDeclarationName.FingerPrint, FactorDefinitionName.FingerPrint, IAFactorSecurityType.OPEN, IAUISettingType.Yes, false, false) },
                { UIFactorName.SmartCard, Factor(FactorDeclarationName.SmartCard, FactorDefinitionName.SmartCard, IAFactorSecurityType.TRUSTED_CERT, IAUISettingType.Yes, false, false) },
                { UIFactorName.SpareKey, Factor(FactorDeclarationName.SpareKey, FactorDefinitionName.SpareKey, IAFactorSecurityType.SOFT, IAUISettingType.Yes, false, false) },
                { UIFactorName.ContactlessCard, Factor(FactorDeclarationName.ContactlessCard, FactorDefinitionName.ContactlessCard, IAFactorSecurityType.SOFT, IAUISettingType.No, false, false) },
                { UIFactorName.PIN, Factor(FactorDeclarationName.PIN, FactorDefinitionName.PIN, IAFactorSecurityType.SOFT, IAUISettingType.Yes, false, false) },
                { UIFactorName.ProximityCard, Factor(FactorDeclarationName.ProximityCard, FactorDefinitionName.ProximityCard, IAFactorSecurityType.SOFT, IAUISettingType.No, false, false) },
                { UIFactorName.Bluetooth, Factor(FactorDeclarationName.Bluetooth, FactorDefinitionName.Bluetooth, IAFactorSecurityType.SOFT, IAUISettingType.No, true, false) },
                { UIFactorName.VirtualSmartCard, Factor(FactorDeclarationName.VirtualSmartCard, FactorDefinitionName.VirtualSmartCard, IAFactorSecurityType.TRUSTED_CERT, IAUISettingType.Yes, false, false) },
                { UIFactorName.RSASecureID, Factor(FactorDeclarationName.RSASecureID, FactorDefinitionName.RSASecureID, IAFactorSecurityType.SECURE, IAUISettingType.Yes, false, false) },
                { UIFactorName.IAPin, Factor(FactorDeclarationName.IAPin, FactorDefinitionName.IAPin, IAFactorSecurityType.INTERNAL, IAUISettingType.Yes, false, true) },
                { UIFactorName.IABluetooth, Factor(FactorDeclarationName.IABluetooth, FactorDefinitionName.IABluetooth, IAFactorSecurityType.SECURE, IAUISettingType.No, true, true) },
                { UIFactorName.IAFingerPrint, Factor(FactorDeclarationName.IAFingerPrint, FactorDefinitionName.IAFingerPrint, IAFactorSecurityType.SECURE, IAUISettingType.Yes, false, true) },
                { UIFactorName.IAFaceID, Factor(FactorDeclarationName.IAFaceID, FactorDefinitionName.IAFaceID, IAFactorSecurityType.SECURE, IAUISettingType.Yes, false, true) },
                { UIFactorName.Face, Factor(FactorDeclarationName.Face, FactorDefinitionName.Face, IAFactorSecurityType.OPEN, IAUISettingType.Yes, false, false) }
            };

        /// <summary>The Intel PIN's enrollment parameter: its shortest length, set by the policy's minimum PIN length.</summary>
        private const string PinMinLength = "pinMinLength";

        private static Tuple<string, string, IAFactorSecurityType, IAUISettingType, bool, bool> Factor(string declaration, string definition,
            IAFactorSecurityType type, IAUISettingType ui, bool isContinuous, bool isHardened)
        {
            return Tuple.Create(declaration, definition, type, ui, isContinuous, isHardened);
        }

        public static string GetIAPolicyString(List<CredentialTuple> logonPolicy, List<CredentialTuple> sessionPolicy, List<CredentialTuple> vpnPolicy, int minPinLength)
        {
            // Each entry pairs the action name with its identifier string and its list; the same
            // identifier names both the action definition and, further down, the policy instance,
            // so the two match.
            var policies = new[] { Tuple.Create("Logon", "2.25.1", logonPolicy), Tuple.Create("Session", "2.25.2", sessionPolicy), Tuple.Create("VPN", "2.25.3", vpnPolicy) };
            // Every credential name of every policy, in first use; the empty slots name no factor.
            List<string> used = policies.SelectMany(p => p.Item3 ?? new List<CredentialTuple>())
                .SelectMany(c => new[] { c.Primary, c.Secondary, c.Tertiary }).Where(factors.ContainsKey).Distinct().ToList();

            // Each element below is made from one returned earlier, so the calls keep this order:
            // specification, definitions, actions, factor definitions, then declarations and
            // policy instances.
            IAPolicyXML xml = new IAPolicyXML();
            xml.CreateXmlDocument();
            XmlElement specification = xml.CreatePolicySpecification("ClientSecurity", "1", "1", "1", "1");
            XmlElement definitions = xml.CreateDefinitions(specification);
            XmlElement actions = xml.CreateActionDefinitions(definitions);
            // All three actions are defined even when a list is null or empty; only the policy
            // instances below skip such lists.
            foreach (var policy in policies)
            {
                xml.CreateActionDefinition(actions, policy.Item1, policy.Item2);
            }
            XmlElement factorDefinitions = xml.CreateFactorDefinitions(definitions);
            // Definitions and declarations both walk the same used list, so each factor appears
            // once in each, in first-use order: a logon credential (PIN, Password) and a session
            // credential (Password) give PIN, then Password.
            foreach (var factor in used.Select(name => factors[name]))
            {
                // The tuple is passed out of its stored order here: definition name, UI setting,
                // continuous, hardened, security type, with the enums written as their names.
                XmlElement definition = xml.CreateFactorDefinition(factorDefinitions, factor.Item2, factor.Item4.ToString(), factor.Item5, factor.Item6, factor.Item3.ToString());
                // Only the Intel PIN factor carries a parameter; its definition takes fixed
                // values, while its declaration below takes the caller's length.
                if (factor.Item2 == FactorDefinitionName.IAPin)
                {
                    xml.CreateParameterDefinition(xml.CreateParameterDefinitions(definition), PinMinLength, true, IAParameterType.NUMERIC.ToString(), "4", "4", "16");
                }
            }

            XmlElement declarations = xml.CreateDeclarations(specification);
            XmlElement factorDeclarations = xml.CreateFactorDeclarations(declarations);
            foreach (var factor in used.Select(name => factors[name]))
            {
                XmlElement declaration = xml.CreateFactorDeclaration(factorDeclarations, factor.Item1, factor.Item2);
                if (factor.Item2 == FactorDefinitionName.IAPin)
                {
                    // The declared value is minPinLength as a decimal string, so 6 gives "6"; it
                    // is not checked against the definition's values here.
                    xml.CreateParameterInstance(xml.CreateParameterInstances(declaration), PinMinLength, minPinLength.ToString());
                }
            }

            // One set per credential (any set logs on); its factors are the credential's slots, all needed.
            XmlElement policyInstances = xml.CreatePolicyInstances(declarations);
            // A null or empty list gets no policy instance, although its action was defined above.
            foreach (var policy in policies.Where(p => p.Item3 != null && p.Item3.Count > 0))
            {
                XmlElement factorSets = xml.CreateFactorSets(xml.CreatePolicyInstance(policyInstances, policy.Item2));
                foreach (CredentialTuple credential in policy.Item3)
                {
                    List<string> names = new[] { credential.Primary, credential.Secondary, credential.Tertiary }.Where(factors.ContainsKey).ToList();
                    // A credential whose slots name no factor of the table would give an empty
                    // set, so it is skipped.
                    if (names.Count == 0)
                    {
                        continue;
                    }
                    // The first known slot opens the credential's set, and the later ones are
                    // added to that set's FactorInstances, keeping slot order: (Password, PIN)
                    // gives one set with Password's declaration, then PIN's.
                    XmlElement factorSet = xml.OR(factorSets, factors[names[0]].Item1, true);
                    foreach (string name in names.Skip(1))
                    {
                        xml.AND(factorSet["FactorInstances"], factors[name].Item1, true);
                    }
                }
            }
            return xml.GetXMLString();
        }
    }
}
