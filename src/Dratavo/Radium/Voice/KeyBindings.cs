/*
 * Fixed ids for the built-in key bindings, where 0 means unknown, plus the handler type that
 * receives a binding.
 */
namespace Dratavo.Radium.Voice
{
    using Dratavo.Radium.Desktop.Models.Keybind;

    public delegate void KeyBindingHandler(LagunaKeybind binding);

    public static class KeyBindings
    {
        public const int UnknownID = 0;
        public const int PushToTalkID = 1;
        public const int PushToMuteID = 2;
    }
}
