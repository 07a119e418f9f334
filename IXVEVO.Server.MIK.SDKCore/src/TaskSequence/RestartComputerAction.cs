/*
 * Builds a Restart Computer step whose only setting beyond name and description is the message
 * shown.
 */
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Restart Computer step (SMS_TaskSequence_RebootAction) showing the given message.
    /// </summary>
    public class RestartComputerAction : TaskSequenceAction
    {
        public RestartComputerAction(ConnectionManagerBase connection, string name, string description, string message)
            : base(connection, "SMS_TaskSequence_RebootAction", name, description, "Message", message)
        {
        }

        public IResultObject GetRestartComputerActionStep()
        {
            return CreateObject();
        }

        public IResultObject SetRestartComputerActionStep()
        {
            // Passes no extra filler, because Message is already set through the constructor's
            // name-value pair.
            return FillStep(null);
        }
    }
}
