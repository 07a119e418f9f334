// Stand-in for the management server's SDK, written from the project's callers: what a server
// holds from its first opening on, as a site installed on it holds it, limited to what the code
// reads: the site, its site control file's client components, the built-in collection, the
// server as the site's distribution point and the site's default hardware inventory report.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;

namespace Microsoft.ConfigurationManagement.ManagementProvider
{
    internal sealed partial class ServerStore
    {
        private const string InstalledSiteCode = "ABC";

        /// <summary>The inventory classes of the default hardware inventory report: class ID, group name, then the reported properties the code reads.</summary>
        private static readonly string[][] DefaultInventoryClasses =
        {
            new[] { "MICROSOFT|COMPUTER_SYSTEM|1.0", "Computer System", "Model", "Name" },
            new[] { "MICROSOFT|OPERATING_SYSTEM|1.0", "Operating System", "Caption", "Version" },
            new[] { "MICROSOFT|PC_BIOS|1.0", "PC BIOS", "SerialNumber", "SMBIOSBIOSVersion" },
            new[] { "MICROSOFT|PROCESSOR|1.0", "Processor", "Name" },
            new[] { "MICROSOFT|PHYSICAL_MEMORY|1.0", "Physical Memory", "Capacity" },
        };

        /// <summary>
        /// The site installed on the server: site ABC with its server and install folder (a folder
        /// of the server's own under the temp folder), the client components "Client Agent" and,
        /// in both file types and enabled, "Configuration Management Agent" and "Hardware Inventory
        /// Agent", the collection "All Systems" (SMS00001), the server as distribution point and
        /// the hardware inventory report {00000000-0000-0000-0000-000000000001}.
        /// </summary>
        private void Install(string serverName)
        {
            Add("SMS_Site", "SiteCode", InstalledSiteCode, "ServerName", serverName, "InstallDir", Path.Combine(Path.GetTempPath(), "ServerSdk", serverName.Split('.')[0]));
            Add("SMS_SCI_ClientComp", "ClientComponentName", "Client Agent", "SiteCode", InstalledSiteCode);
            foreach (string agent in new[] { "Configuration Management Agent", "Hardware Inventory Agent" })
            {
                for (int fileType = 1; fileType <= 2; fileType++)
                {
                    Add("SMS_SCI_ClientComp", "FileType", fileType, "ItemType", "Client Component", "SiteCode", InstalledSiteCode, "ItemName", agent, "ClientComponentName", agent, "Flags", "1");
                }
            }
            Add("SMS_Collection", "CollectionID", "SMS00001", "Name", "All Systems", "CollectionType", 2, "IsBuiltIn", true);
            Add("SMS_DistributionPointInfo", "Name", serverName);
            string nalPath = string.Format("[\"Display=\\\\{0}\\\"]MSWNET:[\"SMS_SITE={1}\"]\\\\{0}\\", serverName, InstalledSiteCode);
            Add("SMS_SystemResourceList", "RoleName", "SMS Distribution Point", "ServerName", serverName, "NALPath", nalPath, "SiteCode", InstalledSiteCode);

            List<IResultObject> reportClasses = new List<IResultObject>();
            foreach (string[] inventoryClass in DefaultInventoryClasses)
            {
                Add("SMS_InventoryClass", "SMSClassID", inventoryClass[0], "SMSGroupName", inventoryClass[1]);
                WqlResultObject reportClass = new WqlResultObject(null, "SMS_InventoryReportClass");
                reportClass["SMSClassID"].StringValue = inventoryClass[0];
                reportClass["ReportProperties"].ObjectValue = inventoryClass.Skip(2).ToArray();
                reportClasses.Add(reportClass);
            }
            Add("SMS_InventoryReport", "InventoryReportID", "{00000000-0000-0000-0000-000000000001}", "Description", "Hardware").SetArrayItems("ReportClasses", reportClasses);
        }

        private WqlResultObject Add(string className, params object[] values)
        {
            WqlResultObject record = new WqlResultObject(null, className);
            for (int i = 0; i < values.Length; i += 2)
            {
                record[(string)values[i]].ObjectValue = values[i + 1];
            }
            Of(className).Add(record);
            return record;
        }
    }
}
