// Stand-in for the management server's SDK (WMI provider access), written from the project's
// callers: an in-memory server that holds WMI-style instances per server name, answers the WQL
// the code sends and runs the provider methods the code calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;

namespace Microsoft.ConfigurationManagement.ManagementProvider
{
    /// <summary>Error raised by the provider (not connected, instance not found, unknown method).</summary>
    public class SmsException : Exception
    {
        public SmsException(string message) : base(message)
        {
        }
    }

    /// <summary>A WMI instance, an embedded object, a class object or a query result.</summary>
    public interface IResultObject : IEnumerable<IResultObject>, IDisposable
    {
        ResultProperty this[string propertyName] { get; }
        Dictionary<string, string> PropertyList { get; }
        Dictionary<string, IResultObject> EmbeddedProperties { get; set; }
        List<GenericsItem> GenericsArray { get; }
        ConnectionManagerBase ConnectionManager { get; }
        void Put();
        void Get();
        void Delete();
        List<IResultObject> GetArrayItems(string propertyName);
        void SetArrayItems(string propertyName, List<IResultObject> items);
        void SetSingleItem(string propertyName, IResultObject item);
        IResultObject ExecuteMethod(string methodName, Dictionary<string, object> inParams);
    }

    /// <summary>One class's part of a joined query row.</summary>
    public class GenericsItem
    {
        internal GenericsItem(IResultObject properties)
        {
            Properties = properties;
        }

        public IResultObject Properties { get; private set; }
    }

    /// <summary>One property of a result object; every accessor reads or writes the same value.</summary>
    public class ResultProperty
    {
        private readonly Dictionary<string, object> bag;
        private readonly string name;

        internal ResultProperty(Dictionary<string, object> bag, string name)
        {
            this.bag = bag;
            this.name = name;
        }

        private object Raw
        {
            get { object value; return bag.TryGetValue(name, out value) ? value : null; }
            set { bag[name] = value; }
        }

        public string DataType => Raw == null ? "Null" : Raw.GetType().Name;
        public string StringValue { get => Raw == null ? null : Wql.Format(Raw); set => Raw = value; }
        public int IntegerValue { get => Raw == null ? 0 : Convert.ToInt32(Raw, CultureInfo.InvariantCulture); set => Raw = value; }
        public long LongValue { get => Raw == null ? 0 : Convert.ToInt64(Raw, CultureInfo.InvariantCulture); set => Raw = value; }
        public bool BooleanValue { get => Raw != null && Wql.Normalize(Raw) == "1"; set => Raw = value; }
        public object ObjectValue { get => Raw; set => Raw = value; }
        public object[] ObjectArrayValue => Raw as object[];
        public int[] IntegerArrayValue { get => Raw as int[]; set => Raw = value; }
        public byte[] ByteArrayValue { get => Raw as byte[]; set => Raw = value; }

        public DateTime DateTimeValue { get => Raw == null ? DateTime.MinValue : (DateTime)Raw; set => Raw = value; }
    }

    /// <summary>Runs WQL against the connected server.</summary>
    public class QueryProcessorBase
    {
        private readonly ConnectionManagerBase connection;

        internal QueryProcessorBase(ConnectionManagerBase connection)
        {
            this.connection = connection;
        }

        public IResultObject ExecuteQuery(string query)
        {
            return new WqlQueryResultsObject(new Wql(query).Run(connection));
        }
    }

    /// <summary>A connection to one in-memory server; instances, queries and provider methods.</summary>
    public abstract class ConnectionManagerBase
    {
        // Key property each class gets on its first Put, and whether it is a site-prefixed ID
        // (like "ABC00012") or a number.
        private static readonly Dictionary<string, KeyValuePair<string, bool>> AutoKeys = new Dictionary<string, KeyValuePair<string, bool>>(StringComparer.OrdinalIgnoreCase)
        {
            { "SMS_Collection", new KeyValuePair<string, bool>("CollectionID", true) },
            { "SMS_Package", new KeyValuePair<string, bool>("PackageID", true) },
            { "SMS_TaskSequencePackage", new KeyValuePair<string, bool>("PackageID", true) },
            { "SMS_Advertisement", new KeyValuePair<string, bool>("AdvertisementID", true) },
            { "SMS_ClientSettings", new KeyValuePair<string, bool>("SettingsID", false) },
            { "SMS_ConfigurationItem", new KeyValuePair<string, bool>("CI_ID", false) },
            { "SMS_Application", new KeyValuePair<string, bool>("CI_ID", false) },
        };

