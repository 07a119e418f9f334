using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.ConfigurationManagement.ManagementProvider;
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.Common;
using Microsoft.Win32;

using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using System.Security.Cryptography;

namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// Utility class to retrieve the sccm connection which is being used by the smscustomdialog in the plugin console
    /// </summary>
    public class MIKSCCM
    {
        private string m_sSiteServerName;
        private string m_sSiteServerCode;
        protected ConnectionManagerBase m_ConnectionManager = null;
        protected WqlConnectionManager m_SCCMConnection = null;
        public bool m_bIsConnected = false;
        private static ILogger log = null;

        /// <summary>
        /// Ctor
        /// </summary>
        public MIKSCCM( ConnectionManagerBase connectionManager = null)
        {
            // Initialize the logger instance
            log = LogService.GetInstance();
            m_ConnectionManager = connectionManager;
        }

        /// <summary>
        /// The finalizer closes only connections this instance opened itself; see CloseConnection.
        /// </summary>
        ~MIKSCCM()
        {
            CloseConnection();
        }

        /// <summary>
        /// Retrieve the sccm connection object
        /// </summary>
        /// <returns>sccm connection object</returns>
        public ConnectionManagerBase GetConnectionObject()
        {
            return m_SCCMConnection;
        }

        /// <summary>
        /// Gets the SCCM site server name
        /// </summary>
        /// <returns>SCCM site server name</returns>
        public string GetSiteServerName()
        {
            return m_sSiteServerName;
        }

        /// <summary>
        /// Gets the SCCM site server code
        /// </summary>
        /// <returns>SCCM site server code</returns>
        public string GetSiteServerCode()
        {
            return m_sSiteServerCode;
        }

        /// <summary>
        /// Opens the SCCM connection
        /// </summary>
        /// <returns>ReturnType</returns>
        /// -SUCCESS, if successful
        /// -FAILED, if failed
        public ReturnType OpenConnection()
        {
            if (!m_bIsConnected)
            {
                // Try to retrieve the connection details from the Smscustomdialog instance before forming a new connection
                try
                {
                    log.Info(string.Format("Retrieving SCCM Connection Object from SmsCustomDialog ConnectionManager property"));
                    if (m_ConnectionManager != null)
                    {
                        // The cast throws InvalidCastException if the console hands over a manager
                        // that is not a WqlConnectionManager; the catch below then falls back to
                        // the registry.
                        m_SCCMConnection = (WqlConnectionManager)m_ConnectionManager;

                        // These reads need m_SCCMConnection set first, since
                        // GetConnectionInfoFromConnectionObject returns null while it is null.
                        m_sSiteServerName = GetConnectionInfoFromConnectionObject("ServerName");
                        m_sSiteServerCode = GetConnectionInfoFromConnectionObject("ConnectedSiteCode");

                        log.Info(string.Format("\tSite Server Name = {0}, Site Server Code = {1}", m_sSiteServerName, m_sSiteServerCode));
                        // Setting the flag here skips the registry block below, so a borrowed
                        // console connection is never reconnected.
                        m_bIsConnected = true;
                        return ReturnType.SUCCESS;
                    }
                    log.Error(string.Format("m_ConnectionManager = null"));
                }
                catch (Exception e)
                {
                    log.Error("Unable to retrieve SCCM Connection Object from SmsCustomDialog ConnectionManager property. Retrying by reading values from registry", e);
                }
            }

            // Try to form a new connection
            if (!m_bIsConnected)
            {
                // Try to retrieve the connection details from the registry before forming a new connection
                try
                {
                    log.Info(string.Format("Retrieving the SCCM site server details from registry"));
                    // Values come from the console's most recent connection for the current user;
                    // if either is missing the method fails without trying to connect.
                    m_sSiteServerName = GetConnectionInfoFromRegistry("ServerName");
                    m_sSiteServerCode = GetConnectionInfoFromRegistry("SiteCode");
                    if (m_sSiteServerName == null || m_sSiteServerCode == null)
                    {
                        log.Error("Unable to retrieve the SCCM site server details");
                        return ReturnType.FAILED;
                    }

                    log.Info(string.Format("\tSite Server Name = {0}, Site Server Code = {1}", m_sSiteServerName, m_sSiteServerCode));

                    log.Info(string.Format("Trying to connect to \"{0}\" server", m_sSiteServerName));
                    // A connection created here is owned by this instance and is closed by
                    // CloseConnection.
                    m_SCCMConnection = new WqlConnectionManager();
                    m_SCCMConnection.Connect(m_sSiteServerName);
                    m_bIsConnected = true;
                    log.Info(string.Format("Successfully connected to \"{0}\" server", m_sSiteServerName));
                    return ReturnType.SUCCESS;
                }
                catch (SmsException e)
                {
                    log.Error("Failed to connect with error", e);
                    return ReturnType.FAILED;
                }
                catch (UnauthorizedAccessException e)
                {
                    log.Error("Failed to authenticate with error", e);
                    return ReturnType.FAILED;
                }
                catch(Exception e)
                {
                    log.Error("Failed to connect with error", e);
                    return ReturnType.FAILED;
                }
            }
            // Reached only when already connected, so calling OpenConnection again is a no-op.
            return ReturnType.SUCCESS;
        }

        /// <summary>
        /// Closes the SCCM connection
        /// </summary>
        public void CloseConnection()
        {
            if (m_bIsConnected)
            {
                // A borrowed console connection is only dropped, never closed, so the console can
                // keep using it.
                if (m_ConnectionManager == null)
                {
                    log.Info(string.Format("Closing the SCCM Connection"));
                    m_SCCMConnection.Close();
                }
                m_SCCMConnection = null;
                m_bIsConnected = false;
            }
        }

        /// <summary>
        /// Retrieves the sccm connection details from registry
        /// </summary>
        /// <param name="sValueName">Name of the value</param>
        /// <returns>value for the given key</returns>
        public dynamic GetConnectionInfoFromRegistry(string sValueName)
        {
            // Returns null when the value is absent, which OpenConnection treats as a failed
            // lookup.
            return WinRegistry.Read(RegistryHive.CurrentUser, @"Software\Microsoft\ConfigMgr10\AdminUI\MRU\1", sValueName);
        }

        /// <summary>
        /// Retrieves the sccm connection object details
        /// </summary>
        /// <param name="sValueName">Name of the value</param>
        /// <returns>value for the given key</returns>
        public dynamic GetConnectionInfoFromConnectionObject(string sValueName)
        {
            if (m_SCCMConnection != null)
            {
                return m_SCCMConnection.NamedValueDictionary[sValueName];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Escapes a value so that it can be placed inside a quoted WQL string literal
        /// </summary>
        /// <param name="value">value to escape</param>
        /// <returns>escaped value</returns>
        private static string EscapeWqlValue(string value)
        {
            // Backslash is doubled before quotes are escaped; in the other order the backslash
            // added for a quote would itself be doubled. Example: a'b becomes a\'b.
            return value == null ? null : value.Replace(@"\", @"\\").Replace("'", @"\'");
        }

        /// <summary>
        /// Function to create WMI Query class which is required to execute any query
        /// </summary>
        /// <param name="query">Query to create</param>
        /// <returns></returns>
        private IResultObject CreateQuery(string query)
        {
            // Returns null when not connected; RunQuery then throws on the null and returns null
            // too.
            if (m_bIsConnected)
            {
                try
                {
                    // Create Query 
                    IResultObject queryCreation = m_SCCMConnection.CreateInstance(@"SMS_Query");
                    queryCreation[@"Expression"].StringValue = query;
                    // The query is saved as an SMS_Query instance and reread, then deleted by
                    // RunQuery after it runs.
                    queryCreation.Put();
                    queryCreation.Get();
                    return queryCreation;
                }
                catch (SmsException e)
                {
                    log.Error(@"Exception occurred. Failed to run the query", e);
                    throw e;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Function to run the given query and return the results
        /// </summary>
        /// <param name="query">Query to run</param>
        /// <returns>Object containing the results</returns>
        public IResultObject RunQuery(string query)
        {
            try
            {
                IResultObject queryResults = null;
                IResultObject queryCreation = CreateQuery(query);
                if (m_bIsConnected)
                {
                    try
                    {
                        // The stored expression is run rather than the argument, so the text is
                        // the one the server accepted.
                        queryResults = m_SCCMConnection.QueryProcessor.ExecuteQuery(queryCreation[@"Expression"].StringValue);
                    }
                    catch (SmsException rp)
                    {
                        queryCreation.Delete();
                        log.Error(@"Exception occurred. Failed to run the query", rp);
                        throw rp;
                    }
                }
                queryCreation.Delete();
                return queryResults;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Stores the given password into the SCCM custom collection's "ISV string" attribute
        /// NOTE: This property is supported only in SCCM version 1802 or higher
        /// </summary>
        /// <param name="base64Password">password</param>
        /// <param name="collectionName">sccm custom collection name</param>
        /// <returns>MIKResult</returns>
        /// - SUCCESS, if successful
        /// - INVALID_COLLECTION_POOL, if the given collection name is invalid or not available
        /// - FAILED, if failed
        public MIKResult StorePasswordInSMSCollection(string base64Password, string collectionName)
        {
            if (m_bIsConnected)
            {
                try
                {
                    // Construct the query string to retrieve the premium collection details with given collection name
                    string collectionId = @"";
                    string sQuery = string.Format(@"select * from SMS_Collection where Name = '{0}'", EscapeWqlValue(collectionName));

                    // Run the query to retrive the collection details
                    IResultObject premiumCollectionQuery = RunQuery(sQuery);
                    // Only the first match is used when several collections share the name. A null
                    // result from RunQuery throws here and is reported as FAILED.
                    foreach (IResultObject PremiumCollection in premiumCollectionQuery)
                    {
                        // Get the collectionID, which we will be using to update the different properties
                        collectionId = PremiumCollection[@"CollectionID"].StringValue;
                        break;
                    }

                    // An empty ID means no collection matched the name.
                    if (collectionId.Equals(@""))
                    {
                        log.Error(string.Format(@"Cannot store password. Invalid collection name ""{0}""", collectionName));
                        return MIKResult.INVALID_COLLECTION_POOL;
                    }

                    // Get the collection instance
                    IResultObject premiumCollectionInstance = m_SCCMConnection.GetInstance(string.Format(@"SMS_Collection.CollectionID='{0}'", collectionId));

                    // Convert the base64password to byte array and set this byte array value to ISVData property
                    byte[] pwdBytes = Encoding.ASCII.GetBytes(base64Password);
                    premiumCollectionInstance[@"ISVData"].ByteArrayValue = pwdBytes;
                    // The size is kept in step with the byte array written just above.
                    premiumCollectionInstance[@"ISVDataSize"].IntegerValue = pwdBytes.Length;

                    // Put back the updated collection instance
                    premiumCollectionInstance.Put();
                }
                catch (Exception e)
                {
                    log.Error(@"Exception occurred", e);
                    return MIKResult.FAILED;
                }
            }
            else
            {
                log.Error("Unable to store password as no connection found to SCCM server");
                return MIKResult.FAILED;
            }
            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Retrieves the stored password from the SCCM custom collection's "ISV String" attribute
        /// NOTE: This property is supported only in SCCM version 1802 or higher
        /// </summary>
        /// <param name="base64Password">password</param>
        /// <param name="collectionName">sccm custom collection name</param>
        /// <returns>MIKResult</returns>
        /// - SUCCESS, if successful
        /// - BIOS_PASSWORD_NOT_YET_SET, if bios password is not yet set
        /// - INVALID_COLLECTION_POOL, if the given collection name is invalid or not available
        /// - FAILED, if failed
        public MIKResult RetrievePasswordFromSMSCollection(ref string base64Password, string collectionName)
        {
            if (m_bIsConnected)
            {
                try
                {
                    // Construct the query string to retrieve the premium collection details with given collection name
                    string collectionId = @"";
                    string sQuery = string.Format(@"select * from SMS_Collection where Name = '{0}'", EscapeWqlValue(collectionName));

                    // Run the query to retrive the collection details
                    IResultObject premiumCollectionQuery = RunQuery(sQuery);
                    // Only the first collection with this name is read.
                    foreach (IResultObject PremiumCollection in premiumCollectionQuery)
                    {
                        // Get the collectionID, which we will be using to update the different properties
                        collectionId = PremiumCollection[@"CollectionID"].StringValue;
                        break;
                    }

                    if (collectionId.Equals(@""))
                    {
                        log.Error(string.Format(@"Password not yet stored for the collection. Invalid collection name ""{0}""", collectionName));
                        return MIKResult.INVALID_COLLECTION_POOL;
                    }

                    // Get the collection instance
                    IResultObject premiumCollectionInstance = m_SCCMConnection.GetInstance(string.Format(@"SMS_Collection.CollectionID='{0}'", collectionId));

                    // Retrieve the stored bios password from the property "ISVData", if found success else failed
                    byte[] pwdBytes = premiumCollectionInstance[@"ISVData"].ByteArrayValue;
                    // The stored size is read but the whole byte array is decoded regardless.
                    int dataLen = premiumCollectionInstance[@"ISVDataSize"].IntegerValue;
                    if (pwdBytes != null && pwdBytes.Length > 0)
                    {
                        // UTF-8 decoding returns the same text as the ASCII bytes written by
                        // StorePasswordInSMSCollection.
                        base64Password = Encoding.UTF8.GetString(pwdBytes);
                        return MIKResult.SUCCESS;
                    }
                    else
                    {
                        log.Error(string.Format(@"Password not yet set for the collection ""{0}""", collectionName));
                        return MIKResult.BIOS_PASSWORD_NOT_YET_SET;
                    }
                }
                catch (Exception e)
                {
                    log.Error(@"Exception occurred", e);
                    return MIKResult.FAILED;
                }
            }
            else
            {
                log.Error("Unable to retrieve the stored password as no connection found to SCCM server");
                return MIKResult.FAILED;
            }
        }

        /// <summary>
        /// Stores the given value in the "SMS_SCI_ClientComp" resource, ClientComponentName = "Client Agent"
        /// and SiteCode = "SiteCode" property found in the site control file
        /// </summary>
        /// <param name="propertyName">property name to store</param>
        /// <param name="propertyValue">property value to store</param>
        /// <returns>MIKResult</returns>
        /// - SUCCESS, if successful
        /// - FAILED, if failed
        public MIKResult StorePropertyInSiteControlFile(string propertyName, string propertyValue)
        {
            try
            {
                // Update property in the "SMS_SCI_ClientComp" resource, ClientComponentName = "Client Agent" and SiteCode = "SiteCode"
                string queryString = string.Format("SELECT * FROM SMS_SCI_ClientComp WHERE ClientComponentName = 'Client Agent' AND SiteCode = '{0}'", m_sSiteServerCode);
                WqlQueryResultsObject outcome = GetConnectionObject().QueryProcessor.ExecuteQuery(queryString) as WqlQueryResultsObject;

                foreach (IResultObject resource in outcome)
                {
                    // An empty value takes the delete path; a new entry is first written with Value
                    // 0, then removed and the resource saved again.
                    if ("".Equals(propertyValue))
                    {
                        // Delete the existing key
                        bool result = WriteScfEmbeddedProperty(resource, propertyName, 0, propertyValue, "");
                        if (!result)
                        {
                            return MIKResult.FAILED;
                        }
                        Dictionary<string, IResultObject> d = resource.EmbeddedProperties;
                        d.Remove(propertyName);
                        resource.EmbeddedProperties = d;
                        resource.Put();
                    }
                    else
                    {
                        bool result = WriteScfEmbeddedProperty(resource, propertyName, 1, propertyValue, "");
                        if (!result)
                        {
                            return MIKResult.FAILED;
                        }
                    }
                }
            }
            catch (SmsException e)
            {
                log.Error("Failed to write Site Control File property: ", e);
                throw new MIKInSufficientPrivilegesException();
            }
            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Retrieves the property value for the given property from "SMS_SCI_ClientComp" resource, ClientComponentName = "Client Agent"
        /// and SiteCode = "SiteCode" property found in the site control file
        /// </summary>
        /// <param name="propertyName">property name</param>
        /// <param name="propertyValue">property value</param>
        /// <returns>MIKResult</returns>
        /// - SUCCESS, if successful
        /// - FAILED, if failed
        public MIKResult RetrievePropertyInSiteControlFile(string propertyName, ref string propertyValue)
        {
            try
            {
                string queryString = string.Format("SELECT * FROM SMS_SCI_ClientComp WHERE ClientComponentName = 'Client Agent' AND SiteCode = '{0}'", m_sSiteServerCode);
                WqlQueryResultsObject outcome = GetConnectionObject().QueryProcessor.ExecuteQuery(queryString) as WqlQueryResultsObject;

                foreach (IResultObject resource in outcome)
                {
                    int value = 0;
                    string value1 = "";
                    string value2 = "";
                    if (GetScfEmbeddedProperty(resource, propertyName, ref value, ref value1, ref value2))
                    {
                        // Value 1 marks an entry set through StorePropertyInSiteControlFile; any
                        // other value, including the 0 of a deleted entry, is reported as FAILED.
                        if (value == 1)
                        {
                            propertyValue = value1;
                            return MIKResult.SUCCESS;
                        }
                        else
                        {
                            return MIKResult.FAILED;
                        }
                    }
                    else
                    {
                        return MIKResult.FAILED;
                    }
                }
            }
            catch (SmsException e)
            {
                log.Error("Failed to read Site Control File property: ", e);
                throw new MIKInSufficientPrivilegesException();
            }
            // Also reached when no resource matches the query, so SUCCESS here leaves
            // propertyValue unchanged.
            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Gets the nltvs resource embedded property key, value info
        /// </summary>
        /// <param name="resource">reference to sccm property</param>
        /// <param name="propertyName">property name</param>
        /// <param name="value">value for the key</param>
        /// <param name="value1">value1 for the key</param>
        /// <param name="value2">value2 for the key</param>
        /// <returns>
        ///     true - if successfully retrieved false - if failed to retrieve
        /// </returns>
        public bool GetScfEmbeddedProperty(IResultObject resource, string propertyName, ref int value, ref string value1, ref string value2)
        {
            // Outputs are reset first so a missing property returns false with 0 and empty
            // strings.
            value = 0;
            value1 = "";
            value2 = "";
            try
            {
                if (resource.EmbeddedProperties.ContainsKey(propertyName))
                {
                    value = resource.EmbeddedProperties[propertyName]["Value"].IntegerValue;
                    value1 = resource.EmbeddedProperties[propertyName]["Value1"].StringValue;
                    value2 = resource.EmbeddedProperties[propertyName]["Value2"].StringValue;
                    return true;
                }
            }
            catch (SmsException e)
            {
                log.Error("Error while retrieving the property: ", e);
                throw new MIKInSufficientPrivilegesException();
            }
            return false;
        }

        /// <summary>
        /// Sets the nltvs resource embedded property key, value info
        /// </summary>
        /// <param name="resource">reference to sccm property</param>
        /// <param name="propertyName">property name</param>
        /// <param name="value">value for the key</param>
        /// <param name="value1">value1 for the key</param>
        /// <param name="value2">value2 for the key</param>
        /// <returns>
        ///     true - if successfully set false - if failed to set the property
        /// </returns>
        public bool WriteScfEmbeddedProperty(IResultObject resource, string propertyName, int value, string value1, string value2)
        {
            try
            {
                Dictionary<string, IResultObject> dict = resource.EmbeddedProperties;
                IResultObject mikIdEmbeddedProperty;
                // An existing entry is updated in place; otherwise a new embedded object is
                // created on the resource's own connection.
                if (dict.ContainsKey(propertyName))
                {
                    mikIdEmbeddedProperty = dict[propertyName];
                }
                else
                {
                    ConnectionManagerBase connectionManager = resource.ConnectionManager;
                    mikIdEmbeddedProperty = connectionManager.CreateEmbeddedObjectInstance("SMS_EmbeddedProperty");
                    dict.Add(propertyName, mikIdEmbeddedProperty);
                }
                mikIdEmbeddedProperty["PropertyName"].StringValue = propertyName;
                mikIdEmbeddedProperty["Value"].IntegerValue = value;
                mikIdEmbeddedProperty["Value1"].StringValue = value1;
                mikIdEmbeddedProperty["Value2"].StringValue = value2;
                // The dictionary is assigned back and the resource saved, so each call writes to
                // the site control file immediately.
                resource.EmbeddedProperties = dict;
                resource.Put();
            }
            catch (SmsException e)
            {
                log.Error("Failed to write property: ", e);
                throw new MIKInSufficientPrivilegesException();
            }
            // Always true when no exception occurs; an SmsException is rethrown as an
            // insufficient-privileges exception.
            return true;
        }

        /// <summary>
        /// Stores the given property and value in the "SMS_SCI_ClientComp" resource, ClientComponentName = "Client Agent"
        /// and SiteCode = "SiteCode" property found in the site control file
        /// </summary>
        /// <param name="propertyName">property name</param>
        /// <param name="value1">value 1 for the property</param>
        /// <param name="value2">value 2 for the property</param>
        /// <returns>MIKResult.SUCCESS, if successful</returns>
        public MIKResult StoreARCounter(string propertyName, string value1, string value2)
        {
            // Update property in the "SMS_SCI_ClientComp" resource, ClientComponentName = "Client Agent" and SiteCode = "SiteCode"
            string queryString = string.Format("SELECT * FROM SMS_SCI_ClientComp WHERE ClientComponentName = 'Client Agent' AND SiteCode = '{0}'", m_sSiteServerCode);
            WqlQueryResultsObject outcome = GetConnectionObject().QueryProcessor.ExecuteQuery(queryString) as WqlQueryResultsObject;

            foreach (IResultObject resource in outcome)
            {
                try
                {
                    Dictionary<string, IResultObject> dict = resource.EmbeddedProperties;
                    IResultObject mikIdEmbeddedProperty;

                    if (dict.ContainsKey(propertyName))
                    {
                        mikIdEmbeddedProperty = dict[propertyName];
                    }
                    else
                    {
                        ConnectionManagerBase connectionManager = resource.ConnectionManager;
                        mikIdEmbeddedProperty = connectionManager.CreateEmbeddedObjectInstance("SMS_EmbeddedProperty");
                        dict.Add(propertyName, mikIdEmbeddedProperty);
                    }
                    mikIdEmbeddedProperty["PropertyName"].StringValue = propertyName;
                    // Unlike WriteScfEmbeddedProperty, Value is not set here, so
                    // RetrievePropertyInSiteControlFile reads such entries as FAILED unless Value
                    // was set before.
                    mikIdEmbeddedProperty["Value1"].StringValue = value1;
                    mikIdEmbeddedProperty["Value2"].StringValue = value2;
                    resource.EmbeddedProperties = dict;
                    resource.Put();
                }
                catch (SmsException e)
                {
                    log.Error("Failed to write property: ", e);
                    throw new MIKInSufficientPrivilegesException();
                }
            }
            return MIKResult.SUCCESS;
        }

        /// <summary>
        /// Retrieves the AR Counter for the given property and value in the "SMS_SCI_ClientComp" 
        /// resource, ClientComponentName = "Client Agent" and SiteCode = "SiteCode" property found 
        /// in the site control file
        /// </summary>
        /// <param name="propertyName">property name</param>
        /// <param name="value1">value 1 for the property</param>
        /// <param name="value2">value 2 for the property</param>
        /// <returns>true, if successful</returns>
        /// false, if the AR counter is not found
        public bool RetriveARCounter(string propertyName, ref uint value1, ref uint value2)
        {
            string queryString = string.Format("SELECT * FROM SMS_SCI_ClientComp WHERE ClientComponentName = 'Client Agent' AND SiteCode = '{0}'", m_sSiteServerCode);
            WqlQueryResultsObject outcome = GetConnectionObject().QueryProcessor.ExecuteQuery(queryString) as WqlQueryResultsObject;

            foreach (IResultObject resource in outcome)
            {
                try
                {
                    Dictionary<string, IResultObject> dict = resource.EmbeddedProperties;
                    if (dict.ContainsKey(propertyName))
                    {
                        string valStr1 = dict[propertyName]["Value1"].StringValue;
                        string valStr2 = dict[propertyName]["Value2"].StringValue;
                        // Convert.ToUInt32 throws FormatException or OverflowException for
                        // non-numeric or out-of-range text; only SmsException is caught, so these
                        // reach the caller. An empty string also throws.
                        value1 = Convert.ToUInt32(valStr1);
                        value2 = Convert.ToUInt32(valStr2);
                        return true;
                    }
                }
                catch (SmsException e)
                {
                    log.Error("Error while retrieving the property: ", e);
                    throw new MIKInSufficientPrivilegesException();
                }
            }
            // False when no resource holds the property or the query returns nothing; the ref
            // values are then left unchanged.
            return false;
        }
    }
}
