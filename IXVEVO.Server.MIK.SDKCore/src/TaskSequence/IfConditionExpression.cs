using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// "If" statement of a condition: its operands joined by the operator its type names. "any" or
    /// "or" gives SMS_TaskSequence_OrOperator, "none" or "not" SMS_TaskSequence_NotOperator, and
    /// any other type ("all") SMS_TaskSequence_AndOperator.
    /// </summary>
    public class IfConditionExpression : TaskSequenceOperands
    {
        public IfConditionExpression(ConnectionManagerBase connection, string type) : base(connection, OperatorClass(type))
        {
        }

        private static string OperatorClass(string type)
        {
            switch ((type ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "any":
                case "or":
                    return "SMS_TaskSequence_OrOperator";
                case "none":
                case "not":
                    return "SMS_TaskSequence_NotOperator";
                default:
                    return "SMS_TaskSequence_AndOperator";
            }
        }

        public void AddOperands(IResultObject operand)
        {
            AddOperand(operand);
        }

        public IResultObject GetConditionExpression()
        {
            return CreateObject();
        }

        public IResultObject SetConditionExpression()
        {
            return FillOperands();
        }
    }
}
