/*
 * Shared id for the root group.
 */
namespace Dratavo.Domain.Group
{
    public static class GroupConstants
    {
        public const string RootGroupId = "root";
    }
}
