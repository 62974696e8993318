/*
 * Names changes to an external community link; Linked is the zero default.
 */
namespace Dratavo.Friends.Enums
{
    public enum ExternalCommunityLinkChangeType
    {
        Linked = 0,
        Unlinked,
        LiveStatus,
        InfoChanged
    }
}
