/*
 * Builds, once per test process, the site the report tests read: a connection with a collection of
 * four clients and their inventory rows, then the report layer's initialisation on that
 * connection. Connection runs Open on its first read, and every later read returns the same
 * connection. Device writes each client's rows through Put, which creates an instance of a class,
 * sets the given properties and stores it. Initialise runs only after every client row is stored.
 */
using System;
using IXVEVO.Server.MIK.Report;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Security.Tests.Sdk;

namespace Security.Tests.Reports
{
    /// <summary>
    /// The one stand-in site the reports run on (ReportUtils keeps the first connection of the
    /// process): a collection "Lab" of four clients with their inventory, then
    /// ReportUtils.Initialise as the console's report node calls it.
    /// </summary>
    internal static class ReportServer
    {
        public const string Lab = "Lab";
        /// <summary>
        /// Lazy in its default thread-safe mode runs Open at most once even if tests read
        /// Connection concurrently, so the rows are written once; if Open throws, that exception is
        /// cached and rethrown on every later read.
        /// </summary>
        private static readonly Lazy<WqlConnectionManager> Server = new Lazy<WqlConnectionManager>(Open);

        public static WqlConnectionManager Connection => Server.Value;

        private static WqlConnectionManager Open()
        {
            WqlConnectionManager connection = SdkServer.Connect();
            string lab = SdkServer.AddCollection(connection, Lab);
            // The four clients cover the inventory cases. Client 1 has a password row that is set
            // and a sanitization row, client 2 a password row that is not set and no sanitization
            // row, client 3 no password row but a sanitization row, and client 4 is like client 2
            // on a third model. Clients 1 and 2 share model and baseboard.
            Device(connection, lab, 1, "Notebook 14 G1", "8A10", true, "Manual");
            Device(connection, lab, 2, "Notebook 14 G1", "8A10", false, null);
            Device(connection, lab, 3, "Desktop Mini 400 G2", "8B20", null, "Scheduled");
            Device(connection, lab, 4, "Workstation Z2 G3", "8C30", false, null);

            // Called last, so the collection and all client rows already exist on the connection
            // it is given.
            ReportUtils.Initialise(connection);
            return connection;
        }

        /// <summary>A client of the collection and its hardware inventory; no password or sanitization row where null.</summary>
        private static void Device(WqlConnectionManager connection, string collectionId, int id, string model, string baseboard, bool? passwordSet, string sanitization)
        {
            Put(connection, "SMS_R_System", ("ResourceID", id), ("Name", "PC-" + id), ("Client", 1));
            Put(connection, "SMS_FullCollectionMembership", ("CollectionID", collectionId), ("ResourceID", id), ("IsClient", 1));
            Put(connection, "SMS_G_System_COMPUTER_SYSTEM", ("ResourceID", id), ("Model", model), ("Name", "PC-" + id));
            Put(connection, "SMS_G_System_OPERATING_SYSTEM", ("ResourceID", id), ("Caption", "Windows 11 Enterprise"), ("Version", "10.0.22631"));
            Put(connection, "SMS_G_System_PC_BIOS", ("ResourceID", id), ("SerialNumber", "SN" + id), ("SMBIOSBIOSVersion", "V" + id + ".10"));
            Put(connection, "SMS_G_System_PROCESSOR", ("ResourceID", id), ("Name", "Eight-core CPU"));
            // Two identical memory rows per client, so each client has two 8192 capacity rows and
            // a sum over its rows gives 16384.
            Put(connection, "SMS_G_System_PHYSICAL_MEMORY", ("ResourceID", id), ("Capacity", 8192L));
            Put(connection, "SMS_G_System_PHYSICAL_MEMORY", ("ResourceID", id), ("Capacity", 8192L));
            Put(connection, "SMS_G_System_BASEBOARD", ("ResourceID", id), ("Product", baseboard));
            // A null passwordSet writes no row at all, while false still writes a row with IsSet
            // 0. This keeps "not set" distinct from "no inventory".
            if (passwordSet.HasValue)
            {
                Put(connection, "SMS_G_System_HPBIOS_BIOSPASSWORD", ("ResourceID", id), ("Name", "Setup Password"), ("IsSet", passwordSet.Value ? 1 : 0));
            }
            if (sanitization != null)
            {
                Put(connection, "SMS_G_System_HPEC", ("ResourceID", id), ("Host_Name", "PC-" + id), ("Sanitization_Invocation_Method", sanitization), ("Easy_Clean_Report_Data_ID", "EC" + id));
            }
        }

        /// <summary>
        /// Properties are set in the order given, then the instance is stored with Put. The same
        /// object is returned after Put, so callers can read keys back from it.
        /// </summary>
        public static IResultObject Put(WqlConnectionManager connection, string className, params (string Name, object Value)[] values)
        {
            IResultObject instance = connection.CreateInstance(className);
            foreach ((string name, object value) in values)
            {
                instance[name].ObjectValue = value;
            }
            instance.Put();
            return instance;
        }
    }
}
