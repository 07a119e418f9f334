namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// Used to Serialize the Automated Driver Management Settings.
    /// </summary>
    public class AutomatedDriverManagementSetting
    {
        /// <summary>
        /// Gets or Sets the Categories for Automated Driver Management.
        /// </summary>
        public Categories Categories { get; set; }

        /// <summary>
        /// Gets or Sets the Softpaq Type for Automated Driver Management.
        /// </summary>
        public SoftpaqType SoftpaqType { get; set; }

        /// <summary>
        /// Gets or Sets the Actions for Automated Driver Management.
        /// </summary>
        public Actions Action { get; set; }

        /// <summary>
        /// Gets or Sets the Compliance for Automated Driver Management.
        /// </summary>
        public Compliance Compliance { get; set; }
    }

    /// <summary>
    /// Used to store the categories for Automated Driver Management.
    /// </summary>
    public class Categories
    {
        /// <summary>
        /// Gets or sets the BIOS Category
        /// </summary>
        public string BIOS { get; set; }

        /// <summary>
        /// Gets or sets the driver category
        /// </summary>
        public string Driver { get; set; }

        /// <summary>
        /// Gets or sets the driver firmware
        /// </summary>
        public string Firmware { get; set; }

        /// <summary>
        /// Gets or sets the driver software
        /// </summary>
        public string Software { get; set; }
    }

    /// <summary>
    /// Used to store SoftpaqType for Automated Driver Management.  
    /// </summary>
    public class SoftpaqType
    {
        /// <summary>
        /// Gets or sets the Routine Softpaq type
        /// </summary>
        public string Routine { get; set; }

        /// <summary>
        /// Gets or sets the Recommend Softpaq type
        /// </summary>
        public string Recommend { get; set; }

        /// <summary>
        /// Gets or sets the Critical Softpaq type
        /// </summary>
        public string Critical { get; set; }
    }

    /// <summary>
    /// Used to store the Actions for Automated Driver Management.
    /// </summary>
    public class Actions
    {
        /// <summary>
        /// Gets or sets the Update only existing software packages Action.
        /// </summary>
        public string UpdatesOnlyInstalled { get; set; }

        /// <summary>
        /// Gets or sets the Update existing machine Action.
        /// </summary>
        public string UpdateExistingMachine { get; set; }
    }

    /// <summary>
    /// Used to store the Compliance for Automated Driver Management.
    /// </summary>
    public class Compliance
    {
        /// <summary>
        /// Gets or sets the Compliance measure.
        /// </summary>
        public string Measure { get; set; }
    }
}
