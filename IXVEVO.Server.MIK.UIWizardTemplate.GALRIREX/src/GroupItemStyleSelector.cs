using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX
{
    /// <summary>
    /// class required for binding the groupItemStyle switching 
    /// 
    /// </summary>
    
    public class GroupItemStyleSelector : StyleSelector
    {
        public Style FirstLevel { get; set; }
        public Style SecondLevel { get; set; }

                /// <summary>
        /// binds the first and second level of the expander items (all items at second level selected)
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        /// 
        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Used as a group container style selector, so item is a CollectionViewGroup.
            CollectionViewGroup group = item as CollectionViewGroup;
            // Bottom-level groups are the ComponentType groups and get SecondLevel; Model groups
            // get FirstLevel.
            if (group.IsBottomLevel)
            {
                return SecondLevel;
            }
            return FirstLevel;
        }
    }
}
