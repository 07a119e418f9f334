using IXVEVO.Server.MIK.Logger;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;

namespace IXVEVO.Server.MIK.Recipe.Management
{
    /// <summary>
    /// Downloads signed recipe packages (a zip, with its RSA SHA-256 signature at the package URL
    /// plus ".sig") into the recipe store, one at a time through one shared web client.
    /// </summary>
    public class PackageManager
    {
        private static ILogger log = LogService.GetInstance();
        public static WebClient client = new WebClient();
        // Downloads waiting or running, by recipe id; shared so any manager can cancel them.
        private static ConcurrentDictionary<string, CancellationTokenSource> downloads = new ConcurrentDictionary<string, CancellationTokenSource>();
        private readonly string recipePath;

        public PackageManager(string recipePath)
        {
            this.recipePath = recipePath;
        }

        /// <summary>
        /// Downloads the package of a recipe, checks its signature with the stored certificate
        /// and unpacks it to the recipe's folder. Progress goes to progress(id, percent).
        /// </summary>
        public bool FileDownload(string uri, string id, string certURL, Action<string, string> progress, IWebProxy proxy)
        {
            CancellationTokenSource cancel = new CancellationTokenSource();
            downloads[id] = cancel;
            try
            {
                lock (client)
                {
                    cancel.Token.ThrowIfCancellationRequested();
                    DownloadProgressChangedEventHandler onProgress = (s, e) => progress?.Invoke(id, e.ProgressPercentage.ToString());
                    client.Proxy = proxy ?? WebRequest.DefaultWebProxy;
                    client.DownloadProgressChanged += onProgress;
                    byte[] data;
                    try
                    {
                        using (cancel.Token.Register(() => client.CancelAsync()))
                        {
                            data = client.DownloadDataTaskAsync(uri).Result;
                        }
                    }
                    finally
                    {
                        client.DownloadProgressChanged -= onProgress;
                    }
                    // certURL only names where the certificate came from; the signature is checked
                    // against the certificate stored last.
                    if (!new CertManager().Verify(data, client.DownloadData(uri + ".sig")))
                    {
                        log.Error("Recipe package signature does not match the certificate from " + certURL + ": " + id);
                        return false;
                    }
                    Unpack(data, Path.Combine(recipePath, id));
                }
                progress?.Invoke(id, "100");
                return true;
            }
            catch (Exception e)
            {
                log.Error("Download of recipe " + id + " failed: " + e.ToString());
                return false;
            }
            finally
            {
                downloads.TryRemove(id, out cancel);
            }
        }

        private static void Unpack(byte[] data, string folder)
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
            string root = Path.GetFullPath(folder) + Path.DirectorySeparatorChar;
            using (ZipArchive zip = new ZipArchive(new MemoryStream(data)))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string target = Path.GetFullPath(Path.Combine(root, entry.FullName));
                    // An entry naming a place outside the recipe's folder stops the unpacking.
                    if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidDataException("Package entry outside the recipe folder: " + entry.FullName);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (entry.Name.Length > 0)
                    {
                        entry.ExtractToFile(target, true);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels the download of a recipe when cancel is "true".
        /// </summary>
        public void CancelDownloadAsync(string id, string cancel)
        {
            CancellationTokenSource download;
            if (bool.Parse(cancel) && downloads.TryGetValue(id, out download))
            {
                download.Cancel();
                log.Info("Download cancelled: " + id);
            }
        }

        public static void CancelAllDownload()
        {
            foreach (CancellationTokenSource download in downloads.Values)
            {
                download.Cancel();
            }
        }

        public bool Delete(string id)
        {
            try
            {
                Directory.Delete(Path.Combine(recipePath, id), true);
                return true;
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
                return false;
            }
        }

        public string ReadFile(string path)
        {
            return File.ReadAllText(path);
        }
    }
}
