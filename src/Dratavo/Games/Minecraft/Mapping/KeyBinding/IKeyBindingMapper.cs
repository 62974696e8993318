/*
 * Contract that maps a key name to an option key, with a flag that selects the new or the old
 * format.
 */
namespace Dratavo.Games.Minecraft.Mapping.KeyBinding
{
    public interface IKeyBindingMapper
    {
        string ToOptionKey(string key, bool newFormat);
    }
}
