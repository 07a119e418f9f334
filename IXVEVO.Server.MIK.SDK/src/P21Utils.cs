/*
 * Loads P21 certificates into the site control file, reads them back, and uses them to get a
 * public key modulus or sign data. It also keeps the P21 command counter there. Every operation
 * goes through a new MIKSiteControlFile built on the shared MIKSCCM. The modulus and the signature
 * are both reversed from the big-endian order .NET returns into little-endian order before they
 * are handed back.
 */
using Microsoft.ConfigurationManagement.ApplicationManagement;
using System;
using IXVEVO.Server.MIK.Logger;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.Server.MIK.SDK
{
    public class P21Utils
    {
        protected static ILogger log;
        private MIKSCCM m_MIKSCCM = null;

        public P21Utils(MIKSCCM mikSCCM)
        {
            log = LogService.GetInstance();
            m_MIKSCCM = mikSCCM;
        }

        public MIKResult StoreP21Certificate(string propertyKey, String filePath, SecureString password)
        {
            MIKSiteControlFile siteControlFile = new MIKSiteControlFile(m_MIKSCCM);
            try
            {
                return siteControlFile.StorePfxCertificateInSCCM(propertyKey, filePath, password);
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                return MIKResult.FAILED_TO_STORE_CERTIFICATE;
            }
        }

        public MIKResult RetrieveP21Certificate(String propertyKey, out byte[] storedCertificateBytes)
        {

            storedCertificateBytes = null;
            try
            {
                MIKSiteControlFile siteControlFile = new MIKSiteControlFile(m_MIKSCCM);
                // The inner result code is discarded, so SUCCESS only means nothing threw, and the
                // bytes may still be null.
                siteControlFile.RetrievePfxCertificateFromSCCM(propertyKey, out storedCertificateBytes);
                return MIKResult.SUCCESS;
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                return MIKResult.FAILED;
            }
        }

        public MIKResult GetPublicKeyModulus(String propertyKey, out byte[] modulus)
        {
            modulus = null;
            try
            {
                byte[] storedCertificateBytes;
                MIKResult result = RetrieveP21Certificate(propertyKey, out storedCertificateBytes);
                if (result != MIKResult.SUCCESS)
                {
                    return result;
                }
                X509Certificate2 P21Cert = new X509Certificate2(storedCertificateBytes);

                // The return value is discarded; the key is read through the PublicKey property
                // next.
                P21Cert.GetPublicKey();

                PublicKey P21KEPublicKey = P21Cert.PublicKey;

                // Only an RSACryptoServiceProvider key yields a modulus; any other key type leaves
                // modulus null.
                RSACryptoServiceProvider P21KEPublicKeyObj = P21KEPublicKey.Key as RSACryptoServiceProvider;

                if (P21KEPublicKeyObj != null)
                {
                    RSAParameters rsaParameters = P21KEPublicKeyObj.ExportParameters(false);

                    // For a 2048-bit key this is 256 bytes, the size of the modulusPublicKey field
                    // in P21Data.
                    modulus = rsaParameters.Modulus;
                }
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                return MIKResult.FAILED;
            }
            ReverseByteArray(ref modulus);
            return MIKResult.SUCCESS;
        }

        public MIKResult SignP21Data(String propertyKey, byte[] inputData, out byte[] signature)
        {
            signature = null;

            byte[] storedCertificateBytes;
            MIKResult result = RetrieveP21Certificate(propertyKey, out storedCertificateBytes);
            if (result != MIKResult.SUCCESS)
            {
                return result;
            }
            
            // This exception is raised outside the try block, so it reaches the caller instead of
            // becoming a result code.
            if (storedCertificateBytes == null)
            {
                throw new MIKCertificateFetchException();
            }

            try
            {
                X509Certificate2 P21Cert = new X509Certificate2(storedCertificateBytes);
                RSACryptoServiceProvider signThis = new RSACryptoServiceProvider();
                // Copies the private parameters as XML into a new provider. This works only if the
                // stored PFX included the private key, which StorePfxCertificateInSCCM exports.
                signThis.FromXmlString(P21Cert.PrivateKey.ToXmlString(true));
                // SignData with a hash OID hashes the input with SHA-256 and signs the hash using
                // PKCS#1 v1.5 padding.
                signature = signThis.SignData(inputData, CryptoConfig.MapNameToOID("SHA256"));
                ReverseByteArray(ref signature);
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                return MIKResult.FAILED;
            }

            return MIKResult.SUCCESS;
        }
#region Commadn Counter
        public MIKResult StoreP21CommandCounter(String p21CommandCounter)
        {
             try
            {
                MIKSiteControlFile siteControlFile = new MIKSiteControlFile(m_MIKSCCM);
                return siteControlFile.StorePropertyInSCCM(P21Data.sP21CommandCounterKey, p21CommandCounter);
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                return MIKResult.FAILED_TO_STORE_PROPERTY;
            }
        }

        /// <summary>
        /// Increments the stored counter and then reads it back, so a stored "4" returns "5". On an
        /// early failure the out value stays "0".
        /// </summary>
        public MIKResult UpdateP21CommandCounter(out String p21CommandCounter)
        {
            p21CommandCounter = "0";
             try
            {
                MIKSiteControlFile siteControlFile = new MIKSiteControlFile(m_MIKSCCM);
                MIKResult result = siteControlFile.UpdatePropertyInSCCM(P21Data.sP21CommandCounterKey);
                if (result != MIKResult.SUCCESS)
                {
                    return result;
                }
                return siteControlFile.RetrievePropertyFromSCCM(P21Data.sP21CommandCounterKey, out p21CommandCounter);
            }
            catch (Exception e)
            {
                log.Error("Exception occurred", e);
                return MIKResult.FAILED_TO_STORE_PROPERTY;
            }
        }

        public MIKResult RetrieveP21CommandCounter(out String p21CommandCounter)
        {
            try
            {
                MIKSiteControlFile siteControlFile = new MIKSiteControlFile(m_MIKSCCM);
                return siteControlFile.RetrievePropertyFromSCCM(P21Data.sP21CommandCounterKey, out p21CommandCounter);
            }
            catch (Exception e)
            {
                // The out value must be assigned before returning, so a failure reports "0".
                p21CommandCounter = "0";
                log.Error("Exception occurred", e);
                return MIKResult.FAILED_TO_RETRIEVE_PROPERTY;
            }
        }
#endregion
        /// <summary>
        /// Reverses in place by swapping from both ends toward the middle. For example, [1,2,3]
        /// becomes [3,2,1], the middle byte stays put, and an empty array is left unchanged.
        /// </summary>
        private void ReverseByteArray(ref byte[] data)
        {
             for (int i = 0, j = data.Length - 1; i < j; i++, j--)
            {
                byte temp = data[i];
                data[i] = data[j];
                data[j] = temp;
            }
        }

    }
}
