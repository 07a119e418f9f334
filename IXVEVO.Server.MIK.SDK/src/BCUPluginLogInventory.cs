/*
 * Sets up a hardware inventory for BCU plugin log entries by filling inherited fields with two MOF
 * file names, a client settings name and a search string.
 */
using DcmObjectModel;
using com.hp.dfm.biosalias;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.Common;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDKCore
{
    class BCUPluginLogInventory : MIKHardwareInventory
    {
        static ILogger log;
        public BCUPluginLogInventory(MIKSCCM mikSCCM): base(mikSCCM)
        {

            // The logger field is static, so each construction overwrites the one reference shared
            // by every instance.
            log = LogService.GetInstance();

            this.m_sLogReportingClassMOFFile = "BCULogReportingClass.mof";
            this.m_sLogDataClassMOFFile = "BCULogDataClass.mof";
            this.m_sLogClientSettingsName = "IXVEVO BCU Plugin Log";
            this.m_sWMIClassNameSearchString = "Class HP_BCUPluginLogEntry";

        }

   }
}
