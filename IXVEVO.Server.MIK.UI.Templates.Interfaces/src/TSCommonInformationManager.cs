/*
 * Keeps per-feature settings dictionaries for a plugin and moves them to and from a Task Sequence
 * through MIKCore, alongside a small XML wrapper used to load and write manifest objects.
 * Construction seeds both a default map and a working map from the same feature dictionaries, and
 * the UI then edits the working map through the indexer or SetDictionary, which raises
 * FeatureDictionaryChanged. LoadPlugin creates or picks a Task Sequence and, for an existing one,
 * fills the working map through RetrievePolicy. The SavePolicy delegate writes the maps back and
 * records saved names with their package IDs in tsPackages, which DeployPlugin later passes to the
 * deploy helper.
 */
using IXVEVO.Server.MIK.Logger;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.ConfigurationManagement.ManagementProvider;
using System.Xml.Linq;
using System.Linq;
using IXVEVO.Server.MIK.SDKCore;

namespace IXVEVO.Server.MIK.UI.Templates.Interfaces
{
    /// <summary>
    /// Provides basic implementation for saving and retrieval of plugin information of 
    /// a Task Sequence.
    /// 
    /// Plugin developers can implement their own plugin information manager class by 
    /// inheriting this class or the IPluginInformationManager interface.
    /// </summary>
    public class TSCommonInformationManager : IPluginInformationManager
    {
        /// <summary>
        /// Maps a Task Sequence name to its package ID; filled by successful saves and read by
        /// DeployPlugin.
        /// </summary>
        protected Dictionary<string, string> tsPackages;
        
        /// <summary>
        /// Set by LoadPlugin and exposed through PolicyName; stays null until LoadPlugin runs.
        /// </summary>
        private string TSName;
        private ConnectionManagerBase connection;
        /// <summary>
        /// Assigned by LoadPlugin, SavePolicyHandler or RetrievePolicy, so DeployPlugin needs one
        /// of them to have run first.
        /// </summary>
        private MIKCore mikCore;

        /// <summary>
        /// Working settings per feature; entries are replaced by SetDictionary and by
        /// RetrievePolicy.
        /// </summary>
        protected Dictionary<FeatureType, Dictionary<string, object>> pluginDictionaryMap =
            new Dictionary<FeatureType, Dictionary<string, object>>();
        /// <summary>
        /// Defaults per feature as given to the constructor, returned by GetDefaultDictionary.
        /// </summary>
        protected Dictionary<FeatureType, Dictionary<string, object>> defaultDictionaryMap =
            new Dictionary<FeatureType, Dictionary<string, object>>();
        protected List<FeatureType> supportedFeatures = new List<FeatureType>();
        /// <summary>
        /// Wraps the single feature and its defaults in a one-entry map so both constructors share
        /// Init.
        /// </summary>
        public TSCommonInformationManager(FeatureType featureType, Dictionary<string, object> defaultDictionary)
        {
            Dictionary<FeatureType, Dictionary<string, object>> dictionaryMap =
                new Dictionary<FeatureType, Dictionary<string, object>>();
            dictionaryMap.Add(featureType, defaultDictionary);
            tsPackages = new Dictionary<string, string>();
            Init(dictionaryMap);
        }
        public TSCommonInformationManager(Dictionary<FeatureType, Dictionary<string, object>> defaultDictionaryMap)
        {
            tsPackages = new Dictionary<string, string>();
            Init(defaultDictionaryMap);
        }

        /// <summary>
        /// The working map is a new outer dictionary, but its values are the same inner dictionary
        /// objects as the defaults, so changing a dictionary in place before replacing it through
        /// SetDictionary also changes the default.
        /// </summary>
        protected void Init(Dictionary<FeatureType, Dictionary<string, object>> defaultDictionaryMap)
        {
            this.defaultDictionaryMap = defaultDictionaryMap;
            pluginDictionaryMap = new Dictionary<FeatureType, Dictionary<string, object>>(defaultDictionaryMap);
            foreach (var feature in defaultDictionaryMap)
            {
                // Each key of the map becomes a supported feature, in the map's enumeration order.
                supportedFeatures.Add(feature.Key);
            }
        }

