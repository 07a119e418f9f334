/*
 * Builds a Run Command Line step from a command line, with an optional package and success codes
 * that can be set on the object before SetCommandLineStep.
 */
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Run Command Line step (SMS_TaskSequence_RunCommandLineAction). PackageID and SuccessCodes
    /// are written only when set.
    /// </summary>
    public class RunCommandLineAction : TaskSequenceAction
    {
        public string PackageID { get; set; }

        public string SuccessCodes { get; set; }

        public RunCommandLineAction(ConnectionManagerBase connection, string name, string description, string commandLine)
            : base(connection, "SMS_TaskSequence_RunCommandLineAction", name, description, "CommandLine", commandLine)
        {
        }

        public IResultObject GetCommandLineStep()
        {
            return CreateObject();
        }

        public IResultObject SetCommandLineStep()
        {
            // The callback passes the two optional values to SetValue, so set them before this
            // call for them to take effect.
            return FillStep(step =>
            {
                SetValue(step, "PackageID", PackageID);
                SetValue(step, "SuccessCodes", SuccessCodes);
            });
        }
    }
}
