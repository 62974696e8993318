/*
 * Internal class with only an empty public constructor and no other members.
 */
namespace Dratavo.Radium.Games.GameInstanceGameAdapters
{
    internal class Utils
    {
        public Utils()
        {
        }
    }
}
