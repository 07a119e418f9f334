using System;
using System.Collections.Generic;

using IXVEVO.Server.MIK.UI.Templates.Interfaces;


namespace IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity
{
    
    ///<summary>
    ///This is the rules for the MIK Client Security Wizard for the MultiMode.xml
    ///</summary>
    public partial class ClientSecurityUI3 : TabbedPluginUIBase2, ITabPageNavigationNotifier, ISummaryViewEditHandler
    {
        #region Utility Functions
        private static bool TestCSDictForEquality(Dictionary<string, object> dict1, Dictionary<string, object> dict2)
        {
            // Unequal counts fail even when the only extra key is "IA".
            if (dict1.Count != dict2.Count)
                return false;
            foreach (var entry in dict1)
            {
                object val2 = null;
                dict2.TryGetValue(entry.Key, out val2);
                // A key missing from dict2, or mapped to null there, counts as a mismatch; a null
                // value in dict1 also mismatches since val2 must be non-null. Only the "IA" key
                // may differ.
                if (val2 == null || !val2.Equals(entry.Value))
                {
                    // the Log On item ("IA") is ignored in the comparison
                    if (entry.Key != "IA")
                        return false;
                }
            }
            return true;
        }
        private string TranslateEnableDisable(string text)
        {
            // Only the exact string "1" is enabled; null, "0" or anything else gives DISABLED.
            return text == "1" ? ENABLED : DISABLED;
        }
	#endregion
    }
}
