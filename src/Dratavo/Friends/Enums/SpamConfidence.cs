/*
 * Spam confidence levels in rising order; Unknown is 0.
 */
namespace Dratavo.Friends.Enums
{
    public enum SpamConfidence
    {
        Unknown = 0,
        Low,
        Medium,
        High
    }
}
