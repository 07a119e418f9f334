/*
 * Moves the "AuditLog" setting between its check box and the Sure Start feature dictionary through
 * SureStartPage. That helper stores "Enable" or "Disable", and checks the box only for exactly
 * "Enable".
 */
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using System.Collections.Generic;
using System.Windows.Controls;

namespace IXVEVO.Server.MIK.UIWizardTemplate.SureStart
{
    /// <summary>
    /// The audit log page: whether the clients gather their Sure Start event logs ("AuditLog").
    /// </summary>
    public partial class AuditLog2 : UserControl, ITabbedPluginPage
    {
        public AuditLog2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A new map is built on each access. Its key must match the dictionary key.
        /// </summary>
        private Dictionary<string, CheckBox> Settings => new Dictionary<string, CheckBox> { { "AuditLog", cbAuditLog } };

        public void PopulateUIFromPluginDictionary(IPluginInformationManager pluginInformationManager)
        {
            SureStartPage.Show(pluginInformationManager, Settings);
        }

        public void PopulatePluginDictionaryFromUI(IPluginInformationManager pluginInformationManager)
        {
            SureStartPage.Store(pluginInformationManager, Settings);
        }
    }
}
