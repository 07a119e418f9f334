namespace IXVEVO.Server.MIK.UIWizardTemplate.BiosPasswordPlugin.Properties
{
    /// <summary>
    /// The BIOS password wizard's texts and icons (blank placeholders in Resources/).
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
                    resourceMan = new global::System.Resources.ResourceManager("IXVEVO.Server.MIK.UIWizardTemplate.BiosPasswordPlugin.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static System.Drawing.Bitmap HPSureAdmin => (System.Drawing.Bitmap)ResourceManager.GetObject("HPSureAdmin");

        public static System.Drawing.Bitmap NI_Wsp => (System.Drawing.Bitmap)ResourceManager.GetObject("NI_Wsp");

        public static System.Drawing.Bitmap bios_pwd_manager => (System.Drawing.Bitmap)ResourceManager.GetObject("bios_pwd_manager");

        public static string AzureADgroupNameLabel => ResourceManager.GetString("AzureADgroupNameLabel");

        public static string BAMstartPage => ResourceManager.GetString("BAMstartPage");

        public static string BEAM_Key_Error => ResourceManager.GetString("BEAM_Key_Error");

        public static string BEAMmode => ResourceManager.GetString("BEAMmode");

        public static string BEAMpage => ResourceManager.GetString("BEAMpage");

        public static string BIOSPassword => ResourceManager.GetString("BIOSPassword");

        public static string CreateExportKey => ResourceManager.GetString("CreateExportKey");

        public static string CreateExportKeyADRevoc => ResourceManager.GetString("CreateExportKeyADRevoc");

        public static string CreateKeyOneDrive => ResourceManager.GetString("CreateKeyOneDrive");

        public static string EnableBEAM => ResourceManager.GetString("EnableBEAM");

        public static string ExportPathLabel => ResourceManager.GetString("ExportPathLabel");

        public static string KeyNameLabel => ResourceManager.GetString("KeyNameLabel");

        public static string PR_Deprovision_Label => ResourceManager.GetString("PR_Deprovision_Label");

        public static string PR_Error1 => ResourceManager.GetString("PR_Error1");

        public static string PR_Error2 => ResourceManager.GetString("PR_Error2");

        public static string PR_Error3 => ResourceManager.GetString("PR_Error3");

        public static string PR_KeyEndorsement_Label => ResourceManager.GetString("PR_KeyEndorsement_Label");

        public static string PR_SecurityProvisioning_Title => ResourceManager.GetString("PR_SecurityProvisioning_Title");

        public static string PR_SelectProvisioning_Label => ResourceManager.GetString("PR_SelectProvisioning_Label");

        public static string PR_SigningKey_Label => ResourceManager.GetString("PR_SigningKey_Label");

        public static string PassphraseLabel => ResourceManager.GetString("PassphraseLabel");

        public static string RefreshADGroup => ResourceManager.GetString("RefreshADGroup");

        public static string UnableToAccessPath => ResourceManager.GetString("UnableToAccessPath");

        public static string beamError1 => ResourceManager.GetString("beamError1");

        public static string beam_network_error => ResourceManager.GetString("beam_network_error");

        public static string keyCreated => ResourceManager.GetString("keyCreated");

        public static string keyCreationFailed => ResourceManager.GetString("keyCreationFailed");

        public static string lastCachedDate => ResourceManager.GetString("lastCachedDate");

        public static string oneDrive => ResourceManager.GetString("oneDrive");

        public static string selectCreationType => ResourceManager.GetString("selectCreationType");
    }
}
