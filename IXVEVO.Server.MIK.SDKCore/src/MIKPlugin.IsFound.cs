namespace IXVEVO.Server.MIK.SDKCore
{
    public abstract partial class MIKPlugin
    {
        /// <summary>
        /// The text values of a found/managed flag, as IsPluginUnmanaged and the generated scripts
        /// compare them.
        /// </summary>
        protected const string isfoundTrue = "True";
        protected const string isfoundFalse = "False";
    }
}
