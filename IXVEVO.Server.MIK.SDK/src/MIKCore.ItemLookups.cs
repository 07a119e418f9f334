using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDK.Internal.Utils;
using Microsoft.ConfigurationManagement.AdminConsole.AppManFoundation;
using Microsoft.ConfigurationManagement.AdminConsole.Wql;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using System;
using System.Linq;

namespace IXVEVO.Server.MIK.SDK
{
    public partial class MIKCore
    {
        /// <summary>
        /// Given reference to configuration baseline, retreive all configuration items from specified baseline
        /// </summary>
        /// <param name="configurationBaseline">Reference to configuration baseline</param>
        /// <returns>Reference to configuration baseline information</returns>
        private ConfigurationBaselineInfo GetAllConfigurationItemsFromBaselineInternalCall(dynamic configurationBaseline)
        {
            // Determine what was passed
            if (configurationBaseline.GetType().Name.Equals("BaselineConfigurationItem"))
            {
                // This is what we want, however, log a message
                log.Info(string.Format("Configuration Baseline Name = {0}", configurationBaseline.Name));
            }
            else if (configurationBaseline.GetType().Name.Equals("ConfigurationBaselineProperties"))
            {
                // Retrieve the configuration baseline
                log.Info(string.Format("Configuration Baseline Name = {0}", configurationBaseline.Name)); // Display in case there is an issue retrieving it
                // Reassigning the dynamic parameter swaps the properties object for the full
                // baseline, so the MIKCI call below always receives a BaselineConfigurationItem.
                configurationBaseline = GetConfigurationBaseline(configurationBaseline);
                // A null result means the lookup failed; nothing is passed on to MIKCI in that
                // case.
                if (configurationBaseline == null)
                {
                    log.Error("Unable to retrieve configuration baseline");
                    return null;
                }
            }
            else
            {
                // The match is on the simple type name only, so any other type ends up here and
                // yields null instead of throwing.
                log.Error("Invalid Configuration Baseline passed as a parameter");
                return null;
            }

            // The configuration baseline is actually represented by a set of one or more configuration items.
            // The number of configuration items is dependent upon the features requested when this item was added to SCCM.

            ConfigurationBaselineInfo configurationBaselineInfo = null;

            // Always use the MIKCI class to get this information
            MIKCI miKci = new MIKCI(mikSCCM);
            if (miKci == null)
            {
                log.Error("Unable to create instance of MIKCI");
                return null;
            }

            // Invoke the call to do this work
            miKci.GetAllConfigurationItemsFromBaseline(configurationBaseline, out configurationBaselineInfo);
            // Whatever MIKCI leaves in the out parameter is returned as is, null included.
            return configurationBaselineInfo;
        }

        /// <summary>
        /// Given reference to a specific feature type and configuration baseline,
        /// retreive specified configuration item from specified configuration baseline
        /// Configuration Baseline can be passed as a BaselineConfigurationItem classes 
        /// (returned by GetConfigurationBaseline call) or as a ConfigurationBaselineProperties object
        /// </summary>
        /// <param name="featureType">feature type of configuration item</param>
        /// <param name="configurationBaseline">Configuration Baseline</param>
        /// <returns>Reference to configuration items</returns>
        public ConfigurationItemInfo GetSpecificConfigurationItemFromBaseline(FeatureType featureType, BaselineConfigurationItem configurationBaseline)
        {
            // Every exception, including runtime binder errors from the dynamic call, is logged
            // and turned into null, so callers must check for null rather than catch.
            try
            {
                return GetSpecificConfigurationItemFromBaselineInternalCall(featureType, configurationBaseline);
            }
            catch (Exception exc) { log.Error("Exception occurred", exc); return null; }
        }
        /// <summary>
        /// Same contract as the overload above: null on any failure, never an exception.
        /// </summary>
        public ConfigurationItemInfo GetSpecificConfigurationItemFromBaseline(FeatureType featureType, ConfigurationBaselineProperties configurationBaselineProperties)
        {
            try
            {
                // The typed argument is passed into a dynamic parameter, so the overload of
                // GetSpecificConfigurationItemFromBaseline on MIKCI is chosen at run time from the
                // actual object type.
                return GetSpecificConfigurationItemFromBaselineInternalCall(featureType, configurationBaselineProperties);
            }
            catch (Exception exc) { log.Error("Exception occurred", exc); return null; }
        }
        /// <summary>
        /// Takes dynamic so one body serves both public overloads, BaselineConfigurationItem and
        /// ConfigurationBaselineProperties alike.
        /// </summary>
        private ConfigurationItemInfo GetSpecificConfigurationItemFromBaselineInternalCall(FeatureType featureType, dynamic configurationBaseline)
        {
            // The configuration baseline is actually represented by a set of one or more configuration items.
            // The number of configuration items is dependent upon the features requested when this item was added to SCCM.

            ConfigurationItemInfo configurationItemInfo = null;

            // Use the factory to get an instance of the correct plugin, so we can invoke its routines
            MIKPlugin miKplugin = MIKPluginFactory.GetPlugin(mikSCCM, featureType, "");
            // The factory gives null when no plugin serves this feature type; the caller gets null
            // with a logged reason.
            if (miKplugin == null)
            {
                log.Error(string.Format("Unable to instantiate plugin class for feature type \"{0}\"", featureType.ToString()));
                return configurationItemInfo;
            }

            // Always use the MIKCI class to get this information
            MIKCI miKci = new MIKCI(mikSCCM);
            if (miKci == null)
            {
                log.Error("Unable to create instance of MIKCI");
                return null;
            }

            // Invoke the call to do this work
            miKci.GetSpecificConfigurationItemFromBaseline(miKplugin, configurationBaseline, out configurationItemInfo);
            // Null here means MIKCI found no item for this feature type in the baseline.
            return configurationItemInfo;
        }
    }
}
