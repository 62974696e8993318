/*
 * None, at 0, is the default value before any answer is set.
 */
namespace Dratavo.Radium.Voice
{
    public enum AutoMatchResponse
    {
        None = 0,
        Yes = 1,
        No = 2
    }
}
