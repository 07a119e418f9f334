namespace IXVEVO.Server.MIK.Report.Properties
{
    /// <summary>
    /// The messages the report pages show.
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
                    resourceMan = new global::System.Resources.ResourceManager("IXVEVO.Server.MIK.Report.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static string CollectionAlreadyExists => ResourceManager.GetString("CollectionAlreadyExists");
        public static string DeviceCollectionCreatedMessage => ResourceManager.GetString("DeviceCollectionCreatedMessage");
        public static string DeviceCollectionCreationFailMessage => ResourceManager.GetString("DeviceCollectionCreationFailMessage");
        public static string ErrorMessageTitle => ResourceManager.GetString("ErrorMessageTitle");
        public static string InvalidReportMessage => ResourceManager.GetString("InvalidReportMessage");
        public static string ReportSaveFailMessage => ResourceManager.GetString("ReportSaveFailMessage");
        public static string ReportSaveSuccessMessage => ResourceManager.GetString("ReportSaveSuccessMessage");
        public static string SuccessMessageTitle => ResourceManager.GetString("SuccessMessageTitle");
    }
}
