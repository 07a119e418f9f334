using IXVEVO.Server.MIK.Logger;
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.Server.MIK.Recipe.Management
{
    /// <summary>
    /// Keeps the recipe service's signing certificate and checks package signatures with it.
    /// </summary>
    public class CertManager
    {
        private static ILogger log = LogService.GetInstance();
        private readonly string certPath = Path.Combine(DatabaseManager.Folder, "recipe.cer");

        /// <summary>
        /// Downloads the signing certificate and keeps it if it is a certificate.
        /// </summary>
        public void DownloadCert(string url)
        {
            using (WebClient webClient = new WebClient())
            {
                byte[] raw = webClient.DownloadData(url);
                // Loading it first keeps anything that is not a certificate out of the store.
                new X509Certificate2(raw).Dispose();
                File.WriteAllBytes(certPath, raw);
                log.Info("Recipe certificate stored from " + url);
            }
        }

        /// <summary>
        /// SHA-256 of the stored certificate, in hex.
        /// </summary>
        public string GetChecksum()
        {
            using (SHA256 sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(certPath))).Replace("-", "");
            }
        }

        /// <summary>
        /// True if signature is the RSA SHA-256 signature of data by the stored certificate's key.
        /// </summary>
        public bool Verify(byte[] data, byte[] signature)
        {
            try
            {
                using (X509Certificate2 cert = new X509Certificate2(certPath))
                using (RSA rsa = cert.GetRSAPublicKey())
                {
                    return rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception e)
            {
                log.Error("Could not verify recipe package: " + e.ToString());
                return false;
            }
        }
    }
}
