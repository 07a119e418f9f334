using LiteDB;

namespace IXVEVO.Server.MIK.Recipe.Management
{
    /// <summary>
    /// A downloaded recipe as the page describes it, kept in the local recipe database.
    /// </summary>
    public class Recipe
    {
        [BsonId]
        public string id { get; set; }
        public string title { get; set; }
        // Version of the recipe when it was downloaded.
        public string latest { get; set; }
        // Set once the recipe service names another version than "latest".
        public bool updated { get; set; }
    }

    /// <summary>
    /// A task sequence package saved on the server from a recipe.
    /// </summary>
    public class Package
    {
        // Recipe id the package was built from.
        public string id { get; set; }
        public string name { get; set; }
        [BsonId]
        public string pkgId { get; set; }
    }

    /// <summary>
    /// The recipe service's answer to "api/latest/&lt;id&gt;".
    /// </summary>
    public class Version
    {
        public string latest { get; set; }
    }
}
