using System.Runtime.InteropServices;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// HEP manifest header (38 bytes): counter, compressed manifest size, SHA-256 digest of the
    /// compressed manifest. Marshalled by P21Data.StructureToByteArray.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CommandType07h
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] hepManifestCounter;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] hepTotalManifestSize;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] hepSHA256ManifestDigest;
    }
}
