using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDK;
using IXVEVO.Server.MIK.SDKCore;
using LiteDB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IXVEVO.Server.MIK.Recipe.Management
{
    /// <summary>
    /// Local document store of downloaded recipes, the task sequences saved from them and a few
    /// settings, in one LiteDB file next to this assembly.
    /// </summary>
    public class DatabaseManager
    {
        private static ILogger log = LogService.GetInstance();
        private const string PackageCollection = "packages";
        private const string SettingCollection = "settings";
        private readonly string connectionString;
        private readonly string collection;

        /// <summary>
        /// Id of this installation, made once and kept in the database.
        /// </summary>
        public static string UUID { get; private set; }

        /// <summary>
        /// Folder of the recipe database and the recipe signing certificate.
        /// </summary>
        internal static string Folder
        {
            get { return Path.GetDirectoryName(new Uri(typeof(DatabaseManager).Assembly.CodeBase).LocalPath); }
        }

        public DatabaseManager(string fileName, string collection)
        {
            // Shared mode lets the update check open the same file from its own thread.
            connectionString = "Filename=" + Path.Combine(Folder, fileName) + ";Connection=shared";
            this.collection = collection;
            UUID = GetSetting("uuid");
            if (UUID == null)
            {
                UUID = Guid.NewGuid().ToString();
                SetSetting("uuid", UUID);
            }
        }

        private T Use<T>(Func<LiteDatabase, T> action)
        {
            using (LiteDatabase db = new LiteDatabase(connectionString))
            {
                return action(db);
            }
        }

        private string GetSetting(string key)
        {
            BsonDocument setting = Use(db => db.GetCollection(SettingCollection).FindById(key));
            return setting == null ? null : setting["value"].AsString;
        }

        private void SetSetting(string key, string value)
        {
            Use(db => db.GetCollection(SettingCollection).Upsert(new BsonDocument { ["_id"] = key, ["value"] = value }));
        }

        public string GetSMSDir()
        {
            return GetSetting("smsdir");
        }

        public void SetSMSDir(string smsDir)
        {
            SetSetting("smsdir", smsDir);
        }

        public IEnumerable<Recipe> GetAllDocumnets()
        {
            return Use(db => db.GetCollection<Recipe>(collection).FindAll().ToList());
        }

        /// <summary>
        /// Stores a recipe; a recipe downloaded again replaces its earlier document.
        /// </summary>
        public void CreateDocument(Recipe recipe)
        {
            Use(db => db.GetCollection<Recipe>(collection).Upsert(recipe));
        }

        public bool DeleteDocument(string id)
        {
            try
            {
                return Use(db => db.GetCollection<Recipe>(collection).Delete(id));
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Marks a stored recipe as having a newer version on the recipe service.
        /// </summary>
        public void UpdateVersion(string id)
        {
            Use(db =>
            {
                ILiteCollection<Recipe> recipes = db.GetCollection<Recipe>(collection);
                Recipe recipe = recipes.FindById(id);
                if (recipe == null)
                {
                    return false;
                }
                recipe.updated = true;
                return recipes.Update(recipe);
            });
        }

        public IEnumerable<Package> GetTSPackage(string id)
        {
            return Use(db => db.GetCollection<Package>(PackageCollection).Find(x => x.id == id).ToList());
        }

        public void SaveTSPackage(string id, string name, string pkgId)
        {
            Use(db => db.GetCollection<Package>(PackageCollection).Upsert(new Package { id = id, name = name, pkgId = pkgId }));
        }

        /// <summary>
        /// Drops saved packages whose task sequence is no longer on the server. Without a server
        /// connection the list stays as it is.
        /// </summary>
        public void ValidateTS()
        {
            try
            {
                // The server is reached the way RecipeManager reaches it, through the console's
                // last connection.
                MIKCore core = MIKCore.GetInstance(null);
                if (core == null)
                {
                    return;
                }
                HashSet<string> onServer = new HashSet<string>(new MIKTaskSequence(core.mikSCCM.GetConnectionObject()).GetAllTaskSequencePackages().Select(x => x["PackageID"].StringValue));
                // The core owns the connection and closes it when finalized, so it is kept alive
                // until the query is done.
                GC.KeepAlive(core);
                Use(db =>
                {
                    ILiteCollection<Package> packages = db.GetCollection<Package>(PackageCollection);
                    foreach (Package package in packages.FindAll().ToList().Where(x => !onServer.Contains(x.pkgId)))
                    {
                        log.Info("Task sequence no longer on the server: " + package.pkgId);
                        packages.Delete(package.pkgId);
                    }
                    return true;
                });
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }
    }
}
