using System.IO;
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Install Application step (SMS_TaskSequence_InstallApplicationAction). Create*Application
    /// puts the installer's folder on the server as a package with a program named after the step
    /// that runs the installer silently, by DeployementType (an InstalltionType value).
    /// </summary>
    public class InstallApplication : TaskSequenceAction
    {
        private readonly string installerPath;

        public string DeployementType { get; }

        public InstallApplication(ConnectionManagerBase connection, string name, string description, string installerPath, string deployementType)
            : base(connection, "SMS_TaskSequence_InstallApplicationAction", name, description, "ApplicationName", name)
        {
            this.installerPath = installerPath;
            DeployementType = deployementType;
        }

        public bool CreateMsiApplication()
        {
            return CreateApplication(string.Format("msiexec /i \"{0}\" /q", Path.GetFileName(installerPath)));
        }

        public bool CreateScriptApplication()
        {
            return CreateApplication("powershell.exe -ExecutionPolicy Bypass -file \"" + installerPath + "\"");
        }

        public bool CreateExeApplication()
        {
            return CreateApplication("\"" + Path.GetFileName(installerPath) + "\" /S");
        }

        private bool CreateApplication(string installCommandLine)
        {
            MIKAppManagement app = new MIKAppManagement(connection);
            IResultObject package = app.CreatePackage(name, description, Path.GetDirectoryName(installerPath));
            if (package == null)
            {
                log.Error("Unable to create the application " + name);
                return false;
            }
            return app.CreateProgram(package["PackageID"].StringValue, name, description, installCommandLine) != null;
        }

        public IResultObject GetInstalledApplication()
        {
            return CreateObject();
        }

        public IResultObject SetInstallApplication()
        {
            return FillStep(null);
        }
    }
}
