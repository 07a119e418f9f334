/*
 * Starts the recipe service, points RECIPE_ENV at it, picks a fresh temporary recipe folder, and
 * downloads the first catalogue entry through Download. Download repeats DownloadAsync's steps in
 * order: certificate, package, then store entry. Field initialisers run before the constructor
 * body, so the old RECIPE_ENV value is saved before it is replaced. Dispose stops the service,
 * restores the variable, and removes the store entry and the folder.
 */
using System;
using System.IO;
using System.Net;
using IXVEVO.Server.MIK.Recipe.Management;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RecipeDocument = IXVEVO.Server.MIK.Recipe.Management.Recipe;

namespace Security.Tests.Recipe
{
    /// <summary>
    /// The recipe service stand-in on a free port with RECIPE_ENV set to its address (restored on
    /// dispose), a fresh recipe store, and the one recipe it offers downloaded the way
    /// RecipeManager.DownloadAsync does it.
    /// </summary>
    public sealed class RecipeServiceFixture : IDisposable
    {
        /// <summary>
        /// Tests find the downloaded recipe by this id, so it must match the id of the catalogue's
        /// first entry.
        /// </summary>
        public const string Id = "bios-hardening";
        private readonly string previous = Environment.GetEnvironmentVariable("RECIPE_ENV");
        private readonly RecipeService.RecipeService service = RecipeService.RecipeService.Start();

        public RecipeServiceFixture()
        {
            Environment.SetEnvironmentVariable("RECIPE_ENV", service.BaseUri);
            // A GUID in N form gives 32 hex digits without dashes, so each fixture gets its own
            // folder.
            RecipePath = Path.Combine(Path.GetTempPath(), "recipes-" + Guid.NewGuid().ToString("N"));
            Entry = (JObject)JObject.Parse(new WebClient().DownloadString(BaseUri + "api/recipes"))["recipes"][0];
            Status = Download(BaseUri + (string)Entry["package"], Id, BaseUri + (string)Entry["cert"], Entry.ToString());
        }

        /// <summary>
        /// Read from the environment each time, so after Dispose it returns the restored value.
        /// </summary>
        public string BaseUri => Environment.GetEnvironmentVariable("RECIPE_ENV");
        public string RecipePath { get; private set; }
        public JObject Entry { get; private set; }
        public bool Status { get; private set; }
        public string Progress { get; private set; }
        public string ManifestPath => Path.Combine(RecipePath, Id, "deployment", "deployment.manifest");

        /// <summary>The steps of RecipeManager.DownloadAsync, with its status.</summary>
        public bool Download(string uri, string id, string certURL, string recipe)
        {
            // The certificate is fetched only when a URL is given; both null and the text "null"
            // skip it.
            if (certURL != null && certURL != "null")
            {
                new CertManager().DownloadCert(certURL);
            }
            // The document is written only when FileDownload reports success, so a refused
            // download leaves the store unchanged.
            if (new PackageManager(RecipePath).FileDownload(uri, id, certURL, (i, p) => Progress = p, null))
            {
                new DatabaseManager("recipe.db", "recipes").CreateDocument(JsonConvert.DeserializeObject<RecipeDocument>(recipe));
                return true;
            }
            return false;
        }

        public void Dispose()
        {
            service.Dispose();
            Environment.SetEnvironmentVariable("RECIPE_ENV", previous);
            new DatabaseManager("recipe.db", "recipes").DeleteDocument(Id);
            if (Directory.Exists(RecipePath))
            {
                Directory.Delete(RecipePath, true);
            }
        }
    }
}
