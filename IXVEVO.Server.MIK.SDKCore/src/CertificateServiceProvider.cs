/*
 * Signs byte buffers with the RSA private key of a certificate supplied as raw bytes plus a
 * password, loading the key into its own provider on the first SignDataBuffer call and reusing it
 * afterwards.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


namespace IXVEVO.Server.MIK.SDKCore
{
    class CertificateServiceProvider
    {
        private byte[] Pkey;
        private string Password;
        private RSACryptoServiceProvider CryptoServiceProvider = new RSACryptoServiceProvider();
        private bool isInit = false;
        public CertificateServiceProvider(byte[] Key, string password)
        {
            Pkey = Key;
            Password = password;
        }
        private void InitCertServiceProvider()
        {
            if (!isInit)
            {
                X509Certificate2 cert = new X509Certificate2(Pkey, Password, X509KeyStorageFlags.Exportable);
                RSACryptoServiceProvider sourceCSP = (RSACryptoServiceProvider)cert.PrivateKey;
                // ExportParameters(true) includes the private key parts, so the copy can sign on
                // its own.
                CryptoServiceProvider.ImportParameters(sourceCSP.ExportParameters(true));
                isInit = true;
            }
        }

        public byte[] SignDataBuffer(byte[] dataBuff)
        {
            InitCertServiceProvider();
            // Produces a PKCS#1 v1.5 signature over the SHA-256 hash of the buffer.
            return CryptoServiceProvider.SignData(dataBuff,"SHA256");
        }
    }
}
