using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Installed software condition (SMS_TaskSequence_SoftwareConditionExpression): the product
    /// with this product code and name is installed.
    /// </summary>
    public class TaskSequenceSoftwareConditionExpression : TaskSequenceObject
    {
        public TaskSequenceSoftwareConditionExpression(ConnectionManagerBase connection, string productCode, string productName)
            : base(connection, "SMS_TaskSequence_SoftwareConditionExpression", "ProductCode", productCode, "ProductName", productName)
        {
        }

        public IResultObject GetSoftwareCondition()
        {
            return CreateObject();
        }

        public IResultObject SetSoftwareCondition()
        {
            return FillObject(null);
        }
    }
}
