/*
 * Wraps the offline Enable BitLocker class used for pre-provisioning; only name and description
 * are set, Get creates the object and Set fills it with no extra values.
 */
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Pre-provision BitLocker step (SMS_TaskSequence_OfflineEnableBitLockerAction).
    /// </summary>
    public class PreProvisionBitlocker : TaskSequenceAction
    {
        public PreProvisionBitlocker(ConnectionManagerBase connection, string name, string description)
            : base(connection, "SMS_TaskSequence_OfflineEnableBitLockerAction", name, description)
        {
        }

        public IResultObject GetPreProvisionBitlocker()
        {
            return CreateObject();
        }

        public IResultObject SetPreProvisionBitlocker()
        {
            return FillStep(null);
        }
    }
}
