/*
 * Wraps the Disable BitLocker step class, which has no settings beyond name and description; Get
 * creates the object and Set fills it with no extra values.
 */
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Disable BitLocker step (SMS_TaskSequence_DisableBitLockerAction).
    /// </summary>
    public class DisableBitlocker : TaskSequenceAction
    {
        public DisableBitlocker(ConnectionManagerBase connection, string name, string description)
            : base(connection, "SMS_TaskSequence_DisableBitLockerAction", name, description)
        {
        }

        public IResultObject GetDisableBitlocker()
        {
            return CreateObject();
        }

        public IResultObject SetDisableBitlocker()
        {
            return FillStep(null);
        }
    }
}
