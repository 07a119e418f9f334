/*
 * Chooses an RSA key parser from a file's extension and, for PEM files, from which marker text the
 * file contains. Parsing itself happens later, when modulus is called.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace IXVEVO.Server.MIK.SDK.Helper.Rsa
{
    /// <summary>
    /// Utilitiy functions to handle RSA keys.
    /// </summary>
    public class RsaKeyHelper
    {
        public static IRsaKey keyFactory(string filePath)
        {
            IRsaKey keyParser = null;
            byte[] content = null;
            string fileType = null;

            // If the file cannot be read, fileType stays null, matches no case, and the factory
            // returns null.
            try
            {
                content = File.ReadAllBytes(filePath);
                fileType = Path.GetExtension(filePath).ToLower();
            }
            catch (Exception)
            {

            }

            switch (fileType)
            {
                // Markers are tested in order: PKCS1 public key, then X509 public key, then
                // certificate, and the first one found wins. A PEM file with none of them yields
                // null. The extension is lower-cased, so .PEM matches too.
                case ".pem":
                    String pemContent = Encoding.ASCII.GetString(content);

                    if (pemContent.Contains(PublicKeyFromPKCS1Pem.keyHeader))
                    {
                        keyParser = new PublicKeyFromPKCS1Pem(pemContent);
                    }
                    else if (pemContent.Contains(PublicKeyFromX509Pem.keyHeader))
                    {
                        keyParser = new PublicKeyFromX509Pem(pemContent);
                    }
                    else if (pemContent.Contains(PublicKeyFromCertPem.certHeader))
                    {
                        keyParser = new PublicKeyFromCertPem(pemContent);
                    }

                    break;
                case ".crt":
                case ".cer":
                case ".pfx":
                    keyParser = new PublicKeyFromCertBin(content);
                    break;
            }

            return keyParser;
        }
    }
}
