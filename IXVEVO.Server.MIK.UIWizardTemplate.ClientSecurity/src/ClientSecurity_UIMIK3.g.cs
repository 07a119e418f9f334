namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity {
    /// <summary>
    /// ClientSecurityUI3
    /// </summary>
    public partial class ClientSecurityUI3 : IXVEVO.Server.MIK.UI.Templates.Interfaces.TabbedPluginUIBase2, IXVEVO.Server.MIK.UI.Templates.Interfaces.ITabPageNavigationNotifier, IXVEVO.Server.MIK.UI.Templates.Interfaces.ISummaryViewEditHandler {
        string IXVEVO.Server.MIK.UI.Templates.Interfaces.ISummaryViewEditHandler.GetTabPageTitleFromSettingID(string settingID) {
            string TabPageTitle = "";
            switch (settingID) {
                case "1":
                case "2":
                case "3":
                case "4":
                case "5":
                    TabPageTitle = "Authentication";
                    break;
                case "6":
                    TabPageTitle = "Intel Authenticate (TM)";
                    break;
                case "7":
                    TabPageTitle = "Windows Logon Policy";
                    break;
                case "8":
                    TabPageTitle = "Windows Session Policy";
                    break;
                case "9":
                    TabPageTitle = "Intel Authenticate VPN Policy";
                    break;
                case "10":
                case "11":
                case "12":
                case "13":
                case "14":
                case "15":
                case "16":
                case ActiveDirectoryBypassUser.ActiveDirectory_BypassGroup:
                case ActiveDirectoryBypassUser.ActiveDirectory_MaxAttempt:
                    TabPageTitle = "Advanced Options";
                    break;
                case "17":
                case "18":
                    TabPageTitle = "Security Provisioning";
                    break;
                case  "19":
                case "20":
                case "21":
                case "22":
                case "23":
                case "24":
                case "25":
                case "26":
                case "27":
                case "28":
                    TabPageTitle = "Hardware";
                    break;
                case "29":
                case "30":
                case "31":
                case "32":
                case "33":
                case "34":
                case "35":
                case "36":
                    TabPageTitle = "Removable Media";
                    break;
                case HEPDictionaryKey.HEP_APPLICATION:
                case HEPDictionaryKey.HEP_ENABLED:
                    TabPageTitle = "IXVEVO Sure Run";
                    break;
                case "PlatformRecovery":
                case "SchedulePlatformRecovery":
                case "SecureErase":
                case "RecoveryEnvironmentLocation":
                case "RecoveryImageLocation":
                case "RecoveryAgentImageLocation":
                case "ScheduleImageDownload":
                case "ImageDownloadDays":
                case "ImageDownloadTime":
                    TabPageTitle = "IXVEVO Sure Recover";
                    break; 
            }
            return TabPageTitle;
        }
        
        public static class ActiveDirectoryBypassUser {
            
            public const string ActiveDirectory_BypassGroup = "BypassGroup";
            
            public const string ActiveDirectory_MaxAttempt = "MaxAttempt";
            
            public const string ActiveDirectory_DefaultSID = "S-1-0-0";
            
        }
		
        public static class HEPDictionaryKey {
            
            public const string HEP_ENABLED = "HepEnabled";
            
            public const string HEP_APPLICATION = "HEPApplication";
            
        }
    }
}
