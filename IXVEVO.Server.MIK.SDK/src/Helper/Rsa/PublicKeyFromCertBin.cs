/*
 * Reads the RSA public key modulus from certificate bytes held in memory, returning null on any
 * failure.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace IXVEVO.Server.MIK.SDK.Helper.Rsa
{
    class PublicKeyFromCertBin : IRsaKey
    {
        byte[] content = null;

        public PublicKeyFromCertBin(byte[] content)
        {
            this.content = content;
        }

        public byte[] modulus()
        {
            byte[] modulus = null;

            try
            {
                X509Certificate2 cert = new X509Certificate2(content);

                PublicKey key = cert.PublicKey;

                // The cast yields null when the certificate key is not an
                // RSACryptoServiceProvider. Any exception while loading the certificate is
                // swallowed, so both cases reach the null return.
                RSACryptoServiceProvider rsaPubKey = key.Key as RSACryptoServiceProvider;

                if (rsaPubKey != null)
                {
                    return rsaPubKey.ExportParameters(false).Modulus;
                }
            }
            catch (Exception)
            {

            }

            return modulus;
        }

    }
}
