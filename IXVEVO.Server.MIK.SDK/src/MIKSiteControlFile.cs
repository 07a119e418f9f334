/*
 * Stores and reads certificates, string properties and an incrementing counter in the site control
 * file through the MIKSCCM instance passed to the constructor. Certificates are loaded from a PFX
 * file, exported again as PKCS#12 and kept as Base64 text, and reading them back decodes that text
 * to raw bytes. Each public method returns a MIKResult code rather than throwing.
 */
using System;
using System.Security;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.Server.MIK.Logger;

namespace IXVEVO.Server.MIK.SDK
{
    public class MIKSiteControlFile
    {
        /// <summary>
        /// Static and shared by all instances; each constructor assigns it again from LogService.
        /// </summary>
        private static ILogger log;
        private MIKSCCM m_MIKSCCM = null;

        public MIKSiteControlFile(MIKSCCM mikSCCM)
        {
            log = LogService.GetInstance();
            m_MIKSCCM = mikSCCM;
        }

        public MIKResult StorePfxCertificateInSCCM(String propertyKey, String pfxPath, SecureString password)
        {
            try
            {
                // Exportable is needed for the Export call below to include the private key;
                // MachineKeySet and PersistKeySet keep the key in the machine key store.
                X509Certificate2 cert = new X509Certificate2(
               pfxPath, password,
               X509KeyStorageFlags.MachineKeySet |
               X509KeyStorageFlags.Exportable |
               X509KeyStorageFlags.PersistKeySet);

                // The PFX, with its private key and an empty password, is Base64 encoded so it
                // can be stored as a string property.
                String pfxStr = System.Convert.ToBase64String(cert.Export(X509ContentType.Pkcs12, ""));

                MIKResult result = m_MIKSCCM.StorePropertyInSiteControlFile(propertyKey, pfxStr);
                // Any code other than SUCCESS from the store becomes FAILED_TO_STORE_CERTIFICATE,
                // so the caller never sees the underlying code.
                if (result != MIKResult.SUCCESS)
                {
                    return MIKResult.FAILED_TO_STORE_CERTIFICATE;
                }
                return MIKResult.SUCCESS;
            }
            catch (Exception e)
            {
                // Catches load and export failures, such as a missing file or a wrong password,
                // and turns them into a result code.
                log.Error("Exception occurred while retrieving the private key from pfx file", e);
                return MIKResult.FAILED_TO_STORE_CERTIFICATE;
            }
        }

        public MIKResult RetrievePfxCertificateFromSCCM(String key, out byte[] certBytes)
        {
            String certStr = "";
            certBytes = null;
            // The value comes back through the ref string, which starts empty.
            MIKResult result = m_MIKSCCM.RetrievePropertyInSiteControlFile(key, ref certStr);
            // Only FAILED stops here; any other non-success code still goes on to decoding and is
            // returned after it.
            if (result == MIKResult.FAILED)
                return result;

            try
            {
                // Text that is not valid Base64 throws, which leaves certBytes null and returns
                // FAILED.
                certBytes = Convert.FromBase64String(certStr);
            }
            catch (Exception e)
            {
                certBytes = null;
                log.Error("Exception occurred", e);
                return MIKResult.FAILED;
            }

             return result;
        }

        public MIKResult StorePropertyInSCCM(String propertyKey, String propertyValue)
        {
            MIKResult result = m_MIKSCCM.StorePropertyInSiteControlFile(propertyKey, propertyValue);

            if (result != MIKResult.SUCCESS)
            {
                return MIKResult.FAILED_TO_STORE_PROPERTY;
            }
            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Reads the stored value, treats it as an integer, adds one and writes it back. For
        /// example, "7" is stored as "8". An empty or non-numeric value counts as 0 and is stored
        /// as "1".
        /// </summary>
        public MIKResult UpdatePropertyInSCCM(String propertyKey)
        {
            String propertyValue;
            // The read's result code is not checked; only the value it returns is used.
            RetrievePropertyFromSCCM(propertyKey, out propertyValue);

            if (propertyValue.Equals(""))
                propertyValue = "0";

            int iPropertyValue = 0;
            try
            {
                iPropertyValue = Convert.ToInt32(propertyValue);
            }
            catch(Exception)
            {
                iPropertyValue = 0;
            }
            // The addition is unchecked, so int.MaxValue wraps to int.MinValue.
            iPropertyValue = iPropertyValue + 1;

            MIKResult result = m_MIKSCCM.StorePropertyInSiteControlFile(propertyKey, iPropertyValue.ToString());
            if (result != MIKResult.SUCCESS)
            {
                return MIKResult.FAILED_TO_STORE_PROPERTY;
            }
            return MIKResult.SUCCESS;
        }

        public MIKResult RetrievePropertyFromSCCM(String propertyKey, out String propertyValue)
        {
            propertyValue = "";
           return m_MIKSCCM.RetrievePropertyInSiteControlFile(propertyKey, ref propertyValue);
        }
    }
}
