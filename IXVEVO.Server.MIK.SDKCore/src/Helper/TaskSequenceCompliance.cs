/*
 * Holds plain data rows for the compliance report. CompliancePercent and DateDeployed carry
 * preformatted text such as "66%" and "3 days ago" rather than numbers or dates. The two Id/Name
 * types pair a package ID with one of those display strings. DeviceDetailsCompliance holds one
 * device row per deployment.
 */
using System;

namespace IXVEVO.Server.MIK.SDKCore.Helper
{
    public class TaskSequenceCompliance
    {
        public string PackageID { get; set; }
        public string Name { get; set; }

        public string CollectionName { get; set; }
        public string CompliancePercent { get; set; }
        public string LastEdited { get; set; }
        public string DateDeployed { get; set; }
    }

    public class TaskSequencePresentTime
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class TaskSequenceCompliancePercent
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class DeviceDetailsCompliance
    {
        public string CollectionName { get; set; }
        public string CollectionID { get; set; }
        public string Status { get; set; }
        public string DeviceName { get; set; }
        public DateTime LastEdited { get; set; }
        public DateTime DateDeployed { get; set; }
        public string IssueDetails { get; set; }
    }
}
