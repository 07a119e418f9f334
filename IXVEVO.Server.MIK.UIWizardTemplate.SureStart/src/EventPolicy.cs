using System.ComponentModel;

namespace IXVEVO.Server.MIK.UIWizardTemplate.SureStart
{
    /// <summary>
    /// What the client does on a Sure Start security event. The policy stores the description
    /// text (the default "Log Event Only"); EnumUtils reads it back into the value.
    /// </summary>
    public enum EventPolicy
    {
        [Description("Log Event Only")]
        LogEventOnly,
        [Description("Log Event and notify user")]
        LogEventAndNotifyUser,
        [Description("Log Event and power off system")]
        LogEventAndPowerOffSystem
    }
}

// SureStartUI3 imports this namespace; nothing in it is used.
namespace UIHelper.ObjectValidator
{
}
