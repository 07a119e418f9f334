/*
 * Groups string constants for partition kinds, recovery password storage options and recovery
 * password protector modes, each a public static field read through its class name.
 */
namespace IXVEVO.Server.MIK.SDK
{
    public class PartitionType
    {
        public PartitionType() { }
        public static string Primary = "Primary";

        public static string Extended = "Extended";

        public static string Logical = "Logical";

        public static string Hidden = "Hidden";

        public static string EFI = "EFI";

        public static string MSR = "MSR";
    }


    public class RecoveryPasswordOptions
    {
        public RecoveryPasswordOptions() { }

        /// <summary>
        /// The default option is the text None, which differs from the field name.
        /// </summary>
        public static string DEFAULT_OPTION = "None";

        public static string AD_OPTION = "AD";
    }

    public class RecoveryPasswordMode
    {
        public RecoveryPasswordMode() { }

        public static string TPMAndPIN = "TPMAndPIN";

        public static string TPMAndKey = "TPMAndKey";

        public static string Key = "Key";

        public static string TPM = "TPM";
    }
}
