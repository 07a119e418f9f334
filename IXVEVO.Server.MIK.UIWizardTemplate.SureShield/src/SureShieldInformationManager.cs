using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace IXVEVO.Server.MIK.UIWizardTemplate.SureShield
{
    /// <summary>
    /// Keeps the Sure Sense policy in the baseline. The SDK stores each exclusion list as the
    /// Base64 of its XML form; a retrieved policy gets its lists back as List&lt;string&gt;, the
    /// form the page and the next save expect.
    /// </summary>
    public class SureShieldInformationManager : CommonInformationManager
    {
        private static readonly string[] exclusionLists =
        {
            "add_path_exclusion", "delete_static_path_exclusion", "add_process_exclusion", "delete_static_process_exclusion"
        };

        public SureShieldInformationManager(FeatureType featureType, Dictionary<string, object> defaultDictionary)
            : base(featureType, defaultDictionary)
        {
        }

        /// <summary>
        /// Every dictionary set, the retrieved one included, has its lists as lists before the
        /// page is filled from it (FeatureDictionaryChanged).
        /// </summary>
        public override void SetDictionary(Dictionary<string, object> pluginDictionary, FeatureType featureType)
        {
            foreach (string key in exclusionLists.Where(key => pluginDictionary != null && pluginDictionary.ContainsKey(key)))
            {
                pluginDictionary[key] = ToList(pluginDictionary[key]);
            }
            base.SetDictionary(pluginDictionary, featureType);
        }

        /// <summary>
        /// A stored list (Base64 of the serialized list) as a list; a value that is one already
        /// is kept, anything unreadable gives an empty list.
        /// </summary>
        private static List<string> ToList(object storedValue)
        {
            List<string> list = storedValue as List<string>;
            if (list != null)
            {
                return list;
            }
            try
            {
                string xml = Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(storedValue)));
                return (List<string>)new XmlSerializer(typeof(List<string>)).Deserialize(new StringReader(xml));
            }
            catch (Exception ex)
            {
                LogService.GetInstance().Error(String.Format("Unable to read the Sure Sense exclusion list. Error Details: {0}", ex.Message));
                return new List<string>();
            }
        }
    }
}
