/*
 * Pairs a task sequence step that installs an application by name with helpers that first create
 * that application on the site from an installer file, through MIKCore, as an MSI, script or
 * executable deployment.
 */
using System.IO;
using IXVEVO.Server.MIK.SDKCore;
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// Install Application step (SMS_TaskSequence_InstallApplicationAction). Create*Application
    /// creates, through MIKCore, the application named after the step with a deployment type that
    /// runs the installer silently, by DeployementType (an InstalltionType value).
    /// </summary>
    public class InstallApplication : TaskSequenceAction
    {
        private readonly string installerPath;

        /// <summary>
        /// Nothing in this class reads it.
        /// </summary>
        public string DeployementType { get; }

        public InstallApplication(ConnectionManagerBase connection, string name, string description, string installerPath, string deployementType)
            : base(connection, "SMS_TaskSequence_InstallApplicationAction", name, description, "ApplicationName", name)
        {
            this.installerPath = installerPath;
            DeployementType = deployementType;
        }

        public bool CreateMsiApplication()
        {
            // Only a result of 0 counts as success.
            return MIKCore.GetInstance(connection).CreateMsiApplicationandDeploymentType(name, description, installerPath) == 0;
        }

        public bool CreateScriptApplication()
        {
            return MIKCore.GetInstance(connection).CreateApplicationAndDeploymentType(name, description, installerPath) == 0;
        }

        public bool CreateExeApplication()
        {
            // The executable's folder is passed as well, so for C:\Src\setup.exe that is C:\Src.
            return MIKCore.GetInstance(connection).CreateExeAndDeploymentType(name, description, installerPath, Path.GetDirectoryName(installerPath)) == 0;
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
