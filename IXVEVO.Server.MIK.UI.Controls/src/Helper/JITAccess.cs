using System.ComponentModel;

namespace WPFUserControls.Helper
{
    /// <summary>
    /// Access of a device class in the Device Access Manager policy; the policy stores the number.
    /// </summary>
    public enum JITAccess
    {
        [Description("Access denied")]
        Disabled = 0,
        [Description("Full access")]
        Enabled = 1,
        [Description("Read only")]
        ReadOnly = 2,
        [Description("Just in time access")]
        JustInTime = 3,
        [Description("Just in time access")]
        JITA_RW = JustInTime
    }
}
