// Stand-in for the management server's SDK, written from the project's callers: the SDK
// namespaces the project's built files import without taking a type from them. A namespace exists
// for the compiler only when it or a namespace inside it holds a type, so each one with no type
// inside holds one internal marker. The last three are named only by alias directives that
// nothing uses; as namespaces they clash with no type name.

namespace AdminUI.AppManFoundation { internal static class NamespaceMarker { } }
namespace ConfigMgrCBDK { internal static class NamespaceMarker { } }
namespace DcmObjectModel { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.AdminConsole.Administration.Sites.Subscriptions { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.AdminConsole.AppManFoundation.Settings.DefinitionModel.Rules { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.AdminConsole.AppModelEx { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.AdminConsole.Application.Wizards.DeploymentTypeWizard.VirtualEnvironment { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.AdminConsole.ApplicationGroupWizard.MergeApplicationGroupOptions { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.AdminConsole.ApplicationManagement { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.AdminConsole.Applications { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.AdminConsole.DcmObjectModel { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.AdminConsole.DcmObjectWrapper { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.AdminConsole.DeepLinks { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.AdminConsole.DesiredConfigurationManagement.Rules { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.AdminConsole.OSD { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.AdminConsole.Properties { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.AdminConsole.SrvRpt { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.AdminConsole.TaskSequence.Common { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.AdminConsole.TaskSequence.Wizards { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.ApplicationManagement.Extender { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.ApplicationManagement.Serialization { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.ApplicationManagement.Validation { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.CIProvider { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.CM.CIProvider { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.CM.DesiredConfigurationManagement { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.Cmdlets.CI.Client { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.DesiredConfigurationManagement.ConfigurationItemSettings.DataTypes { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Configurations { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.DesiredConfigurationManagement.CustomSettings.Discovery { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Expressions.ComplexConstants { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Operators { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Rules { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.Messaging.Framework { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.Security.Cryptography.Pkcs { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.Security.Cryptography.X509Certificates { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.StatusReporting { internal static class NamespaceMarker { } }
namespace Microsoft.SystemsManagementServer.AdminUI.DcmObjectWrapper { internal static class NamespaceMarker { } }
namespace Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Authoring { internal static class NamespaceMarker { } }
namespace Microsoft.SystemsManagementServer.DesiredConfigurationManagement.ConfigurationItemSettings { internal static class NamespaceMarker { } }
namespace Microsoft.SystemsManagementServer.DesiredConfigurationManagement.DataTypes { internal static class NamespaceMarker { } }
namespace Microsoft.SystemsManagementServer.DesiredConfigurationManagement.ExpressionOperators { internal static class NamespaceMarker { } }
namespace SMS_CI_ContentPackage_SchemaVersion.v4 { internal static class NamespaceMarker { } }
namespace SMS_CI_ContentPackage_SchemaVersion.v6 { internal static class NamespaceMarker { } }
namespace SMS_CI_ContentPackage_SchemaVersion.v7 { internal static class NamespaceMarker { } }
namespace SMS_CI_ISVendorExtensions { internal static class NamespaceMarker { } }
namespace Microsoft.ConfigurationManagement.DesiredConfigurationManagement.Version { internal static class NamespaceMarker { } }
namespace SMS_CI_ContentPackage_SchemaVersion.v3.RevisionHistory { internal static class NamespaceMarker { } }
namespace SMS_CI_ContentPackage_SchemaVersion.v3.RevisionHistoryWow { internal static class NamespaceMarker { } }
