/*
 * Keeps raw certificate bytes and, when asked, parses them as an X.509 certificate to return the
 * RSA public key modulus. A parse failure is logged and yields null. A key that is not an
 * RSACryptoServiceProvider also yields null.
 */
using System;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDK;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.Server.MIK.SDKCore
{
    class PublicKeyFromCertBin : IRsaKey
    {
        private byte [] content = null;
        public PublicKeyFromCertBin(byte[] content)
        {
            this.content = content;
        }

        public byte[] modulus()
        {
            byte[] bmod = null;
            try
            {
                X509Certificate2 cert = new X509Certificate2(content);
                var enc = cert.GetPublicKey();
                
                System.Security.Cryptography.RSACryptoServiceProvider rcp = cert.PublicKey.Key as System.Security.Cryptography.RSACryptoServiceProvider;
                if (rcp != null)
                {
                    // Passing false exports only the public parameters, which include the modulus.
                    var p = rcp.ExportParameters(false);
                    return p.Modulus;
                }
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error(ex.Message);
            }
            return bmod;
        }
    }
}
