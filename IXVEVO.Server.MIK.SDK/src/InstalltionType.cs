/*
 * Names three installer kinds as display strings held in public static fields, read through the
 * class name.
 */
namespace IXVEVO.Server.MIK.SDK
{
    public class InstalltionType
    {
        public InstalltionType() { }
        public static string MsiInstaller = "Windows Msi Installer";

        public static string ScriptInstaller = "Script Installer";

        public static string ExeInstaller = "Exe Installer";
    }
}