        /// <summary>
        /// Returns Plugin Dictionary map when an object is accessed using array indexing.
        /// </summary>
        /// <param name="index">The index of a featureType.</param>
        /// <returns>A dictionary object with key as passed index(featureType).</returns>
        public Dictionary<string, object> this[FeatureType index]
        {
            // Throws KeyNotFoundException for a feature that was not in the constructor's map.
            get => GetDictionary(index);

            // Goes through SetDictionary so setting by index also raises FeatureDictionaryChanged.
            set => SetDictionary(value, index);
        }

        /// <summary>
        /// Provides policy save delegate. It saves the configuration of all features into the Task Sequence.
        /// </summary>
        public PolicySaveHandler SavePolicy
        {
            // Each read builds a new delegate bound to this instance's SavePolicyHandler.
            get => new PolicySaveHandler(SavePolicyHandler);
        }
        /// <summary>
        /// Returns false if any feature failed to save; the loop still tries every feature and adds
        /// the policy name to failedPolicies once per failing feature.
        /// </summary>
        bool SavePolicyHandler(MIKCore mikCore, dynamic item, Dictionary<FeatureType, Dictionary<string, Object>> dictionaryMap, 
            out List<string> failedPolicies, bool editFlag)
        {
            failedPolicies = new List<string>();
            string policyName = null;
            string tsPackageId = null;

            // check tpye of object
            Type t = item.GetType();
            
            // A string item is used directly as the Task Sequence name and carries no package ID;
            // any other item is read as an IResultObject.
            if (t.Name.Equals("String"))
            {
                policyName = item;
            }
            else
            {
                // Also stored in the tsPackageObject property, so the last saved package remains
                // readable afterwards.
                tsPackageObject = item as IResultObject;
                policyName = tsPackageObject["Name"].StringValue;
                tsPackageId = tsPackageObject["PackageID"].StringValue;
            }

            
            this.mikCore = mikCore;
            bool retval = true;
            if (editFlag) // Modify policy
            {
                foreach (var eachFeature in dictionaryMap)
                {
                    LogService.GetInstance().Info("Updating {0} Feature  =", policyName);
                    foreach (var eachSetting in eachFeature.Value) // dictionary
                    {
                        LogService.GetInstance().Info(string.Format("\t{0} => {1}", eachSetting.Key, eachSetting.Value));
                    }
                    
                    // Each feature's settings are sent under the SDK's SecurityState feature type,
                    // keyed by the Task Sequence name.
                    var ret = mikCore.ModifyTS(IXVEVO.Server.MIK.SDKCore.FeatureType.SecurityState, policyName, eachFeature.Value);
                    if (IXVEVO.Server.MIK.SDKCore.MIKResult.NO_ERROR != ret)
                    {
                        retval = false;
                        failedPolicies.Add(policyName);
                    }
                    else
                    {
                        // The package ID is looked up after a successful modify; an existing entry
                        // for this name is kept rather than overwritten.
                        tsPackageId = mikCore.GetTSPackageID(policyName);
                        if (!tsPackages.ContainsKey(policyName))
                        {
                            tsPackages.Add(policyName, tsPackageId);
                        }
                    }
                }
            }
            else // create new policy
            {
                foreach (var eachFeature in dictionaryMap)
                {
                    LogService.GetInstance().Info("Saving {0} Feature  =", policyName);
                    foreach (var eachSetting in eachFeature.Value) // dictionary
                    {
                        LogService.GetInstance().Info(string.Format("\t{0} => {1}", eachSetting.Key, eachSetting.Value));
                    }
                  
                    // For a new Task Sequence the SDK returns the package ID through the out
                    // parameter.
                    var ret = mikCore.CreateTSPolicy(IXVEVO.Server.MIK.SDKCore.FeatureType.SecurityState, 
                        policyName, eachFeature.Value, out tsPackageId);
                    if (IXVEVO.Server.MIK.SDKCore.MIKResult.NO_ERROR != ret)
                    {
                        retval = false;
                        failedPolicies.Add(policyName);
                    }
                    else
                    {
                        // Unlike the modify path, this overwrites any earlier ID stored under the
                        // same name.
                        tsPackages[policyName] = tsPackageId;
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Returns supported feature types of a plugin.
        /// </summary>
        public List<FeatureType> SupportedFeatureList => supportedFeatures;
        /// <summary>
        /// Raised when the dictionary of a feature is changed.
        /// </summary>
        public event DictionaryChangedHndler FeatureDictionaryChanged;

        public bool Unmanage { get; set; }

        /// <summary>
        /// Returns Task Sequence Package Name of a plugin.
        /// </summary>
        public string PolicyName => TSName;

        /// <summary>
        /// Gets the default plugin dictionary of the specified feature type.
        /// </summary>
        /// <param name="featureType">Feature type for which the dictionary is required to be published</param>
        /// <returns>A Dictionary Object</returns>
        public Dictionary<string, object> GetDefaultDictionary(FeatureType featureType)
        {
            // Throws KeyNotFoundException for an unsupported feature.
            return defaultDictionaryMap[featureType];
        }

        /// <summary>
        /// Returns dictionary of a specified featureType, The dictionary will contain an user edited settings.
        /// </summary>
        /// <param name="featureType">The featureType for which PolicyDictionary is required.</param>
        /// <returns>A dictionary of specified featureType</returns>
        public Dictionary<string, object> GetDictionary(FeatureType featureType)
        {
            return pluginDictionaryMap[featureType];
        }

        /// <summary>
        /// Method triggered when plugin is loaded to create/ edit Task Sequence.
        /// </summary>
        /// <param name="policyPresent">True to select an existing Task Sequence, false to create a new one.</param>
        /// <returns>A string containing Task Sequence package name in case of success, Otherwise returns null.</returns>
        public string LoadPlugin(bool policyPresent)
        {

            // The connection is taken from the shared MIKCore instance, and both selection windows
            // need it.
            mikCore = MIKCore.GetInstance();
            connection = mikCore.mikSCCM2.GetConnectionObject();

            try
            {
                // Creating a new Task Sequence only records its name; the working map keeps its
                // defaults and tsPackages stays empty.
                if (!policyPresent)
                {
                    TSName = TaskSequenceHelper.CreateTaskSequenceWindow(connection, policyPresent);
                }
                else
                {
                    // Stored in tsPackageObject and then handed to RetrievePolicy, which reads its
                    // Name and PackageID.
                    tsPackageObject = TaskSequenceHelper.SelectTaskSequenceWindow(connection);
                    TSName = tsPackageObject["Name"].StringValue;
                    
                    List<string> failedPolicies;
                    bool retval = RetrievePolicy(mikCore, tsPackageObject, out failedPolicies);

                    // An error box is shown only when failures were reported and the result is
                    // false; the thrown exception is caught below, so the caller receives null.
                    if (failedPolicies.Count > 0 && !retval)
                    {
                        string msg = "Failed to retrieve the saved data of Task Sequence.";
                        MessageBox.Show(msg, TSName, MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                        throw new Exception(msg);
                    }
                }

                

                return TSName;
            }
            catch (Exception e)
            {
                // Any exception, from the windows or from retrieval, is logged and turned into a
                // null result, while TSName may already hold the selected name.
                LogService.GetInstance().Error(e.Message, "LoadPlugin");
                return null;
            }
        }

        /// <summary>
        /// Overridable so a derived manager can read settings its own way; tsPackage must be an
        /// IResultObject with Name and PackageID.
        /// </summary>
        public virtual bool RetrievePolicy(MIKCore mikCore, dynamic tsPackage,
            out List<string> failedPolicies)
        {
            failedPolicies = new List<string>();

            // Check if the input tsPackage object is an iresult object
            tsPackageObject = tsPackage as IResultObject;

            this.mikCore = mikCore;
            bool retval = true;
            string policyName = tsPackageObject["Name"].StringValue;
            var tsPackageId = tsPackageObject["PackageID"].StringValue;

            //Retrieving policy
            foreach (var feature in SupportedFeatureList)
            {
                Dictionary<string, object> dictionaryPointer;
                // Called once per supported feature, each time with SecurityState and the Task
                // Sequence name, so every feature receives the settings returned by its own call.
                var ret = mikCore.RetrievePluginSettings(IXVEVO.Server.MIK.SDKCore.FeatureType.SecurityState, policyName, out dictionaryPointer);
                if (IXVEVO.Server.MIK.SDKCore.MIKResult.NO_ERROR != ret)
                {
                    failedPolicies.Add(policyName);
                    retval = false;
                }
                else
                {
                    LogService.GetInstance().Info("Retrived Plugin dictonary for Plugin {0} =", policyName);
                    foreach (var eachSetting in dictionaryPointer) // dictionary
                    {
                        LogService.GetInstance().Info(string.Format("\t{0} => {1}", eachSetting.Key, eachSetting.Value));
                    }

                    // The SDK dictionary may carry a FeatureType entry that is removed before it
                    // replaces the working settings.
                    if (dictionaryPointer.ContainsKey("FeatureType"))
                        dictionaryPointer.Remove("FeatureType");
                    // Assigning through the indexer raises FeatureDictionaryChanged for each
                    // feature that loaded.
                    this[feature] = dictionaryPointer;
                }
            }
            return retval;
        }

        
        /// <summary>
        /// Sets the plugin dictionary to a new dictionary User modified dictionary of a plugin.
        /// </summary>
        /// <param name="pluginDictionary">User modified settings in a dictionary.</param>
        /// <param name="featureType">The featureType whose dictionary is set.</param>
        public void SetDictionary(Dictionary<string, object> pluginDictionary, FeatureType featureType)
        {
            // Adds the feature if it is not yet in the working map; the default map is left as it
            // is.
            pluginDictionaryMap[featureType] = pluginDictionary;

            // Handlers receive the feature and the dictionary object just stored, not a copy.
            if (FeatureDictionaryChanged != null)
            {
                FeatureDictionaryChanged(featureType, pluginDictionary);
            }
        }

        public bool DeployPlugin()
        {
            // Gets every Task Sequence saved so far together with the core instance; the result is
            // true whatever the helper does.
            PluginHelper.TSDeployHandler(tsPackages, mikCore);

            return true;
        }

        /// <summary>
        /// Holds the last package object selected, saved or retrieved.
        /// </summary>
        public IResultObject tsPackageObject { get; set; }
    }

    /// <summary>
    /// Loading wraps parsed XML in a ManifestObject, and writing stores that object's string form.
    /// </summary>
    public static class XMLHelper
    {
        public static ManifestObject LoadObjectFromFile(string filepath)
        {
            // Reads the whole file into memory before parsing; malformed XML throws from
            // XElement.Parse.
            DynamicXml dynamicXml = DynamicXml.FromFile(new System.IO.FileInfo(filepath));
            return new ManifestObject(dynamicXml);
        }

        public static ManifestObject LoadObjectFromXML(string xml)
        {
            DynamicXml dynamicXml = DynamicXml.FromString(xml);
            return new ManifestObject(dynamicXml);
        }

        /// <summary>
        /// The file ends up holding only obj.ToString(), whether or not it existed before.
        /// </summary>
        public static void WriteXMLToFile(ManifestObject obj, string fileName)
        {
            if (System.IO.File.Exists(fileName))
            {
                System.IO.File.Delete(fileName);
            }
            System.IO.File.WriteAllText(fileName, obj.ToString());
        }
    }

    /// <summary>
    /// Wraps one XElement, which may be null, so lookups can be chained without null checks.
    /// </summary>
    public sealed class DynamicXml
    {
        /// <summary>
        /// Null when created by GetElement for a child that does not exist.
        /// </summary>
        private readonly XElement m_Element;

        public static DynamicXml FromFile(System.IO.FileInfo file)
        {
            string FileContents = System.IO.File.ReadAllText(file.FullName);
            return new DynamicXml(FileContents);
        }

        public static DynamicXml FromString(string contents)
        {
            return new DynamicXml(contents);
        }

        /// <summary>
        /// Parses text that must have a single root element.
        /// </summary>
        private DynamicXml(string contents)
        {
            m_Element = XElement.Parse(contents);
        }

        private DynamicXml(XElement element)
        {
            m_Element = element;
        }
        /// <summary>
        /// Searches only below the wrapped element, never the element itself.
        /// </summary>
        public DynamicXml GetElementFromAttribute(string attributeName, string attributeValue)
        {
            return GetElementFromAttribute(m_Element.Elements(), attributeName, attributeValue);
        }

        /// <summary>
        /// Depth-first and in document order, returning the first element whose attribute value
        /// matches without regard to case. For &lt;a&gt;&lt;b id="X"&gt;&lt;c
        /// id="x"/&gt;&lt;/b&gt;&lt;/a&gt; searching id "x" returns b, because a parent is checked
        /// before its children.
        /// </summary>
        static DynamicXml GetElementFromAttribute(IEnumerable<XElement> elements, string attributeName, string attributeValue)
        {
            foreach (var element in elements)
            {
                var attribute = element.Attribute(attributeName);
                if (attribute != null && attribute.Value.Equals(attributeValue, StringComparison.InvariantCultureIgnoreCase))
                {
                    return new DynamicXml(element);
                }

                // Descends into the children before going on to the next sibling.
                var item = GetElementFromAttribute(element.Elements(), attributeName, attributeValue);
                if (item != null)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Like GetElementFromAttribute, but an element matches only if both attribute pairs match,
        /// each compared without regard to case.
        /// </summary>
        public DynamicXml GetOptionElement(string groupName, string groupValue, string descName, string descValue)
        {
            return GetOptionElement(m_Element.Elements(), groupName, groupValue, descName, descValue);
        }

        static DynamicXml GetOptionElement(IEnumerable<XElement> elements, string groupName, string groupValue, string descName, string descValue)
        {
            foreach (var element in elements)
            {
                var attribute = element.Attribute(groupName);
                if (attribute != null && attribute.Value.Equals(groupValue, StringComparison.InvariantCultureIgnoreCase))
                {
                    var DescAttribute = element.Attribute(descName);
                    if (DescAttribute != null && DescAttribute.Value.Equals(descValue, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return new DynamicXml(element);
                    }
                }

                // Children are searched even when the element matched the group attribute but not
                // the description.
                var item = GetOptionElement(element.Elements(), groupName, groupValue, descName, descValue);
                if (item != null)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// A wrapper around a missing element prints as an empty string.
        /// </summary>
        public override string ToString()
        {
            return m_Element?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Never returns null: for a missing child the result wraps null, so further GetElement
        /// calls and the indexer yield empty results.
        /// </summary>
        public DynamicXml GetElement(string elementName)
        {
            var element = m_Element?.Element(elementName);
            return new DynamicXml(element);
        }




        /// <summary>
        /// Only direct children with that name; an empty list when none match, but null when the
        /// wrapped element is missing.
        /// </summary>
        public IList<DynamicXml> GetElements(string elementName)
        {
            var elements = m_Element?.Elements(elementName);
            return elements?.Select(xElement => new DynamicXml(xElement)).ToList();
        }

        /// <summary>
        /// A missing attribute or a missing element reads as an empty string.
        /// </summary>
        public string this[string attr]
        {
            get => m_Element?.Attribute(attr)?.Value ?? string.Empty;
            // Setting a null value removes the attribute, and setting on a wrapper around a
            // missing element does nothing.
            set => m_Element?.SetAttributeValue(attr, value);
        }
    }
}
