/*
 * Runs each recipe job against a live recipe service and site connection, then checks the jobs'
 * rules and error paths. The class fixture downloads and records one signed recipe before the
 * first test, so the download test only reads its results, and the other tests build on its
 * folder, manifest and store entry. Server tests open a connection with SdkServer.Connect and keep
 * it recorded inside a using block. They create collections and packages through the same SDK
 * classes the jobs use, then read the outcome back with WQL queries. The "recipe.db" store is
 * shared by all tests, so a test that changes the fixture's entry writes it back in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using IXVEVO.Server.MIK.Recipe.Management;
using IXVEVO.Server.MIK.SDK;
using IXVEVO.Server.MIK.SDKCore;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Security.Tests.Sdk;
using Xunit;
using RecipeDocument = IXVEVO.Server.MIK.Recipe.Management.Recipe;
using RecipeVersion = IXVEVO.Server.MIK.Recipe.Management.Version;

namespace Security.Tests.Recipe
{
    /// <summary>
    /// Each job of RecipeManager, run through the parts it drives as it drives them, against the
    /// recipe service stand-in and the stand-in server; then its rules and error paths.
    /// </summary>
    // Shares the console connection with the SDK tests: DistributePackage and ValidateTS reach the server through it.
    public class RecipeJobTests : IClassFixture<RecipeServiceFixture>
    {
        /// <summary>
        /// xUnit creates this fixture once for the whole class and passes it to each test instance;
        /// it holds the downloaded recipe's folder, manifest path and catalogue entry.
        /// </summary>
        private readonly RecipeServiceFixture recipes;

        public RecipeJobTests(RecipeServiceFixture recipes)
        {
            this.recipes = recipes;
        }

        /// <summary>
        /// Creates an instance of className, sets properties from values read as name/value pairs,
        /// and saves it with Put. For example, Add(server, "SMS_Collection", "Name", "Recipe
        /// devices", "CollectionType", 2) sets two properties. An odd count of values makes
        /// values[i + 1] run past the end and throw.
        /// </summary>
        private static IResultObject Add(ConnectionManagerBase connection, string className, params object[] values)
        {
            IResultObject item = connection.CreateInstance(className);
            for (int i = 0; i < values.Length; i += 2)
            {
                // Each even position must hold a string property name, or the cast throws
                // InvalidCastException.
                item[(string)values[i]].ObjectValue = values[i + 1];
            }
            item.Put();
            return item;
        }

        /// <summary>
        /// Returns the Name of each entry in the parent's Steps array in array order, so assertions
        /// check both the steps and their order.
        /// </summary>
        private static List<string> Names(IResultObject parent)
        {
            return parent.GetArrayItems("Steps").Select(s => s["Name"].StringValue).ToList();
        }

        [Fact]
        public void DownloadAsync_StoresTheSignedRecipeAndItsManifest()
        {
            // The fixture's constructor ran the download: Status is its result, and Progress is
            // the last value its callback reported.
            Assert.True(recipes.Status);
            Assert.Equal("100", recipes.Progress);
            // Single also fails if the store holds the fixture's id twice, so this checks that the
            // download added exactly one document.
            RecipeDocument stored = new DatabaseManager("recipe.db", "recipes").GetAllDocumnets().Single(r => r.id == RecipeServiceFixture.Id);
            Assert.Equal("BIOS hardening", stored.title);
            Assert.Equal("1.1", stored.latest);
            // GetChecksum: the SHA-256 of the certificate the service signs with.
            using (SHA256 sha = SHA256.Create())
            {
                // BitConverter.ToString writes uppercase hex pairs joined by dashes; removing the
                // dashes gives the form that GetChecksum is compared against.
                Assert.Equal(BitConverter.ToString(sha.ComputeHash(new WebClient().DownloadData(recipes.BaseUri + "cert/recipe.cer"))).Replace("-", ""), new CertManager().GetChecksum());
            }
            // GetManifestAsync and GetRecipeConfigAsync read the unpacked files.
            Assert.Equal("task sequence", ((JObject)JsonConvert.DeserializeObject(File.ReadAllText(recipes.ManifestPath)))["recipe"]["type"].ToString());
            // The config file sits directly under the recipe's id folder, beside the deployment
            // folder that holds the manifest.
            Assert.Contains("Fast Boot", new PackageManager(recipes.RecipePath).ReadFile(Path.Combine(recipes.RecipePath, RecipeServiceFixture.Id, "config.json")));
        }

        [Fact]
        public void SaveNewTaskSequence_PutsTheRecipeStepsOnTheServerAndDeploysThem()
        {
            WqlConnectionManager server = SdkServer.Connect();
            using (SdkServer.RecordConnection(server))
            {
                // CollectionType 2 is a device collection and 1 a user collection, which is why
                // only this one appears in the device list checked below. Its ID is kept to check
                // the advertisement's target.
                string collectionId = Add(server, "SMS_Collection", "Name", "Recipe devices", "CollectionType", 2)["CollectionID"].StringValue;
                Add(server, "SMS_Collection", "Name", "Recipe users", "CollectionType", 1);
                MIKCore core = MIKCore.GetInstance(server);
                // The core hands out the connection object that every SDK helper below is built
                // on, so all writes go to the recorded server.
                ConnectionManagerBase connection = core.mikSCCM.GetConnectionObject();
                MIKTaskSequence mikTaskSequence = new MIKTaskSequence(connection);

                // SaveNewTaskSequence: the stored manifest's recipe, its steps, the package, its distribution.
                JToken recipe = JObject.Parse(File.ReadAllText(recipes.ManifestPath))["recipe"];
                // An empty task sequence object; CreateStep appends each top-level manifest step
                // to its Steps array before it is packaged.
                IResultObject ts = new MIKTaskSequence(connection).CreateTaskSequence();
                // An empty password is passed, and RecipeSteps hands it to each Run BCU step.
                RecipeSteps steps = new RecipeSteps(connection, Path.Combine(recipes.RecipePath, RecipeServiceFixture.Id), "");
                foreach (JToken step in recipe["steps"])
                {
                    steps.CreateStep(step, ts);
                }
                // Made from the filled task sequence, with name and description taken from the
                // manifest; its ID links the database record, the distribution and the
                // advertisement below.
                string pkgId = mikTaskSequence.CreateTaskSequencePackage(recipe["name"].ToString(), recipe["description"].ToString(), "TS", ts);
                // DistributePackage is expected to return 0 for the site code the core reports.
                Assert.Equal(0, new MIKAppManagement(connection).DistributePackage(core.mikSCCM.GetSiteServerCode(), pkgId));
                DatabaseManager databaseManager = new DatabaseManager("recipe.db", "recipes");
                // Records the package under the recipe id so that GetTSPackage and ValidateTS can
                // find it.
                databaseManager.SaveTSPackage(RecipeServiceFixture.Id, recipe["name"].ToString(), pkgId);

                // Single requires exactly one package with this ID on the server.
                IResultObject saved = server.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_TaskSequencePackage WHERE PackageID = '" + pkgId + "'").Cast<IResultObject>().Single();
                IResultObject sequence = (IResultObject)saved["Sequence"].ObjectValue;
                // Five top-level steps in manifest order; the third, BIOS, is a group, and the
                // next line checks its two children by indexing Steps at 2.
                Assert.Equal(new[] { "Prepare", "Mark", "BIOS", "Agent", "Restart" }, Names(sequence));
                Assert.Equal(new[] { "Settings", "Check" }, Names(sequence.GetArrayItems("Steps")[2]));
                // GetSavedPackage: ValidateTS keeps the package, which is on the server.
                databaseManager.ValidateTS();
                Assert.Contains(databaseManager.GetTSPackage(RecipeServiceFixture.Id), p => p.pkgId == pkgId && p.name == "BIOS hardening");

                // GetDeviceCollectionList, DistributeContentAsync, GetAllDP and DeployTaskSequenceAsync.
                Assert.Equal(new[] { "All Systems", "Recipe devices" }, core.GetAllCollections().Cast<IResultObject>().Where(c => c["CollectionType"].IntegerValue == 2).Select(c => c["Name"].StringValue));
                List<string> dps = core.GetAllDistributionPoints().Cast<IResultObject>().Select(dp => dp["Name"].StringValue).ToList();
                // The site has one distribution point, named after the server in the connection's
                // named values.
                Assert.Equal(new[] { (string)server.NamedValueDictionary["ServerName"] }, dps);
                // Each name passes through a JArray, and JToken.ToString on a string value gives
                // the plain name back for DistributeTaskSequencePackage.
                foreach (JToken dp in JArray.FromObject(dps))
                {
                    Assert.True(mikTaskSequence.DistributeTaskSequencePackage(dp.ToString(), pkgId));
                }
                // The steps share one package (made once per source folder); it went to the point.
                string refPkgId = server.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_TaskSequencePackageReference WHERE PackageID = '" + pkgId + "'").Cast<IResultObject>().Single()["RefPackageID"].StringValue;
                // The referenced content reached the one distribution point, whose entry carries
                // site code ABC.
                Assert.Equal("ABC", server.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_DistributionPoint WHERE PackageID = '" + refPkgId + "'").Cast<IResultObject>().Single()["SiteCode"].StringValue);
                // The advertisement is given the collection's name, not its ID; the flags value
                // and "*" are passed as they stand.
                Assert.True(mikTaskSequence.CreateSWDAdvertisement("Recipe devices", pkgId, "BIOS hardening", "Task Sequence", 12189696, "*"));
                IResultObject advertisement = server.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_Advertisement WHERE PackageID = '" + pkgId + "'").Cast<IResultObject>().Single();
                // The advertisement resolved the name to the ID recorded when the collection was
                // added.
                Assert.Equal(collectionId, advertisement["CollectionID"].StringValue);
            }
        }

        [Fact]
        public void RecipeComplianceItem_IsCreatedEditedAndDeployedInItsBaseline()
        {
            WqlConnectionManager server = SdkServer.Connect();
            using (SdkServer.RecordConnection(server))
            {
                // AddCollection returns the new collection's ID, which is kept to check the
                // deployment's assignment.
                string collectionId = SdkServer.AddCollection(server, "Recipe devices");
                MIKCore core = MIKCore.GetInstance(server);
                PackageManager packageManager = new PackageManager(recipes.RecipePath);
                string folder = Path.Combine(recipes.RecipePath, RecipeServiceFixture.Id);

                // CreateEmptyBaselineAsync.
                BaselineConfigurationItem baseline;
                // The out baseline is kept for its UniqueID, which is used later to find the same
                // baseline again.
                Assert.Equal(MIKResult.MIKARG_NO_ERROR, core.CreateEmptyBaseline("Recipe baseline", out baseline));

                // CreateCIAsync: scripts and provider from the manifest, settings from the page.
                JObject recipe = JObject.Parse(packageManager.ReadFile(recipes.ManifestPath));
                // Script paths in the manifest are relative to the recipe's id folder.
                string discovery = Path.Combine(folder, recipe["recipe"]["scripts"]["discovery"].ToString());
                string remediation = Path.Combine(folder, recipe["recipe"]["scripts"]["remediation"].ToString());
                Dictionary<string, string> provider = recipe["recipe"]["scripts"]["providerDetails"].ToObject<Dictionary<string, string>>();
                // Settings as the page sends them: an empty withPassword and Fast Boot set to
                // Disable. The edit below changes it to Enable, so the read-back can tell the two
                // apart.
                Dictionary<string, object> settings = JsonConvert.DeserializeObject<Dictionary<string, object>>("{\"withPassword\":\"\",\"Fast Boot\":\"Disable\"}");
                // CreateRecipePolicy names the item after the baseline and the policy name, as
                // Recipe baseline-FastBoot, which GetConfigurationItem looks up below.
                Assert.Equal(MIKResult.MIKARG_NO_ERROR, core.CreateRecipePolicy(core.GetSpecificConfigurationBaseline("Recipe baseline"), "FastBoot", discovery, remediation, provider, settings));

                // EditCIAsync: the baseline found by name and unique id.
                settings = JsonConvert.DeserializeObject<Dictionary<string, object>>("{\"withPassword\":\"\",\"Fast Boot\":\"Enable\"}");
                ConfigurationBaselineProperties p = new ConfigurationBaselineProperties();
                p.Name = "Recipe baseline";
                p.UniqueID = baseline.UniqueID;
                // GetConfigurationBaseline finds the baseline from both the Name and the UniqueID
                // set on p.
                Assert.Equal(MIKResult.MIKARG_NO_ERROR, core.ModifyRecipePolicy(core.GetConfigurationBaseline(p), "FastBoot", discovery, remediation, provider, settings));

                // GetCIAsync: each rule's constant operand under the rule's name.
                ConfigurationItem ci = core.GetConfigurationItem("Recipe baseline-FastBoot");
                // Maps each rule's name to its constant second operand, or to null when the
                // operand is not a ConstantValue; two rules with the same name would make
                // ToDictionary throw.
                Dictionary<string, object> props = ci.Rules.ToDictionary(r => r.Name, r => r.SecondOperand is ConstantValue ? (object)((ConstantValue)r.SecondOperand).Value : null);
                // Enable proves that the edit replaced the value set at creation.
                Assert.Equal("Enable", props["Fast Boot"]);

                // GetAllCI and DeployPolicy.
                ConfigurationBaselineInfo info = core.GetAllConfigurationItemsFromBaseline(core.GetSpecificConfigurationBaseline("Recipe baseline"));
                Assert.Contains(info.configurationItemInfoList, i => i.configurationItemName == "Recipe baseline-FastBoot");
                // DeployPolicy names the collection the page picked; the SDK deploys to its ID.
                MIKResult status = core.DeployPolicy(core.GetSpecificConfigurationBaseline("Recipe baseline"), core.GetCollectionID("Recipe devices"));
                // The assignment targets the collection ID that GetCollectionID resolved from the
                // name.
                Assert.Contains(server.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_ClientSettingsAssignment"), a => a["CollectionID"].StringValue == collectionId);
                // Mono's System.Management cannot write the baseline assignment's start time.
                Assert.Equal(Type.GetType("Mono.Runtime") != null ? MIKResult.FAILED_TO_DEPLOY_POLICY : MIKResult.SUCCESS, status);
            }
        }

        // Rules and error paths.

        [Fact]
        public void UpdateCheck_MarksRecipesWhoseLatestVersionDiffersAndGoesOnAfterAFailure()
        {
            // Two store entries are added: one whose id the service does not know, and the
            // fixture's recipe rewritten with latest 1.0, older than the 1.1 the fixture stored,
            // so the service's answer differs from it.
            DatabaseManager databaseManager = new DatabaseManager("recipe.db", "recipes");
            databaseManager.CreateDocument(new RecipeDocument { id = "retired-recipe", title = "Retired", latest = "1.0" });
            databaseManager.CreateDocument(new RecipeDocument { id = RecipeServiceFixture.Id, title = "BIOS hardening", latest = "1.0" });
            try
            {
                // RecipeManager.CheckUpdate, with the base address RECIPE_ENV names.
                string uri = Environment.GetEnvironmentVariable("RECIPE_ENV");
                // Only the two entries added here are checked, so other documents in the shared
                // store are left alone.
                foreach (RecipeDocument recipe in databaseManager.GetAllDocumnets().Where(r => r.id == "retired-recipe" || r.id == RecipeServiceFixture.Id))
                {
                    try
                    {
                        // The id is appended to the base address as a path segment. An error
                        // status for the unknown id makes GetResponse throw a WebException, which
                        // is caught below.
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri + "api/latest/" + recipe.id);
                        using (Stream responseStream = request.GetResponse().GetResponseStream())
                        {
                            RecipeVersion responseObj = JsonConvert.DeserializeObject<RecipeVersion>(new StreamReader(responseStream, Encoding.UTF8).ReadToEnd());
                            // Any difference marks the recipe, not only a higher version; equal
                            // strings leave it unmarked.
                            if (responseObj.latest != recipe.latest)
                            {
                                databaseManager.UpdateVersion(recipe.id);
                            }
                        }
                    }
                    catch (WebException)
                    {
                        // The service no longer knows the recipe; the check goes on.
                    }
                }
                // The known recipe is marked. The unknown one stays unmarked, because its failure
                // skipped only its own update and not the loop.
                Assert.True(databaseManager.GetAllDocumnets().Single(r => r.id == RecipeServiceFixture.Id).updated);
                Assert.False(databaseManager.GetAllDocumnets().Single(r => r.id == "retired-recipe").updated);
            }
            finally
            {
                // Removes the added entry and writes the catalogue entry back, so later tests see
                // the fixture's recipe as it was downloaded.
                databaseManager.DeleteDocument("retired-recipe");
                databaseManager.CreateDocument(JsonConvert.DeserializeObject<RecipeDocument>(recipes.Entry.ToString()));
            }
        }

        [Fact]
        public void DownloadOfContentWithoutSignature_IsRefusedAndNothingIsStored()
        {
            // The uri returns version JSON rather than a package, and the certificate URL is the
            // text "null", so no certificate is fetched. FileDownload must fail, and no document
            // is stored.
            Assert.False(recipes.Download(recipes.BaseUri + "api/latest/" + RecipeServiceFixture.Id, "unsigned", "null", "{ 'id': 'unsigned', 'latest': '1.0' }"));
            // Nothing was unpacked under the id's folder.
            Assert.False(Directory.Exists(Path.Combine(recipes.RecipePath, "unsigned")));
            Assert.DoesNotContain(new DatabaseManager("recipe.db", "recipes").GetAllDocumnets(), r => r.id == "unsigned");
        }

        [Fact]
        public void ValidateTS_DropsSavedPackagesWhoseTaskSequenceIsGoneFromTheServer()
        {
            WqlConnectionManager server = SdkServer.Connect();
            using (SdkServer.RecordConnection(server))
            {
                MIKTaskSequence mikTaskSequence = new MIKTaskSequence(MIKCore.GetInstance(server).mikSCCM.GetConnectionObject());
                // A real package of an empty task sequence, so ValidateTS finds it on the server.
                string pkgId = mikTaskSequence.CreateTaskSequencePackage("Kept", "", "TS", mikTaskSequence.CreateTaskSequence());
                DatabaseManager databaseManager = new DatabaseManager("recipe.db", "recipes");
                databaseManager.SaveTSPackage("validated-recipe", "Kept", pkgId);
                // The ID GONE0001 names no package on the server.
                databaseManager.SaveTSPackage("validated-recipe", "Deleted in the console", "GONE0001");
                databaseManager.ValidateTS();
                // Only the package that exists remains under the recipe id.
                Assert.Equal(new[] { "Kept" }, databaseManager.GetTSPackage("validated-recipe").Select(p => p.name));
            }
        }
    }
}
