// Stand-in for the maker's IXVEVO.ManageabilityData library, written from the project's callers:
// the supported-platform and advisory services, answered from the data file this project embeds
// (ManageabilityData.xml). No network is used.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using IXVEVO.ManageabilityData.Interfaces;

namespace IXVEVO.ManageabilityData
{
    /// <summary>Where the services take their data from; the stand-in's online source is its data file.</summary>
    public enum DataSource
    {
        Online
    }

    /// <summary>Which revision of each advisory is given: the latest.</summary>
    public enum AdvisoryWorkflow
    {
        Latest
    }

    /// <summary>Which advisories are given for the systems asked: those affecting them.</summary>
    public enum AdvisoryOperation
    {
        Affected
    }

    /// <summary>The identity of the calling application, sent with requests (the stand-in sends none).</summary>
    public sealed class Client
    {
        private Client()
        {
        }

        public static Client Instance { get; } = new Client();

        public string ApplicationShortName { get; set; }
        public Version ApplicationVersion { get; set; }
        public string UserAgent { get; set; }
    }

    /// <summary>What an advisory request asks for.</summary>
    public sealed class AdvisoryRequestParam
    {
        public AdvisoryWorkflow Workflow { get; set; }
        public AdvisoryOperation Operation { get; set; }
    }

    public static class PlatformArrayMethods
    {
        /// <summary>
        /// The product names of the platforms with that baseboard system ID, the one equal to the
        /// model name first.
        /// </summary>
        public static IProductNameInfo[] ToProductNameInfo(IPlatform[] platforms, string systemId, string productName)
        {
            return platforms.Where(p => string.Equals(p.SystemId, systemId, StringComparison.OrdinalIgnoreCase))
                .SelectMany(p => p.ProductNames)
                .OrderBy(n => string.Equals(n.Name, productName, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                .ToArray();
        }
    }

    /// <summary>The data file, read once.</summary>
    internal static class DataFile
    {
        private static readonly Lazy<XDocument> Document = new Lazy<XDocument>(() =>
        {
            using (var stream = typeof(DataFile).Assembly.GetManifestResourceStream("IXVEVO.ManageabilityData.ManageabilityData.xml"))
            {
                return XDocument.Load(stream);
            }
        });

        internal static IEnumerable<XElement> Elements(string name)
        {
            return Document.Value.Root.Elements(name);
        }
    }

    internal sealed class ProductNameInfo : IProductNameInfo
    {
        public string Name { get; set; }
    }

    internal sealed class Platform : IPlatform
    {
        public string SystemId { get; set; }
        public IProductNameInfo[] ProductNames { get; set; }
    }

    internal sealed class Advisory : IAdvisory
    {
        public string Id { get; set; }
        public int Revision { get; set; }
        public string FullTitle { get; set; }
        public string[] Types { get; set; }
        public string[] Systems { get; set; }
        public DateTime LastUpdated { get; set; }
        public string[] Softpaqs { get; set; }
    }

    internal sealed class SupportedPlatformListService : ISupportedPlatformListService
    {
        /// <summary>All the platforms (the caller asks with no system ID and no product name).</summary>
        public Task<IPlatform[]> GetAsync(string systemId, string productName)
        {
            IPlatform[] platforms = DataFile.Elements("Platform")
                .Select(p => new Platform { SystemId = (string)p.Attribute("SystemId"), ProductNames = p.Elements("ProductName").Select(n => (IProductNameInfo)new ProductNameInfo { Name = n.Value }).ToArray() })
                .ToArray<IPlatform>();
            return Task.FromResult(platforms);
        }
    }

    internal sealed class AdvisoryService : IAdvisoryService
    {
        public AdvisoryRequestParam RequestParam { get; } = new AdvisoryRequestParam();

        /// <summary>The latest revision of each advisory that affects one of the systems.</summary>
        public Task<IAdvisory[]> GetAsync(string[] systemNames)
        {
            IAdvisory[] advisories = DataFile.Elements("Advisory")
                .Select(a => new Advisory
                {
                    Id = (string)a.Attribute("Id"),
                    Revision = (int)a.Attribute("Revision"),
                    FullTitle = (string)a.Attribute("FullTitle"),
                    Types = Words(a, "Types"),
                    Softpaqs = Words(a, "Softpaqs"),
                    LastUpdated = DateTime.Parse((string)a.Attribute("Updated"), CultureInfo.InvariantCulture),
                    Systems = a.Elements("System").Select(s => s.Value).ToArray()
                })
                .GroupBy(a => a.Id)
                .Select(g => g.OrderByDescending(a => a.Revision).First())
                .Where(a => a.Systems.Intersect(systemNames, StringComparer.OrdinalIgnoreCase).Any())
                .ToArray<IAdvisory>();
            return Task.FromResult(advisories);
        }

        private static string[] Words(XElement element, string attribute)
        {
            return ((string)element.Attribute(attribute) ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}

namespace IXVEVO.ManageabilityData.Factory
{
    public static class SupportedPlatformListServiceFactory
    {
        /// <summary>The platform service; the data file is read at its first request.</summary>
        public static Task<ISupportedPlatformListService> CreateAsync(DataSource dataSource, bool preload)
        {
            return Task.FromResult<ISupportedPlatformListService>(new SupportedPlatformListService());
        }
    }

    public static class AdvisoryServiceFactory
    {
        /// <summary>The advisory service; the data file is read at its first request.</summary>
        public static Task<IAdvisoryService> CreateAsync(DataSource dataSource, bool preload)
        {
            return Task.FromResult<IAdvisoryService>(new AdvisoryService());
        }
    }
}

namespace IXVEVO.ManageabilityData.Interfaces
{
    public interface IProductNameInfo
    {
        string Name { get; }
    }

    public interface IPlatform
    {
        string SystemId { get; }
        IProductNameInfo[] ProductNames { get; }
    }

    public interface IAdvisory
    {
        string FullTitle { get; }
        string[] Types { get; }
        string[] Systems { get; }
        DateTime LastUpdated { get; }
        string[] Softpaqs { get; }
    }

    public interface ISupportedPlatformListService
    {
        Task<IPlatform[]> GetAsync(string systemId, string productName);
    }

    public interface IAdvisoryService
    {
        AdvisoryRequestParam RequestParam { get; }
        Task<IAdvisory[]> GetAsync(string[] systemNames);
    }
}
