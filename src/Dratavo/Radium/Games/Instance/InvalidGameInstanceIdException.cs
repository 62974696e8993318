/*
 * Game instance exception whose message is "Invalid game instance id " followed by the given id.
 */
namespace Dratavo.Radium.Games.Instance
{
    public class InvalidGameInstanceIdException : GameInstanceException
    {
        public InvalidGameInstanceIdException(string id) : base("Invalid game instance id " + id) { }
    }
}
