/*
 * Holds the property key names and fixed numeric settings shared by the P21 code. It also converts
 * marshallable structures to raw bytes and back, and builds CommandType20h and CommandType21h
 * instances with their arrays allocated.
 */
using System;
using System.Runtime.InteropServices;

namespace IXVEVO.Server.MIK.SDKCore
{
    class P21Data
    {
        /// <summary>
        /// Property key names for the site control file; values stored under an old name are not
        /// found once a name changes.
        /// </summary>
        public static String sP21CertificateSKKey = "P21SignKey";
        public static String sP21CertificateKEKey = "P21KEKey";
        public static String sP21CommandCounterKey = "P21CommandCounter";
        public static String sOSRecoveryEnviromentSign = "OsRecoveryEnvironmentSign";
        public static String sOSRecoveryImageSign = "OsRecoveryImageSign";

        public static int hep1stHeartbeatTimeout = 7200;
        public static int hepHeartbeatTimeout = 180;
        public static Int16 hepRestartMax = 5;
        public static byte hepFlags = 3;
        public static int hepForcedShutdownTimeout = 120;

        /// <summary>
        /// The size comes from Marshal.SizeOf, so the bytes follow the type's marshalled layout;
        /// fDeleteOld is false because the new block holds no earlier structure.
        /// </summary>
        public static byte[] StructureToByteArray(object obj)
        {
            int len = Marshal.SizeOf(obj);

            byte[] arr = new byte[len];

            IntPtr ptr = Marshal.AllocHGlobal(len);

            Marshal.StructureToPtr(obj, ptr, false);

            Marshal.Copy(ptr, arr, 0, len);

            Marshal.FreeHGlobal(ptr);

            return arr;
        }

        public static void ByteArrayToStructure(byte[] bytearray, ref object obj)
        {
            // bytearray must hold at least Marshal.SizeOf(obj) bytes or the copy throws; obj is
            // replaced by a new instance of the same type.
            int len = Marshal.SizeOf(obj);

            IntPtr i = Marshal.AllocHGlobal(len);

            Marshal.Copy(bytearray, 0, i, len);

            obj = Marshal.PtrToStructure(i, obj.GetType());

            // free allocated memory
            Marshal.FreeHGlobal(i);
        }

        public static CommandType20h GenerateCommandType20hObject()
        {
            CommandType20h commandType20h = new CommandType20h();
            commandType20h.osRecoveryCounter = new byte[4];
            commandType20h.version = new byte[2];
            // 256 bytes holds the modulus of a 2048-bit RSA key.
            commandType20h.modulusPublicKey = new byte[256];
            return commandType20h;
        }

        public static CommandType21h GenerateCommandType21hObject()
        {
            CommandType21h commandType21h = new CommandType21h();
            commandType21h.osRecoveryCounter = new byte[4];
            commandType21h.version = new byte[2];
            commandType21h.modulusPublicKey = new byte[256];
            return commandType21h;
        }
    }
}
