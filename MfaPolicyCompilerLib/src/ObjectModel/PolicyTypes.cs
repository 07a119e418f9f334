/*
 * Defines the policy tree that XmlSerializer fills. A PolicySpecificationType root holds
 * definitions (actions, and factors with their parameter definitions) and declarations (configured
 * factors with parameter values, and policy instances built from factor sets of factor instances).
 * Declarations point back to definitions only through name strings, so these classes hold text
 * links and never object references. Properties without XmlAttribute are read as child elements
 * named after the property.
 */
using System.Xml.Serialization;

namespace MfaPolicyCompilerLib.ObjectModel
{
    /// <summary>
    /// The policy object model, read from XML by XmlSerializer. It mirrors Schema/MfaPolicy.xsd, which
    /// checks the XML first, so every element and attribute read here is there.
    /// </summary>
    [XmlRoot("PolicySpecification")]
    public class PolicySpecificationType
    {
        public PolicyDefinitionType Definitions { get; set; }
        public PolicyDeclarationType Declarations { get; set; }
        /// <summary>
        /// The version and date attributes stay raw strings and are not parsed or compared here.
        /// </summary>
        [XmlAttribute] public string PolicyIdentifier { get; set; }
        [XmlAttribute] public string PolicyVersion { get; set; }
        [XmlAttribute] public string FormatVersion { get; set; }
        [XmlAttribute] public string MinimalFormatVersion { get; set; }
        [XmlAttribute] public string SpecVersion { get; set; }
        [XmlAttribute] public string PolicyUpdateDate { get; set; }
    }

    public class PolicyDefinitionType
    {
        /// <summary>
        /// With XmlArrayItem, the property's element wraps repeated items, e.g.
        /// &lt;ActionDefinitions&gt;&lt;ActionDefinition Name="..."
        /// Id="..."/&gt;&lt;/ActionDefinitions&gt;.
        /// </summary>
        [XmlArrayItem("ActionDefinition")] public ActionDefinitionType[] ActionDefinitions { get; set; }
        [XmlArrayItem("FactorDefinition")] public FactorDefinitionType[] FactorDefinitions { get; set; }
    }

    public class ActionDefinitionType
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Id { get; set; }
    }

    public class FactorDefinitionType
    {
        [XmlArrayItem("ParameterDefinition")] public ParameterDefinitionType[] ParameterDefinitions { get; set; }
        [XmlAttribute] public string Name { get; set; }
        /// <summary>
        /// Enum attributes must spell a member name exactly, e.g. Ui="Optional"; any other text
        /// makes deserialization fail.
        /// </summary>
        [XmlAttribute] public UiSettingType Ui { get; set; }
        [XmlAttribute] public bool IsContinuous { get; set; }
        [XmlAttribute] public bool IsHardened { get; set; }
        [XmlAttribute] public FactorSecurityType FactorType { get; set; }
    }

    public class ParameterDefinitionType
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public bool IsEnrollment { get; set; }
        [XmlAttribute] public ParameterType Type { get; set; }
        [XmlAttribute] public string Default { get; set; }
        /// <summary>
        /// Min and Max are read as int, so non-integer text fails deserialization and a missing
        /// attribute gives 0.
        /// </summary>
        [XmlAttribute] public int Min { get; set; }
        [XmlAttribute] public int Max { get; set; }
    }

    public class PolicyDeclarationType
    {
        [XmlArrayItem("FactorDeclaration")] public FactorDeclarationType[] FactorDeclarations { get; set; }
        [XmlArrayItem("PolicyInstance")] public PolicyInstanceType[] PolicyInstances { get; set; }
    }

    public class FactorDeclarationType
    {
        [XmlArrayItem("ParameterInstance")] public ParameterInstanceType[] ParameterInstances { get; set; }
        [XmlAttribute] public string Name { get; set; }
        /// <summary>
        /// DefinitionName holds the Name of a FactorDefinitionType; the link is by string only.
        /// </summary>
        [XmlAttribute] public string DefinitionName { get; set; }
    }

    public class ParameterInstanceType
    {
        /// <summary>
        /// DefinitionName names a ParameterDefinitionType of the factor's definition; Value stays
        /// text, e.g. a LEVEL3 value "2" becomes 2 through MfaTypes.TryMake.
        /// </summary>
        [XmlAttribute] public string DefinitionName { get; set; }
        [XmlAttribute] public string Value { get; set; }
    }

    public class PolicyInstanceType
    {
        [XmlArrayItem("FactorSet")] public FactorSetType[] FactorSets { get; set; }
        [XmlAttribute] public string PolicyId { get; set; }
    }

    public class FactorSetType
    {
        [XmlArrayItem("FactorInstance")] public FactorInstanceType[] FactorInstances { get; set; }
        /// <summary>
        /// A set written without a Continuous element keeps these defaults: not forced, both checks 0.
        /// </summary>
        public ContinuousType Continuous { get; set; } = new ContinuousType();
    }

    public class FactorInstanceType
    {
        [XmlArrayItem("ParameterInstance")] public ParameterInstanceType[] ParameterInstances { get; set; }
        /// <summary>
        /// DeclarationName holds the Name of a FactorDeclarationType.
        /// </summary>
        [XmlAttribute] public string DeclarationName { get; set; }
        [XmlAttribute] public bool Condition { get; set; }
    }

    public class ContinuousType
    {
        [XmlAttribute] public bool ForceContinuous { get; set; }
        /// <summary>
        /// Both checks are plain ints, with no range enforced by this class.
        /// </summary>
        [XmlAttribute] public int DisconnectCheck { get; set; }
        [XmlAttribute] public int ReconnectCheck { get; set; }
    }

    /// <summary>
    /// Value type of a factor parameter; PolicyValidator checks each value against it.
    /// </summary>
    public enum ParameterType
    {
        /// <summary>
        /// Member names are the exact XML spellings, so renaming one breaks existing policy files.
        /// </summary>
        TEXT,
        NUMERIC,
        BOOL,
        LEVEL3,
        NAME
    }

    /// <summary>
    /// Whether a factor shows UI; written uppercased into the TLV.
    /// </summary>
    public enum UiSettingType
    {
        /// <summary>
        /// These members are mixed case, unlike the other enums, so the XML must read Yes, No or
        /// Optional.
        /// </summary>
        Yes,
        No,
        Optional
    }

    /// <summary>
    /// Security class of a factor.
    /// </summary>
    public enum FactorSecurityType
    {
        OPEN,
        SOFT,
        TRUSTED_CERT,
        SECURE,
        INTERNAL
    }
}
