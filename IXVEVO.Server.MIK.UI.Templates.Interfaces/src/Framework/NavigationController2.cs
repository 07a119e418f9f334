using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace IXVEVO.Server.MIK.UI.Templates.Interfaces
{
    /// <summary>
    /// The navigation tree of a plugin wizard and its selected node. The wizard control shows the
    /// selected node's page and follows SelectedNode through PropertyChanged.
    /// </summary>
    public class NavigationController2 : INotifyPropertyChanged
    {
        private NavigationNode2 selectedNode;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<NavigationNode2> Nodes { get; } = new ObservableCollection<NavigationNode2>();

        public NavigationNode2 SelectedNode
        {
            get { return selectedNode; }
            set
            {
                selectedNode = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedNode"));
            }
        }

        /// <summary>
        /// The pages of all nodes, each parent before its children, in the order they were added;
        /// a node without a page gives null. The list is built anew on each read.
        /// </summary>
        public List<Control> PageControls
        {
            get { return AllNodes().Select(node => node.PageControl).ToList(); }
        }

        /// <summary>
        /// The first node, in PageControls order, with the given title; null when there is none.
        /// </summary>
        public NavigationNode2 GetNodeFromTitle(string title)
        {
            return AllNodes().FirstOrDefault(node => node.Title == title);
        }

        /// <summary>
        /// The node after the selected one, in PageControls order, that is not hidden; the first
        /// shown node when none is selected, null after the last.
        /// </summary>
        public NavigationNode2 GetNextNode()
        {
            List<NavigationNode2> nodes = AllNodes().ToList();
            return nodes.Skip(nodes.IndexOf(selectedNode) + 1).FirstOrDefault(node => !node.Hide);
        }

        private IEnumerable<NavigationNode2> AllNodes()
        {
            return Nodes.SelectMany(Flatten);
        }

        private static IEnumerable<NavigationNode2> Flatten(NavigationNode2 node)
        {
            yield return node;
            foreach (NavigationNode2 child in node.Children ?? Enumerable.Empty<NavigationNode2>())
            {
                foreach (NavigationNode2 descendant in Flatten(child))
                {
                    yield return descendant;
                }
            }
        }
    }
}
