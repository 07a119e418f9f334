/*
 * Turns a factor declaration into a TlvDictionary holding its name, the name of the factor
 * definition it uses, and one nested dictionary per parameter override, built by
 * ParameterInstanceFactory. Every override is added under the same tag, once per instance in list
 * order. A declaration with no ParameterInstances gets no such entries.
 */
using MfaPolicyCompilerLib.ObjectModel;

namespace MfaPolicyCompilerLib.TlvFactory
{
    public class FactorDeclarationFactory: ITlvDictionaryFactory<FactorDeclarationType>
    {
        public TlvDictionary Create(FactorDeclarationType factorDeclaration)
        {
            var tlv = new TlvDictionary();
            tlv.Add(TlvTag.FACTOR_DEC_NAME, factorDeclaration.Name);
            tlv.Add(TlvTag.FACTOR_DEC_FACTOR_DEF_NAME,factorDeclaration.DefinitionName);
            AddParameterInstancesToTlv(tlv, factorDeclaration);
            return tlv;
        }

        private void AddParameterInstancesToTlv(TlvDictionary tlv, FactorDeclarationType factorDeclaration)
        {
            if (factorDeclaration.ParameterInstances == null)
                return;
            var paramInstanceFactory = new ParameterInstanceFactory();
            foreach (var parameterInstance in factorDeclaration.ParameterInstances)
            {
                tlv.Add(TlvTag.FACTOR_DEC_PARAMETER_INST, paramInstanceFactory.Create(parameterInstance));
            }
        }
    }
}
