namespace IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX
{
    /// <summary>
    /// A column of the recommendation list offered in the Edit Columns window.
    /// </summary>
    public class RecommendationColumnSelection
    {
        public string ColumnName { get; set; }
        public string Category { get; set; }
        public bool IsChecked { get; set; }
    }
}
