namespace IXVEVO.Server.MIK.UI.Controls
{
    /// <summary>
    /// A page of the wizard's navigation tree: the title it is listed under and whether the tree
    /// shows it. The wizard's own node type (NavigationNode2) adds the page and its children.
    /// </summary>
    public class NavigationNode
    {
        public string Title { get; set; }

        public bool Hide { get; set; }
    }
}
