using System.Collections.Generic;
using IXVEVO.Server.MIK.SDKCore;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// A task-sequence plugin as MIKCore drives it: build the settings, save or modify the task
    /// sequence, read its settings back and deploy it.
    /// </summary>
    public interface IPluginBase
    {
        string PluginID { get; set; }

        Dictionary<string, dynamic> sPluginPropertiesDictionary { get; set; }

        MIKResult CreatePluginSettings(Dictionary<string, object> pluginDictionary, string policyVersion = "", string policyGUID = "");

        MIKResult SavePluginSettings();

        MIKResult ModifyPluginSettings();

        MIKResult RetrievePluginSettings(FeatureType featureType, object pluginName, out Dictionary<string, object> pluginDictionary);

        MIKResult DeployPlugin(object pluginName, string collectionName, string distributionPoint = "");
    }
}