        private ServerStore store;

        protected ConnectionManagerBase()
        {
            NamedValueDictionary = new Dictionary<string, object>();
            QueryProcessor = new QueryProcessorBase(this);
        }

        public Dictionary<string, object> NamedValueDictionary { get; private set; }
        public QueryProcessorBase QueryProcessor { get; private set; }

        internal ServerStore Store
        {
            get
            {
                if (store == null)
                {
                    throw new SmsException("The connection is not open.");
                }
                return store;
            }
        }

        protected void Open(string serverName)
        {
            store = ServerStore.Open(serverName);
            NamedValueDictionary["ServerName"] = serverName;
            NamedValueDictionary["ConnectedSiteCode"] = store.SiteCode;
        }

        protected void Release()
        {
            store = null;
            NamedValueDictionary.Clear();
        }

        public IResultObject CreateInstance(string className)
        {
            return new WqlResultObject(this, className);
        }

        public IResultObject CreateEmbeddedObjectInstance(string className)
        {
            return CreateInstance(className);
        }

        /// <summary>Path form: Class.Key='v',Key2=5 (values hold no comma, equals sign or quote).</summary>
        public IResultObject GetInstance(string objectPath)
        {
            int dot = objectPath.IndexOf('.');
            string[] keys = objectPath.Substring(dot + 1).Split(',', '=').Select(k => k.Trim('\'')).ToArray();
            WqlResultObject record = Store.Of(objectPath.Substring(0, dot)).Find(ServerStore.Having(keys));
            if (record == null)
            {
                throw new SmsException("Instance not found: " + objectPath);
            }
            return record.CopyFor(this);
        }

        public IResultObject ExecuteMethod(string className, string methodName, Dictionary<string, object> inParams)
        {
            return RunMethod(className, methodName, null, inParams);
        }

        internal IResultObject RunMethod(string className, string methodName, WqlResultObject target, Dictionary<string, object> inParams)
        {
            WqlResultObject outParams = new WqlResultObject(this, "__PARAMETERS");
            switch ((className + "." + methodName).ToUpperInvariant())
            {
                case "SMS_TASKSEQUENCEPACKAGE.SETSEQUENCE":
                    WqlResultObject package = (WqlResultObject)inParams["TaskSequencePackage"];
                    package.SetSingleItem("Sequence", (IResultObject)inParams["TaskSequence"]);
                    package.Put();
                    Store.Of("SMS_TaskSequencePackageReference").RemoveAll(ServerStore.Having("PackageID", package["PackageID"].StringValue));
                    AddPackageReferences(package["PackageID"].StringValue, (IResultObject)inParams["TaskSequence"]);
                    outParams["SavedTaskSequencePackagePath"].StringValue = string.Format("SMS_TaskSequencePackage.PackageID=\"{0}\"", package["PackageID"].StringValue);
                    break;
                case "SMS_INVENTORYREPORT.IMPORTINVENTORYREPORT":
                    outParams["StatusCode"].IntegerValue = ImportInventoryReport(inParams);
                    break;
                case "SMS_COLLECTION.ADDMEMBERSHIPRULE":
                    List<IResultObject> rules = target.GetArrayItems("CollectionRules");
                    rules.Add((IResultObject)inParams["collectionRule"]);
                    target.SetArrayItems("CollectionRules", rules);
                    target.Put();
                    break;
                case "SMS_COLLECTION.REQUESTREFRESH":
                    RefreshMembership(target);
                    break;
                // Only four provider methods run in this stub: SetSequence, ImportInventoryReport,
                // AddMembershipRule and RequestRefresh. Any other class and method pair throws
                // SmsException here, whereas the real SMS Provider runs every method its WMI
                // classes define.
                default:
                    throw new SmsException(string.Format("The method {0} is not available on {1}.", methodName, className));
            }
            return outParams;
        }

