/*
 * Names changes to an external account; NeedsRelink is the zero default.
 */
namespace Dratavo.Friends.Enums
{
    public enum ExternalAccountChangeType
    {
        NeedsRelink = 0,
        Partnered,
        Linked,
        Unlinked
    }
}
