/*
 * A tree node built on NavigationNode, with parent and child links, a page control, an icon, and a
 * Hide flag that raises change notification and that Exclude also sets.
 */
using IXVEVO.Server.MIK.UI.Controls;
using IXVEVO.Server.MIK.UI.Templates;
using System.ComponentModel;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace IXVEVO.Server.MIK.UI.Templates.Interfaces
{
    public class NavigationNode2 : NavigationNode, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _hide = false;
        private bool _exclude;
        public NavigationNode2 Parent { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<NavigationNode2> Children { get; set; }
        public Control PageControl { get; set; }

        /// <summary>
        /// Hides the base Hide, so a NavigationNode-typed reference reads the base member instead;
        /// each set raises PropertyChanged, even when unchanged.
        /// </summary>
        public new bool Hide
        {
            get
            {
                return _hide;
            }
            set
            {
                _hide = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Hide"));
            }
        }
        public bool Exclude
        {
            get
            {
                return _exclude;
            }
            set
            {
                _exclude = value;
                // Going through Hide raises the notification, since Exclude raises none itself;
                // clearing Exclude also unhides.
                Hide = value;
            }
        }
        public System.Drawing.Bitmap Icon { get; set; }
        public NavigationNode2()
        {
            this.Hide = false;
        }
    }
}
