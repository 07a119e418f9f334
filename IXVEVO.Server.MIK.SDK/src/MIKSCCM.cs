/*
 * Wraps a Configuration Manager (SCCM) provider connection and uses it to store and read data on
 * the site. OpenConnection must succeed first. It either adopts a connection object handed in by
 * the caller or, failing that, reads a site server from the current user's registry and connects
 * itself; CloseConnection closes only connections it created. RunQuery runs WQL through a
 * temporary SMS_Query instance, and the password methods use it to find a collection by name and
 * keep a base64 password in that collection's ISVData bytes. The site control file methods read
 * and write named embedded properties on the site's Client Agent component instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.Win32;

namespace IXVEVO.Server.MIK.SDK
{
    /*
     * class used to make a connection with SCCM.
     */
    public class MIKSCCM
    {
        /// <summary>
        /// Connection supplied by the caller, or null. A non-null value means the connection is
        /// owned elsewhere, so CloseConnection leaves it open.
        /// </summary>
        protected ConnectionManagerBase m_ConnectionManager = null;
        /// <summary>
        /// The connection all queries run on: either m_ConnectionManager cast to
        /// WqlConnectionManager or one created from registry values in OpenConnection. It is null
        /// before OpenConnection and after CloseConnection.
        /// </summary>
        protected WqlConnectionManager m_SCCMConnection;
        private string m_sSiteServerName;
        private string m_sSiteServerCode;
        /// <summary>
        /// Public flag checked by the query and storage methods; set by a successful OpenConnection
        /// and cleared by CloseConnection.
        /// </summary>
        public bool m_bIsConnected = false;
        /// <summary>
        /// Static, so all instances share it, and every construction reassigns it from
        /// LogService.GetInstance.
        /// </summary>
        private static IXVEVO.Server.MIK.Logger.ILogger log;

        /*
         * constructor.Argument is the connection object passed to SmsCustomDialog from SCCM console. 
         * SCCM console creates this object when the SmsCustomDialog is invoked.
         */
        public MIKSCCM(ConnectionManagerBase connectionManager = null)
        {
            log = IXVEVO.Server.MIK.Logger.LogService.GetInstance();
            // Only stores the object; nothing is connected until OpenConnection is called.
            m_ConnectionManager = connectionManager;
        }

        /// <summary>
        /// Finalizer releases a still-open connection; a caller-supplied connection is only
        /// dropped, not closed.
        /// </summary>
        ~MIKSCCM()
        {
            CloseConnection();
        }

        /*
         * returns the WqlConnectionManager object
         */
        public ConnectionManagerBase GetConnectionObject()
        {
            // Returns null until OpenConnection succeeds; the object is always a
            // WqlConnectionManager even though the return type is the base class.
            return m_SCCMConnection;
        }

        /*
         * returns the name of the site server this current connection is connected to
         */
        public string GetSiteServerName()
        {
            return m_sSiteServerName;
        }

        /*
         * returns the site code of the site server this current connection is connected to
         */
        public string GetSiteServerCode()
        {
            return m_sSiteServerCode;
        }

        /*
         * connects to SCCM using either the registry or object passed to this class. 
         * It fails if both fail to retrieve the correct site server details 
         */
        public IXVEVO.Server.MIK.Common.ReturnType OpenConnection()
        {
            // On a second call after success, both attempts are skipped and the final else returns
            // SUCCESS.
            if (!m_bIsConnected)
            {
                try
                {
                    log.Info(string.Format("Retrieving SCCM Connection Object from SmsCustomDialog ConnectionManager property"));
                    if (m_ConnectionManager != null)
                    {
                        // Must be assigned before the two lookups below, because
                        // GetConnectionInfoFromConnectionObject reads m_SCCMConnection and returns
                        // null when it is unset. A manager of another type throws
                        // InvalidCastException here, which the catch turns into the registry
                        // fallback.
                        m_SCCMConnection = (WqlConnectionManager)m_ConnectionManager;
                        m_sSiteServerName = (string)GetConnectionInfoFromConnectionObject("ServerName");
                        m_sSiteServerCode = (string)GetConnectionInfoFromConnectionObject("ConnectedSiteCode");
                        log.Info(string.Format("\tSite Server Name = {0}, Site Server Code = {1}", m_sSiteServerName, m_sSiteServerCode));
                        m_bIsConnected = true;
                        return Common.ReturnType.SUCCESS;
                    }
                    else
                    {
                        log.Error("m_ConnectionManager = null");
                    }


                }
                catch (Exception e)
                {
                    log.Error("Unable to retrieve SCCM Connection Object from SmsCustomDialog ConnectionManager property. Retrying by reading values from registry", e);
                }
            }

            // Reached when no manager was passed or adopting it threw; the registry path then
            // overwrites the site details and m_SCCMConnection.
            if (!m_bIsConnected)
            {
                try
                {
                    log.Info(string.Format("Retrieving the SCCM site server details from registry"));
                    // The registry value names are ServerName and SiteCode, whereas the connection
                    // object uses the key ConnectedSiteCode for the site code.
                    m_sSiteServerName = (string)GetConnectionInfoFromRegistry("ServerName");
                    m_sSiteServerCode = (string)GetConnectionInfoFromRegistry("SiteCode");

                    // If either value is missing the method fails before any connection attempt,
                    // though the other field may already hold a value.
                    if ((m_sSiteServerName == null) || (m_sSiteServerCode == null))
                    {
                        log.Error(string.Format("Unable to retrieve the SCCM site server details"));
                        return Common.ReturnType.FAILURE;
                    }

                    log.Info(string.Format("\tSite Server Name = {0}, Site Server Code = {1}", m_sSiteServerName, m_sSiteServerCode));
                    log.Info(string.Format("Trying to connect to \"{0}\" server", m_sSiteServerName));
                    m_SCCMConnection = new WqlConnectionManager();
                    // Connect can throw SmsException or UnauthorizedAccessException. Each catch
                    // below logs and returns FAILURE, leaving m_bIsConnected false.
                    m_SCCMConnection.Connect(m_sSiteServerName);
                    m_bIsConnected = true;
                    log.Info(string.Format("Successfully connected to \"{0}\" server", m_sSiteServerName));
                    return Common.ReturnType.SUCCESS;


                }
                catch (SmsException e)
                {
                    log.Error("Failed to connect with error", e);
                    return Common.ReturnType.FAILURE;

                }
                catch (UnauthorizedAccessException e)
                {
                    log.Error("Failed to authenticate with error", e);
                    return Common.ReturnType.FAILURE;

                }
                catch (Exception e)
                {
                    log.Error("Failed to connect with error", e);
                    return Common.ReturnType.FAILURE;

                }

            }
            else
            {
                // Only reached when already connected on entry.
                return Common.ReturnType.SUCCESS;
            }
        }

        /*
         * closes the current WqlConnectionManager connection
         */
        public void CloseConnection()
        {
            // The flag makes a repeated call do nothing, so closing twice is harmless.
            if (m_bIsConnected)
            {
                // close only if passed obj is null. It shouldnt be closed if the object is created by passed by SCCM.
                if (m_ConnectionManager == null)
                {
                    log.Info(string.Format("Closing the SCCM Connection"));
                    m_SCCMConnection.Close();
                }

                // The reference is dropped in both cases, so later calls see no connection even
                // when a supplied manager stays open.
                m_SCCMConnection = null;
                m_bIsConnected = false;
            }
        }

        /*
         * retrieves the connection info from registry
         */
        public object GetConnectionInfoFromRegistry(string sValueName)
        {
            // Fixed key under HKEY_CURRENT_USER, so the result depends on which Windows user runs
            // the process; OpenConnection treats a null result as missing.
            string key = string.Format(@"Software\Microsoft\ConfigMgr10\AdminUI\MRU\1");
            return IXVEVO.Server.MIK.Common.WinRegistry.Read(RegistryHive.CurrentUser, key, sValueName);
        }

        /*
         * retrieves the connection info from the WqlConnectionManager object
         */
        public object GetConnectionInfoFromConnectionObject(string sValueName)
        {
            if (m_SCCMConnection != null)
            {
                // Indexes the connection's NamedValueDictionary by key, as OpenConnection does
                // with ServerName and ConnectedSiteCode.
                return m_SCCMConnection.NamedValueDictionary[sValueName];

            }

            return null;
        }

        /*
         * escapes a value for use inside a quoted WQL string literal
         */
        private static string EscapeWql(string value)
        {
            // Null passes through, and string.Format then inserts it as an empty literal.
            if (value == null)
            {
                return null;
            }
            // Backslashes are doubled before quotes are escaped, because the reverse order would
            // double the backslash just added for each quote. Example: a\b'c first becomes a\\b'c,
            // then a\\b\'c.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /*
         * executes a WQL query and stores the results in an IResultObject object
         */
        private IResultObject CreateQuery(String query)
        {
            // Returns null without a connection; RunQuery's own catch deals with that case.
            if (m_bIsConnected)
            {
                try
                {
                    // create the query properties
                    IResultObject queryProperties = m_SCCMConnection.CreateInstance("SMS_Query");
                    queryProperties["Expression"].StringValue = query;
                    // Put saves the SMS_Query instance to the provider and Get reloads it, so
                    // RunQuery executes the Expression as read back from the provider.
                    queryProperties.Put();
                    queryProperties.Get();
                    return queryProperties;

                }
                catch (SmsException e)
                {
                    log.Error("Exception occurred. Failed to run the query", e);
                    // Rethrown to RunQuery, whose outer catch converts it to a null result.
                    throw e;
                }

            }
            else
            {
                return null;
            }
        }

        /*
         * executes the passed wql query and returns its results 
         */
        public IResultObject RunQuery(string query)
        {
            IResultObject rtnValues = null;

            // Every exception in this block ends in a null return, including SmsException rethrown
            // from CreateQuery or ExecuteQuery, so null is the only failure signal callers get.
            try
            {
                IResultObject props = CreateQuery(query);

                if (m_bIsConnected)
                {
                    try
                    {
                        rtnValues = m_SCCMConnection.QueryProcessor.ExecuteQuery(props["Expression"].StringValue);

                    }
                    catch (SmsException e)
                    {
                        // The temporary SMS_Query instance is deleted before rethrowing, so a
                        // failed run does not leave it on the provider.
                        props.Delete();
                        log.Error("Exception occurred. Failed to run the query", e);
                        throw e;
                    }
                }
                // On success the temporary instance is also deleted, since the results were
                // already obtained.
                props.Delete();
                return rtnValues;
            }
            catch (Exception)
            {
                return null;
            }

        }

        #region BIOS Password Storage
        /*
         * this function stores the password in the ISV data of the specified SMS collection
         */

        public MIKResult StorePasswordInSMSCollection(string base64Password, string collectionName)
        {

            // Returns a code rather than throwing: FAILED for no connection or any exception, and
            // INVALID_COLLECTION_POOL for an unknown name.
            if (m_bIsConnected)
            {
                try
                {
                    // Stays empty when the query yields no rows; the check below relies on that.
                    string collectionID = "";
                    // get the Collection ID of the SMS collection
                    string query = string.Format("select * from SMS_Collection where Name = '{0}'", EscapeWql(collectionName));
                    // When several collections share the name, only the first is used. A null
                    // result from RunQuery makes this foreach throw, which the catch turns into
                    // FAILED.
                    foreach (IResultObject value in RunQuery(query))
                    {
                        collectionID = value["CollectionID"].StringValue;
                        break;
                    }
                    // if the collection specified doesnt exist, throw error and quit
                    if (collectionID.Equals(""))
                    {
                        log.Error(string.Format("Cannot store password. Invalid collection name \"{0}\"", collectionName));
                        return MIKResult.INVALID_COLLECTION_POOL;
                    }

                    // get the desired SMS collection
                    IResultObject collectionInfo = m_SCCMConnection.GetInstance(string.Format("SMS_Collection.CollectionID='{0}'", collectionID));

                    // convert the base64Password string to byte array
                    byte[] encrytByte = System.Text.Encoding.ASCII.GetBytes(base64Password);
                    // set the property named ISVData with base64 encoded password
                    collectionInfo["ISVData"].ByteArrayValue = encrytByte;
                    // set the property ISVDataSize to indicate how big the data is.
                    collectionInfo["ISVDataSize"].IntegerValue = encrytByte.Length;
                    // save the changes
                    collectionInfo.Put();

                }
                catch (Exception e)
                {
                    // Errors from GetInstance or Put also end here as FAILED.
                    log.Error(string.Format("Exception occurred"), e);
                    return MIKResult.FAILED;
                }
            }
            else
            {
                log.Error(string.Format("Unable to store password as no connection found to SCCM server"));
                return MIKResult.FAILED;
            }

            // Reached only after Put completed inside the try.
            return MIKResult.SUCCESS;

        }

        /*
        * this function retrieves the stored password from the SMS collection
        */

        public MIKResult RetrievePasswordFromSMSCollection(ref string base64Password, string collectionName)
        {
            if (m_bIsConnected)
            {
                try
                {
                    string collectionID = "";
                    // get the Collection ID of the SMS collection
                    string query = string.Format("select * from SMS_Collection where Name = '{0}'", EscapeWql(collectionName));
                    // Same first-match lookup as StorePasswordInSMSCollection.
                    foreach (IResultObject value in RunQuery(query))
                    {
                        collectionID = value["CollectionID"].StringValue;
                        break;
                    }

                    // if the collection specified doesnt exist, throw error and quit
                    if (collectionID.Equals(""))
                    {
                        log.Error(string.Format("Password not yet stored for the collection. Invalid collection name \"{0}\"", collectionName));
                        return MIKResult.INVALID_COLLECTION_POOL;
                    }

                    // get the desired SMS collection
                    IResultObject collectionInfo = m_SCCMConnection.GetInstance(string.Format("SMS_Collection.CollectionID='{0}'", collectionID));

                    // get the ISV data and its size for that collection
                    byte[] encrytByte = collectionInfo["ISVData"].ByteArrayValue;
                    int originalLength = collectionInfo["ISVDataSize"].IntegerValue;

                    // An absent or empty ISVData gives BIOS_PASSWORD_NOT_YET_SET rather than
                    // FAILED, so callers can tell a collection that has never been written from an
                    // error.
                    if ((encrytByte == null) || (encrytByte.Length == 0))
                    {
                        log.Error(string.Format("Password not yet set for the collection \"{0}\"", collectionName));

                        // indicates that password has not yet been set for the collection
                        return MIKResult.BIOS_PASSWORD_NOT_YET_SET;
                    }
                    else
                    {
                        // Decoded as UTF-8 although stored as ASCII. Base64 text uses only ASCII
                        // characters, which have identical bytes in both encodings, so the string
                        // round-trips. base64Password is assigned only on this path, and any other
                        // result leaves the caller's value unchanged.
                        base64Password = System.Text.Encoding.UTF8.GetString(encrytByte);
                        return MIKResult.SUCCESS;
                    }

                }
                catch (Exception e)
                {
                    log.Error(string.Format("Exception occurred"), e);
                    return MIKResult.FAILED;
                }
            }
            else
            {
                log.Error(string.Format("Unable to retrieve the stored password as no connection found to SCCM server"));
                return MIKResult.FAILED;
            }


        }
        #endregion

        #region Site Control File (SCF) Storage

        /*
 * this function stores the specified property value in the site control file
 */
        public MIKResult StorePropertyInSiteControlFile(string propertyName, string propertyValue)
        {
            try
            {


                // Requires OpenConnection first, since it uses GetConnectionObject and the site
                // code set there, and only SmsException is caught below.
                string sQuery = string.Format("SELECT * FROM SMS_SCI_ClientComp WHERE ClientComponentName = 'Client Agent' AND SiteCode = '{0}'", EscapeWql(m_sSiteServerCode));
                // Each returned instance is updated, not just the first.
                foreach (IResultObject InstanceResource in GetConnectionObject().QueryProcessor.ExecuteQuery(sQuery) as WqlQueryResultsObject)
                {
                    // An empty value means removal: the property is first written with flag 0,
                    // then deleted from the embedded dictionary, and the instance is saved again.
                    if ("".Equals(propertyValue))
                    {
                        // tool is called to remove this property
                        if (!WriteScfEmbeddedProperty(InstanceResource, propertyName, 0, propertyValue, ""))
                        {
                            // WriteScfEmbeddedProperty returns true or throws, so a failure
                            // surfaces as MIKInSufficientPrivilegesException rather than as this
                            // FAILED.
                            return MIKResult.FAILED;
                        }
                        Dictionary<string, IResultObject> EmbeddedPropertiesDic = InstanceResource.EmbeddedProperties;
                        EmbeddedPropertiesDic.Remove(propertyName);
                        // The dictionary is assigned back so the removal reaches the instance
                        // before Put.
                        InstanceResource.EmbeddedProperties = EmbeddedPropertiesDic;
                        InstanceResource.Put();
                    }
                    else
                    {
                        // Flag 1 marks the property as set; RetrievePropertyInSiteControlFile
                        // accepts only that value.
                        if (!WriteScfEmbeddedProperty(InstanceResource, propertyName, 1, propertyValue, ""))
                        {
                            return MIKResult.FAILED;
                        }
                    }

                }
            }
            catch (SmsException e)
            {
                // Could not write.
                log.Error("Failed to write Site Control File property: ", e);
                // Any SmsException from the query or the writes reaches callers as this
                // insufficient-privileges exception.
                throw new MIKInSufficientPrivilegesException();
            }
            // Also returned when the query matched no instance, in which case nothing was written.
            return MIKResult.SUCCESS;
        }
        /*
         * retrieves the specified property value from the site control file
         */
        public MIKResult RetrievePropertyInSiteControlFile(string propertyName, ref string propertyValue)
        {
            try
            {
                string sQuery = string.Format("SELECT * FROM SMS_SCI_ClientComp WHERE ClientComponentName = 'Client Agent' AND SiteCode = '{0}'", EscapeWql(m_sSiteServerCode));
                // Only the first instance is examined, because every branch inside returns.
                foreach (IResultObject InstanceResource in GetConnectionObject().QueryProcessor.ExecuteQuery(sQuery) as WqlQueryResultsObject)
                {
                    int iValue = 0;
                    string sValue1 = "";
                    string sValue2 = "";

                    if (GetScfEmbeddedProperty(InstanceResource, propertyName, ref iValue, ref sValue1, ref sValue2))
                    {
                        // Flag 0, which a removal write leaves, or any value other than 1 counts
                        // as not set.
                        if (iValue == 1)
                        {
                            propertyValue = sValue1;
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
                // Could not read.
                log.Error("Failed to read Site Control File property: ", e);
                throw new MIKInSufficientPrivilegesException();
            }
            // Reached only when no Client Agent instance matched; SUCCESS is returned with
            // propertyValue as the caller passed it.
            return MIKResult.SUCCESS;
        }

        /*
         * Retrieves the value of specified property embedded inside SMS_SCI_ClientComp
         */
        public bool GetScfEmbeddedProperty(IResultObject resource, string propertyName, ref int value, ref string value1, ref string value2)
        {
            // Outputs are reset first, so callers see 0 and empty strings when the property is
            // absent.
            value = 0;
            value1 = "";
            value2 = "";

            try
            {
                // Retrieve embedded object if present.
                if (resource.EmbeddedProperties.ContainsKey(propertyName))
                {
                    // The keys Value, Value1 and Value2 match those written by
                    // WriteScfEmbeddedProperty.
                    value = resource.EmbeddedProperties[propertyName]["Value"].IntegerValue;
                    value1 = resource.EmbeddedProperties[propertyName]["Value1"].StringValue;
                    value2 = resource.EmbeddedProperties[propertyName]["Value2"].StringValue;
                    return true;
                }
            }
            catch (SmsException e)
            {
                log.Error("Error while retrieving the property: ", e);
                // SmsException is rethrown as MIKInSufficientPrivilegesException; other exceptions
                // propagate unchanged.
                throw new MIKInSufficientPrivilegesException();

            }
            return false;
        }
        /*
         * Writes the value to the specified property embedded inside SMS_SCI_ClientComp
         */
        public bool WriteScfEmbeddedProperty(IResultObject resource, string propertyName, int value, string value1, string value2)
        {
            try
            {
                // Reuses an existing entry or adds a new SMS_EmbeddedProperty to the resource's
                // dictionary, then assigns the dictionary back before Put so the change is sent
                // with the instance.
                Dictionary<string, IResultObject> embeddedProperties = resource.EmbeddedProperties;
                IResultObject embeddedProperty;
                // Retrieve embedded object if present.
                if (embeddedProperties.ContainsKey(propertyName))
                {
                    embeddedProperty = embeddedProperties[propertyName];
                }
                else
                {
                    // Create a new embedded object.
                    embeddedProperty = resource.ConnectionManager.CreateEmbeddedObjectInstance("SMS_EmbeddedProperty");
                    embeddedProperties.Add(propertyName, embeddedProperty);
                }
                // PropertyName is set on both new and reused entries, keeping it equal to the
                // dictionary key.
                embeddedProperty["PropertyName"].StringValue = propertyName;
                embeddedProperty["Value"].IntegerValue = value;
                embeddedProperty["Value1"].StringValue = value1;
                embeddedProperty["Value2"].StringValue = value2;
                resource.EmbeddedProperties = embeddedProperties;
                // Saves immediately, so each call is one provider write; the removal path in
                // StorePropertyInSiteControlFile adds a second Put.
                resource.Put();
            }
            catch (SmsException e)
            {
                // Failed to write.
                log.Error("Failed to write property: ", e);
                throw new MIKInSufficientPrivilegesException();
            }
            // Only true is ever returned; failures surface as exceptions.
            return true;
        }

        #endregion


    }


}
