namespace IXVEVO.Server.MIK.UIWizardTemplate.SureStart.Properties
{
    /// <summary>
    /// The Sure Start wizard's texts and icons (blank placeholders in Resources/).
    /// </summary>
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("IXVEVO.Server.MIK.UIWizardTemplate.SureStart.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static System.Drawing.Bitmap AuditLog => (System.Drawing.Bitmap)ResourceManager.GetObject("AuditLog");

        public static string BiosDataRecovery_label1 => ResourceManager.GetString("BiosDataRecovery_label1");

        public static string BiosDataRecovery_label2 => ResourceManager.GetString("BiosDataRecovery_label2");

        public static System.Drawing.Bitmap BiosSecurity => (System.Drawing.Bitmap)ResourceManager.GetObject("BiosSecurity");

        public static string BiosSettingsProtection_Label1 => ResourceManager.GetString("BiosSettingsProtection_Label1");

        public static string BiosSettingsProtection_Label2 => ResourceManager.GetString("BiosSettingsProtection_Label2");

        public static System.Drawing.Bitmap EventsAndRecovery => (System.Drawing.Bitmap)ResourceManager.GetObject("EventsAndRecovery");

        public static string FirmwareRuntime_Label1 => ResourceManager.GetString("FirmwareRuntime_Label1");

        public static string FirmwareRuntime_Label2 => ResourceManager.GetString("FirmwareRuntime_Label2");

        public static string LockBiosVersion_Label1 => ResourceManager.GetString("LockBiosVersion_Label1");

        public static string LockBiosVersion_Label2 => ResourceManager.GetString("LockBiosVersion_Label2");

        public static string LogEvent_Label => ResourceManager.GetString("LogEvent_Label");

        public static string NetworkController_Label1 => ResourceManager.GetString("NetworkController_Label1");

        public static string NetworkController_Label2 => ResourceManager.GetString("NetworkController_Label2");

        public static string PowerOffSystem_Label => ResourceManager.GetString("PowerOffSystem_Label");

        public static string RuntimeScanning_Label1 => ResourceManager.GetString("RuntimeScanning_Label1");

        public static string RuntimeScanning_Label2 => ResourceManager.GetString("RuntimeScanning_Label2");

        public static string SaveRestoreHardDrive_label1 => ResourceManager.GetString("SaveRestoreHardDrive_label1");

        public static string SaveRestoreHardDrive_label2 => ResourceManager.GetString("SaveRestoreHardDrive_label2");

        public static System.Drawing.Bitmap SureStart => (System.Drawing.Bitmap)ResourceManager.GetObject("SureStart");

        public static string SureStartInfo_Label => ResourceManager.GetString("SureStartInfo_Label");

        public static string SureStartSecurityEvent_Label1 => ResourceManager.GetString("SureStartSecurityEvent_Label1");

        public static string SureStartSecurityEvent_Label2 => ResourceManager.GetString("SureStartSecurityEvent_Label2");

        public static string VerifyBoot_Label1 => ResourceManager.GetString("VerifyBoot_Label1");

        public static string VerifyBoot_Label2 => ResourceManager.GetString("VerifyBoot_Label2");
    }
}
