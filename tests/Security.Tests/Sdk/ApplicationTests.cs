/*
 * Exercises the application, package and deployment calls of MIKCore and MIKAppManagement against
 * a server from SdkServer, and checks what each call leaves in the server's classes. Each test
 * instance gets its own connection and its own temp folder with three small files, created in the
 * constructor and deleted in Dispose. StoredInstaller reads the latest stored application back by
 * title. It checks that the application's single deployment type points at that folder and detects
 * installation by IsInstalled equal to 1 under the title's key. Return code 0 is asserted for
 * success, and 1 and 2 for the refused cases.
 */
using System;
using System.IO;
using System.Linq;
using IXVEVO.Server.MIK.SDK;
using IXVEVO.Server.MIK.SDKCore;
using Microsoft.ConfigurationManagement.AdminConsole.AppManFoundation;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Xunit;

namespace Security.Tests.Sdk
{
    /// <summary>
    /// Applications through MIKCore: an application with one deployment type whose detection rule
    /// checks the IsInstalled registry value, its distribution and its deployment.
    /// </summary>
    public class ApplicationTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, and the GUID makes each instance's
        /// folder name unique, so tests never share content paths.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "app-" + Guid.NewGuid().ToString("N"));
        private readonly WqlConnectionManager connection = SdkServer.Connect();

        public ApplicationTests()
        {
            Directory.CreateDirectory(folder);
            foreach (string file in new[] { "install.ps1", "setup.msi", "sp123.exe" })
            {
                // Only the files' existence, names and folder matter to the assertions, which
                // check command lines built from the names and a content location equal to the
                // folder.
                File.WriteAllText(Path.Combine(folder, file), "content");
            }
        }

        /// <summary>The site's distribution point: its server.</summary>
        private string DistributionPoint => (string)connection.NamedValueDictionary["ServerName"];

        public void Dispose()
        {
            // Recursive delete, so the folder goes together with the three files.
            Directory.Delete(folder, true);
        }

        private Application Stored(string title)
        {
            // The title is concatenated into the WQL. IsLatest = 1 keeps older revisions out, and
            // Single fails the test if zero or several rows match.
            IResultObject app = connection.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_Application WHERE IsLatest = 1 AND LocalizedDisplayName = '" + title + "'").Cast<IResultObject>().Single();
            // The stored row is wrapped into the application model, so its deployment types,
            // contents and detection method can be inspected.
            return (Application)AppManWrapper.WrapExisting(app, new ApplicationFactory()).InnerAppManObject;
        }

