/*
 * Builds a step that sets one task sequence variable to a value; both go in through the
 * constructor as name-value pairs, so Set needs no filler.
 */
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Set Task Sequence Variable step (SMS_TaskSequence_SetVariableAction).
    /// </summary>
    public class SetTaskSequenceVariable : TaskSequenceAction
    {
        public SetTaskSequenceVariable(ConnectionManagerBase connection, string name, string description, string variableName, string variableValue)
            : base(connection, "SMS_TaskSequence_SetVariableAction", name, description, "VariableName", variableName, "VariableValue", variableValue)
        {
        }

        public IResultObject GetTaskSequenceVariableStep()
        {
            return CreateObject();
        }

        public IResultObject SetTaskSequenceVariableStep()
        {
            return FillStep(null);
        }
    }
}
