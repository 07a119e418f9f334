using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using MfaPolicyCompilerLib.ObjectModel;
using MfaPolicyCompilerLib.TlvFactory;

namespace MfaPolicyCompilerLib
{
    /// <summary>
    /// Turns an XML policy into its TLV bytes: schema check, object model, semantic rules, then the
    /// TLV tree built by the factories. Any rule failure is thrown as MfaPolicyCompilerLibException.
    /// </summary>
    public class MfaPolicyCompiler
    {
        public byte[] CompileXmlPolicy(string xml)
        {
            var validator = new PolicyValidator();
            validator.ValidatePolicyXmlSyntax(xml);
            var policy = XDocument.Parse(xml);
            // A FactorInstance may hold several ParameterInstances lists (the policy writer's OR and AND
            // add a second one); they are joined into the first so every parameter is read.
            foreach (var extra in policy.Descendants("ParameterInstances").Where(e => e.ElementsBeforeSelf("ParameterInstances").Any()).ToList())
            {
                extra.ElementsBeforeSelf("ParameterInstances").First().Add(extra.Elements());
                extra.Remove();
            }
            var policySpecification = (PolicySpecificationType)new XmlSerializer(typeof(PolicySpecificationType)).Deserialize(policy.CreateReader());
            validator.ValidatePolicySemantics(policySpecification);
            return new PolicySpecificationFactory().Create(policySpecification).ToArray();
        }
    }
}
