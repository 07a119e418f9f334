namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// Command code of a 04h packet, written as two little-endian bytes.
    /// </summary>
    public enum HEPCommand : ushort
    {
        DEACTIVATE_HEP = 1
    }
}
