using System;
using IXVEVO.Server.MIK.SDKCore;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;

namespace Security.Tests.Sdk
{
    /// <summary>
    /// Opens a fresh stand-in server the way the console hands one to the SDK: connected, with its
    /// server name and site code in the named values.
    /// </summary>
    internal static class SdkServer
    {
        public static WqlConnectionManager Connect()
        {
            var connection = new WqlConnectionManager();
            connection.Connect("server-" + Guid.NewGuid().ToString("N"));
            connection.NamedValueDictionary["ConnectedSiteCode"] = "ABC";
            return connection;
        }

        public static MIKCore Core(WqlConnectionManager connection)
        {
            return MIKCore.GetInstance(connection);
        }
    }
}
