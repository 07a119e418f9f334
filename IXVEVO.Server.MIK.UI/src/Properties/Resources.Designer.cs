namespace IXVEVO.Server.MIK.UI.Properties
{
    /// <summary>
    /// The icons the wizard parts share (blank placeholders in Resources/).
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
                    resourceMan = new global::System.Resources.ResourceManager("IXVEVO.Server.MIK.UI.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static System.Drawing.Bitmap audit_log_icon
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("audit_log_icon"); }
        }

        public static System.Drawing.Bitmap csm_icon3
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("csm_icon3"); }
        }

        public static System.Drawing.Bitmap in_pin
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("in_pin"); }
        }

        public static System.Drawing.Bitmap sure_start_icon1
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("sure_start_icon1"); }
        }

        public static System.Drawing.Bitmap sureview_pluginui
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("sureview_pluginui"); }
        }
    }
}
