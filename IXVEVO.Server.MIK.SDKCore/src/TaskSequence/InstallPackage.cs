using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Install Package step (SMS_TaskSequence_InstallSoftwareAction) running a program of a
    /// package. SetInstallPackage fills the step and GetInstallPackage returns it.
    /// </summary>
    public class InstallPackage : TaskSequenceAction
    {
        public InstallPackage(ConnectionManagerBase connection, string name, string description, string packageID, string programName)
            : base(connection, "SMS_TaskSequence_InstallSoftwareAction", name, description, "PackageID", packageID, "ProgramName", programName)
        {
        }

        public IResultObject SetInstallPackage()
        {
            return FillStep(null);
        }

        public IResultObject GetInstallPackage()
        {
            return FillStep(null);
        }
    }
}
