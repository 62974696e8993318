/*
 * Java choice for an instance; GameDefault is the zero value and therefore the enum's default.
 */
using Dratavo.Radium;


namespace Dratavo.Games.Minecraft
{
    public enum JavaVersionOverride
    {
        GameDefault,
        Java8,
        Java17,
        Java21,
        Java25,
    }
}
