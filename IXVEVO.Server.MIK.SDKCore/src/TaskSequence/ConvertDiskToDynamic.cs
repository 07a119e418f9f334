/*
 * Builds the server's embedded Convert Disk to Dynamic step for one disk: Get makes an empty
 * instance, and Set writes DiskNumber and the common step values into it.
 */
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Convert Disk to Dynamic step (SMS_TaskSequence_ConvertDiskAction) for the disk with this number.
    /// </summary>
    public class ConvertDiskToDynamic : TaskSequenceAction
    {
        public ConvertDiskToDynamic(ConnectionManagerBase connection, string name, string description, int diskNumber)
            : base(connection, "SMS_TaskSequence_ConvertDiskAction", name, description, "DiskNumber", diskNumber)
        {
        }

        public IResultObject GetConvertDiskToDynamic()
        {
            // Replaces any instance already held, so call this before Set; called after Set it
            // starts over with an empty instance.
            return CreateObject();
        }

        public IResultObject SetConvertDiskToDynamic()
        {
            return FillStep(null);
        }
    }
}