        /// <summary>
        /// Stores the MOF text under its report ID and merges its reporting classes (SMS_Group_Name,
        /// SMS_Class_ID, the SMS_Report(TRUE) properties) into the inventory class table and the
        /// report's ReportClasses; an empty MOF is rejected.
        /// </summary>
        private int ImportInventoryReport(Dictionary<string, object> inParams)
        {
            string mof = inParams["MofBuffer"] as string;
            if (string.IsNullOrWhiteSpace(mof))
            {
                return 1;
            }
            string reportId = Convert.ToString(inParams["InventoryReportID"], CultureInfo.InvariantCulture);
            WqlResultObject report = Store.Of("SMS_InventoryReport").Find(ServerStore.Having("InventoryReportID", reportId));
            IResultObject instance = report != null ? report.CopyFor(this) : CreateInstance("SMS_InventoryReport");
            instance["InventoryReportID"].StringValue = reportId;
            instance["MofBuffer"].StringValue = mof;
            List<IResultObject> reportClasses = instance.GetArrayItems("ReportClasses");
            foreach (Match match in Regex.Matches(mof, @"SMS_Group_Name\(""([^""]*)""\),\s*SMS_Class_ID\(""([^""]*)""\)[^\]]*\]\s*class[^{]*\{([^}]*)\}"))
            {
                string classId = match.Groups[2].Value;
                if (!Store.Of("SMS_InventoryClass").Exists(ServerStore.Having("SMSClassID", classId)))
                {
                    IResultObject inventoryClass = CreateInstance("SMS_InventoryClass");
                    inventoryClass["SMSClassID"].StringValue = classId;
                    inventoryClass["SMSGroupName"].StringValue = match.Groups[1].Value;
                    inventoryClass.Put();
                }
                IResultObject reportClass = CreateEmbeddedObjectInstance("SMS_InventoryReportClass");
                reportClass["SMSClassID"].StringValue = classId;
                reportClass["ReportProperties"].ObjectValue = Regex.Matches(match.Groups[3].Value, @"SMS_Report\(TRUE\)[^\]]*\]\s*\w+\s+(\w+)").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
                reportClasses.RemoveAll(c => c["SMSClassID"].StringValue == classId);
                reportClasses.Add(reportClass);
            }
            instance.SetArrayItems("ReportClasses", reportClasses);
            instance.Put();
            return 0;
        }

        /// <summary>Records a SMS_TaskSequencePackageReference for each package a step of the sequence (or of its groups) uses.</summary>
        private void AddPackageReferences(string packageId, IResultObject parent)
        {
            foreach (IResultObject step in parent.GetArrayItems("Steps").Where(s => s != null))
            {
                string refId = step["PackageID"].StringValue;
                if (refId != null && !Store.Of("SMS_TaskSequencePackageReference").Exists(ServerStore.Having("PackageID", packageId, "RefPackageID", refId)))
                {
                    IResultObject reference = CreateInstance("SMS_TaskSequencePackageReference");
                    reference["PackageID"].StringValue = packageId;
                    reference["RefPackageID"].StringValue = refId;
                    reference.Put();
                }
                AddPackageReferences(packageId, step);
            }
        }

        /// <summary>Rebuilds SMS_FullCollectionMembership of the collection from its direct rules.</summary>
        private void RefreshMembership(WqlResultObject collection)
        {
            // In this stub, membership is rebuilt at once and only from each rule's ResourceID, so
            // rules without one give a member with ResourceID 0. The real RequestRefresh only asks
            // the collection evaluator to run later, and that evaluation also handles query rules.
            string collectionId = collection["CollectionID"].StringValue;
            List<WqlResultObject> members = Store.Of("SMS_FullCollectionMembership");
            members.RemoveAll(ServerStore.Having("CollectionID", collectionId));
            foreach (IResultObject rule in collection.GetArrayItems("CollectionRules"))
            {
                string resourceId = rule["ResourceID"].StringValue;
                WqlResultObject resource = Store.Of("SMS_R_System").Find(ServerStore.Having("ResourceID", resourceId));
                IResultObject member = CreateInstance("SMS_FullCollectionMembership");
                member["CollectionID"].StringValue = collectionId;
                member["ResourceID"].IntegerValue = rule["ResourceID"].IntegerValue;
                member["Name"].StringValue = resource == null ? null : resource["Name"].StringValue;
                member["IsClient"].BooleanValue = resource != null && resource["Client"].BooleanValue;
                member.Put();
            }
        }

