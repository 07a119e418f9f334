/*
 * Extracts the RSA modulus from a PEM certificate. The Base64 text between the first header and
 * the first footer is decoded and loaded as an X509 certificate, and the RSA parameters are
 * exported without the private part.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace IXVEVO.Server.MIK.SDK.Helper.Rsa
{
    /// <summary>
    /// Read RSA key from X509 cert in PEM format.
    /// </summary>

    public class PublicKeyFromCertPem : IRsaKey
    {
        public static readonly string certHeader = "-----BEGIN CERTIFICATE-----";
        public static readonly string certFooter = "-----END CERTIFICATE-----";

        string content = null;

        public PublicKeyFromCertPem(string content)
        {
            this.content = content;
        }

        public byte[] modulus()
        {
            byte[] modulus = null;
            int start = content.IndexOf(certHeader);
            int end = content.IndexOf(certFooter);

            // If either marker is missing, or the footer comes before the header, parsing is
            // skipped and null is returned.
            if ((start != -1) && (end != -1) && (start < end))
            {
                // Decoding sits outside the try, so a malformed Base64 body throws FormatException
                // from modulus instead of returning null. Trim only strips the ends, and
                // Convert.FromBase64String skips whitespace inside the body.
                byte[] bytes = Convert.FromBase64String(content.Substring(start + certHeader.Length,
                                                                            end - start - certHeader.Length).Trim());
                try
                {
                    X509Certificate2 cert = new X509Certificate2(bytes);

                    PublicKey key = cert.PublicKey;

                    RSACryptoServiceProvider rsaPubKey = key.Key as RSACryptoServiceProvider;

                    if (rsaPubKey != null)
                    {
                        return rsaPubKey.ExportParameters(false).Modulus;
                    }
                }
                catch (Exception)
                {

                }
            }
            return modulus;
        }

    }
}
