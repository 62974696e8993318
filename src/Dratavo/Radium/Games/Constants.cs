/*
 * Shared string constants holding the names "Epic" and "Take-Two".
 */
namespace Dratavo.Radium.Games
{
    public class Constants
    {
        public static readonly string kEpic = "Epic";
        public static readonly string kTakeTwo = "Take-Two";
    }
}
