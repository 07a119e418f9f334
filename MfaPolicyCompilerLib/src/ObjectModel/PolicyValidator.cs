/*
 * Checks a policy in two passes: ValidatePolicyXmlSyntax tests the raw XML against a schema
 * embedded in the assembly, and ValidatePolicySemantics walks the parsed PolicySpecificationType.
 * The semantic pass checks definitions first (action definitions, then factor definitions with
 * their parameter definitions) and declarations second. The declaration checks resolve each
 * reference down the chain: a policy instance resolves to an action definition Id, and a factor
 * instance resolves to a factor declaration, then a factor definition, then a parameter
 * definition. CheckItemsUniqueAndValid is the shared check for every list: it checks each item's
 * name or ID format, then checks that the names in the list are distinct. Each failed rule throws,
 * so the first broken rule stops validation, and nothing is returned or stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.Schema;

namespace MfaPolicyCompilerLib.ObjectModel
{
    /// <summary>
    /// Holds no state beyond constants, so one instance can validate any number of policies. Its
    /// protected internal helpers can be reached from subclasses and from the rest of the assembly.
    /// </summary>
    public class PolicyValidator
    {
        /// <summary>
        /// Longest name allowed for an action definition. Every other checked name except policy
        /// IDs uses MaxLengthPolicyString.
        /// </summary>
        public const int MaxLengthActionName = 32;
        public const int MaxLengthPolicyString = 128;

        /// <summary>
        /// Floor for the PtdFactor pinMinLength parameter. Its definition's Min and Default, and
        /// any value set in a declaration, must be at least this, so 4 passes and 3 fails.
        /// </summary>
        private const int PtdFactorPinMinLength = 4;
        private const string PtdFactorName = "PtdFactor";
        private const string PtdFactorPinMinName = "pinMinLength";
        /// <summary>
        /// Longest policy ID accepted by CheckValidOid. It is checked before the pattern is run.
        /// </summary>
        private const int MaxLengthOid = 128;
        /// <summary>
        /// Highest UTF-16 code unit that IsAllAscii accepts: '~' (126) passes and 'é' (233) is
        /// rejected.
        /// </summary>
        private const int LastAsciiCharacterCode = 127;

        /// <summary>
        /// Loads the XSD embedded as a manifest resource, parses xmlPolicy and validates it against
        /// that schema. Malformed XML fails in XDocument.Parse with an XmlException. A well-formed
        /// document that breaks the schema fails on the first validation event, error or warning
        /// alike, as an MfaPolicyCompilerLibException carrying the schema's message.
        /// </summary>
        protected internal void ValidatePolicyXmlSyntax(string xmlPolicy)
        {
            using (var schemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("MfaPolicyCompilerLib.Schema.MfaPolicy.xsd"))
            {
                // A resource name that matches no embedded file yields null rather than throwing,
                // so it is turned into a library exception here.
                if (schemaStream == null)
                    throw new MfaPolicyCompilerLibException("Policy schema not found.");
                using (var reader = new StreamReader(schemaStream))
                {
                    var schemas = new XmlSchemaSet();
                    schemas.Add(string.Empty, System.Xml.XmlReader.Create(reader));
                    var policy = XDocument.Parse(xmlPolicy);
                    policy.Validate(schemas,
                                    delegate(object oBjSenderIgnored, ValidationEventArgs e) { throw new MfaPolicyCompilerLibException(e.Message); });
                }
            }
        }

        /// <summary>
        /// Definitions are checked before declarations, so every lookup made by the declaration
        /// checks lands on definitions that have already passed their own name, range and default
        /// rules.
        /// </summary>
        protected internal void ValidatePolicySemantics(PolicySpecificationType policySpecification)
        {
            ValidatePolicyDefinitions(policySpecification.Definitions);
            ValidatePolicyDeclarations(policySpecification.Declarations, policySpecification.Definitions);
        }

        /// <summary>
        /// Factor declarations go first; policy instances then resolve their factor instances
        /// through those declarations.
        /// </summary>
        private void ValidatePolicyDeclarations(PolicyDeclarationType declarations, PolicyDefinitionType definition)
        {

            ValidateFactorDeclarations(declarations.FactorDeclarations, definition.FactorDefinitions);
            ValidatePolicyInstances(declarations.PolicyInstances, declarations.FactorDeclarations, definition);
        }

        /// <summary>
        /// Policy IDs must be distinct, well-formed dotted identifiers, and each must equal the Id
        /// of some action definition, so a policy can exist only for a defined action.
        /// </summary>
        private void ValidatePolicyInstances(IEnumerable<PolicyInstanceType> policies, IEnumerable<FactorDeclarationType> policyDecls, PolicyDefinitionType policyDefinition)
        {

            CheckItemsUniqueAndValid(policies);
            CheckItemsUniqueAndValid(policyDefinition.ActionDefinitions);
            // check policies
            foreach (var policy in policies)
            {
                var policyId = policy.PolicyId;
                // The lookup matches on ActionDefinitionType.Id, not Name, using exact
                // case-sensitive comparison.
                if (GetActionDefById(policyDefinition.ActionDefinitions, policyId) == null)
                    throw new MfaPolicyCompilerLibException("Policy has undefined policy ID: {0}", policyId);
                ValidateFactorSets(policy.FactorSets, policyDecls, policyDefinition);

            }

        }

        private void ValidateFactorSets(IEnumerable<FactorSetType> factorSets, IEnumerable<FactorDeclarationType> policyDecls, PolicyDefinitionType policyDefs)
        {
            foreach (var factorSet in factorSets)
            {
                ValidateFactorSet(factorSet,policyDecls,policyDefs);
            }
        }

        /// <summary>
        /// Factor instances in one set must be unique by DeclarationName, so a declaration can
        /// appear at most once per set, though it may also appear in other sets. The set's
        /// ForceContinuous flag is read once and applied to every member.
        /// </summary>
        private void ValidateFactorSet(FactorSetType factorSet, IEnumerable<FactorDeclarationType> policyDecls, PolicyDefinitionType policyDefs)
        {
            CheckItemsUniqueAndValid(factorSet.FactorInstances);
            var isFactorSetForceContinous = factorSet.Continuous.ForceContinuous;
            foreach (var factorInstance in factorSet.FactorInstances)
            {
                ValidateFactorInstance(factorInstance,policyDecls,policyDefs,isFactorSetForceContinous);    
            }
        }

        /// <summary>
        /// Resolves the chain from instance to declaration (by DeclarationName) to definition (by
        /// the declaration's DefinitionName), and throws at the first missing link. Parameters set
        /// here are checked with inFactorDeclaration false, so an instance may only override
        /// non-enrollment parameters.
        /// </summary>
        private void ValidateFactorInstance(FactorInstanceType factorInstance, IEnumerable<FactorDeclarationType> factorDecls, PolicyDefinitionType policyDefs, bool isForceContinuous)
        {
            if(factorInstance.ParameterInstances!= null)
                CheckItemsUniqueAndValid(factorInstance.ParameterInstances);
            var factorDecl = GetFactorDeclarationByName(factorDecls,factorInstance.DeclarationName);
            if (factorDecl == null)
                throw new MfaPolicyCompilerLibException("Factor instance is not declared: {0}",factorInstance.DeclarationName);
            var factorDef = GetFactorDefinitionByName(policyDefs.FactorDefinitions, factorDecl.DefinitionName);
            if(factorDef == null)
                throw new MfaPolicyCompilerLibException("Factor instance declaration not defined: {0}", factorInstance.DeclarationName);
            // Example: a set with ForceContinuous true that holds a factor whose definition has
            // IsContinuous false is rejected. With ForceContinuous false, any mix of factors is
            // allowed.
            if (isForceContinuous && !factorDef.IsContinuous)
                throw new MfaPolicyCompilerLibException("ForceContinuous cannot be true in a FactorSet that contains factors whose definitions has IsContinuous == false");
            if (factorInstance.ParameterInstances != null)
                foreach (var paraminstance in factorInstance.ParameterInstances)
                    ValidateParameterInstance(paraminstance,factorDecl,factorDef,false);
        }

        /// <summary>
        /// Enforces the split between enrollment and non-enrollment parameters: a declaration
        /// (inFactorDeclaration true) may only set enrollment parameters, and an instance may only
        /// set non-enrollment ones. The value is then checked against the definition's type and
        /// range. Names are matched against the factor definition's parameter definitions, not
        /// against the declaration's overrides.
        /// </summary>
        private void ValidateParameterInstance(ParameterInstanceType paramInstance, FactorDeclarationType factorDecl, FactorDefinitionType factorDef, Boolean inFactorDeclaration)
        {
            var paramDef = GetParameterDefinitionByName(factorDef.ParameterDefinitions,paramInstance.DefinitionName);
            if (paramDef == null)
                throw new MfaPolicyCompilerLibException("Using undefined factor parameter instance in policy, factor declaration {0}, parameter instance name: {1}", factorDecl.Name, paramInstance.DefinitionName);
            if (inFactorDeclaration)
            {
                if (!paramDef.IsEnrollment)
                    throw new MfaPolicyCompilerLibException("Overriding non-enrollment parameter in a factor declaration. Declaration: {0}, param:{1}", factorDecl.Name, paramInstance.DefinitionName);
            }
            else
            {
                if (paramDef.IsEnrollment)
                    throw new MfaPolicyCompilerLibException("Overriding enrollment parameter in a factor instance. Instance:{0}, param: {1}",factorDecl.Name, paramInstance.DefinitionName);
            }
            ValidateParameterValue(paramDef,paramInstance.Value);
        }

        /// <summary>
        /// Declarations must have distinct, well-formed names before each one is resolved against
        /// the factor definitions.
        /// </summary>
        private void ValidateFactorDeclarations(IEnumerable<FactorDeclarationType> factorDeclarations, IEnumerable<FactorDefinitionType> factorDefinitions)
        {
            CheckItemsUniqueAndValid(factorDeclarations);
            foreach (var factorDeclaration in factorDeclarations)
            {
                ValidateFactorDeclaration(factorDeclaration, factorDefinitions);
            }
        }

        /// <summary>
        /// Both the declaration's own name and the name of the definition it refers to must be
        /// non-blank, and that definition must exist. Parameter overrides are optional.
        /// </summary>
        protected internal void ValidateFactorDeclaration(FactorDeclarationType factorDeclaration, IEnumerable<FactorDefinitionType> factorDefinitions)
        {
            if (string.IsNullOrWhiteSpace(factorDeclaration.Name) || (string.IsNullOrWhiteSpace(factorDeclaration.DefinitionName)))
                throw new MfaPolicyCompilerLibException("Factor declaration missing name.");
            var factorDef = GetFactorDefinitionByName(factorDefinitions, factorDeclaration.DefinitionName);
            if (factorDef == null)
                throw new MfaPolicyCompilerLibException("Factor declared but not defined: {0}", factorDeclaration.Name);
            if (factorDeclaration.ParameterInstances != null)
                ValidateParameterInstances(factorDeclaration, factorDef.ParameterDefinitions, factorDeclaration.ParameterInstances);                
        }

        /// <summary>
        /// Each override must name a parameter of the referenced factor definition, carry a value
        /// valid for it and be an enrollment parameter. The factor-specific rules run last, after
        /// every value has passed the generic type checks.
        /// </summary>
        private void ValidateParameterInstances(FactorDeclarationType decl, IEnumerable<ParameterDefinitionType> parameterDefinitions, IEnumerable<ParameterInstanceType> parameterInstances)
        {
            CheckItemsUniqueAndValid(parameterInstances);
            foreach (var parameterInstance in parameterInstances)
            {
                ValidateParameterInstance(parameterDefinitions, parameterInstance);
                // The lookup cannot return null here, because ValidateParameterInstance above has
                // already thrown for an unknown name.
                if (!GetParameterDefinitionByName(parameterDefinitions, parameterInstance.DefinitionName).IsEnrollment)
                    throw new MfaPolicyCompilerLibException("Overriding non-enrollment parameter in a factor declaration. Declaration: {0}, param:{1}", decl.Name, parameterInstance.DefinitionName);
            }
            ValidateParameterInstancesLogic(decl, parameterInstances);

        }

        /// <summary>
        /// Two-argument form used for declarations: it checks only that the parameter exists and
        /// that its value is valid. The caller applies the enrollment rule.
        /// </summary>
        private void ValidateParameterInstance(IEnumerable<ParameterDefinitionType> parameterDefinitions, ParameterInstanceType parameterInstance)
        {
            var name = parameterInstance.DefinitionName;
            var paramDef = GetParameterDefinitionByName(parameterDefinitions, name);
            if (paramDef == null)
                throw new MfaPolicyCompilerLibException("Undefined parameter instantiated: {0}", name);
            ValidateParameterValue(paramDef, parameterInstance.Value);
        }
        /// <summary>
        /// Extra rule for declarations of the PtdFactor definition: a pinMinLength override below
        /// PtdFactorPinMinLength is rejected, so "3" fails and "4" passes. Both names are matched
        /// exactly and case-sensitively.
        /// </summary>
        private void ValidateParameterInstancesLogic(FactorDeclarationType factorDeclaration, IEnumerable<ParameterInstanceType> parameterInstances)
        {
            if (PtdFactorName.Equals(factorDeclaration.DefinitionName))
            {
                foreach (var parameterInstance in parameterInstances)
                {
                    if (PtdFactorPinMinName.Equals(parameterInstance.DefinitionName))
                    {
                        // By the time this parse runs, the value has already passed
                        // ValidateParameterValue for its definition.
                        if ( int.Parse(parameterInstance.Value) < PtdFactorPinMinLength)
                            throw new MfaPolicyCompilerLibException("PtdFactor pinMinLength must be less than {0} but is {1}", PtdFactorPinMinLength, parameterInstance.Value);
                    }
                }
            }
        }

        private void ValidatePolicyDefinitions(PolicyDefinitionType definitions)
        {
            ValidateActionDefinitions(definitions.ActionDefinitions);
            ValidateFactorDefinitions(definitions.FactorDefinitions);
        }

        /// <summary>
        /// CheckItemsUniqueAndValid makes the names distinct; this loop also requires distinct Ids,
        /// which are what policy instances are matched on. HashSet.Add returns false for an Id
        /// already seen, for example a second action with Id "1.2.3".
        /// </summary>
        private void ValidateActionDefinitions(IEnumerable<ActionDefinitionType> actionDefinitions)
        {
            CheckItemsUniqueAndValid(actionDefinitions);
            var set = new HashSet<string>();
            foreach (var item in actionDefinitions)
            {
                var notPresent = set.Add(item.Id);
                if(!notPresent)
                    throw new MfaPolicyCompilerLibException("ActionDefinition {0}.{1} error. ID not unique. ActionDefinition count: {2}.",item.Name,item.Id,actionDefinitions.Count());  
            }
        }
        /// <summary>
        /// Factor definition names must be valid and distinct. A definition with no
        /// ParameterDefinitions is accepted and skipped.
        /// </summary>
        private void ValidateFactorDefinitions(IEnumerable<FactorDefinitionType> factorDefinitions)
        {
            CheckItemsUniqueAndValid(factorDefinitions);
            foreach (var factorDef in factorDefinitions)
            {
                if (factorDef.ParameterDefinitions != null)
                    ValidateParameterDefinitions(factorDef,factorDef.ParameterDefinitions);
            }
        }

        /// <summary>
        /// The generic checks run first, so every parameter definition's Min/Max order and Default
        /// have already been validated when the PtdFactor rule parses Default.
        /// </summary>
        private void ValidateParameterDefinitions(FactorDefinitionType factorDef,IEnumerable<ParameterDefinitionType> parameterDefinitions)
        {
            CheckItemsUniqueAndValid(parameterDefinitions);
            ValidateParameterDefinitionsLogic(factorDef,parameterDefinitions);
        }

        /// <summary>
        /// For the definition named PtdFactor, the pinMinLength parameter must have a Min and a
        /// Default of at least PtdFactorPinMinLength. Example: Min 4 with Default "6" passes; Min
        /// 3, or Default "2", fails.
        /// </summary>
        private void ValidateParameterDefinitionsLogic(FactorDefinitionType factorDef,IEnumerable<ParameterDefinitionType> parameterDefinitions)
        {
            if (PtdFactorName.Equals(factorDef.Name))
            {
                foreach (var parameterDef in parameterDefinitions)
                {
                    if (PtdFactorPinMinName.Equals(parameterDef.Name))
                    {
                        if (parameterDef.Min < PtdFactorPinMinLength)
                            throw new MfaPolicyCompilerLibException("PtdFactor pinMinLength minimum length must be less than {0} but is {1}.", PtdFactorPinMinLength, parameterDef.Min);
                        if (int.Parse(parameterDef.Default) < PtdFactorPinMinLength)
                            throw new MfaPolicyCompilerLibException("PtdFactor pinMinLength default length must be less than {0} but is {1}.", PtdFactorPinMinLength, parameterDef.Default);
                    }
                }
            }
        }

        /// <summary>
        /// Checks a string value against the definition's type. BOOL accepts true or false in any
        /// case, LEVEL3 defers to MfaTypes.TryMake, NAME checks the length, TEXT checks for ASCII
        /// and then the length, and NUMERIC parses an Int32 and checks that it lies in Min..Max
        /// inclusive. A FormatException or ArithmeticException raised inside is rethrown with the
        /// parameter's name, type and value.
        /// </summary>
        private void ValidateParameterValue(ParameterDefinitionType paramDef, string inVal)
        {
            try {
                switch(paramDef.Type){
                    case ParameterType.BOOL:
                        // "TRUE" and "False" pass; "1", "yes" and " true" (with a leading space)
                        // fail.
                        if(!(inVal.ToLower().Equals("true")||inVal.ToLower().Equals("false")))
                            throw new MfaPolicyCompilerLibException("Not a bool");
                        break;
                    case ParameterType.LEVEL3:
                        // Any FormatException or ArithmeticException that TryMake throws is
                        // rewrapped by the catch blocks below.
                        MfaTypes.TryMake(inVal);  // we don't need the returned object
                        break;
                    case ParameterType.NAME:
                        ValidateParameterDefinitionStringLength(paramDef,inVal);
                        break;
                    case ParameterType.TEXT:
                        if(!IsAllAscii(inVal))
                            throw new MfaPolicyCompilerLibException("Not ASCII String.");
                        ValidateParameterDefinitionStringLength(paramDef,inVal);
                        break;
                    case ParameterType.NUMERIC:
                        // Int32.Parse throws FormatException for "12a", and OverflowException,
                        // which is an ArithmeticException, for "3000000000". Both are caught
                        // below.
                        var val = Int32.Parse(inVal);
                        // Both bounds are inclusive: with Min 4 and Max 8, "4" and "8" pass and
                        // "9" fails.
                        var isValid = (val <=paramDef.Max && val>=paramDef.Min);
                        if(!isValid)
                            throw new MfaPolicyCompilerLibException("Parameter instance ({0}) value ({1}) out of range defined in parameter definition ({2} : {3}).", paramDef.Name, inVal, paramDef.Min, paramDef.Max);
                        break;
                    default:
                        // Reached only for a ParameterType value not listed above. This exception
                        // is not caught by the handlers below.
                        throw new NotSupportedException("Should never happen");

                }
            }catch (FormatException e)
            {
                throw new MfaPolicyCompilerLibException("Parameter error. Parameter {0} defined as {1} but assigned mismatched value {2}. Exception: {3}", paramDef.Name, paramDef.Type, inVal, e.Message);
            }
            catch (ArithmeticException e)
            {
                throw new MfaPolicyCompilerLibException("Parameter error. Parameter {0}, value overflow {1}. . Exception: {2}",paramDef.Name, inVal,e.Message);
            }
        }

        /// <summary>
        /// Length is counted in UTF-16 code units and both bounds are inclusive: with Min 1 and Max
        /// 3, "abc" passes, while "abcd" and "" fail.
        /// </summary>
        private void ValidateParameterDefinitionStringLength(ParameterDefinitionType paramDef, string inVal)
        {
            if (inVal.Length > paramDef.Max || inVal.Length < paramDef.Min)
                throw new MfaPolicyCompilerLibException("Parameter instance ({0}) string value ({1}) incorrect length ({2}), must be between {3} and {4}.", paramDef.Name,inVal,inVal.Length, paramDef.Min, paramDef.Max);

        }

        /// <summary>
        /// Linear search that returns the first definition whose Name equals the given name exactly
        /// (ordinal, case-sensitive), or null when none does. The lookups below follow the same
        /// pattern on Name or Id.
        /// </summary>
        private ParameterDefinitionType GetParameterDefinitionByName(IEnumerable<ParameterDefinitionType> parameterDefinitions, string parameterDefinitionName)
            {
                foreach (var paramDef in parameterDefinitions)
                    if (paramDef.Name.Equals(parameterDefinitionName))
                        return paramDef;
                return null;
            }

        protected internal FactorDefinitionType GetFactorDefinitionByName(IEnumerable<FactorDefinitionType> factorDefinitions, string factorName)
        {
            foreach (var factorDef in factorDefinitions)
            {
                if (factorDef.Name.Equals(factorName))
                    return factorDef;
            }
            return null;
        }

        protected internal ActionDefinitionType GetActionDefById(IEnumerable<ActionDefinitionType> actionDefinitions, string actionId)
        {
            foreach (var actDef in actionDefinitions)
            {
                if (actDef.Id.Equals(actionId))
                    return actDef;
            }
            return null;
        }

        protected internal FactorDeclarationType GetFactorDeclarationByName(IEnumerable<FactorDeclarationType> factorDeclarations, string name)
        {
            foreach (var factorDecl in factorDeclarations)
            {
                if (factorDecl.Name.Equals(name))
                    return factorDecl;
            }
            return null;
        }

        protected internal void CheckValidOid(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || name.Length > MaxLengthOid)
                throw new MfaPolicyCompilerLibException("{0} : Name doesn't meet format rules. Name is null, empty or too long.", name);

            // \z anchors at the very end of the string, so unlike $ it does not accept a trailing
            // newline.
            var re = new Regex("^(([0-1]\\.[0-3]{0,1}[0-9](\\.\\d+)*)|(2(\\.\\d+)+))\\z");
            var m = re.Match(name);
            if (!m.Success)
                throw new MfaPolicyCompilerLibException("{0} : Name doesn't meet format rules.", name);
        }

        /// <summary>
        /// Checks only for a blank or overlong name and for the first character, which must be an
        /// ASCII letter; the rest of the name is unchecked. "a b-1" passes, "1abc" and "_x" fail,
        /// and a 33-character action name fails against MaxLengthActionName.
        /// </summary>
        protected internal void CheckValidName(string name, int maxLength)
        {
            if (string.IsNullOrWhiteSpace(name) || name.Length > maxLength)
                throw new MfaPolicyCompilerLibException("{0} : Name doesn't meet format rules. Name is null, empty or too long.", name);
            var re = new Regex("[a-zA-Z]");
            var m = re.Match(name[0].ToString());
            if (!m.Success)
                throw new MfaPolicyCompilerLibException("{0} : Name doesn't meet format rules.", name);
        }

        /// <summary>
        /// Checks one parameter definition: its name must be valid, Min must not exceed Max for
        /// NAME and TEXT, and its Default must itself be a valid value for the definition. For
        /// NUMERIC this puts Default inside Min..Max, so Min 4, Max 16, Default "2" fails.
        /// </summary>
        protected internal void ValidateParameterDefinition(ParameterDefinitionType parameterDefinition)
        {
            CheckValidName(parameterDefinition.Name, MaxLengthPolicyString);
            if (parameterDefinition.Type == ParameterType.NAME || parameterDefinition.Type == ParameterType.TEXT)
            
                if(parameterDefinition.Min>parameterDefinition.Max)
                    throw new MfaPolicyCompilerLibException("Parameter Definition ({0}) has min {1} greater max {2}.", parameterDefinition.Name, parameterDefinition.Min, parameterDefinition.Max);
            ValidateParameterValue(parameterDefinition, parameterDefinition.Default);
            
            
            
        }

        /// <summary>
        /// Compares the list's length with its count after Distinct, which uses ordinal string
        /// equality, so "Pin" and "pin" count as different names.
        /// </summary>
        private bool AreUniqueNames(List<string> names)
        {
            return names.Count == names.Distinct().Count();
        }

        /// <summary>
        /// Takes a list typed as objects and, by each item's runtime type, picks the string that
        /// identifies it: PolicyId for policy instances (checked as a dotted identifier),
        /// DefinitionName for parameter instances, DeclarationName for factor instances, and Name
        /// for the rest. Each item is validated as it is visited, so a bad name is reported before
        /// any duplicate. Uniqueness is then checked over the whole list. An empty list passes, and
        /// any other type throws ArgumentException.
        /// </summary>
        protected internal void CheckItemsUniqueAndValid(IEnumerable<Object> mfaObjs)
        {
            var names = new  List<string>();
             
            foreach (var mfaObj in mfaObjs)
            {
                if (mfaObj is PolicyInstanceType)
                {
                    var item = (PolicyInstanceType) mfaObj;
                    var name = item.PolicyId;
                    names.Add(name);
                    CheckValidOid(name);
                }

                else if (mfaObj is ParameterDefinitionType)
                {
                    var item = (ParameterDefinitionType)mfaObj;
                    var name = item.Name;
                    names.Add(name);
                    // Parameter definitions get the full definition check, including their Default
                    // value, not just a name check.
                    ValidateParameterDefinition(item);
                }
                else if (mfaObj is FactorDefinitionType)
                {
                    var item = (FactorDefinitionType)mfaObj;
                    var name = item.Name;
                    names.Add(name);
                    CheckValidName(name, MaxLengthPolicyString);
                }
                else if (mfaObj is ActionDefinitionType)
                {
                    var item = (ActionDefinitionType)mfaObj;
                    var name = item.Name;
                    names.Add(name);
                    // Action names use the shorter MaxLengthActionName limit.
                    CheckValidName(name, MaxLengthActionName);
                }
                else if (mfaObj is FactorDeclarationType)
                {
                    var item = (FactorDeclarationType)mfaObj;
                    var name = item.Name;
                    names.Add(name);
                    CheckValidName(name, MaxLengthPolicyString);
                }
                else if (mfaObj is ParameterInstanceType)
                {
                    var item = (ParameterInstanceType)mfaObj;
                    var name = item.DefinitionName;
                    names.Add(name);
                    CheckValidName(name, MaxLengthPolicyString);
                }
                else if (mfaObj is FactorInstanceType)
                {
                    var item = (FactorInstanceType)mfaObj;
                    var name = item.DeclarationName;
                    names.Add(name);
                    CheckValidName(name, MaxLengthPolicyString);
                }
                else
                    throw new ArgumentException("Unexpected/unrecognized mfa object type");
            }
            if (!AreUniqueNames(names))
                throw new MfaPolicyCompilerLibException("Names are not unique.");
        }

        /// <summary>
        /// An empty string returns true; null throws ArgumentNullException rather than returning
        /// false.
        /// </summary>
        protected internal bool IsAllAscii(string str)
        {
            if(str == null)
                throw new ArgumentNullException("Input string is null");
            for (int i = 0; i < str.Length; i++)
            {
                if(str[i] > LastAsciiCharacterCode)
                    return false;
            }
            return true;
        }
    }
}
