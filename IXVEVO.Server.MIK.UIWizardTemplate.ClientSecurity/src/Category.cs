/*
 * Models a selectable tree in which a parent's tri-state selection is collated from its children
 * and setting a parent pushes the value down to them. Each node keeps its starting selection so
 * CanSave can spot changes anywhere below it. Parents recompute on every child property change,
 * except while m_IsUpdating shows they are writing to their children themselves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using IXVEVO.Server.MIK.UI.Templates.Interfaces;

namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    public sealed class Category : PropertyChangedBase
    {
        /// <summary>
        /// A group has no id and passes no selection, so its starting state is derived from its
        /// children.
        /// </summary>
        public static Category CreateGroup(string name, IEnumerable<Category> children)
        {
            return new Category(Guid.Empty, name, null, false, children, null);
        }
        
        public static Category CreateItem(Guid id, string name, bool isSelected, bool ifInstalled)
        {
            return new Category(id, name, isSelected, ifInstalled, null, null);
        }
        
        public static Category CreateItem(Guid id, string name, bool isSelected, bool ifInstalled, IEnumerable<Category> children)
        {
            return new Category(id, name, isSelected, ifInstalled, children, null);
        }
        
        public static Category CreateOptionItem(string name, bool isSelected, OptionItem optionItem)
        {
            return new Category(Guid.Empty, name, isSelected, false, null, optionItem);
        }

        private readonly bool? m_WasSelected;
        private bool? m_IsSelected;
        private bool m_IsUpdating;
        private readonly IList<Category> m_Children;

        /// <summary>
        /// True when this node or any descendant differs from its starting selection; for example,
        /// a child moved from true to false makes every ancestor report true.
        /// </summary>
        public bool CanSave()
        {
            if (m_WasSelected != m_IsSelected)
            {
                return true;
            }
            foreach (var child in Children)
            {
                if (child.CanSave()) return true;
            }
            return false;
        }
        
        private Category(Guid id, string name, bool? isSelected, bool ifInstalled, IEnumerable<Category> children, IItem watchedItemComponents)
        {
	        Id = id;
            Name = name;
            IfInstalled = ifInstalled;

            m_Children = children == null ? new List<Category>() : new List<Category>(children);
            Children = new ActualObservableCollection<Category>(m_Children);
            m_WasSelected = isSelected ?? EvaluateChildren(Children);
            m_IsSelected = m_WasSelected;
            foreach (var child in m_Children)
            {
                child.PropertyChanged += ChildSelectedChanged;
            }
            if(watchedItemComponents != null)
            {
                // Only an exact OptionItem, not a subclass, sets the group name, and Option is
                // true only when that name is non-blank after trimming.
                if(watchedItemComponents.GetType()==typeof(OptionItem))
                {
                    OptionsGroupName = (watchedItemComponents as OptionItem).GroupName;
                    Option = !string.IsNullOrEmpty(OptionsGroupName.Trim());
                }
                WatchedItemComponents = watchedItemComponents;
            }
        }

        public Guid Id { get; }
        public string Name { get; }
        public bool IfInstalled { get; }
        public bool? IsSelected
        {
            get
            {
                return m_IsSelected;
            }
            set
            {
                if (value == m_IsSelected)
                {                    
                    return;
                }
       
                // A null assignment is stored as false, so the mixed state cannot be set from
                // outside; children are updated before listeners are told.
                m_IsSelected = (value.HasValue) ? value.Value : false ;
                SelectedChanged();
                NotifyPropertyChanged("IsSelected");
            }
        }
        // For option group rules:  Check if the item belongs to any option group.
        public string OptionsGroupName { get; }
		// true when the item belongs to a non-empty option group
        public bool Option { get; }
		// source item, kept to write the selection back
		public IItem WatchedItemComponents { get; }
        public ActualObservableCollection<Category> Children { get; }

        public IList<Category> GetChildren()
        {
            return Children.Any() ? Children : m_Children;
        }

        /// <summary>
        /// Runs for any property change of a child, not only a selection change, and sets the field
        /// directly so the new state is not pushed back down.
        /// </summary>
        private void ChildSelectedChanged(object sender, PropertyChangedEventArgs e)
        {
            if (m_IsUpdating) return;
            m_IsSelected = EvaluateChildren(Children);
            NotifyPropertyChanged("IsSelected");
        }

        // Collates the selected status of its children
        private static bool? EvaluateChildren(IList<Category> children)
        {
            // Any option child forces true; otherwise all true gives true, all false gives false,
            // and a mix or any null gives null. An empty list passes the first All check and gives
            // true, as for a childless group.
            bool? state = null;
            if (children.Any(child => child.Option))
            {
                state = true;
            }
            else
            {
                if(children.All(child => child.IsSelected == true))
                {
                    state = true;
                }
                else if (children.All(child => child.IsSelected == false))
                {
                    state = false;
                }
            }
            return state;
        }
        
        private void SelectedChanged()
        {
            // The flag makes each child's resulting notification skip ChildSelectedChanged, so the
            // parent keeps the value just set.
            m_IsUpdating = true;
            foreach (var child in Children)
            {
                if (child.Option == true)
                    continue;
                child.IsSelected = IsSelected;
            }
            m_IsUpdating = false;
        }
    }
}
