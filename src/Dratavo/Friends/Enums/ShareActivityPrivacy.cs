/*
 * Whether to share activity; Share is 0, so an unset value means shared.
 */
namespace Dratavo.Friends.Enums
{
    public enum ShareActivityPrivacy
    {
        Share = 0,
        Hide = 1,
    }
}
