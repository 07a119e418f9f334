using System.Runtime.InteropServices;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// Security provisioning packet (260 bytes): counter, modulus of the 2048-bit signing public
    /// key (zeros to de-provision). Marshalled by P21Data.StructureToByteArray.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CommandType12h
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] p21Counter;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
        public byte[] p21SignPublicKeyModulus;
    }
}
