/*
 * Holds the fixed property keys and settings used for the P21 commands, and converts structures to
 * and from their unmanaged byte form. The byte conversion copies through a temporary unmanaged
 * buffer of Marshal.SizeOf bytes. The two Generate methods create command objects whose array
 * fields are preset to fixed lengths before they are marshaled.
 */
using System;
using System.Runtime.InteropServices;

namespace IXVEVO.Server.MIK.SDK
{
    internal class P21Data
    {
        public static Byte[] StructureToByteArray(object obj)
        {
            // The unmanaged size is used, not the managed size, so the array matches the marshaled
            // layout.
            int len = Marshal.SizeOf(obj);

            byte[] arr = new byte[len];

            IntPtr ptr = Marshal.AllocHGlobal(len);

            Marshal.StructureToPtr(obj, ptr, false);

            Marshal.Copy(ptr, arr, 0, len);

            Marshal.FreeHGlobal(ptr);

            return arr;
        }

        /// <summary>
        /// The array must hold at least Marshal.SizeOf(obj) bytes, and any bytes past that are
        /// ignored. Because obj is passed by ref, it is replaced with a new boxed structure of the
        /// same type.
        /// </summary>
        public static void ByteArrayToStructure(byte[] bytearray, ref object obj)
        {
            int len = Marshal.SizeOf(obj);

            IntPtr i = Marshal.AllocHGlobal(len);

            Marshal.Copy(bytearray, 0, i, len);

            obj = Marshal.PtrToStructure(i,obj.GetType());

            Marshal.FreeHGlobal(i);
        }

        public static CommandType20h GenerateCommandType20hObject()
        {
            CommandType20h cmd = new CommandType20h();
            // The 256-byte modulus array matches the modulus length of a 2048-bit RSA key.
            cmd.osRecoveryCounter = new byte[4];
            cmd.version = new byte[2];
            cmd.modulusPublicKey = new byte[256];
            return cmd;
        }

        public static CommandType21h GenerateCommandType21hObject()
        {
            CommandType21h cmd = new CommandType21h();
            cmd.osRecoveryCounter = new byte[4];
            cmd.version = new byte[2];
            cmd.modulusPublicKey = new byte[256];
            return cmd;
        }

        /// <summary>
        /// These names are the property keys under which values are kept in the site control file.
        /// The command counter key is used by P21Utils.
        /// </summary>
        public static String sP21CertificateSKKey = "P21SignKey";
        public static String sP21CertificateKEKey = "P21KEKey";
        public static String sP21CommandCounterKey = "P21CommandCounter";

        public static String sOSRecoveryEnviromentSign = "OsRecoveryEnvironmentSign";
        public static String sOSRecoveryImageSign = "OsRecoveryImageSign";

        public static int hep1stHeartbeatTimeout = 7200;
        public static int hepHeartbeatTimeout = 60;
        public static short hepRestartMax = 5;
        public static byte hepFlags = 3;
        public static int hepForcedShutdownTimeout = 120;
    }
}
