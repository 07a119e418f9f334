// Stand-in for Microsoft.Management.Infrastructure, written from the project's callers: a CIM
// instance as Get-CimInstance returns it, its properties readable by name.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Management.Infrastructure.Generic;

namespace Microsoft.Management.Infrastructure
{
    /// <summary>An instance of a CIM class: its properties by name.</summary>
    public sealed class CimInstance
    {
        public CimInstance(IEnumerable<CimProperty> properties)
        {
            CimInstanceProperties = new CimReadOnlyKeyedCollection<CimProperty>(properties.ToDictionary(p => p.Name, System.StringComparer.OrdinalIgnoreCase));
        }

        public CimReadOnlyKeyedCollection<CimProperty> CimInstanceProperties { get; private set; }
    }

    /// <summary>One property of a CIM instance.</summary>
    public sealed class CimProperty
    {
        public CimProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }
}

namespace Microsoft.Management.Infrastructure.Generic
{
    /// <summary>Items by name; a name that is not there gives null.</summary>
    public class CimReadOnlyKeyedCollection<T> where T : class
    {
        private readonly Dictionary<string, T> items;

        internal CimReadOnlyKeyedCollection(Dictionary<string, T> items)
        {
            this.items = items;
        }

        public T this[string itemName]
        {
            get { T item; return items.TryGetValue(itemName, out item) ? item : null; }
        }
    }
}
