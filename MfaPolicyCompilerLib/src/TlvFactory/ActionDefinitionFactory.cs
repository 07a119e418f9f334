/*
 * Turns one action definition into a TlvDictionary holding its name and its Id, the value that
 * policy instances are matched against.
 */
using MfaPolicyCompilerLib.ObjectModel;

namespace MfaPolicyCompilerLib.TlvFactory
{
    public class ActionDefinitionFactory:ITlvDictionaryFactory<ActionDefinitionType>
    {
        public TlvDictionary Create(ActionDefinitionType actionDefinition)
        {
            var tlv = new TlvDictionary();
            tlv.Add(TlvTag.ACTION_DEF_NAME, actionDefinition.Name);
            tlv.Add(TlvTag.ACTION_DEF_ID, actionDefinition.Id);
            return tlv;
        }
    }
}
