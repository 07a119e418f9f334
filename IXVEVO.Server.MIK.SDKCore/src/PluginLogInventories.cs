/*
 * Seven hardware inventory types, one per client plugin log, that differ only in four names each
 * hands to MIKHardwareInventory: the reporting class MOF file, the data class MOF file, the client
 * settings name and the WMI class name search string. Each constructor passes the site wrapper to
 * the base and then overwrites the inherited fields, so these types keep no state of their own
 * beyond a logger.
 */
using IXVEVO.Server.MIK.Logger;

namespace IXVEVO.Server.MIK.SDKCore
{
    // The plugin log inventories of the older SDK (007 MIKHardwareInventory.cs), carried verbatim:
    // MIKHardwareInventory.CreateInventory builds them.
    internal class SureStartPluginLogInventory : MIKHardwareInventory
    {
        /// <summary>
        /// Static, so every instance of this class shares one logger reference; each constructor
        /// call stores LogService.GetInstance() into it again.
        /// </summary>
        private static ILogger log;

        /// <summary>
        /// The base constructor runs before this body, so any use of the four names inside the base
        /// constructor sees the values from before these assignments.
        /// </summary>
        public SureStartPluginLogInventory(MIKSCCM mikSCCM) : base(mikSCCM)
        {
            log = LogService.GetInstance();
            // The MOF file names follow the form <feature>LogReportingClass.mof and
            // <feature>LogDataClass.mof; here the feature part is SureStart.
            m_sLogReportingClassMOFFile = "SureStartLogReportingClass.mof";
            m_sLogDataClassMOFFile = "SureStartLogDataClass.mof";
            m_sLogClientSettingsName = "IXVEVO Sure Start Plugin Log";
            // The search string keeps the leading "Class " word, as in Class
            // HP_SureStartPluginLogEntry, rather than the bare class name.
            m_sWMIClassNameSearchString = "Class HP_SureStartPluginLogEntry";
        }
    }
    /// <summary>
    /// Same pattern for the Device Guard plugin log; only the four names differ.
    /// </summary>
    internal class DeviceGuardPluginLogInventory : MIKHardwareInventory
    {
        private static ILogger log;

        public DeviceGuardPluginLogInventory(MIKSCCM mikSCCM) : base(mikSCCM)
        {
            log = LogService.GetInstance();
            m_sLogReportingClassMOFFile = "DeviceGuardLogReportingClass.mof";
            m_sLogDataClassMOFFile = "DeviceGuardLogDataClass.mof";
            m_sLogClientSettingsName = "IXVEVO Device Guard Plugin Log";
            m_sWMIClassNameSearchString = "Class HP_DeviceGuardPluginLogEntry";
        }
    }
    /// <summary>
    /// Same pattern for the Power Management plugin log.
    /// </summary>
    internal class PowerMgmtPluginLogInventory : MIKHardwareInventory
    {
        private static ILogger log;

        public PowerMgmtPluginLogInventory(MIKSCCM mikSCCM) : base(mikSCCM)
        {
            log = LogService.GetInstance();
            m_sLogReportingClassMOFFile = "PowerMgmtLogReportingClass.mof";
            m_sLogDataClassMOFFile = "PowerMgmtLogDataClass.mof";
            m_sLogClientSettingsName = "IXVEVO Power Management Plugin Log";
            m_sWMIClassNameSearchString = "Class HP_PowerMgmtPluginLogEntry";
        }
    }
    /// <summary>
    /// Same pattern for the Client Security plugin log.
    /// </summary>
    internal class ClientSecurityPluginLogInventory : MIKHardwareInventory
    {
        private static ILogger log;

        public ClientSecurityPluginLogInventory(MIKSCCM mikSCCM) : base(mikSCCM)
        {
            log = LogService.GetInstance();
            m_sLogReportingClassMOFFile = "ClientSecurityLogReportingClass.mof";
            m_sLogDataClassMOFFile = "ClientSecurityLogDataClass.mof";
            m_sLogClientSettingsName = "IXVEVO Client Security Plugin Log";
            m_sWMIClassNameSearchString = "Class HP_ClientSecurityPluginLogEntry";
        }
    }
    /// <summary>
    /// Same pattern for the Device Access Manager plugin log.
    /// </summary>
    internal class DeviceAccessManagerPluginLogInventory : MIKHardwareInventory
    {
        private static ILogger log;

        public DeviceAccessManagerPluginLogInventory(MIKSCCM mikSCCM) : base(mikSCCM)
        {
            log = LogService.GetInstance();
            m_sLogReportingClassMOFFile = "DeviceAccessManagerLogReportingClass.mof";
            m_sLogDataClassMOFFile = "DeviceAccessManagerLogDataClass.mof";
            m_sLogClientSettingsName = "IXVEVO Device Access Manager Plugin Log";
            m_sWMIClassNameSearchString = "Class HP_DeviceAccessManagerPluginLogEntry";
        }
    }
    /// <summary>
    /// Same pattern for the TPM Firmware Update plugin log.
    /// </summary>
    internal class TPMFirmwareUpdatePluginLogInventory : MIKHardwareInventory
    {
        private static ILogger log;

        public TPMFirmwareUpdatePluginLogInventory(MIKSCCM mikSCCM) : base(mikSCCM)
        {
            log = LogService.GetInstance();
            m_sLogReportingClassMOFFile = "TPMFirmwareUpdateLogReportingClass.mof";
            m_sLogDataClassMOFFile = "TPMFirmwareUpdateLogDataClass.mof";
            m_sLogClientSettingsName = "IXVEVO TPM Firmware Update Plugin Log";
            m_sWMIClassNameSearchString = "Class HP_TPMFirmwareUpdatePluginLogEntry";
        }
    }
    /// <summary>
    /// Same pattern for the Work Wise plugin log.
    /// </summary>
    internal class WorkWisePluginLogInventory : MIKHardwareInventory
    {
        private static ILogger log;

        public WorkWisePluginLogInventory(MIKSCCM mikSCCM) : base(mikSCCM)
        {
            log = LogService.GetInstance();
            m_sLogReportingClassMOFFile = "WorkWiseLogReportingClass.mof";
            m_sLogDataClassMOFFile = "WorkWiseLogDataClass.mof";
            m_sLogClientSettingsName = "IXVEVO Work Wise Plugin Log";
            m_sWMIClassNameSearchString = "Class HP_WorkWisePluginLogEntry";
        }
    }
}
