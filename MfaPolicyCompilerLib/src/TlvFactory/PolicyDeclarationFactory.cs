/*
 * Turns the declarations section into a TlvDictionary: first one nested dictionary per factor
 * declaration, then one per policy instance, each group under its own repeated tag. Either list
 * may be null, in which case it adds nothing. Policy instances carry their factor sets and factor
 * instances down through PolicyInstanceFactory, so this call builds the whole declarations
 * subtree.
 */
using MfaPolicyCompilerLib.ObjectModel;

namespace MfaPolicyCompilerLib.TlvFactory
{
    public class PolicyDeclarationFactory :ITlvDictionaryFactory<PolicyDeclarationType>
    {
        public TlvDictionary Create(PolicyDeclarationType policyDeclaration)
        {
            var tlv = new TlvDictionary();
            AddFactorDeclarationsToTlv(tlv, policyDeclaration);
            AddPolicyInstanceToTlv(tlv,policyDeclaration);
            return tlv;
        }

        private void AddFactorDeclarationsToTlv(TlvDictionary tlv, PolicyDeclarationType policyDeclaration)
        {
            if(policyDeclaration.FactorDeclarations==null)
                return;
            var factorDeclarationFactory = new FactorDeclarationFactory();
            foreach (var factorDeclaration in policyDeclaration.FactorDeclarations)
            {
                tlv.Add(TlvTag.POLICY_DEC_FACTOR_DECL, factorDeclarationFactory.Create(factorDeclaration));
            }
        }

        private void AddPolicyInstanceToTlv(TlvDictionary tlv, PolicyDeclarationType policyDeclaration)
        {
            if (policyDeclaration.PolicyInstances == null)
                return;
            var policyInstanceFactory = new PolicyInstanceFactory();
            foreach (var policyInstance in policyDeclaration.PolicyInstances)
            {
                tlv.Add(TlvTag.POLICY_DEC_POLICY_INST, policyInstanceFactory.Create(policyInstance));
            }
        }
    }
}
