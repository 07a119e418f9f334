using System.Runtime.InteropServices;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// Recovery provision type packet (5 bytes): counter, provision type. Marshalled by
    /// P21Data.StructureToByteArray.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CommandType23h
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] osRecoveryCounter;
        public byte provisionType;
    }
}
