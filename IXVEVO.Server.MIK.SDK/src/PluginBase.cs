/*
 * Defines an abstract base that plugins derive from to share a logger, an MIKSCCM handle, a
 * settings dictionary, a provider information dictionary and descriptive properties. Subclasses
 * supply the load, retrieve, create, save, modify and deploy operations, each reporting its
 * outcome through an MIKResult. The parameterless constructor creates the logger and both
 * dictionaries. The two-argument constructor runs it first, then stores the MIKSCCM handle and the
 * plugin name.
 */
using IXVEVO.Server.MIK.Logger;
using System.Collections.Generic;
using IXVEVO.Server.MIK.SDK;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.AdminConsole.AppModelEx;
using IXVEVO.Server.MIK.SDKCore;

namespace IXVEVO.Server.MIK.SDK
{
    public abstract class PluginBase : IPluginBase
    {
        protected ILogger log;
        protected MIKSCCM mikSCCM;
        private string pluginName;
        /// <summary>
        /// Backing store for sPluginPropertiesDictionary; its values are dynamic, so member access
        /// on them is bound at run time.
        /// </summary>
        private Dictionary<string, dynamic> pluginDictionary;
        /// <summary>
        /// Created empty by the constructor, so subclasses can add entries without a null check.
        /// </summary>
        protected Dictionary<string, string> providerInfoDictionary; 
        private SDKCore.FeatureType sFeatureType;
        private string description;
        private string pluginID;
        public abstract MIKResult RetrievePluginSettings(FeatureType featureType, object pluginName, out Dictionary<string, object> pluginDictionary);
        /// <summary>
        /// Callers that omit the policy version or GUID pass empty strings.
        /// </summary>
        public abstract MIKResult CreatePluginSettings(Dictionary<string, object> pluginDictionary, string policyVersion="", string policyGUID="");
        public abstract MIKResult SavePluginSettings();
        public abstract MIKResult DeployPlugin(object pluginName, string collectionName, string distributionPoint = "");
        public abstract MIKResult ModifyPluginSettings();
        public abstract MIKResult LoadPlugin(ConnectionManagerBase connection, FeatureType featureType, bool policyPresent);              
        

        public PluginBase()
        {
            log = LogService.GetInstance();
          // Assigns through the property into pluginDictionary; a Dictionary of object fits here
          // because dynamic and object are the same runtime type.
          sPluginPropertiesDictionary = new Dictionary<string, object>();
            providerInfoDictionary = new Dictionary<string, string>();
        }
        public PluginBase(MIKSCCM mikSCCM, string pluginName):this()
        {
            this.mikSCCM = mikSCCM;           
            this.pluginName = pluginName;
        }
        public string sPluginName
        {
            get
            {
                return pluginName;
            }
            set
            {
                pluginName = value;
            }
        }

        public Dictionary<string, dynamic> sPluginPropertiesDictionary
        {
            get
            {
                return pluginDictionary;
            }
            set
            {
                pluginDictionary = value;
            }
        }


        public SDKCore.FeatureType featureType
        {
            get
            {
                return sFeatureType;
            }
            set
            {
                sFeatureType = value;
            }
        }

        public string sPluginDescription
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        public string PluginID
        {
            get
            {
                return pluginID;
            }
            set
            {
                pluginID = value;
            }
        }
    }
}
