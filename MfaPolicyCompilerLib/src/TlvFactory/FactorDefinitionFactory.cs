/*
 * Turns a factor definition into a TlvDictionary holding its name, its UI kind as upper-case text,
 * the continuous and hardened flags, and the factor type as its enum name. It then adds one nested
 * dictionary per parameter definition, built by ParameterDefinitionFactory under a repeated tag. A
 * definition with no ParameterDefinitions gets no parameter entries.
 */
using System;
using MfaPolicyCompilerLib.ObjectModel;

namespace MfaPolicyCompilerLib.TlvFactory
{
    public class FactorDefinitionFactory : ITlvDictionaryFactory<FactorDefinitionType>
    {

        public TlvDictionary Create(FactorDefinitionType factorDefinition)
        {
            var tlv = new TlvDictionary();

            tlv.Add(TlvTag.FACTOR_DEF_NAME, factorDefinition.Name);
            tlv.Add(TlvTag.FACTOR_DEF_UI, factorDefinition.Ui.ToString().ToUpper()); //its enum but we need uppercase
            tlv.Add(TlvTag.FACTOR_DEF_IS_CONTINUOUS, factorDefinition.IsContinuous);
            tlv.Add(TlvTag.FACTOR_DEF_IS_HARDENED, factorDefinition.IsHardened);
            // ToString keeps the enum member's name exactly as declared, with no case change,
            // unlike the UI entry above.
            tlv.Add(TlvTag.FACTOR_DEF_TYPE, factorDefinition.FactorType.ToString());
            AddParameterDefinitionToTlv(tlv, factorDefinition);

            return tlv;
        }
        private void AddParameterDefinitionToTlv(TlvDictionary tlv, FactorDefinitionType factorDefinition)
        {
            if (factorDefinition.ParameterDefinitions == null)
                return;
            var paramDefFactory = new ParameterDefinitionFactory();
            foreach (var parameterDefinition in factorDefinition.ParameterDefinitions)
            {
                tlv.Add(TlvTag.FACTOR_DEF_PARAMETER_DEFN, paramDefFactory.Create(parameterDefinition));
            }
        }
    }
}