        /// <summary>Writes the object into the server, giving a new instance its key first.</summary>
        internal WqlResultObject PutInstance(WqlResultObject item, WqlResultObject origin)
        {
            List<WqlResultObject> records = Store.Of(item.ClassName);
            KeyValuePair<string, bool> key;
            bool hasKey = AutoKeys.TryGetValue(item.ClassName, out key);
            if (origin == null && hasKey)
            {
                if (item.Value(key.Key) == null)
                {
                    item[key.Key].ObjectValue = key.Value ? (object)Store.NewSiteId() : Store.NextNumber();
                }
                origin = records.Find(ServerStore.Having(key.Key, item.Value(key.Key)));
            }
            if (item.ClassName.Equals("SMS_BaselineAssignment", StringComparison.OrdinalIgnoreCase))
            {
                CompleteBaselineAssignment(item);
            }
            if (origin == null)
            {
                origin = new WqlResultObject(null, item.ClassName);
                records.Add(origin);
            }
            origin.CopyFrom(item);
            if (item.ClassName.Equals("SMS_Advertisement", StringComparison.OrdinalIgnoreCase))
            {
                PublishDeployment(origin);
            }
            return origin;
        }

        /// <summary>
        /// The server's views of a deployment: SMS_AdvertisementInfo (package and collection names),
        /// SMS_ClassicDeploymentStatus (devices targeted) and one
        /// SMS_ClassicDeploymentAssetDetails per device of the collection, with status "Unknown".
        /// </summary>
        private void PublishDeployment(WqlResultObject advertisement)
        {
            object collectionId = advertisement.Value("CollectionID");
            WqlResultObject taskSequence = Store.Of("SMS_TaskSequencePackage").Find(ServerStore.Having("PackageID", advertisement.Value("PackageID")));
            WqlResultObject package = taskSequence ?? Store.Of("SMS_Package").Find(ServerStore.Having("PackageID", advertisement.Value("PackageID")));
            WqlResultObject collection = Store.Of("SMS_Collection").Find(ServerStore.Having("CollectionID", collectionId));
            List<WqlResultObject> devices = Store.Of("SMS_FullCollectionMembership").FindAll(ServerStore.Having("CollectionID", collectionId));
            string[] views = { "SMS_AdvertisementInfo", "SMS_ClassicDeploymentStatus", "SMS_ClassicDeploymentAssetDetails" };
            foreach (string view in views)
            {
                Store.Of(view).RemoveAll(ServerStore.Having("AdvertisementID", advertisement.Value("AdvertisementID")));
            }
            IResultObject info = CreateInstance("SMS_AdvertisementInfo");
            info["PackageType"].IntegerValue = taskSequence != null ? 4 : 0;
            info["PresentTime"].ObjectValue = advertisement.Value("PresentTime");
            IResultObject status = CreateInstance("SMS_ClassicDeploymentStatus");
            status["NumberTargeted"].IntegerValue = devices.Count;
            List<IResultObject> rows = new List<IResultObject> { info, status };
            foreach (WqlResultObject device in devices)
            {
                IResultObject row = CreateInstance("SMS_ClassicDeploymentAssetDetails");
                row["DeviceName"].StringValue = device["Name"].StringValue;
                row["StatusDescription"].StringValue = "Unknown";
                rows.Add(row);
            }
            foreach (IResultObject row in rows)
            {
                row["AdvertisementID"].StringValue = advertisement["AdvertisementID"].StringValue;
                row["PackageID"].StringValue = advertisement["PackageID"].StringValue;
                row["PackageName"].StringValue = package == null ? null : package["Name"].StringValue;
                row["CollectionID"].StringValue = advertisement["CollectionID"].StringValue;
                row["CollectionName"].StringValue = collection == null ? null : collection["Name"].StringValue;
                row.Put();
            }
        }

        /// <summary>The server fills in the assigned baseline's unique ID and the collection name.</summary>
        private void CompleteBaselineAssignment(WqlResultObject assignment)
        {
            int[] assigned = assignment["AssignedCIs"].IntegerArrayValue;
            WqlResultObject ci = assigned == null || assigned.Length == 0 ? null : Store.Of("SMS_ConfigurationItem").Find(ServerStore.Having("CI_ID", assigned[0]));
            if (ci != null)
            {
                assignment["AssignedCI_UniqueID"].StringValue = ci["CI_UniqueID"].StringValue;
            }
            string collectionId = assignment["TargetCollectionID"].StringValue;
            WqlResultObject collection = Store.Of("SMS_Collection").Find(ServerStore.Having("CollectionID", collectionId));
            if (collection != null)
            {
                assignment["CollectionName"].StringValue = collection["Name"].StringValue;
            }
        }
    }

