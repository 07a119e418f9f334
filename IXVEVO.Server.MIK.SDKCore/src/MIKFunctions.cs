/*
 * Declares small supporting types for the SDK layer: an event-argument type, two MIKException
 * subclasses and two plain data holders. Each exception's parameterless constructor passes a fixed
 * static message to the base class. The other constructor takes the caller's message and an inner
 * MIKException. The data holders expose public fields that are set only through their
 * constructors.
 */
using System;
using System.Xml.Schema;
using System.Security.Cryptography;
using System.Management;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using IXVEVO.Server.MIK.Common;
using IXVEVO.Server.MIK.Logger;

namespace IXVEVO.Server.MIK.SDKCore
{
    #region Event classes
    /// <summary>
    /// Carries a text message and a count to event handlers. Both are auto-properties that the
    /// raiser sets.
    /// </summary>
    public class MsgEventArgs : EventArgs
    {
        public string message { get; set; }
        public int messageCount
        {
            get; set;
        }
    }
    #endregion

    #region Exception Classes
    /// <summary>
    /// Exceptions thrown when privelages are not sufficient
    /// to perform the required operations
    /// </summary>
    public class MIKInSufficientPrivilegesException : MIKException
    {
        /// <summary>
        /// Used only by the parameterless constructor below; the two-argument constructor ignores
        /// it.
        /// </summary>
        private static string msg = "The current security roles are not sufficient to perform the requested operation";
        public MIKInSufficientPrivilegesException() : base(msg) { }
        public MIKInSufficientPrivilegesException(string message, MIKException inner)
            : base(message, inner) { }
    }

    /// <summary>
    /// Like the privileges exception, it falls back to a fixed message when no arguments are given.
    /// </summary>
    public class MIKCertificateFetchException : MIKException
    {
        private static string msg = "Unable to retrieve certificate";
        public MIKCertificateFetchException() : base(msg) { }
        public MIKCertificateFetchException(string message, MIKException inner)
            : base(message, inner) { }
    }
    #endregion

    #region utility classes

    /// <summary>
    /// Groups the namespace, class name and method name that together identify a provider method.
    /// </summary>
    public class ProviderInfo
    {
        public string sProviderNamespace;
        public string sProviderClassName;
        public string sProviderMethodName;

        public ProviderInfo(string sProviderNamespace,
                    string sProviderClassName,
                    string sProviderMethodName)
        {
            this.sProviderNamespace = sProviderNamespace;
            this.sProviderClassName = sProviderClassName;
            this.sProviderMethodName = sProviderMethodName;
        }
    }

    /// <summary>
    /// Pairs a property name and an untyped value with the discovery and remediation content for
    /// that property.
    /// </summary>
    public class PluginComplianceData
    {
        public string propertyName;
        public object propertyValue;
        public string discoveryContent;
        public string remediationContent;
        public PluginComplianceData(String propertyName, object propertyValue, string discoveryContent, string remediationContent)
        {
            this.propertyName = propertyName;
            this.propertyValue = propertyValue;
            this.discoveryContent = discoveryContent;
            this.remediationContent = remediationContent;
        }
    }
    #endregion
}
