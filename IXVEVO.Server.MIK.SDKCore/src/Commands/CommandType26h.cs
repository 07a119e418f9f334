using System.Runtime.InteropServices;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// Recovery schedule packet (9 bytes): counter, day of the week, hour, minute, window size in
    /// minutes. Marshalled by P21Data.StructureToByteArray.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CommandType26h
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] osRecoveryCounter;
        public byte dayOfTheWeek;
        public byte hour;
        public byte minute;
        public ushort windowsSize;
    }
}
