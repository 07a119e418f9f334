namespace WPFUserControls
{
    /// <summary>
    /// One row of a plugin's summary page; the summary view lists the rows by SettingGroupName.
    /// </summary>
    public class PluginSummaryData
    {
        public string SettingID { get; set; }
        public string SettingGroupName { get; set; }
        public string SettingName { get; set; }
        public object SettingValue { get; set; }
    }
}
