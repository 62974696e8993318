/*
 * Immutable collection id and instance type, with a factory for each of the two instance kinds.
 * The factories only fix the type, so the same id string can appear under either kind.
 */
using Dratavo.Domain.Projects;

namespace Dratavo.Domain.Collection
{
    public class ProjectCollection : IProjectCollection
    {
        public string Id { get; }
        public InstanceType Type { get; }

        public ProjectCollection(string id, InstanceType type)
        {
            Id = id;
            Type = type;
        }

        public static ProjectCollection CreateForGameInstance(string id)
        {
            return new ProjectCollection(id, InstanceType.GameInstance);
        }

        public static ProjectCollection CreateForModpackInstance(string id)
        {
            return new ProjectCollection(id, InstanceType.ModpackInstance);
        }
    }
}
