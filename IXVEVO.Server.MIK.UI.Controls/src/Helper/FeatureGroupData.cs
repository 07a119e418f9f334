namespace WPFUserControls.Helper
{
    /// <summary>
    /// The texts of one feature group of a settings page that the page shows: its label and its
    /// description.
    /// </summary>
    public class FeatureGroupData
    {
        public FeatureGroupData(string label, string description, string value)
        {
            Label = label;
            Description = description;
        }

        public string Label { get; }
        public string Description { get; }
    }
}
