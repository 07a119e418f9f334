/*
 * Builds a public key object from a key or certificate file, choosing the parser by file extension
 * and, for PEM text, by which header the text contains; unreadable files and unrecognised
 * extensions or headers yield null.
 */
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDK;
using IXVEVO.Server.MIK.SDK.Helper.Rsa;
using System;
using System.IO;
using System.Text;

namespace IXVEVO.Server.MIK.SDKCore {
    public class RsaKeyHelper {

        public static IRsaKey keyFactory(string filePath)
        {
            IRsaKey key = null;
            byte[] data = null;
            string extension = null;

            // If reading fails the error is only logged; extension stays null, so no case matches
            // and null is returned.
            try {
                data = File.ReadAllBytes(filePath);
                extension = Path.GetExtension(filePath).ToLower();
            } catch (Exception e) {
                LogService.GetInstance().Error(e.Message);
            }
            switch (extension) {
                case ".pem":
                    string pemStr = Encoding.ASCII.GetString(data);
                    // Headers are tested in this order, so a file containing several gets the
                    // first match; no match leaves key null.
                    if (pemStr.Contains(PublicKeyFromPKCS1Pem.keyHeader)) {
                        key = new PublicKeyFromPKCS1Pem(pemStr);
                    } else if (pemStr.Contains(PublicKeyFromX509Pem.keyHeader)) {
                        key = new PublicKeyFromX509Pem(pemStr);
                    } else if (pemStr.Contains(PublicKeyFromCertPem.certHeader)) {
                        key = new PublicKeyFromCertPem(pemStr); ;
                    }
                    break;

                case ".crt":
                case ".cer":
                // These formats get the raw bytes, not decoded text.
                case ".pfx":
                    key = new PublicKeyFromCertBin(data);
                    break;

            }

            return key;

        }


    }
}
