// Namespaces the part's files import that hold no type of this part: the wizard's view
// models are HEPApplications and Category (namespace ClientSecurity), its logging is
// IXVEVO.Server.MIK.Logger.
namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.ModelView
{
}

namespace IXVEVO.Server.MIK.UI.Templates.Interfaces.Logging
{
}
