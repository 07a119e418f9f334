using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Task sequence variable condition (SMS_TaskSequence_VariableConditionExpression): Variable
    /// compared with Value by Operator.
    /// </summary>
    public class TaskSequenceVariable : TaskSequenceObject
    {
        public TaskSequenceVariable(ConnectionManagerBase connection, string variable, string value, string conditionOperator)
            : base(connection, "SMS_TaskSequence_VariableConditionExpression", "Operator", conditionOperator, "Variable", variable, "Value", value)
        {
        }

        public IResultObject GetTaskSequenceVariable()
        {
            return CreateObject();
        }

        public IResultObject SetTaskSequenceVariable()
        {
            return FillObject(null);
        }
    }
}
