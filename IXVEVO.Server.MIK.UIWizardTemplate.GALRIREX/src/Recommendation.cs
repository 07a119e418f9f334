using System.Windows;
using System.ComponentModel;

namespace IXVEVO.Server.MIK.UIWizardTemplate.GALRIREX
{
    public class Recommendation : INotifyPropertyChanged
    {
        /// <summary>
        /// Nullable so the column-header checkbox can bind a third, indeterminate state. It starts
        /// unchecked.
        /// </summary>
        private bool? IsSelected = false; //Used for column-header checkbox functionality

        public string Component { get; set; }
        public string Model { get; set; }

        public string ReferenceImage { get; set; }

        public string TargetImage { get; set; }

        public string Softpaq { get; set; }
        public string SoftpaqUrl { get; set; }
        public string ReleaseNotesUrl { get; set; }
        public string CvaUrl { get; set; }
        public string Comments { get; set; }
        public string ComponentType { get; set; }

        /// <summary>
        /// Flag to determine whether the Softpaq is compliant with System Software Manager (SSM)
        /// </summary>
        public bool IsSSMCompliant { get; set; }

        /// <summary>
        /// Flag to determine whether the Softpaq is compliant with Driver Pack Builder (DPB)
        /// </summary>
        public bool IsDPBCompliant { get; set; }

        /// <summary>
        /// Displays a 'SSM Compliant' icon next to Softpaq if IsSSMCompliant value is true
        /// </summary>
        public Visibility SoftpaqSSMCompliantVisibility
        {
            get
            {
                if (IsSSMCompliant)
                    return Visibility.Visible;
                // Hidden rather than Collapsed, so the icon keeps its slot and columns line up
                // whether or not it shows.
                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// Displays a 'DPB Compliant' icon next to Softpaq if IsDPBCompliant value is true
        /// </summary>
        public Visibility SoftpaqDPBCompliantVisibility
        {
            get
            {
                if (IsDPBCompliant)
                    return Visibility.Visible;
                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// Required for the column-header checkbox property binding
        /// </summary>
        public bool? IsChecked {
            get { return IsSelected; }
            // The literal name must stay in step with the property name, or bindings to IsChecked
            // will not refresh.
            set { IsSelected = value; NotifyPropertyChanged("IsChecked"); }
        }

        /// <summary>
        /// Returns an icon associated with an adversory status.
        /// </summary>
        public string LegendIcon
        {
            get
            {
                // Order matters: the first phrase found wins, so a comment holding both "update
                // critical" and "update recommended" gets the critical icon. Matching is
                // case-sensitive, Comments must not be null, and no match yields an empty path.
                if (Comments.Contains("update critical"))
                    return "Images\\HP_Critical.png";
                else if (Comments.Contains("update recommended"))
                    return "Images\\HP_Update_Recommended.png";
                else if (Comments.Contains("install recommended"))
                    return "Images\\HP_Install_Recommended.png";
                else
                    return "";
            }
        }

        protected virtual void OnPropertyChanged(string property = "") {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(property)); }
        }

        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