    /// <summary>
    /// The state of one named server, shared by every connection to that name in the process; a
    /// name is taken up to its first dot, so "srv01" and "srv01.corp.local" are the same server.
    /// </summary>
    internal sealed partial class ServerStore
    {
        private static readonly Dictionary<string, ServerStore> Servers = new Dictionary<string, ServerStore>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<WqlResultObject>> classes = new Dictionary<string, List<WqlResultObject>>(StringComparer.OrdinalIgnoreCase);
        private int counter;

        /// <summary>Object models (configuration items, applications) by unique ID "scope/logical name".</summary>
        internal readonly Dictionary<string, object> Models = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal readonly string AuthoringScopeId = "ScopeId_" + Guid.NewGuid().ToString("D").ToUpperInvariant();

        internal static ServerStore Open(string serverName)
        {
            if (string.IsNullOrWhiteSpace(serverName))
            {
                throw new SmsException("No server name was given.");
            }
            string shortName = serverName.Split('.')[0];
            lock (Servers)
            {
                ServerStore store;
                if (!Servers.TryGetValue(shortName, out store))
                {
                    store = new ServerStore();
                    store.Install(serverName);
                    Servers[shortName] = store;
                }
                return store;
            }
        }

        /// <summary>The code of the site stored as SMS_Site.</summary>
        internal string SiteCode
        {
            get { return Of("SMS_Site").First()["SiteCode"].StringValue; }
        }

        internal List<WqlResultObject> Of(string className)
        {
            List<WqlResultObject> records;
            if (!classes.TryGetValue(className, out records))
            {
                records = new List<WqlResultObject>();
                classes[className] = records;
            }
            return records;
        }

        /// <summary>Whether an instance has the values (property name, value, ...), each compared as WQL '=' compares.</summary>
        internal static Predicate<WqlResultObject> Having(params object[] namesAndValues)
        {
            return record => Enumerable.Range(0, namesAndValues.Length / 2).All(i => Wql.Equal(record.Value((string)namesAndValues[2 * i]), namesAndValues[2 * i + 1]));
        }

        internal int NextNumber()
        {
            return ++counter;
        }

        /// <summary>A new site-prefixed ID such as "ABC00012".</summary>
        internal string NewSiteId()
        {
            return SiteCode + NextNumber().ToString("X5", CultureInfo.InvariantCulture);
        }
    }
}

namespace Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine
{
    /// <summary>An instance, embedded object or class object; a copy until Put writes it to the server.</summary>
    public class WqlResultObject : IResultObject
    {
        private readonly ConnectionManagerBase connection;
        private Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private WqlResultObject origin;
        private List<GenericsItem> generics;

        internal WqlResultObject(ConnectionManagerBase connection, string className)
        {
            this.connection = connection;
            ClassName = className;
            EmbeddedProperties = new Dictionary<string, IResultObject>();
        }

        internal string ClassName { get; private set; }

        public ResultProperty this[string propertyName] => new ResultProperty(properties, propertyName);
        public Dictionary<string, IResultObject> EmbeddedProperties { get; set; }
        public ConnectionManagerBase ConnectionManager => connection;
        public List<GenericsItem> GenericsArray => generics;

        public Dictionary<string, string> PropertyList
        {
            get { return properties.Where(p => p.Value != null).ToDictionary(p => p.Key, p => Wql.Format(p.Value), StringComparer.OrdinalIgnoreCase); }
        }

        internal object Value(string propertyName)
        {
            object value;
            return properties.TryGetValue(propertyName, out value) ? value : null;
        }

        internal WqlResultObject CopyFor(ConnectionManagerBase owner)
        {
            WqlResultObject copy = new WqlResultObject(owner, ClassName);
            copy.CopyFrom(this);
            copy.origin = this;
            return copy;
        }

