namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// Reads the properties stored in authentication string file.
    /// </summary>
    public class authStringProperties
    {
        /// <summary>
        /// contains the BIOS policy name.
        /// </summary>
        public string actualBIOSName { get; set; }

        /// <summary>
        /// contains the BIOS policy setting value.
        /// </summary>
        public string actualBIOSValue { get; set; }

        /// <summary>
        /// Authentication string paired with the BIOS policy name and value above.
        /// </summary>
        public string authString { get; set; }
    }
}
