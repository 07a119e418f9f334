using System;
using System.Collections.Generic;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.AdminConsole;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using System.Linq;
using IXVEVO.Server.MIK.Logger;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// Class MIKCore provides all functions to be use in the utility
    /// </summary>
    public partial class MIKCore
    {
        #region Manage IA Policy

        /// <summary>
        ///  Returns the current IA Policy Version stored in the SMS provider for the site being managed.
        /// </summary>
        /// <param name="policyVersion">Holds the current Policy Version</param>
        /// <returns>Returns status for the operation.</returns>
        public MIKResult RetrieveIAPolicyVersion(out string policyVersion)
        {
            try
            {
                MIKSiteControlFile siteControlFile = new MIKSiteControlFile(mikSCCM);
                return siteControlFile.RetrievePropertyFromSCCM("IAPolicyVersion", out policyVersion);
            }
            catch (Exception ex)
            {
                // The out parameter must be assigned on every path, so "0" is reported when the
                // provider read fails.
                policyVersion = "0";
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED_TO_RETRIEVE_PROPERTY;
            }
        }

        /// <summary>
        /// Returns the current IA Policy Version stored in the SMS provider for the site being managed + 1.
        /// It is used for storing an IA Policy when updating services if there is already one stored.
        /// </summary>
        /// <param name="policyVersion">Holds the current Policy Version</param>
        /// <returns>Returns status for the operation.</returns>
        public MIKResult RetrieveNextIAPolicyVersion(out string policyVersion)
        {
            MIKResult result = MIKResult.SUCCESS;
            // Assigned before the try so the out parameter has a value even if the site control
            // file constructor throws.
            policyVersion = "0";
            try
            {
                MIKSiteControlFile siteControlFile = new MIKSiteControlFile(mikSCCM);
                result = siteControlFile.RetrievePropertyFromSCCM("IAPolicyVersion", out policyVersion);
                // Starts from 0, so a missing or non-numeric stored version gives "1" after the
                // increment below. For example, a stored "7" gives "8" and a stored "abc" gives
                // "1".
                int version = 0;
                try
                {
                    version = Convert.ToInt32(policyVersion);
                }
                catch (Exception)
                {
                    // An unparsable stored value is treated as no version, not as a failure. The
                    // retrieval status from above is still returned unchanged.
                    version = 0;
                }
                // Convert.ToInt32 also throws on overflow, so an out-of-range value falls into the
                // catch above and restarts the count at 1.
                version++;
                policyVersion = version.ToString();
                return result;
            }
            catch (Exception ex)
            {
                // On failure the caller still gets "1", the first version number, along with the
                // failure status.
                policyVersion = "1";
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED_TO_RETRIEVE_PROPERTY;
            }
        }
        #endregion

        #region Manage P21 Keys

        /// <summary>
        /// Store P21 Certificate. The certificate can be the signing certificate or the key enforcement certificate.
        /// </summary>
        /// <param name="p21Certificate">P21Certificate structure</param>
        /// <param name="filePath">The certificate extracted from a file.</param>
        /// <param name="password">The password that is associated to reading the certificate file</param>
        /// <returns>Returns status for the operation.</returns>
        public MIKResult StoreP21Certificate(
            P21Certificate p21Certificate,
            string filePath,
            System.Security.SecureString password)
        {
            // Each enum value maps to the property key under which that certificate is stored on
            // the site.
            string selectedCertificate = "";
            switch (p21Certificate)
            {
                case P21Certificate.SIGN:
                    selectedCertificate = P21Data.sP21CertificateSKKey;
                    break;
                case P21Certificate.KEY_ENFORCEMENT:
                    selectedCertificate = P21Data.sP21CertificateKEKey;
                    break;
            }
            // An enum value not handled by the switch leaves the selection empty, and the request
            // is rejected before anything is written.
            if (selectedCertificate.Equals(""))
            {
                log.Error("Invalid request to store certificate");
                return MIKResult.FAILED_TO_STORE_CERTIFICATE;
            }
            try
            {

                P21Utils p21Utils = new P21Utils(mikSCCM);
                // A failure status from the store call is passed straight back to the caller.
                // Exceptions are mapped to FAILED_TO_STORE_CERTIFICATE.
                MIKResult result = p21Utils.StoreP21Certificate(
                    selectedCertificate,
                    filePath,
                    password);
                if (result != MIKResult.SUCCESS)
                {
                    return result;
                }
                else
                {
                    return MIKResult.SUCCESS;
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED_TO_STORE_CERTIFICATE;
            }
        }

        /// <summary>
        /// Check if there is a signing certificate.
        /// </summary>
        /// <returns>Returns status for the operation.</returns>
        public MIKResult CheckForP21SigningKey()
        {
            byte[] binaryData;
            try
            {
                MIKSiteControlFile siteControlFile = new MIKSiteControlFile(mikSCCM);
                // Only the returned status is used to report presence. The retrieved certificate
                // bytes are not kept.
                return siteControlFile.RetrievePfxCertificateFromSCCM(P21Data.sP21CertificateSKKey, out binaryData);

            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED_TO_RETRIEVE_CERTIFICATE;
            }
        }

        /// <summary>
        /// Check if there are both signing and key enforcement certificates.
        /// </summary>
        /// <returns>Returns status for the operation.</returns>
        public MIKResult CheckForP21Keys()
        {
            byte[] binaryData;
            try
            {
                MIKSiteControlFile siteControlFile = new MIKSiteControlFile(mikSCCM);
                MIKResult mikResult = siteControlFile.RetrievePfxCertificateFromSCCM(P21Data.sP21CertificateSKKey, out binaryData);
                // Only a result equal to MIKResult.FAILED stops the check early. Any other result
                // from the first lookup goes on to the second one.
                if (MIKResult.FAILED == mikResult)
                    return mikResult;
                // The same out buffer is reused. Only the status of each lookup is used, and the
                // certificate bytes are discarded.
                mikResult = siteControlFile.RetrievePfxCertificateFromSCCM(P21Data.sP21CertificateKEKey, out binaryData);
                if (MIKResult.FAILED == mikResult)
                    return mikResult;
               
                return MIKResult.SUCCESS;

            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED_TO_RETRIEVE_CERTIFICATE;
            }
        }

        /// <summary>
        /// Check if there is a key enforcement certificate.
        /// </summary>
        /// <returns>Returns status for the operation.</returns>
        public MIKResult CheckForP21KEKKey()
        {
            byte[] binaryData;
            try
            {
                MIKSiteControlFile siteControlFile = new MIKSiteControlFile(mikSCCM);
                // Presence is reported through the status. The certificate bytes are read and then
                // dropped.
                return siteControlFile.RetrievePfxCertificateFromSCCM(P21Data.sP21CertificateKEKey, out binaryData);
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return MIKResult.FAILED_TO_RETRIEVE_CERTIFICATE;
            }
        }

        #endregion

        #region Miscellaneous

        /// <summary>
        /// Gets the configuration baseline items
        /// </summary>
        /// <returns>Returns a list of baselines</returns>
        public List<BaselineConfigurationItem> GetAllConfigurationBaselines()
        {
            // Stays null unless the MIKCI call assigns it, so callers must handle a null result on
            // both the failure and the exception paths.
            List<BaselineConfigurationItem> baselines = null;

            try
            {
                MIKCI mikCI = new MIKCI(mikSCCM);
                if (mikCI == null)
                {
                    log.Error("Unable to create instance of MIKCI");
                    return baselines;
                }
                mikCI.GetAllConfigurationBaselines(out baselines);

                return baselines;
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return baselines;
            }
        }

        /// <summary>
        /// Returns the site's baselines filtered by feature type. The list is filtered in place, so
        /// it is the same list the MIKCI call filled. The result is null if that call left it null
        /// or if an exception was thrown.
        /// </summary>
        public List<BaselineConfigurationItem> GetSpecificConfigurationBaselines(
            FeatureType featureType,
            bool enableNotCondition = false)
        {
            List<BaselineConfigurationItem> baselines = null;

            try
            {
                MIKCI mikCI = new MIKCI(mikSCCM);
                if (mikCI == null)
                {
                    log.Error("Unable to create instance of MIKCI");
                    return baselines;
                }
                mikCI.GetAllConfigurationBaselines(out baselines);

                if (baselines != null)
                {
                    // The walk runs from the last index down to zero so that RemoveAt does not
                    // shift the baselines still to be visited. Walking forward would skip the
                    // element that moves into a removed slot.
                    for (int i = baselines.Count - 1; i > -1; i--)
                    {
                        // A null here means no matching item was found, or the lookup threw and
                        // its wrapper logged the error and returned null. Either way, the baseline
                        // counts as lacking the feature.
                        ConfigurationItemInfo configurationItem = GetSpecificConfigurationItemFromBaseline(featureType, baselines[i]);
                        // By default only baselines that contain a configuration item of the
                        // requested feature type are kept. With enableNotCondition set, the filter
                        // is reversed and only baselines without such an item are kept.
                        if (enableNotCondition == false)
                        {
                            if (configurationItem == null)
                            {
                                baselines.RemoveAt(i);
                                continue;
                            }
                        }
                        else
                        {
                            if (configurationItem != null)
                            {
                                baselines.RemoveAt(i);
                                continue;
                            }
                        }
                    }
                }

                return baselines;
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return baselines;
            }
        }

        /// <summary>
        /// Get configuration baseline name, description and version from a configuration baseline object
        /// </summary>
        /// <param name="configurationBaseline"></param>
        /// <returns>Returns ConfigurationBaselineInfo structure</returns>
        public ConfigurationBaselineInfo GetAllConfigurationItemsFromBaseline(
            BaselineConfigurationItem configurationBaseline)
        {
            // Get configuration baselines info
            try
            {
                // Errors from the internal call, including runtime binding failures on the dynamic
                // argument, are logged here and turned into a null result.
                return GetAllConfigurationItemsFromBaselineInternalCall(configurationBaseline);
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return null;
            }
        }

        /// <summary>
        /// Get configuration baseline name, description and version from a configuration baseline object
        /// </summary>
        /// <param name="configurationBaselineProperties"></param>
        /// <returns>Returns ConfigurationBaselineInfo structure</returns>
        public ConfigurationBaselineInfo GetAllConfigurationItemsFromBaseline(
            ConfigurationBaselineProperties configurationBaselineProperties)
        {
            // Get configuration baselines info
            try
            {
                return GetAllConfigurationItemsFromBaselineInternalCall(configurationBaselineProperties);
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return null;
            }
        }

        /// <summary>
        /// Get configuration baseline name, description and version from a configuration baseline object
        /// </summary>
        /// <param name="configurationBaseline"></param>
        /// <returns></returns>
        private ConfigurationBaselineInfo GetAllConfigurationItemsFromBaselineInternalCall(
            dynamic configurationBaseline)
        {
            // Check the type of the object passed as parameter
            if (configurationBaseline.GetType().Name.Equals("BaselineConfigurationItem"))
            {
                string name = configurationBaseline.Name;
                log.Info(String.Format("Configuration Baseline Name = {0}", configurationBaseline.Name));
            }
            else if (configurationBaseline.GetType().Name.Equals("ConfigurationBaselineProperties"))
            {
                string name = configurationBaseline.Name;
                log.Info(String.Format("Configuration Baseline Name = {0}", configurationBaseline.Name));
                // Retrieve config baseline information
                configurationBaseline = GetConfigurationBaseline(configurationBaseline);
                if (configurationBaseline == null)
                {
                    log.Error("Unable to retrieve configuration baseline");
                    return null;
                }
            }
            else
            {
                log.Error("Invalid Configuration Baseline passed as a parameter");
                return null;
            }

            ConfigurationBaselineInfo configurationBaselineInfo = null;
            // Get configuration items
            MIKCI mikCI = new MIKCI(mikSCCM);
            if (mikCI == null)
            {
                log.Error("Unable to create instance of MIKCI");
                return null;
            }
            // The result stays null if the MIKCI call does not assign it. Exceptions are not
            // caught here and reach the public wrappers, which log them and return null.
            mikCI.GetAllConfigurationItemsFromBaseline(configurationBaseline, out configurationBaselineInfo);
            return configurationBaselineInfo;
        }

        /// <summary>
        /// Get details or a specific configuration item from a configuration baseline object
        /// </summary>
        /// <param name="featureType"></param>
        /// <param name="configurationBaseline"></param>
        /// <returns></returns>
        public ConfigurationItemInfo GetSpecificConfigurationItemFromBaseline(
            FeatureType featureType,
            BaselineConfigurationItem configurationBaseline)
        {
            try
            {
                // Any exception is logged and reported as null. The baseline filter relies on
                // this, treating null as the baseline not containing the feature.
                return GetSpecificConfigurationItemFromBaselineInternalCall(featureType, configurationBaseline);
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return null;
            }
        }

        /// <summary>
        /// Get details or a specific configuration item from a configuration baseline object
        /// </summary>
        /// <param name="featureType"></param>
        /// <param name="configurationBaselineProperties"></param>
        /// <returns></returns>
        public ConfigurationItemInfo GetSpecificConfigurationItemFromBaseline(
            FeatureType featureType,
            ConfigurationBaselineProperties configurationBaselineProperties)
        {
            try
            {
                return GetSpecificConfigurationItemFromBaselineInternalCall(featureType, configurationBaselineProperties);
            }
            catch (Exception ex)
            {
                log.Error("Exception occurred", ex);
                return null;
            }
        }
        #endregion
    }
}
