using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Registry condition (SMS_TaskSequence_RegistryConditionExpression): the value ValueName of
    /// type Type under KeyPath compared with Value by Operator.
    /// </summary>
    public class TaskSequenceRegistryExpression : TaskSequenceObject
    {
        public TaskSequenceRegistryExpression(ConnectionManagerBase connection, string value, string keyPath, string conditionOperator, string valueType, string valueName)
            : base(connection, "SMS_TaskSequence_RegistryConditionExpression", "KeyPath", keyPath, "Operator", conditionOperator,
                  "Type", valueType, "Value", value, "ValueName", valueName)
        {
        }

        public IResultObject GetRegistryExpression()
        {
            return CreateObject();
        }

        public IResultObject SetRegistryExpression()
        {
            return FillObject(null);
        }
    }
}
