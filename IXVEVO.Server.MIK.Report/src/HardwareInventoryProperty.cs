/*
 * Describes a hardware inventory property as a name and data type with a string value, and groups
 * such properties under a class id and name.
 */
using System;

namespace IXVEVO.Server.MIK.Report
{
    [Serializable]
    public class HardwareInventoryProperty
    {
        public HardwareInventoryProperty(string name, HardwareInventoryPropertyDataType dataType)
        {
            Name = name;
            DataType = dataType;
        }
        /// <summary>
        /// Copies Value as well, unlike binary serialization, which drops it.
        /// </summary>
        public HardwareInventoryProperty(HardwareInventoryProperty property)
        {
            this.Name = property.Name;
            this.DataType = property.DataType;
            this.Value = property.Value;
        }
        public string Name { get; private set; }
        public HardwareInventoryPropertyDataType DataType { get; private set; }
        /// <summary>
        /// Not serialized, so an instance read back from a binary stream has a null Value.
        /// </summary>
        [NonSerialized]
        public string Value;

        public override string ToString()
        {
            return Name;
        }
    }

    public class HardwareInventoryClass
    {
        public HardwareInventoryClass(string id, string name, System.Collections.Generic.List<HardwareInventoryProperty> properties)
        {
            Id = id;
            Name = name;
            // The list is stored by reference, so later changes the caller makes to it show up
            // here.
            Properties = properties;
        }
        public string Id { get; private set; }
        public string Name { get; private set; }
        public System.Collections.Generic.List<HardwareInventoryProperty> Properties { get; private set; }
    }
}
