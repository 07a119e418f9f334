using System.Windows.Controls;

namespace IXVEVO.Server.MIK.UIWizardTemplate.BiosPasswordPlugin
{
    /// <summary>
    /// The wizard's first page: what the policy manages. The wizard's Next button goes on.
    /// </summary>
    public partial class BiosStartPage : UserControl
    {
        public BiosStartPage()
        {
            InitializeComponent();
        }
    }
}
