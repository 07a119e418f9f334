/*
 * Turns a parameter definition into a flat TlvDictionary of six entries: the name, the enrollment
 * flag, the type as its enum name (such as "NUMERIC"), the default, and the maximum and minimum as
 * stored.
 */
using System;
using System.Linq;
using MfaPolicyCompilerLib.ObjectModel;

namespace MfaPolicyCompilerLib.TlvFactory
{
    public class ParameterDefinitionFactory: ITlvDictionaryFactory<ParameterDefinitionType>
    {
        public TlvDictionary Create(ParameterDefinitionType parameterDefinition)
        {

            var tlv = new TlvDictionary();
            tlv.Add(TlvTag.PARAM_DEF_NAME, parameterDefinition.Name);
            tlv.Add(TlvTag.PARAM_DEF_IS_ENROLLMENT, parameterDefinition.IsEnrollment);
            tlv.Add(TlvTag.PARAM_DEF_TYPE, parameterDefinition.Type.ToString());
            // Default goes in unparsed, so even a NUMERIC default stays as text.
            tlv.Add(TlvTag.PARAM_DEF_DEFAULT, parameterDefinition.Default);
            tlv.Add(TlvTag.PARAM_DEF_MAX, parameterDefinition.Max);
            tlv.Add(TlvTag.PARAM_DEF_MIN, parameterDefinition.Min);

            return tlv;
            
        }
    }
}
