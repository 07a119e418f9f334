namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>The plugin log classes whose hardware inventory MIKHardwareInventory.CreateInventory builds.</summary>
    public enum HardwareInventoryFeatureType
    {
        SS_AUDIT_LOG,
        IPM_PLUS_LOG,
        SURE_START_PLUGIN_LOG,
        DEVICE_GUARD_PLUGIN_LOG,
        POWER_MGMT_PLUGIN_LOG,
        CLIENT_SECURITY_PLUGIN_LOG,
        DEVICE_ACCESS_MANAGER_PLUGIN_LOG,
        TPM_FIRMWARE_UPDATE_PLUGIN_LOG,
        WORK_WISE_PLUGIN_LOG,
        BCU_PLUGIN_LOG,
        SURE_VIEW_PLUGIN_LOG
    }

    /// <summary>Written as the client component's Flags: 1 is enabled, 0 disabled.</summary>
    public enum HardwareInventoryStatus
    {
        ENABLE = 1,
        DISABLE = 0
    }

    /// <summary>Written as the client component's Flags: 1 is enabled, 0 disabled.</summary>
    public enum ComplianceSettingStatus
    {
        ENABLE = 1,
        DISABLE = 0
    }

    /// <summary>What an inventory import brings in: the data class and its reporting class.</summary>
    public enum InventoryImportType
    {
        BOTH_CLASS_AND_REPORT
    }

    /// <summary>
    /// How a BIOS setting is applied. The BIOS configuration wizard's names are the same values
    /// as the plugins' (READ = RD_ONLY, ...), since the plugins test those.
    /// </summary>
    public enum PropertyAccessMode
    {
        RD_WR,
        RD_ONLY,
        WR_ONLY,
        STORE_ONLY,
        Modify,
        HP_SYSTEM_ADMIN,
        READ_WRITE = RD_WR,
        READ = RD_ONLY,
        WRITE = WR_ONLY
    }

    /// <summary>
    /// The provisioning commands. The wizards' names stand for the command the plugin sends.
    /// </summary>
    public enum P21Commands
    {
        INITIAL_PROVISION,
        UPDATE_PROVISION,
        DE_PROVISION,
        Version,
        PermanentProvision = INITIAL_PROVISION,
        CREATE = INITIAL_PROVISION,
        FULL = UPDATE_PROVISION,
        Deprovision = DE_PROVISION
    }

    /// <summary>The two certificates provisioning stores on the site.</summary>
    public enum P21Certificate
    {
        SIGN,
        KEY_ENFORCEMENT
    }

    public enum PRRecoveryEnvironmentLocation
    {
        HP,
        HDD
    }

    /// <summary>
    /// Where recovery images come from: the maker's online images (the Sure Recover page says
    /// HP_ONLINE, its summary IMAGELOCATION_URL, the plugin HP), a custom server (CSP) or the disk.
    /// </summary>
    public enum PRRecoveryImageLocation
    {
        HP,
        HP_ONLINE = HP,
        IMAGELOCATION_URL = HP,
        Custom_Server,
        CSP = Custom_Server,
        HDD
    }

    /// <summary>Where the recovery agent comes from, named as for the images.</summary>
    public enum PRAgentRecoveryImageLocation
    {
        None,
        HP,
        HP_ONLINE = HP,
        AGENTLOCATION_URL = HP,
        Custom_Server,
        CSP = Custom_Server
    }

    /// <summary>Bits of the BIOS configuration word of a recovery configuration packet.</summary>
    [System.Flags]
    public enum PRBIOSConfigurationFlags : uint
    {
        ENABLE_RECOVERY_SECURE_STORAGE = 0x1,
        ENFORCE_ROLLBACK_PREVENTION = 0x2,
        ENABLE_NETWORK_BASED_RECOVERY = 0x4,
        SECURE_ERASE_UNIT = 0x8
    }

    /// <summary>Bits of the recovery environment word of a recovery configuration packet.</summary>
    [System.Flags]
    public enum PRREConfigurationFlags : uint
    {
        ENFORCE_ROLLBACK_PREVENTION = 0x1,
        INCLUDE_DRDVD = 0x2
    }

    /// <summary>The day byte of a recovery schedule packet: no day, or any day (all seven day bits).</summary>
    public enum PRDayOfTheWeek : byte
    {
        INVALID_DAY = 0,
        Any = 0x7F
    }

    /// <summary>Marks a property the plugin stores with its configuration item.</summary>
    public enum StorageType
    {
        CM_LOGICAL_STORE = 1
    }

    /// <summary>Marks a property the plugin stores with its configuration item.</summary>
    public enum storeOptions
    {
        Both = 1
    }
}
