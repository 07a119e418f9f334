/*
 * Keeps a P21 signing certificate and a command counter through MIKSiteControlFile and the shared
 * MIKSCCM object. The certificate is stored from a PFX file and later read back, either to extract
 * its RSA public modulus or to sign data with its private key. Both outputs are byte-reversed, so
 * the big-endian values from .NET come out least significant byte first. The counter lives under
 * P21Data.sP21CommandCounterKey and can be set, read, or incremented with the new value returned.
 * Each method builds a fresh MIKSiteControlFile, and most log exceptions and turn them into
 * MIKResult codes.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Microsoft.Win32;
using IXVEVO.Server.MIK.Logger;
using System.Security;
using MfaPolicySignerLib;

namespace IXVEVO.Server.MIK.SDKCore
{
    public class P21Utils
    {
        protected static ILogger log = null;
        private MIKSCCM m_MIKSCCM;
        public P21Utils(MIKSCCM mikSCCM) 
        { 
            log = (IXVEVO.Server.MIK.Logger.ILogger) IXVEVO.Server.MIK.Logger.LogService.GetInstance();
            m_MIKSCCM = mikSCCM;
        }

        public MIKResult StoreP21Certificate(string propertyKey, string filePath, SecureString password)
        {
            MIKSiteControlFile mikSiteControlFile = new MIKSiteControlFile(m_MIKSCCM);
            try
            {
                return mikSiteControlFile.StorePfxCertificateInSCCM(propertyKey, filePath, password);
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED_TO_STORE_CERTIFICATE;
            }
        }

        /// <summary>
        /// Returns SUCCESS whenever nothing throws, without checking the result of
        /// RetrievePfxCertificateFromSCCM, so a failed read reaches callers only as null
        /// storedCertificateBytes.
        /// </summary>
        public MIKResult RetrieveP21Certificate(string propertyKey, out byte[] storedCertificateBytes )
        {
            storedCertificateBytes = null;

            try
            {
                MIKSiteControlFile mikSiteControlFile = new MIKSiteControlFile(m_MIKSCCM);
                mikSiteControlFile.RetrievePfxCertificateFromSCCM(propertyKey, out storedCertificateBytes);

                return MIKResult.SUCCESS;
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED;
            }

        }
        public MIKResult GetPublicKeyModulus(string propertyKey, out byte[] modulus)
        {
            modulus = null;

            try
            {
                byte[] storedCertificateBytes;
                MIKResult mikResult = RetrieveP21Certificate(propertyKey,out storedCertificateBytes);
                if (MIKResult.SUCCESS != mikResult)
                {
                    return mikResult;
                }

                X509Certificate2 fileToParse = new X509Certificate2(storedCertificateBytes);
                byte[] publicBytes = fileToParse.GetPublicKey();
                // rsa is null when the key is not exposed as RSACryptoServiceProvider; modulus
                // then stays null.
                RSACryptoServiceProvider rsa = fileToParse.PublicKey.Key as RSACryptoServiceProvider;

                if (rsa != null)
                {
                    RSAParameters parameters = rsa.ExportParameters(false);
                    // ExportParameters(false) exports only the public parts. Modulus comes
                    // big-endian, so a 2048-bit key gives 256 bytes with the most significant byte
                    // first.
                    modulus = parameters.Modulus;
                }

            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED;
            }
            // The reversal puts the least significant byte first: {0xC1, 0x05, 0x7F} becomes
            // {0x7F, 0x05, 0xC1}.
            ReverseByteArray(ref modulus);
            return MIKResult.SUCCESS;
        }

        public MIKResult SignP21Data(string propertyKey, byte[] inputData, out byte[] signature)
        {
            signature = null;
            byte[] storedCertificateBytes;
            MIKResult mikResult = RetrieveP21Certificate(propertyKey, out storedCertificateBytes);
            if (MIKResult.SUCCESS != mikResult)
            {
                return mikResult;
            }
            // A missing certificate arrives here as null bytes with SUCCESS and is raised as
            // MIKCertificateFetchException instead of being returned as a code.
            if (storedCertificateBytes == null)
            {
                throw new MIKCertificateFetchException();
            }

            try
            {
                // The empty password matches the PKCS#12 export made when the certificate was
                // stored.
                X509Certificate2 fileToParse = new X509Certificate2(storedCertificateBytes, "", X509KeyStorageFlags.Exportable);
                // The private key is copied into a new provider through its XML form. The key must
                // be loaded as exportable, or ToXmlString(true) throws.
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(fileToParse.PrivateKey.ToXmlString(true));

                // SignData hashes inputData with SHA-256 and signs it with PKCS#1 v1.5 padding.
                // The signature is as long as the modulus, 256 bytes for a 2048-bit key, and is
                // byte-reversed like the modulus.
                signature = rsa.SignData(inputData, CryptoConfig.MapNameToOID("SHA256"));
                ReverseByteArray(ref signature);
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED;
            }
            return MIKResult.SUCCESS;
        }

        public MIKResult StoreP21CommandCounter(string p21CommandCounter)
        {
            try
            {
                MIKSiteControlFile mikSiteControlFile = new MIKSiteControlFile(m_MIKSCCM);
                return mikSiteControlFile.StorePropertyInSCCM(P21Data.sP21CommandCounterKey, p21CommandCounter);
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED_TO_STORE_PROPERTY;
            }
        }

        /// <summary>
        /// The increment and the read-back are separate calls, so the returned string is what the
        /// store holds after the write; if the increment fails the string stays "0".
        /// </summary>
        public MIKResult UpdateP21CommandCounter(out string p21CommandCounter) 
        {
            p21CommandCounter = "0";

            try
            {
                MIKSiteControlFile mikSiteControlFile = new MIKSiteControlFile(m_MIKSCCM);
                MIKResult mikResult = mikSiteControlFile.UpdatePropertyInSCCM(P21Data.sP21CommandCounterKey);
                if (MIKResult.SUCCESS == mikResult)
                {
                    return mikSiteControlFile.RetrievePropertyFromSCCM(P21Data.sP21CommandCounterKey, out p21CommandCounter);
                }
                return mikResult;
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED_TO_STORE_PROPERTY;
            }
        }

        /// <summary>
        /// On an exception the value is "0" with FAILED_TO_RETRIEVE_PROPERTY; otherwise the value
        /// and code come straight from RetrievePropertyFromSCCM.
        /// </summary>
        public MIKResult RetrieveP21CommandCounter(out string p21CommandCounter)
        {
            try
            {
                MIKSiteControlFile mikSiteControlFile = new MIKSiteControlFile(m_MIKSCCM);
                return mikSiteControlFile.RetrievePropertyFromSCCM(P21Data.sP21CommandCounterKey, out p21CommandCounter);
            }
            catch (Exception ex)
            {
                p21CommandCounter = "0";
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED_TO_RETRIEVE_PROPERTY;
            }
        }

        /// <summary>
        /// Reverses in place by swapping from both ends toward the middle. With an odd length the
        /// middle byte stays put, and an empty array is left unchanged.
        /// </summary>
        private void ReverseByteArray(ref byte[] data)
        {
            int i = 0;
            int j = data.Length - 1;
            while (i < j)
            {
                byte temp = data[i];
                data[i] = data[j];
                data[j] = temp;
                ++i;
                --j;
            }
        }
    }
}
