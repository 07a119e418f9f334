/*
 * Declares two plain data holders whose constructors copy each argument into a public field
 * without checks, so nulls are kept as given and every field stays writable afterwards.
 */
using System.Management;
using IXVEVO.Server.MIK.Logger;
using com.hp.dfm.biosalias;
using IXVEVO.Server.MIK.Common;

namespace IXVEVO.Server.MIK.SDK
{
    public class ProviderInfo
    {
        public string sProviderNamespace;
        public string sProviderClassName;
        public string sProviderMethodName;

        public ProviderInfo(string sProviderNamespace, string sProviderClassName, string sProviderMethodName)
        {
            this.sProviderNamespace = sProviderNamespace;
            this.sProviderClassName = sProviderClassName;
            this.sProviderMethodName = sProviderMethodName;
        }
    }
    public class PluginComplianceData
    {
        public string propertyName;
        /// <summary>
        /// Typed as object so a value of any type, boxed if it is a value type, can be stored next
        /// to its property name.
        /// </summary>
        public object propertyValue;
        public string discoveryContent;
        public string remediationContent;
        public PluginComplianceData(string propertyName, object propertyValue, string discoveryContent, string remediationContent)
        {
            this.propertyName = propertyName;
            this.propertyValue = propertyValue;
            this.discoveryContent = discoveryContent;
            this.remediationContent = remediationContent;
        }
    }
}
