/*
 * Turns a key into an option key string, with newFormat choosing between two formats.
 */
namespace Dratavo.Radium.Minecraft.Mapping.KeyBinding
{
    public interface IKeyBindingMapper
    {
        string ToOptionKey(string key, bool newFormat);
    }
}
