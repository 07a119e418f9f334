/*
 * Checks MfaPolicyCompiler by feeding it one XML policy and reading the bytes it returns as nested
 * tag-length-value entries. The first test walks that tree with Read and Text, so each index it
 * uses pins the position at which the compiler writes an entry. Read covers one level only and is
 * applied again to an entry's value to step down, since entries nest inside values. The theory
 * edits the same policy with one text replacement per case and expects the compiler to throw with
 * a given message.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MfaPolicyCompilerLib;
using MfaPolicyCompilerLib.TlvFactory;
using Xunit;

namespace Security.Tests.Mfa
{
    public class MfaPolicyCompilerTests
    {
        // The shape the Client Security wizard's IAPolicyXML writes: its OR gives a factor instance an empty
        // ParameterInstances and then a filled one; its one-instance CreateFactorSet writes no Continuous.
        private const string Policy = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
            + "<PolicySpecification PolicyIdentifier=\"Policy1\" PolicyVersion=\"1\" SpecVersion=\"1\" PolicyUpdateDate=\"2026-12-13T18:44:52.1234567+00:00\" FormatVersion=\"1\" MinimalFormatVersion=\"1\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">"
            + "<Definitions><ActionDefinitions><ActionDefinition Name=\"Logon\" Id=\"1.3.6.1\" /></ActionDefinitions><FactorDefinitions>"
            + "<FactorDefinition Name=\"PtdFactor\" Ui=\"Yes\" IsContinuous=\"false\" IsHardened=\"true\" FactorType=\"INTERNAL\"><ParameterDefinitions>"
            + "<ParameterDefinition Name=\"pinMinLength\" IsEnrollment=\"true\" Type=\"NUMERIC\" Default=\"4\" Min=\"4\" Max=\"8\" />"
            + "<ParameterDefinition Name=\"retries\" IsEnrollment=\"false\" Type=\"NUMERIC\" Default=\"3\" Min=\"1\" Max=\"5\" /></ParameterDefinitions></FactorDefinition>"
            + "<FactorDefinition Name=\"BtFactor\" Ui=\"No\" IsContinuous=\"true\" IsHardened=\"false\" FactorType=\"SOFT\" /></FactorDefinitions></Definitions>"
            + "<Declarations><FactorDeclarations><FactorDeclaration Name=\"Pin\" DefinitionName=\"PtdFactor\"><ParameterInstances><ParameterInstance DefinitionName=\"pinMinLength\" Value=\"6\" /></ParameterInstances></FactorDeclaration>"
            + "<FactorDeclaration Name=\"Phone\" DefinitionName=\"BtFactor\" /></FactorDeclarations>"
            + "<PolicyInstances><PolicyInstance PolicyId=\"1.3.6.1\"><FactorSets>"
            + "<FactorSet><FactorInstances><FactorInstance DeclarationName=\"Pin\" Condition=\"true\"><ParameterInstances /><ParameterInstances><ParameterInstance DefinitionName=\"retries\" Value=\"5\" /></ParameterInstances></FactorInstance></FactorInstances>"
            + "<Continuous ForceContinuous=\"false\" DisconnectCheck=\"0\" ReconnectCheck=\"0\" /></FactorSet>"
            + "<FactorSet><FactorInstances><FactorInstance DeclarationName=\"Phone\" Condition=\"true\"><ParameterInstances /></FactorInstance></FactorInstances></FactorSet>"
            + "</FactorSets></PolicyInstance></PolicyInstances></Declarations></PolicySpecification>";

        [Fact]
        public void CompileXmlPolicy_WritesFactorsAndPolicyInOrder()
        {
            var root = Read(new MfaPolicyCompiler().CompileXmlPolicy(Policy));

            // The root order is the compiler's own, not the attribute order of the XML. The policy
            // lists SpecVersion before PolicyUpdateDate, FormatVersion and MinimalFormatVersion,
            // yet the expected order puts both format versions first and SpecVersion fifth.
            Assert.Equal(new[] { TlvTag.POLICY_SPEC_POLICY_ID, TlvTag.POLICY_SPEC_POLICY_VERSION, TlvTag.POLICY_SPEC_FORMAT_VERSION, TlvTag.POLICY_SPEC_MINIMAL_FORMAT_VERSION,
                TlvTag.POLICY_SPEC_SPEC_VERSION, TlvTag.POLICY_SPEC_POLICY_UPDATE, TlvTag.POLICY_SPEC_DEFS, TlvTag.POLICY_SPEC_DECLS }, root.Select(e => e.Key).ToArray());
            Assert.Equal("Policy1", Text(root[0].Value));
            // root[6] and root[7] depend on the eight-key order asserted above. Among the
            // definitions only factor-definition entries are kept, so the action definition is
            // skipped. Each kept entry is read again, and its index 0 is the factor's name.
            var factorDefs = Read(root[6].Value).Where(e => e.Key == TlvTag.POLICY_DEF_FACTOR_DEF).Select(e => Read(e.Value)).ToList();
            Assert.Equal(new[] { "PtdFactor", "BtFactor" }, factorDefs.Select(d => Text(d[0].Value)));
            // The policy writes Ui="Yes", so this pins that the Ui value is written upper-cased,
            // as the second field of the factor definition.
            Assert.Equal("YES", Text(factorDefs[0][1].Value));
            var decls = Read(root[7].Value);
            // Both factor declarations come before the policy instance, in document order, which
            // is why decls[2] is read as the policy below.
            Assert.Equal(new[] { TlvTag.POLICY_DEC_FACTOR_DECL, TlvTag.POLICY_DEC_FACTOR_DECL, TlvTag.POLICY_DEC_POLICY_INST }, decls.Select(e => e.Key).ToArray());
            Assert.Equal(new[] { "Pin", "Phone" }, decls.Take(2).Select(d => Text(Read(d.Value)[0].Value)));
            var policy = Read(decls[2].Value);
            Assert.Equal("1.3.6.1", Text(policy[0].Value));
            // Entry 0 of the policy instance is its ID. Each later entry is read as one factor
            // set, two here, in document order.
            var sets = policy.Skip(1).Select(s => Read(s.Value)).ToList();
            // Set 1: its instance carries the parameter of the second ParameterInstances list.
            var pin = Read(sets[0][0].Value);
            // Within the factor instance, index 0 is the declaration name and index 2 a parameter
            // entry holding the name and then the value. Index 1 is not checked.
            Assert.Equal(new[] { "Pin", "retries", "5" }, new[] { Text(pin[0].Value), Text(Read(pin[2].Value)[0].Value), Text(Read(pin[2].Value)[1].Value) });
            // Set 2: no Continuous element, so the default flags are written: not forced, checks 0.
            Assert.Equal("Phone", Text(Read(sets[1][0].Value)[0].Value));
            // SelectMany joins the values of the Continuous entry's children. The nine zeros
            // therefore fix both the defaults and the total width written, without checking how
            // the bytes split across the fields.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0, 0 }, Read(sets[1][1].Value).SelectMany(e => e.Value));
        }

        [Theory]
        [InlineData("Ui=\"No\"", "Ui=\"Maybe\"", "The 'Ui' attribute is invalid")]
        [InlineData("Name=\"Phone\" DefinitionName", "Name=\"Pin\" DefinitionName", "Names are not unique.")]
        [InlineData("Name=\"Logon\"", "Name=\"LogonLogonLogonLogonLogonLogonLog\"", "LogonLogonLogonLogonLogonLogonLog : Name doesn't meet format rules. Name is null, empty or too long.")]
        [InlineData("PolicyId=\"1.3.6.1\"", "PolicyId=\"1.3.6.2\"", "Policy has undefined policy ID: 1.3.6.2")]
        [InlineData("DeclarationName=\"Phone\"", "DeclarationName=\"Face\"", "Factor instance is not declared: Face")]
        [InlineData("DefinitionName=\"BtFactor\"", "DefinitionName=\"NoFactor\"", "Factor declared but not defined: Phone")]
        [InlineData("Value=\"5\"", "Value=\"9\"", "Parameter instance (retries) value (9) out of range defined in parameter definition (1 : 5).")]
        [InlineData("DefinitionName=\"retries\" Value=\"5\"", "DefinitionName=\"pinMinLength\" Value=\"5\"", "Overriding enrollment parameter in a factor instance. Instance:Pin, param: pinMinLength")]
        [InlineData("DefinitionName=\"pinMinLength\" Value=\"6\"", "DefinitionName=\"retries\" Value=\"4\"", "Overriding non-enrollment parameter in a factor declaration. Declaration: Pin, param:retries")]
        [InlineData("1.3.6.1", "x1.3.6.1", "x1.3.6.1 : Name doesn't meet format rules.")]
        [InlineData("ForceContinuous=\"false\"", "ForceContinuous=\"true\"", "ForceContinuous cannot be true in a FactorSet")]
        [InlineData("Default=\"4\" Min=\"4\"", "Default=\"4\" Min=\"3\"", "PtdFactor pinMinLength minimum length must be less than 4 but is 3.")]
        [InlineData("Default=\"3\"", "Default=\"x\"", "Parameter error. Parameter retries defined as NUMERIC but assigned mismatched value x.")]
        public void CompileXmlPolicy_RejectsPolicyBreakingARule(string find, string replace, string message)
        {
            var ex = Assert.Throws<MfaPolicyCompilerLibException>(() => new MfaPolicyCompiler().CompileXmlPolicy(Policy.Replace(find, replace)));
            Assert.Contains(message, ex.Message);
        }

        /// <summary>
        /// Reads one level of entries: a one-byte tag, a four-byte little-endian length, then that
        /// many value bytes. For example, tag 1 followed by 3,0,0,0 and three value bytes gives one
        /// three-byte entry and moves i on by 8.
        /// </summary>
        private static List<KeyValuePair<TlvTag, byte[]>> Read(byte[] bytes)
        {
            var entries = new List<KeyValuePair<TlvTag, byte[]>>();
            for (var i = 0; i < bytes.Length; )
            {
                var length = bytes[i + 1] | bytes[i + 2] << 8 | bytes[i + 3] << 16 | bytes[i + 4] << 24;
                entries.Add(new KeyValuePair<TlvTag, byte[]>((TlvTag)bytes[i], bytes.Skip(i + 5).Take(length).ToArray()));
                i += 5 + length;
            }
            return entries;
        }

        /// <summary>
        /// The text is the whole entry value decoded as UTF-8. Equality with "Policy1" above thus
        /// pins that no terminator byte is written after a string.
        /// </summary>
        private static string Text(byte[] value)
        {
            return Encoding.UTF8.GetString(value);
        }
    }
}
