using System.Runtime.InteropServices;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// HEP command packet (6 bytes): counter, command code. Marshalled by P21Data.StructureToByteArray.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CommandType04h
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] hepCommandCounter;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] hepCommand;
    }
}
