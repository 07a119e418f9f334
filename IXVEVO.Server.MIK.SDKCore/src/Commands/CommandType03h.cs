using System.Runtime.InteropServices;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// HEP provisioning packet (19 bytes): counter, first heartbeat timeout, heartbeat timeout,
    /// restart maximum, flags, forced shutdown timeout. Marshalled by P21Data.StructureToByteArray.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CommandType03h
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] hepCommandCounter;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] hep1stHeartbeatTimeout;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] hepHeartbeatTimeout;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] hepRestartMax;
        public byte flags;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] forcedShutdownTimeout;
    }
}
