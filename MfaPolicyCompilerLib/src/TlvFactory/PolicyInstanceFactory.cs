/*
 * Turns a policy instance into a TlvDictionary holding its policy ID and one nested dictionary per
 * factor set, built by FactorSetFactory under a repeated tag. A null FactorSets list leaves only
 * the ID.
 */
using MfaPolicyCompilerLib.ObjectModel;

namespace MfaPolicyCompilerLib.TlvFactory
{
    public class PolicyInstanceFactory : ITlvDictionaryFactory<PolicyInstanceType>
    {
        public TlvDictionary Create(PolicyInstanceType policyInstance)
        {
            var tlv = new TlvDictionary();
            tlv.Add(TlvTag.POLICY_INST_POLIICY_ID, policyInstance.PolicyId);
            AddFactorSetsToTlv(tlv, policyInstance);
            return tlv;
        }

        private void AddFactorSetsToTlv(TlvDictionary tlv, PolicyInstanceType policyInstance)
        {
            if (policyInstance.FactorSets == null)
                return;
            var factorSetFactory = new FactorSetFactory();
            foreach (var factorSet in policyInstance.FactorSets)
            {
                tlv.Add(TlvTag.POLICY_INST_FACTOR_SET, factorSetFactory.Create(factorSet));
            }
        }
    }
}
