/*
 * Builds the condition object attached to a step, gathering expressions added one at a time and
 * writing them as its operands when SetConditions runs.
 */
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Condition of a step (SMS_TaskSequence_Condition): all added expressions in Operands.
    /// </summary>
    public class TaskSequenceCondition : TaskSequenceOperands
    {
        public TaskSequenceCondition(ConnectionManagerBase connection) : base(connection, "SMS_TaskSequence_Condition")
        {
        }

        public void AddExpression(IResultObject expression)
        {
            AddOperand(expression);
        }

        public IResultObject GetConditions()
        {
            return CreateObject();
        }

        public IResultObject SetConditions()
        {
            return FillOperands();
        }
    }
}
