/*
 * Stores certificates, plain properties and a counter as string properties through the MIKSCCM
 * object given to the constructor, which does the actual reading and writing. A PFX file is stored
 * as the Base64 text of a PKCS#12 export and decoded back to bytes on retrieval. The counter
 * update reads the current value, adds one and writes it back as a separate step.
 */
using System;
using System.Security;
using System.Runtime;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.Server.MIK.SDKCore
{
    public class MIKSiteControlFile
    {
        /// <summary>
        /// Static, so every instance shares it and each constructor call sets it again.
        /// </summary>
        private static IXVEVO.Server.MIK.Logger.ILogger log = null;
        private MIKSCCM m_MIKSCCM;
        public MIKSiteControlFile(MIKSCCM mikSCCM)
        {
            log = IXVEVO.Server.MIK.Logger.LogService.GetInstance();
            m_MIKSCCM = mikSCCM;
        }

        /// <summary>
        /// Returns FAILED_TO_STORE_CERTIFICATE both when the write reports anything but SUCCESS and
        /// when loading or exporting the PFX throws, for example on a wrong password or a missing
        /// file.
        /// </summary>
        public MIKResult StorePfxCertificateInSCCM(string propertyKey, string pfxPath, SecureString password)
        {
            try
            {
                // MachineKeySet with PersistKeySet puts the private key in the machine key store,
                // and Exportable lets the export below carry it.
                X509Certificate2 importedCert = new X509Certificate2(pfxPath, password, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                // Pkcs12 with an empty password carries the private key itself (hence Exportable
                // above), which SignP21Data later needs when it reads PrivateKey; it loads on every
                // platform.
                byte[] certBytes = importedCert.Export(X509ContentType.Pkcs12, "");

                // Base64 turns the binary PKCS#12 blob into text that a string property can hold;
                // RetrievePfxCertificateFromSCCM decodes it again.
                string certBase64 = Convert.ToBase64String(certBytes);
                if (MIKResult.SUCCESS != m_MIKSCCM.StorePropertyInSiteControlFile(propertyKey, certBase64))
                { 
                    return MIKResult.FAILED_TO_STORE_CERTIFICATE;
                }
                return MIKResult.SUCCESS;
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred while retrieving the private key from pfx file", ex);
                return MIKResult.FAILED_TO_STORE_CERTIFICATE;
            }
        }

        public MIKResult RetrievePfxCertificateFromSCCM(string key, out byte[] certBytes)
        {
            string result = "";
            certBytes = null;
            MIKResult mikresult = m_MIKSCCM.RetrievePropertyInSiteControlFile(key, ref result);
            // Only FAILED stops here; any other result code goes on to decoding and is returned
            // unchanged if decoding works.
            if (mikresult == MIKResult.FAILED)
            {
                return mikresult;
            }
            else
            {
                try
                {
                    // Text that is not valid Base64 makes FromBase64String throw, which becomes
                    // FAILED with certBytes null.
                    certBytes = Convert.FromBase64String(result);
                }
                catch (Exception ex)
                {
                    certBytes = null;
                    log.Error("Exception occurred", ex);
                    return MIKResult.FAILED;
                }
                return mikresult;
            }
        }

        public MIKResult StorePropertyInSCCM(string propertyKey, string propertyValue)
        {
            if (MIKResult.SUCCESS != m_MIKSCCM.StorePropertyInSiteControlFile(propertyKey, propertyValue))
            {
                return MIKResult.FAILED_TO_STORE_PROPERTY;
            }
            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Adds one to a numeric property. An empty stored value counts as 0, and so does a value
        /// that does not parse as an Int32 (letters, or a number outside Int32 range). So "41"
        /// becomes "42", while "" or "abc" becomes "1".
        /// </summary>
        public MIKResult UpdatePropertyInSCCM(string propertyKey)
        {
            string oldValueInString;
            RetrievePropertyFromSCCM(propertyKey, out oldValueInString);

            if (oldValueInString.Equals(""))
            {
                oldValueInString = "0";
            }
            Int32 oldValueInInt32 = 0;
            try
            {
                oldValueInInt32 = Convert.ToInt32(oldValueInString);
            }
            catch (Exception)
            {
                oldValueInInt32 = 0;
            }
            oldValueInInt32 = oldValueInInt32 + 1;
        
            if (MIKResult.SUCCESS != m_MIKSCCM.StorePropertyInSiteControlFile(propertyKey, oldValueInInt32.ToString()))
            {
                return MIKResult.FAILED_TO_STORE_PROPERTY;
            }
            return MIKResult.SUCCESS;
        }

        public MIKResult RetrievePropertyFromSCCM(string propertyKey, out string propertyValue)
        {
            propertyValue = "";
            return m_MIKSCCM.RetrievePropertyInSiteControlFile(propertyKey, ref propertyValue);
        }
    }
}
