using FenlaLia.Contract.Collection;

namespace FenlaLia.Contract.Instance
{
    /// <summary>
    /// Identifies the collection (game instance or modpack) a project belongs to.
    /// </summary>
    public class ProjectCollectionModel
    {
        public ProjectCollectionModel() { }

        public ProjectCollectionModel(string id, ProjectCollectionType type)
        {
            this.id = id;
            this.type = type;
        }

        /// <summary>
        /// The domain's instance types have the same values: game instance 0, modpack 1.
        /// </summary>
        public ProjectCollectionModel(string id, Dratavo.Domain.Projects.InstanceType type)
            : this(id, (ProjectCollectionType)type)
        {
        }

        public string id { get; set; }
        public ProjectCollectionType type { get; set; }
    }
}
