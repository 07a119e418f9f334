/*
 * Turns the definitions section into a TlvDictionary: one nested dictionary per action definition,
 * then one per factor definition, each added under its own tag once per item. A null list
 * contributes nothing. Factor definitions bring their parameter definitions along through
 * FactorDefinitionFactory. The class has no access modifier, so it is internal to the assembly,
 * where PolicySpecificationFactory uses it.
 */
using MfaPolicyCompilerLib.ObjectModel;

namespace MfaPolicyCompilerLib.TlvFactory
{
    class PolicyDefinitionsFactory : ITlvDictionaryFactory<PolicyDefinitionType>
    {
        public TlvDictionary Create(PolicyDefinitionType policyDefinition)
        {
            var tlv = new TlvDictionary();
            AddActionDefinitionsToTlv(tlv, policyDefinition);
            AddFactorDefinitionsToTlv(tlv,policyDefinition);
            return tlv;
        }

        private void AddActionDefinitionsToTlv(TlvDictionary tlv, PolicyDefinitionType policyDefinition)
        {
            if (policyDefinition.ActionDefinitions == null)
                return;
            var actionDefinitionsFactory = new ActionDefinitionFactory();
            foreach (var actionDefinition in policyDefinition.ActionDefinitions)
            {
                tlv.Add(TlvTag.POLICY_DEF_ACTION_DEF, actionDefinitionsFactory.Create(actionDefinition));
            }
        }

        private void AddFactorDefinitionsToTlv(TlvDictionary tlv, PolicyDefinitionType policyDefinition)
        {
            if (policyDefinition.FactorDefinitions == null)
                return;
            var factorDefinitionFactory = new FactorDefinitionFactory();
            foreach (var factorDefinition in policyDefinition.FactorDefinitions)
            {
                tlv.Add(TlvTag.POLICY_DEF_FACTOR_DEF, factorDefinitionFactory.Create(factorDefinition));
            }
        }
    }
}
