using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace IXVEVO.Server.MIK.Common
{
    public static class Utils
    {
        /// <summary>
        /// A new dictionary with the same keys and values, so the caller may change it freely.
        /// </summary>
        public static Dictionary<string, object> CloneDictionary(Dictionary<string, object> source)
        {
            return source == null ? null : new Dictionary<string, object>(source);
        }

        /// <summary>
        /// The MD5 hash of the text (UTF-8), as lower-case hex.
        /// </summary>
        public static string GetMD5Hash(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}
