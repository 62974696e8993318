/*
 * Converts a key name to its old or new option value through KeyBindingDictionary, falling back to
 * "1" or "key.keyboard.unknown" for unlisted names.
 */
namespace Dratavo.Games.Minecraft.Mapping.KeyBinding
{
    internal class KeyBindingMapper : IKeyBindingMapper
    {
        public string ToOptionKey(string key, bool newFormat)
        {
            if (KeyBindingDictionary.Mappings.TryGetValue(key, out var keyFormat))
            {
                return newFormat ? keyFormat.NewFormat : keyFormat.OldFormat;
            }

            return newFormat ? "key.keyboard.unknown" : "1";
        }
    }
}
