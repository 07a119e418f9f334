namespace IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX
{
    /// <summary>
    /// The target system an Image Assistant analysis report was made for
    /// (GALRIREX/SystemInfo/System).
    /// </summary>
    public class SystemInfo
    {
        public string ProductName { get; set; }
        public string SystemID { get; set; }
    }
}
