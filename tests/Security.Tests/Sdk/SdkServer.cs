using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Server.MIK.SDKCore;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.Win32;

namespace Security.Tests.Sdk
{
    /// <summary>
    /// Opens a fresh stand-in server (an installed site) the way the console hands one to the SDK:
    /// connected, with its server name and site code in the named values.
    /// </summary>
    internal static class SdkServer
    {
        public static WqlConnectionManager Connect()
        {
            var connection = new WqlConnectionManager();
            connection.Connect("server-" + Guid.NewGuid().ToString("N"));
            return connection;
        }

        public static MIKCore Core(WqlConnectionManager connection)
        {
            return MIKCore.GetInstance(connection);
        }

        /// <summary>
        /// The console's last connection in the registry, as ConsoleHost records it, which
        /// MIKCore.GetInstance() without a connection reads. Dispose to remove it.
        /// </summary>
        public static IDisposable RecordConnection(WqlConnectionManager connection)
        {
            return new ConsoleConnection((string)connection.NamedValueDictionary["ServerName"], (string)connection.NamedValueDictionary["ConnectedSiteCode"]);
        }

        private sealed class ConsoleConnection : IDisposable
        {
            private const string MruKey = @"Software\Microsoft\ConfigMgr10\AdminUI\MRU\1";

            public ConsoleConnection(string serverName, string siteCode)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(MruKey))
                {
                    key.SetValue("ServerName", serverName);
                    key.SetValue("SiteCode", siteCode);
                }
            }

            public void Dispose()
            {
                Registry.CurrentUser.DeleteSubKeyTree(MruKey, false);
            }
        }

        /// <summary>A collection; its ID is the one the server gives it.</summary>
        public static string AddCollection(WqlConnectionManager connection, string name)
        {
            IResultObject collection = connection.CreateInstance("SMS_Collection");
            collection["Name"].StringValue = name;
            collection["IsBuiltIn"].BooleanValue = false;
            collection.Put();
            return collection["CollectionID"].StringValue;
        }

        /// <summary>The steps of a task sequence package's sequence.</summary>
        public static List<IResultObject> Steps(IResultObject package)
        {
            return ((IResultObject)package["Sequence"].ObjectValue).GetArrayItems("Steps");
        }

        /// <summary>The script setting of that name in the feature's item of the baseline.</summary>
        public static ScriptSetting StoredSetting(MIKCore core, FeatureType feature, BaselineConfigurationItem baseline, string name)
        {
            ConfigurationItemInfo info = core.GetSpecificConfigurationItemFromBaseline(feature, baseline);
            return info.configurationItem.Settings.ChildSimpleSettings.OfType<ScriptSetting>().Single(s => s.Name == name);
        }

        /// <summary>The embedded property of the site control file's client agent component.</summary>
        public static IResultObject SiteProperty(WqlConnectionManager connection, string propertyName)
        {
            IResultObject clientAgent = connection.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_SCI_ClientComp WHERE ClientComponentName = 'Client Agent'").Cast<IResultObject>().Single();
            return clientAgent.EmbeddedProperties.TryGetValue(propertyName, out IResultObject property) ? property : null;
        }
    }
}
