// Stand-in for the management server's SDK (application model and its console wrapper), written
// from the project's callers. The model keeps what the code puts in it; the wrapper's result
// object, once prepared and Put, is an SMS_Application instance on the in-memory server, and the
// model itself stays with the server so WrapExisting gives it back.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.ConfigurationManagement.ApplicationManagement;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Rules;

namespace Microsoft.ConfigurationManagement.ApplicationManagement
{
    public enum ContentHandlingMode
    {
        Download,
        DoNothing,
    }

    public enum DetectionMethod
    {
        Enhanced,
    }

    public enum ExecutionContext
    {
        System,
    }

    public enum UserInteractionMode
    {
        Hidden,
    }

    /// <summary>An object of the model known by authoring scope, name and version.</summary>
    public abstract class NamedObject
    {
        public string Scope { get; internal set; }
        public string Name { get; internal set; }
        public int? Version { get; internal set; }
    }

    public class Application : NamedObject
    {
        public Application()
        {
            DisplayInfo = new AppDisplayInfoCollection();
            DeploymentTypes = new List<DeploymentType>();
        }

        public string Title { get; set; }
        public AppDisplayInfoCollection DisplayInfo { get; private set; }
        public List<DeploymentType> DeploymentTypes { get; private set; }
    }

    public class AppDisplayInfo
    {
        public string Language { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }

    public class AppDisplayInfoCollection : Collection<AppDisplayInfo>
    {
        public string DefaultLanguage { get; set; }
    }

    public class DeploymentType
    {
        /// <summary>
        /// The technology and hostType arguments are ignored here, and the stub has no Technology
        /// property, unlike the SDK's DeploymentType, which records the technology it is created
        /// with.
        /// </summary>
        public DeploymentType(Installer installer, string technology, string hostType)
        {
            Installer = installer;
        }

        public Installer Installer { get; private set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }

    /// <summary>How a deployment type installs: command line, content and detection.</summary>
    public abstract class Installer
    {
        protected Installer()
        {
            Contents = new List<Content>();
        }

        public bool RequiresElevatedRights { get; set; }
        public string InstallCommandLine { get; set; }
        public DetectionMethod DetectionMethod { get; set; }
        public EnhancedDetectionMethod EnhancedDetectionMethod { get; set; }
        public UserInteractionMode UserInteractionMode { get; set; }
        public ExecutionContext ExecutionContext { get; set; }
        public int ExecuteTime { get; set; }
        public List<Content> Contents { get; private set; }
        public ContentRef InstallContent { get; set; }
    }

    public class MsiInstaller : Installer
    {
    }

    public class ScriptInstaller : Installer
    {
    }

    public class EnhancedDetectionMethod
    {
        public EnhancedDetectionMethod()
        {
            Settings = new List<SimpleSetting>();
        }

        public List<SimpleSetting> Settings { get; private set; }
        public Rule Rule { get; set; }
    }

    public class Content
    {
        public string Location { get; set; }
        public ContentHandlingMode OnFastNetwork { get; set; }
        public ContentHandlingMode OnSlowNetwork { get; set; }
        public bool FallbackToUnprotectedDP { get; set; }
    }

    public class ContentRef
    {
        public ContentRef(Content content)
        {
            Content = content;
        }

        public Content Content { get; private set; }
    }

    public static class ContentImporter
    {
        /// <summary>Content for the files of an existing folder.</summary>
        public static Content CreateContentFromFolder(string folder)
        {
            if (!Directory.Exists(folder))
            {
                throw new DirectoryNotFoundException(folder);
            }
            // This stub records only the folder path as Location and adds none of the folder's
            // files, while the SDK's importer lists each file of the folder in the content it
            // returns.
            return new Content { Location = folder };
        }
    }
}

namespace Microsoft.ConfigurationManagement.AdminConsole.AppManFoundation
{
    /// <summary>Pairs a model object with the SMS_Application instance that stores it.</summary>
    public class AppManWrapper
    {
        private AppManWrapper(IResultObject resultObject, NamedObject model)
        {
            InnerResultObject = resultObject;
            InnerAppManObject = model;
        }

        public NamedObject InnerAppManObject { get; set; }
        public IResultObject InnerResultObject { get; internal set; }

        public static AppManWrapper Create(ConnectionManagerBase connection, ApplicationFactory factory)
        {
            return new AppManWrapper(connection.CreateInstance("SMS_Application"), null);
        }

        public static AppManWrapper WrapExisting(IResultObject resultObject, ApplicationFactory factory)
        {
            object model;
            resultObject.ConnectionManager.Store.Models.TryGetValue(resultObject["CI_UniqueID"].StringValue ?? string.Empty, out model);
            return new AppManWrapper(resultObject, model as NamedObject);
        }
    }

    public class ApplicationFactory
    {
        /// <summary>
        /// Writes the model into the wrapper's SMS_Application instance as a new revision; a new
        /// application gets the server's authoring scope, a name and an instance of its own, and
        /// each content of its deployment types gets an SMS_ObjectContentInfo package.
        /// </summary>
        public void PrepareResultObject(AppManWrapper wrapper)
        {
            global::Microsoft.ConfigurationManagement.ApplicationManagement.Application application = (global::Microsoft.ConfigurationManagement.ApplicationManagement.Application)wrapper.InnerAppManObject;
            ConnectionManagerBase connection = wrapper.InnerResultObject.ConnectionManager;
            ServerStore store = connection.Store;
            if (application.Scope == null)
            {
                application.Scope = store.AuthoringScopeId;
                application.Name = "Application_" + Guid.NewGuid().ToString("D");
                wrapper.InnerResultObject = connection.CreateInstance("SMS_Application");
            }
            application.Version = application.Version.GetValueOrDefault() + 1;
            string uniqueId = application.Scope + "/" + application.Name;
            // Unlike the SDK's factory, which serializes the model into the instance's
            // SDMPackageXML property, this stub writes no SDMPackageXML and instead keeps the
            // model object in the store's Models under its unique ID, which is how WrapExisting
            // finds it again.
            store.Models[uniqueId] = application;
            IResultObject stored = store.Of("SMS_Application").Find(ServerStore.Having("CI_UniqueID", uniqueId));
            if (stored != null && wrapper.InnerResultObject["CI_UniqueID"].StringValue != uniqueId)
            {
                wrapper.InnerResultObject = ((ManagementProvider.WqlQueryEngine.WqlResultObject)stored).CopyFor(connection);
            }
            IResultObject result = wrapper.InnerResultObject;
            result["CI_UniqueID"].StringValue = uniqueId;
            result["ModelName"].StringValue = uniqueId;
            result["LocalizedDisplayName"].StringValue = application.Title;
            result["IsLatest"].BooleanValue = true;
            bool hasContent = application.DeploymentTypes.Any(d => d.Installer.Contents.Count > 0);
            if (hasContent && !store.Of("SMS_ObjectContentInfo").Exists(ServerStore.Having("ObjectID", uniqueId)))
            {
                IResultObject contentInfo = connection.CreateInstance("SMS_ObjectContentInfo");
                contentInfo["ObjectID"].StringValue = uniqueId;
                contentInfo["PackageID"].StringValue = store.NewSiteId();
                contentInfo.Put();
            }
        }
    }
}

namespace Microsoft.ConfigurationManagement.AdminConsole
{
    /// <summary>The console's dialog base: the host hands it its connection and custom data.</summary>
    public class SmsCustomDialog : System.Windows.Forms.Form
    {
        public ConnectionManagerBase ConnectionManager { get; set; }
        public string CustomFormData { get; set; }
    }
}
