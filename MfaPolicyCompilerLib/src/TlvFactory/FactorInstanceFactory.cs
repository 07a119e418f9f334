/*
 * Turns a factor instance into a TlvDictionary holding the declaration it refers to, its
 * condition, and one nested dictionary per parameter override, made by ParameterInstanceFactory.
 * The overrides share one tag and are added in list order; a null ParameterInstances list adds
 * none.
 */
using MfaPolicyCompilerLib.ObjectModel;

namespace MfaPolicyCompilerLib.TlvFactory
{
    public class FactorInstanceFactory : ITlvDictionaryFactory<FactorInstanceType>
    {

        public TlvDictionary Create(FactorInstanceType factorInstance)
        {
            var tlv = new TlvDictionary();

            tlv.Add(TlvTag.FACTOR_INST_DECLARATION_NAME, factorInstance.DeclarationName);
            tlv.Add(TlvTag.FACTOR_INST_CONDITION, factorInstance.Condition);
            AddParameterInstancesToTlv(tlv, factorInstance);
            return tlv;
        }
        private void AddParameterInstancesToTlv(TlvDictionary tlv, FactorInstanceType factorInstance)
        {
            if (factorInstance.ParameterInstances == null)
                return;
            var paramInstFactory = new ParameterInstanceFactory();
            foreach (var parameterInstance in factorInstance.ParameterInstances)
            {
                tlv.Add(TlvTag.FACTOR_INST_PARAMETER_INST, paramInstFactory.Create(parameterInstance));
            }
        }
    }
}
