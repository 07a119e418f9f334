using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// WMI query condition (SMS_TaskSequence_WMIConditionExpression): true when the query in the
    /// namespace returns an instance.
    /// </summary>
    public class TaskSequenceWMIQueryExpression : TaskSequenceObject
    {
        public TaskSequenceWMIQueryExpression(ConnectionManagerBase connection, string query, string wmiNamespace)
            : base(connection, "SMS_TaskSequence_WMIConditionExpression", "Namespace", wmiNamespace, "Query", query)
        {
        }

        public IResultObject GetTaskSequenceWMIQueryExpression()
        {
            return CreateObject();
        }

        public IResultObject SetTaskSequenceWMIQueryExpression()
        {
            return FillObject(null);
        }
    }
}
