using System;
using System.Collections.Generic;
using IXVEVO.ManageabilityData.Interfaces;

namespace IXVEVO.Server.MIK.Report
{
    /// <summary>
    /// A device of a report: its inventory summary and the class properties its criteria showed
    /// ("Class.Property"). Devices are the same device when their IDs are equal.
    /// </summary>
    public class DeviceInformation
    {
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string Model { get; set; }
        public string Processor { get; set; }
        public string SerialNumber { get; set; }
        public string OSName { get; set; }
        public string OSVersion { get; set; }
        public string PhysicalMemorySize { get; set; }
        public Dictionary<string, HardwareInventoryPropertyValue> AdditionalProperties { get; } = new Dictionary<string, HardwareInventoryPropertyValue>();

        public override bool Equals(object obj)
        {
            DeviceInformation other = obj as DeviceInformation;
            return other != null && other.DeviceId == DeviceId;
        }

        public override int GetHashCode()
        {
            return DeviceId == null ? 0 : DeviceId.GetHashCode();
        }
    }

    public class HardwareInventoryPropertyValue
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>The devices a hardware inventory result view shows.</summary>
    public class DeviceInformationList
    {
        public List<DeviceInformation> DeviceInfoList { get; set; }
    }

    public enum BiosPasswordResultStatus
    {
        Unknown,
        Set,
        NotSet
    }

    /// <summary>A device's compliance with the policy: from its latest compliance record.</summary>
    public class DeviceComplianceStatus
    {
        public bool Status { get; set; }
        public DateTime ComplianceStartTime { get; set; }
        public string CI_ModelName { get; set; }
    }

    public class DeviceComplianceInformation
    {
        public DeviceComplianceStatus ComplianceStatus { get; set; }
        public DeviceInformation DeviceInfo { get; set; }
    }

    /// <summary>A platform of a collection: the baseboard's product (system ID) and the model name.</summary>
    [Serializable]
    public class ComputerProduct
    {
        public ComputerProduct(string baseboardProductId, string modelName)
        {
            BaseboardProductId = baseboardProductId;
            ModelName = modelName;
        }

        public string BaseboardProductId { get; private set; }
        public string ModelName { get; private set; }

        public override bool Equals(object obj)
        {
            ComputerProduct other = obj as ComputerProduct;
            return other != null && other.BaseboardProductId == BaseboardProductId && other.ModelName == ModelName;
        }

        public override int GetHashCode()
        {
            return (BaseboardProductId + "|" + ModelName).GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", ModelName, BaseboardProductId);
        }
    }

    /// <summary>A security bulletin as the report lists it; bulletins with the same title are the same bulletin.</summary>
    [Serializable]
    public class BulletinInformation
    {
        public BulletinInformation(IAdvisory advisory)
        {
            Title = advisory.FullTitle;
            Types = string.Join(" ", advisory.Types);
            ProductCount = advisory.Systems.Length;
            LastUpdateTime = advisory.LastUpdated;
            Softpaqs = string.Join(" ", advisory.Softpaqs);
        }

        public string Title { get; private set; }
        public string Types { get; private set; }
        public int ProductCount { get; private set; }
        public DateTime LastUpdateTime { get; private set; }
        public string Softpaqs { get; private set; }

        public override bool Equals(object obj)
        {
            BulletinInformation other = obj as BulletinInformation;
            return other != null && other.Title == Title;
        }

        public override int GetHashCode()
        {
            return Title == null ? 0 : Title.GetHashCode();
        }
    }
}
