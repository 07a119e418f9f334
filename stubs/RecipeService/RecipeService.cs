// Stand-in for the recipe web service: a small HTTP server on 127.0.0.1 that serves the recipe
// manifest, each recipe's package (a zip of its shipped folder, signed at start with the shipped
// test key) with its signature, the signing certificate, the latest version of a recipe, and at
// its base address the stand-in's recipe page (data/index.html), whose script calls RecipeManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json.Linq;

namespace RecipeService
{
    public sealed class RecipeService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

        /// <summary>Base address ending in "/", the value RECIPE_ENV takes.</summary>
        public string BaseUri { get; private set; }

        /// <summary>Starts the service on a free port of 127.0.0.1, serving the data folder copied beside it (RecipeServiceData).</summary>
        public static RecipeService Start()
        {
            return new RecipeService(Path.Combine(Path.GetDirectoryName(new Uri(typeof(RecipeService).Assembly.CodeBase).LocalPath), "RecipeServiceData"));
        }

        private RecipeService(string data)
        {
            string manifest = File.ReadAllText(Path.Combine(data, "manifest.json"));
            files["api/recipes"] = Encoding.UTF8.GetBytes(manifest);
            files[""] = File.ReadAllBytes(Path.Combine(data, "index.html"));
            using (X509Certificate2 cert = new X509Certificate2(Path.Combine(data, "signing.pfx"), "recipe", X509KeyStorageFlags.Exportable))
            using (RSA key = cert.GetRSAPrivateKey())
            {
                files["cert/recipe.cer"] = cert.RawData;
                foreach (JToken recipe in JObject.Parse(manifest)["recipes"])
                {
                    string id = (string)recipe["id"];
                    byte[] package = Zip(Path.Combine(data, "recipes", id));
                    files[(string)recipe["package"]] = package;
                    files[(string)recipe["package"] + ".sig"] = key.SignData(package, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    files["api/latest/" + id] = Encoding.UTF8.GetBytes(new JObject { ["latest"] = recipe["latest"] }.ToString());
                }
            }
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUri = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(BaseUri);
            listener.Start();
            listener.BeginGetContext(Serve, null);
        }

        private static byte[] Zip(string folder)
        {
            MemoryStream stream = new MemoryStream();
            using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    using (Stream entry = zip.CreateEntry(file.Substring(folder.Length + 1).Replace('\\', '/')).Open())
                    {
                        byte[] content = File.ReadAllBytes(file);
                        entry.Write(content, 0, content.Length);
                    }
                }
            }
            return stream.ToArray();
        }

        private void Serve(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(Serve, null);
            }
            catch (Exception)
            {
                // The listener was stopped.
                return;
            }
            byte[] body;
            using (HttpListenerResponse response = context.Response)
            {
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                if (files.TryGetValue(path, out body))
                {
                    if (path.Length == 0)
                    {
                        response.ContentType = "text/html; charset=utf-8";
                    }
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        public static void Main()
        {
            using (RecipeService service = Start())
            {
                Console.WriteLine("RECIPE_ENV=" + service.BaseUri);
                Console.WriteLine("Press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
