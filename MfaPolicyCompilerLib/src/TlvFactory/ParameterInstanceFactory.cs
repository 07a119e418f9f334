/*
 * Turns a parameter override into a TlvDictionary holding the name of the parameter definition it
 * sets and its value, kept as the unparsed string.
 */
using MfaPolicyCompilerLib.ObjectModel;

namespace MfaPolicyCompilerLib.TlvFactory
{
    public class ParameterInstanceFactory : ITlvDictionaryFactory<ParameterInstanceType>
    {

        public TlvDictionary Create(ParameterInstanceType parameterInstance)
        {

            var tlv = new TlvDictionary();
            tlv.Add(TlvTag.PARAM_INST_DEFINITION_NAME, parameterInstance.DefinitionName);
            tlv.Add(TlvTag.PARAM_INST_VALUE, parameterInstance.Value);
            return tlv;

        }
    }
}
