/*
 * Builds the server's embedded Format and Partition Disk step for one disk: Get makes an empty
 * instance, and Set writes DiskNumber and the common step values into it.
 */
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Format and Partition Disk step (SMS_TaskSequence_PartitionDiskAction) for the disk with this number.
    /// </summary>
    public class PartitionDiskAction : TaskSequenceAction
    {
        public PartitionDiskAction(ConnectionManagerBase connection, string name, string description, int diskNumber)
            : base(connection, "SMS_TaskSequence_PartitionDiskAction", name, description, "DiskNumber", diskNumber)
        {
        }

        public IResultObject GetPartitionDiskAction()
        {
            return CreateObject();
        }

        public IResultObject SetPartitionDiskAction()
        {
            // Makes the instance first if Get was not called, and null adds no values beyond
            // DiskNumber and the common step values.
            return FillStep(null);
        }
    }
}
