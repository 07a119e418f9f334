/*
 * Shared report types: handler delegates, constant node names, and enums for condition operators,
 * brackets, field data types, comparison kinds and report policy kinds. Labels sit in Description
 * attributes, and several enums share numeric values, such as And and INTERSECTION both being 0.
 */
using System;
using System.ComponentModel;

namespace IXVEVO.Server.MIK.Report
{
    /// <summary>
    /// Signature for handlers given a whole report; the save variant below carries only a name
    /// string.
    /// </summary>
    public delegate void ReportEventHandler(IMIKReport report);
    /// <param name="reportName"></param>
    public delegate void SaveReportEventHandler(string reportName);
    internal delegate void ViewSavedReportsHandler();

    /// <summary>
    /// Node name strings kept as constants so each use shares one spelling.
    /// </summary>
    internal static class NodeName
    {
        public const string StartPage = "IXVEVO Reports";
        public const string Hardware = "Hardware";
        public const string Compliance = "Compliance";
        public const string Bulletin = "Bulletin";
        public const string Settings = "Settings";

        public const string SavedReports = "Saved Reports";
    }

    /// <summary>
    /// None is 2 rather than 0, so default(LogicalOperator) is And, not None.
    /// </summary>
    public enum LogicalOperator
    {
        [Description("And")]
        And = 0,
        [Description("Or")]
        Or = 1,
        [Description("None")]
        None = 2
    };

    /// <summary>
    /// The Description of Start and End is the bracket character itself, and
    /// default(ConditionSelectionGroup) is Start because its value is 0.
    /// </summary>
    public enum ConditionSelectionGroup
    {
        [Description("(")]
        Start = 0,
        [Description(")")]
        End = 1,
        [Description("None")]
        None = 2
    };

    /// <summary>
    /// Implicit values are String 0, Number 1 and DateTime 2.
    /// </summary>
    public enum HardwareInventoryPropertyDataType
    {
        String = 0,
        Number,
        DateTime
    };

    /// <summary>
    /// Same values and labels as BulletinCondition, so a numeric cast between the two lands on the
    /// like-named member.
    /// </summary>
    public enum HardwareInventoryCondition
    {
        [Description("Equal to")]
        Equal = 0,
        [Description("Not Equal to")]
        NotEqual = 1,
        [Description("Contains")]
        Contain = 2,
        [Description("Does not contain")]
        NotContain = 3
    };

    public enum BulletinCondition
    {
        [Description("Equal to")]
        Equal = 0,
        [Description("Not Equal to")]
        NotEqual = 1,
        [Description("Contains")]
        Contain = 2,
        [Description("Does not contain")]
        NotContain = 3
    };

    /// <summary>
    /// UDEFINED (-1) lies outside the real values 0 and 1, which match And and Or in
    /// LogicalOperator.
    /// </summary>
    enum OperationType
    {
        UDEFINED = -1,
        INTERSECTION = 0,
        UNION = 1
    };

    /// <summary>
    /// Values 0 and 1 match Start and End in ConditionSelectionGroup, with -1 meaning no brace.
    /// </summary>
    enum BraceTokenType
    {
        UDEFINED = -1,
        OPEN_BRACE = 0,
        CLOSED_BRACE = 1
    };

    /// <summary>
    /// Members up to CONFERENCING_KEYBOARD_POLICY take 1 to 12 implicitly, so reordering them
    /// renumbers them; later members are pinned explicitly, which leaves 13 and 19 to 21
    /// unassigned.
    /// </summary>
    public enum ReportType
    {
        [Description("Sure Start")]
        SURE_START_POLICY = 1,
        [Description("Device Guard")]
        DEVICE_GUARD_POLICY,
        [Description("Power Management")]
        POWER_MGMT_POLICY,
        [Description("Client Security")]
        CLIENT_SECURITY_POLICY,
        [Description("Device Access Manager")]
        DEVICE_ACCESS_MANAGER_POLICY,
        [Description("TPM Firmware Update")]
        TPM_FIRMWARE_UPDATE_POLICY,
        [Description("Work Wise")]
        WORK_WISE_POLICY,
        [Description("BIOS Configuration")]
        BCU_POLICY,
        [Description("BIOS Password")]
        BIOS_PASSWORD_POLICY,
        [Description("Sure View")]
        SURE_VIEW_POLICY,
        [Description("Velocity")]
        VELOCITY_POLICY,
        [Description("Collaboration Keyboard")]
        CONFERENCING_KEYBOARD_POLICY,
        [Description("Security Provisioning")]
        P21_PROVISION_POLICY = 14,
        [Description("Sure Run")]
        HEP_POLICY = 15,
        [Description("Sure Recover")]
        PLATFORM_RECOVERY_POLICY = 16,
        [Description("PhoneWise")]
        PHONE_WISE_POLICY = 17,
        [Description("Sure Click")]
        SURE_CLICK_POLICY = 18,
        [Description("Sure Sense")]
        SURE_SENSE_POLICY = 22,
        /// <summary>
        /// Every device of the collection, without checking policy compliance.
        /// </summary>
        [Description("Simple")]
        Simple = 23,
        /// <summary>
        /// Declared last yet valued 0, so default(ReportType) and any unset field of this type read
        /// as NONE.
        /// </summary>
        [Description("None")]
        NONE = 0
    };
}
