/*
 * Names call media kinds; Audio starts at 1, so zero matches no mode.
 */
namespace Dratavo.Friends.Enums
{
    public enum CallMode
    {
        Audio = 1,
        Video
    }
}
