/*
 * Plain data holders for driver management settings: a top-level settings object groups automated
 * and baseline driver management choices with a user account, and the baseline settings list
 * per-machine details such as selected SoftPaqs and a recommendation file path.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace IXVEVO.Server.MIK.SDKCore.Plugins
{
    internal class ImageAssistantExtension
    {
    }

    public class MachineDetails
    {
        public string MachineName { get; set; }
        public string MachineID { get; set; }
        public string RecommendationFilePath { get; set; }

        /// <summary>
        /// Null until assigned, because no class here creates the list.
        /// </summary>
        public List<string> SelectedSoftPaqs { get; set; }
    }
    public class UserAccountSettings
    {
        public string UserName { get; set; }
        public string UserPassword { get; set; }
    }

    public class ImageAssistantSettings
    {      
        /// <summary>
        /// These are public fields, not properties, and each stays null until the caller sets it.
        /// </summary>
        public AutomatedDriverManagementSetting AutomatedDriverManagement;
        public BaselineDriverManagementSetting BaselineDriverManagement;
        public UserAccountSettings UserAccount;
    }

    public class BaselineDriverManagementSetting
    {
        public string SystemID { get; set; }
        public string Model { get; set; }
        /// <summary>
        /// Like SelectedSoftPaqs, this starts as null rather than an empty list.
        /// </summary>
        public List<MachineDetails> SelectedMachines { get; set; }
        public string RecommendationXMLPath { get; set; }
    }
    
}
