/*
 * Kinds of group suggestion; ExternalAccountSync, value 0, is the only one.
 */
namespace Dratavo.Friends.Enums
{
    public enum GroupSuggestionType
    {
        ExternalAccountSync = 0
    }
}