        internal WqlResultObject Project(ConnectionManagerBase owner, IList<string> columns, List<WqlResultObject> joined)
        {
            WqlResultObject copy = CopyFor(owner);
            if (columns != null)
            {
                copy.properties = properties.Where(p => columns.Contains(p.Key, StringComparer.OrdinalIgnoreCase)).ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);
            }
            if (joined != null)
            {
                copy.generics = joined.OrderBy(j => j.ClassName, StringComparer.OrdinalIgnoreCase).Select(j => new GenericsItem(j.CopyFor(owner))).ToList();
            }
            return copy;
        }

        internal void CopyFrom(WqlResultObject source)
        {
            properties = new Dictionary<string, object>(source.properties, StringComparer.OrdinalIgnoreCase);
            EmbeddedProperties = new Dictionary<string, IResultObject>(source.EmbeddedProperties);
        }

        public void Put()
        {
            origin = connection.PutInstance(this, origin);
        }

        public void Get()
        {
            if (origin != null)
            {
                CopyFrom(origin);
            }
        }

        public void Delete()
        {
            if (origin != null)
            {
                connection.Store.Of(ClassName).Remove(origin);
                origin = null;
            }
        }

        public List<IResultObject> GetArrayItems(string propertyName)
        {
            List<IResultObject> items = Value(propertyName) as List<IResultObject>;
            return items == null ? new List<IResultObject>() : new List<IResultObject>(items);
        }

        public void SetArrayItems(string propertyName, List<IResultObject> items)
        {
            properties[propertyName] = new List<IResultObject>(items);
        }

        public void SetSingleItem(string propertyName, IResultObject item)
        {
            properties[propertyName] = item;
        }

        public IResultObject ExecuteMethod(string methodName, Dictionary<string, object> inParams)
        {
            return connection.RunMethod(ClassName, methodName, this, inParams);
        }

        public IEnumerator<IResultObject> GetEnumerator()
        {
            yield return this;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>The object holds no server resources; nothing to release.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>The rows of a query; single-object members answer for the first row.</summary>
    public class WqlQueryResultsObject : IResultObject
    {
        private readonly List<WqlResultObject> rows;

        internal WqlQueryResultsObject(List<WqlResultObject> rows)
        {
            this.rows = rows;
        }

        private IResultObject First => rows.First();

        public ResultProperty this[string propertyName] => First[propertyName];
        public Dictionary<string, string> PropertyList => First.PropertyList;
        public Dictionary<string, IResultObject> EmbeddedProperties { get => First.EmbeddedProperties; set => First.EmbeddedProperties = value; }
        public List<GenericsItem> GenericsArray => First.GenericsArray;
        public ConnectionManagerBase ConnectionManager => First.ConnectionManager;
        public void Put() => First.Put();
        public void Get() => First.Get();
        public void Delete() => First.Delete();
        public List<IResultObject> GetArrayItems(string propertyName) => First.GetArrayItems(propertyName);
        public void SetArrayItems(string propertyName, List<IResultObject> items) => First.SetArrayItems(propertyName, items);
        public void SetSingleItem(string propertyName, IResultObject item) => First.SetSingleItem(propertyName, item);
        public IResultObject ExecuteMethod(string methodName, Dictionary<string, object> inParams) => First.ExecuteMethod(methodName, inParams);

        /// <summary>Past the last row Current stays on it, as the provider's enumerator does (callers read the last row so).</summary>
        public IEnumerator<IResultObject> GetEnumerator()
        {
            foreach (WqlResultObject row in rows)
            {
                yield return row;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            rows.Clear();
        }
    }

    /// <summary>Connection to a named in-memory server.</summary>
    public class WqlConnectionManager : ConnectionManagerBase
    {
        public WqlConnectionManager()
        {
        }

        public void Connect(string serverName)
        {
            // In this stub, Connect only finds or creates an in-memory store keyed by the name
            // before its first dot. The real WqlConnectionManager.Connect opens a WMI connection
            // to the SMS Provider on that server and fails when the server cannot be reached.
            Open(serverName);
        }

        public void Close()
        {
            Release();
        }

        /// <summary>The class itself, for calling its static methods.</summary>
        public IResultObject GetClassObject(string className)
        {
            // This stub returns a new blank instance of the class rather than the class definition
            // that the real GetClassObject fetches from WMI. That is enough here only because
            // RunMethod ignores the target for the static methods it supports.
            return CreateInstance(className);
        }
    }
}
