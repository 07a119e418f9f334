/*
 * Wraps the Enable BitLocker step class, which has no settings beyond name and description; Get
 * creates the object and Set fills it with no extra values.
 */
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Enable BitLocker step (SMS_TaskSequence_EnableBitLockerAction).
    /// </summary>
    public class EnableBitlocker : TaskSequenceAction
    {
        public EnableBitlocker(ConnectionManagerBase connection, string name, string description)
            : base(connection, "SMS_TaskSequence_EnableBitLockerAction", name, description)
        {
        }

        public IResultObject GetEnableBitlocker()
        {
            return CreateObject();
        }

        public IResultObject SetEnableBitlocker()
        {
            return FillStep(null);
        }
    }
}
