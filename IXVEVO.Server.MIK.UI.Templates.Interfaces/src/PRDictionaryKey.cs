/*
 * Shared key names let the code that fills the dictionary and the code that reads it agree on
 * spelling; changing a value breaks lookups of data stored under the old string.
 */
namespace IXVEVO.Server.MIK.UI.Templates.Interfaces
{
    /// <summary>
    /// This class is used to define all the keys used in Platform Recovery plugin data dictionary
    /// </summary>
    public static class PRDictionaryKey
    {
		public const string PLATFORM_RECOVERY = "PlatformRecovery";
        public const string SCHEDULE_PLATFORM_RECOVERY = "SchedulePlatformRecovery";
		/// <summary>
		/// The dictionary uses the value, not the constant name, so DAYS_OF_THE_WEEK stores under
		/// the singular "DayOfTheWeek".
		/// </summary>
		public const string DAYS_OF_THE_WEEK = "DayOfTheWeek";
		public const string SCH_HOUR = "Hour";
		public const string SCH_MINUTE = "Minute";
        public const string LOCATION_RECOVERY_ENV = "RecoveryEnvironmentLocation";
        public const string URL_LOC_OS_IMAGE = "RecoveryImageLocation";
        public const string PLATFORM_DRIVER = "PlatformDriver";
        public const string URL_CUSTOM_LOCATION = "CustomRecoveryLocation";
        public const string CUSTOM_KEY = "CustomKeyForRecoveryPath";
        public const string USERNAME = "Username";
        public const string PASSWORD = "Password";

        /// <summary>
        /// These agent keys mirror the image location, custom location, custom key and credential
        /// keys above with distinct values, so both sets can live in one dictionary.
        /// </summary>
        public const string REC_AGENT_URL_LOC_OS_IMAGE = "RecoveryAgentImageLocation";
        public const string REC_AGENT_URL_CUSTOM_LOCATION = "CustomAgentRecoveryLocation";
        public const string REC_AGENT_CUSTOM_KEY = "CustomAgentKeyForRecoveryPath";
        public const string REC_AGENT_USERNAME = "AgentUsername";
        public const string REC_AGENT_PASSWORD = "AgentPassword";
        public const string OSIMAGE_DOWNLOAD = "ScheduleImageDownload";
		public const string OSIMAGE_DOWNLOAD_DAYS = "ImageDownloadDays";
		public const string OSIMAGE_DOWNLOAD_Time = "ImageDownloadTime";
		public const string SECURE_ERASE = "SecureErase";
    }
}
