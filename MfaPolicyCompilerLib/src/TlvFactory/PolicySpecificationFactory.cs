/*
 * Builds the root TlvDictionary for a whole policy: six header values taken as stored, then the
 * definitions and declarations subtrees built by their own factories. Definitions and Declarations
 * are passed on without a null check, and both child factories read members of them directly, so
 * each must be present. Null or empty lists inside them simply add no entries.
 */
using MfaPolicyCompilerLib.ObjectModel;

namespace MfaPolicyCompilerLib.TlvFactory
{
    class PolicySpecificationFactory : ITlvDictionaryFactory<PolicySpecificationType>
    {
        public TlvDictionary Create(PolicySpecificationType policySpecification)
        {
            var tlv = new TlvDictionary();
            tlv.Add(TlvTag.POLICY_SPEC_POLICY_ID, policySpecification.PolicyIdentifier);
            tlv.Add(TlvTag.POLICY_SPEC_POLICY_VERSION, policySpecification.PolicyVersion);
            tlv.Add(TlvTag.POLICY_SPEC_FORMAT_VERSION, policySpecification.FormatVersion);
            tlv.Add(TlvTag.POLICY_SPEC_MINIMAL_FORMAT_VERSION, policySpecification.MinimalFormatVersion);
            tlv.Add(TlvTag.POLICY_SPEC_SPEC_VERSION, policySpecification.SpecVersion);
            tlv.Add(TlvTag.POLICY_SPEC_POLICY_UPDATE, policySpecification.PolicyUpdateDate);
            var definitionsFactory  = new PolicyDefinitionsFactory();
            tlv.Add(TlvTag.POLICY_SPEC_DEFS,definitionsFactory.Create(policySpecification.Definitions));
            var declarationsFactory = new PolicyDeclarationFactory();
            tlv.Add(TlvTag.POLICY_SPEC_DECLS, declarationsFactory.Create(policySpecification.Declarations));
            return tlv;
        }
    }
}
