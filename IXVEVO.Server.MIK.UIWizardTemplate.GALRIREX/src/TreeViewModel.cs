using System.Collections.Generic;
using System.ComponentModel;

namespace IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX
{
    /// <summary>
    /// A check box node of the Automate Updates Management tree: a group (Categories, Softpaq
    /// Type, ...) or one of its settings. Checking a group checks all its settings; a group whose
    /// settings differ is neither checked nor unchecked (null).
    /// </summary>
    public class TreeViewModel : INotifyPropertyChanged
    {
        private bool? isChecked;
        private TreeViewModel parent;

        public TreeViewModel(string id, string name, bool isChecked)
        {
            Id = id;
            Name = name;
            this.isChecked = isChecked;
            Children = new List<TreeViewModel>();
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public List<TreeViewModel> Children { get; private set; }

        public bool? IsChecked
        {
            get { return isChecked; }
            set { SetIsChecked(value, true, true); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Links every child to its group, so a change of a child updates the group's state.
        /// </summary>
        public void Initialize()
        {
            foreach (TreeViewModel child in Children)
            {
                child.parent = this;
                child.Initialize();
            }
        }

        /// <summary>
        /// Sets the group's state from its children: true when all are checked, false when none
        /// is, null otherwise.
        /// </summary>
        public void VerifyCheckedState()
        {
            bool? state = null;
            for (int i = 0; i < Children.Count; ++i)
            {
                if (i == 0)
                {
                    state = Children[i].IsChecked;
                }
                else if (state != Children[i].IsChecked)
                {
                    state = null;
                    break;
                }
            }
            SetIsChecked(state, false, true);
        }

        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            if (value == isChecked)
            {
                return;
            }
            isChecked = value;
            if (updateChildren && isChecked.HasValue)
            {
                Children.ForEach(child => child.SetIsChecked(isChecked, true, false));
            }
            if (updateParent && parent != null)
            {
                parent.VerifyCheckedState();
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsChecked"));
        }
    }
}
