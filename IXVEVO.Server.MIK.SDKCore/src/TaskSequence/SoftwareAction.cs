using IXVEVO.Server.MIK.Logger;
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Installs software from a source folder: makes (or reuses) the package of the folder and a
    /// program running the command line, then the Install Package step for that program.
    /// </summary>
    public class SoftwareAction
    {
        private static ILogger log = LogService.GetInstance();
        private readonly ConnectionManagerBase connection;
        private readonly string name;
        private readonly string description;
        private readonly string sourcePath;
        private readonly string commandLine;
        private readonly IResultObject condition;

        public bool Enabled { get; set; } = true;

        public SoftwareAction(ConnectionManagerBase connection, string name, string description, string sourcePath, string commandLine, IResultObject condition)
        {
            this.connection = connection;
            this.name = name;
            this.description = description;
            this.sourcePath = sourcePath;
            this.commandLine = commandLine;
            this.condition = condition;
        }

        /// <returns>The step, or null when the package or program could not be made</returns>
        public IResultObject InstallSoftwareAction()
        {
            MIKAppManagement app = new MIKAppManagement(connection);
            IResultObject package = app.CreatePackage(name, description, sourcePath);
            if (package == null)
            {
                log.Error("Unable to create the package for " + sourcePath);
                return null;
            }
            string packageID = package["PackageID"].StringValue;
            if (app.CreateProgram(packageID, name, description, commandLine) == null)
            {
                return null;
            }
            InstallPackage step = new InstallPackage(connection, name, description, packageID, name) { Enabled = Enabled, Conditions = condition };
            step.SetInstallPackage();
            return step.GetInstallPackage();
        }
    }
}
