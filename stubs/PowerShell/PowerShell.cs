// Stand-in for System.Management.Automation (PowerShell), written from the project's callers: it
// runs the pipeline the report code builds, Get-CimInstance -ComputerName -Namespace -ClassName
// -Filter [| Get-CimInstance], against the in-memory management server of that computer name.
// The stand-in server has one provider namespace, so -Namespace is not looked at.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.Management.Infrastructure;

namespace System.Management.Automation
{
    /// <summary>A pipeline of commands, each with its named parameters.</summary>
    public sealed class PowerShell
    {
        private readonly List<KeyValuePair<string, Dictionary<string, object>>> commands = new List<KeyValuePair<string, Dictionary<string, object>>>();

        private PowerShell()
        {
        }

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddCommand(string cmdlet)
        {
            commands.Add(new KeyValuePair<string, Dictionary<string, object>>(cmdlet, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)));
            return this;
        }

        public PowerShell AddParameter(string parameterName, object value)
        {
            commands.Last().Value[parameterName] = value;
            return this;
        }

        /// <summary>Runs the commands in order, each taking the output of the one before.</summary>
        public Collection<PSObject> Invoke()
        {
            List<CimInstance> output = null;
            foreach (KeyValuePair<string, Dictionary<string, object>> command in commands)
            {
                if (!command.Key.Equals("Get-CimInstance", StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException(string.Format("The term '{0}' is not recognized as the name of a cmdlet.", command.Key));
                }
                output = GetCimInstance(command.Value, output);
            }
            return new Collection<PSObject>((output ?? new List<CimInstance>()).Select(instance => new PSObject(instance)).ToList());
        }

        /// <summary>
        /// With -ClassName: the server's instances of that class that pass -Filter (WQL). With piped
        /// instances: each one re-read; the stand-in's instances already carry every property.
        /// </summary>
        private static List<CimInstance> GetCimInstance(Dictionary<string, object> parameters, List<CimInstance> input)
        {
            object className;
            if (!parameters.TryGetValue("ClassName", out className))
            {
                return input ?? new List<CimInstance>();
            }
            object computerName, filter;
            WqlConnectionManager connection = new WqlConnectionManager();
            connection.Connect(parameters.TryGetValue("ComputerName", out computerName) ? (string)computerName : "localhost");
            string query = "SELECT * FROM " + className + (parameters.TryGetValue("Filter", out filter) ? " WHERE " + filter : "");
            return connection.QueryProcessor.ExecuteQuery(query).Select(ToCimInstance).ToList();
        }

        /// <summary>The instance's properties; arrays of embedded objects become instance arrays.</summary>
        private static CimInstance ToCimInstance(IResultObject item)
        {
            return new CimInstance(item.PropertyList.Keys.Select(name =>
            {
                object value = item[name].ObjectValue;
                List<IResultObject> embedded = value as List<IResultObject>;
                return new CimProperty(name, embedded == null ? value : embedded.Select(ToCimInstance).ToArray());
            }));
        }
    }

    /// <summary>An object in the pipeline, its properties adapted by name.</summary>
    public sealed class PSObject
    {
        public PSObject(CimInstance instance)
        {
            Properties = new PSMemberInfoCollection<PSPropertyInfo>(name =>
            {
                CimProperty property = instance.CimInstanceProperties[name];
                return property == null ? null : new PSPropertyInfo(property.Value);
            });
        }

        public PSMemberInfoCollection<PSPropertyInfo> Properties { get; private set; }
    }

    /// <summary>Members by name; a name that is not there gives null.</summary>
    public sealed class PSMemberInfoCollection<T>
    {
        private readonly Func<string, T> find;

        internal PSMemberInfoCollection(Func<string, T> find)
        {
            this.find = find;
        }

        public T this[string name] => find(name);
    }

    /// <summary>A property's value.</summary>
    public sealed class PSPropertyInfo
    {
        internal PSPropertyInfo(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }
}