        /// <summary>The one deployment type, its content folder and its rule: IsInstalled under the title's key equals 1.</summary>
        private Installer StoredInstaller(string title, bool createMissingPath)
        {
            Application application = Stored(title);
            Installer installer = application.DeploymentTypes.Single().Installer;
            // The content location must equal the test folder, not the file's path. The exe call
            // passes this folder explicitly, while the script and MSI calls get it from their file
            // path.
            Assert.Equal(folder, installer.Contents.Single().Location);
            RegistrySetting setting = (RegistrySetting)installer.EnhancedDetectionMethod.Settings.Single();
            Assert.Equal(@"SOFTWARE\IXVEVO\MIK\Applications\" + title, setting.Key);
            Assert.Equal("IsInstalled", setting.ValueName);
            // Only the exe test expects CreateMissingPath to be true; the script and MSI tests
            // expect false.
            Assert.Equal(createMissingPath, setting.CreateMissingPath);
            var operands = installer.EnhancedDetectionMethod.Rule.Expression.Operands;
            // The rule's second operand is the constant compared with the registry value, and it
            // must be the string 1.
            Assert.Equal("1", ((ConstantValue)operands[1]).Value);
            return installer;
        }

        private string DistributedPackage()
        {
            // Single requires exactly one distribution point row on the server; zero or several
            // rows fail the test.
            return connection.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_DistributionPoint").Cast<IResultObject>().Single()["PackageID"].StringValue;
        }

        [Fact]
        public void ScriptApplicationIsCreatedDistributedAndDeployed()
        {
            string collectionId = SdkServer.AddCollection(connection, "Finance");
            MIKCore core = SdkServer.Core(connection);

            // The script becomes a ScriptInstaller whose command line runs the relative
            // .\install.ps1 through powershell, not the temp path.
            Assert.Equal(0, core.CreateApplicationAndDeploymentType("Security Script", "Sets security", Path.Combine(folder, "install.ps1")));
            Assert.Equal("powershell.exe -ExecutionPolicy Bypass -file \".\\install.ps1\"", StoredInstaller("Security Script", false).InstallCommandLine);
            Assert.IsType<ScriptInstaller>(StoredInstaller("Security Script", false));

            Assert.Equal(0, core.DistributeApplication("Security Script", DistributionPoint));
            // The content info row's PackageID ties the application to the package that
            // DistributeApplication placed on the distribution point.
            IResultObject content = connection.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_ObjectContentInfo").Cast<IResultObject>().Single();
            Assert.Equal(content["PackageID"].StringValue, DistributedPackage());

            Assert.Equal(0, core.DeployApplication("Security Script", "Finance"));
            IResultObject assignment = connection.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_ApplicationAssignment").Cast<IResultObject>().Single();
            Assert.Equal(collectionId, assignment["TargetCollectionID"].StringValue);
            // The assignment name is title, underscore, collection name, underscore, Deployment,
            // so "Security Script" and "Finance" give this value.
            Assert.Equal("Security Script_Finance_Deployment", assignment["AssignmentName"].StringValue);
        }

        [Fact]
        public void MsiApplicationIsCreatedAndDistributed()
        {
            MIKCore core = SdkServer.Core(connection);

            // The MSI gets an MsiInstaller with a quiet msiexec /i line. Its detection is still
            // the registry rule, since StoredInstaller asserts the registry setting.
            Assert.Equal(0, core.CreateMsiApplicationandDeploymentType("Security Msi", "Installs agent", Path.Combine(folder, "setup.msi")));
            Installer installer = StoredInstaller("Security Msi", false);
            Assert.IsType<MsiInstaller>(installer);
            Assert.Equal("msiexec /i \"setup.msi\" /q", installer.InstallCommandLine);
            Assert.NotNull(DistributedPackage());
        }

        [Fact]
        public void ExeApplicationIsCreatedAndDistributed()
        {
            MIKCore core = SdkServer.Core(connection);

            // The exe call takes the file and, separately, the content folder. It yields a
            // ScriptInstaller running the quoted file name with /S.
            Assert.Equal(0, core.CreateExeAndDeploymentType("Security Exe", "Installs softpaq", Path.Combine(folder, "sp123.exe"), folder));
            Installer installer = StoredInstaller("Security Exe", true);
            Assert.IsType<ScriptInstaller>(installer);
            Assert.Equal("\"sp123.exe\" /S", installer.InstallCommandLine);
            Assert.NotNull(DistributedPackage());
        }

        [Fact]
        public void PackageIsCreatedOncePerSourceAndItsProgramDistributedAndDeployed()
        {
            string collectionId = SdkServer.AddCollection(connection, "Finance");
            using (SdkServer.RecordConnection(connection))
            {
                MIKAppManagement apps = new MIKAppManagement(connection);
                IResultObject package = apps.CreatePackage("Recipe scripts", "Scripts of a recipe", folder);
                string packageId = package["PackageID"].StringValue;
                // A second package with another name but the same source folder returns the first
                // package's ID, so one package exists per source folder.
                Assert.Equal(packageId, apps.CreatePackage("Recipe scripts again", "", folder)["PackageID"].StringValue);
                // GetPackageHash returns the value stored in the package's ISVString.
                Assert.Equal(package["ISVString"].StringValue, apps.GetPackageHash(package));
                Assert.Contains(packageId, apps.GetAllPackages().Cast<IResultObject>().Select(p => p["PackageID"].StringValue));
                Assert.Equal("install.cmd", apps.CreateProgram(packageId, "Install", "Installs", "install.cmd")["CommandLine"].StringValue);

                Assert.Equal(0, apps.DistributePackage("ABC", packageId));
                Assert.True(apps.DistributePackageToSelectedPoint(DistributionPoint, packageId));
                // Two rows for the package at site ABC: one from DistributePackage and one from
                // DistributePackageToSelectedPoint.
                Assert.Equal(2, connection.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_DistributionPoint WHERE PackageID = '" + packageId + "' AND SiteCode = 'ABC'").Cast<IResultObject>().Count());
                // Deployment is by collection name and program name. The advertisement then holds
                // the package ID, program name and collection ID checked below.
                Assert.Equal(0, apps.DeployPackage("Finance", "Install", DistributionPoint));
                IResultObject advertisement = connection.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_Advertisement").Cast<IResultObject>().Single();
                Assert.Equal(new[] { packageId, "Install", collectionId }, new[] { advertisement["PackageID"].StringValue, advertisement["ProgramName"].StringValue, advertisement["CollectionID"].StringValue });
            }
        }

        [Fact]
        public void MissingContentUnknownApplicationAndUnknownCollectionAreRefused()
        {
            MIKCore core = SdkServer.Core(connection);

            // 2 when the script's folder does not exist.
            Assert.Equal(2, core.CreateApplicationAndDeploymentType("No Content", "", Path.Combine(folder, "missing", "install.ps1")));
            // 1 for an application title that is not stored.
            Assert.Equal(1, core.DistributeApplication("No such application", DistributionPoint));
            Assert.Equal(0, core.CreateApplicationAndDeploymentType("Security Script", "", Path.Combine(folder, "install.ps1")));
            // 1 for an unknown distribution point. The next assertion shows that neither refused
            // distribution left a row.
            Assert.Equal(1, core.DistributeApplication("Security Script", "nodp.example.net"));
            Assert.Empty(connection.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_DistributionPoint").Cast<IResultObject>());
            // 1 for an unknown collection; "No Content" was never created, because its creation
            // was refused above.
            Assert.Equal(1, core.DeployApplication("No Content", "No such collection"));
        }
    }
}
