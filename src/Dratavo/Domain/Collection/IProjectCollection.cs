/*
 * A collection identified by a string id and an instance type.
 */
using Dratavo.Domain.Projects;

namespace Dratavo.Domain.Collection
{
    public interface IProjectCollection
    {
        string Id { get; }
        InstanceType Type { get; }
    }
}
