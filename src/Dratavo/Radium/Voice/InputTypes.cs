/*
 * None, at 0, is the default value when no input device is chosen.
 */
namespace Dratavo.Radium.Voice
{
    public enum InputTypes
    {
        None = 0,
        Keyboard = 1,
        Mouse = 2
    }
}
