namespace WPFUserControls.Helper
{
    /// <summary>
    /// The texts of one feature group of a settings page: its label, its description and its value.
    /// </summary>
    public class FeatureGroupData
    {
        public FeatureGroupData(string label, string description, string value)
        {
            Label = label;
            Description = description;
            Value = value;
        }

        public string Label { get; }
        public string Description { get; }
        public string Value { get; }
    }
}
