namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties
{
    /// <summary>
    /// The Client Security wizard's texts and navigation icons (blank placeholders in Resources/).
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
                    resourceMan = new global::System.Resources.ResourceManager("IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static string And_String => ResourceManager.GetString("And_String");

        public static string BypassAttempts_Desc => ResourceManager.GetString("BypassAttempts_Desc");

        public static string BypassAttempts_Label => ResourceManager.GetString("BypassAttempts_Label");

        public static string BypassGroups_Desc => ResourceManager.GetString("BypassGroups_Desc");

        public static string BypassGroups_Label => ResourceManager.GetString("BypassGroups_Label");

        public static string chkBox_Disabled => ResourceManager.GetString("chkBox_Disabled");

        public static string chkBox_Enabled => ResourceManager.GetString("chkBox_Enabled");

        public static string Cred_Error_Msg1 => ResourceManager.GetString("Cred_Error_Msg1");

        public static string Cred_Error_Msg2 => ResourceManager.GetString("Cred_Error_Msg2");

        public static string Cred_Error_Msg3 => ResourceManager.GetString("Cred_Error_Msg3");

        public static string Cred_Error_msg4 => ResourceManager.GetString("Cred_Error_msg4");

        public static string Cred_Error_Msg7 => ResourceManager.GetString("Cred_Error_Msg7");

        public static string Cred_Error_Msg8 => ResourceManager.GetString("Cred_Error_Msg8");

        public static string CSM_Info => ResourceManager.GetString("CSM_Info");

        public static string fingerPrintFG1_Label1 => ResourceManager.GetString("fingerPrintFG1_Label1");

        public static string fingerPrintFG1_Label2 => ResourceManager.GetString("fingerPrintFG1_Label2");

        public static string fingerPrintFG2_Label1 => ResourceManager.GetString("fingerPrintFG2_Label1");

        public static string fingerPrintFG2_Label2 => ResourceManager.GetString("fingerPrintFG2_Label2");

        public static string HPSureRecovery_Cert_Error => ResourceManager.GetString("HPSureRecovery_Cert_Error");

        public static string IA_Cert_Warning_Msg => ResourceManager.GetString("IA_Cert_Warning_Msg");

        public static System.Drawing.Bitmap NI_AdvancedOptions => (System.Drawing.Bitmap)ResourceManager.GetObject("NI_AdvancedOptions");

        public static System.Drawing.Bitmap NI_Authenticate => (System.Drawing.Bitmap)ResourceManager.GetObject("NI_Authenticate");

        public static System.Drawing.Bitmap NI_CSM => (System.Drawing.Bitmap)ResourceManager.GetObject("NI_CSM");

        public static System.Drawing.Bitmap NI_DAM => (System.Drawing.Bitmap)ResourceManager.GetObject("NI_DAM");

        public static System.Drawing.Bitmap NI_Hardware => (System.Drawing.Bitmap)ResourceManager.GetObject("NI_Hardware");

        public static System.Drawing.Bitmap NI_HEP => (System.Drawing.Bitmap)ResourceManager.GetObject("NI_HEP");

        public static System.Drawing.Bitmap NI_IA => (System.Drawing.Bitmap)ResourceManager.GetObject("NI_IA");

        public static System.Drawing.Bitmap NI_PR => (System.Drawing.Bitmap)ResourceManager.GetObject("NI_PR");

        public static System.Drawing.Bitmap NI_RemoveableMedia => (System.Drawing.Bitmap)ResourceManager.GetObject("NI_RemoveableMedia");

        public static System.Drawing.Bitmap NI_Sp => (System.Drawing.Bitmap)ResourceManager.GetObject("NI_Sp");

        public static System.Drawing.Bitmap NI_VPN => (System.Drawing.Bitmap)ResourceManager.GetObject("NI_VPN");

        public static System.Drawing.Bitmap NI_Wlp => (System.Drawing.Bitmap)ResourceManager.GetObject("NI_Wlp");

        public static System.Drawing.Bitmap NI_Wsp => (System.Drawing.Bitmap)ResourceManager.GetObject("NI_Wsp");

        public static string OneStepLogon_Label1 => ResourceManager.GetString("OneStepLogon_Label1");

        public static string OneStepLogon_Label2 => ResourceManager.GetString("OneStepLogon_Label2");

        public static string or => ResourceManager.GetString("or");

        public static string PasswordManager_Label1 => ResourceManager.GetString("PasswordManager_Label1");

        public static string PasswordManager_Label2 => ResourceManager.GetString("PasswordManager_Label2");

        public static string pinOptionFG_Label1 => ResourceManager.GetString("pinOptionFG_Label1");

        public static string pinOptionFG_Label2 => ResourceManager.GetString("pinOptionFG_Label2");

        public static string PlatformImage => ResourceManager.GetString("PlatformImage");

        public static string PlatformRecovery_Label9 => ResourceManager.GetString("PlatformRecovery_Label9");

        public static string PowerOnAuth_Label1 => ResourceManager.GetString("PowerOnAuth_Label1");

        public static string PowerOnAuth_Label2 => ResourceManager.GetString("PowerOnAuth_Label2");

        public static string PR_Validation_Error_1 => ResourceManager.GetString("PR_Validation_Error_1");

        public static string PR_Validation_Error_2 => ResourceManager.GetString("PR_Validation_Error_2");

        public static string Provisioning_Cert_Error => ResourceManager.GetString("Provisioning_Cert_Error");

        public static string Rec_Agent_Verification_Key_Label => ResourceManager.GetString("Rec_Agent_Verification_Key_Label");

        public static string Recovery_Agent_Label => ResourceManager.GetString("Recovery_Agent_Label");

        public static string SecurityProvisioning_Error1 => ResourceManager.GetString("SecurityProvisioning_Error1");

        public static string SecurityProvisioning_Error2 => ResourceManager.GetString("SecurityProvisioning_Error2");

        public static string SecurityProvisioning_Error3 => ResourceManager.GetString("SecurityProvisioning_Error3");

        public static string smartCardFG_Label1 => ResourceManager.GetString("smartCardFG_Label1");

        public static string smartCardFG_Label2 => ResourceManager.GetString("smartCardFG_Label2");

        public static string SpareKey_Label1 => ResourceManager.GetString("SpareKey_Label1");

        public static string SpareKey_Label2 => ResourceManager.GetString("SpareKey_Label2");

        public static string WindowsLogonData_Label1 => ResourceManager.GetString("WindowsLogonData_Label1");

        public static string WindowsLogonData_Label2 => ResourceManager.GetString("WindowsLogonData_Label2");
    }
}
