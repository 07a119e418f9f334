namespace IXVEVO.Server.MIK.UI.Templates.WizardTemplate.Properties
{
    /// <summary>
    /// The wizard window's texts and its summary icon (a blank placeholder in Resources/).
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
                    resourceMan = new global::System.Resources.ResourceManager("IXVEVO.Server.MIK.UI.Templates.WizardTemplate.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static System.Drawing.Bitmap Summary => (System.Drawing.Bitmap)ResourceManager.GetObject("Summary");

        public static string BiosPasswordNeeded_FormatMessage => ResourceManager.GetString("BiosPasswordNeeded_FormatMessage");

        public static string Error => ResourceManager.GetString("Error");

        public static string FailedPolicies => ResourceManager.GetString("FailedPolicies");

        public static string PolicyDoesNotExistFormatMessage => ResourceManager.GetString("PolicyDoesNotExistFormatMessage");

        public static string PolicyNotImplementedMessage => ResourceManager.GetString("PolicyNotImplementedMessage");

        public static string SavingPolicy => ResourceManager.GetString("SavingPolicy");

        public static string UnableToSavePolicy => ResourceManager.GetString("UnableToSavePolicy");

        public static string UnsavedData => ResourceManager.GetString("UnsavedData");

        public static string UnsavedDataAlert => ResourceManager.GetString("UnsavedDataAlert");

        public static string UpdatingPolicy => ResourceManager.GetString("UpdatingPolicy");
    }
}
