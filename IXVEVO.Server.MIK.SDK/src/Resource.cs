using System;
using System.Reflection;
using System.IO;

namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>
    /// This is to expose methods to deal with embedded resources
    /// </summary>
    public class Resource
    {
        /// <summary>
        /// Gets the embedded resource content
        /// </summary>
        /// <returns>Embedded Resource Content</returns>
        public static string GetEmbeddedResourceStreamData(String resourceName)
        {
            // name is as of form "<Assembly>.resources.<FolderPath>.<ResourceName>"
            // e.g IXVEVO.Server.MIK.SDK.resources.psDiscoveryScriptTemplate.ps1
            String resourceData = null;
            // A missing resource gives a null stream, and the StreamReader constructor then
            // throws, so callers get an exception, not the null they check for.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                resourceData = reader.ReadToEnd();
                // Disposal at the end of the using block closes the reader again, and repeating
                // Close has no effect.
                reader.Close();
            }
            return resourceData;
        }

        /// <summary>
        /// Gets the embedded resource names
        /// </summary>
        /// <returns>Embedded Resource Strings</returns>
        public static String[] GetEmbeddedResourceNames()
        {
            // name is as of form "<Assembly>.resources.<FolderPath>.<ResourceName>"
            // e.g IXVEVO.Server.MIK.SDK.resources.psDiscoveryScriptTemplate.ps1
            return Assembly.GetExecutingAssembly().GetManifestResourceNames();
        }
    }
}
