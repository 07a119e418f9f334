namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// Names a configuration baseline on the server by its name and unique ID, where the caller
    /// holds no baseline object. A value type, so callers may fill its fields one by one.
    /// </summary>
    public struct ConfigurationBaselineProperties
    {
        public string Name;

        public string UniqueID;
    }
}
