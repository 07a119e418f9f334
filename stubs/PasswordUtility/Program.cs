// Stand-in for the BIOS password utility that MIKBIOSPassword runs: "/s /p"<password>" /f"<file>"".
// It writes the password file the SDK reads back: the marker "PSWD", the length of the password
// in bytes (2 bytes, little-endian) and the password in UTF-16LE, each byte XOR 0x5A.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace PasswordUtility
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string password = Option(args, "/p");
            string file = Option(args, "/f");
            if (password == null || string.IsNullOrEmpty(file))
            {
                Console.Error.WriteLine("usage: HPQPswd /s /p\"<password>\" /f\"<file>\"");
                return 1;
            }
            byte[] text = Encoding.Unicode.GetBytes(password);
            byte[] data = Encoding.ASCII.GetBytes("PSWD").Concat(BitConverter.GetBytes((ushort)text.Length)).Concat(text.Select(b => (byte)(b ^ 0x5A))).ToArray();
            File.WriteAllBytes(file, data);
            return 0;
        }

        /// <summary>The text after an option such as /p or /f, as is: the runtime already removed the quotes and escapes the caller put around it, so a quote in the password stays.</summary>
        private static string Option(string[] args, string name)
        {
            string arg = args.FirstOrDefault(a => a.StartsWith(name, StringComparison.OrdinalIgnoreCase));
            return arg == null ? null : arg.Substring(name.Length);
        }
    }
}
