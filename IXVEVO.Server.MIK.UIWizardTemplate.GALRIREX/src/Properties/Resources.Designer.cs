namespace IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX.Properties
{
    /// <summary>
    /// The Image Assistant wizard's icons (blank placeholders in Resources/) and texts.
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
                    resourceMan = new global::System.Resources.ResourceManager("IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static System.Drawing.Bitmap SureStart
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("SureStart"); }
        }

        public static System.Drawing.Bitmap galrirex_logo
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("galrirex_logo"); }
        }

        public static System.Drawing.Bitmap automate_updates_management
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("automate_updates_management"); }
        }

        public static System.Drawing.Bitmap set_standard_configuration
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("set_standard_configuration"); }
        }

        public static System.Drawing.Bitmap EventsAndRecovery
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("EventsAndRecovery"); }
        }

        public static System.Drawing.Bitmap Summary
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Summary"); }
        }

        public static System.Drawing.Bitmap existing_task_sequence
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("existing_task_sequence"); }
        }

        public static string GALRIREX_Title
        {
            get { return ResourceManager.GetString("GALRIREX_Title"); }
        }

        public static string GALRIREX_Info
        {
            get { return ResourceManager.GetString("GALRIREX_Info"); }
        }

        public static string UACResetSummary
        {
            get { return ResourceManager.GetString("UACResetSummary"); }
        }

        public static string UACSetSummary
        {
            get { return ResourceManager.GetString("UACSetSummary"); }
        }
    }
}
